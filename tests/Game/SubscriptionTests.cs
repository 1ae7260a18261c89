/*
 * Tests SubscribeManager against an expiry the server sends in seconds. It covers whether riding
 * is allowed (a shop trial also counts) and whether the subscription is shown, and when
 * CompareSubscribeTime asks the rider to pay, including a new user's free 100 km. It also covers
 * how the plan list replaces earlier entries. Fresh puts new managers on the game controller from
 * RideSetup before each test, so no state carries over. Times are taken from RideSetup.Now() in
 * milliseconds, divided down to seconds, and set 120 s either side of now.
 */
using LitJson;
using Tests.Game.Ride;
using Xunit;

namespace Tests.Game.Subscription
{
    /// <summary>J14: the subscription check the ride and the device activation run (SubscribeManager), fed the
    /// expiry as the server sends it (seconds).</summary>
    [Collection("Unity")]
    public class SubscriptionTests
    {
        /// <summary>
        /// IsDuringSubscribeTime also reads the trial expiry through
        /// GameController.manager.expShopMan, so both managers are replaced; otherwise a trial set
        /// by another test would count here.
        /// </summary>
        static SubscribeManager Fresh()
        {
            GameController gc = RideSetup.Game();
            gc.subscribeMan = new SubscribeManager();
            gc.expShopMan = new ExperienceShopMode();
            return gc.subscribeMan;
        }

        static void ServerExpiry(SubscribeManager sub, long expiredAtSeconds)
        {
            // Builds {"expired_at": n} the way the server reply is shaped; a negative or large
            // long still prints as plain digits.
            sub.ParseTimeData(JsonMapper.ToObject("{\"expired_at\":" + expiredAtSeconds + "}"));
        }

        // CompareSubscribeTime runs its callback when riding must stop (the trainer is unlinked / pay alert shown).
        static bool AsksToPay(SubscribeManager sub)
        {
            bool asked = false;
            sub.CompareSubscribeTime(() => asked = true);
            return asked;
        }

        [Fact]
        public void SubscriptionHoldsUntilServerExpiry()
        {
            SubscribeManager sub = Fresh();
            // Now() is in milliseconds, while expired_at and the trial expiry are in seconds.
            long nowSec = RideSetup.Now() / 1000;

            ServerExpiry(sub, nowSec + 120);
            Assert.True(sub.IsDuringSubscribeTime());
            Assert.True(sub.IsDuringSubscribeTimeDisplay());
            Assert.False(AsksToPay(sub));

            ServerExpiry(sub, nowSec - 120);
            Assert.False(sub.IsDuringSubscribeTime());
            Assert.False(sub.IsDuringSubscribeTimeDisplay());
            Assert.True(AsksToPay(sub));

            // a reply without an expiry reads as never subscribed
            ServerExpiry(sub, nowSec + 120);
            // The empty reply comes right after a valid future expiry, so the assertion shows the
            // empty reply clears it rather than keeping the old one.
            sub.ParseTimeData(JsonMapper.ToObject("{}"));
            Assert.False(sub.IsDuringSubscribeTime());
        }

        [Fact]
        public void ShopTrialCountsForRidingButIsNotShownAsSubscription()
        {
            SubscribeManager sub = Fresh();
            long nowSec = RideSetup.Now() / 1000;
            ServerExpiry(sub, nowSec - 120);

            // With the server expiry in the past, only this trial expiry decides riding, and it
            // never turns on the displayed state.
            GameController.manager.expShopMan.expiredAt = nowSec + 120;
            Assert.True(sub.IsDuringSubscribeTime());
            Assert.False(sub.IsDuringSubscribeTimeDisplay());
            Assert.False(AsksToPay(sub));

            GameController.manager.expShopMan.expiredAt = nowSec - 120;
            Assert.False(sub.IsDuringSubscribeTime());
        }

        [Fact]
        public void NewUserRidesFreeUpTo100Km()
        {
            SubscribeManager sub = Fresh();
            // The expiry is an hour ahead, so any ask to pay below comes from the distance alone.
            ServerExpiry(sub, RideSetup.Now() / 1000 + 3600);

            sub.isNewUser = true;
            sub.newUserDistance = 99.5f;
            Assert.False(AsksToPay(sub));
            // The limit is reached at exactly 100 km; 99.5 km still rides free.
            sub.newUserDistance = 100f;
            Assert.True(AsksToPay(sub));

            // the distance limit applies to new users only
            sub.isNewUser = false;
            sub.newUserDistance = 250f;
            Assert.False(AsksToPay(sub));
        }

        [Fact]
        public void PlanListFromServerKeepsPricesAndGoods()
        {
            SubscribeManager sub = Fresh();
            // This stale entry must not survive parsing, so ParseSubData replaces the list rather
            // than adding to it.
            sub.subInfoList.Add(new SubscribeInfo { month = 99 });
            // /api/v2/match/subscribe/list, as SubscribeUI.FetchSubscribeData hands it on
            sub.ParseSubData(JsonMapper.ToObject("[{\"months\":1,\"original\":39.9,\"discount\":29.9,\"good_id\":\"sub-1\"},"
                + "{\"months\":12,\"original\":399,\"good_id\":\"sub-12\"}]"));

            // A plan without "discount" reads as 0, and 399 prints without decimals.
            Assert.Equal(new[] { "1 39.9 29.9 sub-1", "12 399 0 sub-12" },
                sub.subInfoList.ConvertAll(i => i.month + " " + i.originalPrice + " " + i.discountPirce + " " + i.goodId).ToArray());
        }
    }
}
