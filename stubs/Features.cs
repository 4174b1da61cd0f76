// Stand-in for the TakeLabCore ML library, which can't be had here: ranking by one numeric feature.
using System.Collections.Generic;
using System.Linq;

namespace TakeLabCore.ML.Features
{
    public class TrainingExample
    {
        /// <summary>
        /// Rank 1 for the highest value (for the lowest when ascending); equal values share a
        /// rank, so the ranks go 1, 1, 3.
        /// </summary>
        public static Dictionary<string, int> RankExamplesByNumericFeature(Dictionary<string, double> values, bool ascending) =>
            values.ToDictionary(v => v.Key, v => 1 + values.Count(o => ascending ? o.Value < v.Value : o.Value > v.Value));
    }
}
