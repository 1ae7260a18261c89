/*
 * Checks localisation and shortcut keys through the scene's own components. The first test writes
 * two tables into a fresh temp directory and points UNITY_RESOURCES_DIR at it. It then loads a
 * scene whose labels carry I18NText and switches languages between frames. The second saves a
 * language in the home's settings and reads it back on the login page. The third routes key lines
 * through ShortcutKeyCenter to a recording handler. The environment variable, the current language
 * and Player are restored in finally blocks.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityStandIn;
using Xunit;

namespace Tests.Game.Menus
{
    /// <summary>J22 localisation and keyboard shortcuts: I18N's tables from Resources "I18N/&lt;lang&gt;" shown through
    /// I18NText on a scene's text, and ShortcutKeyCenter's rules for passing keys on.</summary>
    [Collection("Unity")]
    public class LocalisationTests
    {
        [Fact]
        public void SceneTexts_ShowTheTablesText_FollowALanguageChange_AndFallBackToTheKey()
        {
            // A GUID-named directory keeps each run's tables apart from every other run.
            string dir = Path.Combine(Path.GetTempPath(), "i18n-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(dir, "I18N"));
            File.WriteAllText(Path.Combine(dir, "I18N", "zh-cn.json"), "{\"BLS_1\":\"开始骑行\",\"Greet\":\"你好 {0}\"}");
            // "Bad" holds a number, not a string, which exercises how GetText falls back.
            File.WriteAllText(Path.Combine(dir, "I18N", "en.json"), "{\"BLS_1\":\"Start ride\",\"Greet\":\"Hello {0}\",\"Bad\":5}");
            string savedDir = Environment.GetEnvironmentVariable("UNITY_RESOURCES_DIR");
            string savedLang = I18N.manager.currentLang;
            Environment.SetEnvironmentVariable("UNITY_RESOURCES_DIR", dir);
            try
            {
                Player.Reset();
                // GameController's start: the current language's table.
                I18N.manager.currentLang = "zh-cn";
                I18N.manager.InitTranslation();
                Text start = null, missing = null;
                Player.RegisterScene(61, "I18NTest", () =>
                {
                    // Labels start as "placeholder", so any later text must come from I18NText.
                    start = Label("StartLabel", "BLS_1");
                    missing = Label("MissingLabel", "BLS_404");
                });
                SceneManager.LoadScene(61);
                Player.RunFrame();
                Assert.Equal("开始骑行", start.text);
                Assert.Equal("BLS_404", missing.text);
                // GetText fills {0} from its argument.
                Assert.Equal("你好 Ana", I18N.manager.GetText("Greet", "Ana"));

                // The settings screen changes the language: the texts follow on the next frame.
                I18N.manager.ChangeLang("en");
                Player.RunFrame();
                Assert.Equal("Start ride", start.text);
                // A value that is not a string comes back as its key.
                Assert.Equal("Bad", I18N.manager.GetText("Bad"));
                Assert.Equal("English", I18N.manager.GetTransName("en"));

                // A language without a table: every text shows its key.
                I18N.manager.ChangeLang("zh-tw");
                Player.RunFrame();
                Assert.Equal("BLS_1", start.text);
            }
            finally
            {
                Environment.SetEnvironmentVariable("UNITY_RESOURCES_DIR", savedDir);
                Player.Reset();
                I18N.manager.ChangeLang(savedLang);
                // Failing to delete the temp directory is ignored so that it cannot fail the test.
                try { Directory.Delete(dir, true); } catch (IOException) { }
            }
        }

        [Fact]
        public void LanguageSavedInTheHomesSettings_IsTheLoginsOnTheWayBack_WhichShowsTheLoginPage()
        {
            string savedLang = I18N.manager.currentLang;
            try
            {
                using (GameRun game = GameRun.AtHome())
                {
                    game.Do("click settingBtn");
                    game.Until(() => game.Screen().Contains("[dropdown] languageDropDown"), "the settings");
                    GameRun.Frames(2);
                    // The dropdown is set by its shown name. It is then saved as the code "zh-tw".
                    game.Do("type languageDropDown 繁體中文");
                    GameRun.Frames(2);
                    game.Do("click saveBtn 1");
                    game.Do("click backToLoginBtn");
                    game.Until(() => game.Shows("loginLngText", "繁體中文"), "the login window in the saved language");
                    Assert.Equal("zh-tw", SystemSettingInfo.ParseSystemInfo().language);
                    // The login opens on its login page, with no registerMode_ entries on screen.
                    Assert.DoesNotContain("registerMode_", game.Screen());
                }
            }
            finally
            {
                I18N.manager.ChangeLang(savedLang);
            }
        }

        static Text Label(string name, string key)
        {
            GameObject go = new GameObject(name);
            Text text = go.AddComponent<Text>();
            text.text = "placeholder";
            go.AddComponent<I18NText>().key = key;
            return text;
        }

        /// <summary>A screen's shortcut handler (in the game, the login window, a panel, the pause tabs).</summary>
        sealed class KeysSeen : MonoBehaviour, IShortcutHandler
        {
            /// <summary>
            /// Records each call in order. An arrow press is stored with "+" and a release with
            /// "-".
            /// </summary>
            public readonly List<string> seen = new List<string>();
            public void EscKeyOnClick() { seen.Add("Esc"); }
            public void EnterKeyOnClick() { seen.Add("Enter"); }
            public void TabKeyOnClick() { seen.Add("Tab"); }
            public void ArrowKeyOnPress(KeyCode key) { seen.Add("+" + key); }
            public void ArrowKeyOnRelease(KeyCode key) { seen.Add("-" + key); }
        }

        [Fact]
        public void ShortcutCenter_OneKeyAFrameInPriority_NoneInTheTutorial_NoneToAClosedScreen()
        {
            MenuScreen.Load<ShortcutKeyCenter>();
            ShortcutKeyCenter center = ShortcutKeyCenter.center;
            KeysSeen screen = new GameObject("Screen").AddComponent<KeysSeen>();
            center.currentInterface = screen;

            // Enter and Escape in one frame: Escape wins, Enter is lost.
            MenuScreen.Do("key Return");
            MenuScreen.Do("key Escape");
            Player.RunFrame();
            // An arrow: pressed in one frame, released in the next.
            MenuScreen.Do("key UpArrow");
            MenuScreen.Frames(3);
            // KeypadEnter reaches the handler as Enter.
            MenuScreen.Do("key KeypadEnter");
            MenuScreen.Frames(2);
            Assert.Equal(new[] { "Esc", "+UpArrow", "-UpArrow", "Enter" }, screen.seen);

            GameController.manager.inTutorialMode = true;
            MenuScreen.Do("key Tab");
            MenuScreen.Frames(2);
            GameController.manager.inTutorialMode = false;
            // During the tutorial, Tab reaches no handler, so the count stays at 4.
            Assert.Equal(4, screen.seen.Count);

            // The screen is gone but still current: nothing is called.
            UnityEngine.Object.Destroy(screen.gameObject);
            // A frame runs after Destroy so that the object is actually gone before the key
            // arrives.
            Player.RunFrame();
            MenuScreen.Do("key Escape");
            MenuScreen.Frames(2);
            Assert.Equal(4, screen.seen.Count);
        }
    }
}
