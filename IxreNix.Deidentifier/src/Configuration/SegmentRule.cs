using System.Collections.Generic;

namespace IxreNix.Deidentifier.Configuration
{
    /// <summary>
    /// Replaces elements of the segments with the given ID whose elements match every criterion.
    /// </summary>
    public class SegmentRule
    {
        public string SegmentId { get; set; } = string.Empty;

        public bool Enabled { get; set; } = true;

        public string Description { get; set; } = string.Empty;

        public List<ElementCriterion> Criteria { get; set; } = new List<ElementCriterion>();

        public List<TargetElementRule> Targets { get; set; } = new List<TargetElementRule>();
    }

    /// <summary>
    /// The element at <see cref="ElementPosition"/> must equal <see cref="ExpectedValue"/> (case-insensitive).
    /// </summary>
    public class ElementCriterion
    {
        public int ElementPosition { get; set; }

        public string ExpectedValue { get; set; } = string.Empty;
    }

    /// <summary>
    /// One element a rule replaces, when its condition holds.
    /// </summary>
    public class TargetElementRule
    {
        public int ElementPosition { get; set; }

        public TargetCondition Condition { get; set; }

        public ReplacementStrategy Replacement { get; set; }
    }

    public enum TargetCondition
    {
        Always = 0,
        /// <summary>Only when the element is empty.</summary>
        WhenMissing = 1,
        /// <summary>Only when the element is not empty.</summary>
        WhenPresent = 2
    }
}
