/*
 * Each test makes its own GameController, registers it as GameController.manager and gives it user
 * 88 with nickname "coach". The managers read this user when they mark the coach and fill the
 * rider's own rank rows. The tests feed literal JSON to EventManager, CompetitionMan and
 * OnlineMatchMan in the order the menus do: list, then detail or legs, then ranks. They then check
 * the state that later lookups return.
 */
using System.Collections.Generic;
using LitJson;
using UnityEngine;
using UnityStandIn;
using Xunit;

namespace Tests.Game.Menus
{
    /// <summary>J9 events, J10 route challenge, J11 competitions: the home screen's menus hand the server's JSON to the
    /// managers GameController keeps (IndexUI.GetEvents, JoinEventManager.GetEventInfo, SelfExerciseUI, RouteListUI,
    /// CompetitionBasicUI), and the ride reads the result back.</summary>
    [Collection("Unity")]
    public class EventTests
    {
        readonly GameController m_Game;

        /// <summary>
        /// xUnit makes a new instance for each fact, so no parsed state is carried from one test to
        /// the next.
        /// </summary>
        public EventTests()
        {
            Player.Reset();
            m_Game = new GameObject("GameController").AddComponent<GameController>();
            GameController.manager = m_Game;
            // Id 88 matches the team ride's "coach" field, which makes this user its coach. It
            // also becomes the uid of every own-rank row below.
            m_Game.userInfo = new sync_messages.UserInfo { id = 88, nickname = "coach", avatar = "a.png", experience = 900 };
        }

        static JsonData Json(string s) { return JsonMapper.ToObject(s); }

        /// <summary>
        /// The second event has no "creater" and no coach, and its distance comes only from the
        /// list.
        /// </summary>
        const string EventList = "[{\"eid\":12345,\"rid\":3,\"name\":\"Team ride\",\"thumb\":\"t.png\",\"type\":\"spinning_regiment\","
            + "\"time\":3600,\"coach\":88,\"intro\":\"Spin\",\"start_at\":1700000000,\"creater\":\"Coach A\",\"enrolled\":true,"
            + "\"enroll_num\":10,\"userLimit\":50},"
            + "{\"eid\":200,\"rid\":4,\"name\":\"Crit\",\"thumb\":\"c.png\",\"type\":\"match\",\"distance\":20000,"
            + "\"start_at\":1700003600,\"enrolled\":false,\"enroll_num\":3,\"userLimit\":100}]";

        [Fact]
        public void Events_ListThenDetail_GiveTheTeamRideItsCoachNarratersAndRoute()
        {
            EventManager events = m_Game.eventManager;
            events.ParseEvents(Json(EventList));

            // The dictionary keeps the list's order.
            Assert.Equal(new[] { 12345, 200 }, new List<int>(events.eventDict.Keys));
            EventInfo team = events.eventDict[12345];
            // The list's "spinning_regiment" is stored as "regiment".
            Assert.Equal("regiment", team.type);
            Assert.Equal(88u, team.regimentInfo.coachId);
            Assert.Equal(345u, team.regimentInfo.virtualCoachID);
            // A missing "creater" becomes an empty string, not null.
            Assert.Equal("", events.eventDict[200].creator);
            Assert.Equal(20000f, events.eventDict[200].matchInfo.distance);

            // JoinEventManager.GetEventInfo: the detail, then the event is selected.
            events.ParseOneEvent(Json("{\"eid\":12345,\"rid\":3,\"name\":\"Team ride\",\"thumb\":\"t.png\",\"type\":\"spinning_regiment\","
                + "\"start_at\":1700000000,\"enrolled\":true,\"enroll_num\":11,\"userLimit\":50,\"thumb_detail\":\"td.png\","
                + "\"map_id\":7,\"has_audio\":true,\"audio\":{\"ogg\":{\"addr\":\"http://cdn.example/a.ogg\",\"hash\":\"ah\"}},"
                + "\"lines\":[{\"id\":5,\"dir\":true},{\"id\":6,\"dir\":false}],"
                + "\"regiment\":{\"coach\":88,\"wid\":32477,\"type\":\"ftp\",\"difficulty\":3,\"narraters\":[101,102],\"thumb\":\"ch.png\"}}"));
            // The test selects the event itself, as JoinEventManager.GetEventInfo does after the
            // detail.
            events.selectedInfo = events.eventDict[12345];

            // ParseOneEvent fills the EventInfo already in the dictionary, so the reference taken
            // before the detail is the one selected.
            Assert.Same(team, events.selectedInfo);
            Assert.True(events.IsTeamWorkout);
            Assert.False(events.IsMatch);
            // The detail's enroll_num 11 replaces the list's 10. The intro, which only the list
            // has, stays "Spin".
            Assert.Equal(11, team.enrolledNum);
            Assert.Equal("Spin", team.intro);
            Assert.Equal(32477, team.regimentInfo.wid);
            // Each entry of "lines" is split in order into an id and a direction flag.
            Assert.Equal(new[] { 5, 6 }, team.lines);
            Assert.Equal(new[] { true, false }, team.directions);
            // The address is taken from the ogg entry of "audio".
            Assert.Equal("http://cdn.example/a.ogg", team.audioUrl);
            Assert.Equal("sh", team.GetPrefix());
            // Coach 88 and narraters 101 and 102 come from the detail's "regiment". 101 is a
            // narrater, so it is not a coach.
            Assert.True(events.IsCoachPlayer(88));
            Assert.False(events.IsCoachPlayer(101));
            Assert.True(events.IsNarraterPlayer(102));
            // These two ask about the current user, 88.
            Assert.True(events.IsCoach);
            Assert.False(events.IsNarrater);
        }

        [Fact]
        public void MatchDetail_FillsTheCourse_AndOtherMapsHaveNoPrefix()
        {
            EventManager events = m_Game.eventManager;
            events.ParseEvents(Json(EventList));
            events.ParseOneEvent(Json("{\"eid\":200,\"rid\":4,\"name\":\"Crit\",\"thumb\":\"c.png\",\"type\":\"match\",\"start_at\":1700003600,"
                + "\"enrolled\":true,\"enroll_num\":4,\"userLimit\":100,\"thumb_detail\":\"cd.png\",\"map_id\":8,\"lines\":[{\"id\":9,\"dir\":true}],"
                + "\"match\":{\"distance\":20000,\"elevation\":150,\"least_time\":1800,\"start_distance\":500}}"));
            events.selectedInfo = events.eventDict[200];

            Assert.True(events.IsMatch);
            Assert.False(events.IsCoach);
            // Map 8 gives "jd", where map 7 gave "sh".
            Assert.Equal("jd", events.selectedInfo.GetPrefix());
            Assert.Equal(500f, events.selectedInfo.matchInfo.startDistance);
            Assert.Equal(1800f, events.selectedInfo.matchInfo.leastTime);
            // A match detail without "relay" leaves an empty string, and without "has_audio"
            // hasAudio is false.
            Assert.Equal("", events.selectedInfo.relay);
            Assert.False(events.selectedInfo.hasAudio);
            // An EventInfo that was never parsed, on map 3, has no prefix.
            Assert.Equal("", new EventInfo { mapId = 3 }.GetPrefix());
        }

        [Fact]
        public void Competition_ListLegsDetailAndRanks_GiveMedalsByTheLegsThresholds()
        {
            CompetitionMan comp = m_Game.compMan;
            comp.ParseCompetionInfo(Json("[{\"cid\":\"c1\",\"symbol\":\"tdf\",\"name\":\"Tour\",\"start_at\":1700000000,\"end_at\":1800000000,"
                + "\"tags\":[\"hill\",\"pro\"],\"state\":0,\"enroll_num\":12,\"has_rank\":true}]"));
            // The list's rankInfo rank goes to the competition, and the legs are keyed by lid in
            // order.
            comp.ParseCompetionLegs("c1", Json("{\"rankInfo\":{\"rank\":3,\"time\":3600},\"legs\":["
                + "{\"lid\":\"l1\",\"name\":\"Stage 1\",\"medal\":\"gold\"},{\"lid\":\"l2\",\"name\":\"Stage 2\",\"medal\":\"\"}]}"));
            CompetionInfo info = comp.GetCompInfo("c1");
            Assert.Equal(new[] { "hill", "pro" }, info.tags);
            Assert.Equal(3, info.rank);
            Assert.Equal(new[] { "l1", "l2" }, new List<string>(info.legInfos.Keys));

            // A lookup has to name the route type of the list the leg came from. The same ids
            // asked for as Basic give null.
            BasicLegInfo leg = comp.GetLegInfo("c1", "l1", RouteType.Competition);
            Assert.Equal("tdf", leg.symbol);
            Assert.Equal("Tour", leg.compeName);
            // A leg's own rank row carries the current user's nickname.
            Assert.Equal("coach", leg.rankInfo.nickName);
            Assert.Null(comp.GetLegInfo("c1", "l1", RouteType.Basic));

            comp.ParseLegsInfo(Json("{\"rid\":9,\"difficulty\":2,\"intro\":\"Climb\",\"distance\":12000,\"elevation\":300,\"start_at\":1700000000,"
                + "\"end_at\":1800000000,\"map_id\":7,\"avg_slope\":3,\"least_time\":600,\"threshold\":[600,720,900],"
                + "\"rankInfo\":{\"rank\":5,\"time\":650.5,\"weight\":70,\"wkg\":3,\"medal\":\"silver\"}}"), "c1", "l1", RouteType.Competition);
            // A detail with its own rankInfo marks both the data and the rank as fetched, and
            // fills the row with the user's uid 88.
            Assert.True(leg.fetchData);
            Assert.True(leg.fetchRank);
            Assert.Equal(650.5, leg.rankInfo.time);
            Assert.Equal(88u, leg.rankInfo.uid);
            Assert.Equal(7u, leg.mapId);

            // A leg the rider has not finished: no own rank.
            comp.ParseLegsInfo(Json("{\"rid\":10,\"difficulty\":1,\"intro\":\"Flat\",\"distance\":8000,\"elevation\":20,\"start_at\":1,\"end_at\":2,"
                + "\"avg_slope\":0,\"least_time\":300,\"threshold\":[300,400,500]}"), "c1", "l2", RouteType.Competition);
            // Without rankInfo the leg's data is read but fetchRank stays false.
            Assert.False(comp.GetLegInfo("c1", "l2", RouteType.Competition).fetchRank);

            // ComBasicDetail: the leg's rank page; times under each cut-off take that medal, a time on a cut-off the next.
            List<RankInfo> ranks = comp.ParseLegsInfo(leg, Json("{\"ranks\":["
                + "{\"rank\":1,\"time\":590,\"wkg\":4,\"weight\":65,\"userInfo\":{\"uid\":11,\"nickname\":\"A\"}},"
                + "{\"rank\":2,\"time\":600,\"wkg\":4,\"weight\":70,\"userInfo\":{\"uid\":12,\"nickname\":\"B\"}},"
                + "{\"rank\":3,\"time\":800,\"wkg\":3,\"weight\":72,\"userInfo\":{\"uid\":13,\"nickname\":\"C\"}},"
                + "{\"rank\":4,\"time\":950,\"wkg\":2,\"weight\":80,\"userInfo\":{\"uid\":14,\"nickname\":\"D\"}}]}"));
            // With thresholds 600, 720 and 900: 590 is under 600, so gold. 600 sits on the first
            // cut-off and is under 720, so silver. 800 is under 900, so bronze. 950 is over every
            // cut-off and gets no medal.
            Assert.Equal(new[] { "gold", "silver", "bronze", "" }, ranks.ConvertAll(r => r.medal));
            // Each row's uid is read from its userInfo.
            Assert.Equal(14u, ranks[3].uid);

            // A new list replaces the old one, legs included.
            comp.ParseCompetionInfo(Json("[]"));
            // After an empty list, leg l1 can no longer be found.
            Assert.Null(comp.GetLegInfo("c1", "l1", RouteType.Competition));
        }

        [Fact]
        public void Compilation_LegsBelongToTheirChallenge()
        {
            CompetitionMan comp = m_Game.compMan;
            comp.ParseBasicInfo(Json("[{\"cid\":\"b1\",\"symbol\":\"alps\",\"name\":\"Alps\",\"tags\":[],\"amount\":5,\"achieved\":2,\"total_achieved\":40}]"));
            // Compilation legs are parsed with their cid, like competition legs.
            comp.ParseBasicLegs("b1", Json("{\"legs\":[{\"lid\":\"x1\",\"name\":\"Col\",\"medal\":\"bronze\"}]}"));

            BasicLegInfo leg = comp.GetLegInfo("b1", "x1", RouteType.Basic);
            Assert.Equal("alps", leg.symbol);
            Assert.Equal("Alps", leg.compeName);
            // The leg's medal from the legs list goes into its rankInfo.
            Assert.Equal("bronze", leg.rankInfo.medal);
            Assert.Equal(2, comp.GetBasicInfo("b1").achieved);
            // A compilation's legs are not found as a competition.
            Assert.Null(comp.GetLegInfo("b1", "x1", RouteType.Competition));
        }

        [Fact]
        public void RouteChallenge_RouteListAndPagedRanks_FindTheRiderByUid()
        {
            OnlineMatchMan online = m_Game.onlineMatchMan;
            online.ParseSelfExerItemList(Json("[{\"lid\":\"r1\",\"name\":\"Lake\",\"sid\":3,\"type\":\"flat\",\"distance\":12000,\"elevation\":80,\"difficulty\":1},"
                + "{\"lid\":\"r2\",\"name\":\"Hill\",\"sid\":4,\"type\":\"climb\",\"distance\":9000,\"elevation\":600,\"difficulty\":3}]"));
            // A second item list replaces the first instead of adding to it.
            online.ParseSelfExerItemList(Json("[{\"lid\":\"r2\",\"name\":\"Hill\",\"sid\":4,\"type\":\"climb\",\"distance\":9000,\"elevation\":600,\"difficulty\":3}]"));
            Assert.Single(online.selfExerItemList);
            Assert.Equal(600f, online.selfExerItemList[0].elevation);

            online.ParseRouteList(Json("{\"rankInfo\":{\"rank\":7,\"time\":1300.5,\"height\":175,\"weight\":68,\"wkg\":3.1,\"device\":\"d\",\"fitUrl\":\"u\"},"
                + "\"ranks\":[" + Row(1, 501) + "]}"));
            // With true, the page is added after the rows already held.
            online.ParseRouteList(Json("{\"rankInfo\":{\"rank\":0},\"ranks\":[" + Row(2, 502) + "]}"), true);

            Assert.Equal(new[] { 501u, 502u }, online.routeRankListInfo.ConvertAll(r => r.userInfo.uid));
            // After the added page, whose rankInfo rank is 0, user 88 is not found.
            Assert.Null(online.getRouteInfoById(88));
            online.ParseRouteList(Json("{\"rankInfo\":{\"rank\":7,\"time\":1300.5,\"height\":175,\"weight\":68,\"wkg\":3.1,\"device\":\"d\",\"fitUrl\":\"u\"},"
                + "\"ranks\":[" + Row(1, 503) + "]}"));
            // A call without true starts the list over. The rider's own row is found with rank 7,
            // yet the list holds only row 503, so that row is kept apart from the list.
            Assert.Single(online.routeRankListInfo);
            Assert.Equal(7, online.getRouteInfoById(88).rank);
            Assert.Equal("coach", online.getRouteInfoById(88).userInfo.nickname);
            // Row 503 has the 1200.5 time that Row writes, not the own row's 1300.5.
            Assert.Equal(1200.5, online.getRouteInfoById(503).time);
        }

        /// <summary>
        /// Every row shares time 1200.5 and body data, and only the rank and uid vary. The uid also
        /// forms the nickname, for example "n501".
        /// </summary>
        static string Row(int rank, uint uid)
        {
            return "{\"rank\":" + rank + ",\"time\":1200.5,\"height\":180,\"weight\":70,\"wkg\":3.5,\"device\":\"trainer\",\"fitUrl\":\"f\","
                + "\"userInfo\":{\"uid\":" + uid + ",\"nickname\":\"n" + uid + "\",\"avatar\":\"\",\"experience\":10}}";
        }
    }
}
