/*
 * A selectable option button in the road popup that shows the option's value text and highlights
 * itself with an outline and full-opacity text. The selection itself lives in the static
 * WayAlert.selected. Each button's Update compares itself against that field every frame to switch
 * its highlight on or off.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Utils;

public class WayBtn : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IPointerClickHandler
{
    public JHInfoDetail detail;
    public Text showText;
    public Image outline;
    bool selected = false;
    private WayAlert alert;

    public void SetContent(WayAlert a, JHInfoDetail d)
    {
        detail = d;
        alert = a;
        showText.text = d.value;
    }

    void Update()
    {
        if (WayAlert.selected == this && !selected)
        {
            selected = true;
            ActivateSelf();
        }

        if (WayAlert.selected != this && selected)
        {
            selected = false;
            DeactiveSelf();
        }
    }

    private void ActivateSelf()
    {
        outline.gameObject.SetActive(true);
        showText.color = Util.ColorFromString("#ffffff", 1f);
    }

    private void DeactiveSelf()
    {
        outline.gameObject.SetActive(false);
        showText.color = Util.ColorFromString("#ffffff", 0.7f);
    }

    /// <summary>
    /// Hover highlighting applies only to buttons that are not selected, so leaving the selected
    /// button keeps its highlight.
    /// </summary>
    public void OnPointerEnter(PointerEventData eventData)
    {
        if (WayAlert.selected == this)
        {
            return;
        }
        ActivateSelf();
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        if (WayAlert.selected == this)
        {
            return;
        }
        DeactiveSelf();
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        ClickSelf();
    }

    public void ClickSelf()
    {
        if (WayAlert.selected == this)
        {
            return;
        }
        WayAlert.selected = this;
        // Only type 2 options show the dropdown row; every other type hides it.
        alert.RefreshBottomUI(detail.type == 2);
    }
}
