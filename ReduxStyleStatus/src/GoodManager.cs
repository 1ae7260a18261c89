/*
 * Turns a goods JSON reply into GoodData records. ParseGoodData replaces recommandPosterDatas with
 * the reply's posters and refills whichever item list the caller passes, such as the recommand,
 * equipment or dress list. Each item gets four MoneyData prices, always in the order gold, ticket,
 * season, honor, kept both as named fields and in moneys. The season, attribute and challenge
 * parts are optional and fall back to -1 or null, while a failure reading any other field throws
 * out of the parse.
 */
using LitJson;
using System.Collections.Generic;

public class MoneyData
{
    public MoneyType type;
    public int original;
    public int discount;

    /// <summary>
    /// True when the price was changed: original 100 with discount 80 gives true, while 100 and 100
    /// gives false.
    /// </summary>
    public bool isDiscount()
    {
        return original != discount;
    }

    /// <summary>
    /// A negative original, such as -1, turns this price off; zero still counts as enabled.
    /// </summary>
    public bool isEnable()
    {
        return original >= 0;
    }
}


public class GoodAttr
{
    public float weight;
    public float posture;
    public float aerodynamic;
}

/// <summary>
/// Built from an item's optional challenge object; GoodData.accessInfo stays null when that object
/// or any field read from it cannot be read.
/// </summary>
public class GetAccessInfo
{
    /// <summary>
    /// "cid"
    /// </summary>
    public string cid;
    /// <summary>
    /// "challenge"
    /// </summary>
    public GetAssessType type;
    /// <summary>
    /// "lid"
    /// </summary>
    public string lid;
    /// <summary>
    /// "name"
    /// </summary>
    public string name;
}

public class GoodData
{
    /// <summary>
    /// 装备 id
    /// </summary>
    public string gid;
    /// <summary>
    /// 活动ID
    /// </summary>
    public string eid;
    /// <summary>
    /// 房间 id
    /// </summary>
    public string rid;
    /// <summary>
    /// 传说场地
    /// </summary>
    public string scene;
    /// <summary>
    /// equipment dress
    /// </summary>
    public string type;
    /// <summary>
    /// 装备 名字
    /// </summary>
    public string name;
    /// <summary>
    /// 装备 介绍
    /// </summary>
    public string intro;
    /// <summary>
    /// 装备 资源状态
    /// </summary>
    public uint state;
    /// <summary>
    /// 金币消费额度
    /// </summary>
    public MoneyData goldData;
    /// <summary>
    /// 车票消费额度
    /// </summary>
    public MoneyData ticketData;
    /// <summary>
    /// 赛季币消费额度
    /// </summary>
    public MoneyData seasonData;

    /// <summary>
    /// 荣耀值消费额度
    /// </summary>
    public MoneyData honorData;
    /// <summary>
    /// 所有消费方式
    /// </summary>
    public List<MoneyData> moneys = new List<MoneyData>();
    /// <summary>
    /// 赛季信息
    /// </summary>
    public int season;
    /// <summary>
    /// 属性
    /// </summary>
    public GoodAttr attr;

    /// <summary>
    /// 装备附带的挑战信息,没有则为null
    /// </summary>
    public GetAccessInfo accessInfo;
}


public class PosterData
{
    public string gid;
    public string rid;
    public string type;
}

public class GoodManager
{
    public List<GoodData> recommandGoodDatas = new List<GoodData>();
    public List<PosterData> recommandPosterDatas = new List<PosterData>();
    public List<GoodData> equipmentGoodDatas = new List<GoodData>();
    public List<GoodData> dressGoodDatas = new List<GoodData>();

    /// <summary>
    /// Clears both the given list and recommandPosterDatas before filling them, so each call
    /// replaces rather than appends; the posters are replaced whichever item list is passed.
    /// </summary>
    public void ParseGoodData(JsonData data, List<GoodData> list)
    {
        list.Clear();
        recommandPosterDatas.Clear();
        for (int i = 0; i < data["posters"].Count; i++)
        {
            JsonData jsonData = data["posters"][i];
            PosterData posterData = new PosterData();

            posterData.gid = (string)jsonData["gid"];
            posterData.rid = (string)jsonData["rid"];
            posterData.type = (string)jsonData["type"];
            recommandPosterDatas.Add(posterData);
        }
        for (int i = 0; i < data["items"].Count; i++)
        {
            GoodData goodData = new GoodData();
            JsonData jsonData = data["items"][i];
            goodData.gid = (string)jsonData["gid"];
            goodData.eid = (string)jsonData["eid"];
            goodData.rid = (string)jsonData["rid"];
            goodData.scene = (string)jsonData["scene"];
            goodData.type = (string)jsonData["type"];
            goodData.name = (string)jsonData["name"];
            goodData.intro = (string)jsonData["intro"];
            goodData.state = (uint)(long)jsonData["state"];

            // Each price is a fresh MoneyData shared by its named field and moneys, so a change
            // made through one shows in the other.
            MoneyData tmp = new MoneyData();
            tmp.original = (int)jsonData["charge"]["gold"]["original"];
            tmp.discount = (int)jsonData["charge"]["gold"]["discount"];
            tmp.type = MoneyType.Gold;
            goodData.goldData = tmp;
            goodData.moneys.Add(tmp);

            tmp = new MoneyData();
            tmp.original = (int)jsonData["charge"]["ticket"]["original"];
            tmp.discount = (int)jsonData["charge"]["ticket"]["discount"];
            tmp.type = MoneyType.Ticket;
            goodData.ticketData = tmp;
            goodData.moneys.Add(tmp);

            tmp = new MoneyData();
            tmp.original = (int)jsonData["charge"]["season"]["original"];
            tmp.discount = (int)jsonData["charge"]["season"]["discount"];
            tmp.type = MoneyType.Season;
            goodData.seasonData = tmp;
            goodData.moneys.Add(tmp);

            tmp = new MoneyData();
            tmp.original = (int)jsonData["charge"]["honor"]["original"];
            tmp.discount = (int)jsonData["charge"]["honor"]["discount"];
            tmp.type = MoneyType.Honor;
            goodData.honorData = tmp;
            goodData.moneys.Add(tmp);

            // An item whose season cannot be read gets -1.
            try
            {
                goodData.season = (int)jsonData["season"];
            }
            catch
            {
                goodData.season = -1;
            }

            // All or nothing: if any of weight, posture or aerodynamic cannot be read, attr is
            // null rather than partly filled.
            try
            {
                GoodAttr attr = new GoodAttr();
                attr.weight = (float)jsonData["attribute"]["weight"];
                attr.posture = (float)jsonData["attribute"]["posture"];
                attr.aerodynamic = (float)jsonData["attribute"]["aerodynamic"];
                goodData.attr = attr;
            }
            catch
            {
                goodData.attr = null;
            }

            try
            {
                GetAccessInfo accessInfo = new GetAccessInfo();
                accessInfo.cid = (string)jsonData["challenge"]["cid"];
                // A type other than challenge or legs leaves the enum at its default value, yet
                // the access info is still kept.
                if ((string)jsonData["challenge"]["type"] == "challenge")
                {
                    accessInfo.type = GetAssessType.Challenge;
                }
                else if ((string)jsonData["challenge"]["type"] == "legs")
                {
                    accessInfo.type = GetAssessType.Legs;
                }
                accessInfo.lid = (string)jsonData["challenge"]["lid"];
                accessInfo.name = (string)jsonData["challenge"]["name"];
                goodData.accessInfo = accessInfo;
            }
            catch
            {
                goodData.accessInfo = null;
            }

            // An item is added only after all its parts are read; an exception from a required
            // field ends the loop with the earlier items already in list.
            list.Add(goodData);
        }
    }
}
