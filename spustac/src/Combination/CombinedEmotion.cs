/*
 * Holds up to three emotion names with their scores; "-" and 0 mark unused slots.
 */
namespace spustac.Combination
{
    class CombinedEmotion
    {
        public string emo1;
        public double prob1;
        public string emo2;
        public double prob2;
        public string emo3;
        public double prob3;
    }
}
