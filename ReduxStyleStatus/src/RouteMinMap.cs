/*
 * Drives the route mini map, where each trace is a LineRenderer for one road tagged with roadId.
 * Reset hides the start and end icons and sets every trace point's height to -20. ShowWithRoadId
 * sets the chosen roads' points to 100, so the two together pick which roads are raised. SetStart
 * and SetEnd place icons at a line's ends, or part way along for the end, depending on the ride
 * direction.
 */
using UnityEngine;

public class RouteMinMap : MonoBehaviour
{
    public RouteMinTrace[] traces;
    public GameObject startIcon;
    public GameObject endIcon;
    public GameObject playerIcon;
    public Camera miniMapCamera;
    public Camera bigMapCamera;
    void ResetIcon(){
        if(startIcon != null){
            startIcon.SetActive(false);
        }
        if(endIcon!= null){
            endIcon.SetActive(false);
        }
    }

    /// <summary>
    /// The line needs at least two points. The icon is set at height 40 on the start end and turned
    /// toward the neighbouring point; the look target uses the icon's own height, so it turns only
    /// about the vertical axis.
    /// </summary>
    public void SetStart(LineRenderer l, bool direction, float distance = -1){
        if(direction){
            var pos =l.GetPosition(0);
            startIcon.transform.localPosition = new Vector3(pos.x,40,pos.z);
            pos = l.GetPosition(1);
            startIcon.transform.LookAt(new Vector3(pos.x,startIcon.transform.localPosition.y,pos.z));
            
        } else {
            var pos =l.GetPosition(l.positionCount - 1);
            startIcon.transform.localPosition = new Vector3(pos.x,40,pos.z);
            pos = l.GetPosition(l.positionCount - 2);
            startIcon.transform.LookAt(new Vector3(pos.x,startIcon.transform.localPosition.y,pos.z));
        }
        startIcon.SetActive(true);
        
    }
    public void SetEnd(LineRenderer l, bool direction, float distance = -1){
        

        // A positive distance places the icon that far along the road, in proportion to the line's
        // point count; otherwise it sits at the far end for the given direction. The line must
        // carry a RouteMinTrace, which supplies totalDistance.
        bool useDistance = distance > 0;
        var t = l.GetComponent<RouteMinTrace>();
        var totalDis = t.totalDistance;

        

        if(!direction){
            int idx = 0;
            if(useDistance){
                // Riding backward, the index counts from the last point. Example: 100 points,
                // totalDistance 5000 and distance 1000 give 100 - 20 - 1 = 79, while riding
                // forward the same values give 19. Clamping keeps distances beyond the total
                // inside the line.
                idx = l.positionCount - (int)((l.positionCount * distance )/(totalDis)) - 1;
                idx = Mathf.Clamp(idx,0,l.positionCount - 1);
            }
                
            var pos = l.GetPosition(idx);
            endIcon.transform.localPosition = new Vector3(pos.x,50,pos.z);
        } else {
            int idx = l.positionCount - 1;
            if(useDistance){
                idx = (int)((l.positionCount * distance )/(totalDis)) - 1;
                idx = Mathf.Clamp(idx,0,l.positionCount - 1);
            }       
            var pos = l.GetPosition(idx);
            endIcon.transform.localPosition = new Vector3(pos.x,50,pos.z);
        }
        endIcon.SetActive(true);
        
    }

    /// <summary>
    /// Returns the first trace with a matching roadId, or null.
    /// </summary>
    public LineRenderer GetRoadById(int id){
        for(int i = 0;i<traces.Length;i++){
            if(traces[i].roadId == id){
                return traces[i].GetComponent<LineRenderer>();
            }
        }
        return null;
    }

    public void Reset(){
        this.ResetIcon();
        for(int i =0;i < traces.Length;i++){
            var line = traces[i].GetComponent<LineRenderer>();
            for(int j = 0;j < line.positionCount;j++){
                var p = line.GetPosition(j);
                line.SetPosition(j,new Vector3(p.x,-20f,p.z));
            }
        }
    }

    /// <summary>
    /// The big view hides the icon and this object; the mini view shows them again.
    /// </summary>
    public void ChangeCameraView(bool bigCamera){
        if(bigCamera){
            // The big view widens the mini map camera to orthographic size 900; the mini view uses
            // 550.
            miniMapCamera.orthographicSize = 900;
            playerIcon.SetActive(false);
            gameObject.SetActive(false);
        } else {
            miniMapCamera.orthographicSize = 550;
            playerIcon.SetActive(true);
            gameObject.SetActive(true);
        }
    }
    
    /// <summary>
    /// Each id must match a trace, since a null line from GetRoadById is not checked.
    /// </summary>
    public void ShowWithRoadId(int[] idArr){
        for(int i = 0;i < idArr.Length;i++){
            var line = this.GetRoadById(idArr[i]);
            for(int j = 0;j < line.positionCount;j++){
                var p = line.GetPosition(j);
                line.SetPosition(j,new Vector3(p.x,100f,p.z));
            }
        }
    }



}
