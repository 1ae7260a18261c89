/*
 * Routes keys on the class view: Escape clicks the container's back button, while Enter (sent as
 * Return) and arrow presses go to its class item handler with the key.
 */
using UnityEngine;
using SYVOVIO;

public class ForeClassShortcut : MonoBehaviour , IShortcutHandler{

    public WorkoutContainer parent;

    void IShortcutHandler.EscKeyOnClick()
    {
        parent.backButton.onClick.Invoke();
    }

    void IShortcutHandler.TabKeyOnClick()
    {
        
    }

    void IShortcutHandler.EnterKeyOnClick()
    {
        parent.ClassItemBtnOnClick(KeyCode.Return);
    }

    void IShortcutHandler.ArrowKeyOnPress(KeyCode key)
    {
        parent.ClassItemBtnOnClick(key);
    }

    void IShortcutHandler.ArrowKeyOnRelease(KeyCode key)
    {
        
    }
}
