using UnityEngine;

// Billboard component for sun and moon.
public class TOD_Billboard : MonoBehaviour
{
    // Billboarded sprite distance from the camera.
    public float Distance = 1.0f;

    // Billboarded sprite scale.
    public float Size = 1.0f;

    // Billboarded sprite horizontal orbit azimuth angle.
    public float Azimuth;

    // Billboarded sprite horizontal orbit altitude angle.
    public float Altitude;

    /// <summary>
    /// Checks this object first, then each ancestor in turn. Returns null when none has a T, and
    /// destroyed components count as missing.
    /// </summary>
    T GetComponentInParents<T>() where T : Component
    {
        Transform parent = transform;
        T component = parent.GetComponent<T>();
        while (component == null && parent.parent != null)
        {
            parent = parent.parent;
            component = parent.GetComponent<T>();
        }

        return component;
    }
}
