/*
 * Switches the Text on this object between normalColor and hoverColor as the pointer enters and
 * leaves it, and opens a fixed web page when it is clicked. The Text is fetched in Start, so it
 * must sit on the same object.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
public class SmartClickableText : MonoBehaviour, IPointerEnterHandler, IPointerClickHandler, IPointerExitHandler
{
    Text t;
    public Color normalColor;
    public Color hoverColor;
    void Start()
    {
        t = GetComponent<Text>();
    }
    void Update()
    {

    }
    void IPointerEnterHandler.OnPointerEnter(PointerEventData eventData)
    {
        t.color = hoverColor;
    }
    void IPointerClickHandler.OnPointerClick(PointerEventData eventData)
    {
        Application.OpenURL("http://www.vendor.example/faq.html");
    }

    void IPointerExitHandler.OnPointerExit(PointerEventData eventData)
    {
        t.color = normalColor;
    }
}
