using UnityEngine;

public class InstantSoundEffectPlayer : MonoBehaviour
{

    AudioSource source;
    public AudioClip[] clips;

    // Use this for initialization
    void Start()
    {
        source = GetComponent<AudioSource>();
    }

    // Update is called once per frame
    void Update()
    {

    }

    /// <summary>
    /// Types outside the clip array are ignored. Start must run first, because that is where source
    /// is assigned.
    /// </summary>
    public void PlaySoundType(int type)
    {
        if (type >= 0 && type < clips.Length)
        {
            source.PlayOneShot(clips[type]);
        }
    }
}
