// Stand-in for the SVM library that ProbabilityPredictor uses (namespace SVM): only the members it
// calls. Problems are read from LIBSVM text and scaled onto [-1, 1] as svm-scale does by default;
// models are loaded and probabilities predicted by Debian's libsvm3 (libsvm.so.3) through P/Invoke.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;

namespace SVM
{
    /// <summary>
    /// This stub's Node is a struct laid out sequentially, so an array of it can be passed to
    /// native libsvm as its node array; the library's Node is a class.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct Node
    {
        public int Index;
        public double Value;

        public Node(int index, double value)
        {
            Index = index;
            Value = value;
        }
    }

    public class Problem
    {
        /// <summary>
        /// The stub keeps only the feature vectors and drops each line's label, which the library's
        /// Problem keeps in its own array beside X.
        /// </summary>
        public Node[][] X;

        public static Problem Read(string path)
        {
            using (Stream stream = File.OpenRead(path))
                return Read(stream);
        }

        // Each line is "label index:value index:value ..."; the label is not needed here.
        public static Problem Read(Stream stream)
        {
            List<Node[]> rows = new List<Node[]>();
            StreamReader reader = new StreamReader(stream);
            string line;
            while ((line = reader.ReadLine()) != null)
            {
                string[] fields = line.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                if (fields.Length == 0)
                    continue;
                rows.Add(fields.Skip(1).Select(field => field.Split(':'))
                    .Select(pair => new Node(int.Parse(pair[0]), double.Parse(pair[1], CultureInfo.InvariantCulture)))
                    .ToArray());
            }
            return new Problem { X = rows.ToArray() };
        }
    }

    public interface IRangeTransform
    {
        Node[] Transform(Node[] input);
    }

    public class RangeTransform : IRangeTransform
    {
        private readonly Dictionary<int, double> min = new Dictionary<int, double>();
        private readonly Dictionary<int, double> max = new Dictionary<int, double>();

        public static RangeTransform Compute(Problem problem)
        {
            RangeTransform transform = new RangeTransform();
            foreach (Node node in problem.X.SelectMany(row => row))
            {
                double value;
                transform.min[node.Index] = transform.min.TryGetValue(node.Index, out value) ? Math.Min(value, node.Value) : node.Value;
                transform.max[node.Index] = transform.max.TryGetValue(node.Index, out value) ? Math.Max(value, node.Value) : node.Value;
            }
            return transform;
        }

        // As svm-scale: a feature unseen or constant in the problem is left out, the rest map
        // linearly so that the problem's minimum becomes -1 and its maximum 1.
        public Node[] Transform(Node[] input)
        {
            return input.Where(node => min.ContainsKey(node.Index) && max[node.Index] != min[node.Index])
                .Select(node => new Node(node.Index, -1 + 2 * (node.Value - min[node.Index]) / (max[node.Index] - min[node.Index])))
                .ToArray();
        }
    }

    public static class Scaling
    {
        public static Problem Scale(IRangeTransform transform, Problem problem)
        {
            return new Problem { X = problem.X.Select(transform.Transform).ToArray() };
        }
    }

    public class Model
    {
        internal IntPtr handle;

        public static Model Read(string path)
        {
            IntPtr handle = LibSvm.svm_load_model(path);
            if (handle == IntPtr.Zero)
                throw new IOException("Cannot load SVM model " + path);
            return new Model { handle = handle };
        }

        ~Model()
        {
            LibSvm.svm_free_and_destroy_model(ref handle);
        }
    }

    public static class Prediction
    {
        // Returns each class's probability in the model's label order.
        public static double[] PredictProbability(Model model, Node[] x)
        {
            Node[] terminated = x.Concat(new[] { new Node(-1, 0) }).ToArray();
            double[] probabilities = new double[LibSvm.svm_get_nr_class(model.handle)];
            LibSvm.svm_predict_probability(model.handle, terminated, probabilities);
            GC.KeepAlive(model);
            return probabilities;
        }
    }

    internal static class LibSvm
    {
        private const string Library = "libsvm.so.3";

        [DllImport(Library)]
        internal static extern IntPtr svm_load_model(string modelFileName);

        [DllImport(Library)]
        internal static extern void svm_free_and_destroy_model(ref IntPtr model);

        [DllImport(Library)]
        internal static extern int svm_get_nr_class(IntPtr model);

        [DllImport(Library)]
        internal static extern double svm_predict_probability(IntPtr model, Node[] x, [Out] double[] probEstimates);
    }
}
