/*
 * Turns event JSON into EventInfo records kept in eventDict by eid, and answers questions about
 * the selected event and the current user's role in it. ParseEvents rebuilds the dictionary from a
 * list through ParseOnePreEvent, which fills the summary fields. ParseOneEvent runs that same step
 * on one event and then adds its detail: lines, poster, map, audio, and match or regiment data.
 * The role and timing properties read selectedInfo, which must be set first. CheckRemindEvent is a
 * coroutine that keeps choosing an enrolled event to remind about.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using LitJson;
using ProtoGame;

[Serializable]
public class EventInfo
{
    public bool reConnect;
    public int eid;
    public int rid;
    public string name;
    public string intro;
    public string thumb;
    public string thumbDetail;
    public string type;
    public long time;
    public long startTime;
    public string creator;

    public string relay;
    public bool enrolled;
    public int enrolledNum;
    public int userLimitNum;
    public string ADUrl;
    public uint mapId;

    public List<int> lines;
    public List<bool> directions;
    
    public MatchEventInfo matchInfo;
    public RegimentEventInfo regimentInfo;

    public bool hasAudio;
    public string audioUrl;
    public string audioHash;
    
    public string GetPrefix()
    {
        string perfix = "";
        if (mapId == 7)
        {
            perfix = "sh";
        }
        else if (mapId == 8)
        {
            perfix = "jd";
        }
        return perfix;
    }
}

public class MatchEventInfo
{
    public float overDistance;
    public float distance;
    public float elevation;
    public float leastTime;
    public float startDistance;
}

public class RegimentEventInfo
{
    public UInt32 coachId;
    public UInt32[] narraters;
    public uint virtualCoachID;

    public long wid;
    public string type;
    public int difficulty;
    public string chartUrl;
}

public class RemindEventInfo
{
    private int remindEventID;
    public int RemindEventID {
        get {
            return remindEventID;
        }
        set {
            // A negative id is logged and ignored, and the previous id is kept.
            if (value < 0)
            {
                Debug.Log("Error ID : " + value);
                return;
            }
            remindEventID = value;
        }
    }
    public long remindEventTime = 0;
    public string remindEventName = "";
}


public class EventManager
{
    public Dictionary<int, EventInfo> eventDict = new Dictionary<int, EventInfo>();
    public EventInfo selectedInfo;
    public bool IsMatch
    {
        get 
        {
            // Needs selectedInfo to be set.
            return selectedInfo.type == "match";
        }
    }

    public bool IsTeamWorkout
    {
        get 
        {
            // spinning_regiment events count here because parsing stores their type as regiment.
            return selectedInfo.type == "regiment"; 
        }
    }

    public bool IsCoach
    {
        get
        {
            if(selectedInfo == null || selectedInfo.regimentInfo == null)
            {
                return false;
            }
            else
            {
                // coachId comes from the event's coach field and is compared with the logged-in
                // user's id.
                return !IsMatch && selectedInfo.regimentInfo.coachId == GameController.manager.userInfo.id;
            }
        }
    }

    public bool IsVirtualCoach
    {
        get
        {
            if (selectedInfo == null || selectedInfo.regimentInfo == null)
            {
                return false;
            }
            else
            {
                return !IsMatch && selectedInfo.regimentInfo.virtualCoachID == GameController.manager.userInfo.id;
            }
        }
    }

    public bool IsNarrater
    {
        get
        {
            if (selectedInfo == null || selectedInfo.regimentInfo == null || IsMatch)
            {
                return false;
            }
            else
            {
                // narraters is filled only by ParseOneEvent, so the event's detail must be parsed
                // first.
                for(int i = 0; i < selectedInfo.regimentInfo.narraters.Length; ++ i)
                {
                    if(selectedInfo.regimentInfo.narraters[i] == GameController.manager.userInfo.id)
                    {
                        return true;
                    }
                }
                return false;
            }
        }
    }

    public bool EventStart
    {
        get
        {
            // startTime is in seconds and is scaled by 1000 to compare with GetServerTime.
            return (selectedInfo.startTime * 1000) <= NetworkController.manager.GetServerTime(Time.fixedTime);
        }
    }

    public bool EventCanEnter
    {
        get
        {
            // Entry opens 30 minutes (1,800,000) before the start. For example, a start of 10,000
            // s opens from server time 8,200,000.
            return (selectedInfo.startTime * 1000) <= NetworkController.manager.GetServerTime(Time.fixedTime) + 30 * 60 * 1000;
        }
    }

    public bool IsCoachPlayer(UInt32 id)
    {
        // Needs regimentInfo, which the parse step builds only for events whose type is not match.
        return id == selectedInfo.regimentInfo.coachId;    
    }

    public bool IsNarraterPlayer(UInt32 id)
    {
        for (int i = 0; i < selectedInfo.regimentInfo.narraters.Length; ++i)
        {
            if (selectedInfo.regimentInfo.narraters[i] == id)
            {
                return true;
            }
        }

        return false;
    }

    public RemindEventInfo remindEventInfo = new RemindEventInfo();

    public void ParseEvents(JsonData data) 
    {
        // The dictionary is cleared first, so every event gets a fresh EventInfo, and an eid
        // repeated in data keeps its last entry.
        eventDict.Clear();
        for (int i = 0; i < data.Count; ++i)
        {
            JsonData oneEvent = data[i];
            int eid = (int)oneEvent["eid"];
            eventDict[eid] = ParseOnePreEvent(oneEvent);
        }
    }

    public EventInfo ParseOnePreEvent(JsonData dt)
    {
        int eid = (int)dt["eid"];
        EventInfo info = new EventInfo();
        // Reusing the existing record keeps detail fields such as lines and ADUrl from an earlier
        // ParseOneEvent. matchInfo or regimentInfo is still built anew below.
        if (eventDict.ContainsKey(eid))
        {
            info = eventDict[eid];
        }
        info.eid = (int)dt["eid"];
        info.rid = (int)dt["rid"];
        info.name = (string)dt["name"];
        info.thumb = (string)dt["thumb"];
        info.type = (string)dt["type"];
        // Storing spinning_regiment as regiment sends it down the team workout paths.
        if(info.type == "spinning_regiment")
        {
            info.type = "regiment";
        }
        try
        {
            // A failed read of time keeps the previous value on a reused record.
            info.time = (long)dt["time"];
        }
        catch
        {

        }
        if (info.type == "match")
        {
            MatchEventInfo matchInfo = new MatchEventInfo();
            try
            {
                matchInfo.distance = (float)dt["distance"];
            }
            catch
            {

            }
            info.matchInfo = matchInfo;

        }
        else
        {
            RegimentEventInfo regimentInfo = new RegimentEventInfo();
            try
            {
                regimentInfo.coachId = (uint)(long)dt["coach"];
            }
            catch
            {

            }
            // The virtual coach id comes from the eid: event 12345 gives 345.
            regimentInfo.virtualCoachID = (uint)info.eid % 1000;
            info.regimentInfo = regimentInfo;
        }

        try
        {
            info.intro = (string)dt["intro"];
        }
        catch
        {
            // intro and creator fall back to their previous value, or to empty when there is none.
            if (null == info.intro)
            {
                info.intro = "";
            }
        }
        // start_at, enrolled, enroll_num and userLimit are required; a failed cast throws out of
        // the parse.
        info.startTime = (long)dt["start_at"];
        try
        {
            info.creator = (string)dt["creater"];
        }
        catch
        {
            if (null == info.creator)
            {
                info.creator = "";
            }
        }
        info.enrolled = (bool)dt["enrolled"];
        info.enrolledNum = (int)dt["enroll_num"];
        info.userLimitNum = (int)dt["userLimit"];
        
        return info;
    }


    // parse event json data to EventInfo
    public void ParseOneEvent(JsonData data) 
    {
        int eid = (int)data["eid"];
        string type = (string)data["type"];
        // The summary step runs first and reuses any existing record, so matchInfo or regimentInfo
        // already exists for the detail below.
        eventDict[eid] = ParseOnePreEvent(data);
        EventInfo info = eventDict[eid];
        info.thumbDetail = (string)data["thumb_detail"];

        try
        {
            info.relay = (string)data["relay"];
        }
        catch
        {
            info.relay = "";
        }

   
        // Lines and directions are rebuilt on each call as parallel lists, so directions[i]
        // belongs to lines[i].
        info.lines = new List<int>();
        info.directions = new List<bool>();
      
        try
        {
            info.ADUrl = (string)data["poster"];
        }
        catch
        {
            info.ADUrl = "";
        }
      
        try
        {
            // A failed map_id read keeps the previous map id.
            info.mapId = (uint)(long)data["map_id"];
        }
        catch (Exception)
        {
         
        }

        try
        {
            // If has_audio reads but the ogg address or hash fails, hasAudio is set while the
            // address and hash keep their earlier values.
            info.hasAudio = (bool)data["has_audio"];
            info.audioUrl = (string)data["audio"]["ogg"]["addr"];
            info.audioHash = (string)data["audio"]["ogg"]["hash"];
        }
        catch (Exception)
        {
            
        }

        for (int i = 0; i < data["lines"].Count; ++i)
        {
            info.lines.Add((int)data["lines"][i]["id"]);
            info.directions.Add((bool)data["lines"][i]["dir"]);
        }
      
        // The raw type and the stored type agree on match, so this branch uses the object the
        // summary step created.
        if (type == "match")
        {
            info.matchInfo.distance = (float)data["match"]["distance"];
            info.matchInfo.elevation = (float)data["match"]["elevation"];
            info.matchInfo.leastTime = (float)data["match"]["least_time"];
            info.matchInfo.startDistance = (float)data["match"]["start_distance"];
        }
        else
        {
            info.regimentInfo.coachId = (UInt32)(long)data["regiment"]["coach"];
            info.regimentInfo.wid = (UInt32)(long)data["regiment"]["wid"];
            info.regimentInfo.type = (string)data["regiment"]["type"];
            info.regimentInfo.difficulty = (int)data["regiment"]["difficulty"];
            // The narrater array is sized from the JSON list and replaced on each call.
            int narX = data["regiment"]["narraters"].Count;
            info.regimentInfo.narraters = new UInt32[narX];
            for (int i = 0;i < narX; ++ i)
            {
                info.regimentInfo.narraters[i] = (UInt32)(long)data["regiment"]["narraters"][i];
            }

            try
            {
                // chartUrl is optional and stays null when it cannot be read.
                info.regimentInfo.chartUrl = (string)data["regiment"]["thumb"];
            }
            catch
            {
            }
        }
    }

    public IEnumerator CheckRemindEvent()
    {
        // Runs until stopped, once every 60 real seconds, unaffected by time scale.
        while(true)
        {
            EventInfo tempInfo = null;
            foreach (var k in eventDict)
            {
                var info = k.Value;
                if (selectedInfo != null && selectedInfo.eid == info.eid)
                {
                    continue;
                }
                // Candidates are enrolled events other than the selected one whose start is less
                // than 30 minutes away or already past. Among them, the one starting latest wins.
                if (info.enrolled)
                {
                    if (info.startTime * 1000 - 30 * 60 * 1000 < NetworkController.manager.GetServerTime(Time.fixedTime )) 
                    {
                        if(tempInfo == null || info.startTime > tempInfo.startTime)
                        {
                            tempInfo = info;
                        }
                    }
                }
            }
            // With no candidate, the previous reminder stays as it was.
            if(tempInfo != null)
            {
                GameController.manager.eventManager.remindEventInfo.RemindEventID = tempInfo.eid;
                GameController.manager.eventManager.remindEventInfo.remindEventName = tempInfo.name;
                GameController.manager.eventManager.remindEventInfo.remindEventTime = tempInfo.startTime;
            }
            yield return new WaitForSecondsRealtime(60);
        }
    }

}
