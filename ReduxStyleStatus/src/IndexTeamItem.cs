/*
 * Fills one team row's labels from a TeamInfo, switches its colors between selected and normal,
 * and on a pointer click passes the team to the detail panel and the container. setContent must
 * run before ClickSelf, because ClickSelf reads the stored team's teamID. The isSelected flag is
 * set here, by ActivateSelf and DeactivateSelf.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using LitJson;
using SmartHTTP;

/// <summary>
/// Row in the team list showing status, a lock for private teams, and the user's relation to the
/// team.
/// </summary>
public class IndexTeamItem : MonoBehaviour, IPointerClickHandler {

    public Image backgroundImage;
    public Text nameText;
    public Text statusText;
    public Image lockImage;
    public Text leaderText;
    public Text authStatusText;
    public TeamDes teamDes;
    public TeamContainer teamContainer;

    public TeamInfo team;
    public bool isSelected;

    /// <summary>
    /// Text and icon colors use selectedColor or normalColor; the background colors are set with an
    /// alpha of 1 when active and 0.56 when normal, so an unselected row stays partly transparent.
    /// </summary>
    Color selectedColor = Utils.Util.ColorFromString("#1e160c");
    Color normalColor = Utils.Util.ColorFromString("#c8c8c8");
    Color bgActColor = Utils.Util.ColorFromString("#ffd843", 1);
    Color bgNorColor = Utils.Util.ColorFromString("#000000", 0.56f);
    
	public IndexTeamItem() {

	}

    public void setContent(TeamInfo t)
    {
        team = t;
        nameText.text = team.name;
        leaderText.text = t.creater;
        // An empty team name shows a placeholder; other status values leave the previous status
        // text unchanged.
        if (team.name == string.Empty)
        {
            nameText.text = "noname";
        }

        if (team.status == 0)
        {
            statusText.text = I18N.manager.GetText("Preparing");
        }
        else if (team.status == 1)
        {
            statusText.text = I18N.manager.GetText("Match");
        }
        else if (team.status == 2)
        {
            statusText.text = I18N.manager.GetText("Training");
        }
        else if (team.status == 3)
        {
            statusText.text = I18N.manager.GetText("StartFreeRiding");
        }

        // The lock icon is hidden for public teams and shown for private ones.
        lockImage.gameObject.SetActive(!team.isPublic);

        // Being the creator takes priority over only being joined; "CanJoin" shows only for teams
        // still preparing.
        if (t.isJoined && t.createrID == GameController.manager.userInfo.id)
        {
            authStatusText.text = I18N.manager.GetText("MyTeam");
        }
        else if (t.isJoined)
        {
            authStatusText.text = I18N.manager.GetText("AlreadyJoined");
        }
        else if (team.status == 0)
        {
            authStatusText.text = I18N.manager.GetText("CanJoin");
        }
        else {
            authStatusText.text = string.Empty;
        }

    }

    /// <summary>
    /// Passing init as true applies the highlight without playing the click sound.
    /// </summary>
    public void ActivateSelf(bool init=false) {
        this.isSelected = true;

        backgroundImage.color = bgActColor;
        nameText.color = selectedColor;
        leaderText.color = selectedColor;
        statusText.color = selectedColor;
        lockImage.color = selectedColor;
        authStatusText.color = selectedColor;
        if (!init)
            StaticSoundMan.manager.ClickSFX();
    }

    /// <summary>
    /// Only resets the colors and the flag, with no sound, so it can be called on every other row.
    /// </summary>
    public void DeactivateSelf() {
        this.isSelected = false;
        backgroundImage.color = bgNorColor;
        nameText.color = normalColor;
        leaderText.color = normalColor;
        statusText.color = normalColor;
        lockImage.color = normalColor;
        authStatusText.color = normalColor;
    }


    public void ClickSelf(bool init=false) {
        // Compared by teamID, so clicking the team already shown does nothing.
        if (teamDes.team != null && team.teamID == teamDes.team.teamID) {
            return;
        }

        // The detail panel is shown first, then the container is told of the click and receives
        // the same init flag.
        this.teamDes.Show(this.team);
        this.teamContainer.ClickItem(this.team, init);
    }

    /// <summary>
    /// A real pointer click always uses the default init of false.
    /// </summary>
    public void OnPointerClick(PointerEventData data) {
        ClickSelf();
    }
}
