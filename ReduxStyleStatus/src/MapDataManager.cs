/*
 * Chooses the scene build index to load for the current match and builds the route link table for
 * whichever scene is active. GetTargetSceneId starts from a default of 4. It swaps in the mapped
 * index when a competition leg's symbol is found in symbolToMapDict, then lets the low graphics
 * setting replace 4 or 6 with 5. InitRouteMatrix clears and rebuilds routeDataList and
 * forbidenDataList on every call. It must run once the intended scene is active, because it reads
 * the active scene's build index to pick which table to load.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class MapDataManager {
    /// <summary>
    /// Maps a competition leg symbol to a scene build index. Only the constructor fills it, so
    /// lookups see just the two entries set there.
    /// </summary>
    public Dictionary<string, int> symbolToMapDict = new Dictionary<string, int>();

    public List<MapRouteData> routeDataList = new List<MapRouteData>();
    public List<MapForbidenData> forbidenDataList = new List<MapForbidenData>();

    public MapDataManager() {
        InitMapdata();
    }

    private void InitMapdata() {
        symbolToMapDict["QCTL"] = 6;
        symbolToMapDict["SHRQS"] = 7;
    }

    /// <summary>
    /// Example: a competition leg with symbol QCTL gives 6, and with graphQuality 0 that becomes 5.
    /// SHRQS gives 7, which the quality check leaves alone. Any other match type, or an unknown
    /// symbol, gives 4, or 5 at low quality.
    /// </summary>
    public int GetTargetSceneId() {
        int sceneId = 4;
        MatchType type = GameController.manager.CurMatchType;
        if(type == MatchType.Competition) {
            if(symbolToMapDict.ContainsKey(GameController.manager.compLegInfo.symbol)) {
                sceneId = symbolToMapDict[GameController.manager.compLegInfo.symbol];
            }
        }
        // 画质低切换为标清
        if(GameController.manager.settingInfo.graphQuality == 0){
            if(sceneId == 4 || sceneId == 6)
                sceneId = 5;
        }
        return sceneId;
    }

    public void InitRouteMatrix() {
        routeDataList.Clear();
        forbidenDataList.Clear();
        // Build index 7 gets a ten-entry table in which each id from 1 to 10 links to the next and
        // 10 wraps back to 1. Every other scene gets the 31-entry table plus three forbidden
        // entries, each with dir false.
        int curSceneId = SceneManager.GetActiveScene().buildIndex;
        if(curSceneId != 7) {
            routeDataList.Add(GetMapRouteData(1,true,15,false));
            routeDataList.Add(GetMapRouteData(15,true,1,false));
            routeDataList.Add(GetMapRouteData(15,false,4,false));
            routeDataList.Add(GetMapRouteData(4,true,15,true));
            routeDataList.Add(GetMapRouteData(4,false,2,true));
            routeDataList.Add(GetMapRouteData(2,false,4,true));
            routeDataList.Add(GetMapRouteData(2,true,6,true));
            routeDataList.Add(GetMapRouteData(6,false,2,false));
            routeDataList.Add(GetMapRouteData(6,true,11,false));
            routeDataList.Add(GetMapRouteData(11,true,6,false));
            routeDataList.Add(GetMapRouteData(11,false,16,true));
            routeDataList.Add(GetMapRouteData(16,false,11,true));
            routeDataList.Add(GetMapRouteData(16,true,10,false));
            routeDataList.Add(GetMapRouteData(10,true,16,false));
            routeDataList.Add(GetMapRouteData(10,false,1,true));
            routeDataList.Add(GetMapRouteData(1,false,10,true));
            routeDataList.Add(GetMapRouteData(14,false,1,false));
            routeDataList.Add(GetMapRouteData(14,true,6,true));
            routeDataList.Add(GetMapRouteData(3,true,12,true));
            routeDataList.Add(GetMapRouteData(12,false,3,false));
            routeDataList.Add(GetMapRouteData(12,true,5,true));
            routeDataList.Add(GetMapRouteData(5,false,12,false));
            routeDataList.Add(GetMapRouteData(5,true,7,false));
            routeDataList.Add(GetMapRouteData(7,true,5,false));
            routeDataList.Add(GetMapRouteData(3,false,16,false));
            routeDataList.Add(GetMapRouteData(7,false,15,false));
            routeDataList.Add(GetMapRouteData(8,false,5,false));
            routeDataList.Add(GetMapRouteData(8,true,12,true));
            routeDataList.Add(GetMapRouteData(9,true,13,true));
            routeDataList.Add(GetMapRouteData(9,false,3,true));
            routeDataList.Add(GetMapRouteData(13,true,9,false));

            forbidenDataList.Add(GetMapForbidenData(14, false));
            forbidenDataList.Add(GetMapForbidenData(13, false));
            forbidenDataList.Add(GetMapForbidenData(8, false));
        } else {
            routeDataList.Add(GetMapRouteData(2,true,3,true));
            routeDataList.Add(GetMapRouteData(3,true,4,false));
            routeDataList.Add(GetMapRouteData(4,false,5,true));
            routeDataList.Add(GetMapRouteData(5,true,6,true));
            routeDataList.Add(GetMapRouteData(6,true,7,true));
            routeDataList.Add(GetMapRouteData(7,true,8,false));
            routeDataList.Add(GetMapRouteData(8,false,9,true));
            routeDataList.Add(GetMapRouteData(9,true,10,true));
            routeDataList.Add(GetMapRouteData(10,true,1,true));
            routeDataList.Add(GetMapRouteData(1,true,2,true));
        }
    }
    /// <summary>
    /// Each entry links the pair (id, dir) to the pair (id_next, dir_next) that follows it.
    /// </summary>
    private MapRouteData GetMapRouteData(int id, bool dir, int id_next, bool dir_next){
        return new MapRouteData { id=id, dir=dir, id_next=id_next, dir_next=dir_next };
    }
    private MapForbidenData GetMapForbidenData(int id, bool dir) {
        return new MapForbidenData { id=id, dir=dir };
    }
}
