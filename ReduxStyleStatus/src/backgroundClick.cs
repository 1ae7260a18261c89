/*
 * Clicking the background shows the menu button and restarts a five-second timer. When the timer
 * runs out, the menu hides only if the player is moving; otherwise it stays until the next click.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
public class backgroundClick : MonoBehaviour,IPointerClickHandler {

	public bool isShow = false;
	public float timer = 5f;
	// Use this for initialization
	void Start () {
		
	}
	
	// Update is called once per frame
	void Update () {

		// A spent timer stops counting until OnPointerClick resets it.
		if (timer <= 0f)
			return;

		timer -= Time.deltaTime;
		if (timer <= 0f) {
			if(BikeManager.manager != null)
			{
				if(BikeManager.manager.GetPlayer().Speed > 0f)
				{
					BikeManager.manager.uiCtrl.HideMenuButton();
					isShow = false;
				}
			}
		}
	}
	public void OnPointerClick(PointerEventData eventData)
	{
		if (BikeManager.manager != null) {
			BikeManager.manager.uiCtrl.ShowMenuButton();
		}
		timer = 5f;
		isShow = true;
	}
}
