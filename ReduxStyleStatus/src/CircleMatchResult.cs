/*
 * Result row for one rider; the chase result card reads its id and name.
 */
using UnityEngine;

public class CircleMatchResult
{
    public uint id;
    public int rank;
    public string name;
    public string country;
    public uint lap;
    public float time;
    public int score;
    public int oldScore;
    public int eloScore;
}
