/*
 * Controls a chat scroll view. ShowAllItem and HideAllItem set a flag and tell every ChatItem
 * under contentPanel to show or hide, and Update fades the background toward opaque or transparent
 * white to match. The view starts scrolled to the bottom.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class HideScrollView : MonoBehaviour
{
    private bool isIn = false;

    public Image contentPanel;
    public ScrollRect scrollView;


    private bool hasScrollToBottom = false;
    public bool isDraging = false;

    public Image background;
    private bool isShow = false;

    public float smooth = 8f;

    public bool showChat = true;

    private bool hasShowContent = true;

    private Color32 showColor = new Color32(255, 255, 255, 255);
    private Color32 hideColor = new Color32(255, 255, 255, 0);

    // Use this for initialization
    void Start()
    {
        // Vertical normalized position 0 is the bottom of a ScrollRect.
        scrollView.verticalNormalizedPosition = 0;
    }

    /// <summary>
    /// 全部显示
    /// </summary>
    public void ShowAllItem()
    {
        isShow = true;
        foreach (Transform item in contentPanel.transform)
        {
            // Each child of contentPanel is expected to carry a ChatItem.
            item.gameObject.GetComponent<ChatItem>().ShowSelf();
        }
    }

    /// <summary>
    /// 全部隐藏
    /// </summary>
    public void HideAllItem()
    {
        isShow = false;
        foreach (Transform item in contentPanel.transform)
        {
            item.gameObject.GetComponent<ChatItem>().HideSelf();
        }
    }

    // Update is called once per frame
    void Update()
    {
        if (isShow)
        {
            background.color = Color.Lerp(background.color, showColor, Time.deltaTime * smooth);
        }
        else
        {
            background.color = Color.Lerp(background.color, hideColor, Time.deltaTime * smooth);
        }
    }

    /// <summary>
    /// A coroutine, so callers must start it with StartCoroutine; waiting for the end of the frame
    /// lets newly added items be laid out before the jump to the bottom.
    /// </summary>
    public IEnumerator ScrollToBottom()
    {
        yield return new WaitForEndOfFrame();
        scrollView.verticalNormalizedPosition = 0;
    }

    public void ShowMapItem()
    {

    }

    public void ShowTeamItem()
    {

    }
}
