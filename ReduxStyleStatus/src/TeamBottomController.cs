/*
 * Shows the two teams of the current match along a bottom bar. Start sets each side's flag sprite
 * and score once, and a coroutine started from OnEnable rewrites the scores every second. The
 * first id in teamIdList fills the left side and the second fills the right; teams with any other
 * id are skipped. Both read the shared match state under GameController.manager.combatMan.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using System.Collections.Generic;

public class TeamBottomController : MonoBehaviour {

    public Image leftCountryImage;

    public Text leftScoreText;

    public Image rightCountryImage;

    public Text rightScoreText;

    public Text lapText;

    public Text timeText;

    public Text addLapText;

    public Sprite chaSp;

    public Sprite thaSp;


    void OnEnable()
    {
        StopCoroutine(showInfo());
         // Unity stops an object's coroutines when it is deactivated, so each enable starts a
         // fresh refresh loop.
         StartCoroutine(showInfo());
    }


    void Start () {

        foreach (var cmTeam in GameController.manager.combatMan.teamInfos)
        {
            int teamId = cmTeam.Key;

            if (teamId == GameController.manager.combatMan.teamIdList[0])
            {
                CircleMatchTeamInfo cmrTemp = GameController.manager.combatMan.teamInfos[teamId];

                // The comparison ignores case, so "CN" and "cn" both pick chaSp; every other
                // country code gets thaSp.
                if (cmrTemp.country.ToLower() == "cn")
                {
                    leftCountryImage.sprite = chaSp;
                }
                else {
                    leftCountryImage.sprite = thaSp;
                }
                leftScoreText.text = cmrTemp.score.ToString();


            }
            else if (teamId == GameController.manager.combatMan.teamIdList[1])
            {
                CircleMatchTeamInfo cmrTemp = GameController.manager.combatMan.teamInfos[teamId];

                if (cmrTemp.country.ToLower() == "cn")
                {
                    rightCountryImage.sprite = chaSp;
                }
                else
                {
                    rightCountryImage.sprite = thaSp;
                }

                rightScoreText.text = cmrTemp.score.ToString();
            }
        }
        
	}

    IEnumerator showInfo()
    {
        // The loop runs until the object is disabled or destroyed, so the displayed scores lag the
        // match data by at most about a second.
        while (true)
        {
            foreach (var cmTeam in GameController.manager.combatMan.teamInfos)
            {
                int teamId = cmTeam.Key;

                if (teamId == GameController.manager.combatMan.teamIdList[0])
                    leftScoreText.text = (GameController.manager.combatMan.teamInfos[teamId]).score.ToString();
                else if (teamId == GameController.manager.combatMan.teamIdList[1])
                    rightScoreText.text = (GameController.manager.combatMan.teamInfos[teamId]).score.ToString();
            }

            yield return new WaitForSeconds(1);
        }
    }
   
}
