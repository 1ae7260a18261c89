/*
 * Central store for competition data. It parses the server's JSON into CompetionInfo, BasicInfo
 * and BasicLegInfo objects kept in dictionaries keyed by competition id. It also caches
 * competition art resources by symbol and owns the CompRouteDataMan used while riding. Lists are
 * parsed first, then their legs, then per-leg details, riding data and ranks. Each later step
 * looks up objects made by an earlier one and throws if they are missing. RouteType decides which
 * dictionary a leg lookup uses.
 */
using I2.Loc;
using LitJson;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Utils;
using SmartHTTP;

public class CompetitionMan
{
    public CompRouteDataMan routeDataMan;
    public Dictionary<string, CompetionInfo> compInfoDic;
    public Dictionary<string, BasicInfo> basicInfoDic;
    public Dictionary<string, CompetionRes> compResDic;
    public Dictionary<int, int> mapDict = new Dictionary<int, int>
    {
        {1005,5 },
        {1006,6 },
        {1007,7 },
    };

    /// <summary>
    /// Creates the route manager and empty dictionaries, so these fields are not null after
    /// construction.
    /// </summary>
    public CompetitionMan() {
        routeDataMan = new CompRouteDataMan();
        compInfoDic = new Dictionary<string, CompetionInfo>();
        basicInfoDic = new Dictionary<string, BasicInfo>();
        compResDic = new Dictionary<string, CompetionRes>();
    }

    public CompetitionType curType;
    
    /// <summary>
    /// 解析比赛列表信息
    /// </summary>
    public void ParseCompetionInfo(JsonData data)
    {
        // Rebuilds compInfoDic from scratch, dropping earlier entries along with their parsed legs
        // and ranks. If a cid appears twice, the last entry wins. A missing required field makes a
        // cast or lookup throw, which leaves the dictionary only partly filled.
        Debug.Log(data.ToJson());
        compInfoDic.Clear();
        foreach (JsonData compInfo in data)
        {
            CompetionInfo info = new CompetionInfo();
            string cid = (string)compInfo["cid"];
            info.cid = cid;
            info.symbol = (string)compInfo["symbol"];
            info.name = (string)compInfo["name"];
            info.startTime = (long)compInfo["start_at"];
            info.endTime = (long)compInfo["end_at"];
      
            foreach (JsonData tag in compInfo["tags"])
            {
                var item = (string)tag;
                info.tags.Add(item);
            }
            info.state = (int)compInfo["state"];
            info.enrollNum = (int)compInfo["enroll_num"];
            info.hasRank = (bool)compInfo["has_rank"];
            
            compInfoDic[cid] = info;
        }
    }
    
    /// <summary>
    /// 解析比赛基础信息
    /// </summary>
    public void ParseBasicInfo(JsonData data)
    {
        // Follows the same rebuild pattern for the basic list. Clearing also drops every leg
        // stored earlier in basicLegDic.
        Debug.Log(data.ToJson());
        basicInfoDic.Clear();
        foreach (JsonData basicInfo in data)
        {
            BasicInfo info = new BasicInfo();
            string cid = (string)basicInfo["cid"];
            info.cid = cid;
            info.symbol = (string)basicInfo["symbol"];
            info.name = (string)basicInfo["name"];
            
            foreach (JsonData tag in basicInfo["tags"])
            {
                var item = (string)tag;
                info.tags.Add(item);
            }
            info.amount = (int)basicInfo["amount"];
            info.achieved = (int)basicInfo["achieved"];
            info.totalAchieved = (int)basicInfo["total_achieved"];
            basicInfoDic[cid] = info;
        }
    }
    
    /// <summary>
    /// 解析比赛基础信息的路段信息
    /// </summary>
    public void ParseBasicLegs(string cid,JsonData data)
    {
        Debug.Log(data.ToJson());
        // Needs ParseBasicInfo to have stored cid first; otherwise GetBasicInfo returns null and
        // the first leg throws. Legs are added or replaced by lid, but legs absent from this
        // response are not removed.
        foreach (JsonData legInfo in data["legs"])
        {
            BasicLegInfo info = new BasicLegInfo();

            info.cid = cid;

            string lid = (string)legInfo["lid"];
            info.lid = lid;
            info.name = (string)legInfo["name"];
            info.rankInfo.medal = (string)legInfo["medal"];
            // The object is stored before symbol and name are set. Because it is a reference, the
            // later assignments still reach the stored entry, and later parsers fill the same
            // object.
            GetBasicInfo(cid).basicLegDic[lid] = info;

            info.symbol = GetBasicInfo(cid).symbol;
            info.compeName = GetBasicInfo(cid).name;
        }
    }

    /// <summary>
    /// 解析比赛详情的路段信息
    /// </summary>
    public void ParseCompetionLegs(string cid, JsonData data)
    {
        Debug.Log(data.ToJson());
        // rankInfo is optional. If it is absent, the exception is logged, rank and time keep their
        // earlier values, and leg parsing goes on.
        try
        {
            GetCompInfo(cid).rank = (int)data["rankInfo"]["rank"];
            GetCompInfo(cid).time = (float)data["rankInfo"]["time"];
        }
        catch(Exception e)
        {
            Debug.Log(e);
        }
        foreach (JsonData legInfo in data["legs"])
        {
            BasicLegInfo info = new BasicLegInfo();

            info.cid = cid;

            string lid = (string)legInfo["lid"];
            info.lid = lid;
            info.name = (string)legInfo["name"];
            info.rankInfo.medal = (string)legInfo["medal"];
            // The player's nickname is preset on each leg's own row. ParseLegsInfo sets it again,
            // together with the uid, when rank data arrives.
            info.rankInfo.nickName = GameController.manager.userInfo.nickname;
            GetCompInfo(cid).legInfos[lid] = info;

            info.symbol = GetCompInfo(cid).symbol;
            info.compeName = GetCompInfo(cid).name;
        }
    }

    public void ParseLegsInfo(JsonData data, string cid, string lid, RouteType type)
    {
        Debug.Log(data.ToJson());
        // The leg is found by RouteType among legs made by the leg parsers. If none matches, the
        // first assignment throws.
        BasicLegInfo info = GetLegInfo(cid, lid, type);
        info.rid = (int)data["rid"];
        info.difficulty = (int)data["difficulty"];
        info.intro = (string)data["intro"];
        info.distance = (float)data["distance"];
        info.elevation = (float)data["elevation"];
        info.startTime = (long)data["start_at"];
        info.endTime = (long)data["end_at"];
        // map_id is optional here; when it is missing, the existing mapId is kept.
        try
        {
            info.mapId = (uint)(long)data["map_id"];
        }
        catch(Exception)
        {
        }
        info.avgSlope = (float)data["avg_slope"];
        info.leastTime = (float)data["least_time"];

        foreach (JsonData item in data["threshold"])
        {
            info.threshold.Add((float)item);
        }

        // When rankInfo is complete, the player's own row is filled with the current user's id and
        // nickname, and fetchRank is set. Any missing field sets fetchRank to false, although
        // fields read before the failure keep their new values.
        try
        {
            info.rankInfo.rank = (int)data["rankInfo"]["rank"];
            info.rankInfo.time = (double)data["rankInfo"]["time"];
            info.rankInfo.weight = (float)data["rankInfo"]["weight"];
            info.rankInfo.wkg = (float)data["rankInfo"]["wkg"];
            info.rankInfo.medal = (string)data["rankInfo"]["medal"];
            info.rankInfo.uid = GameController.manager.userInfo.id;
            info.rankInfo.nickName = GameController.manager.userInfo.nickname;
            info.fetchRank = true;
        }
        catch {
            info.fetchRank = false;
        }
        // fetchData is set only after every required field has been parsed. An earlier exception
        // leaves it at its previous value.
        info.fetchData = true;
    }

    public List<RankInfo> ParseLegsInfo(BasicLegInfo info, JsonData data)
    {
        Debug.Log(data.ToJson());
        // Returns a new list of rows without storing it on the leg. Medals follow info.threshold:
        // with thresholds 600, 900 and 1200, a time of 750 gives silver and 1300 gives none.
        List<RankInfo> result = new List<RankInfo>();
        var jsonDataList = data["ranks"];
        for (int i = 0; i < jsonDataList.Count; i++)
        {
            var rankInfo = new RankInfo();
            rankInfo.rank = (int)jsonDataList[i]["rank"];
            rankInfo.time = (float)jsonDataList[i]["time"];
            rankInfo.wkg = (float)jsonDataList[i]["wkg"];
            rankInfo.weight = (float)jsonDataList[i]["weight"];
            rankInfo.uid = (uint)(long)jsonDataList[i]["userInfo"]["uid"];
            rankInfo.nickName = (string)jsonDataList[i]["userInfo"]["nickname"];
            string medal = "";
            if (rankInfo.time < info.threshold[0])
                medal = "gold";
            else if(rankInfo.time < info.threshold[1])
            {
                medal = "silver";
            }
            else if(rankInfo.time < info.threshold[2])
            {
                medal = "bronze";
            }
            rankInfo.medal = medal;

            result.Add(rankInfo);
        }
        return result;
    }

    public void ParseCompeRankInfo(string cid, JsonData data)
    {
        Debug.Log(data.ToJson());
        CompetionInfo compInfo = GetCompInfo(cid);
        // Replaces the stored ranking of the competition. The overload below parses the same shape
        // but returns a new list and leaves compInfoDic unchanged.
        compInfo.rankInfos.Clear();
        foreach (JsonData item in data["ranks"])
        {
            CompetitionRankInfo competionRankInfo = new CompetitionRankInfo();
            competionRankInfo.rank = (int)item["rank"];
            competionRankInfo.time = (float)item["time"];
            var userDataList = item["userInfo"];
            competionRankInfo.userInfo.uid = (uint)(long)userDataList["uid"];
            competionRankInfo.userInfo.nickName = (string)userDataList["nickname"];
            competionRankInfo.userInfo.experience = (int)userDataList["experience"];
            compInfo.rankInfos.Add(competionRankInfo);
        }
    }

    public List<CompetitionRankInfo> ParseCompeRankInfo( JsonData data)
    {
        Debug.Log(data.ToJson());
        List<CompetitionRankInfo> rankInfos = new List<CompetitionRankInfo>();
        foreach (JsonData item in data["ranks"])
        {
            CompetitionRankInfo competionRankInfo = new CompetitionRankInfo();
            competionRankInfo.rank = (int)item["rank"];
            competionRankInfo.time = (float)item["time"];
            var userDataList = item["userInfo"];
            competionRankInfo.userInfo.uid = (uint)(long)userDataList["uid"];
            competionRankInfo.userInfo.nickName = (string)userDataList["nickname"];
            competionRankInfo.userInfo.experience = (int)userDataList["experience"];
            rankInfos.Add(competionRankInfo);
        }
        return rankInfos;
    }

    public void ParseCompeRidingInfo(BasicLegInfo info , JsonData data)
    {
        Debug.Log(data.ToJson());
        // Clears and refills the segment ids, directions and checkpoints, so repeated calls
        // replace the data rather than add to it. ids and directions stay index-aligned, and the
        // checkpoints keep the server's order.
        info.ids.Clear();
        info.directions.Clear();
        info.points.Clear();
        info.fileUrl = (string)data["file_url"];
        info.fileHash = (string)data["file_hash"];
        // map_id is optional; when it is missing, the previous mapId is kept and a message is
        // logged.
        try
        {
            info.mapId = (uint)(long)data["map_id"];
        }
        catch (Exception)
        {
            Debug.Log("特殊地图mapid");
        }

        //解析地图ID列表和方向信息
        var idAndDirList = data["lines"];

        for (int i = 0; i < idAndDirList.Count; i++)
        {
            info.ids.Add((int)idAndDirList[i]["id"]);
            info.directions.Add((bool)idAndDirList[i]["dir"]);
        }

        //解析检查点信息
        var checkPointInfoList = data["points"];
        for (int i = 0; i < checkPointInfoList.Count; i++)
        {
            Point point = new Point();
            point.idx = (int)checkPointInfoList[i]["idx"];
            point.name = (string)checkPointInfoList[i]["name"];
            point.offSet = (float)checkPointInfoList[i]["offset"];
            point.time = (float)checkPointInfoList[i]["time"];
            info.points.Add(point);
        }
        Debug.Log("Count : " + info.points.Count);
        //解析提示信息
        try
        {
            // A missing tip sets type and message to empty strings rather than keeping their old
            // values.
            info.type = (string)data["tip"]["type"];
            info.message = (string)data["tip"]["message"];
        }
        catch
        {
            info.type = "";
            info.message = "";
        }
    }

    
    public void ParseLegRankInfo(string cid, string lid,JsonData data, RouteType type)
    {
        Debug.Log(data.ToJson());
        // Writes the rows onto the leg found by RouteType. The medal step reads threshold, so
        // ParseLegsInfo must have filled it first, or the first row throws.
        BasicLegInfo info = GetLegInfo(cid, lid,type);
        Debug.Log(info.rankInfos == null);
        info.rankInfos.Clear();
        var jsonDataList = data["ranks"];
        for (int i = 0; i < jsonDataList.Count; i++)
        {
            var rankInfo = new RankInfo();
            rankInfo.rank = (int)jsonDataList[i]["rank"];
            rankInfo.time = (double)jsonDataList[i]["time"];
            rankInfo.wkg = (float)jsonDataList[i]["wkg"];
            rankInfo.weight = (float)jsonDataList[i]["weight"];
            rankInfo.uid = (uint)(long)jsonDataList[i]["userInfo"]["uid"];
            rankInfo.nickName = (string)jsonDataList[i]["userInfo"]["nickname"];
            string medal = "";
            if (rankInfo.time < info.threshold[0])
                medal = "gold";
            else if (rankInfo.time < info.threshold[1])
            {
                medal = "silver";
            }
            else if (rankInfo.time < info.threshold[2])
            {
                medal = "bronze";
            }
            rankInfo.medal = medal;

            info.rankInfos.Add(rankInfo);
        }
    }

    /// <summary>
    /// 获取比赛信息
    /// </summary>
    public CompetionInfo GetCompInfo(string id)
    {
        // Returns null for an unknown id; GetBasicInfo below does the same for the basic list.
        if (compInfoDic.ContainsKey(id))
        {
            return compInfoDic[id];
        }
        return null;
    }

    public BasicInfo GetBasicInfo(string id)
    {
        if (basicInfoDic.ContainsKey(id))
        {
            return basicInfoDic[id];
        }
        return null;
    }
    
    /// <summary>
    /// 获取自定义资源
    /// </summary>
    public CompetionRes GetResource(string symbol)
    {
        try
        {
            // Caches by trimmed symbol. The first request loads the prefab from the asset bundle
            // and stores its CompetionRes, and later requests return the cached value. A missing
            // prefab returns null without being cached, so the next request tries again. A null
            // symbol throws inside the try, gets logged and returns null.
            symbol = symbol.Trim();
            if (compResDic.ContainsKey(symbol))
            {
                return compResDic[symbol];
            }

            GameObject resGo = ResourceLoader.bundle.LoadAsset<GameObject>("Assets/_AB/Competition/" + symbol + ".prefab");
            if (resGo == null)
            {
                return null;
            }
            
            CompetionRes res = resGo.GetComponent<CompetionRes>();
            
            compResDic[symbol] = res;
            
            return res;
        }
        catch (Exception e)
        {
            Debug.LogError(e);
            return null;
        }
    }

    public BasicLegInfo GetLegInfo(string CompId, string legId, RouteType type)
    {
        // Competition reads legs from compInfoDic and Basic reads legs from basicInfoDic. An
        // unknown id, or any other RouteType, returns null.
        BasicLegInfo basicLegInfo = null;
        switch (type)
        {
            case RouteType.Competition:
                if (compInfoDic.ContainsKey(CompId)&& compInfoDic[CompId].legInfos.ContainsKey(legId))
                {
                    basicLegInfo = compInfoDic[CompId].legInfos[legId];
                }
                break;
            case RouteType.Basic:
                if (basicInfoDic.ContainsKey(CompId) && basicInfoDic[CompId].basicLegDic.ContainsKey(legId))
                {
                    basicLegInfo = basicInfoDic[CompId].basicLegDic[legId];
                }
                break;
        }
        return basicLegInfo;
    }
}
