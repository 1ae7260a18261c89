/*
 * Fills the end-of-match summary panel from BikeManager's ride statistics and the local user's
 * CircleMatchResult, lets the user switch between its charts, and saves the ride to the server.
 * SetContent runs once from Start, wires the back and quit buttons, and ends by calling
 * SaveRecord. The first save callback fills in the gained experience; the second offers a retry or
 * leaving to GameIndex.
 */
using DG.Tweening;
using LitJson;
using Newtonsoft.Json.Linq;
using UI;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Utils;

public class CombatSummary : MonoBehaviour
{
	public Image avatar;

	public Text titleText;

	public Text NPText;

	public Text kcalText;

	public LevelStatusUI levelStatusUI;

	public ChartSetter powerChart;

	public ChartSetter cadenceChart;

	public ChartSetter heartChart;

	public ChartSetter powerTrendChart;

	public Button[] chartBtns;

	public GameObject[] charts;

	public Text[] btnTexts;

	public Text power5sec;

	public Text power1min;

	public Text power5min;

	public Text power20min;

	public Button lastPageBtn;

	public Button quitBtn;

	private void Start()
	{
		for (int i = 0; i < chartBtns.Length; i++)
		{
			// Copy of i so each listener keeps its own index; the for loop variable is shared by
			// all the closures.
			int temp = i;
			chartBtns[i].onClick.AddListener(delegate
			{
				showChart(temp);
			});
		}
		SetContent();
	}

	/// <summary>
	/// Shows only the chart at idx and colours the button texts to match; btnTexts needs at least
	/// as many entries as charts.
	/// </summary>
	private void showChart(int idx)
	{
		for (int i = 0; i < charts.Length; i++)
		{
			if (idx == i)
			{
				charts[i].SetActive(true);
				btnTexts[i].color = Util.actYellowColor;
			}
			else
			{
				charts[i].SetActive(false);
				btnTexts[i].color = Util.inactGrayColor;
			}
		}
	}

	private void Update()
	{
	}

	private void SetTitleText(int oldScore, int eloScore)
	{
		// An unchanged score takes the fail branch and shows (0). Example: old 1000, new 1012
		// gives the win text with +12; old 1012, new 1000 shows -12 from the subtraction's own
		// sign.
		if (oldScore < eloScore)
		{
			titleText.text = I18N.manager.GetText("CombatModeWin") + eloScore + " <color=#50e3c2>(+" + (eloScore - oldScore).ToString() + ")</color>";
		}
		else
		{
			titleText.text = I18N.manager.GetText("CombatModeFail") + eloScore + " <color=#fc4253>(" + (eloScore - oldScore).ToString() + ")</color>";
		}
	}

	private void SetContent()
	{
		BikeManager manager = BikeManager.manager;
		CircleMatchResult circleMatchResultById = GameController.manager.combatMan.GetCircleMatchResultById(GameController.manager.userInfo.id);
		// Without a result for the local user the title keeps its prefab text.
		if (circleMatchResultById != null)
		{
			SetTitleText(circleMatchResultById.oldScore, circleMatchResultById.eloScore);
		}
		NPText.text = manager.NP.ToString("0");
		kcalText.text = manager.statsData.Calorie().ToString("0.0");
		powerChart.SetData3(manager.statsData.powerlst);
		cadenceChart.SetData3(manager.statsData.cadencelst);
		heartChart.SetData3(manager.statsData.heartlst);
		// Each power average stays at -- unless its value is positive.
		power5sec.text = "--";
		power1min.text = "--";
		power5min.text = "--";
		power20min.text = "--";
		if (BikeManager.manager.statsData.avgPower5sec > 0f)
		{
			power5sec.text = BikeManager.manager.statsData.avgPower5sec.ToString("0");
		}
		if (BikeManager.manager.statsData.avgPower1min > 0f)
		{
			power1min.text = BikeManager.manager.statsData.avgPower1min.ToString("0");
		}
		if (BikeManager.manager.statsData.avgPower5min > 0f)
		{
			power5min.text = BikeManager.manager.statsData.avgPower5min.ToString("0");
		}
		if (BikeManager.manager.statsData.avgPower20min > 0f)
		{
			power20min.text = BikeManager.manager.statsData.avgPower20min.ToString("0");
		}
		// Experience shows 0 until SaveRecord's first callback supplies deltaExp.
		levelStatusUI.setExp(0, false);
		lastPageBtn.onClick.AddListener(delegate
		{
			BikeManager.manager.uiCtrl.circleCanvas.BackFromSummaryPanel();
		});
		quitBtn.onClick.AddListener(delegate
		{
			GameController.manager.roomMan.LeaveRoom();
			SceneManager.LoadScene("GameIndex");
		});
		SaveRecord();
	}

	/// <summary>
	/// FIT writing is finished before the upload. Choosing retry in the alert calls SaveRecord
	/// again, so it repeats until the first callback runs or the user leaves.
	/// </summary>
	private void SaveRecord()
	{
		BikeManager.manager.FinishFitWritting();
		BikeManager.manager.SaveRidingInfoToServer(delegate
		{
			levelStatusUI.setExp(BikeManager.manager.deltaExp, isShow: true);
		}, delegate
		{
			GameController.manager.infoConfirmAlert.ShowWithText(I18N.manager.GetText("ShouldResetRecord"), delegate
			{
				SaveRecord();
			}, delegate
			{
				GameController.manager.roomMan.LeaveRoom();
				SceneManager.LoadScene("GameIndex");
			});
		});
	}
}
