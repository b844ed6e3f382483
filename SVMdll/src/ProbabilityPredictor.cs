/*
 * Scores one text sample by scaling it with value ranges computed from alldata.txt, predicting
 * class probabilities with the model file modelp, then moving part of two classes' probabilities
 * into other classes.
 */
using System.Text;
using SVM;
using System.IO;

namespace SVMdll;

public class ProbabilityPredictor
{
    public static double[] getProbability(string data_val)
    {
        byte[] bytesData = Encoding.ASCII.GetBytes(data_val);
        MemoryStream stream = new MemoryStream(bytesData);
        Problem full_range = Problem.Read("alldata.txt");
        Problem range = Problem.Read(stream);
        IRangeTransform rangeTransform = RangeTransform.Compute(full_range);
        range = Scaling.Scale(rangeTransform, range);
        Model model = Model.Read("modelp");
        // Only the first parsed row is scored.
        Node[] arr = range.X[0];
        double[] predicted_val = Prediction.PredictProbability(model, arr);
        // Moves 30% of index 0 to index 4 and 15% of index 1 to index 2, keeping the sum
        // unchanged; e.g. 0.5 at index 0 becomes 0.35, adding 0.15 to index 4.
        double angerToSadness = predicted_val[0] * 0.30;
        predicted_val[0] -= angerToSadness;
        double disgustToFear = predicted_val[1] * 0.15;
        predicted_val[1] -= disgustToFear;
        predicted_val[4] += angerToSadness;
        predicted_val[2] += disgustToFear;
        return predicted_val;
    }
}
