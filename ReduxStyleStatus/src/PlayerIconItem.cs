/*
 * One entry in the avatar grid. SetContent stores its aid and loads the matching sprite from
 * Res/Avatar. A click writes this item into IndexReducer's selectedIcon. Update polls that status
 * every frame and switches the background between pressColor and normalColor. The checkmark
 * instead follows the user's saved avatar, so it can mark a different item than the highlighted
 * one.
 */
using ReduxStyleStatus;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Utils;

public class PlayerIconItem : MonoBehaviour, IPointerClickHandler
{

    public Image background, checkmark, iconImage;
    public int aid;

    public Color normalColor;
    public Color pressColor;

    /// <summary>
    /// Holds the last highlight state that was applied, so the color is changed only when the
    /// selection changes.
    /// </summary>
    bool selected;

    IndexReducer reducer;

    // Use this for initialization
    void Start()
    {
        reducer = GameStatusManager.Inst().GetReducer<IndexReducer>();

    }

    public void SetContent(int selAid)
    {
        try
        {
            aid = selAid;
            Sprite iconSprite = Resources.Load<Sprite>("Res/Avatar/" + Util.GetAvatarString(selAid));
            iconImage.sprite = iconSprite;
        }
        catch
        {
            iconImage.sprite = null;
        }
    }

    void Update()
    {
        if (!selected && reducer.GetCurrentStatus().selectedIcon == this)
        {
            selected = true;
            background.color = pressColor;
        }
        else if (selected && reducer.GetCurrentStatus().selectedIcon != this)
        {
            selected = false;
            background.color = normalColor;
        }

        checkmark.gameObject.SetActiveFast(GameController.manager.userInfo.avatar == Util.GetAvatarString(aid));
    }


    public void OnPointerClick(PointerEventData eventData)
    {
        reducer.GetCurrentStatus().selectedIcon = this;
    }

}
