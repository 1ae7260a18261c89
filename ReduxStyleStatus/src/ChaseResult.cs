/*
 * Fills and animates the end-of-chase result card. setContent lays out the winner and loser and
 * lights the trophy on the winner's side. It reads NP and speeds from the combat manager's
 * per-player results, and weights from the member table by first and second member id. Show chains
 * the tweens: the top panel, then the typing text followed by each list item in turn, running
 * alongside the bottom background.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using System.Collections.Generic;

public class ChaseResult : MonoBehaviour {
    public Image leftTrophy;
    public Text leftNameText;
    public Text leftWeightText;
    public Text leftNPText;
    public Text leftSpeedText;
    public Text leftMaxSpeedText;
    public Text leftTimeText;

    public Image rightTrophy;
    public Text rightNameText;
    public Text rightWeightText;
    public Text rightNPText;
    public Text rightSpeedText;
    public Text rightMaxSpeedText;
    public Text rightTimeText;

    public GameObject timeContainer;

    public WholeCartoon topCartoon;
    public TypeCartoon typeCartoon;
    public Image bottomBg;

    public List<InCartoon> itemList =new List<InCartoon>();
	
    public void Show()
    {
        gameObject.SetActive(true);
        var seq1 = topCartoon.CreateStartTween();
        var seq2 = typeCartoon.CreateStartTween().Append(CreateListCartoon());
        var seq3 = bottomBg.GetComponent<WholeCartoon>().CreateStartTween();
        // Join runs the bottom background alongside seq2, and Append starts both after the top
        // tween ends.
        seq1.Append(seq2.Join(seq3));
    }

    Sequence CreateListCartoon() {
        Sequence s = DOTween.Sequence();
        // Each item's start tween is appended, so items appear one after another. An empty list
        // returns an empty sequence.
        if (itemList.Count > 0) for (int i = 0; i < itemList.Count; i++) { s.Append(itemList[i].GetComponent<InCartoon>().CreateStartTween()); }
        return s;
    }

    public void Hide() { }

    public void setContent(CircleMatchResult winnerInfo,CircleMatchResult loserInfo)
    {
        CircleMatchResult leftInfo = winnerInfo;
        CircleMatchResult rightInfo = loserInfo;
        // The winner goes on the left only when it is the first member; otherwise the loser goes
        // left, and the trophy moves right.
        if (winnerInfo.id == GameController.manager.combatMan.firstMemberId)
        {
            leftTrophy.gameObject.SetActive(true);
            rightTrophy.gameObject.SetActive(false);
        }
        else {
            leftTrophy.gameObject.SetActive(false);
            rightTrophy.gameObject.SetActive(true);
            rightInfo = winnerInfo;
            leftInfo = loserInfo;
        }
        CircleMatchPlayerResultInfo leftResultInfo;
        // With no result entry for the id, NP and both speeds show "--" while the name still
        // shows.
        if (GameController.manager.combatMan.cmPlayerResults.TryGetValue(leftInfo.id, out leftResultInfo))
        {
            leftNPText.text = leftResultInfo.NP.ToString("0")+" w";
            // Speeds are multiplied by 3.6 to show them as km/h with one decimal.
            leftSpeedText.text = (leftResultInfo.avgSpeed*3.6f).ToString("0.0") + " km/h";
            leftMaxSpeedText.text = (leftResultInfo.maxSpeed*3.6f).ToString("0.0") + " km/h";
        }else
        {
            leftNPText.text = "--";
            leftSpeedText.text = "--";
            leftMaxSpeedText.text ="--";
        }
        CircleMatchPlayerResultInfo rightResultInfo;
        if (GameController.manager.combatMan.cmPlayerResults.TryGetValue(rightInfo.id, out rightResultInfo))
        {
            rightNPText.text = rightResultInfo.NP.ToString("0") + " w";
            rightSpeedText.text = (rightResultInfo.avgSpeed*3.6f).ToString("0.0") + " km/h";
            rightMaxSpeedText.text = (rightResultInfo.maxSpeed*3.6f).ToString("0.0") + " km/h";
        }else
        {
            rightNPText.text = "--";
            rightSpeedText.text = "--";
            rightMaxSpeedText.text = "--";
        }
        leftNameText.text = leftInfo.name;
        rightNameText.text = rightInfo.name;
        // Weights are read by the first and second member ids, not by leftInfo and rightInfo, so
        // they follow the side layout set above.
        leftWeightText.text = GameController.manager.combatMan.members[GameController.manager.combatMan.firstMemberId].weight + " kg";
        rightWeightText.text = GameController.manager.combatMan.members[GameController.manager.combatMan.secondMemberId].weight+" kg";
    }
}
