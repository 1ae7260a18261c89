/*
 * Header of an accordion entry. Each frame it sets the icon to the active rotation (-90 degrees
 * about z by default) while the AccordionElement on the same object is open, otherwise to
 * unActive. SetContent sets the title.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;

public class CustomTrainItemParent : MonoBehaviour {
	public Text nameT;
	AccordionElement aEle;
	public Image theIcon;
	[SerializeField]
	private Quaternion unActive = Quaternion.Euler (0, 0, 0);
	[SerializeField]
	private Quaternion active = Quaternion.Euler (0, 0, -90);

	void Start() {
		aEle = GetComponent<AccordionElement>();
	}

	void Update() {
		if (aEle.isOn) {
			theIcon.rectTransform.localRotation = active;
		} else {
			theIcon.rectTransform.localRotation = unActive;
		}
	}

	public void SetContent(string name) {
		nameT.text = name;
	}
}
