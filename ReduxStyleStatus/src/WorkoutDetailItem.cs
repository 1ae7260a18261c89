/*
 * Shows one workout row on a course's detail page and wires its buttons for the intro popup, step
 * detail, start, buy and rank. The step-detail button requests steps from the server only when the
 * workout's entry in workoutDict has none cached, then sets the reducer's step status. SetContent
 * fills the row, uses SetEnable's free-trial count to decide whether the lock overlay shows, and
 * caches the chart sprite on the Workout. A second SetContent overload fills a simpler card, using
 * a Workout built from the course's id, name and intro.
 */
using System.Collections.Generic;
using System.Collections;
using UnityEngine;
using LitJson;
using UnityEngine.UI;
using SmartHTTP;
using ReduxStyleStatus;
using Utils;

public class WorkoutDetailItem : MonoBehaviour
{
    public Text nameText;
    public Text timeText;
    public Text tssText;
    public Text ifText;

    public Text desText;


    public Image chartImage;

    public Button explainBtn;
    public Button startBtn;
    public Button stepStatusBtn;
    public GameObject nobuy;
    /// <summary>
    /// Set by SetContent. The button handlers read it at click time, so they always act on the
    /// row's current workout.
    /// </summary>
    public Workout workout;
    public Button buyButton;
    public Button rankButton;

    public Text countText;
    public bool requestDownoadImg = true;
    void Start()
    {
        stepStatusBtn.onClick.AddListener(() =>
        {
            GameController.manager.noticeAlert.ShowNoticeAlert(I18N.manager.GetText("TrainIntroduce"), workout.intro, null, null, I18N.manager.GetText("OK"), true, null, null, true);
        });
        explainBtn.onClick.AddListener(() =>
        {
            Dictionary<long, Workout> detailDict = GameController.manager.trainingMan.workoutDict;
            long workoutId = workout.id;
            string url;
            url = RequestUrl.getRidingWorkoutStepUrl;
            // A non-empty cached step list means the steps were already parsed, so the request is
            // skipped. The lookup requires workout.id to be a key of workoutDict.
            if (detailDict[workoutId].stepList.Count > 0)
            {
                ShowStepDetail((int)workoutId);
                return;
            }
            
            StartCoroutine(SmartHTTP.SmartHTTP.GET(NetworkController.manager.HttpReqUrl + url + workoutId, GameController.manager.serverToken, (JsonData data) =>
            {
                Debug.Log(data.ToJson());
                // originIdx, assigned in SetContent, is passed to the parser together with the
                // response.
                GameController.manager.trainingMan.ParseOneRidingWorkout(data, workout.originIdx);
                ShowStepDetail((int)workoutId);
            }, (long code) =>
            {
                Debug.Log("code : " + code);
            }));
        });
        startBtn.onClick.AddListener(() =>
        {
            // The start button is disabled for half a second to absorb repeated taps. The string
            // overload of StartCoroutine refers to the iterator method below by name.
            startBtn.interactable = false;
            StartCoroutine("RefreshButtonInteractable");
            GameController.manager.joinEventManager.JoinWorkoutInfo(workout, 0, false, () =>
            {
                // Once joining succeeds, the detail page is closed by passing -1 and the title is
                // reset.
                GameStatusManager.Inst().GetReducer<WorkoutReducer>().SetDetailPageStatus(false, -1);
                GameStatusManager.Inst().GetReducer<WorkoutReducer>().SetTitleText(I18N.manager.GetText("BLS_353"));
            });
        });
        buyButton.onClick.AddListener(() =>
        {
            // Forwards to the detail page's buy button, so every purchase goes through that single
            // confirm-and-request flow.
            IndexPageCtrl.Instance.workoutUI.workDetailUI.buyButton.onClick.Invoke();
        });
        // rankButton is optional on this prefab, so the listener is attached only when one is
        // assigned.
        if (rankButton != null)
        {
            rankButton.onClick.AddListener(() =>
            {
                GameStatusManager.Inst().GetReducer<WorkoutReducer>().SetWorkoutRankStatus(true);
            });
        }

    }
    IEnumerator RefreshButtonInteractable()
    {
        yield return new WaitForSeconds(0.5f);
        startBtn.interactable = true;
    }
    void ShowStepDetail(int id)
    {
        GameStatusManager.Inst().GetReducer<WorkoutReducer>().SetWorkoutStepStatus(true, id);
    }
    public void SetContent(PreWorkout pw, Workout w, WorkoutOriginIdx idx, int stepNum)
    {
        workout = w;

        // The lock overlay shows for a paid course the user does not own, unless this workout
        // falls within the free trial. For example, with price 10, not owned and SetEnable false,
        // the row is locked.
        nobuy.SetActiveFast(pw.price > 0 && !pw.isHas && !SetEnable(pw, w, stepNum));
        // This writes onto the shared Workout object, which is later read when the step-detail
        // request is parsed.
        workout.originIdx = idx;
        nameText.text = w.name;
        tssText.text = "TSS®: " + w.TSS;
        timeText.text = I18N.manager.GetText("timescore") + ": " + Util.SecondToStirngWithFormat(w.duration,"h:m:s");
        ifText.text = "IF®: " + w.IF;
        desText.text = w.intro;
        // The chart is cleared and tinted as a placeholder before any download, so a reused row
        // does not keep showing the previous workout's chart.
        chartImage.sprite = null;
        chartImage.color = Util.ColorFromString("#2D3344");
        if (workout.workoutSprite == null)
        {

            // Started on the GameController, so deactivating this row does not stop the download.
            GameController.manager.StartCoroutine(Util.DownloadImage(workout.chartUrl, chartImage, () =>
            {
                chartImage.color = Color.white;
                workout.workoutSprite = chartImage.sprite;
                chartImage.type = Image.Type.Simple;
                chartImage.GetComponent<RectTransform>().sizeDelta = new Vector2(chartImage.GetComponent<RectTransform>().sizeDelta.x, chartImage.GetComponent<RectTransform>().sizeDelta.y);
            }));
        }
        else
        {
            chartImage.color = Color.white;
            chartImage.sprite = w.workoutSprite;
        }
    }
    /// <summary>
    /// The old workout page's card for a course (WorkoutContainer's class grid): the course's name, intro and
    /// picture. The card's workout carries the course's class id, which opens the class's details.
    /// </summary>
    public void SetContent(PreWorkout pw, WorkoutContainer container)
    {
        workout = new Workout { classid = pw.classid, name = pw.classname, intro = pw.intro };
        nameText.text = pw.classname;
        desText.text = pw.intro;
        chartImage.sprite = null;
        GameController.manager.StartCoroutine(Util.DownloadImage(pw.thumb, chartImage));
    }
    /// <summary>
    /// Returns whether w is among the first pw.trial workouts, counted across lists in order. The
    /// first loop adds whole earlier lists and returns false once they use up the trial. The second
    /// loop counts through list stepNum until it finds w. Example: trial 3, lists of 2 and 4,
    /// stepNum 1 gives sum 2 after the first loop. Then w at index 0 reaches 3, which is free,
    /// while index 1 reaches 4 and is locked.
    /// </summary>
    public bool SetEnable(PreWorkout pw, Workout w, int stepNum)
    {
        int sum = 0;
        for (int i = 0; i < stepNum; i++)
        {
            sum += pw.workoutLists[i].listDetails.Count;
            // The comparison is >= here because earlier lists that exactly fill the trial leave
            // nothing free in list stepNum.
            if (sum >= pw.trial)
            {
                return false;
            }
        }
        for (int i = 0; i < pw.workoutLists[stepNum].listDetails.Count; i++)
        {   
            sum++;
            if (sum > pw.trial)
            {
                return false;
            }
            if (w == pw.workoutLists[stepNum].listDetails[i])
            {
                return true;
            }
        }

        return false;

    }
}
