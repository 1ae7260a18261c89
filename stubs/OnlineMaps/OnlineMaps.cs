// Stand-in for the Online Maps asset (global namespace: OnlineMaps, OnlineMapsControlBase3D,
// OnlineMapsMarker3D, OnlineMapsDrawingLine) as RealMapCtrl.cs and RealMapMan.cs use it. Plain stand-in:
// no tiles are fetched or drawn; the map keeps its centre, zoom and drawing elements, the control keeps
// its 3D markers, and a marker keeps its coordinates (position: x = longitude, y = latitude).
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class OnlineMapsDrawingLine
{
    private readonly IEnumerable points;
    private readonly Color color;
    private readonly float width;

    public OnlineMapsDrawingLine(IEnumerable points, Color color, float width)
    {
        this.points = points;
        this.color = color;
        this.width = width;
    }
}

public class OnlineMapsMarker3D
{
    private readonly GameObject instance;
    private double longitude;
    private double latitude;

    public float scale = 1f;
    public string label;

    public OnlineMapsMarker3D(GameObject instance)
    {
        this.instance = instance;
    }

    public Transform transform { get { return instance != null ? instance.transform : null; } }

    public Vector2 position { get { return new Vector2((float)longitude, (float)latitude); } }

    public void SetPosition(double lng, double lat)
    {
        longitude = lng;
        latitude = lat;
    }
}

public class OnlineMaps : MonoBehaviour
{
    private readonly List<OnlineMapsDrawingLine> drawingElements = new List<OnlineMapsDrawingLine>();
    private double longitude;
    private double latitude;
    private int zoom = 1;

    public bool allowRedraw;

    public void SetPosition(double lng, double lat)
    {
        longitude = lng;
        latitude = lat;
    }

    public void SetPositionAndZoom(double lng, double lat, int zoom)
    {
        SetPosition(lng, lat);
        this.zoom = zoom;
    }

    public void AddDrawingElement(OnlineMapsDrawingLine element)
    {
        drawingElements.Add(element);
    }
}

// The 3D control of the map; its instance sits on the map's object (made there on first use when the
// scene has none).
public class OnlineMapsControlBase3D : MonoBehaviour
{
    private static OnlineMapsControlBase3D current;
    private readonly List<OnlineMapsMarker3D> markers3D = new List<OnlineMapsMarker3D>();

    public static OnlineMapsControlBase3D instance
    {
        get
        {
            if (current == null)
            {
                OnlineMaps map = FindObjectOfType<OnlineMaps>();
                if (map != null)
                {
                    current = map.GetComponent<OnlineMapsControlBase3D>();
                    if (current == null) current = map.gameObject.AddComponent<OnlineMapsControlBase3D>();
                }
            }
            return current;
        }
    }

    private void Awake()
    {
        current = this;
    }

    public OnlineMapsMarker3D AddMarker3D(OnlineMapsMarker3D marker)
    {
        markers3D.Add(marker);
        return marker;
    }
}
