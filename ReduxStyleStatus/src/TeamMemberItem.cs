/*
 * Draws one member row in the team detail list: name, FTP in watts, leader badge and color. It
 * also shows a delete button, but only to the team creator and only on other members' rows. The
 * button calls TeamDes.RemoveSomeone with this member's id.
 */
using Utils;
using UnityEngine;
using UnityEngine.UI;

public class TeamMemberItem : MonoBehaviour
{
	public Text nameText;

	public Text FTPText;

	public Image leaderImage;

	public Button deleteButton;

	public TeamMemberInfo info;

	public TeamInfo teamInfo;

	public TeamDes teamDes;

	private Color otherColor = Util.ColorFromString("#d8d8d8");

	private Color selfColor = Util.ColorFromString("#ffdb43");

	private Color leaderColor = Util.ColorFromString("#08bc84");

	public void setInfo(TeamMemberInfo i, TeamInfo t)
	{
		info = i;
		teamInfo = t;
		nameText.text = info.nickname;
		FTPText.text = info.FTP + "W";
		if (teamInfo.createrID == info.id)
		{
			leaderImage.gameObject.SetActive(true);
		}
		else
		{
			leaderImage.gameObject.SetActive(false);
		}
		// The order matters here. setIsLeader sets the base color, and setIsSelf then overrides it
		// for the user's own row, so a creator's own row shows the self color.
		setIsLeader(teamInfo.createrID == info.id);
		setIsSelf(GameController.manager.userInfo.id == info.id);
		if (teamInfo.createrID == GameController.manager.userInfo.id && GameController.manager.userInfo.id != info.id)
		{
			deleteButton.gameObject.SetActive(true);
		}
		else
		{
			deleteButton.gameObject.SetActive(false);
		}
		// Rows are reused across redraws, so old listeners are removed before adding one.
		// Otherwise a click would fire once per earlier setInfo call.
		deleteButton.onClick.RemoveAllListeners();
		deleteButton.onClick.AddListener(deleteButtonOnClick);
	}

	public void deleteButtonOnClick()
	{
		teamDes.RemoveSomeone(info.id);
	}

	public void setIsSelf(bool isSelf)
	{
		// There is no else branch, so other rows keep the color that setIsLeader just set.
		if (isSelf)
		{
			nameText.color = selfColor;
			FTPText.color = selfColor;
		}
	}

	public void setIsLeader(bool isLeader)
	{
		if (isLeader)
		{
			nameText.color = leaderColor;
			FTPText.color = leaderColor;
			leaderImage.enabled = true;
		}
		else
		{
			nameText.color = otherColor;
			FTPText.color = otherColor;
			leaderImage.enabled = false;
		}
	}
}
