/*
 * Team record with an id, name, score and country; players holds member player ids and starts
 * empty.
 */
using System.Collections.Generic;
using UnityEngine;

public class CircleMatchTeamInfo
{
    public int id;
    public string name;
    public int score;
    public string country;
    public List<uint> players = new List<uint>();
}
