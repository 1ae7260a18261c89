/*
 * Wires this screen's buttons in Start. Two tab buttons switch between the self-exercise and
 * unit-match panels. Each tab tints its own text and icon with the same warm color and shows its
 * underline, while resetting the other tab to white and hiding that tab's underline. Next opens
 * the route list, and Back hides it again.
 */
using UnityEngine;
using UnityEngine.UI;

public class OnLineMatchUI : MonoBehaviour {
	public GameObject selfExerciseUI;
	public GameObject routeListUI;
	public GameObject unitMatchUI;

	public Button selfExerBtn;
	public Text selfExerText;
	public Image selfExerIcon;
	public GameObject selfExerLine;
	public Button routeListNextBtn;
	public Button routeListBackBtn;
	public Button unitMatchBtn;
	public Text unitMatchText;
	public Image unitMatchIcon;
	public GameObject unitMatchLine;

	void Start () {
		selfExerBtn.onClick.AddListener (() => {
			selfExerciseUI.SetActive(true);
			unitMatchUI.SetActive(false);
			selfExerText.color = new Color(251f/255, 208f/255, 116f/255);
			unitMatchText.color = Color.white;
			selfExerIcon.color = new Color(251f/255, 208f/255, 116f/255);
			unitMatchIcon.color = Color.white;
			selfExerLine.SetActive (true);
			unitMatchLine.SetActive (false);
		});

		unitMatchBtn.onClick.AddListener (()=>{
			selfExerciseUI.SetActive(false);
			unitMatchUI.SetActive(true);
			unitMatchText.color = new Color(251f/255, 208f/255, 116f/255);
			selfExerText.color = Color.white;
			unitMatchIcon.color = new Color(251f/255, 208f/255, 116f/255);
			selfExerIcon.color = Color.white;
			selfExerLine.SetActive (false);
			unitMatchLine.SetActive (true);
		});

		routeListNextBtn.onClick.AddListener (() => {
			// The route list opens only after an exercise has been selected in SelfExerciseUI.
			if (SelfExerciseUI.selectedExerItem == null)
				return;
			routeListUI.SetActive (true);
		});

		routeListBackBtn.onClick.AddListener (() => {
			routeListUI.SetActive (false);
		});
	}
}
