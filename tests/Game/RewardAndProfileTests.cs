/*
 * Drives the reward panel and the nickname form through MenuScreen against a LocalServer, and
 * calls Util.CheckWeightAvailable directly. The reward test walks one panel through three server
 * replies: a 5 km day whose refresh is two seconds away, the refetched 12.5 km day, and a claim
 * whose totalGold becomes the user's gold. The nickname test types names, reads the warning text
 * and the requests seen, then checks the saved state after success and after a 409. The tests that
 * change PlayerPrefs and the IndexReducer put them back at the end.
 */
using System;
using System.Collections.Generic;
using ReduxStyleStatus;
using UnityEngine;
using UnityEngine.UI;
using UnityStandIn;
using Utils;
using Xunit;

namespace Tests.Game.Menus
{
    /// <summary>J16 daily distance reward (RewardUI against /api/v2/match/award/gold) and J17 profile: the nickname
    /// form (ChangeNamePanel) and the weight-change floor the profile screens ask Util for.</summary>
    [Collection("Unity")]
    public class RewardAndProfileTests
    {
        /// <summary>
        /// Builds a successful award reply with award fixed at 30 and maxAward at 50. The km value
        /// is written with the invariant culture, so 12.5 serialises as 12.5 and not 12,5 under a
        /// comma-decimal locale.
        /// </summary>
        static string Award(float km, int gold, int totalGold, bool receive, long refreshTime)
        {
            return "{\"code\":200,\"data\":{\"totalDistance\":" + km.ToString(System.Globalization.CultureInfo.InvariantCulture) + ",\"gold\":" + gold
                + ",\"award\":30,\"maxAward\":50,\"totalGold\":" + totalGold + ",\"receive\":" + (receive ? "true" : "false") + ",\"refreshTime\":" + refreshTime + "}}";
        }

        [Fact]
        public void DailyReward_ClaimNeedsMoreThan5Km_RefreshesAtTheServersTime_AndAClaimAddsGold()
        {
            using (LocalServer server = new LocalServer())
            {
                // refreshTime is in Unix seconds, so now + 2 makes the panel's countdown run out
                // two seconds into the test.
                long now = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
                // Exactly 5 km, refreshing in two seconds.
                server.Reply("/api/v2/match/award/gold", 200, Award(5f, 0, 100, false, now + 2));
                RewardUI ui = MenuScreen.Load<RewardUI>((r, gc) => r.goldSps = new Sprite[2]);
                Assert.True(MenuScreen.RunUntil(() => ui.distanceText.text.StartsWith("5.0")));
                // The text shows gold over maxAward: 0 of 50 before any claim.
                Assert.Equal("<size=50>0/</size>50", ui.currentGoldText.text);
                // At exactly 5.0 km the 1 km marker is lit but the 5 km marker is not, and the
                // claim button stays disabled.
                Assert.True(ui._1KMPointTrue.gameObject.activeSelf);
                Assert.False(ui._5KMPointTrue.gameObject.activeSelf);
                Assert.False(ui.getRewardBtn.interactable);

                // The countdown runs out: the panel asks again and shows the new day's distance.
                server.Reply("/api/v2/match/award/gold", 200, Award(12.5f, 0, 100, false, now + 3600));
                Assert.True(MenuScreen.RunUntil(() => ui.distanceText.text.StartsWith("12.5")));
                // Two GETs show that the 12.5 reading came from a refetch after the countdown and
                // not from the first reply.
                Assert.Equal(2, server.Seen.FindAll(s => s == "GET /api/v2/match/award/gold").Count);
                Assert.True(ui._5KMPointTrue.gameObject.activeSelf);
                Assert.False(ui._50KMPointTrue.gameObject.activeSelf);
                // Two frames run before the button's interactable flag is read.
                MenuScreen.Frames(2);
                Assert.True(ui.getRewardBtn.interactable);

                // Claim: the local state goes up, the reply's gold is the rider's.
                server.Reply("/api/v2/match/award/gold", 200, "{\"code\":200,\"data\":{\"gold\":30,\"totalGold\":130}}");
                // The reply is swapped before the click so that the claim POST is answered with
                // the gold reply.
                MenuScreen.Do("click getRewardBtn");
                Assert.True(MenuScreen.RunUntil(() => ui.goldenCurrencyText.text == "130"));
                // The POST body echoes totalDistance, gold, totalGold and receive from the last
                // award GET reply. award, maxAward and refreshTime are not sent.
                Assert.Contains("POST /api/v2/match/award/gold {\"totalDistance\":12.5,\"gold\":0,\"totalGold\":100,\"receive\":false}", server.Seen);
                // The user's gold takes the reply's totalGold of 130, and the progress text moves
                // to the reply's 30 of 50.
                Assert.Equal(130, GameController.manager.userInfo.gold);
                Assert.Equal("<size=50>30/</size>50", ui.currentGoldText.text);
                MenuScreen.Frames(2);
                Assert.False(ui.getRewardBtn.interactable);
            }
        }

        [Fact]
        public void Nickname_CheckedForBannedCharsAndLength_ThenPosted_AndATakenNameIsSaid()
        {
            using (LocalServer server = new LocalServer())
            {
                // '#' is the only banned character the form gets in this test.
                MenuScreen.Load<ChangeNamePanel>((p, gc) => gc.nameLimitList = new List<char> { '#' });
                GameController game = GameController.manager;
                // The flag is set and the page is put on Equip so that the success path can be
                // seen clearing the flag and switching to Index.
                game.changeNameFlag = true;
                IndexReducer index = GameStatusManager.Inst().GetReducer<IndexReducer>();
                index.SetShowPage(PageType.Equip);
                Text warning = game.warningAlert.warningText;

                // Each rejected name only changes the warning key: BLS_234 for 'a#b', BLS_379 for
                // the short ' x', and BLS_235 for the eight-character CJK name.
                MenuScreen.Do("type nameText a#b");
                MenuScreen.Do("click confirmBtn");
                Assert.Equal("BLS_234", warning.text);
                MenuScreen.Do("type nameText  x");
                MenuScreen.Do("click confirmBtn");
                Assert.Equal("BLS_379", warning.text);
                // Seven CJK characters weigh 14, eight weigh 16.
                MenuScreen.Do("type nameText 骑手骑手骑手骑手");
                MenuScreen.Do("click confirmBtn");
                Assert.Equal("BLS_235", warning.text);
                // Seven CJK characters pass the length check, so the upper limit lies between
                // weights 14 and 16.
                Assert.Equal(LengthState.normal, "骑手骑手骑手骑".JudgeString(Util.minNameLength, Util.maxNameLength));
                MenuScreen.Frames(3);
                // Three frames pass with no nickname request sent, which shows that every
                // rejection stays on the client.
                Assert.Empty(server.Seen.FindAll(s => s.Contains("nickname")));

                // The leading space is gone from the posted name, from userInfo.nickname and from
                // the saved PlayerPrefs value.
                MenuScreen.Do("type nameText  Rider Two");
                MenuScreen.Do("click confirmBtn");
                Assert.True(MenuScreen.RunUntil(() => game.userInfo.nickname == "Rider Two"));
                Assert.Contains("POST /api/v2/match/user/nickname {\"name\":\"Rider Two\"}", server.Seen);
                Assert.Equal("Rider Two", PlayerPrefs.GetString("nickname"));
                Assert.False(game.changeNameFlag);
                Assert.Equal(PageType.Index, index.GetCurrentStatus().pageType);
                Assert.False(game.loadingUI.gameObject.activeSelf);

                // A 409 reply leaves the nickname at Rider Two and shows BLS_236 in the confirm
                // alert instead of the inline warning.
                server.Reply("/api/v2/match/user/nickname", 409, "{}");
                MenuScreen.Do("type nameText Taken");
                MenuScreen.Do("click confirmBtn");
                Assert.True(MenuScreen.RunUntil(() => game.infoConfirmAlert.gameObject.activeSelf));
                Assert.Equal("BLS_236", game.infoConfirmAlert.showText.text);
                Assert.Equal("Rider Two", game.userInfo.nickname);
                // PlayerPrefs and the reducer outlive the test, so both are reset for the later
                // tests in the collection.
                PlayerPrefs.DeleteKey("nickname");
                index.Reset();
            }
        }

        [Fact]
        public void WeightFloor_BodyFloorAlways_StricterSoonAfterTheLastChange()
        {
            // The arguments here are new weight, sex, age, current weight and height in cm. The
            // result is the floor the new weight falls under, or -1 when the weight is accepted,
            // and percentage says whether a percentage rule set the floor.
            MenuScreen.Load<WarningAlert>();
            GameController.manager.userInfo.id = 4243;
            // The last-change day is stored per user id, so this key must end in the id set just
            // above.
            string key = "weightChangeChangeDateDetail4243";
            PlayerPrefs.DeleteKey(key);
            bool percentage;
            // No change recorded: only the body floor, 18 × 1.75² for an adult; none when the new weight is above it.
            Assert.Equal(55.125f, Util.CheckWeightAvailable(50f, 0, 30, 90f, 175, out percentage), 3);
            Assert.False(percentage);
            Assert.Equal(-1f, Util.CheckWeightAvailable(70f, 0, 30, 90f, 175, out percentage));
            // Under 19: the minimum for the sex.
            Assert.Equal(35f, Util.CheckWeightAvailable(30f, 1, 15, 40f, 150, out percentage));

            // PersonalSetting stores the day of a change; within 10 days a 90 kg man may lose 6 %, within 90 days 12 %.
            DateTime today = DateTime.Now;
            PlayerPrefs.SetString(key, Day(today.AddDays(-5)));
            // Five days ago: 90 × (1 − 0.06) = 84.6, which is above the 55.125 body floor, so 70
            // kg is refused.
            Assert.Equal(84.6f, Util.CheckWeightAvailable(70f, 0, 30, 90f, 175, out percentage), 3);
            Assert.True(percentage);
            PlayerPrefs.SetString(key, Day(today.AddDays(-30)));
            // Thirty days ago: 90 × (1 − 0.12) = 79.2.
            Assert.Equal(79.2f, Util.CheckWeightAvailable(70f, 0, 30, 90f, 175, out percentage), 3);
            // A light rider: a flat 3 kg.
            Assert.Equal(55f, Util.CheckWeightAvailable(50f, 0, 30, 58f, 150, out percentage), 3);
            Assert.False(percentage);
            PlayerPrefs.SetString(key, Day(today.AddDays(-100)));
            // A hundred days is past the 90-day window, so only the 55.125 body floor is left and
            // 70 kg clears it.
            Assert.Equal(-1f, Util.CheckWeightAvailable(70f, 0, 30, 90f, 175, out percentage));
            PlayerPrefs.DeleteKey(key);
        }

        /// <summary>
        /// Joins year, month and day with dots and no zero padding, the form the test stores under
        /// the weight-change key.
        /// </summary>
        static string Day(DateTime t)
        {
            return t.Year + "." + t.Month + "." + t.Day;
        }
    }
}
