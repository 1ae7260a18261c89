/*
 * Runs the live score panel. Show activates it, starts a loop that copies both team names and
 * scores every updateTime seconds, and fades it in through the WholeCartoon on the same object;
 * Hide fades it out. Each method acts only once, since neither flag is ever cleared.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;


public class TeamRealTimeInfo : MonoBehaviour {

    public Text leftNameText;

    public Text leftScoreText;

    public Text rightNameText;

    public Text rightScoreText;

    public float updateTime;

    bool isHide = false;

    bool isShowRealTime = false;


    // Use this for initialization
    void Start () {
	
	}
	
    IEnumerator showInfo()
    {
        while (true)
        {
            foreach (var cmTeam in GameController.manager.combatMan.teamInfos)
            {
                int teamId = cmTeam.Key;

                if (teamId == GameController.manager.combatMan.teamIdList[0])
                {
                    leftScoreText.text = GameController.manager.combatMan.teamInfos[teamId].score.ToString();
                    leftNameText.text = GameController.manager.combatMan.teamInfos[teamId].name;

                }
                else if (teamId == GameController.manager.combatMan.teamIdList[1])
                {
                    rightScoreText.text = GameController.manager.combatMan.teamInfos[teamId].score.ToString();
                    rightNameText.text = GameController.manager.combatMan.teamInfos[teamId].name;

                }
            }

            // The loop ends when the object is deactivated, which WholeCartoon's end sequence does
            // after the fade-out.
            yield return new WaitForSeconds(updateTime);
        }
    }

    public void Show()
    {
        if (!isShowRealTime)
        {
            this.gameObject.SetActive(true);
            StartCoroutine(showInfo());
            // The returned sequence is not kept, so it cannot be paused or killed from here.
            this.GetComponent<WholeCartoon>().CreateStartTween();

            isShowRealTime = true;
        }
    }

    public void Hide()
    {
        if (!isHide)
        {
            this.GetComponent<WholeCartoon>().CreateEndTween();
            isHide = true;
        }
    }

}
