using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using Newtonsoft.Json.Linq;
using Tests.Game.Device;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityStandIn;
using Xunit;

namespace Tests.Game.Ride
{
    /// <summary>J23-J29: a ride from the home, in the host's scenes against the server stand-in (through the HTTP
    /// proxy setting): the room answer loads scene 2 and its HUD; the stand-in account has no subscription, so the
    /// speed is held at 0 behind SubscribeTimeWarning unless the test itself sets one; a trainer's power comes over
    /// the bridge link; the end of the ride uploads its record (the cloud upload reaches the stand-in) and shows the
    /// results; a ride left by a crash is offered back at the next start.</summary>
    [Collection("Unity")]
    public class RideTests : IDisposable
    {
        const string TrainerId = "BluetoothLE#BluetoothLE00:1a:7d:da:71:13-d4:5e:12:34:56:78";
        readonly GameRun m_Game = new GameRun(keepReceived: true);
        readonly string m_Received;
        BridgeEnd m_Bridge;
        Thread m_Pedalling;
        volatile bool m_Stop;
        // the ride server the login's node names (127.0.0.1:7777) may be another program's: this test's link goes to
        // a port of its own where nothing answers, so the ride runs on the offline clock
        readonly System.Net.Sockets.UdpClient m_NoRideServer = new System.Net.Sockets.UdpClient(new IPEndPoint(IPAddress.Loopback, 0));

        public RideTests()
        {
            m_Received = Path.Combine(m_Game.Dir, "received");
            StartGame();
        }

        public void Dispose()
        {
            m_Stop = true;
            if (m_Pedalling != null) m_Pedalling.Join();
            if (m_Bridge != null) m_Bridge.Dispose();
            m_Game.Dispose();
            m_NoRideServer.Dispose();
        }

        /// <summary>The game from its start to the home page's menu, as the README's lines do; after a crash to the home,
        /// where the offer of the ride back comes before the first-bike choice (both use the one confirmation dialog).</summary>
        void StartGame(bool crashed = false)
        {
            m_Game.Start();
            int start = m_Game.Log.ToString().Length;
            if (crashed) m_Game.LeavePairing();
            else m_Game.ToHomeMenu();
            // the home's check for an unfinished ride has run (it waits for the home's state)
            m_Game.Until(() => m_Game.Log.ToString().IndexOf("ShouldRestoreToLast()", start) >= 0, "the home's check for an unfinished ride");
            // the device manager restores the last devices one second into the game (BLEBridge.Start); a rider's
            // trainer is linked after that
            m_Game.Until(() => Time.time > 1.5f, "the device restore");
            NetworkController.manager.enetClient.Config("127.0.0.1", ((IPEndPoint)m_NoRideServer.Client.LocalEndPoint).Port);
        }

        /// <summary>An alert's text on the screen (its name may carry an index when another alert is up too).</summary>
        static bool Shows(string text)
        {
            return System.Text.RegularExpressions.Regex.IsMatch(ConsoleInput.Screen(), @"\[text\] showText( \d+)?: " + text);
        }

        /// <summary>A route challenge on the given lines, entered as the route list's start button enters it.</summary>
        void EnterRoute(float distance, params int[] lines)
        {
            GameController gc = GameController.manager;
            gc.exerInfo = new SelfExerInfo { lid = "r" + lines[0], name = "Route " + lines[0], distance = distance, lines = lines.ToList(), directions = lines.Select(l => true).ToList() };
            NetworkController.manager.SendEnterRoom(MatchType.RoadChallenge, 6, lines[0], true, 0, () =>
            {
                gc.onlineMatchMan.isChallengeMirror = false;
                gc.predefined_lines = lines;
                SceneManager.LoadScene(2);
            });
            m_Game.Until(() => SceneManager.GetActiveScene().buildIndex == 2 && GameUIControl.instance != null && BikeManager.manager != null, "the ride scene");
        }

        /// <summary>In the ride: the test's own subscription (the stand-in's account has none), then a trainer linked
        /// over the bridge, sending 250 W every 200 ms.</summary>
        void SubscribeAndPedal()
        {
            GameController.manager.subscribeMan.subscribeTime = DateTimeOffset.UtcNow.ToUnixTimeSeconds() + 86400;
            m_Bridge = new BridgeEnd();
            BLEBridge.manager.bleDevs[(int)DeviceType.Fec] = new DeviceStatus { UUID = TrainerId, Name = "trainer", DeviceMode = DeviceMode.BLE, connectStatus = 1 };
            BLEBridge.manager.defaulPowerDeviceUUID = TrainerId;
            m_Pedalling = new Thread(() =>
            {
                while (!m_Stop)
                {
                    // FE-C page 0x19 (trainer data): power 0x0FA = 250 W
                    m_Bridge.Send(new { MessageType = "Charaterictis", DeviceId = TrainerId, CharaterictisType = "FecNotifyUUID", CharaterictisTypeData = "A4094E051900000000FA000000" });
                    Thread.Sleep(200);
                }
            }) { IsBackground = true };
            m_Pedalling.Start();
        }

        /// <summary>The home's route list, as the README's lines open it: the N-th route, its detail, then its ranks.</summary>
        void OpenRouteRanks(int n, string detail)
        {
            m_Game.Do("click onLineMatchBtn");
            m_Game.Until(() => ConsoleInput.Screen().Contains("[click] selfExerItem(Clone) 2"), "the route list");
            m_Game.Do("click selfExerItem(Clone) " + n);
            m_Game.Until(() => ConsoleInput.Screen().Contains("desText: " + detail), "the route's detail");
            m_Game.Do("click routeListNextBtn");
        }

        [Fact]
        public void Ride_ShowsTheHud_BehindTheSubscriptionWarning()
        {
            // the route list's first route (no own record to race), started as the README's lines start it: its lines
            // (a main route, a connecting road, another main route) pass the ride's route check
            OpenRouteRanks(1, "Two roads round the lake");
            m_Game.Until(() => ConsoleInput.Screen().Contains("[button] flagStartBtn"), "the route's start");
            GameRun.Frames(10);
            m_Game.Do("click flagStartBtn");
            m_Game.Until(() => SceneManager.GetActiveScene().buildIndex == 2 && GameUIControl.instance != null && BikeManager.manager != null, "the ride scene");
            GameRun.Frames(120);
            Assert.Equal(new[] { 1, 17, 15 }, GameController.manager.predefined_lines);
            string screen = ConsoleInput.Screen();
            Assert.True(Shows("SubscribeTimeWarning"), screen);
            Assert.Contains("[text] speedText: 0", screen);
            Assert.False(GameController.manager.subscribeMan.canRiding);
            Assert.Equal(0f, BikeManager.manager.GetPlayer().Speed);
        }

        [Fact]
        public void RouteStart_RightAfterARefresh_RidesWithNoOpponent()
        {
            // the refresh clears the picked row until its ranks come back; a start before then rides the route alone
            OpenRouteRanks(1, "Two roads round the lake");
            m_Game.Until(() => ConsoleInput.Screen().Contains("[button] flagStartBtn"), "the route's start");
            GameRun.Frames(10);
            m_Game.Do("click refreshBtn");
            m_Game.Do("click flagStartBtn");
            m_Game.Until(() => SceneManager.GetActiveScene().buildIndex == 2 && GameUIControl.instance != null && BikeManager.manager != null, "the ride scene");
            Assert.False(GameController.manager.onlineMatchMan.isChallengeMirror);
        }

        [Fact]
        public void OwnRecord_OnRouteTwo_IsAskedFor_DownloadedAndRacedAgainst()
        {
            OpenRouteRanks(2, "One long road up the hill");
            // the leaderboard holds the rider's record, picked first: its start asks to race it
            m_Game.Until(() => ConsoleInput.Screen().Contains("nickname 1: Climber"), "the route's ranks");
            GameRun.Frames(5);
            Assert.Contains("[button] flagStartBtn: BLS_311", ConsoleInput.Screen());
            m_Game.Do("click flagStartBtn");
            m_Game.Do("click challengeAlertConfirmBtn");
            m_Game.Until(() => SceneManager.GetActiveScene().buildIndex == 2 && BikeManager.manager != null && BikeManager.manager.GetPlayer() != null, "the race");
            Assert.Contains("GET /fit/102-10001.fit 200", m_Game.Server.Requests);
            Assert.True(GameController.manager.onlineMatchMan.isChallengeMirror);
            // the record's ride, read from its file: 8.2 km in its time
            Assert.Equal(1835500, GameController.manager.fitDataList.Last().timestamp);
            SubscribeAndPedal();
            m_Game.Until(() => BikeManager.manager.GetPlayerById(8888) != null && BikeManager.manager.GetPlayer().Speed > 0, "the record's rider", 0.1f);
            // the turn the HUD's turn button makes once confirmed: the record's rider leaves the road
            BikeManager.manager.TurnAround();
            m_Game.Until(() => GameController.manager.CurMatchType == MatchType.FreeRiding, "the turn");
            GameRun.Frames(10);
            Assert.Null(BikeManager.manager.GetPlayerById(8888));
        }

        [Fact]
        public void Event_UnderWay_IsEnteredFromItsCard_AndItsRanksShow()
        {
            // the stand-in's third event started before today and runs on: its entry is open
            // the day's workout cards come first, then the events
            m_Game.Until(() => new[] { ": Easy Spin", ": Open Crit", "[click] eventItem(Clone) 5" }.All(ConsoleInput.Screen().Contains), "the event cards");
            m_Game.Do("click eventItem(Clone) 5");
            m_Game.Until(() => ConsoleInput.Screen().Contains("[button] joinBtn"), "the event's detail");
            m_Game.Do("click joinBtn");
            m_Game.Until(() => SceneManager.GetActiveScene().buildIndex == 2 && BikeManager.manager != null && BikeManager.manager.GetPlayer() != null, "the event's ride");
            Assert.Equal(MatchType.Match, GameController.manager.CurMatchType);
            Assert.Equal(503, GameController.manager.eventManager.selectedInfo.eid);
            // the event's ranks, riders without a result among them, list every rider
            m_Game.Until(() => ConsoleInput.Screen().Contains(": SecondRider"), "the event's ranks");
            Assert.DoesNotContain("EventRankItem", m_Game.Log.ToString());
        }

        [Fact]
        public void Ride_WithASubscription_TheTrainersPowerMovesTheRider_AndTheTrainerGetsTheSlope()
        {
            EnterRoute(3000f, 1);
            SubscribeAndPedal();
            int mark = m_Bridge.Mark();
            m_Game.Until(() => BikeManager.manager.GetPlayer().AccumulateDistance > 50, "the rider to move", 0.1f);
            Assert.True(GameController.manager.subscribeMan.canRiding);
            MBike rider = BikeManager.manager.GetPlayer();
            m_Game.Until(() => rider.Power == 250f, "the trainer's power", 0.1f);
            Assert.True(rider.Speed > 3f, "speed " + rider.Speed);
            GameRun.Frames(3, 0.1f);
            string screen = ConsoleInput.Screen();
            Assert.Contains("[text] powerText: 250", screen);
            Assert.DoesNotContain("[text] speedText: 0\n", screen);
            Assert.False(Shows("SubscribeTimeWarning"), screen);
            // route 1 climbs at 2%, of which the trainer gets 70% (MBike.CurrentSlopeForCal)
            Assert.Equal(1.4, Grade(mark), 1);
        }

        /// <summary>The trainer's first slope write after the mark: its wind resistance, then the slope as FE-C page 0x33
        /// (grade in 0.01 % steps from -200 %, little-endian, bytes 9-10).</summary>
        double Grade(int mark)
        {
            JObject slope = m_Bridge.WaitFor("WriteCharaterictis", mark, 5000);
            if (!((string)slope["SendMessage"]).StartsWith("A4094F0533")) slope = m_Bridge.WaitFor("WriteCharaterictis", m_Bridge.Mark(), 5000);
            string frame = (string)slope["SendMessage"];
            Assert.Equal(TrainerId, (string)slope["DeviceId"]);
            Assert.StartsWith("A4094F0533FFFFFFFF", frame);
            return Convert.ToInt32(frame.Substring(20, 2) + frame.Substring(18, 2), 16) * 0.01 - 200;
        }

        [Fact]
        public void CompetitionStage_ClimbsAsItsRoadData_AndTheTrainerGetsItsGrade()
        {
            // the running competition's first stage (4.1 km at 5.1 %), started from its page
            m_Game.Do("click competitionBtn");
            m_Game.Until(() => ConsoleInput.Screen().Contains("[click] compItem(Clone) 2"), "the competitions");
            m_Game.Do("click compItem(Clone) 2");
            m_Game.Until(() => CompetitionBasicUI.Instance.detailPanel.ChoisedLegItem != null, "the first stage's detail");
            m_Game.Do("click startBtn");
            m_Game.Until(() => SceneManager.GetActiveScene().buildIndex == 2 && BikeManager.manager != null && BikeManager.manager.GetPlayer() != null, "the stage's ride");
            SubscribeAndPedal();
            // on its first road and past it (1 km), the trainer gets 70 % of the stage's grade; the climb follows the
            // stage's road data (its third point: 1025.5 m, 52.3 m up)
            foreach (float km in new[] { 0.5f, 1.1f })
            {
                m_Game.Until(() => BikeManager.manager.GetPlayer().AccumulateDistance > km * 1000, km + " km", 0.1f);
                Assert.Equal(3.57, Grade(m_Bridge.Mark()), 2);
            }
            GameRun.Frames(3, 0.1f);
            Assert.Contains("[text] compEleText: 52.3", ConsoleInput.Screen());
        }

        [Fact]
        public void Workout_Solo_ShowsNoVoicePanel_UntilAVoiceLinkShowsIt()
        {
            // a trainer is linked (a workout's start asks for one)
            BLEBridge.manager.bleDevs[(int)DeviceType.Fec] = new DeviceStatus { UUID = TrainerId, Name = "trainer", DeviceMode = DeviceMode.BLE, connectStatus = 1 };
            BLEBridge.manager.defaulPowerDeviceUUID = TrainerId;
            m_Game.Do("click workOutBtn");
            m_Game.Until(() => ConsoleInput.Screen().Contains("[click] workoutCatItem(Clone) 1"), "the workouts");
            m_Game.Do("click workoutCatItem(Clone) 1");
            m_Game.Until(() => ConsoleInput.Screen().Contains("[button] startBtn 1"), "the category's workouts");
            m_Game.Do("click startBtn 1");
            m_Game.Until(() => ConsoleInput.Screen().Contains("[text] workoutNameText: Tempo Intervals"), "the workout's ride");
            Assert.DoesNotContain("micstatusText", ConsoleInput.Screen());
            GameUIControl.instance.trainingUI.ShowMicroUI(10003, true);
            GameRun.Frames(2);
            Assert.Contains("[button] miccloseBtn", ConsoleInput.Screen());
        }

        [Fact]
        public void RideEnd_UnderHalfAKilometreIsTooShort_PastTheFinishTheRecordIsUploadedAndTheResultsShow()
        {
            EnterRoute(600f, 1);
            SubscribeAndPedal();
            GameRun.Frames(10);
            // leaving at once: too short to keep
            m_Game.Do("click exitBtn");
            GameRun.Frames(2);
            Assert.True(Shows("BLS_214"), ConsoleInput.Screen());
            m_Game.Do("click cancelBt");
            m_Game.Until(() => GameController.manager.RoadChallengeResult != "" && BikeManager.manager.GetPlayer().AccumulateDistance > 600, "the route's finish", 0.1f);
            m_Game.Do("click exitBtn");
            GameRun.Frames(2);
            Assert.True(Shows("BLS_213"), ConsoleInput.Screen());
            m_Game.Do("click confirmBt");
            m_Game.Until(() => GameUIControl.instance.playerResultUI.roadResultUI.GetComponent<CanvasGroup>().alpha == 1f, "the results");
            string key = BikeManager.manager.stMan.fileName;
            Assert.True(File.Exists(Path.Combine(m_Received, "uploads", key)), "the uploaded record " + key);
            string[] kept = File.ReadAllLines(Path.Combine(m_Received, "requests.log"));
            Assert.Contains(kept, l => l.StartsWith("POST /api/v2/stuffs/record/uptoken {\"key\":\"" + key + "\""));
            Assert.Contains(kept, l => l.StartsWith("POST /api/v2/riding/record {"));
            Assert.Contains(kept, l => l.StartsWith("POST /api/v2/match/line/rank "));
            Assert.Equal(3, GameController.manager.recordUploadMan.rank);
            // the result data count up to the ride's: 0.6 km
            m_Game.Until(() => ConsoleInput.Screen().Contains("[text] dataDistanceText: 0.6"), "the ride's distance in the results");
            Assert.False(Shows("BLS_7"), ConsoleInput.Screen());
        }

        [Fact]
        public void RideLeftByACrash_IsResumedWithItsDistance_OrDeclinedAndUploaded()
        {
            EnterRoute(3000f, 1);
            SubscribeAndPedal();
            m_Game.Until(() => BikeManager.manager.GetPlayer().AccumulateDistance > 600, "a ride of 600 m", 0.1f);
            GameRun.Frames(20, 0.1f);
            float ridden = BikeManager.manager.GetPlayer().AccumulateDistance;

            // the game dies mid-ride; at the next start the home offers the ride back
            Crash();
            StartGame(true);
            Assert.True(Shows("BLS_839"), ConsoleInput.Screen());
            m_Game.Do("click confirmBt");
            m_Game.Until(() => SceneManager.GetActiveScene().buildIndex == 2 && BikeManager.manager != null && BikeManager.manager.GetPlayer() != null, "the resumed ride");
            GameRun.Frames(10);
            Assert.Equal(MatchType.RoadChallenge, GameController.manager.CurMatchType);
            Assert.Equal(new[] { 1 }, GameController.manager.predefined_lines);
            Assert.InRange(BikeManager.manager.GetPlayer().AccumulateDistance, ridden - 60, ridden + 60);

            // it dies again; this time the rider declines, and the record is queued and uploaded from the home, past a
            // queued record cut short by an earlier crash
            Crash();
            string queue = Path.Combine(Application.persistentDataPath, "10001", "record_mani");
            Directory.CreateDirectory(queue);
            File.WriteAllText(Path.Combine(queue, "cut"), "{\"mani\":\"{");
            StartGame(true);
            Assert.True(Shows("BLS_839"), ConsoleInput.Screen());
            m_Game.Do("click cancelBt");
            m_Game.Until(() => File.Exists(Path.Combine(m_Received, "requests.log"))
                && File.ReadAllLines(Path.Combine(m_Received, "requests.log")).Any(l => l.StartsWith("POST /api/v2/riding/record {")), "the queued record's upload", 0.1f);
            string record = File.ReadAllLines(Path.Combine(m_Received, "requests.log")).Last(l => l.StartsWith("POST /api/v2/riding/record {"));
            JObject sent = JObject.Parse(record.Substring(record.IndexOf('{')));
            Assert.True(File.Exists(Path.Combine(m_Received, "uploads", (string)sent["fitUrl"])), "the uploaded record file " + sent["fitUrl"]);
            // the sent record leaves the queue and the pass goes on to the cut one, which it skips
            m_Game.Until(() => Directory.GetFiles(queue).All(f => Path.GetFileName(f) == "cut"), "the sent record's removal", 0.1f);
            GameRun.Frames(10, 0.1f);
            Assert.DoesNotContain("JsonReaderException", m_Game.Log.ToString());
            Assert.InRange((float)sent["totalDistance"], ridden - 60, ridden + 400);
            // the ride's start time is read from the record in milliseconds: this year, not 1970 (the offline clock runs
            // on the frame time, ahead of the wall clock here)
            Assert.InRange((long)sent["startRidingTime"], DateTimeOffset.UtcNow.AddHours(-1).ToUnixTimeMilliseconds(), DateTimeOffset.UtcNow.AddHours(1).ToUnixTimeMilliseconds());
        }

        /// <summary>The game's process ends without leaving the ride: nothing is closed or sent; the player's files stay.</summary>
        void Crash()
        {
            m_Stop = true;
            if (m_Pedalling != null) m_Pedalling.Join();
            m_Pedalling = null;
            m_Stop = false;
            Player.Reset(true);
            if (m_Bridge != null) m_Bridge.Dispose();
            m_Bridge = null;
        }
    }
}
