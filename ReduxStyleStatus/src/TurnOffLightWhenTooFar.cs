/*
 * Every two seconds, switches the light off when the player's bike is more than Distance units
 * away and on again when it is within range.
 */
using UnityEngine;
using System.Collections;

public class TurnOffLightWhenTooFar : MonoBehaviour
{
    public float Distance = 305;
    Light li;

    void OnEnable()
    {
        // The first check runs only after a 2-second wait, so li is already set by then even
        // though it is fetched after this call.
        StartCoroutine("UpdateLight");
        if (li == null)
        {
            li = GetComponent<Light>();
        }
    }

    void OnDisable()
    {
        StopAllCoroutines();
    }

    IEnumerator UpdateLight()
    {
        while (true)
        {
            yield return new WaitForSeconds(2);
            // Skips the check while there is no bike manager or player, leaving the light in
            // whatever state it was.
            if (BikeManager.manager == null)
                continue;
            var primB = BikeManager.manager.GetPlayer();
            if (primB == null)
                continue;
            float distance = Vector3.Distance(primB.transform.position, transform.position);
            if (distance > Distance)
            {
                li.enabled = false;
            }
            else
            {
                li.enabled = true;
            }
        }
    }

    // Update is called once per frame
    void Update()
    {

    }


}
