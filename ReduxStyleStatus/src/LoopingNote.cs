/*
 * Shows a stage result panel for five seconds and fills its text from a StageAchieve. EndRacing
 * clears the text for a new record, or shows a notice that a better record exists. EndRacingAddti
 * replaces the text with a congratulation that includes the rank.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;

public class LoopingNote : MonoBehaviour {

	float startTime;
	float endTime;
	public StageConfig sConfig;
	public Canvas resultPanel;
	public Text resultPlaceText;
	// Use this for initialization
	void Start () {
	
	}

	public void EndRacingAddti(sync_messages.StageAchieve sa)
	{
		resultPlaceText.text = I18N.manager.GetText ("Congrtulation") + sa.rank.ToString () + I18N.manager.GetText ("CombatMiddleMsg2");
	}
	
	public void EndRacing (sync_messages.StageAchieve sa) {
		float duration = (float)sa.score;

		resultPanel.gameObject.SetActive(true);
		if (sa.record) {
			resultPlaceText.text = string.Empty;
		} else {
			resultPlaceText.text = I18N.manager.GetText ("ExistBetterRecord");
		}

		StartCoroutine ("VanishResultPanel");
	}


	IEnumerator VanishResultPanel(){
		yield return new WaitForSeconds(5f);
		resultPanel.gameObject.SetActive(false);
	}
	
}
