/*
 * Shows the list of activity rooms and tracks which one is selected. On each enable, a coroutine
 * shows the loading UI and polls once a second until network time is synced. It then requests the
 * room list over HTTP and passes the JSON to roomMan.ParseAllActRooms. The success callback only
 * sets changeUI, and Update then rebuilds the items from roomMan.actRooms.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using LitJson;
using SmartHTTP;
using UnityEngine;
using UnityEngine.UI;
using Utils;

public class MatchContainer : MonoBehaviour, IShortcutHandler
	{
		private void Start()
		{
			this.backBtn.onClick.AddListener(delegate
			{
				ReduxStyleStatus.GameStatusManager.Inst().GetReducer<ReduxStyleStatus.HomePageReducer>().ShowHomePage();
			});
		}

		private void OnEnable()
		{
			this.matchDes.Clear();
			this.GetDataFromNet();
			// Makes this the shortcut centre's current interface.
			ShortcutKeyCenter.center.currentInterface = this;
		}

		public void GetDataFromNet()
		{
			base.StartCoroutine(this.showMatchList());
		}

		private void OnDestroy()
		{
			base.StopAllCoroutines();
		}

		private IEnumerator showMatchList()
		{
			GameController.manager.loadingUI.ShowWithText("");
			while (NetworkController.manager.status != ConnectionStatus.TimeSynced)
			{
				yield return new WaitForSeconds(1f);
			}
			this.matchDes.gameObject.SetActive(false);
			yield return base.StartCoroutine(this.SendRoomListReq("/api/v1/room/activity", new MatchContainer.DataUpFunc(GameController.manager.roomMan.ParseAllActRooms)));
			GameController.manager.loadingUI.Hide();
			yield break;
		}

		private void Update()
		{
			// The HTTP callback only raises this flag, and the rebuild happens here on the next
			// frame.
			if (this.changeUI)
			{
				this.CreateMatchList();
				this.changeUI = false;
			}
		}

		private IEnumerator SendRoomListReq(string url_, MatchContainer.DataUpFunc fin)
		{
			string url = NetworkController.manager.HttpReqUrl + url_;
			yield return base.StartCoroutine((IEnumerator)SmartHTTP.SmartHTTP.GET(url, GameController.manager.serverToken, delegate(JsonData data)
			{
				fin(data);
				this.changeUI = true;
			}, delegate(long code)
			{
				// On failure only an error is logged; changeUI stays false, so the old list
				// remains.
				Debug.LogError("Send Room List Error");
			}, null));
			yield break;
		}

		/// <summary>
		/// Reuses existing items by index and instantiates more as needed. For example, with five
		/// items and three rooms, items 0 to 2 get new content, shown and keptCount end at 3, and
		/// items 3 and 4 are destroyed and removed from matchList.
		/// </summary>
		private void CreateMatchList()
		{
			if (GameController.manager.roomMan.actRooms.Count == 0)
			{
				// With no rooms, every item under content is deleted and the noMatch placeholder
				// is shown.
				this.content.transform.DeleteChildren(0);
				this.matchList.Clear();
				this.noMatch.gameObject.SetActive(true);
				return;
			}
			this.matchDes.gameObject.SetActive(true);
			int count = this.matchList.Count;
			int shown = 0;
			for (int i = 0; i < GameController.manager.roomMan.actRooms.Count; i++)
			{
				ActivityRoom activityRoom = GameController.manager.roomMan.actRooms[i];
				if (i < count)
				{
					this.matchList[i].setContent(activityRoom);
				}
				else
				{
					IndexMatchItem indexMatchItem = UnityEngine.Object.Instantiate<IndexMatchItem>(this.indexMatchItem);
					indexMatchItem.setContent(activityRoom);
					this.matchList.Add(indexMatchItem);
					indexMatchItem.transform.SetParent(this.content.transform, false);
					indexMatchItem.matchDes = this.matchDes;
					indexMatchItem.matchContainer = this;
				}
				shown++;
			}
			this.noMatch.gameObject.SetActive(false);
			int keptCount = shown;
			List<GameObject> list = new List<GameObject>();
			while (shown < count)
			{
				list.Add(this.matchList[shown].gameObject);
				shown++;
			}
			list.ForEach(delegate(GameObject c)
			{
				UnityEngine.Object.Destroy(c);
			});
			// Removes from the end so indices below keptCount stay valid while removing.
			for (int j = this.matchList.Count - 1; j >= 0; j--)
			{
				if (j >= keptCount)
				{
					this.matchList.RemoveAt(j);
				}
			}
			// Asks the first item to select itself with true; the early return ensures at least
			// one item exists here.
			this.matchList[0].ClickSelf(true);
		}

		public string GetLastMatchTime()
		{
			// Only the first room of actRooms is read; an empty list gives an empty string.
			if (GameController.manager.roomMan.actRooms.Count != 0)
			{
				ActivityRoom activityRoom = GameController.manager.roomMan.actRooms[0];
				long rstart = activityRoom.rstart;
				// rstart is in milliseconds. Integer division drops the sub-second part, and the
				// UTC time is converted to local time using the offset in effect at that instant.
				DateTime dateTime = CreateRoomDialog.JanFirst1970.AddSeconds((double)(rstart / 1000L));
				dateTime = dateTime.ToLocalTime();
				return dateTime.ToString("HH:mm");
			}
			return string.Empty;
		}

		public string GetLastMatchName()
		{
			if (GameController.manager.roomMan.actRooms.Count != 0)
			{
				ActivityRoom activityRoom = GameController.manager.roomMan.actRooms[0];
				return activityRoom.name;
			}
			return string.Empty;
		}

		public void ClickItem(ActivityRoom room, bool init = false)
		{
			this.currentRoom = room;
			for (int i = 0; i < this.matchList.Count; i++)
			{
				// Matching is by rid, so every item whose room has the same rid is activated with
				// init, and all others are deactivated.
				if (room.rid == this.matchList[i].room.rid)
				{
					this.matchList[i].ActivateSelf(init);
				}
				else
				{
					this.matchList[i].DeactivateSelf();
				}
			}
		}

		public bool canEnterMatch()
		{
			if (this.currentRoom == null)
			{
				return false;
			}
			long serverTime = NetworkController.manager.GetServerTime(Time.fixedTime);
			long msToStart = this.currentRoom.rstart - serverTime;
			// Anything starting within 1,800,000 ms (30 minutes) counts as enterable, including
			// rooms already started, whose difference is negative. For example, rstart 10,000,000
			// and server time 9,000,000 give 1,000,000, so the result is true.
			if (msToStart < 1800000L)
			{
				return true;
			}
			if (this.currentRoom.rstart < serverTime)
			{
				return false;
			}
			return false;
		}

		void IShortcutHandler.EscKeyOnClick()
		{
			// Esc closes the mode chooser if it is open; otherwise it triggers the back button,
			// which shows the home page.
			if (this.modeChooseGo.activeSelf)
			{
				this.modeChooseGo.SetActive(false);
				return;
			}
			this.backBtn.onClick.Invoke();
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

		public GameObject content;

		public MatchDes matchDes;

		public IndexMatchItem indexMatchItem;

		public GameObject noMatch;

		/// <summary>
		/// Holds the item shown for each room, in actRooms order; CreateMatchList trims it to the
		/// room count.
		/// </summary>
		private List<IndexMatchItem> matchList = new List<IndexMatchItem>();

		public ActivityRoom currentRoom;

		public Button backBtn;

		public GameObject modeChooseGo;

		public bool changeUI;

		private delegate void DataUpFunc(JsonData data);
	}
