/*
 * Covers announcements in two ways. The first test runs the whole game through GameRun, following
 * the notices from the login window's panel and its shortcut keys to the home's board. The second
 * test feeds JSON straight to a new CSMessageMan. The redeem-code and shop-mode tests load a
 * single screen with MenuScreen beside a LocalServer that answers by path. Their assertions read
 * the request lines the server records, and each reply is set before the request that needs it.
 */
using System;
using System.Linq;
using GameServer;
using LitJson;
using SYVOVIO;
using UnityEngine;
using UnityEngine.UI;
using UnityStandIn;
using Xunit;

namespace Tests.Game.Menus
{
    /// <summary>J5 notices (the login window's announcement panel, its keyboard shortcuts, the home's board, CSMessageMan's parsing)
    /// and J15 redeem codes and experience-shop mode (ExchangeUI, the home's shop buttons).</summary>
    [Collection("Unity")]
    public class NoticeAndShopTests
    {
        /// <summary>
        /// Two announcements are given, and only the first has tags and a publisher. The parsing
        /// test splits this text at "},{" to put a bad entry between the two.
        /// </summary>
        const string Announcements = "[{\"aid\":1,\"title\":\"Maintenance\",\"tags\":[\"news\"],\"type\":\"text\",\"height\":0,\"width\":0,"
            + "\"url\":\"\",\"pic_link\":\"\",\"content\":\"Servers down at 2am\",\"publisher\":\"Ops\",\"publish_at\":\"2026-12-01\"},"
            + "{\"aid\":2,\"title\":\"New route\",\"tags\":[],\"type\":\"text\",\"height\":0,\"width\":0,\"url\":\"\",\"pic_link\":\"\","
            + "\"content\":\"Ride the coast\",\"publish_at\":\"2026-12-02\"}]";

        [Fact]
        public void Announcements_ShowOneAfterAnotherAtTheLogin_ThenOnTheHomesBoard_AndClose()
        {
            using (GameRun game = new GameRun())
            {
                game.Start();
                LoginWindowComponent window = UnityEngine.Object.FindObjectOfType<BeforeLoginCheck>().loginWindow.GetComponent<LoginWindowComponent>();

                // The notices arrive (/api/v1/notice/announcement's data): the window shows the first.
                game.Until(() => window.announcementPanel.gameObject.activeSelf && window.announcementTitleText.text == "Maintenance", "the first notice");
                Assert.Equal("Servers down at 2am", window.announcementContentText.text);
                Assert.True(window.announcementTextSc.gameObject.activeSelf);
                // While the panel shows, its shortcut handler is the current interface, which is
                // why "key Return" below reaches the panel and not the window.
                Assert.IsType<AnnouncementShortcut>(ShortcutKeyCenter.center.currentInterface);

                // Enter confirms it (ShortcutKeyCenter → the panel's handler → the confirm button): the next one.
                game.Do("key Return");
                game.Until(() => window.announcementTitleText.text == "New route", "the second notice");
                Assert.True(window.announcementPanel.gameObject.activeSelf);

                // The close button with none left unseen: the panel closes and the keys go back to the window.
                game.Do("click announcementCloesBtn");
                game.Until(() => !window.announcementPanel.gameObject.activeSelf, "the panel to close");
                Assert.Same(window, ShortcutKeyCenter.center.currentInterface);
                // Closing the panel marks every parsed announcement as consumed, not just the two
                // that were shown.
                Assert.All(GameController.manager.csMsgMan.annos, a => Assert.True(a.consumed));

                // The home's board lists them on entry, the first one open; a row opens its notice; close hides the board.
                game.Login();
                game.Until(() => game.Shows("AnnounceItem(Clone)", "New route") && game.Shows("ContentT", "Servers down at 2am"), "the home's board");
                // The row clicked with argument 2 is expected to open the second notice, whose
                // content differs from the first one shown on entry.
                game.Do("click AnnounceItem(Clone) 2");
                game.Until(() => game.Shows("ContentT", "Ride the coast"), "the second notice on the board");
                game.Do("click close");
                game.Until(() => !game.Screen().Contains("AnnounceItem"), "the board to close");
            }
        }

        [Fact]
        public void NoticeParsing_ReplacesAnnouncements_MergesRollings_AndStopsOrSkipsAtBadEntries()
        {
            Player.Reset();
            // Player.Reset and a new CSMessageMan keep this test apart from any running game.
            CSMessageMan man = new CSMessageMan();
            man.ParseAnnouncement(JsonMapper.ToObject(Announcements));
            Assert.Equal(new[] { 1, 2 }, man.annos.Select(a => a.aid));
            Assert.Equal(new[] { "news" }, man.annos[0].tags);
            Assert.Equal("Ops", man.annos[0].publisher);
            // The second entry has no publisher field, so a fixed default name is expected in its
            // place.
            Assert.Equal("Lanvevia", man.annos[1].publisher);

            // A new list replaces the old; an entry without a title ends it, keeping those before.
            man.ParseAnnouncement(JsonMapper.ToObject("[" + Announcements.Substring(1, Announcements.IndexOf("},{") + 1)
                + ",{\"aid\":3,\"tags\":[],\"type\":\"text\"}," + Announcements.Substring(Announcements.IndexOf("},{") + 2)));
            Assert.Equal(new[] { 1 }, man.annos.Select(a => a.aid));

            // Rolling notices merge by rid; a bad one is skipped, the rest load.
            man.ParseRollingMsg(JsonMapper.ToObject("[{\"rid\":5,\"title\":\"a\",\"content\":\"old\",\"interval\":60,\"endtime\":100},"
                + "{\"rid\":6,\"title\":\"b\"},{\"rid\":7,\"title\":\"c\",\"content\":\"x\",\"interval\":30,\"endtime\":200}]"));
            // Only rid 5 is sent this time, yet rid 7 stays, which shows a merge rather than a
            // replace. rid 6 has no content, interval or end time, and it is absent.
            man.ParseRollingMsg(JsonMapper.ToObject("[{\"rid\":5,\"title\":\"a\",\"content\":\"new\",\"interval\":60,\"endtime\":100}]"));
            Assert.Equal(new[] { 5, 7 }, man.rollings.Keys.OrderBy(k => k));
            Assert.Equal("new", man.rollings[5].content);

            // The ENet pop-up: extra is optional.
            man.ParseOnePopMsg(JsonMapper.ToObject("{\"aid\":9,\"style\":\"kick\",\"title\":\"t\",\"content\":\"c\"}"));
            man.ParseOnePopMsg(JsonMapper.ToObject("{\"aid\":10,\"style\":\"info\",\"title\":\"t\",\"content\":\"c\",\"extra\":{\"k\":1}}"));
            // A pop-up without extra gets null, while one with extra keeps its JSON object
            // readable by key.
            Assert.Null(man.popups[0].extra);
            Assert.Equal(1, (int)man.popups[1].extra["k"]);
        }

        [Fact]
        public void RedeemCode_PrefixedCodeIsCut_OtherTextJoinsAnOfflineEvent_FailuresWarn()
        {
            using (LocalServer server = new LocalServer())
            {
                server.Reply("/api/v2/match/exchange", 200, "{\"code\":200,\"data\":{\"message\":\"Redeemed 30 days\"}}");
                MenuScreen.Load<ExchangeUI>();
                Text warning = GameController.manager.warningAlert.warningText;

                // The input has spaces around it and a prefix before "+", and the request must
                // carry only the ten characters after "+".
                MenuScreen.Do("type exchangeInput  @lanvevia+ABCDE12345 ");
                MenuScreen.Do("click confirmBtn");
                // If the wait fails, the message lists every recorded request.
                Assert.True(MenuScreen.RunUntil(() => warning.text == "Redeemed 30 days"), string.Join("\n", server.Seen));
                Assert.Contains("GET /api/v2/match/exchange?code=ABCDE12345", server.Seen);

                // A plain ten-character code the server does not know: 404 warns.
                server.Reply("/api/v2/match/exchange", 404, "{}");
                MenuScreen.Do("type exchangeInput ZZZZZ00000");
                MenuScreen.Do("click confirmBtn");
                Assert.True(MenuScreen.RunUntil(() => warning.text == "ExchangeNullOrOverdue"));
                Assert.Contains("GET /api/v2/match/exchange?code=ZZZZZ00000", server.Seen);

                // Anything else is an offline event id; any failure warns the same way.
                warning.text = "";
                // "ev-7" is not a ten-character code, so it goes to shop/join with the text as
                // eid. The 500 reply checks that this failure path warns too.
                server.Reply("/api/v2/match/shop/join", 500, "{}");
                MenuScreen.Do("type exchangeInput ev-7");
                MenuScreen.Do("click confirmBtn");
                Assert.True(MenuScreen.RunUntil(() => warning.text == "ExchangeNullOrOverdue"));
                Assert.Contains("GET /api/v2/match/shop/join?eid=ev-7", server.Seen);
                // Exactly three requests across both paths are expected, one per confirm, with no
                // retries.
                Assert.Equal(3, server.Seen.Count(s => s.StartsWith("GET /api/v2/match/exchange") || s.StartsWith("GET /api/v2/match/shop/join")));
            }
        }

        [Fact]
        public void ShopAccount_HomeOffersShopMode_ChoiceIsKeptPerUser_AndEventsComeForTheShop()
        {
            using (LocalServer server = new LocalServer())
            {
                // The time is one day ahead, so both the subscription and the shop account are
                // still unexpired.
                long future = DateTimeOffset.UtcNow.ToUnixTimeSeconds() + 86400;
                server.Reply("/api/v2/match/home", 200, "{\"code\":200,\"data\":{\"subscribe\":{\"expired_at\":" + future + "},"
                    + "\"shop\":{\"is_shop_user\":true,\"expired_at\":" + future + "}}}");
                server.Reply("/api/v2/match/shop/home", 200, "{\"code\":200,\"data\":{\"create_match_addr\":\"http://shop.example/new\",\"sid\":77,\"name\":\"Bike Shop\"}}");
                // The key is "ShopMode" plus the user id 4242 that MenuScreen.Load gives. It is
                // deleted so the page starts in personal mode.
                PlayerPrefs.DeleteKey("ShopMode4242");
                // This callback runs inside the scene's setup, before the page gets its first
                // frames.
                IndexPageCtrl page = MenuScreen.Load<IndexPageCtrl>((p, gc) =>
                {
                    // The static Instance and the index reducer are cleared so the page does not
                    // pick up state left by an earlier test.
                    IndexPageCtrl.Instance = null;
                    gc.firstComeIn = false;
                    ReduxStyleStatus.GameStatusManager.Inst().GetReducer<ReduxStyleStatus.IndexReducer>().Reset();
                    GameObject ble = new GameObject("BLEBridge");
                    ble.SetActive(false);
                    BLEBridge.manager = ble.AddComponent<BLEBridge>();
                    // the home's rider model
                    new GameObject("Player").AddComponent<PlayerControl>().normalBikeArr = new[] { new GameObject("Bike").AddComponent<MBikeStyle>() };
                });
                ExperienceShopMode shop = GameController.manager.expShopMan;
                IndexUI index = page.indexUI;
                // This waits for both shop/home's sid to arrive and the shop-mode button to show,
                // since the page gets its data over HTTP.
                Assert.True(MenuScreen.RunUntil(() => shop.sid == 77 && index.expShopModeBtn.gameObject.activeSelf), string.Join("\n", server.Seen));
                Assert.True(shop.isShop);
                Assert.False(shop.isShopMode);
                Assert.Equal("Bike Shop", shop.name);
                Assert.False(index.expPersonalModeBtn.gameObject.activeSelf);
                Assert.False(index.createMatchBtn.gameObject.activeSelf);

                // Shop mode: remembered for this user, and the events asked for are the shop's.
                MenuScreen.Do("click expShopModeBtn");
                // In shop mode, the events request carries the shop's sid of 77.
                Assert.True(MenuScreen.RunUntil(() => server.Saw("GET /api/v2/match/events?sid=77")));
                Assert.Equal(1, PlayerPrefs.GetInt("ShopMode4242", 0));
                Assert.True(index.createMatchBtn.gameObject.activeSelf);
                Assert.False(index.exchanegBtn.gameObject.activeSelf);

                // Back to personal mode: all events again.
                int before = server.Seen.Count(s => s == "GET /api/v2/match/events");
                MenuScreen.Do("click expPersonalModeBtn");
                Assert.True(MenuScreen.RunUntil(() => server.Seen.Count(s => s == "GET /api/v2/match/events") > before));
                // The default here is 1, so reading 0 proves the choice was written, not just
                // missing.
                Assert.Equal(0, PlayerPrefs.GetInt("ShopMode4242", 1));
                Assert.True(index.exchanegBtn.gameObject.activeSelf);
                // The key is removed so the next test that reads it starts without a stored
                // choice.
                PlayerPrefs.DeleteKey("ShopMode4242");
            }
        }
    }
}
