/*
 * Turns line-based seed text into SegmentRule objects. Each rule line holds a criteria segment,
 * whitespace, then a replacement segment, both made of '*'-separated elements. A leading '#' keeps
 * the rule but marks it disabled, and a '#' line without '*' becomes the description attached to
 * the rules that follow until another description line replaces it. Criteria elements become
 * position and value matches, and replacement elements become targets keyed by position and
 * condition, where a '?' prefix means replace only when missing and '~' means blank. Lines that
 * cannot be split or that yield no targets are skipped.
 */
using System;
using System.Collections.Generic;
using System.IO;
using IxreNix.Deidentifier.Configuration;

namespace IxreNix.Deidentifier
{
    /// <summary>
    /// Parses the legacy line seed format (for example X12deid.txt) into <see cref="SegmentRule"/> instances.
    /// </summary>
    public static class LegacySeedFileParser
    {
        /// <summary>
        /// Pairs a position with a condition, so the same element could carry separate targets
        /// under different conditions.
        /// </summary>
        private struct TargetKey
        {
            public TargetKey(int position, TargetCondition condition)
            {
                Position = position;
                Condition = condition;
            }

            public int Position { get; }

            public TargetCondition Condition { get; }
        }

        private class TargetKeyComparer : IEqualityComparer<TargetKey>
        {
            public bool Equals(TargetKey x, TargetKey y)
            {
                return x.Position == y.Position && x.Condition == y.Condition;
            }

            public int GetHashCode(TargetKey obj)
            {
                unchecked
                {
                    // unchecked lets the multiply wrap on overflow instead of throwing in a
                    // checked build; equal keys give equal hashes because both parts come from the
                    // fields Equals compares.
                    return (obj.Position * 397) ^ (int)obj.Condition;
                }
            }
        }

        /// <summary>
        /// Loads and parses a legacy line seed file.
        /// </summary>
        /// <param name="path">Path of the seed file (typically x12deid.txt).</param>
        public static List<SegmentRule> ParseFile(string path)
        {
            if (string.IsNullOrWhiteSpace(path))
            {
                throw new ArgumentException("A configuration path is required.", nameof(path));
            }

            string[] lines = File.ReadAllLines(path);
            return Parse(lines);
        }

        /// <summary>
        /// Parses the text contents of a legacy line seed file.
        /// </summary>
        public static List<SegmentRule> Parse(string content)
        {
            if (content == null)
            {
                throw new ArgumentNullException(nameof(content));
            }

            // CRLF is listed before LF so that Windows line endings split as one break; blank
            // entries produced by consecutive breaks are skipped by the main loop.
            string[] lines = content.Split(new[] { "\r\n", "\n" }, StringSplitOptions.None);
            return Parse(lines);
        }

        private static List<SegmentRule> Parse(IEnumerable<string> lines)
        {
            var rules = new List<SegmentRule>();
            // The description carries over from line to line: every rule gets the most recent '#'
            // text line, not only the rule directly after it.
            string description = string.Empty;

            foreach (string rawLine in lines)
            {
                // Null entries can arrive through this enumerable overload and are ignored.
                if (rawLine == null)
                {
                    continue;
                }

                string line = rawLine.Trim();
                if (line.Length == 0)
                {
                    continue;
                }

                // Disabled rule lines are still parsed into rules, with Enabled false, once the
                // '#' and the spaces after it are removed.
                bool isDisabled = line.StartsWith("#");
                string normalized = isDisabled ? line.Substring(1).TrimStart() : line;

                // A commented line with no '*' cannot be a rule, so its text becomes the
                // description; a bare '#' clears it.
                if (isDisabled && !normalized.Contains("*"))
                {
                    description = normalized;
                    continue;
                }

                if (normalized.Length == 0)
                {
                    description = string.Empty;
                    continue;
                }

                var parts = SplitIntoParts(normalized);
                if (parts == null)
                {
                    // A commented line that has '*' but no whitespace is also treated as
                    // description text; an uncommented one is dropped without touching the
                    // description.
                    if (isDisabled)
                    {
                        description = normalized;
                    }

                    continue;
                }

                string[] criteriaSegment = ParseSegment(parts.Item1);
                string[] replacementSegment = ParseSegment(parts.Item2);

                if (criteriaSegment.Length == 0 || replacementSegment.Length == 0)
                {
                    continue;
                }

                // A non-empty leading replacement element overrides the ID. A replacement that
                // starts with '*' leaves that element empty and keeps the criteria ID, so "NM1*IL
                // *~" yields an NM1 rule that blanks element 1 when element 1 is IL.
                string segmentId = criteriaSegment[0];
                if (replacementSegment[0].Length > 0)
                {
                    segmentId = replacementSegment[0];
                }
                var criteria = BuildCriteria(criteriaSegment);
                var targets = BuildTargets(replacementSegment);

                // A line whose replacement elements are all empty would change nothing and
                // produces no rule.
                if (targets.Count == 0)
                {
                    continue;
                }

                var rule = new SegmentRule
                {
                    SegmentId = segmentId,
                    Enabled = !isDisabled,
                    Description = description
                };

                foreach (var criterion in criteria)
                {
                    rule.Criteria.Add(criterion);
                }

                foreach (var target in targets)
                {
                    rule.Targets.Add(new TargetElementRule
                    {
                        ElementPosition = target.Key.Position,
                        Condition = target.Key.Condition,
                        Replacement = target.Value
                    });
                }

                rules.Add(rule);
            }

            return rules;
        }

        private static Tuple<string, string> SplitIntoParts(string line)
        {
            // Only the first space or tab separates the two halves; the rest is trimmed but kept
            // whole, so "NM1*IL NM1***JOHN DOE" gives a fixed value at position 3 that contains a
            // space.
            int splitIndex = line.IndexOfAny(new[] { ' ', '\t' });
            if (splitIndex < 0)
            {
                // Need at least one space to read the replacement portion
                return null;
            }

            string criteria = line.Substring(0, splitIndex).Trim();
            string replacement = line.Substring(splitIndex).Trim();

            if (criteria.Length == 0 || replacement.Length == 0)
            {
                return null;
            }

            return Tuple.Create(criteria, replacement);
        }

        /// <summary>
        /// Index i of the result is element position i, with index 0 holding the segment ID:
        /// "NM1**X" puts X at position 2.
        /// </summary>
        private static string[] ParseSegment(string text)
        {
            // Split keeps empty strings when elements are blank which is what legacy files rely on.
            return text.Split(new[] { '*' });
        }

        private static List<ElementCriterion> BuildCriteria(IReadOnlyList<string> criteriaSegment)
        {
            var result = new List<ElementCriterion>();
            // Starting at 1 skips the segment ID; an empty element means no constraint on that
            // position, so only non-empty values become exact-match criteria.
            for (int i = 1; i < criteriaSegment.Count; i++)
            {
                string value = criteriaSegment[i];
                if (value.Length == 0)
                {
                    continue;
                }

                result.Add(new ElementCriterion
                {
                    ElementPosition = i,
                    ExpectedValue = value
                });
            }

            return result;
        }

        private static Dictionary<TargetKey, ReplacementStrategy> BuildTargets(IReadOnlyList<string> replacementSegment)
        {
            var targets = new Dictionary<TargetKey, ReplacementStrategy>(new TargetKeyComparer());

            for (int i = 1; i < replacementSegment.Count; i++)
            {
                string raw = replacementSegment[i];
                if (raw.Length == 0)
                {
                    continue;
                }

                // No prefix and '+' both mean Always, and '+' is only stripped. The '~' check runs
                // after stripping, so "?~" blanks the element only when it is empty.
                TargetCondition condition = TargetCondition.Always;
                if (raw.StartsWith("?"))
                {
                    condition = TargetCondition.WhenMissing;
                    raw = raw.Substring(1);
                }
                else if (raw.StartsWith("+"))
                {
                    condition = TargetCondition.Always;
                    raw = raw.Substring(1);
                }

                var strategy = new ReplacementStrategy();
                if (raw == "~")
                {
                    strategy.Type = ReplacementType.Blank;
                }
                else
                {
                    // Any other text becomes a FixedValue, including the empty string left by a
                    // lone '?' or '+'.
                    strategy.Type = ReplacementType.FixedValue;
                    strategy.FixedValue = raw;
                }

                targets[new TargetKey(i, condition)] = strategy;
            }

            return targets;
        }
    }
}
