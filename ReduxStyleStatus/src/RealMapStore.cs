/*
 * Caches route lines parsed from JSON replies. ParseLines must run first: it rebuilds the id lists
 * and registers each line in allMaps, and ParseMapLine then looks its line up by id to add
 * details, top ranks and the user's own rank. SetSelectRoute stores a cached line in
 * selectedRoute. allMaps, allRanks and selfRanks are keyed by line id and are never cleared, so
 * entries from earlier replies stay until overwritten.
 */
using LitJson;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

public class RealMapStore {

    public RealMapLine selectedRoute;
    public List<string> recommendLines = new List<string>();
    public List<string> seasonLines = new List<string>();
    public List<string> lineList = new List<string>();

    public Dictionary<string, RealMapLine> allMaps = new Dictionary<string, RealMapLine>();

    public Dictionary<string, List<RouteRank>> allRanks = new Dictionary<string, List<RouteRank>>();

    public Dictionary<string, RouteRank> selfRanks = new Dictionary<string, RouteRank>();

    public void ParseLines(JsonData data)
    {
        // Only the id lists are reset; allMaps keeps lines from earlier calls, and an entry with
        // the same id is replaced below.
        seasonLines.Clear();
        recommendLines.Clear();
        lineList.Clear();

        var jhManager = JHRiverManage.Instance;
        jhManager.Clear();
        int length = data["lines_info"].Count;
        for ( int i = 0; i < length ; ++ i ) {
            JsonData lineInfo = data["lines_info"][i];
            RealMapLine map = new RealMapLine();
            // A missing key or a value of another JSON type throws here, ending the parse with
            // earlier lines already stored and the lists partly filled.
            map.id = (string)lineInfo["id"];
            map.name = (string)lineInfo["name"];
            map.type = (string)lineInfo["type"];
            map.thumbId = (string)lineInfo["thumb_rid"];
            map.score = (int)lineInfo["score"];
            map.is3d = (bool)lineInfo["is_3d"];
            map.isHas = (bool)lineInfo["is_has"];
            map.finishedNum = (int)lineInfo["finished_num"];
            map._lineRank = (int) lineInfo["is_finished"];
            map._belong_season = (bool) lineInfo["belong_season"];
            map._seasonLineRank = (int) lineInfo["season_line_rank"];
            // Marks the line as summary only until ParseMapLine fills its details.
            map.isInit = false;

            // Lines lacking the special keys throw inside the try and are treated as ordinary
            // lines.
            try {
                string specialDetailApi = (string)lineInfo["special_detail_api"];
                if ( ( bool )lineInfo[ "is_special" ] ) {
                    jhManager.SetLineSpecial( map.id , specialDetailApi );
                }

            } catch {}

            allMaps[map.id] = map;

            // Special lines stay in allMaps but are kept out of lineList.
            if ( !jhManager.isSpecial(map.id) )
                lineList.Add( map.id );

        }
        // recommend_lines and season_lines are plain arrays of line ids.
        length = data["recommend_lines"].Count;
        for ( int i = 0; i < length; ++i )
        {
            JsonData lineInfo = data["recommend_lines"][i];
            recommendLines.Add((string)lineInfo);
        }
        length = data["season_lines"].Count;
        for (int i = 0; i < length; ++i)
        {
            JsonData lineInfo = data["season_lines"][i];
            seasonLines.Add((string)lineInfo);
        }
    }

    public void ParseMapLine(JsonData data)
    {
        // The rank data sits beside "line" in the reply, so it is read before data is narrowed to
        // the line itself.
        JsonData userRank = data["user_rank"];
        JsonData rankList = data["top_ranks"];
        data = data["line"];

        string id = (string)data["id"];
        // Throws if ParseLines has not registered this id.
        RealMapLine map = allMaps[id];
        map.id = id;
        map.name = (string)data["name"];
        map.desc = (string)data["desc"];
        map.totalDistance = (float) data["distance"];
        map.avgSlope = (float)data["avg_slope"];
        map.leastTime = (uint) (long)data["least_time"];
        map.location = (string)data["location"];
        map.lineUrl = (string)data["remote_url"];
        try
        {
            string point_name = (string)data["point_name"];
            // For example "Start|Summit|Finish" gives three titles; a missing or bad value is
            // logged and the titles keep their earlier value.
            map.rawKeyPointTitles = point_name.Split('|');
        }
        catch (Exception e)
        {
            UnityEngine.Debug.LogError(e);
        }

        // Falls back to the key backgroud_rid when background_rid is absent; if both are missing
        // the second read throws.
        try {
            map.backgroundId = (string)data["background_rid"];
        } catch {
            map.backgroundId = (string)data["backgroud_rid"];
        }
        map.fileUrl = (string)data["file_url"];
        map.fileHash = (string)data["file_hash"];
        map.isInit = true;

        // These keys are optional, so they are checked first, and when absent the line keeps its
        // earlier values.
        if (((IDictionary)data).Contains("activity_url"))
        {
            map.activity_url = (string)data["activity_url"];
        }
        if (((IDictionary)data).Contains("register_url"))
        {
            map.register_url = (string)data["register_url"];
        }
        if (((IDictionary)data).Contains("rise_time"))
        {
            map.rise_time = (string)data["rise_time"];
        }
        if (((IDictionary)data).Contains("is_register"))
        {
            map.is_register = (bool)data["is_register"];
        }

        int length = rankList.Count;
		// Ranks are kept in reply order, and the list replaces any earlier one for this line.
		List<RouteRank> rankTimeList = new List<RouteRank>();
        for ( int i = 0; i < length; ++ i ) 
        {
            JsonData temp = rankList[i];
            RouteRank rank = new RouteRank();
            rank.rank = (uint) (long)temp["rank"];
            rank.uid = (uint) (long) temp["uid"];
            rank.time = (uint) (long)temp["time"];
            rank.username = (string)temp["user_name"];
            rank.NPweight = (float) temp["NPweight"];
            rankTimeList.Add ( rank ); 
        }
        allRanks[map.id] = rankTimeList;
        RouteRank myRank = new RouteRank();
        // The user's own entry holds only rank and time.
        myRank.rank = (uint)(long)userRank["rank"];
        myRank.time = (uint)(long)userRank["time"];
        selfRanks[map.id] = myRank;

        string path = Path.Combine(Application.persistentDataPath, "lines");
    }

    public void SetSelectRoute( string _id) {
        // Throws for an id not in allMaps.
        selectedRoute = allMaps[_id];
    }
}
