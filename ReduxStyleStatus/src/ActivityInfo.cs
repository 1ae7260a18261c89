/*
 * Plain data models that ActivityMan fills from server JSON and the activity UI reads. Lists and
 * dictionaries start empty, so they can be iterated before any response arrives.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

public class ActivityInfo
{
    public int score;
    public int keys;
    public List<int> levels = new List<int>();
    public bool luckStart;
    public List<ChallengeInfo> challenges = new List<ChallengeInfo>();
}

public class ChallengeInfo
{
    public string date;
    /// <summary>
    /// Keyed by workout, riding, match and line, the four names ActivityMan adds and
    /// ActivityPageComponent looks up.
    /// </summary>
    public Dictionary<string, ChallengeInfoDetail> details = new Dictionary<string, ChallengeInfoDetail>();
}

public class ChallengeInfoDetail
{
    public string desc;
    public int score;
    /// <summary>
    /// ChallengeItem.SetContent draws 0, 1 and 2; other values leave its button unchanged.
    /// </summary>
    public int state;
}

public class RewardRecord
{

    public string date;
    public string content;
    public bool award;

}

public class MayActivityInfo
{
    public int experience;
    public int remaining;
    public List<int> levels = new List<int>();
}

public class JHInfo
{
    public string title;
    public string activityId;
    public List<JHInfoDetail> options = new List<JHInfoDetail>();
}

public class JHInfoDetail
{
    public int type;
    public string value;
    public List<string> key = new List<string>();
    /// <summary>
    /// Null when that option's nested options could not be read.
    /// </summary>
    public Dictionary<string, JHInfoDetailItem> optionsDict = new Dictionary<string, JHInfoDetailItem>();
    public List<string> optionKeys = new List<string>();
}

public class JHInfoDetailItem
{
    public List<string> strLists = new List<string>();
}
