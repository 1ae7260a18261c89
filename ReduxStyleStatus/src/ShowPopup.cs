using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// Shows the popup while the pointer is over this element and hides it when the pointer leaves.
/// </summary>
public class ShowPopup : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{
    public GameObject popup;
    public void OnPointerEnter(PointerEventData eventData)
    {
        popup.SetActive(true);
    }
    public void OnPointerExit(PointerEventData eventData)
    {
        popup.SetActive(false);
    }

    // Use this for initialization
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {

    }
}
