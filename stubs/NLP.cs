// Stand-in for the TakeLabCore NLP library, which can't be had here: the document and annotation
// types that LexicalSimplifier uses, and nothing more.
using System.Collections.Generic;
using System.Linq;
using TakeLabCore.NLP.Annotations;
using TakeLabCore.NLP.Annotators;

namespace TakeLabCore.NLP
{
    public enum Language { English }

    public class Document
    {
        public string Text { get; set; }
        public List<SentenceAnnotation> Sentences { get; } = new List<SentenceAnnotation>();
        public List<TokenAnnotation> AllTokens => this.Sentences.SelectMany(s => s.Tokens).ToList();

        public void Annotate(AnnotatorChain chain) => chain.Annotate(this);
    }
}

namespace TakeLabCore.NLP.Annotations
{
    public class TokenAnnotation
    {
        public string Text { get; set; }
        /// <summary>Offset in the document's text.</summary>
        public int StartPosition { get; set; }
        /// <summary>Offset in the text of the token's sentence.</summary>
        public int StartPositionSentence { get; set; }
        /// <summary>Index in the Tokens of the token's sentence.</summary>
        public int SentenceIndex { get; set; }
        public string Lemma { get; set; }
        public string POSTag { get; set; }
        /// <summary>Stays empty: there is no entity recogniser.</summary>
        public string NamedEntity { get; set; }

        public bool IsContent() => new[] { "NN", "VB", "JJ", "RB" }.Any(p => this.POSTag?.StartsWith(p) == true);
    }

    public class SentenceAnnotation
    {
        /// <summary>From the first token's start to the last token's end.</summary>
        public string Text { get; set; }
        public int StartPosition { get; set; }
        public List<TokenAnnotation> Tokens { get; set; }
    }
}
