using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A button whose fill colour is set from code (mainColor). Refresh(0) applies the colour;
/// Refresh(1) also takes the button out of its pressed look after a click.
/// </summary>
public class NGButton : Button
{
    public Color mainColor = Color.white;
    // fill while pressed, relative to mainColor
    public float pressedTint = 0.8f;

    public void Refresh(int state)
    {
        if (targetGraphic == null)
            targetGraphic = GetComponent<Image>();
        if (targetGraphic != null)
            targetGraphic.color = mainColor;
    }

    public override void OnPointerDown(UnityEngine.EventSystems.PointerEventData eventData)
    {
        base.OnPointerDown(eventData);
        if (targetGraphic != null && interactable)
            targetGraphic.color = new Color(mainColor.r * pressedTint, mainColor.g * pressedTint, mainColor.b * pressedTint, mainColor.a);
    }
}
