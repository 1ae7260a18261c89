/*
 * Drives the course detail page: header fields, buy button, a row of step toggles and a set of
 * WorkoutDetailItem rows. SetContents builds everything for one course and resets the step
 * selection. It runs from Start, from each later OnEnable, and after a purchase through
 * RefreshDetailUI. A course with one workout list is split into pages of five workouts, while a
 * course with several lists gets one toggle per list, and RefreshDetailItem applies the same rule
 * when picking rows. Update follows the reducer's selectStepId, showing the intro scroll for -1
 * and the rows otherwise.
 */
using System.Collections.Generic;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using LitJson;
using SmartHTTP;
using Utils;

public class WorkoutDetailUI : ReduxStyleStatus.UIComponent
{
    public Text nameText;
    public Text typeText;

    public Text diffText;

    public Text authorText;

    public Image img;

    public Text desText;

    public Text titleText;

    public Button buyButton;

    public Text buyButtonText;

    public Text tagTxt;
    public Image tagImg;

    public WorkoutDetailItem detailPrefab;
    public WorkoutDetailItem detailMusicPrefab;

    public RectTransform detailParent;

    public ScrollRect itemScroll;
    public ScrollRect stepIntroScroll;
    public Image stepIntroScrollBg;
    public CustomToggle stepToggle;

    public Transform steptoggleParent;

    public ToggleGroup toggleGroups;

    /// <summary>
    /// Rows currently filled. It is rebuilt by RefreshDetailItem and cleared on disable.
    /// </summary>
    public List<WorkoutDetailItem> workoutDetailItemList = new List<WorkoutDetailItem>();

    /// <summary>
    /// The course on display. It is assigned only in SetContents and read by the buy handler and
    /// RefreshDetailUI.
    /// </summary>
    PreWorkout pw;
    ReduxStyleStatus.WorkoutReducer reducer;
    void Start()
    {
        reducer = ReduxStyleStatus.GameStatusManager.Inst().GetReducer<ReduxStyleStatus.WorkoutReducer>();
        WatchForStatus(reducer.GetCurrentStatus());
        buyButton.onClick.AddListener(() =>
        {
            // Too few points ends the flow at a recharge prompt. Otherwise the purchase request is
            // sent only after the confirm dialog is accepted.
            if (GameController.manager.userInfo.point < pw.price)
            {
                GameController.manager.infoConfirmAlert.ShowWithText(I18N.manager.GetText("TicketNullPleaseRecharge"), () =>
                {
                    GameController.manager.stampsUI.gameObject.SetActiveFast(true);
                }, () =>
                {

                }, I18N.manager.GetText("RechargeTicket"), "", 1, false, I18N.manager.GetText("TicketNull"));
                return;
            }
            GameController.manager.infoConfirmAlert.ShowWithText(string.Format(I18N.manager.GetText("PurchaseCost"), pw.classname, pw.price), () =>
            {
                GameController.manager.loadingUI.ShowWithText("");
                StartCoroutine(SmartHTTP.SmartHTTP.GET(NetworkController.manager.HttpReqUrl + "/api/v2/match/workout/point/buy/" + pw.classid, GameController.manager.serverToken, (JsonData data) =>
                {
                    Debug.Log(data.ToJson());
                    
                    // After a purchase, points are fetched again, the reducer is refreshed and the
                    // course is reloaded. The success alert appears only from the reload's
                    // callback.
                    GameController.manager.stampsUI.FetchPoint(()=>{
                        reducer.Refresh();
                        RefreshDetailUI(() =>
                        {
                            GameController.manager.ShowWarningAlert(I18N.manager.GetText("BuySucceed"));
                        });
                    });

                }, (long code) =>
                {
                    GameController.manager.loadingUI.Hide();
                    // Codes 404, 405 and 406 each map to a message. Any other failure code only
                    // hides the overlay.
                    if (code == 404)
                    {
                        GameController.manager.ShowWarningAlert(I18N.manager.GetText("NoStep"));
                    }
                    else if (code == 405)
                    {
                        GameController.manager.ShowWarningAlert(I18N.manager.GetText("TicketNullOrNoStep"));

                    }else if (code == 406) {
                        GameController.manager.ShowWarningAlert(I18N.manager.GetText("BuyFail"));
                    }
                }));
            }, () =>
            {
            }, "", "", 1, false, I18N.manager.GetText("PurchaseCourse"));
        });

        // selectClassId must already be a key of preWorkoutDict when the page starts. OnEnable
        // skips the first enable because reducer is still null until this method runs.
        SetContents(GameController.manager.trainingMan.preWorkoutDict[reducer.GetCurrentStatus().selectClassId]);
    }
    /// <summary>
    /// The last step index whose rows were built, so dirty frames do not rebuild the same rows.
    /// </summary>
    int selectStepId = -1;

    void Update()
    {
        if(!isDirty){
            return;
        }
        ReduxStyleStatus.WorkoutStatus status = reducer.GetCurrentStatus();
        tagImg.gameObject.SetActiveFast(status.isShowTag);
        titleText.text = status.selectStepName;
        // Rows are rebuilt only for a real step that differs from the last one built. Going back
        // to -1 just hides the current rows.
        if(status.selectStepId >= 0 && selectStepId != status.selectStepId){
            RefreshDetailItem(status.selectStepId);
            selectStepId = status.selectStepId;
        }
        stepIntroScroll.gameObject.SetActiveFast(status.selectStepId < 0);
        stepIntroScrollBg.gameObject.SetActiveFast(status.selectStepId < 0);
        itemScroll.gameObject.SetActiveFast(status.selectStepId >= 0);
    }
    void RefreshDetailItem(int selectStep)
    {
        StartCoroutine("RefreshScrollVertical");
        workoutDetailItemList.Clear();
        bool isOnlyDetail = pw.workoutLists.Count <= 1;
        int count = 0;
        if (isOnlyDetail)
        {
            // On page selectStep, the rows are whatever remains after earlier pages, capped at
            // five. For example, 12 workouts on page 2 give 12 - 10 = 2 rows.
            count = pw.workoutLists[0].listDetails.Count - selectStep * 5;
            count = count > 5 ? 5 : count;
        }
        else
        {
            count = pw.workoutLists[selectStep].listDetails.Count;
        }
        // The parent is trimmed to count children, or the shortfall is instantiated, before the
        // rows are filled.
        if (count <= detailParent.transform.childCount)
        {
            Util.DeleteChildren(detailParent, count);
        }
        else
        {
            for (int i = count - detailParent.transform.childCount, j = 0; j < i; j++)
            {
                Instantiate(detailPrefab).transform.SetParent(detailParent, false);
            }
        }
        // includeInactive is true, so rows hidden in the hierarchy are still found and filled.
        WorkoutDetailItem[] wds = detailParent.GetComponentsInChildren<WorkoutDetailItem>(true);
        for (int i = 0; i < wds.Length; i++)
        {
            if (isOnlyDetail)
            {
                // Paged mode offsets the index by five per page and passes stepNum 0, since every
                // row comes from list 0.
                wds[i].SetContent(pw, pw.workoutLists[0].listDetails[selectStep * 5 + i], pw.originIdx, 0);
            }
            else
            {
                wds[i].SetContent(pw, pw.workoutLists[selectStep].listDetails[i], pw.originIdx, selectStep);
            }
            workoutDetailItemList.Add(wds[i]);
        }
    }
    /// <summary>
    /// Waits for two frame ends after the rows change, then scrolls the row list to the top.
    /// </summary>
    IEnumerator RefreshScrollVertical()
    {
        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();
        itemScroll.verticalNormalizedPosition = 1f;
    }
    public void SetContents(PreWorkout _pw)
    {
        pw = _pw;

        // Uses the same tag-to-colour rules as the category card, including keeping the old
        // colours for an unknown tag.
        if (pw.tag == "精品")
        {
            tagImg.color = Util.ColorFromString("#FFD836");
            tagTxt.color = Util.ColorFromString("#222222");
        }
        else if (pw.tag == "免费")
        {
            tagImg.color = Util.ColorFromString("#13BD5C");
            tagTxt.color = Util.ColorFromString("#FFFFFF");
        }
        else if (pw.tag == "已购")
        {
            tagImg.color = Util.ColorFromString("#4483FF");
            tagTxt.color = Util.ColorFromString("#FFFFFF");
        }
        tagTxt.text = pw.tag;
        
        if(pw.tag == null){
            tagImg.color = new Color(tagImg.color.r, tagImg.color.g, tagImg.color.b, 0f);
        }else{
            tagImg.color = new Color(tagImg.color.r, tagImg.color.g, tagImg.color.b, 1f);
        }
        // The buy button shows only for a paid course the user does not own.
        buyButton.gameObject.SetActive(pw.price > 0 && !pw.isHas);
        buyButtonText.text = pw.price + I18N.manager.GetText("TicketPurchase");
        Debug.Log( pw.price + I18N.manager.GetText("TicketPurchase"));
        itemScroll.horizontalNormalizedPosition = 0.0f;
        nameText.text = pw.classname;
        typeText.text = pw.type;
        diffText.text = Util.GetDifficulty(pw.difficulty);
        authorText.text = pw.publisher;
        desText.text = pw.intro;
        if (pw.preInsideSprite == null)
        {

            StartCoroutine(Util.DownloadImage(pw.thumb, img, () =>
            {
                pw.preInsideSprite = img.sprite;
            }));
        }
        else
        {
            img.sprite = pw.preInsideSprite;
        }

        Debug.Log(pw.workoutLists.Count);
        Debug.Log(pw.workoutLists[0].listDetails.Count);
        int sum = pw.workoutLists[0].listDetails.Count;
        int count;
        if (pw.workoutLists.Count <= 1)
        {
            // The page count rounds up: 12 workouts give 3 pages, and 10 workouts give 2.
            count = sum % 5 == 0 ? sum / 5 : sum / 5 + 1;
        }
        else
        {
            count = pw.workoutLists.Count;
        }
        Debug.Log("count" + count + "childCount" + steptoggleParent.transform.childCount);
        // Child 0 is the intro toggle, so the parent needs count + 1 children. For example, 3
        // steps need 4 toggles.
        if (count <= steptoggleParent.transform.childCount - 1)
        {
            Util.DeleteChildren(steptoggleParent, count + 1);
        }
        else
        {
            for (int i = count - steptoggleParent.transform.childCount + 1, j = 0; j < i; j++)
            {
                Instantiate(stepToggle).transform.SetParent(steptoggleParent, false);
            }
        }

        // Inactive toggles are not returned here, so ctArray covers only the active children.
        CustomToggle[] ctArray = steptoggleParent.GetComponentsInChildren<CustomToggle>();
        // The first toggle is the intro tab, and its index -1 matches the no-step state in the
        // reducer.
        ctArray[0].SetContent("课程说明", -1, toggleGroups);
        for (int i = 1; i < ctArray.Length; i++)
        {
            string txt = "";
            if (pw.workoutLists.Count <= 1)
            {
                // Toggle i covers workouts a to b. For example, with sum 12, i = 3 gives 11 to 12,
                // while with sum 11 it gives the single-label case for 11.
                int a = (i - 1) * 5 + 1;
                int b = i * 5 < sum ? i * 5 : sum;
                if (a == b)
                {
                    txt = "第" + b + "节";
                }
                else
                {
                    txt = "第" + a + "节-第" + b + "节";
                }
            }
            else
            {
                txt = "第" + i + "周";
            }
            ctArray[i].selfToggle.isOn = false;
            // The toggle index is i - 1, so toggle 1 selects step 0.
            ctArray[i].SetContent(txt, i - 1, toggleGroups);
        }
        // The step is reset to -1 so Update shows the intro. Rows for step 0 are then prebuilt,
        // and selectStepId is set to 0, so choosing step 0 later does not rebuild them.
        ReduxStyleStatus.GameStatusManager.Inst().GetReducer<ReduxStyleStatus.WorkoutReducer>().SetStepId(-1);
        ctArray[0].selfToggle.onValueChanged.Invoke(true);
        ctArray[0].selfToggle.isOn = true;
        RefreshDetailItem(0);
        selectStepId = 0;
    }

    /// <summary>
    /// Reloads the current course's details and rebuilds the page. The optional callback runs only
    /// after a successful reload.
    /// </summary>
    public void RefreshDetailUI(Util.NoneParamFunction succeed = null)
    {

        GameController.manager.loadingUI.ShowWithText("");
        string url = RequestUrl.getWorkoutDetailUrl;
        StartCoroutine(SmartHTTP.SmartHTTP.GET(NetworkController.manager.HttpReqUrl + url + pw.classid, GameController.manager.serverToken, (LitJson.JsonData data) =>
        {
            GameController.manager.loadingUI.Hide();
            long id = (long)data["classid"];
            GameController.manager.trainingMan.ParseRidingWorkoutList(data);

            ReduxStyleStatus.GameStatusManager.Inst().GetReducer<ReduxStyleStatus.WorkoutReducer>().SetDetailPageStatus(true, id);
            ReduxStyleStatus.GameStatusManager.Inst().GetReducer<ReduxStyleStatus.WorkoutReducer>().SetCatStatus(false);
            ReduxStyleStatus.GameStatusManager.Inst().GetReducer<ReduxStyleStatus.WorkoutReducer>().SetTitleText(GameController.manager.trainingMan.preWorkoutDict[id].classname);

            // Rebuilds from the reducer's selected class after the fresh parse has updated
            // preWorkoutDict.
            SetContents(GameController.manager.trainingMan.preWorkoutDict[reducer.GetCurrentStatus().selectClassId]);
            if (succeed != null)
            {
                succeed();
            }
        }, (long code) =>
        {
            GameController.manager.loadingUI.Hide();
            Debug.Log("code : " + code);
        }));
    }
    void OnEnable(){
        if(reducer != null){
            SetContents(GameController.manager.trainingMan.preWorkoutDict[reducer.GetCurrentStatus().selectClassId]);
        }
    }
    /// <summary>
    /// Rows are destroyed on disable, so the next SetContents instantiates them again.
    /// </summary>
    void OnDisable(){
        workoutDetailItemList.Clear();
        Util.DeleteChildren(detailParent, 0);
    }

}
