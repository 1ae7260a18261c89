/*
 * One member of a circle room, as kept in CircleRoomInfo.members.
 */
using UnityEngine;
public class CircleMemberInfo
{
    public uint id;
    public int usergroup;
    public string nickname;
    public string country;
    public int weight;
    public string avatarId;
    public int experience;
};
