/*
 * Runs the login window: Start wires every button and input field either to a LoginReducer action
 * or to an HTTP request chain for verification codes, registration, nickname and mail checks, and
 * password reset, and each failure status code is turned into a localized error through the
 * reducer. The reducer's LoginStatus is the one shared state, and Update renders it back onto the
 * widgets only when isDirty is set. A few per-frame tasks run whether or not the status is dirty:
 * the shared verification-code cooldown, the language switch and the visibility of the settings
 * and language buttons. SendServerRequest fetches the endpoint list and can go on to pingAllIp,
 * which resolves hosts on a worker thread, pings them on the main thread and posts the timings.
 * Keyboard shortcuts reach the component through IShortcutHandler while it is the current
 * interface.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using ANT_NET;
using I18N_2;
using LitJson;
using ReduxStyleStatus;
using SYVOVIO;
using SYVOVIO.NetProto;
using UIGEN;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityThreading;
using Utils;
using Object = UnityEngine.Object;

namespace SYVOVIO
{
    using SmartHTTP = SmartHTTP.SmartHTTP;

    /// <summary>
    /// A Unity UI component that is also the keyboard shortcut target for the login window. Click
    /// and edit listeners send intents to the reducer or make HTTP calls. Update is the only place
    /// that copies status fields back into the widgets, and it clears the local input flag while
    /// doing so.
    /// </summary>
    public class LoginWindowComponent : UIComponent, IShortcutHandler
    {
        /// <summary>
        /// showPwd is the toggle-button sprite while the register password fields are masked, and
        /// hidePwd is the sprite while they show plain text, following status.shouldShowPassword.
        /// </summary>
        public Sprite showPwd;
        public Sprite hidePwd;

        /// <summary>
        /// pages and pageName are parallel arrays: Update shows pages[i] when pageName[i] equals
        /// status.displayPage and hides it otherwise, so pageName needs at least as many entries as
        /// pages.
        /// </summary>
        public GameObject[] pages;
        public string[] pageName;

        //@ ========================================================================
        //@ COMMON

        [Header("Common")] public Button settingBtn;
        public Button languageBtn;

        /// <summary>
        /// Shown or hidden in Update from status.popPauseMenu; settingBtn and settingBackBtn only
        /// change that flag through the reducer.
        /// </summary>
        public TabPageCtrl loginSetting; 

        //@ ========================================================================
        //@ SELECT LNG

        [Header("Select Lng")] public GameObject selectLngPanel;
        public Transform selectLngTransform;
        public LngItem lngPrefab;
        public Image loginLngImg;
        public Text loginLngText;
        /// <summary>
        /// Static, so every instance reads the same slot. Start sets it to the language item whose
        /// index matches the stored langIdx, and Update applies a new language whenever
        /// selectItem.curLng differs from curLngIdx.
        /// </summary>
        public static LngItem selectItem = null;

        //@ ========================================================================
        //@ LOGIN PAGE

        [Header("Login")] public Button loginBtn;
        public Button registerBtn;
        public Button forgetPwdBtn;
        public Button selectServerBtn;
        public InputField emailInputField;
        public InputField passwordInputField;
        public Toggle rememberPassword;
        public Text login_serverText;
        public Image login_serverState;
        public Transform accountPanel;
        public AccountItem accountItemPrefab;
        public Button showAccountBtn;
        public Transform announcementPanel;
        public Text announcementTitleText;
        public Text announcementContentText;
        public Button announcementConfirmBtn;
        public Button announcementCloesBtn;
        public Image announcementImage;
        public ScrollRect announcementTextSc;
        public ScrollRect announcementImageSc;
        //@ ========================================================================
        //@ REGISTER PAGE

        [Header("Reg Mode")] public Button registerMode_loginBtn;
        public Button registerMode_MobileRegisterBtn;
        public Button registerMode_MailRegisterBtn;

        [Header("Reg By Phone")] public Button mobileRegister_loginBtn;
        public Button mobileRegister_backBtn;
        public Button mobileRegister_nextBtn;
        public Button mobileRegister_idCodeBtn;
        public Button mobileRegister_toggleShowBtn;

        public Dropdown registerDropDown;
        public InputField mobileRegister_mobile;
        public InputField mobileRegister_code;
        public InputField moblieRegister_password;

        public Button mobileRegister2_loginBtn;
        public Button mobileRegister2_backBtn;
        public Button mobileRegister2_finishBtn;

        public InputField mobileRegister2_nickname;
        public InputField mobileRegister2_height;
        public InputField mobileRegister2_weight;
        public Toggle mobileRegister2_maleToggle;
        public Toggle mobileRegister2_femaleToggle;
        public InputField mobileRegister2_yearInput;
        public InputField mobileRegister2_monthInput;

        public Button mobileRegFin_finshiBtn;

        [Header("Reg By Mail")] public Button mailReg_backBtn;
        public Button mailReg_toggleShowBtn;
        public Button mailReg_loginBtn;
        public Button mailReg_nextBtn;
        
        public InputField mailReg_email;
        public InputField mailReg_password;
        public InputField mailReg_nickname;
        public InputField mailReg_height;
        public InputField mailReg_weight;
        public Toggle mailReg_maleToggle;
        public Toggle mailReg_femaleToggle;
        public InputField mailReg_yearInput;
        public InputField mailReg_monthInput;

        public Button mailRegFin_finshiBtn;

        //@ ========================================================================
        //@ FIND PASSWORD PAGE
        [Header("Find Mode")] public Button findMode_loginBtn;
        public Button findMode_MobileFindBtn;
        public Button findMode_MailFindBtn;

        [Header("Find By Mail")] public Button mailFind_backBtn;
        public Button mailFind_loginBtn;
        public Button mailFind_nextBtn;

        public InputField mailFind_mail;

        public Button mailFindFin_loginBtn;
        public Text mailFindFin_mail;

        [Header("FindByPhone")] public Button mobileFind1_backBtn;
        public Button mobileFind1_nextBtn;
        public Button mobileFind1_loginBtn;
        public Button mobileFind1_idCodeBtn;

        public Dropdown findDropDown;
        public InputField mobileFind1_mobile;
        public InputField mobileFind1_code;
        public InputField mobileFind1_password;
        public InputField mobileFind1_passwordConfirm;

        public Button mobileFindFin_finBtn;
        //@ ========================================================================
        //@ SERVER PANEL
        
        [Header("ServerPanel")] public Button server_closeBtn;
        public Button server_registerBtn;
        public Text server_lastServerNameText;
        /// <summary>
        /// Indexes 0 to 2 are the delay bands bounded by Util.DelayList[0] and [1], and index 3
        /// marks a disabled server, so the array needs at least four sprites.
        /// </summary>
        public Sprite[] stateSpArr;

        public Button settingBackBtn;
        /// <summary>
        /// Latches after the network-failure dialog has been shown once, so later dirty frames do
        /// not pop it again.
        /// </summary>
        private bool poped_network_fail = false;
        public Text versionText;


        /// <summary>
        /// Raised by Update while it writes the status username, password and remember flag into
        /// the widgets, so the onValueChanged listeners don't send those same values back to the
        /// reducer as user edits.
        /// </summary>
        private bool      ___disable__input__processing = false;
        private LoginReducer loginReducer;
        /// <summary>
        /// Seconds left on the verification-code cooldown, shared by the phone-register and
        /// phone-reset code buttons. A send sets it to 60, Update counts it down by Time.deltaTime,
        /// and a failed send resets it to 0.
        /// </summary>
        private float id_send_timer;
        /// <summary>
        /// Starts at -1 so that any valid language index held by the selected item differs from it
        /// and is applied on the first Update where I18N has loaded.
        /// </summary>
        private int curLngIdx = -1;
        /// <summary>
        /// Lets Update reveal the register, language and settings buttons exactly once, after the
        /// resource download UI has gone inactive.
        /// </summary>
        private bool isFirstEnter = true;

        /// <summary>
        /// Setup order matters: the reducer is fetched and watched before anything reads status,
        /// stored accounts are loaded and the login page is requested next, and only then are
        /// listeners attached. The announcement coroutine starts last.
        /// </summary>
        void Start()
        {
            // Normalizes the typed weight to one decimal when editing ends, e.g. "62" becomes
            // "62.0" and "62.46" becomes "62.5". Text that float.Parse rejects is cleared, so
            // later checks see an empty field rather than bad text.
            mobileRegister2_weight.onEndEdit.AddListener(s =>
            {
                try
                {
                    float w = float.Parse(mobileRegister2_weight.text.Trim());
                    mobileRegister2_weight.text = "" + w.ToString("0.0");
                }
                catch
                {
                    mobileRegister2_weight.text = string.Empty;
                }
            });
            // Same one-decimal normalization as the phone form, applied to the mail registration
            // weight field.
            mailReg_weight.onEndEdit.AddListener(s =>
            {
                try
                {
                    float w = float.Parse(mailReg_weight.text.Trim());

                    mailReg_weight.text = "" + w.ToString("0.0");
                }
                catch
                {
                    mailReg_weight.text = string.Empty;
                }
            });
            
            // Taken from the shared GameStatusManager, so this component and SendServerRequest act
            // on the same reducer instance and status object.
            loginReducer = GameStatusManager.Inst().GetReducer<LoginReducer>();
            WatchForStatus(loginReducer.GetCurrentStatus()); // watch for login reducer

            // Loading the stored accounts before ShowLoginPage lets the first dirty Update fill
            // the username, password and account list from what was saved.
            loginReducer.LoadAccountFromStoredFile();
            loginReducer.ShowLoginPage();

            // Birth year and month start empty, so the finish checks report CompleteInfo until
            // both are entered.
            mobileRegister2_yearInput.text = string.Empty;
            mobileRegister2_monthInput.text = string.Empty;
            mailReg_yearInput.text = string.Empty;
            mailReg_monthInput.text = string.Empty;
            // Clamps the birth year when editing ends. Unparseable text clears the field, anything
            // below 1950 becomes 1950, and anything past the current year becomes the current
            // year. When the result is the current year, a month already entered that lies past
            // the current month is pulled back to the current month, so the year and month never
            // form a future date.
            mobileRegister2_yearInput.onEndEdit.AddListener(s =>
            {
                int year = 0;
                try
                {
                    year = int.Parse(s.Trim());
                }
                catch
                {
                    mobileRegister2_yearInput.text = string.Empty;
                    return;
                }


                if (year < 1950)
                {
                    year = 1950;
                }

                if (year > DateTime.Now.Year)
                {
                    year = DateTime.Now.Year;
                }

                if (year == DateTime.Now.Year)
                {
                    int month;
                    if (int.TryParse(mobileRegister2_monthInput.text.Trim(), out month) && month > DateTime.Now.Month)
                    {
                        mobileRegister2_monthInput.text = DateTime.Now.Month.ToString();
                    }
                }

                mobileRegister2_yearInput.text = year.ToString();
            });
            // Same year clamp as the phone form, checked against the mail form's own month field.
            mailReg_yearInput.onEndEdit.AddListener(s =>
            {
                int year = 0;
                try
                {
                    year = int.Parse(s.Trim());
                }
                catch
                {
                    mailReg_yearInput.text = string.Empty;
                    return;
                }


                if (year < 1950)
                {
                    year = 1950;
                }

                if (year > DateTime.Now.Year)
                {
                    year = DateTime.Now.Year;
                }

                if (year == DateTime.Now.Year)
                {
                    int month;
                    if (int.TryParse(mailReg_monthInput.text.Trim(), out month) && month > DateTime.Now.Month)
                    {
                        mailReg_monthInput.text = DateTime.Now.Month.ToString();
                    }
                }

                mailReg_yearInput.text = year.ToString();
            });
            // Clamps the month into 1 to 12, e.g. "0" becomes 1 and "14" becomes 12. If the year
            // field already holds the current year, the month is also capped at the current month;
            // unparseable text clears the field.
            mobileRegister2_monthInput.onEndEdit.AddListener(s =>
            {
                int month = 0;
                try
                {
                    month = int.Parse(s.Trim());
                }
                catch
                {
                    mobileRegister2_monthInput.text = string.Empty;
                    return;
                }

                if (month < 1)
                {
                    month = 1;
                }

                if (month > 12)
                {
                    month = 12;
                }

                int year;
                if (int.TryParse(mobileRegister2_yearInput.text.Trim(), out year) && year == DateTime.Now.Year)
                {
                    if (month > DateTime.Now.Month)
                    {
                        month = DateTime.Now.Month;
                    }
                }

                mobileRegister2_monthInput.text = month.ToString();
            });
            // Same month clamp as the phone form, reading the mail form's year field.
            mailReg_monthInput.onEndEdit.AddListener(s =>
            {
                int month = 0;
                try
                {
                    month = int.Parse(s.Trim());
                }
                catch
                {
                    mailReg_monthInput.text = string.Empty;
                    return;
                }

                if (month < 1)
                {
                    month = 1;
                }

                if (month > 12)
                {
                    month = 12;
                }

                int year;
                if (int.TryParse(mailReg_yearInput.text.Trim(), out year) && year == DateTime.Now.Year)
                {
                    if (month > DateTime.Now.Month)
                    {
                        month = DateTime.Now.Month;
                    }
                }

                mailReg_monthInput.text = month.ToString();
            });
            // LOGIN PAGE
            showAccountBtn.onClick.AddListener(() => { loginReducer.ChangeAccountChoosePanelStatus(true); });
            // Every keystroke sends both trimmed fields to the reducer together, so
            // status.username and status.password always come from the same pair of edits; the
            // flag check skips echoes of Update's own writes.
            emailInputField.onValueChanged.AddListener(s =>
            {
                if (___disable__input__processing)
                {
                    return;
                }

                string email = emailInputField.text.Trim();
                loginReducer.UpdateUserNameAndPassword(email, passwordInputField.text.Trim());
            });
            passwordInputField.onValueChanged.AddListener(s =>
            {
                if (___disable__input__processing)
                {
                    return;
                }

                string password = passwordInputField.text.Trim();
                loginReducer.UpdateUserNameAndPassword(emailInputField.text.Trim(), password);
            });
            // Guarded the same way, because Update setting isOn from status also raises this
            // event.
            rememberPassword.onValueChanged.AddListener(b =>
            {
                if (___disable__input__processing)
                {
                    return;
                }

                loginReducer.UpdateRememberPassword(b);
            });
            settingBtn.onClick.AddListener(() => { loginReducer.ChangePauseMenuStatus(true); });
            // Opens or closes according to the panel's current active state, and the reducer flag
            // then drives the panel through Update.
            languageBtn.onClick.AddListener(() => { loginReducer.ChangeLngPanelStatus(!selectLngPanel.activeSelf); });

            // The reducer is told first and the network login second. Update keeps loginBtn
            // disabled while status.requestPending is set, which blocks repeated clicks during the
            // attempt.
            loginBtn.onClick.AddListener(() =>
            {
                loginReducer.LoginRequest();
                NetworkController.manager.Login();
            });
            // When the current language is "zh-cn", the mode page is skipped by invoking the
            // phone-register button's listener directly; other languages see the choice between
            // phone and mail.
            registerBtn.onClick.AddListener(() =>
            {
                if (I18N.manager.currentLang == "zh-cn")
                {
                    registerMode_MobileRegisterBtn.onClick.Invoke();
                }
                else
                {
                    loginReducer.ShowRegisterModePage();
                }
            });
            forgetPwdBtn.onClick.AddListener(() => { loginReducer.ShowFindModePage(); });
            selectServerBtn.onClick.AddListener(() => { loginReducer.ShowServerList(); });

            // REGISTER PAGE
            registerMode_loginBtn.onClick.AddListener(() => { loginReducer.ShowLoginPage(); });

            registerMode_MobileRegisterBtn.onClick.AddListener(() => { loginReducer.ShowPhoneRegisterPage1(); });
            registerMode_MailRegisterBtn.onClick.AddListener(() => { loginReducer.ShowEmailRegisterPage(); });

            // FIND MODE 
            findMode_loginBtn.onClick.AddListener(() => { loginReducer.ShowLoginPage(); });
            findMode_MobileFindBtn.onClick.AddListener(() => { loginReducer.ShowMobileFind(); });
            findMode_MailFindBtn.onClick.AddListener(() => { loginReducer.showMailFindPage(); });

            // REGISTER BY PHONE
            mobileRegister_loginBtn.onClick.AddListener(() => { loginReducer.ShowLoginPage(); });
            // Back mirrors registerBtn: with "zh-cn" the mode page was never shown, so back
            // returns to login instead.
            mobileRegister_backBtn.onClick.AddListener(() =>
            {
                if (I18N.manager.currentLang == "zh-cn") loginReducer.ShowLoginPage();
                else loginReducer.ShowRegisterModePage();
            });
            // Local checks run in this order before any request: phone present, code present,
            // password of at least 6 characters, phone exactly 11 characters. Only the code is
            // verified here; the password is kept in its field and sent later by the finish step.
            mobileRegister_nextBtn.onClick.AddListener(() =>
            {
                if (mobileRegister_mobile.text.Trim() == string.Empty)
                {
                    loginReducer.IssueError(I18N.manager.GetText("InputPhone"));
                    return;
                }
                if (mobileRegister_code.text.Trim() == string.Empty)
                {
                    loginReducer.IssueError(I18N.manager.GetText("InputIDCode"));
                    return;
                }
                if (moblieRegister_password.text.Trim().Length < 6)
                {
                    loginReducer.IssueError(I18N.manager.GetText("PwdInvalid"));
                    return;
                }

                if (mobileRegister_mobile.text.Trim().Length != 11)
                {
                    loginReducer.IssueError(I18N.manager.GetText("InputValidPhone"));
                    return;
                }

                //POST /api/v1/mobile/code/verify {"tac": "+86":, "mobile":"151xxxxxxxx", "code":"5645"}
                StringBuilder sb = new StringBuilder();
                JsonWriter w = new JsonWriter(sb);
                w.WriteObjectStart();
                w.WritePropertyName("tac");
                w.Write("+86");
                w.WritePropertyName("mobile");
                w.Write(mobileRegister_mobile.text.Trim());
                w.WritePropertyName("code");
                w.Write(mobileRegister_code.text.Trim());
                w.WriteObjectEnd();
                byte[] bytes = Encoding.UTF8.GetBytes(sb.ToString());
                // On success the second register page is shown. A 403 reports IDCodeError and any
                // other status reports CompleteInfo. The empty second argument means no token goes
                // with the request.
                StartCoroutine(SmartHTTP.POST(NetworkController.manager.HttpReqUrl + "/api/v1/mobile/code/verify", string.Empty, bytes, d =>
                {
                        loginReducer.ShowPhoneRegisterPage2();
                }, code =>
                {
                    Debug.Log(code);
                    if (code == 403)
                    {
                        loginReducer.IssueError(I18N.manager.GetText("IDCodeError"));
                    }
                    else
                    {
                        loginReducer.IssueError(I18N.manager.GetText("CompleteInfo"));
                    }
                }, null));
            });
            // Asks the server to send a registration code. The cooldown starts before the request,
            // so a second click during the request is ignored. The hash field is Md5Sum of "HASH",
            // the trimmed phone and a fixed suffix.
            mobileRegister_idCodeBtn.onClick.AddListener(() =>
            {
                if (mobileRegister_mobile.text.Trim() == string.Empty)
                {
                    loginReducer.IssueError(I18N.manager.GetText("InputPhone"));
                    return;
                }

                if (mobileRegister_mobile.text.Trim().Length != 11)
                {
                    loginReducer.IssueError(I18N.manager.GetText("InputValidPhone"));
                    return;
                }

                // Besides Update disabling the button, this return stops a second invocation
                // inside the same frame from sending another request.
                if (id_send_timer > 0)
                {
                    return;
                }
                else
                {
                    id_send_timer = 60;
                    StringBuilder sb = new StringBuilder();
                    JsonWriter w = new JsonWriter(sb);
                    w.WriteObjectStart();
                    w.WritePropertyName("tac");
                    w.Write("+86");
                    w.WritePropertyName("mobile");
                    w.Write(mobileRegister_mobile.text.Trim());
                    w.WritePropertyName("hash");
                    w.Write(NetworkController.manager.Md5Sum("HASH" + mobileRegister_mobile.text.Trim() + "<hash-salt>"));
                    w.WriteObjectEnd();
                    byte[] bytes = Encoding.UTF8.GetBytes(sb.ToString());
                    StartCoroutine(SmartHTTP.POST(NetworkController.manager.HttpReqUrl + "/api/v1/mobile/code/register", string.Empty, bytes, d =>
                    {
                        Debug.Log("success");
                    }, code =>
                    {
                        // A failed send clears the cooldown at once so the user can retry. A
                        // successful send leaves the 60 seconds running.
                        id_send_timer = 0;
                        if (code == 400)
                        {
                            loginReducer.IssueError(I18N.manager.GetText("PhoneNumError"));
                        }
                        else if (code == 409)
                        {
                            loginReducer.IssueError(I18N.manager.GetText("PhoneNumberRegistered"));
                        }
                        else if (code == 403)
                        {
                            loginReducer.IssueError(I18N.manager.GetText("PhoneNumberRequestTooManyTime"));
                        }
                        else if (code != 200)
                        {
                            loginReducer.IssueError(I18N.manager.GetText("PhoneNumberIDCodeError"));
                        }
                    }, null));
                }
            });
            mobileRegister_toggleShowBtn.onClick.AddListener(() => { loginReducer.ToggleShowPassword(); });
            // REGSITER BY PHONE CONFIRM PHONECODE
            mobileRegister2_loginBtn.onClick.AddListener(() => { loginReducer.ShowLoginPage(); });
            mobileRegister2_backBtn.onClick.AddListener(() => { loginReducer.ShowPhoneRegisterPage1(); });
            // Validation order before any request: all five fields filled, nickname length
            // accepted by Util.JudgeString with bounds 2 and 14, height and weight above zero,
            // height from 40 to 230, weight at most 200.5, then the minimum-weight rule. The first
            // failure shows its message and stops.
            mobileRegister2_finishBtn.onClick.AddListener(() =>
            {
                if (mobileRegister2_nickname.text.Trim() == string.Empty || mobileRegister2_height.text.Trim() == string.Empty ||
                    mobileRegister2_yearInput.text.Trim() == string.Empty || mobileRegister2_monthInput.text.Trim() == string.Empty
                    || mobileRegister2_weight.text.Trim() == string.Empty)
                {
                    loginReducer.IssueError(I18N.manager.GetText("CompleteInfo"));
                    return;
                }

                if (Util.JudgeString(mobileRegister2_nickname.text.Trim(),2,14)!=LengthState.normal)
                {
                    loginReducer.IssueError(I18N.manager.GetText("nicknameInvalid"));
                    return;     
                }

                
                if(int.Parse(mobileRegister2_height.text) <= 0 || float.Parse(mobileRegister2_weight.text) <= 0)
                {
                    loginReducer.IssueError(I18N.manager.GetText("InvalidInfo"));
                    return;
                }
                if (int.Parse(mobileRegister2_height.text.Trim()) < 40 ||
                    int.Parse(mobileRegister2_height.text.Trim()) > 230)
                {
                    loginReducer.IssueError(I18N.manager.GetText("HeightInvalid"));
                    return;
                }

                if (float.Parse(mobileRegister2_weight.text.Trim()) > 200.5f)
                {
                    loginReducer.IssueError(I18N.manager.GetText("WeightHighest")+"200.5kg"+I18N.manager.GetText("CheckAndModefy"));
                    return;
                }

                bool underHeightFlag = false;
                // Gets a minimum weight from the sex flag (0 when the male toggle is on), the age
                // as the current year minus the birth year, the weight and the height. A result of
                // zero or less means no lower bound applies.
                float minWeight = Util.CheckWeightAvailable(
                    float.Parse(mobileRegister2_weight.text.Trim()),
                    mobileRegister2_maleToggle.isOn?0:1, 
                    DateTime.Now.Year - int.Parse(mobileRegister2_yearInput.text.Trim()), 
                    float.Parse(mobileRegister2_weight.text.Trim()), 
                    int.Parse(mobileRegister2_height.text.Trim()), 
                    out underHeightFlag
                );
                // The shown minimum must not be under the real one. For minWeight 45.23 the text
                // "45.2" parses to 45.2, which is below 45.23, so the message shows 45.3 kg.
                if (float.Parse(mobileRegister2_weight.text.Trim()) < minWeight && minWeight > 0)
                {
                    string weight = minWeight.ToString("0.0");
                    float change = float.Parse(weight);
                    if (change < minWeight)
                    {
                        //向上保正体重确定合格
                        weight = (change + 0.1f).ToString("0.0");
                    }
                    loginReducer.IssueError(I18N.manager.GetText("RegistWeightLowerHight")+weight+"kg"+I18N.manager.GetText("CheckAndModefy"));
                    return;
                }

                // 检验昵称重复
                StartCoroutine(SmartHTTP.GET(NetworkController.manager.HttpReqUrl + "/api/v1/register/nickname?nickname=" + mobileRegister2_nickname.text.Trim(), string.Empty, d1 =>
                {
                    // The body repeats the page-one phone, code and password with the page-two
                    // profile. Height and weight go as text, sex is 1 when the male toggle is on
                    // and 0 otherwise, and the birthday always uses day 1, e.g. year 1990 and
                    // month 5 give "1990-5-1".
                    StringBuilder header = new StringBuilder();
                    JsonWriter w = new JsonWriter(header);
                    w.WriteObjectStart();
                    w.WritePropertyName("tac");
                    w.Write("+86");
                    w.WritePropertyName("mobile");
                    w.Write(mobileRegister_mobile.text.Trim());
                    w.WritePropertyName("code");
                    w.Write(mobileRegister_code.text.Trim());
                    w.WritePropertyName("passwd");
                    w.Write(moblieRegister_password.text.Trim());
                    w.WritePropertyName("nickname");
                    w.Write(mobileRegister2_nickname.text.Trim());
                    w.WritePropertyName("height");
                    w.Write(mobileRegister2_height.text.Trim());
                    w.WritePropertyName("weight");
                    w.Write(mobileRegister2_weight.text.Trim());
                    w.WritePropertyName("sex");
                    w.Write(mobileRegister2_maleToggle.isOn ? 1 : 0);
                    w.WritePropertyName("birthday");
                    w.Write(mobileRegister2_yearInput.text.Trim() + "-" + mobileRegister2_monthInput.text.Trim() + "-1");
                    w.WriteObjectEnd();
                    byte[] bytes = Encoding.UTF8.GetBytes(header.ToString());
                    StartCoroutine(SmartHTTP.POST(NetworkController.manager.HttpReqUrl + "/api/v1/register", string.Empty, bytes, d2 =>
                    {
                        // After the reducer records success, the login fields are filled with the
                        // new phone and password. Their onValueChanged listeners then pass the
                        // pair on to the reducer, because the sync flag is down outside Update.
                        loginReducer.PhoneRegisterSuccess();
                        emailInputField.text = mobileRegister_mobile.text.Trim();
                        passwordInputField.text = moblieRegister_password.text.Trim();
                    }, code =>
                    {
                        Debug.Log(code);
                        if (code == 403)
                        {
                            loginReducer.IssueError(I18N.manager.GetText("IDCodeError"));
                        }
                        else if (code == 409)
                        {
                            loginReducer.IssueError(I18N.manager.GetText("NameRegistered"));
                        }
                        else
                        {
                            loginReducer.IssueError(I18N.manager.GetText("CompleteInfo"));
                        }
                    }, null));
                }, code =>
                {
                    Debug.Log(code);
                    if(code==409)
                    {
                        loginReducer.IssueError(I18N.manager.GetText("NameRegistered"));
                    }
                    else
                    {
                        loginReducer.IssueError(I18N.manager.GetText("ValidateName"));
                    }
                }, null));
            });
            mobileRegFin_finshiBtn.onClick.AddListener(() => { loginReducer.ShowLoginPage(); });
            // REGISTER BY EMAIL
            mailReg_backBtn.onClick.AddListener(() => { loginReducer.ShowRegisterModePage(); });
            mailReg_loginBtn.onClick.AddListener(() => { loginReducer.ShowLoginPage(); });
            mailReg_toggleShowBtn.onClick.AddListener(() => { loginReducer.ToggleShowPassword(); });
            
            // Most values are read once into locals that the nested callbacks capture, so edits
            // made while the requests run don't change what is sent. The birthday and the success
            // handler still read the live fields.
            mailReg_nextBtn.onClick.AddListener(() =>
            {
               
                string email = mailReg_email.text.Trim();
                string password = mailReg_password.text.Trim();
                string nickname = mailReg_nickname.text.Trim();
                string height = mailReg_height.text.Trim();
                string weight = mailReg_weight.text.Trim();
                int sex = mailReg_maleToggle.isOn ? 1 : 0;

                // Checks run in this order: all fields filled, nickname length 2 to 14, password
                // of at least 6 characters, no negative height or weight, height from 40 to 230,
                // weight at most 200.5, then the same minimum-weight rule as the phone form.
                if (password == string.Empty || email == string.Empty ||
                    nickname == string.Empty || mailReg_yearInput.text.Trim() == string.Empty || mailReg_monthInput.text.Trim() == string.Empty
                    || height == string.Empty || weight == string.Empty)
                {
                    loginReducer.IssueError(I18N.manager.GetText("CompleteInfo"));
                    return;
                }
                if (Util.JudgeString(nickname, 2, 14) != LengthState.normal)
                {
                    loginReducer.IssueError(I18N.manager.GetText("nicknameInvalid"));
                    return;
                }
                if (password.Length < 6)
                {
                    loginReducer.IssueError(I18N.manager.GetText("PwdInvalid"));
                    return;
                }

                if (int.Parse(height) < 0 || float.Parse(weight) < 0)
                {
                    loginReducer.IssueError(I18N.manager.GetText("PwdInvalid"));
                    return;
                }

                if (int.Parse(height.Trim()) < 40 || int.Parse(height.Trim()) > 230)
                {
                    loginReducer.IssueError(I18N.manager.GetText("HeightInvalid"));
                    return;
                }

                if (float.Parse(weight.Trim()) > 200.5f)
                {
                    loginReducer.IssueError(I18N.manager.GetText("WeightHighest")+"200.5kg"+I18N.manager.GetText("CheckAndModefy"));
                    return;
                }

                bool underHeightFlag = false;
               
                float minWeight = Util.CheckWeightAvailable(
                    float.Parse(weight.Trim()),
                    mailReg_maleToggle.isOn? 0 : 1, 
                    DateTime.Now.Year - int.Parse(mailReg_yearInput.text.Trim()), 
                    float.Parse(weight.Trim()),
                    int.Parse(height.Trim()), 
                    out underHeightFlag
                );
                Debug.Log("minWeight : " + minWeight);
                if (float.Parse(weight) < minWeight && minWeight > 0)
                {
                    string minWeightStr = minWeight.ToString("0.0");
                    float goldenWeight = float.Parse(minWeightStr);
                    if(goldenWeight < minWeight)
                    {
                        minWeightStr = (goldenWeight+0.1f).ToString("0.0");
                    }
                    loginReducer.IssueError(I18N.manager.GetText("RegistWeightLowerHight")+minWeightStr+"kg"+I18N.manager.GetText("CheckAndModefy"));
                    return;
                }

                // A three-step chain: the mail address check, then the nickname check, then the
                // POST to register/mail. Each step starts only after the previous one succeeds,
                // and every failure goes to EmailRegisterFailed rather than IssueError.
                StartCoroutine(SmartHTTP.GET(NetworkController.manager.HttpReqUrl + "/api/v1/register/mail?email=" + email, string.Empty, _d1 =>
                {
                    StartCoroutine(SmartHTTP.GET(NetworkController.manager.HttpReqUrl + "/api/v1/register/nickname?nickname=" + nickname, string.Empty, _d2 =>
                    {
                                StringBuilder header = new StringBuilder();
                                JsonWriter w = new JsonWriter(header);
                                w.WriteObjectStart();
                                w.WritePropertyName("email");
                                w.Write(email);
                                w.WritePropertyName("passwd");
                                w.Write(password);
                                w.WritePropertyName("nickname");
                                w.Write(nickname);
                                w.WritePropertyName("height");
                                w.Write(height);
                                w.WritePropertyName("weight");
                                w.Write(weight);
                                w.WritePropertyName("sex");
                                w.Write(sex);
                                w.WritePropertyName("birthday");
                                w.Write(mailReg_yearInput.text.Trim() + "-" + mailReg_monthInput.text.Trim() + "-1");
                                
                                
                                // The hash is Md5Sum of "HASH", the trimmed email and a fixed
                                // suffix, the same recipe the phone code requests use.
                                w.WritePropertyName("hash");
                                w.Write(NetworkController.manager.Md5Sum("HASH" + email + "<hash-salt>"));
                                w.WriteObjectEnd();

                                byte[] bytes = Encoding.UTF8.GetBytes(header.ToString());
                                StartCoroutine(SmartHTTP.POST(NetworkController.manager.HttpReqUrl + "/api/v1/register/mail", string.Empty, bytes, d =>
                                {
                                    loginReducer.EmailRegisterSuccess();
                                    emailInputField.text = mailReg_email.text.Trim();
                                    passwordInputField.text = mailReg_password.text.Trim();
                                }, code =>
                                {
                                    Debug.Log(code);
                                    // A 409 here means the address is already registered and a 404
                                    // means it was rejected; other codes fall back to
                                    // CompleteInfo. The address-check failure below uses the same
                                    // mapping.
                                    if (code == 409)
                                    {
                                        loginReducer.EmailRegisterFailed(I18N.manager.GetText("MailRegistered"));
                                    }
                                    else if (code == 404)
                                    {
                                        loginReducer.EmailRegisterFailed(I18N.manager.GetText("MailInvalid"));
                                    }
                                    else
                                    {
                                        loginReducer.EmailRegisterFailed(I18N.manager.GetText("CompleteInfo"));
                                    }
                                }, null));
                    }, code => 
                    {
                                Debug.Log(code);

                                if (code == 409)
                                {

                                    loginReducer.EmailRegisterFailed(I18N.manager.GetText("NameRegistered"));
                                }
                                else
                                {
                                    loginReducer.EmailRegisterFailed(I18N.manager.GetText("ValidateName"));
                                }
                            }, null));
                }, code =>
                {
                    Debug.Log(code);
                    if (code == 409)
                    {
                        loginReducer.EmailRegisterFailed(I18N.manager.GetText("MailRegistered"));
                    }
                    else if (code == 404)
                    {
                        loginReducer.EmailRegisterFailed(I18N.manager.GetText("MailInvalid"));
                    }
                    else
                    {
                        loginReducer.EmailRegisterFailed(I18N.manager.GetText("CompleteInfo"));
                    }
                }, null));
                
            });
            
            mailRegFin_finshiBtn.onClick.AddListener(() => { loginReducer.ShowLoginPage(); });

            // GET PASSWORD BY Mail

            mailFind_backBtn.onClick.AddListener(() => { loginReducer.ShowFindModePage(); });
            mailFind_loginBtn.onClick.AddListener(() => { loginReducer.ShowLoginPage(); });
            // Requests a password-reset mail. The body holds the address and the same
            // "HASH"-prefixed Md5Sum. On success the address is copied onto the finish page before
            // the reducer switches to it.
            mailFind_nextBtn.onClick.AddListener(() =>
            {
                if (mailFind_mail.text.Trim() == string.Empty)
                {
                    loginReducer.IssueError(I18N.manager.GetText("InputMail"));
                    return;
                }

                //POST /api/v1/reset/mail/passwd {"email":"xxx@gmail.com", hash: ""}
                StringBuilder query = new StringBuilder();
                JsonWriter w = new JsonWriter(query);
                w.WriteObjectStart();
                w.WritePropertyName("email");
                w.Write(mailFind_mail.text.Trim());
                w.WritePropertyName("hash");
                w.Write(NetworkController.manager.Md5Sum("HASH" + mailFind_mail.text.Trim() + "<hash-salt>"));
                w.WriteObjectEnd();
                byte[] bytes = Encoding.UTF8.GetBytes(query.ToString());
                StartCoroutine(SmartHTTP.POST(NetworkController.manager.HttpReqUrl + "/api/v1/reset/mail/passwd", string.Empty, bytes, data =>
                {
                    mailFindFin_mail.text = mailFind_mail.text;
                    loginReducer.showMailFindSuccess();
                }, code =>
                {
                    Debug.Log(code);
                    // A 403 reports RequestMore, a 404 reports NoAccount, and any other failure
                    // reports CompleteInfo.
                    if (code == 403)
                    {
                        loginReducer.IssueError(I18N.manager.GetText("RequestMore"));
                    }
                    else if (code == 404)
                    {
                        loginReducer.IssueError(I18N.manager.GetText("NoAccount"));
                    }
                    else
                    {
                        loginReducer.IssueError(I18N.manager.GetText("CompleteInfo"));
                    }
                }, null));
            });

            //@ ------------------------------------------------------------------------
            // GET PASSWORD BY PHONE
            mobileFind1_backBtn.onClick.AddListener(() => { loginReducer.ShowFindModePage(); });
            // Checks run in this order: phone present, phone exactly 11 characters, code present,
            // both password fields equal, length at least 6. The code is verified first, and only
            // on success is the reset request sent.
            mobileFind1_nextBtn.onClick.AddListener(() =>
            {
                string inputPhone = mobileFind1_mobile.text.Trim();
                if (inputPhone == string.Empty)
                {
                    loginReducer.IssueError(I18N.manager.GetText("InputPhone"));
                    return;
                }

                if (inputPhone.Length != 11)
                {
                    loginReducer.IssueError(I18N.manager.GetText("InputValidPhone"));
                    return;
                }

                if (mobileFind1_code.text.Trim() == string.Empty)
                {
                    loginReducer.IssueError(I18N.manager.GetText("InputIDCode"));
                    return;
                }

                if (mobileFind1_password.text.Trim() != mobileFind1_passwordConfirm.text.Trim())
                {
                    loginReducer.IssueError(I18N.manager.GetText("UnEqualPassword"));
                    return;
                }

                if (mobileFind1_password.text.Trim().Length < 6)
                {
                    loginReducer.IssueError(I18N.manager.GetText("PwdInvalid"));
                    return;
                }

                //POST /api/v1/reset/passwd
                string password = mobileFind1_password.text.Trim();
                StringBuilder sb = new StringBuilder();
                JsonWriter w = new JsonWriter(sb);
                w.WriteObjectStart();
                w.WritePropertyName("tac");
                w.Write("+86");
                w.WritePropertyName("mobile");
                w.Write(inputPhone);
                w.WritePropertyName("code");
                w.Write(mobileFind1_code.text.Trim());
                w.WriteObjectEnd();
                byte[] bytes = Encoding.UTF8.GetBytes(sb.ToString());
                // A SmartHTTP value is passed to StartCoroutine, so it is itself the IEnumerator
                // that runs the request. It is built first and started afterwards, which has the
                // same effect as the inline form used elsewhere.
                SmartHTTP http = SmartHTTP.POST(NetworkController.manager.HttpReqUrl + "/api/v1/mobile/code/verify", string.Empty, bytes, d =>
                {
                    // The outer sb, w and bytes locals are reused for the second body. The passwd
                    // field carries Md5Sum of the new password rather than its plain text.
                    sb = new StringBuilder();
                    w = new JsonWriter(sb);
                    w.WriteObjectStart();
                    w.WritePropertyName("tac");
                    w.Write("+86");
                    w.WritePropertyName("mobile");
                    w.Write(inputPhone);
                    w.WritePropertyName("code");
                    w.Write(mobileFind1_code.text.Trim());
                    w.WritePropertyName("passwd");
                    w.Write(NetworkController.manager.Md5Sum(password));
                    w.WriteObjectEnd();
                    bytes = Encoding.UTF8.GetBytes(sb.ToString());
                    StartCoroutine(SmartHTTP.POST(
                        NetworkController.manager.HttpReqUrl + "/api/v1/reset/passwd", string.Empty, bytes,
                        data =>
                        {
                            loginReducer.PhoneResetPasswordSuccessful();
                        }, code =>
                        {
                            if (code == 403)
                            {
                                loginReducer.IssueError(I18N.manager.GetText("RequestMore"));
                            }
                            else if (code == 404)
                            {
                                loginReducer.IssueError(I18N.manager.GetText("NoAccount"));
                            }
                            else
                            {
                                loginReducer.IssueError(I18N.manager.GetText("CompleteInfo"));
                            }
                        }, null));
                }, code =>
                {
                    if (code == 403)
                    {
                        loginReducer.IssueError(I18N.manager.GetText("IDCodeError"));
                    }
                    else
                    {
                        loginReducer.IssueError(I18N.manager.GetText("CompleteInfo"));
                    }
                }, null);
                StartCoroutine(http);
            });
            mobileFind1_loginBtn.onClick.AddListener(() => { loginReducer.ShowLoginPage(); });
            // Same cooldown and hash recipe as the register code button, but posts to the reset
            // endpoint. A success leaves the timer running with no message, and a 404 here reports
            // NoAccount.
            mobileFind1_idCodeBtn.onClick.AddListener(() =>
            {
                string mobile = mobileFind1_mobile.text.Trim();
                if (mobile == string.Empty)
                {
                    loginReducer.IssueError(I18N.manager.GetText("InputPhone"));
                    return;
                }

                if (mobile.Length != 11)
                {
                    loginReducer.IssueError(I18N.manager.GetText("InputValidPhone"));
                    return;
                }

                if (id_send_timer > 0)
                {
                    return;
                }
                else
                {
                    id_send_timer = 60;
                    StringBuilder sb = new StringBuilder();
                    JsonWriter w = new JsonWriter(sb);
                    w.WriteObjectStart();
                    w.WritePropertyName("tac");
                    w.Write("+86");
                    w.WritePropertyName("mobile");
                    w.Write(mobile);
                    w.WritePropertyName("hash");
                    w.Write(NetworkController.manager.Md5Sum("HASH" + mobile + "<hash-salt>"));
                    w.WriteObjectEnd();
                    byte[] bytes = Encoding.UTF8.GetBytes(sb.ToString());
                    SmartHTTP http = SmartHTTP.POST(NetworkController.manager.HttpReqUrl + "/api/v1/mobile/code/reset", string.Empty, bytes, d =>
                    {
                    }, code =>
                    {
                        Debug.Log(code);
                        id_send_timer = 0;
                        if (code == 400)
                        {
                            loginReducer.IssueError(I18N.manager.GetText("PhoneNumError"));
                        }
                        else if (code == 409)
                        {
                            loginReducer.IssueError(I18N.manager.GetText("PhoneNumberRegistered"));
                        }
                        else if (code == 403)
                        {
                            loginReducer.IssueError(I18N.manager.GetText("PhoneNumberRequestTooManyTime"));
                        }
                        else if (code == 404)
                        {
                            loginReducer.IssueError(I18N.manager.GetText("NoAccount"));
                        }
                        else if (code != 200)
                        {
                            loginReducer.IssueError(I18N.manager.GetText("PhoneNumberIDCodeError"));
                        }
                    }, null);
                    StartCoroutine(http);
                }
            });

            mobileFindFin_finBtn.onClick.AddListener(() => { loginReducer.ShowLoginPage(); });
            // GET PASSWORD BY EMAIL FINSIH
            mailFindFin_loginBtn.onClick.AddListener(() => { loginReducer.ShowLoginPage(); });
            

            // SERVER PANEL
            server_closeBtn.onClick.AddListener(() => { loginReducer.ShowLoginPage(); });
            server_registerBtn.onClick.AddListener(() =>
            {
                if (I18N.manager.currentLang == "zh-cn")
                {
                    registerMode_MobileRegisterBtn.onClick.Invoke();
                }
                else
                {
                    loginReducer.ShowRegisterModePage();
                }
            });
            // One LngItem is created for each supported language, with its index passed to
            // SetContent. The item matching the saved envData.langIdx becomes selectItem, and
            // Update then applies that language because curLngIdx starts at -1.
            for (int idx = 0; idx < I18N.supportedLangOpt.Length; ++idx)
            {
                LngItem item = Instantiate(lngPrefab);
                item.SetContent(idx);
                item.transform.SetParent(selectLngTransform, false);
                if (idx == GameController.manager.envData.langIdx)
                {
                    selectItem = item;
                }
            }

            settingBackBtn.onClick.AddListener(() => { loginReducer.ChangePauseMenuStatus(false); });
            // Confirm and close both advance to the next queued announcement; neither button does
            // anything else.
            announcementConfirmBtn.onClick.AddListener(() =>
            {
                loginReducer.ShowNextAnnounce();
            });
            announcementCloesBtn.onClick.AddListener(() =>
            {
                loginReducer.ShowNextAnnounce();
            });
           
            StartCoroutine(ShowAnnounce());
        }

        /// <summary>
        /// Waits frame by frame until the announcement list has at least one entry, then asks for
        /// the first one. Later announcements appear only through the confirm and close buttons.
        /// </summary>
        IEnumerator ShowAnnounce()
        {
            yield return new UnityEngine.WaitUntil(() =>
            {
                return GameController.manager.csMsgMan.annos.Count > 0;
            });
            loginReducer.ShowNextAnnounce();
        }
        //@ ========================================================================
        //@ FUNCTION
        // BeforeLoginCheck asks for the server list once the resources are ready (this may run before Start);
        // onServerList runs when the list has come.
        public void SendServerRequest(bool skipPing, Func<bool> onServerList)
        {
            // start to request
            //   - LoginWindow is well enough
            loginReducer = GameStatusManager.Inst().GetReducer<LoginReducer>();
            // Marks the request as started in the status before the GET. On success the data is
            // stored, onServerList is called with its bool result ignored, and the servers are
            // pinged unless skipPing is set. On failure the reducer records the error, and Update
            // reacts to fetchingServerListFail by offering to quit.
            loginReducer.SendServerListRequest();


            StartCoroutine(SmartHTTP.GET(NetworkController.manager.HttpReqUrl + "/api/v1/endpoints", string.Empty, data =>
            {
                loginReducer.UpdateServerListRequest(data);
                if (onServerList != null) onServerList();
                if (!skipPing) pingAllIp();
            }, code =>
            {

                Debug.Log("code : " + code);
                loginReducer.RequestServerListError(); 

            }));
        }


        /// <summary>
        /// Receives the server node name and the measured round trip, or -1 when the ping did not
        /// finish.
        /// </summary>
        private delegate void PingIpCallback(
            string name, 
            float time
            );
        

        /// <summary>
        /// Collects one JSON object mapping each server node to its ping time and posts it to
        /// endpoints/log with the server token. total_count is taken from the list size at call
        /// time; each callback writes one property and decrements it, and the object is closed and
        /// posted when it reaches zero. With an empty server list the callback returns at once and
        /// nothing is posted.
        /// </summary>
        public void pingAllIp()
        {
            LoginStatus status        = loginReducer.GetCurrentStatus();
            int         total_count   = status.serverList.Count;
            StringBuilder sb = new StringBuilder();
            JsonWriter    w  = new JsonWriter(sb);
            w.WriteObjectStart();

            PingIpCallback __callback = (
                string name, 
                float  time
                ) => {

                if (total_count == 0)
                {
                    return;    
                }
                total_count--;

                w.WritePropertyName(name);
                w.Write(time);

                if (total_count == 0) {
                   
                    w.WriteObjectEnd();

                    // start to log data
                    byte[] bytes = System.Text.Encoding.UTF8.GetBytes(sb.ToString());
                    // Started on GameController.manager rather than on this component, with
                    // serverToken as the second argument, unlike the other requests in this
                    // component, which send an empty string.
                    GameController.manager.StartCoroutine(SmartHTTP.POST(NetworkController.manager.HttpReqUrl + "/api/v1/endpoints/log",
                        GameController.manager.serverToken, bytes, (d) =>
                    {
                    }, (code) =>
                    {
                        Debug.LogError(code);
                    }));

                }
            };

            // DNS resolution blocks, so the host lookups run on a worker thread. Unity's Ping and
            // coroutines have to start on the main thread, so each lookup hands its first address
            // back through the dispatcher. A host with no addresses is skipped, any exception is
            // logged, and the thread always exits in finally.
            UnityThreading.ActionThread pingThread = UnityThreadHelper.CreateThread((ActionThread thread) => 
            {
                try
                {
                    LoginStatus currentStatus = loginReducer.GetCurrentStatus();
                    for (int i = 0; i < currentStatus.serverList.Count; ++i)
                    {
                        System.Net.IPAddress[] address = System.Net.Dns.GetHostAddresses(currentStatus.serverList[i].domain);
                        if (address.Length <= 0)
                        {
                            continue;
                        }

                        string name = currentStatus.serverList[i].node;
                        UnityThreadHelper.Dispatcher.Dispatch(() =>
                        {
                            StartCoroutine(__ping_coroutine(address[0].ToString(), name, __callback));
                        });
                    }
                    
                }
                catch(Exception e)
                {
                    Debug.LogError(e);
                }
                finally
                {
                    if (thread != null)
                    {
                        thread.Exit();
                        thread = null;
                    }
                }

            });


        }
        
        /// <summary>
        /// Waits a fixed two seconds and then reads the result once. For a ping that finished in 35
        /// ms, both the reducer and the log get 35. An unfinished ping gives the reducer 99999,
        /// which places it in the slowest band, and gives the log -1.
        /// </summary>
        private IEnumerator __ping_coroutine(string ip, string name, PingIpCallback __callback)
        {
            Ping p = new Ping(ip);
            yield return new WaitForSeconds(2);
            float time = -1;
            if (p.isDone)
            {
                time = p.time;
                loginReducer.UpdateServerDelayStatus(name,time);
            }
            else
            {
                loginReducer.UpdateServerDelayStatus(name, 99999.0f);
            }

            __callback(name, time);
            Debug.Log(name + " : " + p.time + "," + p.isDone + "," + ip);
        }

        /// <summary>
        /// Everything before the isDirty return runs every frame, whatever the status. For example,
        /// a timer at 59.7 shows "59s" on both code buttons and keeps them disabled; once it
        /// reaches zero or below it is pinned to 0 and the localized label comes back.
        /// </summary>
        private void Update()
        {
            if (id_send_timer > 0)
            {
                id_send_timer -= Time.deltaTime;
                mobileRegister_idCodeBtn.GetComponentInChildren<Text>(true).text = ((int) id_send_timer) + "s";
                mobileFind1_idCodeBtn.GetComponentInChildren<Text>(true).text = ((int) id_send_timer) + "s";

                mobileRegister_idCodeBtn.interactable = false;
                mobileFind1_idCodeBtn.interactable = false;
            }
            else
            {
                mobileRegister_idCodeBtn.GetComponentInChildren<Text>(true).text = I18N.manager.GetText("SendIDCode");
                mobileFind1_idCodeBtn.GetComponentInChildren<Text>(true).text = I18N.manager.GetText("SendIDCode");

                mobileRegister_idCodeBtn.interactable = true;
                mobileFind1_idCodeBtn.interactable = true;
                id_send_timer = 0;
            }

            // The register, language and settings buttons are revealed only after the resource
            // download UI has closed, and only once.
            if (isFirstEnter && GameController.manager.__res_download_ui.gameObject.activeSelf == false)
            {
                isFirstEnter = false;
                registerBtn.gameObject.SetActive(true);
                languageBtn.gameObject.SetActive(true);
                settingBtn.gameObject.SetActive(true);
            }

            // A language change waits until I18N reports loadSuccess. It then switches the
            // language, resets the training intensity, closes the panel, copies the chosen item's
            // flag and name onto the login button, and saves the index in envData.
            if (selectItem != null && (selectItem.curLng != curLngIdx && I18N.manager.loadSuccess))
            {
                curLngIdx = selectItem.curLng;
                I18N.manager.ChangeLang(I18N.supportedLangOpt[curLngIdx]);
                GameController.manager.trainingMan.ResetIntensity();
                loginReducer.ChangeLngPanelStatus(false);
                loginLngImg.sprite = selectItem.img.sprite;
                loginLngText.text = selectItem.text.text;
                GameController.manager.envData.langIdx = curLngIdx;
            }

            // The settings and language buttons exist only on the "Login" page; SetActiveFast is
            // called each frame for this.
            LoginStatus status = loginReducer.GetCurrentStatus();
            if(status.displayPage == "Login")
            {

                settingBtn.gameObject.SetActiveFast(true);
                languageBtn.gameObject.SetActiveFast(true);
            }
            else
            {
                settingBtn.gameObject.SetActiveFast(false);
                languageBtn.gameObject.SetActiveFast(false);
            }

            // The rest renders status into the widgets and runs only on dirty frames.
            if(isDirty == false)
            {
                return;
            }

            versionText.text = "v " + Application.version;

            // Shown only while the confirm alert is idle, so a dialog that is already open is not
            // replaced; confirming it quits the application.
            if (status.fetchingServerListFail == true && poped_network_fail == false) {
                // pop failed dialog and close the game
                if (GameController.manager.infoConfirmAlert.gameObject.activeSelf == false) {
                    poped_network_fail = true;
                    GameController.manager.infoConfirmAlert.ShowWithText(
                        I18N.manager.GetText("CannotConnectToNetwork"),
                        () => {

                            Application.Quit();
                        },
                        null);
                }
            }

            // The login button is enabled only when the server list has loaded and no request is
            // pending; pending wins because it is checked last.
            if (status.serverListDataOk) {
                loginBtn.SetInteractable(true);
            } else {
                loginBtn.SetInteractable(false);
            }
            if(status.requestPending) {
                loginBtn.SetInteractable(false);
            }

            if (status.isLogin) {
                // LoginReducer.LoginSuccessful has loaded the home scene
                return;
            }
            

            loginSetting.gameObject.SetActiveFast(status.popPauseMenu);

            // Exactly one page stays active when one pageName entry matches displayPage. The page
            // names tested elsewhere ("Login", "MobileReg1", "MobileReg2", "MailReg") must match
            // these entries.
            for (int idx = 0; idx < pages.Length; ++idx) {
                 
                if(pageName[idx] == status.displayPage) {
                    pages[idx].SetActiveFast(true);
                } else if(pageName[idx] != status.displayPage) {
                    pages[idx].SetActiveFast(false);
                }
            }

            // start reduce all state into display interface
            ___disable__input__processing = true;
            if(emailInputField.text != status.username) {
                emailInputField.text = status.username;
            }
            if(passwordInputField.text != status.password) {
                passwordInputField.text = status.password;
            }
            if(rememberPassword.isOn != status.rememberPassword) {
                rememberPassword.isOn = status.rememberPassword;
            }
            ___disable__input__processing = false;

            // One status flag drives both register forms. Each property is compared before it is
            // set, so ForceLabelUpdate runs only when the content type really changes.
            if (status.shouldShowPassword)
            {
                if (mobileRegister_toggleShowBtn.GetComponent<Image>().sprite != hidePwd)
                {
                    mobileRegister_toggleShowBtn.GetComponent<Image>().sprite = hidePwd;
                }
                if (moblieRegister_password.contentType != InputField.ContentType.Standard)
                {
                    moblieRegister_password.contentType = InputField.ContentType.Standard;
                    moblieRegister_password.ForceLabelUpdate();
                }
                if(mailReg_toggleShowBtn.GetComponent<Image>().sprite != hidePwd)
                {
                    mailReg_toggleShowBtn.GetComponent<Image>().sprite = hidePwd;
                }
                if(mailReg_password.contentType != InputField.ContentType.Standard)
                {
                    mailReg_password.contentType = InputField.ContentType.Standard;
                    mailReg_password.ForceLabelUpdate();
                }
            }
            else
            {
                if (mobileRegister_toggleShowBtn.GetComponent<Image>().sprite != showPwd)
                {
                    mobileRegister_toggleShowBtn.GetComponent<Image>().sprite = showPwd;
                }
                if (moblieRegister_password.contentType != InputField.ContentType.Password)
                {
                    moblieRegister_password.contentType = InputField.ContentType.Password;
                    moblieRegister_password.ForceLabelUpdate();
                }
                if (mailReg_toggleShowBtn.GetComponent<Image>().sprite != showPwd)
                {
                    mailReg_toggleShowBtn.GetComponent<Image>().sprite = showPwd;
                }
                if (mailReg_password.contentType != InputField.ContentType.Password)
                {
                    mailReg_password.contentType = InputField.ContentType.Password;
                    mailReg_password.ForceLabelUpdate();
                }
            }

            // Picks the state sprite from the delay bands: below DelayList[0] uses 0, from
            // DelayList[0] up to DelayList[1] uses 1, and DelayList[1] and above uses 2. A
            // disabled server uses 3. A negative delay on an enabled server matches no band and
            // keeps the previous sprite.
            if(status.selectedServer != null) {
                login_serverText.text = status.selectedServer.name;
                if (status.selectedServer.enable)
                {
                    if (status.selectedServer.delay >= 0 && status.selectedServer.delay < Util.DelayList[0])
                    {
                        login_serverState.sprite = stateSpArr[0];
                    }
                    else if (status.selectedServer.delay >= Util.DelayList[0] && status.selectedServer.delay < Util.DelayList[1])
                    {
                        login_serverState.sprite = stateSpArr[1];
                    }
                    else if (status.selectedServer.delay >= Util.DelayList[1])
                    {
                        login_serverState.sprite = stateSpArr[2];
                    }
                }
                else
                {
                    login_serverState.sprite = stateSpArr[3];
                }
            }
            // Rebuilt from lastLogServerName on each dirty pass, so the localized "recommand"
            // suffix is added once, and only if that name is still in the server list.
            server_lastServerNameText.text = status.lastLogServerName;
            for(int i = 0; i < status.serverList.Count; ++ i) {
                if(status.serverList[i].name == status.lastLogServerName)
                {
                    server_lastServerNameText.text += (" " + I18N.manager.GetText("recommand"));
                    break;
                }
            }

            accountPanel.gameObject.SetActiveFast(status.popAccountPanel);
            selectLngPanel.gameObject.SetActiveFast(status.popLngPanel);
            announcementPanel.gameObject.SetActiveFast(status.popAnnocement);
            // While the announcement is open, shortcuts go to its panel's own handler; otherwise
            // they come back to this component.
            if(status.popAnnocement)
            {
                ShortcutKeyCenter.center.currentInterface = announcementPanel.GetComponent<IShortcutHandler>();
            }
            else
            {
                ShortcutKeyCenter.center.currentInterface = this;
            }
            // The consumed flag makes each announcement render once, even though Update runs again
            // on later dirty frames. The image height keeps the aspect ratio: a 600-wide image box
            // for a 1200x800 picture gets 600 / 1200 * 800 = 400. The image stays hidden until the
            // download callback shows it.
            if(status.displayAnno != null && status.displayAnno.consumed==false)
            {
                announcementTitleText.text = status.displayAnno.title;

                bool isTextType = status.displayAnno.type == "text";
                announcementImageSc.gameObject.SetActiveFast(!isTextType);
                announcementTextSc.gameObject.SetActiveFast(isTextType);
                if (isTextType)
                {
                    announcementContentText.text = status.displayAnno.content;
                }
                else
                {
                    announcementImage.gameObject.SetActiveFast(false);
                    announcementImage.rectTransform.sizeDelta = new Vector2(announcementImage.rectTransform.sizeDelta.x, announcementImage.rectTransform.sizeDelta.x/ status.displayAnno.image_width*status.displayAnno.image_height);
                    announcementImage.GetComponent<ClickAnnoImage>().pic_link = status.displayAnno.pic_link;
                    StartCoroutine(Util.DownloadImage(status.displayAnno.image_url, announcementImage, delegate
                    {
                        announcementImage.gameObject.SetActiveFast(true);
                        announcementTextSc.content = announcementImage.rectTransform;
                    }));
                }
                status.displayAnno.consumed = true;
            }
            // account lists

            Transform lst =  accountPanel.GetChild(0).GetChild(0);
            int child = lst.childCount;
            AccountItem[] items = lst.GetComponentsInChildren<AccountItem>(true);
            for(int i = 0; i < status.accountList.Count; ++ i) {
                if (i < child) {
                    items[i].setAccountInfo(status.accountList[i]);
                    continue;
                }

                AccountItem nac = Instantiate(accountItemPrefab);
                nac.setAccountInfo(status.accountList[i]);
                nac.transform.SetParent(lst, false);
            }
            // garbage cleanning

            for (int i = child-1; i >= status.accountList.Count; -- i) {
                // Detaching first takes the row out of the list at once, because Destroy only
                // takes effect at the end of the frame.
                items[i].transform.SetParent(null);
                Destroy(items[i].gameObject);
            }
        }

        /// <summary>
        /// Whichever login component was enabled last becomes the shortcut target, and disabling it
        /// clears the target rather than restoring a previous one.
        /// </summary>
        void OnEnable()
        {
            ShortcutKeyCenter.center.currentInterface = this;
        }
        void OnDisable()
        {
            ShortcutKeyCenter.center.currentInterface = null;
        }

        public void EscKeyOnClick()
        {
            
        }

        /// <summary>
        /// Tab cycles focus inside the current page, e.g. on MailReg: email, password, nickname,
        /// height, weight, then back to email. When no field of the page has focus, the first one
        /// gets it. On the login page, moving from email to password also closes the account
        /// chooser.
        /// </summary>
        public void TabKeyOnClick()
        {
            if (loginReducer.GetCurrentStatus().displayPage == "Login")
            {
                if (emailInputField.isFocused == true)
                {
                    loginReducer.ChangeAccountChoosePanelStatus(false);
                    passwordInputField.ActivateInputField();
                }
                else
                {
                    emailInputField.ActivateInputField();
                }
            }
            else if (loginReducer.GetCurrentStatus().displayPage == "MobileReg1")
            {
                if (mobileRegister_mobile.isFocused == true)
                {
                    mobileRegister_code.ActivateInputField();
                }
                else if (mobileRegister_code.isFocused == true)
                {
                    moblieRegister_password.ActivateInputField();
                }
                else if (moblieRegister_password.isFocused == true)
                {
                    mobileRegister_mobile.ActivateInputField();
                }
                else
                {
                    mobileRegister_mobile.ActivateInputField();
                }
            }
            else if (loginReducer.GetCurrentStatus().displayPage == "MobileReg2")
            {
                if (mobileRegister2_nickname.isFocused == true)
                {
                    mobileRegister2_height.ActivateInputField();
                }
                else if (mobileRegister2_height.isFocused == true)
                {
                    mobileRegister2_weight.ActivateInputField();
                }
                else if (mobileRegister2_weight.isFocused == true)
                {
                    mobileRegister2_nickname.ActivateInputField();
                }
                else
                {
                    mobileRegister2_nickname.ActivateInputField();
                }
            }
            else if (loginReducer.GetCurrentStatus().displayPage == "MailReg")
            {
                if (mailReg_email.isFocused == true)
                {
                    mailReg_password.ActivateInputField();
                }
                else if (mailReg_password.isFocused == true)
                {
                    mailReg_nickname.ActivateInputField();
                }
                else if (mailReg_nickname.isFocused == true)
                {
                    mailReg_height.ActivateInputField();
                }
                else if (mailReg_height.isFocused == true)
                {
                    mailReg_weight.ActivateInputField();
                }
                else if (mailReg_weight.isFocused == true)
                {
                    mailReg_email.ActivateInputField();
                }
                else
                {
                    mailReg_email.ActivateInputField();
                }
            }
        }

        /// <summary>
        /// Enter only acts on the login page, and only while the button is interactable, so it
        /// follows the same pending and server-list rules as a click and runs the same listener.
        /// </summary>
        public void EnterKeyOnClick()
        {
            if (loginBtn.interactable == true && loginReducer.GetCurrentStatus().displayPage == "Login")
            {
                loginBtn.onClick.Invoke();
            }
        }

        public void ArrowKeyOnPress(KeyCode key)
        {
        
        }

        /// <summary>
        /// 方向上下左右
        /// </summary>
        /// <param name="key"></param>
        public void ArrowKeyOnRelease(KeyCode key)
        {
        
        }
    }
}
