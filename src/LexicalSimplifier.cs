/*
 * Simplifies English text word by word. Content words with high relative information content get
 * nearest neighbours from a word vector space as candidates. Each candidate is filtered: it must
 * have lower IC, keep the same POS tag when put back into the sentence, and share no substring
 * with the target or its context. The survivors are ranked on several metrics, and the best mean
 * rank replaces the word. Simplify runs CollectCandidates, GetSubstitutions and then
 * SimplifiedDocumentFromSubstitutions, while RankSimplificationCandidates orders a caller-given
 * candidate list instead. InformationContent and VectorSpace must be assigned before any of these
 * calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TakeLabCore.NLP;
using TakeLabCore.NLP.Annotations;
using EmbeSimp.Core.SemanticalAnalysis;
using TakeLabCore.NLP.Annotators;
using TakeLabCore.NLP.Annotators.English;
using TakeLabCore.NLP.Lexics;
using TakeLabCore.NLP.Semantics.VectorSpace;
using TakeLabCore.ML.Features;
using EmbeSimp.Core.DataContainers;

namespace EmbeSimp.Core.Simp
{
    public class LexicalSimplifier
    {
        /// <summary>
        /// Keys have the form "candidate&lt;-&gt;POSTag" and the value is the text used in place of
        /// that candidate; candidates with no key are used as they are, and a null or empty value
        /// makes GetSubstitutions reject the candidate.
        /// </summary>
        public Dictionary<string, string> CandidateInPoSLookup { get; set; }
        /// <summary>
        /// Not created by the constructor; every scoring method dereferences it, so it must be set
        /// by the caller first.
        /// </summary>
        public InformationContent InformationContent { get; set; }
        public WordVectorSpace VectorSpace { get; set; }
        /// <summary>
        /// Written only by Simplify and holds the chosen (token, replacement) pairs of its last
        /// run.
        /// </summary>
        public List<Tuple<TokenAnnotation, string>> LastSubstitutions { get; set; }
        /// <summary>
        /// Replaced on each call of GetSubstitutions or OrderGivenSubstitutionCandidates and holds,
        /// per target token, the candidate texts that survived filtering.
        /// </summary>
        public List<Tuple<TokenAnnotation, List<string>>> LastSubstitutionCandidates { get; set; }
        
        public LexicalSimplifier()
        {
            this.CandidateInPoSLookup = new Dictionary<string, string>();
        }
       
        /// <summary>
        /// contextSize is the number of token positions on each side that count as context,
        /// similarityTreshold is the minimum vector similarity of a candidate, and
        /// icReplacementCandidateTreshold is the minimum IC a target must have; a non-null word
        /// limits work to tokens equal to it ignoring case. Returns a new, unannotated Document
        /// built from the substituted sentence texts.
        /// </summary>
        public Document Simplify(
            Document document, int contextSize, double similarityTreshold, double icReplacementCandidateTreshold, string word = null)
        {
            var substitutionCandidates = new List<Tuple<TokenAnnotation, List<Tuple<string, double>>>>();
            document.Sentences.ForEach(s => this.CollectCandidates(s, substitutionCandidates, icReplacementCandidateTreshold, word));
            // These auxiliaries can still be collected as candidates, but GetSubstitutions skips
            // them when their lowercased text is in this list.
            var noSubstitutionWords = new List<string> { "is", "are", "not", "has", "had", "be", "have", "will", "could", "would", "can" };
            this.LastSubstitutions = this.GetSubstitutions(document, substitutionCandidates, contextSize, noSubstitutionWords, similarityTreshold, icReplacementCandidateTreshold, word);
            return SimplifiedDocumentFromSubstitutions(document, this.LastSubstitutions);
        }

        /// <summary>
        /// Builds a one-sentence document from the task. OrderGivenSubstitutionCandidates relies on
        /// this, because it measures the context window from the target's index in its sentence
        /// over the tokens of the whole document.
        /// </summary>
        public List<string> RankSimplificationCandidates(RankingTask rankingTask, int contextSize)
        {
            // Only tokenization, sentence splitting and POS tagging run here, so any token
            // property OrderGivenSubstitutionCandidates reads beyond these comes from whatever
            // these annotators fill.
            var pipe = new AnnotatorChain(Language.English, new List<AnnotatorType> { AnnotatorType.Tokenizer, AnnotatorType.SentenceSplitter, AnnotatorType.POSTagger });
            var document = new Document { Text = rankingTask.Sentence };
            document.Annotate(pipe);
            return OrderGivenSubstitutionCandidates(document, rankingTask.Candidates, rankingTask.Target, contextSize);
        }
        
        /// <summary>
        /// Appends one entry per eligible token to substCandidates, which is shared with the caller
        /// and later consumed by GetSubstitutions; tokens that fail a filter add nothing.
        /// </summary>
        public void CollectCandidates(
            SentenceAnnotation sentence, List<Tuple<TokenAnnotation, List<Tuple<string, double>>>> substCandidates, double icTreshold, string word = null)
        {
            var sides = new List<string> { "north", "west", "south", "east" };
            // Tokens are kept only if they are content words, have a POS tag not starting with
            // "C", carry no named entity and contain no compass word in any case, so "Southern" or
            // "northeast" are skipped.
            var candidateTokens = sentence.Tokens.Where(t => t.IsContent() && !t.POSTag.StartsWith("C") && string.IsNullOrEmpty(t.NamedEntity) && 
                !sides.Any(si => t.Text.ToLower().Contains(si))).ToList();
            candidateTokens.ForEach(ct => 
            {
                // The lemma is preferred for the IC lookup and the lowercased text is used only
                // when the lemma is empty; the token must exceed icTreshold strictly.
                double tokenIC = this.InformationContent.GetRelativeInformationContent(string.IsNullOrEmpty(ct.Lemma) ? ct.Text.ToLower() : ct.Lemma.ToLower());
                if (tokenIC > icTreshold)
                {
                    // A capitalized token is accepted only at index 0 of its sentence, so "Rapid"
                    // opening a sentence stays eligible while a capitalized word in mid-sentence
                    // does not.
                    if (!Char.IsUpper(ct.Text[0]) || sentence.Tokens.IndexOf(ct) == 0)
                    {
                        if (word == null || ct.Text.ToLower() == word.ToLower())
                        {
                            var cands = new List<Tuple<string, double>>();
                            // Up to 30 neighbours each are asked for the surface form and for the
                            // lemma; a null result from either lookup simply contributes nothing.
                            var textCompletions = this.VectorSpace.GetMostSimilar(ct.Text.ToLower(), 30);
                            if (textCompletions != null)
                                cands.AddRange(textCompletions);
                            if (!string.IsNullOrEmpty(ct.Lemma))
                            {
                                var lemmaCompletions = this.VectorSpace.GetMostSimilar(ct.Lemma.ToLower(), 30);
                                if  (lemmaCompletions != null)
                                    cands.AddRange(lemmaCompletions);
                            }                        
                            // Merging both lists can yield the same word twice; sorting by
                            // similarity descending puts the higher-scored copy first, which is
                            // the one GetSubstitutions keeps.
                            cands = cands.OrderByDescending(x => x.Item2).ToList();                        
                            substCandidates.Add(new Tuple<TokenAnnotation, List<Tuple<string, double>>>(ct, cands));
                        }
                    }
                }
            });
        }
                        
        /// <summary>
        /// For each collected target, filters and scores its candidates, ranks the survivors and
        /// picks at most one replacement; targets with no surviving candidate add nothing to the
        /// returned list.
        /// </summary>
        public List<Tuple<TokenAnnotation, string>> GetSubstitutions(Document document, 
            List<Tuple<TokenAnnotation, List<Tuple<string, double>>>> substCandidates, int contextSize, List<string> noSubstitutionWords, double similarityTreshold,
            double icReplacementCandidateTreshold, string word = null)
        {
            var morph = new EngMorphology();
            var substitutions = new List<Tuple<TokenAnnotation, string>>();
            // Only these seven metrics are ranked; "length" is stored per candidate but is not in
            // this list.
            var metrics = new List<string> { "sim", "ic-diff", "context-sim", "lm-bigram-pre", "lm-bigram-post", "lm-trigram-pre", "lm-trigram-post" };
            this.LastSubstitutionCandidates = new List<Tuple<TokenAnnotation, List<string>>>();

            substCandidates.ForEach(sc =>
            {
                if (!noSubstitutionWords.Contains(sc.Item1.Text.ToLower()))
                {
                    if (word == null || sc.Item1.Text.ToLower() == word.ToLower())
                    {
                        var scores = new Dictionary<string, Dictionary<string, double>>();
                        var targetToken = sc.Item1;
                        // The target is found again by start position and text inside the
                        // document's sentences; Single needs exactly one matching sentence and one
                        // matching token, and this lookup is outside the per-candidate try block.
                        var sentence = document.Sentences.Where(s => s.Tokens.Any(t => t.StartPosition == targetToken.StartPosition && t.Text == targetToken.Text)).Single();
                        var targetTokenCopy = sentence.Tokens.Where(t => t.StartPosition == targetToken.StartPosition && t.Text == targetToken.Text).Single();
                        // The sentence text is cut around the target using its sentence-relative
                        // offset so each candidate can be spliced into the same place.
                        var preceedingSentencePart = sentence.Text.Substring(0, targetTokenCopy.StartPositionSentence);
                        var followingSentencePart = sentence.Text.Substring(targetTokenCopy.StartPositionSentence + targetTokenCopy.Text.Length);
                        double targetLemmaIC = this.InformationContent.GetRelativeInformationContent(targetToken.Lemma.ToLower());
                        double targetWordIC = this.InformationContent.GetRelativeInformationContent(targetToken.Text.ToLower());
                        // Context is every content token whose list index differs from the
                        // target's SentenceIndex by 1 to contextSize; with contextSize 2 and the
                        // target at index 5, content tokens at 3, 4, 6 and 7 count.
                        var targetContextTokens = sentence.Tokens.Where(t => Math.Abs(sentence.Tokens.IndexOf(t) - targetTokenCopy.SentenceIndex) > 0 && 
                            Math.Abs(sentence.Tokens.IndexOf(t) - targetTokenCopy.SentenceIndex) <= contextSize && t.IsContent()).ToList();
                        // Similarities below -1 are discarded before averaging; with no usable
                        // value the target's context similarity is 0.
                        var targetContextExpectedSimilarities = targetContextTokens.Select(x => this.VectorSpace.Similarity(x.Lemma.ToLower(), targetToken.Lemma.ToLower())).Where(x => x >= -1).ToList();
                        double targetContextSimilarity = targetContextExpectedSimilarities.Count > 0 ? targetContextExpectedSimilarities.Average() : 0;
                        if (sc.Item2 != null)
                        {
                            sc.Item2.ForEach(candidate =>
                            {
                                // Any exception while scoring one candidate is swallowed, and that
                                // candidate just gets no entry in scores.
                                try
                                {
                                    double candidateIC = this.InformationContent.GetRelativeInformationContent(candidate.Item1.ToLower());
                                    string lookupKey = candidate.Item1 + "<->" + targetToken.POSTag;
                                    var candidateInPOS = this.CandidateInPoSLookup.ContainsKey(lookupKey) ? this.CandidateInPoSLookup[lookupKey] : candidate.Item1;
                                    double ic = !string.IsNullOrEmpty(candidateInPOS) ? this.InformationContent.GetRelativeInformationContent(candidateInPOS.ToLower()) : 1;
                                    double candidateICFinal = ic == 1 ? candidateIC : ic;
                                    double targetICFinal = targetWordIC == 1 ? targetLemmaIC : targetWordIC;
                                    // The candidate must be strictly less informative than the
                                    // target; with target IC 0.8, a candidate at 0.5 passes and
                                    // one at 0.9 is rejected.
                                    if (!string.IsNullOrEmpty(candidateInPOS) && targetLemmaIC > icReplacementCandidateTreshold
                                        && candidateICFinal < targetICFinal)
                                    {
                                        // Text before the target is unchanged, so the candidate's
                                        // token in the re-tagged sentence starts at the target's
                                        // old sentence offset; Single throws if tagging does not
                                        // produce exactly one token there.
                                        var tokenizedCandidateSentence = preceedingSentencePart + candidateInPOS + followingSentencePart;
                                        var posTaggedCandidateSentence = new EngPOSTagger().Annotate(tokenizedCandidateSentence).Select(x => (TokenAnnotation)x).ToList();
                                        morph.AnnotateMorphology(posTaggedCandidateSentence);
                                        var candidateToken = posTaggedCandidateSentence.Where(x => x.StartPositionSentence == targetTokenCopy.StartPositionSentence).Single();
                                        // When no context similarity can be computed for the
                                        // candidate, it inherits the target's value, so context
                                        // gives it neither an edge nor a penalty.
                                        var candidateContextExpectedSimilarities = targetContextTokens.Select(x => this.VectorSpace.Similarity(x.Lemma.ToLower(), candidateToken.Lemma.ToLower())).Where(x => x >= -1).ToList();
                                        double candidateContextSimilarity = candidateContextExpectedSimilarities.Count > 0 ?
                                            candidateContextExpectedSimilarities.Average() : targetContextSimilarity;
                                        // Any substring relation in either direction with the
                                        // target's text or lemma rejects the candidate; with
                                        // target "running" (lemma "run"), "runs" and "run" are
                                        // both rejected.
                                        var tooSimilarWords = candidate.Item1.Contains(targetToken.Text) || targetToken.Text.Contains(candidate.Item1) || candidate.Item1.Contains(targetToken.Lemma) || targetToken.Lemma.Contains(candidate.Item1) ||
                                            candidateInPOS.Contains(targetToken.Text) || targetToken.Text.Contains(candidateInPOS) || candidateInPOS.Contains(targetToken.Lemma) || targetToken.Lemma.Contains(candidateInPOS);
                                        // The same substring test against every context token's
                                        // text and lemma rejects candidates that would repeat a
                                        // nearby word.
                                        bool tooSimilarToContext = targetContextTokens.Any(ct => candidate.Item1.Contains(ct.Text) || ct.Text.Contains(candidate.Item1) || candidate.Item1.Contains(ct.Lemma) || ct.Lemma.Contains(candidate.Item1) ||
                                            candidateInPOS.Contains(ct.Text) || ct.Text.Contains(candidateInPOS) || candidateInPOS.Contains(ct.Lemma) || ct.Lemma.Contains(candidateInPOS));
                                        // The candidate is kept only when the re-tagged POS equals
                                        // the target's tag and its similarity meets the threshold;
                                        // ContainsKey lets the first, highest-similarity
                                        // occurrence of each form win.
                                        if (candidate.Item2 >= similarityTreshold && candidateToken.POSTag == targetToken.POSTag && !tooSimilarWords && !tooSimilarToContext && !scores.ContainsKey(candidateInPOS))
                                        {
                                            scores.Add(candidateInPOS, new Dictionary<string, double>());
                                            scores[candidateInPOS].Add("sim", candidate.Item2);
                                            scores[candidateInPOS].Add("ic-diff", targetICFinal - candidateICFinal);
                                            scores[candidateInPOS].Add("context-sim", candidateContextSimilarity);
                                            scores[candidateInPOS].Add("length", candidateInPOS.Length);
                                            // For each n-gram metric, a missing language-model
                                            // score becomes -100, while a neighbour position
                                            // outside the sentence becomes 0.
                                            int currTokenIndex = sentence.Tokens.IndexOf(targetTokenCopy);
                                            if (currTokenIndex > 0)
                                            {
                                                // The neighbour word is lowercased but the candidate
                                                // form is passed as it is.
                                                double? bigramLMScore = EnglishLanguageModel.Instance.GetBigramLMScore(sentence.Tokens[sentence.Tokens.IndexOf(targetTokenCopy) - 1].Text.ToLower(), candidateInPOS);
                                                scores[candidateInPOS].Add("lm-bigram-pre", bigramLMScore.HasValue ? bigramLMScore.Value : -100);
                                            }
                                            else scores[candidateInPOS].Add("lm-bigram-pre", 0);

                                            if (currTokenIndex < sentence.Tokens.Count - 1)
                                            {
                                                double? bigramLMScore = EnglishLanguageModel.Instance.GetBigramLMScore(candidateInPOS, sentence.Tokens[sentence.Tokens.IndexOf(targetTokenCopy) + 1].Text.ToLower());
                                                scores[candidateInPOS].Add("lm-bigram-post", bigramLMScore.HasValue ? bigramLMScore.Value : -100);
                                            }
                                            else scores[candidateInPOS].Add("lm-bigram-post", 0);

                                            // A preceding trigram needs two tokens before the
                                            // target, so the index must be at least 2.
                                            if (currTokenIndex > 1)
                                            {
                                                double? trigramLMScore = EnglishLanguageModel.Instance.GetTrigramLMScore(sentence.Tokens[sentence.Tokens.IndexOf(targetTokenCopy) - 2].Text.ToLower(), sentence.Tokens[sentence.Tokens.IndexOf(targetTokenCopy) - 1].Text.ToLower(), candidateInPOS);
                                                scores[candidateInPOS].Add("lm-trigram-pre", trigramLMScore.HasValue ? trigramLMScore.Value : -100);
                                            }
                                            else scores[candidateInPOS].Add("lm-trigram-pre", 0);

                                            // A following trigram needs two tokens after the
                                            // target, so the target must sit at least three
                                            // positions before the sentence end.
                                            if (currTokenIndex < sentence.Tokens.Count - 2)
                                            {
                                                double? trigramLMScore = EnglishLanguageModel.Instance.GetTrigramLMScore(candidateInPOS, sentence.Tokens[sentence.Tokens.IndexOf(targetTokenCopy) + 1].Text.ToLower(), sentence.Tokens[sentence.Tokens.IndexOf(targetTokenCopy) + 2].Text.ToLower());
                                                scores[candidateInPOS].Add("lm-trigram-post", trigramLMScore.HasValue ? trigramLMScore.Value : -100);
                                            }
                                            else scores[candidateInPOS].Add("lm-trigram-post", 0);
                                        }
                                    }
                                }
                                catch
                                {
                                }
                            });
                        }
                        // Recorded for every processed target, including those whose candidates
                        // were all filtered out, in which case the list is empty.
                        this.LastSubstitutionCandidates.Add(new Tuple<TokenAnnotation, List<string>>(targetToken, scores.Select(x => x.Key).ToList()));
                    
                        if (scores.Count > 0)
                        {
                            // Each metric yields a rank per candidate, and a candidate's final
                            // score is the average of its ranks across all seven metrics; the
                            // lowest average comes first.
                            var allRanks = new List<Dictionary<string, int>>();
                            metrics.ForEach(m =>
                            {
                                Dictionary<string, double> vals = scores.ToDictionary(x => x.Key, x => x.Value[m]);
                                allRanks.Add(TrainingExample.RankExamplesByNumericFeature(vals, m == "length"));
                            });
                            List<string> keys = scores.Select(x => x.Key).ToList();
                            var meanRanks = keys.ToDictionary(x => x, x => allRanks.Select(r => r[x]).Average());
                            var ordered = meanRanks.OrderBy(r => r.Value).ToList();
                            var topScore = ordered[0].Value;
                            var equal = new List<string>();
                            ordered.ForEach(r => { if (r.Value == topScore) equal.Add(r.Key); });
                            // Ties on the best mean rank go to the candidate whose "sim" is at
                            // least that of every other tied one; with two tied at 2.5 and sims
                            // 0.7 and 0.6, the 0.7 candidate is picked.
                            var selectedEqual = equal.Where(eq => equal.Where(eq2 => eq2 != eq).All(eq2 => scores[eq]["sim"] >= scores[eq2]["sim"])).First();
                            substitutions.Add(new Tuple<TokenAnnotation, string>(targetToken, selectedEqual));
                        }
                    }
                }
            });
            return substitutions;
        }

        /// <summary>
        /// Scores every given candidate for the target and returns the candidate strings in
        /// ascending mean rank over context similarity and IC. The target is the last token whose
        /// text equals target exactly. Unlike GetSubstitutions, it filters nothing out.
        /// </summary>
        public List<string> OrderGivenSubstitutionCandidates(Document document, List<string> substitutionCandidates, string target, int contextSize)
        {
            // Here "ic-diff" holds the candidate's own IC rather than a difference from the
            // target, and it is ranked with the same flag as "length".
            var metrics = new List<string> { "context-sim", "ic-diff" };
            var scores = new Dictionary<string, Dictionary<string, double>>();

            var targetToken = document.AllTokens.Where(t => t.Text == target).Last();
            double targetLemmaIC = this.InformationContent.GetRelativeInformationContent(targetToken.Lemma.ToLower());
            double targetWordIC = this.InformationContent.GetRelativeInformationContent(targetToken.Text.ToLower());
            // The window compares indices in the whole-document token list with the target's index
            // within its sentence.
            var targetContextTokens = document.AllTokens.Where(t => Math.Abs(document.AllTokens.IndexOf(t) - targetToken.SentenceIndex) > 0
                && Math.Abs(document.AllTokens.IndexOf(t) - targetToken.SentenceIndex) <= contextSize && t.IsContent()).ToList();
            substitutionCandidates.ForEach(candidate =>
            {
                var candidateText = candidate;
                // For a comma-separated candidate such as "big, large", only the trimmed part with
                // the highest IC is scored, while the original string stays the key.
                if (candidateText.Contains(","))
                {
                    var candidateParts = candidateText.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries).ToList();
                    string selected = string.Empty;
                    double maxIC = Double.MinValue;
                    candidateParts.ForEach(part =>
                    {
                        double ic = this.InformationContent.GetRelativeInformationContent(part.Trim().ToLower());
                        if (ic > maxIC)
                        {
                            selected = part.Trim();
                            maxIC = ic;
                        }
                    });
                    candidateText = selected;
                }
                // A multi-word candidate is reduced to its last content token after POS tagging,
                // or to its first token when none is a content word.
                if (candidateText.Trim().Contains(" "))
                {
                    var candidatePOS = new EngPOSTagger().Annotate(candidateText.Trim()).ToList();
                    var candidatePOSFiltered = candidatePOS.Where(x => ((TokenAnnotation)x).IsContent()).ToList();
                    candidateText = candidatePOSFiltered.Count > 0 ? ((TokenAnnotation)candidatePOSFiltered.Last()).Text.Trim() : 
                        ((TokenAnnotation)candidatePOS.First()).Text.Trim();
                }
                // Both paths end at the IC of candidateText: for an empty text ic is 1, and
                // icFinal falls back to the same lookup.
                double candidateIC = this.InformationContent.GetRelativeInformationContent(candidateText.ToLower());
                double ic = !string.IsNullOrEmpty(candidateText) ? this.InformationContent.GetRelativeInformationContent(candidateText.ToLower()) : 1;
                double icFinal = ic == 1 ? candidateIC : ic;
                var candidateContextExpectedSimilarities = targetContextTokens.Select(x => this.VectorSpace.Similarity(x.Lemma.ToLower(), candidateText.ToLower())).Where(x => x >= -1).ToList();
                double candidateContextSimilarity = candidateContextExpectedSimilarities.Count > 0 ? candidateContextExpectedSimilarities.Average() : 0;
                // Scores are keyed by the original candidate string, so Dictionary.Add throws if
                // the same string appears twice in substitutionCandidates.
                scores.Add(candidate, new Dictionary<string, double>());

                double targetCandidateSim = this.VectorSpace.Similarity(targetToken.Text.ToLower().Trim(), candidateText.ToLower().Trim());
                // A similarity of 1 or more is not stored under "sim"; "sim" is not one of the
                // ranked metrics here.
                if (targetCandidateSim < 1)
                    scores[candidate].Add("sim", targetCandidateSim);
                scores[candidate].Add("ic-diff", icFinal);
                scores[candidate].Add("context-sim", candidateContextSimilarity);
                scores[candidate].Add("length", candidateText.Length);

                // The language-model features follow the same rules as in GetSubstitutions, but
                // indices refer to the whole-document token list.
                int currTokenIndex = document.AllTokens.IndexOf(targetToken);
                if (currTokenIndex > 0)
                {
                    double? bigramLMScore = EnglishLanguageModel.Instance.GetBigramLMScore(document.AllTokens[document.AllTokens.IndexOf(targetToken) - 1].Text.ToLower(), candidateText);
                    scores[candidate].Add("lm-bigram-pre", bigramLMScore.HasValue ? bigramLMScore.Value : -100);
                }
                else scores[candidate].Add("lm-bigram-pre", 0);

                if (currTokenIndex < document.AllTokens.Count - 1)
                {
                    double? bigramLMScore = EnglishLanguageModel.Instance.GetBigramLMScore(candidateText, document.AllTokens[document.AllTokens.IndexOf(targetToken) + 1].Text.ToLower());
                    scores[candidate].Add("lm-bigram-post", bigramLMScore.HasValue ? bigramLMScore.Value : -100);
                }
                else scores[candidate].Add("lm-bigram-post", 0);

                if (currTokenIndex > 1)
                {
                    double? trigramLMScore = EnglishLanguageModel.Instance.GetTrigramLMScore(document.AllTokens[document.AllTokens.IndexOf(targetToken) - 2].Text.ToLower(), document.AllTokens[document.AllTokens.IndexOf(targetToken) - 1].Text.ToLower(), candidateText);
                    scores[candidate].Add("lm-trigram-pre", trigramLMScore.HasValue ? trigramLMScore.Value : -100);
                }
                else scores[candidate].Add("lm-trigram-pre", 0);

                if (currTokenIndex < document.AllTokens.Count - 2)
                {
                    double? trigramLMScore = EnglishLanguageModel.Instance.GetTrigramLMScore(candidateText, document.AllTokens[document.AllTokens.IndexOf(targetToken) + 1].Text.ToLower(), document.AllTokens[document.AllTokens.IndexOf(targetToken) + 2].Text.ToLower());
                    scores[candidate].Add("lm-trigram-post", trigramLMScore.HasValue ? trigramLMScore.Value : -100);
                }
                else scores[candidate].Add("lm-trigram-post", 0);
            });
            // A fresh list holds a single entry for this target, with all candidate keys.
            this.LastSubstitutionCandidates = new List<Tuple<TokenAnnotation, List<string>>>();
            this.LastSubstitutionCandidates.Add(new Tuple<TokenAnnotation, List<string>>(targetToken, scores.Select(x => x.Key).ToList()));
            var allRanks = new List<Dictionary<string, int>>();
            metrics.ForEach(m =>
            {
                Dictionary<string, double> vals = scores.Where(x => x.Value.ContainsKey(m)).ToDictionary(x => x.Key, x => x.Value[m]);
                allRanks.Add(TrainingExample.RankExamplesByNumericFeature(vals, m == "length" || m == "ic-diff"));
            });
            List<string> keys = scores.Select(x => x.Key).ToList();
            var meanRanks = keys.ToDictionary(x => x, x => allRanks.Where(y => y.ContainsKey(x)).Select(r => r[x]).Average());
            var ordered = meanRanks.OrderBy(r => r.Value).Select(x => x.Key).ToList();
            return ordered;
        }

        /// <summary>
        /// Rebuilds each sentence's text with the substitutions whose token lies inside that
        /// sentence's span, applied from left to right.
        /// </summary>
        private Document SimplifiedDocumentFromSubstitutions(Document original, List<Tuple<TokenAnnotation, string>> substitutions)
        {
            var simplifiedSentences = new List<string>();
            original.Sentences.ForEach(s =>
            {
                int offset = 0;
                string newSentence = s.Text;
                var sentSubstitutions = substitutions.Where(sub => sub.Item1.StartPosition >= s.StartPosition &&
                    !(sub.Item1.StartPosition + sub.Item1.Text.Length > s.StartPosition + s.Text.Length)).OrderBy(x => x.Item1.StartPosition).ToList();
                for (int i = 0; i < sentSubstitutions.Count; i++)
                {
                    var oldWord = s.Tokens.Where(t => t.StartPosition == sentSubstitutions[i].Item1.StartPosition && t.Text == sentSubstitutions[i].Item1.Text).Single();
                    string preceeding = newSentence.Substring(0, oldWord.StartPositionSentence + offset);
                    string following = newSentence.Substring(oldWord.StartPositionSentence + offset + oldWord.Text.Length);
                    newSentence = preceeding + sentSubstitutions[i].Item2 + following;
                    // offset carries the length change of earlier replacements so later positions
                    // stay aligned; replacing "utilize" (7) with "use" (3) shifts the next
                    // replacement 4 characters left.
                    offset += sentSubstitutions[i].Item2.Length - sentSubstitutions[i].Item1.Text.Length;
                }
                simplifiedSentences.Add(newSentence);
            });
            string simplifiedText = string.Empty;
            // Sentences are joined with a trailing space after each, and the returned Document has
            // only its Text set.
            simplifiedSentences.ForEach(ss => simplifiedText += ss + " ");
            return new Document { Text = simplifiedText };
        }
    }
}
