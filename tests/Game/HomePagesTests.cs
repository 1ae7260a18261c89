using System;
using System.Linq;
using UnityEngine;
using UnityStandIn;
using Xunit;

namespace Tests.Game.HomePages
{
    /// <summary>J8-J12: the home's pages in the host's scenes against the server stand-in (through the HTTP proxy
    /// setting), from the login, used through the input lines: the events, the online routes, the competitions and
    /// the workouts, each with the mistake its code checks.</summary>
    [Collection("Unity")]
    public class HomePagesTests : IDisposable
    {
        readonly GameRun m_Game = GameRun.AtHome();

        public HomePagesTests()
        {
            m_Game.Until(() => m_Game.Server.Requests.Contains("GET /api/v2/match/events/plan 200"), "the home page's menu");
            GameRun.Frames(30);
        }

        public void Dispose()
        {
            // the replies still on their way land while the home is alive, not in the next test's scenes
            DateTime until = DateTime.UtcNow.AddSeconds(1);
            while (DateTime.UtcNow < until) GameRun.Frames(1);
            m_Game.Dispose();
        }

        [Fact]
        public void Home_ShowsTheRiderAndTheEvents_AndARaceIsEnrolled()
        {
            // the rider model is the one for the account's sex (1), chosen before the events refresh that shows it
            Assert.Same(UnityEngine.Object.FindObjectOfType<PlayerControl>().normalBikeArr[1], PlayerControl.player);
            m_Game.Until(() => new[] { "Tempo Intervals", "Easy Spin", "Lakeside Race", "Tempo Group Ride" }.All(ConsoleInput.Screen().Contains), "the event cards");

            Do("click eventItem(Clone) 3");
            m_Game.Until(() => ConsoleInput.Screen().Contains("orderNumText: OrderNull(12/50)"), "the race's detail");
            Do("click joinBtn");
            m_Game.Until(() => ConsoleInput.Screen().Contains("orderNumText: OrderSucceed(13/50)"), "the enrolment");
            Assert.Contains("POST /api/v2/match/event/enroll 200", m_Game.Server.Requests);

            // back on the home, the card shows the enrolment, also once the list is fetched again
            int fetched = m_Game.Server.Requests.Count(r => r == "GET /api/v2/match/events 200");
            Do("click backBtn");
            m_Game.Until(() => m_Game.Server.Requests.Count(r => r == "GET /api/v2/match/events 200") > fetched, "the events fetched again");
            GameRun.Frames(10);
            m_Game.Until(() => ConsoleInput.Screen().Contains("orderNumText 3: OrderSucceed(13/50)"), "the enrolled card");

            // the group ride is full: a join is refused, and its tip says so
            Do("click eventItem(Clone) 4");
            m_Game.Until(() => ConsoleInput.Screen().Contains("orderNumText: OrderFull(20/20)"), "the group ride's detail");
            Do("click joinBtn");
            m_Game.Until(() => m_Game.Shows("warningText", "OrderFullTip"), "the refusal");
            Assert.Contains("POST /api/v2/match/event/enroll 406", m_Game.Server.Requests);
            Do("click orderTipBtn");
            m_Game.Until(() => ConsoleInput.Screen().Contains("showText: OrderFullTip"), "the full-house tip");
            NoExceptionIn("IndexUI", "PlayerControl", "SceneUI", "EventItem", "MatchDetailUI", "IndexWorkoutStepItem");
        }

        [Fact]
        public void Online_ListsRoutes_DrawsTheMap_AndARideThatCannotLoadIsReported()
        {
            Do("click onLineMatchBtn");
            m_Game.Until(() => ConsoleInput.Screen().Contains("desText: Two roads round the lake"), "the first route's detail");
            RouteMinMap map = IndexPageCtrl.Instance.routeMinMap;
            m_Game.Until(() => map.endIcon.activeSelf, "the mini-map");
            Assert.Equal(20f, map.GetRoadById(1).GetPosition(0).y);
            Assert.Equal(-20f, map.GetRoadById(3).GetPosition(0).y);

            Do("click selfExerItem(Clone) 2");
            m_Game.Until(() => ConsoleInput.Screen().Contains("desText: One long road up the hill"), "the second route's detail");
            Do("click routeListNextBtn");
            m_Game.Until(() => ConsoleInput.Screen().Contains("nickname 1: Climber"), "the route's ranks");
            Assert.Contains("GET /api/v2/match/line/rank/102 200", m_Game.Server.Requests);
            // the leader's recorded ride has no file to load
            Do("click routeListItem(Clone) 1");
            Do("click flagStartBtn");
            Do("click challengeAlertConfirmBtn");
            m_Game.Until(() => ConsoleInput.Screen().Contains("showText: BLS_306"), "the failed download's message");
            Do("click confirmBt");
            Do("click routeListBackBtn");
            // the group tab shows the rider: avatar, nickname, level
            Do("click unitMatchBtn");
            m_Game.Until(() => ConsoleInput.Screen().Contains("[text] nickNameText: NewRider"), "the group tab");
            Assert.NotNull(UnityEngine.Object.FindObjectOfType<UnitMatchUI>().avatarImage.sprite);
            Do("click selfExerBtn");
            Do("click exerciseBackBtn");
            m_Game.Until(() => ConsoleInput.Screen().Contains("[button] workOutBtn"), "the home");
            NoExceptionIn("OnLineMatchUI", "SelfExerciseUI", "SelfExerItem", "RouteListUI", "RouteListItem", "RouteMinMap", "Utils.Util", "UnitMatchUI");
        }

        [Fact]
        public void Competitions_SignUpNeedsTheAgreements_ThenPostsAndShowsTheStages()
        {
            Do("click competitionBtn");
            m_Game.Until(() => ConsoleInput.Screen().Contains("Hill Series"), "the challenges");
            Do("click compItem(Clone) 1");
            Do("click registBtn");
            // the form is filled from the rider's saved details (a sex, no name)
            m_Game.Until(() => ConsoleInput.Screen().Contains("[toggle] maleToggle: on"), "the sign-up's data");
            Do("click confirmBtn");
            m_Game.Until(() => ConsoleInput.Screen().Contains("warningText: BLS_121"), "the sign-up's warning");
            Assert.DoesNotContain("POST /api/v2/match/challenge/entry/information 200", m_Game.Server.Requests);

            Do("click stateMentToggle");
            Do("click noticeToggle");
            Do("type nameText Alice Rider");
            Do("type teleText 13800000000");
            Do("click confirmBtn");
            m_Game.Until(() => ConsoleInput.Screen().Contains("legNameText: Lake Sprint"), "the challenge's stages");
            Assert.Contains("POST /api/v2/match/challenge/entry/information 200", m_Game.Server.Requests);
            Do("click legItem(Clone) 2");
            m_Game.Until(() => ConsoleInput.Screen().Contains("legNameText: Lake Loop"), "the second stage");
            // the rank tab's own button (ranks about the rider's row) shows with that tab only
            Assert.DoesNotContain("[button] rankBtn", ConsoleInput.Screen());
            Do("click compRankBtn");
            m_Game.Until(() => ConsoleInput.Screen().Contains("Sprinter"), "the stage's ranks");
            int fetched = m_Game.Server.Requests.Count(r => r.StartsWith("GET /api/v2/match/leg/rank/"));
            Do("click rankBtn");
            m_Game.Until(() => m_Game.Server.Requests.Count(r => r.StartsWith("GET /api/v2/match/leg/rank/")) > fetched && !ConsoleInput.Screen().Contains("BLS_63"), "the ranks about the rider");
            NoExceptionIn("CompetitionBasicUI", "CompetitionItem", "IntroducePanel", "RegistPanel", "ComBasicDetail", "LegItem", "LegRankItem");
        }

        [Fact]
        public void Workouts_ShowACourseAndAWorkoutsSteps_AndBuyingWithoutPointsOffersARecharge()
        {
            Do("click workOutBtn");
            m_Game.Until(() => ConsoleInput.Screen().Contains("Tempo Builder"), "the catalogue");
            Assert.Contains(": Intervals", ConsoleInput.Screen());
            Do("click workoutCatItem(Clone) 1");
            m_Game.Until(() => ConsoleInput.Screen().Contains("authorText: Coach"), "the course");
            Do("click explainBtn 1");
            m_Game.Until(() => ConsoleInput.Screen().Contains("targetPercentText 8: 45%FTP"), "the workout's eight steps");
            Do("click closeBtn");
            Do("click buyButton 1");
            m_Game.Until(() => ConsoleInput.Screen().Contains("showText 1: TicketNullPleaseRecharge"), "the recharge offer");
            Assert.DoesNotContain(m_Game.Server.Requests, r => r.Contains("/workout/point/buy/"));
            NoExceptionIn("WorkoutUI", "WorkoutCatUI", "WorkoutCatItem", "CustomToggle", "WorkoutDetailUI", "WorkoutDetailItem", "WorkoutStepUI");
        }

        // none of the page's scripts threw, from the start
        void NoExceptionIn(params string[] scripts)
        {
            GameRun.Frames(10);
            foreach (string script in scripts) Assert.DoesNotContain("   at " + script + ".", m_Game.Log.ToString());
        }

        // a line as the player types it, then two frames (a panel the line opens starts before the next line)
        void Do(string line)
        {
            m_Game.Do(line);
            GameRun.Frames(2);
        }
    }
}
