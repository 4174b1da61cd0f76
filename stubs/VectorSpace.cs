// Stand-in for the TakeLabCore NLP library, which can't be had here: word vectors read from a
// file in GloVe text format, compared by cosine.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace TakeLabCore.NLP.Semantics.VectorSpace
{
    public class WordVectorSpace
    {
        private readonly Dictionary<string, double[]> vectors = new Dictionary<string, double[]>();

        /// <summary>Reads "word x1 x2 ... xn" lines.</summary>
        public WordVectorSpace(string path)
        {
            foreach (var parts in File.ReadLines(path).Select(l => l.Split(' ', StringSplitOptions.RemoveEmptyEntries)).Where(p => p.Length > 1))
                this.vectors[parts[0]] = parts.Skip(1).Select(x => double.Parse(x, CultureInfo.InvariantCulture)).ToArray();
        }

        /// <summary>The cosine of the two vectors, or -2 when either word is missing.</summary>
        public double Similarity(string first, string second) =>
            this.vectors.TryGetValue(first, out var a) && this.vectors.TryGetValue(second, out var b) ? Cosine(a, b) : -2;

        /// <summary>The nearest other words by cosine, best first, or null for a missing word.</summary>
        public List<Tuple<string, double>> GetMostSimilar(string word, int count)
        {
            if (!this.vectors.TryGetValue(word, out var vector))
                return null;
            return this.vectors.Where(v => v.Key != word).Select(v => Tuple.Create(v.Key, Cosine(vector, v.Value)))
                .OrderByDescending(t => t.Item2).Take(count).ToList();
        }

        private static double Cosine(double[] a, double[] b) =>
            a.Zip(b, (x, y) => x * y).Sum() / Math.Sqrt(a.Sum(x => x * x) * b.Sum(y => y * y));
    }
}
