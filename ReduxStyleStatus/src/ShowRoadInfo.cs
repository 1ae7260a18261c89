/*
 * Places empty marker GameObjects, as children of this object, at every mod-th spline point of the
 * attached ERModularRoad, and can remove all children again. Both are public methods with no
 * caller in this class.
 */
using System.Collections.Generic;
using EasyRoads3Dv3;
using UnityEngine;

public class ShowRoadInfo : MonoBehaviour
{
    ERModularRoad road;
    List<Vector3> detailVecs;
    [Header("密度")]
    public int mod = 3;
    public void CreateGo() {
        if (!road) {
            road = this.GetComponent<ERModularRoad>();
        }
        this.detailVecs = road.soSplinePoints;
        var count = this.detailVecs.Count;
        for (var i = 0; i < count; i++) {
            // With mod 3 and 10 points, markers go at indices 0, 3, 6 and 9. A mod of 0 throws
            // DivideByZeroException.
            if (i % mod == 0) {
                var go = new GameObject(gameObject.name + i);
                go.transform.SetParent(this.gameObject.transform);
                go.transform.position = this.detailVecs[i];
            }
        }
    }
    public void DestoryGo() {
        // DestroyImmediate removes the child at once, so childCount drops on each pass. Every
        // child is deleted, not only markers.
        while (this.gameObject.transform.childCount>0) {
            DestroyImmediate(this.gameObject.transform.GetChild(0).gameObject);
        }
    }
}
