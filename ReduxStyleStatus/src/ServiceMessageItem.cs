/*
 * Fills one chat row from a ServiceMessageInfo. A replayer of -1 shows the current user's nickname
 * in one color, while any other value shows a localized name in another. Content and the formatted
 * timestamp follow.
 */
using UnityEngine;
using UnityEngine.UI;

public class ServiceMessageItem : MonoBehaviour
{
    public Text nameText;
    public Text timeText;
    public Text contentText;

    public ServiceMessageInfo info;

    public void SetContent(ServiceMessageInfo info)
    {
        this.info = info;
        if (info.replayer == -1)
        {
            this.nameText.text = GameController.manager.userInfo.nickname;
            this.nameText.color = Utils.Util.ColorFromString("#7C97C7");
        }
        else
        {
            this.nameText.text = I18N.manager.GetText("BLS_846");
            this.nameText.color = Utils.Util.ColorFromString("#FFD836");
        }
        this.contentText.text = info.content;
        timeText.text = Utils.Util.TimeStampToTimeStr(info.timeStamp, "yyyy.MM.dd.HH:mm:ss");
    }
}
