// Stand-in for the Graph Maker asset (WMG_* types, global namespace): the axis graph, its axes, series,
// legend, tooltip and nodes as the game's chart scripts set them. Plain stand-in: it keeps every value
// the game sets and draws nothing. A series' points are child objects (one WMG_Node each) placed at
// their values; GetNodeValueAndDiff gives a node's (x, y, slope from the previous point).
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Holds the chart settings the game assigns as plain fields. WMG_Series.getPoints adds or destroys
/// child point objects until their count matches pointValues, then moves each to its value.
/// GetNodeValueAndDiff looks a node up by its place in that list, so a node gives Vector3.zero
/// until getPoints has made it.
/// </summary>
public class WMG_List<T> : List<T>
{
    public void SetList(IEnumerable<T> list)
    {
        Clear();
        if (list != null) AddRange(list);
    }
}

public class WMG_Node : MonoBehaviour
{
}

public class WMG_Legend
{
    public bool hideLegend;
}

public class WMG_Axis
{
    public enum labelTypes
    {
        ticks,
        groups
    }

    public float AxisMinValue;
    public float AxisMaxValue;
    public int AxisNumTicks = 5;
    public labelTypes LabelType;
    public bool SetLabelsUsingMaxMin;
    public bool hideLabels;
    public bool hideTicks;
    public bool hideGrid;
    public bool MaxAutoGrow;
    public bool MinAutoGrow;
    public float AxisLabelSpaceOffset;
    public WMG_List<string> axisLabels = new WMG_List<string>();
}

public class WMG_Graph_Tooltip : MonoBehaviour
{
    public delegate string TooltipLabeler(WMG_Series aSeries, WMG_Node aNode);

    public TooltipLabeler tooltipLabeler;
    public RectTransform theFocusLine;
}

public class WMG_Series : MonoBehaviour
{
    public enum areaShadingTypes
    {
        None,
        Gradient
    }

    public WMG_List<Vector2> pointValues = new WMG_List<Vector2>();
    public WMG_List<Color> pointColors = new WMG_List<Color>();
    public Color pointColor = Color.white;
    public Color lineColor = Color.white;
    public float lineScale = 1f;
    public float pointWidthHeight = 5f;
    public areaShadingTypes areaShadingType;
    public float areaShadingAxisValue;
    public Color areaShadingColor = Color.white;
    public bool areaShadingUsesComputeShader;

    private readonly List<GameObject> points = new List<GameObject>();

    // One object per point value, at that value.
    public List<GameObject> getPoints()
    {
        points.RemoveAll(p => p == null);
        while (points.Count < pointValues.Count)
        {
            GameObject p = new GameObject("WMG_Point");
            p.AddComponent<WMG_Node>();
            p.transform.SetParent(transform, false);
            points.Add(p);
        }
        while (points.Count > pointValues.Count)
        {
            Destroy(points[points.Count - 1]);
            points.RemoveAt(points.Count - 1);
        }
        for (int i = 0; i < points.Count; i++)
        {
            points[i].transform.localPosition = new Vector3(pointValues[i].x, pointValues[i].y, 0f);
        }
        return points;
    }

    public Vector3 GetNodeValueAndDiff(WMG_Node aNode)
    {
        int i = aNode == null ? -1 : points.IndexOf(aNode.gameObject);
        if (i < 0 || i >= pointValues.Count) return Vector3.zero;
        Vector2 v = pointValues[i];
        float slope = 0f;
        if (i > 0)
        {
            Vector2 prev = pointValues[i - 1];
            float dx = v.x - prev.x;
            if (dx != 0f) slope = (v.y - prev.y) / dx;
        }
        return new Vector3(v.x, v.y, slope);
    }
}

public class WMG_Axis_Graph : MonoBehaviour
{
    public WMG_Axis xAxis = new WMG_Axis();
    public WMG_Axis yAxis = new WMG_Axis();
    public WMG_Legend legend = new WMG_Legend();
    public WMG_List<string> groups = new WMG_List<string>();
    public WMG_Graph_Tooltip theTooltip;
    public bool tooltipDisplaySeriesName = true;
    public bool autoAnimationsEnabled = true;
    public bool autoPaddingEnabled = true;
    public Vector2 paddingLeftRight;
    public Vector2 paddingTopBottom;
    public int axisWidth = 2;

    private readonly List<WMG_Series> series = new List<WMG_Series>();

    private void Awake()
    {
        if (theTooltip == null) theTooltip = gameObject.AddComponent<WMG_Graph_Tooltip>();
    }

    public WMG_Series addSeries()
    {
        GameObject go = new GameObject("Series" + (series.Count + 1));
        go.transform.SetParent(transform, false);
        WMG_Series s = go.AddComponent<WMG_Series>();
        series.Add(s);
        return s;
    }

    // Makes the graph fill its parent: the graph's rect takes the parent's full area.
    public void stretchToParent(GameObject go)
    {
        RectTransform rt = go.GetComponent<RectTransform>();
        if (rt == null) return;
        rt.anchorMin = Vector2.zero;
        rt.anchorMax = Vector2.one;
        rt.offsetMin = Vector2.zero;
        rt.offsetMax = Vector2.zero;
    }

    public void Refresh()
    {
    }
}
