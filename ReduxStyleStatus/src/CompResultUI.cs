/*
 * Builds the end-of-competition result panel from shared game state. InitUI rebuilds one CheckItem
 * row per route checkpoint and fills in the player's nickname, leg names, rank and total riding
 * time. It then resets the attached ScrollCtrl to index 0.
 */
using UnityEngine;
using Utils;
using UnityEngine.UI;

public class CompResultUI : MonoBehaviour
{
    public Image pageImg;
    public Image titleLeftImg;

    public Text legNameText;
    public Text legIntroText;
    public Text rankText;
    public Text timeText;
    public Text nickNameText;
    public Transform itemParent;
    public CheckItem itemPrefab;

    public void InitUI()
    {
        // Old rows are deleted first, so calling InitUI again does not add duplicate checkpoint
        // rows.
        Util.DeleteChildren(itemParent);
        for (int index = 0; index < GameController.manager.compMan.routeDataMan.checkPointDatas.Count; index++)
        {
            CheckItem tempItem = Instantiate(itemPrefab);
            // Passing false keeps the prefab's local layout values instead of keeping its world
            // position under the new parent.
            tempItem.transform.SetParent(itemParent, false);
            tempItem.SetContent(GameController.manager.compMan.routeDataMan.checkPointDatas[index], index);
        }
        nickNameText.text = GameController.manager.userInfo.nickname;

        legNameText.text = GameController.manager.compLegInfo.compeName;
        legIntroText.text = GameController.manager.compLegInfo.name;

        // Any exception from the resource lookup is swallowed, which leaves the page sprite and
        // title color as they were.
        try
        {
            pageImg.sprite = GameController.manager.compMan.GetResource(GameController.manager.compLegInfo.symbol).titleSp;
            titleLeftImg.color = GameController.manager.compMan.GetResource(GameController.manager.compLegInfo.symbol).titleColor;
        }
        catch { }
       

        // A rank of -1 means no rank is known, and a separate localized text is shown instead of
        // the number.
        if (GameController.manager.recordUploadMan.rank != -1)
            rankText.text = I18N.manager.GetText("placeFore") + GameController.manager.recordUploadMan.rank + I18N.manager.GetText("CombatMiddleMsg2");
        else
            rankText.text = I18N.manager.GetText("BLS_187");

        // Reads totalRidingTime from the GameUIControl singleton, which the Workout finish path
        // sets before the result is shown.
        timeText.text = (Util.SecondToStirngWithFormat(GameUIControl.instance.totalRidingTime, "m:s:c"));

        GetComponent<ScrollCtrl>().SetIndexAndChildCount(0);
    }
}
