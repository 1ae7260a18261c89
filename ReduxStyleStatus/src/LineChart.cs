/*
 * Draws a line series into a UILineTextureRenderer sized to this RectTransform and relabels the X
 * and Y axis children. It clears this object's own children first. Points are scaled against maxX
 * and a rounded-up maxY, so the line's top meets the top Y label.
 */
using UnityEngine;
using UnityEngine.UI.Extensions;
using System.Collections.Generic;
using UnityEngine.UI;

public class LineChart : MonoBehaviour
{
    private UILineTextureRenderer line;

    public Transform XAxis;
    public Transform YAxis;
    // Use this for initialization
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {

    }

    public void SetLine(List<float> ys, List<float> xs, float maxY, float maxX, float yAxisMulti = 1)
    {
        foreach (Transform child in this.transform)
        {
            GameObject.Destroy(child.gameObject);
        }
        line = GetComponent<UILineTextureRenderer>();
        var height = GetComponent<RectTransform>().rect.height;
        var width = GetComponent<RectTransform>().rect.width;

        var xPart = maxX / 10f;
        var dmX = xPart;
        foreach (Transform child in XAxis)
        {
            Text xAxisText = child.GetComponent<Text>();
            // Labels are maxX in equal tenths, divided by 1000 and cut to four characters. For
            // example, maxX 25000 gives 2.50, 5.00, 7.50, then 10.0.
            string xAxisStr = (dmX / 1000f).ToString("0.00");
            if (xAxisStr.Length > 4)
            {
                xAxisStr = xAxisStr.Substring(0, 4);
            }
            xAxisText.text = xAxisStr;
            dmX += xPart;
        }

        int realMaxY = (int)(maxY * yAxisMulti);
        // Y labels count down from six steps. maxY 250 gives step 51 and labels 306, 255, 204 and
        // so on, and maxY becomes 306 for scaling.
        int yPart = realMaxY / 5 + 1;
        int realY = yPart * 6;
        foreach (Transform child in YAxis)
        {
            Text yAxisText = child.GetComponent<Text>();
            yAxisText.text = realY.ToString("0");
            realY -= yPart;
        }

        maxY = yPart * 6 / yAxisMulti;

        int length = xs.Count;
        float pace = 1f;
        // Above 1000 samples, every pace-th entry is taken and the index is clamped, capping the
        // line at 1000 points. ys needs at least as many entries as xs.
        if (length > 1000)
        {
            length = 1000;
            pace = xs.Count / 1000f;
        }
        Vector2[] points = new Vector2[length];
        for (int i = 0; i < length; ++i)
        {
            var realIndex = (int)(i * pace);
            if (realIndex > xs.Count - 1)
            {
                realIndex = xs.Count - 1;
            }
            var y = 0f;
            if (maxY > 0)
            {
                y = ys[realIndex] / maxY * height;
            }
            var x = 0f;
            if (maxX > 0)
            {
                x = (xs[realIndex] / maxX) * width;
            }
            points[i] = new Vector2(x, y);
        }
        line.Points = points;
    }
}
