/*
 * Holds one rider's standing: rank, distance, elimination flag, score and lap time.
 */
using UnityEngine;

public class CircleMatchRank
{
    public uint id;
    public int rank;
    public string country;
    public string name;
    public float distance;
    public bool eliminated;
    public int score;
    public float lapTime;
}
