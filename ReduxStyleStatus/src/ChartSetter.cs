/*
 * Feeds data to a graph: either a histogram of values, or a workout's target profile beside the
 * recorded values. The setter methods build point lists and set the axis ranges at once, but they
 * only raise a flag. Update copies the lists into the series on the next frame. Once a histogram
 * list has been set, it takes priority over the two workout lists in Update.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;


public class ChartSetter : MonoBehaviour {
    public WMG_Axis_Graph graph;
    public WMG_Series series;
    public WMG_Series series2;

    bool shouldChange = false;
    List<Vector2> result;

    List<Vector2> targetResult;
    List<Vector2> realResult;

    // Use this for initialization
    void Start () {
        


	}
	
	// Update is called once per frame
	void Update () {
        if(shouldChange) {
            if(result != null) {
                series.pointValues.SetList(result);
                shouldChange = false;
            } else {
                series.pointValues.SetList(targetResult);
                series2.pointValues.SetList(realResult);
                shouldChange = false;
            }
        }
    
	}

    /// <summary>
    /// Counts values by truncating each one to an int and skipping results of zero or less. For
    /// example, 1.7, 1.2, 3.9 and 0.5 give {1: 2, 3: 1}.
    /// </summary>
    public void SetData3(List<float> data) {
        Dictionary<int, int> map = new Dictionary<int, int>();
        foreach(var each in data) 
        {
            int k = (int)each;
            if(k > 0)
            {
                if(map.ContainsKey(k)) 
                {
                    map[k]++;
                } else 
                {
                    map[k] = 1;
                }
            }
        }

        SetData(map);
     }

    public void SetData(Dictionary <int, int> map) 
    {
        // The y range starts at 10, so small counts still get an axis of at least 12 after the 20%
        // headroom.
        int max = 10;
        int maxX = 0;
        result = new List<Vector2>();
        foreach(var key in map.Keys) {
            result.Add(new Vector2(key, map[key]));
            if(key > maxX)
            {
                maxX = key;
            }
            if(map[key] > max) {
                max = map[key];
            }
        }

        shouldChange = true;

        // x runs from 0 to the largest key. An empty map leaves the x maximum at 0 and the point
        // list empty.
        graph.xAxis.AxisMinValue = 0;
        graph.xAxis.AxisMaxValue = maxX;
        graph.yAxis.AxisMinValue = 0;
        graph.yAxis.AxisMaxValue = max * 1.2f;

    }

    public void SetData2(List<float> value, Workout w, List<float> timestamp, int type, float ftpMulti = 1) {
        float max = 10;

        targetResult = new List<Vector2>();
        realResult = new List<Vector2>();
        float lastG = -1;
        float targetMul = 0;
        for(int i = 0; i < w.stepList.Count; i ++) 
        {
            WorkoutStep ws = w.stepList[i];
            float target = 0;
            if(type == 4) 
            {
                if(w.isFTP) 
                {
                    target = (ws.targetPowerLow + ws.targetPowerHigh) / 2 * ftpMulti;
                } else 
                {
                    target = (ws.targetPowerLow + ws.targetPowerHigh) / 2;
                }
                
            } else 
            {
                target = (ws.targetCadenceLow + ws.targetCadenceHigh) / 2;
            }

            if(target < 0) {
                target = 0;
            }
            lastG += 1;
            targetResult.Add(new Vector2(lastG, target));
            
            targetMul += ws.duration;
            lastG = targetMul + 1;
            targetResult.Add(new Vector2(targetMul, target));
            if(target > max) {
                max = target;
            }
        }

        //real v
        for(int i = 0; i < timestamp.Count; i += 5) 
        {
            // Only every fifth recorded sample is plotted. value must have at least as many
            // entries as timestamp.
            realResult.Add(new Vector2(timestamp[i], value[i]));

            if(value[i] > max)
            {
                max = value[i];
            }
        }


        shouldChange = true;

        graph.xAxis.AxisMinValue = 0;
        // The x axis ends at the last timestamp rounded to the nearest whole number, so timestamp
        // must not be empty.
        graph.xAxis.AxisMaxValue = (int)(timestamp[timestamp.Count - 1] + 0.5f);
        graph.yAxis.AxisMinValue = 0;
        graph.yAxis.AxisMaxValue = max * 1.2f;

    }
}
