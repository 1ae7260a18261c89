/*
 * Edits the height, weight, BWD value and birthday kept in GameController.manager.userInfo through
 * six input fields. Each field is clamped when editing ends, and the focused row is highlighted
 * every frame. OnEnable fills the fields and wires their end-edit listeners once, through
 * InitConfig. saveConfig checks the weight against a 200.5 ceiling and against a minimum from
 * Util.CheckWeightAvailable. It then lets changeConfig copy the edited values back to userInfo and
 * send one UserAttrChange message, while restoreConfig reloads the fields from userInfo instead.
 * Weight edits are counted per user id in PlayerPrefs, and once the count reaches
 * weightChangeLimitTimes, Update locks the weight field and shows a warning.
 */
using System;

using UnityEngine;
using UnityEngine.UI;

using Conf;
using Utils;

public class PersonalSetting : MonoBehaviour
{

    /// <summary>
    /// Rows 0, 1 and 2 of the bgs, texts, units and inputs arrays belong to these three fields, in
    /// this order.
    /// </summary>
    public InputField heightBox;
    public InputField weightBox;
    public InputField DiameterBox;

    /// <summary>
    /// The three birthday fields share row 3 of bgs and texts and units 3 and 4, while each has its
    /// own entry at inputs 3, 4 and 5.
    /// </summary>
    public InputField yearBox;
    public InputField monthBox;
    public InputField dayBox;

    public Image warningImage;
    public Text warningText;
    float currentWeight;

    /// <summary>
    /// These arrays are indexed by row in handleInput, so bgs and texts need at least 4 entries,
    /// units 5 and inputs 6.
    /// </summary>
    public Image[] bgs;
    public Text[] texts;
    public Text[] units;
    public Text[] inputs;

    Color normalColor = Utils.Util.ColorFromString("#FFFFFF", 0.027f);
    Color selectColor = Color.white;
    Color normalFontColor = Color.white;
    Color selectFontColor = Color.black;

    /// <summary>
    /// Set after the first OnEnable; saveConfig, isChanged and changeConfig do nothing until then,
    /// so a page that was never shown cannot save.
    /// </summary>
    bool isInit =false;

    
    /// <summary>
    /// The fields are filled only on the first enable, so later enables keep whatever text the
    /// fields already hold.
    /// </summary>
    void OnEnable()
    {
        if (isInit)
        {
            return;
        }
        InitConfig();
        isInit = true;
       
    }
    void OnDisable()
    {
        
    }

    /// <summary>
    /// Runs every frame through changeWeightStatus: it resets every row to the normal colors, then
    /// lights the row of the focused field, if any.
    /// </summary>
    void handleInput()
    {


        foreach (Image img in bgs)
        {
            img.color = normalColor;
        }

        foreach (Text txt in texts)
        {
            txt.color = normalFontColor;
        }

        foreach (Text txt in units)
        {
            txt.color = normalFontColor;
        }

        foreach (Text txt in inputs)
        {
            txt.color = normalFontColor;
        }
       
        if (heightBox.isFocused)
        {
            bgs[0].color = selectColor;
            texts[0].color = selectFontColor;
            units[0].color = selectFontColor;
            inputs[0].color = selectFontColor;

        }
        else if (weightBox.isFocused)
        {
            bgs[1].color = selectColor;
            texts[1].color = selectFontColor;
            units[1].color = selectFontColor;
            inputs[1].color = selectFontColor;

        }
        else if (DiameterBox.isFocused)
        {
            bgs[2].color = selectColor;
            texts[2].color = selectFontColor;
            units[2].color = selectFontColor;
            inputs[2].color = selectFontColor;
        }
        else if (yearBox.isFocused || monthBox.isFocused || dayBox.isFocused)
        {
            bgs[3].color = selectColor;
            texts[3].color = selectFontColor;
            units[3].color = selectFontColor;
            units[4].color = selectFontColor;
            if (yearBox.isFocused)
            {
                inputs[3].color = selectFontColor;
            }
            else if (monthBox.isFocused)
            {
                inputs[4].color = selectFontColor;
            }
            else if (dayBox.isFocused)
            {
                inputs[5].color = selectFontColor;
            }
        }
    }
	// Use this for initialization
    void InitConfig()
    {
        // The weight is clamped only for display, into 30 to 200.5: a stored 25 shows "30.0" and
        // 72.34 shows "72.3". A stored value outside that range therefore reads as changed in
        // isChanged.
        heightBox.text = GameController.manager.userInfo.height.ToString();
        if (GameController.manager.userInfo.weight <30)
        {
            weightBox.text = "30.0";
        }
        else if (GameController.manager.userInfo.weight > 200.5f)
        {
            weightBox.text = "200.5";
        }
        else
        {
            weightBox.text = GameController.manager.userInfo.weight.ToString("0.0");
        }
        DiameterBox.text = GameController.manager.userInfo.BWD.ToString();
        Debug.Log(GameController.manager.userInfo.BWD.ToString());
        currentWeight = GameController.manager.userInfo.weight;
        yearBox.text = GameController.manager.userInfo.birthday.year.ToString();
        monthBox.text = GameController.manager.userInfo.birthday.month.ToString();
        dayBox.text = GameController.manager.userInfo.birthday.day.ToString();

        // Listeners are removed first, so calling InitConfig again through restoreConfig leaves
        // one listener on each of these three fields.
        heightBox.onEndEdit.RemoveAllListeners();
        // Keeps a whole number from 120 to 250: "300" becomes 250, and text that int.Parse
        // rejects, such as "abc" or "170.5", becomes 120.
        heightBox.onEndEdit.AddListener((string s) => { 
            try
            {
                int height = int.Parse(heightBox.text.Trim());
                if (height < 120)
                {
                    heightBox.text = "120";
                }
                else if (height > 250)
                {
                    heightBox.text = "250";
                }
            }
            catch
            {
                heightBox.text = "120";
            }
        });

        weightBox.onEndEdit.RemoveAllListeners();
        // Only reformats to one decimal ("65" gives "65.0", "72.36" gives "72.4"), and unparsable
        // text becomes "65.0". The range check on weight happens in saveConfig.
        weightBox.onEndEdit.AddListener((string s) => { 
            try
            {
                float weight = float.Parse(weightBox.text.Trim());
                weightBox.text = weight.ToString("0.0");
            }
            catch
            {
                weightBox.text = "65.0";
            }
        });

        DiameterBox.onEndEdit.RemoveAllListeners();
        // Keeps BWD from 900 to 2600, and unparsable text falls back to 2050.
        DiameterBox.onEndEdit.AddListener((string s) => { 
            try
            {
                int BWD = int.Parse(DiameterBox.text.Trim());
                if (BWD < 900)
                {
                    DiameterBox.text = "900";
                }
                else if(BWD > 2600)
                {
                    DiameterBox.text = "2600";
                }
            }
            catch
            {
                DiameterBox.text = "2050";
            }
        });

        // The year is kept from 1950 to the current year, and bad text falls back to the stored
        // year. The month and day listeners are then re-run so they are checked against the new
        // year; for example, day 29 of month 2 drops to 28 when a non-leap year is entered.
        yearBox.onEndEdit.AddListener((string s) => { 
            int year = 0;
            try
            {
              
                year =int.Parse( yearBox.text.Trim());
            }
            catch
            {
                year = GameController.manager.userInfo.birthday.year;
            }
            if (year < 1950)
            {
                year = 1950;
            }
            else if (year >DateTime.Now.Year)
            {
                year = DateTime.Now.Year;
            }
            yearBox.text = year.ToString();
            monthBox.onEndEdit.Invoke(monthBox.text.Trim());
            dayBox.onEndEdit.Invoke(dayBox.text.Trim());

        });

        // The checks run in order: below 1 becomes 1, a month past the current month in the
        // current year is cut to the current month, and anything above 12 becomes 12. It then
        // re-runs the day check for the new month.
        monthBox.onEndEdit.AddListener((string s) => { 
            
            int month = 0;
            try
            {

                month = int.Parse(monthBox.text.Trim());
            }
            catch
            {
                month= GameController.manager.userInfo.birthday.month;
            }
            // Reads the year from its field without a catch, so that field must hold an integer
            // when this runs.
            int year = int.Parse(yearBox.text.Trim());
            if (month <1)
            {
                month = 1;
            }
            else if (year==DateTime.Now.Year && month > DateTime.Now.Month)
            {
                month = DateTime.Now.Month;
            }
            else if (month > 12)
            {
                month = 12;
            }

            monthBox.text = month.ToString();
            dayBox.onEndEdit.Invoke(dayBox.text.Trim());
        
        });

        // Keeps the day from 1 to the length of the month (day 31 in month 4 becomes 30). In the
        // current year and month, the day cannot pass today.
        dayBox.onEndEdit.AddListener((string s) => { 
                 
            int day = 0;
            try
            {

                day = int.Parse(dayBox.text.Trim());
            }
            catch
            {
                day = GameController.manager.userInfo.birthday.day;
            }
            int year = int.Parse(yearBox.text.Trim());
            int month = int.Parse(monthBox.text.Trim());
            if (day < 1)
            {
                day = 1;
            }
            else if (year == DateTime.Now.Year && month == DateTime.Now.Month && day > DateTime.Now.Day)
            {
                day = DateTime.Now.Day;
            }
            else if (day > DateTime.DaysInMonth(year, month))
            {
                day = DateTime.DaysInMonth(year, month);
            }

            dayBox.text = day.ToString();
        

        });

        // Starts all four rows in the unselected background color.
        bgs[0].color = normalColor;
        bgs[1].color = normalColor;
        bgs[2].color = normalColor;
        bgs[3].color = normalColor;

    }

    /// <summary>
    /// Compares each field with userInfo, using Mathf.Approximately for the weight. Any difference
    /// in any field makes the result true.
    /// </summary>
    public bool isChanged()
    {
        if (!isInit)
        {
            return false;
        }

        bool changed = false;
        try
        {
            if (int.Parse(heightBox.text.Trim()) != GameController.manager.userInfo.height)
            {
                changed = true;
            }
            if (!Mathf.Approximately(float.Parse(weightBox.text.Trim()), GameController.manager.userInfo.weight))
            {
                changed = true;
            }
            if (int.Parse(DiameterBox.text.Trim()) != GameController.manager.userInfo.BWD)
            {
                changed = true;
            }
            int year = int.Parse(yearBox.text.Trim());
            int month = int.Parse(monthBox.text.Trim());
            int day = int.Parse(dayBox.text.Trim());
            if (GameController.manager.userInfo.birthday.year != year || GameController.manager.userInfo.birthday.month != month|| GameController.manager.userInfo.birthday.day != day)
            {
                changed = true;
            }

        }
        catch
        {
            // If any field fails to parse, the page counts as unchanged, so saveConfig then
            // reloads the fields instead of sending anything.
            changed = false;
        }
        return changed;
    }
    #region button click
    /// <summary>
    /// Checks the weight before saving: over 200.5 kg is refused, and so is a drop below the
    /// minimum from Util.CheckWeightAvailable. A page never set up (the menu at login) has nothing to save.
    /// </summary>
    public void saveConfig()
    {
        if (!isInit)
        {
            return;
        }
        if (float.Parse(weightBox.text.Trim()) > 200.5f)
        {
            GameController.manager.infoConfirmAlert.ShowWithText(I18N.manager.GetText("ModifyWeightLowerHight") + "200.5kg" + I18N.manager.GetText("CheckAndModefy"), null, null, string.Empty, string.Empty, -1, false, string.Empty, true);
            // After the alert, the field goes back to the stored weight, so the refused value is
            // not kept.
            weightBox.text = GameController.manager.userInfo.weight.ToString("0.0");
            return;
        }

        bool isMax;
        // Returns the lowest allowed weight for this user and sets isMax. That flag picks which of
        // the two alerts below is shown.
        float minWeight = Util.CheckWeightAvailable(float.Parse(weightBox.text.Trim()),  GameController.manager.userInfo.sex, GameController.manager.userInfo.age, GameController.manager.userInfo.weight,  int.Parse(heightBox.text.Trim()), out isMax);
        // A minimum of 0 or less means no lower limit applies.
        if (float.Parse(weightBox.text.Trim()) < minWeight && minWeight >0)
        {
            if (isMax)
            {
                // The alert shows the allowed drop as a percentage of the stored weight: stored 80
                // with minimum 72 gives (80 - 72) / 80 * 100, shown as "10%".
                GameController.manager.infoConfirmAlert.ShowWithText(I18N.manager.GetText("ModifyRangeOver") + ((GameController.manager.userInfo.weight - minWeight) / GameController.manager.userInfo.weight * 100).ToString("0") + "%" + I18N.manager.GetText("CheckAndModefy"), null, null, string.Empty, string.Empty, -1, false, string.Empty, true);
            }
            else
            {

                // Rounds the minimum up to one decimal for display. 60.04 formats as "60.0", which
                // parses below 60.04, so "60.1" is shown and the printed limit does not fall below
                // the real one.
                string minWeightText = minWeight.ToString("0.0");
                float fixWeight = float.Parse(minWeightText);
                if (fixWeight < minWeight)
                {
                    minWeightText = (fixWeight + 0.1f).ToString("0.0");
                }
                GameController.manager.infoConfirmAlert.ShowWithText(I18N.manager.GetText("RegistWeightLowerHight") + minWeightText + "kg" + I18N.manager.GetText("CheckAndModefy"), null, null, string.Empty, string.Empty, -1, false, string.Empty, true);
            }

            weightBox.text = GameController.manager.userInfo.weight.ToString("0.0");
            return;

        }
        Debug.Log("changeConfig : " + isChanged());
        // When nothing differs, changeConfig(false) reloads every field from userInfo rather than
        // saving.
        changeConfig(isChanged());
       
    }

    /// <summary>
    /// Throws away the edits by reloading every field from userInfo through InitConfig.
    /// </summary>
    public void restoreConfig()
    {
        changeConfig(false);
    }
    #endregion
    /// <summary>
    /// With saveNew true, each field that differs from userInfo is written back to it. With false,
    /// the fields are simply refilled from userInfo.
    /// </summary>
    void changeConfig(bool saveNew)
    {
        if (!isInit)
        {
            return;
        }


        if (saveNew)
        {
            bool isChanged = false;
            // All fields are parsed here without a catch, so each must hold a number of the right
            // type.
            int height = int.Parse( heightBox.text.Trim());
            if (GameController.manager.userInfo.height != height)
            {
                GameController.manager.userInfo.height = height;
                isChanged = true;
            }            
            float weight = float.Parse(weightBox.text.Trim());
            if (!Mathf.Approximately(GameController.manager.userInfo.weight, weight))
            {
                GameController.manager.userInfo.weight = weight;
                // The player's Muser follows the new weight whenever a BikeManager exists.
                if(BikeManager.manager != null)
                {
                    BikeManager.manager.GetPlayer().Muser = weight;
                }
                isChanged = true;

                DateTime time = DateTime.Now;
                string currentDate = time.Year + "." + time.Month;
                // Weight changes are counted per user id under a PlayerPrefs key. The count only
                // rises while it is below weightChangeLimitTimes, and each rise also stores the
                // year and month, plus the full year, month and day. With a limit of 3 and a count
                // of 2, this save makes it 3 and the field locks.
                int times = PlayerPrefs.GetInt("weightChangeTimes" + GameController.manager.userInfo.id.ToString(),0);
                Debug.Log("times : " + times);
                if (times < GameController.manager.weightChangeLimitTimes)
                {
                    PlayerPrefs.SetInt("weightChangeTimes" + GameController.manager.userInfo.id.ToString(),  times + 1);
                    PlayerPrefs.SetString("weightChangeChangeDate" + GameController.manager.userInfo.id.ToString(),  currentDate);
                    PlayerPrefs.SetString("weightChangeChangeDateDetail" + GameController.manager.userInfo.id.ToString(), time.Year +"." +time.Month +"."+time.Day);
                }

            }

            int BWD = int.Parse(DiameterBox.text.Trim());
            if (GameController.manager.userInfo.BWD != BWD)
            {
                // BWD was checked against 900 to 2600 by the field listener, so the cast to uint
                // takes a non-negative value.
                GameController.manager.userInfo.BWD = (uint)BWD;
                isChanged = true;
            }
            int year = int.Parse(yearBox.text.Trim());
            int month = int.Parse(monthBox.text.Trim());
            int day = int.Parse(dayBox.text.Trim());
            if (GameController.manager.userInfo.birthday.year != year || GameController.manager.userInfo.birthday.month != month || GameController.manager.userInfo.birthday.day != day)
            {
                GameController.manager.userInfo.birthday.year = year;
                GameController.manager.userInfo.birthday.month = month;
                GameController.manager.userInfo.birthday.day = day;

                isChanged = true;
            }

            if (isChanged)
            {                

                // A single message carries all current values, changed or not, with the birthday
                // written as year-month-day without zero padding.
                sync_messages.UserAttrChange  msg = new sync_messages.UserAttrChange();
                if (BikeManager.manager != null)
                {
                    // When a BikeManager is present, the player's bikeID is used as the message
                    // id; otherwise the user id is used.
                    msg.id = BikeManager.manager.GetPlayer().bikeID;
                }
                else
                {
                    msg.id = GameController.manager.userInfo.id;
                }
                msg.weight = GameController.manager.userInfo.weight;
                msg.height = GameController.manager.userInfo.height;
                msg.BWD = GameController.manager.userInfo.BWD;
                msg.FTP = (int)GameController.manager.userInfo.FTP;
                msg.birth = GameController.manager.userInfo.birthday.year.ToString() + "-" + GameController.manager.userInfo.birthday.month.ToString() + "-" + GameController.manager.userInfo.birthday.day.ToString();
                // Only the sent copy is forced to 2050 when out of range; userInfo keeps its own
                // BWD.
                if (msg.BWD < 900 || msg.BWD > 2600)
                {
                    msg.BWD = 2050;
                }
                NetworkController.manager.SendAttrInfo(msg);
                // Refreshes the warning at once, so a save that uses up the last change locks the
                // field in the same frame.
                changeWeightStatus();
                

            }

            
        }
        else
        {
            InitConfig();
        }
    }

    void Update()
    {
        changeWeightStatus();        
    }

    /// <summary>
    /// Has three states. When the count has reached the limit, it shows a warning with 0 left and
    /// disables the weight field. While the weight field is focused, it shows the changes left
    /// (limit 3 with 1 used shows 2). Otherwise it hides the warning. In every case it then
    /// recolors the rows.
    /// </summary>
    private void changeWeightStatus()
    {
        int con = PlayerPrefs.GetInt("weightChangeTimes" + GameController.manager.userInfo.id.ToString(),0);
        if (con  >= GameController.manager.weightChangeLimitTimes)
        {
            warningText.text = I18N.manager.GetText("WeightChangeTimes00") + GameController.manager.weightChangeLimitTimes + I18N.manager.GetText("WeightChangeTimes01") + "0" + I18N.manager.GetText("WeightChangeTimes02");
            warningImage.gameObject.SetActive(true);
            warningText.gameObject.SetActive(true);
            weightBox.enabled = false;

        }
        else if (weightBox.isFocused)
        {
            warningText.text = I18N.manager.GetText("WeightChangeTimes00") + GameController.manager.weightChangeLimitTimes + I18N.manager.GetText("WeightChangeTimes01")
+ (GameController.manager.weightChangeLimitTimes 
- PlayerPrefs.GetInt("weightChangeTimes" + GameController.manager.userInfo.id.ToString(),0))
+ I18N.manager.GetText("WeightChangeTimes02");

            warningImage.gameObject.SetActive(true);
            warningText.gameObject.SetActive(true);
        }
        else
        {
            warningImage.gameObject.SetActive(false);
            warningText.gameObject.SetActive(false);
        }

        handleInput();

    }



}
