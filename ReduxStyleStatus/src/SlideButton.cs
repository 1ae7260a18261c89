/*
 * Recolours a button's text and background, using the selected colour pair in ActivateSelf and the
 * normal pair in DeactiveSelf.
 */
using UnityEngine;
using UnityEngine.UI;

public class SlideButton : MonoBehaviour {

	public Text text;

	public Image backgroundImage;

	public int buttonIndex;

	public Color textNormalColor;
	public Color textSelectedColor;
	public Color backgroundNormalColor;
	public Color backgroundSelectedColor;
		
	public void ActivateSelf () {
		text.color = textSelectedColor;
		backgroundImage.color = backgroundSelectedColor;
	}

	public void DeactiveSelf () {
		text.color = textNormalColor;
		backgroundImage.color = backgroundNormalColor;
	}
}
