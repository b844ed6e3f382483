/*
 * Bundles three Emotion score sets, one each for the neutral-state, neuron and LibSVM methods,
 * fixed by the constructor; the getters return the stored references, not copies.
 */
namespace spustac.Combination
{
    class Emotions
    {
        private Emotion neutralStateEmotion;
        private Emotion neuronEmotion;
        private Emotion libSvmEmotion;

        public Emotions(Emotion neutral, Emotion neuron, Emotion libSvm)
        {
            neutralStateEmotion = neutral;
            neuronEmotion = neuron;
            libSvmEmotion = libSvm;
        }

        public Emotion getNeutralEmotion()
        {
            return neutralStateEmotion;
        }

        public Emotion getNeuronEmotion()
        {
            return neuronEmotion;
        }

        public Emotion getLibSvmEmotion()
        {
            return libSvmEmotion;
        }
    }
}
