/*
 * Describes a circle room, including its member list and chat messages. roomType defaults to
 * Custom, and both lists start empty rather than null.
 */
using System.Collections.Generic;
using UnityEngine;

public class CircleRoomInfo
{
    public uint tid;
    public string name;
    public int type;
    public int state;
    public uint createrId;
    public string creater;
    public int number;
    public int map;
    public string password;
    public int elap;
    public CircleRoomType roomType = CircleRoomType.Custom;
    public List<CircleMemberInfo> members = new List<CircleMemberInfo>();
    public List<CircleRoomChatInfo> chatInfos = new List<CircleRoomChatInfo>();
}

/// <summary>
/// Holds the name, type, elap, map and passwd values used when creating a room.
/// </summary>
public class CreateRoomInfo
{
    public string name;
    public int type;
    public int elap;
    public int map;
    public string passwd;
};
