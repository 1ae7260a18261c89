/*
 * Collects a feedback topic, message and contact text and posts them as JSON to the feedback
 * endpoint. FeedbackBtn instances report clicks to OnSelect, which keeps one topic active. Update
 * enables the send button only while the message has non-blank text. The send button starts
 * SendReq, which builds the body with GartherInfo and shows an alert from the POST callbacks.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;
using System.Collections;
using System;
using Utils;

public class FeedbackDialog : MonoBehaviour
{
    private FeedbackBtn selectedBtn;

    public Button sendBtn;

    public GameObject dia;

    public InputField content;

    public InputField contact;

    public Sprite[] sps;

    // Use this for initialization
    void Start()
    {
        sendBtn.onClick.AddListener(() =>
        {
            StartCoroutine(this.SendReq());
        });
    }

    // Update is called once per frame
    void Update()
    {
        // Runs every frame, so the button's look and state always follow the message field,
        // including after GartherInfo clears it.
        if (content.text.Trim() == String.Empty)
        {
            sendBtn.GetComponentInChildren<Text>().color = Util.ColorFromString("979797FF");
            sendBtn.image.sprite = sps[0];
            sendBtn.image.color = Color.white;
            sendBtn.SetInteractable(false);
        }
        else
        {
            sendBtn.GetComponentInChildren<Text>().color = Color.black;
            sendBtn.image.sprite = sps[1];
            sendBtn.image.color = Util.ColorFromString("#ffd843ff");
            sendBtn.SetInteractable(true);
        }
    }

    public void OnSelect(FeedbackBtn btn)
    {
        // Reselecting the current button leaves it active; choosing a different one deactivates
        // the previous one.
        if (selectedBtn != null && selectedBtn != btn)
        {
            selectedBtn.DeActive();
        }

        selectedBtn = btn;
        selectedBtn.Active();
    }

    private string GartherInfo()
    {

        // Without a selected topic, the subject falls back to the localized ImproveTipc text.
        String subject = I18N.manager.GetText("ImproveTipc");

        if (selectedBtn != null)
        {
            subject = selectedBtn.subject;
        }

        string cont = content.text;

        UInt32 id = GameController.manager.userInfo.id;

        int timestamp = (int)(NetworkController.manager.GetServerTime(Time.fixedTime) / 1000);

        // Computed from the timestamp, and always odd. Example: timestamp 1480000000 gives
        // (2015*3+1230)*2+1 = 14551.
        int __hash = ((timestamp - 1480000000 + 2015) * 3 + 1230) * 2 + 1;

        string connactInfo = contact.text.Trim();

        System.Text.StringBuilder sb = new System.Text.StringBuilder();

        LitJson.JsonWriter jsonWriter = new LitJson.JsonWriter(sb);

        jsonWriter.WriteObjectStart();

        jsonWriter.WritePropertyName("id");
        jsonWriter.Write(id);

        jsonWriter.WritePropertyName("subject");
        jsonWriter.Write(subject);

        jsonWriter.WritePropertyName("content");
        jsonWriter.Write(cont);

        //增加的时间戳，hash，联系方式 

        jsonWriter.WritePropertyName("timestamp");
        jsonWriter.Write(timestamp);

        jsonWriter.WritePropertyName("hash");
        jsonWriter.Write(__hash);

        jsonWriter.WritePropertyName("contact");
        jsonWriter.Write(connactInfo);



        jsonWriter.WriteObjectEnd();

        // Both inputs are emptied as soon as the body is built, before the outcome of the request
        // is known.
        content.text = string.Empty;

        contact.text = string.Empty;

        return sb.ToString();
    }

    private IEnumerator SendReq()
    {
        string url = NetworkController.manager.HttpReqUrl + "/api/v1/feedback";


        sendBtn.interactable = false;

        // The body is the UTF-8 bytes of the JSON from GartherInfo.
        byte[] bytes = System.Text.Encoding.UTF8.GetBytes(GartherInfo());
        yield return StartCoroutine(SmartHTTP.SmartHTTP.POST(url, GameController.manager.serverToken, bytes,
            (LitJson.JsonData data) =>
            {

                sendBtn.interactable = true;

                GameController.manager.infoConfirmAlert.ShowWithText(I18N.manager.GetText("SubmitSuccDesc"), null, null, string.Empty, string.Empty, -1, false, string.Empty);

            },
            (long code) =>
            {
                sendBtn.interactable = true;

                // Only this failure callback also hides the dia object.
                dia.SetActive(false);

                GameController.manager.infoConfirmAlert.ShowWithText(I18N.manager.GetText("NetworkFailReTry"), null, null, string.Empty, string.Empty, -1, false, string.Empty);


            },
            (long code) =>
            {
                sendBtn.interactable = true;
                GameController.manager.infoConfirmAlert.ShowWithText(I18N.manager.GetText("NetworkFailReTry"), null, null, string.Empty, string.Empty, -1, false, string.Empty);
            }));
    }
}
