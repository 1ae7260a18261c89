/*
 * Applies a typed target to whichever training mode is active. Power is read as an integer capped
 * at 2000, and slope as a float clamped to -100 through 100. The applied value is echoed to
 * showText, and the confirm button is enabled only while the input is non-empty.
 */
using UnityEngine;
using UnityEngine.UI;

public class PowerSlopePanel : MonoBehaviour {

	public InputField valueInput;
	public Button confirmButton;
	public Text showText;
	
	// Update is called once per frame
	void Update () {
		confirmButton.interactable = (valueInput.text != string.Empty);
	}

	public void ConfrimButtonOnClick()
	{
		if(GameController.manager.inTrainingPower)
		{
			GameController.manager.TrainTargetPower = int.Parse (valueInput.text);
			if (GameController.manager.TrainTargetPower > 2000)
			{
				GameController.manager.TrainTargetPower = 2000;
			}
			showText.text = GameController.manager.TrainTargetPower.ToString ();
		}
		else if (GameController.manager.inTrainingSlope)
		{
			GameController.manager.TrainTargetSlope = float.Parse (valueInput.text);

			if (GameController.manager.TrainTargetSlope > 100) {
				GameController.manager.TrainTargetSlope = 100;
			}

			if(GameController.manager.TrainTargetSlope < -100) {
				GameController.manager.TrainTargetSlope = -100;
			}

			showText.text = GameController.manager.TrainTargetSlope.ToString ("0.0");
		}
	}
}
