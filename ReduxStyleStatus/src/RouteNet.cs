/*
 * Holds every route, addressed by a 1-based id, and a flat next-route table. The pair (id,
 * direction) uses slot id*2-2 when direction is true and id*2-1 when false, and each slot stores
 * the next pair in the same encoding; the forbid set uses the same keys. The net also hands
 * tracker setup and point lookup to the routes. It steps through a NearbyBoard list within a
 * distance budget, choosing the list side by the bike's direction.
 */
using UnityEngine;
using System.Collections.Generic;
using Utils;
public class RouteNet : MonoBehaviour
{
    public int[] RouteMatrix; //路线有向图假设所有结点入度出度均<= 1, B_ID 代表 B点 逆时针方向 0 与 起点A连接， 1代表顺时针方向
    public HashSet<int> RouteForbidSet;
    [SerializeField]
    public CatmullRomSpline[] allRoutes;

    public bool isRouteForbidden(int id, bool direction){
        return RouteForbidSet.Contains(id * 2 - (direction ? 2 : 1));
    }

    public KeyValuePair<int, bool> GetNextRouteByMatrix(int id, bool direction){
        int key = id * 2 - (direction ? 2 : 1);
        // Decoding reverses the key: a stored 4 gives route 3 with direction true, and a stored 5
        // gives route 3 with direction false.
        int route = RouteMatrix[key] / 2 + 1 ;
        bool dir = RouteMatrix[key] % 2 == 0 ;
        return new KeyValuePair<int, bool>(route, dir);
    }

    /// <summary>
    /// Writes one directed link; the reverse link needs its own call.
    /// </summary>
    public void SetNextRouteMatrix(int lid, bool dir,int lid_next, bool dir_next){
        RouteMatrix[lid * 2 - (dir ? 2 : 1)] = lid_next * 2 - (dir_next ? 2 : 1);
    }

    public CatmullRomSpline GetRouteById(int id)
    {
        // Id 1 is allRoutes[0]; ids outside 1..Length throw.
        return this.allRoutes[id-1];
    }

    public CatumRomTracker GetInitTracker(float offset, int routeId){
        var route = this.GetRouteById(routeId);
        if(route == null){
            return null;
        }
        return route.GetInitTracker(offset);
    }

    public Vector3 GetPointToDistance(CatumRomTracker tracker, float distance, float offset, bool not_update_bike_status = true)
    {
        // The tracker is pointed at this net before the route moves it.
        tracker.net = this;
        return tracker.route.GetPointToDistance(tracker,distance,offset,not_update_bike_status);
    }

    public RouteConnection GetNextRoute(MBike bike, int rid, bool direction = true){
        // Uses the bike's own next-route lookup rather than RouteMatrix; directionTag is left at
        // its default.
        var p = bike.GetNextRoute(rid,direction);
        var nc = new RouteConnection(){
            toRoute = GetRouteById(p.Key),
            toRouteDirection = p.Value,
        };
        return nc;
    }

    /// <summary>
    /// The board list is ordered by descending CurrentDistance. A bike with Direction true
    /// therefore gets the neighbour with the larger distance, and one with false gets the smaller.
    /// </summary>
    public LinkedListNode<BoardItemContent> GetPrevNode(LinkedListNode<BoardItemContent> node, ref float maxDistance){
        if(node.Value.bike.Direction){
            return this._GetPrevNode(node, ref maxDistance);
        } else {
            return this._GetNextNode(node, ref maxDistance);
        }
    }

    public LinkedListNode<BoardItemContent> GetNextNode(LinkedListNode<BoardItemContent> node, ref float maxDistance){
        if(node.Value.bike.Direction){
            return this._GetNextNode(node, ref maxDistance);
        } else {
            return this._GetPrevNode(node, ref maxDistance);
        }
    }

    LinkedListNode<BoardItemContent> _GetPrevNode(LinkedListNode<BoardItemContent> node, ref float maxDistance){
        var route = node.Value.Route;
        var prev = node.Previous;
        if(prev == null){
            return null;
        }
        // A neighbour is returned only when the gap is below the remaining budget, which is then
        // reduced by the gap. Example: with budget 50, a node at 100 and the previous node at 130,
        // the previous node is returned and 20 is left; repeated calls walk on until the budget
        // runs out.
        if(prev.Value.CurrentDistance - node.Value.CurrentDistance < maxDistance){
            maxDistance = maxDistance - (prev.Value.CurrentDistance - node.Value.CurrentDistance);
            return prev;
        } else {
            return null;
        }

    }

    LinkedListNode<BoardItemContent> _GetNextNode(LinkedListNode<BoardItemContent> node, ref float maxDistance){
        var route = node.Value.Route;
        var next = node.Next;
        if(next == null){
            return null;
        }
        // Mirrors _GetPrevNode, with the gap measured toward the smaller distance.
        if(node.Value.CurrentDistance - next.Value.CurrentDistance < maxDistance){
            maxDistance = maxDistance - (node.Value.CurrentDistance - next.Value.CurrentDistance);
            return next;
        } else {
            return null;
        }

    }
}
