/*
 * Combat member entry in combatMan.members; the chase panels read its nickname, country and
 * weight.
 */
using UnityEngine;

public class CombatMemberInfo
{
    public uint id;
    public string nickname;
    public string country;
    public float weight;
    public int teamId;
}
