/*
 * Replaces the stamp list from a JSON array, reading good_id, name, original and discount from
 * each entry; a missing or mistyped field throws and leaves only the entries read before it.
 */
using System.Collections.Generic;
using LitJson;
using UnityEngine;

public class StampManager  
{
    public List<StampInfo> stampInfos = new List<StampInfo>();
    

    public void ParseStampInfos(JsonData data)
    {
        stampInfos.Clear();
        for (int i = 0; i < data.Count; i++)
        {
            StampInfo info = new StampInfo();
            info.goodId = (string)data[i]["good_id"];
            info.name = (string)data[i]["name"];
            info.original = (int)data[i]["original"];
            info.discount = (int)data[i]["discount"];
            stampInfos.Add(info);
        }
    }


}

public class StampInfo
{
    public string goodId;
    public string name;
    public int original;
    public int discount;
}
