/*
 * Shows one player slot in the room panel and turns pointer input on it into room requests.
 * SetContent stores the member, room and usergroup that the handlers later use, and a null member
 * marks the slot empty. Hovering an empty slot outlines it, and clicking it asks to join that
 * usergroup. When the local user created the room, hovering another player's slot reveals moveBtn,
 * which asks to remove that player.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using Utils;
using LitJson;

public class RoomMemberItem : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IPointerClickHandler
{
    public Image avatarImage;
    public Text nameText;
    public Text levelText;
    public Image createrImage;
    public Button moveBtn;
    public Image backgroundImage;
    public CanvasGroup cg;
    public Image flagImage;
    public Image outline;

    /// <summary>
    /// The flag colors mark usergroup 1 red and usergroup 2 blue. The self backgrounds tint the
    /// local user's own slot.
    /// </summary>
    Color flagRedColor = Util.ColorFromString("#FC4253FF");
    Color flagBlueColor = Util.ColorFromString("#76A8FEFF");
    Color normalBgColor = Util.ColorFromString("#000000", 0.6f);
    Color selfBgRedColor = Util.ColorFromString("#542E29", 0.9f);
    Color selfBgBlueColor = Util.ColorFromString("#2C3A51", 0.9f);

    CircleMemberInfo info;
    CircleRoomInfo room;
    int usergroup;

    void Start()
    {
        // Reads room and info at click time, so it targets the member from the latest SetContent.
        moveBtn.onClick.AddListener(() =>
        {
            NetworkController.manager.SendCircleRoomRemovePlayer(
                room.tid,
                info.id
            );
        });
    }

    public void SetContent(CircleMemberInfo _info, CircleRoomInfo _room, int _usergroup)
    {
        info = _info;
        room = _room;
        usergroup = _usergroup;
        // An empty slot is hidden by alpha only. The GameObject stays active, so its pointer
        // handlers can still offer joining.
        cg.alpha = info == null ? 0 : 1;
        if (info != null)
        {
            // Any failure resolving the avatar resource leaves the sprite null instead of aborting
            // the rest of the refresh.
            try
            {
                var res = GameController.manager.equipMan.GetResourceByIdDirect(info.avatarId);
                EquipMan.MakeSureResourceExist(res);
                avatarImage.sprite = res.theIcon;
            }
            catch
            {
                avatarImage.sprite = null;
            }
            nameText.text = info.nickname;
            levelText.text = GameController.manager.memberShipInfo.GetLevel(info.experience).ToString();
            createrImage.gameObject.SetActive(info.id == _room.createrId);
            flagImage.gameObject.SetActive(room.type != 1);
            // A usergroup other than 1 or 2 keeps whatever flag color the slot had before.
            if (_usergroup == 1)
            {
                flagImage.color = flagRedColor;
            }
            else if (_usergroup == 2)
            {
                flagImage.color = flagBlueColor;
            }
            Debug.Log("room type : " + _room.type);
            if (_info.id == GameController.manager.userInfo.id)
            {
                // Own-slot tint: group 1 is blue in a type 1 room and red otherwise, group 2 is
                // blue, and anything else uses the normal background.
                switch (_usergroup)
                {
                    case 1:
                        if (room.type == 1)
                        {
                            backgroundImage.color = selfBgBlueColor;
                        }
                        else
                        {
                            backgroundImage.color = selfBgRedColor;
                        }
                        break;
                    case 2:
                        backgroundImage.color = selfBgBlueColor;
                        break;
                    default:
                        backgroundImage.color = normalBgColor;
                        break;
                }
            }
            else
            {
                backgroundImage.color = normalBgColor;
            }
        }
        else
        {
            backgroundImage.color = normalBgColor;
            flagImage.gameObject.SetActive(false);
        }
        // Every refresh hides moveBtn and the outline, clearing any hover state left from the
        // previous occupant.
        moveBtn.gameObject.SetActive(false);
        outline.gameObject.SetActive(false);
    }

    public void OnPointerEnter(PointerEventData data)
    {
        if (info == null)
        {
            outline.gameObject.SetActive(true);
            return;
        }

        // Only the room creator sees moveBtn, and never on their own slot.
        if (GameController.manager.userInfo.id == room.createrId && GameController.manager.userInfo.id != info.id)
        {
            moveBtn.gameObject.SetActive(true);
        }
    }


    public void OnPointerExit(PointerEventData data)
    {
        if (info == null)
        {
            outline.gameObject.SetActive(false);
            return;
        }
        if (GameController.manager.userInfo.id == room.createrId && GameController.manager.userInfo.id != info.id)
        {
            moveBtn.gameObject.SetActive(false);
        }
    }

    public void OnPointerClick(PointerEventData data)
    {
        if (info != null)
        {
            return;
        }

        // Clicks on an occupied slot return early. An empty slot requests to join its own
        // usergroup.
        NetworkController.manager.SendCircleRoomJoin(
            room.tid,
            usergroup
        );
    }
}
