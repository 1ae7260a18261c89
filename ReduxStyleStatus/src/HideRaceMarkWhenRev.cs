/*
 * Each frame, shows the showInStraight objects and hides the showInRev ones while the player's
 * Direction is true, and does the reverse while it is false. It does nothing when
 * BikeManager.manager is null.
 */
using UnityEngine;

public class HideRaceMarkWhenRev : MonoBehaviour
{
    public GameObject[] showInStraight;
    public GameObject[] showInRev;
    // Use this for initialization
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {
        if (BikeManager.manager != null)
        {
            BikeManager b = BikeManager.manager;
            if (b.GetPlayer().Direction)
            {
                foreach (GameObject arrow in showInStraight)
                {
                    arrow.SetActive(true);
                }
                foreach (GameObject arrow in showInRev)
                {
                    arrow.SetActive(false);
                }
            }
            else
            {
                foreach (GameObject arrow in showInStraight)
                {
                    arrow.SetActive(false);
                }
                foreach (GameObject arrow in showInRev)
                {
                    arrow.SetActive(true);
                }
            }
        }
    }
}
