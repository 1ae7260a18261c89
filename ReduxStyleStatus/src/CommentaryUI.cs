/*
 * Drives the commentator overlay during a circle match. ShowPanel picks the panels for the match
 * type once and sets raceStart, which SetRankContent needs before it builds or refreshes rank rows
 * from combatMan.circleMatchRankList. Update writes the lap and time for the focused bike in
 * Elimanate and Team matches. The CombatStatus children found in Start form a fixed pool of detail
 * slots that rank rows claim and release through ChangeItemStatus, and statusShowCount tracks how
 * many are in use.
 */
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class CommentaryUI : MonoBehaviour
{
	public GameObject teamPanel;

	public GameObject eliminatePanel;

	public GameObject chasePanel;

	public GameObject right;

	public GameObject teamBottom;

	public Transform bottomContent;

	public GameObject statusBottom;

	public bool raceStart;

	/// <summary>
	/// Guards ShowPanel so its panel setup and start tweens run only once.
	/// </summary>
	private bool isShow;

	public CombatStatus[] combatArr;

	public Text _eliminateLapText;

	public Text _eliminateLapTimeText;

	public Text _isAddLap;

	public Image eliminateBg1;

	public Image eliminateBg2;

	public Text _teamLapText;

	public Text _teamTimeText;

	public Text _teamIsAddLap;

	public CommentaryRankItem rankPrefab;

	public Transform rightContent;

	public bool isRightCommentShow;

	/// <summary>
	/// Guards HideRightContent so the hide slide plays only once.
	/// </summary>
	private bool isHide;

	public List<CommentaryRankItem> list = new List<CommentaryRankItem>();

	/// <summary>
	/// Number of occupied CombatStatus slots; CommentaryRankItem won't open a new one once it
	/// reaches 6.
	/// </summary>
	public int statusShowCount;

	public void HideStatusBottom()
	{
		statusBottom.GetComponent<WholeCartoon>().CreateEndTween();
	}

	public void ShowPanel(CircleMatchType type)
	{
		if (!isShow)
		{
			teamPanel.SetActive(value: false);
			eliminatePanel.SetActive(value: false);
			chasePanel.SetActive(value: false);
			right.SetActive(value: false);
			if (type == CircleMatchType.Team)
			{
				teamPanel.SetActive(value: true);
				teamBottom.gameObject.SetActive(value: true);
				right.SetActive(value: true);
			}
			else if (type == CircleMatchType.Chase)
			{
				chasePanel.SetActive(value: true);
				chasePanel.GetComponent<WholeCartoon>().CreateStartTween();
			}
			else if (type == CircleMatchType.Elimanate)
			{
				eliminatePanel.SetActive(value: true);
				right.SetActive(value: true);
			}
			statusBottom.GetComponent<WholeCartoon>().CreateStartTween();
			isShow = true;
			raceStart = true;
		}
	}

	private void Start()
	{
		// All slots start hidden, and an inactive slot is what ChangeItemStatus treats as free.
		combatArr = bottomContent.GetComponentsInChildren<CombatStatus>();
		for (int i = 0; i < combatArr.Length; i++)
		{
			combatArr[i].gameObject.SetActive(value: false);
		}
	}

	private void Update()
	{
		MBike focusPlayer = BikeManager.manager.GetFocusPlayer();
		if (focusPlayer == null)
		{
			return;
		}
		Text lapText;
		Text timeText;
		Text addLapText;
		if (GameController.manager.combatMan.matchType == CircleMatchType.Elimanate)
		{
			lapText = _eliminateLapText;
			timeText = _eliminateLapTimeText;
			addLapText = _isAddLap;
		}
		else
		{
			// Chase matches show no lap or time here.
			if (GameController.manager.combatMan.matchType != CircleMatchType.Team)
			{
				return;
			}
			lapText = _teamLapText;
			timeText = _teamTimeText;
			addLapText = _teamIsAddLap;
		}
		if (focusPlayer.recentRidingInfo == null)
		{
			lapText.text = "--";
			timeText.text = "--";
			addLapText.gameObject.SetActive(value: false);
			eliminateBg1.gameObject.SetActive(value: true);
			eliminateBg2.gameObject.SetActive(value: false);
			return;
		}
		uint totalLap = GameController.manager.combatMan.totalLap;
		// The current lap is ridden distance over route length, rounded up. Example: 2500 over a
		// 1000 route gives 3, shown as 3/5 when totalLap is 5.
		float lap = Mathf.Ceil((float)focusPlayer.recentRidingInfo.totalDistance / focusPlayer.Tracker.route.totalDistance);
		lapText.text = lap + "/" + totalLap;
		timeText.text = UISceneGameCtrl.SecondToTimeString(GameController.manager.combatMan.theCtrl.ridingTime);
		if (GameController.manager.combatMan.isFinalAddLap)
		{
			eliminateBg1.gameObject.SetActive(value: false);
			eliminateBg2.gameObject.SetActive(value: true);
			addLapText.gameObject.SetActive(value: true);
		}
		else
		{
			eliminateBg1.gameObject.SetActive(value: true);
			eliminateBg2.gameObject.SetActive(value: false);
			addLapText.gameObject.SetActive(value: false);
		}
	}

	public void SetRankContent()
	{
		if (raceStart && (GameController.manager.combatMan.matchType == CircleMatchType.Team || GameController.manager.combatMan.matchType == CircleMatchType.Elimanate))
		{
			int count = list.Count;
			int count2 = GameController.manager.combatMan.circleMatchRankList.Count;
			for (int i = 0; i < count2; i++)
			{
				CommentaryRankItem commentaryRankItem = null;
				// Positions within the existing row count reuse the row already showing that
				// player id, so rows keep their objects as the order changes; positions past it
				// get a new row.
				if (i < count)
				{
					for (int j = 0; j < count; j++)
					{
						if (list[j].selfCmr.id == GameController.manager.combatMan.circleMatchRankList[i].id)
						{
							commentaryRankItem = list[j];
						}
					}
				}
				else
				{
					commentaryRankItem = Object.Instantiate(rankPrefab);
					commentaryRankItem.transform.SetParent(rightContent, worldPositionStays: false);
					list.Add(commentaryRankItem);
				}
				// Every row gets the leader's lap time to compute its gap.
				commentaryRankItem.setContent(GameController.manager.combatMan.circleMatchRankList[i], i, GameController.manager.combatMan.circleMatchRankList[0].lapTime, this);
			}
			// The slide-in plays only the first time rows exist.
			if (!isRightCommentShow && list.Count > 0)
			{
				PlayFirstSlide();
				isRightCommentShow = true;
			}
		}
	}

	/// <summary>
	/// Tweens are appended, so rows slide in one after another in list order; PlayFirstSlideHide
	/// runs them in reverse order.
	/// </summary>
	private void PlayFirstSlide()
	{
		Sequence sequence = DOTween.Sequence();
		foreach (CommentaryRankItem item in list)
		{
			sequence.Append(item.GetComponent<SlideCartoon>().CreateStartTween());
		}
	}

	private void PlayFirstSlideHide()
	{
		Sequence sequence = DOTween.Sequence();
		for (int i = list.Count - 1; i >= 0; i--)
		{
			sequence.Append(list[i].GetComponent<SlideCartoon>().CreateEndTween());
		}
	}

	public void HideRightContent()
	{
		if (!isHide)
		{
			isHide = true;
			PlayFirstSlideHide();
		}
	}

	public void ChangeItemStatus(MBike bike, bool show)
	{
		if (show)
		{
			// A new panel takes the first inactive slot; with every slot busy nothing opens and
			// the count stays the same.
			for (int i = 0; i < combatArr.Length; i++)
			{
				if (!combatArr[i].gameObject.activeSelf)
				{
					combatArr[i].setBike(bike);
					combatArr[i].gameObject.SetActive(value: true);
					statusShowCount++;
					break;
				}
			}
			return;
		}
		// Closing finds the slot by bikeID, clears its bike and frees it.
		for (int j = 0; j < combatArr.Length; j++)
		{
			if (combatArr[j].selfBike != null && combatArr[j].selfBike.bikeID == bike.bikeID)
			{
				combatArr[j].setBike(null);
				combatArr[j].gameObject.SetActive(value: false);
				statusShowCount--;
				break;
			}
		}
	}
}
