/*
 * Checks the scoring rules on in-memory data without a database job. It covers the neutral-state
 * method's measures against a calibrated neutral face and the way Combine merges that method's
 * five scores with two six-class classifier outputs. It also checks the SVM predictor's shifting
 * of probability between classes and how EmoProcessor turns a timed series of state emotions into
 * sequences.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using GetEmotion;
using spustac.Combination;
using spustac.Dynamics;
using SVM;
using SVMdll;
using Xunit;

namespace spustac.Tests
{
    public class RuleTests
    {
        // result order: happiness, surprise, sadness, anger, yawn
        private static double[] NeutralStateMethod(List<FacePoint> face)
        {
            // TestDatabase.Neutral matches the measures of a default Face, so only the arguments
            // given to Face move the result away from neutral.
            return new EmotionsCalculator().getEmotionsFromNeutralState(TestDatabase.Neutral(), DataConvertor.convertDbDataForNeutralStateMethod(face));
        }

        [Fact]
        public void NeutralStateMethodTellsSurpriseFromYawnClampsAndScalesByEyeWidth()
        {
            double[] surprised = NeutralStateMethod(TestDatabase.Face(browRaise: 6, mouthOpen: 3));
            Assert.Equal(60, surprised[1], 9);
            // The same mouth opening of 3 counts as surprise when the brow rises by 6, and as yawn
            // when it does not.
            Assert.Equal(0, surprised[4]);

            double[] yawning = NeutralStateMethod(TestDatabase.Face(mouthOpen: 3));
            Assert.Equal(0, yawning[1]);
            Assert.Equal(20, yawning[4], 9);

            double[] wide = NeutralStateMethod(TestDatabase.Face(mouthOpen: 30));
            Assert.Equal(100, wide[4]);
            // A mouth opening of 30 is capped at 100 for yawn and leaves anger at 0.
            Assert.Equal(0, wide[3]);

            // Doubling every coordinate also doubles the eye width of 40, so measures taken
            // relative to it give identical results.
            Assert.Equal(surprised, NeutralStateMethod(TestDatabase.Face(browRaise: 6, mouthOpen: 3, scale: 2)));

            // lip corners drawn in by a pixel each: 2 of the 7 units of sadness
            List<FacePoint> narrow = TestDatabase.Face();
            narrow[3].x++;
            narrow[4].x--;
            // The corners move from 270 and 330 to 271 and 329, narrowing 60 to 58. That is 2/7 of
            // 100, about 28.57.
            Assert.Equal(200.0 / 7, NeutralStateMethod(narrow)[2], 9);
        }

        // classifier order: anger, disgust, fear, happiness, sadness, surprise
        private static double[] Happy(double probability)
        {
            return new double[] { 0, 0, 0, probability, 0, 0 };
        }

        private static void AssertCombined(CombinedEmotion result, string emo1, double prob1, string emo2, double prob2, string emo3, double prob3)
        {
            Assert.Equal(new[] { emo1, emo2, emo3 }, new[] { result.emo1, result.emo2, result.emo3 });
            Assert.Equal(prob1, result.prob1, 9);
            Assert.Equal(prob2, result.prob2, 9);
            Assert.Equal(prob3, result.prob3, 9);
        }

        [Fact]
        public void UnanimousFirstPlaceGives99Alone()
        {
            // Argument order is the neutral-state scores, then the SVM output, then the neural
            // network output.
            CombinedEmotion result = new Combine().combineEmotions(new double[] { 80, 0, 0, 0, 0 }, Happy(0.9), Happy(0.9));
            AssertCombined(result, "happiness", 99, "-", 0, "-", 0);
        }

        [Fact]
        public void RankSumOfFourGives95AndLeavesTheThirdSlotEmpty()
        {
            // Happiness ranks second in the first method, below surprise at 40, and first in both
            // classifiers: 2 + 1 + 1 = 4. Surprise keeps its 40 divided by three.
            CombinedEmotion result = new Combine().combineEmotions(new double[] { 30, 40, 0, 0, 0 }, Happy(0.9), Happy(0.9));
            AssertCombined(result, "happiness", 95, "surprise", 40.0 / 3, "-", 0);
        }

        [Fact]
        public void ExhaustionOfFiftyOrMoreComesFirst()
        {
            // Yawn is the fifth neutral-state score; at 60 it is reported as exhaustion ahead of
            // the agreed happiness.
            CombinedEmotion result = new Combine().combineEmotions(new double[] { 80, 0, 0, 0, 60 }, Happy(0.9), Happy(0.9));
            Assert.Equal("exhaustion", result.emo1);
            Assert.Equal(60, result.prob1);
            Assert.Equal("happiness", result.emo2);
            Assert.Equal(50, result.prob2);
        }

        [Fact]
        public void OtherwiseTheTopThreeMeansOfEachClassifiersOwnRescaling()
        {
            // neural network 0.6 * 100 = 60, SVM (0.2 * 100 - 10) * 3.33 = 33.3
            CombinedEmotion result = new Combine().combineEmotions(new double[] { 0, 40, 0, 0, 0 }, Happy(0.2), Happy(0.6));
            Assert.Equal("happiness", result.emo1);
            // The mean is taken over three methods even though the neutral-state method gives
            // happiness 0: 93.3 / 3 is about 31.1.
            Assert.Equal((60 + 33.3) / 3, result.prob1, 9);
            Assert.Equal("surprise", result.emo2);
            Assert.Equal(40.0 / 3, result.prob2, 9);
            Assert.Equal(0, result.prob3);
        }

        [Fact]
        public void SvmMovesPartOfClassZeroToFourAndOfClassOneToTwo()
        {
            Environment.CurrentDirectory = AppContext.BaseDirectory;
            Problem faces = Problem.Read("alldata.txt");
            // Reference probabilities come straight from libsvm: the first line of alldata.txt is
            // scaled by the ranges of the whole file and predicted with modelp.
            double[] libsvm = Prediction.PredictProbability(Model.Read("modelp"), Scaling.Scale(RangeTransform.Compute(faces), faces).X[0]);

            double[] shifted = ProbabilityPredictor.getProbability(File.ReadLines("alldata.txt").First());

            // 30 % of class 0 moves to class 4 and 15 % of class 1 to class 2; the other classes
            // are unchanged.
            double[] expected = { libsvm[0] * 0.7, libsvm[1] * 0.85, libsvm[2] + libsvm[1] * 0.15, libsvm[3], libsvm[4] + libsvm[0] * 0.3, libsvm[5] };
            Assert.Equal(expected.Select(p => Math.Round(p, 9)), shifted.Select(p => Math.Round(p, 9)));
        }

        [Fact]
        public void EmotionSequencesShrinkTheWindowAndMergeNeighboursWithOneEmotion()
        {
            DateTime start = new DateTime(2026, 1, 1, 12, 0, 0);
            SortedList<DateTime, StateEmotion> series = new SortedList<DateTime, StateEmotion>();
            for (int i = 0; i < 20; i++)
            {
                series.Add(start.AddSeconds(i), i < 10 ? new StateEmotion { happinessScore = 90 } : new StateEmotion { surpriseScore = 95 });
            }
            // 20 states make the window of 30 one of 6; its 15 positions merge into two sequences
            List<EmotionSequence> sequences = new EmoProcessor().countDominantEmotionForPeriods(series, 30);
            Assert.Equal(new[] { "happiness", "surprise" }, sequences.Select(s => s.dominantEmotion));
            Assert.Equal(new[] { start, start.AddSeconds(11), start.AddSeconds(7), start.AddSeconds(19) },
                new[] { sequences[0].from, sequences[0].to, sequences[1].from, sequences[1].to });

            // two states still make a window of one
            series.RemoveAt(0);
            // Leaves only the happiness state at :01 and the surprise state at :19.
            while (series.Count > 2)
            {
                series.RemoveAt(1);
            }
            sequences = new EmoProcessor().countDominantEmotionForPeriods(series, 30);
            Assert.Equal(new[] { "happiness", "surprise" }, sequences.Select(s => s.dominantEmotion));
        }
    }
}
