/*
 * Holds the team list and the joined team in memory. ParseAllTeams replaces both from the server's
 * team array, and parseAllPlayers fills one team's member list. JoinTeam, LeaveTeamWithID and
 * RemoveTeam change the same state locally after TeamDes's server calls succeed. TeamContainer and
 * TeamDes read currentTeam and teamLists to decide which rows and buttons to show.
 */
using System;
using System.Collections.Generic;
using LitJson;
using UnityEngine;

public class TeamManager
{
	public TeamInfo currentTeam;

	public List<TeamInfo> teamLists = new List<TeamInfo>();

	public void ParseAllTeams(JsonData data)
	{
		// Both lists are reset before parsing. An exception partway through leaves the teams
		// parsed so far in place and is rethrown after logging.
		teamLists.Clear();
		currentTeam = null;
		Debug.Log(JsonMapper.ToJson(data));
		try
		{
			for (int i = 0; i < data.Count; i++)
			{
				JsonData jsonData = data[i];
				TeamInfo teamInfo = new TeamInfo();
				teamInfo.name = (string)jsonData["name"];
				teamInfo.creater = (string)jsonData["creater"];
				// Numeric ids are read as long and then narrowed to uint.
				teamInfo.createrID = (uint)(long)jsonData["createrId"];
				// The "public" field is numeric, and any positive value means public.
				teamInfo.isPublic = (int)jsonData["public"] > 0;
				teamInfo.number = (uint)(long)jsonData["number"];
				teamInfo.teamID = (uint)(long)jsonData["teamId"];
				// A missing or non-boolean "joined" field counts as not joined.
				try
				{
					teamInfo.isJoined = (bool)jsonData["joined"];
				}
				catch
				{
					teamInfo.isJoined = false;
				}
				teamInfo.status = (uint)(long)jsonData["status"];
				teamLists.Add(teamInfo);
				// If several teams are marked joined, the last one becomes currentTeam.
				if (teamInfo.isJoined)
				{
					currentTeam = teamInfo;
				}
			}
		}
		catch (Exception ex)
		{
			Debug.LogError(ex.Message);
			throw ex;
		}
	}

	/// <summary>
	/// Clears the joined team regardless of which team is removed, then drops the first entry with
	/// a matching teamID.
	/// </summary>
	public void RemoveTeam(TeamInfo t)
	{
		currentTeam = null;
		for (int i = 0; i < teamLists.Count; i++)
		{
			if (teamLists[i].teamID == t.teamID)
			{
				teamLists.RemoveAt(i);
				break;
			}
		}
	}

	public void AddTeam(TeamInfo t)
	{
		teamLists.Add(t);
	}

	/// <summary>
	/// Marks only the matching team as joined and clears the flag on all others. The user is added
	/// to that team's members.
	/// </summary>
	public void JoinTeam(TeamInfo t)
	{
		for (int i = 0; i < teamLists.Count; i++)
		{
			if (teamLists[i].teamID == t.teamID)
			{
				teamLists[i].isJoined = true;
				TeamMemberInfo teamMemberInfo = new TeamMemberInfo();
				teamMemberInfo.id = GameController.manager.userInfo.id;
				teamMemberInfo.nickname = GameController.manager.userInfo.nickname;
				// An FTP of 0 is replaced by 150. Otherwise it is truncated, so 212.7 becomes 212.
				teamMemberInfo.FTP = ((!(GameController.manager.userInfo.FTP == 0f)) ? ((int)GameController.manager.userInfo.FTP) : 150);
				teamLists[i].playerInfoList.Add(teamMemberInfo);
				currentTeam = teamLists[i];
			}
			else
			{
				teamLists[i].isJoined = false;
			}
		}
	}

	public void LeaveTeamWithID(TeamInfo t, uint userID)
	{
		// Only the first member with this id is removed.
		for (int i = 0; i < t.playerInfoList.Count; i++)
		{
			if (t.playerInfoList[i].id == userID)
			{
				t.playerInfoList.RemoveAt(i);
				break;
			}
		}
		// When the current user leaves, no team stays joined.
		if (userID == GameController.manager.userInfo.id)
		{
			for (int j = 0; j < teamLists.Count; j++)
			{
				teamLists[j].isJoined = false;
			}
			currentTeam = null;
		}
	}

	public void parseAllPlayers(JsonData data, TeamInfo team)
	{
		// The member list is cleared first. A malformed entry stops the loop with the entries
		// parsed before it kept, and the exception is rethrown.
		team.playerInfoList.Clear();
		for (int i = 0; i < data.Count; i++)
		{
			try
			{
				JsonData jsonData = data[i];
				TeamMemberInfo teamMemberInfo = new TeamMemberInfo();
				teamMemberInfo.id = (uint)(long)jsonData["id"];
				teamMemberInfo.nickname = (string)jsonData["nickname"];
				teamMemberInfo.FTP = (int)jsonData["FTP"];
				team.playerInfoList.Add(teamMemberInfo);
			}
			catch (Exception ex)
			{
				Debug.LogError(ex.Message);
				throw ex;
			}
		}
	}
}
