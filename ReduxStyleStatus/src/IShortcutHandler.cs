using UnityEngine;

/// <summary>
/// Keyboard shortcuts of a screen. ShortcutKeyCenter finds the handler on the front screen with
/// GetComponent and forwards the keys to it.
/// </summary>
public interface IShortcutHandler
{
    void EscKeyOnClick();
    void EnterKeyOnClick();
    void TabKeyOnClick();
    void ArrowKeyOnPress(KeyCode key);
    void ArrowKeyOnRelease(KeyCode key);
}
