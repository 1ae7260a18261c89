/*
 * One chat message in a room, as kept in CircleRoomInfo.chatInfos.
 */
using UnityEngine;

public class CircleRoomChatInfo
{
    public uint id;
    public uint tid;
    public string content;
    public string time;
};
