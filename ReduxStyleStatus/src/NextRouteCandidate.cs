/*
 * Plain data for one possible next route: the passby, the candidate, and the source prefab ids,
 * each with a direction flag, plus a connection tag.
 */
using UnityEngine;

public class NextRouteCandidate
{
    public int passbyId;
    public bool passByDirection;
    public int id;
    public bool direction;
    public int sourceID; // originate prefab id
    public bool sourceDirection;
    public RouteConnectionDirTag dirTag;

}
