/*
 * Timed popup. ShowWithTime starts a countdown and plays the show animation; Update shows the
 * remaining seconds and hides the popup once the count drops below zero. The close button also
 * hides it.
 */
using UnityEngine;
using UnityEngine.UI;

public class WearDeviceUI : MonoBehaviour {

	public Button checkDetailBtn;
	public Button closeBtn;
	public Text closeTimeText;

	public Animator anim;

	float time;
	bool show;

	// Use this for initialization
	void Start () {
		checkDetailBtn.onClick.AddListener (delegate() {
			Application.OpenURL("http://www.shop.example/jump.php?pl=youzan&to=heart");
		});
		closeBtn.onClick.AddListener (delegate() {
			Hide ();
		});
	}
	
	// Update is called once per frame
	void Update () {

		if (show == false)
			return;

		time -= Time.deltaTime;
		if (time < 0f) {
			Hide();
		}
		// Runs even on the frame Hide is called. The "0" format rounds, so 2.6 shows as 3s.
		closeTimeText.text = I18N.manager.GetText("Close") + time.ToString ("0") + "s";
	}
	public void ShowWithTime(float t){
		time = t;
		anim.SetInteger("show",1);
		show = true;
	}
	void Hide(){
		show = false; 
		anim.SetInteger ("show", -1);
	}
}
