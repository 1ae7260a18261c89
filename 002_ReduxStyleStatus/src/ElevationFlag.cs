using UnityEngine;

/// <summary>
/// A rival's flag on the elevation map. Each frame it asks the map to place it at the rival's
/// route position; Rot points it at the edge when the rival is off the view (1 right, -1 left,
/// 0 upright). Animate makes it pop in.
/// </summary>
public class ElevationFlag : MonoBehaviour
{
    public RectTransform rect;
    public float popSeconds = 0.3f;

    private MBike bike;
    private ElevationMap map;
    private float popTimer = -1f;

    public void Init(MBike bike, ElevationMap map)
    {
        this.bike = bike;
        this.map = map;
        if (rect == null)
            rect = GetComponent<RectTransform>();
    }

    public void Animate()
    {
        popTimer = 0f;
        transform.localScale = Vector3.zero;
    }

    public void Rot(int side)
    {
        transform.localEulerAngles = new Vector3(0, 0, -90f * side);
    }

    void Update()
    {
        if (popTimer >= 0f)
        {
            popTimer += Time.deltaTime;
            float k = Mathf.Clamp01(popTimer / popSeconds);
            transform.localScale = Vector3.one * k;
            if (k >= 1f)
                popTimer = -1f;
        }
        if (bike == null || map == null || bike.Tracker == null || bike.Tracker.route == null)
            return;
        map.SetPos(this, bike.Tracker.route.id, bike.Direction, bike.CurrentDistance);
    }
}
