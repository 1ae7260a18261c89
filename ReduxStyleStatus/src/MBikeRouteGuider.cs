/*
 * Steers a bike along a planned sequence of route ids and directions by writing links into the
 * bike's next-route matrix one step ahead. Init copies the plan, checks that each consecutive pair
 * is connected, and configures the first link. After that, NeedSetToNextRoute detects that the
 * bike has left the route at currentIdx, and ConfigNextRoute wires the following link.
 * ResetToRoute re-syncs to a matching plan entry, while ManualSetNextRoute and an unmatched reset
 * throw the plan away.
 */
using UnityEngine;
using System.Collections.Generic;

public class MBikeRouteGuider {
    MBike bike;
    List<int> routeList;
    List<bool> dirList;
    int currentIdx;
    bool needSetNextRoute;
    /// <summary>
    /// Routes and directions are parallel lists: directions needs an entry for each route id, since
    /// ConfigRouteToIndex reads both lists at the same index. A null for either one leaves an empty
    /// plan with no automatic steps, and CheckRoute may throw for a disconnected plan.
    /// </summary>
    public void Init(MBike bike, int[] preDefineLines, List<bool> directions){
        this.bike = bike;
        if(preDefineLines == null || directions == null){
            routeList =  new List<int>(0);
            dirList = new List<bool>(0);
            needSetNextRoute = false;
        } else {
            routeList =  new List<int>(preDefineLines);
            dirList = new List<bool>(directions);
            needSetNextRoute = true;
            CheckRoute();
        }
        // Starting at -1 means a plan with fewer than two entries leaves currentIdx at -1, which
        // NeedSetToNextRoute treats as finished.
        currentIdx = -1;
        ConfigRouteToIndex(0);
    }



    /// <summary>
    /// Follows the plan through the route net. Only dirList[0] is read; each later direction is
    /// taken from the connection that enters the next route. For one competition leg id the check
    /// is skipped.
    /// </summary>
    void CheckRoute(){
        if(GameController.manager.CurMatchType == MatchType.Competition && GameController.manager.compLegInfo.rid == 1006){
            return;
        }
        bool lastDir = true;
        for(int i = 0;i < routeList.Count - 1;i++){
            int currentRid =  routeList[i];
            int nextRid = routeList[i+1];
            if(i == 0){
                lastDir = dirList[0];
            }
            // Riding a route forwards leaves through its forward connections; riding it backwards
            // leaves through its backward ones.
            RouteConnection[] cons = BikeManager.manager.routeNet.GetRouteById(currentRid).forwardConnections;
            if(!lastDir){
                cons = BikeManager.manager.routeNet.GetRouteById(currentRid).backwardConnections;
            }
            bool correct = false;
            foreach(RouteConnection rc in cons){
                if(rc.toRoute.id == nextRid){
                    correct = true;
                    lastDir = rc.toRouteDirection;
                    break;
                }
            }
            // A pair with no connecting link logs every route id and throws, so Init fails.
            if(!correct){
                foreach(int l in routeList){
                    Debug.Log(l);
                }
                throw new System.Exception("FALTAL, SERVER RETURN ERROR ROUTE");
            }

        }

    }


    /// <summary>
    /// Wires the link from plan entry idx to idx+1 in both senses. An index at or past the last
    /// entry changes nothing, not even currentIdx; with an empty plan, idx 0 already returns.
    /// </summary>
    public void ConfigRouteToIndex(int idx){
        if(idx >= routeList.Count - 1){
            return;
        }
        int nextIdx = idx + 1;
        int id = routeList[idx];
        bool dir = dirList[idx];
        int id_next = routeList[nextIdx];
        bool dir_next = dirList[nextIdx];
        Debug.Log("[CONFIG ROUTE ]"+id+","+dir+":"+id_next+dir_next);
        bike.SetNextRouteMatrix(id,dir,id_next,dir_next);
        // The reverse link lets a bike riding back along the next route in the opposite direction
        // return onto the current one. Example: entries (3, true) and (5, false) set 3-forward to
        // 5-backward, and 5-forward to 3-backward.
        bike.SetNextRouteMatrix(id_next,!dir_next,id,!dir);
        currentIdx = idx;
        
    }

    /// <summary>
    /// Jumps to the first plan entry that matches both id and direction. With no match the plan is
    /// dropped, so no further automatic steps happen.
    /// </summary>
    public void ResetToRoute(int routeId, bool dir){
        for(int i = 0;i < routeList.Count;i++){
            if(routeId == routeList[i] && dir == dirList[i]){
                ConfigRouteToIndex(i);
                return;
            }
        }
        currentIdx = -1;
        routeList = new List<int>();
        dirList = new List<bool>();
        needSetNextRoute = false;
    }

    /// <summary>
    /// Returns true once the bike's tracker is on a different route than the plan entry at
    /// currentIdx, meaning ConfigNextRoute should advance. When currentIdx is negative or has no
    /// entry two steps ahead, the flag is cleared so that later calls return false at once.
    /// </summary>
    public bool NeedSetToNextRoute(){
        if(!needSetNextRoute){
            return false;
        }
        bool ret = false;
        if(currentIdx >= routeList.Count - 2 || currentIdx < 0){
            needSetNextRoute = false;
            ret = false;
        } else {
            if(routeList[currentIdx] != bike.Tracker.route.id){
                ret = true;
            } else {
                ret = false;
            }
        }
        return ret;
    }

    public void ConfigNextRoute(){
        int nextIdx = currentIdx + 1;
        ConfigRouteToIndex(nextIdx);
    }

    /// <summary>
    /// Skips targets marked forbidden in the bike controller's route net. Otherwise it wires both
    /// senses like ConfigRouteToIndex and empties the plan, so NeedSetToNextRoute then clears its
    /// flag and stops advancing.
    /// </summary>
    public void ManualSetNextRoute(int lid, bool dir,int lid_next, bool dir_next ){
        if(bike.bikeController.routeNet.isRouteForbidden(lid_next,dir_next)){
            return;
        }
        bike.SetNextRouteMatrix(lid,dir,lid_next,dir_next);
        bike.SetNextRouteMatrix(lid_next,!dir_next,lid,!dir);
        routeList.Clear();
        dirList.Clear();
    }



}
