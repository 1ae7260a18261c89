/*
 * Acts as one selectable avatar tile. It shows the sprite for its resource id and grows on hover,
 * and a click marks it as the selection by writing into the shared PersonalInfoReducer status.
 * Every tile polls that status in Update to switch between its normal, hover and selected looks.
 */
using Oma.FS.Communication;
using ReduxStyleStatus;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Utils;

public class IconItem : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IPointerClickHandler
{
    public Image iconImage;
    public Image outlineImage;
    /// <summary>
    /// Indexed 0 for normal, 1 for hover and 2 for selected, so at least three sprites are needed.
    /// </summary>
    public Sprite[] outlineSps;

    public string rid = string.Empty;
    public string aid = string.Empty;

    private PersonalInfoReducer reducer;

    private void Start()
    {
        reducer = GameStatusManager.Inst().GetReducer<PersonalInfoReducer>();
    }

    private bool selected;

    public void OnPointerEnter(PointerEventData data)
    {
        // The selected tile keeps its 120 size, so hover changes apply only to unselected tiles.
        if (reducer.GetCurrentStatus().selectedIcon == this)
        {
            return;
        }

        iconImage.rectTransform.sizeDelta = new Vector2(110, 110);
        outlineImage.sprite = outlineSps[1];
    }

    public void OnPointerExit(PointerEventData data)
    {
        if (reducer.GetCurrentStatus().selectedIcon == this)
        {
            return;
        }

        iconImage.rectTransform.sizeDelta = new Vector2(100, 100);
        outlineImage.sprite = outlineSps[0];
    }

    public Image check;

    public void OnPointerClick(PointerEventData data)
    {
        reducer.GetCurrentStatus().selectedIcon = this;
    }

    public void SetContent(string _rid, string _aid)
    {
        try
        {
            rid = _rid;
            aid = _aid;

            var res = GameController.manager.equipMan.GetResourceByIdDirect(_rid);
            EquipMan.MakeSureResourceExist(res);

            iconImage.sprite = res.theIcon;
        }
        catch
        {
            // Any failure to look up or load the resource leaves the tile blank instead of
            // throwing.
            iconImage.sprite = null;
        }
    }

    // Update is called once per frame
    void Update()
    {
        // The selected flag makes the resize run only on the frame the selection changes, not on
        // every frame.
        if (!selected && reducer.GetCurrentStatus().selectedIcon == this)
        {
            selected = true;
            iconImage.rectTransform.sizeDelta = new Vector2(120, 120);
            outlineImage.sprite = outlineSps[2];
        }
        else if (selected && reducer.GetCurrentStatus().selectedIcon != this)
        {
            selected = false;
            iconImage.rectTransform.sizeDelta = new Vector2(100, 100);
            outlineImage.sprite = outlineSps[0];
        }

        // The check mark follows the account's current avatar, whichever tile is selected.
        check.gameObject.SetActiveFast(rid == GameController.manager.userInfo.avatar);
    }
}
