/*
 * Fills one road card from a RealMapLine with a thumbnail, title, type letter, up to five score
 * icons, player count, rank or not-joined text, a 3D badge, a lock and the corner tags, and it
 * keeps the line for later clicks. A pointer click, or a ClickSelf call from the list panel's
 * Enter key, stores the line id in SelectRoadReducer. It then asks HomePageReducer for either the
 * special or the regular detail view, depending on JHRiverManage.isSpecial.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System;
using ReduxStyleStatus;

public class RoadSelectItem : MonoBehaviour, IPointerClickHandler
{
    public Image thumbnail;
    public Text titleText;
    public Text numPlayerText;
    public Text typeText;
    public Text statusText;
    public Image[] icons;//m_icon_fire

    public Image icon3d;//m_icon_3d
    public GameObject recommendCornner;
    public GameObject seasonCornner;

    public Image lockImg;

    public RealMapLine line;

    public void SetContent(RealMapLine line, bool seasonRank = false, bool recom = false)
    {
        this.line = line;
        // Thumbnail errors are logged and swallowed so the rest of the card is still filled.
        try
        {
            EquipResource res = GameController.manager.equipMan.GetResourceByIdDirect(line.thumbId);
            EquipMan.MakeSureResourceExist(res);
            thumbnail.sprite = res.theIcon;
        }
        catch (Exception e)
        {
            Debug.Log(e);
        }

        titleText.text = line.name;
        // Only the first character of type is shown, so type needs at least one character or
        // Substring throws.
        typeText.text = line.type.Substring(0, 1);

        // Activates the first score icons out of five. For example, score 3 shows icons 0–2 and
        // hides 3–4, so icons needs at least five entries.
        for (int i = 0; i < 5; i++)
        {
            if (i < line.score)
            {
                icons[i].gameObject.SetActiveFast(true);
            }
            else
            {
                icons[i].gameObject.SetActiveFast(false);
            }
        }

        numPlayerText.text = line.finishedNum.ToString() + I18N.manager.GetText("RoadJoin");

        var userRank = line.getRank; // 我的排名
        // In season mode the season rank replaces the overall rank; any rank of 0 or below shows
        // the not-joined text.
        if (seasonRank)
        {
            userRank = line.getSeasonRank;
        }
        if (userRank > 0)
        {
            // A rank of 7 becomes the placeFore text, then "7", then the placeBack text.
            statusText.text = I18N.manager.GetText("placeFore") + userRank.ToString() + I18N.manager.GetText("placeBack");
        }
        else
        {
            statusText.text = I18N.manager.GetText("UnJoin");
        }

        icon3d.gameObject.SetActive(line.is3d);

        if (line.isHas)
        {
            lockImg.gameObject.SetActiveFast(false);
        }
        else
        {
            lockImg.gameObject.SetActiveFast(true);
        }
        
        // seasonRank , 赛季排行榜
        // now support isRecomm
        if (seasonRank)
        {
            recommendCornner.SetActive(false);
            seasonCornner.SetActive(true);
        }
        else
        {
            if (recom)
            {
                recommendCornner.SetActive(true);
                seasonCornner.SetActive(false);
            }
            else
            {
                recommendCornner.SetActive(false);
                seasonCornner.SetActive(false);
            }
        }
    }

    void IPointerClickHandler.OnPointerClick(PointerEventData eventData)
    {
        ClickSelf();
    }

    public void ClickSelf()
    {
        // The id is stored first because SelectRoadDetailPanel.OnEnable reads select_road_id to
        // choose which line to show.
        GameStatusManager.Inst().GetReducer<SelectRoadReducer>().SetSelectRoad(line.id);
        JHRiverManage jHRiverManage = JHRiverManage.Instance;
        if(jHRiverManage.isSpecial(line.id))
        {
            GameStatusManager.Inst().GetReducer<HomePageReducer>().ShowSelectRoadSpecial();
        } else
        {
            GameStatusManager.Inst().GetReducer<HomePageReducer>().ShowSelectRoadDetail();
        }
    }
}
