/*
 * Lists roads across pages. Each enable makes this panel the shortcut handler and fetches the line
 * list; after ParseLines, RenderPage fills the view. The first page shows recommended and season
 * groups, and later pages show up to eight entries from lineList, reusing card children and
 * instantiating more as needed. allRoads holds the current page's RoadSelected components in
 * display order, and arrow keys move selected through it, turning pages at either end. On the
 * first Start, if the tutorial flag is unset, the road tutorial opens and the flag is saved and
 * published.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using ReduxStyleStatus;

public class SelectRoadPanel : MonoBehaviour, IShortcutHandler
{
    public Transform recommendRoadParent;
    public Transform seasonRoadParent;
    public Transform allRoadsParent;
    public GameObject[] Contentgo;
    public RoadSelectItem itemPrefab;
    public Button btnPrefab;
    public Transform btnParent;

    public Button backBtn;
    public Button nextBtn;
    public Button prevBtn;

    public Text pageText;

    /// <summary>
    /// The card currently highlighted by the keyboard; it is null until the first arrow press and
    /// cleared by Back.
    /// </summary>
    public RoadSelected selected;
    public List<RoadSelected> allRoads;

    public Button tutorialBtn;

    int currentPage = 1;
    int page_count;
    /// <summary>
    /// Offset into lineList for the current page. The -8 shift makes page 1 the recommend/season
    /// page, since page p starts at (p-1)*8-8: page 1 gives -8, page 2 gives 0 and page 3 gives 8.
    /// </summary>
    int start_count = -8;
    int max_item_count = 8;

    // Use this for initialization
    void Start()
    {
        backBtn.onClick.AddListener(() =>
        {
            selected = null;
            GameStatusManager.Inst().GetReducer<HomePageReducer>().ShowHomePage();
        });

        start_count = -8;

        prevBtn.onClick.AddListener(() =>
        {
            if (currentPage == 1) return;
            currentPage--;
            start_count = (currentPage - 1) * max_item_count - 8;
            RenderPage();
        });

        nextBtn.onClick.AddListener(() =>
        {
            if (currentPage == page_count) return;
            currentPage++;
            start_count = (currentPage - 1) * max_item_count - 8;
            RenderPage();
        });

        tutorialBtn.onClick.AddListener(() => {
            TutorialControl.instance.gameObject.SetActive(true);
            TutorialControl.instance.ShowTutorialStep(TutorialID.RoadIntroPage1);
        });

        // A 0 in slot 2 means the road tutorial has not been seen. It is opened, set to 1,
        // recomputed into tutorialValue and published.
        if (GameController.manager.tutorialList[2] == 0)
        {
            tutorialBtn.onClick.Invoke();
            GameController.manager.tutorialList[2] = 1;
            GameController.manager.UpdateTutorialValue();
            NetworkController.manager.PublishTutorialValue(GameController.manager.tutorialValue);
        }
    }

    void OnEnable()
    {
        ShortcutKeyCenter.center.currentInterface = this;
        SendRequest();
    }

    void SendRequest()
    {
        StartCoroutine(
            SmartHTTP.SmartHTTP.GET(NetworkController.manager.HttpReqUrl + "/api/v2/line",
            GameController.manager.serverToken,
            (data) =>
            {
                // Parse to achive Instance
                Debug.Log(LitJson.JsonMapper.ToJson(data));
                GameController.manager.realMapStore.ParseLines(data);
                RenderPage();
            },
            // Failure
            (code) =>
            {
                Debug.LogError("Query Roads failed with code; " + code);
            },
            null)
        );
    }

    void RenderPage()
    {
        // Render a Page...
        int num_route = GameController.manager.realMapStore.lineList.Count;
        // An offset past the end of the list is moved to -1, which shows the recommend/season
        // page.
        if (start_count >= num_route)
        {
            start_count = -1;
        }

        // Adds one page for the recommend/season view. For example, 17 lines give (16 / 8) + 2 = 4
        // pages; 0 lines give 2, because (-1) / 8 truncates to 0.
        page_count = (num_route - 1) / max_item_count + 2;

        RenderBtnGroup(page_count);

        // Cleared once before rendering, so on the first page allRoads holds the recommended cards
        // followed by the season cards.
        allRoads.Clear();
        if (start_count < 0)
        {
            RenderGroup(recommendRoadParent, GameController.manager.realMapStore.recommendLines, false, true);
            RenderGroup(seasonRoadParent, GameController.manager.realMapStore.seasonLines, true);
            Contentgo[0].SetActiveFast(true);
            Contentgo[1].SetActiveFast(false);
        }
        else
        {
            // The end is clamped to the list length, so the last page can be short. With 17 lines,
            // page 4 covers only index 16.
            RenderGroup(allRoadsParent, GameController.manager.realMapStore.lineList,
                false, false, start_count, Mathf.Min(start_count + max_item_count, num_route));
            Contentgo[1].SetActiveFast(true);
            Contentgo[0].SetActiveFast(false);
        }
    }



    /// <summary>
    /// Shows lines[start_count..end_count) in the parent's children, where child i - start_count
    /// shows lines[i]. Existing children are reused and missing ones instantiated from the prefab,
    /// and each card's selected flag and CardEffect are reset. A negative end_count means "to the
    /// end of lines".
    /// </summary>
    void RenderGroup(Transform parent, List<string> lines, bool isSeason = false, bool isRecom = false, int start_count = 0 , int end_count = -1)
    {
        int childCount = parent.childCount;
        int group_num = lines.Count;

        if (end_count < 0)
        {
            end_count = group_num;
        }

        for (int i = start_count; i < end_count; i++)
        {
            int index = i - start_count;
            if (index < childCount)
            {
                RoadSelectItem rs = parent.GetChild(index).GetComponent<RoadSelectItem>();
                rs.gameObject.SetActiveFast(true);
                rs.SetContent(GameController.manager.realMapStore.allMaps[lines[i]], isSeason, isRecom);
                allRoads.Add(rs.GetComponent<RoadSelected>());
                rs.GetComponent<RoadSelected>().selected = false;
                rs.GetComponent<CardEffect>().Reset();
            }
            else
            {
                // Instantiate
                RoadSelectItem rs = GameObject.Instantiate(itemPrefab);
                // Passing false keeps the prefab's local layout values under the new parent.
                rs.transform.SetParent(parent, false);
                rs.SetContent(GameController.manager.realMapStore.allMaps[lines[i]], isSeason, isRecom);

                // Only newly created cards get their parent set here.
                rs.GetComponent<RoadSelected>().parent = this;
                allRoads.Add(rs.GetComponent<RoadSelected>());
                rs.GetComponent<RoadSelected>().selected = false;
                rs.GetComponent<CardEffect>().Reset();
            }
        }

        // Hides children left over from a longer earlier render of this group.
        for (int i = end_count - start_count; i < childCount; i++)
        {
            parent.GetChild(i).gameObject.SetActiveFast(false);
        }
    }

    void RenderBtnGroup(int count)
    {
        pageText.text = currentPage.ToString() + "/" + count.ToString();
    }

    #region ShortcutKeyController
    void IShortcutHandler.EscKeyOnClick()
    {
        backBtn.onClick.Invoke();
    }

    void IShortcutHandler.TabKeyOnClick() { }
    void IShortcutHandler.EnterKeyOnClick()
    {
        if(selected == null)
        {
            return;
        }
        selected.GetComponent<RoadSelectItem>().ClickSelf();
    }
    void IShortcutHandler.ArrowKeyOnPress(KeyCode key)
    {
        if(GameController.manager.realMapStore.lineList.Count == 0)
        {
            return;
        }
        if(selected == null)
        {
            // The first arrow press only selects the first card, without moving.
            selected = allRoads[0];
            return;
        }
        if (key == KeyCode.UpArrow || key == KeyCode.LeftArrow)
        {
            // previous item
            int index = 0;
            // If selected is not on the current page, the scan leaves index at 0.
            for(int i = 0; i < allRoads.Count; i++)
            {
                if(allRoads[i] == selected)
                {
                    index = i;
                }
            }
            if(index != 0)
            {
                selected = allRoads[index - 1];
            }
            else
            {
                // 1. if the current page is first page, do nothing
                if(currentPage == 1)
                {
                    // Moving back from the first card on page 1 does nothing.
                    return;
                }
                // 2. goto the previous page;
                prevBtn.onClick.Invoke();
                // prevBtn re-renders synchronously, so allRoads now holds the earlier page and its
                // last card is selected.
                selected = allRoads[allRoads.Count - 1];
            }
        }
        if (key == KeyCode.DownArrow || key == KeyCode.RightArrow)
        {
            // next item
            int index = 0;
            for (int i = 0; i < allRoads.Count; i++)
            {
                if (allRoads[i] == selected)
                {
                    index = i;
                }
            }
            // Any card before the last moves forward one; from the last card, the next page is
            // opened.
            if (index != allRoads.Count - 1)
            {
                selected = allRoads[index + 1];
            }
            else
            {
                // 1. if the current page is last page, do nothing
                if (currentPage == page_count)
                {
                    return;
                }
                // 2. goto the next page;
                nextBtn.onClick.Invoke();
                // nextBtn has already re-rendered, so the first card of the new page is selected.
                selected = allRoads[0];
            }
        }
    }
    void IShortcutHandler.ArrowKeyOnRelease(KeyCode key) { }
    #endregion
}
