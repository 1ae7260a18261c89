/*
 * A map marker for one bike that either copies a linked MBike's local position each frame or, when
 * unlinked, shows the last received position, eased linearly toward each new point over two
 * seconds. Positions are stored without the scene offset, and SceneShift's current offset is added
 * whenever they are written to the transform. Each received update and each unlink resets
 * lastReceiveTime, and an unlinked icon with no update for more than 5000 time units returns
 * itself to BikeManager for recycling.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class BikeMapIcon : MonoBehaviour
{
    public uint id;

    public Vector3 currentPos;

    public Vector3 nextPos;

    private MBike targetBike;

    public void SetStyle(BikeMapIconStyle style)
    {
        switch (style)
        {
            case BikeMapIconStyle.Primary:
                rend.sharedMaterial = playerMat;
                break;

            case BikeMapIconStyle.OtherBike:

                rend.sharedMaterial = otherMat;
                break;
        }
    }

    public long lastReceiveTime = 0 ;

    /// <summary>
    /// With init the icon snaps at once and currentPos equals nextPos; otherwise only the tween
    /// moves currentPos, which Update then applies. The height is always -10.
    /// </summary>
    public void UpdatePos(float x,float z,bool init)
    {
        
        if (init)
        {
            currentPos = new Vector3(x,-10f,z);
            transform.localPosition = currentPos;

            if(SceneShift.instance != null){
                transform.localPosition += SceneShift.instance.currentOffset;
            }

            nextPos = currentPos;
        }
        else
        {
            nextPos = new Vector3(x,-10f,z);
            DOTween.To(()=> currentPos, (v) => currentPos = v,nextPos,2f).SetEase(Ease.Linear);
            
        }
        lastReceiveTime = NetManager.GetTime();
        
    }

    public Material playerMat;
    public Material otherMat;

    public MeshRenderer rend;

    void Update()
    {
        if(targetBike!=null){
            transform.localPosition = targetBike.transform.localPosition;
        }
        else
        {
            if(NetManager.GetTime()-lastReceiveTime>5000)
            {
                // The return stops Update from writing a position to an icon that has just been
                // recycled.
                BikeManager.manager.RecyleUnusedIcon(this);
                return;
            }
            transform.localPosition = currentPos;

            if(SceneShift.instance != null){
                transform.localPosition += SceneShift.instance.currentOffset;
            }
        }
    }

    public void CreateBikeLink(MBike bike)
    {
        targetBike = bike;
        transform.localPosition = targetBike.transform.localPosition;
    }

    public void BreakBikeLink()
    {
        targetBike = null;
        lastReceiveTime = NetManager.GetTime();
        // The offset is subtracted so that currentPos is back in the unshifted space that Update
        // adds the offset to. Resetting lastReceiveTime keeps the icon from being recycled the
        // moment it is unlinked.
        currentPos = transform.localPosition;
        
        if(SceneShift.instance != null){
            currentPos -= SceneShift.instance.currentOffset;
        }
        
        nextPos = currentPos;
    }
}
