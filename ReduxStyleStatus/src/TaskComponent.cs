/*
 * Runs the task screen. Three tab buttons load the activity, daily and main task lists over HTTP,
 * and the list and detail panel are rebuilt from GameController.manager.taskMan. A tab click
 * records the static currentType, fetches that category, parses it into taskMan and selects a task
 * through TaskReducer. Update, gated by isDirty, draws one TaskItem per task with the selected one
 * marked, and renders details for selected_tid, fetching them first when the item's fetchDetail is
 * false. Esc triggers the back button, which returns to the home page.
 */
using UnityEngine;
using UnityEngine.UI;
using LitJson;
using Utils;
using SmartHTTP;
using ReduxStyleStatus;
using System.Collections.Generic;

public class TaskComponent : UIComponent,IShortcutHandler
{
    TaskReducer reducer;
    HomePageReducer homePageReducer;
    public Button backBtn;
    public TaskDetail detail;


    public Button actBtn;
    public Button dailyBtn;
    public Button mainBtn;



    public TaskItem itemPrefab;
    public Transform content;
    /// <summary>
    /// Shared by every TaskComponent. The default is replaced when Start invokes the daily tab.
    /// </summary>
    public static string currentType = "activity";


    public Text[] topTexts;

    public Image[] btnBgs;



    void Start()
    {
        reducer = GameStatusManager.Inst().GetReducer<TaskReducer>();
        homePageReducer = GameStatusManager.Inst().GetReducer<HomePageReducer>();
        WatchForStatus(reducer.GetCurrentStatus(), homePageReducer.GetCurrentStatus());
        backBtn.onClick.AddListener(() =>
        {
            homePageReducer.ShowHomePage();
        });

        // Tab indices into topTexts and btnBgs are daily 0, main 1 and activity 2.
        actBtn.onClick.AddListener(() =>
        {
            SelectOneCat("activity");
            activeBtn(2);
        });


        dailyBtn.onClick.AddListener(() =>
        {
            SelectOneCat("daily");
            activeBtn(0);
        });


        mainBtn.onClick.AddListener(() =>
        {
            SelectOneCat("main");
            activeBtn(1);
        });


        // Invoking the daily tab here loads its list and highlights it at startup.
        dailyBtn.onClick.Invoke();
    }

    /// <summary>
    /// Shows tab index in full white with its background, and gives the other tabs 20%-alpha white
    /// text. btnBgs must be at least as long as topTexts.
    /// </summary>
    private void activeBtn(int index)
    {
        for (int i = 0; i < topTexts.Length; i++)
        {
            topTexts[i].color = i == index ? Color.white : Util.ColorFromString("#ffffff", 0.2f);
            btnBgs[i].gameObject.SetActive(i == index);
        }
    }

    private void SelectOneCat(string type)
    {
        // The callback parses under the requested type, and only selects it if that tab is still
        // current when the response arrives.
        currentType = type;
        StartCoroutine(SmartHTTP.SmartHTTP.GET(NetworkController.manager.HttpReqUrl + "/api/v2/task/" + currentType, GameController.manager.serverToken,
                delegate (JsonData data)
                {
                    Debug.Log(data.ToJson());
                    GameController.manager.taskMan.ParseTaskCat(data,type);
                    if (type != currentType)
                    {
                        return;
                    }
                    reducer.SelectType(type);
                    SelectOneTask(type);

                },
                delegate (long code)
                {
                    Debug.Log(code);
                }));
    }

    public void SelectOneTask(string type)
    {
        // Selects the first task whose state is not -1. When every task is -1 or the list is
        // empty, tid 0 is selected. dict must already hold type, which ParseTaskCat ensures before
        // SelectOneCat calls this.
        if (GameController.manager.taskMan.dict[type].Count > 0)
        {
            bool hasSelected = false;
            for (int i = 0; i < GameController.manager.taskMan.dict[type].Count; i++)
            {
                if (GameController.manager.taskMan.dict[type][i].state != -1)
                {
                    GameStatusManager.Inst().GetReducer<TaskReducer>().SelectTask(GameController.manager.taskMan.dict[type][i].tid);
                    hasSelected = true;
                    break;
                }
            }
            if (!hasSelected)
            {
                GameStatusManager.Inst().GetReducer<TaskReducer>().SelectTask(0);
            }
        }
        else
        {
            GameStatusManager.Inst().GetReducer<TaskReducer>().SelectTask(0);
        }
    }

    void Update()
    {

        if (!isDirty)
        {
            return;
        }
        TaskItem[] items = content.GetComponentsInChildren<TaskItem>(true);

        if (GameController.manager.taskMan.dict.ContainsKey(currentType))
        {
            List<TaskItemDetail> tis = GameController.manager.taskMan.dict[currentType];
            for (int i = 0; i < tis.Count; i++)
            {
                if (i < items.Length)
                {
                    // Existing TaskItem children are reused in order and extra ones instantiated.
                    // Each item is flagged selected when its tid equals selected_tid.
                    items[i].setContent(tis[i], tis[i].tid== reducer.GetCurrentStatus().selected_tid);
                }
                else
                {
                    var xx = GameObject.Instantiate(itemPrefab);
                    xx.setContent(tis[i], tis[i].tid == reducer.GetCurrentStatus().selected_tid);
                    xx.transform.SetParent(content, false);
                }
            }

            Util.DeleteChildren(content, tis.Count);
            // Skips the detail rebuild while the panel already shows the selected task.
            if (detail.current != null && detail.current.tid == reducer.GetCurrentStatus().selected_tid)
            {
                return;
            }
            TaskItemDetail xd = null;
            detail.Clear(false);
            // A selected_tid missing from itemDict, such as 0 when nothing was selectable, leaves
            // the detail panel cleared.
            if (GameController.manager.taskMan.itemDict.TryGetValue(reducer.GetCurrentStatus().selected_tid, out xd))
            {

                // Details not yet fetched are loaded by tid first. requestedTid captures the id at
                // request time for the check in the callback.
                if (!xd.fetchDetail)
                {
                    Debug.Log("GetData");
                    var requestedTid = reducer.GetCurrentStatus().selected_tid;
                    StartCoroutine(SmartHTTP.SmartHTTP.GET(NetworkController.manager.HttpReqUrl + "/api/v2/task/" + reducer.GetCurrentStatus().selected_tid, GameController.manager.serverToken,
                            delegate (JsonData data)
                            {
                                GameController.manager.taskMan.ParseOneItem(data);
                                // Details render only if the requested task is still selected
                                // when the response arrives.
                                if (requestedTid == reducer.GetCurrentStatus().selected_tid)
                                {
                                    detail.RenderWithTaskItem(GameController.manager.taskMan.itemDict[requestedTid]);
                                }
                            },
                            delegate (long code)
                            {
                                Debug.Log(code);
                            }));
                }
                else
                {
                    detail.RenderWithTaskItem(GameController.manager.taskMan.itemDict[reducer.GetCurrentStatus().selected_tid]);
                }
            }
        }
    }

    void OnEnable()
    {
        ShortcutKeyCenter.center.currentInterface = this;
    }

    void IShortcutHandler.EscKeyOnClick()
    {
        backBtn.onClick.Invoke();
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
