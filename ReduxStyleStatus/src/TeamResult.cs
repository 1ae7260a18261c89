/*
 * Shows the final team result. Show fills both team names and scores, puts a trophy on the
 * higher-scoring side, and chains the top bar, the bottom background and the result rows into one
 * entrance sequence. showResultList builds the rows from circleMatchResultList on its first call
 * and refills them by index on later calls.
 */
using UnityEngine;
using DG.Tweening;
using System.Collections.Generic;
using UnityEngine.UI;


public class TeamResult : MonoBehaviour
{

    public Text leftScoreText;

    public Text leftNameText;

    public Text rightScoreText;

    public Text rightNameText;

    public Transform content;

    public List<InCartoon> resultItems = new List<InCartoon>();

    public TeamResultItem prefab;

    public Image leftTrophy;

    public Image rightTrophy;

    bool hasInited = false;

    public TopCartoon topCartoon;

    public Image bottomBg;

    public void Show()
    {
        
        this.gameObject.SetActive(true);

        int s1 = 0;
        int s2 = 0;

        foreach (var cmTeam in GameController.manager.combatMan.teamInfos)
        {
            int teamId = cmTeam.Key;

            if (teamId == GameController.manager.combatMan.teamIdList[0])
            {
                leftScoreText.text = GameController.manager.combatMan.teamInfos[teamId].score.ToString();
                leftNameText.text = GameController.manager.combatMan.teamInfos[teamId].name;
                s1 = GameController.manager.combatMan.teamInfos[teamId].score;

            }
            else if (teamId == GameController.manager.combatMan.teamIdList[1])
            {
                rightScoreText.text = GameController.manager.combatMan.teamInfos[teamId].score.ToString();
                rightNameText.text = GameController.manager.combatMan.teamInfos[teamId].name;
                s2 = GameController.manager.combatMan.teamInfos[teamId].score;
            }
        }

        // Only the higher score gets a trophy: for example, 5 against 3 shows the left one, and a
        // tie hides both.
        if (s1 > s2)
        {
            leftTrophy.gameObject.SetActive(true);
            rightTrophy.gameObject.SetActive(false);
        }
        else if (s1 < s2)
        {
            leftTrophy.gameObject.SetActive(false);
            rightTrophy.gameObject.SetActive(true);
        }
        else {
            leftTrophy.gameObject.SetActive(false);
            rightTrophy.gameObject.SetActive(false);
        }



        var tween = topCartoon.CreateStartTween();

            // Each Append waits for what came before, so the background fades in after the top bar
            // and the rows after the background.
            tween.Append(bottomBg.GetComponent<WholeCartoon>().CreateStartTween());
            tween.Append(CreateListCartoon());

    }

    /// <summary>
    /// Rows enter one after another in list order. Rows exist only if showResultList ran before
    /// Show; otherwise this sequence is empty.
    /// </summary>
    Sequence CreateListCartoon()
    {
        Sequence s = DOTween.Sequence();

        if (resultItems.Count > 0)
        {
            for (int i = 0; i < resultItems.Count; i++)
            {
                s.Append(resultItems[i].GetComponent<InCartoon>().CreateStartTween());
            }


        }

        return s;
    }


    public void Hide()
    {

    }

	// Use this for initialization
	void Start () {

	}


    public void showResultList()
    {
        int num = GameController.manager.combatMan.circleMatchResultList.Count;
        if (!hasInited)
        {
            for (int i = 0; i < num; i++)
            {
                TeamResultItem item = Instantiate(prefab);

                // Earlier rows get higher sorting orders and draw above later ones; with 3 results
                // the orders are 3, 2 and 1.
                item.GetComponent<Canvas>().sortingOrder = num - i;

                // Passing false keeps the prefab's local layout values instead of its world
                // position.
                item.transform.SetParent(content, false);

                item.setContent(GameController.manager.combatMan.circleMatchResultList[i], i);
                resultItems.Add(item.GetComponent<InCartoon>());


                // The flag is set during the first row, so with an empty result list the next call
                // tries to build the rows again.
                if (!hasInited) {
                    hasInited = true;
                }


            }
        }
        else {
            // The refresh fills every row from the result at the same index.
            for(int i=0; i < resultItems.Count; i++)
            {
                TeamResultItem item = resultItems[i].GetComponent<TeamResultItem>();

                item.setContent(GameController.manager.combatMan.circleMatchResultList[i], i);
            }
        }
    }

}
