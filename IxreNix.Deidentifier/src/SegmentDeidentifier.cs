/*
 * Replaces element values in parsed EDI segments according to configured rules, and builds such
 * rules from example segment pairs. SegmentDeidentifier walks each segment of an interchange, a
 * transaction set or a single segment, and applies every enabled rule whose segment ID and element
 * criteria match. For each target element whose condition holds, it writes a fixed, blank,
 * list-picked or generated value. Every random choice comes from one RandomValueGenerator seeded
 * from the config, so a seeded run repeats only when segments arrive in the same order.
 * SegmentRuleSeeder compares an original segment with a desired one, turning unchanged or blanked
 * elements into criteria and each changed element into its own fixed-value rule.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IxreNix.Deidentifier.Configuration;
using IxreNix.Deidentifier.Generators;
using DaldeLio;
using IxreNix.Licensing;

namespace IxreNix.Deidentifier
{
    /// <summary>
    /// Applies a set of <see cref="DeidentifierConfig"/> rules to <see cref="Segment"/> instances.
    /// </summary>
    public class SegmentDeidentifier
    {
        private readonly DeidentifierConfig _config;
        private readonly RandomValueGenerator _generator;

        public SegmentDeidentifier(DeidentifierConfig config)
        {
            _config = config ?? throw new ArgumentNullException(nameof(config));
            // One generator is created per instance, so the values drawn for later segments depend
            // on everything generated before them.
            _generator = new RandomValueGenerator(config.RandomSeed);
        }

        public void ProcessInterchange(Interchange interchange)
        {
            // The license check runs before the null check, so it happens even for a null
            // argument; each public entry point repeats it.
            LicenseManager.EnsureFeature(LicenseFeature.Deidentifier);
            if (interchange == null)
            {
                throw new ArgumentNullException(nameof(interchange));
            }

            // Segments are processed in enumeration order and modified in place; nothing is
            // returned.
            foreach (var segment in interchange.Segments)
            {
                ApplyRules(segment);
            }
        }

        public void ProcessSegment(Segment segment)
        {
            LicenseManager.EnsureFeature(LicenseFeature.Deidentifier);
            if (segment == null)
            {
                throw new ArgumentNullException(nameof(segment));
            }

            ApplyRules(segment);
        }

        public void ProcessTransaction(TransactionSet transaction)
        {
            LicenseManager.EnsureFeature(LicenseFeature.Deidentifier);
            if (transaction == null)
            {
                throw new ArgumentNullException(nameof(transaction));
            }

            foreach (var segment in transaction.Segments)
            {
                ApplyRules(segment);
            }
        }

        private void ApplyRules(Segment segment)
        {
            // Where is evaluated lazily, so each rule's criteria are checked against the segment
            // as earlier rules in the list have already changed it; all matching rules apply, in
            // config order.
            foreach (var rule in _config.Rules.Where(rule => rule.Enabled && RuleMatches(segment, rule)))
            {
                // GetTargets may change the rule in the shared config by filling in missing
                // replacements.
                var targets = GetTargets(rule);

                foreach (var target in targets)
                {
                    // Negative positions are skipped before the segment indexer is used.
                    if (target.ElementPosition < 0)
                    {
                        continue;
                    }

                    string currentValue = segment[target.ElementPosition];
                    // The condition is tested against the segment as it stands at this target, so
                    // when two targets share a position the second sees the value the first wrote.
                    if (!ShouldReplace(currentValue, target.Condition))
                    {
                        continue;
                    }

                    var strategy = target.Replacement;
                    if (strategy == null)
                    {
                        continue;
                    }

                    strategy.EnsureDefaults();
                    string replacement = CreateReplacement(strategy);
                    segment[target.ElementPosition] = replacement;
                }
            }
        }

        private static List<TargetElementRule> GetTargets(SegmentRule rule)
        {
            // A target with no strategy gets a Blank one written back into the rule, so it clears
            // its element; the returned list is the rule's own list, not a copy.
            if (rule.Targets.Count > 0)
            {
                foreach (var target in rule.Targets)
                {
                    if (target.Replacement == null)
                    {
                        target.Replacement = new ReplacementStrategy { Type = ReplacementType.Blank };
                    }

                    target.Replacement.EnsureDefaults();
                }

                return rule.Targets;
            }

            // A rule without targets gets an empty list, so it can match but changes nothing.
            return new List<TargetElementRule>();
        }

        private static bool ShouldReplace(string currentValue, TargetCondition condition)
        {
            // Always and any other value replace unconditionally; WhenPresent and WhenMissing test
            // whether the current value is empty.
            switch (condition)
            {
                case TargetCondition.WhenPresent:
                    return currentValue.Length > 0;
                case TargetCondition.WhenMissing:
                    return currentValue.Length == 0;
                default:
                    return true;
            }
        }

        private bool RuleMatches(Segment segment, SegmentRule rule)
        {
            // IDs compare case-insensitively, as do criterion values below; a rule with no
            // criteria matches every segment that has its ID.
            if (!string.Equals(segment.ID, rule.SegmentId, StringComparison.OrdinalIgnoreCase))
            {
                return false;
            }

            foreach (var criterion in rule.Criteria)
            {
                string value = segment[criterion.ElementPosition];
                if (!string.Equals(value, criterion.ExpectedValue, StringComparison.OrdinalIgnoreCase))
                {
                    return false;
                }
            }

            return true;
        }

        private string CreateReplacement(ReplacementStrategy strategy)
        {
            strategy.EnsureDefaults();

            switch (strategy.Type)
            {
                case ReplacementType.FixedValue:
                    return strategy.FixedValue;
                case ReplacementType.Blank:
                    return string.Empty;
                // Picks from the strategy's own list with the shared generator; an empty list
                // throws instead of falling back.
                case ReplacementType.RandomFromList:
                    if (strategy.Values.Count == 0)
                    {
                        throw new InvalidOperationException("RandomFromList strategy requires at least one value.");
                    }
                    return _generator.Pick(strategy.Values);
                // The name goes through RandomValueGenerator.Generate, so catalog generators and
                // the built-in "identifier" are available, and an unknown name throws there.
                case ReplacementType.RandomGenerator:
                    if (string.IsNullOrWhiteSpace(strategy.Generator))
                    {
                        throw new InvalidOperationException("RandomGenerator strategy requires a generator name.");
                    }
                    return _generator.Generate(strategy.Generator);
                default:
                    throw new InvalidOperationException($"Unsupported replacement type {strategy.Type}.");
            }
        }
    }

    /// <summary>
    /// Represents an original and desired replacement segment used to seed a <see cref="DeidentifierConfig"/>.
    /// </summary>
    public class SegmentRuleSeed
    {
        /// <summary>
        /// Both segments are required; their IDs are compared only when rules are built.
        /// </summary>
        public SegmentRuleSeed(Segment original, Segment replacement)
        {
            if (original == null)
            {
                throw new ArgumentNullException(nameof(original));
            }

            if (replacement == null)
            {
                throw new ArgumentNullException(nameof(replacement));
            }

            Original = original;
            Replacement = replacement;
        }

        public Segment Original { get; }

        public Segment Replacement { get; }
    }

    /// <summary>
    /// Generates <see cref="SegmentRule"/>s by comparing an original segment with the desired replacement.
    /// </summary>
    public static class SegmentRuleSeeder
    {
        /// <summary>
        /// Builds rules from the provided seeds. Each varying element results in its own <see cref="SegmentRule"/>.
        /// </summary>
        public static List<SegmentRule> BuildRules(IEnumerable<SegmentRuleSeed> seeds)
        {
            if (seeds == null)
            {
                throw new ArgumentNullException(nameof(seeds));
            }

            var rules = new List<SegmentRule>();
            foreach (var seed in seeds)
            {
                // Null seeds are skipped, but a seed whose two IDs differ aborts the whole build
                // with ArgumentException.
                if (seed == null)
                {
                    continue;
                }

                if (!string.Equals(seed.Original.ID, seed.Replacement.ID, StringComparison.OrdinalIgnoreCase))
                {
                    throw new ArgumentException("Seed segments must have the same identifier.");
                }

                var criteria = BuildCriteria(seed);
                var targetValues = BuildTargets(seed);

                // Each changed element gets its own rule with fresh copies of the shared criteria.
                // For original NM1*IL*1*SMITH*JOHN and replacement NM1*IL*1*DOE*JANE, positions 1
                // and 2 become criteria, and two rules set position 3 to DOE and position 4 to
                // JANE.
                foreach (var target in targetValues)
                {
                    var rule = new SegmentRule { SegmentId = seed.Original.ID };

                    foreach (var criterion in criteria)
                    {
                        rule.Criteria.Add(new ElementCriterion
                        {
                            ElementPosition = criterion.ElementPosition,
                            ExpectedValue = criterion.ExpectedValue
                        });
                    }

                    // Targets are always unconditional fixed values, so seeded rules never blank
                    // elements or use lists or generators.
                    rule.Targets.Add(new TargetElementRule
                    {
                        ElementPosition = target.Key,
                        Condition = TargetCondition.Always,
                        Replacement = new ReplacementStrategy
                        {
                            Type = ReplacementType.FixedValue,
                            FixedValue = target.Value
                        }
                    });

                    rules.Add(rule);
                }
            }

            return rules;
        }

        private static List<ElementCriterion> BuildCriteria(SegmentRuleSeed seed)
        {
            var criteria = new List<ElementCriterion>();

            // Positions run from 1 up to the larger of the two element counts, and both segments
            // are read at each position.
            int count = Math.Max(seed.Original.Elements.Count, seed.Replacement.Elements.Count);
            for (int position = 1; position < count; position++)
            {
                string originalValue = seed.Original[position];
                string replacementValue = seed.Replacement[position];

                // An element emptied in the replacement becomes a criterion on its original value,
                // so a blank in the example narrows matching instead of clearing the element;
                // identical non-empty values also become criteria, while differing values and
                // positions empty in both add nothing.
                if (originalValue.Length > 0 && replacementValue.Length == 0)
                {
                    criteria.Add(new ElementCriterion
                    {
                        ElementPosition = position,
                        ExpectedValue = originalValue
                    });
                }
                else if (replacementValue.Length > 0 && string.Equals(originalValue, replacementValue, StringComparison.Ordinal))
                {
                    criteria.Add(new ElementCriterion
                    {
                        ElementPosition = position,
                        ExpectedValue = originalValue
                    });
                }
            }

            return criteria;
        }

        private static Dictionary<int, string> BuildTargets(SegmentRuleSeed seed)
        {
            var targets = new Dictionary<int, string>();

            int count = Math.Max(seed.Original.Elements.Count, seed.Replacement.Elements.Count);
            for (int position = 1; position < count; position++)
            {
                string targetValue = seed.Replacement[position];

                // Every non-empty replacement element that differs from the original becomes a
                // fixed-value target.
                if (targetValue.Length > 0 && !string.Equals(targetValue, seed.Original[position], StringComparison.Ordinal))
                {
                    // The key is the element position, so each position yields at most one target.
                    targets[position] = targetValue;
                }
            }

            return targets;
        }
    }
}
