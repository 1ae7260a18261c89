/*
 * Models a road as a Catmull-Rom spline through a center-line point array, paired with a parallel
 * array of right-side points, and moves trackers along it by distance. At build time
 * InitUsingMarks copies both arrays from a road object, can snap the ends onto connected routes,
 * and calls CalTotalDistance to sample every segment into cumulative distances and key points.
 * CalSlopes then steps along in one-unit moves to fill slopes and elevations and writes the
 * RouteData through MessagePack, which Awake loads again at runtime. The tracker methods
 * interpolate between key points, shift sideways toward the side points by an offset, and pass the
 * tracker to a connected route from the net when it runs past either end. Connections round-trip
 * as JSON .conn files, and SaveSelf with CreateFromRouteRoute round-trips the whole data as JSON.
 */
using System;
using System.IO;
using System.Text;
using UnityEngine;
using LitJson;
using MessagePack;

/// <summary>
/// One route on the map; all geometry sits in the RouteData held by data, and the properties in the
/// data region only forward to it so that saving or loading data replaces every array at once.
/// </summary>
public class CatmullRomSpline : MonoBehaviour {

    //路名
    public string __roadName;
    /// <summary>
    /// Goes in front of id in the names of the saved .bytes asset and of the slope and height text
    /// files.
    /// </summary>
    public string prefix = "";
    //是否要颠倒顺序
    public bool shouldRevert;
    
    //自动拼接起始点
    public bool blendStartAndEnd;
    //海拔贴图
    public Sprite elevationSprite;  

    /// <summary>
    /// Set by RestoreInnerStatus to the sample count and the mean sample length; only the fast and
    /// stateless lookups use them, treating every sample as this long.
    /// </summary>
    public int disSegCount;
    public float distanceDelta;

    //mesh模拟坡度计算的距离
    public float forwardElevation = 0;
    public float backwardElevation = 0;
    
    // Points on the Curve that you control
    public Vector3 _pStart;
    public Vector3 _pEnd;

    // How detailed the curve is
    public int resolution;
    // ID
    public int id;

    /// <summary>
    /// Routes reached past the end; entry 0 is the one used for end snapping in InitUsingMarks.
    /// </summary>
    [SerializeField]
    public RouteConnection[] forwardConnections;

    /// <summary>
    /// Routes reached before the start; entry 0 is used for start snapping in InitUsingMarks.
    /// </summary>
    [SerializeField]
    public RouteConnection[] backwardConnections;

    /// <summary>
    /// Both boards are rebuilt in Awake, so values set in the inspector are replaced.
    /// </summary>
    public NearbyBoard forwardBoards;
    public NearbyBoard backwarBoards;

    /// <summary>
    /// Not serialized by Unity; it is filled by RestoreInnerStatus in Awake or built by
    /// InitUsingMarks and CalSlopes.
    /// </summary>
    [NonSerialized]
    public RouteData data = new RouteData();
    
    /// <summary>
    /// Reports blendStartAndEnd, the flag that made InitUsingMarks snap both ends onto neighbouring
    /// routes.
    /// </summary>
    public bool isConnectedRoad
    {
        get
        {
            return blendStartAndEnd;
        }
    }

    #region data relative

    public Vector3[] points {
        get { return data.points; } 
        set { data.points = value; }
    }

    public Vector3[] sidePoints {
        get { return data.sidePoints; }
        set { data.sidePoints = value; }
    }

    public float[] slopesOrigin {
        get { return data.slopesOrigin; }
        set { data.slopesOrigin = value; }
    }

    public float[] slopes {
        get { return data.slopes; }
        set { data.slopes = value; }
    }

    public float[] elevations {
        get { return data.elevations; }
        set { data.elevations = value; }
    }

    public float maxElevation {
        get { return data.maxElevation; }
        set { data.maxElevation = value; }
    }

    public float minElevation {
        get { return data.minElevation; }
        set { data.minElevation = value; }
    }

    /// <summary>
    /// The setter writes both copies, so after InitUsingMarks the field and the data agree.
    /// </summary>
    public Vector3 pStart {
        set {
            _pStart = value;
            data.pStart = value;
        }
        get {
            return data.pStart;
        }
    }

    public Vector3 pEnd {
        set {
            _pEnd = value;
            data.pEnd = value;
        }
        get {
            return data.pEnd;
        }
    }

    public float totalDistance {
        get { return data.totalDistance; }
        set { data.totalDistance = value; }
    }

    /// <summary>
    /// Cumulative length at the end of each sample, so entry k is the distance from the route start
    /// to keyPointArray[k + 1]; it has one entry fewer than keyPointArray.
    /// </summary>
    private float[] distanceArray {
        get { return data.distanceArray; }
        set { data.distanceArray = value; }
    }

    private Vector3[] keyPointArray {
        get { return data.keyPointArray; }
        set { data.keyPointArray = value; }
    }

    private Vector3[] keyPointArraySide {
        get { return data.keyPointArraySide; }
        set { data.keyPointArraySide = value; }
    }

    #endregion

    #region locate and restore saved route data
    /// <summary>
    /// Serializes the whole RouteData with MessagePack and overwrites the file under
    /// Assets/Resources/Maps that RestoreInnerStatus later loads by the same prefix and id, without
    /// the extension.
    /// </summary>
    public void SaveInnerStatus () {

        Debug.Log ("....");
        byte[] bytes = MessagePackSerializer.Serialize (data);

        Stream outStream = (Stream)File.Create ("Assets/Resources/Maps/" + prefix + id.ToString () + ".bytes");
        outStream.Write (bytes, 0, bytes.Length);
        outStream.Close ();
    }

    /// <summary>
    /// Loads the asset written by SaveInnerStatus; if it is missing, Resources.Load returns null
    /// and reading its bytes throws.
    /// </summary>
    public void RestoreInnerStatus () {
        TextAsset file = Resources.Load<TextAsset> ("Maps/" + prefix + id.ToString ());
        data = MessagePackSerializer.Deserialize<RouteData> (file.bytes);
        _pStart = data.pStart;
        _pEnd = data.pEnd;

        // Mean sample length, for example 500 units over 1000 samples gives 0.5; the fast lookups
        // turn a distance into a sample index by dividing by it.
        disSegCount = distanceArray.Length;
        distanceDelta = totalDistance / disSegCount;
    }

    /// <summary>
    /// Writes an object with __roadName, id, totalDistance and forward and backward arrays of {id,
    /// dir} pairs to id.conn in the working directory, replacing any earlier file.
    /// </summary>
    public void SaveConnection () {
        
        StringBuilder sb = new StringBuilder();
        JsonWriter w = new JsonWriter(sb);

        w.WriteObjectStart();
        w.WritePropertyName("__roadName");
        w.Write(__roadName);
        w.WritePropertyName("id");
        w.Write(id);
        w.WritePropertyName("totalDistance");
        w.Write(totalDistance);
        w.WritePropertyName("forward");
        w.WriteArrayStart();
        foreach (var i in forwardConnections)
        {
            w.WriteObjectStart();
            w.WritePropertyName("id");
            w.Write(i.toRoute.id);
            w.WritePropertyName("dir");
            w.Write(i.toRouteDirection);
            w.WriteObjectEnd();
        }
        w.WriteArrayEnd();
        w.WritePropertyName("backward");
        w.WriteArrayStart();
        foreach (var i in backwardConnections)
        {
            w.WriteObjectStart();
            w.WritePropertyName("id");
            w.Write(i.toRoute.id);
            w.WritePropertyName("dir");
            w.Write(i.toRouteDirection);
            w.WriteObjectEnd();
        }
        w.WriteArrayEnd();
        w.WriteObjectEnd();

        byte[] bytes = Encoding.UTF8.GetBytes(sb.ToString());
        Stream outStream = (Stream)File.Create(id.ToString() + ".conn");
        outStream.Write(bytes, 0, bytes.Length);
        outStream.Close();
        Debug.Log("DONE");
    }

    /// <summary>
    /// Reads id.conn written by SaveConnection; each stored id is used as a 1-based index into
    /// net.allRoutes, so id 1 maps to allRoutes[0]. The local data hides the field of the same
    /// name.
    /// </summary>
    public void RestoreConnection(RouteNet net) {
        string strContent = System.IO.File.ReadAllText(id.ToString() + ".conn");
        Debug.Log(strContent);
        JsonData data = (JsonData)JsonMapper.ToObject(strContent);
        __roadName = (string)data["__roadName"];
        forwardConnections = new RouteConnection[data["forward"].Count];
        for(int i = 0;i < data["forward"].Count;i++) {
            forwardConnections[i] = new RouteConnection();
            // The JSON carries only ids, so the net must already hold every referenced route
            // before this runs.
            forwardConnections[i].toRoute = net.allRoutes[(int)data["forward"][i]["id"] - 1];
            forwardConnections[i].toRouteDirection = (bool)data["forward"][i]["dir"];
        }
        backwardConnections = new RouteConnection[data["backward"].Count];
        for(int i = 0;i < data["backward"].Count;i++) {
            backwardConnections[i] = new RouteConnection();
            backwardConnections[i].toRoute = net.allRoutes[(int)data["backward"][i]["id"] - 1];
            backwardConnections[i].toRouteDirection = (bool)data["backward"][i]["dir"];
        }
        Debug.Log("DONE");
    }

    #endregion

    #region side points
    /// <summary>
    /// Rebuilds the side points 5 units from each center point, at right angles to the tangent in
    /// the horizontal plane.
    /// </summary>
    public void CalSide() {

        sidePoints = new Vector3[points.Length];

        for (int i = 0; i < points.Length; i++) {
            // For a tangent along +z, Cross((0,0,1),(0,1,0)) gives (-1,0,0), so subtracting it
            // places the side point at +x, on the right of travel in Unity's axes.
            Vector3 side = Vector3.Cross (GetCurveDirection (i, 0.0f), Vector3.up).normalized;
            sidePoints[i] = points[i] - side * 5.0f;
        }
        
    }

    /// <summary>
    /// Same interpolation as GetCurvePoint but over sidePoints; at the two ends the missing outer
    /// control point is the end side point itself, not pStart or pEnd.
    /// </summary>
    public Vector3 GetCurvePointSide (int i, float t) {

        // Calcualte the correct p0-p3, which are modified for the start and end
        int p1 = i;
        int p2 = (i + 1) % sidePoints.Length;
        Vector3 p0;
        if (i == 0) 
            p0 = sidePoints[0];
        else
            p0 = sidePoints[(i - 1 + sidePoints.Length) % sidePoints.Length];
        Vector3 p3;
        if (i == CurveCount - 1)
            p3 = sidePoints[CurveCount - 1];
        else
            p3 = sidePoints[(i + 2) % sidePoints.Length];
        return CatmullRom.GetPoint (p0, sidePoints[p1], sidePoints[p2], p3, t);
    }
    #endregion

    #region tracker

    /// <summary>
    /// Samples each segment resolution times and stores cumulative lengths and matching center and
    /// side points; with 3 segments and resolution 10 that is 30 distances and 31 key points.
    /// </summary>
    void CalTotalDistance () {

        distanceArray = new float[CurveCount * resolution];
        keyPointArray = new Vector3[CurveCount * resolution + 1];
        keyPointArraySide = new Vector3[CurveCount * resolution + 1];

        totalDistance = 0.0f;
        float currentDistance = 0.0f;
        for (int i = 0; i < CurveCount; i++) {
            // for each curve, calculate its own points 
            for (int j = 0; j < resolution; j++) {
                // move forward a bit
                var p1 = GetCurvePoint (i, ((float)j) / (float)resolution);
                var p2 = GetCurvePoint (i, ((float)(j + 1)) / (float)resolution);
                // Both running sums add the same values, so the last distanceArray entry equals
                // totalDistance, which the exact walk in GetPointByDistance depends on.
                currentDistance += Vector3.Distance (p1, p2);
                distanceArray[i * resolution + j] = currentDistance;
                totalDistance += Vector3.Distance (p1, p2);
                keyPointArray[i * resolution + j] = p1;
                // The end point of one sample is written again as the start of the next; a segment
                // at t = 1 and the next at t = 0 both give the shared control point, so the values
                // agree.
                keyPointArray[i * resolution + j + 1] = p2;

                var p1side = GetCurvePointSide (i, ((float)j) / (float)resolution);
                var p2side = GetCurvePointSide (i, ((float)(j + 1)) / (float)resolution);
                keyPointArraySide[i * resolution + j] = p1side;
                keyPointArraySide[i * resolution + j + 1] = p2side;
            }
        }
        
        Debug.Log ("Total Distance: " + totalDistance.ToString ());

    }

    /// <summary>
    /// Needs CalTotalDistance to have run; it steps a fresh tracker one unit at a time, so each
    /// array gets floor(totalDistance) + 1 entries, for example 251 for 250.7.
    /// </summary>
    public void CalSlopes(){

        slopes = new float[(int)totalDistance + 1];
        slopesOrigin = new float[(int)totalDistance + 1];


        var tracker = new CatumRomTracker();
        Vector3 formerPoint = GetPointByDistance(tracker, 0f, 0f);
        // The loop runs Length times, one step per slot, each step measured from the previous
        // point.
        for (int i = 1; i < slopesOrigin.Length + 1; i++) {
            
            Vector3 nextPoint;
            // Any exception from a step, such as one past the route end, falls back to the last
            // key point.
            try
            {
                nextPoint = GetPointByDistance(tracker, 1f, 0f);
            }
            catch (System.Exception)
            {
                Debug.Log("The Last Point");
                nextPoint = keyPointArray[keyPointArray.Length - 1];
            }

            //坡度% = 高差 / 水平距离 * 100
            Vector2 formerFlat = new Vector2(formerPoint.x, formerPoint.z);
            Vector2 nextFlat = new Vector2(nextPoint.x, nextPoint.z);

            // Grade in percent is rise over horizontal run times 100; a rise of 0.05 over a flat
            // distance of 1 gives 5.
            slopesOrigin[i - 1] = (nextPoint.y - formerPoint.y) / Vector2.Distance(formerFlat, nextFlat) * 100f;

            // Holds the same values as slopesOrigin when computed here.
            slopes[i - 1] = (nextPoint.y - formerPoint.y) / Vector2.Distance(formerFlat, nextFlat) * 100f;
            formerPoint = nextPoint;
        }

        // The second tracker also starts at distance 0, but each step moves it first, so
        // elevations[i] is the height at distance i + 1.
        elevations = new float[(int)totalDistance + 1];
        // Seeded outside the expected height range so the first sample replaces both.
        maxElevation = -1000f;
        minElevation = 1000f;
        var second_tracker = new CatumRomTracker();
        for (int i = 0; i < elevations.Length; i++) {

            Vector3 point;
            try
            {
                point = GetPointByDistance(second_tracker, 1f, 0f);
                elevations[i] = point.y;
            }
            catch (System.Exception)
            {
                point = keyPointArray[keyPointArray.Length - 1];
                elevations[i] = point.y;
            }
        
            if (point.y > maxElevation) {
                maxElevation = point.y;
            }

            if (point.y < minElevation) {
                minElevation = point.y;
            }
        }

        Debug.Log("DONE");

        // Saving here puts the freshly computed slopes and elevations into the .bytes asset.
        SaveInnerStatus();

    }

    /// <summary>
    /// Places a tracker at the route start, moved offset units from the center along the line
    /// toward the first side point; a positive offset goes toward the side point.
    /// </summary>
    public CatumRomTracker GetInitTracker(float offset) {

        //每一列火车都有一个Track, 这里规定，靠近第一点的为0
        //注意，这里的side是以”行驶方向“为正方向，右转的，即斜向下走的为side
        var tracker = new CatumRomTracker {
            currentIdx = 0,
            currentDistance = 0f,
            position = (keyPointArraySide[0] - keyPointArray[0]).normalized * offset + keyPointArray[0],
            route = this
        };

        return tracker;
    }

    /// <summary>
    /// Puts a tracker arriving from another route at one end of this route and then moves it by
    /// distance. frontDirection true enters at the start and moves forward; false enters at the end
    /// and moves backward with distance and offset negated, because the side points lie on the
    /// other hand when travelling in reverse.
    /// </summary>
    public Vector3 LoadATracker(CatumRomTracker tracker, float offset , bool frontDirection , float distance , bool not_update_bike_status) {

        if (frontDirection) {
            tracker.currentIdx = 0;
            tracker.currentDistance = 0f;


            //Offset: -5 -> 5 
            tracker.position = Vector3.Lerp(keyPointArray[0], keyPointArraySide[0], offset / 5 );


            // The bike's direction and offset are changed only when the tracker really switches to
            // this route and the caller allows it.
            if (!not_update_bike_status && tracker.route != this) {
                tracker.route = this;
                tracker.ctrlBike.direction = true;
                tracker.ctrlBike.selfBike.bikeStatus.SetOffset(offset);
                if (tracker.ctrlBike.selfBike.bikeID == 5000) {
                    Debug.Log("TID up : " + id);
                }
            }
            return GetPointToDistance(tracker, distance, offset, not_update_bike_status);
        } else {

            //
            // x -> ... point n-1  -> point n      
            //                     -> Lerp(point n , point nSide)
            //                    
            tracker.currentIdx = keyPointArray.Length - 2;
            tracker.currentDistance = totalDistance;
            tracker.position =Vector3.Lerp( keyPointArray[keyPointArray.Length - 1], keyPointArraySide[keyPointArraySide.Length - 1], offset / 5);

            
            if (!not_update_bike_status && tracker.route != this) {
                tracker.route = this;
                tracker.ctrlBike.direction = false;
                tracker.ctrlBike.selfBike.bikeStatus.SetOffset(-offset);
                if (tracker.ctrlBike.selfBike.bikeID == 5000) {
                    Debug.Log("TID down : " + id);
                }
            }

            // The % in GetPointToDistance keeps the sign, so the negative distance moves backward
            // from totalDistance.
            return GetPointToDistance(tracker, -distance, -offset, not_update_bike_status);
        }
        
    }

    /// <summary>
    /// Looks up a point by absolute distance without changing the tracker, recursing into connected
    /// routes when the distance falls outside this one.
    /// </summary>
    public Vector3 GetPointAtDistance(float currentDistance, float offset, CatumRomTracker tracker) {
        if (currentDistance > totalDistance) {
            var re = tracker.net.GetNextRoute(tracker.ctrlBike.selfBike, id);
            // The overshoot is measured from the next route's start if it is entered forward,
            // otherwise from its end; with totalDistance 100, distance 103 and a reversed 80-unit
            // route, dis is 77.
            var dis = re.toRouteDirection ? currentDistance - totalDistance : re.toRoute.totalDistance - (currentDistance - totalDistance);
            // Entering a route in reverse flips which hand its side points lie on, so the offset
            // sign flips as well.
            offset = re.toRouteDirection ? offset : -offset;
            return re.toRoute.GetPointAtDistance(dis, offset, tracker);
        }
        if (currentDistance < 0) {
            var re = tracker.net.GetNextRoute(tracker.ctrlBike.selfBike, id, false);
            // Passing the start, -4 becomes 4 on a route entered from its start, or totalDistance
            // - 4 on one entered from its end.
            var dis = re.toRouteDirection ? -currentDistance : re.toRoute.totalDistance + currentDistance;
            offset = re.toRouteDirection ? -offset : offset;
            return re.toRoute.GetPointAtDistance(dis, offset, tracker);
        }

        // Uniform index lookup: with distanceDelta 0.5 and distance 10.3, idx is 20, the remainder
        // 0.3 and ratio 0.4, so the point lies 60% of the way from key point 20 to 21. Real
        // samples differ in length, so this is an approximation.
        int idx = (int)(currentDistance / distanceDelta);
        float resd = currentDistance % distanceDelta;
        //0.1对于m来说
        float ratio = 1f - resd / distanceDelta;
        // At exactly totalDistance idx reaches disSegCount; it is pulled back to the last sample
        // with ratio 0, which gives the final key point.
        if (idx >= disSegCount) {
            idx = disSegCount - 1;
            ratio = 0;
        }

        Vector3 p1 = keyPointArray[idx];
        Vector3 p2 = keyPointArray[idx + 1];
        ratio = Mathf.Clamp01(ratio);
        Vector3 buf = Vector3.Lerp(p2, p1, ratio);
        // The offset runs along the unit vector from the center point toward the matching side
        // point, so it is in world units whatever the road width.
        buf = (Vector3.Lerp(keyPointArraySide[idx + 1], keyPointArraySide[idx], ratio) - buf).normalized * offset + buf;

        return buf;
    }

    //当distance比较小的时候使用这个函数
    public Vector3 GetPointByDistanceFast(CatumRomTracker tracker, float distance, float offset, bool not_update_bike_status = true) {
        // A zero move returns the cached position, even if the offset requested differs from the
        // one it was built with.
        if (Mathf.Approximately (distance , 0)) {
            return tracker.position;
        }
        if (tracker.currentDistance + distance > totalDistance) {
            
            var re = tracker.net.GetNextRoute(tracker.ctrlBike.selfBike, id);
            // The absolute offset is passed on because LoadATracker applies the sign for the
            // direction it enters.
            return re.toRoute.LoadATracker(tracker, Mathf.Abs(offset), re.toRouteDirection, tracker.currentDistance + distance - totalDistance, not_update_bike_status);
        }
        if (tracker.currentDistance + distance < 0) {
            var re = tracker.net.GetNextRoute(tracker.ctrlBike.selfBike, id, false);
            return re.toRoute.LoadATracker(tracker, Mathf.Abs(offset), re.toRouteDirection, -(tracker.currentDistance + distance), not_update_bike_status);
        }

        float targetDis = tracker.currentDistance + distance;
        int idx = (int)(targetDis / distanceDelta);
        float resd = targetDis % distanceDelta;
        //0.1对于m来说
        float ratio = 1f - resd / distanceDelta;
        if (idx >= disSegCount) {
            idx = disSegCount - 1;
            ratio = 0;
        }

        Vector3 p1 = keyPointArray[idx];
        Vector3 p2 = keyPointArray[idx + 1];
        ratio = Mathf.Clamp01(ratio);
        tracker.position = Vector3.Lerp(p2, p1, ratio);
        Vector3 another = Vector3.Lerp(keyPointArraySide[idx + 1], keyPointArraySide[idx], ratio);
        tracker.position = (another - tracker.position).normalized * offset + tracker.position;

        tracker.currentIdx = idx;
        tracker.currentDistance += distance;

        return tracker.position;
    }

    /// <summary>
    /// Wraps the move into the range of one route length with its sign kept, so 250 on a 100-unit
    /// route becomes 50 and -250 becomes -50, then makes a relative move.
    /// </summary>
    public Vector3 GetPointToDistance(CatumRomTracker tracker, float distance, float offset, bool not_update_bike_status = true) {
        float current = distance % totalDistance;
        return GetPointByDistanceFast(tracker, current, offset, not_update_bike_status);
    }

    //负责改变tracker
    public Vector3 GetPointByDistance(CatumRomTracker tracker, float distance, float offset, bool not_update_bike_status = true) {

        if (Mathf.Approximately (distance , 0)) {
            return tracker.position;
        }

        if (tracker.currentDistance + distance > totalDistance) {
            
            var next_route_info = tracker.net.GetNextRoute(tracker.ctrlBike.selfBike, id);

            return next_route_info.toRoute.LoadATracker
            (tracker, 
            Mathf.Abs(offset),
            next_route_info.toRouteDirection,
            tracker.currentDistance + distance - totalDistance,
            not_update_bike_status);
        }
        if (tracker.currentDistance + distance < 0) {
            var next_route_info = tracker.net.GetNextRoute(tracker.ctrlBike.selfBike, id, false);

            return next_route_info.toRoute.LoadATracker(
                tracker,
                Mathf.Abs(offset),
                next_route_info.toRouteDirection,
                -(tracker.currentDistance + distance),
                not_update_bike_status);
        }

        //this block is safe
        if (distance >= 0) {

            // Scans forward from the sample after the current one and stops at the first sample
            // whose end reaches the target; cost grows with the number of samples crossed.
            for (int i = tracker.currentIdx + 1; i < keyPointArray.Length; i++) {
                if (tracker.currentDistance + distance <= distanceArray[i - 1]) {

                    Vector3 forwardPoint = keyPointArray[i];
                    Vector3 lastPoint = keyPointArray[i - 1];
                    
                    float lenDelta = distanceArray[i - 1];

                    // Sample 0 starts at distance 0, so its length is its cumulative end.
                    if (i == 1) {
                        lenDelta = distanceArray[i - 1];
                    } else {
                        lenDelta = distanceArray[i - 1] - distanceArray[i - 2];
                    }

                    // Share of the sample still ahead of the target: for a sample from 10 to 12
                    // and a target of 11.5, pro is 0.25 and the point lies 75% of the way along.
                    var pro = (distanceArray[i - 1] - (tracker.currentDistance + distance)) / lenDelta;

                    tracker.position = Vector3.Lerp(forwardPoint, lastPoint, pro);
                    Vector3 another = Vector3.Lerp(keyPointArraySide[i], keyPointArraySide[i - 1], pro);
                    tracker.position = (another - tracker.position).normalized * offset + tracker.position;

                    tracker.currentIdx = i - 1;
                    tracker.currentDistance += distance;
                    return tracker.position;
                }
            }

            //如果能运行到这一行，无非就是new distance 出界
            float res = tracker.currentDistance + distance - totalDistance;
            ////多余的部分
            var n_re = tracker.net.GetNextRoute(tracker.ctrlBike.selfBike, id);
            return n_re.toRoute.LoadATracker(tracker ,Mathf.Abs(offset), n_re.toRouteDirection, res, not_update_bike_status);
        }

        if (distance < 0) {

            // Scans backward from the current sample; lastDistance is where sample i starts.
            for (int i = tracker.currentIdx; i >= 0; i--) {

                float lastDistance = 0f;
                if (i != 0) {
                    lastDistance = distanceArray[i - 1];
                }

                if (tracker.currentDistance + distance >= lastDistance) {

                    Vector3 forwardPoint = keyPointArray[i + 1];
                    Vector3 lastPoint = keyPointArray[i];
                   
                    float lenDelta = distanceArray[i] - lastDistance;
                    // Share from the sample start: for a sample from 10 to 12 and a target of
                    // 10.5, pro is 0.25.
                    var pro = (tracker.currentDistance + distance - lastDistance) / lenDelta;

                    tracker.position = Vector3.Lerp(lastPoint, forwardPoint, pro);

                    Vector3 another = Vector3.Lerp(keyPointArraySide[i], keyPointArraySide[i + 1], pro);
                    tracker.position = (another - tracker.position).normalized * offset + tracker.position;
                    tracker.currentIdx = i;
                    tracker.currentDistance += distance;
                    return tracker.position;
                }
            }

            // The distance below zero is passed on as a positive overshoot into the backward
            // connection.
            float res = Mathf.Abs(tracker.currentDistance + distance);
            var n_re = tracker.net.GetNextRoute(tracker.ctrlBike.selfBike, id, false);
            return n_re.toRoute.LoadATracker(tracker, Mathf.Abs(offset), n_re.toRouteDirection, res, not_update_bike_status);
        }

        // Only a NaN distance gets here, since every other value takes one of the two branches
        // above.
        return tracker.position;
    }

    /// <summary>
    /// Segment i runs from points[i] to points[i + 1]; at the first and last segment pStart and
    /// pEnd serve as the outer control points, and InitUsingMarks sets them to the end points
    /// themselves.
    /// </summary>
    public Vector3 GetCurvePoint(int i, float t) {

        // Calcualte the correct p0-p3, which are modified for the start and end
        int p1 = i;
        int p2 = (i + 1) % points.Length;
        Vector3 p0;
        if (i == 0)
            p0 = pStart;
        else
            p0 = points[(i - 1 + points.Length) % points.Length];
        Vector3 p3;
        if (i == CurveCount - 1)
            p3 = pEnd;
        else
            p3 = points[(i + 2) % points.Length];
        return CatmullRom.GetPoint(p0, points[p1], points[p2], p3, t);
    }

    /// <summary>
    /// Uses the same control points as GetCurvePoint and returns the unit tangent from the spline
    /// derivative.
    /// </summary>
    public Vector3 GetCurveDirection(int i, float t) {

        // Calcualte the correct p0-p3, which are modified for the start and end
        int p1 = i;
        int p2 = (i + 1) % points.Length;
        Vector3 p0;
        if (i == 0)
            p0 = pStart;
        else
            p0 = points[(i - 1 + points.Length) % points.Length];
        Vector3 p3;
        if (i == CurveCount - 1)
            p3 = pEnd;
        else
            p3 = points[(i + 2) % points.Length];
        return CatmullRom.GetVelocity(p0, points[p1], points[p2], p3, t).normalized;
    }

    #endregion

    /// <summary>
    /// Loads the saved data before anything reads the arrays, so the route's .bytes asset must
    /// exist at runtime.
    /// </summary>
    private void Awake() {
        RestoreInnerStatus();


        forwardBoards = new NearbyBoard(2000, 3);
        backwarBoards = new NearbyBoard(2000, 3);

    }

    #region used once when created 

    /// <summary>
    /// Segments between consecutive points; an empty array gives -1, so the sampling loops do
    /// nothing.
    /// </summary>
    public int CurveCount {
        get {
            return points.Length - 1;
        }
    }

    /// <summary>
    /// Copies center and right-side points from the road object, reversing both together when
    /// shouldRevert is set so each side point stays paired with its center point.
    /// </summary>
    public void InitUsingMarks(EasyRoads3Dv3.ERRoad o , bool isLoop) {
        //初始化points
        int pointCount = o.GetSplinePointsCenter().Length;
        points = new Vector3[pointCount];

        Array.Copy(o.GetSplinePointsCenter(), points, pointCount);
        if (shouldRevert){
            Array.Reverse(points);
        }


        //初始化sidePoints
        sidePoints = new Vector3[pointCount];
        if (shouldRevert)
        {
            Array.Copy(o.GetSplinePointsRightSide(), sidePoints, pointCount);
            Array.Reverse(sidePoints);
        }
        else {
            Array.Copy(o.GetSplinePointsRightSide(), sidePoints, pointCount);
        }

        //为了正确存储，下面这可一步不能在Editor添加
        //再检测，为了结尾的一致性，因为每一段路都应该首尾相连
        if (points.Length != sidePoints.Length) {
            Debug.LogError("Be Fucked By easyroad");
        }

        //如果自动拼接两个路的话？ 这样做有没有什么问题
        if (blendStartAndEnd) {

            var ans = forwardConnections[0];
            // Entered at its start, the next route's first center and side points are copied;
            // entered at its end, its last side point is mirrored through its last center, because
            // its right side is on this route's left.
            if (ans.toRouteDirection) {
                Vector3 same_with_toRoute_start = ans.toRoute.sidePoints[0];
                Vector3 notcenter = same_with_toRoute_start;
                sidePoints[sidePoints.Length - 1] = notcenter;
                points[sidePoints.Length - 1] = ans.toRoute.points[0];

            } else {

                Vector3 same_with_toRoute_end = ans.toRoute.sidePoints[ans.toRoute.sidePoints.Length - 1];
                Vector3 notcenter =  ans.toRoute.points[ans.toRoute.sidePoints.Length - 1] - same_with_toRoute_end + ans.toRoute.points[ans.toRoute.sidePoints.Length - 1];
                sidePoints[sidePoints.Length - 1] = notcenter;
                points[sidePoints.Length - 1] = ans.toRoute.points[ans.toRoute.points.Length - 1];

            }

        }

        if (blendStartAndEnd) {
            
            var ans = backwardConnections[0];
            if (ans.toRouteDirection) {
                Vector3 same_with_toRoute_start = ans.toRoute.sidePoints[0];
                // Mirroring is 2 * center - side: a center of (0,0,0) and side of (5,0,0) give
                // (-5,0,0).
                Vector3 notcenter = ans.toRoute.points[0] - same_with_toRoute_start + ans.toRoute.points[0];
                sidePoints[0] = notcenter;
                points[0] = ans.toRoute.points[0];
            }else{

                Vector3 same_with_toRoute_end = ans.toRoute.sidePoints[ans.toRoute.sidePoints.Length - 1];
                Vector3 notcenter = same_with_toRoute_end;
                sidePoints[0] = notcenter;
                points[0] = ans.toRoute.points[ans.toRoute.points.Length - 1];
            }

        }
        // Set after snapping so the end control points of the curve match the snapped points.
        pStart = points[0];
        pEnd = points[points.Length - 1];



        Debug.Log(points[0]);
        Debug.Log(points[points.Length - 1]);


        // Only distances and key points are built here; CalSlopes has to be called afterward for
        // slopes, elevations and the saved asset.
        CalTotalDistance();
        Debug.Log("total :" + CurveCount + " points");

    }

    /// <summary>
    /// Rebuilds an editable road from every 15th point, then adds the last point if the loop did
    /// not land on it: 31 points give markers 0, 15 and 30, while 32 points add 31.
    /// </summary>
    public void ReCreateNet() {
        EasyRoads3Dv3.ERRoad te1 = (new EasyRoads3Dv3.ERRoadNetwork()).CreateRoad(__roadName);

        int max_num = 15;
        bool endPointAdded = true;
        for (int i = 0; i < points.Length; i += max_num) {
            te1.AddMarker(points[i]);
            if (i == points.Length - 1) {
                endPointAdded = false;
            }
        }

        if (endPointAdded) {
            te1.AddMarker(points[points.Length - 1]);
        }
    }

    //可以，但是没有必要
    public void CreateMesh(float streetLength = 10, float roadWidth = 6) {

        MeshFilter filter = GetComponent<MeshFilter>();
        if (!filter) {
            filter = gameObject.AddComponent<MeshFilter>();
        }


        //calculate the uv.y one time each loop
        //this approach is ok 
        //but may need three dimension model in future
        int meshPointCount = 1;

        Mesh mesh = new Mesh();


        Vector3[] vertices = new Vector3[2 * (meshPointCount * CurveCount + 1)];
        Vector2[] uvs = new Vector2[2 * (meshPointCount * CurveCount + 1)];

        int[] triangles = new int[meshPointCount * CurveCount * 6];

        int counter = 0;
        float len = 0;
        for (int i = 0; i < CurveCount; i++) {
            for (int j = 0; j < meshPointCount; j++) {
                float t1 = (float)j / (float)meshPointCount;
                float t2 = (float)(j + 1) / (float)meshPointCount;

                Vector3 point1 = GetCurvePoint(i, t1);
                Vector3 point1side = GetCurvePointSide(i, t1);
                point1side = point1 + (point1side - point1).normalized * roadWidth;
                Vector3 point1Another = 2f * point1 - point1side;

                Vector3 point2 = GetCurvePoint(i, t2);
                Vector3 point2side = GetCurvePointSide(i, t2);
                point2side = point2 + (point2side - point2).normalized * roadWidth;

                Vector3 point2Another = 2f * point2 - point2side;

                int index = i * meshPointCount + j;

                // The first station's pair is written once; later stations come from the end pair
                // of the previous quad.
                if (index == 0) {

                    vertices[index * 2] = point1Another;
                    vertices[index * 2 + 1] = point1side;

                    // The v coordinate is travelled length over streetLength, so the texture
                    // repeats every streetLength units along the road.
                    uvs[index * 2] = new Vector2(0, len / streetLength);
                    uvs[index * 2 + 1] = new Vector2(1, len / streetLength);
                }

                float dis = Vector3.Distance(point1, point2);
                len += dis;

                vertices[(index + 1) * 2] = point2Another;
                vertices[(index + 1) * 2 + 1] = point2side;

                uvs[(index + 1) * 2] = new Vector2(0, len / streetLength);
                uvs[(index + 1) * 2 + 1] = new Vector2(1, len / streetLength);

                // Two triangles per quad, made from this station's pair and the next one.
                triangles[counter] = index * 2 + 1;
                triangles[counter + 1] = index * 2;
                triangles[counter + 2] = (index + 1) * 2;
                triangles[counter + 3] = index * 2 + 1;
                triangles[counter + 4] = (index + 1) * 2;
                triangles[counter + 5] = (index + 1) * 2 + 1;

                counter += 6;
                
            }
        }

        mesh.vertices = vertices;
        mesh.uv = uvs;
        mesh.triangles = triangles;

        mesh.RecalculateNormals();
        // Run after the normals are calculated, since tangent solving usually reads them.
        TangentSolver.Solve(mesh);

        Debug.Log("Create Mesh Successs....");

        Debug.Log(uvs.Length);
        filter.mesh = mesh;

    }

    /// <summary>
    /// Writes one slope per line into the TempStuff folder; StreamWriter throws if that folder is
    /// missing.
    /// </summary>
    public void saveSlope() {
        using (System.IO.StreamWriter file = new System.IO.StreamWriter("TempStuff/" + prefix + id.ToString() + "_slope.txt")) {
            foreach (float slp in slopes) {
                file.WriteLine(slp.ToString());
            }

        }
    }

    /// <summary>
    /// Same layout as saveSlope, with elevations.
    /// </summary>
    public void saveHeight() {
        using (System.IO.StreamWriter file = new System.IO.StreamWriter("TempStuff/" + prefix + id.ToString() + "_height.txt")) {
            foreach (float slp in elevations) {
                file.WriteLine(slp.ToString());
            }

        }
    }

    #endregion

    #region save self using compressed text
    void __writeFloats (string name , float[] values, JsonWriter w) {
        w.WritePropertyName(name);
        w.WriteArrayStart();
        foreach(var f in values) {
            w.Write(f);
        }
        w.WriteArrayEnd();
    }

    float[] __readFloats (JsonData data) {
        float[] ret = new float[data.Count];
        for(int i = 0;i < data.Count;i++) {
            ret[i] = (float)data[i];
        }
        return ret;
    }

    /// <summary>
    /// Each vector is flattened into three numbers x, y, z in a single array.
    /// </summary>
    void __writeVec3s(string name , Vector3[] values, JsonWriter w) {
        w.WritePropertyName(name);
        w.WriteArrayStart();
        foreach(var f in values) {
            w.Write(f.x);
            w.Write(f.y);
            w.Write(f.z);
        }
        w.WriteArrayEnd();
    }

    /// <summary>
    /// Regroups the flat array in threes; integer division drops any leftover one or two numbers.
    /// </summary>
    Vector3[] __readVec3s(string name , JsonData data) {
        float[] floats = __readFloats(data[name]);
        Vector3[] ret = new Vector3[floats.Length / 3];
        for(int i = 0 ;i < ret.Length;i++) {
            ret[i] = new Vector3(floats[i * 3] , floats[i * 3 + 1] , floats[i * 3 + 2]);
        }
        return ret;
    }

    /// <summary>
    /// Writes the whole route data as JSON to route.route in the working directory; single vectors
    /// go in as one-element arrays so the same reader handles them.
    /// </summary>
    public void SaveSelf() {
        StringBuilder sb = new StringBuilder();
        JsonWriter w = new JsonWriter(sb);

        w.WriteObjectStart();

        w.WritePropertyName("__roadName");
        w.Write(__roadName);

        __writeVec3s("points", points, w);
        __writeVec3s("sidePoints", sidePoints, w);
        __writeFloats("slopesOrigin", slopesOrigin, w);
        __writeFloats("slopes", slopes, w);
        __writeFloats("elevations", elevations, w);

        w.WritePropertyName("maxElevation"); w.Write(maxElevation);
        w.WritePropertyName("minElevation"); w.Write(minElevation);


        __writeVec3s("pStart", new Vector3[] { pStart }, w);
        __writeVec3s("pEnd", new Vector3[] { pEnd }, w);

        w.WritePropertyName("resolution"); w.Write(resolution);
        w.WritePropertyName("totalDistance"); w.Write(totalDistance);

        __writeFloats("distanceArray", distanceArray, w);
        __writeVec3s("keyPointArray", keyPointArray, w);
        __writeVec3s("keyPointArraySide", keyPointArraySide, w);

        w.WriteObjectEnd();

        byte[] bytes = Encoding.UTF8.GetBytes(sb + "");
        Stream outStream = (Stream)File.Create("route.route");
        outStream.Write(bytes, 0, bytes.Length);
        outStream.Close();
        Debug.Log("DONE");
    }

    /// <summary>
    /// Returns quietly when route.route is missing; unlike RestoreInnerStatus it leaves disSegCount
    /// and distanceDelta as they were.
    /// </summary>
    public void CreateFromRouteRoute() {
        if (!File.Exists("route.route")) {
            return;
        }
        string ans = File.ReadAllText("route.route");

        JsonData data = (JsonData)JsonMapper.ToObject(ans);

        __roadName = (string)data["__roadName"];
        points = __readVec3s("points" , data);
        sidePoints = __readVec3s("sidePoints", data);
        slopesOrigin = __readFloats(data["slopesOrigin"]);
        slopes = __readFloats(data["slopes"]);
        elevations = __readFloats(data["elevations"]);
        maxElevation = (float)data["maxElevation"];
        minElevation = (float)data["minElevation"];
        pStart = __readVec3s("pStart", data)[0];
        pEnd = __readVec3s("pEnd", data)[0];
        resolution = (int)data["resolution"];
        totalDistance = (float)data["totalDistance"];

        distanceArray = __readFloats(data["distanceArray"]);
        keyPointArray = __readVec3s("keyPointArray", data);
        keyPointArraySide = __readVec3s("keyPointArraySide", data);
        Debug.Log("DONE");
    }
    #endregion
}

/// <summary>
/// Uniform Catmull-Rom interpolation between p1 and p2, with p0 and p3 shaping the tangents.
/// </summary>
public class CatmullRom {

    /// <summary>
    /// Returns p1 at t = 0 and p2 at t = 1, so the curve passes through every control point.
    /// </summary>
    public static Vector3 GetPoint (Vector3 p0, Vector3 p1, Vector3 p2, Vector3 p3, float t) {
        // Derived from: http://en.wikipedia.org/wiki/Cubic_Hermite_spline#Catmull.E2.80.93Rom_spline
        return 0.5f * ((2 * p1) +
                       (p2 - p0) * t +
                       (2 * p0 - 5 * p1 + 4 * p2 - p3) * t * t +
                       (-p0 + 3 * p1 - 3 * p2 + p3) * t * t * t);
    }

    /// <summary>
    /// Derivative of GetPoint with respect to t; GetCurveDirection normalizes it into a direction.
    /// </summary>
    public static Vector3 GetVelocity (Vector3 p0, Vector3 p1, Vector3 p2, Vector3 p3, float t) {
        return 0.5f * ((p2 - p0) +
                       (2 * p0 - 5 * p1 + 4 * p2 - p3) * t * 2 +
                       (-p0 + 3 * p1 - 3 * p2 + p3) * t * t * 3);
    }
}
