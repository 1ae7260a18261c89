/*
 * Plain data for one team as parsed from the server list, plus its members.
 */
using System.Collections.Generic;

public class TeamInfo
{
	public string name;

	public bool isPublic;

	public string creater;

	public uint createrID;

	public uint number;

	public uint teamID;

	public List<TeamMemberInfo> playerInfoList = new List<TeamMemberInfo>();

	public bool isJoined;

	public uint status;
}
