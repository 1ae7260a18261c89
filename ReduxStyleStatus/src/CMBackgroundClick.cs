/*
 * Auto-hides the circle canvas menu button: a countdown from timer seconds hides it when it
 * crosses zero, and each click on this object shows it again and restarts the countdown at 5. Once
 * the race controller reports finished, the hover menu's canvas group is made invisible and
 * non-interactive, and stopShow blocks every later show.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class CMBackgroundClick : MonoBehaviour,IPointerClickHandler {

	public float timer = 5;
	bool stopShow;

	void StopShowMenu(){
		stopShow = true;
		UIGroup.instance.uiCrtl.circleCanvas.hoverShow.cg.alpha = 0;
		UIGroup.instance.uiCrtl.circleCanvas.hoverShow.cg.interactable = false;
		UIGroup.instance.uiCrtl.circleCanvas.hoverShow.cg.blocksRaycasts = false;
	}

	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
		if(GameController.manager.combatMan.theCtrl.raceFinished){
			StopShowMenu();
			return;
		}
		if(stopShow){
			return;
		}

		// After reaching zero the countdown stays idle until a click resets it, so HideMenuButton
		// runs once per countdown.
		if(timer <= 0){
			return;
		}
		timer -= Time.deltaTime;
		if(timer <= 0){
			UIGroup.instance.uiCrtl.circleCanvas.HideMenuButton();
		}
	}

	public void OnPointerClick(PointerEventData eventData){
		if(stopShow){
			return;
		}

		if(UIGroup.instance != null){
			UIGroup.instance.uiCrtl.circleCanvas.ShowMenuButton();	
		}
		timer = 5;
	}
}
