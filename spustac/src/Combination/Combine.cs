/*
 * Rearranges three classifiers' per-emotion scores into one seven-slot layout and passes them to
 * the rank-sum combiner. Any slot the five-value neutral-state input or the two six-value inputs
 * lack is set to -1.
 */
namespace spustac.Combination
{
    class Combine : ICombine
    {
        public CombinedEmotion combineEmotions(double[] neutralVal5, double[] svmVal6, double[] neuronVal6)
        {
            EmotionNode[] emotionNodes = new EmotionNode[7];
            double[] neutral = new double[7];
            double[] svm = new double[7];
            double[] neuron = new double[7];

            // Slots follow createNode's type order, 0 anger through 6 exhaustion, so the five
            // neutral values are moved into anger, happiness, sadness, surprise and exhaustion.
            neutral[0] = neutralVal5[3];
            neutral[1] = -1;
            neutral[2] = -1;
            neutral[3] = neutralVal5[0];
            neutral[4] = neutralVal5[2];
            neutral[5] = neutralVal5[1];
            neutral[6] = neutralVal5[4];

            for (int i = 0; i < 6; i++)
            {
                svm[i] = svmVal6[i];
                neuron[i] = neuronVal6[i];
            }
            svm[6] = -1;
            neuron[6] = -1;


            for (int i = 0; i < 7; i++)
            {
                emotionNodes[i] = new EmotionNode();
                emotionNodes[i].createNode(neutral[i], neuron[i], svm[i], i);
            }

            EasySumMethod easySum = new EasySumMethod();
            return easySum.easySumCombination(emotionNodes);
        }
    }
}
