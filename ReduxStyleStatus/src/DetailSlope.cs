/*
 * Lays out slope-chart meshes for the focus player's predefined route and pans a camera along
 * them. FixedUpdate looks up the player's route id in currentRoutePrevDict. On a miss it hides the
 * individual slope generators and rebuilds the big and detail layouts, which refills the
 * dictionary; on a hit it adds the segment offset to the distance to place the camera. Markers
 * made by CreatePlayerSpot read the dictionaries, scaleFac and reference points set here.
 */
using UnityEngine;
using System.Collections.Generic;

public class DetailSlope : MonoBehaviour {

	public Transform cameraT;

	private BikeManager manager;

	public PointerAdjustScript pasPrefab;
	public PointerAdjustScript pasPrefabMain;

    Vector3 BigMapIconScale = new Vector3(32f,50f,75f);
    Vector3 DetailMapIconScale = new Vector3(6.4f, 10f, 30f);

    public Vector3 bigMapRefPt = new Vector3(0, 0, 0);
    public Vector3 detailMapRefPt = new Vector3(0, 5, -5088);
    public Vector3 detailMapRefPt2 = new Vector3(0, 5, -5088);

    /// <summary>
    /// Maps each sub-route id to the summed distance of the sub-routes placed before it on the big
    /// map; a missing id triggers a rebuild.
    /// </summary>
    public Dictionary<int,float> currentRoutePrevDict = new Dictionary<int, float>();

    public Dictionary<int,MeshFilter> allBigMeshes = new Dictionary<int,MeshFilter>();
    public Dictionary<int, MeshFilter> allDetailMeshes = new Dictionary<int, MeshFilter>();

	public int skip;

    [HideInInspector]
	public float scaleFac = 1;
    [HideInInspector]
    public Vector3 ScaleForPt = new Vector3(1, 1, 1);

    private Vector3 origCameraT;

    public PredefinedRouteSlope[] allSlopes;
    public SlopeGenerater[] allIndividalSlopeGens;

	void Start () {
        manager = BikeManager.manager;
         origCameraT = cameraT.localPosition;
	}

    float halfDistance;

    
    void DisableAllIndiSlopes()
    {
        foreach (SlopeGenerater sg in allIndividalSlopeGens)
        {
            sg.gameObject.SetActive(false);   
        }
    }



    void CreateBigMesh(int predefinedRouteId)
    {
        PredefinedRouteSlope slope = null;

        for (int i = 0; i < allSlopes.Length; i++)
        {
            if (allSlopes[i].predefinedId == predefinedRouteId)
            {
                slope = allSlopes[i];
                break;
            }
        }
        if (slope == null) return;

        currentRoutePrevDict = new Dictionary<int,float>();

        float prevDistance = 0;
        foreach (SlopeGenerater subSlope in slope.allSlopes)
        {
            subSlope.gameObject.SetActive(true);
            subSlope.transform.localPosition = new Vector3(prevDistance, 5, 0);
            // Add throws if a route id repeats within one predefined route.
            currentRoutePrevDict.Add(subSlope.route.id, prevDistance);

            allBigMeshes[subSlope.route.id] = subSlope.GetComponent<MeshFilter>();    

            prevDistance += subSlope.route.totalDistance;
        }

        halfDistance = prevDistance / 2;

        // Each big-map mesh gets x scale 1/scaleFac while its child icons get 32*scaleFac. A 12000
        // total therefore gives scaleFac 2, halved mesh widths, and icons at a combined x scale of
        // 32.
        scaleFac = prevDistance / 6000;

        ScaleForPt = new Vector3(BigMapIconScale.x * scaleFac, BigMapIconScale.y, BigMapIconScale.z);

        foreach (SlopeGenerater subSlope in slope.allSlopes)
        {
            subSlope.transform.localScale = new Vector3(1f/scaleFac, 1, 1);
            foreach (Transform tr in subSlope.transform)
            {
                tr.localScale = ScaleForPt;
            }
        }
    }


    void CreateDetailMesh(int predefinedRouteId)
    {
        PredefinedRouteSlope slope = null;

        for (int i = 0; i < allSlopes.Length; i++)
        {
            if (allSlopes[i].predefinedId == predefinedRouteId)
            {
                slope = allSlopes[i];
                break;
            }
        }
        if (slope == null) return;

        float prevDistance = 0;

        for (int i = 0; i < slope.allDetailSlopes0.Length; i++)
        {
            SlopeGenerater subSlope = slope.allDetailSlopes0[i];
            subSlope.gameObject.SetActive(true);
            subSlope.transform.localPosition = new Vector3(prevDistance, 5, 0) +  detailMapRefPt;


            allDetailMeshes[subSlope.route.id] = subSlope.GetComponent<MeshFilter>();    

            prevDistance += subSlope.route.totalDistance;
        }

        // This second reference point lies one first-row length to the left, and markers draw a
        // second pointer against it.
        detailMapRefPt2 = new Vector3(detailMapRefPt.x - prevDistance, detailMapRefPt.y, detailMapRefPt.z);
        prevDistance = - prevDistance + 1;

        for (int i = 0; i < slope.allDetailSlopes1.Length; i++)
        {
            SlopeGenerater subSlope = slope.allDetailSlopes1[i];
            subSlope.gameObject.SetActive(true);
            subSlope.transform.localPosition = new Vector3(prevDistance, 5, 0) + detailMapRefPt;

            prevDistance += subSlope.route.totalDistance;
        }
    }
	
    void FixedUpdate()
    {
        int idx = (int)manager.GetFocusPlayer().CurrentDistance;
        int routeId = manager.GetFocusPlayer().Tracker.route.id;

        float pdis;
        if (currentRoutePrevDict.TryGetValue(routeId, out pdis))
        {
            idx += (int)pdis;

            // Past the midpoint the camera shifts to the negative side by idx minus the full
            // length: with a 10000 total, idx 6000 gives -4000.
            if (idx > halfDistance)
                cameraT.localPosition = origCameraT + new Vector3(idx - halfDistance * 2, 0);
            else
                cameraT.localPosition = origCameraT + new Vector3(idx, 0);
        }
        else
        {
            // This runs on every step while the id stays missing, such as when no predefined route
            // matches and CreateBigMesh returns early.
            int pid = manager.GetFocusPlayer().Tracker.route.id;
            DisableAllIndiSlopes();
            CreateBigMesh(pid);
            CreateDetailMesh(pid);
        }
    }

    /// <summary>
    /// Instantiates the main or regular marker prefab, parents it here keeping its local transform,
    /// and links the marker, the bike and this controller to each other.
    /// </summary>
    public void CreatePlayerSpot(MBike bike, bool mainPlayer = false)
    {
        PointerAdjustScript pas;

        if (mainPlayer)
            pas = Instantiate(pasPrefabMain);
        else
            pas = Instantiate(pasPrefab);

        pas.transform.SetParent(this.transform, false);
        pas.bike = bike;
        pas.parentCtrl = this;

        bike.slopeChartPointer = pas.gameObject;
    }
}
