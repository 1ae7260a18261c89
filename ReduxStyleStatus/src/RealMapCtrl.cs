/*
 * Drives the real-map riding view for the route selected in the game store. It draws the route and
 * key-point markers on the map, moves a rider marker along the route as distance reports arrive,
 * and keeps a scrolling elevation chart in step. Start creates the rider marker and launches
 * RequestPoints, which loads the points, draws the route, centres the map, aims the camera and
 * builds the chart before it sets isInit. PlayerMove advances the shared segment index __idx and
 * the lookahead index. Each passed key point, and the finished ride, posts a rank request whose
 * result updates the UI.
 */
using LitJson;
using SmartHTTP;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class RealMapCtrl : MonoBehaviour
{
	/// <summary>
	/// Set last in RequestPoints. It gates Update and the finish check in PlayerMove until the
	/// route is loaded.
	/// </summary>
	private bool isInit;

	public RealMapMan theRealMapMan;

	public OnlineMaps map;

	private OnlineMapsControlBase3D ctrl3d;

	public GameObject markerPrefab;

	public OnlineMapsMarker3D selfMark;

	public Camera TheCamera;

	/// <summary>
	/// Index of the route point at the start of the rider's current segment. PlayerMove only moves
	/// it forward, and the slope and elevation getters read it together with __idx + 1.
	/// </summary>
	public int __idx;

	/// <summary>
	/// Camera offset from the rider marker. RequestPoints replaces it so the horizontal part points
	/// across the route's start-to-end direction, while the height y is kept.
	/// </summary>
	public Vector3 cameraDis = new Vector3(-800f, 800f, 500f);

	public Vector2 selfPosition = Vector2.zero;

	/// <summary>
	/// Last distance passed to PlayerMove, in the same units as MapPoint.distance.
	/// </summary>
	public double currentDistance;

	/// <summary>
	/// Distance of the last route point; reaching it ends the ride.
	/// </summary>
	public double totalDistance;

	private OnlineMapsDrawingLine line;

	public GameObject keyPointPrefab;

	private List<KeyPoint> keyPoints;

	private List<OnlineMapsMarker3D> keyPointMarks = new List<OnlineMapsMarker3D>();

	private List<MapPoint> points = new List<MapPoint>();

	public Transform markPanel;

	public KeyPointTag keyPointTagPrefab;

	public CanvasGroup theUI;

	/// <summary>
	/// Reset in Update when the rider first produces power, so elapsed times count from first
	/// pedalling rather than from loading.
	/// </summary>
	private DateTime startDateTimer;

	private bool timingStart;

	/// <summary>
	/// Seconds since timing started, or 0 before the rider has produced power; for example, 90500
	/// ms gives 90.5.
	/// </summary>
	public float TimePassed
	{
		get
		{
			if (!timingStart)
			{
				return 0f;
			}
			return (float)((DateTime.Now - startDateTimer).TotalMilliseconds / 1000.0);
		}
	}

	/// <summary>
	/// The route as (lng, lat) pairs, filled in point order by RequestPoints and drawn as the route
	/// line.
	/// </summary>
	public LinkedList<Vector2> unfinishPoints = new LinkedList<Vector2>();

	public RealMapSummary officialSummary;

	public RealMapSummary personalSummary;

	public bool isFinished;

	public float maxElevation;

	public float minElevation;

	/// <summary>
	/// Width of the chart window in distance units. Routes longer than this get more samples and
	/// scroll.
	/// </summary>
	private float maxDistanceEle = 10000f;

	public Color lineColor;

	void Start()
	{
		ctrl3d = OnlineMapsControlBase3D.instance;
		GameObject someMarker = UnityEngine.Object.Instantiate(markerPrefab) as GameObject;
		someMarker.layer = 28;
		selfMark = new OnlineMapsMarker3D(someMarker);
		selfMark.scale = 400f;
		StartCoroutine(RequestPoints());
	}

	/// <summary>
	/// Negative until EndRiding first runs. After that it holds the ride time, so a retried upload
	/// sends the same value.
	/// </summary>
	private float __total_time = -1;

	public string final_rank_id = string.Empty;

	IEnumerator RequestPoints()
	{
        // wait two frame for points been draw
        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();

		Debug.Log("Drawing Prepare...");
		// Each pair is (cumulative distance, elevation) for the chart. Min and max start at
		// out-of-range sentinels so that the first point replaces both.
		List<Vector2> elevations = new List<Vector2>();
		RealMapLine selected = GameController.manager.realMapStore.selectedRoute;
		minElevation = 99999f;
		maxElevation = -99999f;
		for (int i = 0; i < selected.points.Count; i++)
		{
			MapPoint point = selected.points[i];
			double ele = point.elevation;
			unfinishPoints.AddLast(new Vector2(point.lng, point.lat));
			elevations.Add(new Vector2((float)point.distance, (float)point.elevation));
			if (ele > maxElevation)
			{
				maxElevation = (float)ele;
			}
			if (ele < minElevation)
			{
				minElevation = (float)ele;
			}
		}
		// The controller keeps the store's own lists; positions, slopes and key points are all
		// read from them.
		points = selected.points;
		keyPoints = selected.keyPoints;

        // draw route line on map
        DrawRoute();

        // set camera position
        if (JHRiverManage.Instance.isSpecial(selected.id))
        {
            // Special routes open at zoom 8 and others at 14. SetMapCenter also puts the rider at
            // the first point and resets progress.
            SetMapCenter(8);
        }
        else
        {
            SetMapCenter(14);
        }

        // set camera Rotation
        try
        {
            MapPoint a = points[0];
            MapPoint b = points[points.Count - 1];
            // These are start-minus-end deltas. When either one is about zero, the camera is
            // placed on the axis of the other, with |cameraDis.x| as its horizontal distance.
            float deltaLat = -b.lat + a.lat;
            float deltaLng = -b.lng + a.lng;
            if (Mathf.Approximately(deltaLat, 0))
            {
                cameraDis = new Vector3(0, cameraDis.y, (deltaLng > 0 ? -1 : 1) * Mathf.Abs(cameraDis.x));
            }
            else if (Mathf.Approximately(deltaLng, 0f))
            {
                cameraDis = new Vector3((deltaLat > 0 ? 1 : -1) * Mathf.Abs(cameraDis.x), cameraDis.y, 0);
            }
            else
            {
                // elevation / distance = -lat / lng
                // distance * (-lat / lng) = elevation
                // to lat , lng
                // we calculate a vector perpendicular to the <lng, -lat>
                // this is (-lng / lat, 1)
                // then normalize to Magnitude of cameraDis.x / cameraDis.z;
                float x = -deltaLat * deltaLat / deltaLng;
                float z = -deltaLat;
                float s = Mathf.Sqrt(x * x + z * z);
                float resultX = Mathf.Abs(cameraDis.x) * x / s;
                float resultZ = Mathf.Abs(cameraDis.x) * z / s;
                cameraDis = new Vector3(resultX, cameraDis.y, resultZ);
                // Special routes replace the computed direction with a fixed offset.
                if (JHRiverManage.Instance.isSpecial(selected.id))
                    cameraDis = new Vector3(0f, 600f, 800f);
            }
        }
        catch (Exception e)
        {
            Debug.LogError("Error while caculate ... stuff");
            Debug.LogError(e);
        }

        // set the bottom chart
        SetChartData(elevations);

		// Tooltips for both chart series go through CustomTooltipFunction.
		graph.theTooltip.tooltipLabeler = new WMG_Graph_Tooltip.TooltipLabeler(CustomTooltipFunction);

		startDateTimer = DateTime.Now;
		// startDateTimer is also set here, but Update resets it when timing actually starts.
		totalDistance = selected.points[selected.points.Count - 1].distance;

		//isInit is used in Update()
		isInit = true;
	}

	/// <summary>
	/// Adds one line through unfinishPoints and one labelled marker per key point. keyPointMarks is
	/// filled in keyPoints order, which CheckIfPassKeyPoints relies on to pair each key point with
	/// its marker.
	/// </summary>
	private void DrawRoute()
	{
		line = new OnlineMapsDrawingLine(unfinishPoints, lineColor, 4f);
		map.AddDrawingElement(line);
		foreach (var keyPoint in keyPoints)
		{
			GameObject someMarker = UnityEngine.Object.Instantiate(keyPointPrefab) as GameObject;
			someMarker.layer = 28;
			OnlineMapsMarker3D newMark = new OnlineMapsMarker3D(someMarker);
			ctrl3d.AddMarker3D(newMark);
			keyPointMarks.Add(newMark);
			newMark.SetPosition(keyPoint.lng, keyPoint.lat);
			newMark.label = keyPoint.title;
		}
	}

	/// <summary>
	/// Puts the map and the rider at the first route point and zeroes progress. Setting histIdx to
	/// -1 lets MovePointInHist snap the chart marker to the first chart node.
	/// </summary>
	private void SetMapCenter(int zoom)
	{
		map.SetPositionAndZoom(points[0].lng, points[0].lat, zoom);
		ctrl3d.AddMarker3D(selfMark);
		selfMark.SetPosition(points[0].lng, points[0].lat);
		selfPosition = new Vector2(points[0].lng, points[0].lat);
		__idx = 0;
		currentDistance = 0.0;
		histIdx = -1;

		MovePointInHist(0);
	}

	void Update()
	{
		if (!isInit)
			return;
		// Timing starts once, on the first frame in which the player's power exceeds 0.1.
		if (!timingStart && BikeManager.manager.GetPlayer().Power > 0.1f)
		{
			timingStart = true;
			startDateTimer = DateTime.Now;
		}
		timer += Time.deltaTime;
        // Subtracting 1 instead of zeroing keeps the remainder, so the slope labels refresh about
        // once per second on average.
        if (timer > 1)
        {
            timer -= 1;
            SetSlopeUI();
        }
		MoveCamera();
	}

	/// <summary>
	/// Uploads the whole ride as point -1 with the ride time, then saves the riding info. The
	/// official summary is shown only when both steps succeed. Either failure goes to
	/// FailUploadingHandle, whose retry re-enters here and reuses __total_time.
	/// </summary>
	private void EndRiding()
	{
        var elapsedTime = timingStart ? (float)((DateTime.Now - startDateTimer).TotalMilliseconds / 1000.0) : 0f;
        if (__total_time > 0f) {
            elapsedTime = __total_time;
        }
        __total_time = elapsedTime;

        BikeManager.manager.FinishFitWritting();

	    StartCoroutine(SendPassKeyPointReq(NetworkController.manager.HttpReqUrl + "/api/v2/line/point/rank", 
	        GameController.manager.realMapStore.selectedRoute.id, 
            GameController.manager.userInfo.id,
            - 1, 
            BikeManager.manager.startRidingTime, 
            __total_time, 
			delegate(int rank, string url, string rank_id) {
                final_rank_id = rank_id;
                BikeManager.manager.SaveRidingInfoToServer(() => {
                    officialSummary.gameObject.SetActive(true);
                    officialSummary.SetAllContent(GameController.manager.realMapStore.selectedRoute, 
					                              url, 
					                              rank, 
					                              __total_time,
					                              true);
				    officialSummary.levelStatusUI.setExp(BikeManager.manager.deltaExp, true);
                }, FailUploadingHandle);
	        }, 
            delegate{
                Debug.Log("Error when...you know");
                FailUploadingHandle();
            }));
    }
	/// <summary>
	/// Asks the player whether to retry. Confirming calls EndRiding again; declining leaves the
	/// room and loads the GameIndex scene.
	/// </summary>
	private void FailUploadingHandle() {
        GameController.manager.infoConfirmAlert.ShowWithText(
            I18N.manager.GetText("ShouldResetRecord"),
            () => {
                EndRiding();
            },
            () =>{
                GameController.manager.roomMan.LeaveRoom();
                SceneManager.LoadScene("GameIndex");
            });
    }

	/// <summary>
	/// Takes the rider's total distance. The first call at or past totalDistance after init ends
	/// the ride. Otherwise __idx advances until distance lies between points[__idx] and
	/// points[__idx + 1], and the position is linearly interpolated inside that segment. From the
	/// second-to-last point on, nothing moves.
	/// </summary>
	public void PlayerMove(float distance)
	{
        if (isInit && distance >= totalDistance && !isFinished)
		{
			isFinished = true;
           
            //骑行结束，总结界面显示流程
			EndRiding();
			return;
		}
		if (__idx >= points.Count - 1)
		{
			return;
		}
		MapPoint this_point = points[__idx];
		MapPoint next_point = points[__idx + 1];
		while (distance > next_point.distance)
		{
			__idx++;
			if (__idx >= points.Count - 1)
			{
				return;
			}
			this_point = points[__idx];
			next_point = points[__idx + 1];
		}
		currentDistance = distance;
		
        // Keeps ahead_idx on the segment 100 units further on, which Ahead100MSlope uses.
        PlayerMove100MAheadCal(distance + 100);

		// Example: a segment from 100 to 300 with a distance of 150 gives perc = 0.25, so lng and
		// lat are a quarter of the way from this_point to next_point.
		double perc = (currentDistance - this_point.distance) / (next_point.distance - this_point.distance);
		double currentLng = perc * (next_point.lng - this_point.lng) + this_point.lng;
		double currentLat = perc*(next_point.lat - this_point.lat) + this_point.lat;

		Vector2 vec = new Vector2((float)currentLng, (float)currentLat);

		selfMark.SetPosition(vec.x, vec.y);
		map.SetPosition(vec.x, vec.y);

		MovePointInHist((float)currentDistance);

		// Runs after currentDistance is updated, because the key-point check compares against it.
		CheckIfPassKeyPoints();
	}

	/// <summary>
	/// Keeps the camera at the offset cameraDis from the rider marker, looking at it. The marker is
	/// turned only around the vertical axis to face the camera, so it stays upright.
	/// </summary>
	private void MoveCamera()
	{
		Transform markTrans = selfMark.transform;

		//position
		TheCamera.transform.position = markTrans.position + cameraDis;
		//rotation
		TheCamera.transform.rotation = Quaternion.LookRotation(markTrans.position - TheCamera.transform.position, Vector3.up);
		//this is the rotation we should apply to the mark, which will cause it face the camera in the horizonal way
		Quaternion faceQuat = Quaternion.LookRotation(TheCamera.transform.position - markTrans.position);

		markTrans.rotation = Quaternion.Euler(0, faceQuat.eulerAngles.y, 0);
	}

	public delegate void SuccessUploadFunc(int rank, string url, string rank_id);
	public delegate void FailedUploadFunc();

	/// <summary>
	/// Index of the last key point reported, or -1 before any. Key points need to be in distance
	/// order, because only the next one is checked.
	/// </summary>
	private int passed_key_point_idx = -1;

    //检查是否通过关键点
	public void CheckIfPassKeyPoints()
	{
		int theIdx = passed_key_point_idx + 1;
		if(theIdx >= keyPoints.Count)
		{
			//that means you have passed all the keyPoints
			return;
		}

		// Split time in seconds, or 0 if timing has not started.
		float tp = timingStart ? (float)((DateTime.Now - startDateTimer).TotalMilliseconds / 1000.0) : 0;
		double dis = keyPoints[theIdx].distance;
		if(currentDistance > dis)
		{
			passed_key_point_idx = theIdx;
			//将逻辑中下个关键点设置为当前点
		    StartCoroutine(SendPassKeyPointReq(NetworkController.manager.HttpReqUrl + "/api/v2/line/point/rank",
                GameController.manager.realMapStore.selectedRoute.id,
                GameController.manager.userInfo.id,
                keyPoints[passed_key_point_idx].index, 
                BikeManager.manager.startRidingTime,
                tp, 
                delegate(int rank, string url, string rank_id)
                //success handler
                {
                KeyPoint thePoints = keyPoints[passed_key_point_idx];
                KeyPointTag tag = UnityEngine.Object.Instantiate(keyPointTagPrefab) as KeyPointTag;
                tag.target = keyPointMarks[passed_key_point_idx].transform;
                tag.transform.SetParent(markPanel, false);
                tag.man = theRealMapMan;
                tag.SetContent(thePoints, rank);
                }, 
                delegate
                {
                    Debug.Log("Error when...you know");
                }));
		}
	}
	/// <summary>
	/// Posts one JSON object with the route id, user id, key-point index (-1 for the finished
	/// ride), start time and elapsed seconds. It adds limit when the limit checker has locked at
	/// least once, and always adds is_by_speed. A response passes rank, url and rank_id to succ; an
	/// HTTP failure code calls fail.
	/// </summary>
	private IEnumerator SendPassKeyPointReq(string url, string lineid, uint uid, int pointIdx, long start_time, float timeSec, SuccessUploadFunc succ, FailedUploadFunc fail)
	{
		var sb = new StringBuilder();
		var w = new JsonWriter(sb);

		w.WriteObjectStart();
			w.WritePropertyName("lineid");
			w.Write(lineid);
			w.WritePropertyName("uid");
		    w.Write(uid);
		    w.WritePropertyName("point");
			w.Write(pointIdx);
			w.WritePropertyName("start_time");
			w.Write(start_time);
			w.WritePropertyName("time");
			w.Write(timeSec);
		    if (BikeManager.manager.limitChecker.LockTimes > 0)
		    {
		        w.WritePropertyName("limit");
		        w.Write(BikeManager.manager.limitChecker.LockTimes);
                Debug.LogWarning(BikeManager.manager.limitChecker.LockTimes + "lockTime");
		    }

            w.WritePropertyName("is_by_speed");

		    // is_by_speed is 0 for special routes or when a power channel is connected, and 1
		    // otherwise.
		    if (JHRiverManage.Instance.isSpecial(GameController.manager.realMapStore.selectedRoute.id))
		    {
                w.Write(0);
		    }
		    else
		    {
		        var powerMeter = BLEBridge.deviceMan.GetChannel(ProvideStatus.ProvidePower);
		        if (powerMeter != null)
		        {
		            w.Write(0);
		        }
                else
                {
		            w.Write(1);
		        }
		    }
		w.WriteObjectEnd();

		var msg = Encoding.UTF8.GetBytes(sb.ToString());

		yield return StartCoroutine(SmartHTTP.SmartHTTP.POST(url, GameController.manager.serverToken, msg,
			delegate(JsonData data)
			{
			    string passKeyPointUrl = string.Empty;
			    string rank_id = string.Empty;
			    // url and rank_id fall back to empty strings if reading them throws; rank is read
			    // outside the try.
			    try
			    {
			        passKeyPointUrl = (string)data["url"];
			        rank_id = (string) data["rank_id"];
			    }
			    catch {}
			    succ.Invoke((int)data["rank"], passKeyPointUrl, rank_id);
				return;
			},
			delegate(long code)
			{
				fail.Invoke();
				return;
			}, null));
	}

	//用于计算坡度的,100米.
	public void PlayerMove100MAheadCal(float distance)
	{
		if(distance > totalDistance || ahead_idx >= points.Count)
			return;
		MapPoint nextPoint = points[ahead_idx + 1];
		while(distance > nextPoint.distance)
		{
			ahead_idx ++;
			if(ahead_idx >= points.Count)
				return;
			nextPoint = points[ahead_idx + 1];
		}
	}

	private int ahead_idx = 0;

	public WMG_Series chartSeries;

	public WMG_Axis_Graph graph;

	public WMG_Series keyPointSeries;

	public Transform playerPointHist;

	/// <summary>
	/// Interpolates slope linearly inside the current segment, as PlayerMove does for position. It
	/// returns 0 after the finish or when the lookup throws, for example when __idx is the last
	/// point.
	/// </summary>
	public float CurrentSlope()
	{
		try
		{
			if(isFinished)
				return 0f;
			MapPoint this_point = points[__idx];
			MapPoint next_point = points[__idx + 1];
			double per = (currentDistance - this_point.distance) / (next_point.distance - this_point.distance);
			double now_slope = per * (next_point.slope - this_point.slope) + this_point.slope;
			return (float)now_slope;
		}
		catch
		{
			return 0f;
		}
	}

	/// <summary>
	/// Uses the same interpolation at currentDistance + 100 over the ahead_idx segment. It returns
	/// 0 within the last 100 of the route or after the finish.
	/// </summary>
	public float Ahead100MSlope()
	{
		try
		{
			if(isFinished) return 0f;
			if(currentDistance >= totalDistance - 100)
				return 0f;
			MapPoint this_point = points[ahead_idx];
			MapPoint next_point = points[ahead_idx + 1];
			double per = (currentDistance + 100 - this_point.distance) / (next_point.distance - this_point.distance);
			double now_slope = per * (next_point.slope - this_point.slope) + this_point.slope;
			return (float)now_slope;
		}
		catch(Exception)
		{
			return 0f;
		}
	}

	/// <summary>
	/// Elevation at currentDistance, interpolated like CurrentSlope, or 0 if the lookup throws.
	/// </summary>
	public float CurrentElevation()
	{
		try
		{
			MapPoint this_point = points[__idx];
			MapPoint next_point = points[__idx + 1];
			double per = (currentDistance - this_point.distance) / (next_point.distance - this_point.distance);
			double now_elevation = per * (next_point.elevation - this_point.elevation) + this_point.elevation;
			return (float)now_elevation;
		}
		catch
		{
			return 0f;
		}
	}

	public Vector2 CurrentCoord()
	{
		try
		{
			return selfMark.position;
		}
		catch
		{
			return Vector2.zero;
		}
	}
	/// <summary>
	/// Bounds of the chart window within normalizedElevation; the shown samples are
	/// normalizedElevation[elevationLeft..elevationRight).
	/// </summary>
	private int elevationLeft;
	private int elevationRight;

	/// <summary>
	/// Evenly spaced (distance, elevation) samples for the whole route, built by SetChartData.
	/// </summary>
	public List<Vector2> normalizedElevation = new List<Vector2>();

	/// <summary>
	/// Index in chartSeries.pointValues of the first sample not behind the rider, or -1 until the
	/// marker is first placed.
	/// </summary>
	public int histIdx = -1;

	/// <summary>
	/// Steps histIdx past the samples the rider has passed and counts the steps. Once the rider is
	/// past half the window width (5000) and samples remain, the window scrolls by that count, so
	/// with samples 50 apart, a move from 5020 to 5120 drops two on the left and adds two on the
	/// right. Then the marker is moved onto node histIdx.
	/// </summary>
	private void MovePointInHist(float currentDistance)
	{
		if(histIdx >= chartSeries.pointValues.Count)
			return;
		if(histIdx == -1 && chartSeries.pointValues.Count > 0)
		{
			histIdx = 0;
			playerPointHist.position = chartSeries.getPoints()[0].transform.position;
			return;
		}
		int tmpshold = 0;
		Vector2 next = chartSeries.pointValues[histIdx];
		while(currentDistance > next.x)
		{
			histIdx ++;
			tmpshold ++;
			if(histIdx >= chartSeries.pointValues.Count)
				return;
			next = chartSeries.pointValues[histIdx];
		}
		if(currentDistance > maxDistanceEle / 2 && elevationRight < normalizedElevation.Count)
		{
			MoveHist(tmpshold);
		}
		playerPointHist.position = chartSeries.getPoints()[histIdx].transform.position;
	}

	/// <summary>
	/// Shifts the window right by num_should_scroll samples, and shifts histIdx back by the same
	/// count so it still points at the same sample. It then rebuilds the x-axis range, the tick
	/// labels and the key-point series for the new window.
	/// </summary>
	void MoveHist(int num_should_scroll)
	{
		if(num_should_scroll <= 0)
			return;
		chartSeries.pointValues.RemoveRange(0, num_should_scroll);
		elevationLeft += num_should_scroll;
		histIdx -= num_should_scroll;
		
		// Add end
		for(int i = 0; i < num_should_scroll; i ++)
		{
			if(elevationRight + i < normalizedElevation.Count)
			{
				chartSeries.pointValues.Add(normalizedElevation[elevationRight + i]);
			}
		}
		elevationRight += num_should_scroll;
		graph.xAxis.AxisMinValue = chartSeries.pointValues[0].x;
		graph.xAxis.AxisMaxValue = chartSeries.pointValues[chartSeries.pointValues.Count - 1].x;
		graph.xAxis.axisLabels.Clear();
		
		float deltaDistance = (graph.xAxis.AxisMaxValue - graph.xAxis.AxisMinValue) / (graph.xAxis.AxisNumTicks - 1);
		for(int i = 0; i < graph.xAxis.AxisNumTicks; i ++)
		{
			float theDistance = i * deltaDistance + graph.xAxis.AxisMinValue;
			// Values above 1000 are labelled in km, so 1500 becomes 1.5km while 1000 stays
			// 1000.0m.
			if(theDistance > 1000)
			{
				graph.xAxis.axisLabels.Add((theDistance / 1000f).ToString("0.0") + "km");
			}
			else
			{
				graph.xAxis.axisLabels.Add(theDistance.ToString("0.0") + "m");
			}
		}
		SetUpKeyPointChart();
	}

	/// <summary>
	/// Sets the y-axis range from the route's elevation extremes, resamples the (distance,
	/// elevation) pairs into evenly spaced samples, and loads the first window into the chart.
	/// </summary>
	void SetChartData(List<Vector2> elevations)
	{
		int len = elevations.Count;
		// Example: a min of 20 and a max of 200 give an axis from 0 to 210 with 5 ticks 52.5
		// apart, labelled 0.0m, 52.5m, 105.0m, 157.5m and 210.0m.
		if(minElevation > 15)
		{
			graph.yAxis.AxisMinValue = 0;
		}
		else
		{
			graph.yAxis.AxisMinValue = minElevation - 15;
		}
		graph.yAxis.AxisMaxValue = maxElevation > 0 ? maxElevation * 1.05f : maxElevation * 0.95f;
		graph.yAxis.AxisNumTicks = 5;
		graph.yAxis.axisLabels.Clear();
		float deltaEle_for_Y = (graph.yAxis.AxisMaxValue - graph.yAxis.AxisMinValue) / (graph.yAxis.AxisNumTicks - 1);
		for(int i = 0; i < graph.yAxis.AxisNumTicks; i ++)
		{
			float theDistance = i * deltaEle_for_Y + graph.yAxis.AxisMinValue;
			if(theDistance > 1000)
			{
				graph.yAxis.axisLabels.Add((theDistance / 1000f).ToString("0.0") + "km");
			}
			else
			{
				graph.yAxis.axisLabels.Add(theDistance.ToString("0.0") + "m");
			}
		}

		chartSeries.areaShadingAxisValue = graph.yAxis.AxisMinValue;
		chartSeries.pointValues.Clear();
		normalizedElevation.Clear();
		// Routes up to maxDistanceEle get 200 samples. Longer ones keep 200 per 10000, so 25000
		// gives 500 samples 50 apart, with the first 200 shown.
		int elevationCount = 200;
		if(elevations[len - 1].x <= maxDistanceEle)
		{
			elevationLeft = 0;
			elevationRight = elevationCount;
		}
		else
		{
			elevationLeft = 0;
			elevationRight = 200;
			elevationCount = (int)(elevations[len - 1].x / maxDistanceEle * elevationRight);
		}
			
		try
		{
			float deltaD = elevations[len - 1].x / elevationCount;
			int idx = 0;
			for(int i = 0; i < elevationCount; i ++)
			{
				float theD = i * deltaD;
				int next = idx + 1;
				// Walks idx forward until the sample lies between elevations[idx] and
				// elevations[next], then lerps the height. This needs the distances in ascending
				// order.
				while(theD > elevations[next].x)
				{
					idx = next;
					next ++;
				}
				float height = Mathf.Lerp(elevations[idx].y, elevations[next].y, (theD - elevations[idx].x) / (elevations[next].x - elevations[idx].x));
				normalizedElevation.Add(new Vector2(theD, height));
			}
		}
		catch
		{
			// if don't catch. this will produce an exception on road bug.
		}

		for(int i = elevationLeft; i < elevationRight; i ++)
		{
			chartSeries.pointValues.Add(normalizedElevation[i]);
		}

		graph.xAxis.AxisMinValue = 0;
		graph.xAxis.AxisMaxValue = chartSeries.pointValues[chartSeries.pointValues.Count - 1].x;
		graph.xAxis.AxisNumTicks = 9;
		graph.xAxis.axisLabels.Clear();
		deltaEle_for_Y = graph.xAxis.AxisMaxValue / (graph.xAxis.AxisNumTicks - 1);
		for(int i = 0; i < graph.xAxis.AxisNumTicks; i ++)
		{
			float theD = i * deltaEle_for_Y;
			if(theD > 1000)
			{
				graph.xAxis.axisLabels.Add((theD / 1000f).ToString("0.0") + "km");
			}
			else
			{
				graph.xAxis.axisLabels.Add(theD.ToString("0.0") + "m");
			}
		}
		// The window now starts at sample 0 and holds as many samples as were added.
		elevationLeft = 0;
		elevationRight = chartSeries.pointValues.Count;
		
		SetUpKeyPointChart();
		StartCoroutine(DelayShowChart());
	}

	IEnumerator DelayShowChart()
	{
        // 这里等两帧是因为需要最新的屏幕大小
        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();
		theUI.alpha = 1;
	}

	public void HideUI()
	{
		theUI.alpha = 0;
	}

	public void ShowUI()
	{
		theUI.alpha = 1;
	}

	/// <summary>
	/// Rebuilds the key-point series for the current x range. It adds a transparent node at each
	/// axis end with value 0 and a white node for each key point strictly inside the range.
	/// </summary>
	void SetUpKeyPointChart()
	{
		keyPointSeries.pointValues.Clear();
		keyPointSeries.pointValues.Add(new Vector2(graph.xAxis.AxisMinValue, 0));
		keyPointSeries.pointColors.Add(c);
		foreach(var keyPoint in keyPoints)
		{
			float dist = (float)keyPoint.distance;
			float ele = (float)keyPoint.elevation;
			if(dist < graph.xAxis.AxisMaxValue && dist > graph.xAxis.AxisMinValue)
			{
				keyPointSeries.pointValues.Add(new Vector2(dist, ele));
				keyPointSeries.pointColors.Add(c_in);
			}
		}
		keyPointSeries.pointValues.Add(new Vector2(graph.xAxis.AxisMaxValue, 0));
		keyPointSeries.pointColors.Add(c);
	}

	Color c = new Color(0, 0, 0, 0);
	Color c_in = new Color(1, 1, 1, 1);
	/// <summary>
	/// For key-point nodes, the title and slope come from the key point whose distance matches the
	/// node's, and the last match wins. For the elevation series, slope is the node's z difference
	/// times 100. Distances above 1000 show in km with one decimal, and others show as whole
	/// metres.
	/// </summary>
	string CustomTooltipFunction(WMG_Series series, WMG_Node node)
	{
		if(series == keyPointSeries)
		{
			Vector3 nodeValues = series.GetNodeValueAndDiff(node);
			float dist = nodeValues.x;
			float ele = nodeValues.y;
			float gradient = 0;
			var tootTipString = string.Empty;
			foreach(var keyPoint in keyPoints)
			{
				if(Mathf.Approximately((float)keyPoint.distance, dist))
				{
					gradient = (float)keyPoint.slope;
					tootTipString = keyPoint.title;
				}
			}
			string distanceToUse;
			if(dist > 1000)
			{
				distanceToUse = (dist / 1000f).ToString("0.0") + "km";
			}
			else
			{
				distanceToUse = dist.ToString("0") + "m";
			}
			return tootTipString + "\n" 
				+ I18N.manager.GetText("Distance") + ":"
					+ distanceToUse 
					+ "\n" + I18N.manager.GetText("Altitude") + ":"
						+ ele.ToString("0") 
						+ "m\n"
						+ I18N.manager.GetText("Slope") + ":"
						+ gradient.ToString("0.0")
						+ "%";
		}
		else
		{
			Vector3 nodeValues = series.GetNodeValueAndDiff(node);
			float dist = nodeValues.x;//distance
			float ele = nodeValues.y;//elevation
			float gradient = nodeValues.z * 100f;//slop
			string distanceToUse;
			if(dist > 1000)
			{
				distanceToUse = (dist / 1000f).ToString("0.0") + "km";
			}
			else
			{
				distanceToUse = dist.ToString("0") + "m";
			}
			return I18N.manager.GetText("Distance") + ":" 
				+ distanceToUse 
					+ "\n" + I18N.manager.GetText("Altitude") + ":"
						+ ele.ToString("0") 
						+ "m\n"
						+ I18N.manager.GetText("Slope") + ":"
						+ gradient.ToString("0.0")
						+ "%";
		}
	}

	private float timer;

	public Text currentSlopeText;

	public Text next100mSlopeText;

	/// <summary>
	/// Called about once a second from Update.
	/// </summary>
	public void SetSlopeUI()
	{
		currentSlopeText.text = CurrentSlope().ToString("0.0") + "%";
		next100mSlopeText.text = Ahead100MSlope().ToString("0.0") + "%";
	}
}
