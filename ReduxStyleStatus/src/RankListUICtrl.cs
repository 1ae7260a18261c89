/*
 * Shows a leaderboard for each ranking type on its own scroll screen, with the screens laid side
 * by side in a horizontal strip. Awake fills every screen with pooled rows. Switch finds the
 * matching StageConfig to fill the header, moves the strip to the chosen screen, refills its rows
 * and scrolls to the top. Each frame, Update pins the strip in place, polls the rank data once a
 * second, eases the scroll toward a target set by ScrollViewToPlayer, and cancels that easing when
 * the wheel turns over the panel. primaryBikeRank links the refill and the scroll: it holds the
 * user's 1-based place, 0 for an extra self row, or -1.
 */
using UnityEngine;
using UnityEngine.UI;

public class RankListUICtrl : MonoBehaviour
{
	public ScrollRect rect;
	public RectTransform list;
	public RectTransform screenMan;
	public string type = "looping";
	public bool direction = true;
	public ScrollRect[] screens;
	public RectTransform[] allList;
	float singleScreenwidth;
	float targetPos;
	public int screenCount;
	public int currentScreenId;
	// for optimization
	RectTransform selfRectT;
	public RankListItem prefab;
	float itemHeight;
	public float recreateTimeDelta;
	public int primaryBikeRank = -1;
	public int rankAvaiableCount = 100;
	public Image Icon;
	public I18NText Title;
	public Text avgSlope, totalDistance;
	public Text placeText;
	public Image background;
	public Sprite[] typeSprite;
	public Color[] typeColor;
	public string[] rankTypes = { "looping", "sprinting", "climbing" };
	void InitScreen()
	{
		screens = screenMan.GetComponentsInChildren<ScrollRect>();
		allList = new RectTransform[screens.Length];
		for (int i = 0; i < screens.Length; ++i)
		{
			allList[i] = screens[i].transform.GetChild(0).GetComponent<RectTransform>();
			// Each screen gets 101 inactive rows up front. ReCreateRankList only fills rows that
			// already exist, so entries past the 101st are never shown.
			for (var j = 0; j < 101; ++j)
			{
				RankListItem ritem = Instantiate<RankListItem>(prefab);
				ritem.transform.SetParent(allList[i], false);
				ritem.gameObject.SetActive(false);
			}
		}

		screenCount = screens.Length;
		currentScreenId = 0;
		// Stride between neighbouring screens is the screen width plus the group spacing; for
		// example, width 800 and spacing 20 give 820, so screen 2 sits at -1640.
		singleScreenwidth = screens[0].GetComponent<LayoutElement>().preferredWidth + screenMan.GetComponent<HorizontalLayoutGroup>().spacing;
	}

	void SwapScreenToIdx(int targetId)
	{ 
		// The strip moves left by whole strides for currentScreenId, and rect and list, which the
		// scroll and refill code use, are pointed at that screen's views.
		targetPos = -currentScreenId * singleScreenwidth;
		rect = screens[currentScreenId];
		list = allList[currentScreenId];
	}

	public void NextRank()
	{
		currentScreenId += 1;
		if (currentScreenId >= screenCount)
		{
			currentScreenId = 0;
		}
		// The screen index also picks the entry in rankTypes, typeSprite and typeColor, so these
		// arrays must stay in the same order as the screens.
		type = rankTypes[currentScreenId];
		Switch(type, direction);
	}

	public void PrevRank()
	{
		currentScreenId -= 1;
		if (currentScreenId < 0)
		{
			currentScreenId = screenCount - 1;
		}
		type = rankTypes[currentScreenId];
		Switch(type, direction);
	}
	void UpdateScreen()
	{
		screenMan.anchoredPosition = new Vector2(targetPos, screenMan.anchoredPosition.y);
	}

	public void Switch(string type, bool direction)
	{
		StageConfig conf = null;
		StageConfig[] confs = SceneConfigObj.instance.stageConfigs.GetComponentsInChildren<StageConfig>();
		foreach (var cur in confs)
		{
			// There is no break, so if several configs match, the last one found supplies the
			// header.
			if (type == cur.type && direction == cur.direction)
			{
				conf = cur;
			}
		}
		if (conf != null)
		{
			Icon.sprite = typeSprite[currentScreenId];
			background.color = typeColor[currentScreenId];
			Title.key = conf.RankTitle;
			Title.Reset(I18N.manager);
			// 单位转换
			avgSlope.text = conf.avgSlope.ToString("0.00") + "%";
			// Distances under 10000 are shown in metres, e.g. 8500 becomes "8500.0M"; from 10000
			// up they are divided by 1000 and shown with KM.
			if (conf.totalDistance < 10000)
			{
				totalDistance.text = conf.totalDistance.ToString("0.0") + "M";
			}
			else
			{
				totalDistance.text = (conf.totalDistance / 1000).ToString("0.0") + "KM";
			}
		}
		this.type = type;
		this.direction = direction;
		// update targetPosition
		int idx = 0;
		for (idx = 0; idx < rankTypes.Length; ++idx)
		{
			if (type == rankTypes[idx])
			{
				break;
			}
		}
		SwapScreenToIdx(idx);
		// The refill is forced because list now points at a different screen whose rows may hold
		// another type's data, even if the source is not dirty.
		ReCreateRankList(true);
		ResetScroll();
	}

	public void ResetScroll()
	{
		rect.verticalNormalizedPosition = 1.0f;
		// -1 is below Update's -0.01 threshold, so this stops any pending eased scroll.
		targetScrollValue = -1;
	}
	public void ScrollViewToPlayer()
	{
		if (primaryBikeRank > 0)
		{
			float oldScroll = rect.verticalNormalizedPosition;
			// The content offset puts the user's row five rows below the top; for rank 20 and an
			// itemHeight of 60 this is 60 * 15 = 900.
			float targetPos = itemHeight * (primaryBikeRank - 1 - 4);
			// The content is moved only to read the normalized position it produces, which is
			// clamped to 0..1 and stored as the target. The old scroll is then restored so that
			// Update eases toward the target instead of jumping.
			list.anchoredPosition = new Vector2(list.anchoredPosition.x, targetPos);
			if (rect.verticalNormalizedPosition < 0)
				rect.verticalNormalizedPosition = 0;
			if (rect.verticalNormalizedPosition > 1)
				rect.verticalNormalizedPosition = 1;
			targetScrollValue = rect.verticalNormalizedPosition;
			rect.verticalNormalizedPosition = oldScroll;
		}
		else if (primaryBikeRank == 0)
		{
			// Rank 0 means the user appears only as the extra row after the ranked ones, so the
			// view jumps to the bottom.
			rect.verticalNormalizedPosition = 0f;
		}
	}

	void Awake()
	{
		InitScreen();
	}
	void Start()
	{
		selfRectT = GetComponent<RectTransform>();
		// Row stride equals the row's minimum height plus the list spacing, matching the layout
		// used by ScrollViewToPlayer.
		itemHeight = prefab.GetComponent<LayoutElement>().minHeight + list.GetComponent<VerticalLayoutGroup>().spacing;
	}

	bool opByUser = false;
	public bool IsOpByUser()
	{
		return opByUser;
	}

	bool isMouseOver()
	{
		Vector2 wheelScaleV2 = Input.mouseScrollDelta;
		Vector2 mousePos = Input.mousePosition;
		Vector3[] corners = new Vector3[4];
		if (Mathf.Approximately(wheelScaleV2.magnitude, 0))
		{
			return false;
		}
		selfRectT.GetWorldCorners(corners);
		// This is true only when the wheel moved this frame and the pointer lies between the
		// panel's bottom-left (corner 0) and top-right (corner 2) corners.
		if (mousePos.x >= corners[0].x && mousePos.x < corners[2].x && mousePos.y >= corners[0].y && mousePos.y < corners[2].y)
		{
			return true;
		}
		return false;
	}
	void Update()
	{
		UpdateScreen();
		recreateTimeDelta += Time.deltaTime;
		// Polls once a second. Without forceUpdate, rows are refilled only when the source is
		// dirty, but the place text is refreshed on every poll.
		if (recreateTimeDelta > 1.0f)
		{
			recreateTimeDelta = 0;
			// -- reset content
			ReCreateRankList();
		}
		if (targetScrollValue >= -0.01f)
		{
			rect.verticalNormalizedPosition = Mathf.Lerp(rect.verticalNormalizedPosition, targetScrollValue, Time.deltaTime * 7f);
		}
		// Turning the wheel over the panel hands scrolling to the user, and opByUser reports this
		// only for the current frame.
		if (isMouseOver())
		{
			// reset scroll behaviour
			targetScrollValue = -1;
			opByUser = true;
		}
		else
		{
			opByUser = false;
		}

	}

	float targetScrollValue = -1;
	void ReCreateRankList(bool forceUpdate = false)
	{
		try
		{
			var contents = GameController.manager.stageMan.GetRankContent(type, direction);
			if (contents.isDirty || forceUpdate)
			{
				primaryBikeRank = -1;
				rankAvaiableCount = contents.count;
				// The dirty flag is cleared here, so later polls skip the refill until the source
				// sets it again.
				contents.isDirty = false;
				var idx = 0;
				// true includes inactive rows, which is the state every pooled row starts in.
				var children = list.GetComponentsInChildren<RankListItem>(true);
				foreach (var child in children)
				{
					if (idx < contents.count)
					{
						var content = contents.items[idx];
						child.gameObject.SetActive(true);
						// The highlight is cleared first because a reused row may still be
						// highlighted from an earlier refill.
						child.SetStyle(false);
						child.SetContent(idx + 1, content.name, content.secs, content.device);
						if (content.id == GameController.manager.userInfo.id)
						{
							// 是自己
							child.SetStyle(true);
							primaryBikeRank = idx + 1;
						}
					}
					else if (contents.additionSelf != null)
					{
						primaryBikeRank = 0;
						child.gameObject.SetActive(true);
						child.SetStyle(true);
						child.SetContent(-1, contents.additionSelf.name, contents.additionSelf.secs, contents.additionSelf.device);
					}
					else
					{
						child.gameObject.SetActive(false);
					}
					idx++;
				}
			}

			// Only 1, 2 and 3 get their own suffix; for example, rank 12 of 57 shows "12th/57".
			if (primaryBikeRank > 0)
			{
				string ousffix = "th";
				if (primaryBikeRank == 1)
				{
					ousffix = "st";
				}
				else if (primaryBikeRank == 2)
				{
					ousffix = "nd";
				}
				else if (primaryBikeRank == 3)
				{
					ousffix = "rd";
				}
				placeText.text = primaryBikeRank.ToString("0") + ousffix + "/" + contents.count.ToString("0");
			}
			else
			{
				// An unranked user, or one shown only as the extra row, gets "--/" and the total
				// count.
				placeText.text = "--/" + contents.count.ToString("0");
			}
		}
		catch (System.Exception ex)
		{
			// Errors from the rank data are logged instead of being thrown into Update or Switch.
			Debug.LogError(ex);
		}
	}
}
