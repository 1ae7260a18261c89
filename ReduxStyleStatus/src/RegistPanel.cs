/*
 * Collects a rider's name, phone and sex for a challenge entry and posts them to the server.
 * SetContent opens the panel, clears both agreement toggles and fetches saved entry details to
 * prefill the form. Start wires listeners that copy the input fields into nam and tele and the sex
 * toggles into sexFlag, so the confirm handler validates those copies rather than reading the
 * fields. A valid form is posted as UTF-8 JSON, and on success the stage list is refreshed through
 * CompetitionBasicUI before the detail panel replaces this one. info is assigned only by
 * SetContent, and the confirm handler reads it, so SetContent must run before confirm is pressed.
 */
using DG.Tweening;  
using Fit;  
using SmartHTTP;  
using System;  
using System.Text;  
using UnityEngine;  
using UnityEngine.UI;  
using Utils;

/// <summary>
/// Sign-up form for a challenge; prefilled from the server and posted back as JSON.
/// </summary>
public class RegistPanel : MonoBehaviour
{
    public Button confirmBtn;
    public Button backBtn;
    public InputField nameText;
    public InputField teleText;

    public Toggle maleToggle;
    public Toggle famleToggle;
    public Toggle stateMentToggle;
    public Toggle noticeToggle;
    public Button stateMentBtn;
    public Button noticeBtn;

    /// <summary>
    /// Set by SetContent; the confirm handler reads symbol and cid from it and adds a tag to it
    /// after a successful entry.
    /// </summary>
    public CompetionInfo info;

    public Image maleToggleBg;
    public Image maleCheckBg;


    public Image famleToggleBg;
    public Image famleCheckBg;

    /// <summary>
    /// 1 is male, 0 is female, matching the server's sex field.
    /// </summary>
    private int sexFlag;
    private bool stateMentFlag;
    /// <summary>
    /// Filled only from the prefill reply, unboxed through long and then narrowed.
    /// </summary>
    private uint uid;
    private bool noticeFlag;
    /// <summary>
    /// nam and tele start empty, so an untouched form fails the name check and then the length
    /// check.
    /// </summary>
    private string nam = "";
    private string tele = "";
    void Start()
    {

        // These only open the shared disclaimer and notice panels; ticking the agreement toggles
        // stays with the rider.
        stateMentBtn.onClick.AddListener(() => {
            CompetitionBasicUI.Instance.disclaimerObj.SetActive(true);

        });
        noticeBtn.onClick.AddListener(() => {
            CompetitionBasicUI.Instance.noticePanelObj.SetActive(true);

        });
        backBtn.onClick.AddListener(() =>
        {
            gameObject.SetActive(false);
        });

        confirmBtn.onClick.AddListener(()=>
        {
            // A sex must be chosen and both agreement toggles ticked before anything else is
            // checked.
            if((maleToggle.isOn == false && famleToggle.isOn == false) || noticeToggle.isOn == false || stateMentToggle.isOn == false)
            {
                GameController.manager.ShowWarningAlert(I18N.manager.GetText("BLS_121"));
                return;
            }
            // Every name failure shows the same BLS_122 message, so the rider is not told which
            // rule failed.
            if(nam == "")
            {
                GameController.manager.ShowWarningAlert(I18N.manager.GetText("BLS_122"));
                return;
            }

            // Any character from nameLimitList in the name rejects it.
            for (var i =0;i< nam.Length; i++ )
            {
                for(int j=0;j < GameController.manager.nameLimitList.Count; j++)
                {
                    if(nam[i] == GameController.manager.nameLimitList[j])
                    {
                        GameController.manager.ShowWarningAlert(I18N.manager.GetText("BLS_122"));
                        return;
                    }
                }
            }



            // The bounds come from Util.minNameLength and Util.maxNameLength, and both checks call
            // JudgeString separately.
            if (nam.JudgeString(Util.minNameLength, Util.maxNameLength) == LengthState.tooLong)
            {
                GameController.manager.ShowWarningAlert( I18N.manager.GetText("BLS_122"));
                return;
            }
            if (nam.JudgeString(Util.minNameLength, Util.maxNameLength) == LengthState.tooShort)
            {
                GameController.manager.ShowWarningAlert(I18N.manager.GetText("BLS_122"));
                return;
            }
            // The phone number must be exactly 11 characters; its content is not checked.
            if (tele.Length != 11)
            {
                GameController.manager.ShowWarningAlert(I18N.manager.GetText("BLS_123"));
                return;
            }

            // The body is one JSON object written with LitJson, with the keys symbol, name, mobile
            // and sex in that order.
            StringBuilder sb = new StringBuilder();
            LitJson.JsonWriter wr = new LitJson.JsonWriter(sb);
            wr.WriteObjectStart();
            wr.WritePropertyName("symbol");
            wr.Write(info.symbol);

            wr.WritePropertyName("name");
            wr.Write(nam);


            wr.WritePropertyName("mobile");
            wr.Write(tele);

            wr.WritePropertyName("sex");
            wr.Write(sexFlag);

            wr.WriteObjectEnd();

            // UTF-8 encoding keeps non-ASCII names intact in the POST body.
            byte[] postBytes = Encoding.UTF8.GetBytes(sb.ToString());
            StartCoroutine(SmartHTTP.SmartHTTP.POST(NetworkController.manager.HttpReqUrl + "/api/v2/match/challenge/entry/information",GameController.manager.serverToken, postBytes, (dt) =>
            {
                 Debug.Log(dt.ToJson());

                // After a successful entry the stage list is refreshed, and only then is the
                // detail panel shown and the challenge tagged as enrolled.
                CompetitionBasicUI.Instance.FetchLegsInfo(info.cid, () =>
                {
                    CompetitionBasicUI.Instance.detailPanel.ShowConpetitionDetail(info);
                    gameObject.SetActive(false);
                    // Both this form and the introduce panel close, which leaves the detail panel
                    // in view.
                    CompetitionBasicUI.Instance.introducePanel.gameObject.SetActive(false);
                    info.tags.Add("enrolled");
                } );

            }, (code) =>
            {
                 // Failures are only logged; the form stays open with no message to the user.
                 Debug.Log(code);

            }));


        });

        maleToggle.onValueChanged.AddListener((isOn) =>
        {
            // The two toggles are expected to be in one group, so each handler also repaints the
            // other option's colours.
            sexFlag = isOn == true ? 1 : 0;
            if (isOn)
            {
                // The first colour marks the chosen option and the second the other one.
                maleToggleBg.color = Util.ColorFromString("#FFD836FF");
                maleCheckBg.color = Util.ColorFromString("#FFD836FF");

                famleToggleBg.color = Util.ColorFromString("#7C97C7FF");
                famleCheckBg.color = Util.ColorFromString("#7C97C7FF");

            }
            else
            {
                maleToggleBg.color = Util.ColorFromString("#7C97C7FF");
                maleCheckBg.color = Util.ColorFromString("#7C97C7FF");

                famleToggleBg.color = Util.ColorFromString("#FFD836FF");
                famleCheckBg.color = Util.ColorFromString("#FFD836FF");
            }
        });
        famleToggle.onValueChanged.AddListener((isOn) =>
        {
            // This mirrors the male handler with the values reversed: on gives 0 and off gives 1.
            sexFlag = isOn == true ? 0 : 1;
            if (isOn)
            {
                maleToggleBg.color = Util.ColorFromString("#7C97C7FF");
                maleCheckBg.color = Util.ColorFromString("#7C97C7FF");


                famleToggleBg.color = Util.ColorFromString("#FFD836FF");
                famleCheckBg.color = Util.ColorFromString("#FFD836FF");
            }
            else
            {
                maleToggleBg.color = Util.ColorFromString("#FFD836FF");
                maleCheckBg.color = Util.ColorFromString("#FFD836FF");


                famleToggleBg.color = Util.ColorFromString("#7C97C7FF");
                famleCheckBg.color = Util.ColorFromString("#7C97C7FF");
            }
        });

        stateMentToggle.onValueChanged.AddListener((isOn) =>
        {
            stateMentFlag = isOn;
        });

        noticeToggle.onValueChanged.AddListener((isOn) =>
        {
            noticeFlag = isOn;
        });

        nameText.onValueChanged.AddListener(name =>
        {
            nam = name;
        });

        // The lambda parameter hides the field, so the field has to be reached through this.
        teleText.onValueChanged.AddListener(tele =>
        {
            this.tele = tele;
        });
    }



    /// <summary>
    /// Opens the form with both agreements cleared, then prefills the rider's saved details if the
    /// server has them.
    /// </summary>
    public void SetContent(CompetionInfo info)
    {
        gameObject.SetActive(true);
        this.info = info;

        // Consent is cleared each time the form opens, so it must be given again on every entry.
        noticeToggle.isOn = false;
        stateMentToggle.isOn = false;
        StartCoroutine(SmartHTTP.SmartHTTP.GET(NetworkController.manager.HttpReqUrl + "/api/v2/match/challenge/entry/information", GameController.manager.serverToken, (data) =>
        {
            Debug.Log(data.ToJson());
            try
            {
                // Any missing or mistyped field throws into the catch, leaving the remaining
                // fields as they were.
                uid = (uint)(long)data["uid"];
                // Setting text on an InputField raises onValueChanged, and the listeners from
                // Start then copy these values into nam and tele.
                nameText.text = (string)data["name"];
                teleText.text = (string)data["mobile"];
                sexFlag = (int)data["sex"];
                // Setting isOn also raises the toggle listeners, which update sexFlag and the
                // colours before the branch below sets them again.
                maleToggle.isOn = sexFlag == 1;
                famleToggle.isOn = sexFlag == 0;
                // Any sex value other than 1 takes the female branch; for example, 2 turns the
                // female toggle on here, and its listener then sets sexFlag to 0.
                if (sexFlag == 1)
                {
                    maleToggleBg.color = Util.ColorFromString("#FFD836FF");
                    maleCheckBg.color = Util.ColorFromString("#FFD836FF");

                    famleToggleBg.color = Util.ColorFromString("#7C97C7FF");
                    famleCheckBg.color = Util.ColorFromString("#7C97C7FF");
                    this.maleToggle.isOn = true;
                    this.famleToggle.isOn = false;
                }
                else
                {
                    maleToggleBg.color = Util.ColorFromString("#7C97C7FF");
                    maleCheckBg.color = Util.ColorFromString("#7C97C7FF");


                    famleToggleBg.color = Util.ColorFromString("#FFD836FF");
                    famleCheckBg.color = Util.ColorFromString("#FFD836FF");
                    this.maleToggle.isOn = false;
                    this.famleToggle.isOn = true;
                }
            }
            catch (Exception e)
            {
                Debug.Log(e);
            }
        }, (code) =>
        {
            Debug.Log(code);
        }));
    }


}
