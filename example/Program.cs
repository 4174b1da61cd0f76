/*
 * Loads the lexical resources from a data folder beside the executable into one LexicalSimplifier,
 * then either ranks the candidates given on the command line or simplifies the joined arguments as
 * text. In rank mode the raw sentence goes straight to RankSimplificationCandidates. In text mode
 * the text is first tokenized, split into sentences and tagged, and the substitutions recorded in
 * LastSubstitutions are printed before the simplified text.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using EmbeSimp.Core.DataContainers;
using EmbeSimp.Core.Simp;
using TakeLabCore.NLP;
using TakeLabCore.NLP.Annotators;
using TakeLabCore.NLP.Lexics;
using TakeLabCore.NLP.Semantics.VectorSpace;

namespace EmbeSimp.Example
{
    /// <summary>
    /// Usage: Example "&lt;text&gt;" simplifies the text; Example rank "&lt;sentence&gt;" &lt;target&gt;
    /// "&lt;candidate&gt;;&lt;candidate&gt;;..." ranks the candidates for the target.
    /// </summary>
    public static class Program
    {
        private const int ContextSize = 2;
        private const double SimilarityTreshold = 0.8;
        private const double IcReplacementCandidateTreshold = 0.5;

        public static void Main(string[] args)
        {
            string data = Path.Combine(AppContext.BaseDirectory, "data");
            // Each line of the TSV needs a tab with the key before it, and ToDictionary throws on
            // a repeated key.
            var simplifier = new LexicalSimplifier
            {
                InformationContent = new InformationContent(Path.Combine(data, "frequencies.txt")),
                VectorSpace = new WordVectorSpace(Path.Combine(data, "vectors.txt")),
                CandidateInPoSLookup = File.ReadLines(Path.Combine(data, "candidates-in-pos.tsv")).Select(l => l.Split('\t')).ToDictionary(p => p[0], p => p[1]),
            };
            // Any other argument count, even with rank first, falls through to text mode, where
            // rank becomes part of the text.
            if (args.Length == 4 && args[0] == "rank")
            {
                var task = new RankingTask { Sentence = args[1], Target = args[2], Candidates = args[3].Split(';').ToList() };
                simplifier.RankSimplificationCandidates(task, ContextSize).ForEach(Console.WriteLine);
                return;
            }
            var document = new Document { Text = string.Join(" ", args) };
            document.Annotate(new AnnotatorChain(Language.English, new List<AnnotatorType> { AnnotatorType.Tokenizer, AnnotatorType.SentenceSplitter, AnnotatorType.POSTagger }));
            var simplified = simplifier.Simplify(document, ContextSize, SimilarityTreshold, IcReplacementCandidateTreshold);
            simplifier.LastSubstitutions.ForEach(s => Console.WriteLine(s.Item1.Text + " -> " + s.Item2));
            Console.WriteLine(simplified.Text);
        }
    }
}
