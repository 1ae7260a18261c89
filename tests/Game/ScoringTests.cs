/*
 * Tests music-workout scoring at two levels. The first is ScoreManager, which is configured once
 * with the workout length and then fed one sample per second of power, target cadence, cadence and
 * heart rate. The second is CadenceManager alone, fed a target of 80 and one cadence per second.
 * The helpers build cadence sequences: streaks on target, stops (cadence 0) and their
 * concatenations. Expected totals are written as sums of cadence points, streak bonus and a
 * percentage bonus on those two, so each part can be checked on its own.
 */
using System.Collections.Generic;
using UnityStandIn;
using Xunit;

namespace Tests.Game
{
    /// <summary>J25: music-workout scoring (ScoreManager over CadenceManager).</summary>
    [Collection("Unity")]
    public class ScoringTests
    {
        public ScoringTests() { Player.Reset(); }

        /// <summary>
        /// Scores each cadence against a target of 80, one call per second, and returns the running
        /// total.
        /// </summary>
        static int CadenceTotal(params int[] cadences)
        {
            CadenceManager c = new CadenceManager();
            foreach (int cadence in cadences) c.CalScore(80, cadence);
            return c.GetTotalScore();
        }

        static int[] Repeat(int cadence, int count)
        {
            int[] a = new int[count];
            for (int i = 0; i < count; i++) a[i] = cadence;
            return a;
        }

        static int[] Join(params int[][] parts)
        {
            List<int> all = new List<int>();
            foreach (int[] p in parts) all.AddRange(p);
            return all.ToArray();
        }

        [Fact]
        public void MusicWorkout_ScoresCadenceBandsPowerAndHeartRateOverTheRide()
        {
            // As JoinEventManager and BikeManager drive it: Config once, CalScore each second.
            ScoreManager score = new ScoreManager();
            score.Config(new MusicWorkout { time = 10 });
            // The sample with cadence 0 also gets power 0, which leaves 9 of the 10 seconds
            // powered.
            int[] cadences = { 80, 81, 79, 82, 83, 84, 85, 90, 0, 80 };
            for (int i = 0; i < cadences.Length; i++)
                score.CalScore(cadences[i] == 0 ? 0f : 150f, 80, cadences[i], 120f);

            // cadence 5+5+5+4+3+2+1+0+0+5 = 30 plus 10% = 33; power 9 of 10 s: 10% of 100 * 0.9 = 9; heart rate 15
            Assert.Equal(57, score.GetTotalScore());
        }

        /// <summary>
        /// Each case reads as 5 points per second on target, then the streak bonus, then 10% of
        /// both truncated: for 5 seconds, 25 + 500 = 525 and 10% gives 52. The bonus per second
        /// grows with the band: 100 at 5 and 11 seconds, 200 at 31 seconds (6200) and 300 at 61
        /// seconds (18300).
        /// </summary>
        [Theory]
        [InlineData(4, 20 + 0 + 2)]
        [InlineData(5, 25 + 500 + 52)]
        [InlineData(11, 55 + 1100 + 115)]
        [InlineData(31, 155 + 6200 + 635)]
        [InlineData(61, 305 + 18300 + 1860)]
        public void StreakOnTarget_EarnsTheBonusOfItsLengthBand(int length, int expected)
        {
            Assert.Equal(expected, CadenceTotal(Repeat(80, length)));
        }

        /// <summary>
        /// The third term is the continuity bonus on the 2100 from both streaks: 10% (210) after a
        /// 60 s stop, 8% (168) after 61 s, and nothing after 300 s.
        /// </summary>
        [Theory]
        [InlineData(60, 100 + 2000 + 210)]
        [InlineData(61, 100 + 2000 + 168)]
        [InlineData(300, 100 + 2000 + 0)]
        public void StopOfOverAMinute_CutsTheContinuityBonus_AndFiveMinutesRemovesIt(int stop, int expected)
        {
            // Two streaks of 10 on target (the first banked when the stop begins) around a stop.
            Assert.Equal(expected, CadenceTotal(Join(Repeat(80, 10), Repeat(0, stop), Repeat(80, 10))));
        }

        [Fact]
        public void MusicWorkout_StreakBonusCountsOnce()
        {
            ScoreManager score = new ScoreManager();
            score.Config(new MusicWorkout { time = 10 });
            // Ten samples on target make a single 10-second streak: 50 + 1000, plus 10% = 1155.
            // The streak is not also counted a second time by ScoreManager.
            for (int i = 0; i < 10; i++) score.CalScore(150f, 80, 80, 120f);

            // cadence 50 + streak 1000 + 10% = 1155; power 10; heart rate 15
            Assert.Equal(1180, score.GetTotalScore());
        }
    }
}
