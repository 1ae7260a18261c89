using LitJson;
using UnityEngine;
using UnityStandIn;
using Xunit;

namespace Tests.Game.Menus
{
    /// <summary>J12: a workout's steps as WorkoutDetailItem/JoinEventManager hand GET /api/v2/match/workout/{wid} to
    /// TrainingMan, then TrainingUI walks them (EnterNextStep when a step's end time passes, ConfigStep on restore).</summary>
    [Collection("Unity")]
    public class TrainingTests
    {
        /// <summary>
        /// A 300 s step, then a block of a 120 s step and a 60 s step repeated twice, then a 180 s
        /// step: six steps ending at 300, 420, 480, 600, 660 and 840. One tip belongs to the first
        /// step and one to the whole workout; a target of type null is also included.
        /// </summary>
        const string RidingWorkout = "{\"wid\":32477,\"name\":\"Sweet spot\",\"IF\":1,\"TSS\":60,\"intro\":\"Build\","
            + "\"steps\":["
            + "{\"intensity\":2,\"duration\":{\"value\":300},\"target\":[{\"type\":4,\"value\":55,\"unit\":\"%\"},{\"type\":3,\"value\":85}],"
            + "\"tips\":[{\"offset\":10,\"tip\":\"Easy\",\"last\":5}]},"
            + "{\"repeat\":2,\"steps\":["
            + "{\"intensity\":0,\"duration\":{\"value\":120},\"target\":[{\"type\":4,\"value\":250,\"unit\":\"W\"}]},"
            + "{\"intensity\":1,\"duration\":{\"value\":60},\"target\":[{\"type\":null},{\"type\":3,\"value\":0}]}]},"
            + "{\"intensity\":3,\"duration\":{\"value\":180},\"target\":[]}],"
            + "\"tips\":[{\"offset\":0,\"tip\":\"Welcome\",\"last\":8}]}";

        static TrainingMan Parsed(out Workout w)
        {
            Player.Reset();
            GameController gc = new GameObject("GameController").AddComponent<GameController>();
            GameController.manager = gc;
            gc.userInfo = new sync_messages.UserInfo { id = 7, FTP = 200f };
            TrainingMan man = gc.trainingMan;
            // A default origin index is passed, yet originIdx.workoutId comes out as "32477", so
            // the parser fills it from wid.
            man.ParseOneRidingWorkout(JsonMapper.ToObject(RidingWorkout), default(WorkoutOriginIdx));
            w = man.workoutDict[32477];
            return man;
        }

        [Fact]
        public void RidingWorkout_RepeatBlocksExpand_EndTimesAccumulate_TipsAnchorToTheirStep()
        {
            Workout w;
            Parsed(out w);

            // Trace: 300; 300+120=420; +60=480; +120=600; +60=660; +180=840. Both copies of the
            // repeat block appear in order.
            Assert.Equal(new[] { 300, 420, 480, 600, 660, 840 }, w.stepList.ConvertAll(s => s.endTime));
            Assert.Equal(840, w.duration);
            Assert.True(w.isFTP);
            // No creator is in the JSON, so this value comes from the parser itself.
            Assert.Equal("Lanvevia", w.creater);
            Assert.Equal("32477", w.originIdx.workoutId);

            WorkoutStep warm = w.stepList[0];
            Assert.Equal(55f, warm.targetPower);
            Assert.Equal("%", warm.unit);
            Assert.Equal(85f, warm.targetCadence);
            Assert.Equal(250f, w.stepList[1].targetPower);
            // The "W" unit is stored lower-cased.
            Assert.Equal("w", w.stepList[3].unit);
            // A step without a power target keeps -1; a cadence of 0 is "no cadence".
            Assert.Equal(-1f, w.stepList[2].targetPower);
            // The target entry of type null is skipped without error, and the explicit cadence 0
            // is kept as 0.
            Assert.Equal(0f, w.stepList[2].targetCadence);

            // One tip comes from step 0 and one from the workout; the repeated steps carry none.
            Assert.Equal(2, w.tipList.Count);
            // A step tip's beginTime is its offset plus the step's start: 0 + 10 = 10. A
            // workout-level tip keeps its offset and gets step -1.
            Assert.Equal(10f, w.tipList[0].beginTime);
            Assert.Equal(0, w.tipList[0].step);
            Assert.Equal("Welcome", w.tipList[1].tip);
            Assert.Equal(-1, w.tipList[1].step);
        }

        [Fact]
        public void Ride_WalksStepsToTheEnd_RestoresByTime_AndTargetsFollowFtpAndMultiplier()
        {
            Workout w;
            TrainingMan man = Parsed(out w);
            man.selectedWorkout = w;
            // EmptyData(false) starts the selected workout from its first step.
            man.EmptyData(false);

            // 55 % of FTP 200.
            Assert.Equal(110f, man.TargetPower, 3);
            man.MultiParam = 1.5f;
            // A MultiParam of 1.5 gives 110 × TrainingMan.maxParam, so the multiplier the target
            // uses is limited to maxParam.
            Assert.Equal(110f * TrainingMan.maxParam, man.TargetPower, 3);

            // Five advances reach index 5, the last step; isFinish stays false while that step
            // runs.
            for (int i = 1; i < 6; i++)
            {
                man.EnterNextStep();
                Assert.Equal(i, man.StepIndex);
                Assert.False(man.isFinish);
                // Step 1 targets 250 W absolute; the last step has no power target.
                if (i == 1) Assert.Equal(250f * TrainingMan.maxParam, man.TargetPower, 3);
            }
            Assert.Equal(0f, man.TargetPower);
            // Advancing past the last step sets isFinish and clears stepStart but keeps the index
            // at 5; a further call changes nothing.
            man.EnterNextStep();
            Assert.Equal(5, man.StepIndex);
            Assert.True(man.isFinish);
            Assert.False(man.stepStart);
            man.EnterNextStep();
            Assert.Equal(5, man.StepIndex);

            // Restart of the same workout, then a restore after a reconnect at the rider's time.
            man.EmptyData(false);
            // The restart keeps the selected workout and puts the index back to 0 and the
            // multiplier back to 1.
            Assert.Same(w, man.selectedWorkout);
            Assert.Equal(0, man.StepIndex);
            Assert.Equal(1f, man.MultiParam);
            // A step's end time counts as part of that step: 300 s is still step 0 and 301 s is
            // step 1. 659 s falls in step 4 (ending 660), and any time past 840 s lands on step 5.
            man.ConfigStep(300f);
            Assert.Equal(0, man.StepIndex);
            man.ConfigStep(301f);
            Assert.Equal(1, man.StepIndex);
            man.ConfigStep(659f);
            Assert.Equal(4, man.StepIndex);
            man.ConfigStep(5000f);
            Assert.Equal(5, man.StepIndex);
        }

        [Fact]
        public void MusicWorkout_StepsCarryHeartRange_TipsCarryTheirAction_NamesFollowTheLanguage()
        {
            Player.Reset();
            // Built directly, without a GameController, since music parsing is checked on its own
            // here.
            TrainingMan man = new TrainingMan();
            string lang = I18N.manager.currentLang;
            try
            {
                // LoginWindowComponent resets the step names once the language is chosen.
                I18N.manager.currentLang = "en";
                // Step names are built for the current language, so the language is set first. The
                // finally block restores both the language and the names for later tests.
                man.ResetIntensity();
                man.ParseOneMusicWorkout(JsonMapper.ToObject("{\"cid\":12,\"name\":\"Spin\",\"posture\":1,\"level\":2,"
                    + "\"files\":[{\"key\":\"k1\",\"addr\":\"http://cdn.example/k1.ogg\",\"size\":1024,\"hash\":\"h1\",\"time\":120}],"
                    + "\"steps\":[{\"intensity\":2,\"duration\":90,\"posture\":2,\"music\":\"m1\",\"target\":["
                    + "{\"type\":5,\"value\":120},{\"type\":6,\"value\":160},{\"type\":4,\"value\":200,\"unit\":\"W\"}],"
                    + "\"tips\":[{\"offset\":15,\"tip\":\"Stand\",\"last\":3,\"key\":\"stand\",\"action\":2}]},"
                    + "{\"intensity\":4,\"duration\":30,\"posture\":1,\"music\":\"m2\",\"target\":[],"
                    + "\"tips\":[{\"offset\":5,\"tip\":\"Go\",\"last\":2,\"key\":\"go\",\"action\":1}]}]}"));
            }
            finally
            {
                I18N.manager.currentLang = lang;
                man.ResetIntensity();
            }

            // Music workouts are keyed by cid in their own dictionary.
            Workout w = man.musicWorkoutDict[12];
            Assert.Equal("http://cdn.example/k1.ogg", w.musicFileList[0].addr);
            // Durations here are plain numbers rather than {"value": n}: 90, then 90 + 30 = 120.
            Assert.Equal(new[] { 90, 120 }, w.stepList.ConvertAll(s => s.endTime));
            Assert.Equal("Warm-up", w.stepList[0].enName);
            Assert.Equal("Sprint", w.stepList[1].zhName);
            // Targets of type 5 and 6 become the step's minimum and maximum heart rate.
            Assert.Equal(120f, w.stepList[0].targetMinHeart);
            Assert.Equal(160f, w.stepList[0].targetMaxHeart);
            Assert.Equal("w", w.stepList[0].unit);
            Assert.Equal(2, w.stepList[0].posture);
            Assert.Equal(-1f, w.stepList[1].targetPower);
            // Tip times add the step's start: 0 + 15 = 15 for step 0, and 90 + 5 = 95 for step 1.
            Assert.Equal(new[] { 15f, 95f }, w.tipList.ConvertAll(t => t.beginTime));
            Assert.Equal(new[] { 0, 1 }, w.tipList.ConvertAll(t => t.step));
            Assert.Equal(2, w.tipList[0].action);
        }
    }
}
