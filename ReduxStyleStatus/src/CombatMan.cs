/*
 * Holds the client-side state of a circle match and fills it from LitJson payloads: the room list,
 * the current room and its members, the match setup, live ranks, final results and per-player
 * result stats. ParseMatchInfo must run before ParseRankInfo, ParseResultInfo and the team-score
 * methods, because those look players up in members by id and throw on an id it lacks. The
 * team-score methods read circleMatchRankList or circleMatchResultList and write each team's
 * summed score back into teamInfos. CompelteLanveVia counts completed laps from the local player's
 * accumulated distance, using the first-lap offset that ParseMatchInfo sets.
 */
using System;
using System.Collections.Generic;
using LitJson;
using Newtonsoft.Json.Linq;
using sync_messages;
using UI;
using UnityEngine;

public class CombatMan
{
	public CombatControl theCtrl;

	public bool isOn;

	public uint totalLap;

	/// <summary>
	/// Set only by AddFinalLap; the commentary view reads it to switch on its added-lap markers.
	/// </summary>
	public bool isFinalAddLap;

	/// <summary>
	/// Extra distance added to the first lap's threshold in CompelteLanveVia; set by ParseMatchInfo
	/// for non-Chase matches and zeroed once the first lap completes.
	/// </summary>
	private float first_lap_dis_add;

	public string matchName;

	public CircleMatchType matchType;

	public int mapId;

	public int rid;

	public bool isCommentate;

	public float startDistance;

	public long rstart;

	public float offset;

	/// <summary>
	/// Id of the first parsed member; in team matches it and secondMemberId are overwritten per
	/// team, so they end as the first two members of the last team.
	/// </summary>
	public uint firstMemberId;

	public uint secondMemberId;

	public CircleSummaryInfo summaryInfo = new CircleSummaryInfo();

	public Dictionary<uint, CircleMatchPlayerResultInfo> cmPlayerResults = new Dictionary<uint, CircleMatchPlayerResultInfo>();

	public uint finished_lap;

	public Dictionary<int, CircleMatchTeamInfo> teamInfos = new Dictionary<int, CircleMatchTeamInfo>();

	public List<int> teamIdList = new List<int>();

	/// <summary>
	/// Stays -1 until ParseMatchInfo finds the local user in a team's member list.
	/// </summary>
	public int selfTeamId = -1;

	public Dictionary<uint, CombatMemberInfo> members = new Dictionary<uint, CombatMemberInfo>();

	public List<CircleMatchRank> circleMatchRankList = new List<CircleMatchRank>();

	public List<CircleMatchResult> circleMatchResultList = new List<CircleMatchResult>();

	public CircleRoomInfo currentRoom;

	public List<CircleRoomInfo> circleRoomLists = new List<CircleRoomInfo>();

	/// <summary>
	/// Built anew on every read; the order matches the type codes 1, 2, 3 of getMatchName, so index
	/// 0 is code 1.
	/// </summary>
	public List<string> types => new List<string>
	{
		I18N.manager.GetText("EliMatch"),
		I18N.manager.GetText("ChaseMatch"),
		I18N.manager.GetText("TeamEliMatch")
	};

	public List<string> rules => new List<string>
	{
		I18N.manager.GetText("SingleLapEli"),
		I18N.manager.GetText("TwoLapEli")
	};

	/// <summary>
	/// Linear search of the current room's members on the CombatMan held by GameController.manager;
	/// returns null when no member has the id, and currentRoom must already be set.
	/// </summary>
	public CircleMemberInfo getCircleMemberInfoById(uint id)
	{
		for (int i = 0; i < GameController.manager.combatMan.currentRoom.members.Count; i++)
		{
			if (GameController.manager.combatMan.currentRoom.members[i].id == id)
			{
				return GameController.manager.combatMan.currentRoom.members[i];
			}
		}
		return null;
	}

	/// <summary>
	/// Codes other than 1 to 3 yield an empty string.
	/// </summary>
	public string getMatchName(int type)
	{
		string result = string.Empty;
		switch (type)
		{
		case 1:
			result = I18N.manager.GetText("EliMatch");
			break;
		case 2:
			result = I18N.manager.GetText("ChaseMatch");
			break;
		case 3:
			result = I18N.manager.GetText("TeamEliMatch");
			break;
		}
		return result;
	}

	/// <summary>
	/// A player counts as red only if it is in the first team of teamIdList; at least one team must
	/// have been parsed or the indexing throws.
	/// </summary>
	public bool isRedTeam(uint id)
	{
		if (teamInfos[teamIdList[0]].players.Contains(id))
		{
			return true;
		}
		return false;
	}

	/// <summary>
	/// Replaces the whole room list in server order; ids arrive as longs and are narrowed to uint.
	/// </summary>
	public void ParseRoomList(JsonData data)
	{
		circleRoomLists.Clear();
		for (int i = 0; i < data.Count; i++)
		{
			JsonData jsonData = data[i];
			CircleRoomInfo circleRoomInfo = new CircleRoomInfo();
			circleRoomInfo.tid = (uint)(long)jsonData["tid"];
			circleRoomInfo.name = (string)jsonData["name"];
			circleRoomInfo.type = (int)jsonData["type"];
			circleRoomInfo.state = (int)jsonData["state"];
			circleRoomInfo.createrId = (uint)(long)jsonData["createrId"];
			circleRoomInfo.creater = (string)jsonData["creater"];
			circleRoomInfo.number = (int)jsonData["number"];
			circleRoomInfo.map = (int)jsonData["map"];
			circleRoomInfo.elap = (int)jsonData["elap"];
			circleRoomInfo.password = (string)jsonData["passwd"];
			circleRoomLists.Add(circleRoomInfo);
		}
	}

	/// <summary>
	/// Requires currentRoom, normally set by ParseCreateRoom; its member list is cleared and
	/// refilled in server order.
	/// </summary>
	public void ParseRoomMemberList(JsonData data)
	{
		currentRoom.members.Clear();
		Debug.Log("ParseRoomMemberList : " + data.Count);
		for (int i = 0; i < data.Count; i++)
		{
			JsonData jsonData = data[i];
			CircleMemberInfo circleMemberInfo = new CircleMemberInfo();
			circleMemberInfo.id = (uint)(long)jsonData["id"];
			circleMemberInfo.usergroup = (int)jsonData["group"];
			circleMemberInfo.avatarId = (string)jsonData["avatar"];
			circleMemberInfo.nickname = (string)jsonData["nickname"];
			circleMemberInfo.country = (string)jsonData["country"];
			circleMemberInfo.weight = (int)jsonData["weight"];
			circleMemberInfo.experience = (int)jsonData["experience"];
			currentRoom.members.Add(circleMemberInfo);
		}
	}

	/// <summary>
	/// Only name and elap are updated; type, map, members and the rest of the room stay as they
	/// were.
	/// </summary>
	public void changeRoomInfo(JsonData data)
	{
		currentRoom.name = (string)data["name"];
		currentRoom.elap = (int)data["elap"];
	}

	/// <summary>
	/// Builds a fresh room and makes it current, so the previous room object and its member list
	/// are dropped.
	/// </summary>
	public void ParseCreateRoom(JsonData data)
	{
		CircleRoomInfo circleRoomInfo = new CircleRoomInfo();
		circleRoomInfo.tid = (uint)(long)data["tid"];
		circleRoomInfo.name = (string)data["name"];
		circleRoomInfo.type = (int)data["type"];
		circleRoomInfo.state = (int)data["state"];
		circleRoomInfo.createrId = (uint)(long)data["createrId"];
		circleRoomInfo.creater = (string)data["creater"];
		circleRoomInfo.number = (int)data["number"];
		circleRoomInfo.map = (int)data["map"];
		circleRoomInfo.password = (string)data["passwd"];
		circleRoomInfo.elap = (int)data["elap"];
		currentRoom = circleRoomInfo;
	}

	public void RefreshStartTime(long time)
	{
		rstart = time;
	}

	public void AddFinalLap(uint lap)
	{
		totalLap = lap;
		isFinalAddLap = true;
	}

	/// <summary>
	/// Reads the match setup. A type outside 1 to 3 leaves matchType as it was, so the member
	/// branch below follows the previous match type.
	/// </summary>
	public void ParseMatchInfo(JsonData data)
	{
		Debug.Log("data : " + data.ToString());
		matchName = (string)data["name"];
		totalLap = (uint)(long)data["totalLap"];
		switch ((uint)(long)data["type"])
		{
		case 1u:
			matchType = CircleMatchType.Elimanate;
			break;
		case 2u:
			matchType = CircleMatchType.Chase;
			break;
		case 3u:
			matchType = CircleMatchType.Team;
			break;
		}
		mapId = (int)data["map"];
		rid = (int)data["rid"];
		try
		{
			isCommentate = (bool)data["commentate"];
		}
		catch
		{
			isCommentate = false;
		}
		startDistance = (float)data["startDistance"];
		rstart = (long)data["rstart"];
		offset = (float)data["offset"];
		// Non-team matches list members at top level; a repeated id makes Dictionary.Add throw.
		if (matchType != CircleMatchType.Team)
		{
			JsonData jsonData = data["members"];
			members.Clear();
			for (int i = 0; i < jsonData.Count; i++)
			{
				CombatMemberInfo combatMemberInfo = new CombatMemberInfo();
				combatMemberInfo.id = (uint)(long)jsonData[i]["id"];
				if (i == 0)
				{
					firstMemberId = combatMemberInfo.id;
				}
				else if (i == 1)
				{
					secondMemberId = combatMemberInfo.id;
				}
				combatMemberInfo.nickname = (string)jsonData[i]["nickname"];
				combatMemberInfo.country = (string)jsonData[i]["country"];
				combatMemberInfo.weight = (float)jsonData[i]["weight"];
				members.Add(combatMemberInfo.id, combatMemberInfo);
			}
		}
		else
		{
			// All three collections are rebuilt so teams and players from an earlier match don't
			// carry over.
			members.Clear();
			teamInfos.Clear();
			teamIdList.Clear();
			JsonData jsonData2 = data["teams"];
			for (int j = 0; j < jsonData2.Count; j++)
			{
				// A team entry that fails to parse is skipped silently; its members are still
				// read, and their team lookup below then throws and falls back to teamId 0.
				try
				{
					CircleMatchTeamInfo circleMatchTeamInfo = new CircleMatchTeamInfo();
					circleMatchTeamInfo.id = (int)jsonData2[j]["tid"];
					circleMatchTeamInfo.name = (string)jsonData2[j]["name"];
					circleMatchTeamInfo.score = 0;
					teamInfos.Add(circleMatchTeamInfo.id, circleMatchTeamInfo);
					teamIdList.Add(circleMatchTeamInfo.id);
				}
				catch (Exception)
				{
				}
				JsonData jsonData3 = jsonData2[j]["members"];
				for (int k = 0; k < jsonData3.Count; k++)
				{
					CombatMemberInfo combatMemberInfo2 = new CombatMemberInfo();
					combatMemberInfo2.id = (uint)(long)jsonData3[k]["id"];
					if (k == 0)
					{
						firstMemberId = combatMemberInfo2.id;
					}
					else if (k == 1)
					{
						secondMemberId = combatMemberInfo2.id;
					}
					try
					{
						combatMemberInfo2.teamId = (int)jsonData2[j]["tid"];
						teamInfos[combatMemberInfo2.teamId].players.Add(combatMemberInfo2.id);
						// The team's country is overwritten for each member, so it ends as the
						// last member's country.
						teamInfos[combatMemberInfo2.teamId].country = (string)jsonData3[k]["country"];
						if (combatMemberInfo2.id == GameController.manager.userInfo.id)
						{
							selfTeamId = combatMemberInfo2.teamId;
						}
					}
					catch (Exception)
					{
						combatMemberInfo2.teamId = 0;
					}
					combatMemberInfo2.nickname = (string)jsonData3[k]["nickname"];
					combatMemberInfo2.country = (string)jsonData3[k]["country"];
					combatMemberInfo2.weight = (float)jsonData3[k]["weight"];
					members.Add(combatMemberInfo2.id, combatMemberInfo2);
				}
			}
		}
		// Example: startDistance 50 gives first_lap_dis_add 100. Chase matches keep whatever value
		// is already stored.
		if (matchType != CircleMatchType.Chase)
		{
			first_lap_dis_add = 150f - startDistance;
		}
	}

	/// <summary>
	/// Rank is list position plus one, so the server's order is the ranking; distance is always 0,
	/// and eliminated, score and lapTime fall back to false, 0 and 0 when missing.
	/// </summary>
	public void ParseRankInfo(JsonData data)
	{
		circleMatchRankList.Clear();
		for (int i = 0; i < data.Count; i++)
		{
			CircleMatchRank circleMatchRank = new CircleMatchRank();
			circleMatchRank.id = (uint)(long)data[i]["id"];
			try
			{
				circleMatchRank.eliminated = (bool)data[i]["eliminated"];
			}
			catch
			{
				circleMatchRank.eliminated = false;
			}
			circleMatchRank.rank = i + 1;
			// Throws if the id is not in members, so the matching ParseMatchInfo must come first.
			CombatMemberInfo combatMemberInfo = members[circleMatchRank.id];
			circleMatchRank.country = combatMemberInfo.country;
			circleMatchRank.name = combatMemberInfo.nickname;
			circleMatchRank.distance = 0f;
			try
			{
				circleMatchRank.score = (int)data[i]["score"];
			}
			catch
			{
				circleMatchRank.score = 0;
			}
			try
			{
				circleMatchRank.lapTime = (float)data[i]["lapTime"];
			}
			catch
			{
				circleMatchRank.lapTime = 0f;
			}
			circleMatchRankList.Add(circleMatchRank);
		}
	}

	/// <summary>
	/// Sets each team's score to the sum of its members' live rank scores; example: members scoring
	/// 3 and 5 give the team 8, and a team with no ranked member gets 0.
	/// </summary>
	public void CalculateTempTeamInfo()
	{
		foreach (KeyValuePair<int, CircleMatchTeamInfo> teamInfo in teamInfos)
		{
			int key = teamInfo.Key;
			int teamScore = 0;
			for (int i = 0; i < circleMatchRankList.Count; i++)
			{
				if (members[circleMatchRankList[i].id].teamId == key)
				{
					teamScore += circleMatchRankList[i].score;
				}
			}
			teamInfos[key].score = teamScore;
		}
	}

	/// <summary>
	/// Same summing as CalculateTempTeamInfo, but over the final results, so it needs
	/// ParseResultInfo first.
	/// </summary>
	public void CalculateEndTeamInfo()
	{
		foreach (KeyValuePair<int, CircleMatchTeamInfo> teamInfo in teamInfos)
		{
			int key = teamInfo.Key;
			int teamScore = 0;
			for (int i = 0; i < circleMatchResultList.Count; i++)
			{
				if (members[circleMatchResultList[i].id].teamId == key)
				{
					teamScore += circleMatchResultList[i].score;
				}
			}
			teamInfos[key].score = teamScore;
		}
	}

	/// <summary>
	/// Returns null when the player has no result, which CombatSummary checks before setting its
	/// title.
	/// </summary>
	public CircleMatchResult GetCircleMatchResultById(uint id)
	{
		for (int i = 0; i < circleMatchResultList.Count; i++)
		{
			if (circleMatchResultList[i].id == id)
			{
				return circleMatchResultList[i];
			}
		}
		return null;
	}

	/// <summary>
	/// lap and time are required; score, oldScore and eloScore default to 0. Rank is list position
	/// plus one, and name and country come from members.
	/// </summary>
	public void ParseResultInfo(JsonData data)
	{
		circleMatchResultList.Clear();
		for (int i = 0; i < data.Count; i++)
		{
			CircleMatchResult circleMatchResult = new CircleMatchResult();
			circleMatchResult.id = (uint)(long)data[i]["id"];
			circleMatchResult.lap = (uint)(long)data[i]["lap"];
			circleMatchResult.time = (float)data[i]["time"];
			try
			{
				circleMatchResult.score = (int)data[i]["score"];
			}
			catch (Exception)
			{
				circleMatchResult.score = 0;
			}
			try
			{
				circleMatchResult.oldScore = (int)data[i]["oldScore"];
			}
			catch (Exception)
			{
				circleMatchResult.oldScore = 0;
			}
			try
			{
				circleMatchResult.eloScore = (int)data[i]["eloScore"];
			}
			catch (Exception)
			{
				circleMatchResult.eloScore = 0;
			}
			circleMatchResult.name = members[circleMatchResult.id].nickname;
			circleMatchResult.country = members[circleMatchResult.id].country;
			circleMatchResult.rank = i + 1;
			circleMatchResultList.Add(circleMatchResult);
		}
	}

	/// <summary>
	/// Only the first record per id is kept; later records for the same id are ignored.
	/// </summary>
	public void ParseCircleMatchPlayerInfo(JsonData data)
	{
		CircleMatchPlayerResultInfo circleMatchPlayerResultInfo = new CircleMatchPlayerResultInfo();
		circleMatchPlayerResultInfo.id = (uint)(long)data["id"];
		circleMatchPlayerResultInfo.NP = (float)data["NP"];
		circleMatchPlayerResultInfo.maxSpeed = (float)data["maxSpeed"];
		circleMatchPlayerResultInfo.avgSpeed = (float)data["avgSpeed"];
		if (!cmPlayerResults.ContainsKey(circleMatchPlayerResultInfo.id))
		{
			cmPlayerResults.Add(circleMatchPlayerResultInfo.id, circleMatchPlayerResultInfo);
		}
	}

	/// <summary>
	/// The threshold is route length times (finished_lap + 1) plus first_lap_dis_add. Example:
	/// route 1000, offset 100: the first true comes past 1100, then the offset is zeroed and
	/// finished_lap becomes 1, so the next threshold is 2000.
	/// </summary>
	public bool CompelteLanveVia()
	{
		MBike player = BikeManager.manager.GetPlayer();
		if (player.AccumulateDistance > player.Tracker.route.totalDistance * (float)finished_lap + player.Tracker.route.totalDistance + first_lap_dis_add)
		{
			finished_lap++;
			first_lap_dis_add = 0f;
			return true;
		}
		return false;
	}
}
