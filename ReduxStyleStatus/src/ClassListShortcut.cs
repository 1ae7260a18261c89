/*
 * Forwards Escape, Enter and arrow presses to the workout container's list handler, passing the
 * key so that one method decides the action; Tab and arrow releases are ignored.
 */
using UnityEngine;
using SYVOVIO;
using UnityEngine.EventSystems;

public class ClassListShortcut : MonoBehaviour , IShortcutHandler {

    public WorkoutContainer parent;

	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}

    void IShortcutHandler.EscKeyOnClick()
    {
        parent.ListBtnOnClick(KeyCode.Escape);
    }

    void IShortcutHandler.TabKeyOnClick()
    {
        
    }

    void IShortcutHandler.EnterKeyOnClick()
    {
        // Keypad Enter also arrives here as Return.
        parent.ListBtnOnClick(KeyCode.Return);
    }

    void IShortcutHandler.ArrowKeyOnPress(KeyCode key)
    {
        parent.ListBtnOnClick(key);
    }

    void IShortcutHandler.ArrowKeyOnRelease(KeyCode key)
    {
    }
}
