/*
 * Turns showText orange-yellow (1, 0.8, 0.2) while the pointer is over this element, and white
 * when it leaves, whatever its color was before.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class ItemHighlight : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{
    public Text showText;

    private Color highLightColor = new Color(1, 0.8f, 0.2f, 1);

    public void OnPointerEnter(PointerEventData eventData)
    {
        showText.color = highLightColor;
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        showText.color = Color.white;
    }
}
