/*
 * Contract that merges the neutral state, libSVM and neural network emotion arrays into one
 * combined result.
 */
namespace spustac.Combination
{
    interface ICombine
    {
        CombinedEmotion combineEmotions(double[] neutralVal, double[] svmVal, double[] neuronVal);
    }
}
