using UnityEngine;

/// <summary>
/// A rival's flag on the elevation map. Each frame it asks the map to place it at the rival's
/// route position; Rot points it at the edge when the rival is off the view (1 right, -1 left,
/// 0 upright). Animate would make it pop in; the art is blank, so it plays nothing.
/// </summary>
public class ElevationFlag : MonoBehaviour
{
    public RectTransform rect;

    private MBike bike;
    private ElevationMap map;

    public void Init(MBike bike, ElevationMap map)
    {
        this.bike = bike;
        this.map = map;
    }

    public void Animate()
    {
    }

    public void Rot(int side)
    {
        transform.localEulerAngles = new Vector3(0, 0, -90f * side);
    }

    void Update()
    {
        map.SetPos(this, bike.Tracker.route.id, bike.Direction, bike.CurrentDistance);
    }
}
