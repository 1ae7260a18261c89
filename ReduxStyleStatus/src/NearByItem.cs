/*
 * Draws one entry of the nearby-riders list from a position message, and a click on it moves the
 * camera to that rider. SetContent stores the message, sets the name and computes the distance to
 * the focused rider once. Update then restyles the row every frame depending on whether it is the
 * focused rider, fills in power-to-weight and the device icon, and flags the coach in
 * competitions. Missing profiles are requested at most every half second. A click switches the
 * view at once if the bike exists; otherwise it starts SwitchPlayer and sets the focus symbol when
 * that completes.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Utils;
using UnityEngine.EventSystems;
using Lanvevia.proto;

public class NearByItem : MonoBehaviour, IPointerClickHandler
{
    public SlideText nameText;
    public Text distanceText;
    public Text powerWeight;
    public Image deviceIcon;
    public Image competitionIcon;
    public Sprite[] sps;
    public Sprite[] compSps;
    public Image background;
    public RectTransform rectTansform;
    MsgUserPositionMessage posMsg;
    NearByType type;
    float timer;
    void Update()
    {
        if (posMsg == null)
        {
            return;
        }
        UpdateBasicUI();
        UpdateUserInfo();
        UpdateModeFlag();
    }

    void UpdateModeFlag()
    {
        // The competition icon shows only on a coach-type row that shares the local symbol. A
        // routeType of 0 picks the first sprite, and any other value picks the second.
        if (GameController.manager.CurMatchType == MatchType.Competition
            && GameUIControl.instance.nearByUI.selfSymbolInited
            && GameUIControl.instance.nearByUI.selfSymbol == posMsg.symbol
            && type == NearByType.coach)
        {
            competitionIcon.gameObject.SetActiveFast(true);
            competitionIcon.sprite = GameController.manager.compLegInfo.routeType == 0 ? compSps[0] : compSps[1];
        }
        else
        {
            competitionIcon.gameObject.SetActiveFast(false);
        }
    }

    void UpdateUserInfo()
    {
        sync_messages.UserInfo user = null;
        // The timer counts up every frame and resets only after a request, so profile requests go
        // out at most once per half second.
        timer += Time.deltaTime;
        // When the user is unknown but the half second has not passed, the else branch runs with
        // user null and changes nothing.
        if (!GameController.manager.TryGetUser(posMsg.id, out user) && timer > 0.5f)
        {
            timer = 0;
            NetworkController.manager.RequestUserProfile(new List<uint>() { posMsg.id });
            powerWeight.text = "--";
            deviceIcon.gameObject.SetActiveFast(false);
        }
        else
        {
            // Power-to-weight is shown only for the focused rider's row. For example, 210 W at 70
            // kg shows 3.0.
            if (user != null && posMsg.id == BikeManager.manager.GetFocusPlayer().bikeID)
            {
                powerWeight.text = ((float)posMsg.power / user.weight).ToString("0.0") + "<size=18>" + Util.GetUnit("W/kg") + "</size>";
                if (BikeManager.manager.GetFocusPlayer().recentRidingInfo != null)
                {
                    uint dv = BikeManager.manager.GetFocusPlayer().recentRidingInfo.device;
                    // Device values 0 and 6 hide the icon. Other values index sps starting from
                    // zero, so device 1 uses sps[0], and sps needs at least as many entries as the
                    // largest device value sent.
                    deviceIcon.gameObject.SetActiveFast(dv != 0 && dv != 6);
                    switch (dv)
                    {
                        case 0:
                        case 6:
                            break;
                        default:
                            deviceIcon.sprite = sps[(int)dv - 1];
                            break;
                    }
                }
            }
        }
    }

    void UpdateBasicUI()
    {
        // The focused rider's row is 80 tall, dark, with white text and power and device shown.
        // Every other row is 48 tall on a faint background with those hidden.
        if (posMsg.id == BikeManager.manager.GetFocusPlayer().bikeID) //自己
        {
            background.color = Utils.Util.ColorFromString("#232837", 1f);
            powerWeight.gameObject.SetActiveFast(true);
            deviceIcon.gameObject.SetActiveFast(true);
            distanceText.color = Color.white;
            deviceIcon.color = Color.white;
            nameText.Color = Color.white;
            powerWeight.color = Color.white;
            rectTansform.sizeDelta = new Vector2(rectTansform.sizeDelta.x, 80);
        }
        else if (posMsg.id != BikeManager.manager.GetFocusPlayer().bikeID)
        {
            nameText.Color = Utils.Util.ColorFromString("#35363C");
            distanceText.color = Utils.Util.ColorFromString("#35363C");
            background.color = Utils.Util.ColorFromString("#000000", 0.1f);
            powerWeight.gameObject.SetActiveFast(false);
            deviceIcon.gameObject.SetActiveFast(false);
            rectTansform.sizeDelta = new Vector2(rectTansform.sizeDelta.x, 48);
        }
        // In team workouts the coach's name color is set after the styling above, so it overrides
        // either branch.
        if (GameController.manager.CurMatchType == MatchType.TeamWorkout
            && posMsg.id == GameController.manager.eventManager.selectedInfo.regimentInfo.coachId)
        {
            nameText.Color = Utils.Util.ColorFromString("#CC4592");
        }
    }

    public void SetContent(MsgUserPositionMessage msg, NearByType t)
    {
        powerWeight.horizontalOverflow = HorizontalWrapMode.Overflow;
        type = t;
        posMsg = msg;
        sync_messages.UserInfo user = null;
        // Without a cached profile the name is blanked and the method returns, so the distance
        // keeps its old text until SetContent is called again.
        if (GameController.manager.TryGetUser(msg.id, out user))
        {
            nameText.Text = user.nickname;
        }
        else
        {
            nameText.Text = "";
            return;
        }
        MsgUserPositionMessage foucsMsg = BikeManager.manager.GetFoucsPosInNearBy();
        if (foucsMsg != null)
        {
            // The difference is cast to int before the comparison and the division. Under 1000 it
            // shows whole meters; otherwise it shows kilometers with one decimal. For example,
            // 1500 gives 1.5 km and -250 gives -250 m.
            if (Mathf.Abs((int)(msg.totalDistance - foucsMsg.totalDistance)) < 1000)
            {
                distanceText.text = ((int)(msg.totalDistance - foucsMsg.totalDistance)).ToString("0") + Util.GetUnit("m");
            }
            else
            {
                distanceText.text = ((int)(msg.totalDistance - foucsMsg.totalDistance) / 1000f).ToString("0.0") + Util.GetUnit("km");
            }
        }
        else
        {
            distanceText.text = "--";
        }
    }


    public void OnPointerClick(PointerEventData data)
    {
        if (posMsg == null)
        {
            return;
        }
        MBike bike = BikeManager.manager.GetPlayerById(posMsg.id);
        // targetBikeID is set even when the bike is not loaded yet, before either switch path
        // runs.
        BikeManager.manager.targetBikeID = posMsg.id;

        if (bike != null)
        {
            BikeManager.manager.SwitchPlayerView(bike);
            GameUIControl.instance.nearByUI.focusSymbol = posMsg.symbol;
        }
        else
        {
            // The coroutine runs on GameController.manager, so it keeps running if this row is
            // destroyed while the switch is in progress.
            GameController.manager.StartCoroutine(BikeManager.manager.SwitchPlayer(posMsg.id,
                () =>
                {
                    GameUIControl.instance.nearByUI.focusSymbol = posMsg.symbol;
                }));
        }
    }
}
