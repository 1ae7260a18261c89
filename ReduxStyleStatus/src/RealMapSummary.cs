/*
 * End-of-ride summary screen for a real-map route. SetAllContent takes the finished line and pulls
 * totals and per-sample lists from BikeManager.manager.statsData and user data from
 * GameController.manager to fill distance, time, calories, climbing, NP, TSS, peak powers, rank,
 * avatar, VIP icon and three charts, and draws a QR code for official rides. Start wires the chart
 * tab buttons to showChart, the QR toggle and the limit button. closeButtonOnClick relies on
 * theLine stored by SetAllContent, and OnEnable hides the in-ride HUD while this screen is up.
 */
using System.Collections.Generic;
using UnityEngine;
using System;
using UnityEngine.UI;
using ZXing;
using UnityEngine.SceneManagement;


public class RealMapSummary : MonoBehaviour
{
     public Text userNameText;
     public Text userTitleText;
     public Image vipIcon;
     public Text disText;
     public Text timeText;
     public Text calText;
     public Text slopeText;
     public Text npText;
     public Text tssText;
     public LevelStatusUI levelStatusUI;
     public Text power5sec;
     public Text power1min;
     public Text power5min;
     public Text power20min;
     public ChartSetter powerChart;
     public ChartSetter cadenceChart;
     public ChartSetter heartChart;

     public Button ercodeButton;
     public Image ercodeImage;

     public Text rankText;
     public Button[] chartBtns;
     public GameObject[] charts;
     public Text[] btnTexts;

     public Image avatarImage; 

     public GameObject limitPanel;
     public Button limitBtn;
     private RealMapLine theLine;

     public JHRiverDialog jhDialog;

    void Start()
    {
        for (int i = 0; i < chartBtns.Length; i++)
        {
            // Copying i gives each listener its own index; capturing i directly would make every
            // button pass chartBtns.Length once the loop ends.
            int temp = i;
            chartBtns[i].onClick.AddListener(() => {
                showChart(temp);
            });
        }

        if(ercodeButton != null)
        {
            ercodeButton.onClick.AddListener(() => { 
                if(ercodeImage.gameObject.activeSelf)
                {
                    ercodeImage.gameObject.SetActive(false);
                }
                else{
                    ercodeImage.gameObject.SetActive(true);
                }
            });
        }

        limitBtn.onClick.AddListener(() => { 
            RiderLevelControl.instance.Show();
        });
        // The limit panel shows only when the limit checker's LockTimes is non-zero.
        limitPanel.gameObject.SetActive(BikeManager.manager.limitChecker.LockTimes != 0);
      
    }

    /// <summary>
    /// Shows chart idx and highlights its button text while dimming the rest; charts and btnTexts
    /// are indexed together, so btnTexts needs at least as many entries as charts.
    /// </summary>
    void showChart(int idx)
    {
        for (int i = 0; i < charts.Length; i++)
        {
            if (idx == i)
            {
                charts[i].SetActive(true);
                btnTexts[i].color = Utils.Util.actYellowColor;
            }
            else
            {
                charts[i].SetActive(false);
                btnTexts[i].color = Utils.Util.inactGrayColor;
            }
        }
    }

    public void SetAllContent(RealMapLine line, string ercodeUrl, int rank,float totaltime,bool isOfficial)
    {
        var bikeman = BikeManager.manager;
        theLine = line;

        List<float> powerList = bikeman.statsData.powerlst;
        List<float> speedList = bikeman.statsData.speedlst;
        List<float> cadenceList = bikeman.statsData.cadencelst;
        List<float> heartList = bikeman.statsData.heartlst;
        List<float> distanceList = bikeman.statsData.distancelst;
        string thumbImageId = line.thumbId;

        MBike player = bikeman.GetPlayer();
        float distance = bikeman.statsData.AccumulateDistance;
        float totalTime = bikeman.statsData.ridingTime;
        float totalSlope = bikeman.statsData.totalElevation;

        // Histogram of whole-watt power values for the power chart: each sample is truncated, e.g.
        // 245.7 counts toward key 245, and samples below 1 W are skipped.
        Dictionary<int, int> roundPowerDic = new Dictionary<int, int>();
        foreach (var p in powerList)
        {
            var round = (int)p;
            if (round > 0)
            {
                if (roundPowerDic.ContainsKey(round))
                {
                    roundPowerDic[round]++;
                }
                else
                {
                    roundPowerDic[round] = 1;
                }
            }
        }

        float cal = bikeman.statsData.Calorie();

        //Basic
        disText.text = (distance / 1000.0f).ToString("0.0");

        // Splits the totaltime argument into h:m:s, e.g. 3725 s gives 1 h, the remaining 125 s
        // give 2 m, then 5 s, shown as "01:02:05"; fractions of a second are dropped by the cast.
        uint totalTimeInt = (uint)totaltime;
        uint h = totalTimeInt / 3600;

        totalTimeInt = totalTimeInt % 3600;
        uint m = totalTimeInt / 60;

        totalTimeInt = totalTimeInt % 60;
        uint s = totalTimeInt;

        timeText.text = h.ToString("00") + ":" + m.ToString("00") + ":" + s.ToString("00");
        calText.text = cal.ToString("0");
        slopeText.text = totalSlope.ToString("0");
        npText.text = bikeman.NP.ToString("0");

        // TSS = seconds x NP x IF / (FTP x 3600) x 100, with the 100 folded into the divisor as
        // FTP x 36; e.g. 3600 s at NP 200 with FTP 250 gives IF 0.8 and TSS 576000 / 9000 = 64.0.
        // The FTP check keeps both divisions away from zero, and the seconds here come from
        // statsData.ridingTime, not from the totaltime argument.
        if (GameController.manager.userInfo.FTP > 0)
        {
            float IF = bikeman.NP / GameController.manager.userInfo.FTP;

            float TSS = ((totalTime * bikeman.NP * IF) / (GameController.manager.userInfo.FTP * 36));
            tssText.text = TSS.ToString("0.0");
        }
        else
        {
            tssText.text = "--";
        }

        //Datum
        powerChart.SetData(roundPowerDic);
        cadenceChart.SetData3(cadenceList);
        heartChart.SetData3(heartList);

        // Each peak-power field keeps "--" unless its average is positive.
        power5sec.text = "--";
        power1min.text = "--";
        power5min.text = "--";
        power20min.text = "--";

        if (bikeman.statsData.avgPower5sec > 0)
        {
            power5sec.text = bikeman.statsData.avgPower5sec.ToString("0");
        }
        if (bikeman.statsData.avgPower1min > 0)
        {
            power1min.text = bikeman.statsData.avgPower1min.ToString("0");
        }
        if (bikeman.statsData.avgPower5min > 0)
        {
            power5min.text = bikeman.statsData.avgPower5min.ToString("0");
        }
        if (bikeman.statsData.avgPower20min > 0)
        {
            power20min.text = bikeman.statsData.avgPower20min.ToString("0");
        }

        if (rank > 0)
        {
            rankText.text = I18N.manager.GetText("PersonalRank") + ":" + rank.ToString();
        }
        else
        {
            rankText.text = I18N.manager.GetText("PersonalRank") + ":--";
        }

        userNameText.text = GameController.manager.userInfo.nickname;
        userTitleText.text = GameController.manager.userInfo.achievementInfo.name;

        // A vid of 0 or less hides the VIP icon; if the icon resource fails to load, the icon is
        // still shown, with no sprite.
        if (GameController.manager.memberShipInfo.vid <= 0)
        {
            vipIcon.gameObject.SetActiveFast(false);
        }
        else
        {
            try
            {
                var resource = GameController.manager.equipMan.GetResourceByIdDirect(GameController.manager.memberShipInfo.icon);
                EquipMan.MakeSureResourceExist(resource);
                vipIcon.sprite = resource.theIcon;
                vipIcon.gameObject.SetActiveFast(true);
            }
            catch(Exception e)
            {
                vipIcon.sprite = null;
                vipIcon.gameObject.SetActiveFast(true);
            }

        }

        // The QR code is drawn only for official rides; otherwise ercodeImage keeps whatever
        // sprite it already had.
        if (isOfficial)
        {
            ShowErCode(ercodeUrl);
        }

        // Any failure while loading the avatar resource leaves the avatar with no sprite.
        try{
          EquipResource resource = GameController.manager.equipMan.GetResourceByIdDirect(GameController.manager.userInfo.avatar);
                          EquipMan.MakeSureResourceExist(resource);
                          avatarImage.sprite = resource.theIcon;
        }catch{
           avatarImage.sprite = null;
        }

        levelStatusUI.setExp(0, false, 0);
    }

    void ShowErCode(string url)
    {
        // imgSize feeds both the QR options and the texture, so the Color32 array from Write has
        // the pixel count that SetPixels32 expects for this texture.
        int imgSize = 256;
        Sprite resultSprite = null;
        try{
            var barcodeWriter = new BarcodeWriter{
                Format = BarcodeFormat.QR_CODE,
                Options = new ZXing.QrCode.QrCodeEncodingOptions{
                        Height = imgSize,
                        Width = imgSize,
                        ErrorCorrection = ZXing.QrCode.Internal.ErrorCorrectionLevel.L,
                        Margin = 0
                }
            };

            Texture2D tex = new Texture2D(imgSize, imgSize , TextureFormat.ARGB32,false);
            Color32[] img = barcodeWriter.Write(url);
            tex.SetPixels32(img);
            // Apply uploads the pixels set above so the sprite shows the QR image.
            tex.Apply();

            resultSprite = Sprite.Create(tex,new Rect(0,0,imgSize,imgSize),new Vector2(0.5f,0.5f));

            ercodeImage.sprite = resultSprite;
        }catch(Exception e)
        {
            // On failure the error is logged and ercodeImage keeps its previous sprite.
            Debug.Log(e.ToString());
        }
    }

    /// <summary>
    /// Needs theLine from SetAllContent. Special lines hand off to jhDialog and stay in this scene;
    /// others close the summary, destroy the tutorial object, leave the room and load GameIndex.
    /// </summary>
    public void closeButtonOnClick()
    {
        if(JHRiverManage.Instance.isSpecial(theLine.id))
        {
            jhDialog.Show(theLine);
        }
        else{
            gameObject.SetActive(false);
            Destroy(TutorialControl.instance.gameObject);
            GameController.manager.roomMan.LeaveRoom();
            SceneManager.LoadScene("GameIndex");
        }
    }

    /// <summary>
    /// Hides the in-ride UI's canvas group and also turns off its interaction and raycast blocking,
    /// so the HUD behind cannot take clicks meant for this screen.
    /// </summary>
    void OnEnable()
    {
        BikeManager.manager.realMapMan.ctrl.theUI.alpha = 0;
        BikeManager.manager.realMapMan.ctrl.theUI.interactable = false;
        BikeManager.manager.realMapMan.ctrl.theUI.blocksRaycasts = false;
        BikeManager.manager.uiCtrl.HideCanvasGroupForUI();
    }
}
