/*
 * Shows one leg entry in a list. ShowItem fills in the name, the route sprite and the medal, and
 * remembers the competition id and route type. A click, or a call to ClickBtn, writes the route
 * type into the shared info and asks CompetitionBasicUI to fetch that leg's details. It then
 * immediately fires the describe button, and marks this item as the chosen one only when the fetch
 * callback runs.
 */
using SmartHTTP;  
using System;  
using UnityEngine;  
using UnityEngine.EventSystems;  
using UnityEngine.UI;  
using Utils;

public class LegItem : MonoBehaviour,IPointerClickHandler
{
    public Text legName;
    public Image medalImg;
    public Image surfaceImg;
    public Image outLineImg;
    public BasicLegInfo info;
    public Sprite[] medalSprites;
    private RouteType type;
    private string cid;

    public void OnPointerClick(UnityEngine.EventSystems.PointerEventData eventData)
    {
        ClickBtn();
    }
    public void ShowItem(BasicLegInfo info,string compId,int ResourceId,RouteType type)
    {
        this.type = type;
        gameObject.SetActive(true);
        this.info = info;
        legName.text = info.name;
        cid = compId;
        try {
            // The sprite is chosen by the leg's symbol and ResourceId. Any exception during the
            // lookup leaves the current sprite in place.
            surfaceImg.sprite = GameController.manager.compMan.GetResource(info.symbol).routeSps[ResourceId];
        } catch(Exception e)
        {
        }
        
        // medalSprites is indexed 0 bronze, 1 silver, 2 gold. Any other medal value hides the
        // medal image.
        switch (info.rankInfo.medal)
        {
            case "gold":
                medalImg.sprite = medalSprites[2];
                break;
            case "silver":
                medalImg.sprite = medalSprites[1];
                break;
            case "bronze":
                medalImg.sprite = medalSprites[0];
                break;
            default:
                medalImg.gameObject.SetActive(false);
                break;
        }
    }
    public void ClickBtn()
    {  
        // This changes the BasicLegInfo object itself, so any other holder of the same object sees
        // the new route type.
        info.routeType = type;
        CompetitionBasicUI.Instance.FetchCompLegInfo(info.lid, cid, () =>
        {
            // ChoisedLegItem is set only once the fetch succeeds and calls back. The button invoke
            // below does not wait for that.
            CompetitionBasicUI.Instance.detailPanel.ChoisedLegItem = this;
        },type);

        CompetitionBasicUI.Instance.detailPanel.compDescibeBtn.onClick.Invoke();
    }
}
