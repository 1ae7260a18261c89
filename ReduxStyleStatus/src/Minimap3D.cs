/*
 * Builds a scaled-down 3D minimap of a spline route and places markers on it. CreateMesh samples
 * the route in equal distance steps, passes the scaled points to the LineRenderer, and builds a
 * vertical strip mesh below them that is tinted by slope. CreatePoint spawns markers that follow
 * world transforms through GetPosition, which divides by scale and adds aboveLine; for example,
 * world (500, 20, 300) becomes (5, 2.3, 3).
 */
using UnityEngine;

public class Minimap3D : MonoBehaviour
{
    public CatmullRomSpline route;
    public LineRenderer line;


    public Minimap3DPoint prefab;

    public MiniMap3DCamera c;

    public Vector3 scale = new Vector3(100, 10, 100);

    public float aboveLine = 0.3f;

    public Minimap3DPoint CreatePoint(Transform t, bool isPrimary = true)
    {
        var pt = Instantiate(prefab);
        pt.Init(t, this);
        // Only a primary marker gets the camera, so only that marker moves the minimap camera each
        // frame.
        if (isPrimary)
        {
            pt.camera3d = c;
        }
        return pt;
    }


    public Vector3 GetPosition(Vector3 pos)
    {

        return new Vector3(pos.x / scale.x, pos.y / scale.y + aboveLine, pos.z / scale.z);
    }

    public void CreateMesh(int sep,bool loop = true)
    {
        Vector3[] vertices = new Vector3[(sep + 1) * 2];
        Vector2[] uvs = new Vector2[(sep + 1) * 2];
        int[] triangles = new int[sep * 6];

        Vector3[] vertices2 = new Vector3[sep+1];

        float totalLength = route.totalDistance;

        // This step length is passed unchanged to every call; only the shared tracker carries
        // state from one sample to the next.
        float currentDistance = totalLength /sep;

        CatumRomTracker tracker = new CatumRomTracker();
        for (int i = 0; i < sep + 1; i++)
        {
            Vector3 pos = route.GetPointByDistance(tracker, currentDistance, 0f);

            // When looping, the final sample repeats the first call with a fresh tracker, so the
            // strip ends where it began.
            if((i == sep)&&loop)
            {
                CatumRomTracker tracker2 = new CatumRomTracker();
               
                pos = route.GetPointByDistance(tracker2, currentDistance, 0f);

            }

            vertices[i * 2] = new Vector3(pos.x / scale.x, pos.y / scale.y, pos.z / scale.z);
            // Each sample adds a top vertex at the scaled height and a bottom vertex at y=0, which
            // forms a wall under the route.
            vertices[i * 2 + 1] = new Vector3(pos.x / scale.x, 0, pos.z / scale.z);

            vertices2[i] = new Vector3(pos.x / scale.x, pos.y / scale.y, pos.z / scale.z);

            // Slope is read at the integer part of the tracker's distance, divided by 10 and
            // clamped to 0..1 as U; for example, 4.5 gives 0.45 and 12 gives 1.
            float slope = route.slopes[(int)tracker.currentDistance] / 10.0f;

            slope = Mathf.Clamp01(slope);
            uvs[i * 2] = new Vector2(slope, 1);
            uvs[i * 2+1] = new Vector2(slope, 0);
            // The last sample has no next pair, so it adds no triangles; sep=4 gives 10 vertices
            // and 4 quads in 24 indices.
            if(i != sep)
            {
                triangles[i * 6] = i * 2;
                triangles[i * 6 + 1] = i * 2 + 2;
                triangles[i * 6 + 2] = i * 2 + 1;
                triangles[i * 6 + 3] = i * 2 + 1;
                triangles[i * 6 + 4] = i * 2 + 2;
                triangles[i * 6 + 5] = i * 2 + 3;
            }







        }
        line.SetVertexCount(vertices2.Length);
        line.SetPositions(vertices2);

        MeshFilter mf = GetComponent<MeshFilter>();
        if (!mf)
        {
            mf = gameObject.AddComponent<MeshFilter>();
        }
        Mesh m = new Mesh();

        m.vertices = vertices;

        m.triangles = triangles;
        m.uv = uvs;
        mf.mesh = m;

    }
}
