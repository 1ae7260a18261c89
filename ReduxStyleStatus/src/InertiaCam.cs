/*
 * Each physics step turns the camera to look straight at the serialized target, using the target's
 * up so the camera rolls with it.
 */
using UnityEngine;


public class InertiaCam : MonoBehaviour {
    [SerializeField]
    Transform target;

	// Use this for initialization
	void Start () {
        
	}
    
	void FixedUpdate () {
        Quaternion targetRot = Quaternion.LookRotation(target.position - transform.position, target.up);

        transform.rotation = targetRot;
	}
}
