/*
 * Fades a scroll bar's background and handle in or out, and reports drags on it to ChatUI.
 * HideSelf and ShowSelf only set the target state, and Update eases both colors toward it each
 * frame; ShowSelfImmediately snaps straight to the visible colors.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class HideScrollBar : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler
{
    private bool isShow = true;

    private Color32 bgNormalColor = new Color32(255, 255, 255, 255);
    private Color32 bgHideColor = new Color32(255, 255, 255, 0);
    private Color32 handleNormalColor = new Color32(255, 204, 51, 255);
    private Color32 handleHideColor = new Color32(255, 204, 51, 0);

    public float smooth = 8f;

    public Image bgImage;
    public Image handleImage;

    public ChatUI chatUI;

    // Use this for initialization
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {
        if (isShow)
        {
            // Lerp by deltaTime*smooth closes a fraction of the remaining gap each frame, about
            // 0.13 at 60 fps with smooth 8, so the fade slows as it nears the target.
            bgImage.color = Color.Lerp(bgImage.color, bgNormalColor, Time.deltaTime * smooth);
            handleImage.color = Color.Lerp(handleImage.color, handleNormalColor, Time.deltaTime * smooth);
        }
        else
        {
            bgImage.color = Color.Lerp(bgImage.color, bgHideColor, Time.deltaTime * smooth);
            handleImage.color = Color.Lerp(handleImage.color, handleHideColor, Time.deltaTime * smooth);
        }
    }

    public void HideSelf()
    {
        isShow = false;
    }

    public void ShowSelfImmediately()
    {
        bgImage.color = bgNormalColor;
        handleImage.color = handleNormalColor;
        isShow = true;
    }

    public void ShowSelf()
    {
        isShow = true;
    }

    public void OnBeginDrag(PointerEventData eventData)
    {
        chatUI.SetIsDraging(true);
    }

    /// <summary>
    /// Kept empty because Unity's event system picks the drag target by IDragHandler, and begin and
    /// end drag events go to that target.
    /// </summary>
    public void OnDrag(PointerEventData eventData)
    {

    }

    public void OnEndDrag(PointerEventData eventData)
    {
        chatUI.SetIsDraging(false);
    }
}
