/*
 * Records rides through LanveviaSTManager and its encoder in the ride loop's order, then decodes
 * the file and checks what a second manager reads from the manifest. The two crash tests stop
 * without an ActEnd, and each expects ParseManiFest to set the static lastFilePath to the file and
 * ShouldRestoreToLast to be true. The finished ride ends encoding and expects neither. The lap
 * test bypasses the manager, writing a header and one lap through its own encoder, with the lap
 * figures taken from a RidingStatsData.
 */
using System.Collections.Generic;
using System.IO;
using com.dalmenex.app.proto;
using Xunit;

namespace Tests.Game.Ride
{
    /// <summary>J29: a ride recorded as BikeManager does (LanveviaSTManager.Init, the encoder's Write* calls with the
    /// RidingStatsData totals), read back after a crash the way the home screen and the retransmission do
    /// (ParseManiFest, ShouldRestoreToLast, LanveviaSTDecoder).</summary>
    [Collection("Unity")]
    public class RideRecordTests : System.IDisposable
    {
        const uint Uid = 4242;
        /// <summary>
        /// Each test sets this to the file it made so that Dispose can delete it. It stays null
        /// when no file was made.
        /// </summary>
        string m_File;

        public void Dispose()
        {
            // The manifest and lastFilePath are static and outlive the test, and leaving them set
            // would let the next ParseManiFest find this ride.
            LanveviaSTManager.ClearManiFile();
            LanveviaSTManager.lastFilePath = "";
            if (m_File != null) File.Delete(m_File);
        }

        static GameController RoadChallenge()
        {
            GameController gc = RideSetup.Game();
            gc.CurMatchType = MatchType.RoadChallenge;
            gc.exerInfo = new SelfExerInfo { lid = "L7", name = "Lake", type = "climb", distance = 12.5f, elevation = 300f, difficulty = 2 };
            gc.exerInfo.lines.Add(3);
            gc.exerInfo.directions.Add(true);
            LanveviaSTManager.ClearManiFile();
            return gc;
        }

        // BikeManager.Update, once a second: stats first, then the instant message and the record.
        static void Tick(LanveviaSTManager st, RidingStatsData stats, long t, float power, float speed, float dist, float ele, DeviceStatus dual = null)
        {
            // Every tick writes the same slope 1.5 and position x 10, z 20. That is why each
            // record line shows slope 150 and the same lat and long.
            stats.AddOne(power, speed, 90, 140, dist, ele, t, false, 0);
            st.encoder.WriteLanveviaInstantMsg(t, 3, true, dist);
            st.encoder.WriteRecord(power, speed, 90, 140, dist, ele, 1.5f, t, 10f, 20f, dual);
        }

        static List<string> Decode(string path)
        {
            List<string> seen = new List<string>();
            using (FileStream fs = new FileStream(path, FileMode.Open))
            {
                // Every handler here returns false, so nothing stops decoding before the file
                // ends.
                new LanveviaSTDecoder(fs,
                    h => { seen.Add("header v" + h.Version + " p" + h.Platform); return false; },
                    s => { seen.Add("start " + s.Acttype + " @" + s.Timestampoffset); return false; },
                    e => { seen.Add("end @" + e.Timestampoffset + " dist " + e.Totaldistance + " max " + e.Maxpower + " avg " + e.Avgpower + " spd " + e.Avgspeed + " asc " + e.Totalascent + " elapsed " + e.Totalelapsedtime); return false; },
                    r => { seen.Add("record @" + r.Timestampoffset + " " + r.Power + "W " + r.Speed + " " + r.Distance + " slope " + r.Slope + " alt " + r.Altitude + " lat " + r.Positionlat + " long " + r.Positionlong + (r.Balance == null ? "" : " bal " + r.Balance.LefRightBalance)); return false; },
                    d => { seen.Add("device " + d.Uuid); return false; },
                    t => { seen.Add("reset " + t.Timestamp); return false; },
                    cs => { seen.Add("challenge " + cs.Lid + " @" + cs.mSecOffset); return false; },
                    ce => { seen.Add("challenge end " + ce.Lid + " " + ce.Finish); return false; },
                    i => { seen.Add("instant @" + i.mSecOffset + " route " + i.Routeid + " " + i.Positiondistance); return false; },
                    ls => { seen.Add("lap @" + ls.Timestampoffset); return false; },
                    le => { seen.Add("lap end @" + le.Timestampoffset + " dist " + le.Totaldistance + " asc " + le.Totalascent + " drop " + le.Totaldescent + " elapsed " + le.Totalelapsedtime + " avg " + le.Avgpower); return false; }).Decode();
            }
            return seen;
        }

        [Fact]
        public void CrashedRideIsResumedFromManifestAndFile()
        {
            GameController gc = RoadChallenge();
            LanveviaSTManager st = new LanveviaSTManager();
            // After Init, fullName holds the file path and encoder.startStamp is the zero for all
            // offsets below. So t0 + 1000 decodes as @1000 in instant messages (milliseconds) and
            // @1 in records (seconds).
            Assert.True(st.Init(Uid));
            m_File = st.fullName;
            long t0 = st.encoder.startStamp;
            st.encoder.WriteActStart(t0, (uint)Utils.Util.activity_type.ACTIVITY_TYPE_SEG_EXERCISE);
            st.encoder.WriteRoadChallengeStart(t0, gc.exerInfo.lid);
            RidingStatsData stats = new RidingStatsData();
            // Distance 10.25 m becomes 1025 (× 100) and speed 8.5 becomes 8500 (× 1000) in the
            // record.
            Tick(st, stats, t0 + 1000, 200, 8.5f, 10.25f, 12f);
            Tick(st, stats, t0 + 2000, 260, 9f, 19.5f, 13f, new DeviceStatus { left_right_balance = 52 });
            // The challenge result is handed over while the ride is still open, and no decoded
            // line comes from it.
            gc.RoadChallengeResult = "{\"rank\":3}";
            st.WriteRoadChallengeResultToMain();
            st.EnSureFileClosed();   // the game stops here (BikeManager.OnDestroy without finishing)

            // Without an ActEnd the list ends with the second record. Its balance of 52 comes from
            // the DeviceStatus passed to that tick only.
            Assert.Equal(new[]
            {
                "header v1 p13",
                "start 2 @0",
                "challenge L7 @0",
                "instant @1000 route 3 1025",
                // x 10 / z 20 mapped to the record's position fields; altitude (12 + 500) * 5
                "record @1 200W 8500 1025 slope 150 alt 2560 lat 429886344 long 1437172173",
                "instant @2000 route 3 1950",
                "record @2 260W 9000 1950 slope 150 alt 2565 lat 429886344 long 1437172173 bal 52",
            }, Decode(st.fullName));

            // lastFilePath is cleared first, so the assertion shows ParseManiFest itself restoring
            // the path from the manifest.
            LanveviaSTManager.lastFilePath = "";
            LanveviaSTManager home = new LanveviaSTManager();
            home.ParseManiFest();
            Assert.Equal(st.fullName, LanveviaSTManager.lastFilePath);
            Assert.True(home.ShouldRestoreToLast());
        }

        [Fact]
        public void CrashedFreeRideManifestIsRead()
        {
            GameController gc = RideSetup.Game();
            gc.CurMatchType = MatchType.FreeRiding;   // a plain free ride: no road chosen
            // This test does not go through RoadChallenge, so it clears the manifest itself before
            // Init.
            LanveviaSTManager.ClearManiFile();
            LanveviaSTManager st = new LanveviaSTManager();
            Assert.True(st.Init(Uid));
            m_File = st.fullName;
            // A single tick with no ActStart still leaves a manifest that ParseManiFest picks up.
            Tick(st, new RidingStatsData(), st.encoder.startStamp + 1000, 200, 8f, 8f, 10f);
            st.EnSureFileClosed();

            LanveviaSTManager.lastFilePath = "";
            LanveviaSTManager home = new LanveviaSTManager();
            home.ParseManiFest();
            Assert.Equal(st.fullName, LanveviaSTManager.lastFilePath);
            Assert.True(home.ShouldRestoreToLast());
        }

        [Fact]
        public void FinishedRideEndsFileAndIsNotOfferedAgain()
        {
            GameController gc = RoadChallenge();
            LanveviaSTManager st = new LanveviaSTManager();
            Assert.True(st.Init(Uid));
            m_File = st.fullName;
            long t0 = st.encoder.startStamp;
            st.encoder.WriteActStart(t0, (uint)Utils.Util.activity_type.ACTIVITY_TYPE_SEG_EXERCISE);
            RidingStatsData stats = new RidingStatsData();
            // a sample stamped before the start is dropped, not written with a wrapped offset
            st.encoder.WriteRecord(150, 5f, 80, 120, 0f, 10f, 0f, t0 - 5000, 0f, 0f);
            Tick(st, stats, t0 + 1000, 200, 8f, 8f, 10f);
            Tick(st, stats, t0 + 2000, 300, 10f, 18f, 14f);
            Tick(st, stats, t0 + 3000, 100, 6f, 24f, 12f);

            // RecordUploadMan, then BikeManager.FinishFitWritting
            st.encoder.WriteRoadChallengeEnd(t0 + 3500, gc.exerInfo.lid, true);
            // The stamp t0 + 4000 gives "end @4" and an elapsed time of 4000. The pre-start sample
            // went only to the encoder, so the averages cover the three ticks: (200 + 300 + 100) /
            // 3 = 200 W and (8 + 10 + 6) / 3 = 8.
            st.encoder.WriteActEnd(stats.totalElevation, stats.AccumulateDistance, stats.ridingTime, stats.Calorie(),
                stats.maxPower, stats.maxSpeed, stats.maxCadence, stats.maxHeart,
                stats.AvgPower(), stats.AvgSpeed(), stats.AvgCadence(), stats.AvgHeartRate(), t0 + 4000);
            // After EndEncoding, duringRecording is false and the manifest no longer points at
            // this file.
            st.EndEncoding(st.encoder);
            Assert.False(st.duringRecording);

            List<string> seen = Decode(st.fullName);
            Assert.Equal(new[] { "header v1 p13", "start 2 @0" }, seen.GetRange(0, 2));
            // The challenge end sits just before the ActEnd, in the order they were written.
            Assert.Equal("challenge end L7 True", seen[seen.Count - 2]);
            // ascent 4 m (10 -> 14), distance 24 m x 100, avg power 200, avg speed 8 m/s x 1000, elapsed in ms
            Assert.Equal("end @4 dist 2400 max 300 avg 200 spd 8000 asc 4 elapsed 4000", seen[seen.Count - 1]);
            // There are three records, one for each tick, and the one stamped t0 − 5000 is absent.
            Assert.Equal(3, seen.FindAll(s => s.StartsWith("record")).Count);

            LanveviaSTManager home = new LanveviaSTManager();
            home.ParseManiFest();
            // The path stays empty, unlike in the two crash tests.
            Assert.Equal("", LanveviaSTManager.lastFilePath);
            Assert.False(home.ShouldRestoreToLast());
        }

        [Fact]
        public void WorkoutLapsCarryTheLapTotals()
        {
            GameController gc = RideSetup.Game();
            gc.SetCurMatchTypeDirectly(MatchType.Workout);
            // No manager is used: the file is opened here with a fixed t0, so no manifest is
            // written or read.
            string path = m_File = Path.Combine(Path.GetTempPath(), "lap-" + System.Guid.NewGuid().ToString("N") + ".st");
            long t0 = 1700000000000;
            RidingStatsData stats = new RidingStatsData();
            using (FileStream fs = new FileStream(path, FileMode.Create))
            {
                LanveviaSTEncoder enc = new LanveviaSTEncoder(fs, t0);
                enc.WriteHeader(1, t0);
                // This sample comes before StartLap, so its power of 100 stays out of the lap
                // average, and its distance of 0 is where the lap distance starts.
                stats.AddOne(100, 5f, 80, 120, 0f, 10f, t0, false, 0);
                // BikeManager.Update on a step change: the lap starts, samples go in, the lap ends
                stats.StartLap(t0 + 1000);
                enc.WriteLapStart(t0 + 1000);
                stats.AddOne(200, 8f, 90, 140, 10f, 13f, t0 + 2000, false, 0);
                stats.AddOne(300, 9f, 90, 150, 19f, 11f, t0 + 3000, false, 0);
                stats.EndLap(t0 + 3000);
                // Ascent passes stats.totalElevation (10 → 13 = 3) while drop is the lap's 13 → 11
                // = 2. Lap time is 3000 − 1000 = 2000 ms, average power is (200 + 300) / 2 = 250,
                // and distance is 19 m × 100 = 1900.
                enc.WriteLapEnd(stats.totalElevation, stats.LapDrop(), stats.LapTotalTime(), stats.LapAccumulateDistance(),
                    stats.LapRidingTime(), stats.LapCalerie(), stats.LapMaxPower(), stats.LapMaxSpeed(),
                    stats.LapMaxCadence(), stats.LapMaxHeartRate(),
                    stats.AvgPower(true), stats.AvgSpeed(true), stats.AvgCadence(true), stats.AvgHeartRate(true), t0 + 3000);
            }
            // No ActStart or records were written, so only the header and the two lap messages
            // decode, with the lap end stamped @3.
            Assert.Equal(new[]
            {
                "header v1 p13",
                "lap @1",
                "lap end @3 dist 1900 asc 3 drop 2 elapsed 2000 avg 250",
            }, Decode(path));
        }
    }
}
