/*
 * Drives a personal settings form for FTP, birth date, height, weight and one heart rate value,
 * keeping each text field in range and sending the result to the network layer. OnEnable calls
 * Init, which fills the fields from GameController.manager.userInfo and picks the heart rate mode.
 * Start attaches end-edit handlers that clear text that does not parse and clamp numbers to limits
 * from Utils.Util. The two heart rate toggles set the shared rateType field, which decides which
 * heart rate field the save check, the change check and SaveSetting read. SaveSetting parses the
 * fields with no checks of its own, so it relies on isSaveBtnEnable holding; it sends a
 * UserAttrChange and passes Init as the callback.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using Utils;

public class PersonalSettingUI : MonoBehaviour
{
    public InputField ftpInput;
    public InputField yearInput;
    public InputField monthInput;
    public InputField dayInput;
    public InputField heightInput;
    public InputField weightInput;
    public InputField maxRateInput;
    public InputField lactateThresholdInput;
    /// <summary>
    /// The two toggles choose the heart rate mode; only the input of the toggle that is on is
    /// shown.
    /// </summary>
    public Toggle maxRateToggle;
    public Toggle lactateThresholdToggle;
    
    //输入框焦点
    [Header("输入框焦点")]
    public Outline ftpInputOutline;
    public Outline yearInputOutline;
    public Outline monthInputOutline;
    public Outline dayInputOutline;
    public Outline heightInputOutline;
    public Outline weightInputOutline;
    public Outline maxRateInputOutline;
    public Outline lactateThresholdInputOutline;

    

    /// <summary>
    /// Captured once when the component is created, so the year handler's upper bound is the year
    /// at that moment.
    /// </summary>
    DateTime now = DateTime.Now;

    /// <summary>
    /// 可点击保存按钮
    /// </summary>
    public bool isSaveBtnEnable
    {
        get
        {
            // Every end-edit handler blanks text that fails to parse, so after editing, this
            // non-blank test also rejects fields left invalid.
            return ftpInput.text.Trim() != "" && yearInput.text.Trim() != "" && monthInput.text.Trim() != "" 
                && dayInput.text.Trim() != "" && heightInput.text.Trim() != "" && weightInput.text.Trim() != ""
                && IsRateSave();
        }
    }
    /// <summary>
    /// 心率类型是否可保存
    /// </summary>
    /// <returns></returns>
    public bool IsRateSave()
    {
        // Only the field of the selected mode is checked; the other heart rate field may hold
        // anything.
        if (rateType == HeartRateType.MaxHeartRate)
        {
            return maxRateInput.text.Trim() != "" && maxRateToggle.isOn;
        }
        else
        {
            return lactateThresholdInput.text.Trim() != "" && lactateThresholdToggle.isOn;
        }
    }
    /// <summary>
    /// 是否有属性改变
    /// </summary>
    public bool isAnythingChanged
    {
        get
        {
            // Each field is compared with the same string form Init writes; for example, a stored
            // weight of 70 reads "70.0", so typing "70" counts as a change.
            return IsFtpChanged()
                || yearInput.text.Trim() != GameController.manager.userInfo.birthday.year.ToString()
                || monthInput.text.Trim() != GameController.manager.userInfo.birthday.month.ToString()
                || dayInput.text.Trim() != GameController.manager.userInfo.birthday.day.ToString()
                || weightInput.text.Trim() != GameController.manager.userInfo.weight.ToString("0.0")
                || heightInput.text.Trim() != GameController.manager.userInfo.height.ToString()
                || IsRateChange();
        }
    }
    /// <summary>
    /// FTP改变
    /// </summary>
    /// <returns></returns>
    private bool IsFtpChanged()
    {
        return ftpInput.text.Trim() != GameController.manager.userInfo.FTP.ToString();
    }
    /// <summary>
    /// 心率类型是否改变
    /// </summary>
    /// <returns></returns>
    public bool IsRateChange()
    {
        // Switching mode counts as a change whatever the field values are.
        if (rateType != GameController.manager.userInfo.heartRateType)
        {
            return true;
        }

        if (rateType == HeartRateType.MaxHeartRate)
        {
            // A stored MHR of 0 means unset and falls back to 220 minus age; at age 30 this gives
            // "190", so the default Init shows is not counted as a change.
            string mhr = (GameController.manager.userInfo.MHR == 0) ? (220 - GameController.manager.userInfo.age).ToString() : GameController.manager.userInfo.MHR.ToString();
            return maxRateInput.text.Trim() != mhr;
        }
        else
        {
            return lactateThresholdInput.text.Trim() != GameController.manager.userInfo.LTHR.ToString();
        }
    }

    void Start()
    {
        // Catching Exception covers both non-numeric text and digit strings too large for int, and
        // either clears the field instead of clamping it.
        ftpInput.onEndEdit.AddListener((string t) => {
            int ftp = 0;
            try
            {
                ftp = int.Parse(ftpInput.text.Trim());
            }
            catch (Exception)
            {
                ftpInput.text = "";
                return;
            }
            int min = Utils.Util.minFTP;
            int max = Utils.Util.maxFTP;
            if (ftp < min)
            {
                ftp = min;
            }
            else if (ftp > max)
            {
                ftp = max;
            }
            // Writing the parsed value back also normalises the text, so "0250" becomes "250".
            ftpInput.text = ftp.ToString();
        });

        weightInput.onEndEdit.AddListener((string t) => {
            try
            {
                // Weight is only checked for parsing; it is neither clamped nor reformatted.
                float.Parse(weightInput.text.Trim());
            }
            catch (Exception)
            {
                weightInput.text = "";
            }
        });

        heightInput.onEndEdit.AddListener((string t) => {
            int height = 0;
            try
            {
                height = int.Parse(heightInput.text.Trim());
            }
            catch (Exception)
            {
                heightInput.text = "";
                return;
            }
            if (height < Utils.Util.minHeight)
            {
                height = Utils.Util.minHeight;
            }
            else if (height > Utils.Util.maxHeight)
            {
                height = Utils.Util.maxHeight;
            }
            heightInput.text = height.ToString();
        });

        yearInput.onEndEdit.AddListener((string t) => {
            int year = 0;
            try
            {
                year = int.Parse(yearInput.text.Trim());
            }
            catch (Exception)
            {
                yearInput.text = "";
                return;
            }
            // Years run from Util.minYear up to the year captured in now.
            if(year < Utils.Util.minYear)
            {
                year = Utils.Util.minYear;
            }
            else if(year > now.Year)
            {
                year = now.Year;
            }
            yearInput.text = year.ToString();
            // The month and day limits are computed from the year text, so both are re-validated;
            // month goes first because the day limit also reads the month text.
            monthInput.onEndEdit.Invoke(monthInput.text.Trim());
            dayInput.onEndEdit.Invoke(dayInput.text.Trim());
        });

        monthInput.onEndEdit.AddListener((string t) => {
            int month = 0;
            try
            {
                month = int.Parse(monthInput.text.Trim());
            }
            catch (Exception)
            {
                monthInput.text = "";
                return;
            }
            // The upper month bound comes from the current year text.
            int maxMonth = Utils.Util.GetMaxMonth(yearInput.text.Trim());
            if (month < 1)
            {
                month = 1;
            }
            else if(month >maxMonth)
            {
                month = maxMonth;
            }
            monthInput.text = month.ToString();
            // A changed month can shrink the allowed day count, so the day is clamped again.
            dayInput.onEndEdit.Invoke(dayInput.text.Trim());
        });

        dayInput.onEndEdit.AddListener((string t) => {
            int day = 0;
            try
            {
                day = int.Parse(dayInput.text.Trim());
            }
            catch (Exception)
            {
                dayInput.text = "";
                return;
            }
            // The upper day bound depends on both the year and the month text.
            int maxDay = Utils.Util.GetMaxDay(yearInput.text.Trim(), monthInput.text.Trim());
            if(day < 1)
            {
                day = 1;
            }
            else if(day > maxDay)
            {
                day = maxDay;
            }
            dayInput.text = day.ToString();
        });

        maxRateInput.onEndEdit.AddListener((string t) => {
            int mhr = 0;
            try
            {
                mhr = int.Parse(maxRateInput.text.Trim());
            }
            catch (Exception)
            {
                maxRateInput.text = "";
                return;
            }
            // Both heart rate fields share Util.minHeartRate as their lower bound but have
            // separate upper bounds.
            if(mhr < Utils.Util.minHeartRate)
            {
                mhr = Utils.Util.minHeartRate;
            }
            else if(mhr > Utils.Util.maxMHR)
            {
                mhr = Utils.Util.maxMHR;
            }
            maxRateInput.text = mhr.ToString();
        });

        lactateThresholdInput.onEndEdit.AddListener((string t) => {
            int lthr = 0;
            try
            {
                lthr = int.Parse(lactateThresholdInput.text.Trim());
            }
            catch (Exception)
            {
                lactateThresholdInput.text = "";
                return;
            }
            if(lthr < Utils.Util.minHeartRate)
            {
                lthr = Utils.Util.minHeartRate;
            }
            else if(lthr > Utils.Util.maxLTHR)
            {
                lthr = Utils.Util.maxLTHR;
            }
            lactateThresholdInput.text = lthr.ToString();
        });

        // Runs for both on and off; either way it sets rateType to the maximum heart rate mode and
        // replaces the field with the stored value, discarding typed text.
        maxRateToggle.onValueChanged.AddListener((bool ison) =>
        {
            maxRateInput.gameObject.SetActiveFast(ison);
            rateType = HeartRateType.MaxHeartRate;
            maxRateInput.text = (GameController.manager.userInfo.MHR == 0) ? (220 - GameController.manager.userInfo.age).ToString() : GameController.manager.userInfo.MHR.ToString();
        });

        lactateThresholdToggle.onValueChanged.AddListener((bool ison) =>
        {
            lactateThresholdInput.gameObject.SetActiveFast(ison);
            rateType = HeartRateType.LactateThresholdHeartRate;
            // A stored LTHR of 0 shows as blank, which keeps IsRateSave false until a value is
            // entered.
            lactateThresholdInput.text = (GameController.manager.userInfo.LTHR == 0) ? "" : GameController.manager.userInfo.LTHR.ToString();
        });
    }

    private void Update()
    {
        // Each outline mirrors its field's focus every frame and marks the field being edited.
        ftpInputOutline.enabled = ftpInput.isFocused;
        yearInputOutline.enabled = yearInput.isFocused;
        monthInputOutline.enabled = monthInput.isFocused;
        dayInputOutline.enabled = dayInput.isFocused;
        heightInputOutline.enabled = heightInput.isFocused;
        weightInputOutline.enabled = weightInput.isFocused;
        maxRateInputOutline.enabled = maxRateInput.isFocused;
        lactateThresholdInputOutline.enabled = lactateThresholdInput.isFocused;
    }

    private void OnEnable()
    {
        // Unity calls OnEnable before Start, so on the first showing no toggle listener exists yet
        // when Init sets isOn; on later showings, changing isOn inside Init fires those listeners.
        Init();
    }

    /// <summary>
    /// 初始化
    /// </summary>
    public void Init()
    {
        ftpInput.text = GameController.manager.userInfo.FTP.ToString();
        yearInput.text = GameController.manager.userInfo.birthday.year.ToString();
        monthInput.text = GameController.manager.userInfo.birthday.month.ToString();
        dayInput.text = GameController.manager.userInfo.birthday.day.ToString();
        // Written with the same "0.0" format that isAnythingChanged compares against.
        weightInput.text = GameController.manager.userInfo.weight.ToString("0.0");
        heightInput.text = GameController.manager.userInfo.height.ToString();
        rateType = GameController.manager.userInfo.heartRateType;
        if (GameController.manager.userInfo.heartRateType == HeartRateType.MaxHeartRate)
        {
            maxRateToggle.isOn = true;
            lactateThresholdToggle.isOn = false;
            maxRateInput.text = (GameController.manager.userInfo.MHR == 0) ? (220 - GameController.manager.userInfo.age).ToString() : GameController.manager.userInfo.MHR.ToString();
        }
        else
        {
            maxRateToggle.isOn = false;
            lactateThresholdToggle.isOn = true;
            lactateThresholdInput.text = (GameController.manager.userInfo.LTHR == 0) ? "" : GameController.manager.userInfo.LTHR.ToString();
        }
        // Visibility is set directly because on the first call no toggle listener is attached to
        // do it.
        maxRateInput.gameObject.SetActiveFast(maxRateToggle.isOn);
        lactateThresholdInput.gameObject.SetActiveFast(lactateThresholdToggle.isOn);
    }

    /// <summary>
    /// 选中心率类型
    /// </summary>
    private HeartRateType rateType;

    /// <summary>
    /// 保存个人设置
    /// </summary>
    public void SaveSetting()
    {
        var userAttr = new sync_messages.UserAttrChange();
        // Parts are joined as typed, without zero padding; 1990, 5 and 3 give "1990-5-3".
        userAttr.birth = yearInput.text.Trim() + "-" + monthInput.text.Trim() + "-" + dayInput.text.Trim();
        // int.Parse throws on blank text, so every field must hold a valid number before this
        // runs.
        userAttr.FTP = int.Parse(ftpInput.text.Trim());
        // The enum's underlying value is sent as the mode.
        userAttr.mhrMode = (uint)rateType;
        if (rateType == HeartRateType.MaxHeartRate)
        {
            userAttr.MHR = (uint)int.Parse(maxRateInput.text.Trim());
            // Only the selected mode's value comes from the form; the other is copied from
            // userInfo.
            userAttr.LTHR = GameController.manager.userInfo.LTHR;
        }
        else
        {
            userAttr.LTHR = (uint)int.Parse(lactateThresholdInput.text.Trim());
            userAttr.MHR = GameController.manager.userInfo.MHR;
        }
        userAttr.height = int.Parse(heightInput.text.Trim());
        userAttr.weight = float.Parse(weightInput.text.Trim());
        // Init is passed as the callback, so when SendAttrInfo calls it the form reloads from
        // userInfo.
        NetworkController.manager.SendAttrInfo(userAttr, Init);
    }
}
