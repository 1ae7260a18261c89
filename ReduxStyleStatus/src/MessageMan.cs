/*
 * Builds display records for alert messages and appends them to messageLists in call order. The
 * raw overload takes a colour index directly and uses fixed dark-background colours. The
 * MessageContent overload sets colorIndex to the alert type's value minus one and fixes spIndex at
 * 1. For MinusLap it switches to a light background with dark text.
 */
using System.Collections.Generic;
using UnityEngine;

public class MessageInfo {
    public string msg;
    public int spIndex;
    public int colorIndex;
    public Color bgColor;
    public Color textColor;
}
public class MessageContent {
    public MessageAlertType type;
    public string message;
}
public class MessageMan {
    public readonly List<MessageInfo> messageLists = new List<MessageInfo>();
    public void AddItem(string msg, int spIndex, int msgType) {
        MessageInfo info = new MessageInfo();
        info.msg = msg;
        info.spIndex = spIndex;
        info.colorIndex = msgType;

        info.bgColor = Utils.Util.ColorFromString("#000000", 0.6f);
        info.textColor = Utils.Util.ColorFromString("#97C6FFFF");
        messageLists.Add(info);
    }
    public void AddItem(MessageContent msg) {
        MessageInfo info = new MessageInfo();
        info.msg = msg.message;
        info.spIndex = 1;
        info.colorIndex = (int)msg.type - 1;

        info.bgColor = (msg.type == MessageAlertType.MinusLap)? Utils.Util.ColorFromString("#FFFFFF", 0.8f) : Utils.Util.ColorFromString("#000000", 0.6f);
        info.textColor = Utils.Util.ColorFromString((msg.type == MessageAlertType.MinusLap)? "#222222FF": "#97C6FFFF");
        messageLists.Add(info);
    }
}
