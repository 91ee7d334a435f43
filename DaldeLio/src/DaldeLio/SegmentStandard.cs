/*
 * Describes one segment in a transaction-set standard model: its ordered elements, syntax and
 * semantic rules, and its place under a parent loop or the transaction-set root. Parsing code can
 * score how well a raw value array matches this segment by counting ID-type elements whose allowed
 * values contain the incoming values. Path, ordinal and variable-name helpers walk the ParentLoop
 * chain upward. Lookup methods search the segment, its elements, composite components and rules by
 * UniqueId, and equality is based only on UniqueId. Changing Name sets a flag on the owning
 * TransactionSet so that it rebuilds its segment-name cache.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;
using Newtonsoft.Json;

namespace DaldeLio
{
    [JsonObject]
    public class SegmentStandard : PartStandard, ISyntaxRuleParent, IIdentifiable, IPositionalElement, IEdiPart, IUniqueEntity,
        IEquatable<IEdiPart>, IHaveRequirement, IEnumerable<ElementStandard>, IEquatable<SegmentStandard>, IFormattable,
        ISituationalEntity, IOrdered, ISemanticSubject
    {
        #region In-Model Properties

        /// <summary>
        /// Backing field for Name; it is excluded from serialization because the public Name
        /// property carries the value.
        /// </summary>
        [JsonIgnore][IgnoreDataMember]private string _name;
        public List<SyntaxRule> Rules { get; set; }
        public List<ElementStandard> Elements { get; set; }
        public override string ToString()
        {
            // When two or more entries in the transaction set's segment names share this "init"
            // text, the full ID path is used so the text stays distinct.
            var initName = ToString("init");
            if (this?.TransactionSet?.AllSegmentsNames?.Count(s => s.ToString() == initName) > 1)
            {
                return ToString("long-fullID");
            }

            return initName;
        }
        public int Position { get; set; }
        public bool Required => Requirement == RequirementEnum.Mandatory;
        public string Name
        {
            get => _name;
            set
            {
                // Assigning an equal name returns early so the cache flag is not set without
                // reason.
                if (_name == value) return;
                _name = value;
                if (this?.TransactionSet != null)
                    this.TransactionSet.BustSegmentsNameCache = true;
            }
        }

        public int Ordinal { get; set; }
        public string OrdinalPath { get; set; }
        /// <summary>
        /// The result is the parent loop's ordinal path, or "ROOT" at top level, followed by this
        /// segment's stored Ordinal. A root segment with Ordinal 3 gives "ROOT\3".
        /// </summary>
        public string CalculateOrdinalPath() => $"{ParentLoop?.CalculateOrdinalPath() ?? "ROOT"}\\{Ordinal}";

        /// <summary>
        /// Returns a 1-based position among the parent loop's top-level segments, or among the
        /// transaction set's when there is no parent. A segment that is not found gives 0, because
        /// IndexOf returns -1.
        /// </summary>
        public int CalculateOrdinal() => ParentLoop == null? this.TransactionSet.AllTopLevelSegments.IndexOf(this) + 1: 
            ParentLoop.AllTopLevelSegments.IndexOf(this) + 1;
        
        public string VariableName { get; set; }

        /// <summary>
        /// Uses the stored Ordinal, not CalculateOrdinal, so Ordinal must be assigned first. A root
        /// segment "NM1" with Ordinal 2 gives "ROOT\NM1:2".
        /// </summary>
        public string GenerateVariableName() => $"{ParentLoop?.GenerateVariableName() ?? "ROOT"}\\{ID}:{Ordinal}";

        #region CanBeIdentifiedUsingAllowedValues

        /// <summary>
        /// Returns an int with the amount of times the element list contains element with AllowedValues that contains one of the values
        /// </summary>
        /// <param name="values">The values to compare to</param>
        /// <returns></returns>
        public int CanBeIdentifiedUsingAllowedValues(string[] values, Validator validator)
        {
            int retVal = 0;
            // Candidates are ID-type, used elements that have at least one allowed value;
            // composites qualify if any component meets the same test.
            List<ElementStandard> elementList = Elements.Where(t => t.Type == ElementTypeEnum.ID && !t.NotUsed && t.AllowedValues != null && t.AllowedValues.Any()).ToList();
            List<CompositeElement> compositeElementsList = Elements.OfType<CompositeElement>().Where(t => t.Elements.Any(
                st => st.Type == ElementTypeEnum.ID && !st.NotUsed && st.AllowedValues != null && st.AllowedValues.Any())).ToList();

#pragma warning disable 1587
            ///Hot fixes for stupid segments that has no meaning in the standard but makes me go insane
#pragma warning restore 1587
            switch (ID)
            {
                // For these IDs, the candidate list is replaced by the first element alone,
                // whatever its type; the composite list is left unchanged.
                case "NM1":
                case "REF":
                case "DTP":
                case "PER":
                case "DTM":
                case "N1":
                case "CRC":
                case "NTE":
                case "AMT": //Trying to fix a bit the 5010 (or [insert 5010 version] standard so identifying problematic segments will be easier
                    elementList = new List<ElementStandard>() {Elements[0]};
                    break;
                case "HL":
                    // For HL, only the third element is scored.
                    elementList = new List<ElementStandard>() {Elements[2]};
                    break;
            }

            if (!elementList.Any() && !compositeElementsList.Any())
                return retVal;

            foreach (var element in elementList)
            {
                // values is indexed directly by element ordinal, so the loop stops at the first
                // element whose ordinal falls past the end of the input array.
                if (element.Ordinal >= values.Length) break;
                // The re-check is needed because the switch above can insert an element that fails
                // the original filter.
                if (element == null || element.Type != ElementTypeEnum.ID || element.NotUsed ||
                    element.AllowedValues == null || element.AllowedValues.Count == 0)
                    continue;

                if (element.AllowedValues.Contains(values[element.Ordinal])) retVal++;
            }

            foreach (var compositeElement in compositeElementsList)
            {
                var compositeValues = compositeElement.Where(t => t.Type == ElementTypeEnum.ID && !t.NotUsed && t.AllowedValues != null && t.AllowedValues.Any());
                foreach (var element in compositeValues)
                {
                    if (compositeElement.Ordinal >= values.Length) continue;
                    // A composite's raw value is split on validator.CS, and the component ordinal,
                    // taken as 1-based, selects a piece. For values[3] = "A:B" with ':' as the
                    // separator, component ordinal 2 reads "B".
                    var splittedValues = values[compositeElement.Ordinal].Split(validator.CS);
                    if (element.Ordinal > splittedValues.Length) continue;
                    var componentValue = splittedValues[element.Ordinal - 1];
                    // The component values "D8" and "RD8" are never counted toward the score.
                    if (componentValue == "D8" || componentValue == "RD8")
                        continue;
                    if(element.AllowedValues.Contains(componentValue))
                        retVal++;
                }
            }

            return retVal;
        }

        #endregion

        #endregion In-Model Properties

        #region Derived Properties

        [JsonIgnore][IgnoreDataMember]
        public string UniqueIDPath
        {
            get
            {
                // Appends the parent chain starting from the nearest loop, so the order is
                // ROOT->inner loop->outer loop->this segment.
                var sb = new StringBuilder("ROOT");
                var currentHierarchy = (IEdiPart) this;
                while (currentHierarchy.ParentLoop != null)
                {
                    sb.Append($"->{currentHierarchy.ParentLoop.UniqueId}");
                    currentHierarchy = currentHierarchy.ParentLoop;
                }

                sb.Append($"->{this.UniqueId}");

                return sb.ToString();
            }
        }

        [JsonIgnore][IgnoreDataMember]
        public string IDPath
        {
            get
            {
                var hierarchy = new List<string>();
                var currentHierarchy = (IEdiPart) this;
                while (currentHierarchy?.ParentLoop != null)
                {
                    hierarchy.Add(currentHierarchy.ParentLoop.ID);
                    currentHierarchy = currentHierarchy.ParentLoop;
                }

                // Loop IDs are collected from the nearest loop outward, so they are reversed to
                // put the outermost first. Outer loop "2000" and inner loop "2100" with ID "NM1"
                // give "2000->2100->NM1".
                hierarchy.Reverse();
                var sb = new StringBuilder();
                foreach (var s in hierarchy)
                {
                    sb.Append(s);
                    sb.Append("->");
                }

                sb.Append(ID);

                return sb.ToString();
            }
        }

        /// <summary>
        /// Only the ID list below is serialized. This object list is excluded from serialization
        /// and has to be rebuilt from the IDs.
        /// </summary>
        [JsonIgnore][IgnoreDataMember]
        public List<SegmentStandard>
            PreExpectedSegmentsAfter { get; set; } // List of all segment that should come after

        public List<string>
            PreExpectedSegmentsIdsAfter { get; set; } // List of all segment that should come after

        #endregion Derived Properties
        /// <summary>
        /// Returns null instead of throwing when the index is out of range.
        /// </summary>
        public ElementStandard this[int index] => index >= 0 && index < Elements.Count ? Elements[index] : null;
        #region GetEnumerator
        //Code that will be implementing the element 'enumerator' under a segment object
        public IEnumerator<ElementStandard> GetEnumerator() => Elements.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        #endregion GetEnumerator

        #region IUniqueEntity

        /// <summary>
        /// Results are collected in this order: elements, each element's own sub-entities,
        /// composite components and composite rules, segment rules, semantic rules, and this
        /// segment last.
        /// </summary>
        public IEnumerable<IUniqueEntity> GetAllUniqueSubEntities()
        {
            var ret = new List<IUniqueEntity>();
            ret.AddRange(Elements);
            foreach (var element in Elements)
            {
                var children = element.GetAllUniqueSubEntities();
                if (children != null && children.Any())
                    ret.AddRange(children);
            }

            foreach (var compositeElement in Elements.OfType<CompositeElement>())
            {
                ret.AddRange(compositeElement.Elements);
                if (compositeElement.Rules != null && compositeElement.Rules.Any())
                    ret.AddRange(compositeElement.Rules);
            }

            if (Rules != null && Rules.Any())
                ret.AddRange(Rules);

            if (SemanticRules != null && SemanticRules.Any())
                ret.AddRange(SemanticRules);

            ret.Add(this);

            return ret;
        }

        /// <summary>
        /// Depth-first search that returns the first match, checked in this order: the segment
        /// itself, its elements, its syntax rules, then its semantic rules. Returns null when
        /// nothing matches.
        /// </summary>
        public IUniqueEntity Find(string uniqueId)
        {
            if (UniqueId == uniqueId) return this;
            if (Elements != null)
                foreach (var element in Elements)
                    if (element is CompositeElement composite)
                    {
                        // The cast routes composites to CompositeElement's own Find so that its
                        // components are searched too.
                        var ret = composite.Find(uniqueId);
                        if (ret != null) return ret;
                    }
                    else
                    {
                        var ret = element.Find(uniqueId);
                        if (ret != null) return ret;
                    }

            if (Rules != null)
                foreach (var rule in Rules)
                    if (rule.UniqueId == uniqueId)
                        return rule;

            if (SemanticRules != null)
                foreach (var rule in SemanticRules)
                    if (rule.UniqueId == uniqueId)
                        return rule;

            return null;
        }

        /// <summary>
        /// Searches the same places as Find but collects every match instead of stopping at the
        /// first. It returns an empty list, not null, when nothing matches.
        /// </summary>
        public IEnumerable<IUniqueEntity> FindAll(string uniqueId)
        {
            var ret = new List<IUniqueEntity>();
            if (UniqueId == uniqueId) ret.Add(this);
            if (Elements != null)
                foreach (var element in Elements)
                    if (element is CompositeElement composite)
                        ret.AddRange(composite.FindAll(uniqueId));
                    else
                        ret.AddRange(element.FindAll(uniqueId));

            if (Rules != null)
                foreach (var rule in Rules)
                    if (rule.UniqueId == uniqueId) ret.Add(rule);
            if (SemanticRules != null)
                foreach (var rule in SemanticRules)
                    if (rule.UniqueId == uniqueId) ret.Add(rule);

            return ret;
        }

        #endregion IUniqueEntity

        #region IEquatable implementation

        /// <summary>
        /// All equality checks compare UniqueId only. Because each instance gets a new GUID by
        /// default, two segments are equal only if one ID was copied to the other; two null
        /// references are equal under ==.
        /// </summary>
        public bool Equals(SegmentStandard other) => UniqueId == other?.UniqueId;
        public bool Equals(IEdiPart other) => UniqueId == other?.UniqueId;
        public override bool Equals(object obj) => obj is SegmentStandard other && other.UniqueId == UniqueId;
        public static bool operator ==(SegmentStandard lhs, SegmentStandard rhs) => lhs?.UniqueId == rhs?.UniqueId;
        public static bool operator !=(SegmentStandard lhs, SegmentStandard rhs) => !(lhs == rhs);

        #endregion IEquatable implementation

        #region Life Cycle

        /// <summary>
        /// Returns the nearest parent first, then each ancestor up to the root. A top-level segment
        /// gives an empty list.
        /// </summary>
        public List<LoopStandard> GetLoopParentsHierarchy()
        {
            if (ParentLoop == null) return new List<LoopStandard>();

            var ret = new List<LoopStandard> { ParentLoop };
            ret.AddRange(ParentLoop.GetLoopParentsHierarchy());

            return ret;
        }

        /// <summary>
        /// Flattens only one level: top-level elements first, followed by the components of each
        /// composite.
        /// </summary>
        public IEnumerable<ElementStandard> GetAllElements()
        {
            var allElements = new List<ElementStandard> {};
            allElements.AddRange(Elements);

            foreach (var compositeElement in Elements.OfType<CompositeElement>())
                allElements.AddRange(compositeElement.Elements);


            return allElements;
        }

        #region ToString

        public string ToString(string format, IFormatProvider formatProvider = null)
        {
            switch (format)
            {
                // With IndentationIndex 2, parent "2000A", Position 5, ID "HL", Mandatory and
                // MaxRepetition "1", this produces "{2} [2000A:5] HL (M)".
                case "full":
                    var sb = new StringBuilder();
                    if (ParentLoop != null)
                        sb.Append(
                            $"{{{IndentationIndex}}} [{ParentLoop?.ID ?? ""}:{Position}] {ID}");
                    else
                        sb.Append($"{{{IndentationIndex}}} [Root:{Position}] {ID}");

                    if (Requirement == RequirementEnum.Mandatory) sb.Append(" (M)");
                    if (MaxRepetition != "1") sb.Append($" => Max: {MaxRepetition}");
                    return sb.ToString();
                case "loop":
                    return
                        $"{ParentLoop?.ID ?? "Root"}:{ID}";
                case "loop-long":
                    return
                        $"{ParentLoop?.ID ?? "Root"}:{ID} <{Name}>";

                case "long":
                    // When ParentLoop is null, the interpolation yields an empty string in place
                    // of the parent text.
                    return $"{ParentLoop:long} -> [{ID}] <{Name}>";
                case "long-fullID":
                    return $"{IDPath} <{Name}>";
                case "init":
                    return $"[{ParentLoop?.ID ?? "Root"}] {ID} {Name}";
            }

            // Unknown formats fall back to ToString(). That method asks for "init", which is
            // handled above, so the two calls cannot loop.
            return ToString();
        }

        #endregion ToString

        #endregion Life Cycle

        /// <summary>
        /// Defaults to Optional. Required is true only when this is set to Mandatory.
        /// </summary>
        public RequirementEnum Requirement { get; set; } = RequirementEnum.Optional;
        public bool NotUsed { get; set; } = false;
        /// <inheritdoc />
        public string UniqueId { get; set; } = Guid.NewGuid().ToString();
        /// <inheritdoc />
        public List<SemanticRule> SemanticRules { get; set; } = new List<SemanticRule>();
    }
}
