/*
 * Avatar picker panel. Each time it is enabled it rebuilds a grid with one icon for every sprite
 * under Res/Avatar. The icon whose sprite name equals the user's current avatar becomes
 * selectedIcon in the shared IndexReducer status. The close button hides the panel through the
 * reducer. The change button sends the selected icon's aid to the server.
 */
using System;
using ReduxStyleStatus;
using UnityEngine;
using UnityEngine.UI;
using Utils;
public class AvatarAlert : MonoBehaviour
{

    public Transform content;
    public PlayerIconItem itemPrefab;
    public Button closeBtn, changeBtn;

    IndexReducer reducer;

    void OnEnable()
    {
        // Removes the icons from the last opening before adding new ones, so repeated openings do
        // not pile up duplicates.
        Util.DeleteChildren(content, 0);
        SetContent();
    }

    // Use this for initialization
    void Start()
    {
        reducer = GameStatusManager.Inst().GetReducer<IndexReducer>();
        closeBtn.onClick.AddListener(() =>
        {
            reducer.SetAvatarPanelStatus(false);
        });


        changeBtn.onClick.AddListener(() =>
        {
            NetworkController.manager.SendChangeAvatar(reducer.GetCurrentStatus().selectedIcon.aid);
        });
    }

    void SetContent()
    {
        try
        {

            var iconSpriteArr = Resources.LoadAll<Sprite>("Res/Avatar");
            for (int i = 0; i < iconSpriteArr.Length; i++)
            {
                var icon = Instantiate(itemPrefab);
                icon.SetContent(Util.GetAvatarID(iconSpriteArr[i].name));
                icon.transform.SetParent(content, false);

                if (GameController.manager.userInfo.avatar == iconSpriteArr[i].name)
                {
                    GameStatusManager.Inst().GetReducer<IndexReducer>().GetCurrentStatus().selectedIcon = icon;
                }
            }
        }
        catch (Exception e)
        {
            Debug.LogError(e);
        }
    }
}
