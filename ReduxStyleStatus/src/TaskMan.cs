/*
 * Holds the tasks fetched from the server. dict maps a category to its tasks in response order,
 * and itemDict maps a tid to a TaskItemDetail shared with those lists. ParseTaskCat replaces one
 * category from a summary array. ParseOneItem then completes an item already in itemDict with
 * intro, rules and rewards, so a category has to be parsed before its items' details.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using LitJson;

public class TaskItemDetail
{
	/// <summary>
	/// Set by ParseOneItem; ParseTaskCat creates items with it false, so reloading a category drops
	/// details already fetched.
	/// </summary>
	public bool fetchDetail = false;
	public uint tid;
	public string name;
	public int state;
	public string intro;
	public bool isNew;
	public List<TaskRule> ruleList = new List<TaskRule>();
	public TaskAward award = new TaskAward();
}

public class TaskRule
{
	public string arg1;
	public string arg2;
	public string desc;
	public int start_at;
	public int end_at;
	public int current;
}

public class TaskAward
{
	public int experice = 0;
	public int gold = 0;
	public List<TaskEquip> equipList = new List<TaskEquip>();
}

public class TaskEquip
{
	public string eid;
	public string rid;
}

public class TaskMan
{
	public Dictionary<string, List<TaskItemDetail>> dict = new Dictionary<string,List<TaskItemDetail>>();
	public Dictionary<uint,TaskItemDetail> itemDict = new Dictionary<uint, TaskItemDetail>();
	bool isFirst = true;

	public void ParseTaskCat(JsonData data, string type)
	{
		// Old items of this category leave itemDict only when the entry is that very object, so a
		// tid registered by another category stays.
		if (dict.ContainsKey(type))
		{
			for (int i = 0; i < dict[type].Count; i++)
			{
				TaskItemDetail found;
				if (itemDict.TryGetValue(dict[type][i].tid, out found) && found == dict[type][i])
				{
					itemDict.Remove(dict[type][i].tid);
				}
			}
			dict.Remove(type);
		}
		List<TaskItemDetail> lst = new List<TaskItemDetail>();
		for (int i = 0; i < data.Count; i++)
		{
			TaskItemDetail item = new TaskItemDetail();
			item.tid = (uint)(long)data[i]["tid"];
			item.name = (string)data[i]["name"];
			item.state = (int)data[i]["state"];
			item.isNew = (bool)data[i]["isnew"];
			lst.Add(item);
			// A tid already present keeps the object registered earlier; e.g. a tid listed in two
			// categories keeps the first one parsed.
			if (!itemDict.ContainsKey(item.tid))
			{
				itemDict.Add(item.tid, item);
			}
		}
		dict.Add(type, lst);
	}

	public void ParseOneItem(JsonData data)
	{
		uint tid = (uint)(long)data["tid"];
		// Details for a tid not yet in itemDict are dropped.
		if(itemDict.ContainsKey(tid))
		{
			TaskItemDetail item = itemDict[tid];
			item.intro = (string)data["intro"];
			item.fetchDetail = true;
			JsonData rule = data["rule"];
			// The rule field is a JSON object whose values are the rules, and its keys are not
			// read. Rules and equipment are appended, so parsing the same tid twice lists them
			// twice.
			IDictionary dict = rule;
            foreach (var key in dict.Keys)
            {
                JsonData ruleJson = dict[key] as JsonData;
                TaskRule ruleItem = new TaskRule();
                ruleItem.arg1 = (string)ruleJson["arg1"];
                ruleItem.arg2 = (string)ruleJson["arg2"];
                ruleItem.desc = (string)ruleJson["desc"];
                ruleItem.start_at = (int)ruleJson["start_at"];
                ruleItem.end_at = (int)ruleJson["end_at"];
                ruleItem.current = (int)ruleJson["current"];
                item.ruleList.Add(ruleItem);
            }
			JsonData award = data["award"];
			JsonData equipment = award["equipment"];
			for (int i = 0; i < equipment.Count; i ++)
			{
				TaskEquip equip = new TaskEquip();
				equip.eid = (string)equipment[i]["eid"];
				equip.rid = (string)equipment[i]["rid"];
				item.award.equipList.Add(equip);
			}
			// The response's experience field is stored in award.experice.
			item.award.experice = (int)award["experience"];
			item.award.gold = (int)award["gold"];
		}
	}
}
