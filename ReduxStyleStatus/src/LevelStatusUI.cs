/*
 * Shows an experience gain on a level bar, using the shared membership info on
 * GameController.manager. setExp works out the level status before and after the gain and passes
 * the slider a delta in slider units. It then fills the level labels and, based on code, shows at
 * most one notice text. The CanvasGroup is fetched on the first setExp call, not in Start.
 */
using UnityEngine;
using UnityEngine.UI;
using Utils;

public class LevelStatusUI : MonoBehaviour
{
    public Slider expSlider;
    public Text expText;
    public GameObject expGo;
    public Text leftLvText;
    public Text rightLvText;
    public Text expTotalText;
    public Text fullExpText;
    public Text fullDisText;
    public Text vipText;
    private CanvasGroup cg;

    // Use this for initialization
    void Start()
    {
    }

    // Update is called once per frame
    void Update()
    {

    }

    public void setExp(int expAdd, bool isShow, int code = 0)
    {
        if (cg == null)
        {
            cg = GetComponent<CanvasGroup>();
        }
        // experience is lowered by expAdd only long enough to read the status it had before the
        // gain. It is then restored, so the net change is zero.
        var origin = GameController.manager.memberShipInfo.CurrentLevelStatus;
        GameController.manager.memberShipInfo.experience -= expAdd;
        var old = GameController.manager.memberShipInfo.CurrentLevelStatus;
        GameController.manager.memberShipInfo.experience += expAdd;

        var newExp = GameController.manager.memberShipInfo.experience;
        expText.text = "+" + expAdd.ToString("0");
        if (expAdd == 0)
        {
            // With no gain, the bar is set straight to the fraction of the current level. For
            // example, prev 100, next 200 and experience 150 give 0.5.
            expSlider.value = (newExp - origin.prev_exp) * 1f / (origin.next_exp - origin.prev_exp);
        }
        else
        {
            if (old.level == origin.level)
            {
                // On the same level, the delta is the new fraction minus the old one, e.g. 0.5 −
                // 0.2 = 0.3.
                expSlider.AddExp((newExp - origin.prev_exp) * 1f / (origin.next_exp - origin.prev_exp) -
                    (old.current_exp - old.prev_exp) * 1f / (old.next_exp - old.prev_exp));
            }
            else
            {
                // On a level-up, the delta is the rest of the current bar, plus one full bar per
                // skipped level, plus the fraction into the new level. Going from level 3 at 0.7
                // (max 1) to level 5 at 0.4 gives 0.3 + 1 + 0.4 = 1.7.
                expSlider.AddExp((newExp - origin.prev_exp) * 1f / (origin.next_exp - origin.prev_exp) +
                    expSlider.maxValue - expSlider.value + (origin.level - old.level - 1) * expSlider.maxValue);
            }
        }
        if (isShow)
        {
            cg.alpha = 1;
        }
        else
        {
            cg.alpha = 0;
        }
        leftLvText.text = origin.level.ToString();
        rightLvText.text = origin.next_level.ToString();
        expTotalText.text = origin.current_exp.ToString() + "/" + origin.next_exp.ToString();
        // 10000 shows vipText only when vid is positive, 10001 shows only fullDisText and 10002
        // shows only fullExpText. Any other code hides all three.
        if (code == 10000)
        {
            fullDisText.gameObject.SetActive(false);
            fullExpText.gameObject.SetActive(false);
            vipText.gameObject.SetActive(false);
            if (GameController.manager.memberShipInfo.vid > 0)
            {
                vipText.gameObject.SetActive(true);
            }
        }
        else if (code == 10001)
        {
            fullDisText.gameObject.SetActive(true);
            fullExpText.gameObject.SetActive(false);
            vipText.gameObject.SetActive(false);

        }
        else if (code == 10002)
        {
            fullDisText.gameObject.SetActive(false);
            fullExpText.gameObject.SetActive(true);
            vipText.gameObject.SetActive(false);
        }
        else
        {
            fullDisText.gameObject.SetActive(false);
            fullExpText.gameObject.SetActive(false);
            vipText.gameObject.SetActive(false);
        }
    }
}
