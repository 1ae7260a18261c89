/*
 * Fills one result row for a player: score and name from the result, weight from the match's
 * member data, and optional ride statistics.
 */
using UnityEngine;
using UnityEngine.UI;

public class TeamResultItem : MonoBehaviour {

    public Text scoreText;

    public Text nameText;

    public Text weightText;

    public Text NPText;

    public Text avgSpeedText;

    public Text maxSpeedText;


    public Image backgroundImage;

    public Sprite deepBgSp;

    public Sprite simpleBgSp;

    public Color selfColor;

    public Color othersColor;

    public void setContent(CircleMatchResult cmr, int index)
    {
        scoreText.text = cmr.score.ToString();
        nameText.text = cmr.name;
        weightText.text = GameController.manager.combatMan.members[cmr.id].weight.ToString();

        CircleMatchPlayerResultInfo cmpr;
        // A player without a stats entry shows "--" in all three stat columns.
        if (GameController.manager.combatMan.cmPlayerResults.TryGetValue(cmr.id, out cmpr))
        {
            this.NPText.text = cmpr.NP.ToString();
            // Speeds are scaled by 3.6 and printed with one decimal, so an avgSpeed of 10 shows
            // "36.0".
            this.avgSpeedText.text = (cmpr.avgSpeed*3.6f).ToString("0.0");
            this.maxSpeedText.text = (cmpr.maxSpeed*3.6f).ToString("0.0");
        }
        else {
            this.NPText.text = "--";
            this.avgSpeedText.text = "--";
            this.maxSpeedText.text = "--";
        }

        if (index % 2 == 0)
        {
            backgroundImage.sprite = simpleBgSp;
        }
        else
        {
            backgroundImage.sprite = deepBgSp;
        }


        // Highlighting applies only outside commentary mode, where the row whose id matches
        // userInfo.id uses selfColor and every other row uses othersColor; in commentary mode the
        // colour is left as it was.
        if (!GameController.manager.combatMan.isCommentate)
        {
            if (cmr.id == GameController.manager.userInfo.id)
            {
                this.nameText.color = selfColor;
            }
            else
            {
                this.nameText.color = othersColor;
            }
        }
    }


}
