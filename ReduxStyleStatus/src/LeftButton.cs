/*
 * Switches a side button between a selected look (selectedSprite, effects stopped, hover ignored)
 * and a normal look (normalSprite, effects running). In the normal look it swaps the label for
 * buttonContent while the pointer is over it.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class LeftButton : MonoBehaviour , IPointerEnterHandler , IPointerExitHandler {

	public Text buttonText;
	public GameObject buttonContent;
	public Sprite selectedSprite;
	public Sprite normalSprite;
	public Image backgroundImage;
	/// <summary>
	/// Starts false, so hover does nothing until DeactivateSelf runs.
	/// </summary>
	private bool canHover = false;
	public ButtonEffect buttonEffect;
	ButtonSoundEffectSelected bses;

	private void Awake(){
		bses = GetComponent<ButtonSoundEffectSelected> ();
	}

	public void DeactivateSelf(){
		canHover = true;
		buttonEffect.StartEffect ();
		buttonText.gameObject.SetActive (true);
		buttonContent.SetActive (false);
		backgroundImage.sprite = normalSprite;
	}

	/// <summary>
	/// With init true the selection sound is skipped.
	/// </summary>
	public void ActiveSelf(bool init = false){
		canHover = false;
		if(!init)
			bses.playSound ();
		buttonEffect.StopEffect ();
		buttonText.gameObject.SetActive (true);
		buttonContent.SetActive (false);
		backgroundImage.sprite = selectedSprite;
	}

	public void OnPointerEnter(PointerEventData data){
		if (!canHover)
			return;
		buttonText.gameObject.SetActive (false);
		buttonContent.SetActive (true);
	}

	public void OnPointerExit(PointerEventData data){
		if (!canHover)
			return;
		buttonText.gameObject.SetActive (true);
		buttonContent.SetActive (false);
	}

}
