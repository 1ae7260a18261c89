/*
 * Fills one message row from a MessageInfo. The text and colors are copied directly. The icon
 * sprite and icon color are chosen by index, so spIndex and colorIndex must be valid for sps and
 * colors.
 */
using UnityEngine;
using UnityEngine.UI;

public class MessageItem : MonoBehaviour
{
    public Text memberJoinNickname;
    public Image leftIcon;
    public Sprite[] sps;
    public Color[] colors;
    public CanvasGroup cg;

    public void SetContent(MessageInfo info)
    {
        memberJoinNickname.text = info.msg;
        leftIcon.sprite = sps[info.spIndex];
        leftIcon.color = colors[info.colorIndex];
        GetComponent<Image>().color = info.bgColor;
        memberJoinNickname.color = info.textColor;
    }
}
