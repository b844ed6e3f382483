/*
 * Combines three methods' scores for seven emotions into a top-three result. Neuron and LibSVM
 * scores are first rescaled to 0–100 percentages. Each method then ranks the seven nodes, and the
 * ranks and scores are summed and averaged per node. A neutral-state exhaustion score of at least
 * 50 overrides the ranking. Full or near agreement on the top emotion yields fixed confidences,
 * and otherwise the three highest averages win. Every step reorders the same array in place and
 * expects exactly seven nodes.
 */
namespace spustac.Combination
{
    class EasySumMethod
    {
        private string topName = "";
        private double max = 0d;

        public CombinedEmotion easySumCombination(EmotionNode[] list)
        {
            CombinedEmotion emoResult = new CombinedEmotion();
            // Rescaling must come before ranking, since the ranks and averages use the adjusted
            // percentages.
            list = adjustMethodValues(list);

            // Each call re-sorts the array by one method's score and writes that method's 1-based
            // ranks; later sorts keep the ranks already stored on each node.
            list = setOrderNeutral(list);
            list = setOrderNeuron(list);
            list = setOrderLibSvm(list);

            for(int i=0; i<7; i++){
                // Example: scores 60, 40 and 80 give value 60; ranks 1, 3 and 2 give oResult 6.
                list[i].value = (list[i].mNeutral + list[i].mNeuron + list[i].mLibSvm)/3;
                list[i].oResult = list[i].oNeutral + list[i].oNeuron + list[i].oLibSvm;
            }
            // Sorts ascending by rank sum, so list[0] is the best agreed emotion.
            list = setOrderOResult(list);

            //exhaustion
            for(int i=0; i<7; i++){
                // Exhaustion wins outright when its neutral-state score is at least 50. As Combine
                // builds the nodes, its neuron and LibSVM scores are -1 while the others are
                // clamped to at least 0, so it ranks 7th in both and its rank sum is at least 15.
                // The other six then share at most 69, so five of them cannot all reach 15, and
                // list[0] and list[1] here are never exhaustion.
                if(list[i].emoName=="exhaustion" && list[i].mNeutral>=50){
                    emoResult.prob1 = list[i].mNeutral;
                    emoResult.emo1 = list[i].emoName;
                    emoResult.prob2 = list[0].value;
                    emoResult.emo2 = list[0].emoName;

                    // Second and third are kept below exhaustion's score. For example, with
                    // mNeutral 60, a list[0] average of 70 becomes 50 and a list[1] average of 65
                    // becomes 40.
                    if(emoResult.prob2 >= list[i].mNeutral){
                        emoResult.prob2 = list[i].mNeutral-10; //emotion tired is dominant, so subtract value
                    }

                    emoResult.prob3 = list[1].value;
                    emoResult.emo3 = list[1].emoName;

                    if(emoResult.prob3 >= list[i].mNeutral){
                        emoResult.prob3 = list[i].mNeutral-20;
                    }
                    
                    return emoResult;
                }
            }

            // A rank sum of 3 means all three methods ranked this emotion first, the only way to
            // reach the minimum, so it is reported alone.
            if(list[0].oResult==3){
                emoResult.prob1 = 99;
                emoResult.emo1 = list[0].emoName;
                emoResult.prob2 = 0;
                emoResult.emo2 = "-";
                emoResult.prob3 = 0;
                emoResult.emo3 = "-";
                return emoResult;
            }else if(list[0].oResult==4){
                emoResult.prob1 = 95;
                emoResult.emo1 = list[0].emoName;
                emoResult.prob2 = list[1].value;
                emoResult.emo2 = list[1].emoName;
                emoResult.prob3 = 0;
                emoResult.emo3 = "-";
                return emoResult;
            }else{
                // Otherwise the average scores, not the rank sums, pick the top three, sorted
                // descending.
                list = setOrderValue(list);

                emoResult.emo1 = list[0].emoName;
                emoResult.prob1 = list[0].value;
                emoResult.emo2 = list[1].emoName;
                emoResult.prob2 = list[1].value;
                emoResult.emo3 = list[2].emoName;
                emoResult.prob3 = list[2].value;

                return emoResult;
            }
        }

        /// <summary>
        /// Turns each score into a 0–100 percentage: multiply by 100, subtract a per-emotion
        /// offset, for most emotions stretch by a factor, then clamp. Example for an anger LibSVM
        /// score of 0.3: 30, minus 8 is 22, times 5 is 110, clamped to 100. Neutral-state scores
        /// and all exhaustion scores pass through unchanged.
        /// </summary>
        private EmotionNode[] adjustMethodValues(EmotionNode[] list)
        {
            for (int i = 0; i < 7; i++)
            {
                if (list[i].emoName == "anger")
                {
                    // Anger's neuron score is shifted but not stretched: 0.5 becomes 50, then 30.
                    list[i].mNeuron *= 100;//multiply by percent

                    list[i].mNeuron -= 20;
                    if (list[i].mNeuron > 100)
                    {
                        list[i].mNeuron = 100;
                    }
                    else if (list[i].mNeuron < 0)
                    {
                        list[i].mNeuron = 0;
                    }

                    list[i].mLibSvm *= 100;
                    list[i].mLibSvm -= 8;
                    list[i].mLibSvm *= 5;
                    if (list[i].mLibSvm > 100)
                    {
                        list[i].mLibSvm = 100;
                    }
                    else if (list[i].mLibSvm < 0)
                    {
                        list[i].mLibSvm = 0;
                    }
                }
                else if (list[i].emoName == "disgust")
                {
                    list[i].mNeuron *= 100;
                    list[i].mNeuron -= 15;
                    list[i].mNeuron *= 1.25;
                    if (list[i].mNeuron > 100)
                    {
                        list[i].mNeuron = 100;
                    }
                    else if (list[i].mNeuron < 0)
                    {
                        list[i].mNeuron = 0;
                    }

                    list[i].mLibSvm *= 100;
                    list[i].mLibSvm -= 16;
                    list[i].mLibSvm *= 5;
                    if (list[i].mLibSvm > 100)
                    {
                        list[i].mLibSvm = 100;
                    }
                    else if (list[i].mLibSvm < 0)
                    {
                        list[i].mLibSvm = 0;
                    }
                }
                else if (list[i].emoName == "fear")
                {
                    list[i].mNeuron *= 100;
                    list[i].mNeuron -= 20;
                    list[i].mNeuron *= 2;
                    if (list[i].mNeuron > 100)
                    {
                        list[i].mNeuron = 100;
                    }
                    else if (list[i].mNeuron < 0)
                    {
                        list[i].mNeuron = 0;
                    }

                    list[i].mLibSvm *= 100;
                    list[i].mLibSvm -= 10;
                    list[i].mLibSvm *= 2.5;
                    if (list[i].mLibSvm > 100)
                    {
                        list[i].mLibSvm = 100;
                    }
                    else if (list[i].mLibSvm < 0)
                    {
                        list[i].mLibSvm = 0;
                    }
                }
                else if (list[i].emoName == "happiness")
                {
                    // Happiness's neuron score is only converted to percent and clamped, with no
                    // offset.
                    list[i].mNeuron *= 100;
                    if (list[i].mNeuron > 100)
                    {
                        list[i].mNeuron = 100;
                    }
                    else if (list[i].mNeuron < 0)
                    {
                        list[i].mNeuron = 0;
                    }

                    list[i].mLibSvm *= 100;
                    list[i].mLibSvm -= 10;
                    list[i].mLibSvm *= 3.33;
                    if (list[i].mLibSvm > 100)
                    {
                        list[i].mLibSvm = 100;
                    }
                    else if (list[i].mLibSvm < 0)
                    {
                        list[i].mLibSvm = 0;
                    }
                }
                else if (list[i].emoName == "sadness")
                {
                    list[i].mNeuron *= 100;
                    list[i].mNeuron -= 30;
                    list[i].mNeuron *= 2;
                    if (list[i].mNeuron > 100)
                    {
                        list[i].mNeuron = 100;
                    }
                    else if (list[i].mNeuron < 0)
                    {
                        list[i].mNeuron = 0;
                    }

                    list[i].mLibSvm *= 100;
                    list[i].mLibSvm -= 15;
                    list[i].mLibSvm *= 3.33;
                    if (list[i].mLibSvm > 100)
                    {
                        list[i].mLibSvm = 100;
                    }
                    else if (list[i].mLibSvm < 0)
                    {
                        list[i].mLibSvm = 0;
                    }
                }
                else if (list[i].emoName == "surprise")
                {
                    list[i].mNeuron *= 100;
                    list[i].mNeuron -= 10;
                    list[i].mNeuron *= 1.25;
                    if (list[i].mNeuron > 100)
                    {
                        list[i].mNeuron = 100;
                    }
                    else if (list[i].mNeuron < 0)
                    {
                        list[i].mNeuron = 0;
                    }

                    list[i].mLibSvm *= 100;
                    list[i].mLibSvm -= 10;
                    list[i].mLibSvm *= 3.33;
                    if (list[i].mLibSvm > 100)
                    {
                        list[i].mLibSvm = 100;
                    }
                    else if (list[i].mLibSvm < 0)
                    {
                        list[i].mLibSvm = 0;
                    }
                }
                else if (list[i].emoName == "exhaustion")
                {
                }
            }
            return list;
        }

        /// <summary>
        /// Bubble sort, descending by value, over a fixed seven elements: six passes of six
        /// neighbour comparisons. The strict comparison leaves equal values in their previous
        /// order.
        /// </summary>
        private EmotionNode[] setOrderValue(EmotionNode[] list)
        {
            for (int i = 0; i < 6; i++)
            {
                for (int j = 0; j < 6; j++)
                {
                    if (list[j].value < list[j + 1].value)
                    {
                        EmotionNode temp = list[j];
                        list[j] = list[j + 1];
                        list[j + 1] = temp;
                    }
                }
            }
            return list;
        }

        /// <summary>
        /// Same bubble sort but ascending by rank sum; ties keep the order left by the LibSVM sort.
        /// </summary>
        private EmotionNode[] setOrderOResult(EmotionNode[] list)
        {
            for (int i = 0; i < 6; i++)
            {
                for (int j = 0; j < 6; j++)
                {
                    if (list[j].oResult > list[j + 1].oResult)
                    {
                        EmotionNode temp = list[j];
                        list[j] = list[j + 1];
                        list[j + 1] = temp;
                    }
                }
            }
            return list;
        }

        /// <summary>
        /// Sorts descending by neutral-state score and assigns ranks 1 to 7 by position, so equal
        /// scores still get distinct ranks, with the earlier node ranked better.
        /// </summary>
        private EmotionNode[] setOrderNeutral(EmotionNode[] list)
        {
            for (int i = 0; i < 6; i++)
            {
                for (int j = 0; j < 6; j++)
                {
                    if (list[j].mNeutral < list[j + 1].mNeutral)
                    {
                        EmotionNode temp = list[j];
                        list[j] = list[j + 1];
                        list[j + 1] = temp;
                    }
                }
            }
            for (int i = 0; i < 7; i++)
                list[i].oNeutral = i + 1;
            return list;
        }

        /// <summary>
        /// As setOrderNeutral, for the neuron score; the array arrives in neutral order, which
        /// breaks ties.
        /// </summary>
        private EmotionNode[] setOrderNeuron(EmotionNode[] list)
        {
            for (int i = 0; i < 6; i++)
            {
                for (int j = 0; j < 6; j++)
                {
                    if (list[j].mNeuron < list[j + 1].mNeuron)
                    {
                        EmotionNode temp = list[j];
                        list[j] = list[j + 1];
                        list[j + 1] = temp;
                    }
                }
            }
            for (int i = 0; i < 7; i++)
                list[i].oNeuron = i + 1;
            return list;
        }

        /// <summary>
        /// As setOrderNeutral, for the LibSVM score; ties fall back to the neuron order left by the
        /// previous sort.
        /// </summary>
        private EmotionNode[] setOrderLibSvm(EmotionNode[] list)
        {
            for (int i = 0; i < 6; i++)
            {
                for (int j = 0; j < 6; j++)
                {
                    if (list[j].mLibSvm < list[j + 1].mLibSvm)
                    {
                        EmotionNode temp = list[j];
                        list[j] = list[j + 1];
                        list[j + 1] = temp;
                    }
                }
            }
            for (int i = 0; i < 7; i++)
                list[i].oLibSvm = i + 1;
            return list;
        }
    }
}
