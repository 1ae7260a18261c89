/*
 * Ranking panel bound to the workout reducer. Start registers for status changes and wires the
 * close button, which hides the panel and clears the reducer's rank flag. On each dirty frame,
 * Update writes the user's nickname into the name field.
 */
using UnityEngine;
using UnityEngine.UI;
using LitJson;
using SmartHTTP;
using Utils;

public class WorkoutRankUI : ReduxStyleStatus.UIComponent
{
    public Button closeBtn;
    public WorkoutRankItem item;
    public Transform stepParent;
    public Text nameText;
    public Text scoreText;
    public Text rankText;
    public Text candenceText;
    ReduxStyleStatus.WorkoutReducer reducer;

    void Start()
    {
        reducer = ReduxStyleStatus.GameStatusManager.Inst().GetReducer<ReduxStyleStatus.WorkoutReducer>();
        WatchForStatus(reducer.GetCurrentStatus());
        closeBtn.onClick.AddListener(() =>
        {
            gameObject.SetActive(false);
            reducer.SetWorkoutRankStatus(false);
        });
    }

    public void Update()
    {
        if(!isDirty){
            return;
        }
        // Concatenating "" turns a null nickname into an empty string instead of assigning null.
        nameText.text = GameController.manager.userInfo.nickname + "";
    }
}
