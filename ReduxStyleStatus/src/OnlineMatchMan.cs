/*
 * Parses online route JSON into three pieces of state: the local user's route list, a ranked list
 * of route results, and the local user's own rank entry. ParseRouteList replaces the ranked list,
 * or appends to it when add is set, and always rewrites the own entry. getRouteInfoById then
 * resolves a user id against the ranked list and falls back to the own entry for the local user.
 */
using System.Collections.Generic;
using LitJson;
using UnityEngine;
using UnityEngine.Networking;

/// <summary>
/// 我的车手线路信息
/// </summary>
public class SelfExerInfo {
	public string lid;
    public string name;
    public uint sid;
    public string type;
    public float distance;
    public float elevation;
    public int difficulty;
    public int selfRank;
	public float selfTime;
	public List<int> lines = new List<int>();
	public List<bool> directions = new List<bool>();
}
/// <summary>
/// 玩家信息
/// </summary>
public class OnlineMatchUserInfo {
	public uint uid;
    public string nickname;
    public string avatar;
    public int experience;
}
/// <summary>
/// 所有骑手线路列表信息
/// </summary>
public class RouteListInfo {
	public int rank;
	public double time;
    public float height;
    public float weight;
	public double wkg;
	public string device;
	public string fitUrl;
	public OnlineMatchUserInfo userInfo;
}
public class OnlineMatchMan {
	public List<SelfExerInfo> selfExerItemList = new List<SelfExerInfo>();
	public List<RouteListInfo> routeRankListInfo = new List<RouteListInfo>();
	public RouteListInfo selfRouteRankInfo;
	public bool mirrorRouteFinish;
	public bool isChallengeMirror;

	/// <summary>
	/// Replaces the whole list with one entry per row, in JSON order.
	/// </summary>
	public void ParseSelfExerItemList(JsonData data) {
		selfExerItemList.Clear();
		for (int i = 0; i < data.Count; i++) {
			JsonData json = data[i];
			var selfExerInfo = new SelfExerInfo();
	   		selfExerInfo.lid = (string)json["lid"];
			selfExerInfo.name = (string)json["name"];
			selfExerInfo.sid = (uint)(long)json["sid"];
			selfExerInfo.type = (string)json["type"];
			selfExerInfo.distance = (float)json["distance"];
			selfExerInfo.elevation = (float)json["elevation"];
			selfExerInfo.difficulty = (int)json["difficulty"];
			selfExerItemList.Add(selfExerInfo);
		}
	}

	public void ParseRouteList(JsonData data, bool add = false) {
		if(!add) {
			routeRankListInfo.Clear();
		}
		// A rank of 0 in rankInfo means the local user has no result, which clears the own entry.
		if ((int)data["rankInfo"]["rank"] == 0) {
	      	selfRouteRankInfo = null;
	   	}
	   	else {
			JsonData selfItem = data["rankInfo"];
			// This local hides the field of the same name, so the result is stored through
			// GameController.manager.onlineMatchMan. Its user details come from the local profile
			// rather than the JSON.
			RouteListInfo selfRouteRankInfo = new RouteListInfo();
    		selfRouteRankInfo.rank = (int)selfItem["rank"];
   			selfRouteRankInfo.time = (double)selfItem["time"];
   			selfRouteRankInfo.height = (float)selfItem["height"];
   			selfRouteRankInfo.weight = (float)selfItem["weight"];
   			selfRouteRankInfo.wkg = (double)selfItem["wkg"];
   			selfRouteRankInfo.device = (string)selfItem["device"];
   			selfRouteRankInfo.fitUrl = (string)selfItem["fitUrl"];
   			selfRouteRankInfo.userInfo = new OnlineMatchUserInfo();
   			selfRouteRankInfo.userInfo.uid = GameController.manager.userInfo.id;
      		selfRouteRankInfo.userInfo.nickname = GameController.manager.userInfo.nickname;
      		selfRouteRankInfo.userInfo.avatar = GameController.manager.userInfo.avatar;
      		selfRouteRankInfo.userInfo.experience = GameController.manager.userInfo.experience;
   			GameController.manager.onlineMatchMan.selfRouteRankInfo = selfRouteRankInfo;
   		}
   		JsonData item = data["ranks"];
		// Each row's uid, nickname, avatar and experience are read from its nested userInfo
		// object.
		for (int i = 0; i < item.Count; i++) {
			JsonData json = item[i];
			var routeRankInfo = new RouteListInfo();
    		routeRankInfo.rank = (int)json["rank"];
   			routeRankInfo.time = (double)json["time"];
   			routeRankInfo.height = (float)json["height"];
   			routeRankInfo.weight = (float)json["weight"];
   			routeRankInfo.wkg = (double)json["wkg"];
   			routeRankInfo.device = (string)json["device"];
   			routeRankInfo.fitUrl = (string)json["fitUrl"];
   			routeRankInfo.userInfo = new OnlineMatchUserInfo();
   			routeRankInfo.userInfo.uid = (uint)(long)json["userInfo"]["uid"];
      		routeRankInfo.userInfo.nickname = (string)json["userInfo"]["nickname"];
      		routeRankInfo.userInfo.avatar = (string)json["userInfo"]["avatar"];
      		routeRankInfo.userInfo.experience = (int)json["userInfo"]["experience"];
      		routeRankListInfo.Add(routeRankInfo);
		}
	}

	public RouteListInfo getRouteInfoById(uint id) {
		// Linear scan in list order, where the first matching uid wins. The own entry is checked
		// only after no ranked row matched, and null is returned when neither applies.
		for(int i = 0; i < routeRankListInfo.Count; i++) {
			if(routeRankListInfo[i].userInfo.uid == id) {
				return routeRankListInfo[i];
			}
		}
		if(id == GameController.manager.userInfo.id) {
			return selfRouteRankInfo;
		}
		return null;
	}
}
