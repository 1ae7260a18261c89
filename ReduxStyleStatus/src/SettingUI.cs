using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The settings panel of the home screen: the personal settings, the general ones (language, graphics, sound; at home
/// SystemSettingUI's own buttons only go back to the login or quit) and the save button for both.
/// </summary>
public class SettingUI : MonoBehaviour
{
    public PersonalSettingUI personalSettingUI;
    public SystemSettingUI systemSettingUI;
    public Button saveBtn;

    void Start()
    {
        saveBtn.onClick.AddListener(() =>
        {
            if (personalSettingUI.isSaveBtnEnable && personalSettingUI.isAnythingChanged)
            {
                personalSettingUI.SaveSetting();
            }
            systemSettingUI.SaveSetting();
        });
    }

    /// <summary>
    /// Saving is offered when the personal settings are all filled and differ from the saved profile, or when a
    /// general setting differs from the saved one.
    /// </summary>
    void Update()
    {
        saveBtn.interactable = personalSettingUI.isSaveBtnEnable && personalSettingUI.isAnythingChanged || systemSettingUI.IsAnythingChanged;
    }
}
