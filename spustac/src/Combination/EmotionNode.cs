/*
 * Holds one emotion's scores from the three methods and the values the rank-sum combiner derives
 * from them. createNode fills in the name and scores by emotion type. EasySumMethod later adjusts
 * the scores and writes 1-based ranks per method, their mean and their rank sum.
 */
namespace spustac.Combination
{
    class EmotionNode
    {
        /// <summary>
        /// Stays empty unless createNode gets a type from 0 to 6; any other type leaves the name
        /// empty and the scores at 0.
        /// </summary>
        public string emoName = "";
        public double mNeutral = 0;
        public double mNeuron = 0;
        public double mLibSvm = 0;

        /// <summary>
        /// Rank 1 to 7 by each method's score, 1 highest, written by EasySumMethod's ordering
        /// steps; 0 until then.
        /// </summary>
        public int oNeutral = 0;
        public int oNeuron = 0;
        public int oLibSvm = 0;

        /// <summary>
        /// value is the mean of the three scores, and oResult the sum of the three ranks, ranging
        /// from 3 to 21.
        /// </summary>
        public double value = 0;
        public double oResult = 0;

        public void createNode(double neutralEmotion, double neuronEmotion, double libSvmEmotion, int emoType)
        {
            if (emoType == 0)
            {
                emoName = "anger";
                mNeutral = neutralEmotion;
                mNeuron = neuronEmotion;
                mLibSvm = libSvmEmotion;
            }
            else if (emoType == 1)
            {
                emoName = "disgust";
                mNeutral = neutralEmotion;
                mNeuron = neuronEmotion;
                mLibSvm = libSvmEmotion;
            }
            else if (emoType == 2)
            {
                emoName = "fear";
                mNeutral = neutralEmotion;
                mNeuron = neuronEmotion;
                mLibSvm = libSvmEmotion;
            }
            else if (emoType == 3)
            {
                emoName = "happiness";
                mNeutral = neutralEmotion;
                mNeuron = neuronEmotion;
                mLibSvm = libSvmEmotion;
            }
            else if (emoType == 4)
            {
                emoName = "sadness";
                mNeutral = neutralEmotion;
                mNeuron = neuronEmotion;
                mLibSvm = libSvmEmotion;
            }
            else if (emoType == 5)
            {
                emoName = "surprise";
                mNeutral = neutralEmotion;
                mNeuron = neuronEmotion;
                mLibSvm = libSvmEmotion;
            }
            else if (emoType == 6)
            {
                emoName = "exhaustion";
                mNeutral = neutralEmotion;
                mNeuron = neuronEmotion;
                mLibSvm = libSvmEmotion;
            }
        }
    }
}
