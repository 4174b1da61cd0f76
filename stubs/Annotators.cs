// Stand-in for the TakeLabCore NLP library, which can't be had here: a chain that tokenizes,
// splits sentences and tags them with the rule tagger in English.cs.
using System.Collections.Generic;
using System.Text.RegularExpressions;
using TakeLabCore.NLP.Annotations;
using TakeLabCore.NLP.Annotators.English;

namespace TakeLabCore.NLP.Annotators
{
    public enum AnnotatorType { Tokenizer, SentenceSplitter, POSTagger }

    public class AnnotatorChain
    {
        private static readonly Regex TokenPattern = new Regex(@"[\p{L}\p{N}]+(?:['’-][\p{L}\p{N}]+)*|[^\s\p{L}\p{N}]");
        private readonly List<AnnotatorType> annotators;

        public AnnotatorChain(Language language, List<AnnotatorType> annotators)
        {
            this.annotators = annotators;
        }

        /// <summary>
        /// Words (letters and digits, with inner apostrophes and hyphens) and single punctuation
        /// marks. Both offsets are offsets in the given text.
        /// </summary>
        internal static List<TokenAnnotation> Tokenize(string text)
        {
            var tokens = new List<TokenAnnotation>();
            foreach (Match m in TokenPattern.Matches(text))
                tokens.Add(new TokenAnnotation { Text = m.Value, StartPosition = m.Index, StartPositionSentence = m.Index, SentenceIndex = tokens.Count });
            return tokens;
        }

        public void Annotate(Document document)
        {
            document.Sentences.Clear();
            if (!this.annotators.Contains(AnnotatorType.Tokenizer))
                return;
            List<TokenAnnotation> current = null;
            foreach (var token in Tokenize(document.Text))
            {
                if (current == null)
                {
                    current = new List<TokenAnnotation>();
                    document.Sentences.Add(new SentenceAnnotation { StartPosition = token.StartPosition, Tokens = current });
                }
                token.SentenceIndex = current.Count;
                token.StartPositionSentence = token.StartPosition - document.Sentences[^1].StartPosition;
                current.Add(token);
                if (this.annotators.Contains(AnnotatorType.SentenceSplitter) && (token.Text == "." || token.Text == "!" || token.Text == "?"))
                    current = null;
            }
            foreach (var sentence in document.Sentences)
            {
                var last = sentence.Tokens[^1];
                sentence.Text = document.Text.Substring(sentence.StartPosition, last.StartPosition + last.Text.Length - sentence.StartPosition);
                if (this.annotators.Contains(AnnotatorType.POSTagger))
                {
                    // Tagging the sentence's own text gives the same tokens, so tags go by index.
                    var tagged = new EngPOSTagger().Annotate(sentence.Text);
                    for (int i = 0; i < tagged.Count; i++)
                        sentence.Tokens[i].POSTag = tagged[i].POSTag;
                    new EngMorphology().AnnotateMorphology(sentence.Tokens);
                }
            }
        }
    }
}
