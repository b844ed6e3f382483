namespace NeuralNet
{
    /// <summary>
    /// Classifies the 132 relative coordinates of a face (rx, ry of its 66 points) into six
    /// probabilities in the order anger, disgust, fear, happiness, sadness, surprise.
    /// </summary>
    interface INeuralNetwork
    {
        double[] classifyInputData(double[] input);
    }
}
