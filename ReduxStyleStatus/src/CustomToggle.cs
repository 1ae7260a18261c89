/*
 * Binds one toggle to a name and id inside a ToggleGroup. When the toggle turns on, it sends the
 * id to WorkoutReducer: as the category id if the category panel is active, or as the step id and
 * name if the detail panel is active. Every change also recolors the label and shows or hides the
 * select marker.
 */
using UnityEngine;
using UnityEngine.UI;
using Utils;

public class CustomToggle : MonoBehaviour
{
    public Toggle selfToggle;
    public int id;
    public Text showText;
    public GameObject select;

    public void SetContent(string name, int id, ToggleGroup group)
    {
        showText.text = name;
        this.id = id;
        selfToggle.group = group;
        selfToggle.onValueChanged.AddListener((bool isOn) =>
        {
            if (isOn)
            {
                // The two panel checks are independent, so if both panels are active the id is
                // sent as both the category and the step.
                if (IndexPageCtrl.Instance.workoutUI.workCatUI.gameObject.activeSelf)
                {
                    ReduxStyleStatus.GameStatusManager.Inst().GetReducer<ReduxStyleStatus.WorkoutReducer>().SetCatId(id);    
                }
                if (IndexPageCtrl.Instance.workoutUI.workDetailUI.gameObject.activeSelf)
                {
                    ReduxStyleStatus.GameStatusManager.Inst().GetReducer<ReduxStyleStatus.WorkoutReducer>().SetStepId(id);
                    ReduxStyleStatus.GameStatusManager.Inst().GetReducer<ReduxStyleStatus.WorkoutReducer>().SetStepName(name);
                }
            }

            showText.color = selfToggle.isOn ? Util.ColorFromString("#222222FF") : Util.ColorFromString("#EBEEF8");
            select.SetActiveFast(selfToggle.isOn);
        });
        // Runs the listener once with the current state so the colors and marker match from the
        // start; if the toggle is already on, this also pushes the id to the reducer.
        selfToggle.onValueChanged.Invoke(selfToggle.isOn);
    }
}
