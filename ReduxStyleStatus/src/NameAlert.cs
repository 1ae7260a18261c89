/*
 * Runs the nickname change dialog. OnEnable picks one of three states from the membership info: an
 * edit form when vid is positive and renames remain, a warning with an OK button when none remain,
 * and a VIP prompt otherwise. The confirm handler validates the trimmed name locally and posts it
 * as JSON. On success it switches to the result panel and pushes the new name into GameController
 * and both reducers. The acVip field, set by setMsgBtnStatus, decides what the message button does
 * on click.
 */
using LitJson;
using System;
using System.Text;
using UnityEngine;
using UnityEngine.UI;
using Utils;
using ReduxStyleStatus;

public class NameAlert : MonoBehaviour
{
    public Button closeBtn, confirmChangeBtn, confirmSucBtn, confirmMsgBtn;

    public Text confirmChangeText;

    public InputField nameInput;

    public Text tipText, msgText, succNameText;

    public GameObject beforePanel, afterPanel, warningPanel;

    public Image markIcon;

    private bool acVip;

    /// <summary>
    /// Enables the confirm button and sets its colours for non-empty input. The disabled case also
    /// hides the error mark and restores the remaining-rename tip, so clearing the field wipes any
    /// earlier error.
    /// </summary>
    void setChangeBtnStatus(bool notEmpyt)
    {
        confirmChangeBtn.interactable = notEmpyt;

        confirmChangeBtn.GetComponent<Image>().color = notEmpyt ? "#ff6c08ff".ColorFromString() : "#333333FF".ColorFromString();
        confirmChangeText.color = notEmpyt ? Color.white : "#999999FF".ColorFromString();

        if (!notEmpyt)
        {
            markIcon.gameObject.SetActive(false);
            tipText.text = I18N.manager.GetText("RemainRenameTime") + GameController.manager.memberShipInfo.renameTime + I18N.manager.GetText("remainTime");
        }
    }

    /// <summary>
    /// With _acVip true, the button is labelled ActiveVip and opens the subscription page on click;
    /// with false, it is labelled OK and only closes the dialog.
    /// </summary>
    void setMsgBtnStatus(bool _acVip)
    {
        acVip = _acVip;

        Debug.Log("acvip : " + acVip);

        confirmMsgBtn.GetComponent<Image>().color = acVip ? "#ff6c08ff".ColorFromString() : "#535B68FF".ColorFromString();
        confirmMsgBtn.GetComponentInChildren<Text>().text = acVip ? I18N.manager.GetText("ActiveVip") : I18N.manager.GetText("OK");
    }

    bool checkAvailable(string s)
    {
        bool res = true;

        // Runs a plain substring test against every shield word and returns false on the first
        // hit; an empty list lets every name through.
        foreach (var shieldStr in GameController.manager.shieldWordsList)
        {
            if (s.Contains(shieldStr))
            {
                res = false;
                break;
            }
        }

        return res;
    }

    void Start()
    {
        tipText.text = I18N.manager.GetText("RemainRenameTime") + GameController.manager.memberShipInfo.renameTime + I18N.manager.GetText("remainTime");

        // Fires on each edit, including the clear done in OnEnable when the dialog is reopened.
        nameInput.onValueChanged.AddListener((s) =>
        {
            setChangeBtnStatus(s.Trim() != string.Empty);
        });

        confirmChangeBtn.onClick.AddListener(() =>
        {
            // 检查是否为空
            if (nameInput.text.Trim() == string.Empty)
            {
                markIcon.gameObject.SetActive(true);
                tipText.text = I18N.manager.GetText("InputNickName");
                return;
            }

            // 检查非法词汇
            if (!checkAvailable(nameInput.text.Trim()))
            {
                markIcon.gameObject.SetActive(true);
                tipText.text = I18N.manager.GetText("InvalidChar");
                return;
            }

            // 检查限定长度
            if (nameInput.text.Trim().JudgeString(2, 14) != LengthState.normal)
            {
                markIcon.gameObject.SetActive(true);
                tipText.text = I18N.manager.GetText("InvalidLength");
                return;
            }

            // 通过json数据组合字符串
            var ms = new StringBuilder();

            var writer = new JsonWriter(ms);
            writer.WriteObjectStart();
            writer.WritePropertyName("name");
            writer.Write(nameInput.text.Trim());
            writer.WriteObjectEnd();

            var reqContent = Encoding.UTF8.GetBytes(ms.ToString());

            StartCoroutine(

                SmartHTTP.SmartHTTP.POST
                (
                    NetworkController.manager.HttpReqUrl + @"/api/v2/user/nick/change",
                    GameController.manager.serverToken,
                    reqContent,
                    (data) =>
                    {
                        // On success, the form gives way to the result panel with only the success
                        // button visible, and the local renameTime drops by one without a new
                        // request.
                        beforePanel.SetActive(false);
                        afterPanel.SetActive(true);
                        warningPanel.SetActive(false);
                        succNameText.text = nameInput.text.Trim();

                        confirmChangeBtn.gameObject.SetActive(false);
                        confirmSucBtn.gameObject.SetActive(true);
                        confirmMsgBtn.gameObject.SetActive(false);

                        GameController.manager.userInfo.nickname = nameInput.text.Trim();

                        GameStatusManager.Inst().GetReducer<HomePageReducer>().SetNickName(nameInput.text.Trim());
                        GameStatusManager.Inst().GetReducer<PersonalInfoReducer>().Refresh();

                        GameController.manager.memberShipInfo.renameTime--;
                    },
                    (code) =>
                    {
                        markIcon.gameObject.SetActive(true);
                        // Other failure codes show the mark icon but leave the previous tip text
                        // in place.
                        if (code == 403)
                        {
                            tipText.text = I18N.manager.GetText("RepeatName");
                        }
                        else if (code == 422)
                        {
                            tipText.text = I18N.manager.GetText("ValidateInputName");
                        }
                    }
                )
            );
        });

        confirmSucBtn.onClick.AddListener(() =>
        {
            GameStatusManager.Inst().GetReducer<PersonalInfoReducer>().HideNameAlert();
        });

        confirmMsgBtn.onClick.AddListener(() =>
        {
            if (!acVip)
            {
                GameStatusManager.Inst().GetReducer<PersonalInfoReducer>().HideNameAlert();
            }
            else
            {
                Application.OpenURL(@"http://u.example/subscription");
            }
        });

        closeBtn.onClick.AddListener(() =>
        {
            GameStatusManager.Inst().GetReducer<PersonalInfoReducer>().HideNameAlert();
        });
    }

    void OnEnable()
    {
        // Here, only a vid above zero counts as VIP, so a vid of 0 gets the VIP prompt.
        if (GameController.manager.memberShipInfo.vid > 0)
        {
            if (GameController.manager.memberShipInfo.renameTime > 0)
            {
                beforePanel.SetActive(true);
                afterPanel.SetActive(false);
                warningPanel.SetActive(false);

                markIcon.gameObject.SetActive(false);
                tipText.text = I18N.manager.GetText("RemainRenameTime") + GameController.manager.memberShipInfo.renameTime + I18N.manager.GetText("remainTime");

                // Clearing the field drops text from a previous opening. The disabled-button state
                // also resets the tip and hides the mark.
                nameInput.text = string.Empty;
                setChangeBtnStatus(false);

                confirmChangeBtn.gameObject.SetActive(true);
                confirmSucBtn.gameObject.SetActive(false);
                confirmMsgBtn.gameObject.SetActive(false);
            }
            else
            {
                beforePanel.SetActive(false);
                afterPanel.SetActive(false);
                warningPanel.SetActive(true);

                confirmChangeBtn.gameObject.SetActive(false);
                confirmSucBtn.gameObject.SetActive(false);
                confirmMsgBtn.gameObject.SetActive(true);

                msgText.text = I18N.manager.GetText("NoPermissionRename");
                // False makes the message button only close the dialog.
                setMsgBtnStatus(false);
            }
        }
        else
        {
            beforePanel.SetActive(false);
            afterPanel.SetActive(false);
            warningPanel.SetActive(true);

            confirmChangeBtn.gameObject.SetActive(false);
            confirmSucBtn.gameObject.SetActive(false);
            confirmMsgBtn.gameObject.SetActive(true);

            msgText.text = I18N.manager.GetText("GetVipToRename");
            // True turns the message button into a link to the subscription page.
            setMsgBtnStatus(true);
        }
    }
}
