/*
 * Drives the in-match HUD for a lap-based circle match in three modes: Eliminate, Chase and Team.
 * Each frame, Update copies the local bike's telemetry into the top panel and computes the time
 * left until the race start from server time. From that value it hides the mode's info page, runs
 * a 5-to-1 countdown, and then reveals the HUD or the commentary view. showTempRank fills a
 * reusable list of rank items and slides them in once; showResult slides them out once, hides the
 * HUD and shows a winner message before the mode's result page. The summary panel swaps places
 * with that result page.
 */
using DG.Tweening;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class CircleMatchController : MonoBehaviour {
    public GameObject leftPanel;
    public GameObject topPanel;
    public GameObject rightPanel;
    public GameObject bottomPanel;

    public GameObject countDownPanel;
    public GameObject middleMsgPanel;

    public Image ForegroundImage;

    // Right Panel
    public List<MatchRankListItem> list = new List<MatchRankListItem>();
    public MatchRankListItem rankPrefab;
    public Transform rightContent;

    // Top Panel
    public Text cadenceText;
    public Text powerText;
    public Text speedText;
    public Text heartRateText;
    public Text lapText;
    public Text remainText;
    public Text timeText;

    // Middle Msg
    public Text middleMsgText;

    // Count down
    public Text countDownText;

    // Match Ctrl
    public EliminateUI eliminateUI;
    public ChaseUI chaseUI;
    public TeamEliminateUI teamUI;

    // Commentary panel
    public CommentaryUI commentaryUI;

    // Pause Menu & Tabs
    public PauseMenuContentSetter PauseMenu;
    public TabPageCtrl pauseTabs;

    // Hover Menu
    public HoverShow hoverShow;

    public CombatSummary summaryPanel;

    /// <summary>
    /// Hidden from the Inspector because Start fills it with FindObjectOfType; it stays null when
    /// the scene has no such player, which is why every use checks it.
    /// </summary>
    [HideInInspector]
    public InstantSoundEffectPlayer soundPlayer;

    public void PlayerSoundEffectInstant(int type)
    {
        if(soundPlayer != null)
            soundPlayer.PlaySoundType(type);
    }

    /// <summary>
    /// One-shot flags: the rank list slides in at most once (showTempRank) and slides out at most
    /// once (showResult) for the life of this controller.
    /// </summary>
    bool isRightHide = false;
    bool isRightNormalShow = false;

    /// <summary>
    /// Update reaches the countdown branch on every frame for up to five seconds, so this flag
    /// keeps the countdown sound to a single play.
    /// </summary>
    bool __cound_down_sound_played = false;

    Coroutine curCoroutine;

    #region user event
    public void pauseButtonOnClick() {
        PauseMenu.SetAllContent(BikeManager.manager);
        pauseTabs.ShowMenu();
    }

    public void quitButtonOnClick() {
        Destroy(TutorialControl.instance.gameObject);
        GameController.manager.roomMan.LeaveRoom();
        SceneManager.LoadScene("GameIndex");
    }

    public void continueButtonOnClick() {
        pauseTabs.HideMenu();
    }

    /// <summary>
    /// Opens the info page of the current mode only; any other match type does nothing.
    /// </summary>
    public void ShowPlayerInfo() {
        switch(GameController.manager.combatMan.matchType) {
        case CircleMatchType.Elimanate:
            eliminateUI.ShowInfoPage();
            break;
        case CircleMatchType.Chase:
            chaseUI.ShowInfoPage();
            break;
        case CircleMatchType.Team:
            teamUI.ShowInfoPage();
            break;
        default:
            break;
        }
    }

    public void HideMenuButton() {
        hoverShow.isIn = false;
    }

    public void ShowMenuButton() {
        hoverShow.isIn = true;
    }
    #endregion

    private void Start()
    {
        soundPlayer = FindObjectOfType<InstantSoundEffectPlayer>();
    }

    /// <summary>
    /// Ends the match view: it hides the HUD panels, then picks a message per mode, and finally
    /// sends the player info to the network. When a message is chosen, the result page opens six
    /// seconds later through ShowResult.
    /// </summary>
    public void showResult(CircleMatchType type) {
        leftPanel.gameObject.SetActive(false);
        topPanel.gameObject.SetActive(false);
        // The slide-out needs rank items to animate, and isRightHide stops a second call from
        // replaying it.
        if (list.Count > 0 && !isRightHide) {
            PlayFirstSlideHide();
            isRightHide = true;
        }
        bottomPanel.gameObject.SetActive(false);
        commentaryUI.gameObject.SetActive(false);
        switch(type) {
        case CircleMatchType.Elimanate:
            Debug.Log("show result");
            // Entry 0 of the result list is taken as the winner. With exactly one entry, the
            // first-place message shows whoever that is. With two or more, the first-place text
            // appears only when the local user is entry 0; otherwise the winner's name is shown.
            // With an empty list, the result page opens at once with no message or delay.
            if (GameController.manager.combatMan.circleMatchResultList.Count == 1) {
                CircleMatchResult result = GameController.manager.combatMan.circleMatchResultList[0];
                StartCoroutine(ShowResult(I18N.manager.GetText("CombatModeFirstGrade"), eliminateUI.ShowResultPage));
            }
            else if(GameController.manager.combatMan.circleMatchResultList.Count >= 2) {
                CircleMatchResult first = GameController.manager.combatMan.circleMatchResultList[0];
                CircleMatchResult second = GameController.manager.combatMan.circleMatchResultList[1];
                if (first.id == GameController.manager.userInfo.id) {
                    StartCoroutine(ShowResult(I18N.manager.GetText("CombatModeFirstGrade"), eliminateUI.ShowResultPage));
                }
                else {
                    StartCoroutine(ShowResult(I18N.manager.GetText("CombatModeResult1") + "<color='#4FC7E3'>" + first.name + "</color>" + I18N.manager.GetText("CombatModeResult2"), eliminateUI.ShowResultPage));
                }
            }
            else {
                eliminateUI.ShowResultPage();
            }

            // This send runs right away, while the ShowResult coroutine is still waiting its six
            // seconds.
            NetworkController.manager.SendCircleMatchPlayerInfo();
            break;
        case CircleMatchType.Chase:
            // Unlike Eliminate, Chase gives no message when someone else wins: the result page
            // opens at once.
            chaseUI.HideRealTimePage();
            if (GameController.manager.combatMan.circleMatchResultList.Count == 1) {
                CircleMatchResult result = GameController.manager.combatMan.circleMatchResultList[0];
                StartCoroutine(ShowResult(I18N.manager.GetText("CombatModeFirstGrade"), chaseUI.ShowResultPage));
            }
            else if (GameController.manager.combatMan.circleMatchResultList.Count >= 2) {
                CircleMatchResult first = GameController.manager.combatMan.circleMatchResultList[0];
                CircleMatchResult second = GameController.manager.combatMan.circleMatchResultList[1];
                if (first.id == GameController.manager.userInfo.id) {
                    StartCoroutine(ShowResult(I18N.manager.GetText("CombatModeFirstGrade"), chaseUI.ShowResultPage));
                }
                else {
                    chaseUI.ShowResultPage();
                }
            }
            else {
                chaseUI.ShowResultPage();
            }

            NetworkController.manager.SendCircleMatchPlayerInfo();
            break;
        case CircleMatchType.Team:
            teamUI.HideRealTimePage();
            // Keeps the first team whose score is strictly higher than all earlier ones. For
            // scores 3, 5, 5 the first 5 wins the tie, in dictionary order. If every score is 0,
            // the name stays empty and the message has no team name.
            string teamMaxName = string.Empty;
            int teamMaxScore = 0;
            foreach (var team in GameController.manager.combatMan.teamInfos) {
                if (team.Value.score > teamMaxScore) {
                    teamMaxScore = team.Value.score;
                    teamMaxName = team.Value.name;
                }
            }
            StartCoroutine(ShowResult(I18N.manager.GetText("CombatModeResult1") + teamMaxName + I18N.manager.GetText("CombatModeResult3"), teamUI.ShowResultPage));

            NetworkController.manager.SendCircleMatchPlayerInfo();
            break;
        default:
            break;
        }
    }

    /// <summary>
    /// Reuses existing items by index and instantiates only the extras. For example, 3 old items
    /// and 5 ranks reuse items 0 to 2 and create items 3 and 4. With 5 old items and 3 ranks, items
    /// 3 and 4 are left with whatever they last showed.
    /// </summary>
    public void showTempRank() {
        int oldCount = list.Count;
        int newCount = GameController.manager.combatMan.circleMatchRankList.Count;
        for (int i = 0; i < newCount; i++) {
            MatchRankListItem slot;
            if (i < oldCount) {
                slot = list[i];
            }
            else {
                slot = Instantiate(rankPrefab);
                // Passing false for worldPositionStays lets the new item take its placement from
                // rightContent's local space instead of keeping its world position.
                slot.transform.SetParent(rightContent, false);
                list.Add(slot);
            }

            slot.setContent(GameController.manager.combatMan.circleMatchRankList[i]);
        }

        if(list.Count > 0 && !isRightNormalShow) {
            PlayFirstSlide();
            isRightNormalShow = true;
        }
    }

    /// <summary>
    /// Appending each tween to one sequence makes the items slide in one after another, from top to
    /// bottom; every item needs a SlideCartoon component.
    /// </summary>
    void PlayFirstSlide() {
        var s = DOTween.Sequence();
        foreach(var item in list) {
            s.Append(item.GetComponent<SlideCartoon>().CreateStartTween());
        }
    }

    /// <summary>
    /// Iterating backwards slides the items out from the bottom of the list up.
    /// </summary>
    void PlayFirstSlideHide() {
        var s = DOTween.Sequence();
        for (int i = list.Count - 1; i >= 0; i--) {
            s.Append(list[i].GetComponent<SlideCartoon>().CreateEndTween());
        }
    }

    public void Update() {
        if (BikeManager.manager != null) {
            MBike bike = BikeManager.manager.GetPlayer();
            cadenceText.text = bike.Cadence.ToString("0");
            powerText.text = bike.Power.ToString("0");
            // Multiplying by 3.6 turns metres per second into km/h, so 10 becomes "36.0".
            speedText.text = (bike.Speed * 3.6f).ToString("0.0");
            heartRateText.text = bike.HeartRate.ToString("0");

            // Each value past its threshold (heart rate 180, cadence 120, power 800) starts its
            // text's jump animation. Show or Hide is called on every frame.
            if(bike.HeartRate > 180f) {
                heartRateText.GetComponent<JumpCartoon>().Show();
            }
            else {
                heartRateText.GetComponent<JumpCartoon>().Hide();
            }

            if(bike.Cadence > 120f) {
                cadenceText.GetComponent<JumpCartoon>().Show();
            }
            else {
                cadenceText.GetComponent<JumpCartoon>().Hide();
            }

            if (bike.Power > 800f) {
                powerText.GetComponent<JumpCartoon>().Show();
            }
            else {
                powerText.GetComponent<JumpCartoon>().Hide();
            }

            // The modulo gives the distance covered in the current lap. For a 1000 route with 2300
            // ridden, 300 is covered and "700" remains.
            remainText.text = (bike.Tracker.route.totalDistance - bike.AccumulateDistance % bike.Tracker.route.totalDistance).ToString("0");
            // Both branches format the time the same way, and the else branch reads theCtrl only
            // when it is set.
            if (GameController.manager.combatMan.theCtrl != null && GameController.manager.combatMan.theCtrl.ridingTime >= 3600) {
                timeText.text = UISceneGameCtrl.SecondToMinTimeString(GameController.manager.combatMan.theCtrl.ridingTime);
            }
            else if (GameController.manager.combatMan.theCtrl != null) {
                timeText.text = UISceneGameCtrl.SecondToMinTimeString(GameController.manager.combatMan.theCtrl.ridingTime);
            }
            // Adds 1 so the lap being ridden is shown: after 1 of 3 finished laps the text is
            // "2/3".
            lapText.text = (GameController.manager.combatMan.finished_lap + 1).ToString() + "/" + GameController.manager.combatMan.totalLap.ToString();
        }
        // Time until the race start, measured against server time and treated as milliseconds by
        // the divisions below. It goes negative once the race has begun.
        long deltaTime = GameController.manager.combatMan.rstart - NetworkController.manager.GetServerTime(Time.fixedTime);
        // Info pages close in the last nine seconds before the start. Negative values also pass,
        // so they keep being hidden after the start.
        if(deltaTime <= 8999) {
            if (GameController.manager.combatMan.matchType == CircleMatchType.Elimanate) {
                eliminateUI.HideInfoPage();
            }
            else if (GameController.manager.combatMan.matchType == CircleMatchType.Chase) {
                chaseUI.HideInfoPage();
            }
            else if (GameController.manager.combatMan.matchType == CircleMatchType.Team) {
                teamUI.HideInfoPage();
            }
        }
        if(deltaTime > 0 && deltaTime <= 4999) {
            // Integer division plus 1 maps 4999 ms to 5 and 1 ms to 1, so the digits run 5 down to
            // 1.
            int cdtime = (int)(deltaTime / 1000) + 1;
            if(soundPlayer != null && !__cound_down_sound_played)
            {
                PlayerSoundEffectInstant(0);
                __cound_down_sound_played = true;
            }
            countDownPanel.GetComponent<CountDownCartoon>().Show((int)(deltaTime / 1000) + 1);
        }
        else if(deltaTime < 0 && GameController.manager.combatMan.theCtrl != null && !GameController.manager.combatMan.theCtrl.raceFinished) {
            if(GameController.manager.combatMan.isCommentate) {
                commentaryUI.ShowPanel(GameController.manager.combatMan.matchType);
                if(GameController.manager.combatMan.matchType == CircleMatchType.Chase) {
                    bottomPanel.SetActive(true);
                }
            }
            else {
                topPanel.SetActive(true);
                leftPanel.SetActive(true);
                bottomPanel.SetActive(true);
                if(GameController.manager.combatMan.matchType == CircleMatchType.Elimanate) {
                    rightPanel.SetActive(true);
                }
                else if(GameController.manager.combatMan.matchType == CircleMatchType.Chase) {
                    chaseUI.ShowRealTimePage();
                }
                else if(GameController.manager.combatMan.matchType == CircleMatchType.Team) {
                    rightPanel.SetActive(true);
                    teamUI.ShowRealTimePage();
                }
            }
        }
    }

    /// <summary>
    /// Callback type that ShowResult invokes after its delay; each call site passes a mode's
    /// ShowResultPage.
    /// </summary>
    private delegate void VoidFunc();

    /// <summary>
    /// The finish message appears only for ids found in members: a rank line for the local user, or
    /// the rider's nickname for others. The bike's combat icon is removed whether or not the id was
    /// found.
    /// </summary>
    public void showFinishInfo(uint id, uint rank) {
        CombatMemberInfo info = null;
        if(GameController.manager.combatMan.members.TryGetValue(id, out info)) {
            if(id == GameController.manager.userInfo.id) {
                Debug.Log("show middle text : " + I18N.manager.GetText("CombatMiddleMsg1") + rank + I18N.manager.GetText("CombatMiddleMsg2"));
                middleMsgPanel.GetComponent<MessageCartoon>().Show(I18N.manager.GetText("CombatMiddleMsg1") + rank + I18N.manager.GetText("CombatMiddleMsg2"), false);
            }
            else {
                Debug.Log("show middle text : " + "<color='#4FC7E3'>" + info.nickname + "</color>" + I18N.manager.GetText("CombatMiddleMsg3") + rank + I18N.manager.GetText("CombatMiddleMsg2"));
                middleMsgPanel.GetComponent<MessageCartoon>().Show("<color='#4FC7E3'>" + info.nickname + "</color>" + I18N.manager.GetText("CombatMiddleMsg3") + rank + I18N.manager.GetText("CombatMiddleMsg2"), false);
            }
        }
        MBike bike = BikeManager.manager.GetPlayerById(id);
        if(bike != null) {
            bike.DeleteCombatPlayerIcon();
        }
    }

    /// <summary>
    /// Only Team matches show this text; in other modes the call is ignored.
    /// </summary>
    public void showWithText(string text) {
        if (GameController.manager.combatMan.matchType == CircleMatchType.Team) {
            Debug.Log("show middle text : " + text);
            middleMsgPanel.GetComponent<MessageCartoon>().Show(text, false);
        }
    }

    /// <summary>
    /// Laps past the match total are ignored, so with 3 laps a call for lap 4 shows nothing.
    /// </summary>
    public void showStartLap(uint lap) {
        if (lap > GameController.manager.combatMan.totalLap)
            return;
        Debug.Log("show middle text : " + I18N.manager.GetText("CombatMiddleMsg4") + lap + I18N.manager.GetText("CombatMiddleMsg5"));
        middleMsgPanel.GetComponent<MessageCartoon>().Show(I18N.manager.GetText("CombatMiddleMsg4") + lap + I18N.manager.GetText("CombatMiddleMsg5"), false);
    }

    /// <summary>
    /// Shows the text at once; the coroutine then ends on the next frame.
    /// </summary>
    IEnumerator showMiddleMsg(string text, float waitTime = 5f) {
        Debug.Log("show middle text : " + text);
        middleMsgPanel.GetComponent<MessageCartoon>().Show(text, false);
        yield return null;
    }

    /// <summary>
    /// WaitForSeconds uses scaled time, so the six-second message hold also stretches or stops with
    /// Time.timeScale before f runs.
    /// </summary>
    IEnumerator ShowResult(string text, VoidFunc f) {
        middleMsgPanel.GetComponent<MessageCartoon>().Show(text, false);
        Debug.Log("show text : " + text);
        yield return new WaitForSeconds(6.0f);
        f();
    }

    /// <summary>
    /// Show CombatSummary
    /// </summary>
    public void NextToSummaryPanel() {
        // Opens the summary and hides the current mode's result page; BackFromSummaryPanel
        // reverses both steps.
        summaryPanel.gameObject.SetActive(true);
        switch (GameController.manager.combatMan.matchType) {
            case CircleMatchType.Elimanate:
                eliminateUI.resultPage.gameObject.SetActive(false);
                break;
            case CircleMatchType.Chase:
                chaseUI.resultPage.gameObject.SetActive(false);
                break;
            case CircleMatchType.Team:

                teamUI.resultPage.gameObject.SetActive(false);
                break;
            default:
                break;
        }
    }

    /// <summary>
    /// Close CombatSummary
    /// </summary>
    public void BackFromSummaryPanel() {
        summaryPanel.gameObject.SetActive(false);
        switch (GameController.manager.combatMan.matchType) {
            case CircleMatchType.Elimanate:
                eliminateUI.resultPage.gameObject.SetActive(true);
                break;
            case CircleMatchType.Chase:
                chaseUI.resultPage.gameObject.SetActive(true);
                break;
            case CircleMatchType.Team:
                teamUI.resultPage.gameObject.SetActive(true);
                break;
            default:
                break;
        }
    }
}
