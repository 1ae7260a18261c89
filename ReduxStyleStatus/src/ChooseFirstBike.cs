/*
 * Offers three starter bikes. Each button index maps to an equipment id, taken from the male or
 * the female list according to userInfo.sex, and to a name key. Confirming equips that bike and
 * clears the first-bike status in IndexReducer. On disable, the player model is restored either to
 * the recommended dress or to the user's own bike and dress.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using Utils;
using ReduxStyleStatus;

public class ChooseFirstBike : MonoBehaviour {

	public List<Button> btns;

	public List<Image> imgs;

	public List<Text> nameTexts;

	// Use this for initialization
	void Start () {
		for(int i = 0; i < btns.Count; i++)
		{
			// Copies the loop index so each listener keeps its own value instead of the final
			// value of i.
			int id = i;
			btns[i].onClick.AddListener(() =>
				{
					string eid;
					// Only sex 1 uses the male ids; any other value uses the female ids.
					if(GameController.manager.userInfo.sex == 1)
					{
						eid = eidsMan[id];
					}
					else
					{
						eid = eidsWoman[id];
					}
					GameController.manager.infoConfirmAlert.ShowWithText("要选择「" + I18N.manager.GetText(bikeNames[id]) + "」作为您的第一辆专属赛车吗？",
						()=>{
						NetworkController.manager.UseEquip("bicycle", eid);
						GameStatusManager.Inst().GetReducer<IndexReducer>().SetSelectFirstBikeStatus(false);
					},()=>{},
							I18N.manager.GetText("Confirm")		, I18N.manager.GetText("BLS_241"),
							buttonText: I18N.manager.GetText("BLS_242"));
				
				});
		}

		for(int i = 0; i < nameTexts.Count; i++)
		{
			// Label i takes the name key at the same index as button i.
			nameTexts[i].text = I18N.manager.GetText(bikeNames[i]);
		}
	}

	/// <summary>
	/// A Recommend show type previews that dress's eid and rid; any other type, or no dress info at
	/// all, restores the user's own gear.
	/// </summary>
	void OnDisable()
	{
		var indexDressInfo = GameStatusManager.Inst().GetReducer<IndexReducer>().GetCurrentStatus().indexDressInfo;
		if(indexDressInfo != null)
		{
			if(indexDressInfo.showType == IndexDressShowType.Recommend)
			{
				PlayerControl.player.ChangeDress(indexDressInfo.eid, indexDressInfo.rid, true);
			}
			else
			{
				PlayerControl.player.ChangeBikes(GameController.manager.userInfo);
				PlayerControl.player.ChangeDress(GameController.manager.userInfo, false);
			}
		}
		else
		{
			PlayerControl.player.ChangeBikes(GameController.manager.userInfo);
			PlayerControl.player.ChangeDress(GameController.manager.userInfo, false);
		}

	}


	string[] eidsMan = new string[]{"E10001", "E10002", "E10003"};

	string[] eidsWoman = new string[]{"E10011", "E10012", "E10013"};

	string[] bikeNames = new string[]{"BLS_238", "BLS_239", "BLS_240"};
}
