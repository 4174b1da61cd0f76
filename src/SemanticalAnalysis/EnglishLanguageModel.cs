using System;
using System.Collections.Generic;
using System.IO;

namespace EmbeSimp.Core.SemanticalAnalysis
{
    /// <summary>
    /// A count-based n-gram model of the plain-text corpus that ships next to the assembly (one
    /// sentence a line, lower-case tokens separated by single spaces). The score of an n-gram is
    /// log10(count(n-gram) / count(its first n-1 words)); an n-gram that never occurs gives null.
    /// </summary>
    public class EnglishLanguageModel
    {
        private static readonly Lazy<EnglishLanguageModel> instance = new Lazy<EnglishLanguageModel>(() =>
            new EnglishLanguageModel(Path.Combine(Path.GetDirectoryName(typeof(EnglishLanguageModel).Assembly.Location), "english-corpus.txt")));
        private readonly Dictionary<string, int> counts = new Dictionary<string, int>();

        public static EnglishLanguageModel Instance => instance.Value;

        private EnglishLanguageModel(string corpusPath)
        {
            foreach (var line in File.ReadLines(corpusPath))
            {
                var words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
                for (int n = 1; n <= 3; n++)
                    for (int i = 0; i + n <= words.Length; i++)
                    {
                        string ngram = string.Join(" ", words, i, n);
                        this.counts[ngram] = this.counts.GetValueOrDefault(ngram) + 1;
                    }
            }
        }

        public double? GetBigramLMScore(string first, string second) => this.Score(first, second);

        public double? GetTrigramLMScore(string first, string second, string third) => this.Score(first, second, third);

        private double? Score(params string[] words)
        {
            if (!this.counts.TryGetValue(string.Join(" ", words).ToLowerInvariant(), out int count))
                return null;
            return Math.Log10((double)count / this.counts[string.Join(" ", words, 0, words.Length - 1).ToLowerInvariant()]);
        }
    }
}
