/*
 * Animates the experience bar after experience is gained. AddExp reads the membership level status
 * with and without the new points. It starts the slider at the old fill and moves it by the gained
 * fraction, adding whole bar lengths for each level crossed.
 */
using UnityEngine;
using UnityEngine.UI;
using Utils;

public class ExpCtrl : MonoBehaviour
{
    public Text expText;
    public Slider expSlider;
    public Text levelText;
    public Text expAddText;

    private int curLevel = 1;
    MemberShip.LevelStatus level_status;
    MemberShip.LevelStatus old_level_status;
    public void AddExp(int expAdd, int code = 0)
    {
        level_status = GameController.manager.memberShipInfo.CurrentLevelStatus;
        // Experience is lowered and then restored around the second read, so old_level_status
        // reflects the state before the gain. The two steps must stay paired to leave experience
        // unchanged.
        GameController.manager.memberShipInfo.experience -= expAdd;
        old_level_status = GameController.manager.memberShipInfo.CurrentLevelStatus;
        GameController.manager.memberShipInfo.experience += expAdd;
        int power = GameController.manager.memberShipInfo.experience;

        // The fill is the fraction of the level span, for example prev 100, next 200, current 150
        // gives 0.5.
        expSlider.value = (old_level_status.current_exp - old_level_status.prev_exp) * 1f / (old_level_status.next_exp - old_level_status.prev_exp);
        expText.text = "+" + expAdd.ToString("0");

        if (expAdd == 0)
        {
            expSlider.value = (power - level_status.prev_exp) * 1f / (level_status.next_exp - level_status.prev_exp);
        }
        else if (old_level_status.level == level_status.level)
        {
            // Within the same level the slider moves by the new fraction minus the old one.
            expSlider.AddExp((power - level_status.prev_exp) * 1f / (level_status.next_exp - level_status.prev_exp) - (old_level_status.current_exp - old_level_status.prev_exp) * 1f / (old_level_status.next_exp - old_level_status.prev_exp));
        }
        else
        {
            // When leveling up, the amount is the new fraction plus what is left of the old bar
            // plus one max for each skipped level. For example, old 0.5, new 0.25 and one level up
            // with max 1 gives 0.25 + 0.5 = 0.75. Toggling "scale" off and on retriggers the
            // Animator.
            expSlider.AddExp((power - level_status.prev_exp) * 1f / (level_status.next_exp - level_status.prev_exp) + expSlider.maxValue - expSlider.value + (level_status.level - old_level_status.level - 1) * expSlider.maxValue, () =>
            {
                GetComponent<Animator>().SetBool("scale", false);
                GetComponent<Animator>().SetBool("scale", true);
            });
        }
        
        expText.text = level_status.current_exp.ToString() + "/" + level_status.next_exp.ToString();
        levelText.text = "Lv" + level_status.level.ToString("0");

        curLevel = old_level_status.level;

        expAddText.text = I18N.manager.GetText("BLS_802") + expAdd.ToString("0");
    }

    public void ChangeLevel()
    {
    }
}
