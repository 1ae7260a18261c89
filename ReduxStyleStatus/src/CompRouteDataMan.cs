/*
 * Holds the sampled route of the current ride: per sample it keeps elevation, distance, slope,
 * latitude and longitude. It also tracks the rider's progress along these samples and through the
 * leg's checkpoints. ParseData fills the parallel lists from a MessagePack payload. CheckOperation
 * then moves curPosIdx and curCheckPointIdx forward from the player's accumulated distance, and
 * Slope, Elevation and GetLocation read at curPosIdx. GetRouteSprite encodes the elevation and
 * slope profile into a texture one pixel high.
 */
using System;
using System.Collections.Generic;
using System.IO;
using LitJson;
using MessagePack;
using UnityEngine;
using Utils;

/// <summary>
/// One recorded checkpoint passage: the checkpoint index and the time passed to AddCheckPointData.
/// </summary>
public class CheckPointData{
    public int idx;
    public float time;
}

/// <summary>
/// 比赛数据表达
/// </summary>
public class CompRouteDataMan
{
    //检查点信息

    public int curCheckPointIdx = -1;
    /// <summary>
    /// Reset to -1 along with curCheckPointIdx by ParseData with reset set; nothing else in this
    /// class changes it.
    /// </summary>
    public int lastCheckPointIdx = -1;
    public List<CheckPointData> checkPointDatas = new List<CheckPointData>();


    /// <summary>
    /// Parallel lists: index i of each list refers to the same route sample. The stepping in
    /// CheckOperation and ReCalCurPosIdx relies on distances being in ascending order.
    /// </summary>
    List<float> distances = new List<float>();
    List<float> slopes = new List<float>();
    List<float> elevations = new List<float>();
    List<float> lats = new List<float>();
    List<float> lngs = new List<float>();

    public int curPosIdx = 0;


    /// <summary>
    /// Both properties throw if read before ParseData has filled the lists, because index 0 of an
    /// empty list does not exist.
    /// </summary>
    public float Slope { get { return slopes[curPosIdx]; } }
    public float Elevation { get { return elevations[curPosIdx]; } }
    /// <summary>
    /// A value of -1 means no checkpoint has been passed yet, and this returns 0. Otherwise it
    /// returns the offset of the last passed checkpoint of the leg that GameController currently
    /// holds.
    /// </summary>
    public float CurCheckPointDis { get {
            if (curCheckPointIdx == -1)
                return 0;
            return GameController.manager.compLegInfo.points[curCheckPointIdx].offSet;
        } }


    public void AddCheckPointData(int idx, float time)
    {
        CheckPointData checkPointData = new CheckPointData();
        checkPointData.time = time;
        checkPointData.idx = idx;
        checkPointDatas.Add(checkPointData);
    }


    /// <summary>
    /// Samples the elevations evenly into a texture at most 1000 pixels wide. With 2500 samples,
    /// pixel i reads sample (int)(2500 / 1000 * i), so pixel 3 reads sample 7.
    /// </summary>
    public Sprite GetRouteSprite(out float maxElevation, out float minElevation)
    {
        int length = elevations.Count;
        int maxLength = 1000;
        length = length > maxLength ? maxLength : length;
        Texture2D route = new Texture2D(length, 1, TextureFormat.ARGB32, false,true);

        int idx = elevations.Count;

        float maxEleva = -10000f;
        float minEleva = 10000f;

        float tempMaxElevation = -10000f;
        for (int i = 0; i < length; i++)
        {
            int posIdx = (int)(idx * 1f / length * i);
            posIdx = Mathf.Clamp(posIdx, 0, idx - 1);
            float eleva = elevations[posIdx];
            if (eleva > tempMaxElevation)
            {
                tempMaxElevation = eleva;
            }
        }
        // Scales elevations so that the highest sampled point becomes 1000. The max and min values
        // reported back are in these scaled units, not the raw values.
        float eva = 1000f / tempMaxElevation;
        for (int i = 0; i < length; i++)
        {
            int posIdx = (int)(idx * 1f / length * i);
            posIdx = Mathf.Clamp(posIdx, 0, idx - 1);
            float eleva = elevations[posIdx] * eva;
            
            float holdon = 1000;
            if (eleva > maxEleva)
            {
                maxEleva = eleva;
            }
            if (eleva < minEleva)
            {
                minEleva = eleva;
            }
            // Each scaled elevation is split into thousands and a remainder. The thousands go to
            // green as val1 / 10 and the remainder goes to red as val2 / 1000. For example, 1000
            // gives green 0.1 and red 0, while 750 gives red 0.75. Blue maps slopes from -20 to 20
            // onto 0 to 1, so a slope of 0 becomes 0.5.
            int val1 = (int)(eleva / holdon);
            float val2 = eleva - val1 * holdon;
            float val3 = (slopes[posIdx] + 20) / 40;
            for (int j = 0; j < route.height; j++)
            {
                route.SetPixel(i, j, new Color(val2 / holdon, val1 /10f, val3, 1));
            }

        }
        // Point filtering, together with the linear flag passed to the constructor, keeps the
        // encoded values from being blended or colour-converted when the texture is sampled.
        route.filterMode = FilterMode.Point;
        route.wrapMode = TextureWrapMode.Clamp;
        route.Apply();

        maxElevation = maxEleva;
        minElevation = minEleva;
        return Sprite.Create(route, new Rect(0, 0, length, 1), new Vector2(.5f, .5f));
    }

    /// <summary>
    /// 每帧进行检查
    /// </summary>
    public void CheckOperation()
    {
        // Moves forward by at most one route sample and one checkpoint per call. A jump in
        // distance that spans several samples is therefore caught up over several calls;
        // ReCalCurPosIdx recomputes the sample index in a single pass.
        int nextIdx = curPosIdx + 1;

        //更新路段数据
        if (nextIdx < distances.Count && BikeManager.manager.GetPlayer().AccumulateDistance >= distances[nextIdx])
        {
            curPosIdx++;
        }

        //更新检查点数据
        int nextCheckPointIdx = curCheckPointIdx + 1;
        // Checkpoint offsets are compared against the same accumulated distance, so the leg's
        // points have to be ordered by offset.
        if (nextCheckPointIdx < GameController.manager.compLegInfo.points.Count  && BikeManager.manager.GetPlayer().AccumulateDistance >= GameController.manager.compLegInfo.points[nextCheckPointIdx].offSet)
        {
            curCheckPointIdx++;
        }
    }

    /// <summary>
    /// Every call replaces the route samples. Setting reset also rewinds progress and clears the
    /// recorded checkpoints; without it, the old indices stay in place against the new data.
    /// </summary>
    public void ParseData(byte[] bytes,bool reset = false)
    {
        distances.Clear();
        slopes.Clear();
        elevations.Clear();
        lats.Clear();
        lngs.Clear();
        if (reset)
        {
            curPosIdx = 0;
            curCheckPointIdx = -1;
            lastCheckPointIdx = -1;
            checkPointDatas.Clear();
        }

        // The MessagePack payload is converted to JSON and read with LitJson. It must contain a
        // "path" array whose entries are [elevation, distance, slope, lat, lng].
        var msg = MessagePackSerializer.ToJson(bytes);


        Debug.Log(msg);

        var data = JsonMapper.ToObject(msg)["path"];

        for (int i = 0; i < data.Count; i++)
        {
            var item = data[i];
            elevations.Add((float)item[0]);
            distances.Add((float)item[1]);
            slopes.Add((float)item[2]);
            lats.Add((float)item[3]);
            lngs.Add((float)item[4]);
        }


    }

    /// <summary>
    /// 获取当前位置的经纬度
    /// </summary>
    public KeyValuePair<float,float> GetLocation()
    {
        // Interpolates between the current sample and the next by distance. With samples at 100
        // and 200 and the rider at 150, val is 0.5 and the midpoint lat/lng is returned. On the
        // last sample, the final coordinate is returned.
        int nextIdx = curPosIdx + 1;

        float dis = BikeManager.manager.GetPlayer().AccumulateDistance;
        if (nextIdx < distances.Count)
        {
            float distance1 = distances[curPosIdx];
            float distance2 = distances[nextIdx];

            float val = Mathf.Clamp01((dis - distance1) / (distance2 - distance1));

            return new KeyValuePair<float,float>(Mathf.Lerp(lats[curPosIdx],lats[nextIdx],val),Mathf.Lerp(lngs[curPosIdx],lngs[nextIdx],val));            
        }
        return new KeyValuePair<float, float>(lats[lats.Count - 1], lngs[lngs.Count - 1]);
    }

    /// <summary>
    /// Sets curPosIdx to the sample just before the first distance that is greater than dis. With
    /// distances 0, 100, 200 and dis 150, the loop stops at i = 2 and sets curPosIdx to 1. If no
    /// distance exceeds dis, curPosIdx is left unchanged.
    /// </summary>
    public void ReCalCurPosIdx(float dis)
    {
        for (int i = 0; i < distances.Count; i++)
        {
            if(dis < distances[i])
            {
                curPosIdx = i - 1;
                break;
            }
        }
    }
}
