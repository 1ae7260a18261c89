/*
 * Drives a workout browsing screen with four parts: a category list, a paged grid of class entries
 * for the chosen category, an accordion list of one class's workout groups, and a detail panel
 * that starts a workout. Start fetches the catalog and fills classItems, and Update watches the
 * static selected item. When it changes, Update either rebuilds the grid or, for a personal
 * category, loads that class's list through InitClassDetailPanel. OnSelectStepItem fetches one
 * workout and shows it through InitDetailPanel, and the start button later uses that stored
 * workout. Keyboard focus moves between this handler, the grid and the list by swapping
 * ShortcutKeyCenter.center.currentInterface, and all of these share currentPage and one page-count
 * formula.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using LitJson;
using ReduxStyleStatus;
using SmartHTTP;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;
using Utils;



public class WorkoutContainer : MonoBehaviour, IShortcutHandler
{
    /// <summary>
    /// Workout last shown by InitDetailPanel; the start button sends its id or hands it to the
    /// training manager, so it must be set before the start button is pressed.
    /// </summary>
    private Workout workout;
    /// <summary>
    /// Value of selected as of the last Update rebuild; a difference between the two is what
    /// triggers a rebuild, and setting it to null forces one.
    /// </summary>
    private WorkoutClassItem pre;

    /// <summary>
    /// Static, so every instance of this class shares the current category choice; the arrow keys,
    /// OnEnable and the catalog callback all write it.
    /// </summary>
    public static WorkoutClassItem selected = null;
    public WorkoutDetailItem selectedDetail;
    /// <summary>
    /// Grid entries for the current category, in workout order; the grid key handler navigates by
    /// index in this list.
    /// </summary>
    public List<WorkoutDetailItem> details = new List<WorkoutDetailItem>();
    public List<WorkoutClassItem> classItems = new List<WorkoutClassItem>();
    /// <summary>
    /// Lets the home page's preselected workout (a non-zero wid) open the detail panel only once,
    /// on the first Start.
    /// </summary>
    public bool firstIn = true;
    /// <summary>
    /// Pool of grid items kept across category changes; Update reuses them by index, instantiates
    /// any extras, and destroys and removes the surplus.
    /// </summary>
    public List<WorkoutDetailItem> detailLists = new List<WorkoutDetailItem>();


    [Header("Common UI")] public Button backButton;
    public Transform leftContent;
    public WorkoutClassItem classItemPrefab;
    public Transform detailContent;
    public WorkoutDetailItem detailItemPrefab;
    public GameObject introShowGo;
    public Text introShowNameText;
    public Image introShowImage;
    public Text introShowDesText;

    public GameObject detailPanel;


    public GameObject classDetailGo;
    public GameObject classForeGo;


    public Button nextBtn;
    public Button prevBtn;
    public Text pageText;

    public VerticalLayoutGroup rightVertical;
    public ScrollRect detailSc;

    [Header("List")] public Button listBackButton;

    public Text listNameText;
    public Text listTypeText;
    public GameObject[] listStarArr;
    public Text listDesText;
    public Text listPublisherText;
    public Image listVipIcon;
    public WorkoutListItem listItemPrefab;
    public WorkoutListDetailItem listDetailItemPrefab;
    public Transform listContent;
    public GameObject listDiffGo;
    public GameObject classBasicPanel;
    public CanvasGroup classDetailPanel;
    public ScrollRect listSc;
    /// <summary>
    /// Resting local position of the grid content, captured in Start; page offsets in ResetdetailSc
    /// are measured from it.
    /// </summary>
    private Vector3 origin;
    /// <summary>
    /// Chooses which panel the back button restores: true brings back the category grid, false the
    /// class list. Set only when a class load actually proceeds, and set to true whenever a
    /// non-personal category is rebuilt.
    /// </summary>
    private bool clickIsOfficial;
    /// <summary>
    /// Id of the class whose list is loaded, or -1 for none; InitClassDetailPanel skips reloading a
    /// matching id unless asked to refresh.
    /// </summary>
    private long currentClassId = -1;

    [Header("Detail")] public Text detailPanelNameText;


    public Text detailPanelTssText;
    public Text detailPanelTimeText;
    public Text detailPanelDesText;
    public Button detailPanelStartButton;
    public Dropdown detailPanelMapDropdown;
    public RealTimeChartSetter detailPanelChart;

    public ClassListItemShortcut selectedListItem;
    public List<ClassListItemShortcut> allListItemShortcuts = new List<ClassListItemShortcut>();
    public Button tutorialBtn;

    public CanvasGroup ftpCg;

    /// <summary>
    /// One-based page of the category grid; page 1 shows the intro block above the items.
    /// </summary>
    int currentPage = 1;
    /// <summary>
    /// Written on every InitClassDetailPanel call, even one that is skipped; ListBtnOnClick reads
    /// it to choose where Escape or Left returns focus.
    /// </summary>
    bool isWorkoutOfficial = false;

    private void Start()
    {
        // The starting offset equals ResetdetailSc's page-1 offset (220.7 + 10), so the grid opens
        // at the same position the first page later uses.
        origin = detailContent.transform.localPosition;
        detailContent.transform.localPosition = origin - new Vector3(0, 230.7f, 0);
        tutorialBtn.onClick.AddListener(delegate
        {
            TutorialControl.instance.gameObject.SetActive(true);
            TutorialControl.instance.ShowTutorialStep(TutorialID.WorkoutIntroPage1);
        });
        backButton.onClick.AddListener(delegate
        {
            // An alpha of exactly 1 is read as the workout detail panel being open; going back
            // then only closes that panel and returns focus to the class list handler.
            if (classDetailPanel.alpha == 1)
            {
                Util.SetCanvasGroupState(false, classDetailPanel);
                classBasicPanel.SetActive(true);
                ShortcutKeyCenter.center.currentInterface = classDetailGo.GetComponent<IShortcutHandler>();
            }
            else
            {
                GameStatusManager.Inst().GetReducer<HomePageReducer>().ShowHomePage();
                classBasicPanel.SetActive(true);
                // Leaving for the home page also restores whichever panel matches the last click,
                // so coming back shows the same view.
                if (clickIsOfficial)
                {
                    classForeGo.gameObject.SetActive(true);
                    classDetailGo.gameObject.SetActive(false);
                }
                else
                {
                    classForeGo.gameObject.SetActive(false);
                    classDetailGo.gameObject.SetActive(true);
                }

                // Clearing the id makes the next InitClassDetailPanel call for the same class
                // fetch it again.
                currentClassId = -1;
            }
        });

        listBackButton.onClick.AddListener(delegate
        {
            classForeGo.gameObject.SetActive(true);
            classDetailGo.gameObject.SetActive(false);
            currentClassId = -1;
        });
        detailPanelStartButton.onClick.AddListener(delegate
        {
            // Starting needs a power channel with a good signal; without one, only an alert is
            // shown and nothing is sent.
            var fft = BLEBridge.deviceMan.GetChannel(ProvideStatus.ProvidePower);

            if (fft == null || !fft.sigOk)
            {
                GameController.manager.infoConfirmAlert.ShowWithText(
                    I18N.manager.GetText("ConnectYourPowerDeviceFirst"),
                    null, null, String.Empty, String.Empty, -1, false, string.Empty, true);
                return;
            }

            // The dropdown options were built in Start from roomMan.rooms in list order, so the
            // dropdown index doubles as the room index.
            MapRoom room = GameController.manager.roomMan.rooms[detailPanelMapDropdown.value];
            if (GameController.manager.teamMan.currentTeam != null)
            {
                // Team sessions start at once only for members with vid > 0 whose home page status
                // has team training mode on; in every other case startNow stays false.
                bool startNow = false;
                if (GameController.manager.memberShipInfo.vid > 0)
                {
                    startNow = GameStatusManager.Inst().GetReducer<HomePageReducer>().GetCurrentStatus()
                        .isTeamTrainingModeOn;
                }
                else
                {
                    startNow = false;
                }

                // In a team, the server call is the only action taken on success; just the failure
                // callback is handled here.
                NetworkController.manager.SendTeamStartWorkout(workout.id,
                    GameController.manager.teamMan.currentTeam.teamID, GameController.manager.userInfo.id,
                    room.id, room.info.id, startNow,
                    delegate
                    {
                        GameController.manager.infoConfirmAlert.ShowWithText(
                            I18N.manager.GetText("EnterTeamTrainingFailed"),
                            null, null, String.Empty, String.Empty, -1, false, String.Empty, true);
                    });
            }
            else
            {
                // Outside a team the room is entered first. Only on success are the selected room,
                // the workout and the training flags stored and scene 4 loaded, so a failure
                // leaves the training state as it was.
                NetworkController.manager.SendEnterRoom(
                    MatchType.Workout, (uint)room.info.id, 0, true, room.id,
                    delegate
                    {
                        GameController.manager.roomMan.SetSelectedRoom(room.info.id, room.id, room.type,
                            room.rstart, room.distance, 0, false, 0, false);

                        GameController.manager.trainingMan.selectedWorkout = workout;
                        GameController.manager.inTrainingMode = true;
                        GameController.manager.inFTPTestMode = false;
                        // currentClassId is -1 when no class list is loaded, so the workout is
                        // then recorded with class id -1.
                        GameController.manager.trainingClsId = (int) currentClassId;
                        SceneManager.LoadScene(4);
                    },
                    delegate
                    {
                        GameController.manager.infoConfirmAlert.ShowWithText(
                            I18N.manager.GetText("EnterRoomFailed"), null, null, String.Empty, String.Empty, -1,
                            false, String.Empty, true);
                    });
            }
        });
        prevBtn.onClick.AddListener(delegate
        {
            if (currentPage == 1)
            {
                return;
            }
            else
            {
                currentPage--;
                if (currentPage == 1)
                {
                    rightVertical.padding.top = 0;
                    introShowGo.gameObject.SetActive(true);
                }
                else
                {
                    rightVertical.padding.top = 40;
                    introShowGo.gameObject.SetActive(false);
                }

                // Page count is ceil((n - 6) / 9) + 1 for n workouts. With 20 workouts that is
                // ceil(14 / 9) + 1 = 3. With 6 or fewer, (n - 6) / 9 lies between -0.67 and 0,
                // which rounds up to 0, giving 1 page.
                pageText.text = currentPage.ToString() + "/" +
                                (Mathf.CeilToInt((selected.curCat.workouts.Count - 6) / 9f) + 1).ToString();
                StartCoroutine(ResetdetailSc(currentPage - 1, Mathf.CeilToInt((selected.curCat.workouts.Count - 6) / 9f) + 1));
            }
        });
        nextBtn.onClick.AddListener(delegate
        {
            // Next stops at the last page under the same page-count formula. Both buttons read
            // selected.curCat, so a category must be selected before paging.
            if (currentPage == Mathf.CeilToInt((selected.curCat.workouts.Count - 6) / 9f) + 1)
            {
                return;
            }
            else
            {
                currentPage++;
                if (currentPage == 1)
                {
                    rightVertical.padding.top = 0;
                    introShowGo.gameObject.SetActive(true);
                }
                else
                {
                    rightVertical.padding.top = 40;
                    introShowGo.gameObject.SetActive(false);
                }

                pageText.text = currentPage.ToString() + "/" +
                                (Mathf.CeilToInt((selected.curCat.workouts.Count - 6) / 9f) + 1).ToString();
                StartCoroutine(ResetdetailSc(currentPage - 1, Mathf.CeilToInt((selected.curCat.workouts.Count - 6) / 9f) + 1));
            }
        });
        // Options are rebuilt from the room list, so the dropdown index lines up one to one with
        // roomMan.rooms.
        detailPanelMapDropdown.ClearOptions();
        List<string> l = new List<string>();
        for (int i = 0; i < GameController.manager.roomMan.rooms.Count; i++)
        {
            l.Add(GameController.manager.roomMan.rooms[i].info.name);
        }

        detailPanelMapDropdown.AddOptions(l);
        detailPanelMapDropdown.value = 0;

        // When the home page carries a workout id, the detail panel opens straight away and focus
        // goes to its handler. The catalog below still loads behind it.
        if (GameStatusManager.Inst().GetReducer<HomePageReducer>().GetCurrentStatus().wid != 0 &&
            firstIn)
        {
            firstIn = false;

            ShortcutKeyCenter.center.currentInterface = classDetailPanel.GetComponent<WorkoutDetailShortcut>();

            Util.SetCanvasGroupState(true, classDetailPanel);


            OnSelectStepItem(GameStatusManager.Inst().GetReducer<HomePageReducer>().GetCurrentStatus().wid, false);
        }

        // The catalog request is asynchronous. Its callback parses the categories into
        // trainingMan.cats, creates one left-hand item per category and selects the first, and
        // Update then builds that category's grid on its next run.
        StartCoroutine(SmartHTTP.SmartHTTP.GET(NetworkController.manager.HttpReqUrl + "/api/v2/workout/catalog",
            GameController.manager.serverToken,
            delegate(JsonData data)
            {
                Debug.Log("data : " + data.ToJson());
                classItems.Clear();

                GameController.manager.trainingMan.ParseAllWorkoutCat(data);

                // Category items are appended in catalog order; classItems keeps that same order
                // for the Up/Down wrap-around in ArrowKeyOnPress.
                for (int i = 0; i < GameController.manager.trainingMan.cats.Count; i++)
                {
                    WorkoutCat cat = GameController.manager.trainingMan.cats[i];
                    WorkoutClassItem classItem = Instantiate(classItemPrefab);
                    classItems.Add(classItem);
                    classItem.SetContent(cat);
                    classItem.transform.SetParent(leftContent, false);
                    if (i == 0)
                    {
                        selected = classItem;
                    }
                }
            }, delegate(long code) { Debug.Log(code); }));
        // A zero in tutorial slot 1 shows the tutorial once, then the slot is set to 1, the
        // combined value recomputed and published, so it is not shown again.
        if (GameController.manager.tutorialList[1] == 0)
        {
            tutorialBtn.onClick.Invoke();
            GameController.manager.tutorialList[1] = 1;
            GameController.manager.UpdateTutorialValue();
            NetworkController.manager.PublishTutorialValue(GameController.manager.tutorialValue);
        }
    }

    /// <summary>
    /// Loads one class's workout lists over HTTP and rebuilds the accordion in listContent.
    /// Official classes show the difficulty row and the publisher from the data; others show the
    /// user's nickname. shouldRefresh forces a reload even when classId matches the loaded one.
    /// </summary>
    public void InitClassDetailPanel(long classId, bool isOfficial, bool shouldRefresh = false)
    {
        isWorkoutOfficial = isOfficial;
        // Skipping a matching id avoids re-fetching and rebuilding the same list when the user
        // goes back and forth.
        if (classId == currentClassId && !shouldRefresh)
        {
            return;
        }

        clickIsOfficial = isOfficial;
        listDiffGo.SetActive(isOfficial);
        currentClassId = classId;
        // Scrolls the list to the top (normalized position 1) before the data arrives.
        listSc.verticalNormalizedPosition = 1;
        StartCoroutine(SmartHTTP.SmartHTTP.GET(NetworkController.manager.HttpReqUrl +
                                               "/api/v2/workout/class/" + classId,
            GameController.manager.serverToken, delegate(JsonData data)
            {
                Debug.Log("data : " + data.ToJson());

                GameController.manager.trainingMan.ParseRidingWorkoutList(data);
                PreWorkout preWorkout = null;

                // Children are gathered first and destroyed afterwards, so listContent's children
                // are not changed while being enumerated.
                List<GameObject> toDelete = new List<GameObject>();
                foreach (Transform t in listContent.transform)
                {
                    toDelete.Add(t.gameObject);
                }

                toDelete.ForEach(GameObject => { Destroy(GameObject); });

                // If the class is not in preWorkoutDict after parsing, the old rows are already
                // destroyed, nothing new is built and the panels are not switched.
                if (GameController.manager.trainingMan.preWorkoutDict.TryGetValue(classId, out preWorkout))
                {
                    listNameText.text = preWorkout.classname;
                    listTypeText.text = preWorkout.type;
                    listPublisherText.text = I18N.manager.GetText("publisher") +
                                             ":" + (isOfficial ? preWorkout.publisher : GameController.manager.userInfo.nickname);
                    listVipIcon.gameObject.SetActive(preWorkout.exclusive);
                    listDesText.text = preWorkout.intro;
                    // Turns on the first difficulty stars. With 5 stars and difficulty 3, stars 0
                    // to 2 show and 3 to 4 hide; a difficulty of 0 or less hides them all.
                    for (int i = 0; i < listStarArr.Length; i++)
                    {
                        if (i < preWorkout.difficulty)
                        {
                            listStarArr[i].SetActive(true);
                        }
                        else
                        {
                            listStarArr[i].SetActive(false);
                        }
                    }

                    // allListItemShortcuts is filled in display order, each list header followed
                    // by its detail rows. The navigation, height and last-item helpers below
                    // depend on this flat order.
                    allListItemShortcuts.Clear();
                    for (int i = 0; i < preWorkout.workoutLists.Count; i++)
                    {
                        WorkoutList item = preWorkout.workoutLists[i];
                        WorkoutListItem listItem = Instantiate(listItemPrefab);
                        listItem.SetName(item.name);
                        listItem.parent = this;
                        listItem.transform.SetParent(listContent, false);

                        allListItemShortcuts.Add(listItem.GetComponent<ClassListItemShortcut>());

                        // Detail rows are parented to their list item, so each row's
                        // transform.parent carries the AccordionElement the helpers check to tell
                        // whether the row is visible.
                        for (int j = 0; j < item.listDetails.Count; j++)
                        {
                            WorkoutListDetailItem detailItem = Instantiate(listDetailItemPrefab);
                            detailItem.SetContent(item.listDetails[j], this, preWorkout);
                            detailItem.transform.SetParent(listItem.transform, false);

                            allListItemShortcuts.Add(detailItem.GetComponent<ClassListItemShortcut>());
                        }

                        // The accordion callback widens the row spacing while a list is open,
                        // closes it up when shut, and keeps the item's own open state in step.
                        listItem.GetComponent<AccordionElement>().operation = delegate(Boolean state)
                        {
                            if (state)
                            {
                                listItem.GetComponent<VerticalLayoutGroup>().spacing = 4.7f;
                            }
                            else
                            {
                                listItem.GetComponent<VerticalLayoutGroup>().spacing = 0f;
                            }

                            listItem.SetOpenStatus(state);
                        };
                        // Only the first list starts open; SetOpenStatus is called directly for
                        // it, since setting isOn here may not run the callback assigned above.
                        if (i == 0)
                        {
                            listItem.GetComponent<AccordionElement>().isOn = true;
                            listItem.SetOpenStatus(true);
                        }
                        else
                        {
                            listItem.GetComponent<AccordionElement>().isOn = false;
                        }
                    }


                    classForeGo.SetActive(false);
                    classDetailGo.SetActive(true);
                }
            }, delegate(long code) { Debug.Log(code); }));
    }

    /// <summary>
    /// Polls for a change of the static selected item. A personal category (personal &gt; 0) loads
    /// that class's list with no back button. Any other category rebuilds the paged grid, resets to
    /// page 1 and shows the grid panel.
    /// </summary>
    private void Update()
    {
        if (pre != selected)
        {
            pre = selected;
            // Loading as non-official sets clickIsOfficial to false, so the back button later
            // restores the class list rather than the grid.
            if (selected.curCat.personal > 0)
            {
                InitClassDetailPanel(selected.curCat.personal, false);
                listBackButton.gameObject.SetActive(false);
                return;
            }

            // Clearing the id here means reopening the same class from the grid fetches it again.
            currentClassId = -1;
            listBackButton.gameObject.SetActive(true);
            classDetailGo.SetActive(false);
            clickIsOfficial = true;

            introShowNameText.text = selected.curCat.name;
            introShowDesText.text = selected.curCat.intro;
            // Any failure while looking up or loading the category image is caught and ignored, so
            // the previous sprite stays shown.
            try
            {
                EquipResource resource = GameController.manager.equipMan.GetResourceByIdDirect(selected.curCat.image);
                EquipMan.MakeSureResourceExist(resource);
                introShowImage.sprite = resource.theIcon;
            }
            catch (Exception)
            {
            }

            introShowGo.SetActive(true);


            details.Clear();
            // Reuse by index: pooled items below the new count get new content, and any further
            // items are instantiated and added to the pool. With 10 pooled and 4 workouts, items 0
            // to 3 are reused and 4 to 9 destroyed.
            int elementWasSelfNum = detailLists.Count;
            int catWorkoutCount = selected.curCat.workouts.Count;

            for (int i = 0; i < catWorkoutCount; i++)
            {
                WorkoutDetailItem item = null;
                if (i < elementWasSelfNum)
                {
                    item = detailLists[i];
                    item.SetContent(selected.curCat.workouts[i], this);
                }
                else
                {
                    item = Instantiate(detailItemPrefab);
                    item.SetContent(selected.curCat.workouts[i], this);
                    item.transform.SetParent(detailContent, false);
                    detailLists.Add(item);
                }

                // Each grid item's shortcut component points back here, which is how grid keys
                // reach ClassItemBtnOnClick.
                item.GetComponent<ClassDetailShortcut>().parent = this;
                details.Add(item);
            }

            // Only surplus items, those at or beyond the new workout count, are destroyed.
            List<GameObject> toDestory = new List<GameObject>();
            for (int i = catWorkoutCount; i < elementWasSelfNum; i++)
            {
                toDestory.Add(detailLists[i].gameObject);
            }

            toDestory.ForEach(GameObject => { Destroy(GameObject); });

            // Runs backwards so RemoveAt does not shift the indices still to be checked;
            // afterwards the pool holds exactly one item per workout.
            for (int i = detailLists.Count - 1; i >= 0; i--)
            {
                if (i >= selected.curCat.workouts.Count)
                {
                    detailLists.RemoveAt(i);
                }
            }

            currentPage = 1;
            // Same page formula as the buttons: 7 workouts give ceil(1 / 9) + 1 = 2 pages.
            int totalPage = Mathf.CeilToInt((selected.curCat.workouts.Count - 6) / 9f) + 1;
            pageText.text = currentPage.ToString() +
                            "/" +
                            totalPage.ToString();


            StartCoroutine(ResetdetailSc(currentPage - 1, totalPage));
            detailPanel.SetActiveFast(true);

            classForeGo.SetActive(true);
        }
    }

    /// <summary>
    /// Moves the grid content so page t (zero-based) is in view; it waits three frame ends first,
    /// so the move comes after the caller's padding and item changes.
    /// </summary>
    IEnumerator ResetdetailSc(int t, int page)
    {
        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();
        float height = 220.7f;
        // Page 0 uses the same offset Start applies, 230.7 below origin.
        if (t == 0)
        {
            detailContent.transform.localPosition = origin - new Vector3(0, height + 10, 0);
        }
        else
        {
            // Later pages move up from origin by two item heights for the second page and three
            // more per page after that. With height 220.7, t = 1 gives origin.y + 431.4 and t = 2
            // gives origin.y + 1093.5.
            detailContent.transform.localPosition =
                new Vector3(detailContent.transform.localPosition.x,
                    (origin.y - 10) + (height * 2) + (t - 1) * (height * 3),
                    detailContent.transform.localPosition.z);
        }
    }

    public void OnSelectDetailItem(long classId)
    {
        // Opening from the grid always counts as official, so the back button returns to the grid.
        InitClassDetailPanel(classId, true);
    }

    /// <summary>
    /// Opens the detail panel for one workout. A VIP workout shows the subscription prompt instead
    /// and makes no request. Otherwise it fetches the workout, parses it into workoutDict, reads it
    /// back by wid and shows the panel with keyboard focus on it.
    /// </summary>
    public void OnSelectStepItem(long wid, bool isVip)
    {
        if (isVip)
        {
            GameController.manager.infoConfirmAlert.ShowWithText(
                I18N.manager.GetText("WorkoutVipDes"),
                delegate { Application.OpenURL("http://u.example/subscription"); }, null,
                I18N.manager.GetText("ActiveVip"),
                String.Empty,
                0, true, I18N.manager.GetText("tips"), true);

            return;
        }

        StartCoroutine(SmartHTTP.SmartHTTP.GET(NetworkController.manager.HttpReqUrl + "/api/v1/workout/" + wid,
            GameController.manager.serverToken, delegate(JsonData data)
            {
                GameController.manager.trainingMan.ParseOneRidingWorkout(data);
                // Relies on ParseOneRidingWorkout having put an entry under wid; the dictionary
                // indexer throws if the key is absent.
                InitDetailPanel(GameController.manager.trainingMan.workoutDict[wid]);
                classBasicPanel.SetActive(false);
                ShortcutKeyCenter.center.currentInterface =
                    classDetailPanel.GetComponent<WorkoutDetailShortcut>();
                Util.SetCanvasGroupState(true, classDetailPanel);
            }, delegate(long code) { Debug.Log(code); }));
    }

    /// <summary>
    /// Stores the workout for the start button, then fills the name, TSS, time string from the
    /// duration, intro and chart from it.
    /// </summary>
    void InitDetailPanel(Workout workout)
    {
        this.workout = workout;

        detailPanelNameText.text = workout.name;
        detailPanelTssText.text = "TSS: " + workout.TSS;
        detailPanelTimeText.text = "Time: " + UISceneGameCtrl.SecondToTimeString(workout.duration);
        detailPanelDesText.text = workout.intro;
        detailPanelChart.SetTargetData(workout);
        detailPanelChart.SetAxis(workout);
    }


    /// <summary>
    /// Each activation takes keyboard focus. When categories are already loaded, the first is
    /// chosen and pre is cleared so Update rebuilds the grid even if that item was already
    /// selected.
    /// </summary>
    void OnEnable()
    {
        ShortcutKeyCenter.center.currentInterface = this;
        if (classItems.Count != 0)
        {
            selected = classItems[0];
            pre = null;
        }
    }

    /// <summary>
    /// Escape closes the FTP group first if it is fully shown; only otherwise does it act like the
    /// back button.
    /// </summary>
    void IShortcutHandler.EscKeyOnClick()
    {
        if (ftpCg.alpha == 1)
        {
            Util.SetCanvasGroupState(false, ftpCg);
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
        if (ShortcutKeyCenter.center.currentInterface == this)
        {
        }
        else if (ShortcutKeyCenter.center.currentInterface == classForeGo.GetComponent<IShortcutHandler>())
        {
        }
    }

    void IShortcutHandler.ArrowKeyOnPress(KeyCode key)
    {
        // Up and Down cycle through the categories with wrap-around; Left and Right hand focus to
        // whichever of the grid or the class list is active.
        if (classItems.Count == 0)
        {
            return;
        }


        // With no selection, the first arrow press only selects the first category.
        if (!selected)
        {
            selected = classItems[0];
            return;
        }

        if (key == KeyCode.UpArrow)
        {
            // If selected is not in classItems, idx stays 0. Up from index 0 with 5 categories
            // gives (0 - 1 + 5) % 5 = 4, the last one.
            int idx = 0;
            for (int i = 0; i < classItems.Count; i++)
            {
                if (classItems[i] == selected)
                {
                    idx = i;
                    break;
                }
            }

            selected = classItems[(idx - 1 + classItems.Count) % classItems.Count];
        }
        else if (key == KeyCode.DownArrow)
        {
            int idx = 0;
            for (int i = 0; i < classItems.Count; i++)
            {
                if (classItems[i] == selected)
                {
                    idx = i;
                    break;
                }
            }

            // Down from the last index wraps to 0: with 5 categories, (4 + 1) % 5 = 0.
            selected = classItems[(idx + 1) % classItems.Count];
        }
        else if (key == KeyCode.LeftArrow || key == KeyCode.RightArrow)
        {
            // Entering the grid clears the highlight on every item and marks the first as
            // selected; entering the list marks its first entry and clears the selected flags on
            // all headers and rows.
            if (classForeGo.activeSelf)
            {
                ShortcutKeyCenter.center.currentInterface = classForeGo.GetComponent<IShortcutHandler>();
                if (details.Count > 0)
                {
                    for (int i = 0; i < details.Count; i++)
                    {
                        details[i].GetComponent<ClassDetailShortcut>().Reset();
                    }

                    selectedDetail = details[0];
                }
            }
            else if (classDetailGo.activeSelf)
            {
                ShortcutKeyCenter.center.currentInterface = classDetailGo.GetComponent<IShortcutHandler>();
                if (allListItemShortcuts.Count > 0)
                {
                    selectedListItem = allListItemShortcuts[0];

                    for (int i = 0; i < allListItemShortcuts.Count; i++)
                    {
                        if (allListItemShortcuts[i].GetComponent<WorkoutListDetailItem>() != null)
                        {
                            allListItemShortcuts[i].GetComponent<WorkoutListDetailItem>().selected = false;
                        }
                        else if (allListItemShortcuts[i].GetComponent<WorkoutListItem>() != null)
                        {
                            allListItemShortcuts[i].GetComponent<WorkoutListItem>().selected = false;
                        }
                    }
                }
            }
        }
    }

    void IShortcutHandler.ArrowKeyOnRelease(KeyCode key)
    {
    }

    /// <summary>
    /// Keyboard handler for the workout grid. The page edges here follow the grid, which pages as 6
    /// and then 9.
    /// </summary>
    public void ClassItemBtnOnClick(KeyCode key)
    {
        if (details.Count == 0)
        {
            return;
        }

        // Enter opens the class of the highlighted grid item as an official class and moves focus
        // to the class list handler; selectedDetail must be set for this.
        if (key == KeyCode.KeypadEnter || key == KeyCode.Return)
        {
            ShortcutKeyCenter.center.currentInterface = classDetailGo.GetComponent<IShortcutHandler>();
            InitClassDetailPanel(selectedDetail.workout.classid, true);
        }
        else if (key == KeyCode.LeftArrow)
        {
            // idx is found before the selection moves, so the page-edge checks below look at the
            // item the key was pressed on.
            int idx = 0;

            for (int i = 0; i < details.Count; i++)
            {
                if (details[i] == selectedDetail)
                {
                    idx = i;
                    break;
                }
            }

            if ((idx - 1) >= 0)
            {
                details[idx - 1].GetComponent<ClassDetailShortcut>().SelectThisItem();
            }

            // The left edge is index 0 on page 1 and 9 × page − 12 after it: page 2 starts at 6,
            // page 3 at 15. Left on the first item of page 1 returns focus to the category list.
            if (idx == (currentPage == 1 ? 0 : (currentPage * 9) - 12))
            {
                if (currentPage != 1)
                {
                    prevBtn.onClick.Invoke();
                }
                else
                {
                    ShortcutKeyCenter.center.currentInterface = this;
                    selectedDetail = null;
                    for (int i = 0; i < details.Count; i++)
                    {
                        details[i].GetComponent<ClassDetailShortcut>().Reset();
                    }
                }
            }
        }
        else if (key == KeyCode.RightArrow)
        {
            int idx = 0;
            for (int i = 0; i < details.Count; i++)
            {
                if (details[i] == selectedDetail)
                {
                    idx = i;
                    break;
                }
            }

            if ((idx + 1) < details.Count)
            {
                details[idx + 1].GetComponent<ClassDetailShortcut>().SelectThisItem();
            }

            // The right edge is index 9 × page − 4: 5 on page 1, 14 on page 2. There Next is
            // pressed unless this is already the last page.
            if (idx == ((currentPage * 9) - 4))
            {
                Debug.Log(currentPage);
                Debug.Log(Mathf.CeilToInt((selected.curCat.workouts.Count - 6) / 9f) + 1);
                if (currentPage != Mathf.CeilToInt((selected.curCat.workouts.Count - 6) / 9f) + 1)
                {
                    nextBtn.onClick.Invoke();
                }
            }
        }
        else if (key == KeyCode.UpArrow || key == KeyCode.DownArrow)
        {
            // Up or Down leaves the grid: the highlight is cleared and the key is passed to the
            // IShortcutHandler found on this GameObject, which moves through categories.
            ShortcutKeyCenter.center.currentInterface = this;
            selectedDetail = null;
            for (int i = 0; i < details.Count; i++)
            {
                details[i].GetComponent<ClassDetailShortcut>().Reset();
            }

            GetComponent<IShortcutHandler>().ArrowKeyOnPress(key);
        }
    }

    /// <summary>
    /// Keyboard handler for the class list, moving through the flat allListItemShortcuts order and
    /// skipping rows of closed lists.
    /// </summary>
    public void ListBtnOnClick(KeyCode key)
    {
        if (allListItemShortcuts.Count == 0)
        {
            return;
        }

        // Escape or Left clears every list and grid highlight. An official class then goes back to
        // the grid with focus there; any other class returns focus to the category list.
        if (key == KeyCode.Escape || key == KeyCode.LeftArrow)
        {
            for (int i = 0; i < allListItemShortcuts.Count; i++)
            {
                if (allListItemShortcuts[i].GetComponent<WorkoutListItem>() != null)
                {
                    allListItemShortcuts[i].GetComponent<WorkoutListItem>().Reset();
                }
                else if (allListItemShortcuts[i].GetComponent<WorkoutListDetailItem>() != null)
                {
                    allListItemShortcuts[i].GetComponent<WorkoutListDetailItem>().Reset();
                }
            }

            selectedListItem = null;

            for (int i = 0; i < details.Count; i++)
            {
                details[i].GetComponent<ClassDetailShortcut>().selected = false;
            }

            if (isWorkoutOfficial)
            {
                listBackButton.onClick.Invoke();
                ShortcutKeyCenter.center.currentInterface = classForeGo.GetComponent<IShortcutHandler>();
            }
            else
            {
                ShortcutKeyCenter.center.currentInterface = this;
            }
        }
        else if (key == KeyCode.UpArrow)
        {
            // With nothing selected, Up or Down selects the first entry and does not scroll.
            if (selectedListItem == null)
            {
                selectedListItem = allListItemShortcuts[0];
            }
            else
            {
                int idx = 0;

                for (int i = 0; i < allListItemShortcuts.Count; i++)
                {
                    if (allListItemShortcuts[i] == selectedListItem)
                    {
                        idx = i;

                        break;
                    }
                }

                // Up from the first entry does nothing.
                if (idx == 0)
                {
                    return;
                }

                int nextIdx = FindNextItemIdx(false, idx);
                selectedListItem = allListItemShortcuts[nextIdx];
                StartCoroutine(scrollItemIntoView(nextIdx));
            }
        }
        else if (key == KeyCode.DownArrow)
        {
            if (selectedListItem == null)
            {
                selectedListItem = allListItemShortcuts[0];
            }
            else
            {
                int idx = 0;

                for (int i = 0; i < allListItemShortcuts.Count; i++)
                {
                    if (allListItemShortcuts[i] == selectedListItem)
                    {
                        idx = i;
                        break;
                    }
                }

                // Down does nothing on the last visible entry; see isLastListItem.
                if (isLastListItem(idx))
                {
                    return;
                }

                int nextIdx = FindNextItemIdx(true, idx);
                selectedListItem = allListItemShortcuts[nextIdx];
                StartCoroutine(scrollItemIntoView(nextIdx));
            }
        }
        else if (key == KeyCode.Return)
        {
            // Enter opens or closes a list header and activates a detail row; with no selection it
            // does nothing.
            if (selectedListItem == null)
            {
                return;
            }

            if (selectedListItem.GetComponent<WorkoutListItem>() != null)
            {
                selectedListItem.GetComponent<WorkoutListItem>().ChangeOpenStatus();
            }
            else if (selectedListItem.GetComponent<WorkoutListDetailItem>() != null)
            {
                selectedListItem.GetComponent<WorkoutListDetailItem>().selfButtonOnClick();
            }
        }
        else if (key == KeyCode.LeftArrow)
        {
            ShortcutKeyCenter.center.currentInterface = this;
        }
    }

    /// <summary>
    /// Scrolls the list so the item at idx is in view, after two frame ends so the accordion layout
    /// has updated first.
    /// </summary>
    IEnumerator scrollItemIntoView(int idx)
    {
        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();
        // While the content up to and including the item fits within 450, the list stays at the
        // top. Beyond that the position is 1 minus that share of the total: 600 of 1200 gives 0.5,
        // clamped to the 0 to 1 range.
        if (GetCurrentHeight(idx) <= 450)
        {
            listSc.verticalNormalizedPosition = 1;
        }
        else
        {
            listSc.verticalNormalizedPosition =
                Mathf.Clamp(1 - (GetCurrentHeight(idx) / (GetTotalHeight())), 0, 1);
        }
    }

    /// <summary>
    /// Sums the estimated height of entries from index 0 through idx: 46 per header and 36.7 per
    /// row of an open list. With an open header and idx = 2, that is 46 + 36.7 + 36.7 = 119.4.
    /// </summary>
    float GetCurrentHeight(int idx)
    {
        if (allListItemShortcuts.Count == 0)
        {
            return 0;
        }

        float height = 0;
        for (int i = 0; i < allListItemShortcuts.Count; i++)
        {
            if (i > idx)
            {
                break;
            }

            if (allListItemShortcuts[i].GetComponent<WorkoutListItem>() != null)
            {
                height += 46;
            }
            else if (allListItemShortcuts[i].GetComponent<WorkoutListDetailItem>() != null)
            {
                if (allListItemShortcuts[i].transform.parent.GetComponent<AccordionElement>().isOn)
                {
                    height += 40 - 3.3f;
                }
            }
        }

        return height;
    }

    /// <summary>
    /// Same sum as GetCurrentHeight over the whole list; returns 1 for an empty list, so dividing
    /// by it never divides by zero.
    /// </summary>
    float GetTotalHeight()
    {
        if (allListItemShortcuts.Count == 0)
        {
            return 1;
        }

        float height = 0;
        for (int i = 0; i < allListItemShortcuts.Count; i++)
        {
            if (allListItemShortcuts[i].GetComponent<WorkoutListItem>() != null)
            {
                height += 46;
            }
            else if (allListItemShortcuts[i].GetComponent<WorkoutListDetailItem>() != null)
            {
                if (allListItemShortcuts[i].transform.parent.GetComponent<AccordionElement>().isOn)
                {
                    height += 40 - 3.3f;
                }
            }
        }

        return height;
    }

    /// <summary>
    /// True when idx is the last visible entry, in either of two ways: it is the last header and
    /// that list is closed, or it is the final entry and its list is open.
    /// </summary>
    bool isLastListItem(int idx)
    {
        bool isLast = false;
        WorkoutListItem lastListItem = null;
        int lastListItemIdx = 0;

        for (int i = 0; i < allListItemShortcuts.Count; i++)
        {
            if (allListItemShortcuts[i].GetComponent<WorkoutListItem>() != null)
            {
                lastListItem = allListItemShortcuts[i].GetComponent<WorkoutListItem>();

                lastListItemIdx = i;
            }
        }

        // The last header found is the list furthest down, because headers and rows are added in
        // display order.
        isLast = lastListItemIdx == idx && !lastListItem.GetComponent<AccordionElement>().isOn;

        bool isLast2 = false;
        if (idx == allListItemShortcuts.Count - 1)
        {
            // For the final entry, transform.parent is a list item, so the test is whether the
            // last list is open and this row is showing.
            isLast2 = allListItemShortcuts[idx].transform.parent.GetComponent<AccordionElement>().isOn;
        }

        return isLast2 || isLast;
    }

    /// <summary>
    /// Returns the nearest entry after (next) or before idx that is visible: a header, or a row
    /// whose list is open. Rows of closed lists are skipped, so from a closed header the next stop
    /// is the following header.
    /// </summary>
    public int FindNextItemIdx(bool next, int idx)
    {
        if (next)
        {
            for (int i = idx + 1; i < allListItemShortcuts.Count; i++)
            {
                if (allListItemShortcuts[i].GetComponent<WorkoutListItem>() != null)
                {
                    return i;
                }
                else if (allListItemShortcuts[i].GetComponent<WorkoutListDetailItem>() != null)
                {
                    if (allListItemShortcuts[i].transform.parent.GetComponent<AccordionElement>().isOn)
                    {
                        return i;
                    }
                }
            }
        }
        else
        {
            for (int i = idx - 1; i >= 0; i--)
            {
                if (allListItemShortcuts[i].GetComponent<WorkoutListItem>() != null)
                {
                    return i;
                }
                else if (allListItemShortcuts[i].GetComponent<WorkoutListDetailItem>() != null)
                {
                    if (allListItemShortcuts[i].transform.parent.GetComponent<AccordionElement>().isOn)
                    {
                        return i;
                    }
                }
            }
        }

        // With no visible entry in that direction the result is 0, the first header.
        return 0;
    }
}
