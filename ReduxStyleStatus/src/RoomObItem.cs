/*
 * Shows one observer slot in the usergroup 3 column of the room panel. It works like a member
 * slot: SetContent swaps between nameText and enterText for filled or empty slots, an empty slot
 * joins as usergroup 3 when clicked, and the room creator can hover another observer to reveal
 * moveBtn for removing them.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using Utils;
using LitJson;

public class RoomObItem : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IPointerClickHandler
{
    public Text nameText;
    public Text enterText;
    public Button moveBtn;
    public Image outline;

    public CircleRoomInfo room;
    public CircleMemberInfo info;

    void Start()
    {
        moveBtn.onClick.AddListener(() =>
        {
            NetworkController.manager.SendCircleRoomRemovePlayer(
                room.tid,
                info.id
            );
        });
    }

    public void SetContent(CircleMemberInfo _info, CircleRoomInfo _room)
    {
        room = _room;
        info = _info;
        nameText.gameObject.SetActive(info != null);
        enterText.gameObject.SetActive(info == null);
        // moveBtn and the outline are reset on each refresh, so no hover state carries over to a
        // new occupant.
        moveBtn.gameObject.SetActive(false);
        outline.gameObject.SetActive(false);
        if (info != null)
        {
            nameText.text = info.nickname;
        }
    }

    public void OnPointerEnter(PointerEventData data)
    {
        if (info == null)
        {
            outline.gameObject.SetActive(true);
            return;
        }

        // The remove button appears only for the creator, and not over their own entry.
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

        NetworkController.manager.SendCircleRoomJoin(
            room.tid,
            3        // for ob
        );
    }
}
