/*
 * Activates the team introduction panel and writes the two team names: the team at teamIdList[0]
 * goes on the left and the team at teamIdList[1] on the right.
 */
using UnityEngine;
using UnityEngine.UI;

public class TeamPlayerInfo :MonoBehaviour{


    public Text matchNameText;

    public Text matchTypeText;

    public ForwardTeamInfo leftTeam;

    public ForwardTeamInfo rightTeam;

    public TopCartoon topCartoon;

    public TypeCartoon typeCartoon;

    public Image bottomImage;

    public Text leftNameText;

    public Text rightNameText;

    bool isHide=false;

    public void Show()
    {
        this.gameObject.SetActive(true);
        // Both teams are expected to be in teamInfos; each side whose name text is assigned reads
        // the matched team's name.
        CircleMatchTeamInfo self = null;
        CircleMatchTeamInfo other = null;

        foreach(var cmTeam in GameController.manager.combatMan.teamInfos)
        {
            int teamId = cmTeam.Key;

            if (teamId == GameController.manager.combatMan.teamIdList[0])
            {
                self = GameController.manager.combatMan.teamInfos[teamId];
            }
            else if (teamId == GameController.manager.combatMan.teamIdList[1])
            {
                other = GameController.manager.combatMan.teamInfos[teamId];
            }
        }

        if (leftNameText != null) {
            leftNameText.text = self.name;
        }

        if (rightNameText != null) {
            rightNameText.text = other.name;
        }
    }

    public void Hide()
    {
        // Only records that the panel was hidden; it neither animates nor deactivates anything.
        if (!isHide)
        {
            isHide = true;
        }
    }
}
