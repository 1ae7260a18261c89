/*
 * Maps route ids to display names. It fills a static dictionary on the first lookup; ids 1 to 16
 * have names, and any other id gives "--".
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Assist location the field name for a certain id
/// </summary>
public static class RoadNameId  {
    static Dictionary<int, string> roadNamesDict = new Dictionary<int, string>();
    /// <summary>
    /// Set by InitRoadNamesDict, so the table is filled only on the first GetRoadNameById call.
    /// </summary>
    static bool isInit = false;
    static void InitRoadNamesDict() {
        roadNamesDict[1] = "半月小镇";
        roadNamesDict[2] = "半月湖";
        roadNamesDict[3] = "风车山丘";
        roadNamesDict[4] = "公爵林地";
        roadNamesDict[5] = "樱花园林";
        roadNamesDict[6] = "迷你山麓";
        roadNamesDict[7] = "公主瀑布";
        roadNamesDict[8] = "王者城堡";
        roadNamesDict[9] = "骑士峰";
        roadNamesDict[10] = "皇后花园";
        roadNamesDict[11] = "浮空哨所";
        roadNamesDict[12] = "半月古迹";
        roadNamesDict[13] = "骑士水库";
        roadNamesDict[14] = "迷你峰";
        roadNamesDict[15] = "公主小径";
        roadNamesDict[16] = "骑士小径";
        isInit = true;

    }
    public static string GetRoadNameById(int id) {
        if (!isInit) InitRoadNamesDict();
        // Unknown ids, such as 0, negatives or 17, return "--" instead of throwing.
        if (!roadNamesDict.ContainsKey(id)) return "--";
        return roadNamesDict[id];


    }
}
