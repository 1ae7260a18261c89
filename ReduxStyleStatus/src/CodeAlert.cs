/*
 * Runs the activation code dialog. The code typed into codeInput is posted as JSON to the server,
 * and the reply either turns the dialog to its result side or shows an error text through
 * HomePageReducer. Visibility and the message live in HomePageStatus. Update copies codeErrorMsg
 * into codeMsgText and shows or hides the CanvasGroup from showCodeAlert whenever the status is
 * dirty. The charge button can be pressed only while the trimmed input is non-empty, and both the
 * close and confirm buttons restore the front side with empty texts.
 */
using System;
using System.Text;
using ReduxStyleStatus;
using SmartHTTP;
using UnityEngine;
using UnityEngine.UI;
using Utils;
using Debug = UnityEngine.Debug;

public class CodeAlert : UIComponent
{
    public Button codeCloseBtn;
    public Button codeChargeBtn;
    public Text chargeBtnText;
    public Button codeConfirmBtn;
    public Text codeMsgText;
    public Text codeContentText;
    public InputField codeInput;
    public GameObject codeForeGo;
    public GameObject codeBackGo;
    public Image markIcon;
    /// <summary>
    /// Taken from the same object in Start; Util.SetCanvasGroupState uses it to show or hide the
    /// whole dialog.
    /// </summary>
    private CanvasGroup cg;
    private HomePageReducer homePageReducer;

    #region unity calls

    void Start()
    {
        cg = GetComponent<CanvasGroup>();
        homePageReducer = ReduxStyleStatus.GameStatusManager.Inst().GetReducer<HomePageReducer>();
        WatchForStatus(homePageReducer.GetCurrentStatus());
        // Seeds the message with the input prompt so the dialog opens with that text.
        homePageReducer.ShowCodeMsg(I18N.manager.GetText("InputCode"), true);
        codeCloseBtn.onClick.AddListener(() =>
            {
                codeInput.text = String.Empty;
                codeContentText.text = String.Empty;
                codeForeGo.SetActive(true);
                codeBackGo.SetActive(false);
                codeInput.text = String.Empty;
                SetChargeBtnStatus(false);
                codeChargeBtn.gameObject.SetActive(true);
                codeConfirmBtn.gameObject.SetActive(false);
                homePageReducer.HideCodeAlert();
                homePageReducer.ShowCodeMsg(I18N.manager.GetText("InputCode"), true);
            });

        codeInput.onValueChanged.AddListener((s) =>
            {
                // Whitespace-only input counts as empty, so the charge button stays disabled for
                // it.
                SetChargeBtnStatus(s.Trim() != String.Empty);
            });

        codeChargeBtn.onClick.AddListener(() =>
            {
                var inputCode = codeInput.text.Trim();
                StringBuilder sb = new StringBuilder();
                // Builds the body {"code": trimmed input} and posts it as UTF-8 with the server
                // token to the code use endpoint.
                LitJson.JsonWriter w = new LitJson.JsonWriter(sb);
                w.WriteObjectStart();
                w.WritePropertyName("code");
                w.Write(inputCode);
                w.WriteObjectEnd();
                byte[] bs = Encoding.UTF8.GetBytes(sb.ToString());
                StartCoroutine(SmartHTTP.SmartHTTP.POST(NetworkController.manager.HttpReqUrl + "/api/v2/acode/use", GameController.manager.serverToken, bs, data =>
                    {
                        Debug.Log("data : " + data);
                        // On success the reply's msg field is shown on the back side, and the
                        // charge button is swapped for the confirm button.
                        codeContentText.text = (string)data["msg"];
                        codeForeGo.SetActive(false);
                        codeBackGo.SetActive(true);
                        codeChargeBtn.gameObject.SetActive(false);
                        codeConfirmBtn.gameObject.SetActive(true);
                    }, code =>
                    {
                        Debug.Log(code);
                        markIcon.gameObject.SetActive(true);
                        // HTTP 403, 404 and 422 each get their own localized message. The mark
                        // icon shows for every failure, but any other code leaves the message text
                        // unchanged.
                        if (code == 403)
                        {
                            homePageReducer.ShowCodeMsg(I18N.manager.GetText("ActiveCodeInvalid"), true);
                        }
                        else if (code == 404)
                        {
                            homePageReducer.ShowCodeMsg(I18N.manager.GetText("ActiveCodeNotExist"), true);
                        }
                        else if (code == 422)
                        {
                            homePageReducer.ShowCodeMsg(I18N.manager.GetText("ActiveCodeError"), true);
                        }
                    }, null));
            });

        codeConfirmBtn.onClick.AddListener(() =>
            {
                codeInput.text = String.Empty;
                codeContentText.text = String.Empty;
                codeForeGo.SetActive(true);
                codeBackGo.SetActive(false);
                codeChargeBtn.gameObject.SetActive(true);
                codeConfirmBtn.gameObject.SetActive(false);
                homePageReducer.HideCodeAlert();
                homePageReducer.ShowCodeMsg(I18N.manager.GetText("InputCode"), true);
            });
        // Starts disabled, since the input is empty at startup.
        SetChargeBtnStatus(false);
    }

    private void Update()
    {
        if (!isDirty)
        {
            return;
        }

        HomePageStatus status = homePageReducer.GetCurrentStatus();
        homePageReducer.ShowCodeMsg(I18N.manager.GetText("InputCode"), false);
        ShowMessage(status.codeErrorMsg);
        Util.SetCanvasGroupState(status.showCodeAlert, cg);
    }

    #endregion

    private void SetChargeBtnStatus(bool notEmpyt)
    {
        codeChargeBtn.interactable = notEmpyt;
        // Colour and interactable state follow the same flag. An empty input also hides the mark
        // icon and restores the prompt message.
        codeChargeBtn.GetComponent<Image>().color = notEmpyt ? "#FF6C08FF".ColorFromString() : "#333333FF".ColorFromString();
        chargeBtnText.color = notEmpyt ? Color.white : "#999999FF".ColorFromString();
        if (!notEmpyt)
        {
            markIcon.gameObject.SetActive(false);
            homePageReducer.ShowCodeMsg(I18N.manager.GetText("InputCode"), true);
        }
    }

    public void ShowMessage(string msg)
    {
        codeMsgText.text = msg;
    }
}
