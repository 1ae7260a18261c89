/*
 * Scrolls the cloud texture offset each frame by wind speed and direction, wraps every component
 * into [0,1), and turns the sky's billboard transform with the vertical shear. Start needs a
 * TOD_Sky on the same object.
 */
using UnityEngine;

// Animates the sky.
public class TOD_Animation : MonoBehaviour
{
    [Tooltip("Speed of the wind that is acting on the clouds.")]
    public float WindSpeed = 1.0f;

    [Tooltip("Wind direction in degrees.")]
    public float WindDegrees = 0.0f;

    public Vector3 CloudUV { get; set; } // Cloud animation texture offset.

    private TOD_Sky sky;

    public Vector3 OffsetUV
    {
        get
        {
            Vector3 offset = transform.position * 0.0001f;
            Quaternion rotation = Quaternion.Euler(0, -transform.rotation.eulerAngles.y, 0);
            return rotation * offset;
        }
    }

    protected void Start()
    {
        sky = GetComponent<TOD_Sky>();
        CloudUV = new Vector3(Random.value, Random.value, Random.value);
    }

    protected void Update()
    {
        // Degrees map to an XZ direction: 0 gives (0,1) along Z, and 90 gives (1,0) along X.
        float WindX = Mathf.Sin(Mathf.Deg2Rad * WindDegrees);
        float WindZ = Mathf.Cos(Mathf.Deg2Rad * WindDegrees);
        // The 0.001 scale means that at WindSpeed 1 the offset moves 0.001 per second.
        float TimeDelta = 0.001f * Time.deltaTime;
        float Delta = WindSpeed * TimeDelta;

        float UVx = CloudUV.x;
        float UVy = CloudUV.y;
        float UVz = CloudUV.z;

        // Shear grows by 0.0001 per second whatever the wind, so one full billboard turn takes
        // 10000 seconds.
        UVy += TimeDelta * 0.1f; // Up-down shear.
        UVx -= Delta * WindX;
        UVz -= Delta * WindZ;

        // Subtracting the floor wraps the value, so -0.25 becomes 0.75.
        UVx -= Mathf.Floor(UVx);
        UVy -= Mathf.Floor(UVy);
        UVz -= Mathf.Floor(UVz);

        CloudUV = new Vector3(UVx, UVy, UVz);

        sky.Components.BillboardTransform.localRotation = Quaternion.Euler(0, UVy * 360, 0); // Small solution for synchronizing sun and moon with shear.
    }
}
