using UnityEngine;

/// <summary>
/// Holds lanvevia's totals and peak values; it computes nothing itself.
/// </summary>
public class LapData
{
    public float lapDistance;
    public float lapRidingTime;
    public int listCount;
    public int preListCount;

    public float calerie;
    public float lapElvation;
    public float lapDrop;
    public float lapMaxPower;
    public float lapMaxSpeed;
    public float lapMaxCadence;
    public float lapMaxHeartRate;
    public System.Int64 netTime;
}
