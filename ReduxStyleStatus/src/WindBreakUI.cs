/*
 * Shows the drafting indicator during races and disables itself in workouts. Each frame it hides
 * the canvas group unless the local player has a drafting state and is the focused player. In the
 * Ahead state it shows the breaker label with the gap to the bike behind; otherwise it shows the
 * follower label with the gap to the bike ahead.
 */
using UnityEngine;
using UnityEngine.UI;
using Utils;

public class WindBreakUI : MonoBehaviour {

	public Text showText;
	public Text stateText;

	public Color followColor;
	public Color AheadColor;

	public CanvasGroup cg;
	// Use this for initialization
	void Start () {
		if (GameController.manager.CurMatchType == MatchType.Workout) {
			gameObject.SetActive (false);
			return;
		}

	}

	// Update is called once per frame
	void Update () {
		if (BikeManager.manager.GetPlayer ().CurWindBreakState == WindBreakState.Empty 
			|| BikeManager.manager.GetPlayer () != BikeManager.manager.GetFocusPlayer ()) {
			Util.SetCanvasGroupState (false, cg);
			return;
		}
		// RoundToInt rounds halves to even, so 2.5 shows as 2.
		int distance = Mathf.RoundToInt (BikeManager.manager.GetPlayer ().WindBreakDistanceDiff);
		Util.SetCanvasGroupState(true, cg);
		if (BikeManager.manager.GetPlayer ().CurWindBreakState == WindBreakState.Ahead) {
			showText.text = I18N.manager.GetText ("WheelBreaker");
			showText.color = AheadColor;
			stateText.text = string.Format (I18N.manager.GetText ("BackBikeDistance"), distance);
		} else {
			showText.text = I18N.manager.GetText("WheelSucker");
			showText.color = followColor;
			stateText.text = string.Format (I18N.manager.GetText ("FrontBikeDistance"), distance);
		}

	}
		
}
