/*
 * Turns a time-ordered series of emotion states into dominant-emotion sequences. It slides a
 * window of period states along the series, averages the seven scores in each window, and names
 * the highest one. Adjacent windows that share a dominant emotion are then merged.
 * countDominantEmotionForPeriods builds the windows, getDominantEmotion picks each winner, and
 * filterEmotionSequences does the merge.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using spustac.Dynamics;
using log4net;

namespace spustac.Dynamics
{
    class EmoProcessor : IEmotionProcessor
    {
        private static readonly ILog logger = LogManager.GetLogger(typeof(EmoProcessor));
        
        // returns list of dynamic emotions for user 
        public List<EmotionSequence> countDominantEmotionForPeriods(SortedList<DateTime, StateEmotion> series, int period)
        {
            // Actually set up so that there are at least 3 periods (for low FPS environments = 3 * (countFps * 15s)                         
            logger.Debug("series.Count() = " + series.Count());
            // With fewer states than period, the window shrinks to a third of the count, and never
            // below 1. For example, 12 states with period 30 give period 4, and 2 states give 1.
            if (series.Count() < period)
            {
                period = Math.Max(1, series.Count / 3);
                logger.Debug("new period " + period);
            }

            List<EmotionSequence> sequences = new List<EmotionSequence>();

            // Each i from period-1 onward ends one window, so n states give n - period + 1
            // windows. For example, 12 states with period 4 give 9 windows. An empty series gives
            // none.
            for (int i = 0; i < series.Count(); i++)
            {
                StateEmotion averageForPeriod = new StateEmotion();
                EmotionSequence sequence = new EmotionSequence();
                // skipping first run iterations
                if (i < period - 1)
                {
                    continue;
                }
                // Sums states i-period+1 through i, so totalStateCount ends equal to period.
                for (int j = i; j > i - period; j--)
                {
                   averageForPeriod.angerScore += series.Values[j].angerScore;
                   averageForPeriod.disgustScore += series.Values[j].disgustScore;
                   averageForPeriod.exhaustionScore += series.Values[j].exhaustionScore;
                   averageForPeriod.fearScore += series.Values[j].fearScore;
                   averageForPeriod.happinessScore += series.Values[j].happinessScore;
                   averageForPeriod.sadnessScore += series.Values[j].sadnessScore;
                   averageForPeriod.surpriseScore += series.Values[j].surpriseScore;
                   averageForPeriod.totalStateCount++;
                }
                // calculate average for period
               averageForPeriod.angerScore = averageForPeriod.angerScore / period;
               averageForPeriod.disgustScore = averageForPeriod.disgustScore / period;
               averageForPeriod.exhaustionScore = averageForPeriod.exhaustionScore / period;
               averageForPeriod.fearScore = averageForPeriod.fearScore / period;
               averageForPeriod.happinessScore = averageForPeriod.happinessScore / period;
               averageForPeriod.sadnessScore = averageForPeriod.sadnessScore / period;
               averageForPeriod.surpriseScore = averageForPeriod.surpriseScore / period;
                 
                // The window runs from its first state's time to its last. Neighbouring windows
                // overlap by period-1 states.
                sequence.from = series.Keys[i - period + 1];
                sequence.to = series.Keys[i];
                sequence.averageForSequence = averageForPeriod;
                sequence.dominantEmotion = getDominantEmotion(averageForPeriod);
                sequences.Add(sequence);
            }
            // Merges runs: windows of happiness, happiness, sadness become two sequences, the
            // first ending at the second window's end.
            sequences = filterEmotionSequences(sequences);
            return sequences;
        }

        private static String getDominantEmotion(StateEmotion state)
        {
            
            List<EmotionHelper> emos = new List<EmotionHelper>();
            emos.Add(new EmotionHelper { probability = state.angerScore, emotion = "anger" });
            emos.Add(new EmotionHelper { probability = state.disgustScore, emotion = "disgust" });
            emos.Add(new EmotionHelper { probability = state.exhaustionScore, emotion = "exhaustion" });
            emos.Add(new EmotionHelper { probability = state.fearScore, emotion = "fear" });
            emos.Add(new EmotionHelper { probability = state.happinessScore, emotion = "happiness" });
            emos.Add(new EmotionHelper { probability = state.sadnessScore, emotion = "sadness" });
            emos.Add(new EmotionHelper { probability = state.surpriseScore, emotion = "surprise" });


            Console.Write(emos.Count);
            // Sorts scores in descending order. List.Sort is not stable, so when several top
            // scores are equal, which one wins is not fixed.
            emos.Sort(delegate(EmotionHelper p1, EmotionHelper p2) { return p2.probability.CompareTo(p1.probability); });
            return emos[0].emotion;
        }

        private List<EmotionSequence> filterEmotionSequences(List<EmotionSequence> sequences)
        {
            List<EmotionSequence> filteredList = new List<EmotionSequence>();
            foreach (EmotionSequence emotion in sequences)
            {
                if (filteredList.Count > 0 && filteredList[filteredList.Count - 1].dominantEmotion.Equals(emotion.dominantEmotion))
                {
                    // Extends the kept sequence object in place. Its averageForSequence stays that
                    // of the run's first window.
                    filteredList[filteredList.Count - 1].to = emotion.to;
                }
                else
                {
                    filteredList.Add(emotion);
                    logger.Debug("filterEmotionSequences emotion = " + emotion.dominantEmotion);
                }
            }
            return filteredList;
        }

        // helper class, in which we store probability of an emotion and the emotion itself
        class EmotionHelper
        {
            public string emotion = null;
            public double probability = 0.0;
        }
    }
}
