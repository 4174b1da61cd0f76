using System.Collections.Generic;

namespace EmbeSimp.Core.DataContainers
{
    /// <summary>
    /// A target word in a sentence and the substitution candidates to rank for it.
    /// </summary>
    public class RankingTask
    {
        public string Sentence { get; set; }
        public string Target { get; set; }
        public List<string> Candidates { get; set; }
    }
}
