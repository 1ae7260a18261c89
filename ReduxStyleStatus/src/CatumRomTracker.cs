/*
 * Holds progress along a CatmullRomSpline route: distance, index and position, plus the route,
 * RouteNet and controlling bike. Copy assigns every field to a new tracker, so changing the copy's
 * distance, index or position leaves the original unchanged.
 */
using UnityEngine;
using Vectrosity;

public class CatumRomTracker
{
    public float currentDistance;

    public Vector3 position;
    public int currentIdx;
    public CatmullRomSpline route;
    public RouteNet net;
    public FixRouteControl ctrlBike;

    public CatumRomTracker()
    {
        position = Vector3.zero;
        currentDistance = 0;
        currentIdx = 0;
    }

    public CatumRomTracker Copy()
    {
        return new CatumRomTracker()
        {
            currentDistance = this.currentDistance,
            position = this.position,
            currentIdx = this.currentIdx,
            route = this.route,
            ctrlBike = this.ctrlBike,
            net = this.net
        };
    }
}
