/*
 * Runs a customer service chat. On enable it clears the list and loads the latest messages. The
 * send button posts the input text and appends it locally on success, and scrolling to the top
 * requests messages older than the first item's timestamp and inserts them above. Update appends
 * messages queued in IndexReducer's customMessageList and then empties that queue. Paging waits
 * while requestData is set, and the pivot of messageParent is switched so the content grows
 * downward when appending and upward when prepending.
 */
using Models;
using SmartHTTP;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using UnityEngine.UI;
using Utils;

using LitJson;
using DG.Tweening;

public class ServiceUI : ReduxStyleStatus.UIComponent
{
    public Button backBtn;
    public Button sendBtn;
    public ServiceMessageItem messageItem;
    /// <summary>
    /// Message items in display order; items[0] supplies the timestamp for paging.
    /// </summary>
    public List<ServiceMessageItem> items;
    public Transform messageParent;
    public InputField messageInputField;
    public GameObject tipObj;
    
    /// <summary>
    /// Mirror of the input field text, updated on every change.
    /// </summary>
    private string content = "";
    /// <summary>
    /// Guards against overlapping requests; set before each send or page request and cleared 1.5 s
    /// after a reply by resetDataFlag, or at once when the request fails.
    /// </summary>
    private bool requestData = false;
    public ScrollRect scroView;

    /// <summary>
    /// Cached in Awake so the listeners set up in Start and Update all use this reducer.
    /// </summary>
    public ReduxStyleStatus.IndexReducer reducer;

    private void Awake()
    {
        reducer = ReduxStyleStatus.GameStatusManager.Inst().GetReducer<ReduxStyleStatus.IndexReducer>();
    }
    private void Start()
    {
        backBtn.onClick.AddListener(() =>
        {
            reducer.SetShowPage(PageType.Index);
            // Queued messages are dropped on leaving so they are not appended on the next visit.
            reducer.GetCurrentStatus().customMessageList.Clear();
        });

        sendBtn.onClick.AddListener(() =>
        {
            // Checked on the raw text, so 500 characters pass and 501 fail, spaces included;
            // whitespace-only input clears the field and sends nothing.
            if (content.Length > 500)
            {
                GameController.manager.infoConfirmAlert.ShowWithText(I18N.manager.GetText("BLS_350"));
                return;
            }

            if (content.Trim() == "")
            {
                GameController.manager.ShowWarningAlert(I18N.manager.GetText("BLS_351"));
                messageInputField.text = "";
                return;
            }

            requestData = true;
            StringBuilder stringBuilder = new StringBuilder();
            JsonWriter writer = new JsonWriter(stringBuilder);
            writer.WriteObjectStart();
            writer.WritePropertyName("content");
            writer.Write(content.Trim());
            writer.WriteObjectEnd();

            var bodt = Encoding.UTF8.GetBytes(stringBuilder.ToString());
            StartCoroutine(SmartHTTP.SmartHTTP.POST(NetworkController.manager.HttpReqUrl + "/api/v2/customer/service", GameController.manager.serverToken, bodt, jd =>
            {
                // A top pivot makes the new message at the end extend the content downward.
                messageParent.GetComponent<RectTransform>().pivot = new Vector2(0.5f, 1);
                
                Debug.Log(jd);
                StartCoroutine(resetDataFlag());
                ServiceMessageInfo info = new ServiceMessageInfo();
                info.uid = GameController.manager.userInfo.id;
                info.timeStamp = NetManager.GetTime() / 1000;
                // Uses the content as typed, not the trimmed text that was sent.
                info.content = content;
                ServiceMessageItem messageTemp = GameObject.Instantiate(messageItem);
                messageTemp.SetContent(info);
                items.Add(messageTemp);
                messageTemp.transform.SetParent(messageParent, false);
                messageInputField.text = "";
                // Tweens to 0, the bottom, over 0.5 s to reveal the new message.
                DG.Tweening.DOTween.To(() => scroView.verticalNormalizedPosition, 
                    (x) => scroView.verticalNormalizedPosition = x,
                    0f, 0.5f);
            }, code =>
            {
                Debug.LogError(code);
                requestData = false;
            }));
        });

        messageInputField.onValueChanged.AddListener((string value) => { content = value; });

        scroView.onValueChanged.AddListener(value =>
        {
            // Fires at the top edge (1) only with no pending request and at least one item, since
            // items[0] supplies the timestamp sent to the server.
            if (scroView.verticalNormalizedPosition >= 1f && !requestData && items.Count > 0)
            {
                requestData = true;

                StartCoroutine(SmartHTTP.SmartHTTP.GET(NetworkController.manager.HttpReqUrl + "/api/v2/customer/service?timestamp=" + items[0].info.timeStamp,
                    GameController.manager.serverToken, data =>
                {
         
                // A bottom pivot makes items inserted at the top push upward while the visible
                // messages stay in place.
                messageParent.GetComponent<RectTransform>().pivot = new Vector2(0.5f, 0);
                    StartCoroutine(resetDataFlag());
                    // Moves just off the top edge so the top check does not match again until the
                    // user scrolls up.
                    scroView.verticalNormalizedPosition = 0.99f;
                    Debug.Log(data.ToJson());
                    // Each entry is inserted at index 0 and as the first sibling, so the last
                    // entry in data ends up at the top.
                    for (int i = 0; i < data.Count; ++i)
                    {
                        JsonData d = data[i];
                        ServiceMessageInfo info = new ServiceMessageInfo();
                        if (info.timeStamp > items[0].info.timeStamp)
                        {
                            break;
                        }
                        info.uid = (uint) (long) d["uid"];
                        info.content = (string) d["content"];
                        info.timeStamp = (long) d["timestamp"];
                        // replyer may be absent; a failed read leaves replayer at its default.
                        try
                        {
                            info.replayer = (int) d["replyer"];
                        }
                        catch
                        {
                            
                        }

                        ServiceMessageItem messageTemp = GameObject.Instantiate(messageItem);
                        messageTemp.SetContent(info);
                        items.Insert(0, messageTemp);
                        messageTemp.transform.SetParent(messageParent, false);
                        messageTemp.transform.SetAsFirstSibling();
                    }
             DG.Tweening.DOTween.To(() =>scroView.verticalNormalizedPosition, 
                x => scroView.verticalNormalizedPosition = x,
                1f, 1f);

                }, code =>
                {
                    Debug.LogError(code);
                    requestData = false;
                }));
            }
        });
    }
    
    
    /// <summary>
    /// Reloads from scratch each time the panel opens and sets the stored message count for this
    /// user to 0.
    /// </summary>
    private void OnEnable()
    {
        FetchMessage();
        messageParent.GetComponent<RectTransform>().pivot = new Vector2(0.5f, 1);
        PlayerPrefs.SetInt("messageCount" + GameController.manager.userInfo.id, 0);
    }

    void Update()
    {
        // tipObj shows only while messageParent has no children.
        tipObj.SetActiveFast(messageParent.transform.childCount == 0);
        if(!isDirty)
            return;
        // Queued messages are appended in order, the view tweens to the bottom, and the queue is
        // cleared so they are not appended twice.
        for (int i = 0; i < reducer.GetCurrentStatus().customMessageList.Count; ++i)
        {
            ServiceMessageItem messageTemp = GameObject.Instantiate(messageItem);
            messageTemp.SetContent(reducer.GetCurrentStatus().customMessageList[i]);
            messageTemp.transform.SetParent(messageParent, false);
            items.Add(messageTemp);
        }

        DG.Tweening.DOTween.To(() => scroView.verticalNormalizedPosition, 
            (x) => scroView.verticalNormalizedPosition = x,
            0f, 0.5f);

        reducer.GetCurrentStatus().customMessageList.Clear();
    }
    
    private void FetchMessage()
    {
        // items is cleared before the request, so the list stays empty until the reply arrives.
        items.Clear();
        Util.DeleteChildren(messageParent, 0);
        StartCoroutine(SmartHTTP.SmartHTTP.GET(NetworkController.manager.HttpReqUrl + "/api/v2/customer/service", GameController.manager.serverToken, data =>
        {
            Debug.Log(data.ToJson());
            // Walks data backwards, so items and children are built in the reverse of the server
            // order.
            for (int i = data.Count-1; i > -1 ; --i)
            {
                JsonData d = data[i];
                ServiceMessageInfo info = new ServiceMessageInfo();
                info.uid = (uint)(long)d["uid"];
                info.content = (string)d["content"];
                info.timeStamp = (long)d["timestamp"];
                try
                {
                    info.replayer = (int) d["replyer"];
                }
                catch
                {
                }

                ServiceMessageItem messageTemp = GameObject.Instantiate(messageItem);
                messageTemp.SetContent(info);
                items.Add(messageTemp);
                messageTemp.transform.SetParent(messageParent, false);
            }
                DG.Tweening.DOTween.To(() => scroView.verticalNormalizedPosition, 
                (x) => scroView.verticalNormalizedPosition = x,
                0f, 0.5f);
        }, code =>
        {
            Debug.LogError(code);
        }));
    }
    
    
    /// <summary>
    /// Waits 1.5 s of unscaled time, so it still finishes when timeScale is 0, then allows paging
    /// again and hides the loader.
    /// </summary>
    IEnumerator resetDataFlag()
    {
        yield return new WaitForSecondsRealtime(1.5f);
        requestData = false;
        GameController.manager.loadingUI.Hide();
    }
}
