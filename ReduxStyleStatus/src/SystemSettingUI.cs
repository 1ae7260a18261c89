using System.Collections;
using System.Collections.Generic;
using System.IO;

using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;

#if !UNITY_WEBGL
using UniRx;
#endif

using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using System;


using ReduxStyleStatus;
using Utils;
using Utils.Models;

public class SystemSettingUI : MonoBehaviour
{
    [Header("Show in game")]
    public Button closeBtn;
    public Button saveBtn;

    [Header("Show in index")]
    public Button backToLoginBtn;
    public Button exitBtn;

    [Header("Common")]
    public Button websiteBtn;
    public Dropdown resolvingDropDown;
    public Dropdown languageDropDown;
    public ChoiceGroup showModeGroup;
    public ChoiceGroup frameQualityGroup;
    public ChoiceGroup powerShowTypeGroup;

    public Slider volumeSlider;
    public Text volumeText;

    public Slider voiceSlider;
    public Text voiceText;

	//account binding related UI element
	public GameObject giantBindTag;
    public Button giantBindBtn;

    SystemSettingInfo tempInfo;
    // Use this for initialization
    IEnumerator Start()
    {

        int count = 0;
        foreach (var option in languageDropDown.options)
        {
            if (count == 0) option.text = I18N.manager.GetTransName("zh-cn");
            else if (count == 1) option.text = I18N.manager.GetTransName("zh-tw");
            else if (count == 2) option.text = I18N.manager.GetTransName("en");
            count++;
        }

        yield return new WaitForEndOfFrame();

        tempInfo = GameController.manager.settingInfo.Clone();

        resolvingDropDown.onValueChanged.AddListener((idx) =>
        {
            string[] split = GameController.manager.resolvings[idx].Split('x');
            int width = 0, height = 0;
            bool widthValid = Int32.TryParse(split[0], out width);
            bool heightValid = Int32.TryParse(split[1], out height);

            if (widthValid && heightValid)
            {
                tempInfo.screenWidth = width;
                tempInfo.screenHeight = height;
                tempInfo.screenSizeIdx = idx;
            }
        });

        languageDropDown.onValueChanged.AddListener((idx) =>
        {
            string lang = "zh-cn";
            switch (idx)
            {
                case 0:
                    lang = "zh-cn";
                    break;
                case 1:
                    lang = "zh-tw";
                    break;
                case 2:
                    lang = "en";
                    break;
            }
            tempInfo.language = lang;
        });

        showModeGroup.valueChanged = (idx) =>
        {
            tempInfo.screenFull = idx == 0;
        };
        frameQualityGroup.valueChanged = (idx) =>
        {
            tempInfo.graphQuality = idx;
        };

        QualityLimit();

        powerShowTypeGroup.valueChanged = (idx) =>
        {
            tempInfo.powerShow = idx == 0;
        };


        volumeSlider.onValueChanged.AddListener((value) =>
        {
            StaticSoundMan.manager.SetGameSound(value);
            volumeText.text = (value * 100.0f).ToString("0");
            tempInfo.volume = value;
        });


        voiceSlider.onValueChanged.AddListener(value =>
        {
            GameController.manager.voiceMan.SetSpeakerLevel((int)(value * 100));
            voiceText.text = (value * 100.0f).ToString("0");
            tempInfo.voiceVolume = value;
        });


        InitWithLocalSetting();

        websiteBtn.onClick.AddListener(() =>
        {
            Application.OpenURL("http://www.lanvevia.example");
        });

        if (GameController.manager.gamePosType != Util.GamePosType.Index)
        {
            closeBtn.onClick.AddListener(() =>
            {
                if (IsAnythingChanged)
                {
                    GameController.manager.infoConfirmAlert.ShowWithText(I18N.manager.GetText("BLS_252"), () =>
                      {
                          saveBtn.onClick.Invoke();
                          gameObject.SetActive(false);
                      }, () =>
                      {
                          InitWithLocalSetting();
                          gameObject.SetActive(false);
                      }, I18N.manager.GetText("Confirm"), I18N.manager.GetText("Cancel"), -1,false,"",true);
                }
                else
                {
                    gameObject.SetActive(false);
                }

                gameObject.SetActive(false);
            });

            saveBtn.onClick.AddListener(() =>
            {
                SaveSetting();

                GameController.manager.ShowWarningAlert(I18N.manager.GetText("SaveSuc"));
            });
        }
        else
        {
            backToLoginBtn.onClick.AddListener(() =>
            {
                NetworkController.manager.DisConnect(true);
                GameStatusManager.Inst().GetReducer<LoginReducer>().Logout();
                GameStatusManager.Inst().GetReducer<IndexReducer>().SetShowPage(PageType.Index);
                GameStatusManager.Inst().GetReducer<IndexReducer>().SetSettingStatus(false, false);

                SceneManager.LoadScene(0);
            });
            exitBtn.onClick.AddListener(() =>
            {
                Application.Quit();
            });
        }
		
        if(giantBindBtn != null){
            giantBindBtn.onClick.AddListener (() => {
                GameController.manager.subscribeMan.StartBindGiant();

            });
        }
		
		
    }

    void OnEnable()
    {
        var isBinded = GameController.manager.subscribeMan.GetGiantState();
        var haveUrl = GameController.manager.subscribeMan.giantBindingUrl != "";
        if(SceneManager.GetActiveScene().name == "Index")
        {
            giantBindBtn.gameObject.SetActiveFast(!isBinded & haveUrl);
            giantBindTag.gameObject.SetActiveFast(isBinded);
        }
    }

    void QualityLimit()
    {
        // 在游戏里面就需要根据情况去限定画质；
        if (BikeManager.manager != null)
        {
            if (GameController.manager.settingInfo.graphQuality == 0)
            {
                frameQualityGroup.DisableChoice(1, () => {
                    GameController.manager.infoConfirmAlert.ShowWithText(I18N.manager.GetText("BLS_954"));
                });
                frameQualityGroup.DisableChoice(2, () => {
                    GameController.manager.infoConfirmAlert.ShowWithText(I18N.manager.GetText("BLS_954"));
                });
                frameQualityGroup.DisableChoice(3, () => {
                    GameController.manager.infoConfirmAlert.ShowWithText(I18N.manager.GetText("BLS_954"));
                });

            }  else {
                frameQualityGroup.DisableChoice(0, () => {
                    GameController.manager.infoConfirmAlert.ShowWithText(I18N.manager.GetText("BLS_954"));
                });
            }
        }
    }

    void Update()
    {
        if (GameController.manager.gamePosType != Util.GamePosType.Index)
        {
            saveBtn.interactable = IsAnythingChanged;
        }
    }

    public bool IsAnythingChanged
    {
        get
        {
            if (tempInfo == null) return false;

            return !tempInfo.EqualTo(GameController.manager.settingInfo);
        }
    }

    public void SaveSetting()
    {
        if (tempInfo == null || GameController.manager.settingInfo.EqualTo(tempInfo))
        {
            return;
        }

        if (Screen.fullScreen != tempInfo.screenFull || Screen.currentResolution.width != tempInfo.screenWidth || Screen.currentResolution.height != tempInfo.screenHeight)
        {
            Debug.Log("SET RESOLUTION TO : " + tempInfo.screenWidth.ToString() + " " + tempInfo.screenHeight + " " + tempInfo.screenFull.ToString());
            Screen.SetResolution(tempInfo.screenWidth, tempInfo.screenHeight, tempInfo.screenFull);
        }

        GameController.manager.settingInfo = tempInfo.Clone();

        SystemSettingInfo.SaveSystemInfo(GameController.manager.settingInfo);

        I18N.manager.ChangeLang(tempInfo.language);

        InitWithLocalSetting();
    }

    public void InitWithLocalSetting()
    {
        switch (I18N.manager.currentLang)
        {
            case "zh-cn":
                languageDropDown.value = 0;
                break;
            case "zh-tw":
                languageDropDown.value = 1;
                break;
            case "en":
                languageDropDown.value = 2;
                break;
        }

        showModeGroup.InitChoiceNames();
        frameQualityGroup.InitChoiceNames();
        powerShowTypeGroup.InitChoiceNames();

        tempInfo = GameController.manager.settingInfo.Clone();

        showModeGroup.Idx = GameController.manager.settingInfo.screenFull ? 0 :1;
        frameQualityGroup.Idx = GameController.manager.settingInfo.graphQuality;
        powerShowTypeGroup.Idx = GameController.manager.settingInfo.powerShow ? 0 : 1;

        resolvingDropDown.ClearOptions();

        resolvingDropDown.AddOptions(GameController.manager.resolvings);
        resolvingDropDown.value = GameController.manager.settingInfo.screenSizeIdx;
        Debug.Log(GameController.manager.resolvings.Count + " - " + GameController.manager.settingInfo.screenSizeIdx);
        resolvingDropDown.captionText.text = GameController.manager.resolvings[GameController.manager.settingInfo.screenSizeIdx];
        volumeSlider.value = GameController.manager.settingInfo.volume;
        voiceSlider.value = GameController.manager.settingInfo.voiceVolume;
    }
}


[Serializable]
public class SystemSettingInfo: ISerializable
{
    public int screenWidth;
    public int screenHeight;
    public bool screenFull;
    public bool powerShow; //true mean show details ;false mean show only power value;
    public int graphQuality;
    public int screenSizeIdx;
    public float volume;
    public string language;
    public float voiceVolume;

    public SystemSettingInfo() { }

    SystemSettingInfo(SerializationInfo info, StreamingContext ctxt)
    {
        screenFull = (bool)info.GetValue("ScreenFull", typeof(bool));
        screenWidth = (int)info.GetValue("ScreenWidth", typeof(int));
        screenHeight = (int)info.GetValue("ScreenHeight",typeof(int));
        graphQuality = (int)info.GetValue("GraphQuality", typeof(int));
        powerShow = (bool)info.GetValue("PowerShow", typeof(bool));
        screenSizeIdx = (int)info.GetValue("SizeIdx", typeof(int));
        volume = (float)info.GetValue("volume", typeof(float));
        voiceVolume = (float)info.GetValue("voiceVolume", typeof(float));
        language = (string)info.GetValue("language", typeof(string));
    }
    public void GetObjectData(SerializationInfo info, StreamingContext ctxt)
    {
        info.AddValue("ScreenFull",screenFull);
        info.AddValue("ScreenWidth",screenWidth);
        info.AddValue("ScreenHeight",screenHeight);
        info.AddValue("GraphQuality", graphQuality);
        info.AddValue("PowerShow", powerShow);
        info.AddValue("SizeIdx", screenSizeIdx);
        info.AddValue("volume", volume);
        info.AddValue("voiceVolume", voiceVolume);
        info.AddValue("language", language);
    }

    static string fileName = "settingPC.nb";
    public static void SaveSystemInfo( SystemSettingInfo ss)
    {
        Stream stream = File.Open( Path.Combine(Application.persistentDataPath, fileName), FileMode.Create);

        BinaryFormatter bin = new BinaryFormatter();
        bin.Serialize(stream, ss);
        stream.Close();
    }

    public static void DelFile()
    {
        File.Delete(Path.Combine(Application.persistentDataPath, fileName));
    }
    public static SystemSettingInfo ParseSystemInfo()
    {
        if (!File.Exists(Path.Combine(Application.persistentDataPath, fileName))) return null; // no saved settings yet
        Stream stream = File.Open(Path.Combine(Application.persistentDataPath, fileName), FileMode.Open);
        BinaryFormatter bin = new BinaryFormatter();
        bin.Binder = new SettingTypeBinder();

        SystemSettingInfo si = null;

        try
        {
            si = (SystemSettingInfo)bin.Deserialize(stream);
        }
        catch
        {

        }
        stream.Close();

        return si;
    }
    public SystemSettingInfo Clone()
    {
        return new SystemSettingInfo()
        {
            screenWidth = screenWidth,
            screenHeight = screenHeight,
            screenFull = screenFull,
            powerShow = powerShow,
            graphQuality = graphQuality,
            screenSizeIdx = screenSizeIdx,
            volume = volume,
            voiceVolume = voiceVolume,
            language = language,
        };
    }
    public bool EqualTo(SystemSettingInfo info)
    {
        return info.screenWidth == screenWidth &&
            info.screenHeight == screenHeight &&
            info.screenFull == screenFull &&
            info.powerShow == powerShow &&
            info.graphQuality == graphQuality &&
            info.screenSizeIdx == screenSizeIdx &&
            info.language == language &&
            Mathf.Approximately(info.voiceVolume , voiceVolume) &&
            Mathf.Approximately(info.volume , volume);
    }

    // only the settings type may be read back from the settings file
    sealed class SettingTypeBinder : SerializationBinder
    {
        public override Type BindToType(string assemblyName, string typeName)
        {
            if (typeName == typeof(SystemSettingInfo).FullName)
            {
                return typeof(SystemSettingInfo);
            }
            throw new SerializationException("Unexpected type in settings file: " + typeName);
        }
    }
}
