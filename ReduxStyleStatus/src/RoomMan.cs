/*
 * Holds room state for the ride screens: the selected room id, the map table, and a list of
 * activity rooms parsed from JSON. ParseAllActRooms clears actRooms and hands each entry to
 * ParseOneActRoom, which builds an ActivityRoom and links it to its map through MapOf. Selecting a
 * room stores its id, and the map overload also stores the matching MapInfo in selectedInfo.
 * LeaveRoom sets the id back to -1, which stands for no room, and steps the shared connection
 * status back.
 */
using System;
using System.Collections.Generic;
using Google.ProtocolBuffers;
using Google.ProtocolBuffers.Collections;
using InGame;
using LitJson;
using NetMessageDefine;
using UnityEngine;
using UnityEngine.Networking;

/// <summary>
/// One activity room as read by ParseOneActRoom; info is the MapInfo for mapId, or a bare one
/// carrying only the id when maps has no entry for it.
/// </summary>
public class ActivityRoom
{
    public int rid;
    public string name;
    public string type;
    public int distance;
    public int duration;
    public float wkg;
    public bool isPublic;
    public int mapId;
    public int userLimit;
    public long rstart;
    public uint createrId;
    public string creater;
    public string notice;
    public string remarks;
    public string contact;
    public int enrolled;
    public bool applied;
    public int isWalk;
    public MapInfo info;
}

public class RoomMan
{
    public int roomId = -1;

    // The old screens' lists: the maps' rooms, the activity rooms, the maps by id, and the map of
    // the selected room.
    public List<MapRoom> rooms = new List<MapRoom>();
    public List<ActivityRoom> actRooms = new List<ActivityRoom>();
    public Dictionary<int, MapInfo> maps = new Dictionary<int, MapInfo>();
    public MapInfo selectedInfo;

    public void SetSelectedRoom(int roomId)
    {
        this.roomId=roomId;
    }

    /// <summary>
    /// The old screens' choice of a room on a map; the room's other values are the caller's.
    /// </summary>
    public void SetSelectedRoom(int map, int rid, string type, long rstart, int distance, uint creater = 0, bool observe = false, int duration = 0, bool option = false)
    {
        SetSelectedRoom(rid);
        selectedInfo = MapOf(map);
    }

    /// <summary>
    /// Looks up a map by id; an unknown id yields a fresh MapInfo with only id set, which is not
    /// added to maps, so each miss returns a different object.
    /// </summary>
    MapInfo MapOf(int id)
    {
        MapInfo info;
        return maps.TryGetValue(id, out info) ? info : new MapInfo { id = id };
    }

    /// <summary>
    /// The activity rooms' list replaces actRooms.
    /// </summary>
    public void ParseAllActRooms(JsonData data)
    {
        // Because the list is cleared first, a failing entry, whose exception ParseOneActRoom
        // rethrows, leaves only the rooms parsed before it.
        actRooms.Clear();
        for (int i = 0; i < data.Count; i++)
        {
            ParseOneActRoom(data[i]);
        }
    }

    public void LeaveRoom()
    {
        roomId= -1;
        // Only a connection still at PositionInit is stepped back to TimeSynced; any other status
        // is left as it is.
        if (NetworkController.manager.status == ConnectionStatus.PositionInit)
        {
            NetworkController.manager.status = ConnectionStatus.TimeSynced;
        }
    }

    /// <summary>
    /// 转换成json的解析
    /// </summary>
    /// <param name="content"></param>
    public void ParseOneActRoom(JsonData content)
	{
        try
        {
            ActivityRoom room = new ActivityRoom();

            room.rid = (int)content["rid"];
            room.name = (string)content["name"];
            room.type = (string)content["type"];
            // Only distance, duration and wkg are optional: a missing or mistyped value falls back
            // to 0, 1200 and 0. Every other field read here is required, and any failure goes to
            // the outer catch.
            try
            {
                room.distance = (int)content["distance"];
            }catch(Exception e)
            {
                room.distance = 0;
            }

            try
            {
                room.duration = (int)content["duration"];
            }catch(Exception e)
            {
                room.duration = 1200;
            }

            try
            {
                room.wkg = (float)(float)content["wkg"];
            }
            catch (Exception e)
            {
                room.wkg = 0;
            }

            room.isPublic = (int)content["public"] > 0 ? true : false;
            room.mapId = (int)content["map"];

            room.userLimit = (int)content["userLimit"];
            room.rstart = (long)content["rstart"];  
            
            // Read as an int, then cast to uint.
            room.createrId = (uint)(int)content["createrId"];
            room.creater = (string)content["creater"];        
            room.notice = (string)content["notice"];


            room.remarks = "";
            room.contact = "";


            room.enrolled = (int)content["enrolled"];
            room.applied = (int)content["applied"] > 0 ? true : false; ;
            room.isWalk = (int)content["is_walk"];
            room.info = MapOf(room.mapId);
            actRooms.Add(room);
        }
        catch (Exception ee)
        {
            // Logs the message and rethrows, so the caller sees the failure and no room is added
            // for this entry.
            Debug.LogError(ee.Message);
            throw ee;
        }
    }
}
