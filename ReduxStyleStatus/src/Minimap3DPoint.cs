/*
 * Each LateUpdate, copies a world transform's pose into minimap space and optionally passes it to
 * the minimap camera; destroys itself once the target is gone.
 */
using UnityEngine;

public class Minimap3DPoint : MonoBehaviour
{
    public Transform target;

    public Minimap3D map;

    public MiniMap3DCamera camera3d;
    void LateUpdate()
    {
        if(target != null)
        {
            var pos = map.GetPosition(target.position);
            transform.rotation = target.rotation;
            transform.position = pos;
            if (camera3d != null)
            {
                camera3d.UpdateCameraPos(transform);
            }

        }
        else
        {
            Destroy(gameObject);
        }
    }

    public void Init(Transform t,Minimap3D parent)
    {
        target = t;
        map = parent;
        // Parents the marker without keeping its world position, then places it right away so it
        // starts at the target's map position.
        transform.SetParent(parent.transform,false);
   
        transform.position = map.GetPosition(t.position);
    }
}
