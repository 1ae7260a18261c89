/*
 * Season summary; TotalMatchCount is worked out as win plus fail on each read.
 */
using UnityEngine;

public class CircleSummaryInfo
{
    public string seasonName;
    public int seasonScore;
    public int win;
    public int fail;
    int totalMatchCount = 0;
    public int TotalMatchCount
    {
        get
        {
            return win + fail;
        }
    }
}
