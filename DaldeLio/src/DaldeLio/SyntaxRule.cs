/*
 * Models one element-level syntax rule of a segment as a rule type plus a list of element
 * positions inside the Parent segment. It can turn itself into readable text: GetDescription names
 * each position by prefixing the parent's ID, and the ToString overloads wrap that text. The class
 * also exposes its positions through enumeration and an indexer. As an IUniqueEntity it is its own
 * only sub-entity, and lookups match it only on its own UniqueId.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using Newtonsoft.Json;

namespace DaldeLio
{
    [JsonObject]
    public class SyntaxRule : IUniqueEntity, IEnumerable<int>, IFormattable
    {
        /// <summary>
        /// Each instance gets a fresh GUID by default; Find and FindAll compare only against this
        /// value.
        /// </summary>
        public string UniqueId { get; set; }= Guid.NewGuid().ToString();

        public RuleTypeEnum RuleType { get; }

        [JsonIgnore]
        [IgnoreDataMember]
        public ISyntaxRuleParent Parent { get; set; }

        /// <summary>
        /// Positions of the elements within Parent; GetDescription reads the first two
        /// unconditionally and a third only when present, so a rule needs at least two.
        /// </summary>
        public List<int> RuleElements { get; }

        public string Ordinal { get; set; }
        public string VariableName { get; set; }

        public SyntaxRule(RuleTypeEnum ruleType, ISyntaxRuleParent parent, List<int> ruleElements)
        {
            RuleType = ruleType;
            Parent = parent;
            RuleElements = ruleElements;
        }

        public string GetDescription()
        {
            // Element names join the upper-cased parent ID to a two-digit position, e.g. ID "n1"
            // with position 3 gives "N103"; if Parent or its ID is null, only "03" remains.
            var elem1 = this?.Parent?.ID?.ToUpper() + RuleElements?[0].ToString().PadLeft(2, '0');

            var elem2 = this?.Parent?.ID?.ToUpper() + RuleElements?[1].ToString().PadLeft(2, '0');

            var elem3 = string.Empty;

            if (RuleElements.Count > 2)
                elem3 = this?.Parent?.ID?.ToUpper() + RuleElements?[2].ToString().PadLeft(2, '0');

            // An unknown rule type throws KeyNotFoundException, and ToString calls this method, so
            // such a rule also throws when formatted.
            switch (RuleType)
            {
                case RuleTypeEnum.Required:
                    return RuleElements.Count == 2 ? $"At least one of {elem1} and {elem2} is required." : $"At least one of {elem1}, {elem2} and {elem3} is required.";

                case RuleTypeEnum.Conditional:
                    return RuleElements.Count == 2 ? $"If {elem1} is present, then {elem2} is required." : $"If {elem1} is present, then both {elem2} and {elem3} are required.";

                case RuleTypeEnum.Exclusion:
                    return RuleElements.Count == 3 ? $"Only one of {elem1}, {elem2}, or {elem3} may be present." : $"Only one of {elem1} or {elem2} may be present.";

                case RuleTypeEnum.ListConditional:
                    return $"If {elem1} is present, then at least one of {elem2} or {elem3} is required.";

                case RuleTypeEnum.Paired:
                    return RuleElements.Count == 2 ? $"If either {elem1} or {elem2} is present, then the other is required" : $"If any of {elem1}, {elem2}, or {elem3} are present, then all are required";

                default:
                    throw new System.Collections.Generic.KeyNotFoundException($"Rule type {RuleType} is not valid!");
            }
        }

        public override string ToString() => $"{RuleType} => [{string.Join(" ", RuleElements.Select(s => s.ToString().PadLeft(2, '0')))}]: {GetDescription()}";

        public IEnumerator<int> GetEnumerator() => RuleElements.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        public int this[int index] => RuleElements[index];

        public IEnumerable<IUniqueEntity> GetAllUniqueSubEntities() => new List<IUniqueEntity> { this };

        /// <summary>
        /// The format is matched case-insensitively; null or unrecognised formats fall back to
        /// ToString(). For example, "short" for a Required rule on positions 1 and 2 yields
        /// "Required:01,02".
        /// </summary>
        public string ToString(string format, IFormatProvider formatProvider = null)
        {
            switch (format?.ToLower())
            {
                case "uuid":
                    return this.UniqueId;
                case "long":
                    return $"{RuleType} => [{string.Join(" ", RuleElements.Select(s => s.ToString().PadLeft(2, '0')))}]: {GetDescription()}";
                case "short":
                    return $"{RuleType}:{string.Join(",", RuleElements.Select(s => s.ToString().PadLeft(2, '0')))}";
                default:
                    return this.ToString();
            }
        }

        public string GenerateVariableName() => ToString();
        public IUniqueEntity Find(string uniqueId) => this.UniqueId == uniqueId ? this : null;

        public IEnumerable<IUniqueEntity> FindAll(string uniqueId) => this.UniqueId == uniqueId ? new List<IUniqueEntity>() {this} : new List<IUniqueEntity>();
    }
}
