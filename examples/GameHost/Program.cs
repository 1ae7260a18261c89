// The game's start: does the Unity player's part and no more. It holds the build settings' scene table (each scene
// by the index and name the code loads it with, and the root objects the code shows live there; their Inspector
// references are filled as a scene file would, see UnityStandIn.SceneWiring), opens scene 0, reads the input lines
// (click NAME, type NAME TEXT, key KEYCODE, screen, quit) and runs frames until Application.Quit.
using System;
using SYVOVIO;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityStandIn;

namespace GameHost
{
    public static partial class Program
    {
        public static int Main(string[] args)
        {
            RegisterScenes();
            // the player's log goes to standard error, the screen and the answers to input lines to standard output
            Player.LogWriter = Console.Error;
            ConsoleInput.Start(Console.In, Console.Out);
            SceneManager.LoadScene(0);
            Player.Run(60);
            return 0;
        }

        public static void RegisterScenes()
        {
            // 0: boot and login; the persistent singletons live here
            Player.RegisterScene(0, "Login", () =>
            {
                GameObject gc = Root("GameController", typeof(GameController));
                // the shared alert canvas that persists with GameController; its dialogs start hidden
                GameObject alerts = Child(gc, "AlertCanvas", typeof(Canvas));
                foreach (Type t in new[] { typeof(InfoConfirmAlert), typeof(NoticeAlert), typeof(RiderLevelAlert), typeof(LoadingUI), typeof(WarningAlert),
                    typeof(SubscribeUI), typeof(StampsUI), typeof(PositionAlert), typeof(ResourceDownloadCtrl) })
                    Child(alerts, t.Name, t).SetActive(false);
                PlaceSpeedDevicePop(alerts, gc.GetComponent<GameController>());
                Root("NetworkController", typeof(NetworkController));
                Root("CommonDataManager", typeof(CommonDataManager));
                Root("StaticSoundMan", typeof(StaticSoundMan)).GetComponent<StaticSoundMan>().mixer = new UnityEngine.Audio.AudioMixer();
                Root("ShortcutKeyCenter", typeof(ShortcutKeyCenter));
                Root("RiderLevelControl", typeof(RectTransform), typeof(CanvasGroup), typeof(RiderLevelControl));
                PlaceTutorial();
                Root("PayManager", typeof(PayManager));
                Root("BLEBridge", typeof(BLEBridge));
                Root("CrashReport", typeof(CrashReport));
                Root("EventSystem", typeof(EventSystem));
                GameObject canvas = Root("LoginCanvas", typeof(RectTransform), typeof(Canvas), typeof(BeforeLoginCheck));
                GameObject window = Child(canvas, "LoginWindow", typeof(UnityEngine.UI.Image), typeof(CanvasGroup), typeof(LoginWindowComponent), typeof(AccountBgComponent));
                window.SetActive(false);
                // what the scene file holds besides references (art is blank): the server-state icons, the language
                // item prefab with its flags, the account list's content and the announcement panel's shortcut handler
                LoginWindowComponent login = window.GetComponent<LoginWindowComponent>();
                login.stateSpArr = new Sprite[4];
                GameObject prefabs = Child(canvas, "Prefabs");
                prefabs.SetActive(false);
                login.lngPrefab = Child(prefabs, "LngItem", typeof(UnityEngine.UI.Image), typeof(LngItem)).GetComponent<LngItem>();
                login.lngPrefab.spArr = new Sprite[3];
                // the account list's row template
                login.accountItemPrefab = Child(prefabs, "AccountItem", typeof(AccountItem)).GetComponent<AccountItem>();
                PlaceLoginSettingsMenu(window, prefabs);
                login.accountPanel = Child(window, "accountPanel").transform;
                Child(Child(login.accountPanel.gameObject, "Viewport"), "Content");
                login.announcementPanel = Child(window, "announcementPanel", typeof(AnnouncementShortcut)).transform;
                PlaceLoginPages(window);
                // the account box's look and the window share one show-accounts button
                window.GetComponent<AccountBgComponent>().showAccountBtn = login.showAccountBtn;
                Child(canvas, "VersionText", typeof(UnityEngine.UI.Text), typeof(VersionText));
                PlaceErrorHandler(canvas);
                BeforeLoginCheck check = canvas.GetComponent<BeforeLoginCheck>();
                check.loginWindow = window;
                check.loginWindowCg = window.GetComponent<CanvasGroup>();
                PlaceSubscribePlans(alerts);
            });
            // 1: the home ("Index")
            Player.RegisterScene(1, "Index", () =>
            {
                Root("EventSystem", typeof(EventSystem));
                GameObject index = Root("IndexCanvas", typeof(RectTransform), typeof(Canvas), typeof(IndexPageCtrl), typeof(RecordRetransmissionMan));
                // the device page clones its device-type item, which is a button
                GameObject device = Child(index, "deviceUI", typeof(DeviceUICtrl));
                device.GetComponent<DeviceUICtrl>().DeviceTypeItem = Child(device, "DeviceTypeItem", typeof(UnityEngine.UI.Image), typeof(UnityEngine.UI.Button), typeof(Device.DeviceTypeItem)).GetComponent<Device.DeviceTypeItem>();
                // the scene's sprite lists (blank art): the device item's backgrounds, the home's reward and subscription icons
                device.GetComponent<DeviceUICtrl>().DeviceTypeItem.searchBgSps = new Sprite[2];
                IndexUI indexUI = Child(index, "indexUI", typeof(IndexUI)).GetComponent<IndexUI>();
                index.GetComponent<IndexPageCtrl>().indexUI = indexUI;
                indexUI.rewardBtnSps = new Sprite[2];
                indexUI.subMiniSps = new Sprite[2];
                device.GetComponent<DeviceUICtrl>().noDevicePrompts = new[] { Child(device, "noDevicePrompt0"), Child(device, "noDevicePrompt1") };
                PlaceDevicePage(device.GetComponent<DeviceUICtrl>());
                // the intro reads the logged-in user's equipment and hides its own object when done; its video (blank
                // clips, one per language group) fades out on its RawImage
                IntroUI intro = Child(index, "IntroUI", typeof(IntroUI)).GetComponent<IntroUI>();
                intro.clips = new UnityEngine.Video.VideoClip[2];
                intro.videoPlayer = Child(intro.gameObject, "videoPlayer", typeof(UnityEngine.UI.RawImage), typeof(UnityEngine.Video.VideoPlayer)).GetComponent<UnityEngine.Video.VideoPlayer>();
                Root("Player", typeof(PlayerControl));
                PlaceHome(index);
                PlaceOnlinePage(index);
                PlaceEventPages(index);
                PlaceCompetitionPage(index);
                PlaceWorkoutPage(index);
                PlaceEquipment(index);
                PlaceCashBuy(index);
                PlaceRewardAndActivities(index, indexUI);
                PlaceProfile(index, indexUI);
                PlaceQuestions(indexUI);
                PlaceService(index);
                PlaceSystemSetting(indexUI);
                // the announcement board, shown on entry until its close hides it; on its first enable it lists the
                // announcements the login fetched, from its row template (kept under a hidden holder)
                AnnounceDialog board = Child(index, "AnnounceDialog", typeof(AnnounceDialog)).GetComponent<AnnounceDialog>();
                board.prefab = Child(Prefabs(board.gameObject), "AnnounceItem", typeof(UnityEngine.UI.Image), typeof(UnityEngine.UI.LayoutElement), typeof(AnnounceItem)).GetComponent<AnnounceItem>();
                board.prefab.backgroundImage = board.prefab.GetComponent<UnityEngine.UI.Image>();
                PlaceHomeMenu(indexUI);
            });
            // 2: the ride (Utils.Scenes.ROAD, GameScene.Match)
            Player.RegisterScene(2, "RidingScene", () =>
            {
                Root("EventSystem", typeof(EventSystem));
                PlaceRidePrefabs(Root("BikeManager", typeof(BikeManager)).GetComponent<BikeManager>());
                PlaceRideRoads(Root("RouteNet", typeof(RouteNet)).GetComponent<RouteNet>());
                Root("Cameras", typeof(CameraGroupInit), typeof(CameraSwitch));
                Root("LandMaster", typeof(LandMaster));
                Root("LightSwitch", typeof(LightSwitch));
                PlaceRideSky();
                PlaceRideAds();
            });
            // 3: SceneADM.SceneExitGame, shown on leaving an online ride; the code shows nothing that lives there
            Player.RegisterScene(3, "ExitGame", () => { });
            // 4-8: the old version's map scenes (Util.DEFAULTMAP_IDX ... JIANDE_IDX); Shanghai has its decal switch
            string[] maps = { "Greenway", "GreenwayLow", "QCTL", "SHRQS", "Jiande" };
            for (int i = 0; i < maps.Length; i++)
            {
                int index = 4 + i;
                Player.RegisterScene(index, maps[i], () =>
                {
                    Root("EventSystem", typeof(EventSystem));
                    if (index == Utils.Util.SHANGHAI_IDX) Root("SceneUtil_SH", typeof(SceneUtil_SH));
                });
            }
        }

        static GameObject Root(string name, params Type[] components) { return new GameObject(name, components); }

        static GameObject Child(GameObject parent, string name, params Type[] components)
        {
            GameObject go = new GameObject(name, typeof(RectTransform));
            go.transform.SetParent(parent.transform, false);
            foreach (Type t in components) go.AddComponent(t);
            return go;
        }
    }
}
