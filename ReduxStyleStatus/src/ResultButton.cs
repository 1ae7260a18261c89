/*
 * Highlights a result tab based on the static PlayerResultDataUI.selectedResultBtn. A click stores
 * this button there, and each button's Update compares itself with it, so on the next frame the
 * new choice highlights and the previous one reverts. Hovering shows the background only on
 * buttons that are not the current selection.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Utils;

public class ResultButton : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IPointerClickHandler
{

    public Image selectBg;

    public Text selectText;

    /// <summary>
    /// Records whether the highlight is applied, so Update changes visuals only when the selection
    /// state changes.
    /// </summary>
    private bool selected = false;

    void Update()
    {
        if(PlayerResultDataUI.selectedResultBtn == this && !selected)
        {
            selected = true;
            selectBg.gameObject.SetActiveFast(true);
            selectText.color = Utils.Util.ColorFromString("#222222FF");
        }
        else if(PlayerResultDataUI.selectedResultBtn != this && selected)
        {
            selected = false;
            selectBg.gameObject.SetActiveFast(false);
            selectText.color = Utils.Util.ColorFromString("#FFFFFFFF");
        }
    }

    void IPointerEnterHandler.OnPointerEnter(PointerEventData eventData)
    {
        if(PlayerResultDataUI.selectedResultBtn == this)
        {
            return;
        }
        selectBg.gameObject.SetActive(true);
    }

    void IPointerExitHandler.OnPointerExit(PointerEventData eventData)
    {
        if (PlayerResultDataUI.selectedResultBtn == this)
        {
            return;
        }
        selectBg.gameObject.SetActive(false);
    }

    void IPointerClickHandler.OnPointerClick(PointerEventData eventData)
    {
        PlayerResultDataUI.selectedResultBtn = this;
    }
}
