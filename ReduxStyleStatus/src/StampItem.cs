/*
 * Shows one purchasable stamp pack. SetContent stores the info, picks a background sprite from the
 * pack value and fills the texts. The buy button passes the info to PayManager and, after payment,
 * refreshes the point count through StampsUI.FetchPoint.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class StampItem : MonoBehaviour
{
    public Button buyBtn;
    public Image backgroundImage;

    public List<Sprite> sps;
    public Text valueText;

    private StampInfo info;

    /// <summary>
    /// Maps the pack value to an index in sps; for example, 98 gives sps[2].
    /// </summary>
    Dictionary<int, int> dict = new Dictionary<int, int>()
    {
        {6, 0},
        {30, 1},
        {98, 2},
        {198, 3},
{328, 4},
        {648, 5},
    };
    
    void Start ()
    {
        buyBtn.onClick.AddListener(() =>
        {
            // The button does nothing until SetContent has been called.
            if(info == null)
                return;
            PayManager.manager.PayStamp(info, () =>
            {
                GameController.manager.stampsUI.FetchPoint(() =>
                {
                    GameController.manager.stampsUI.stampCountText.text = GameController.manager.userInfo.point.ToString();
                });
            });

        });
    }

    public void SetContent(StampInfo _info)
    {
        info = _info;
        // A value missing from dict, or an index past the end of sps, throws and leaves the
        // background with no sprite.
        try
        {
            backgroundImage.sprite = sps[dict[info.original]];
        }
        catch
        {
            backgroundImage.sprite = null;
        }
        valueText.text = info.original + "点券";
        buyBtn.GetComponentInChildren<Text>().text = info.original + "元购买";
    }
}
