// Stand-in for the TakeLabCore NLP library, which can't be had here: information content from a
// list of word frequencies.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace TakeLabCore.NLP.Lexics
{
    public class InformationContent
    {
        private readonly Dictionary<string, long> counts = new Dictionary<string, long>();
        private readonly long total;

        /// <summary>Reads "word count" lines.</summary>
        public InformationContent(string path)
        {
            foreach (var parts in File.ReadLines(path).Select(l => l.Split(' ', StringSplitOptions.RemoveEmptyEntries)).Where(p => p.Length == 2))
            {
                string word = parts[0].ToLowerInvariant();
                this.counts[word] = this.counts.GetValueOrDefault(word) + long.Parse(parts[1], CultureInfo.InvariantCulture);
            }
            this.total = this.counts.Values.Sum();
        }

        /// <summary>
        /// IC(word) / IC(a word never seen), with IC(w) = -ln((count(w) + 1) / (total + 1)): an
        /// unlisted word gives exactly 1, and the more frequent a word, the less it gives.
        /// </summary>
        public double GetRelativeInformationContent(string word) =>
            this.IC(this.counts.GetValueOrDefault(word.ToLowerInvariant())) / this.IC(0);

        private double IC(long count) => -Math.Log((count + 1.0) / (this.total + 1.0));
    }
}
