/*
 * Turns LitJson responses into the activity models shared through
 * GameController.manager.activityMan. Each method clears the list it refills before adding, so a
 * repeated call replaces data instead of appending. The Change methods rewrite only levels (plus
 * keys for the main activity) and leave the other fields as they were. The explicit casts expect
 * each field to be present with the JSON type shown; only the nested options in ParseJHEnrollInfo
 * are read inside a try.
 */
using LitJson;
using System.Collections.Generic;
using UnityEngine;

public class ActivityMan
{
    public ActivityInfo info = new ActivityInfo();
    public MayActivityInfo mayInfo = new MayActivityInfo();
    public JHInfo jhInfo;
    public List<RewardRecord> recordLists = new List<RewardRecord>();

    public void ParseActivityInfo(JsonData data)
    {
        Debug.Log(data.ToJson());
        info.score = (int)data["score"];
        info.keys = (int)data["keys"];
        info.levels.Clear();

        var levels = data["levels"];

        for (var i = 0; i < levels.Count; i++)
        {
            this.info.levels.Add((int)levels[i]);
        }

        info.luckStart = (bool)data["luckStart"];
        info.challenges.Clear();
        var challenge = data["challenge"];
        for (var i = 0; i < challenge.Count; i++)
        {
            // Each day gets a new ChallengeInfo with exactly the four detail keys that
            // ActivityPageComponent.Update looks up for its rows.
            var challenges = challenge[i];
            var item = new ChallengeInfo();
            item.date = (string)challenges["date"];
            item.details.Add("workout", GetDetail(challenges["workout"]));
            item.details.Add("riding", GetDetail(challenges["riding"]));
            item.details.Add("match", GetDetail(challenges["match"]));
            item.details.Add("line", GetDetail(challenges["line"]));
            info.challenges.Add(item);
        }
    }

    private ChallengeInfoDetail GetDetail(JsonData data)
    {
        var item = new ChallengeInfoDetail();
        item.desc = (string)data["desc"];
        item.score = (int)data["score"];
        item.state = (int)data["state"];
        return item;
    }

    /// <summary>
    /// Updates levels and keys after a level change without touching score, challenges or
    /// luckStart.
    /// </summary>
    public void ChangeLevelsInfo(JsonData data)
    {
        info.levels.Clear();
        for (var i = 0; i < data["levels"].Count; i++)
        {
            this.info.levels.Add((int)data["levels"][i]);
        }
        info.keys = (int)data["keys"];
    }

    /// <summary>
    /// Expects a JSON array; after an open-box request it holds just that draw's result, which the
    /// alert and the effect check read.
    /// </summary>
    public void ParseRewardRecord(JsonData data)
    {
        recordLists.Clear();

        for(var i = 0; i < data.Count; i++)
        {
            var rewardRecord = new RewardRecord();

            rewardRecord.date = (string)data[i]["date"];
            rewardRecord.content = (string)data[i]["content"];
            rewardRecord.award = (bool)data[i]["award"];

            recordLists.Add(rewardRecord);
        }
    }

    public void ParseMayActivityInfo(JsonData data)
    {
        var experience = (int)data["experience"];
        var remaining = (int)data["remaining"];
        var levels = data["levels"];
        this.mayInfo.experience = experience;
        this.mayInfo.remaining = remaining;
        this.mayInfo.levels.Clear();

        for (var i = 0; i < levels.Count; i++)
        {
            mayInfo.levels.Add((int)levels[i]);
        }
    }

    /// <summary>
    /// Touches only levels; experience and remaining stay as they were.
    /// </summary>
    public void ChangeMayLevelInfo(JsonData data)
    {
        mayInfo.levels.Clear();
        for (var i = 0; i < data["levels"].Count; i++)
        {
            this.mayInfo.levels.Add((int)data["levels"][i]);
        }
    }

    /// <summary>
    /// A fresh JHInfo replaces the previous one, so options never mix across calls.
    /// </summary>
    public void ParseJHEnrollInfo(JsonData data)
    {
        this.jhInfo = new JHInfo();
        this.jhInfo.title = (string)data["title"];
        this.jhInfo.activityId = (string)data["activity_id"];
        
        var optionsJson = data["options"];

        for(var i = 0; i < optionsJson.Count; i++)
        {
            var item = optionsJson[i];
            var option = new JHInfoDetail();
            option.type = (int)item["type"];
            var keys = item["key"];

            for(var j = 0; j < keys.Count; j++)
            {
                option.key.Add((string)keys[j]);
            }

            option.value = (string)item["value"];
            // If reading this option's nested options throws, optionsDict becomes null, while the
            // option is still added with its type, keys and value; optionKeys keeps any keys added
            // before the failure.
            try
            {
                var options = item["options"];
                var dic = (System.Collections.IDictionary)options;
                int count = dic.Keys.Count;

                // The keys are taken once, in dictionary order, so index j is the j-th key.
                foreach (string key in dic.Keys)
                {
                    option.optionKeys.Add(key);
                }

                for (var j = 0; j < count; j++)
                {
                    // Each nested value is read as an array of strings, one list entry per
                    // element.
                    var strArr = (JsonData)dic[option.optionKeys[j]];
                    var detaiItem = new JHInfoDetailItem();

                    for (var k = 0; k < strArr.Count; k++)
                    {
                        detaiItem.strLists.Add((string)strArr[k]);
                    }

                    option.optionsDict[option.optionKeys[j]] = detaiItem;
                }
            } catch
            {
                option.optionsDict = null;
            }
            

            jhInfo.options.Add(option);

        }
    }
}
