/*
 * Seeds a first-time profile form from GameController.manager.userInfo, then attaches edit-end
 * handlers that clamp or clear the height, weight and birthday fields. The date handlers cascade:
 * ending a year edit re-runs the month and day handlers, and ending a month edit re-runs the day
 * handler, so the day is always re-checked against the year and month currently shown. The Next
 * button validates the nickname, empty fields and ranges in a fixed order, then sends two chained
 * POSTs. Only the quota request's success callback builds and sends the complete request, and only
 * that request's success writes the values back into userInfo. The back button, both request
 * failures and the final success all close the panel through the IndexReducer, while a failed
 * check leaves it open.
 */
using LitJson;
using System.Text;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// First-time profile form; Next validates, posts weight and sex, and only after success posts the
/// full profile.
/// </summary>
public class PrefectUserInfoUI : MonoBehaviour
{

    /// <summary>
    /// 返回按钮
    /// </summary>
    [Header("返回按钮")]
    public Button backBtn_PerfectUserInfo;
    /// <summary>
    /// 昵称输入框
    /// </summary>
    [Header("完善个人信息")]
    public InputField nickNameInput_PerfectUserInfo;
    /// <summary>
    /// 身高
    /// </summary>
    public InputField heightInput_PerfectUserInfo;
    /// <summary>
    /// 体重
    /// </summary>
    public InputField weightInput_PerfectUserInfo;
    /// <summary>
    /// 年
    /// </summary>
    public InputField yearText_PerfectUserInfo;
    /// <summary>
    /// 月
    /// </summary>
    public InputField monthText_PerfectUserInfo;
    /// <summary>
    /// 日
    /// </summary>
    public InputField dayText_PerfectUserInfo;
    /// <summary>
    /// 男
    /// </summary>
    public Toggle maleToggle_PerfectUserInfo;
    /// <summary>
    /// 女
    /// </summary>
    public Toggle femaleToggle_PerfectUserInfo;
    /// <summary>
    /// 下一步按钮
    /// </summary>
    public Button nextBtn_PerfectUserInfo;

    /// <summary>
    /// 启动
    /// </summary>
    private void Start()
    {
        // Fields show the stored values as they are; nothing here is clamped, because the handlers
        // below only run when the user ends an edit.
        nickNameInput_PerfectUserInfo.text = GameController.manager.userInfo.nickname;
        heightInput_PerfectUserInfo.text = GameController.manager.userInfo.height.ToString();
        weightInput_PerfectUserInfo.text = GameController.manager.userInfo.weight.ToString();
        yearText_PerfectUserInfo.text = GameController.manager.userInfo.birthday.year.ToString();
        monthText_PerfectUserInfo.text = GameController.manager.userInfo.birthday.month.ToString();
        dayText_PerfectUserInfo.text = GameController.manager.userInfo.birthday.day.ToString();
        // A sex value of 1 means male; any other value leaves male off.
        maleToggle_PerfectUserInfo.isOn = GameController.manager.userInfo.sex == 1 ? true : false;
        // If sex is neither 0 nor 1, both toggles start off, and Next then sends 0, because only
        // the male toggle being on produces 1.
        femaleToggle_PerfectUserInfo.isOn = GameController.manager.userInfo.sex == 0;

        // Back closes the panel without sending or saving anything typed so far.
        backBtn_PerfectUserInfo.onClick.AddListener(() => {
            ReduxStyleStatus.GameStatusManager.Inst().GetReducer<ReduxStyleStatus.IndexReducer>().SetPerfectUserInfoStatus(false);
        });

        // Ending a height edit either clears the field or writes back an in-range integer, so a
        // filled field normally holds a value Next will accept.
        heightInput_PerfectUserInfo.onEndEdit.AddListener((string text) => {
            int height = 0;
            try
            {
                // int.Parse rejects decimals such as "170.5" and empty text, so both clear the
                // field rather than being rounded or clamped.
                height = int.Parse(text);
            }
            catch(System.Exception)
            {
                heightInput_PerfectUserInfo.text = "";
                return;
            }
            // Out-of-range input is pulled to the nearest limit rather than rejected; with limits
            // of, say, 100 and 250, typing 300 shows 250.
            if(height < Utils.Util.minHeight)
            {
                height = Utils.Util.minHeight;
            }
            else if(height > Utils.Util.maxHeight)
            {
                height = Utils.Util.maxHeight;
            }
            heightInput_PerfectUserInfo.text = height.ToString();
        });

        // Bad weight clears the field; valid values are clamped and shown with one decimal place.
        weightInput_PerfectUserInfo.onEndEdit.AddListener((string text) => {
            float weight = 0;
            try
            {
                // Text that is not a number, such as "abc" or an empty edit, throws here and the
                // catch empties the field.
                weight = float.Parse(text);
            }
            catch(System.Exception)
            {
                weightInput_PerfectUserInfo.text = "";
                return;
            }
            if(weight < Utils.Util.minWeight)
            {
                weight = Utils.Util.minWeight;
            }
            else if(weight > Utils.Util.maxWeight)
            {
                weight = Utils.Util.maxWeight;
            }
            // Next parses this displayed text, so the weight it submits is the rounded value, for
            // example 65.27 is sent as 65.3.
            weightInput_PerfectUserInfo.text = weight.ToString("0.0");
        });

        // The handler ignores its argument and reads the field directly; if the year cannot be
        // parsed, the catch clears it and the month and day are not re-checked.
        yearText_PerfectUserInfo.onEndEdit.AddListener((string s) => {
            try
            {
                int now = System.DateTime.Now.Year;
                int min = Utils.Util.minYear;
                // Year clamps from Util.minYear to the current year, then month and day are
                // re-validated in turn.
                yearText_PerfectUserInfo.text = Mathf.Clamp(int.Parse(yearText_PerfectUserInfo.text), min, now).ToString();
                // Re-running the month handler matters when the year changes to the current one: a
                // later month such as 12 is then lowered to the current month, and the day
                // follows.
                monthText_PerfectUserInfo.onEndEdit.Invoke(monthText_PerfectUserInfo.text.Trim());
                dayText_PerfectUserInfo.onEndEdit.Invoke(dayText_PerfectUserInfo.text.Trim());
            }
            catch (System.Exception)
            {
                yearText_PerfectUserInfo.text = "";
            }
        });
        monthText_PerfectUserInfo.onEndEdit.AddListener((string s) => {
            try
            {
                int max;
                // In the current year, months after today are not allowed.
                if (yearText_PerfectUserInfo.text.Trim() == System.DateTime.Now.Year.ToString())
                {
                    max = System.DateTime.Now.Month;
                }
                else
                {
                    max = 12;
                }
                int min = 1;
                // If the month fails to parse, the catch clears it before the day handler below
                // can run, leaving the old day in place.
                monthText_PerfectUserInfo.text = Mathf.Clamp(int.Parse(monthText_PerfectUserInfo.text), min, max).ToString();
                dayText_PerfectUserInfo.onEndEdit.Invoke(dayText_PerfectUserInfo.text.Trim());
            }
            catch (System.Exception)
            {
                monthText_PerfectUserInfo.text = "";
            }
        });
        dayText_PerfectUserInfo.onEndEdit.AddListener((string s) => {
            try
            {
                // The day depends on both other fields; an empty or invalid month or year throws
                // here and clears the day.
                int month = int.Parse(monthText_PerfectUserInfo.text.Trim());
                int year = int.Parse(yearText_PerfectUserInfo.text.Trim());
                int min = 1;
                // DaysInMonth throws on an invalid month or year, which the catch turns into an
                // empty day field.
                int max = System.DateTime.DaysInMonth(year, month);
                // In the current month of the current year, future days are capped at today.
                if(year == System.DateTime.Now.Year)
                {
                    if(month == System.DateTime.Now.Month)
                    {
                        max = System.DateTime.Now.Day;
                    }
                }
                dayText_PerfectUserInfo.text = Mathf.Clamp(int.Parse(dayText_PerfectUserInfo.text), min, max).ToString();
            }
            catch (System.Exception)
            {
                dayText_PerfectUserInfo.text = "";
            }
        });

        nextBtn_PerfectUserInfo.onClick.AddListener((() =>
        {
            // Each check returns after its own warning, so the user only sees the first problem
            // found, in this order.
            if (nickNameInput_PerfectUserInfo.text == "")
            {
                GameController.manager.ShowWarningAlert(I18N.manager.GetText("BLS_57"));
                return;
            }
            else
            {
                // Rejects the nickname if any character is in nameLimitList.
                for (int i = 0; i < nickNameInput_PerfectUserInfo.text.Length; i++)
                {
                    // Every character of the nickname is compared with every entry of
                    // nameLimitList, and the first match stops validation.
                    for (int j = 0; j < GameController.manager.nameLimitList.Count; j++)
                    {
                        if (nickNameInput_PerfectUserInfo.text[i] == GameController.manager.nameLimitList[j])
                        {
                            GameController.manager.ShowWarningAlert(I18N.manager.GetText("BLS_234"));
                            return;
                        }
                    }
                }
            }

            // Here a result of tooLong on the untrimmed text triggers a warning; the tooShort
            // check uses the trimmed text.
            if(Utils.Util.JudgeString(nickNameInput_PerfectUserInfo.text, Utils.Util.minNameLength, Utils.Util.maxNameLength) == Utils.LengthState.tooLong)
            {
                GameController.manager.ShowWarningAlert(I18N.manager.GetText("BLS_235"));
                return;
            }
            else if (Utils.Util.JudgeString(nickNameInput_PerfectUserInfo.text.Trim(), Utils.Util.minNameLength, Utils.Util.maxNameLength) == Utils.LengthState.tooShort)
            {
                GameController.manager.ShowWarningAlert(I18N.manager.GetText("BLS_379"));
                return;
            }

            // These checks use untrimmed text, so whitespace-only input passes them and is caught
            // by the trimmed check further down.
            if (heightInput_PerfectUserInfo.text == "")
            {
                GameController.manager.ShowWarningAlert(I18N.manager.GetText("BLS_45"));
                return;
            }

            if (weightInput_PerfectUserInfo.text == "")
            {
                GameController.manager.ShowWarningAlert(I18N.manager.GetText("BLS_40"));
                return;
            }

            // A date part cleared by a failing edit-end handler stops submission here.
            if (yearText_PerfectUserInfo.text == "" || monthText_PerfectUserInfo.text == "" || dayText_PerfectUserInfo.text == "")
            {
                GameController.manager.ShowWarningAlert(I18N.manager.GetText("BLS_272"));
                return;
            }

            if (nickNameInput_PerfectUserInfo.text.Trim() == "" || heightInput_PerfectUserInfo.text.Trim() == "" || weightInput_PerfectUserInfo.text.Trim() == "")
            {
                GameController.manager.ShowWarningAlert(I18N.manager.GetText("CompleteInfo"));
                return;
            }

            // Height and weight ranges are rechecked here because text could be set without an
            // edit-end event.
            if (int.Parse(heightInput_PerfectUserInfo.text.Trim()) < Utils.Util.minHeight || int.Parse(heightInput_PerfectUserInfo.text.Trim()) > Utils.Util.maxHeight)
            {
                GameController.manager.ShowWarningAlert(I18N.manager.GetText("BLS_273"));
                return;
            }

            if (float.Parse(weightInput_PerfectUserInfo.text.Trim()) < Utils.Util.minWeight || float.Parse(weightInput_PerfectUserInfo.text.Trim()) > Utils.Util.maxWeight)
            {
                GameController.manager.ShowWarningAlert(I18N.manager.GetText("BLS_274"));
                return;
            }

            // Height and weight already passed the minimum checks, so this only rejects a value
            // when the configured minimum is zero or below.
            if (float.Parse(heightInput_PerfectUserInfo.text) <= 0 || float.Parse(weightInput_PerfectUserInfo.text) <= 0)
            {
                GameController.manager.ShowWarningAlert(I18N.manager.GetText("BLS_275"));
                return;
            }

            // Sends 1 for male, otherwise 0, matching how sex is read in Start.
            int sex = maleToggle_PerfectUserInfo.isOn ? 1 : 0;
            // Height, weight and nickname are captured once for both requests, whereas the
            // birthday is read from the fields again when the callbacks run.
            int height = int.Parse(heightInput_PerfectUserInfo.text.Trim());
            float weight = float.Parse(weightInput_PerfectUserInfo.text.Trim());
            string nickName = nickNameInput_PerfectUserInfo.text.Trim();

            //先设置体重
            StringBuilder sb1 = new StringBuilder();
            // The first body holds only weight and sex, for example {"weight":65.3,"sex":1};
            // weight goes through the double overload of the writer.
            JsonWriter writer1 = new JsonWriter(sb1);
            writer1.WriteObjectStart();
            writer1.WritePropertyName("weight");
            writer1.Write((double)weight);
            writer1.WritePropertyName("sex");
            writer1.Write(sex);
            writer1.WriteObjectEnd();
            // The body is sent as UTF-8 bytes with the same serverToken that the second request
            // uses.
            byte[] sendBuf1 = Encoding.UTF8.GetBytes(sb1.ToString());
            // The quota request must succeed before the complete request is sent; any failure
            // closes the panel.
            GameController.manager.StartCoroutine(SmartHTTP.SmartHTTP.POST(NetworkController.manager.HttpReqUrl + "/api/v2/match/profile/quota", GameController.manager.serverToken, sendBuf1, (JsonData data) =>
            {
                // The second body repeats weight and sex and adds nickname, height and birthday.
                StringBuilder sb = new StringBuilder();
                JsonWriter writer = new JsonWriter(sb);
                writer.WriteObjectStart();
                writer.WritePropertyName("weight");
                writer.Write((double)weight);
                writer.WritePropertyName("nickname");
                writer.Write(nickName);
                writer.WritePropertyName("height");
                writer.Write(height);
                writer.WritePropertyName("birthday");
                // The birthday parts are joined without zero padding, so month 3 and day 7 are
                // sent as "year-3-7".
                writer.Write(yearText_PerfectUserInfo.text.Trim() + "-" + monthText_PerfectUserInfo.text.Trim() + "-" + dayText_PerfectUserInfo.text.Trim());
                writer.WritePropertyName("sex");
                writer.Write(sex);
                writer.WriteObjectEnd();
                byte[] sendBuf = Encoding.UTF8.GetBytes(sb.ToString());
                GameController.manager.StartCoroutine(SmartHTTP.SmartHTTP.POST(NetworkController.manager.HttpReqUrl + "/api/v2/match/profile/complete", GameController.manager.serverToken, sendBuf, (JsonData da) =>
                {
                    // The local userInfo is updated only after the server accepts the complete
                    // request.
                    GameController.manager.userInfo.nickname = nickName;
                    GameController.manager.userInfo.height = height;
                    GameController.manager.userInfo.weight = weight;
                    // The date parts are parsed from the current field text, which the handlers
                    // above have already limited to integers.
                    GameController.manager.userInfo.birthday.year = int.Parse(yearText_PerfectUserInfo.text.Trim());
                    GameController.manager.userInfo.birthday.month = int.Parse(monthText_PerfectUserInfo.text.Trim());
                    GameController.manager.userInfo.birthday.day = int.Parse(dayText_PerfectUserInfo.text.Trim());
                    // The panel closes only after the stored userInfo has been updated.
                    ReduxStyleStatus.GameStatusManager.Inst().GetReducer<ReduxStyleStatus.IndexReducer>().SetPerfectUserInfoStatus(false);
                }, (long code) =>
                {
                    // If the complete request fails, the panel still closes, userInfo keeps its
                    // old values, and only the code is logged.
                    Debug.Log(code);
                    ReduxStyleStatus.GameStatusManager.Inst().GetReducer<ReduxStyleStatus.IndexReducer>().SetPerfectUserInfoStatus(false);
                }));
            }
            , (long code) =>
            {
                // A quota failure closes the panel before any warning and never sends the complete
                // request.
                Debug.Log(code);
                ReduxStyleStatus.GameStatusManager.Inst().GetReducer<ReduxStyleStatus.IndexReducer>().SetPerfectUserInfoStatus(false);
                // Codes 423 and 424 get specific warnings; other codes are only logged.
                if (code == 423)
                {
                    GameController.manager.ShowWarningAlert(I18N.manager.GetText("WeightInvalid"));
                }
                else if (code == 424)
                {
                    GameController.manager.ShowWarningAlert(I18N.manager.GetText("BLS_250"));
                }
            }));
        }));
    }

}
