/*
 * Opens the URL in pic_link when the image is clicked, and does nothing when the field is an empty
 * string.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class ClickAnnoImage : MonoBehaviour, IPointerClickHandler
{
    public string pic_link;
    public void OnPointerClick(PointerEventData data)
    {
        if (pic_link == string.Empty)
        {
            return;
        }

        Application.OpenURL(pic_link);
    }
}
