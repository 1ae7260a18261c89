/*
 * Keeps the rider's equipment data parsed from server JSON, along with the visual resources for
 * it. Resource lookups go through a cache of EquipResource components, filled either from prefabs
 * in the equip asset bundle or, for avatar images, from sprites in Resources. Owned slot entries
 * parsed by ParseLocalEquip are later picked by index in SetEquipment and written into a
 * sync_messages.UserInfo. A separate equipCat catalog of EquipmentItem lists is built by
 * ParseEquipmentList and ParseAchievementList, patched by ParseOneEquipItem and searched by
 * GetItem. PraseEquipData fills a dictionary of EquipInfo that the caller supplies.
 */
using UnityEngine;
using System.Collections.Generic;
using LitJson;
using ProtoBuf;
using System;

public class EquipInfo
{
    public string type;
    public string eid;
    public string rid;
    public string name;
    public string intro;
    public EquipAttribute attribute;           //装备属性
    public int season;                         //适应季节
    public float addition;                     //附加属性
    public int state;                          //当前存储状态 0未下载
    public int level;                          //装备等级

    public int goldOriginal;                   //原价
    public int goldDiscount;                   //折扣价格

    public EquipChallenge challenge;           //关联挑战
}

public class EquipAttribute
{
    public float weight;               //重量
    public float posture;              //姿态调整
    public float aerodynamic;          //空气动力
}

public class EquipChallenge
{
    public string cid;              //挑战ID
    public string type;             //挑战类型
    public string lid;              //关联线路
    public string name;             //挑战名称
    public string symbol;           //挑战图标
}

public class LocalEqiupInfo
{
    public int id;
    public string eid;
    public string rid;
    public int sex;
    public EquipAttribute attribute;
}

public class EquipMan
{
    /// <summary>
    /// Resource cache by id. GetResource and ParseResource fill it; GetResourceByIdDirect only
    /// reads it.
    /// </summary>
    private Dictionary<string, EquipResource> equipResource = new Dictionary<string, EquipResource>();

    /// <summary>
    /// Created on first need by ParseResource to host the components for image entries.
    /// </summary>
    public GameObject orphanParent;

    public Dictionary<string, List<EquipInfo>> fieldEquipDic = new Dictionary<string, List<EquipInfo>>();     //装备大厅装备
    public Dictionary<string, List<EquipInfo>> outEquipDic = new Dictionary<string, List<EquipInfo>>();      //账户装备
    /// <summary>
    /// Lists per equipment type, appended by ParseLocalEquip and searched by idx in SetEquipment.
    /// </summary>
    public Dictionary<string, List<LocalEqiupInfo>> localEqiupDict = new Dictionary<string, List<LocalEqiupInfo>>();

    public const string BIKETYPE = "bicycle";
    public const string HELMET = "helmet";
    public const string CLOTH = "jerseys";
    public const string GLASS = "glasses";
    public const string FASHION = "FASHION";
    public const string IMAGE = "image";
    public const string DRESS = "dress";

    public EquipResource GetResourceByIdDirect(string id)
    {
        try
        {
            // A null id, or an id not yet cached, ends in the catch and gives null; nothing is
            // loaded here.
            id = id.Trim();
            return equipResource[id];
        }
        catch
        {
            return null;
        }
    }

    public void SetEquipment(string type, uint idx, sync_messages.UserInfo userInfo)
    {
        // The type must already have a list from ParseLocalEquip, or this indexer throws.
        List<LocalEqiupInfo> list = localEqiupDict[type];

        for (int i = 0; i < list.Count; ++ i) 
        {
            var item = list[i];

            // Only the first entry with a matching idx is applied. The int id and uint idx are
            // compared as long, so a negative id never matches.
            if(item.id == idx)
            {
                // The four gear types replace their slot in equipmentDict with a value built by
                // Util.GetEquipInfo from the entry's ids and attribute, with a last argument of 0.
                // Types other than these and DRESS change nothing.
                if(type== BIKETYPE || type == GLASS || type == HELMET || type == CLOTH)
                {
                    userInfo.equipmentDict[type] = Utils.Util.GetEquipInfo(item.rid, item.eid
                           , item.attribute.weight
                           , item.attribute.posture
                           , item.attribute.aerodynamic, 0);
                }else if(type == DRESS)
                {
                    // A dress replaces dressInfo as a whole and is set visible.
                    userInfo.dressInfo = new sync_messages.UserDressInfo
                    {
                        eid = item.eid,
                        rid = item.rid,
                        visible = true
                    };
                }
                
                
                break;
            }
        }
    }

    public EquipResource GetResource(string id)
    {
        try
        {
            id = id.Trim();
            if (equipResource.ContainsKey(id))
            {
                return equipResource[id];
            }
            else
            {
                GameObject obj = ResourceLoader.equip.LoadAsset<GameObject>("Assets/_AB/Accessory/_Items/" + id + ".prefab");

                // A missing prefab is not cached, so the next call tries the bundle again. A
                // prefab without an EquipResource caches null.
                if (obj == null)
                    return null;
                EquipResource res = obj.GetComponent<EquipResource>();
                equipResource[id] = res;
                return res;
            }
        }catch(Exception ex)
        {
            // Any exception, whether from a null id or from the bundle load, is logged and gives
            // null.
            Debug.LogError(ex);
            return null;
        }

    }

    public void ParseResource(JsonData data)
    {
        // Each key of data is a resource id. Its element names a type and a resource object with
        // model, material and icon.
        foreach(string key in data.Keys)
        {
           
            JsonData element = data[key];
            string type = (string)element["type"];
         
            JsonData resourceDt = element["resource"];
            // A null or non-string value becomes an empty string.
            string model = resourceDt["model"] != null && resourceDt["model"].IsString ? (string)resourceDt["model"] : "";
            string material = resourceDt["material"] != null && resourceDt["material"].IsString ? (string)resourceDt["material"] : "";
            string icon = resourceDt["icon"] != null && resourceDt["icon"].IsString ? (string)resourceDt["icon"]: "";
            type = type.Trim();
            model = model.Trim();
            material.Trim();
            icon = icon.Trim();
            // Only image entries become resources; entries of other types are read and then
            // skipped.
            if(type == IMAGE)
            {
                Sprite tempSprite;
                try
                {
                    // The sprite path is Res/Avatar/ plus the trimmed icon name. A failed load
                    // leaves the entry out.
                    tempSprite = Resources.Load<Sprite>("Res/Avatar/" + icon);
                }
                catch
                {
                    tempSprite = null;
                }
                
                if(tempSprite != null)
                {
                    if (orphanParent == null)
                    {
                        orphanParent = new GameObject("EquipManOrphanParent");
                        orphanParent.transform.SetParent(GameController.manager.transform, false);
                    }
                    // Every image entry, on every call, adds a new component to the same host
                    // object and overwrites any cached entry for its key.
                    EquipResource item = orphanParent.AddComponent<EquipResource>();
                    item.theIcon = tempSprite;
                    item.type = type;
                    item.rid = key;
                
                    equipResource[key] = item;
                }
            }
        }
    }

    public static void MakeSureResourceExist(EquipResource s)
    {

    }

    /// <summary>
    /// The old gear screen's items and the titles ("title"), by type.
    /// </summary>
    public Dictionary<string, List<EquipmentItem>> equipCat = new Dictionary<string, List<EquipmentItem>>();

    /// <summary>
    /// The rider's equipment, [{type, items:[item]}] as the catalog is; each type's list is
    /// replaced.
    /// </summary>
    public void ParseEquipmentList(JsonData data)
    {
        for (int i = 0; i < data.Count; i++)
        {
            List<EquipmentItem> list = new List<EquipmentItem>();
            JsonData items = data[i]["items"];
            for (int j = 0; j < items.Count; j++)
            {
                list.Add(ReadEquipmentItem(items[j]));
            }
            // The list under this type is replaced. Types absent from data keep their old lists,
            // which includes title unless data has such a type.
            equipCat[(string)data[i]["type"]] = list;
        }
    }

    /// <summary>
    /// The titles, a list of items, kept under "title".
    /// </summary>
    public void ParseAchievementList(JsonData data)
    {
        List<EquipmentItem> list = new List<EquipmentItem>();
        for (int i = 0; i < data.Count; i++)
        {
            list.Add(ReadEquipmentItem(data[i]));
        }
        // Only the title list changes; the gear lists are untouched.
        equipCat["title"] = list;
    }

    /// <summary>
    /// One item with its detail (intro, rules) takes the place of the listed item with its tid
    /// (titles) or its eid.
    /// </summary>
    public void ParseOneEquipItem(JsonData data)
    {
        EquipmentItem item = ReadEquipmentItem(data);
        foreach (List<EquipmentItem> list in equipCat.Values)
        {
            // An item with a non-empty tid is matched by tid, and otherwise by eid. Each list gets
            // its first match replaced by the same instance, and an item with no match is not
            // added.
            int idx = list.FindIndex(e => item.tid != string.Empty ? e.tid == item.tid : e.eid == item.eid);
            if (idx >= 0)
            {
                list[idx] = item;
            }
        }
    }

    /// <summary>
    /// The listed item of the type whose eid or rid is id (a gear's eid, a jersey's resource), or
    /// null.
    /// </summary>
    public EquipmentItem GetItem(string id, string type, bool isWoman)
    {
        List<EquipmentItem> list;
        if (!equipCat.TryGetValue(type, out list))
        {
            return null;
        }
        return list.Find(e => e.eid == id || e.rid == id);
    }

    /// <summary>
    /// An item's keys are EquipmentItem's fields; a missing key keeps the field's default.
    /// </summary>
    EquipmentItem ReadEquipmentItem(JsonData d)
    {
        // JsonUtility takes text, so the LitJson node is written back to JSON first.
        return JsonUtility.FromJson<EquipmentItem>(d.ToJson());
    }

    public void ParseLocalEquip(string type, JsonData data)
    {
        // Entries are appended, not replaced, so parsing the same type twice duplicates them.
        if (!localEqiupDict.ContainsKey(type))
        {
            localEqiupDict[type] = new List<LocalEqiupInfo>();
        }
        for (int i = 0; i < data.Count; ++i)
        {
            LocalEqiupInfo info = new LocalEqiupInfo();
            // A value here that cannot be cast throws and ends the parse, keeping the entries
            // added before it.
            info.id = (int)data[i]["idx"];
            info.eid = (string)data[i]["eid"];
            info.rid = (string)data[i]["rid"];
            info.sex = (int)data[i]["sex"];
            try
            {
                info.attribute = new EquipAttribute
                {
                    weight = (float)data[i]["attribute"]["weight"],
                    posture = (float)data[i]["attribute"]["posture"],
                    aerodynamic = (float)data[i]["attribute"]["aerodynamic"]
                };
            }
            catch
            {
                // Any failure reading the attribute gives an all-zero attribute, so SetEquipment
                // can still read its fields.
                info.attribute = new EquipAttribute();
            }
            localEqiupDict[type].Add(info);
        }
    }

    public void PraseEquipData(JsonData jsonData, Dictionary<string, List<EquipInfo>> dic) 
    {
        Debug.Log(jsonData.ToJson());
        // The target is cleared first. A type repeated in data appends to the same list.
        dic.Clear();
        for (int i = 0; i < jsonData.Count; i++)
        {
            string type = (string)jsonData[i]["type"];
            JsonData itemsData = jsonData[i]["items"];
            if (!dic.ContainsKey(type))
            {
                dic[type] = new List<EquipInfo>();
            }
            for (int j = 0; j < itemsData.Count; ++j)
            {
                EquipInfo info = new EquipInfo();
                JsonData item = itemsData[j];
                // These eight fields are required. A failed cast throws and leaves dic holding
                // only the items parsed so far.
                info.eid = (string)item["eid"];
                info.rid = (string)item["rid"];
                info.name = (string)item["name"];
                info.intro = (string)item["intro"];
                info.season = (int)item["season"];
                info.addition = (float)item["addition"];
                info.state = (int)item["state"];
                info.level = (int)item["level"];
                info.type = type;
                try
                {
                    // A price that cannot be read counts as 0.
                    info.goldOriginal = (int)item["charge"]["gold"]["original"];
                }
                catch (Exception)
                {
                    info.goldOriginal = 0;
                }
                try
                {
                    info.goldDiscount = (int)item["charge"]["gold"]["discount"];
                }
                catch (Exception)
                {
                    info.goldDiscount = 0;
                }
                 try
                {
                    info.attribute = new EquipAttribute
                    {
                        weight = (float)item["attribute"]["weight"],
                        posture = (float)item["attribute"]["posture"],
                        aerodynamic = (float)item["attribute"]["aerodynamic"]
                    };
                }
                catch
                {
                    // Unlike ParseLocalEquip, a failed attribute read leaves null here, as does a
                    // failed challenge read below.
                    info.attribute = null;
                }
                try
                {
                    info.challenge = new EquipChallenge
                    {
                        cid = (string)item["challenge"]["cid"],
                        type = (string)item["challenge"]["type"],
                        lid = (string)item["challenge"]["lid"],
                        name = (string)item["challenge"]["name"],
                        symbol = (string)item["challenge"]["symbol"]
                    };
                }
                catch
                {
                    info.challenge = null;
                }
                dic[type].Add(info);
            }
        }

    }
}
