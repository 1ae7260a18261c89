/*
 * One row of the commentary ranking list, filled by CommentaryUI.SetRankContent from a
 * CircleMatchRank. It shows rank, name, avatar icon, live speed and a lap time or gap to the
 * leader, and colours the avatar background by room type. It toggles a detail status panel for its
 * bike through CommentaryUI.ChangeItemStatus, and each frame the selected flag follows the camera
 * focus.
 */
using sync_messages;
using UI;
using UnityEngine;
using UnityEngine.UI;
using Utils;

public class CommentaryRankItem : MonoBehaviour
{
	public Image timeBg;

	public Text timeText;

	public Text rankText;

	public Image countryImage;

	public Text nameText;

	public Text speedText;

	public Color firstPlaceColor;

	public Color otherColor;

	public Sprite detailActSp;

	public Sprite detialInactSp;

	public Sprite chaSpAct;

	public Sprite thaSpAct;

	public Image selectedFlag;

	public Image topImage;

	public Sprite actBtnSp;

	public Sprite inactBtnSp;

	public Image buttonImage;

	public Button showDetailPanel;

	public Button selectButton;

	public CircleMatchRank selfCmr;

	private CommentaryUI commentaryUI;

	public Image avatarBg;

	private MBike selfBike;

	private bool isOpen;

	private Color whiteAvatartBgColor = Color.white;

	private Color redAvatartBgColor = Util.ColorFromString("#FC4253FF");

	private Color blueAvatartBgColor = Util.ColorFromString("#76A8FEFF");

	public void setContent(CircleMatchRank cmr, int index, float firstPlaceTime, CommentaryUI ui)
	{
		selfCmr = cmr;
		commentaryUI = ui;
		topImage.gameObject.SetActive(cmr.eliminated);
		timeBg.gameObject.SetActive(!cmr.eliminated);
		// An eliminated rider loses its open detail panel, which frees a slot in CommentaryUI's
		// status count.
		if (isOpen && cmr.eliminated)
		{
			isOpen = false;
			buttonImage.sprite = inactBtnSp;
			commentaryUI.ChangeItemStatus(selfBike, show: false);
		}
		rankText.text = cmr.rank.ToString();
		UserInfo value;
		// If the user is unknown the icon keeps its previous sprite; a resource that fails to load
		// clears it.
		if (GameController.manager.TryGetUser(cmr.id, out value))
		{
			string avatarId = value.avatar;
			EquipResource resourceByIdDirect = GameController.manager.equipMan.GetResourceByIdDirect(avatarId);
			try
			{
				EquipMan.MakeSureResourceExist(resourceByIdDirect);
				countryImage.sprite = resourceByIdDirect.theIcon;
			}
			catch
			{
				countryImage.sprite = null;
			}
		}
		nameText.text = cmr.name;
		MBike playerById = BikeManager.manager.GetPlayerById(cmr.id);
		if (playerById != null)
		{
			speedText.text = (playerById.Speed * 3.6f).ToString("0");
		}
		else
		{
			speedText.text = "--";
		}
		selfBike = playerById;
		// This overrides the eliminated check above: the time background ends visible exactly when
		// lapTime is nonzero.
		if (cmr.lapTime == 0f)
		{
			timeBg.gameObject.SetActive(value: false);
		}
		else
		{
			timeBg.gameObject.SetActive(value: true);
		}
		if ((bool)playerById)
		{
			// The leader shows its own lap time; others show the gap to firstPlaceTime. Example:
			// leader 62.0, this row 65.5 gives a gap of 3.5 with a + prefix, and a smaller time
			// gives - and the absolute gap.
			if (index == 0)
			{
				timeText.text = UISceneGameCtrl.SecondToTimeString(cmr.lapTime);
				timeText.color = firstPlaceColor;
			}
			else
			{
				float gap = cmr.lapTime - firstPlaceTime;
				if (gap > 0f)
				{
					timeText.text = "+" + UISceneGameCtrl.SecondToMin00TimeString(gap);
				}
				else
				{
					timeText.text = "-" + UISceneGameCtrl.SecondToMin00TimeString(0f - gap);
				}
				timeText.color = otherColor;
			}
		}
		// Room type 1 is white, 3 colours by team, 2 gives the first entry of combatMan.members
		// one colour and everyone else the other; other types leave the colour unchanged.
		switch (GameController.manager.combatMan.currentRoom.type)
		{
		case 1:
			avatarBg.color = whiteAvatartBgColor;
			break;
		case 3:
			avatarBg.color = (GameController.manager.combatMan.isRedTeam(cmr.id) ? redAvatartBgColor : blueAvatartBgColor);
			break;
		case 2:
			if (GameController.manager.combatMan.members.Values.ToList()[0].id == cmr.id)
			{
				avatarBg.color = redAvatartBgColor;
			}
			else
			{
				avatarBg.color = blueAvatartBgColor;
			}
			break;
		}
	}

	private void Update()
	{
		if (!selfBike)
		{
			return;
		}
		speedText.text = (selfBike.Speed * 3.6f).ToString("0");
		if (BikeManager.manager.GetFocusPlayer() == selfBike)
		{
			selectedFlag.gameObject.SetActive(value: true);
		}
		else
		{
			selectedFlag.gameObject.SetActive(value: false);
		}
	}

	private void Start()
	{
		// The panel opens only for bikes with a name tag and while fewer than 6 status panels are
		// shown.
		showDetailPanel.onClick.AddListener(delegate
		{
			if (!selfBike)
			{
				return;
			}
			if ((bool)selfBike.theNameTag)
			{
				if (isOpen)
				{
					isOpen = false;
					buttonImage.sprite = inactBtnSp;
					commentaryUI.ChangeItemStatus(selfBike, show: false);
				}
				else if (commentaryUI.statusShowCount < 6)
				{
					isOpen = true;
					buttonImage.sprite = actBtnSp;
					commentaryUI.ChangeItemStatus(selfBike, show: true);
				}
			}
		});
		selectButton.onClick.AddListener(delegate
		{
			if (BikeManager.manager.GetFocusPlayer() != selfBike)
			{
				BikeManager.manager.SwitchPlayerView(selfBike);
			}
		});
	}
}
