/*
 * Declares the MessagePack-serializable shapes for route data. These are double-precision
 * location, elevation-profile and point records with their list container (__LineStruction), and
 * RouteData, which carries a route as Unity-space vectors and float arrays such as slopes,
 * elevations and cumulative distances.
 */
using MessagePack;
using System.Collections.Generic;
using UnityEngine;

//一些公共基础类




[MessagePackObject]
public class __Location
{
    [Key("lat")]
    public double lat;
    [Key("lng")]
    public double lng;
}



//高程
[MessagePackObject]
public class __Path
{

    /// <summary>
    /// Integer keys make MessagePack write this type as an array in key order, unlike the
    /// string-keyed types, which are written as maps; reordering or renumbering the keys changes
    /// the serialized layout.
    /// </summary>
    [Key(0)]

    public double elevation;
    [Key(1)]
    public double distance;
    [Key(2)]
    public double slope;
    [Key(3)]
    public double lat;

    [Key(4)]
    public double lng;

}

//公共点
[MessagePackObject]
public class __Point
{
    [Key("lat")]
    public double lat;

    [Key("lng")]
    public double lng;

    [Key("distance")]
    public double distance;

    [Key("elevation")]
    public double elevation;

    [Key("slope")]
    public double slope;

    [Key("type")]
    public int type;

    [Key("title")]
    public string title;

    [Key("desc")]
    public string desc;



    [Key("is_key_point")]
    public bool isKeyPoint;

    [Key("idx")]
    public int idx;
}

/// <summary>
/// POINTS  后台data
/// </summary>
[MessagePackObject]
public class __LineStruction
{

    // 海拔
    [Key("path")]
    public List<__Path> pathes;

    // 骑行轨迹
    [Key("point")]
    public List<__Point> points;
}


/// <summary>
/// Also integer-keyed, so keys 0 to 12 fix each field's position in the serialized array.
/// </summary>
[MessagePackObject]
public class RouteData
{
    //路线转弯点
    [Key(0)]
    public Vector3[] points;

    // 旁边
    [Key(1)]
    public Vector3[] sidePoints;

    //坡度 (unity 坐标)
    [Key(2)]
    public float[] slopesOrigin;

    //坡度(unity 高度作用后坐标)
    [Key(3)]
    public float[] slopes;

    // 高程(unity坐标)
    [Key(4)]
    public float[] elevations;

    // 最高高程
    [Key(5)]
    public float maxElevation;

    // 最低高程
    [Key(6)]
    public float minElevation;

    //起点
    [Key(7)]
    public Vector3 pStart;


    //终点
    [Key(8)]
    public Vector3 pEnd;

    //总长度
    [Key(9)]
    public float totalDistance;

    //累计总长度
    [Key(10)]
    public float[] distanceArray;

    //关键点/沿途成就
    [Key(11)]
    public Vector3[] keyPointArray;

    // 关键点 / 成就旁边的点
    [Key(12)]
    public Vector3[] keyPointArraySide;
}
