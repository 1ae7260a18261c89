/*
 * Plain data for a route: its ordered points, its key points and its metadata, plus a rank row.
 */
using UnityEngine;
using System.Collections.Generic;


public class MapPoint
{
	public double elevation;
	public float lat;
	public float lng;
	/// <summary>
	/// Cumulative distance along the route. RealMapCtrl expects it to rise through the points,
	/// because it walks and interpolates segments by it.
	/// </summary>
	public double distance;
	/// <summary>
	/// RealMapCtrl shows this directly with a percent sign.
	/// </summary>
	public double slope;
}

//a keyPoint is a MapPoint, but it has more so that it can be displayed
public class KeyPoint : MapPoint
{
	public string title;
	public string desc;
	public int type;
	/// <summary>
	/// Sent as the point value in key-point rank requests.
	/// </summary>
	public int index;
}

public class RealMapLine
{
	public string id;

	public string name;

	public string type;

	public string desc;

	public int score;

	public bool is3d;

	public bool isHas;

	public int finishedNum;

	public string activity_url;

	public string register_url;

	public string rise_time;

	public bool is_register;
	
	public string[] rawKeyPointTitles;

	public int _lineRank;
	public int getRank
	{
		get
		{
			return _lineRank;
		}
	}

	public bool _belong_season;
	public int _seasonLineRank;

	/// <summary>
	/// Returns 0 when the route does not belong to a season.
	/// </summary>
	public int getSeasonRank
	{
		get
		{
			if(_belong_season)
				return this._seasonLineRank;
			else
				return 0;
		}
	}

	public float totalDistance;

	public float avgSlope;

	public uint leastTime;

	public string location;

	public string thumbId;

	public bool isInit;

	public string backgroundId;

	public string fileUrl;

	public string fileHash;

	public string lineUrl;

	public List<MapPoint> points;

	public List<KeyPoint> keyPoints;

}

public class RouteRank
{
	public uint uid;
	public string username;
	public uint time;
	public uint rank;
	public float NPweight;
}
