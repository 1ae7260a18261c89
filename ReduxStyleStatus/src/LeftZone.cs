/*
 * Each frame, sets two buttons' interactable state from the player's speed and realMapMan's
 * camera, and cycles a camera index on click.
 */
using UnityEngine;
using UnityEngine.UI;

public class LeftZone : MonoBehaviour
{
    public Button changeButton;
    public Button changeCameraButton;
    int index = 1;

	// Use this for initialization
	void Start () {
		
	}
	
	// Update is called once per frame
	void Update () {
		// changeButton is enabled only while the player's speed is zero or less. The camera check
		// below runs afterwards: while realMapMan's camera is active it disables both buttons,
		// overriding this result.
		if (BikeManager.manager != null)
		{
			if (BikeManager.manager.GetPlayer().Speed > 0 && changeButton.interactable)
			{
				changeButton.interactable = false;
			}
			else if (BikeManager.manager.GetPlayer().Speed <= 0 && !changeButton.interactable)
			{
				changeButton.interactable = true;
			}
		}
        if (BikeManager.manager != null && BikeManager.manager.realMapMan != null && BikeManager.manager.realMapMan.theCamera.gameObject.activeInHierarchy)
        {
            changeButton.interactable = false;
            changeCameraButton.interactable = false;
        }
        else
        {
            changeCameraButton.interactable = true;
        }
    }

    public void ChangeCameraButtonOnClick()
    {
        // Cycles from 1 to 5: 4 gives 5, and 5 gives 1. Starting from 1, the first click sends 2
        // to the camera switcher.
        index = (index % 5) + 1;

        BikeManager.manager.__cameraSwitcher.simInput = index;
    }
}
