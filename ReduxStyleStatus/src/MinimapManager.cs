/*
 * Spawns flat minimap markers for player transforms and builds a road-strip mesh from the spline's
 * curves. CreateMesh samples each curve eight times and offsets each sample sideways by
 * halfRoadWidth into a left and a right vertex, both raised 95 units. It joins consecutive pairs
 * into quads and adds one closing sample at the end of the last curve. Markers are parented under
 * this object, and MinimapPoint raises them 100 units, so they sit five units above the road.
 */
using UnityEngine;

public class MinimapManager : MonoBehaviour
{
    public MinimapPoint primaryPointPrefab; //主角point prefab

    public MinimapPoint otherPointPrefab;  //其他玩家prefab

    public CatmullRomSpline route;

    /// <summary>
    /// The prefab choice is the only difference between primary and other markers.
    /// </summary>
    public void CreatePoint(Transform target, bool isPrimary = false)
    {
        MinimapPoint point;
        if (isPrimary)
        {
            point = GameObject.Instantiate(primaryPointPrefab);
        }
        else
        {
            point = GameObject.Instantiate(otherPointPrefab);
        }
        point.target = target;
        point.transform.SetParent(transform, false);



    }

    public void CreateMesh(float halfRoadWidth)
    {
        int roadSep = 8;

        // Eight samples per curve plus one end sample, with two vertices each; two curves give 34
        // vertices.
        Vector3[] vertices = new Vector3[route.CurveCount * roadSep * 2 + 2];

        Vector2[] uvs = new Vector2[route.CurveCount * roadSep * 2 + 2];

        // This equals CurveCount*8 quads of six indices: one quad for each sample after the first,
        // plus the closing quad. Two curves give 96 indices.
        int[] triangles = new int[(route.CurveCount * roadSep - 1) * 6 + 6];


        for (int i = 0; i < route.CurveCount; i++)
        {
            for (int j = 0; j < roadSep; j++)
            {
                Vector3 wayPoint = route.GetCurvePoint(i, (float)j / (float)roadSep);
                Vector3 dirPoint = route.GetCurveDirection(i, (float)j / (float)roadSep);

                // This is the horizontal perpendicular of the travel direction; a vertical
                // direction makes it zero, and both edges then collapse onto the centre point.
                Vector3 upDir = Vector3.Cross(dirPoint, Vector3.up).normalized;



                Vector3 leftPoint = wayPoint + upDir * halfRoadWidth + new Vector3(0, 95, 0); ;
                Vector3 RightPoint = wayPoint - upDir * halfRoadWidth + new Vector3(0, 95, 0); ;

                vertices[(i * roadSep + j) * 2] = leftPoint;
                vertices[(i * roadSep + j) * 2 + 1] = RightPoint;

                uvs[(i * roadSep + j) * 2] = new Vector2(0.5f, 0.5f);
                uvs[(i * roadSep + j) * 2 + 1] = new Vector2(0.5f, 0.5f);


                // For sample k = i*8+j, from the second sample on, this quad joins pair k-1 (2k-2,
                // 2k-1) to pair k (2k, 2k+1); for example, k=1 uses 1,2,0 and 2,3,1.
                if ((i != 0) || (j != 0))
                {
                    triangles[(i * roadSep + j - 1) * 6] = (i * roadSep + j) * 2 - 1;
                    triangles[(i * roadSep + j - 1) * 6 + 1] = (i * roadSep + j) * 2;
                    triangles[(i * roadSep + j - 1) * 6 + 2] = (i * roadSep + j) * 2 - 2;
                    triangles[(i * roadSep + j - 1) * 6 + 3] = (i * roadSep + j) * 2;
                    triangles[(i * roadSep + j - 1) * 6 + 4] = (i * roadSep + j) * 2 + 1;
                    triangles[(i * roadSep + j - 1) * 6 + 5] = (i * roadSep + j) * 2 - 1;
                }

                // After the last regular sample, the curve end at t=1 is added as an extra pair
                // and joined by the final quad.
                if ((i == route.CurveCount - 1) && (j == roadSep - 1))
                {
                    Vector3 wayPoint2 = route.GetCurvePoint(i, 1);
                    Vector3 dirPoint2 = route.GetCurveDirection(i, 1);

                    Vector3 upDir2 = Vector3.Cross(dirPoint2, Vector3.up).normalized;



                    Vector3 leftPoint2 = wayPoint2 + upDir2 * halfRoadWidth + new Vector3(0, 95, 0); ;
                    Vector3 RightPoint2 = wayPoint2 - upDir2 * halfRoadWidth + new Vector3(0, 95, 0); ;

                    vertices[(i * roadSep + j + 1) * 2] = leftPoint2;
                    vertices[(i * roadSep + j + 1) * 2 + 1] = RightPoint2;

                    uvs[(i * roadSep + j + 1) * 2] = new Vector2(0.5f, 0.5f);
                    uvs[(i * roadSep + j + 1) * 2 + 1] = new Vector2(0.5f, 0.5f);
                    triangles[(i * roadSep + j) * 6] = (i * roadSep + j + 1) * 2 - 1;
                    triangles[(i * roadSep + j) * 6 + 1] = (i * roadSep + j + 1) * 2;
                    triangles[(i * roadSep + j) * 6 + 2] = (i * roadSep + j + 1) * 2 - 2;
                    triangles[(i * roadSep + j) * 6 + 3] = (i * roadSep + j + 1) * 2;
                    triangles[(i * roadSep + j) * 6 + 4] = (i * roadSep + j + 1) * 2 + 1;
                    triangles[(i * roadSep + j) * 6 + 5] = (i * roadSep + j + 1) * 2 - 1;
                }
            }

        }

        MeshFilter mf = GetComponent<MeshFilter>();
        if (!mf)
        {
            mf = gameObject.AddComponent<MeshFilter>();
        }
        Mesh m = new Mesh();

        m.vertices = vertices;

        m.triangles = triangles;
        mf.mesh = m;

    }



}
