/*
 * Shows one row of the challenge list. SetContent loads the competition's info from compMan by id
 * and keeps the row active only when that info and its resource with a detail texture exist. It
 * then fills the badges, name, date range, status and enrolment count. Click, from a pointer or
 * from CompetitionBasicUI, fetches legs and opens the detail panel for enrolled or ended
 * competitions, and opens the introduce panel for the rest.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using Utils;

public class CompetitionItem : MonoBehaviour, IPointerClickHandler
{
    public Image hotImg;
    public Image registFlagImg;
    public Image surfaceFlagImg;
    public Image medalImg;
    public Text compNameText;
    public Text compTimeText;
    public Text statusText;
    public Text registNumText;

    public CompetionInfo info;

    public void OnPointerClick(PointerEventData eventData)
    {
        Click();
    }

    public void Click()
    {
        // Needs SetContent to have set info; state 3 is the ended state in SetContent's switch.
        if (info.tags.Contains("enrolled")||info.state == 3)
        {
            CompetitionBasicUI.Instance.FetchLegsInfo(info.cid, () =>
            {
                CompetitionBasicUI.Instance.detailPanel.ShowConpetitionDetail(info);
            });

        }
        else
        {
            CompetitionBasicUI.Instance.introducePanel.ShowContent(info);
        }
    }

    public void SetContent(string id)
    {
        info = GameController.manager.compMan.GetCompInfo(id);
        Debug.Log(info);
        // A missing resource or detail texture deactivates the row, but its fields are still
        // filled below.
        if(info != null && GameController.manager.compMan.GetResource(info.symbol)!= null && GameController.manager.compMan.GetResource(info.symbol).detailSp != null)
        {

            Debug.Log("active true");
            gameObject.SetActiveFast(true);
        }
        else
        {
            gameObject.SetActiveFast(false);
        }

        if (info != null)
        {
            hotImg.gameObject.SetActive(info.tags.Contains("hot"));
            registFlagImg.gameObject.SetActive(info.tags.Contains("enrolled"));
            compNameText.text = info.name;
            compTimeText.text = Util.TimeStampToTimeStr(info.startTime, "yyyy-MM-dd")+
                " ~ " + Util.TimeStampToTimeStr(info.endTime, "yyyy-MM-dd");

            // States outside 0 to 3 leave statusText and its color unchanged.
            switch (info.state)
            {
                case 0:  //unstart
                    statusText.text = I18N.manager.GetText("BLS_116");
                    statusText.color = Util.ColorFromString("#FF723AFF");
                    break;
                case 1:  //registing
                    statusText.text = I18N.manager.GetText("BLS_117");
                    statusText.color = Util.ColorFromString("#FF723AFF");
                    break;
                case 2: //running
                    statusText.text = I18N.manager.GetText("BLS_118");
                    statusText.color = Util.ColorFromString("#32F769FF");
                    break;
                case 3:  //ended
                    statusText.text = I18N.manager.GetText("BLS_119");
                    statusText.color = Util.ColorFromString("#F84B5EFF");
                    break;
            }

            // The count is joined to the localized suffix with no separator added.
            registNumText.text = info.enrollNum + I18N.manager.GetText("BLS_826");

            // Any exception here, such as GetResource returning null, is swallowed, and the sprite
            // keeps its earlier value.
            try
            {
                Sprite sp = GameController.manager.compMan.GetResource(info.symbol).surfaceSp;
                if (sp != null)
                {
                    surfaceFlagImg.sprite = sp;
                }
            }
            catch
            {

            }
            try
            {
                Sprite sp = GameController.manager.compMan.GetResource(info.symbol).medalSp;
                if (sp != null)
                {
                    medalImg.sprite = sp;
                }
            }
            catch
            {

            }
        }
        else
        {
            Debug.LogError("Competition info is null!!");
        }
    }
}
