/*
 * Per-player end-of-race figures, looked up by id in cmPlayerResults; speeds are shown ×3.6.
 */
using UnityEngine;

public class CircleMatchPlayerResultInfo
{
    public uint id;
    public float NP;
    public float maxSpeed;
    public float avgSpeed;
}
