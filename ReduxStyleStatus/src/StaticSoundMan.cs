/*
 * A singleton that persists across scenes. It owns the click, effect and background audio sources
 * and turns linear volume into mixer decibels.
 */
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.Events;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class StaticSoundMan : MonoBehaviour {

    public AudioSource click;

    public AudioSource common;

    public AudioSource background;

    public static StaticSoundMan manager;

    readonly float maxDb = 8f;

    public AudioMixer mixer;

    /// <summary>
    /// Maps volume v to 10*log10(v)+8 dB, or -80 dB at zero: 1 gives 8 and 0.1 gives -2. The same
    /// value goes to five mixer parameters, so it also overrides a level set by SetUiSound;
    /// click.volume gets the linear value.
    /// </summary>
    public void SetGameSound(float volume) {
        float decibel = 0;
        if (Mathf.Approximately(volume, 0)) {
            decibel = -80;
        } else {
            decibel = 10 * Mathf.Log10(volume) + maxDb;
        }
        mixer.SetFloat("SFXVolumn", decibel);
        mixer.SetFloat("DrivingSFXVolumn", decibel);
        mixer.SetFloat("BGVolumn", decibel);
        mixer.SetFloat("UIVolumn", decibel);
        mixer.SetFloat("BG", decibel);



        click.volume = volume;
    }

    /// <summary>
    /// Only SetUiSound updates this, so it can differ from the mixer after SetGameSound.
    /// </summary>
    float uiDecibel;

    /// <summary>
    /// The UI sounds' level alone, on the same scale as SetGameSound; GetUiSound returns it in dB
    /// (-80 to +8).
    /// </summary>
    public void SetUiSound(float volume) {
        uiDecibel = Mathf.Approximately(volume, 0) ? -80 : 10 * Mathf.Log10(volume) + maxDb;
        mixer.SetFloat("UIVolumn", uiDecibel);
    }

    public float GetUiSound() {
        return uiDecibel;
    }


    void Awake() {
        // The first instance survives scene loads, and later copies destroy themselves.
        if (manager == null) {
            DontDestroyOnLoad(gameObject);
            manager = this;
        } else if (manager != this) {
            Destroy(gameObject);
        }
    }


    public void PlayAudioByClip(AudioClip _clip) {
        common.clip = _clip;
        common.Play();
    }
    // Use this for initialization
    void Start() {
        SetGameSound(GameController.manager.settingInfo.volume);

    }
    public void ClickSFX() {
        click.Play();
    }
}
