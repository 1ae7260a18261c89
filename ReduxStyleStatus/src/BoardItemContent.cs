/*
 * Wraps an MBike for the nearby board, reading its route and distance live from the bike's tracker
 * each time they are asked for.
 */
using UnityEngine;

public class BoardItemContent
{
    public MBike bike;
    public CatmullRomSpline Route { get { return this.bike.Tracker.route; } }
    public float CurrentDistance { get { return this.bike.Tracker.currentDistance; } }
    public BoardItemContent(MBike bike){
        this.bike = bike;
    }
}
