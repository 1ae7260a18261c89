using System;
using System.Linq;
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
            using (GameRun home = new GameRun())
            {
                // a new account has no bike: the home asks for the first one, and the rider gets the one chosen
                home.Start();
                home.LeavePairing();
                home.Until(() => home.Screen().Contains("[button] bike2Btn"), "the first-bike choice");
                home.Do("click bike2Btn");
                // The two frames let the choice register before confirming it, since Do here adds
                // no frames of its own.
                GameRun.Frames(2);
                home.Do("click confirmBt");
                // This waits on the model rather than the screen: the "bicycle" key only exists
                // once the chosen bike has been stored.
                home.Until(() => GameController.manager.userInfo.equipmentDict.ContainsKey("bicycle"), "the first bike");
                Assert.Equal("E10003", GameController.manager.userInfo.equipmentDict["bicycle"].eid);
                home.Do("click equipBtn");
                // Waiting for a third EquipItem clone guarantees that items 1 to 3 exist before
                // any of them is clicked.
                home.Until(() => home.Screen().Contains("[click] EquipItem(Clone) 3"), "the bikes");
                // another bike owned is equipped
                home.Do("click EquipItem(Clone) 1");
                GameRun.Frames(2);
                home.Do("click equipBtn");
                home.Until(() => home.Shows("equipBtnText", "Equiped"), "the bike equipped");
                // Equipping an owned bike is checked through rid, which becomes R10001.
                Assert.Equal("R10001", GameController.manager.userInfo.equipmentDict["bicycle"].rid);
                home.Do("click EquipItem(Clone) 3");
                GameRun.Frames(2);
                // There is no Until here, so the BLS_979 label must already be set within the two
                // frames that follow the selection.
                Assert.True(home.Shows("equipBtnText", "BLS_979"));
                home.Do("click EquipItem(Clone) 2");
                GameRun.Frames(2);
                Assert.Contains("[text] nameText 1: Aero Two", home.Screen());
                // Selecting item 2 puts it on the rider (eid E20001) before any purchase is made.
                Assert.Equal("E20001", PlayerControl.player.getEid("bicycle"));
                home.Do("click equipBtn");
                // The buy request gets status 200, yet the test expects the BLS_340 message and
                // gold left at 0.
                home.Until(() => home.Shows("showText", "BLS_340"), "the unpaid answer");
                Assert.Contains("POST /api/v2/match/equipment/buy 200", home.Server.Requests);
                Assert.Equal(0, GameController.manager.userInfo.gold);
            }
        }

        [Fact]
        public void Subscription_ListsThePlans_PayingShowsTheCode_AndFinishingReVerifiesUnpaid()
        {
            using (GameRun home = GameRun.AtHome())
            {
                home.Do("click subscribeBtn");
                home.Until(() => home.Shows("priceText", "298"), "the plans");
                Assert.True(home.Shows("priceText", "30"));
                home.Do("click payBtn");
                home.Until(() => home.Server.Requests.Contains("GET /api/v2/match/subscribe/wechat_code/S1M 200"), "the payment code");
                Assert.Contains("[button] buyCourseFinishBtn", home.Screen());
                // This counts the earlier subscription GETs, so that a request made before the
                // click is not taken for the re-verify.
                int verified = home.Server.Requests.Count(r => r == "GET /api/v2/match/subscribe 200");
                home.Do("click buyCourseFinishBtn");
                home.Until(() => home.Server.Requests.Count(r => r == "GET /api/v2/match/subscribe 200") > verified, "the re-verify");
                // The dialog closes even though the re-verify finds no paid plan: timeText falls
                // back to GKC_874 and IsDuringSubscribeTime stays false.
                home.Until(() => !home.Screen().Contains("buyCourseFinishBtn") && home.Shows("timeText", "GKC_874"), "the dialog closed on the unpaid answer");
                Assert.False(GameController.manager.subscribeMan.IsDuringSubscribeTime());
            }
        }

        [Fact]
        public void DailyRewardIsClaimedOnce_AndTheActivitiesAreListed()
        {
            using (GameRun home = GameRun.AtHome())
            {
                home.Do("click rewardBtn");
                home.Until(() => home.Shows("distanceText", "12.5BLS_360"), "the day's distance");
                home.Do("click getRewardBtn");
                home.Until(() => home.Shows("getRewardBtn", "BLS_317 (disabled)"), "the claim");
                Assert.Contains("POST /api/v2/match/award/gold 200", home.Server.Requests);
                // Execute returns the console's answer directly, which shows that the claimed
                // button now refuses clicks.
                Assert.Equal("getRewardBtn is not interactable\n", ConsoleInput.Execute("click getRewardBtn"));
                // the countdown runs to the next refresh, the next UTC midnight, so the page asks once
                RewardUI reward = UnityEngine.Object.FindObjectOfType<RewardUI>();
                string left = reward.timeText.text;
                // The countdown reads as hours first, and those hours must lie between 0 and 24.
                Assert.InRange(int.Parse(left.Split(':')[0]), 0, 24);
                home.Until(() => reward.timeText.text != left, "the countdown");
                GameRun.Frames(30);
                // The countdown has ticked and 30 more frames have passed, but the award GET was
                // still made exactly once, so the ticking triggers no refetch.
                Assert.Single(home.Server.Requests, r => r == "GET /api/v2/match/award/gold 200");
                home.Do("click backBtn");
                home.Until(() => home.Screen().Contains("[button] activeBtn"), "the home");
                home.Do("click activeBtn");
                home.Until(() => home.Shows("describeText", "Ride 100 km this month."), "the activities");
                Assert.Contains("[click] ActiveItem(Clone) 2: Club Night", home.Screen());
            }
        }

        [Fact]
        public void RedeemCode_AKnownOneIsAccepted_AWrongOneRefused()
        {
            using (GameRun home = GameRun.AtHome())
            {
                home.Do("click exchanegBtn");
                home.Until(() => home.Screen().Contains("[input] exchangeInput"), "the code's form");
                // The same input is retyped for the second code, so the second attempt does not
                // depend on clearing the field.
                home.Do("type exchangeInput WRONGCODE1");
                home.Do("click confirmBtn");
                home.Until(() => home.Shows("warningText", "ExchangeNullOrOverdue"), "the refusal");
                home.Do("type exchangeInput WELCOME100");
                home.Do("click confirmBtn");
                home.Until(() => home.Shows("warningText", "WELCOME100 redeemed: a welcome gift"), "the code accepted");
            }
        }

        [Fact]
        public void NewProfile_IsCompleted_ThenTheNicknameChanged()
        {
            using (GameRun home = new GameRun())
            {
                home.Start();
                home.Login("newcomer@example.com");
                home.Until(() => SceneManager.GetActiveScene().name == "Index" && home.Screen().Contains("[button] nextBtn_PerfectUserInfo"), "the profile form");
                // The typed value is whitespace only, and the form refuses it with BLS_57.
                home.Do("type nickNameInput_PerfectUserInfo  ");
                home.Do("click nextBtn_PerfectUserInfo");
                home.Until(() => home.Shows("warningText", "BLS_57"), "the empty name's warning");
                home.Do("type nickNameInput_PerfectUserInfo Mira");
                home.Do("type weightInput_PerfectUserInfo 58");
                home.Do("click nextBtn_PerfectUserInfo");
                // Completing the form posts both quota and complete, and it stores the weight as
                // 58 in userInfo.
                home.Until(() => GameController.manager.userInfo.weight == 58f, "the completed profile");
                Assert.Contains("POST /api/v2/match/profile/quota 200", home.Server.Requests);
                Assert.Contains("POST /api/v2/match/profile/complete 200", home.Server.Requests);
                // Three frames give the completed form time to close before the screen is checked.
                GameRun.Frames(3);
                Assert.DoesNotContain("nextBtn_PerfectUserInfo", home.Screen());
                // the login said the name must change: the home opened on the nickname page
                home.Do("type nameText Mira Vale");
                home.Do("click confirmBtn");
                home.Until(() => home.Shows("nameText", "Mira Vale"), "the new name on the home");
                // After the rename, changeNameFlag is cleared.
                Assert.False(GameController.manager.changeNameFlag);
            }
        }

        [Fact]
        public void AvatarIsChanged_AndPersonalSettingsAreSaved()
        {
            using (GameRun home = GameRun.AtHome())
            {
                home.Do("click avatarBtn");
                home.Until(() => Active("PlayerIconItem(Clone)") != null, "the avatars");
                // There are exactly two avatar choices on the panel.
                Assert.Equal(2, Player.ActiveGameObjects().Count(g => g.name == "PlayerIconItem(Clone)"));
                home.Do("click changeBtn");
                home.Until(() => home.Server.Requests.Contains("POST /api/v2/match/user/avatar 200"), "the avatar change");
                home.Do("click closeBtn");
                home.Do("click settingBtn");
                GameRun.Frames(2);
                // A non-numeric FTP leaves the first saveBtn disabled, and the numeric value typed
                // next re-enables it.
                home.Do("type ftpInput abc");
                GameRun.Frames(2);
                // the intro, still open over the home, has a save button of its own: the settings' one is the first
                Assert.Contains("[button] saveBtn 1 (disabled)", home.Screen());
                home.Do("type ftpInput 230");
                GameRun.Frames(2);
                home.Do("click saveBtn 1");
                home.Until(() => home.Shows("warningText", "SaveSuc"), "the saved settings");
                Assert.Contains("POST /api/v2/match/user/profile 200", home.Server.Requests);
                // The saved FTP reaches userInfo as the integer 230.
                Assert.Equal(230, GameController.manager.userInfo.FTP);
            }
        }

        [Fact]
        public void FeedbackIsSentOnceWritten_AndASupportMessage()
        {
            using (GameRun home = GameRun.AtHome())
            {
                home.Until(() => home.Shows("contentText", "Open the device page and pick it from the list."), "the support messages");
                // With nothing written yet, the send button refuses the click.
                Assert.Equal("sendBtn is not interactable\n", ConsoleInput.Execute("click sendBtn"));
                home.Do("type content The map stutters on climbs");
                // The content and a topic are both set before sending.
                home.Do("click adviceTopic");
                GameRun.Frames(2);
                home.Do("click sendBtn");
                home.Until(() => home.Shows("showText", "SubmitSuccDesc"), "the sent feedback");
                Assert.Contains("POST /api/v1/feedback 200", home.Server.Requests);
                // the support page beside it: an empty message is refused, a written one is posted
                home.Do("click confirmBt");
                // "sendBtn 2" picks the second button of that name, the one on the support page.
                home.Do("click sendBtn 2");
                home.Until(() => home.Shows("warningText", "BLS_351"), "the empty message's warning");
                home.Do("type messageInputField Thanks!");
                home.Do("click sendBtn 2");
                home.Until(() => home.Screen().Contains("Thanks!") && home.Server.Requests.Contains("POST /api/v2/customer/service 200"), "the sent message");
            }
        }

        /// <summary>
        /// Returns the first active object with that exact name, or null. The tests use it as a
        /// presence check.
        /// </summary>
        static GameObject Active(string name)
        {
            return Player.ActiveGameObjects().FirstOrDefault(g => g.name == name);
        }
    }
}
