/*
 * Shows one rider's row in a team side panel. SetContent copies the name, leader badge, watts per
 * kilogram, heart rate and cadence from an MBike. Update recolors the row every frame depending on
 * whether the bike is the focused player, the current team's creator, or another rider. Clicking a
 * row that isn't focused switches the camera view to that bike.
 */
using UnityEngine;
using UnityEngine.UI;
using Utils;
using UnityEngine.EventSystems;

public class LeftTeamMemberItem : MonoBehaviour, IPointerClickHandler, IEventSystemHandler, IPointerEnterHandler, IPointerExitHandler
{
	public Text nameText;

	public Image leaderImage;

	public Text wkgText;

	public Text wkgUnitText;

	public Text BPMText;

	public Text BPMUnitText;

	public Text RPMText;

	public Text RPMUnitText;

	public Image background;

	/// <summary>
	/// The rider shown by this row, stored by SetContent and compared against the focused player in
	/// Update and on click.
	/// </summary>
	public MBike bike;

	private Color otherLeaderColor = Util.ColorFromString("#4ab9f2ff");

	public Image flagImage;

	private Color selectBgColor = Util.ColorFromString("#4ab9f2ff");

	private Color selectFontColor = Color.black;

	private Color normalBgcolor = Util.ColorFromString("#000000", 0.2f);

	private Color otherFontColor = Color.white;

	public void SetContent(MBike b)
	{
		bike = b;
		nameText.text = bike.userInfo.nickname;
		// The leader badge appears only when a team is joined and this rider created it.
		if (GameController.manager.teamMan.currentTeam != null && GameController.manager.teamMan.currentTeam.createrID == bike.userInfo.id)
		{
			leaderImage.gameObject.SetActive(true);
		}
		else
		{
			leaderImage.gameObject.SetActive(false);
		}
		// A weight of zero (within float tolerance) would make the division meaningless, so "--"
		// is shown instead. For example, Power 250 and weight 80 give 3.125, which the "0.0"
		// format shows as "3.1".
		if (Mathf.Approximately(bike.userInfo.weight, 0f))
		{
			wkgText.text = "--";
		}
		else
		{
			wkgText.text = (bike.Power / bike.userInfo.weight).ToString("0.0");
		}
		// Without recent riding data, both heart rate and cadence show "--".
		if (bike.recentRidingInfo != null)
		{
			BPMText.text = bike.recentRidingInfo.heartrate.ToString();
			RPMText.text = bike.recentRidingInfo.cadence.ToString();
		}
		else
		{
			BPMText.text = "--";
			RPMText.text = "--";
		}
	}

	private void Update()
	{
		// Because this runs every frame, the colors follow focus and leadership changes without
		// SetContent being called again.
		if (bike == BikeManager.manager.GetFocusPlayer())
		{
			flagImage.color = selectFontColor;
			nameText.color = selectFontColor;
			wkgText.color = selectFontColor;
			wkgUnitText.color = selectFontColor;
			BPMText.color = selectFontColor;
			BPMUnitText.color = selectFontColor;
			RPMText.color = selectFontColor;
			RPMUnitText.color = selectFontColor;
			background.color = selectBgColor;
		}
		else
		{
			// A rider who isn't focused but is the creator of the joined team gets the highlight
			// color on all texts. Every other rider gets white.
			if (GameController.manager.teamMan.currentTeam != null && bike.userInfo.id == GameController.manager.teamMan.currentTeam.createrID)
			{
				nameText.color = otherLeaderColor;
				wkgText.color = otherLeaderColor;
				wkgUnitText.color = otherLeaderColor;
				BPMText.color = otherLeaderColor;
				BPMUnitText.color = otherLeaderColor;
				RPMText.color = otherLeaderColor;
				RPMUnitText.color = otherLeaderColor;
			}
			else
			{
				nameText.color = otherFontColor;
				wkgText.color = otherFontColor;
				wkgUnitText.color = otherFontColor;
				BPMText.color = otherFontColor;
				BPMUnitText.color = otherFontColor;
				RPMText.color = otherFontColor;
				RPMUnitText.color = otherFontColor;
			}
			background.color = normalBgcolor;
		}
	}

	void IPointerClickHandler.OnPointerClick(PointerEventData eventData)
	{
		// Clicking the row that is already focused does nothing: no view switch and no click
		// sound.
		if (BikeManager.manager.GetFocusPlayer() != bike)
		{
			BikeManager.manager.SwitchPlayerView(bike);
			StaticSoundMan.manager.ClickSFX();
		}
	}

	void IPointerEnterHandler.OnPointerEnter(PointerEventData eventData)
	{
	}

	void IPointerExitHandler.OnPointerExit(PointerEventData eventData)
	{
	}
}
