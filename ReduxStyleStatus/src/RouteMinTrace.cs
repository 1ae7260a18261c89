/*
 * Builds the mini map data for one road. CreateMiniRoute samples the road's points into the
 * LineRenderer. CreateMiniElevation bakes an elevation and slope strip into a PNG under
 * Assets/RouteElevationMap, named prefix plus roadId, and records minElevation, maxElevation and
 * elevationCount. RouteMinMap.SetEnd reads totalDistance from this component.
 */
using UnityEngine;
using System.IO;
using Utils;

public class RouteMinTrace : MonoBehaviour
{
    public LineRenderer render;
    public float minElevation;
    public float maxElevation;

    public int elevationCount;
    public float totalDistance;
    public int roadId;

    public string prefix;

    public Sprite tex;

    public void CreateMiniRoute(RouteData data,int ratio){

        //line renderer occupy the same space with other object (less than 1m)
        //offset by out use default transform
        var min = Vector3.zero;
        // The sample count is whole kilometres times ratio. Below two, only the start and end are
        // drawn; for example, 1800 m with ratio 1 gives 1.
        var distance = (int)(data.totalDistance / 1000) * ratio;
        if(distance < 2){
            render.positionCount = 2;
            min = data.pStart;
            min.y = 0;
            // Points are flattened, scaled by 1/10 and shifted by (1000, 20, 1000), so every point
            // ends at height -20.
            render.SetPosition(0,min / 10 - new Vector3(1000,20,1000));
            min = data.pEnd;
            min.y = 0;
            render.SetPosition(1,min / 10 - new Vector3(1000,20,1000));
            return;
        }
        int size = data.points.Length;
        // The stride through data.points is at least one point. Example: 12500 m with ratio 4
        // gives 48 samples; 960 points then give a stride of 20, indices 0 to 940, and pEnd as the
        // 49th position.
        float step = size * 1.000f / distance;
        if (step < 1.0f) step = 1.0f;
        var cur = 0.0f;
        int j = 0;
        while (cur < size)
        {
            int i = (int)cur;
            render.positionCount = j + 1;
            min = data.points[i];
            min.y = 0;
            render.SetPosition(j, min / 10 - new Vector3(1000,20,1000));
            ++j;
            cur += step;
        }
        // pEnd is always appended, so the line reaches the exact end even when the stride skips
        // the last point.
        render.positionCount = j + 1;
        min = data.pEnd;
        min.y = 0;
        render.SetPosition(j, min / 10 - new Vector3(1000,20,1000));
        Debug.Log("DONE");
    }

    public void CreateMiniElevation(CatmullRomSpline route){

        var data = route.data;
        var path = "Assets/RouteElevationMap";

        //处理首尾连接
        float startElevation = 0;
        float endElevation = 0;
        // With blending, the start height comes from the first backward connection and the end
        // height from the first forward one. A target entered forward gives its first elevation;
        // otherwise it gives its last index rounded down to a multiple of 10, so a length of 1234
        // gives index 1230.
        if(route.blendStartAndEnd){
            var fwd = route.forwardConnections[0];
            var backwd = route.backwardConnections[0];
            if(backwd.toRouteDirection){
                startElevation = backwd.toRoute.elevations[0];
            } else {
                startElevation = backwd.toRoute.elevations[backwd.toRoute.elevations.Length - 1 - (backwd.toRoute.elevations.Length - 1) % 10];
            }
            if(fwd.toRouteDirection){
                endElevation = fwd.toRoute.elevations[0];
            } else {
                endElevation = fwd.toRoute.elevations[fwd.toRoute.elevations.Length - 1 - (fwd.toRoute.elevations.Length - 1) % 10];
            }
        }
        
        


        // The texture width comes from one tenth of the elevation samples, passed through
        // Util.UnCeilToTowPower; the strip is one pixel high.
        var arygen = data.elevations.Length / 10;
        arygen = Util.UnCeilToTowPower(arygen);
        var texture = new Texture2D(arygen,1,TextureFormat.ARGB32,false,true);


        var count = data.elevations.Length;
        elevationCount = count;
        for(int i = 0; i < arygen; i++){
            // Each column samples elevation proportionally along the route, clamped to a valid
            // index. With blending, the elevation is replaced by a straight line from start to
            // end.
            int j = (int)((count * 1.000f / arygen) * i);
            j = Mathf.Clamp(j,0,count - 1);
            var elevation = (int)data.elevations[j];
            if(route.blendStartAndEnd){
                elevation = (int)Mathf.Lerp(startElevation,endElevation,(i * 1.000f)/(arygen - 1));
            }
            // Elevation is split into a remainder and a quotient of 255, and slope is mapped from
            // -20..20 onto 0..1. Example: elevation 600 and slope 5 give red 90/255, green 0.2 and
            // blue 0.625.
            var hex_le = elevation % 255;
            var hex_ri =  elevation / 255;
            var slope = (data.slopes[j] + 20)/40;
            for(int k = 0; k < texture.height;k++){
                texture.SetPixel(i,k,new Color(hex_le / 255f,hex_ri / 10f,slope,1));
            }
        }
        texture.Apply();
        var pngdata = texture.EncodeToPNG();
        // FileMode.Create overwrites an earlier PNG for the same road.
        Stream sm = new FileStream(path + "/"+prefix+roadId.ToString()+".png" ,FileMode.Create);
        var bw = new BinaryWriter(sm);
        bw.Write(pngdata);
        sm.Close();
        
        // The texture is destroyed at once because it is not needed after encoding.
        Object.DestroyImmediate(texture);
        texture = null;
        this.minElevation = data.minElevation;
        this.maxElevation = data.maxElevation;
        // With blending, the recorded range is that of the two endpoint elevations.
        if(route.blendStartAndEnd){
            this.minElevation = Mathf.Min(startElevation,endElevation);
            this.maxElevation = Mathf.Max(startElevation,endElevation);
        }
    }
}
