using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Reflection;
using System.Text.RegularExpressions;
using GameServer;
using ReduxStyleStatus;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityStandIn;
using Xunit;

namespace Tests.Game
{
    /// <summary>The home's shop and profile pages as the program runs them: the host's scenes against the server
    /// stand-in, logged in through the login window, each page used through the input lines.</summary>
    [Collection("Unity")]
    public class HomeShopTests
    {
        [Fact]
        public void Equipment_FirstBikeIsChosen_OneIsTriedOn_AndBuyingItAnswersUnpaid()
        {
            using (Home home = new Home("rider@example.com"))
            {
                // a new account has no bike: the home asks for the first one
                home.Do("click bike1Btn");
                home.Frames(2);
                home.Do("click confirmBt");
                home.Until(() => GameController.manager.userInfo.equipmentDict.ContainsKey("bicycle"), "the first bike");
                home.Do("click equipBtn");
                home.Until(() => home.Screen().Contains("[click] EquipItem(Clone) 3"), "the bikes");
                home.Do("click EquipItem(Clone) 1");
                home.Frames(2);
                Assert.True(home.Shows("equipBtnText", "Equiped"));
                home.Do("click EquipItem(Clone) 3");
                home.Frames(2);
                Assert.True(home.Shows("equipBtnText", "BLS_979"));
                home.Do("click EquipItem(Clone) 2");
                home.Frames(2);
                Assert.Contains("[text] nameText 1: Aero Two", home.Screen());
                Assert.Equal("E20001", PlayerControl.player.getEid("bicycle"));
                home.Do("click equipBtn");
                home.Until(() => home.Shows("showText", "BLS_340"), "the unpaid answer");
                Assert.Contains("POST /api/v2/match/equipment/buy 200", home.Server.Requests);
                Assert.Equal(0, GameController.manager.userInfo.gold);
            }
        }

        [Fact]
        public void Subscription_ListsThePlans_PayingShowsTheCode_AndFinishingReVerifiesUnpaid()
        {
            using (Home home = new Home("rider@example.com"))
            {
                home.Do("click subscribeBtn");
                home.Until(() => home.Shows("priceText", "298"), "the plans");
                Assert.True(home.Shows("priceText", "30"));
                home.Do("click payBtn");
                home.Until(() => home.Server.Requests.Contains("GET /api/v2/match/subscribe/wechat_code/S1M 200"), "the payment code");
                Assert.Contains("[button] buyCourseFinishBtn", home.Screen());
                int verified = home.Server.Requests.Count(r => r == "GET /api/v2/match/subscribe 200");
                home.Do("click buyCourseFinishBtn");
                home.Until(() => home.Server.Requests.Count(r => r == "GET /api/v2/match/subscribe 200") > verified, "the re-verify");
                home.Until(() => !home.Screen().Contains("buyCourseFinishBtn") && home.Shows("timeText", "GKC_874"), "the dialog closed on the unpaid answer");
                Assert.False(GameController.manager.subscribeMan.IsDuringSubscribeTime());
            }
        }

        [Fact]
        public void DailyRewardIsClaimedOnce_AndTheActivitiesAreListed()
        {
            using (Home home = new Home("rider@example.com"))
            {
                home.Do("click rewardBtn");
                home.Until(() => home.Shows("distanceText", "12.5BLS_360"), "the day's distance");
                home.Do("click getRewardBtn");
                home.Until(() => home.Shows("getRewardBtn", "BLS_317 (disabled)"), "the claim");
                Assert.Contains("POST /api/v2/match/award/gold 200", home.Server.Requests);
                Assert.Equal("getRewardBtn is not interactable\n", ConsoleInput.Execute("click getRewardBtn"));
                // the countdown runs to the next refresh, so the page asks once
                home.Frames(30);
                Assert.Single(home.Server.Requests, r => r == "GET /api/v2/match/award/gold 200");
                home.Do("click backBtn");
                home.Until(() => home.Screen().Contains("[button] activeBtn"), "the home");
                home.Do("click activeBtn");
                home.Until(() => home.Shows("describeText", "Ride 100 km this month."), "the activities");
                Assert.Contains("[click] ActiveItem(Clone) 2: Club Night", home.Screen());
            }
        }

        [Fact]
        public void NewProfile_IsCompleted_ThenTheNicknameChanged()
        {
            using (Home home = new Home("newcomer@example.com", "[button] nextBtn_PerfectUserInfo"))
            {
                home.Do("type nickNameInput_PerfectUserInfo  ");
                home.Do("click nextBtn_PerfectUserInfo");
                home.Until(() => home.Shows("warningText", "BLS_57"), "the empty name's warning");
                home.Do("type nickNameInput_PerfectUserInfo Mira");
                home.Do("type weightInput_PerfectUserInfo 58");
                home.Do("click nextBtn_PerfectUserInfo");
                home.Until(() => GameController.manager.userInfo.weight == 58f, "the completed profile");
                Assert.Contains("POST /api/v2/match/profile/quota 200", home.Server.Requests);
                Assert.Contains("POST /api/v2/match/profile/complete 200", home.Server.Requests);
                home.Frames(3);
                Assert.DoesNotContain("nextBtn_PerfectUserInfo", home.Screen());
                // the login said the name must change: the home opened on the nickname page
                home.Do("type nameText Mira Vale");
                home.Do("click confirmBtn");
                home.Until(() => home.Shows("nameText", "Mira Vale"), "the new name on the home");
                Assert.False(GameController.manager.changeNameFlag);
            }
        }

        [Fact]
        public void AvatarIsChanged_AndPersonalSettingsAreSaved()
        {
            using (Home home = new Home("rider@example.com"))
            {
                home.Do("click avatarBtn");
                home.Until(() => Active("PlayerIconItem(Clone)") != null, "the avatars");
                Assert.Equal(2, Player.ActiveGameObjects().Count(g => g.name == "PlayerIconItem(Clone)"));
                home.Do("click changeBtn");
                home.Until(() => home.Server.Requests.Contains("POST /api/v2/match/user/avatar 200"), "the avatar change");
                home.Do("click closeBtn");
                home.Do("click settingBtn");
                home.Frames(2);
                home.Do("type ftpInput abc");
                home.Frames(2);
                // the intro, still open over the home, has a save button of its own: the settings' one is the first
                Assert.Contains("[button] saveBtn 1 (disabled)", home.Screen());
                home.Do("type ftpInput 230");
                home.Frames(2);
                home.Do("click saveBtn 1");
                home.Until(() => home.Shows("warningText", "SaveSuc"), "the saved settings");
                Assert.Contains("POST /api/v2/match/user/profile 200", home.Server.Requests);
                Assert.Equal(230, GameController.manager.userInfo.FTP);
            }
        }

        [Fact]
        public void FeedbackIsSentOnceWritten_AndASupportMessage()
        {
            using (Home home = new Home("rider@example.com"))
            {
                home.Until(() => home.Shows("contentText", "Open the device page and pick it from the list."), "the support messages");
                Assert.Equal("sendBtn is not interactable\n", ConsoleInput.Execute("click sendBtn"));
                home.Do("type content The map stutters on climbs");
                home.Do("click adviceTopic");
                home.Frames(2);
                home.Do("click sendBtn");
                home.Until(() => home.Shows("showText", "SubmitSuccDesc"), "the sent feedback");
                Assert.Contains("POST /api/v1/feedback 200", home.Server.Requests);
                // the support page beside it: an empty message is refused, a written one is posted
                home.Do("click confirmBt");
                home.Do("click sendBtn 2");
                home.Until(() => home.Shows("warningText", "BLS_351"), "the empty message's warning");
                home.Do("type messageInputField Thanks!");
                home.Do("click sendBtn 2");
                home.Until(() => home.Screen().Contains("Thanks!") && home.Server.Requests.Contains("POST /api/v2/customer/service 200"), "the sent message");
            }
        }

        static GameObject Active(string name)
        {
            return Player.ActiveGameObjects().FirstOrDefault(g => g.name == name);
        }

        /// <summary>The game from its start against the server stand-in, logged in as the account, on the home's menu
        /// (leaving device pairing first), or until the screen shows what is named ready.</summary>
        internal sealed class Home : IDisposable
        {
            readonly StringWriter m_Log = new StringWriter();
            readonly IWebProxy m_SavedProxy = HttpClient.DefaultProxy;
            readonly string m_Dir = Path.Combine(Path.GetTempPath(), "homeshop-" + Guid.NewGuid().ToString("N"));
            public readonly Server Server;

            public Home(string account, string ready = null)
            {
                Directory.CreateDirectory(m_Dir);
                Environment.SetEnvironmentVariable("UNITY_PLAYER_DIR", m_Dir);
                FreshProgram();
                Server = new Server(Path.Combine(AppContext.BaseDirectory, "data"), 0, TextWriter.Null);
                Server.Start();
                HttpClient.DefaultProxy = new WebProxy("http://127.0.0.1:" + Server.Port);
                Player.Reset(true);
                Player.LogWriter = m_Log;
                GameHost.Program.RegisterScenes();
                SceneManager.LoadScene(0);
                Until(() => { Button b = Active("loginBtn") == null ? null : Active("loginBtn").GetComponent<Button>(); return b != null && b.IsInteractable(); }, "the login window");
                Do("type emailInputField " + account);
                Do("type passwordInputField secret1");
                Do("click loginBtn");
                if (ready != null)
                {
                    Until(() => SceneManager.GetActiveScene().name == "Index" && Screen().Contains(ready), "the home with " + ready);
                    return;
                }
                Until(() => SceneManager.GetActiveScene().name == "Index" && Screen().Contains("[button] nextBtn"), "device pairing");
                Do("click nextBtn");
                Until(() => Screen().Contains("[button] workOutBtn"), "the home's menu");
            }

            public string Screen() { return ConsoleInput.Screen(); }

            /// <summary>The screen shows the object (by its name, with or without the index of a repeated name) with this text.</summary>
            public bool Shows(string name, string text)
            {
                return Regex.IsMatch(Screen(), "^\\[\\w+\\] " + Regex.Escape(name) + "( \\d+)?: " + Regex.Escape(text) + "$", RegexOptions.Multiline);
            }

            public void Do(string line) { Assert.Equal("", ConsoleInput.Execute(line)); }

            public void Until(Func<bool> done, string what) { GameStartTests.RunUntil(done, what, m_Log); }

            public void Frames(int n)
            {
                for (int i = 0; i < n; i++)
                {
                    Player.RunFrame(1f / 60f);
                    System.Threading.Thread.Sleep(5);
                }
            }

            // what a new run of the program starts with: a new store, no asset bundles loaded
            static void FreshProgram()
            {
                typeof(GameStatusManager).GetField("man", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
                ResourceLoader.bundle = ResourceLoader.equip = null;
                ResourceLoader.assetsLoaded = false;
            }

            public void Dispose()
            {
                FreshProgram();
                Server.Dispose();
                HttpClient.DefaultProxy = m_SavedProxy;
                Environment.SetEnvironmentVariable("UNITY_PLAYER_DIR", null);
                Player.Reset(true);
                Player.LogWriter = null;
                try { Directory.Delete(m_Dir, true); } catch (IOException) { }
            }
        }
    }
}
