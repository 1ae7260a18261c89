// The game's start, from the boot to the home: scene data the login window and the home's settings read.
using System;
using System.Collections.Generic;
using System.Reflection;
using SYVOVIO;
using UnityEngine;
using UnityEngine.UI;

namespace GameHost
{
    public static partial class Program
    {
        // The login window's pages (pages/pageName; LoginStatus.displayPage shows one): each holds the window's controls
        // named with its prefix, as the scene file groups them.
        static void PlaceLoginPages(GameObject window)
        {
            LoginWindowComponent login = window.GetComponent<LoginWindowComponent>();
            string[][] pages =
            {
                new[] { "Login", "loginBtn", "registerBtn", "forgetPwdBtn", "selectServerBtn", "emailInputField", "passwordInputField", "rememberPassword", "showAccountBtn", "login_" },
                new[] { "RegisterMode", "registerMode_" },
                new[] { "MobileReg1", "mobileRegister_", "moblieRegister_" },
                new[] { "MobileReg2", "mobileRegister2_" },
                new[] { "MobileRegFin", "mobileRegFin_" },
                new[] { "MailReg", "mailReg_" },
                new[] { "MailRegFin", "mailRegFin_" },
                new[] { "FindMode", "findMode_" },
                new[] { "MailFindPage", "mailFind_" },
                new[] { "MailFindFin", "mailFindFin_" },
                new[] { "MobileFind1", "mobileFind1_" },
                new[] { "MobileFindFin", "mobileFindFin_" },
                new[] { "Server", "server_" },
            };
            login.pages = new GameObject[pages.Length];
            login.pageName = new string[pages.Length];
            for (int i = 0; i < pages.Length; i++)
            {
                login.pageName[i] = pages[i][0];
                login.pages[i] = Child(window, pages[i][0]);
                PlaceControls(login, login.pages[i], pages[i]);
            }
            // the language list and the announcement's texts and buttons sit in the panels the window shows and hides
            login.selectLngPanel = Child(window, "selectLngPanel");
            login.selectLngTransform = Child(login.selectLngPanel, "selectLngTransform").transform;
            PlaceControls(login, login.announcementPanel.gameObject, "", "announcement");
        }

        // The general settings (language, graphics, sound) in the home's settings panel, which IndexUI's settings button
        // opens; the scene data they read: the language list's three entries (SystemSettingUI names them), the
        // resolution list's caption, the choices of display mode, graphics quality (0-3) and power display.
        static void PlaceSystemSetting(IndexUI indexUI)
        {
            // the panel starts hidden (its scripts start when it first opens)
            if (indexUI.settingUI == null) indexUI.settingUI = Child(indexUI.gameObject, "settingUI", typeof(SettingUI)).GetComponent<SettingUI>();
            indexUI.settingUI.gameObject.SetActive(false);
            GameObject go = Child(indexUI.settingUI.gameObject, "systemSettingUI", typeof(SystemSettingUI));
            SystemSettingUI system = indexUI.settingUI.systemSettingUI = go.GetComponent<SystemSettingUI>();
            // its buttons "Show in game" are not shown at home
            system.closeBtn = Child(go, "closeBtn", typeof(Image), typeof(Button)).GetComponent<Button>();
            system.saveBtn = Child(go, "saveBtn", typeof(Image), typeof(Button)).GetComponent<Button>();
            system.closeBtn.gameObject.SetActive(false);
            system.saveBtn.gameObject.SetActive(false);
            system.languageDropDown = Child(go, "languageDropDown", typeof(Dropdown)).GetComponent<Dropdown>();
            system.languageDropDown.AddOptions(new List<string> { "", "", "" });
            system.resolvingDropDown = Child(go, "resolvingDropDown", typeof(Dropdown)).GetComponent<Dropdown>();
            system.resolvingDropDown.captionText = Child(system.resolvingDropDown.gameObject, "Label", typeof(Text)).GetComponent<Text>();
            system.showModeGroup = Choices(go, "showModeGroup", "FullScreen", "Windowed");
            system.frameQualityGroup = Choices(go, "frameQualityGroup", "QualityLow", "QualityMedium", "QualityHigh", "QualityUltra");
            system.powerShowTypeGroup = Choices(go, "powerShowTypeGroup", "PowerDetails", "PowerOnly");
        }

        static ChoiceGroup Choices(GameObject parent, string name, params string[] keys)
        {
            ChoiceGroup group = Child(parent, name, typeof(ChoiceGroup)).GetComponent<ChoiceGroup>();
            group.choiceNames = keys;
            return group;
        }

        // The window's unset controls named (names[1..]; a name ending in "_" or "announcement" is a prefix), under parent.
        static void PlaceControls(LoginWindowComponent login, GameObject parent, params string[] names)
        {
            foreach (FieldInfo f in typeof(LoginWindowComponent).GetFields(BindingFlags.Public | BindingFlags.Instance))
            {
                if (!typeof(Component).IsAssignableFrom(f.FieldType) || f.GetValue(login) != null
                    || Array.FindIndex(names, 1, p => f.Name == p || (p.EndsWith("_") || p == "announcement") && f.Name.StartsWith(p)) < 0) continue;
                GameObject control = Child(parent, f.Name);
                f.SetValue(login, control.AddComponent(f.FieldType));
                // a button as Unity makes it: an image and a label
                if (f.FieldType == typeof(Button)) { control.AddComponent<Image>(); Child(control, "Text", typeof(Text)); }
            }
        }
    }
}
