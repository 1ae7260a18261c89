/*
 * Hides the road popup when its background is clicked or HideSelf is called, and gives shortcut
 * focus back to the parent detail panel.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class WayAlertBg : MonoBehaviour, IPointerClickHandler
{
    public SelectRoadDetailPanel parent;

    void Start()
    {

    }

    void Update()
    {

    }

    public void HideSelf()
    {
        gameObject.SetActive(false);
        ShortcutKeyCenter.center.currentInterface = parent;
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        HideSelf();
    }
}
