/*
 * Shows a text on this object, then deactivates the object after the given seconds and calls the
 * callback. Both public methods first record the text's colour and font size once. This lets the
 * plain warning restore those defaults after a coloured one has changed them.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using Utils;

/// <summary>
/// Short warning banner: shows a text for some seconds, then hides itself and runs the callback.
/// A new warning replaces the one shown.
/// </summary>
public class WarningAlert : MonoBehaviour {

    public Text warningText;

    private bool defaultsKept;
    private Color defaultColor;
    private int defaultFontSize;

    public void ShowWarningAlert(string text, float time = 3, Util.NoneParamFunction callback = null)
    {
        KeepDefaults();
        Show(text, defaultColor, defaultFontSize, time, callback);
    }

    public void ShowWarningColorAlert(string text, Color color, int fontSize, float time, Util.NoneParamFunction callback = null)
    {
        KeepDefaults();
        Show(text, color, fontSize, time, callback);
    }

    void KeepDefaults()
    {
        // Only the first call records the defaults, before any Show has altered the text's style.
        if (defaultsKept)
            return;
        defaultColor = warningText.color;
        defaultFontSize = warningText.fontSize;
        defaultsKept = true;
    }

    void Show(string text, Color color, int fontSize, float time, Util.NoneParamFunction callback)
    {
        warningText.text = text;
        warningText.color = color;
        warningText.fontSize = fontSize;
        // Activation comes first because Unity cannot start a coroutine on an inactive object.
        gameObject.SetActive(true);
        // Stops the earlier hide timer so the new warning stays for its full time; the replaced
        // warning's callback then never runs.
        StopAllCoroutines();
        StartCoroutine(HideLater(time, callback));
    }

    IEnumerator HideLater(float time, Util.NoneParamFunction callback)
    {
        yield return new WaitForSeconds(time);
        gameObject.SetActive(false);
        if (callback != null)
            callback();
    }
}
