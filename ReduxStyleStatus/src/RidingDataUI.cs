/*
 * Refreshes the focused rider's live readings every third frame: power, speed, cadence and heart
 * rate. Power against FTP and heart rate against a standard rate appear as coloured backgrounds,
 * sliders and percentages. The percentage widgets and the high-heart-rate flag appear only when
 * the focused rider is the local user, and device lookups decide whether the heart and cadence
 * backgrounds appear. Without riding permission, EmptyData zeroes the display. Clicking the panel
 * shows the tip images again, and HideFlag hides them after two real-time seconds.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Utils;

public class RidingDataUI : MonoBehaviour
{
    public Text heartText;
    public Text powerText;
    public Text speedText;
    public Text cadenceText;
    public Slider ftpSlider;
    public Text ftpText;
    public Slider heartRateSlider;
    public Text heartRateText;

    public Image heartHighFlag;

    public BuyHeartDeviceAlert buyHeartAlert;

    public Image cadenceBg;
    public Image heartBg;
    public Image powerBg;

    // Start is called before the first frame update
    void Start()
    {
        this.gameObject.GetComponent<Button>().onClick.AddListener(() =>
        {
            for (int i = 0; i < tipImgs.Length; i++)
            {
                tipImgs[i].gameObject.SetActive(true);
            }
            // The second tip stays hidden while the high-heart-rate flag is visible.
            tipImgs[1].gameObject.SetActive(!heartHighFlag.gameObject.activeInHierarchy);

            // Stopping first restarts the two-second timer on each click instead of stacking
            // several timers.
            this.StopCoroutine ("HideFlag");
            this.StartCoroutine("HideFlag");
        });
        this.StartCoroutine("HideFlag");
    }

    // Update is called once per frame
    void Update()
    {
        // Only frames whose count is a multiple of 3 do any work.
        if (Time.frameCount %3 != 0)
        {
            return;
        }

        var player = BikeManager.manager.GetFocusPlayer();
        bool isMe = BikeManager.manager.GetFocusPlayer().bikeID == GameController.manager.userInfo.id;

        // Other riders always show the heart background; the local user shows it only when a heart
        // device is known.
        heartBg.gameObject.SetActiveFast(isMe ? BLEBridge.manager.GetDeviceInfoByType(DeviceType.Heart) != null : true);
        if (isMe)
        {
            cadenceBg.gameObject.SetActiveFast(BLEBridge.manager.GetDeviceInfoByType(DeviceType.Cadence) != null || BLEBridge.manager.GetDeviceInfoByType(DeviceType.SpinningBike) != null);
        }
        else
	    {
            cadenceBg.gameObject.SetActiveFast(true);
        }

        powerText.text = player.Power.ToString("0");

        if (!GameController.manager.subscribeMan.canRiding)
        {
            this.EmptyData();
        }
        else
        {
            this.powerText.text = player.Power.ToString("0");
            if (player.Power >= 1000f)
            {
                // The font shrinks from 84 to 60 once power reaches 1000.
                this.powerText.fontSize = 60;
            }
            else
            {
                this.powerText.fontSize = 84;
            }
            // Speed is multiplied by 3.6 and shown with one decimal, so 10 reads as 36.0.
            this.speedText.text = (player.Speed * 3.6).ToString("0.0");
            this.cadenceText.text = player.Cadence.ToString("0");

            this.heartText.text = player.HeartRate > 0 ? player.HeartRate.ToString("0") : "--";

            // Ratio of power to the rider's FTP: 150 against an FTP of 200 gives 0.75, shown as
            // 75% and used as the slider value.
            var ftpProcess = player.Power / player.userInfo.FTP;
            var heartRateProcess = player.HeartRate * 1.0f / Util.GetStandardHeartRate(player.userInfo.id);
            this.powerBg.color = Util.GetFTPColor(ftpProcess);

            var isMHR = GameController.manager.userInfo.heartRateType == HeartRateType.MaxHeartRate;

            if (isMe)
            {
                this.heartBg.color = isMHR ? Util.GetMHRColor(heartRateProcess) : Util.GetLTHRColor(heartRateProcess);
            }
            else
            {
                this.heartBg.color = Util.ColorFromString("#CCCCCCFF");
            }

            this.ftpText.text = (ftpProcess * 100).ToString("0") + "%";
            this.ftpSlider.value = ftpProcess;

            this.heartRateText.text = (heartRateProcess * 100).ToString("0") + "%";
            this.heartRateSlider.value = heartRateProcess;

            // The flag appears only for the local user, above 100% of the standard heart rate.
            heartHighFlag.gameObject.SetActiveFast(isMe ? heartRateProcess > 1 : false);
        }

        heartRateSlider.gameObject.SetActiveFast(isMe);
        ftpSlider.gameObject.SetActiveFast(isMe);
        ftpText.gameObject.SetActiveFast(isMe);
        heartRateText.gameObject.SetActiveFast(isMe);

        // The buy-heart alert is decided once, on the first processed frame, by whether a heart
        // device is known at that moment.
        if (!buyHeartShown)
        {
            if (BLEBridge.manager.GetDeviceInfoByType(DeviceType.Heart) == null)
            {
                buyHeartAlert.Show();
            }
            else
            {
                buyHeartAlert.Hide();
            }
            buyHeartShown = true;
        }
    }

    bool buyHeartShown;
    public void EmptyData()
    {
        this.powerText.text = "0";
        this.speedText.text = "0";
        this.cadenceText.text = "0";
        this.heartText.text = "0";

        float ftpProcess = 0;
        float heartRateProcess = 0;
        this.powerBg.color = Util.GetFTPColor(ftpProcess);
        // The empty state always uses the max-heart-rate colour scale at zero, whatever heart-rate
        // type the user has.
        this.heartBg.color = Util.GetMHRColor(heartRateProcess);

        this.ftpText.text = (0).ToString("0") + "%";
        this.ftpSlider.value = ftpProcess;

        this.heartRateText.text = (0).ToString("0") + "%";
        this.heartRateSlider.value = heartRateProcess;
    }

    public Image[] tipImgs;

    IEnumerator HideFlag()
    {
        yield return new WaitForSecondsRealtime(2f);
        for (int i = 0; i < tipImgs.Length; i++)
        {
            tipImgs[i].gameObject.SetActive(false);
        }
    }
}
