using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Reflection;
using GameServer;
using SYVOVIO;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityStandIn;
using Xunit;

namespace Tests.Game
{
    /// <summary>What a start keeps for the next one (the player's folder): the remembered account logs in with its stored
    /// password hash, and the language picked on the login window is the next start's language. Through the host's
    /// scenes against the server stand-in, two starts on one folder.</summary>
    [Collection("Unity")]
    public class StartAgainTests
    {
        [Fact]
        public void RememberedAccount_LogsInWithItsStoredPasswordHash()
        {
            TwoStarts(game =>
            {
                game.Login();
                game.Until(() => SceneManager.GetActiveScene().name == "Index", "the home");
                // the typed password is not kept in the preferences
                Assert.False(UnityEngine.PlayerPrefs.HasKey("password"));
            }, game =>
            {
                // the account is remembered: its name and as many stars as its password had
                game.Until(() => game.Screen().Contains("[input] emailInputField: \"rider@example.com\""), "the remembered account");
                Assert.Contains("[input] passwordInputField: \"*******\"", game.Screen());
                // its row in the account list (no template shows; the list's button hides while it is open) picks it again
                game.Do("type emailInputField other@example.com");
                game.Do("click showAccountBtn");
                game.Until(() => game.Shows("AccountItem(Clone)", "rider@example.com"), "the account list");
                Assert.Single(game.Screen().Split('\n'), l => l.StartsWith("[click] "));
                Assert.DoesNotContain("showAccountBtn", game.Screen());
                game.Do("click AccountItem(Clone)");
                game.Until(() => game.Screen().Contains("[input] emailInputField: \"rider@example.com\"") && game.Screen().Contains("[button] showAccountBtn"), "the picked account");
                Assert.DoesNotContain("IndexOutOfRange", game.Log.ToString());
                game.Do("click loginBtn");
                game.Until(() => SceneManager.GetActiveScene().name == "Index", "the home");
                string[] logins = game.ServerLog.ToString().Split('\n').Where(l => l.StartsWith("POST http://") && l.Contains("/api/v2/match/login 200")).ToArray();
                Assert.Equal(2, logins.Length);
                string hash = "\"password\":\"e52d98c459819a11775936d8dfbb7929\"";   // MD5 of secret1
                Assert.Contains(hash, logins[0]);
                Assert.Contains(hash, logins[1]);
            });
        }

        [Fact]
        public void LanguagePickedOnTheLoginWindow_IsTheNextStartsLanguage()
        {
            TwoStarts(game =>
            {
                game.Do("click languageBtn");
                Player.RunFrame(1f / 60f);
                game.Do("click LngItem(Clone) 2");
                game.Until(() => I18N.manager.currentLang == "zh-tw", "the language");
                Assert.Equal("zh-tw", SystemSettingInfo.ParseSystemInfo().language);
            }, game =>
            {
                Assert.Equal("zh-tw", I18N.manager.currentLang);
                game.Until(() => game.Screen().Contains("[text] loginLngText: 繁體中文"), "the login window's language");
            });
        }

        // Starts the game twice on one player folder; before the second start the language in memory is set apart
        // from the saved one, as a new process has it.
        static void TwoStarts(Action<GameRun> first, Action<GameRun> second)
        {
            string savedLang = I18N.manager.currentLang;
            try
            {
                using (GameRun game = new GameRun())
                {
                    game.Start();
                    first(game);
                    I18N.manager.currentLang = "zh-cn";
                    game.Start();
                    second(game);
                }
            }
            finally
            {
                I18N.manager.ChangeLang(savedLang);
            }
        }
    }
}
