/*
 * Handles keys on the workout detail panel: Enter clicks the start button, and Escape clicks back
 * and then gives keyboard focus to the class detail object's shortcut handler.
 */
using UnityEngine;
using SYVOVIO;

public class WorkoutDetailShortcut : MonoBehaviour , IShortcutHandler {

    public WorkoutContainer parent;

	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}

    void IShortcutHandler.EscKeyOnClick()
    {
        parent.backButton.onClick.Invoke();
        // Without this the center would keep sending keys to this panel's handler.
        ShortcutKeyCenter.center.currentInterface = parent.classDetailGo.GetComponent<IShortcutHandler>();
    }

    void IShortcutHandler.TabKeyOnClick()
    {
        
    }

    void IShortcutHandler.EnterKeyOnClick()
    {
        parent.detailPanelStartButton.onClick.Invoke();
    }

    void IShortcutHandler.ArrowKeyOnPress(KeyCode key)
    {
        
    }

    void IShortcutHandler.ArrowKeyOnRelease(KeyCode key)
    {
        
    }
}
