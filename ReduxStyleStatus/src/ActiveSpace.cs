/*
 * On enable, places this object 500 units ahead of and above the target, facing it.
 */
using UnityEngine;

public class ActiveSpace : MonoBehaviour
{
    void OnEnable()
    {
        transform.position = target.position + target.forward * 500.0f + target.up * 500.0f;
        transform.rotation = Quaternion.LookRotation(target.position - transform.position);
    }

    public Transform target;
}
