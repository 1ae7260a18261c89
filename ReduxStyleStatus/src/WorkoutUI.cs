/*
 * Drives the workout screen from WorkoutReducer status. Button handlers and OnEnable only call
 * reducer setters. When the component is dirty, Update shows or hides the category, detail, step
 * and rank panels and refreshes the title and points. Start gets the reducer, sets the first
 * title, subscribes and shows categories. On the first enable OnEnable runs before Start, so
 * reducer is still null and the reset is skipped; it runs only on later enables.
 */
using LitJson;
using ReduxStyleStatus;
using SmartHTTP;
using UnityEngine;
using UnityEngine.UI;
using Utils;

public class WorkoutUI : UIComponent {
    public WorkoutCatUI workCatUI;
    public WorkoutDetailUI workDetailUI;
    public WorkoutStepUI workoutStepUI;
    public WorkoutRankUI workoutRankUI;
    private WorkoutReducer reducer;
    public Button backBtn;
    public Button myWorkoutBtn;
    public GameObject buyButtonObj;
    public Text titleText;
    public Text pointText;
    public Button buyPointBtn;


    void OnEnable() {
        if (reducer != null) {
            // Returns the screen to the category list with the detail page closed each time it is
            // re-enabled.
            reducer.SetCatId();
            reducer.SetCatStatus();
            reducer.SetDetailPageStatus(false);
        }
    }
    // Start is called before the first frame update
    void Start() {
        reducer = GameStatusManager.Inst().GetReducer<WorkoutReducer>();
        reducer.SetTitleText(I18N.manager.GetText("BLS_353"));
        WatchForStatus(reducer.GetCurrentStatus());        
        reducer.SetCatStatus();
        buyPointBtn.onClick.AddListener(() => {
            // Opens the stamps UI on top instead of changing reducer status.
            GameController.manager.stampsUI.gameObject.SetActiveFast(true);
        });


        backBtn.onClick.AddListener(() => {
            //当前详情页中，返回上一级
            //如果不在详情页，返回到首页
            if (reducer.GetCurrentStatus().showDetail) {
                reducer.SetDetailPageStatus(false);
                reducer.SetCatId();
                reducer.SetCatStatus();
                myWorkoutBtn.gameObject.SetActive(true);
                // Restores the same title that Start sets, since the detail page may have replaced
                // it.
                GameStatusManager.Inst().GetReducer<WorkoutReducer>().SetTitleText(I18N.manager.GetText("BLS_353"));
            }
            else {
                GameStatusManager.Inst().GetReducer<IndexReducer>().SetShowPage(PageType.Index);
                // Clears backAnchorInfo when going back to the index page.
                GameController.manager.backAnchorInfo = null;
            }
        });

        myWorkoutBtn.onClick.AddListener(() => {
            // Requests workout class 1 with the server token.
            StartCoroutine(SmartHTTP.SmartHTTP.GET(
                NetworkController.manager.HttpReqUrl + "/api/v2/match/workout/class/1",
                GameController.manager.serverToken,
                (data) => {
                    // The list is parsed into trainingMan before the status changes, so the id 1
                    // passed to the detail page refers to parsed data.
                    GameController.manager.trainingMan.ParseRidingWorkoutList(data);
                    reducer.SetDetailPageStatus(true, 1);
                    reducer.SetCatStatus(false);
                },
                (code) => {
                    // On failure only the code is logged, and the status stays unchanged.
                    Debug.Log("code : " + code);
                }));
        });
    }

    void Update() {
        if (!isDirty) {
            return;
        }

        var status = reducer.GetCurrentStatus();

        if (status.showWorkoutCat) {
            // Only hidden here; this Update never shows it again.
            buyButtonObj.SetActiveFast(false);
        }

        // Points come from userInfo directly, not from reducer status, and refresh only on dirty
        // frames.
        pointText.text = GameController.manager.userInfo.point.ToString();
        myWorkoutBtn.gameObject.SetActiveFast(status.showWorkoutCat);
        workCatUI.gameObject.SetActiveFast(status.showWorkoutCat);
        workDetailUI.gameObject.SetActiveFast(status.showDetail);
        workoutStepUI.gameObject.SetActiveFast(status.showWorkoutStep);
        workoutRankUI.gameObject.SetActiveFast(status.showWorkoutRank);
        
        // status.titleText is passed through GetText again as a lookup key.
        titleText.text =I18N.manager.GetText( status.titleText);


    }
}
