// Stand-in for the EasyRoads3D v3 asset (namespace EasyRoads3Dv3: ERRoadNetwork, ERRoad, ERModularRoad) as
// CatmullRomSpline.cs and ShowRoadInfo.cs use it. Plain stand-in: no road mesh is built. A road made by
// CreateRoad is a GameObject with an ERModularRoad; its markers are its spline points (the centre line),
// and the right side is the centre line moved half the road width to the right in the ground plane.
using System.Collections.Generic;
using UnityEngine;

namespace EasyRoads3Dv3
{
    public class ERModularRoad : MonoBehaviour
    {
        public List<Vector3> soSplinePoints = new List<Vector3>();
    }

    public class ERRoad
    {
        private const float HalfWidth = 3f;
        private readonly ERModularRoad road;

        internal ERRoad(ERModularRoad road)
        {
            this.road = road;
        }

        public void AddMarker(Vector3 position)
        {
            road.soSplinePoints.Add(position);
        }

        public Vector3[] GetSplinePointsCenter()
        {
            return road.soSplinePoints.ToArray();
        }

        public Vector3[] GetSplinePointsRightSide()
        {
            List<Vector3> c = road.soSplinePoints;
            Vector3[] right = new Vector3[c.Count];
            for (int i = 0; i < c.Count; i++)
            {
                Vector3 dir = c.Count < 2 ? Vector3.forward : (i + 1 < c.Count ? c[i + 1] - c[i] : c[i] - c[i - 1]);
                Vector3 side = new Vector3(dir.z, 0f, -dir.x).normalized;
                right[i] = c[i] + side * HalfWidth;
            }
            return right;
        }
    }

    public class ERRoadNetwork
    {
        public ERRoad CreateRoad(string name)
        {
            GameObject go = new GameObject(name);
            return new ERRoad(go.AddComponent<ERModularRoad>());
        }
    }
}
