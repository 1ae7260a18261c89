using System;
using Google.ProtocolBuffers;
using Google.ProtocolBuffers.Collections;
using InGame;
using LitJson;
using NetMessageDefine;
using UnityEngine;
using UnityEngine.Networking;

/// <summary>
/// One room entry as read from server JSON by RoomMan.ParseOneActRoom.
/// </summary>
public class ActivityRoom
{
    public MapInfo info;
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
}

public class RoomMan
{
    // the old lobby's lists and selection (written minimally for issue 11's switch; issue 9 writes them)
    public System.Collections.Generic.List<MapRoom> rooms = new System.Collections.Generic.List<MapRoom>();
    public System.Collections.Generic.List<ActivityRoom> actRooms = new System.Collections.Generic.List<ActivityRoom>();
    public System.Collections.Generic.Dictionary<int, MapInfo> maps = new System.Collections.Generic.Dictionary<int, MapInfo>();
    public MapInfo selectedInfo;

    public void ParseAllActRooms(JsonData data)
    {
        actRooms.Clear();
        for (int i = 0; i < data.Count; i++)
            ParseOneActRoom(data[i]);
    }

    public void SetSelectedRoom(int map, int rid, string type, long rstart, int distance, uint creater = 0, bool observe = false, int duration = 0, bool _ = false)
    {
        SetSelectedRoom(rid);
        maps.TryGetValue(map, out selectedInfo);
    }

    /// <summary>
    /// -1 means no room is selected; LeaveRoom puts it back to this value.
    /// </summary>
    public int roomId = -1;

    public void SetSelectedRoom(int roomId)
    {
        this.roomId=roomId;
    }

    public void LeaveRoom()
    {
        roomId= -1;
        // Leaving a room drops a PositionInit connection back to TimeSynced; any other status is
        // left as it is.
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
        // A missing or mistyped required key throws, is logged, and is thrown again to the caller.
        try
        {
            ActivityRoom room = new ActivityRoom();

            room.rid = (int)content["rid"];
            room.name = (string)content["name"];
            room.type = (string)content["type"];
            // distance, duration and wkg are optional: if one is missing or mistyped it falls back
            // to 0, 1200 or 0 and parsing goes on.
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

            // The server sends public and applied as ints; any value above zero counts as true.
            room.isPublic = (int)content["public"] > 0 ? true : false;
            room.mapId = (int)content["map"];

            room.userLimit = (int)content["userLimit"];
            room.rstart = (long)content["rstart"];  
            
            // createrId comes as a JSON int and is cast to uint, so a negative value wraps to a
            // large unsigned one.
            room.createrId = (uint)(int)content["createrId"];
            room.creater = (string)content["creater"];        
            room.notice = (string)content["notice"];


            // remarks and contact are not read from the JSON and are always empty.
            room.remarks = "";
            room.contact = "";


            room.enrolled = (int)content["enrolled"];
            room.applied = (int)content["applied"] > 0 ? true : false; ;
            room.isWalk = (int)content["is_walk"];
        }
        catch (Exception ee)
        {
            Debug.LogError(ee.Message);
            throw ee;
        }
    }
}
