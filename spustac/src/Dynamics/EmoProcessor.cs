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
            // With fewer states than the window, the window shrinks to a third of the count and
            // never below 1, e.g. 20 states give a window of 6.
            if (series.Count() < period)
            {
                period = Math.Max(1, series.Count / 3);
                logger.Debug("new period " + period);
            }

            List<EmotionSequence> sequences = new List<EmotionSequence>();

            for (int i = 0; i < series.Count(); i++)
            {
                StateEmotion averageForAllPeriods = new StateEmotion();
                EmotionSequence sequence = new EmotionSequence();
                // skipping first run iterations
                if (i < period - 1)
                {
                    continue;
                }
                for (int j = i; j > i - period; j--)
                {
                   averageForAllPeriods.angerScore += series.Values[j].angerScore;
                   averageForAllPeriods.disgustScore += series.Values[j].disgustScore;
                   averageForAllPeriods.exhaustionScore += series.Values[j].exhaustionScore;
                   averageForAllPeriods.fearScore += series.Values[j].fearScore;
                   averageForAllPeriods.happinessScore += series.Values[j].happinessScore;
                   averageForAllPeriods.sadnessScore += series.Values[j].sadnessScore;
                   averageForAllPeriods.surpriseScore += series.Values[j].surpriseScore;
                   averageForAllPeriods.totalStateCount++;
                }
                // calculate average for period
               averageForAllPeriods.angerScore = averageForAllPeriods.angerScore / period;
               averageForAllPeriods.disgustScore = averageForAllPeriods.disgustScore / period;
               averageForAllPeriods.exhaustionScore = averageForAllPeriods.exhaustionScore / period;
               averageForAllPeriods.fearScore = averageForAllPeriods.fearScore / period;
               averageForAllPeriods.happinessScore = averageForAllPeriods.happinessScore / period;
               averageForAllPeriods.sadnessScore = averageForAllPeriods.sadnessScore / period;
               averageForAllPeriods.surpriseScore = averageForAllPeriods.surpriseScore / period;
                 
                // Adjacent windows overlap, so the sequence times overlap until
                // filterEmotionSequences merges them.
                sequence.from = series.Keys[i - period + 1];
                sequence.to = series.Keys[i];
                sequence.averageForSequence = averageForAllPeriods;
                sequence.dominantEmotion = getDominantEmotion(averageForAllPeriods);
                sequences.Add(sequence);
            }
            sequences = filterEmotionSequences(sequences);
            return sequences;
        }

        private static String getDominantEmotion(StateEmotion user)
        {
            
            List<EmotionHelper> emos = new List<EmotionHelper>();
            emos.Add(new EmotionHelper { probability = user.angerScore, emotion = "anger" });
            emos.Add(new EmotionHelper { probability = user.disgustScore, emotion = "disgust" });
            emos.Add(new EmotionHelper { probability = user.exhaustionScore, emotion = "exhaustion" });
            emos.Add(new EmotionHelper { probability = user.fearScore, emotion = "fear" });
            emos.Add(new EmotionHelper { probability = user.happinessScore, emotion = "happiness" });
            emos.Add(new EmotionHelper { probability = user.sadnessScore, emotion = "sadness" });
            emos.Add(new EmotionHelper { probability = user.surpriseScore, emotion = "surprise" });


            Console.Write(emos.Count);
            // Descending sort by probability; on ties the order is not guaranteed, since List.Sort
            // is not stable.
            emos.Sort(delegate(EmotionHelper p1, EmotionHelper p2) { return p2.probability.CompareTo(p1.probability); });
            return emos[0].emotion;
        }

        /// <summary>
        /// Merges consecutive sequences with the same emotion by extending the end of the earlier
        /// one, so no two adjacent results share an emotion.
        /// </summary>
        private List<EmotionSequence> filterEmotionSequences(List<EmotionSequence> sequences)
        {
            List<EmotionSequence> filteredList = new List<EmotionSequence>();
            foreach (EmotionSequence emotion in sequences)
            {
                if (filteredList.Count > 0 && filteredList[filteredList.Count - 1].dominantEmotion.Equals(emotion.dominantEmotion))
                {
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
