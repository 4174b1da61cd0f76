// Stand-in for the TakeLabCore NLP library, which can't be had here: a plain rule tagger that
// gives Penn Treebank tags from a small lexicon and word shape, and a rule lemmatizer.
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using TakeLabCore.NLP.Annotations;

namespace TakeLabCore.NLP.Annotators.English
{
    public class EngPOSTagger
    {
        private static readonly Dictionary<string, string> ClosedClass = (
            "DT the a an this that these those every each some any no all another|PRP i you he she it we they me him her us them|" +
            "PRP$ my your his its our their|IN in on at of for with by from into about after before over under through during without because if while than as|" +
            "CC and or but|MD will would can could shall should may might must|TO to|RB not never|VBZ is has does|VBP are am have do|" +
            "VBD was were had did|VB be|VBN been|VBG being").Split('|').Select(g => g.Split(' '))
            .SelectMany(g => g.Skip(1).Select(w => (w, tag: g[0]))).ToDictionary(p => p.w, p => p.tag);

        /// <summary>Irregular forms and their lemmas; the verb forms not in ClosedClass are past tenses and participles.</summary>
        internal static readonly Dictionary<string, string> Irregular = (
            "is:be are:be am:be was:be were:be been:be being:be has:have had:have does:do did:do done:do bought:buy got:get gotten:get " +
            "made:make took:take taken:take went:go gone:go began:begin begun:begin saw:see seen:see gave:give given:give found:find " +
            "knew:know known:know thought:think told:tell said:say understood:understand held:hold kept:keep left:leave " +
            "met:meet ran:run sent:send spent:spend stood:stand taught:teach wrote:write written:write came:come became:become " +
            "brought:bring felt:feel").Split(' ').Select(p => p.Split(':')).ToDictionary(p => p[0], p => p[1]);

        private static readonly HashSet<string> BeOrHave = new HashSet<string> { "be", "is", "are", "am", "was", "were", "been", "being", "has", "have", "had" };

        /// <summary>Tokenizes the string as one sentence and tags each token; offsets are within the string.</summary>
        public List<TokenAnnotation> Annotate(string sentence)
        {
            var tokens = AnnotatorChain.Tokenize(sentence);
            for (int i = 0; i < tokens.Count; i++)
                tokens[i].POSTag = Tag(tokens[i].Text, i == 0 ? null : tokens[i - 1]);
            return tokens;
        }

        private static string Tag(string word, TokenAnnotation previous)
        {
            string lower = word.ToLowerInvariant();
            bool afterBeOrHave = previous != null && BeOrHave.Contains(previous.Text.ToLowerInvariant());
            if (ClosedClass.TryGetValue(lower, out var tag))
                return tag;
            if (Irregular.ContainsKey(lower))
                return lower.EndsWith("n") || afterBeOrHave ? "VBN" : "VBD";
            if (!char.IsLetterOrDigit(word[0]))
                return word;
            if (Regex.IsMatch(word, @"^\p{N}+([.,-]\p{N}+)*$"))
                return "CD";
            if (previous?.POSTag == "MD" || previous?.POSTag == "TO")
                return "VB";
            if (previous != null && char.IsUpper(word[0]))
                return "NNP";
            if (lower.EndsWith("ly"))
                return "RB";
            if (lower.EndsWith("ing"))
                return "VBG";
            if (lower.EndsWith("ed"))
                return afterBeOrHave ? "VBN" : "VBD";
            if (Regex.IsMatch(lower, "(ous|ful|ive|able|ible|ic|less|al)$"))
                return "JJ";
            return lower.EndsWith("s") && !lower.EndsWith("ss") ? "NNS" : "NN";
        }
    }

    public class EngMorphology
    {
        /// <summary>Sets a lower-case lemma on every token from its text and tag.</summary>
        public void AnnotateMorphology(List<TokenAnnotation> tokens)
        {
            tokens.ForEach(t => t.Lemma = Lemmatize(t.Text.ToLowerInvariant(), t.POSTag ?? string.Empty));
        }

        private static string Lemmatize(string word, string tag)
        {
            if (EngPOSTagger.Irregular.TryGetValue(word, out var lemma))
                return lemma;
            if ((tag == "NNS" || tag == "VBZ") && word.EndsWith("s"))
                return word.EndsWith("ies") ? word[..^3] + "y" : Regex.IsMatch(word, "(ss|x|z|ch|sh)es$") ? word[..^2] : word[..^1];
            if ((tag == "VBD" || tag == "VBN") && word.EndsWith("ed"))
                return word.EndsWith("ied") ? word[..^3] + "y" : Stem(word[..^2]);
            if (tag == "VBG" && word.EndsWith("ing"))
                return Stem(word[..^3]);
            return word;
        }

        /// <summary>Undoes a doubled final consonant, or puts back an "e" after the endings that usually drop it.</summary>
        private static string Stem(string stem)
        {
            if (stem.Length > 2 && stem[^1] == stem[^2] && !"aeiouslz".Contains(stem[^1]))
                return stem[..^1];
            return Regex.IsMatch(stem, "([^s]s|c|v|z|at|ut|ir|ur|bl|pl|gu)$") ? stem + "e" : stem;
        }
    }
}
