/*
 * Builds a timed group match on the ride setup's GameController and checks two things. One is
 * ActivityCtrlMan.CheckMatchClose, measured against the event's start time and leastTime. The
 * other is how MatchRankMan.SetRankContent splits a ranks array into ordered items, limited riders
 * and the rider's own row. Each call to the Match helper sets the match type and a newly built
 * selected event, so each assertion sees only its own start time.
 */
using System.Collections.Generic;
using System.Linq;
using LitJson;
using Xunit;

namespace Tests.Game.Ride
{
    /// <summary>J27: the timed group match (ActivityCtrlMan close check, MatchRankMan fed the ranks array that
    /// /match/finish/{eid} returns, as ActivityCtrlMan.Init hands it on).</summary>
    [Collection("Unity")]
    public class MatchTests
    {
        static GameController Match(long startedSecondsAgo, float leastTime)
        {
            GameController gc = RideSetup.Game();
            gc.SetCurMatchTypeDirectly(MatchType.Match);
            gc.eventManager.selectedInfo = new EventInfo
            {
                eid = 31, type = "match",
                startTime = RideSetup.Now() / 1000 - startedSecondsAgo,
                matchInfo = new MatchEventInfo { distance = 20000, overDistance = 500, leastTime = leastTime },
            };
            return gc;
        }

        [Fact]
        public void MatchClosesAfterLeastTime()
        {
            // With leastTime at 3600 s, 3500 s elapsed keeps the match open and 3700 s closes it.
            Assert.False(Match(3500, 3600).activityCtrlMan.CheckMatchClose());
            Assert.True(Match(3700, 3600).activityCtrlMan.CheckMatchClose());
            // not started yet
            Assert.False(Match(-600, 3600).activityCtrlMan.CheckMatchClose());
        }

        [Fact]
        public void RanksAreOrderedAndLimitedRidersKeptApart()
        {
            GameController gc = Match(600, 3600);
            // The array is deliberately out of order. Bo (rank 2) comes before Al (rank 1), the
            // rank-0 entry 599 and the limited Cy (limit 2) are mixed in, and rider 4242 sits at
            // rank 140.
            const string ranks = "[" +
                "{\"rank\":2,\"id\":502,\"score\":3650.5,\"device\":1,\"WKG\":3.25,\"NP\":240,\"limit\":0,\"username\":\"Bo\",\"heartrate\":151.8}," +
                "{\"rank\":0,\"id\":599,\"score\":1,\"device\":1,\"WKG\":1,\"NP\":1,\"limit\":0}," +
                "{\"rank\":1,\"id\":501,\"score\":3600,\"device\":2,\"WKG\":4,\"NP\":300,\"limit\":0,\"username\":\"Al\",\"ability\":\"pro\",\"heartrate\":160}," +
                "{\"rank\":3,\"id\":503,\"score\":3700,\"device\":1,\"WKG\":6.5,\"NP\":420,\"limit\":2,\"username\":\"Cy\"}," +
                "{\"rank\":140,\"id\":4242,\"score\":5000,\"device\":1,\"WKG\":2.5,\"NP\":170,\"limit\":0}]";
            gc.matchRankMan.SetRankContent(JsonMapper.ToObject(ranks));

            MatchRankAllInfo info = gc.matchRankMan.rankInfo;
            // Items come out sorted by rank. Bo's heart rate of 151.8 shows as 151, and his
            // missing ability shows as "--". Neither the rank-0 entry nor Cy appears among the
            // items.
            Assert.Equal(new[] { "1 Al 3600 160 pro", "2 Bo 3650.5 151 --" },
                info.items.Select(r => r.rank + " " + r.name + " " + r.secs + " " + r.heartrate + " " + r.ability).ToArray());
            // The last item is Bo, rank 2, so his WKG of 3.25 is read back from items.Last.
            Assert.Equal(3.25f, info.items.Last.Value.WKG);
            Assert.Equal(new uint[] { 503 }, info.limitItems.Select(r => r.id).ToArray());
            // outside the top 100: the rider's own row, named from the local profile
            Assert.Equal(140, info.additionSelf.rank);
            // The rank-140 entry carries no username, so this name cannot come from the array.
            Assert.Equal("rider", info.additionSelf.name);
            Assert.Equal(4242u, info.additionSelf.id);
        }
    }
}
