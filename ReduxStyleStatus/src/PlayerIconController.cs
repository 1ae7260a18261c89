/*
 * Each frame, moves this object onto the player whenever one exists.
 */
using UnityEngine;

public class PlayerIconController : MonoBehaviour
{
	void Update ()
	{
		if(BikeManager.manager.GetPlayer() != null){
			transform.position = BikeManager.manager.GetPlayer().transform.position;
        }

	}
}
