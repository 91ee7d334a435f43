using System.Collections.Generic;

namespace IxreNix.Deidentifier.Configuration
{
    /// <summary>
    /// The de-identification settings: the segment rules and an optional random seed.
    /// </summary>
    public class DeidentifierConfig
    {
        public List<SegmentRule> Rules { get; set; } = new List<SegmentRule>();

        /// <summary>
        /// Seed of the random values; null gives different values on each run.
        /// </summary>
        public int? RandomSeed { get; set; }
    }
}
