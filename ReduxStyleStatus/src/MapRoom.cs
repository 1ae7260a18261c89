/*
 * Plain data for a room on a map: the map's MapInfo, user limit and count, notice, and leader
 * names per category.
 */
using UnityEngine;

public class MapRoom {

    public MapInfo info;
    public int id;
    public bool isPub;
    public string name;
    public int mapId;
    public int userLimit;
    public int userNum;
    public string notice;
    public long rstart;
    public bool match;
    public int distance;
    public string type;
    public string loopingLeader;
    public string climbingLeader;
    public string sprintingLeader;
}
