/*
 * Fills one row of a member list with nickname, weight and a country flag, and alternates the
 * background sprite by row.
 */
using UnityEngine;
using UnityEngine.UI;

public class TeamInfoItem : MonoBehaviour {

    public Text nameText;

    public Text weightText;

    public Image countryImage;

    public Sprite chaSp;

    public Sprite thaSp;

    public Image backgroundImage;

    public Sprite deepBgSp;

    public Sprite simpleBgSp;

    public void setContent(CombatMemberInfo info, int index)
    {
        nameText.text = info.nickname;
        weightText.text = info.weight.ToString();
        if (info.country.ToLower() == "cn")
        {
            countryImage.sprite = chaSp;
        }
        else
        {
            countryImage.sprite = thaSp;
        }

        // Even rows take simpleBgSp and odd rows take deepBgSp, so index 0 is simple, 1 is deep
        // and 2 is simple again.
        if (index % 2 == 0)
        {
            backgroundImage.sprite = simpleBgSp;
        }
        else
        {
            backgroundImage.sprite = deepBgSp;
        }
    }


}
