/*
 * Describes how one element position in a segment definition should look. ElementStandard carries
 * the element's limits, type, allowed values and semantic rules. CompositeElement groups component
 * elements under one position and adds syntax rules. Both types find their place through
 * ParentSegment and, for components, ParentElement. The serializers skip these back-references, so
 * they must be restored after loading, before any ordinal, path, name or label is built. Ordinal
 * is stored, not computed on read, and the path and name builders read it, so it must be assigned
 * from CalculateOrdinal first.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace DaldeLio
{
    /// <summary>
    /// A composite position: Elements holds its components and backs the indexer and enumeration.
    /// Rules stays null until syntax rules are given.
    /// </summary>
    [JsonObject]
    public class CompositeElement : ElementStandard, ISyntaxRuleParent, IEnumerable<ElementStandard>
    {
        public List<ElementStandard> Elements { get; set; }
        public List<SyntaxRule>? Rules { get; set; }
        
        public override int Ordinal { get; set; }
        public override string OrdinalPath { get; set; }
        /// <summary>
        /// This is a 1-based position among the segment's elements, and ParentElement is never
        /// consulted. An element that is absent from the list gives IndexOf -1, so the result is 0.
        /// </summary>
        public override int CalculateOrdinal() => ParentSegment.Elements.IndexOf(this) + 1;

        /// <summary>
        /// The stored Ordinal is padded to two digits after a single backslash, so Ordinal 3
        /// appends \03 to the segment's path.
        /// </summary>
        public override string CalculateOrdinalPath() => $"{ParentSegment.CalculateOrdinalPath()}\\{Ordinal:D2}";

        public override string GenerateVariableName() => $"{ParentSegment.GenerateVariableName()}\\{Ordinal:D2}";
        public override string VariableName { get; set; }

        public ElementStandard this[int index] => Elements[index];

        public IEnumerator<ElementStandard> GetEnumerator() => Elements.GetEnumerator();

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();

        /// <summary>
        /// Returns the direct components, then any syntax and semantic rules, and this instance
        /// last. The components' own semantic rules are not included. Elements must be set, since
        /// it is added without a check.
        /// </summary>
        public override IEnumerable<IUniqueEntity> GetAllUniqueSubEntities()
        {
            var entities = new List<IUniqueEntity>();
            entities.AddRange(Elements);
            if (Rules?.Any() == true)
                entities.AddRange(Rules);
            if (SemanticRules?.Any() == true)
                entities.AddRange(SemanticRules);
            entities.Add(this);
            return entities;
        }

        /// <summary>
        /// Checks this instance, then the direct components, syntax rules and semantic rules, in
        /// that order, and returns the first match. Nothing below a component is searched, so a
        /// component's semantic rule is not found.
        /// </summary>
        public override IUniqueEntity? Find(string uniqueId)
        {
            if (UniqueId == uniqueId)
                return this;

            if (Elements != null)
            {
                foreach (var element in Elements)
                {
                    if (element.UniqueId == uniqueId)
                        return element;
                }
            }

            if (Rules != null)
            {
                foreach (var rule in Rules)
                {
                    if (rule.UniqueId == uniqueId)
                        return rule;
                }
            }

            if (SemanticRules != null)
            {
                foreach (var semanticRule in SemanticRules)
                {
                    if (semanticRule.UniqueId == uniqueId)
                        return semanticRule;
                }
            }

            return null;
        }

        /// <summary>
        /// Uses the same order as Find but collects every match, so an id repeated across these
        /// groups appears once per occurrence.
        /// </summary>
        public override IEnumerable<IUniqueEntity> FindAll(string uniqueId)
        {
            var list = new List<IUniqueEntity>();
            if (UniqueId == uniqueId)
                list.Add(this);

            if (Elements != null)
            {
                foreach (var element in Elements)
                {
                    if (element.UniqueId == uniqueId)
                        list.Add(element);
                }
            }

            if (Rules != null)
            {
                foreach (var rule in Rules)
                {
                    if (rule.UniqueId == uniqueId)
                        list.Add(rule);
                }
            }

            if (SemanticRules != null)
            {
                foreach (var semanticRule in SemanticRules)
                {
                    if (semanticRule.UniqueId == uniqueId)
                        list.Add(semanticRule);
                }
            }

            return list;
        }

        public override bool NotUsed { get; set; } = false;


    }

    /// <summary>
    /// A plain element definition, and the base class for composites. MaxRepetition is kept as text
    /// and defaults to "1".
    /// </summary>
    [JsonObject]
    public class ElementStandard : IIdentifiable, IUniqueEntity, IFormattable, ISituationalEntity, IOrdered, ISemanticSubject
    {
        public string ID { get; set; }
        public string Name { get; set; }
        public int minLength { get; set; }
        public int maxLength { get; set; }
        public string MaxRepetition { get; set; } = "1";
        public ElementTypeEnum Type { get; set; }
        public RequirementEnum Requirement { get; set; } = RequirementEnum.Optional;
        public List<string>? AllowedValues { get; set; }
        public virtual int Ordinal { get; set; }
        public virtual string OrdinalPath { get; set; }
        public virtual string CalculateOrdinalPath() => $"{ParentSegment.CalculateOrdinalPath()}\\{Ordinal:D2}";
        /// <summary>
        /// When ParentElement is set, the position is counted within the composite; otherwise it is
        /// counted within the segment.
        /// </summary>
        public virtual int CalculateOrdinal() => ParentElement != null ? ParentElement.Elements.IndexOf(this) + 1 : ParentSegment.Elements.IndexOf(this) + 1;
        public virtual string VariableName { get; set; }
        public virtual string GenerateVariableName() => ParentElement != null ? $"{ParentElement.GenerateVariableName()}\\{Ordinal:D2}" : $"{ParentSegment.GenerateVariableName()}\\{Ordinal:D2}";
        /// <summary>
        /// Serializers neither write nor read these two properties. The ordinal, name and format
        /// methods dereference them.
        /// </summary>
        [JsonIgnore]
        [IgnoreDataMember]
        public SegmentStandard ParentSegment { get; set; }
        [JsonIgnore]
        [IgnoreDataMember]
        public CompositeElement? ParentElement { get; set; }
        public virtual bool NotUsed { get; set; } = false;
        /// <summary>
        /// Each new instance gets a fresh GUID. A deserialized value replaces it, so ids survive a
        /// save and load.
        /// </summary>
        public string UniqueId { get; set; } = Guid.NewGuid().ToString();
        public List<SemanticRule>? SemanticRules { get; set; } = new List<SemanticRule>();
       
        

        public virtual IEnumerable<IUniqueEntity> GetAllUniqueSubEntities()
        {
            var entities = new List<IUniqueEntity> { this };
            if (SemanticRules?.Any() == true)
                entities.AddRange(SemanticRules);
            return entities;
        }

        public virtual IUniqueEntity? Find(string uniqueId) => UniqueId == uniqueId ? this : null;

        public virtual IEnumerable<IUniqueEntity> FindAll(string uniqueId)
            => UniqueId == uniqueId ? new List<IUniqueEntity> { this } : new List<IUniqueEntity>();


        /// <summary>
        /// formatProvider is ignored. With seg-index, the third plain element of segment N1 gives
        /// N103, and the second component of the composite in third place gives N103-2. The long
        /// format prefixes the loop's label and " -&gt; " only when that label is non-empty.
        /// seg-index-f appends a space and the Name, or the ID when Name is null, with leading
        /// whitespace trimmed.
        /// </summary>
        public string ToString(string format, IFormatProvider formatProvider = null)
        {
            switch (format)
            {
                case "long":
                    var loopLabel = ParentSegment?.ParentLoop?.ToString("long");
                    return string.IsNullOrEmpty(loopLabel) ? $"{this:seg-index}" : $"{ParentSegment.ParentLoop:long} -> {this:seg-index}";
                case "seg-index":
                    return ParentElement != null ? $"{ParentSegment.ID}{((ParentSegment.Elements.IndexOf(ParentElement)) + 1).ToString().PadLeft(2, '0')}-{ParentElement.Elements.IndexOf(this) + 1}" : $"{ParentSegment.ID}{(ParentSegment.Elements.IndexOf(this) + 1).ToString().PadLeft(2, '0')}";
                case "seg-index-f":
                    string segIndex = ToString("seg-index");
                    string seperator = " ";
                    var name = Name?.TrimStart() ?? ID?.TrimStart();
                    return $"{segIndex}{seperator}{name}";

                case "name":
                    return Name;
                case "id":
                    return ID;
                default:
                    return Name ?? ID;
            }
        }

        /// <summary>
        /// Uses seg-index-f, so even plain text output needs ParentSegment.
        /// </summary>
        public override string ToString()
        {
            return this.ToString("seg-index-f");
        }
    }
}
