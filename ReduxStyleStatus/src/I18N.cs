using System.Collections.Generic;
using UnityEngine;
using LitJson;

/// <summary>
/// Translations. I18N.manager holds the table of the current language, read from the resource
/// "I18N/&lt;lang&gt;" (a JSON object of key to text). GetText gives the key back when the table
/// has no text for it (or no table was found). loadSuccess turns true once InitTranslation has
/// read the table. The language is the one the settings keep (SystemSettingInfo.language).
/// </summary>
public class I18N
{
    public static readonly I18N manager = new I18N();

    // order matters: settings keep a language as its index here
    public static readonly string[] supportedLangOpt = { "zh-cn", "zh-tw", "en" };

    private static readonly Dictionary<string, string> langNames = new Dictionary<string, string>
    {
        { "zh-cn", "简体中文" },
        { "zh-tw", "繁體中文" },
        { "en", "English" },
    };

    public string currentLang = "zh-cn";
    public bool loadSuccess;

    private Dictionary<string, string> table = new Dictionary<string, string>();

    /// <summary>GameController's start: the language of the settings (saved, or picked by InitSettingInfo), which
    /// the login window's language list shows as its index.</summary>
    public void InitTranslation()
    {
        if (GameController.manager != null && !string.IsNullOrEmpty(GameController.manager.settingInfo.language))
        {
            currentLang = GameController.manager.settingInfo.language;
            GameController.manager.envData.langIdx = System.Array.IndexOf(supportedLangOpt, currentLang);
        }
        LoadTable(currentLang);
        loadSuccess = true;
    }

    /// <summary>A language picked on the login window or in the settings; the settings keep it.</summary>
    public void ChangeLang(string lang)
    {
        if (string.IsNullOrEmpty(lang))
            return;
        currentLang = lang;
        LoadTable(lang);
        loadSuccess = true;
        if (GameController.manager != null)
            GameController.manager.envData.langIdx = System.Array.IndexOf(supportedLangOpt, lang);
        if (GameController.manager != null && GameController.manager.settingInfo.language != lang)
        {
            GameController.manager.settingInfo.language = lang;
            SystemSettingInfo.SaveSystemInfo(GameController.manager.settingInfo);
        }
    }

    /// <summary>The name of a language, written in that language.</summary>
    public string GetTransName(string lang)
    {
        string name;
        if (lang != null && langNames.TryGetValue(lang, out name))
            return name;
        return lang;
    }

    public string GetText(string key, params object[] args)
    {
        if (key == null)
            return "";
        string text;
        if (!table.TryGetValue(key, out text))
            text = key;
        if (args != null && args.Length > 0)
            text = string.Format(text, args);
        return text;
    }

    private void LoadTable(string lang)
    {
        var next = new Dictionary<string, string>();
        TextAsset asset = Resources.Load<TextAsset>("I18N/" + lang);
        if (asset != null)
        {
            try
            {
                JsonData data = JsonMapper.ToObject(asset.text);
                foreach (string key in data.Keys)
                {
                    if (data[key] != null && data[key].IsString)
                        next[key] = (string)data[key];
                }
            }
            catch (System.Exception e)
            {
                Debug.LogError("I18N: bad table " + lang + ": " + e.Message);
            }
        }
        else
        {
            Debug.LogWarning("I18N: no table for " + lang);
        }
        table = next;
    }
}
