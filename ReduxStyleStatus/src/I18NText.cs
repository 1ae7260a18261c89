using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Sets the Text on the same object to the translation of key, when enabled, when Refresh or
/// Reset is called and when the language changes. An empty key leaves the text as it is.
/// </summary>
public class I18NText : MonoBehaviour
{
    public string key;

    private string shownLang;

    void OnEnable()
    {
        Refresh();
    }

    void Update()
    {
        if (shownLang != I18N.manager.currentLang)
            Refresh();
    }

    public void Refresh()
    {
        Reset(I18N.manager);
    }

    public void Reset(I18N i18n)
    {
        shownLang = i18n.currentLang;
        if (string.IsNullOrEmpty(key))
            return;
        GetComponent<Text>().text = i18n.GetText(key);
    }
}
