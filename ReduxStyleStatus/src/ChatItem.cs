/*
 * Chat line that fades in and out: ShowSelf and HideSelf only flip isShow, and Update moves the
 * canvas group's alpha toward 1 or 0 by smooth each frame. SetContent sets the text and shows the
 * horn icon only for horn messages.
 */
using UnityEngine;
using UnityEngine.UI;

public class ChatItem : MonoBehaviour {
	public Text detailText;
	public Image hornImage;

	private bool isShow = true;
	public CanvasGroup cg;

	/// <summary>
	/// A step per frame, not per second: a full fade takes about 100 frames, so its duration
	/// depends on the frame rate.
	/// </summary>
	float smooth = 0.01f;

	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
		if(isShow){
			if(cg.alpha < 1){
				cg.alpha += smooth;
			}
			else{
				cg.alpha = 1;
			}
		}
		else{
			if(cg.alpha > 0){
				cg.alpha -= smooth;
			}
			else{
				cg.alpha = 0;
			}
		}
	}

	public void HideSelf(){
		isShow = false;
	}

	public void ShowSelf(){
		isShow = true;
	}

	public void SetContent(string detail, bool isHorn = false){
		detailText.text = detail;
		if(isHorn){
			hornImage.gameObject.SetActive(true);
		}
		else{
			hornImage.gameObject.SetActive(false);
		}
	}
}
