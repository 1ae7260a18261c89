using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The settings panel of the home screen, holding the personal settings and their save button.
/// </summary>
public class SettingUI : MonoBehaviour
{
    public PersonalSettingUI personalSettingUI;
    public Button saveBtn;

    void Start()
    {
        saveBtn.onClick.AddListener(() =>
        {
            personalSettingUI.SaveSetting();
        });
    }

    /// <summary>
    /// Saving is offered only when every field is filled and something differs from the saved profile.
    /// </summary>
    void Update()
    {
        saveBtn.interactable = personalSettingUI.isSaveBtnEnable && personalSettingUI.isAnythingChanged;
    }
}
