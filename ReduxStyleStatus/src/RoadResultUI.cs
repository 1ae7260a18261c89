/*
 * Fills the end-of-ride result screen from shared GameController state. SetContent takes the
 * ride's rank and an ending-reason code, sets localized tile titles, wires the next button, and
 * chooses which result panel to show. For road challenges it compares recordRidingTime with the
 * mirror's time and with the stored route record. For competitions it compares recordRidingTime
 * with the leg's fetched personal-best rank info. It reads mirrorInfo, compLegInfo, exerInfo and
 * the route list directly, so those must be filled before it runs.
 */
using UnityEngine;
using Utils;
using UnityEngine.SceneManagement;


using Newtonsoft.Json.Linq;

using BikeSimulator;

using ReduxStyleStatus;
using UnityEngine.UI;
using Utils.Models;

/// <summary>
/// Result view driven entirely by SetContent; Start only wires the limit button.
/// </summary>
public class RoadResultUI : MonoBehaviour {

	
	public Text nameText;
	public Text desText;
	public Text enhanceRoadText;


	public Text levelText;
	public Text finishDesText;
	public Text finishRankTileText;
	public Text finishTimeTileText;
	public Text enhanceRankTileText;
	public Text enhanceTimeTileText;

	public RoadResultItem challengeTimeItem;
	public RoadResultItem enhanceTimeItem;
	public RoadResultItem timeBackwardsItem;
	public RoadResultItem bestRecordItem;
	public RoadResultItem timeAwardItem;
	public RoadResultItem timeUpItem;
	public RoadResultItem rank30daysItem;
	public RoadResultItem rankUpItem;
	public RoadResultItem finishTimeItem;
	public RoadResultItem finishBestItem;
	public RoadResultItem finishRankItem;

	/// <summary>
	/// In a road challenge the improvement panel (scoreEnancePanel) and the finish panel are
	/// mutually exclusive; the challenge-success panel can appear on top of either.
	/// </summary>
	public GameObject chanllengeSuccusePanel;
	public GameObject scoreEnancePanel;
	public GameObject finishRoadPanel;
	public Button nextBtn;
	public Button limitBtn;
	/// <summary>
	/// Shown only while the upload manager's ShowResultLimit flag is true.
	/// </summary>
	public GameObject limitTip;

	// Use this for initialization
	void Start () {



        // Opens the rider level alert, so the limit notice can explain itself.
        limitBtn.onClick.AddListener(() =>
        {
            GameController.manager.riderLevelAlert.showLevelAlert();
        });

       
    }

	
	/// <summary>
	/// A rank of zero or less means no rank is known and is rendered as "- -" or a text label. The
	/// reason is an int compared against EndingReason values.
	/// </summary>
	public void SetContent (int rank ,  int reason  ) {

        // mirrorInfo is null when no mirror rider is involved, and nameText keeps its previous
        // text.
        if (GameController.manager.mirrorInfo != null)
        {
            nameText.text = GameController.manager.mirrorInfo.userInfo.nickname;
        }

		limitTip.SetActiveFast( GameController.manager.recordUploadMan.ShowResultLimit );

			// These defaults apply to every match type; the competition branch overwrites them.
			// enhanceRankTileText gets no default here and is only set inside the two match-type
			// branches.
			finishTimeTileText.text = I18N.manager.GetText("BLS_496");
			finishRankTileText.text = I18N.manager.GetText("BLS_497");

			enhanceTimeTileText.text =  I18N.manager.GetText("BLS_496");
		if(GameController.manager.CurMatchType == MatchType.Competition) {	//竞赛		
            // UseOver and DistanceOver share one set of tile titles; any other ending reason gets
            // the second set.
            if (reason == (int)EndingReason.UseOver || reason == (int)EndingReason.DistanceOver)
            {
                finishTimeTileText.text = I18N.manager.GetText("BLS_215");
                enhanceTimeTileText.text = I18N.manager.GetText("BLS_215");

                finishRankTileText.text = I18N.manager.GetText("BLS_216");
                enhanceRankTileText.text = I18N.manager.GetText("BLS_216");
            }
            else
            {
                finishTimeTileText.text = I18N.manager.GetText("BLS_217");
                enhanceTimeTileText.text = I18N.manager.GetText("BLS_217");

                finishRankTileText.text = I18N.manager.GetText("BLS_218");
                enhanceRankTileText.text = I18N.manager.GetText("BLS_218");
            }

			// A Mult route type selects a different title prefix; the rider's nickname is then
			// appended in brackets.
			string leaveText = (int)GameController.manager.compLegInfo.routeType == (int)RoadType.Mult ? I18N.manager.GetText("BLS_793") : I18N.manager.GetText("BLS_440");
			GameUIControl.instance.playerResultUI.topNameText.text = leaveText  + "【" + GameController.manager.userInfo.nickname + "】";
			// In competitions one click jumps straight to the competition result, hides this
			// panel's canvas group and retitles the header.
			nextBtn.onClick.AddListener(()=>{
				GameUIControl.instance.playerResultUI.DrawCompetitionResult();
				Util.SetCanvasGroupState(false, GameUIControl.instance.playerResultUI.roadResultUI.GetComponent<CanvasGroup>());
				GameUIControl.instance.playerResultUI.topNameText.text = I18N.manager.GetText("BLS_219");
			});
		}else	if(GameController.manager.CurMatchType == MatchType.RoadChallenge  || (int)GameController.manager.CurMatchType ==0|| GameController.manager.CurMatchType == MatchType.Match) {	//路线挑战
			finishRankTileText.text = I18N.manager.GetText("BLS_497");
			enhanceRankTileText.text = I18N.manager.GetText("BLS_497");


			GameUIControl.instance.playerResultUI.topNameText.text = I18N.manager.GetText("BLS_221");


			// Each click peels off one panel. The challenge-success panel goes first and reveals
			// whichever panel lies beneath it. A click on the improvement or finish panel switches
			// to the ride-data canvas, shows the back button and hides this button.
			nextBtn.onClick.AddListener(()=>{
				if(chanllengeSuccusePanel.activeSelf) {
					GameUIControl.instance.playerResultUI.topNameText.text = I18N.manager.GetText("BLS_221");
					chanllengeSuccusePanel.SetActive(false);
				} else if(scoreEnancePanel.activeSelf) {
					GameUIControl.instance.playerResultUI.topNameText.text = I18N.manager.GetText("RidingData");
					scoreEnancePanel.SetActive(false);
					GameUIControl.instance.playerResultUI.backBtn.gameObject.SetActiveFast(true);
					nextBtn.gameObject.SetActive(false);
					Util.SetCanvasGroupState(true, GameUIControl.instance.playerResultUI.playerResultDataUI.GetComponent<CanvasGroup>());
					Util.SetCanvasGroupState(false, GameUIControl.instance.playerResultUI.roadResultUI.GetComponent<CanvasGroup>());
				} else if(finishRoadPanel.activeSelf) {
					GameUIControl.instance.playerResultUI.topNameText.text = I18N.manager.GetText("RidingData");
					finishRoadPanel.SetActive(false);
					GameUIControl.instance.playerResultUI.backBtn.gameObject.SetActiveFast(true);
					nextBtn.gameObject.SetActive(false);
					Util.SetCanvasGroupState(true, GameUIControl.instance.playerResultUI.playerResultDataUI.GetComponent<CanvasGroup>());
					Util.SetCanvasGroupState(false, GameUIControl.instance.playerResultUI.roadResultUI.GetComponent<CanvasGroup>());
				}
			});
			
		}


        if(GameController.manager.mirrorInfo != null)
        {
            // The level comes from the mirror rider's experience and not from the current user's.
            levelText.text = "LV" + GameController.manager.memberShipInfo.GetLevel(GameController.manager.mirrorInfo.userInfo.experience);
        }

		if(GameController.manager.CurMatchType == MatchType.RoadChallenge || (int)GameController.manager.CurMatchType ==0) {				

			// The ride counts as a win only when the mirror's time is strictly greater than the
			// recorded riding time.
			if(GameController.manager.onlineMatchMan.isChallengeMirror )
			{
				if(GameController.manager.mirrorInfo.time > GameController.manager.recordUploadMan.recordRidingTime) {
					desText.text = GameController.manager.exerInfo.name;					

					Debug.Log("timetimetimetimetime"+GameController.manager.recordUploadMan.recordRidingTime);

					challengeTimeItem.SetContent(GameController.manager.recordUploadMan.recordRidingTime.SecondToStirngWithFormat("m:s:c"));
					chanllengeSuccusePanel.SetActiveFast(true);
					GameUIControl.instance.playerResultUI.topNameText.text = I18N.manager.GetText("BLS_440");
					// The award is the margin over the mirror: a mirror time of 600 s and a ride
					// of 585 s display 15 s.
					timeAwardItem.SetContent((GameController.manager.mirrorInfo.time - GameController.manager.recordUploadMan.recordRidingTime).SecondToStirngWithFormat("m:s:c"));
				}
			}
		} 

		if(GameController.manager.CurMatchType == MatchType.RoadChallenge || (int)GameController.manager.CurMatchType ==0) {
			
			// The route record is looked up by the user's id; null means there is no stored
			// record, which is handled in the else branch.
			RouteListInfo info = GameController.manager.onlineMatchMan.getRouteInfoById(GameController.manager.userInfo.id);
			if(info != null ) {
				// Only a strictly faster ride opens the improvement panel; an equal or slower time
				// falls through to the finish panel.
				if(GameController.manager.recordUploadMan.recordRidingTime < info.time 		) {
					scoreEnancePanel.SetActiveFast( true );
					enhanceRoadText.text = GameController.manager.exerInfo.name;
					enhanceTimeItem.SetContent(GameController.manager.recordUploadMan.recordRidingTime.SecondToStirngWithFormat("m:s:c"));
					// The improvement is the old time minus the new one: 620 s against 600 s shows
					// 20 s.
					timeUpItem.SetContent((info.time - GameController.manager.recordUploadMan.recordRidingTime).SecondToStirngWithFormat("m:s:c"));
					if(rank <= 0) {
						rank30daysItem.SetContent("- -");
					} else {
						rank30daysItem.SetContent(I18N.manager.GetText("placeFore")+rank.ToString()+I18N.manager.GetText("CombatMiddleMsg2"));
					}
					// A gain is shown only for a valid new rank that is numerically better than
					// the stored one: a stored rank of 12 and a new rank of 8 show 4.
					if( rank >= 1 && info.rank > rank) {
						rankUpItem.SetContent( (info.rank - rank).ToString()+ I18N.manager.GetText("CombatMiddleMsg2") );
					} else {
						rankUpItem.SetContent( "- -" );
					}

				} else {
					finishRoadPanel.SetActiveFast( true );
					finishDesText.text = GameController.manager.exerInfo.name;
					finishTimeItem.SetContent(GameController.manager.recordUploadMan.recordRidingTime.SecondToStirngWithFormat("m:s:c"));

					if(rank <= 0) {
						finishRankItem.SetContent("- -");
					} else {
						finishRankItem.SetContent(I18N.manager.GetText("placeFore")+rank.ToString()+I18N.manager.GetText("CombatMiddleMsg2"));
					}

				}
				// Both best-time items show info.time, the stored record, on the improvement path
				// as well as the finish path.
				finishBestItem.SetContent(((float)info.time).SecondToStirngWithFormat("m:s:c"));
				bestRecordItem.SetContent(((float)info.time).SecondToStirngWithFormat("m:s:c"));
			} else {
				// With no stored record the current ride is shown as the best time.
				finishRoadPanel.SetActiveFast( true );
				finishDesText.text = GameController.manager.exerInfo.name;
				finishTimeItem.SetContent(GameController.manager.recordUploadMan.recordRidingTime.SecondToStirngWithFormat("m:s:c"));
				finishBestItem.SetContent(GameController.manager.recordUploadMan.recordRidingTime.SecondToStirngWithFormat("m:s:c"));
				bestRecordItem.SetContent(GameController.manager.recordUploadMan.recordRidingTime.SecondToStirngWithFormat("m:s:c"));

				if(rank <= 0) {
					finishRankItem.SetContent("- -");
				} else {
					finishRankItem.SetContent(I18N.manager.GetText("placeFore")+rank.ToString()+I18N.manager.GetText("CombatMiddleMsg2"));
				}

			}
		} else if(GameController.manager.CurMatchType == MatchType.Competition){
			//竞赛


			if(GameController.manager.compLegInfo.fetchRank) {
				// fetchRank true means rankInfo holds the personal best time and rank for this
				// leg.
				double myPbTime = GameController.manager.compLegInfo.rankInfo.time;
				if(GameController.manager.recordUploadMan.recordRidingTime < myPbTime )
				{
					scoreEnancePanel.SetActiveFast( true );
					enhanceRoadText.text = GameController.manager.compLegInfo.name;
					enhanceTimeItem.SetContent( GameController.manager.recordUploadMan.recordRidingTime.SecondToStirngWithFormat("m:s:c") );
					timeUpItem.SetContent( (myPbTime -GameController.manager.recordUploadMan.recordRidingTime).SecondToStirngWithFormat("m:s:c"));

					string rankChangeStr ;
                    // While the result limit is active, both rank items are blanked instead of
                    // showing values.
                    if (GameController.manager.recordUploadMan.ShowResultLimit)
                    {
                        rank30daysItem.SetContent("- -");
                        rankUpItem.SetContent("- -");

                    }
                    else
                    {
                        rank30daysItem.SetContent(I18N.manager.GetText("placeFore") + GameController.manager.compLegInfo.rankInfo.rank.ToString() + I18N.manager.GetText("CombatMiddleMsg2"));

                        if (reason == (int)EndingReason.UseOver || reason == (int)EndingReason.DistanceOver)
                        {
                            rankChangeStr = "--";
                        }
                        else
                        {
                            // The change is the old rank minus the new one: 10 and 7 give 3. No
                            // check is made for zero or negative values.
                            rankChangeStr = (GameController.manager.compLegInfo.rankInfo.rank - rank).ToString() + I18N.manager.GetText("CombatMiddleMsg2");
                        }
                        rankUpItem.SetContent(rankChangeStr);
                    }

				} else {
					finishRoadPanel.SetActiveFast( true );
					finishDesText.text = GameController.manager.compLegInfo.name;
					finishTimeItem.SetContent( GameController.manager.recordUploadMan.recordRidingTime.SecondToStirngWithFormat("m:s:c"));
					finishRankItem.SetContent(I18N.manager.GetText("placeFore")+GameController.manager.compLegInfo.rankInfo.rank.ToString()+I18N.manager.GetText("CombatMiddleMsg2"));
				}
				// The personal best shown is the fetched time, even when this ride beat it.
				finishBestItem.SetContent(myPbTime.SecondToStirngWithFormat("m:s:c"));
				bestRecordItem.SetContent(myPbTime.SecondToStirngWithFormat("m:s:c"));
			} else {

				// Without fetched rank info there is no earlier best to compare with, so only the
				// finish panel can appear.
				finishRoadPanel.SetActiveFast( true );
				finishDesText.text = GameController.manager.compLegInfo.name;
				finishTimeItem.SetContent( GameController.manager.recordUploadMan.recordRidingTime.SecondToStirngWithFormat("m:s:c"));
				// A rank of zero or less shows text labels passed with the extra argument 28
				// instead of times. Only the NoData reason gives the rank item a different label;
				// the UseOver/DistanceOver branch and the final else set the same text.
				if(rank <= 0) {
                    if(reason == (int)EndingReason.UseOver || reason == (int)EndingReason.DistanceOver)
                    {
                        finishRankItem.SetContent(I18N.manager.GetText("BLS_222"), 28);
                        finishBestItem.SetContent(I18N.manager.GetText("BLS_222"), 28);
                        bestRecordItem.SetContent(I18N.manager.GetText("BLS_222"), 28);
                    }
					else if(reason == (int)(EndingReason.NoData))
                    {
                        finishRankItem.SetContent(I18N.manager.GetText("BLS_223"), 28);
                        finishBestItem.SetContent(I18N.manager.GetText("BLS_222"), 28);
                        bestRecordItem.SetContent(I18N.manager.GetText("BLS_222"), 28);
                    }
                    else
                    {
                        finishRankItem.SetContent(I18N.manager.GetText("BLS_222"), 28);
                        finishBestItem.SetContent(I18N.manager.GetText("BLS_222"), 28);
                        bestRecordItem.SetContent(I18N.manager.GetText("BLS_222"), 28);
                    }
				} else {
					// A valid rank shows the placement, and the current ride's time fills both
					// best items.
					finishRankItem.SetContent(I18N.manager.GetText("placeFore")+rank+I18N.manager.GetText("CombatMiddleMsg2"));
					finishBestItem.SetContent(GameController.manager.recordUploadMan.recordRidingTime.SecondToStirngWithFormat("m:s:c"));
					bestRecordItem.SetContent(GameController.manager.recordUploadMan.recordRidingTime.SecondToStirngWithFormat("m:s:c"));
				}


			}



		}




	}
}
