/*
 * Plain data holders for competitions, their legs, rankings and rewards. CompetitionMan's parsers
 * and CompRwardPanel fill them, and the UI reads them. CompetionInfo and BasicInfo both key their
 * legs by leg id in dictionaries of BasicLegInfo. A BasicLegInfo is filled in several parse steps,
 * and fetchData and fetchRank record whether the detail parse ran and found rank data.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// One ranking row of a leg. Its medal is worked out from the leg's thresholds by CompetitionMan,
/// or taken from the server for the player's own row.
/// </summary>
public class RankInfo
{
    public int rank;
    public double time;
    public float weight;
    public float wkg;
    public string medal = "";
    public uint uid;
    public string nickName = "";
}

/// <summary>
/// A checkpoint of a leg. CompRouteDataMan compares offSet with the rider's accumulated distance to
/// decide when it has been passed.
/// </summary>
public class Point
{
    public int idx;
    public string name = "";
    public float offSet;
    public float time;
}

public class CompetionInfo
{
    public string cid;
    public string symbol;
    public string name;
    public long startTime;
    public long endTime;
    public List<string> tags = new List<string>();

    /// <summary>
    /// 界面的比赛状态 0：进行中 1：未开始 2：未报名已结束 3：已结束
    /// </summary>
    public int state;

    /// <summary>
    /// 已报名人数
    /// </summary>
    public int enrollNum;

    public bool hasRank;

    public Dictionary<string, BasicLegInfo> legInfos = new Dictionary<string, BasicLegInfo>();

    /// <summary>
    /// Both start at -1 and are overwritten by ParseCompetionLegs when the response carries
    /// rankInfo.
    /// </summary>
    public int rank = -1;
    public float time = -1;
    public List<CompetitionRankInfo> rankInfos = new List<CompetitionRankInfo>();
    /// <summary>
    /// Returns null for an unknown leg id instead of throwing.
    /// </summary>
    public BasicLegInfo GetLegInfo(string legId)
    {
        BasicLegInfo info = null;
        if (legInfos.ContainsKey(legId))
        {
            info = legInfos[legId];
        }
        return info;
    }
}

public class CompetitionRankInfo
{
    public int rank;
    public float time;
    public float weight;
    public float wkg;

    /// <summary>
    /// UserInfo is a struct held in a field, so parsers can assign its members directly through the
    /// containing object.
    /// </summary>
    public struct UserInfo
    {
        public uint uid;
        public string nickName;
        public int experience;
    }

    public UserInfo userInfo;

}

public class EquipmentInfo
{
    public string eid;
    public string rid;
    public string scene;
    public string type;
}

public class RewardInfo
{
    public Sprite rewardSprite;
    public string name;
    public string intro;
    /// <summary>
    /// Stored as int here, while the competition types store their times as long; both are
    /// formatted with Util.TimeStampToTimeStr.
    /// </summary>
    public int startTime;
    public int endTime;
    public float price;
    public string code;
    public RewardState rewardState;
    public string rewardCondition;
    public string legName;
    public RewardType rewardType;

    public EquipmentInfo equipmentInfo;
}

public class BasicInfo
{
    public string cid;
    public string symbol;
    public string name;
    public List<string> tags = new List<string>();
    public int amount;
    public int achieved;
    public int totalAchieved;

    public Dictionary<string,BasicLegInfo> basicLegDic = new Dictionary<string, BasicLegInfo>();
        
}

public class BasicLegInfo
{
    public uint uid;
    public string cid;
    public string nickname;
    public string lid;
    public int rid;
   
    public string compeName;
    public string name;
    public int difficulty;
    public string intro;
    public float distance;
    public float elevation;
    public long startTime;
    public long endTime;

    public float avgSlope;
    public float leastTime;

    public string fileUrl;
    public string fileHash;
    public string symbol;
    public uint mapId;
    public string type;

    public string message;
    

    public List<int> ids = new List<int>();
    public List<bool> directions = new List<bool>();

    public RouteType routeType;
    /// <summary>
    /// Medal limits in ascending order: a time below threshold[0] earns gold, below [1] earns
    /// silver, and below [2] earns bronze.
    /// </summary>
    public List<float> threshold = new List<float>();

    public bool fetchRank;
    public List<RankInfo> rankInfos = new List<RankInfo>();
    /// <summary>
    /// Created empty so that the parsers can set medal and nickname without checking for null
    /// first.
    /// </summary>
    public RankInfo rankInfo = new RankInfo();

    public bool fetchData;
    public List<Point> points = new List<Point>();
}
