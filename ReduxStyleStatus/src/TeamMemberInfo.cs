/*
 * One team member's id, nickname and FTP value, marked serializable.
 */
using System;

[Serializable]
public class TeamMemberInfo
{
	public uint id;

	public string nickname;

	public int FTP;
}
