/*
 * Turns queued messages from the shared message manager into alert items stacked under a parent,
 * then animates the oldest one away. CheckMessage drains messageLists. When more than one child is
 * present and no animation is running, it shrinks a placeholder by 48 units over one second. When
 * that finishes, the first item is destroyed if the placeholder reached zero, the placeholder is
 * reset to 48 or 96, and resetAnim clears the busy flag after msgStayTime seconds. In workout
 * modes, Start moves the panel to a bottom-left anchor at workoutTrans.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Utils;
using DG.Tweening;

public class MessageAlertUI : MonoBehaviour
{
    public MessageItem messageItem;
    public Transform messegeAlertParent;
    /// <summary>
    /// Negative values are ignored, so the stay delay never drops below zero.
    /// </summary>
    public float MsgStayTime
    {
        get { return msgStayTime; }
        set
        {
            if (value < 0)
                return;
            msgStayTime = value;
        }
    }
    private float msgStayTime = 1f;
    bool showNewMemberAnim = false;

    public Image placeHolderImg;

    public Transform workoutTrans;

    void Start()
    {
        //若当前为体能课程模式需要做出ui变化
        if (GameController.manager.CurMatchType == MatchType.Workout ||
               GameController.manager.CurMatchType == MatchType.TeamWorkout)
        {
            gameObject.GetComponent<RectTransform>().pivot = new Vector2(0f, 0f);
            gameObject.GetComponent<RectTransform>().position = new Vector2(10, 111);
            gameObject.GetComponent<RectTransform>().anchorMax = new Vector2(0f, 0f);
            gameObject.GetComponent<RectTransform>().anchorMin = new Vector2(0f, 0f);
            transform.position = workoutTrans.position;
            messegeAlertParent.GetComponent<VerticalLayoutGroup>().childAlignment = TextAnchor.UpperLeft;
        }
    }
    public void CheckMessage()
    {
        for (int i = 0; i < GameController.manager.messageMan.messageLists.Count; i++)
        {
            MessageItem item = Instantiate(messageItem);
            item.SetContent(GameController.manager.messageMan.messageLists[i]);
            item.transform.SetParent(messegeAlertParent, false);
        }
        GameController.manager.messageMan.messageLists.Clear();
        if (!showNewMemberAnim && messegeAlertParent.childCount > 1)
        {
            // This flag blocks a second shrink animation until resetAnim clears it, even if
            // CheckMessage is called again meanwhile.
            showNewMemberAnim = true;

            var items = messegeAlertParent.GetComponentsInChildren<MessageItem>();

            // The first item fades only when the placeholder is at 48. From 96, one shrink leaves
            // 48 and the item stays. From 48, the shrink reaches 0 and the item is then destroyed.
            if (Mathf.Approximately(placeHolderImg.GetComponent<RectTransform>().sizeDelta.y, 48f))
            {
                DOTween.To(() => items[0].GetComponent<CanvasGroup>().alpha, x => items[0].GetComponent<CanvasGroup>().alpha = x, 0f, 1f);
            }

            var tweener = DOTween.To(() => placeHolderImg.GetComponent<RectTransform>().sizeDelta,
                          x => placeHolderImg.GetComponent<RectTransform>().sizeDelta = x,
                          new Vector2(placeHolderImg.GetComponent<RectTransform>().sizeDelta.x, placeHolderImg.GetComponent<RectTransform>().sizeDelta.y - 48),
                          1);
            tweener.Pause();
            tweener.SetEase(Ease.Linear);
            tweener.OnComplete(() =>
            {
                if (Mathf.Approximately(placeHolderImg.GetComponent<RectTransform>().sizeDelta.y, 0))
                {
                    items[0].transform.SetParent(null);
                    Destroy(items[0].gameObject);
                }
                // After a cycle the height becomes 48 if more than one child remains and 96
                // otherwise. That decides whether the next item leaves after one shrink or two.
                placeHolderImg.GetComponent<RectTransform>().sizeDelta = new Vector2(placeHolderImg.GetComponent<RectTransform>().sizeDelta.x, (messegeAlertParent.childCount > 1 ? 48 : 96));
                StartCoroutine(resetAnim());
            });
            tweener.PlayForward();
        }
    }

    IEnumerator resetAnim()
    {
        yield return new WaitForSecondsRealtime(msgStayTime);
        showNewMemberAnim = false;
    }
}
