/*
 * At Start, adds a listener to the sibling Button that plays the shared click sound through
 * StaticSoundMan.manager on each click.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using UnityEngine.EventSystems;

[DisallowMultipleComponent]
public class ButtonSoundEffect : MonoBehaviour {

    Button btn;

    // Use this for initialization
    void Start() {
        btn = GetComponent<Button>();
        btn.onClick.AddListener(() => {
            StaticSoundMan.manager.ClickSFX();
        });
    }
}
