/*
 * Shows the pre-race pairing card: flag, nickname and weight for the first and second combat
 * members, read from the combat manager's member table. It then plays the panel's start tween,
 * with the typing animation inserted at the time given by nextCartoonStartAt. Hide plays the end
 * tween once.
 */
using UnityEngine;
using UnityEngine.UI;

public class ChasePlayerInfo : MonoBehaviour {
    public Image leftCountryImage;
    public Text leftNameText;
    public Text leftWeightText;
    public Image rightCountryImage;
    public Text rightNameText;
    public Text rightWeightText;
    public Sprite chaSp;
    public Sprite thaSp;

    public TypeCartoon typeCartoon;

    private bool isHide = false;
	
    public void Show()
    {
        gameObject.SetActive(true);
        CombatMemberInfo leftInfo = GameController.manager.combatMan.members[GameController.manager.combatMan.firstMemberId];
        CombatMemberInfo rightInfo = GameController.manager.combatMan.members[GameController.manager.combatMan.secondMemberId];
        // The country check ignores case. Any code other than "cn" gets the second sprite.
        if (leftInfo.country.ToLower() == "cn") leftCountryImage.sprite = chaSp;
        else leftCountryImage.sprite = thaSp;

        if (rightInfo.country.ToLower() == "cn") rightCountryImage.sprite = chaSp;
        else rightCountryImage.sprite = thaSp;

        leftNameText.text = leftInfo.nickname;
        leftWeightText.text = leftInfo.weight + "kg";

        rightNameText.text = rightInfo.nickname;
        rightWeightText.text = rightInfo.weight + "kg";

        var cartoon = GetComponent<WholeCartoon>();
        var seq = cartoon.CreateStartTween();
        // Insert places the typing tween at a fixed time inside the panel sequence, so it can
        // overlap the panel tween.
        seq.Insert(cartoon.nextCartoonStartAt, typeCartoon.CreateStartTween());
    }

    public void Hide() {
        // isHide is never reset, so only the first Hide call on this instance plays the end tween.
        if (!isHide) {
            GetComponent<WholeCartoon>().CreateEndTween();
            isHide = true;
        }

    }
}
