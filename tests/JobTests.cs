/*
 * Exercises three background jobs against a fresh database: neutral calibration, the scoring pass
 * and the building of emotion sequences. Each test builds a TestDatabase, writes camera states or
 * combined emotions, runs one job directly or on a background thread, and then checks the rows the
 * job left. The later two tests also check the progress markers in StarterAppStatus. A rerun, even
 * from a new Starter, picks up only rows that arrived after the marker.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using spustac.Dynamics;
using Xunit;

namespace spustac.Tests
{
    public class JobTests
    {
        [Fact]
        public void NeutralCalibrationStoresTrimmedMeansAndDropsUsersPastTenMinutes()
        {
            TestDatabase db = new TestDatabase();
            // The tenth of these five frames is eleven minutes old, so the test expects user 2 to
            // get no neutral row at all.
            DateTime expired = DateTime.Now.AddMinutes(-11);
            for (int i = 0; i < 5; i++)
            {
                db.AddCameraState(2, expired.AddSeconds(i), TestDatabase.Face());
            }
            // 10 eye widths below and 10 above the 70 of 40 that the trimmed mean keeps
            DateTime start = DateTime.Now;
            for (int i = 0; i < 90; i++)
            {
                // Frames are 40 ms apart, so the 90 of them span 3.6 s and all stay well inside
                // the ten-minute limit.
                db.AddCameraState(1, start.AddMilliseconds(40 * i), TestDatabase.Face(eyeWidth: i < 10 ? 10 : i < 80 ? 40 : 100));
            }

            // The users the starter's query returns are handed to the handler before its thread
            // starts, since the thread is what computes their neutral state.
            NeutralStateHandler handler = new NeutralStateHandler();
            foreach (NewUser user in new StarterDatabaseHandler().getListOfUsers(-1))
            {
                handler.addNewUserToList(user);
            }
            // Background, so a calculation that never ends cannot keep the test process alive
            // after the assertions.
            new Thread(handler.startNeutralStateCalculation) { IsBackground = true }.Start();
            // Polls every 100 ms for up to 10 s until the handler has written any neutral row.
            for (int i = 0; i < 100 && db.Count("NeutralEmotionalStates") == 0; i++)
            {
                Thread.Sleep(100);
            }

            string[] columns = { "x_eyes", "x_eyebrows", "x_lips_corners", "y_lips_bottom_top", "y_lips_corner_top", "y_lips_corner_bottom", "y_eye_eyebrow" };
            // Expected values trace Face's defaults: eye corners 23 and 26 at x 245 and 285 give
            // 40; brow ends 13 and 14 at 285 and 315 give 30; lip corners 3 and 4 at 270 and 330
            // give 60; lip top 294 and bottom 312 give 18; corner y 300 gives 6 above and 12
            // below; eye corner y 200 minus brow y 174 gives 26.
            Assert.Equal(new double[] { 40, 30, 60, 18, 6, 12, 26 },
                columns.Select(column => Convert.ToDouble(db.Column("select * from NeutralEmotionalStates where user_id_Id=1", column).Single())));
            Assert.Equal(0, db.Count("NeutralEmotionalStates", "user_id_Id=2"));
        }

        [Fact]
        public void ScoringPassStoresEachMethodAndTheCombinationForCalibratedUsersAndResumes()
        {
            TestDatabase db = new TestDatabase();
            // Calibrates user 1 with exactly the measures of a default Face, so a default face
            // scores as neutral for this user.
            db.Execute("INSERT INTO NeutralEmotionalStates (x_eyes, x_eyebrows, x_lips_corners, y_lips_bottom_top, y_lips_corner_top, y_lips_corner_bottom, y_eye_eyebrow, user_id_Id)" +
                " VALUES (@x_eyes, @x_eyebrows, @x_lips_corners, @y_lips_bottom_top, @y_lips_corner_top, @y_lips_corner_bottom, @y_eye_eyebrow, @user)",
                "@x_eyes", 40, "@x_eyebrows", 30, "@x_lips_corners", 60, "@y_lips_bottom_top", 18,
                "@y_lips_corner_top", 6, "@y_lips_corner_bottom", 12, "@y_eye_eyebrow", 26, "@user", 1);
            // a pass before the first camera state stores no second marker row later
            new Starter().calculateNewCameraStates();
            DateTime now = DateTime.Now;
            int surprised = db.AddCameraState(1, now, TestDatabase.Face(browRaise: 8, mouthOpen: 10));
            int uncalibrated = db.AddCameraState(2, now.AddSeconds(1), TestDatabase.Face());
            // a frame without face points fails all three methods, and the pass goes on
            int faceless = db.AddCameraState(1, now.AddSeconds(1), new List<FacePoint>());
            int neutral = db.AddCameraState(1, now.AddSeconds(2), TestDatabase.Face());

            // This pass must score the surprised and neutral states but skip user 2, who has no
            // neutral row, and the frame with no points.
            new Starter().calculateNewCameraStates();

            foreach (int state in new[] { surprised, neutral })
            {
                foreach (int method in new[] { 1, 2, 3 })
                {
                    // Each scored state gets exactly one Emotions row per method 1, 2 and 3, and
                    // one combined row.
                    Assert.Equal(1, db.Count("Emotions", "cam_state_id_Id=@state and method_id_Id=@method", "@state", state, "@method", method));
                }
                Assert.Equal(1, db.Count("CombinedEmotions", "CameraState_Id=@state", "@state", state));
            }
            Assert.Equal(0, db.Count("Emotions", "cam_state_id_Id=@state", "@state", uncalibrated));
            Assert.Equal(0, db.Count("Emotions", "cam_state_id_Id=@state", "@state", faceless));
            // A brow raise of 8 and a mouth opening of 10 go past the 6 and 3 that give 60 in the
            // rule tests, so method 1 reaches its ceiling of 100.
            Assert.Equal(100.0, db.Column("select surprise from Emotions where method_id_Id=1 and cam_state_id_Id=@state", "surprise", "@state", surprised).Single());
            // Method 3 stores probabilities on a 0 to 1 scale, so each of its rows must sum to 1
            // within nine decimals.
            Assert.All(db.Column("select anger+disgust+fear+happiness+sadness+surprise as total from Emotions where method_id_Id=3", "total"),
                total => Assert.Equal(1.0, Convert.ToDouble(total), 9));
            // The marker holds the id of the last camera state the pass handled, which is neutral,
            // the last one written.
            Assert.Equal(neutral, Convert.ToInt32(db.Column("select property_value from StarterAppStatus where property='STARTER_LAST_PROCESSED'", "property_value").Single()));

            // a restarted starter scores only the camera state that came after
            int next = db.AddCameraState(1, now.AddSeconds(3), TestDatabase.Face());
            new Starter().calculateNewCameraStates();
            // Nine rows are three methods times three states: surprised, neutral and next, so the
            // earlier states were not scored again.
            Assert.Equal(9, db.Count("Emotions"));
            Assert.Equal(3, db.Count("Emotions", "cam_state_id_Id=@state", "@state", next));
            Assert.Equal(3, db.Count("CombinedEmotions"));
        }

        [Fact]
        public void DynamicsStoresSequencesAndMergesTheSameEmotionWithinTwentySeconds()
        {
            TestDatabase db = new TestDatabase();
            DynamicsThread dynamics = new DynamicsThread();
            // a run before the first emotion stores a marker of 0, which the next run updates
            dynamics.processEmotionSequences();
            DateTime start = DateTime.Today.AddHours(12);
            for (int i = 0; i < 20; i++)
            {
                // Ten happiness frames at 12:00:00 to :09, then ten surprise frames at :10 to :19,
                // one second apart.
                AddCombinedEmotion(db, start.AddSeconds(i), i < 10 ? "happiness" : "surprise");
            }
            // another user's emotion comes in while the sequences are written: the next run takes it
            db.AddCameraState(3, start.AddSeconds(21), new List<FacePoint>());
            // The trigger fires while the run writes the surprise sequence, adding an anger
            // emotion for user 3's state at :21. The marker of 20 below shows that this run did
            // not take it.
            db.Execute("CREATE TRIGGER late AFTER INSERT ON EmotionSequence WHEN NEW.emotion='surprise' BEGIN" +
                " INSERT INTO CombinedEmotions (first_emotion, first_probability, second_emotion, second_probability, third_emotion, third_probability, CameraState_Id)" +
                " VALUES ('anger', 90, '-', 0, '-', 0, (SELECT max(Id) FROM CameraStates WHERE User_Id=3)); END");

            dynamics.processEmotionSequences();
            db.Execute("DROP TRIGGER late");
            Assert.Equal(new object[] { "happiness", "surprise" }, db.Column("select emotion from EmotionSequence order by Id", "emotion"));
            // Happiness is closed; surprise stays open because it is the latest and may still
            // grow.
            Assert.Equal(new object[] { 1L, 0L }, db.Column("select finished from EmotionSequence order by Id", "finished"));
            Assert.Equal(new object[] { 20L }, db.Column("select property_value from StarterAppStatus where property='DYNAMICS_LAST_PROCESSED'", "property_value"));

            // surprise again 6 s after the stored one ended: the stored sequence grows
            for (int i = 25; i < 31; i++)
            {
                AddCombinedEmotion(db, start.AddSeconds(i), "surprise");
            }
            dynamics.processEmotionSequences();
            Assert.Equal(2, db.Count("EmotionSequence", "User_Id=1"));
            Assert.Equal(start.AddSeconds(30), Convert.ToDateTime(db.Column("select * from EmotionSequence where emotion='surprise'", "end").Single()));
            Assert.Equal(new object[] { "anger" }, db.Column("select emotion from EmotionSequence where User_Id=3", "emotion"));
            // These six camera states get ids 22 to 27, after user 3's id 21, so the marker moves
            // to 27.
            Assert.Equal(new object[] { 27L }, db.Column("select property_value from StarterAppStatus where property='DYNAMICS_LAST_PROCESSED'", "property_value"));
        }

        /// <summary>
        /// Writes a faceless camera state for user 1 and a combined row whose first emotion is the
        /// given one, at 95 for surprise or 90 otherwise. The second and third slots are "-" with
        /// 0.
        /// </summary>
        private static void AddCombinedEmotion(TestDatabase db, DateTime time, string emotion)
        {
            int state = db.AddCameraState(1, time, new List<FacePoint>());
            db.Execute("INSERT INTO CombinedEmotions (first_emotion, first_probability, second_emotion, second_probability, third_emotion, third_probability, CameraState_Id)" +
                " VALUES (@emotion, @probability, @none, @zero, @none, @zero, @state)",
                "@emotion", emotion, "@probability", emotion == "surprise" ? 95 : 90, "@none", "-", "@zero", 0, "@state", state);
        }
    }
}
