/*
 * Hides the object at start and shows it again after a random real-time delay of 0 to 15 seconds.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class RandomGeneParticle : MonoBehaviour {

	ParticleSystem ps;
	float min = 0;
	float max = 15;
	public float random;
	// Use this for initialization
	void Start () {
		ps = GetComponent<ParticleSystem> ();
        // Run on the game controller, since a coroutine on this object stops when it is
        // deactivated.
        GameController.manager.StartCoroutine(DelayShow());
        gameObject.SetActive(false);
    }

    IEnumerator DelayShow()
    {
        random = UnityEngine.Random.Range(min, max);
        yield return new WaitForSecondsRealtime(random);
        if (gameObject != null)
        {
            gameObject.SetActive(true);
        }        
    }
}
