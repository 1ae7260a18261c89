/*
 * Builds and animates the end-of-match result page. Show sets the title, and for team mode the
 * score texts, by match type, fills the row list through ShowResultList, then chains the header,
 * background and row tweens. The three list builders share hasInit, so whichever runs first
 * creates the rows and every later call refills those same rows. Start wires the next button once:
 * in custom rooms it runs SaveRecord, which uploads the ride and can loop through a confirm alert
 * on failure. In other rooms it asks the in-race overlay controller to swap the result page for
 * the summary panel.
 */
using DG.Tweening;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// Result page listing every rider's result, with a title for the local rider's outcome and the
/// next button.
/// </summary>
public class CircleMatchResultControl : MonoBehaviour {
    /// <summary>
    /// Holds the InCartoon of each result row in display order. CreateListCartoon and Hide tween
    /// through it, and the refill paths reach each row's MatchResultItem through it. Spacers are
    /// never added, so indexes here count rows only.
    /// </summary>
    public List<InCartoon> itemList = new List<InCartoon>();

    public Transform content;
    public MatchResultItem prefab;
    /// <summary>
    /// Spacer instantiated between chase rows and once between the two team blocks.
    /// </summary>
    public Transform gapPrefab;

    public Text titleText;
    public Text leftText;
    public Text rightText;

    public TopCartoon topCartoon;
    public Image bottomBg;

    public Button nextButton;
    public Text nextButtonText;
    
    /// <summary>
    /// Shared by all three list builders, so only the first call of any of them instantiates rows.
    /// </summary>
    bool hasInit = false;

    void Start() {
        // Overwrites any inspector value with the button's first child Text, so the label set
        // below lands on the button itself.
        nextButtonText = nextButton.GetComponentInChildren<Text>();
        // Custom rooms save the ride and return to the lobby; other rooms go on to the summary
        // panel.
        if (GameController.manager.combatMan.currentRoom.roomType == CircleRoomType.Custom) {
            nextButtonText.text = I18N.manager.GetText("BackToLobby");
            nextButton.onClick.AddListener(() => {
                // Turned off so repeated clicks cannot start overlapping saves; it is turned back
                // on only when a save fails.
                nextButton.interactable = false;
                SaveRecord();
            });
        } else {
            nextButtonText.text = I18N.manager.GetText("NextPage");
            nextButton.onClick.AddListener(() => {
                BikeManager.manager.uiCtrl.circleCanvas.NextToSummaryPanel();
            });
        }
        // Enabled at the end of Start whichever room type was wired.
        nextButton.interactable = true;
    }

    /// <summary>
    /// A retry from the alert re-enters this method, so FinishFitWritting runs again before each
    /// upload.
    /// </summary>
    void SaveRecord() {
        BikeManager.manager.FinishFitWritting();
        // On success the room is left and the lobby loaded. On failure the user may retry the
        // save, or leave without saving.
        BikeManager.manager.SaveRidingInfoToServer(()=>{
            // quit the room
            GameController.manager.roomMan.LeaveRoom();
            SceneManager.LoadScene("GameIndex");
        }, ()=>{
            // Re-enabled before the alert appears, so the button offers another save attempt
            // alongside the alert's own choices.
            nextButton.interactable = true;
            GameController.manager.infoConfirmAlert.ShowWithText(I18N.manager.GetText("ShouldResetRecord"), ()=>{
                SaveRecord();
            }, ()=>{
                GameController.manager.roomMan.LeaveRoom();
                SceneManager.LoadScene("GameIndex");
            });
        });
    }

    /// <summary>
    /// The page is activated before it is filled. Elimination and chase clear the side texts,
    /// because only team mode shows scores there.
    /// </summary>
    public void Show() {
        gameObject.SetActive(true);
        switch(GameController.manager.combatMan.matchType) {
            case CircleMatchType.Elimanate:
                leftText.text = string.Empty;
                rightText.text = string.Empty;
                titleText.text = I18N.manager.GetText("MatchEnd");
                foreach (var result in GameController.manager.combatMan.circleMatchResultList) {
                    if (result.id == GameController.manager.userInfo.id) {
                        // The title stays "MatchEnd" when the local rider has no result, as for a
                        // commentator.
                        titleText.text = I18N.manager.GetText("CombatModeResult4") + result.rank + I18N.manager.GetText("CombatModeResult5");
                        // Only the first entry with the local id is used; the title becomes the
                        // two localised texts around that rank number.
                        break;
                    }
                }
                break;
            case CircleMatchType.Chase:
                leftText.text = string.Empty;
                rightText.text = string.Empty;
                titleText.text = I18N.manager.GetText("MatchEnd");
                foreach (var result in GameController.manager.combatMan.circleMatchResultList) {
                    if (result.id == GameController.manager.userInfo.id) {
                        // Only rank 1 counts as a win; any other rank shows the fail title.
                        if(result.rank == 1) {
                            titleText.text = I18N.manager.GetText("MatchWin");
                        } else {
                            titleText.text = I18N.manager.GetText("MatchFail");
                        }
                        break;
                    }
                }
                break;
            case CircleMatchType.Team:
                // Needs at least two ids in teamIdList, and each must be a key in teamInfos.
                GameController.manager.combatMan.CalculateEndTeamInfo();
                // The team at teamIdList[0] is always shown on the left as "Team1", and the one at
                // [1] on the right as "Team2".
                int teamLeftId = GameController.manager.combatMan.teamIdList[0];
                int teamRightId = GameController.manager.combatMan.teamIdList[1];
                int scoreLeft = GameController.manager.combatMan.teamInfos[teamLeftId].score;
                int scoreRight = GameController.manager.combatMan.teamInfos[teamRightId].score;
                leftText.text = "Team1 " + scoreLeft.ToString() + I18N.manager.GetText("CombatScore");
                rightText.text = scoreRight.ToString() + I18N.manager.GetText("CombatScore") + " Team2";
                int selfTeamId = GameController.manager.combatMan.selfTeamId;
                if (selfTeamId == teamLeftId) {
                    // A tie counts as a loss for both teams.
                    if(scoreLeft > scoreRight) {
                        titleText.text = I18N.manager.GetText("MatchWin");
                    }
                    else {
                        titleText.text = I18N.manager.GetText("MatchFail");
                    }
                } else if(selfTeamId == teamRightId) {
                    if (scoreLeft < scoreRight) {
                        titleText.text = I18N.manager.GetText("MatchWin");
                    } else {
                        titleText.text = I18N.manager.GetText("MatchFail");
                    }
                } else {
                    // A viewer who is in neither team, such as a commentator, gets the neutral
                    // title.
                    titleText.text = I18N.manager.GetText("MatchEnd");
                }
                break;
            default:
                break;
        }
        // Runs before the tweens are built, so CreateListCartoon sees the rows this call created
        // or refilled.
        ShowResultList();
        // The header plays first, then the background, then the rows one after another.
        var tween = topCartoon.CreateStartTween();
        // Appended to the header's sequence, so the background starts only after the header tween
        // ends.
        tween.Append(bottomBg.GetComponent<WholeCartoon>().CreateStartTween());
        tween.Append(CreateListCartoon());
    }

    /// <summary>
    /// Rows animate one after another in list order; with no rows the returned sequence is empty
    /// and adds nothing to the chain in Show.
    /// </summary>
    private Sequence CreateListCartoon() {
        var s = DOTween.Sequence();
        if(itemList.Count > 0) {
            for(int i = 0; i < itemList.Count; i++) {
                s.Append(itemList[i].GetComponent<InCartoon>().CreateStartTween());
            }
        }
        return s;
    }


    /// <summary>
    /// Rows leave from last to first, and the page's own WholeCartoon end tween plays after them,
    /// on this object rather than on bottomBg.
    /// </summary>
    public void Hide() {
        var s = DOTween.Sequence();
        if (itemList.Count > 0) {
            // Stops at index 1, so the first row gets no end tween.
            for (int i = itemList.Count - 1; i > 0; i--) {
                s.Append(itemList[i].GetComponent<InCartoon>().CreateEndTween());
            }
        }
        s.Append(GetComponent<WholeCartoon>().CreateEndTween());
    }

    /// <summary>
    /// Builds the rows only on the first call. Later calls refill the existing rows in the same
    /// order, starting at index 0.
    /// </summary>
    private void __ShowResultList() {
        // On the first call one row is made per result, in the result list's order.
        if (!hasInit) {
            hasInit = true;
            int total = GameController.manager.combatMan.circleMatchResultList.Count;
            for (int i = 0; i < total; i++) {
                var slot = Instantiate(prefab);
                slot.transform.SetParent(content, false);
                slot.setContent(GameController.manager.combatMan.circleMatchResultList[i]);

                // Only the InCartoon is kept; the refill path fetches MatchResultItem from the
                // same object again.
                itemList.Add(slot.GetComponent<InCartoon>());
            }
        }
        else {
            // Refilling reads circleMatchResultList[i] for every existing row, so it needs at
            // least as many results as rows; any extra results get no row.
            for (int i = 0; i < itemList.Count; i++) {
                var slot = itemList[i].GetComponent<MatchResultItem>();
                slot.setContent(GameController.manager.combatMan.circleMatchResultList[i]);
            }
        }
    }

    /// <summary>
    /// Same build-once and refill rule as __ShowResultList, with spacers added; the refill ignores
    /// spacers because they never enter itemList.
    /// </summary>
    private void __ShowChaseResultList() {
        if (!hasInit) {
            hasInit = true;
            int total = GameController.manager.combatMan.circleMatchResultList.Count;
            for (int i = 0; i < total; i++) {
                var slot = Instantiate(prefab);
                slot.transform.SetParent(content, false);
                slot.setContent(GameController.manager.combatMan.circleMatchResultList[i]);

                itemList.Add(slot.GetComponent<InCartoon>());
                // A 4-unit spacer goes between chase rows, but not after the last one.
                if (GameController.manager.combatMan.matchType == CircleMatchType.Chase && i != total - 1) {
                    var gap = Instantiate(gapPrefab);
                    gap.SetParent(content, false);
                    gap.GetComponent<LayoutElement>().preferredHeight = 4f;
                }
            }
        }
        else {
            for (int i = 0; i < itemList.Count; i++) {
                var slot = itemList[i].GetComponent<MatchResultItem>();
                slot.setContent(GameController.manager.combatMan.circleMatchResultList[i]);
            }
        }
    }

    private void __ShowTeamResultList() {
        if (!hasInit) {
            hasInit = true;
            CircleMatchTeamInfo team1 = null;
            CircleMatchTeamInfo team2 = null;

            // team1 and team2 are chosen by matching teamIdList[0] and [1] against the keys of
            // teamInfos; both ids must be present, since the loops below read players from each.
            foreach(var t in GameController.manager.combatMan.teamInfos) {
                int id = t.Key;
                if (id == GameController.manager.combatMan.teamIdList[0]) {
                    team1 = GameController.manager.combatMan.teamInfos[id];
                }
                else if (id == GameController.manager.combatMan.teamIdList[1]) {
                    team2 = GameController.manager.combatMan.teamInfos[id];
                }
            }

            // Each loop uses its own team's player count. A
            // player with no result gets no row.
            int count = team1.players.Count;
            for (int i = 0; i < count; i++) {
                // Each player is looked up by a linear scan of the results and stops at the first
                // match, so at most one row is made per player.
                foreach (var r in GameController.manager.combatMan.circleMatchResultList) {
                    if (r.id == team1.players[i]) {
                        var slot = Instantiate(prefab);
                        slot.transform.SetParent(content, false);
                        slot.setContent(r);

                        itemList.Add(slot.GetComponent<InCartoon>());
                        break;
                    }
                }
            }

            // A single spacer separates the two team blocks; it is not in itemList, so it gets no
            // row tween.
            var gap = Instantiate(gapPrefab);
            gap.transform.SetParent(content, false);

            for (int i = 0; i < team2.players.Count; i++) {
                foreach (var r in GameController.manager.combatMan.circleMatchResultList) {
                    if (r.id == team2.players[i]) {
                        var slot = Instantiate(prefab);
                        slot.transform.SetParent(content, false);
                        slot.setContent(r);
                        itemList.Add(slot.GetComponent<InCartoon>());
                        break;
                    }
                }
            }
        }
        else {
            CircleMatchTeamInfo team1 = null;
            CircleMatchTeamInfo team2 = null;

            foreach (var t in GameController.manager.combatMan.teamInfos) {
                int id = t.Key;
                if (id == GameController.manager.combatMan.teamIdList[0]) {
                    team1 = GameController.manager.combatMan.teamInfos[id];
                }
                else if (id == GameController.manager.combatMan.teamIdList[1]) {
                    team2 = GameController.manager.combatMan.teamInfos[id];
                }
            }

            // Walks team1 and then team2 in the build's order, so each result goes back into the
            // row built for the same player.
            int count = team1.players.Count;
            int idx = 0;    // itemList starts at index 0
            for (int i = 0; i < count; i++) {
                foreach (var r in GameController.manager.combatMan.circleMatchResultList) {
                    if (r.id == team1.players[i]) {
                        var slot = itemList[idx].GetComponent<MatchResultItem>();
                        slot.setContent(r);
                        // idx only advances on a match, mirroring the build, so it stays aligned
                        // only while the same players have results as when the rows were made.
                        idx++;
                        break;
                    }
                }
            }

            for (int i = 0; i < team2.players.Count; i++) {
                foreach (var r in GameController.manager.combatMan.circleMatchResultList) {
                    if (r.id == team2.players[i]) {
                        var slot = itemList[idx].GetComponent<MatchResultItem>();
                        slot.setContent(r);
                        idx++;
                        break;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Dispatch by match type; any other type leaves the rows unchanged, and Show still tweens
    /// whatever itemList holds.
    /// </summary>
    public void ShowResultList() {
        switch (GameController.manager.combatMan.matchType) {
            case CircleMatchType.Elimanate:
                __ShowResultList();
                break;
            case CircleMatchType.Chase:
                __ShowChaseResultList();
                break;
            case CircleMatchType.Team:
                __ShowTeamResultList();
                break;
            default:
                break;
        }
    }
}
