/*
 * Shows the activity dialog and switches between a reward list, a reward record and a rule panel
 * using the alertType in the ActivityReducer status. It also sets its Animator from that type and
 * from the latest reward records. OnEnable fetches the reducer, subscribes once, then picks the
 * animator value. Update redraws only on frames the base class marks dirty, and InitRewardList
 * rebuilds the record rows from GameController.manager.activityMan.recordLists. The confirm button
 * asks the reducer to hide the dialog.
 */
using LitJson;
using Newtonsoft.Json;
using ReduxStyleStatus;
using UnityEngine;
using UnityEngine.UI;

public class ActivityAlert : UIComponent
{
    public GameObject rewardListGo;
    public GameObject rewardRecordGo;
    public GameObject ruleGo;
    public Text title;
    public Button confirmBtn;
    /// <summary>
    /// Row template; InitRewardList instantiates one under content for each record, or a single one
    /// when there are no records.
    /// </summary>
    public RewardRecordItem prefab;
    public Transform content;
    public Animator anim;

    /// <summary>
    /// Looked up on the first enable only, so the status is watched once however often the dialog
    /// is re-enabled.
    /// </summary>
    private ActivityReducer reducer;

    private void Start()
    {
        confirmBtn.onClick.AddListener(() =>
        {
            var reducer = GameStatusManager.Inst().GetReducer<ActivityReducer>();
            reducer.HideAlert();
        });
    }

    private void OnEnable()
    {
        if (reducer == null)
        {
            reducer = GameStatusManager.Inst().GetReducer<ActivityReducer>();
            WatchForStatus(reducer.GetCurrentStatus());
        }

        var status = reducer.GetCurrentStatus();

        // alertType 3 follows an open-box request, which refills recordLists with that draw alone:
        // one winning record sets the animator to 1, one losing record sets it to 2.
        if (status.alertType == 3)
        {
            if (GameController.manager.activityMan.recordLists.Count == 1)
            {
                var record = GameController.manager.activityMan.recordLists[0];

                if (record.award)
                {
                    anim.SetInteger("alertType", 1);
                }
                else
                {
                    anim.SetInteger("alertType", 2);
                }
            }
            else
            {
                // With zero or several records the animator value is left as it was.
                Debug.LogError("Error !!! no record!");
            }
        } else
        {
            anim.SetInteger("alertType", 2);
        }

    }

    private void Update()
    {
        if (!isDirty)
        {
            return;
        }

        var status = reducer.GetCurrentStatus();

        // Types 1 and 3 both show the record panel and rebuild its rows; they differ only in the
        // title and in how winning rows are formatted. Unknown types change nothing.
        switch (status.alertType)
        {
            case 0:
                rewardListGo.SetActive(true);
                rewardRecordGo.SetActive(false);
                ruleGo.SetActive(false);
                title.text = I18N.manager.GetText("RewardList");
                break;
            case 1:
                InitRewardList();
                rewardListGo.SetActive(false);
                rewardRecordGo.SetActive(true);
                ruleGo.SetActive(false);
                title.text = I18N.manager.GetText("RewardRecord");
                break;
            case 2:
                rewardListGo.SetActive(false);
                rewardRecordGo.SetActive(false);
                ruleGo.SetActive(true);
                title.text = I18N.manager.GetText("Detail");
                break;
            case 3:
                InitRewardList();
                rewardListGo.SetActive(false);
                rewardRecordGo.SetActive(true);
                ruleGo.SetActive(false);
                title.text = I18N.manager.GetText("CongrtulationReward");
                break;
            default:
                break;
        }
    }

    private void InitRewardList()
    {
        Utils.Util.DeleteChildren(content, 0);

        if (GameController.manager.activityMan.recordLists.Count > 0)
        {
            for (var i = 0; i < GameController.manager.activityMan.recordLists.Count; i++)
            {
                var record = GameController.manager.activityMan.recordLists[i];
                var item = Instantiate(this.prefab);
                item.transform.SetParent(content, false);

                // Winning rows depend on the current type. Type 1 gives the date, the Get text and
                // the colored content, left aligned. Type 3 gives only the colored content,
                // centered. Any other type leaves the row as the prefab made it.
                if (record.award)
                {
                    var localStatus = reducer.GetCurrentStatus();

                    if (localStatus.alertType == 1)
                    {
                        item.SetContent(record.date + " : " + I18N.manager.GetText("Get") + "<color='#E2C96A'>" + record.content + "</color>", TextAnchor.MiddleLeft);
                    } else if (localStatus.alertType == 3)
                    {
                        item.SetContent("<color='#E2C96A'>" + record.content + "</color>", TextAnchor.MiddleCenter);
                    }

                }
                else
                {
                    item.SetContent(I18N.manager.GetText("Shame"), TextAnchor.MiddleLeft);
                }
            }
        }
        else
        {
            // An empty record list still shows a single centered NoRecord row.
            var item = Instantiate(this.prefab);
            item.transform.SetParent(content, false);
            item.SetContent(I18N.manager.GetText("NoRecord"), TextAnchor.MiddleCenter);
        }
    }
}
