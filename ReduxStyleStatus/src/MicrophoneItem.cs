/*
 * Shows one rider entry in the microphone picker: nickname, membership level and avatar icon for a
 * user id. A click sets the static MicrophoneUI.selectedItem, and every item checks it in Update
 * to switch its highlight, so only the selected one is lit. If the profile is not cached yet,
 * FetchUserInfo requests it every half second and fills in the content once it arrives.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class MicrophoneItem : MonoBehaviour, IPointerClickHandler
{
    public uint id;
    public Image photoImg;
    public Text nameText;
    public Text levelText;
    public Image highLightImg;
    bool selected = false;
    void Start()
    {
        highLightImg.enabled = false;
        StartCoroutine(FetchUserInfo());
    }

    void Update()
    {
        // Comparing against the static field lets a click on another item turn off this highlight
        // without the items referencing each other.
        if (selected && MicrophoneUI.selectedItem != this)
        {
            selected = false;
            highLightImg.enabled = false;
        }
        if (!selected && MicrophoneUI.selectedItem == this)
        {
            selected = true;
            highLightImg.enabled = true;
        }
    }

    IEnumerator FetchUserInfo()
    {
        int requestCount = 0;
        while (true)
        {
            // While id is zero the loop only waits, and no requests are counted.
            if (id != 0)
            {
                sync_messages.UserInfo user = null;
                if (!GameController.manager.TryGetUser(id, out user))
                {
                    NetworkController.manager.RequestUserProfile(new List<uint>() { id });
                    requestCount++;
                    // After five requests the loop gives up, leaving whatever content SetContent
                    // last set, which is blank if the user was unknown.
                    if (requestCount >= 5)
                    {
                        yield break;
                    }
                }
                else
                {
                    SetContent(id);
                    yield break;
                }
            }
            yield return new WaitForSecondsRealtime(0.5f);
        }
    }

    public void SetContent(uint _id)
    {
        id = _id;
        sync_messages.UserInfo user = null;
        if (GameController.manager.TryGetUser(id, out user))
        {
            nameText.text = user.nickname;
            levelText.text = GameController.manager.memberShipInfo.GetLevel(user.experience).ToString();
            EquipResource er = GameController.manager.equipMan.GetResourceByIdDirect(user.avatar);
            EquipMan.MakeSureResourceExist(er);
            photoImg.sprite = er.theIcon;
        }
        else
        {
            nameText.text = "";
            levelText.text = "";
            photoImg.sprite = null;
        }
    }

    public void OnPointerClick(PointerEventData data)
    {
        MicrophoneUI.selectedItem = this;
    }

}
