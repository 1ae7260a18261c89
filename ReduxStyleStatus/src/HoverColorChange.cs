/*
 * Swaps the target text between normalColor and actColor as the pointer enters and leaves this
 * element, starting at normalColor.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class HoverColorChange : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{
    public Text target;
    public Color actColor;
    public Color normalColor;

    // Use this for initialization
    void Start()
    {
        target.color = normalColor;
    }

    // Update is called once per frame
    void Update()
    {

    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        target.color = actColor;
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        target.color = normalColor;
    }
}
