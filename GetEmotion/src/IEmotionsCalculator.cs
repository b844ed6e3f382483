namespace GetEmotion
{
    /// <summary>
    /// Interface that must be inplemented by main class
    /// </summary>
    public interface IEmotionsCalculator
    {
        /// <summary>
        /// The method returns five percentages from 0 to 100, in the order happiness, surprise,
        /// sadness, anger, yawn.
        /// </summary>
        double[] getEmotionsFromNeutralState(NeutralUserState neutralState, ActualStatePoints facePoints);
    }
}
