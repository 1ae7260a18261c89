/*
 * Drives a settings/pause menu built from tab buttons paired by index with content panels, plus a
 * device-control sub-panel and buttons for saving, quitting, logging out, opening the local
 * activity folder and starting the tutorial. Start wires every listener once, and ShowInfo(i)
 * highlights button i and shows panel i, so btns and tabContent must match in length and order.
 * Escape, from either esc button or the shortcut key, first closes the innermost open layer (the
 * device alert, then the device panel) and only then leaves the menu. Before leaving, it asks
 * whether to save or restore whenever the environment config or personal setting reports changes.
 * Close picks the exit route from whichever scene component is present.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Utils;
using ReduxStyleStatus;
using Stats;
using ROSBridgeLib;
using System.IO;
using System;

public class TabPageCtrl : MonoBehaviour, IShortcutHandler
{
    /// <summary>
    /// deviceButton opens deviceControl and deviceBackButton closes it; both only toggle the
    /// panel's active state.
    /// </summary>
    public Button deviceButton;
    public Button deviceBackButton;
    public GameObject deviceControl;
    /// <summary>
    /// Escape dismisses this alert before anything else; escButton then reopens deviceControl,
    /// while deviceEscButton does not.
    /// </summary>
    public GameObject selectDeviceAlert;

    /// <summary>
    /// btns[i] selects tabContent[i]; the two arrays are indexed in parallel by ShowMenu, ShowInfo
    /// and the click listeners.
    /// </summary>
    public Button[] btns;
    public GameObject[] tabContent;

    public Button escButton;
    public Button deviceEscButton;
    public Button openFit;
    public Button saveConfigBtn;
    /// <summary>
    /// Shown for two seconds after a save; OnDisable hides it because Unity stops coroutines on
    /// deactivation, which would otherwise leave it visible.
    /// </summary>
    public GameObject saveFlag;
    public Button websiteBtn;
    public Button backLoginBtn;
    public Button quitButton;

	public Button tutorialBtn;

    public EnvironmentConfig enConfig;
    public PersonalSetting personalSetting;

    Color normalTextColor = Color.white;
    Color selectTextColor = Color.black;
    Color selectColor = Util.ColorFromString("#FFD843FF");
	/// <summary>
	/// Same colour string as selectColor except for a zero alpha, so an unselected tab's background
	/// is fully transparent.
	/// </summary>
	Color normalColor = Util.ColorFromString("#FFD84300");

    /// <summary>
    /// Kept so a second save stops the running timer and restarts the two-second display instead of
    /// letting an earlier coroutine hide the flag early.
    /// </summary>
    Coroutine saveFlagCoroutine;
    
    /// <summary>
    /// Activates the menu, blocks game input, hides name tags and resets to the first tab; it also
    /// re-shows the tab buttons because HideMenu deactivates them.
    /// </summary>
    public void ShowMenu()
    {
        gameObject.SetActiveFast(true);
        GameController.manager.disableInput = true;
        UIGroup.instance.nameTags.gameObject.SetActiveFast(false);

        foreach (var go in tabContent)
        {
            go.SetActiveFast(false);
        }
        foreach (var btn in btns)
        {
            btn.GetComponent<Image>().color = normalColor;
            btn.GetComponentInChildren<Text>().color = normalTextColor;
        }
        tabContent[0].SetActiveFast(true);
        btns[0].GetComponent<Image>().color = selectColor;
        btns[0].GetComponentInChildren<Text>().color = selectTextColor;

		foreach (var btn in btns)
        {
            btn.gameObject.SetActiveFast(true);
        }
    }

    /// <summary>
    /// With no UIGroup instance it returns without changing anything; otherwise it undoes ShowMenu,
    /// restoring input and name tags and hiding every panel and tab button.
    /// </summary>
    public void HideMenu()
    {
        if (UIGroup.instance == null)
        {
            return;
        }
        gameObject.SetActive(false);
        GameController.manager.disableInput = false;
        UIGroup.instance.nameTags.gameObject.SetActive(true);

        foreach (var go in tabContent)
        {
            go.SetActive(false);
        }
        foreach (var btn in btns)
        {
            btn.gameObject.SetActive(false);
        }
    }

    void OnDisable()
    {
        saveFlag.SetActive(false);
    }
	void Start()
    {

        for (int i = 0; i < btns.Length; i++)
        {
            // The lambda must capture a per-iteration copy; capturing i itself would make every
            // button call ShowInfo(btns.Length) and go out of range.
            int idx = i;
            btns[i].onClick.AddListener(() => {
                ShowInfo(idx);

            });
        }

        // Opens on tab 0 when a UIGroup exists and on tab 1 otherwise, so at least two tabs are
        // needed in the second case.
        if (UIGroup.instance != null)
        {
            ShowInfo(0);
        }
        else
        {
            ShowInfo(1);
        }

        //esc部分
        if (escButton != null)
        {
            escButton.onClick.AddListener(() => {
				if (selectDeviceAlert != null && selectDeviceAlert.activeSelf)
                {
                    selectDeviceAlert.SetActive(false);
                    deviceControl.SetActive(true);
                    return;

                }
				
				// Reached only when no alert is showing, so this closes the device panel without
				// leaving the menu.
				if (deviceControl != null && deviceControl.activeSelf)
                {
                    deviceControl.SetActive(false);
                    return;
                }
                //如果修改了对应的设置，会弹出提示顺者是否保存
                if (enConfig.changed||personalSetting.isChanged())
                {
                    GameController.manager.infoConfirmAlert.ShowWithText(
                        I18N.manager.GetText("ConfirmSaveConfig"),
                        delegate () { enConfig.saveConfig();personalSetting.saveConfig(); Close(); },
                        delegate () { enConfig.restoreConfig();personalSetting.restoreConfig(); Close(); }
                    );
                    return;
                }
                Close();

            });
        }
        if (deviceEscButton != null)
        {
            deviceEscButton.onClick.AddListener(() => {
                if (selectDeviceAlert != null && selectDeviceAlert.activeSelf)
                {
                    selectDeviceAlert.SetActive(false);
                    return;

                }

				if (deviceControl != null && deviceControl.activeSelf)
                {
                    deviceControl.SetActive(false);
                    return;
                }
                //如果修改了对应的设置，会弹出提示顺者是否保存
                if (enConfig.changed || personalSetting.isChanged())
                {
                    GameController.manager.infoConfirmAlert.ShowWithText(
                        I18N.manager.GetText("ConfirmSaveConfig"),
                        delegate () { enConfig.saveConfig(); personalSetting.saveConfig(); Close(); },
                        delegate () { enConfig.restoreConfig(); personalSetting.restoreConfig(); Close(); }
                    );
                    return;
                }
                Close();

            });
        }

        if (deviceButton != null)
        { 
            deviceButton.onClick.AddListener(deviceButtonOnClick);
        }
        if (deviceBackButton != null)
        {
            deviceBackButton.onClick.AddListener(deviceBackButtonOnClick);
        }
        if (openFit != null)
        {
            openFit.onClick.AddListener(() =>
            {
                try
                {
                    string documentsPath = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
                    string lanveviaPath = Path.Combine(documentsPath, "Lanvevia");
                    string path = Path.Combine(lanveviaPath, "Activities");
                    // Rides are kept per user under Documents/Lanvevia/Activities/<user id>; the
                    // folder is created first so the explorer always has something to open.
                    path = Path.Combine(path, GameController.manager.userInfo.id.ToString());

                    // The backslash form of the path is passed after "/root," so explorer opens
                    // with this folder as its root.
                    string dataPath = path.Replace("/", "\\");
                    if (!Directory.Exists(path))
                    {
                        Directory.CreateDirectory(path);
                    }
                    System.Diagnostics.Process.Start("explorer.exe", "/root," + dataPath);
                }
                catch (Exception ex)
                {
                    Debug.LogError("Open Fit error");
                    Debug.LogError(ex);
                }
            });
        }

        if (quitButton != null)
        {
            quitButton.onClick.AddListener(() =>
            {

                // ConfirmQuit runs before Application.Quit, and the cancel callback does nothing,
                // leaving the menu as it was.
                GameController.manager.infoConfirmAlert.ShowWithText(I18N.manager.GetText("ConfirmExit"), () =>
                {
                    GameController.manager.ConfirmQuit();
                    Application.Quit();
                }, () => { });
            });
        }
        // Unlike escape, this saves both settings immediately without any prompt and keeps the
        // menu open.
        saveConfigBtn.onClick.AddListener(() => {
                personalSetting.saveConfig();
                enConfig.saveConfig();
            if (saveFlagCoroutine != null)
            {
                StopCoroutine(saveFlagCoroutine);
            }
            saveFlagCoroutine = StartCoroutine(ShowSaveFlag());
        });
        if (backLoginBtn != null)
        {
            backLoginBtn.onClick.AddListener(() => {
                // Disconnects and logs out, then loads the scene one build index below the current
                // one. LoadScene finishes on the next frame, so the recorder removal, the
                // firstComeIn reset and the tutorial object's destruction still run in this frame.
                GameController.manager.infoConfirmAlert.ShowWithText(I18N.manager.GetText("ConfirmBackLogin"), () =>
                {
                    NetworkController.manager.DisConnect();
                    GameStatusManager.Inst().GetReducer<LoginReducer>().Logout();
                    UnityEngine.SceneManagement.SceneManager.LoadScene(UnityEngine.SceneManagement.SceneManager.GetActiveScene().buildIndex - 1);
                    GameController.manager.RemoveLanveviaRecorder();
                    GameController.manager.firstComeIn = true;
                    Destroy(TutorialControl.instance.gameObject);
                }, () => { });
            });
        }

        if (websiteBtn != null)
        {
            websiteBtn.onClick.AddListener(() => {
                Application.OpenURL("http://www.lanvevia.cn");
            });
        }

		if (tutorialBtn != null)
        {
            tutorialBtn.onClick.AddListener(() => {
				// Uses the same save-or-restore prompt as escape, and Close always runs before
				// StartTutorial in every branch.
				if (enConfig.changed||personalSetting.isChanged())
                {
                    GameController.manager.infoConfirmAlert.ShowWithText(
                        I18N.manager.GetText("ConfirmSaveConfig"),
                        delegate() 
                        { 
                            enConfig.saveConfig();personalSetting.saveConfig(); 
                            Close();
                            StartTutorial();
                        },
                        delegate () 
                        { 
                            enConfig.restoreConfig();personalSetting.restoreConfig(); 
                            Close();
                            StartTutorial();
                        }
                    );
                    return;
                }

                Close();
                StartTutorial();
            });
        }
    }
    /// <summary>
    /// Activates the tutorial singleton at its Enquire step, then asks GameController to free
    /// cadence, FEC, power, speed and heart-rate devices, each through its own thread from
    /// UnityThreadHelper.
    /// </summary>
    void StartTutorial()
    {
        TutorialControl.instance.gameObject.SetActive(true);
        TutorialControl.instance.ShowTutorialStep(TutorialID.Enquire);

        UnityThreading.ActionThread cadence_Status = UnityThreadHelper.CreateThread(() => {
            GameController.manager.FreeDevice(ProvideStatus.ProvideCadence);
        });
        UnityThreading.ActionThread fec_Status = UnityThreadHelper.CreateThread(() => {
            GameController.manager.FreeDevice(ProvideStatus.ProvideFEC);
        });
        UnityThreading.ActionThread power_Status = UnityThreadHelper.CreateThread(() => {
            GameController.manager.FreeDevice(ProvideStatus.ProvidePower);
        });
        UnityThreading.ActionThread spd_Status = UnityThreadHelper.CreateThread(() => {
            GameController.manager.FreeDevice(ProvideStatus.ProvideSpeed);
        });
        UnityThreading.ActionThread hr_Status = UnityThreadHelper.CreateThread(() => {
            GameController.manager.FreeDevice(ProvideStatus.ProvideHeart);
        });
    }

    IEnumerator ShowSaveFlag()
    {
        saveFlag.SetActive(true);

        yield return new WaitForSeconds(2.0f);

        saveFlag.SetActive(false);

    }


    public void deviceButtonOnClick()
    {
        deviceControl.gameObject.SetActive(true);
    }

    public void deviceBackButtonOnClick()
    {
        deviceControl.gameObject.SetActive(false);
    }

    /// <summary>
    /// Resets every tab to normal colours and hides all panels, then highlights tab i; i must be a
    /// valid index in both arrays. The save button's visibility is checked only after the switch,
    /// from whether either settings object is active.
    /// </summary>
    void ShowInfo(int i)
    {
        foreach (var go in tabContent)
        {
            go.SetActiveFast(false);
        }
        foreach (var btn in btns)
        {
            btn.GetComponent<Image>().color = normalColor;
			// Passing true also finds Text on inactive children, so labels are recoloured even
			// when hidden.
			btn.GetComponentInChildren<Text>(true).color = normalTextColor;
        }
        tabContent[i].SetActiveFast(true);
        btns[i].GetComponent<Image>().color = selectColor;
        btns[i].GetComponentInChildren<Text>(true).color = selectTextColor;


        saveConfigBtn.gameObject.SetActive(personalSetting.gameObject.activeSelf || enConfig.gameObject.activeSelf);
    }
	void Update()
    {

    }
    /// <summary>
    /// Checked in order: a login window resumes through LoginReducer, a home page returns through
    /// HomePageReducer, and only when neither exists is the menu hidden directly.
    /// </summary>
    public void Close()
    {
        if (GameObject.FindObjectOfType<SYVOVIO.LoginWindowComponent>() != null)
        {
            GameStatusManager.Inst().GetReducer<LoginReducer>().ChangePauseMenuStatus(false);
        } else if (GameObject.FindObjectOfType<HomePageControlComponent>() != null)
        {
            GameStatusManager.Inst().GetReducer<HomePageReducer>().ShowHomePage();
        } else
        {
            HideMenu();
        }

        //如果退出设置，则把确认问题也关闭，防止下次进来之后有弹窗出现。
        if (GameController.manager.infoConfirmAlert.gameObject.activeInHierarchy)
            GameController.manager.infoConfirmAlert.gameObject.SetActive(false);

    }

    /// <summary>
    /// Registers this menu as the current shortcut target each time it is enabled, so the Esc key
    /// reaches EscKeyOnClick.
    /// </summary>
    void OnEnable()
    {
        ShortcutKeyCenter.center.currentInterface = this;
    }


    #region IShortcutHandler implementation

    void IShortcutHandler.EscKeyOnClick()
    {
        // Forwards to escButton so the keyboard follows exactly the same layered close-and-save
        // path as the on-screen button.
        escButton.onClick.Invoke();
    }

    void IShortcutHandler.TabKeyOnClick()
    {
    }

    void IShortcutHandler.EnterKeyOnClick()
    {

    }

    void IShortcutHandler.ArrowKeyOnPress(KeyCode key)
    {
    }

    void IShortcutHandler.ArrowKeyOnRelease(KeyCode key)
    {
    }

    #endregion
}
