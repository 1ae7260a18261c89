/*
 * Shows one team's details and members and sends team actions to the server: join, with a password
 * for private teams; leave, or remove a member; and dissolve. Show sets the buttons from
 * membership, creator and status, then requests the member list. Each successful request updates
 * TeamManager and sets changeUI here, on TeamContainer, or both, so the next Update redraws.
 * showDetails reuses TeamMemberItem rows by index, the same way TeamContainer reuses team rows.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using LitJson;
using SmartHTTP;
using UnityEngine;
using UnityEngine.UI;

public class TeamDes : MonoBehaviour
{
	public Text nameText;

	public Text memberText;

	public TeamInfo team;

	public GameObject content;

	public TeamMemberItem teamMemberItem;

	public List<TeamMemberItem> playerInfoList = new List<TeamMemberItem>();

	public Text statusText;

	public Button joinButton;

	public Button leaveButton;

	public Button dissolveButton;

	public TeamContainer teamContainer;

	public EnterTeamAlert enterTeamAlert;

	/// <summary>
	/// Static flag set when the user leaves on their own. It is reset to false if the leave request
	/// fails.
	/// </summary>
	public static bool leaveTeamBySelf = false;

	public TeamMemberItem selectedTeamMember;

	/// <summary>
	/// Set by network callbacks and consumed once per set by Update, which calls showDetails.
	/// </summary>
	public bool changeUI;

	public void JoinButtonOnClick()
	{
		// Public teams are joined at once with an empty password. Private teams open the password
		// alert, which later calls JoinTeamWithPwd.
		if (team.isPublic)
		{
			StartCoroutine(JoinTeam(string.Empty));
		}
		else
		{
			enterTeamAlert.AlertWithTeam(team);
		}
	}

	/// <summary>
	/// Returns the panel to a blank state: buttons hidden, texts cleared, member rows destroyed and
	/// the list emptied.
	/// </summary>
	public void resetData()
	{
		joinButton.gameObject.SetActive(false);
		leaveButton.gameObject.SetActive(false);
		dissolveButton.gameObject.SetActive(false);
		nameText.text = string.Empty;
		memberText.text = string.Empty;
		statusText.text = string.Empty;
		List<GameObject> list = new List<GameObject>();
		foreach (Transform item in content.transform)
		{
			list.Add(item.gameObject);
		}
		list.ForEach(delegate(GameObject child)
		{
			UnityEngine.Object.Destroy(child);
		});
		playerInfoList.Clear();
	}

	private void Update()
	{
		if (changeUI)
		{
			showDetails();
			changeUI = false;
		}
	}

	public void ObserveButtonOnClick()
	{
	}

	public void LeaveButtonOnClick()
	{
		leaveTeamBySelf = true;
		StartCoroutine(LeaveTeam(GameController.manager.userInfo.id));
	}

	public void DissolveButtonOnClick()
	{
		StartCoroutine(DissolveTeam());
	}

	/// <summary>
	/// Uses the same request as leaving. LeaveTeam sends the member's id only when it isn't the
	/// current user's id.
	/// </summary>
	public void RemoveSomeone(uint userID)
	{
		StartCoroutine(LeaveTeam(userID));
	}

	public void JoinTeamWithPwd(string password)
	{
		StartCoroutine(JoinTeam(password));
	}

	/// <summary>
	/// Buttons are decided in this order: membership, then the creator override, then team status,
	/// and finally a check for another joined team that hides all three.
	/// </summary>
	public void Show(TeamInfo t)
	{
		team = t;
		nameText.text = string.Empty;
		memberText.text = string.Empty;
		statusText.text = string.Empty;
		if (team.isJoined)
		{
			joinButton.gameObject.SetActive(false);
			leaveButton.gameObject.SetActive(true);
			statusText.text = I18N.manager.GetText("WaitForTeamLead");
		}
		else
		{
			joinButton.gameObject.SetActive(true);
			leaveButton.gameObject.SetActive(false);
		}
		// The creator sees only the dissolve button, whatever the joined flag says.
		if (GameController.manager.userInfo.id == team.createrID)
		{
			joinButton.gameObject.SetActive(false);
			leaveButton.gameObject.SetActive(false);
			dissolveButton.gameObject.SetActive(true);
			statusText.text = I18N.manager.GetText("WaitForTeamStart");
		}
		else
		{
			// A nonzero status hides join. With status 0, join is shown only when not already
			// joined.
			if (team.status != 0)
			{
				joinButton.gameObject.SetActive(false);
			}
			else if (!team.isJoined)
			{
				joinButton.gameObject.SetActive(true);
			}
			dissolveButton.gameObject.SetActive(false);
		}
		// Example: a user in team A viewing team B sees none of the three buttons.
		if (GameController.manager.teamMan.currentTeam != null && GameController.manager.teamMan.currentTeam.teamID != team.teamID)
		{
			joinButton.gameObject.SetActive(false);
			leaveButton.gameObject.SetActive(false);
			dissolveButton.gameObject.SetActive(false);
		}
		// Members are requested in the background and drawn later through changeUI.
		StartCoroutine(ShowTeamDetail(team));
	}

	private IEnumerator JoinTeam(string password)
	{
		// The body is "{}" without a password and {"passwd":"abc"} with the password "abc".
		string url = NetworkController.manager.HttpReqUrl + "/api/v1/team/" + team.teamID;
		StringBuilder sb = new StringBuilder();
		JsonWriter w = new JsonWriter(sb);
		w.WriteObjectStart();
		if (password != string.Empty)
		{
			w.WritePropertyName("passwd");
			w.Write(password);
		}
		w.WriteObjectEnd();
		byte[] bytes = Encoding.UTF8.GetBytes(sb.ToString());
		yield return StartCoroutine(SmartHTTP.SmartHTTP.POST(url, GameController.manager.serverToken, bytes, delegate
		{
			// Local state is updated only after the server accepts the request. Both this panel
			// and the team list redraw.
			GameController.manager.teamMan.JoinTeam(team);
			joinButton.gameObject.SetActive(false);
			leaveButton.gameObject.SetActive(true);
			dissolveButton.gameObject.SetActive(false);
			// The password alert is closed only when it supplied the password.
			if (password != string.Empty)
			{
				enterTeamAlert.gameObject.SetActive(false);
			}
			changeUI = true;
			teamContainer.changeUI = true;
		}, delegate(long code)
		{
			// A 403 response shows the wrong-password message. Other failure codes are ignored
			// here.
			if (code == 403)
			{
				GameController.manager.infoConfirmAlert.ShowWithText(I18N.manager.GetText("PwdError"));
			}
		}));
	}

	private void RefreshPlayerList()
	{
		StartCoroutine(ShowTeamDetail(team));
	}

	private IEnumerator LeaveTeam(uint userID)
	{
		string url = NetworkController.manager.HttpReqUrl + "/api/v1/leave/team";
		StringBuilder sb = new StringBuilder();
		JsonWriter w = new JsonWriter(sb);
		w.WriteObjectStart();
		// Leaving yourself sends "{}". Removing someone else sends {"id":userID}.
		if (userID != GameController.manager.userInfo.id)
		{
			w.WritePropertyName("id");
			w.Write(userID);
		}
		w.WriteObjectEnd();
		byte[] bytes = Encoding.UTF8.GetBytes(sb.ToString());
		yield return StartCoroutine(SmartHTTP.SmartHTTP.POST(url, GameController.manager.serverToken, bytes, delegate(JsonData data)
		{
			// Both branches update TeamManager and flag both redraws. Only leaving yourself also
			// resets the buttons so join is offered again.
			if (userID == GameController.manager.userInfo.id)
			{
				joinButton.gameObject.SetActive(true);
				leaveButton.gameObject.SetActive(false);
				dissolveButton.gameObject.SetActive(false);
				GameController.manager.teamMan.LeaveTeamWithID(team, userID);
				teamContainer.changeUI = true;
				changeUI = true;
			}
			else
			{
				GameController.manager.teamMan.LeaveTeamWithID(team, userID);
				changeUI = true;
				teamContainer.changeUI = true;
			}
		}, delegate(long data)
		{
			leaveTeamBySelf = false;
		}));
	}

	/// <summary>
	/// This parameter hides the field of the same name. The member list of the passed team is the
	/// one filled.
	/// </summary>
	private IEnumerator ShowTeamDetail(TeamInfo team)
	{
		string url = NetworkController.manager.HttpReqUrl + "/api/v1/team/" + team.teamID;
		yield return StartCoroutine(SmartHTTP.SmartHTTP.GET(url, GameController.manager.serverToken, delegate(JsonData data)
		{
			GameController.manager.teamMan.parseAllPlayers(data, team);
			changeUI = true;
		}, delegate
		{
		}));
	}

	private void showDetails()
	{
		int count = playerInfoList.Count;
		print("player count : " + count);
		int i;
		// Rows are reused by index. Extra rows past the member count are destroyed, and the list
		// is trimmed from the end.
		for (i = 0; i < team.playerInfoList.Count; i++)
		{
			if (i < count)
			{
				playerInfoList[i].setInfo(team.playerInfoList[i], team);
			}
			else
			{
				TeamMemberItem teamMemberItem = UnityEngine.Object.Instantiate(this.teamMemberItem);
				teamMemberItem.setInfo(team.playerInfoList[i], team);
				teamMemberItem.transform.SetParent(content.transform);
				teamMemberItem.transform.localScale = Vector3.one;
				teamMemberItem.transform.localPosition = Vector3.zero;
				teamMemberItem.teamDes = this;
				playerInfoList.Add(teamMemberItem);
			}
		}
		List<GameObject> list = new List<GameObject>();
		int keptCount = i;
		for (; i < count; i++)
		{
			list.Add(playerInfoList[i].gameObject);
		}
		list.ForEach(delegate(GameObject child)
		{
			UnityEngine.Object.Destroy(child);
		});
		for (int index = playerInfoList.Count - 1; index >= 0; index--)
		{
			if (index >= keptCount)
			{
				playerInfoList.RemoveAt(index);
			}
		}
		nameText.text = team.name;
		// For example, 3 members show "3" followed by the localized "Person" text.
		memberText.text = team.playerInfoList.Count + I18N.manager.GetText("Person");
	}

	private IEnumerator DissolveTeam()
	{
		string url = NetworkController.manager.HttpReqUrl + "/api/v1/dissolve/team";
		// The dissolve request is a GET. On success the team is removed locally, no team stays
		// joined and the list redraws. Failures are ignored.
		yield return StartCoroutine(SmartHTTP.SmartHTTP.GET(url, GameController.manager.serverToken, delegate
		{
			joinButton.gameObject.SetActive(false);
			leaveButton.gameObject.SetActive(false);
			dissolveButton.gameObject.SetActive(false);
			GameController.manager.teamMan.RemoveTeam(team);
			GameController.manager.teamMan.currentTeam = null;
			teamContainer.changeUI = true;
		}, delegate
		{
		}));
	}
}
