using System.Collections.Generic;

namespace IxreNix.Deidentifier.Configuration
{
    /// <summary>
    /// How the new value of a target element is made.
    /// </summary>
    public class ReplacementStrategy
    {
        public ReplacementType Type { get; set; }

        public string FixedValue { get; set; } = string.Empty;

        /// <summary>Values picked from at random by <see cref="ReplacementType.RandomFromList"/>.</summary>
        public List<string> Values { get; set; } = new List<string>();

        /// <summary>Generator key used by <see cref="ReplacementType.RandomGenerator"/>.</summary>
        public string Generator { get; set; } = string.Empty;

        /// <summary>
        /// Replaces null values (e.g. from JSON or an editor) with empty ones; the type is kept.
        /// </summary>
        public void EnsureDefaults()
        {
            FixedValue = FixedValue ?? string.Empty;
            Generator = Generator ?? string.Empty;
            Values = Values ?? new List<string>();
        }
    }

    public enum ReplacementType
    {
        /// <summary>Writes an empty element.</summary>
        Blank = 0,
        FixedValue = 1,
        RandomFromList = 2,
        RandomGenerator = 3
    }
}
