/*
 * Fills one player row in a match list from a CombatMemberInfo. It looks up the avatar icon and
 * colours the text for self versus others. It also marks the creator and avatar colour using the
 * current room held by GameController.manager.combatMan.
 */
using UnityEngine;
using sync_messages;
using UnityEngine.UI;
using Utils;

public class MatchPlayerInfoItem : MonoBehaviour {

    public Text nameText;
    public Image countryImage;
    public Text weightText;
    public Text weightUnitText;
    public Color selfColor;
    public Color othersColor;
    public Image backgroundImage;
    public Image createrFlag;
    public Image avatarBg;

    private Color whiteAvatartBgColor = Color.white;
    private Color redAvatartBgColor = Util.ColorFromString("#FC4253FF");
    private Color blueAvatartBgColor = Util.ColorFromString("#76A8FEFF");

    public void setContent(CombatMemberInfo cmi)
    {
        nameText.text = cmi.nickname;
        UserInfo ui;
        // If the user is unknown, the icon keeps its previous sprite. Any exception while loading
        // the resource clears it instead.
        if (GameController.manager.TryGetUser(cmi.id, out ui))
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
        weightText.text = cmi.weight.ToString();
        // In commentate mode the text colours are left untouched.
        if (!GameController.manager.combatMan.isCommentate)
        {
            if (cmi.id == GameController.manager.userInfo.id)
            {
                nameText.color = selfColor;
                weightText.color = selfColor;
                weightUnitText.color = selfColor;
            }
            else
            {
                nameText.color = othersColor;
                weightText.color = othersColor;
                weightUnitText.color = othersColor;
            }
        }
        // Without a current room, the creator flag keeps whatever state it had.
        if (GameController.manager.combatMan.currentRoom != null)
            createrFlag.gameObject.SetActive(GameController.manager.combatMan.currentRoom.createrId == cmi.id);
        // The avatar background is only set when a current room exists.
        if (GameController.manager.combatMan.currentRoom != null)
        switch (GameController.manager.combatMan.currentRoom.type)
        {
            // Type 1 uses white and type 3 colours by team. Type 2 makes the member listed first
            // in members.Values red and everyone else blue. Other types keep the current colour.
            case 1:
                avatarBg.color = whiteAvatartBgColor;
                break;
            case 3:
                avatarBg.color = GameController.manager.combatMan.isRedTeam(cmi.id) ? redAvatartBgColor : blueAvatartBgColor;
                break;
            case 2:
                var key_list = GameController.manager.combatMan.members.Values.ToList();
                if (key_list[0].id == cmi.id)
                {
                    avatarBg.color = redAvatartBgColor;
                }
                else {
                    avatarBg.color = blueAvatartBgColor;
                }
                break;
            default:
                break;
        }
    }
}
