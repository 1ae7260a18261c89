/*
 * Every two real-time seconds, after two end-of-frame waits at the start, snaps the focus player's
 * x and z to whole thousands and adds the negated amount to currentOffset. On the next Update it
 * moves mapBase to startOffset plus currentOffset and miniMapT to currentOffset. finishCb runs
 * once after the next check and is then cleared.
 */
using UnityEngine;

public class SceneShift : MonoBehaviour
{
    public static SceneShift instance;
    public Transform mapBase;
    public Transform miniMapT;
    public Vector3 startOffset = Vector3.zero;
    public Vector3 currentOffset = Vector3.zero;
    public Utils.Util.NoneParamFunction finishCb;
    public Material landMat;
    bool shouldOffset = false;
    public void ResetWorld(){
        var v = BikeManager.manager.GetFocusPlayer().transform.position;
        var dest = Vector3.zero;
        // The cast truncates toward zero. Example: x 2345 and z -1500 give dest.x -2000 and dest.z
        // 1000; inside ±1000 on both axes, nothing is added.
        dest.x = - 1000 *  ((int)(v.x / 1000));
        dest.z = - 1000 *  ((int)(v.z / 1000));
        if(Mathf.Approximately(dest.x,0) && Mathf.Approximately(dest.z,0)){
            return;
        }
        shouldOffset = true;
        currentOffset += dest;
    }
    private void Start() {
        // instance is only set once Start runs.
        instance = this;
        StartCoroutine( MoveLandRoutine() );
    }
    System.Collections.IEnumerator MoveLandRoutine(){
        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();
        while(true){
            ResetWorld();
            if(finishCb != null){
                finishCb();
                finishCb = null;
            }
            yield return new WaitForSecondsRealtime(2f);
        }
    }
    void Update() {
        if(shouldOffset){
            shouldOffset = false;
            mapBase.position = startOffset + currentOffset;
            miniMapT.position = currentOffset;
        }
    }
}
