/*
 * Shows one leaderboard row for a route. SetContent copies a RouteListInfo's rank, nickname,
 * formatted time and avatar into the row's UI. A click stores the row in the static
 * RouteListUI.selectedItem, which each row checks every frame to toggle its outline.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using Utils;

public class RouteListItem : MonoBehaviour, IPointerClickHandler
{
    public Text rankText;
    public Image avatar;
    public Text nickname;
    public Text timeText;
    public Image outlineImage;
    public RouteListInfo info;
	// Update is called once per frame
	void Update () {
        // Checked every frame, so only the row equal to the shared selection shows its outline,
        // even when another row takes the selection.
        outlineImage.gameObject.SetActiveFast(RouteListUI.selectedItem==this);
	}
    Color yellowColor = Utils.Util.ColorFromString("#FBD074FF");
    Color grayColor= Utils.Util.ColorFromString("#888EBCFF");
    public void SetContent(RouteListInfo _info) {
        info = _info;
        // With null the field is cleared, but the texts and sprite keep their old values.
        if (info!=null) {
            rankText.text = info.rank + "";
            nickname.text = info.userInfo.nickname;
            timeText.text = ((float)info.time).SecondToStirngWithFormat("h:m:s:c");
            
            try
            {
                var banner = GameController.manager.equipMan.GetResourceByIdDirect(info.userInfo.avatar);
                EquipMan.MakeSureResourceExist(banner);
                avatar.sprite = banner.theIcon;
            }
            catch
            {
                avatar.sprite = null;
            }

            // Ranks 1 to 3 get yellowColor, for example rank 3; rank 4 and below get grayColor.
            if (info.rank <= 3)
            {
                rankText.color = yellowColor;
            }
            else {
                rankText.color = grayColor;
            }
        }
    }

    #region IPointerClickHandler 实现
    public void OnPointerClick(PointerEventData eventData)
    {
        RouteListUI.selectedItem = this;
    }
    #endregion
}
