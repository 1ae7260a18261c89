using UnityEngine;

/// <summary>
/// Switches background sound when the tagged player enters this trigger.
/// </summary>
public class SoundZoneCtrl : MonoBehaviour {

	public int soundIdx;
	
	// Use this for initialization
	void Start () {
		
	}
	
	// Update is called once per frame
	void Update () {
		
	}
	
	void OnTriggerEnter(Collider other) {
		if ( !other.gameObject.CompareTag("Player"))
			return;
		
		// The player object must carry BgSoundCtrl.
		BgSoundCtrl ctrl = other.gameObject.GetComponent<BgSoundCtrl>();

		ctrl.Switch(soundIdx);
	}
}
