using UnityEngine;

/// <summary>
/// The settings panel of the home screen, holding the personal settings.
/// </summary>
public class SettingUI : MonoBehaviour
{
    public PersonalSettingUI personalSettingUI;
}
