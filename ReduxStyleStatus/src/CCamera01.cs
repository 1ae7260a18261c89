/*
 * Keeps the camera on the target bike's route spline, backDistance behind the bike's current
 * distance, shifted sideways by offset and raised by height, looking at a point offset_bike_pivot
 * along the bike's up axis; SetTarget must supply a bike first.
 */
using UnityEngine;

public class CCamera01 : MonoBehaviour
{
    public MBike target;
    public float backDistance;
    public float height;
    public float offset;
    public float offset_bike_pivot;

    public void SetTarget(MBike bike)
    {
        target = bike;
    }
    // Update is called once per frame
    void LateUpdate()
    {
        // A negative dist results when the bike is closer to the route start than backDistance;
        // the spline call receives it unchanged.
        CatmullRomSpline spline = target.Tracker.route;
        float dist = target.Tracker.currentDistance - backDistance;

        transform.position = spline.GetPointAtDistance(dist,offset, target.Tracker) + new Vector3(0, height, 0);
        transform.LookAt(target.transform.position + target.transform.up * offset_bike_pivot);
    }
}
