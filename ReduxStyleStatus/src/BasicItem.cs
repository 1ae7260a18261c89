/*
 * Fills one list entry from a BasicInfo, and on a click asks CompetitionBasicUI to fetch that
 * entry's legs by cid before opening the detail panel with the same info. SetContent must run
 * before any click, because Click reads the stored info.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Utils;

public class BasicItem : MonoBehaviour, IPointerClickHandler {

    public GameObject recommendLabel;
    public Image pageImg;
    public Text nameText;
    public Text finishText;
    public Text ridingCountText;

    public BasicInfo info;

    public void OnPointerClick(PointerEventData eventData) {
        Click();
    }

    public void Click() {
        // The detail panel is shown only from the callback, so it opens once the fetch for this
        // cid reports back.
        CompetitionBasicUI.Instance.FetchBasicLegsInfo(info.cid, () => {
            CompetitionBasicUI.Instance.detailPanel.ShowBasicDetail(info);
        });
    }

    public void SetContent(BasicInfo info) {

        this.info = info;

        // If the resource lookup or its sprite access throws, the exception is swallowed and
        // pageImg keeps whatever sprite it had before.
        try {
            pageImg.sprite = GameController.manager.compMan.GetResource(info.symbol).surfaceSp;
        }
        catch {
            
        }

        nameText.text = info.name;
        recommendLabel.gameObject.SetActive(info.tags.Contains("hot"));
        finishText.text = I18N.manager.GetText("BLS_821") + "   <size=24><color=#32f769ff>" + info.achieved + "</color>/" + info.amount + "</size>";
        ridingCountText.text = "<color=#ffffff>" + info.totalAchieved + "</color>" + I18N.manager.GetText("BLS_822");
    }
}
