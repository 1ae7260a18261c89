/*
 * Fades a warning banner in or out. ShowSelf and HideSelf only flip a flag, and Update eases the
 * background and text colours toward their opaque or transparent targets.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class WarningMessage : MonoBehaviour {

	public Text text;
	public Image bgImg;

	private Color32 bgNormalColor = new Color32 (255, 255, 255, 255);
	private Color32 bgHideColor = new Color32 (255, 255, 255, 0);
	private Color32 textNormalColor = new Color32 (255, 204, 51, 255);
	private Color32 textHideColor = new Color32 (255, 204, 51, 0);
	
	bool isHide = true;
	
	public float smoothing = 4.0f;
	
	// Update is called once per frame
	void Update () {
		
		// Each frame closes a fraction of the remaining gap: at 60 fps with smoothing 4 that is
		// about 6.7%, so the fade eases out over many frames.
		if (isHide) {
			bgImg.color = Color.Lerp (bgImg.color, bgHideColor, Time.deltaTime * smoothing);
			text.color = Color.Lerp (text.color, textHideColor, Time.deltaTime * smoothing);
		} else {
			bgImg.color = Color.Lerp (bgImg.color, bgNormalColor, Time.deltaTime * smoothing);
			text.color = Color.Lerp (text.color, textNormalColor, Time.deltaTime * smoothing);
		}

	}
	public void ShowSelf(){
		isHide = false;
	}
	public void HideSelf(){
		isHide = true;
	}
}
