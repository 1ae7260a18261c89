/*
 * Declares a component whose Start and Update have empty bodies.
 */
using UnityEngine;
using ANT_Managed_Library;

public class SpeedLevelItem1 : MonoBehaviour {

	void Start () {
		
	}

	void Update () {
		
	}
}
