/*
 * Lists the available teams and drives the team detail panel. On enable it requests the team list
 * from the server, and TeamManager.ParseAllTeams replaces its stored lists. The success callback
 * then sets changeUI, so the next Update rebuilds the rows and selects the user's own team or the
 * first team. TeamDes also sets changeUI after join, leave and dissolve calls, so every rebuild
 * happens in Update. Refresh is throttled by a three-second timer, and Esc closes an open alert
 * before leaving for the home page.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using LitJson;
using SmartHTTP;
using UnityEngine;
using UnityEngine.UI;
using Utils;

public class TeamContainer : MonoBehaviour, IShortcutHandler
{
	/// <summary>
	/// Callback type that receives the parsed JSON response. SendTeamListReq invokes it before
	/// flagging a redraw.
	/// </summary>
	private delegate void DataUpFunc(JsonData data);

	public GameObject content;

	public TeamDes teamDes;

	public IndexTeamItem indexTeamItem;

	public List<IndexTeamItem> teamList = new List<IndexTeamItem>();

	public CreateTeamAlert createTeamAlert;

	public Button refreshButton;

	/// <summary>
	/// Seconds left until refresh is allowed again. RefreshButtonOnClick sets it to 3, and Update
	/// counts it down.
	/// </summary>
	public float refreshTimer;

	public Button createTeamBtn;

	public Button backButton;

	public GameObject noTeamBg;

	public EnterTeamAlert enterTeamAlert;

	/// <summary>
	/// Set by network callbacks here and in TeamDes. Update consumes it and rebuilds the list once
	/// per set.
	/// </summary>
	public bool changeUI;

	public bool canRefresh = true;

	public bool hasLoadedData;

	public void ShowSelf()
	{
	}

	public void HideSelf()
	{
	}

	/// <summary>
	/// The empty-list background stays visible until a response arrives. Registering as the current
	/// shortcut interface routes Esc to this container.
	/// </summary>
	private void OnEnable()
	{
		noTeamBg.SetActiveFast(true);
		GetDataFromNet();
		ShortcutKeyCenter.center.currentInterface = this;
	}

	/// <summary>
	/// Selects the row of the joined team. Nothing happens if no team is joined or the team isn't
	/// in the list, and init is passed on to ClickSelf.
	/// </summary>
	public void ClickMyTeam(bool init = false)
	{
		if (!(GameController.manager.teamMan.currentTeam == null))
		{
			for (int i = 0; i < teamList.Count; i++)
			{
				if (teamList[i].team.teamID == GameController.manager.teamMan.currentTeam.teamID)
				{
					teamList[i].ClickSelf(init);
					break;
				}
			}
		}
	}

	private void Start()
	{
		createTeamBtn.onClick.AddListener(CreateTeamButtonOnClick);
		backButton.onClick.AddListener(delegate
		{
			ReduxStyleStatus.GameStatusManager.Inst().GetReducer<ReduxStyleStatus.HomePageReducer>().ShowHomePage();
		});
		refreshButton.onClick.AddListener(RefreshButtonOnClick);
	}

	private void Update()
	{
		// The create button is shown only while no team is joined, and this is checked every
		// frame.
		if (GameController.manager.teamMan.currentTeam != null)
		{
			createTeamBtn.gameObject.SetActiveFast(false);
		}
		else
		{
			createTeamBtn.gameObject.SetActiveFast(true);
		}
		refreshTimer -= Time.deltaTime;
		// Once the 3 seconds set by a refresh run out, the button becomes clickable again.
		if (refreshTimer < 0f)
		{
			canRefresh = true;
			refreshButton.interactable = true;
		}
		if (changeUI)
		{
			CreateTeamList();
			changeUI = false;
		}
	}

	public void GetDataFromNet()
	{
		SendGetTeamListReq();
	}

	public void CreateTeamList()
	{
		// With no teams, every row and the detail panel are cleared and the empty background is
		// shown.
		if (GameController.manager.teamMan.teamLists.Count == 0)
		{
			List<GameObject> list = new List<GameObject>();
			// Children are gathered into a list first and then destroyed.
			foreach (Transform item in content.transform)
			{
				list.Add(item.gameObject);
			}
			list.ForEach(delegate(GameObject child)
			{
				UnityEngine.Object.Destroy(child);
			});
			teamList.Clear();
			teamDes.gameObject.SetActive(false);
			teamDes.resetData();
			noTeamBg.SetActiveFast(true);
		}
		else
		{
			noTeamBg.SetActiveFast(false);
			teamDes.gameObject.SetActive(true);
			teamDes.team = null;
			// Existing rows are reused by index. Example: 5 rows and 3 teams update rows 0–2 and
			// destroy rows 3–4. 2 rows and 4 teams update 2 rows and create 2 new ones.
			int count = teamList.Count;
			int i;
			for (i = 0; i < GameController.manager.teamMan.teamLists.Count; i++)
			{
				TeamInfo teamInfo = GameController.manager.teamMan.teamLists[i];
				if (i < count)
				{
					teamList[i].setContent(teamInfo);
				}
				else
				{
					IndexTeamItem indexTeamItem = UnityEngine.Object.Instantiate(this.indexTeamItem);
					indexTeamItem.setContent(teamInfo);
					teamList.Add(indexTeamItem);
					// After parenting, local scale and position are reset so the new row lays out
					// under content.
					indexTeamItem.transform.SetParent(content.transform);
					indexTeamItem.transform.localScale = Vector3.one;
					indexTeamItem.transform.localPosition = Vector3.zero;
					indexTeamItem.teamDes = teamDes;
					indexTeamItem.teamContainer = this;
				}
			}
			List<GameObject> surplus = new List<GameObject>();
			// i now equals the team count, so rows at this index and above are surplus.
			int keptCount = i;
			for (; i < count; i++)
			{
				surplus.Add(teamList[i].gameObject);
			}
			surplus.ForEach(delegate(GameObject child)
			{
				UnityEngine.Object.Destroy(child);
			});
			// Removing from the end keeps the lower indices valid while the loop runs.
			for (int index = teamList.Count - 1; index >= 0; index--)
			{
				if (index >= keptCount)
				{
					teamList.RemoveAt(index);
				}
			}
			// With no team joined, the first row is selected. Otherwise the joined team's row is
			// selected.
			if (GameController.manager.teamMan.currentTeam == null)
			{
				if (teamList.Count > 0)
				{
					teamList[0].ClickSelf(true);
				}
			}
			else
			{
				ClickMyTeam(true);
			}
		}
	}

	public void SendGetTeamListReq()
	{
		// The coroutine runs on GameController, so it keeps going if this object is disabled, and
		// this component's StopAllCoroutines doesn't stop it.
		GameController.manager.StartCoroutine(SendTeamListReq("/api/v1/team", GameController.manager.teamMan.ParseAllTeams));
	}

	private void OnDestroy()
	{
		StopAllCoroutines();
	}

	private IEnumerator SendTeamListReq(string url_, DataUpFunc fin)
	{
		string url = NetworkController.manager.HttpReqUrl + url_;
		// On success the data is parsed, a redraw is flagged and the home page reducer records a
		// loaded status. On failure the reducer records the failed status.
		yield return GameController.manager.StartCoroutine(SmartHTTP.SmartHTTP.GET(url, GameController.manager.serverToken, delegate(JsonData data)
		{
			fin(data);
			changeUI = true;
			ReduxStyleStatus.GameStatusManager.Inst().GetReducer<ReduxStyleStatus.HomePageReducer>().SetLoadedTeamInfoStatus(true, false);
			hasLoadedData = true;
		}, delegate
		{
			ReduxStyleStatus.GameStatusManager.Inst().GetReducer<ReduxStyleStatus.HomePageReducer>().SetLoadedTeamInfoStatus(false, true);
		}));
	}

	public void RefreshButtonOnClick()
	{
		// Refresh is locked for 3 seconds before the request goes out. Clicks during that time
		// only log.
		if (canRefresh)
		{
			canRefresh = false;
			refreshButton.interactable = false;
			refreshTimer = 3f;
			GetDataFromNet();
		}
		else
		{
			print("too fast");
		}
	}

	/// <summary>
	/// Activates the row with a matching teamID and deactivates every other row, so at most one
	/// team with that ID stays selected.
	/// </summary>
	public void ClickItem(TeamInfo team, bool init = false)
	{
		for (int i = 0; i < teamList.Count; i++)
		{
			if (team.teamID == teamList[i].team.teamID)
			{
				teamList[i].ActivateSelf(init);
			}
			else
			{
				teamList[i].DeactivateSelf();
			}
		}
	}

	public string GetJoinedTeamName()
	{
		if (GameController.manager.teamMan.currentTeam != null)
		{
			return GameController.manager.teamMan.currentTeam.name;
		}
		// With no joined team, a localized placeholder is returned.
		return I18N.manager.GetText("NoTeamNow");
	}

	public void CreateTeamButtonOnClick()
	{
		createTeamAlert.gameObject.SetActive(true);
	}

	void IShortcutHandler.EscKeyOnClick()
	{
		// Esc closes the create alert first, then the password alert, and only then acts as the
		// back button.
		if (createTeamAlert.gameObject.activeSelf)
		{
			createTeamAlert.closeBtn.onClick.Invoke();
		}
		else if (enterTeamAlert.gameObject.activeSelf)
		{
			enterTeamAlert.backBtn.onClick.Invoke();
		}
		else
		{
			backButton.onClick.Invoke();
		}
	}

	void IShortcutHandler.TabKeyOnClick()
	{
	}

	void IShortcutHandler.EnterKeyOnClick()
	{
	}

	void IShortcutHandler.ArrowKeyOnPress(KeyCode key)
	{
	}

	void IShortcutHandler.ArrowKeyOnRelease(KeyCode key)
	{
	}
}
