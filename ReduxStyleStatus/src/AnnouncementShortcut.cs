/*
 * Maps keyboard shortcuts onto the announcement panel's buttons: Escape invokes the close button's
 * click listeners and Enter the confirm button's, while Tab and arrow keys do nothing.
 */
using UnityEngine;
using SYVOVIO;

public class AnnouncementShortcut : MonoBehaviour, IShortcutHandler {

    public LoginWindowComponent parent;

    void IShortcutHandler.EscKeyOnClick()
    {
        parent.announcementCloesBtn.onClick.Invoke();
    }

    void IShortcutHandler.TabKeyOnClick()
    {
        
    }

    void IShortcutHandler.EnterKeyOnClick()
    {
        parent.announcementConfirmBtn.onClick.Invoke();
    }

    void IShortcutHandler.ArrowKeyOnPress(KeyCode key)
    {
        
    }

    void IShortcutHandler.ArrowKeyOnRelease(KeyCode key)
    {
        
    }
}
