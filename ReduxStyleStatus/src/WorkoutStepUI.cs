/*
 * Shows the steps of the workout whose id is in WorkoutReducer status. Start subscribes to that
 * status and wires the close button to clear the step-page flag. Update does nothing unless dirty,
 * and then rebuilds one item per step under stepParent.
 */
using ReduxStyleStatus;
using UnityEngine;
using UnityEngine.UI;
using Utils;

public class WorkoutStepUI : UIComponent {
    public Button closeBtn;
    public IndexWorkoutStepItem ridingStepItem;
    public IndexWorkoutStepItem musicStepItem;
    public Transform stepParent;
    WorkoutReducer reducer;
    void Start() { 
        reducer = GameStatusManager.Inst().GetReducer<WorkoutReducer>();
        WatchForStatus(reducer.GetCurrentStatus());
        
        closeBtn.onClick.AddListener(() => {
            reducer.SetWorkoutStepStatus(false);
        });
    }
    public void Update() {
            
        if (!isDirty) {
            return;
        }
            
            
        var dict = GameController.manager.trainingMan.workoutDict;

        // An id missing from workoutDict leaves the existing items in place.
        if (dict.ContainsKey(reducer.GetCurrentStatus().workoutStepId)) {
            var workout = dict[reducer.GetCurrentStatus().workoutStepId];
            // Old items are removed first so rebuilding does not duplicate rows. Steps are
            // numbered from 1.
            stepParent.DeleteChildren();
            for (var i = 0; i < workout.stepList.Count; i++) {
                // Each step is cloned from the ridingStepItem template.
                var go=Instantiate(ridingStepItem);
                go.transform.SetParent(stepParent, false);
                go.SetContent(workout.stepList[i], i + 1);
            }
        }


    }
}
