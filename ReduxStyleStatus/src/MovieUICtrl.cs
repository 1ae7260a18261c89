/*
 * Shows the assigned UI when U is pressed and hides it on I; if both keys go down in the same
 * frame, U wins.
 */
using UnityEngine;

public class MovieUICtrl : MonoBehaviour {
    public GameObject UI;

    void Update()
    {
        if(Input.GetKeyDown("u"))
        {
            UI.SetActive(true);
        }
        else if(Input.GetKeyDown("i"))
        {
            UI.SetActive(false);
        }
    }
}
