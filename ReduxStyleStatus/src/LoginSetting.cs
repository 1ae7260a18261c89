/*
 * Drives a settings screen with tabbed panels for resolution, window mode, quality, language,
 * power display, difficulty and two volume sliders. OnEnable builds or marks the option items
 * once, from the screen, the quality settings and the shared EnvironmentConfigData. Clicks on
 * items go through onSelectItem, which keeps one active item per group. Update polls those flags
 * each frame into selectList and the curStateText labels, and applies a language change at once.
 * OnDisable applies the remaining choices to the screen, the quality level and the config. Volume
 * changes are written to the config and the sound manager as the sliders move.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using Utils;
public class LoginSetting:MonoBehaviour
{

	public Button[] btns;
	public Image[] btnBgs;
	public   Text[] btnTexts;
	public  CanvasGroup[] panels;
	public  Color  normalBgColor;
	public  Color selectBgColor;
	public  Color normalTextColor;
	public  Color selectTextColor;

	public string[] windowOpts;
	public string[] qualityOpts;
	public string[] powerOpts;
	public string[] diffOpts;

	public Slider audioSlider;
	public Slider uiAudioSlider;
	public Text audioValueText;
	public Text uiAudioValueText;


	List<Resolution> resos = new List<Resolution>(10);
	List<LoginSettingItem> resolutionList=new List<LoginSettingItem>();
	List<LoginSettingItem> languageList=new List<LoginSettingItem>();

	public LoginSettingItem itemPrefab;
	public Button websiteButton;
	public Button backButton;
	public Button quitButton;
	public Button backLoginButton;

	private bool  isInit;
	/// <summary>
	/// Selected index per option group, in the same slots as curStateText: 0 resolution, 1 window
	/// mode, 2 quality, 3 language, 4 power display, 6 difficulty.
	/// </summary>
	int[] selectList=new int[7];


	public Transform resolutionParent;
	public Transform  languageParent;
	public Text[] curStateText;

	public LoginSettingItem[] winModeArr;
	public LoginSettingItem[] qualityArr;
	public LoginSettingItem[] powerShowArr;
	public LoginSettingItem[] diffArr;

	public Image[] audioBgArr;

	CameraQualityCtl cameraQuality;

	/// <summary>
	/// Starts at -1, so the first Update always differs from selectList[3] and applies the selected
	/// language.
	/// </summary>
	private int temp_lang_idx=-1;
	void Start ()
	{
		for(int i=0;i<btns.Length;i++)
		{
			// Copies the loop variable so each listener gets its own tab index instead of the
			// final value of i.
			int temp=i;
			btns [i].onClick.AddListener (delegate {
				buttonOperation (temp);
			    }
			);
		}

		websiteButton.onClick.AddListener (delegate {
			Application.OpenURL("http://www.vendor.example");
		});

		if (backButton != null) {
			backButton.onClick.AddListener (delegate {
				ReduxStyleStatus.GameStatusManager.Inst().GetReducer<ReduxStyleStatus.HomePageReducer>().ShowHomePage();
			});
		}

		if (quitButton != null) {
			quitButton.onClick.AddListener (delegate {
                GameController.manager.infoConfirmAlert.ShowWithText(I18N.manager.GetText("ConfirmExit"), delegate
                {
                    Application.Quit();
                }, delegate { });
			});
		}

		if (backLoginButton != null) {
			backLoginButton.onClick.AddListener (delegate {

                GameController.manager.infoConfirmAlert.ShowWithText(I18N.manager.GetText("ConfirmBackLogin"), delegate
                {
                    NetworkController.manager.DisConnect();
					print("load!");
					ReduxStyleStatus.GameStatusManager.Inst().GetReducer<ReduxStyleStatus.LoginReducer>().Logout();
					// Loads the scene whose build index is one below the active scene's.
					UnityEngine.SceneManagement.SceneManager.LoadScene(UnityEngine.SceneManagement.SceneManager.GetActiveScene().buildIndex-1);
                }, delegate { });
			});
		}
	}
	/// <summary>
	/// Shows only panel t and gives its tab the selected colours; every other tab is reset to
	/// normal and its panel hidden through Util.SetCanvasGroupState.
	/// </summary>
	void buttonOperation(int t)
	{
		for (int i = 0; i < btns.Length; i++) {
			if (i == t) {
				(btnBgs[i]).color = selectBgColor;
				btnTexts [i].color = selectTextColor;
				Util.SetCanvasGroupState(true, panels [i]);
			} else {
				(btnBgs[i]).color = normalBgColor;
				btnTexts [i].color = normalTextColor;
				Util.SetCanvasGroupState(false, panels [i]);
			}
		}
	}
	void OnEnable()
	{
		// The items are built only on the first enable, so later openings keep the earlier item
		// objects and selections.
		if(isInit)
			return;
		isInit=true;

		EnvironmentConfigData config=GameController.manager.envData;

		resos.Clear();
		Resolution[] r = Screen.resolutions;
		resolutionList.Clear();

		List<string> _temp=new List<string>();
		int matchIdx=-1;
		for (int i=0;i<r.Length;i++) {
			Resolution rr = r[i];

			// Only modes from 800 to 1920 pixels wide inclusive are offered.
			if(rr.width<800 || rr.width>1920)
				continue;
			
			string content = rr.width + "x" + rr.height;
			// Modes with the same width and height, such as other refresh rates, are listed once,
			// and resos is filled in step with resolutionList so an item index also indexes resos
			// in OnDisable.
			if (!_temp.Contains (content)) {
				_temp.Add (content);
				LoginSettingItem item = Instantiate (itemPrefab);
			
				item.setContent (content);
				item.loginSetting = this;
				item.index = 0;
				item.transform.SetParent (resolutionParent, false);
				resolutionList.Add (item);
				resos.Add (rr);
				if (rr.width == Screen.width && rr.height == Screen.height) {
					matchIdx = (_temp.Count-1);
					item.setStatus (true);

					curStateText [0].text = content;

				} else {
					item.setStatus (false);
				}
			}
		}

		//不存在合适的匹配分辨率
		if (matchIdx < 0) {
			// With no mode matching the current screen size, the last listed mode is marked. At
			// least one mode must have passed the width filter, or this index is -1.
			matchIdx = (_temp.Count-1);
			resolutionList [matchIdx].setStatus (true);
			curStateText [0].text = resolutionList[matchIdx].Content;
		}

		if (Screen.fullScreen) {
			winModeArr [1].setStatus (true);
			winModeArr [0].setStatus (false);

			curStateText [1].text = I18N.manager.GetText ("Fullscreen");
		} else {

			winModeArr [1].setStatus (false);
			winModeArr [0].setStatus (true);
			curStateText [1].text = I18N.manager.GetText ("Window");
		}

		for (int i=0;i<qualityArr.Length;i++) {
			if (i == QualitySettings.GetQualityLevel ()) {
				qualityArr [i].setStatus (true);
				curStateText [2].text = I18N.manager.GetText (qualityOpts [i]);
			} else {
				qualityArr [i].setStatus (false);
			}
		}

		// Language items get index 3, so their clicks reach case 3 of onSelectItem. The item whose
		// position equals config.langIdx starts active.
		for (int i = 0; i < I18N.supportedLangOpt.Length; i++) {
			LoginSettingItem item = Instantiate (itemPrefab);
			item.setContent (I18N.manager.GetTransName(I18N.supportedLangOpt[i]));
			item.loginSetting = this;
			item.index = 3;
			item.transform.SetParent (languageParent, false);
			languageList.Add (item);

			if (i == config.langIdx) {
				item.setStatus (true);
				curStateText [3].text = item.Content;
			} else {
				item.setStatus (false);
			}
		}

		for (int i=0;i<powerShowArr.Length;i++) {
			if (i == config.powerIdx) {
				powerShowArr [i].setStatus (true);
				curStateText [4].text = I18N.manager.GetText (powerOpts [i]);
			} else {
				powerShowArr [i].setStatus (false);
			}
		}

		for (int i=0;i<diffArr.Length;i++) {
			if (i == config.currentLevel) {
				diffArr [i].setStatus (true);
				curStateText [6].text = I18N.manager.GetText (diffOpts [i]);
			} else {
				diffArr [i].setStatus (false);
			}
		}


		//audio setting
		audioBgArr [0].enabled = true;
		curStateText [5].text = I18N.manager.GetText("ENVVolumn");
		// The listener is added before the value is set, so assigning a different value runs
		// VolumeChange and updates the label and sound.
		audioSlider.onValueChanged.AddListener (VolumeChange);
		audioSlider.value = config.audioVolume;

		uiAudioSlider.onValueChanged.AddListener (VolumnChange2);
		uiAudioSlider.value = config.uiAudioVolumn;
	}

	void VolumeChange(float value)
	{		
		EnvironmentConfigData config=GameController.manager.envData;
		config.audioVolume=value;

		StaticSoundMan.manager.SetGameSound(value);
		audioBgArr [0].enabled = true;
		audioBgArr [1].enabled = false;
		curStateText [5].text = I18N.manager.GetText("ENVVolumn");
		// The percentage is relative to maxValue: a value of 0.5 with maxValue 1 shows "50%".
		audioValueText.text = (audioSlider.value*100/audioSlider.maxValue).ToString ("0") + "%";
	}
	void VolumnChange2(float value)
	{		
		EnvironmentConfigData config=GameController.manager.envData;
		config.uiAudioVolumn=value;

		StaticSoundMan.manager.SetUiSound(value);
		audioBgArr [0].enabled = false;
		audioBgArr [1].enabled = true;
		curStateText [5].text = I18N.manager.GetText("SFXVolumn");
		// The percentage is computed from the sound manager's reading, not from the slider value.
		uiAudioValueText.text = ((StaticSoundMan.manager.GetUiSound () + 80) * 100 / 88).ToString ("0") + "%";
	}
		
	/// <summary>
	/// Each group is scanned for its first active item, which sets the shown label and the stored
	/// index. A group with no active item keeps its previous index.
	/// </summary>
	void Update()
	{
		for (int i = 0; i < resolutionList.Count; i++) {
			if (resolutionList [i].isActive) {
				curStateText [0].text = resolutionList[i].Content;
				selectList [0] = i;
				break;
			}
		}

		for (int i = 0; i < winModeArr.Length; i++) {
			if (winModeArr [i].isActive) {
				curStateText [1].text = winModeArr [i].Content;
				selectList [1] = i;
				break;
			}
		}

		for (int i = 0; i < qualityArr.Length; i++) {
			if (qualityArr [i].isActive) {
				curStateText [2].text = I18N.manager.GetText(qualityOpts [i]);
				selectList [2] = i;
				break;
			}
		}

		for (int i = 0; i < languageList.Count; i++) {
			if (languageList [i].isActive) {
				curStateText [3].text = languageList[i].Content;
				selectList [3] = i;
				break;
			}
		}

		for (int i = 0; i < powerShowArr.Length; i++) {
			if (powerShowArr [i].isActive) {
				curStateText [4].text = I18N.manager.GetText(powerOpts [i]);
				selectList [4] = i;
				break;
			}
		}

		for (int i = 0; i < diffArr.Length; i++) {
			if (diffArr [i].isActive) {
				curStateText [6].text =I18N.manager.GetText(diffOpts [i]);
				selectList [6] = i;
				break;
			}
		}
			
		if (temp_lang_idx != selectList [3]) {

			temp_lang_idx = selectList [3];

			int lng=I18N.supportedLangOpt.Length;
			// An index outside the supported languages falls back to the first language.
			if (temp_lang_idx >= lng || temp_lang_idx<0)
				temp_lang_idx = 0;
			I18N.manager.ChangeLang (I18N.supportedLangOpt[temp_lang_idx]);
		}

		// Escape returns to the home page in the same way as the back button.
		if (Input.GetKeyDown (KeyCode.Escape)) {
			ReduxStyleStatus.GameStatusManager.Inst().GetReducer<ReduxStyleStatus.HomePageReducer>().ShowHomePage();
		}
	}

	/// <summary>
	/// The index selects the option group. Within it only the clicked item becomes active, and the
	/// others are cleared. Other index values do nothing.
	/// </summary>
	public void onSelectItem(LoginSettingItem item,int index)
	{
		switch (index) {
		case 0:
			for (int i = 0; i < resolutionList.Count; i++) {
				resolutionList [i].setStatus (resolutionList [i] == item);
			}
			break;
		case 1:
			for (int i = 0; i < winModeArr.Length; i++) {
				winModeArr [i].setStatus (winModeArr [i] == item);
			}

			break;
		case 2:
			for (int i = 0; i < qualityArr.Length; i++) {
				qualityArr [i].setStatus (qualityArr [i] == item);
			}
			break;
		case 3:
			for (int i = 0; i < languageList.Count; i++) {
				languageList [i].setStatus (languageList [i] == item);
			}
			break;

		case 4:
			for (int i = 0; i < powerShowArr.Length; i++) {
				powerShowArr [i].setStatus (powerShowArr [i] == item);
			}
			break;
		case 6:
			for (int i = 0; i < diffArr.Length; i++) {
				diffArr [i].setStatus (diffArr [i] == item);
			}
			break;
		}
	}


	/// <summary>
	/// Choices are applied when the screen closes. Resolution is set together with the chosen
	/// window or fullscreen mode.
	/// </summary>
	void OnDisable()
	{
		EnvironmentConfigData config=GameController.manager.envData;
		// selectList[1] == 1 means fullscreen, matching OnEnable, which marks winModeArr[1] for
		// fullscreen.
		Resolution rr = resos[selectList [0]];
		Screen.SetResolution(rr.width, rr.height, selectList [1] == 1);

		// The quality level is set only when it changed. Camera and terrain are updated only while
		// BikeManager.manager exists.
		if (QualitySettings.GetQualityLevel () != selectList [2]) {
			QualitySettings.SetQualityLevel (selectList [2]);
			if (BikeManager.manager != null) {
				UpdateQualitySetting ();	
			} 
		}

		// Update has already switched the language, and this stores the choice in the config with
		// the same range fallback.
		if (config.langIdx != selectList [3]) {
			config.langIdx = selectList [3];					
			int lng=I18N.supportedLangOpt.Length;
			if (config.langIdx >= lng || config.langIdx<0)
				config.langIdx = 0;
			I18N.manager.ChangeLang (I18N.supportedLangOpt[config.langIdx]);
		}

		if (config.powerIdx != selectList [4]) {
			config.powerIdx = selectList[4];
		}

		if (config.currentLevel != selectList [6]) {
			config.currentLevel = selectList [6];

			// A changed difficulty is passed to BikeManager only if one is present, and it is
			// stored in the config in either case.
			if (BikeManager.manager != null) {
				BikeManager.manager.UpdateDiffculty(config.currentLevel);
			}
		}
	}

	void UpdateQualitySetting()
	{
		// Asks the current camera and the active terrain to reapply quality. Each is skipped if it
		// lacks the quality component.
		cameraQuality = BikeManager.manager.__cameraSwitcher.currentCamera.GetComponent<CameraQualityCtl> ();

		if (cameraQuality != null) {
			cameraQuality.UpdateQuality ();
		}

		TerrainQualityCtrl terrainQuality = Terrain.activeTerrain.transform.GetComponent<TerrainQualityCtrl> ();

		if(terrainQuality != null)
			terrainQuality.UpdateQuality ();
	}
}
