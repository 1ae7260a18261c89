/*
 * Each LateUpdate, a marker copies its target's rotation and its position raised 100 units; it
 * destroys itself once the target is destroyed or unset.
 */
using UnityEngine;

public class MinimapPoint : MonoBehaviour
{
    public Transform target;
    void LateUpdate()
    {
        if(target != null)
        {
            
            transform.position = target.position+new Vector3(0,100,0);
            transform.rotation = target.rotation;
        }
        else
        {
            Destroy(gameObject);
        }
    }
}
