/*
 * Renders one customer service message. SetContent writes the content, the nickname and the time
 * formatted as yyyy.MM.dd. HH:mm:ss, then picks colours by sender. Messages with replyer above
 * zero get the systemBg sprite and #FFD843; all others get selfBg and #8CA6D8. In both cases the
 * nickname is opaque, the time has alpha 0.3 and the content alpha 0.7.
 */
using ReduxStyleStatus;
using UnityEngine;
using UnityEngine.UI;
using Utils;

public class CustomMessageItem : MonoBehaviour
{
    public Text messageItem_Content;
    public Text messageItem_Time;
    public Text messageItem_NickName;
    public Image messageItem_Bg;
    public Sprite systemBg;
    public Sprite selfBg;
    // Use this for initialization
    void Start () {
	}
	
	// Update is called once per frame
	void Update () {
		
	}

    public void SetContent(CustomServiceInfo info)
    {
        messageItem_Content.text = info.content;
        messageItem_Time.text = Util.TimeStampToTimeStr(info.time, "yyyy.MM.dd. HH:mm:ss");
        messageItem_NickName.text = info.nickname;
        if (info.replyer > 0)
        {
            messageItem_Bg.sprite = systemBg;
            this.messageItem_NickName.color = Util.ColorFromString("#FFD843", 1f);
            this.messageItem_Time.color = Util.ColorFromString("#FFD843", 300 / 1000.0f);
            this.messageItem_Content.color = Util.ColorFromString("#FFD843", 700 / 1000.0f);
        }
        else
        {
            messageItem_Bg.sprite = selfBg;
            this.messageItem_NickName.color = Util.ColorFromString("#8CA6D8", 1f);
            this.messageItem_Time.color = Util.ColorFromString("#8CA6D8", 300 / 1000.0f);
            this.messageItem_Content.color = Util.ColorFromString("#8CA6D8", 700 / 1000.0f);
        }
    }
    
}
