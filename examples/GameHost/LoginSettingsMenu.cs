// Scene 0's old settings menu and tutorial overlay: the objects and the scene data (blank art) that the code shows live
// there. Built once TabPageCtrl, its pages and TutorialControl are (they reach the old ride HUD's types), with
// LoginWindowComponent.loginSetting back to its type TabPageCtrl.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace GameHost
{
    public static partial class Program
    {
        // the settings menu that the login's settings button shows (LoginWindowComponent.loginSetting). Its tab buttons
        // pair with its pages: 0 the personal data, 1 the environment (LoginSetting, whose back buttons lead to the old
        // home, is the old home's page). Only a ride's ShowMenu shows the tab buttons, so they start hidden and the menu
        // opens on page 1 outside a ride: at login the environment page, with its save button. The rider's buttons (back
        // to login, the rider's ride folder) are held hidden there; the device panel opens over the pages
        static partial void PlaceLoginSettingsMenu(GameObject window, GameObject prefabs)
        {
            GameObject menu = Child(window, "loginSetting", typeof(TabPageCtrl));
            menu.SetActive(false);
            TabPageCtrl tabs = menu.GetComponent<TabPageCtrl>();
            window.GetComponent<SYVOVIO.LoginWindowComponent>().loginSetting = tabs;
            string[] names = { "personalTab", "environmentTab" };
            tabs.btns = new Button[names.Length];
            for (int i = 0; i < names.Length; i++)
            {
                tabs.btns[i] = Child(menu, names[i], typeof(Image), typeof(Button)).GetComponent<Button>();
                Child(tabs.btns[i].gameObject, "Text", typeof(Text));
                tabs.btns[i].gameObject.SetActive(false);
            }
            tabs.personalSetting = PlacePersonalSetting(menu);
            tabs.enConfig = PlaceEnvironmentConfig(menu, prefabs);
            tabs.tabContent = new[] { tabs.personalSetting.gameObject, tabs.enConfig.gameObject };
            foreach (GameObject page in tabs.tabContent) page.SetActive(false);
            tabs.backLoginBtn = Child(menu, "backLoginBtn", typeof(Image), typeof(Button)).GetComponent<Button>();
            tabs.openFit = Child(menu, "openFit", typeof(Image), typeof(Button)).GetComponent<Button>();
            tabs.backLoginBtn.gameObject.SetActive(false);
            tabs.openFit.gameObject.SetActive(false);
            PlaceDevicePanel(menu, tabs, prefabs);
        }

        static EnvironmentConfig PlaceEnvironmentConfig(GameObject menu, GameObject prefabs)
        {
            GameObject go = Child(menu, "EnvironmentConfig", typeof(EnvironmentConfig));
            EnvironmentConfig env = go.GetComponent<EnvironmentConfig>();
            // rows: resolution, window mode, quality, language, (none), power display
            env.bgs = Children<Image>(go, "row", 6);
            env.texts = Children<Text>(go, "rowText", 6);
            env.windowOpts = new[] { "Window", "Fullscreen" };
            env.qualityOpts = new[] { "Low", "Medium", "High" };
            env.powerOpts = new[] { "Power", "Power3s" };
            foreach (string box in new[] { "winBox", "qualityBox", "powerSwitchBox" })
            {
                GameObject b = Child(go, box, typeof(SelectBox));
                GameObject option = Child(prefabs, box + "Option");
                Child(option, "Text", typeof(Text), typeof(I18NText));
                b.GetComponent<SelectBox>().prefab = option.transform;
            }
            // the quality levels (0-2) are applied to the ride camera's CameraQualityCtl
            env.cameraQuality = Child(go, "cameraQuality", typeof(Camera), typeof(CameraQualityCtl)).GetComponent<CameraQualityCtl>();
            env.cameraQuality.clipDistance = new float[3];
            // the ride HUD whose power display the page switches: there is none at login, so it is held off
            env.uiCtrl = Child(prefabs, "uiCtrl", typeof(UISceneGameCtrl)).GetComponent<UISceneGameCtrl>();
            env.winBox = go.transform.Find("winBox").GetComponent<SelectBox>();
            env.qualityBox = go.transform.Find("qualityBox").GetComponent<SelectBox>();
            env.powerSwitchBox = go.transform.Find("powerSwitchBox").GetComponent<SelectBox>();
            return env;
        }

        static PersonalSetting PlacePersonalSetting(GameObject menu)
        {
            GameObject go = Child(menu, "PersonalSetting", typeof(PersonalSetting));
            PersonalSetting personal = go.GetComponent<PersonalSetting>();
            // rows: height, weight, wheel size, birthday
            personal.bgs = Children<Image>(go, "row", 4);
            personal.texts = Children<Text>(go, "rowText", 4);
            personal.units = Children<Text>(go, "unit", 5);
            personal.inputs = Children<Text>(go, "input", 6);
            return personal;
        }

        // the old device tab: a sensor button per kind, the ANT search dialog and the speed level chooser
        static void PlaceDevicePanel(GameObject menu, TabPageCtrl tabs, GameObject prefabs)
        {
            GameObject panel = Child(menu, "deviceControl", typeof(SYVOVIO.DeviceController));
            panel.SetActive(false);
            tabs.deviceControl = panel;
            SYVOVIO.DeviceController control = panel.GetComponent<SYVOVIO.DeviceController>();
            control.settingDevice = Child(panel, "settingDevice", typeof(SettingDevice)).GetComponent<SettingDevice>();
            SettingDevice setting = control.settingDevice;
            setting.deviceControl = control;
            setting.fecButton = DeviceButton(setting.gameObject, "fecButton", ProvideStatus.ProvideFEC);
            setting.powerButton = DeviceButton(setting.gameObject, "powerButton", ProvideStatus.ProvidePower);
            setting.speedButton = DeviceButton(setting.gameObject, "speedButton", ProvideStatus.ProvideSpeed);
            setting.heartButton = DeviceButton(setting.gameObject, "heartButton", ProvideStatus.ProvideHeart);
            setting.cadenceButton = DeviceButton(setting.gameObject, "cadenceButton", ProvideStatus.ProvideCadence);
            // the ANT search dialog shows through its canvas group; its object starts off, so the menu's Esc closes one
            // layer at a time
            GameObject alert = Child(panel, "selectDeviceAlert", typeof(CanvasGroup), typeof(SelectDeviceAlert));
            alert.SetActive(false);
            tabs.selectDeviceAlert = alert;
            control.deviceAlert = setting.deviceChooseWin = alert.GetComponent<SelectDeviceAlert>();
            control.deviceAlert.deviceControl = control;
            control.deviceAlert.cg = alert.GetComponent<CanvasGroup>();
            control.deviceAlert.cg.alpha = 0;
            control.deviceAlert.deviceImageArr = Children<Image>(alert, "deviceImage", 5);
            control.deviceAlert.itemPrefab = Child(prefabs, "DeviceItem", typeof(DeviceItem)).GetComponent<DeviceItem>();
            GameObject chooser = Child(panel, "stationChooser", typeof(SelectSpeedLevelAlert));
            chooser.SetActive(false);
            control.speedAlert = control.deviceAlert.stationChooser = chooser.GetComponent<SelectSpeedLevelAlert>();
            control.speedAlert.deviceControl = control;
            control.speedAlert.deviceImageArr = Children<Image>(chooser, "deviceImage", 5);
        }

        static DeviceButton DeviceButton(GameObject parent, string name, ProvideStatus provider)
        {
            DeviceButton button = Child(parent, name, typeof(Image), typeof(DeviceButton)).GetComponent<DeviceButton>();
            button.provider = provider;
            button.sps = new Sprite[2];
            return button;
        }

        // the tutorial overlay, a persistent singleton: its object is active so that it registers itself; the dialog and
        // its background show with a step
        static partial void PlaceTutorial()
        {
            GameObject go = Root("TutorialControl", typeof(RectTransform), typeof(TutorialControl));
            TutorialControl tutorial = go.GetComponent<TutorialControl>();
            tutorial.circleMat = new Material((Shader)null);
            tutorial.rectMat = new Material((Shader)null);
            tutorial.BgImage = Child(go, "BgImage", typeof(Image)).GetComponent<Image>();
            tutorial.BgImage.enabled = false;
            tutorial.dialogBg = Child(go, "dialogBg");
            tutorial.dialog = Child(go, "dialog");
            tutorial.leftBtn = Child(tutorial.dialog, "leftBtn", typeof(Image), typeof(NGButton)).GetComponent<NGButton>();
            tutorial.rightBtn = Child(tutorial.dialog, "rightBtn", typeof(Image), typeof(NGButton)).GetComponent<NGButton>();
            tutorial.desText = Child(tutorial.dialog, "desText", typeof(Text)).GetComponent<Text>();
            Child(tutorial.leftBtn.gameObject, "Text", typeof(Text));
            Child(tutorial.rightBtn.gameObject, "Text", typeof(Text));
            tutorial.dialogBg.SetActive(false);
            tutorial.dialog.SetActive(false);
            // the old home's buttons that the steps point at; the new home has none of them
            GameObject links = Child(go, "oldHomeLinks");
            links.SetActive(false);
            tutorial.deviceBtn = Child(links, "deviceBtn", typeof(DeviceStatusComponent)).GetComponent<DeviceStatusComponent>();
            tutorial.deviceBackBtn = Child(links, "deviceBackBtn", typeof(Image), typeof(Button)).GetComponent<Button>();
            tutorial.levelBackButton = Child(links, "levelBackButton", typeof(Image), typeof(Button)).GetComponent<Button>();
            tutorial.FTPCloseBtn = Child(links, "FTPCloseBtn", typeof(Image), typeof(Button)).GetComponent<Button>();
            tutorial.FreeRidingBtn = Child(links, "FreeRidingBtn", typeof(Image), typeof(Button)).GetComponent<Button>();
            tutorial.FTPButton = Child(links, "FTPButton", typeof(Image), typeof(Button)).GetComponent<Button>();
            // where the steps point: the highlights at those buttons (the receiver, device back, the fitness test, its
            // close, free riding), the dialog's four anchors and the intro pages' 25 pictures (blank art)
            tutorial.flagGoList = new List<GameObject> { tutorial.deviceBtn.gameObject, tutorial.deviceBackBtn.gameObject,
                tutorial.FTPButton.gameObject, tutorial.FTPCloseBtn.gameObject, tutorial.FreeRidingBtn.gameObject };
            tutorial.dialogFlagList = new List<GameObject>();
            for (int i = 0; i < 4; i++) tutorial.dialogFlagList.Add(Child(go, "dialogFlag" + i));
            tutorial.introSps = new Sprite[25];
        }

        static T[] Children<T>(GameObject parent, string name, int count) where T : Component
        {
            T[] all = new T[count];
            for (int i = 0; i < count; i++) all[i] = Child(parent, name + i, typeof(T)).GetComponent<T>();
            return all;
        }
    }
}
