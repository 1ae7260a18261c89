/*
 * One row of the title list: SetContent shows the title's name and lock state, a click selects its
 * tid through PersonalInfoReducer, and Update marks the row that matches the equipped title.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using ReduxStyleStatus;

public class TitleItem : MonoBehaviour, IPointerClickHandler
{
    public Text title;
    public Image lockIcon;
    public Image checkIcon;
    public Image bg;
    public EquipmentItem theItem;
    Color lockColor = Utils.Util.ColorFromString("#c8c8c8");
    Color unlockColor = Utils.Util.ColorFromString("#ffd843");
    void Start()
    {
        
    }

    public void SetContent(EquipmentItem eq)
    {
        title.text = eq.name;
        if (eq.state == 0)
        {
            lockIcon.enabled = true;
            title.color = lockColor;
        }
        else
        {
            lockIcon.enabled = false;
            title.color = unlockColor;
        }
        theItem = eq;
    }

    public void SetSelected(bool s)
    {
        bg.enabled = s;
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        GameStatusManager.Inst().GetReducer<PersonalInfoReducer>().SelectOneTitle(theItem.tid);
    }

    /// <summary>
    /// The match is by name text, not tid, and an empty equipped name marks nothing. Each frame
    /// this overwrites the text color set by SetContent, so only the equipped title keeps
    /// unlockColor and every other row shows lockColor whatever its state.
    /// </summary>
    void Update()
    {
        if (title.text == GameController.manager.userInfo.achievementInfo.name && GameController.manager.userInfo.achievementInfo.name != string.Empty)
        {
            checkIcon.gameObject.SetActive(true);
            title.color = unlockColor;
        }
        else
        {
            checkIcon.gameObject.SetActive(false);
            title.color = lockColor;
        }
    }
}
