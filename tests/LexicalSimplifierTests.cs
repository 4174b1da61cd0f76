/*
 * Runs the simplifier end to end on the shipped data files. Each test annotates a document with
 * tokenizer, sentence splitter and tagger, then checks the rebuilt text, the recorded
 * substitutions, the candidate ranking or the language model's scores. The expected strings hold
 * the outcomes of the current data, so editing frequencies.txt, vectors.txt, candidates-in-pos.tsv
 * or the corpus can break them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using EmbeSimp.Core.DataContainers;
using EmbeSimp.Core.SemanticalAnalysis;
using EmbeSimp.Core.Simp;
using TakeLabCore.NLP;
using TakeLabCore.NLP.Annotators;
using TakeLabCore.NLP.Lexics;
using TakeLabCore.NLP.Semantics.VectorSpace;
using Xunit;

namespace EmbeSimp.Core.Tests
{
    public class LexicalSimplifierTests
    {
        private const int ContextSize = 2;
        private const double SimilarityTreshold = 0.8;
        private const double IcTreshold = 0.5;

        /// <summary>
        /// xUnit makes a new test class instance for each test, so the data is reloaded per test
        /// and edits to CandidateInPoSLookup stay within one test.
        /// </summary>
        private readonly LexicalSimplifier simplifier = new LexicalSimplifier
        {
            InformationContent = new InformationContent(DataFile("frequencies.txt")),
            VectorSpace = new WordVectorSpace(DataFile("vectors.txt")),
            CandidateInPoSLookup = File.ReadLines(DataFile("candidates-in-pos.tsv")).Select(l => l.Split('\t')).ToDictionary(p => p[0], p => p[1]),
        };

        private static string DataFile(string name) => Path.Combine(AppContext.BaseDirectory, "data", name);

        /// <summary>
        /// icTreshold defaults to the shared constant and word to null, which in these tests leaves
        /// every word open to replacement.
        /// </summary>
        private string Simplify(string text, double icTreshold = IcTreshold, string word = null)
        {
            var document = new Document { Text = text };
            document.Annotate(new AnnotatorChain(Language.English, new List<AnnotatorType> { AnnotatorType.Tokenizer, AnnotatorType.SentenceSplitter, AnnotatorType.POSTagger }));
            return this.simplifier.Simplify(document, ContextSize, SimilarityTreshold, icTreshold, word).Text;
        }

        [Fact]
        public void SimplifyReplacesEachHardWordWithASimplerNeighbour()
        {
            // The output ends each sentence with a space, including the last, though the input has
            // none at its end.
            Assert.Equal("It is red. They bought a car. ", this.Simplify("It is red. They purchased a vehicle."));
            Assert.Equal(new[] { "purchased -> bought", "vehicle -> car" }, this.simplifier.LastSubstitutions.Select(s => s.Item1.Text + " -> " + s.Item2));
        }

        [Fact]
        public void RankSimplificationCandidatesOrdersByContextSimilarityAndInformationContent()
        {
            var task = new RankingTask { Sentence = "The teacher will assist the students.", Target = "assist", Candidates = new List<string> { "support", "aid", "help" } };
            Assert.Equal(new[] { "help", "aid", "support" }, this.simplifier.RankSimplificationCandidates(task, ContextSize));
        }

        [Fact]
        public void WordsThatAreNotHardOrAreExcludedStayAsTheyAre()
        {
            double purchaseIC = this.simplifier.InformationContent.GetRelativeInformationContent("purchase");
            // With the threshold set to the relative information content of purchase itself,
            // purchased is no longer replaced.
            Assert.Equal("They purchased a vehicle. ", this.Simplify("They purchased a vehicle.", purchaseIC));
            // The stub tagger gives Assist VB after will, the same tag as lower-case assist, so
            // only the case differs.
            Assert.Equal("The teacher will Assist the students. ", this.Simplify("The teacher will Assist the students."));
            Assert.Equal("They live in the northern town. ", this.Simplify("They live in the northern town."));
            Assert.Equal("They had a car. ", this.Simplify("They had a car."));
        }

        [Fact]
        public void WordRestrictsSimplificationToThatWordInAnyCase()
        {
            Assert.Equal("They bought a vehicle. ", this.Simplify("They purchased a vehicle.", word: "purchased"));
            Assert.Equal("They bought a vehicle. ", this.Simplify("They purchased a vehicle.", word: "Purchased"));
        }

        [Fact]
        public void AnEmptyLookupFormRejectsTheCandidate()
        {
            // Blanking the entry for buy as a past tense makes the simplifier fall back to got.
            this.simplifier.CandidateInPoSLookup["buy<->VBD"] = string.Empty;
            Assert.Equal("They got a car. ", this.Simplify("They purchased a vehicle."));
        }

        [Fact]
        public void LanguageModelScoresSeenNGramsAndGivesNullForUnseenOnes()
        {
            // Two of the eight occurrences of they in the corpus are followed by bought, and the
            // last argument is the number of decimal places compared.
            Assert.Equal(Math.Log10(2.0 / 8), EnglishLanguageModel.Instance.GetBigramLMScore("they", "bought").Value, 10);
            Assert.Equal(Math.Log10(1.0 / 4), EnglishLanguageModel.Instance.GetTrigramLMScore("bought", "a", "car").Value, 10);
            Assert.Null(EnglishLanguageModel.Instance.GetBigramLMScore("bought", "they"));
        }
    }
}
