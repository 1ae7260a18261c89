/*
 * Fills one row of the final match results from a CircleMatchResult and pulls extra figures from
 * the combat manager: power and speeds from cmPlayerResults, body weight from members, and team
 * membership for coloring. In team matches the rank column carries the score tinted by team;
 * otherwise it shows the rank. Colors are applied after the text, so the local player's own row
 * replaces the team tint with selfColor, while commentate mode keeps whatever colors were set
 * before.
 */
using UnityEngine;
using sync_messages;
using UnityEngine.UI;
using Utils;

public class MatchResultItem : MonoBehaviour
{
    public Text rankText;
    public Text nameText;
    public Image countryImage;
    public Text weightText;
    public Text NPText;
    public Text avgSpeedText;
    public Text maxSpeedText;
    public Color selfColor;
    public Color othersColor;
    public Image createrFlag;
    public Image avatarBg;

    private Color whiteAvatartBgColor = Color.white;
    private Color redAvatartBgColor = Util.ColorFromString("#FC4253FF");
    private Color blueAvatartBgColor = Util.ColorFromString("#76A8FEFF");

    /// <summary>
    /// Fills one result row; in team matches the rank column shows the score instead, colored by
    /// team.
    /// </summary>
    public void setContent(CircleMatchResult cmr)
    {
        if (GameController.manager.combatMan.matchType == CircleMatchType.Team)
        {
            rankText.text = cmr.score.ToString();
            // The first entry in teamIdList is the red team and the second the blue, matching the
            // avatar colors.
            if (GameController.manager.combatMan.teamInfos[GameController.manager.combatMan.teamIdList[0]].players.Contains(cmr.id))
            {
                rankText.color = Util.ColorFromString("#FC4253FF");
            }
            else if (GameController.manager.combatMan.teamInfos[GameController.manager.combatMan.teamIdList[1]].players.Contains(cmr.id))
            {
                // A player found in neither of the two listed teams keeps the rank color it
                // already had.
                rankText.color = Util.ColorFromString("#76A8FEFF");
            }
        }
        else
        {
            rankText.text = cmr.rank.ToString();
        }
        nameText.text = cmr.name;
        UserInfo ui;
        if (GameController.manager.TryGetUser(cmr.id, out ui))
        {
            string mainEquip = ui.avatar;
            EquipResource resource = GameController.manager.equipMan.GetResourceByIdDirect(mainEquip);
            try
            {
                EquipMan.MakeSureResourceExist(resource);
                countryImage.sprite = resource.theIcon;
            }
            catch
            {
                countryImage.sprite = null;
            }
        }
        // A missing entry in cmPlayerResults is not an error: all three figures then show "--".
        CircleMatchPlayerResultInfo info = null;
        if(GameController.manager.combatMan.cmPlayerResults.TryGetValue(cmr.id,out info))
        {
            // Normalized power is rounded to whole watts, e.g. 245.6 gives "246w".
            NPText.text = info.NP.ToString("0")+"w";
            // Speeds are multiplied by 3.6, converting metres per second to km/h, e.g. 10 becomes
            // 36.0km/h.
            avgSpeedText.text = (info.avgSpeed * 3.6f).ToString("0.0")+"km/h";
            maxSpeedText.text = (info.maxSpeed * 3.6f).ToString("0.0") + "km/h";
        }
        else
        {
            NPText.text = "--";
            avgSpeedText.text = "--";
            maxSpeedText.text = "--";
        }
        // members must hold an entry for every result id, unlike the other lookups here, which
        // fall back to "--".
        weightText.text = GameController.manager.combatMan.members[cmr.id].weight.ToString()+"kg";
        // When commentating, the colors set earlier, including any team tint on the rank, are kept
        // for every row.
        if (!GameController.manager.combatMan.isCommentate)
        {
            // Only the local row recolors the rank; for others it keeps the team color set above.
            if (cmr.id == GameController.manager.userInfo.id)
            {
                rankText.color = selfColor;
                nameText.color = selfColor;
                weightText.color = selfColor;
                NPText.color = selfColor;
                avgSpeedText.color = selfColor;
                maxSpeedText.color = selfColor;
            }
            else
            {
                nameText.color = othersColor;
                weightText.color = othersColor;
                NPText.color = othersColor;
                avgSpeedText.color = othersColor;
                maxSpeedText.color = othersColor;
            }
        }
        // The creator flag is toggled only while a room exists; without one it keeps its previous
        // state.
        if(GameController.manager.combatMan.currentRoom != null)
            createrFlag.gameObject.SetActive(GameController.manager.combatMan.currentRoom.createrId == cmr.id);

        // The null-conditional turns a missing room into a null type, which matches no case, so
        // the avatar background is left as it was.
        switch (GameController.manager.combatMan.currentRoom?.type)
        {
            case 1:
                avatarBg.color = whiteAvatartBgColor;
                break;
            case 3:
                // Type 3 asks the combat manager's isRedTeam for this id; type 1 is always plain
                // white.
                avatarBg.color = GameController.manager.combatMan.isRedTeam(cmr.id)?redAvatartBgColor: blueAvatartBgColor;
                break;
            case 2:
                // Red goes only to the id of the first value enumerated from members; every other
                // row is blue.
                var key_list = GameController.manager.combatMan.members.Values.ToList();
                if (key_list[0].id == cmr.id)
                {
                    avatarBg.color = redAvatartBgColor;
                }
                else
                {
                    avatarBg.color = blueAvatartBgColor;
                }
                break;
            default:
                break;
        }
    }
}
