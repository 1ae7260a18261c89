/*
 * Builds the category screen. Each time it is enabled, it fetches the workout catalog for the
 * connected device type, recreates one top toggle per category and restores the category index
 * saved in the reducer. Start creates the lists and the reducer reference and registers for status
 * changes, and the catalog callback uses all of these, so it depends on Start having run. Update
 * redraws the course cards only on dirty frames. Cards are pooled in workOutCats: existing ones
 * are reused, missing ones are instantiated and surplus ones are hidden and dropped.
 */
using System.Collections.Generic;
using UnityEngine;
using LitJson;
using UnityEngine.UI;
using SmartHTTP;
using Utils;


public class WorkoutCatUI : ReduxStyleStatus.UIComponent
{
    public ToggleGroup toptoggleGroup;
    public Transform toggleParent;
    public ScrollRect scrollview;
    public Transform workoutParent;
    public ToggleGroup toggles;
    public WorkoutCatItem workoutPrefab;
    public CustomToggle topTogglePrefab;
    public List<CustomToggle> toggleGroup;
    /// <summary>
    /// Card pool in display order. It never holds more entries than the current category has
    /// courses.
    /// </summary>
    List<WorkoutCatItem> workOutCats;
    public Text topText;
    /// <summary>
    /// Chosen again on every enable and sent as an integer query parameter of the catalog request.
    /// </summary>
    public MusicStepDeviceType type;
    ReduxStyleStatus.WorkoutReducer reducer;
    void OnEnable()
    {
        GameController.manager.loadingUI.ShowWithText("");
       
        // Bicycle mode maps to the bicycle type. Every other mode picks one of the two
        // spinning-bike types by flywheel type.
        if (BLEBridge.manager.ConnectMode == ConnectMode.Bicycle)
        {
            this.type = MusicStepDeviceType.bicycle;
        }
        else
        {
            if (BLEBridge.manager.DeviceFlywheelType == DeviceFlywheelType.LiveFly)
                this.type = MusicStepDeviceType.spinningBikeLiveFly;
            else
                this.type = MusicStepDeviceType.spinningBikeDeadFly;
        }
        StartCoroutine(SmartHTTP.SmartHTTP.GET(NetworkController.manager.HttpReqUrl + "/api/v2/match/workout/catalog?type=" + (int)this.type, GameController.manager.serverToken, (JsonData data) =>
        {
            // Old cards and toggles are removed and their lists cleared before parsing, so toggle
            // i lines up with category i in cats.
            Util.DeleteChildren(workoutParent, 0);
            workOutCats.Clear();
            toggleGroup.Clear();
            Util.DeleteChildren(toggleParent, 0);
            GameController.manager.trainingMan.ParseAllWorkoutCat(data);
            for (int i = 0; i < GameController.manager.trainingMan.cats.Count; i++)
            {
                CustomToggle ct = Instantiate(topTogglePrefab);
                ct.SetContent(GameController.manager.trainingMan.cats[i].name, i, toggles);
                ct.transform.SetParent(toggleParent, false);
                toggleGroup.Add(ct);
            }
            // The saved category index is reused as a toggle index; an index outside the
            // categories just returned falls back to the first category.
            int selectCatId = reducer.GetCurrentStatus().selectCatId;
            if (selectCatId < 0 || selectCatId >= toggleGroup.Count)
                selectCatId = 0;
            if (selectCatId < toggleGroup.Count)
            {
                // Invoking onValueChanged directly fires the listeners even when the toggle is
                // already on, because setting isOn only notifies on a change. The isOn assignment
                // then updates the visual state.
                toggleGroup[selectCatId].selfToggle.onValueChanged.Invoke(true);
                toggleGroup[selectCatId].selfToggle.isOn = true;
            }
            // The possibly clamped index is written back. For example, a saved 7 with 3 categories
            // becomes 0.
            reducer.SetCatId(selectCatId);
            // The reducer refresh waits until the point balance has been fetched.
            GameController.manager.stampsUI.FetchPoint(() =>
            {
                reducer.Refresh();
            });
        }, (long code) =>
        {
            GameController.manager.loadingUI.Hide();
            Debug.Log("code : " + code);
        }));
    }
    void Start()
    {
        toggleGroup = new List<CustomToggle>();
        workOutCats = new List<WorkoutCatItem>();
        reducer = ReduxStyleStatus.GameStatusManager.Inst().GetReducer<ReduxStyleStatus.WorkoutReducer>();
        // Registers with the UIComponent base, which sets isDirty when this status changes.
        WatchForStatus(reducer.GetCurrentStatus());
    }

    void Update()
    {
        if(!isDirty){
            return;
        }
        FreshCatItems();
    }
    void FreshCatItems()
    {
        int id = reducer.GetCurrentStatus().selectCatId;
        // Nothing is drawn before a category is chosen or while the catalog is empty. Otherwise id
        // must be valid for both toggleGroup and cats.
        if (id < 0 || GameController.manager.trainingMan.cats.Count == 0)
        {
            return;
        }
        topText.text = toggleGroup[id].showText.text;
        WorkoutCat cat = GameController.manager.trainingMan.cats[id];
        for (int i = 0; i < cat.workouts.Count; i++)
        {
            WorkoutCatItem wk;
            if (i < workOutCats.Count)
            {
                wk = workOutCats[i];
                wk.gameObject.SetActiveFast(true);
            }
            else
            {
                wk = Instantiate(workoutPrefab);
                wk.transform.SetParent(workoutParent, false);
                workOutCats.Add(wk);
            }
            wk.SetContent(cat.workouts[i]);
        }
        // Walks backwards so that RemoveAt does not shift entries not yet visited. For example, 8
        // pooled cards and 5 courses hide and drop indices 7, 6 and 5. Dropped cards stay as
        // hidden children and are not reused.
        for (int i = workOutCats.Count - 1; i >= cat.workouts.Count; i--)
        {
            workOutCats[i].gameObject.SetActiveFast(false);
            workOutCats.RemoveAt(i);
        }
    }

}
