/*
 * Moves one bike's markers along the slope-chart meshes laid out by a DetailSlope. A coroutine
 * checks the bike's route once a second. On a route change it fetches both meshes and their skip
 * values from the parent's dictionaries, or it hides the markers if the route is not charted. It
 * then reads a top-edge vertex at the bike's distance and places two detail pointers and one
 * big-map pointer there, choosing materials by the bike's role and direction.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class PointerAdjustScript : MonoBehaviour {

    public DetailSlope parentCtrl;

    public MBike bike;
    public float pointerAddValue;

    public Transform pointer0;
    public Transform pointer1;

    MeshRenderer point0R;
    MeshRenderer point1R;
    MeshRenderer pointDetailR;

    public Mesh detailMesh;
    public Transform localTransOfDetaiMesh;

    public Mesh bigMesh;
    public Transform localTransOfBigMesh;

    public Transform pointerBig;
    public float pointerAddValueBig;

    [SerializeField]
    int skip;
    [SerializeField]
    int detailSkip;
    public float zValue = 0;

    /// <summary>
    /// The value -1 means no direction material has been applied yet, so the first pass always sets
    /// one.
    /// </summary>
    private int direction = -1; // 0 minus, 1 add

	public Material[] matForPt;
	public Material[] matForDetail;

    /// <summary>
    /// Caches vertex arrays by mesh instance id, shared across all markers, since Mesh.vertices
    /// returns a fresh copy on each read.
    /// </summary>
    public static Dictionary<int, Vector3[]> vec_dict = new Dictionary<int, Vector3[]>();

    public static Vector3[] getMeshVertices(Mesh mesh)
    {
        int instanceId = mesh.GetInstanceID();
        if (vec_dict.ContainsKey(instanceId))
        {
            return vec_dict[instanceId];
        }
        else
        {
            Vector3[] vertices = mesh.vertices;
            vec_dict[instanceId] = vertices;
            return vertices;
        }
    }

    void Start()
    {
        point0R = pointer0.GetComponent<MeshRenderer>();
        point1R = pointer1.GetComponent<MeshRenderer>();

        pointDetailR = pointerBig.GetComponent<MeshRenderer>();

        StartCoroutine("UpdatePosition");
    }

    private int currentRouteId = -1;

    IEnumerator UpdatePosition()
    {
        WaitForSeconds s = new WaitForSeconds(1f);
        // This is an offset into matForPt: 0 for the local player, 2 for the leader in leading
        // mode, and 4 for others. Adding 1 picks the other-direction variant, which is why the
        // material block runs only with exactly six materials.
        int size_base = 0;
        if (bike.bikeID == BikeManager.manager.GetPlayer().bikeID)
        {
            size_base = 0;
            pointDetailR.material = matForDetail[0];
        }
        else if (bike.bikeID == GameController.manager.leaderUserId && GameController.manager.isInLeadingMode)
        {
            size_base = 2;
            zValue += 1;
            pointDetailR.material = matForDetail[1];
        }
        else
        {
            size_base = 4;
            pointDetailR.material = matForDetail[2];
        }
        float preDis = 0;

        while (true)
        {
            int idx = (int)bike.CurrentDistance;
            int rId = bike.Tracker.route.id;

            if (rId != currentRouteId)
            {
                currentRouteId = rId;
                if (!parentCtrl.currentRoutePrevDict.TryGetValue(rId, out preDis))
                {
                    // The value -1 marks an uncharted route. The check below hides the markers and
                    // resets currentRouteId so the lookup repeats next second.
                    preDis = -1;
                }
                else
                {
                    MeshFilter mf = parentCtrl.allDetailMeshes[rId];
                    detailMesh = mf.sharedMesh;
                    localTransOfDetaiMesh = mf.transform;

                    MeshFilter mf2 = parentCtrl.allBigMeshes[rId];
                    bigMesh = mf2.sharedMesh;
                    localTransOfBigMesh = mf2.transform;

                    detailSkip = mf.GetComponent<SlopeGenerater>().skip;
                    skip = mf2.GetComponent<SlopeGenerater>().skip;
                }
            }
            if (preDis < -0.1f)
            {
                pointer0.gameObject.SetActive(false);
                pointer1.gameObject.SetActive(false);
                pointerBig.gameObject.SetActive(false);
                currentRouteId = -1;
                yield return s;
                continue;
            }

            if (!pointer0.gameObject.activeSelf)
            {
                pointer0.gameObject.SetActive(true);
                pointer1.gameObject.SetActive(true);
                pointerBig.gameObject.SetActive(true);
            }

            Vector3[] vertices = getMeshVertices(detailMesh);

            // Vertices come in bottom/top pairs, one pair for every detailSkip units, and the odd
            // index is the top edge. At distance 250 with detailSkip 10 this reads vertex 51.
            Vector3 v = vertices[(idx/detailSkip)*2+1];
            v.z += pointerAddValue;

            pointer0.localPosition = v + parentCtrl.detailMapRefPt + new Vector3(localTransOfDetaiMesh.localPosition.x, zValue, 0);
            // Uses the same vertex against the second reference point, so a marker also appears on
            // the second detail row.
            pointer1.localPosition = v + parentCtrl.detailMapRefPt2 + new Vector3(localTransOfDetaiMesh.localPosition.x, zValue, 0);


            if (matForPt.Length == 6)
            {
                if (bike.Direction)
                {
                    if (direction != 0)
                    {
                        direction = 0;
                        point0R.material = matForPt[size_base];
                        point1R.material = matForPt[size_base];
                    }
                }
                else
                {
                    if (direction != 1)
                    {
                        direction = 1;
                        point0R.material = matForPt[1 + size_base];
                        point1R.material = matForPt[1 + size_base];
                    }
                }
            }

            Vector3[] vertices2 = getMeshVertices(bigMesh);

            v = vertices2[(idx / skip) * 2 + 1];
            v.z += pointerAddValueBig;

            // The big mesh x is divided by scaleFac to match the 1/scaleFac x scale that
            // DetailSlope gives big-map segments.
            pointerBig.localPosition = localTransOfBigMesh.localPosition + new Vector3(v.x / parentCtrl.scaleFac, v.y, v.z) + parentCtrl.bigMapRefPt + new Vector3(0, zValue, 0);

            yield return s;
        }
    }
}
