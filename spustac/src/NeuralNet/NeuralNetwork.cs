using System;
using System.Globalization;
using System.IO;
using System.Linq;

namespace NeuralNet
{
    /// <summary>
    /// Feed-forward network without a hidden layer: each output is its bias plus the weighted sum
    /// of the inputs, and softmax turns the outputs into probabilities that sum to 1. The weights
    /// file holds one output a line, the bias first, then a weight for each input.
    /// </summary>
    class NeuralNetwork : INeuralNetwork
    {
        public const string WEIGHTS_FILE = "nnweights.txt";
        private double[][] weights;

        public NeuralNetwork()
        {
            weights = File.ReadAllLines(WEIGHTS_FILE)
                .Where(line => line.Trim().Length > 0)
                .Select(line => line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries)
                    .Select(value => double.Parse(value, CultureInfo.InvariantCulture)).ToArray())
                .ToArray();
        }

        public double[] classifyInputData(double[] input)
        {
            double[] output = new double[weights.Length];
            for (int i = 0; i < weights.Length; i++)
            {
                output[i] = weights[i][0];
                for (int j = 0; j < input.Length; j++)
                {
                    output[i] += weights[i][j + 1] * input[j];
                }
            }
            // Subtracting the largest output keeps Math.Exp from overflowing.
            double max = output.Max();
            double sum = 0;
            for (int i = 0; i < output.Length; i++)
            {
                output[i] = Math.Exp(output[i] - max);
                sum += output[i];
            }
            for (int i = 0; i < output.Length; i++)
            {
                output[i] /= sum;
            }
            return output;
        }
    }
}
