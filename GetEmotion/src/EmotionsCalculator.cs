using System.Linq;

namespace GetEmotion
{
    /// <summary>
    /// Main class that calculate user's emotions from evaluated points of expression's face
    /// </summary>
    public class EmotionsCalculator : IEmotionsCalculator
    {
        /// <summary>
        /// Get happiness emotion
        /// </summary>
        /// <param name="LipsOutCornersX_neutral"></param>
        /// <param name="LipsTopBotY_neutral"></param>
        /// <param name="LipsCornerTopY_neutral"></param>
        /// <param name="LipsCornerBotY_neutral"></param>
        /// <param name="LipsOutCornersX_actual"></param>
        /// <param name="LipsTopBotY_actual"></param>
        /// <param name="LipsCornerTopY_actual"></param>
        /// <param name="LipsCornerBotY_actual"></param>
        /// <param name="toleranceLipsX"></param>
        /// <returns></returns>
        private static double getHappiness(
            double LipsOutCornersX_neutral,
            double LipsTopBotY_neutral,
            double LipsCornerTopY_neutral,
            double LipsCornerBotY_neutral,

            double LipsOutCornersX_actual,
            double LipsTopBotY_actual,
            double LipsCornerTopY_actual,
            double LipsCornerBotY_actual,

            double toleranceLipsX
        )
        {
            //metrics
            //smile--> X > neutralX, LipsCornerBot > neutralLCB, LipsCornerTop < neutralLTB, abs(LipsBotTop - neutralLBT) < tolerance
            //laugh--> X > neutralX, LipsCornerBot > neutralLCB, LipsCornerTop < neutralLTB, abs(LipsBotTop - neutralLBT) > tolerance

            double happiness = LipsCornerBotY_actual + LipsOutCornersX_actual + LipsTopBotY_actual - LipsCornerTopY_actual -
                (LipsCornerBotY_neutral + LipsOutCornersX_neutral + LipsTopBotY_neutral - LipsCornerTopY_neutral);
            //100 procent is when happiness=60
            happiness = (100 * happiness) / 60;
            // The result is clamped to 0..100. A NaN input passes both tests and is returned as
            // NaN.
            if (happiness < 0) return 0;
            else if (happiness > 100) return 100;
            else return happiness;
        }

        /// <summary>
        /// Get surprise value
        /// </summary>
        /// <param name="BrowToEyeY_neutral"></param>
        /// <param name="LipsTopBotY_neutral"></param>
        /// <param name="BrowToEyeY_actual"></param>
        /// <param name="LipsTopBotY_actual"></param>
        /// <param name="toleranceBrowEyeY"></param>
        /// <returns></returns>
        private static double getSurprise(
            double BrowToEyeY_neutral,
            double LipsTopBotY_neutral,

            double BrowToEyeY_actual,
            double LipsTopBotY_actual,

            double toleranceBrowEyeY
        )
        {
            //metrics
            //yawning-> BrowToEyeY > neutralBEY + tolerance, LipsTopBot = neutralLTB
            //surprise-> BrowToEyeY > neutralBEY + tolerance, LipsTopBot > neutralLTB
            double surprise;
            // This test is the exact complement of the one in getYawn. Strict > here against <=
            // there means surprise and yawn are never both nonzero.
            if (BrowToEyeY_actual > BrowToEyeY_neutral + toleranceBrowEyeY)
                surprise = BrowToEyeY_actual + LipsTopBotY_actual - (BrowToEyeY_neutral + LipsTopBotY_neutral);
            else return 0;
            //100 procent is when surprise=15
            surprise = (100 * surprise) / 15;
            // The combined growth of brow-to-eye and lip opening is scaled so that 15 units equal
            // 100 percent. For example, 6 units gives 40.
            if (surprise < 0) return 0;
            else if (surprise > 100) return 100;
            else return surprise;
        }

        /// <summary>
        /// Get yawn value
        /// </summary>
        /// <param name="BrowToEyeY_neutral"></param>
        /// <param name="LipsTopBotY_neutral"></param>
        /// <param name="BrowToEyeY_actual"></param>
        /// <param name="LipsTopBotY_actual"></param>
        /// <param name="toleranceBrowEyeY"></param>
        /// <returns></returns>
        private static double getYawn(
            double BrowToEyeY_neutral,
            double LipsTopBotY_neutral,

            double BrowToEyeY_actual,
            double LipsTopBotY_actual,

            double toleranceBrowEyeY
        )
        {
            //metrics
            //yawning-> BrowToEyeY = neutralBEY, LipsTopBot > neutralLTB
            //surprise-> BrowToEyeY > neutralBEY + tolerance, LipsTopBot > neutralLTB
            double yawn;
            // Yawning applies only when the brows stay within the tolerance of neutral. Otherwise
            // the mouth opening is credited to surprise.
            if (BrowToEyeY_actual <= BrowToEyeY_neutral + toleranceBrowEyeY)
                yawn = LipsTopBotY_actual - LipsTopBotY_neutral;
            else return 0;
            //100 procent is when yawn=15
            yawn = (100 * yawn) / 15;
            // The lip opening is scaled so that 15 units equal 100 percent. For example, 3 units
            // gives 20. A mouth that closes more than neutral clamps to 0.
            if (yawn < 0) return 0;
            else if (yawn > 100) return 100;
            else return yawn;
        }

        /// <summary>
        /// get sadness value
        /// </summary>
        /// <param name="LipsCornerBotY_neutral"></param>
        /// <param name="LipsCornerTopY_neutral"></param>
        /// <param name="LipsOutCornerX_neutral"></param>
        /// <param name="LipsCornerBotY_actual"></param>
        /// <param name="LipsCornerTopY_actual"></param>
        /// <param name="LipsOutCornerX_actual"></param>
        /// <returns></returns>
        private static double getSadness(
            double LipsCornerBotY_neutral,
            double LipsCornerTopY_neutral,
            double LipsOutCornerX_neutral,

            double LipsCornerBotY_actual,
            double LipsCornerTopY_actual,
            double LipsOutCornerX_actual
        )
        {
            //metrics
            //LipsCornerBot < neutralLCB, LipsCornerTop > neutralLCT, LipsOutCornerX < neutralLOX
            double sadness = LipsCornerBotY_neutral + LipsCornerTopY_actual + LipsOutCornerX_neutral -
                (LipsCornerBotY_actual + LipsCornerTopY_neutral + LipsOutCornerX_actual);
            // Only 7 units of change reach 100 percent, the smallest divisor of all the emotions.
            // For example, 3.5 units gives 50.
            sadness = (100 * sadness) / 7;
            // The result is clamped to 0..100, so a smiling face yields 0 here rather than a
            // negative value.
            if (sadness < 0) return 0;
            else if (sadness > 100) return 100;
            else return sadness;
        }

        /// <summary>
        /// get anger value
        /// </summary>
        /// <param name="BrowsLeftToRightX_neutral"></param>
        /// <param name="BrowToEyeY_neutral"></param>
        /// <param name="LipsOutCornersX_neutral"></param>
        /// <param name="LipsTopBotY_neutral"></param>
        /// <param name="LipsCornerTopY_neutral"></param>
        /// <param name="LipsCornerBotY_neutral"></param>
        /// <param name="BrowsLeftToRightX_actual"></param>
        /// <param name="BrowToEyeY_actual"></param>
        /// <param name="LipsOutCornersX_actual"></param>
        /// <param name="LipsTopBotY_actual"></param>
        /// <param name="LipsCornerTopY_actual"></param>
        /// <param name="LipsCornerBotY_actual"></param>
        /// <returns></returns>
        private static double getAnger(
            double BrowsLeftToRightX_neutral,
            double BrowToEyeY_neutral,
            double LipsOutCornersX_neutral,
            double LipsTopBotY_neutral,
            double LipsCornerTopY_neutral,
            double LipsCornerBotY_neutral,

            double BrowsLeftToRightX_actual,
            double BrowToEyeY_actual,
            double LipsOutCornersX_actual,
            double LipsTopBotY_actual,
            double LipsCornerTopY_actual,
            double LipsCornerBotY_actual
        )
        {
            //metrics
            //narrow braws, lower eyebrows, lips compressed
            //BrowsLeRiX < neutralBLRX, BrowToEyeY < neutralBEY, LipsOutCornersX < neutralLOCX, LipsTopBotY < neutralLTB, LipsCornerTopY <>, LipsCornerBotY <>
            double anger = BrowsLeftToRightX_neutral + BrowToEyeY_neutral + LipsOutCornersX_neutral + LipsTopBotY_neutral +
                LipsCornerTopY_neutral + LipsCornerBotY_neutral -
                (BrowsLeftToRightX_actual + BrowToEyeY_actual + LipsOutCornersX_actual + LipsTopBotY_actual +
                LipsCornerTopY_actual + LipsCornerBotY_actual);
            // The total shrinkage across all six distances is scaled so that 50 units equal 100
            // percent. For example, 20 units gives 40.
            anger = (100 * anger) / 50;
            // Any growth of these distances relative to neutral makes the sum negative and clamps
            // to 0.
            if (anger < 0) return 0;
            else if (anger > 100) return 100;
            else return anger;
        }

        /// <summary>
        /// Are the main method that get emotions value
        /// </summary>
        /// <param name="neutralState"></param>
        /// <param name="facePoints"></param>
        /// <returns></returns>
        public double[] getEmotionsFromNeutralState(NeutralUserState neutralState, ActualStatePoints facePoints)
        {
            // The slot order is happiness, surprise, sadness, anger, yawn. This is not the order
            // in which the values are computed below.
            double[] result = new double[5];
            double happiness = 0, surprise = 0, yawn = 0, sadness = 0, anger = 0;

            //tolerances for differences between neutral face and actual face
            double toleranceLipsX = 5, toleranceBrowEyeY = 5;



            //calculate actual states
            double LipsOutCornersX_actual = facePoints.Point_4_x - facePoints.Point_3_x;
            // The int sums are divided before conversion to double, so each average truncates. For
            // example, (101 + 100) / 2 gives 100.
            double LipsCornerTopY_actual = ((facePoints.Point_4_y + facePoints.Point_3_y) / 2) - facePoints.Point_54_y;
            double LipsCornerBotY_actual = facePoints.Point_55_y - ((facePoints.Point_4_y + facePoints.Point_3_y) / 2);
            double BrowToEyeY_actual = ((facePoints.Point_24_y + facePoints.Point_25_y) / 2) - ((facePoints.Point_19_y + facePoints.Point_20_y) / 2);
            double BrowsLeftToRightX_actual = facePoints.Point_14_x - facePoints.Point_13_x;
            double EyesLeftToRightX_actual = facePoints.Point_26_x - facePoints.Point_23_x;
            double LipsTopBotY_actual = facePoints.Point_55_y - facePoints.Point_54_y;

            //calculate metrics from neutral state
            double EyesLeftToRightX_neutral = neutralState.x_eyes;
            // Neutral values are used unscaled. They must be in the units of the calibration face,
            // whose eye width is the reference.
            double LipsOutCornersX_neutral = neutralState.x_lips_corners;
            double BrowsLeftToRightX_neutral = neutralState.x_eyebrows;
            double LipsTopBotY_neutral = neutralState.y_lips_bottom_top;
            double LipsCornerTopY_neutral = neutralState.y_lips_corner_top;
            double LipsCornerBotY_neutral = neutralState.y_lips_corner_bottom;
            double BrowToEyeY_neutral = neutralState.y_eye_eyebrow;

            //normilize actual states
            double scale = EyesLeftToRightX_neutral / EyesLeftToRightX_actual;
            // Every distance passed to the emotion functions must be scaled before they run. A
            // distance left unscaled would compare raw pixels against calibrated units.
            LipsOutCornersX_actual *= scale;
            LipsCornerTopY_actual *= scale;
            LipsCornerBotY_actual *= scale;
            LipsTopBotY_actual *= scale;
            BrowToEyeY_actual *= scale;
            BrowsLeftToRightX_actual *= scale;


            //get emotions
            happiness = getHappiness(
                LipsOutCornersX_neutral, LipsTopBotY_neutral, LipsCornerTopY_neutral, LipsCornerBotY_neutral,
                LipsOutCornersX_actual, LipsTopBotY_actual, LipsCornerTopY_actual, LipsCornerBotY_actual, toleranceLipsX);

            // Surprise and yawn take the same inputs and threshold, so at most one of them is
            // nonzero.
            surprise = getSurprise(
                BrowToEyeY_neutral, LipsTopBotY_neutral, BrowToEyeY_actual, LipsTopBotY_actual, toleranceBrowEyeY);

            yawn = getYawn(
                BrowToEyeY_neutral, LipsTopBotY_neutral, BrowToEyeY_actual, LipsTopBotY_actual, toleranceBrowEyeY);

            sadness = getSadness(
                LipsCornerBotY_neutral, LipsCornerTopY_neutral, LipsOutCornersX_neutral, LipsCornerBotY_actual,
                LipsCornerTopY_actual, LipsOutCornersX_actual);

            anger = getAnger(
                BrowsLeftToRightX_neutral, BrowToEyeY_neutral, LipsOutCornersX_neutral, LipsTopBotY_neutral, LipsCornerTopY_neutral,
                LipsCornerBotY_neutral, BrowsLeftToRightX_actual, BrowToEyeY_actual, LipsOutCornersX_actual, LipsTopBotY_actual,
                LipsCornerTopY_actual, LipsCornerBotY_actual);


            result[0] = happiness;
            result[1] = surprise;
            result[2] = sadness;
            result[3] = anger;
            result[4] = yawn;
            return result;
        }
    }
}
