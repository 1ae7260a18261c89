/*
 * Drives a settings panel for resolution, window mode, graphics quality, language, a power display
 * switch and two volume sliders. It reads and writes the shared GameController.manager.envData and
 * applies choices to Screen, QualitySettings, I18N and the sound manager. On first activation
 * OnEnable fills the controls through InitConfig. Start then hooks the controls so each edit
 * highlights its row through handleClick and sets changed. Volume and language take effect live,
 * through the slider handlers and the polling in Update; saveConfig commits the controls when
 * changed is set, and restoreConfig rebuilds them from the screen and envData, undoing those
 * previews.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;
using Utils;

public class EnvironmentConfig : MonoBehaviour
{
    public Dropdown resolutionDrop;
    public SelectBox winBox;
    public SelectBox qualityBox;
    public Dropdown langDrop;

    /// <summary>
    /// Its index is stored in envData.powerIdx on save, and selection 1 turns on
    /// uiCtrl.show3secPower.
    /// </summary>
    public SelectBox powerSwitchBox; // 数据显示

    public SelectBox diffBox;

    public GameObject diffBoxContainer;

    private float time;

    private bool isInit = false;

    /// <summary>
    /// Set by the listeners hooked in Start and by the volume handlers when a value differs from
    /// the stored one; saveConfig only commits when it is true, and changeConfig clears it.
    /// </summary>
    public bool changed = false;

    public Button resBtn;
    public Button langBtn;

    /// <summary>
    /// Background of rows that are not highlighted; handleClick swaps selectColor and
    /// selectFontColor onto the one active row.
    /// </summary>
    private Color normalColor = Utils.Util.ColorFromString("#FFFFFF", 0.027f);
    private Color selectColor = Color.white;

    private Color normalFontColor = Color.white;
    private Color selectFontColor = Color.black;

    public Slider audioSlider;
    public Slider uiAudioSlider; // UI音量

    public Image[] bgs;
    public Text[] texts;

    /// <summary>
    /// handleClick highlights snaps[0], snaps[1] and snaps[2] for the window, quality and power
    /// boxes (indexes 1, 2 and 5); other indexes reset all of them.
    /// </summary>
    public HorizontalScrollSnap[] snaps;

    public string[] windowOpts;
    public string[] qualityOpts;
    public string[] powerOpts;

    public string[] diffOpts;

    /// <summary>
    /// Kept parallel to the resolution dropdown's options: option i is resos[i], which changeConfig
    /// uses to pick the size to apply.
    /// </summary>
    private List<Resolution> resos = new List<Resolution>(10);

    /// <summary>
    /// Language index last applied by Update; -1 until InitConfig sets it to the stored index,
    /// after which Update applies a language whenever the dropdown differs from it.
    /// </summary>
    private int temp_lang_idx = -1;

    public CameraQualityCtl cameraQuality;

    /// <summary>
    /// Pushes a newly set quality level to the current camera's and the active terrain's quality
    /// controllers. It does nothing when there is no BikeManager, and it overwrites the
    /// cameraQuality field with the current camera's controller on each call.
    /// </summary>
    void UpdateQualitySetting()
    {
        if (BikeManager.manager == null)
        {
            return;
        }

        cameraQuality = BikeManager.manager.__cameraSwitcher.currentCamera.GetComponent<CameraQualityCtl>();

        if (cameraQuality != null)
        {
            cameraQuality.UpdateQuality();
        }


        var terrainQ = Terrain.activeTerrain.transform.GetComponent<TerrainQualityCtrl>();
        if (terrainQ != null)
        {
            terrainQ.UpdateQuality();
        }
    }

    public UISceneGameCtrl uiCtrl;

    /// <summary>
    /// Index map from the listeners: 0 resolution, 1 window mode, 2 quality, 3 language, 5 power
    /// switch, 6 and 7 the two sliders. Every row is reset first so at most one stays highlighted;
    /// bgs and texts must hold at least six entries for index 5.
    /// </summary>
    private void handleClick(int index)
    {
        foreach (Image img in bgs)
        {
            img.color = normalColor;
        }

        foreach (Text t in texts)
        {
            t.color = normalFontColor;
        }

        // The sliders (6 and 7) have no row to highlight, so they only clear the others.
        if (index != 6 && index != 7)
        {
            bgs[index].color = selectColor;
            texts[index].color = selectFontColor;
        }
        switch (index)
        {
            case 1:
                {
                    for (int i = 0; i < snaps.Length; i++)
                    {
                        if (i == 0)
                        {
                            snaps[i].HighLight();
                        }
                        else
                        {
                            snaps[i].ResetNormal();
                        }
                    }
                }
                break;
            case 2:
                {
                    for (int i = 0; i < snaps.Length; i++)
                    {
                        if (i == 1)
                        {
                            snaps[i].HighLight();
                        }
                        else
                        {
                            snaps[i].ResetNormal();
                        }
                    }
                }
                break;
            case 5:
                {
                    for (int i = 0; i < snaps.Length; i++)
                    {
                        if (i == 2)
                        {
                            snaps[i].HighLight();
                        }
                        else
                        {
                            snaps[i].ResetNormal();
                        }
                    }
                }
                break;
            // Indexes 0, 3, 6 and 7 clear every snap highlight.
            default:
                {
                    for (int i = 0; i < snaps.Length; i++)
                    {
                        snaps[i].ResetNormal();
                    }
                }
                break;
        }
    }

    /// <summary>
    /// Unity runs the first OnEnable before Start, so the dropdown values set by InitConfig are in
    /// place before these listeners exist and do not set changed.
    /// </summary>
    void Start()
    {
        foreach (Image tmp in bgs)
        {
            tmp.enabled = true;

            tmp.color = normalColor;
        }

        // The button opens the dropdown list and highlights row 0; the choice itself only sets
        // changed.
        resBtn.onClick.AddListener(() =>
        {

            resolutionDrop.Show();
            this.handleClick(0);
        });

        resolutionDrop.onValueChanged.AddListener((int index) =>
        {
            changed = true;
        });

        // onOperation is assigned, not added to, so each box keeps only this handler.
        winBox.snap.onOperation = () =>
        {
            this.handleClick(1);
            changed = true;
        };

        qualityBox.snap.onOperation = () =>
        {
            this.handleClick(2);
            changed = true;
        };

        langBtn.onClick.AddListener(() =>
        {
            langDrop.Show();
            this.handleClick(3);
        });

        langDrop.onValueChanged.AddListener((int index) =>
        {
            changed = true;
        });

        powerSwitchBox.snap.onOperation = () =>
        {
            this.handleClick(5);
            changed = true;
        };
    }

    /// <summary>
    /// InitConfig runs only on the first enable; later enables keep the controls as saveConfig or
    /// restoreConfig left them.
    /// </summary>
    void OnEnable()
    {
        this.time = Time.realtimeSinceStartup;

        if (isInit)
        {
            return;
        }

        isInit = true;
        this.InitConfig();
    }

    /// <summary>
    /// Applies the game volume at once as a live preview and marks changed only when the value
    /// differs from the stored one. When restore moves the slider back to the stored value, this
    /// fires and reapplies the stored volume without setting changed.
    /// </summary>
    private void VolumeChange(float value)
    {
        if (value != GameController.manager.envData.audioVolume)
        {
            changed = true;
        }
        StaticSoundMan.manager.SetGameSound(value);
        handleClick(6);
    }

    private void VolumnChange2(float value)
    {
        if (value != GameController.manager.envData.uiAudioVolumn)
        {
            changed = true;
        }
        StaticSoundMan.manager.SetUiSound(value);
        handleClick(7);
    }

    /// <summary>
    /// Fills every control from the screen, QualitySettings and envData. The resolution strings and
    /// resos are built in the same order, so a dropdown index maps to a Resolution.
    /// </summary>
    void InitConfig()
    {
        EnvironmentConfigData envConf = GameController.manager.envData;

        //分辨率
        resos.Clear();

        Resolution[] all = Screen.resolutions;

        List<string> res_str_temp = new List<string>();


        int defaultIndex = -1;

        for (int i = 0; i < all.Length; i++)
        {
            Resolution resoItem = all[i];
            string curResStr = resoItem.width + "x" + resoItem.height;

            // Screen.resolutions can list one size several times, for example at different refresh
            // rates; only the first of each WxH string is kept, and only if it reaches
            // Util.minWidth and Util.minHeight.
            if (!res_str_temp.Contains(curResStr))
            {
                if (resoItem.width >= Util.minWidth && resoItem.height >= Util.minHeight)
                {
                    res_str_temp.Add(resoItem.width + "x" + resoItem.height);
                    resos.Add(resoItem);
                }
            }

            // On a match the default becomes the index of the last kept string at that moment.
            // Example: with 1280x720 and 1920x1080 kept and a 1920x1080 screen, the index is 1.
            if (resoItem.width == Screen.width && resoItem.height == Screen.height)
            {
                defaultIndex = res_str_temp.Count - 1;
            }
        }

        // When the current size was never matched, the last kept entry is preselected; with no
        // entry kept this stays -1.
        if (defaultIndex < 0)
        {
            defaultIndex = res_str_temp.Count - 1;
        }

        resolutionDrop.ClearOptions();
        resolutionDrop.AddOptions(res_str_temp);
        resolutionDrop.value = defaultIndex;


        // 窗口模式

        if (Screen.fullScreen)
        {
            // Option 1 stands for fullscreen and 0 for windowed, so windowOpts must list windowed
            // first; changeConfig reads the selection with the same meaning.
            winBox.ReInitI18N(windowOpts, 1);
        }
        else
        {
            winBox.ReInitI18N(windowOpts, 0);
        }

        // 画质
        qualityBox.ReInitI18N(qualityOpts, QualitySettings.GetQualityLevel());

        // 语言
        List<string> lang_temp = new List<string>(10);
        // Options follow I18N.supportedLangOpt order, so a dropdown index is an index into that
        // array and into envData.langIdx.
        for (int i = 0; i < I18N.supportedLangOpt.Length; i++)
        {
            lang_temp.Add(I18N.manager.GetTransName(I18N.supportedLangOpt[i]));
        }
        langDrop.ClearOptions();
        langDrop.AddOptions(lang_temp);
        langDrop.value = envConf.langIdx;
        // Matching the dropdown keeps Update from treating this fill as a new choice.
        temp_lang_idx = envConf.langIdx;

        // 动力显示
        powerSwitchBox.ReInitI18N(powerOpts, envConf.powerIdx);

        // 声音大小
        audioSlider.onValueChanged.AddListener(VolumeChange);
        // Setting the value after the listener is added routes it through VolumeChange, applying
        // the stored volume.
        audioSlider.value = envConf.audioVolume;

        // UI声音大小 
        uiAudioSlider.onValueChanged.AddListener(VolumnChange2);
        uiAudioSlider.value = envConf.uiAudioVolumn;
    }

    /// <summary>
    /// With no edits this takes the restore path, which rebuilds the controls from the current
    /// state instead of writing anything.
    /// </summary>
    public void saveConfig()
    {
        changeConfig(this.changed);
    }

    public void restoreConfig()
    {
        changeConfig(false);
    }

    /// <summary>
    /// Does nothing before InitConfig has run. With saveNew it applies the controls to the screen,
    /// quality, language and envData; otherwise it rebuilds the controls from the screen and
    /// envData and reverts the previewed language and volume.
    /// </summary>
    private void changeConfig(bool saveNew)
    {
        if (!isInit)
        {
            return;
        }
        this.changed = false;
        //保存配置
        if (saveNew)
        {
            var envConf = GameController.manager.envData;

            int resoOption = resolutionDrop.value;
            // resos shares the dropdown's indexes.
            Resolution newReso = resos[resoOption];
            // The resolution is set together with the selected window mode.
            bool newFullScreen;

            if (winBox.GetSelected() == 1)
            {
                newFullScreen = true;
            }
            else
            {
                newFullScreen = false;
            }

            // Applies the chosen size and mode on every save, even when they equal the current
            // ones.
            Screen.SetResolution(newReso.width, newReso.height, newFullScreen);

            // Quality is only set, and the camera and terrain refreshed, when the selection
            // differs from the active level.
            if (QualitySettings.GetQualityLevel() != qualityBox.GetSelected())
            {
                QualitySettings.SetQualityLevel(qualityBox.GetSelected());
                UpdateQualitySetting();
            }

            // Update has usually applied this language already as a preview. Here it is stored,
            // with an out-of-range index falling back to 0, and applied again.
            if (envConf.langIdx != langDrop.value)
            {
                envConf.langIdx = langDrop.value;
                int supLen = I18N.supportedLangOpt.Length;
                if (envConf.langIdx >= supLen || envConf.langIdx < 0)
                {
                    envConf.langIdx = 0;
                }
                I18N.manager.ChangeLang(I18N.supportedLangOpt[envConf.langIdx]);
            }

            if (envConf.powerIdx != powerSwitchBox.GetSelected())
            {
                envConf.powerIdx = powerSwitchBox.GetSelected();
                if (uiCtrl != null)
                {
                    // uiCtrl is optional.
                    uiCtrl.show3secPower = envConf.powerIdx == 1;
                }
            }

            // The slider handlers already applied the volumes live, so only the stored values
            // change here.
            envConf.audioVolume = audioSlider.value;

            envConf.uiAudioVolumn = uiAudioSlider.value;
        }
        else
        {


            // Same fill as InitConfig, except that the boxes keep their option lists and only
            // change their selection.
            var envConf = GameController.manager.envData;

            //分辨率
            resos.Clear();

            Resolution[] all = Screen.resolutions;

            List<string> res_str_temp = new List<string>();


            int defaultIndex = -1;

            for (int i = 0; i < all.Length; i++)
            {
                Resolution resoItem = all[i];

                string curResStr = resoItem.width + "x" + resoItem.height;

                if (!res_str_temp.Contains(curResStr))
                {

                    if (resoItem.width >= Util.minWidth && resoItem.height >= Util.minHeight)
                    {
                        res_str_temp.Add(resoItem.width + "x" + resoItem.height);
                        resos.Add(resoItem);
                    }

                }

                if (resoItem.width == Screen.width && resoItem.height == Screen.height)
                {
                    defaultIndex = res_str_temp.Count - 1;
                }
            }

            if (defaultIndex < 0)
            {
                defaultIndex = res_str_temp.Count - 1;
            }

            resolutionDrop.ClearOptions();
            resolutionDrop.AddOptions(res_str_temp);
            resolutionDrop.value = defaultIndex;


            // 窗口模式

            if (Screen.fullScreen)
            {
                winBox.SetSelected(1);
            }
            else
            {
                winBox.SetSelected(0);
            }

            // 画质
            qualityBox.SetSelected(QualitySettings.GetQualityLevel());

            // 语言
            List<string> lang_temp = new List<string>(10);
            for (int i = 0; i < I18N.supportedLangOpt.Length; i++)
            {
                lang_temp.Add(I18N.manager.GetTransName(I18N.supportedLangOpt[i]));
            }
            langDrop.ClearOptions();
            langDrop.AddOptions(lang_temp);
            langDrop.value = envConf.langIdx;
            temp_lang_idx = envConf.langIdx;


            int supLen = I18N.supportedLangOpt.Length;

            // Reverts the language to the stored index, clamped to 0 when out of range, which
            // undoes any preview from Update; training intensity is reset as after any language
            // change.
            if (temp_lang_idx >= supLen || temp_lang_idx < 0)
            {
                temp_lang_idx = 0;
            }

            I18N.manager.ChangeLang(I18N.supportedLangOpt[temp_lang_idx]);
            GameController.manager.trainingMan.ResetIntensity();

            // 动力显示
            powerSwitchBox.SetSelected(envConf.powerIdx);

            // 声音大小
            audioSlider.onValueChanged.AddListener(VolumeChange);
            // Moving the sliders back to the stored values fires the volume handlers, which
            // reapply the stored sound.
            audioSlider.value = envConf.audioVolume;

            // UI声音大小
            uiAudioSlider.onValueChanged.AddListener(VolumnChange2);
            uiAudioSlider.value = envConf.uiAudioVolumn;
        }

        // Setting the dropdown values above fires their listeners, which set changed; clearing it
        // again leaves the panel unmodified after a restore.
        this.changed = false;
    }

    void OnDisable()
    {
    }

    /// <summary>
    /// Polls the language dropdown every frame and applies a new choice at once as a preview,
    /// clamping an out-of-range index to 0; for example, value 5 with three languages applies
    /// language 0.
    /// </summary>
    void Update()
    {
        if (temp_lang_idx != langDrop.value)
        {
            temp_lang_idx = langDrop.value;
            int supLen = I18N.supportedLangOpt.Length;

            if (temp_lang_idx >= supLen || temp_lang_idx < 0)
            {
                temp_lang_idx = 0;
            }
            I18N.manager.ChangeLang(I18N.supportedLangOpt[temp_lang_idx]);
            GameController.manager.trainingMan.ResetIntensity();
        }
    }
}
