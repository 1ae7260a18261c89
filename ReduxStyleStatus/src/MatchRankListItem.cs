/*
 * Shows one rider's row in the live match ranking. setContent writes the rank, avatar icon, name,
 * elimination marker and room-type avatar background, and looks up that rider's bike. The bike is
 * kept in selfBike, and Update uses it to recompute the distance gap to the local player every
 * frame, so setContent must run before the gap changes. When no bike is found for the id, Update
 * does nothing and the text written by setContent stays.
 */
using UnityEngine;
using UnityEngine.UI;
using sync_messages;
using Utils;

public class MatchRankListItem : MonoBehaviour
{

    public Text rankText;
    public Image countryImage;
    public Text nameText;
    public Text distanceText;
    public Sprite chaSpAct;
    public Sprite thaSpAct;
    public Sprite chaSpInact;
    public Sprite thaSpInact;

    public Image background;

    public Color32 normalColor;
    public Color32 selfColor;
    public Color32 failColor;
    public Color32 failCountryColor;

    public Text mText;
    public Text scoreText;

    public Image eliminatedImg;

    /// <summary>
    /// Bike of the rider this row shows, despite the name: for the local row it is the local
    /// player's own bike, and it is null when no bike was found for the id.
    /// </summary>
    private MBike selfBike;
    public Image avatarBg;

    private Color whiteAvatartBgColor = Color.white;
    private Color redAvatartBgColor = Util.ColorFromString("#FC4253FF");
    private Color blueAvatartBgColor = Util.ColorFromString("#76A8FEFF");

    /// <summary>
    /// Fills one live rank row and keeps the bike for that id so Update can refresh the gap.
    /// </summary>
    public void setContent(CircleMatchRank cmr)
    {
        rankText.text = cmr.rank.ToString();
        UserInfo ui = null;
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
        nameText.text = cmr.name;
        // Visibility is set afresh on every call, so a row once filled for the local player shows
        // the gap again when refilled for another rider.
        distanceText.gameObject.SetActive(true);
        mText.gameObject.SetActive(true);
        scoreText.gameObject.SetActive(false);
        // The local player's own row hides the distance gap.
        if (GameController.manager.userInfo.id == cmr.id)
        {
            distanceText.gameObject.SetActive(false);
            mText.gameObject.SetActive(false);
        }
        if (cmr.id == GameController.manager.userInfo.id)
        {
            background.color = selfColor;
            // The zero is written even though the text is hidden, matching what Update writes for
            // this row.
            distanceText.text = "0";
            selfBike = BikeManager.manager.GetPlayer();
        }
        else
        {
            background.color = normalColor;
            selfBike = BikeManager.manager.GetPlayerById(cmr.id);
            if (selfBike != null)
            {
                try
                {
                    // The gap is this rider's total distance minus the local player's, so riders
                    // ahead show positive numbers; any lookup failure shows "--".
                    distanceText.text = (selfBike.recentRidingInfo.totalDistance - BikeManager.manager.GetPlayer().recentRidingInfo.totalDistance).ToString("0");
                }
                catch
                {
                    distanceText.text = "--";
                }
            }
            else
            {
                // With no bike for this id the gap shows "--", and Update leaves it there because
                // selfBike is null.
                distanceText.text = "--";
            }
        }
        if (cmr.eliminated)
        {
            eliminatedImg.gameObject.SetActive(true);
            // Eliminated rows show the marker instead of the row background.
            background.enabled = false;
        }
        else {
            eliminatedImg.gameObject.SetActive(false);
            background.enabled = true;
        }

        // Room type picks the avatar background: 1 is white, 3 follows isRedTeam, and 2 gives red
        // only to the rider whose id matches the first value listed from members.
        switch (GameController.manager.combatMan.currentRoom.type)
        {
            case 1:
                avatarBg.color = whiteAvatartBgColor;
                break;
            case 3:
                avatarBg.color = GameController.manager.combatMan.isRedTeam(cmr.id) ? redAvatartBgColor : blueAvatartBgColor;
                break;
            case 2:
                var key_list = GameController.manager.combatMan.members.Values.ToList();
                if (key_list[0].id == cmr.id)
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

    // Update is called once per frame
    void Update()
    {
        if (selfBike == null)
        {
            return;
        }
        // The local row is recognised by comparing bikeID with the user id, and it always shows 0.
        if (selfBike.bikeID == GameController.manager.userInfo.id)
        {
            distanceText.text = "0";
        }
        else if (selfBike.recentRidingInfo != null)
        {
            try
            {
                // Each frame the gap is this bike's totalDistance minus the local bike's, rounded
                // to whole units: 1250.4 against 1000 shows 250. An exception while reading the
                // local bike falls back to "--".
                distanceText.text = ((float)selfBike.recentRidingInfo.totalDistance - (float)BikeManager.manager.GetPlayer().recentRidingInfo.totalDistance).ToString("0");
            }
            catch
            {
                distanceText.text = "--";
            }
        }
        else
        {
            // A bike without recentRidingInfo shows "--" for as long as it has none.
            distanceText.text = "--";
        }
    }
}
