/*
 * Each LateUpdate places this object relative to the focused bike: height times the bike's up.y
 * straight up, plus distance along the bike's forward with its vertical part removed. GetTarget
 * re-reads the transform only when the focused bike changes.
 */
using UnityEngine;


public class FixexLight : MonoBehaviour {

	private Transform target;
	private MBike bike;

	public float height;
	public float distance;

	// Use this for initialization
	void Start () {

	}

	private Transform GetTarget(){

		if (BikeManager.manager != null){
			MBike p = BikeManager.manager.GetFocusPlayer();
			if (bike != p){
				target = p.transform;
				bike = p;
			}
		}
		return target;
	}
	
	// Update is called once per frame
	void LateUpdate () {

		Transform target = GetTarget ();
		if (target == null) {
			return;
		}
		Vector3 d1 = new Vector3 (0, target.up.y, 0);
		Vector3 d2 = new Vector3 (target.forward.x, 0, target.forward.z);
		this.transform.position = target.position + d1 * height + d2 * distance;

	}
}
