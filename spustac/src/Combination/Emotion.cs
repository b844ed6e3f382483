/*
 * Holds one double score for each of seven emotions, as plain public fields.
 */
namespace spustac.Combination
{
    class Emotion
    {
        public double anger;
        public double disgust;
        public double fear;
        public double happiness;
        public double sadness;
        public double surprise;
        public double exhaustion;
    }
}
