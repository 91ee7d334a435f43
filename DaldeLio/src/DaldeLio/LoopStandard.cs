/*
 * Models one loop of an EDI transaction-set standard as a tree node whose Children hold segments
 * and nested loops. Lazily built caches flatten that tree into segment and loop lists in document
 * order, and most lookups run over those lists. Identity is the generated UniqueId: equality, the
 * == operator, Find and FindAll all compare it. The caches are rebuilt after deserialization and
 * cleared up the parent chain when MoveChildUp or MoveChildDown reorders children.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using Newtonsoft.Json;

namespace DaldeLio
{
	[JsonObject]
	public class LoopStandard : PartStandard, IEdiContainer,IUniqueEntity, IIdentifiable, IHaveRequirement, IEdiPart, System.IEquatable<IEdiPart>, IEnumerable<IEdiPart>, IEnumerable, System.IEquatable<LoopStandard>, ISituationalEntity, IOrdered, ISemanticSubject, System.IFormattable
	{
		
		public List<IEdiPart> Children { get; set; }
		public bool NotUsed { get; set; } = false;


        /// <summary>
        /// Taken from the first child only, so a loop is mandatory exactly when its leading part
        /// is; a null or empty Children gives false.
        /// </summary>
        public bool Required => Children?.FirstOrDefault()?.Required ?? false;

        public string Name { get; set; }

        public int Ordinal { get; set; }

        public string OrdinalPath { get; set; }

        public bool Root
        {
            get { return false; }
        }
        /// <summary>
        /// Returns the 1-based position among sibling loops; a loop missing from that list gets
        /// IndexOf's -1, so the result is 0. For example, the third loop under the same parent
        /// returns 3.
        /// </summary>
        public int CalculateOrdinal()
        {
            // top level loop
            if(this.ParentLoop == null || this.ParentLoop.ID.ToLower() == "root")
            {
                // Loops hanging directly under the transaction set, or under a loop whose ID is
                // "root" in any casing, are numbered against the transaction set's own list.
                return this.TransactionSet.AllTopLevelLoops.IndexOf(this) + 1;
            }

            // child loop
            return this.ParentLoop.AllTopLevelLoops.IndexOf(this) + 1;
        }

        public string CalculateOrdinalPath()
        {
            // Built from the stored Ordinal of each loop, not from CalculateOrdinal, so Ordinal
            // must already be set up the chain. A top-level loop with Ordinal 2 and a child with
            // Ordinal 1 give "ROOT\2\1".
            return $"{this.ParentLoop?.CalculateOrdinalPath() ?? "ROOT"}\\{this.Ordinal}";
        }

        public string VariableName { get; set; }

        public string GenerateVariableName()
        {
            // Chains IDs from the top down. A loop "B" under a top-level loop "A" gives
            // "ROOT\A\B".
            return $"{this.ParentLoop?.GenerateVariableName() ?? "ROOT"}\\{this.ID}";
        }
        #region cache

        /// <summary>
        /// The backing fields below are excluded from serialization. They are filled on first read,
        /// or by OnDeserialization, and are invalidated only by MoveChildUp and MoveChildDown, so
        /// other changes to Children leave them stale.
        /// </summary>
        [JsonIgnore]
        [IgnoreDataMember]
        List<SegmentStandard> _allSegments { get; set; }

        /// <summary>
        /// Passes recalculate true so the first read builds the flattened list without consulting
        /// this same property again.
        /// </summary>
        [JsonIgnore]
        [IgnoreDataMember]
        public List<SegmentStandard> AllSegments => _allSegments ?? (_allSegments = this.GetAllSegments(true));

        [JsonIgnore]
        [IgnoreDataMember]
        List<LoopStandard> _allLoops { get; set; }

        [JsonIgnore]
        [IgnoreDataMember]
        public List<LoopStandard> AllLoops => _allLoops ?? (_allLoops = this.GetAllLoops(true));

        [JsonIgnore]
        [IgnoreDataMember]
        List<SegmentStandard> _allTopLevelSegments { get; set; }

        [JsonIgnore]
        [IgnoreDataMember]
        public List<SegmentStandard> AllTopLevelSegments => _allTopLevelSegments ?? (_allTopLevelSegments = this.Children.OfType<SegmentStandard>().ToList());

        [JsonIgnore]
        [IgnoreDataMember]
        List<LoopStandard> _allTopLevelLoops { get; set; }

        [JsonIgnore]
        [IgnoreDataMember]
        public List<LoopStandard> AllTopLevelLoops => _allTopLevelLoops ?? (_allTopLevelLoops = this.Children.OfType<LoopStandard>().ToList());
        #endregion

        #region JsonIgnore
        /// <summary>
        /// Follows the first segment of the flattened list, which may sit inside a nested loop; a
        /// loop with no segments counts as Optional.
        /// </summary>
        [JsonIgnore]
		[IgnoreDataMember]
		public RequirementEnum Requirement => AllSegments.FirstOrDefault()?.Requirement ?? RequirementEnum.Optional;

        /// <summary>
        /// Indexes the flattened segment list, so nested loops' segments are counted too; an
        /// out-of-range index throws from List.
        /// </summary>
        public SegmentStandard this[int index] => AllSegments[index];

		#region Recalculate Cache

		/// <summary>
		/// Json.NET calls this after the object is populated, so the caches match the deserialized
		/// Children.
		/// </summary>
		[OnDeserialized]
		internal void OnDeserialization(StreamingContext context)
		{
            _allSegments = GetAllSegments(true);
            _allLoops = GetAllLoops(true);
            _allTopLevelSegments = this.Children.OfType<SegmentStandard>().ToList();
            _allTopLevelLoops = this.Children.OfType<LoopStandard>().ToList();  
        }
        #endregion
        #endregion

        #region Reading Loop parts

        /// <summary>
        /// With recalculate false, the cache is returned unless it is empty. Otherwise direct
        /// segments are kept as they are and every other part adds what its GetSegments returns, in
        /// child order; null children are skipped.
        /// </summary>
        public List<SegmentStandard> GetAllSegments(bool recalculate = false)
		{
			if (recalculate || this.AllSegments == null || !this.AllSegments.Any()) // cache
			{
				var retVal = new List<SegmentStandard>();

				foreach (var child in Children)
				{
					if (child == null)
						continue;

					if (child is SegmentStandard childSegment)
					{
						retVal.Add(childSegment);
					}
					else
					{
						retVal.AddRange(child.GetSegments());
					}
				}

				return retVal;
			}

			return this.AllSegments;
		}

		/// <summary>
		/// Builds a pre-order list: each child loop is followed by what its GetLoops returns,
		/// before the next sibling.
		/// </summary>
		public List<LoopStandard> GetAllLoops(bool recalculate = false)
		{
			if (recalculate || this.AllLoops == null || !this.AllLoops.Any()) // cache
			{
				var retVal = new List<LoopStandard>();

                foreach (var child in Children.OfType<LoopStandard>())
				{
					retVal.Add(child);
					retVal.AddRange(child.GetLoops());
				}

				return retVal;
			}

			return this.AllLoops;
		}
		#endregion


        public override string ToString()
        {
            // The root loop prints fixed numbers instead of its own indentation, ID and
            // repetition.
            if(ID.ToLower() == "root")
            {
                return $"{{{0}}} LOOP: {1} [{2}] {(Required ? "(M)" : "(O)")}";
            } else
            {
                // Doubled braces print literal braces. With IndentationIndex 2, ID "N1",
                // MaxRepetition "1" and Required true, the result is "{2} LOOP: N1 [1] (M)".
                return Name == null
                    ? $"{{{this.IndentationIndex}}} LOOP: {ID} [{MaxRepetition}] {(Required ? "(M)" : "(O)")}"
                    : $"{{{this.IndentationIndex}}} LOOP: {ID} [{MaxRepetition}] {(Required ? "(M)" : "(O)")} <{Name}>";
            }
        }

		public string ToString(string format, System.IFormatProvider formatProvider = null)
		{
			// A null or unknown format goes to default. For "long", a top-level loop N1 named
			// Party gives "[ROOT] -> [N1 <Party>]".
			switch(format)
			{
				case "long":
					return "[" + (ParentLoop?.ID ?? "ROOT") + "] -> [" + ID + " <" + Name + ">]";
				case "short-name&id":
					return "[" + ID + "]:" + Name;
				case "short-name":
					return Name ?? "";
				case "short-id":
					return ID ?? "";
				default:
					return ToString();
			}
		}

        /// <summary>
        /// Enumerates direct children only, unlike the flattened caches.
        /// </summary>
        public IEnumerator<IEdiPart> GetEnumerator() => Children.GetEnumerator();

		IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        /// <summary>
        /// Each new instance gets a fresh GUID, which equality and the searches rely on.
        /// </summary>
        public string UniqueId { get; set; } = System.Guid.NewGuid().ToString();

        public List<SemanticRule> SemanticRules { get; set; } = new List<SemanticRule>();

        /// <summary>
        /// Lists this loop first, then its semantic rules, then the children's entities. Distinct
        /// removes duplicates only among the children's results.
        /// </summary>
        public IEnumerable<IUniqueEntity> GetAllUniqueSubEntities()
        {
            var allEntities = new List<IUniqueEntity>() { this };
            if (this.SemanticRules?.Any() ?? false)
                allEntities.AddRange(SemanticRules);
            if (this.Children.Any())
                allEntities.AddRange(
                    Children.SelectMany(child => child.GetAllUniqueSubEntities())
                            .Distinct()
                            .ToList()
                    );

            return allEntities;
        }

        /// <summary>
        /// Searches depth-first and returns the first match. Each child's subtree is searched
        /// before the next child, and this loop's own rules are checked last, so a match inside a
        /// child wins over one of this loop's rules.
        /// </summary>
        public IUniqueEntity Find(string uniqueId)
        {
            if (this.UniqueId == uniqueId)
                return this;

            if (Children != null)
            {
                foreach (var child in Children)
                {
                    if (child.UniqueId == uniqueId)
                        return child;

                    if (child is IEdiContainer container)
                    {
                        var returnValue = container.Find(uniqueId);
                        if (returnValue != null)
                            return returnValue;
                    }
                    else
                    {
                        var returnValue = (child as IUniqueEntity)?.Find(uniqueId);
                        if (returnValue != null)
                            return returnValue;
                    }
                }
            }
            if (SemanticRules != null)
            {
                foreach (var rule in SemanticRules)
                {
                    if (rule.UniqueId == uniqueId)
                        return rule;
                }
            }
            return null;

        }

        /// <summary>
        /// A match on this loop returns at once with only this loop, and nothing below it is
        /// searched.
        /// </summary>
        public IEnumerable<IUniqueEntity> FindAll(string uniqueId)
        {
            var returnValues = new List<IUniqueEntity>() ;
            if (this.UniqueId == uniqueId)
                return new List<IUniqueEntity>() { this };

            if (Children != null)
            {
                foreach (var child in Children)
                {
                    if (child.UniqueId == uniqueId)
                        returnValues.Add(child);

                    if (child is IEdiContainer container)
                    {
                        var childValues = container.FindAll(uniqueId);
                        returnValues.AddRange(childValues);
                        
                    }
                    else
                    {
                        var childValues = (child as IUniqueEntity)?.FindAll(uniqueId);
                        if (childValues != null)
                            returnValues.AddRange(childValues);
                    }
                }
            }
            if (SemanticRules != null)
            {
                foreach (var rule in SemanticRules)
                {
                    if (rule.UniqueId == uniqueId)
                        returnValues.Add(rule);
                }
            }
            return returnValues;
        }

        /// <summary>
        /// Ordered from the nearest parent up to the top-level loop.
        /// </summary>
        public List<LoopStandard> GetLoopParentsHierarchy()
        {
            if (this.ParentLoop == null) return new List<LoopStandard>();

            var parentLoops = new List<LoopStandard>();

            for (var l = this.ParentLoop; l != null; l = l.ParentLoop)
            {
                parentLoops.Add(l);
            }

            return parentLoops;
        }

        /// <summary>
        /// Rebuilds the same pre-order list as GetAllLoops without touching the cache. The
        /// overloaded != compares UniqueId, and a loop that is not found leaves an empty result.
        /// </summary>
        public List<LoopStandard> GetAllLoopsAfter(LoopStandard l)
        {
            var loops = new List<LoopStandard>();

            foreach (var child in Children.OfType<LoopStandard>())
            {
                loops.Add(child);
                loops.AddRange(child.GetLoops());
            }

            return loops.SkipWhile(x => x != l).Skip(1).ToList();
        }

        /// <summary>
        /// Walks the flattened segments after s and stops after including the first Mandatory one.
        /// For [s, a Optional, b Mandatory, c] it returns [a, b]. If s is absent or last, the
        /// result is empty.
        /// </summary>
        public List<SegmentStandard> GetAllSegmentsAfter(SegmentStandard s)
        {
            var segments = new List<SegmentStandard>();

            var returnAll = false;
            foreach (var p in this.AllSegments)
            {
                if (returnAll)
                {
                    segments.Add(p);

                    // cannot go next from here
                    if (p.Requirement == RequirementEnum.Mandatory)
                    {
                        break;
                    }
                }

                if (p == s)
                    returnAll = true;
            }

            return segments;
        }


        /// <summary>
        /// Returns every segment that precedes s, with no stop at mandatory ones; if s is absent,
        /// all segments are returned.
        /// </summary>
        public List<SegmentStandard> GetAllSegmentsBefore(SegmentStandard s)
        {
            var segments = new List<SegmentStandard>();

            foreach (var p in this.AllSegments)
            {
                if (p == s)
                {
                    break;
                }

                segments.Add(p);
            }

            return segments;
        }
        /// <summary>
        /// Flattens nested loops away: only non-loop parts come back, in document order, and the
        /// loops themselves are not included.
        /// </summary>
        public List<IEdiPart> GetAllPartsRecursively()
        {
            var parts = new List<IEdiPart>();
            foreach (var part in this.Children)
            {
                if (part is LoopStandard loop)
                    parts.AddRange(loop.GetAllPartsRecursively());
                else
                    parts.Add(part);
            }
            return parts;
        }

        /// <summary>
        /// Two distinct instances with the same UniqueId compare equal.
        /// </summary>
        public bool Equals(LoopStandard other) => this.UniqueId == other?.UniqueId;

        public bool Equals(IEdiPart other) => this.UniqueId == other?.UniqueId;

        public override bool Equals(object obj)
        {
            return obj is LoopStandard other && this.UniqueId == other?.UniqueId;
        }

        /// <summary>
        /// Two null references compare equal here.
        /// </summary>
        public static bool operator ==(LoopStandard lhs, LoopStandard rhs) => lhs?.UniqueId == rhs?.UniqueId;
        public static bool operator !=(LoopStandard lhs, LoopStandard rhs) => !(lhs == rhs);
        
        /// <summary>
        /// Collects segments after s until one is Required and its loop is either Required or the
        /// same loop as s. That segment is included and the flag is true; if none qualifies, every
        /// collected segment comes back with false.
        /// </summary>
        public (bool Required, List<SegmentStandard> EdiParts) GetEdiSegmentsUntilRequiredAfter(SegmentStandard s)
        {
            var segments = new List<SegmentStandard>();
            var ediParts = this.GetEdiPartsAfter(s);
            foreach (var segment in ediParts.GetSegmentsFromParts())
            {
                segments.Add(segment);

                // can end here
                if (segment.Required && (segment.ParentLoop.Required || segment.ParentLoop == s.ParentLoop))
                {
                    return (true, segments);
                }
            }

            return (false, segments);
        }

        /// <summary>
        /// Mirrors the After variant with an extra condition. In s's own loop, a required segment
        /// ends the walk only if its MaxRepetition is not "1".
        /// </summary>
        public (bool Required, List<SegmentStandard> EdiParts) GetEdiSegmentsUntilRequiredBefore(SegmentStandard s)
        {
            var segments = new List<SegmentStandard>();
            var ediParts = this.GetEdiPartsBefore(s);
            foreach (var segment in ediParts.GetSegmentsFromParts())
            {
                segments.Add(segment);

                if (segment.Required && (segment.ParentLoop.Required || segment.ParentLoop == s.ParentLoop))
                {
                    // we need to check if we found a segment with a requirement M and not for example PO2"M"((11)S18)
                    if (segment.ParentLoop != s.ParentLoop || segment.MaxRepetition != "1")
                        return (true, segments);
                }
            }

            return (false, segments);
        }

        /// <summary>
        /// Swaps the part with its previous sibling. The first element, or a part not in the list,
        /// is left unchanged. The caches of this loop and the loops above it are cleared.
        /// </summary>
        public void MoveChildUp(IEdiPart part)
        {
            if (Children == null || part == null) return;
            var index = Children.IndexOf(part);
            if (index > 0)
            {
                var temp = Children[index - 1];
                Children[index - 1] = Children[index];
                Children[index] = temp;
                ClearCaches();
            }
        }

        /// <summary>
        /// An absent part gives index -1, and the last child has no next sibling, so both are left
        /// unchanged.
        /// </summary>
        public void MoveChildDown(IEdiPart part)
        {
            if(Children == null || part == null) return;
            var index = Children.IndexOf(part);
            if (index >= 0 && index < Children.Count - 1)
            {
                var temp = Children[index + 1];
                Children[index + 1] = Children[index];
                Children[index] = temp;
                ClearCaches();
            }
        }

        // The order of this loop's parts is also cached, flattened, by every loop above it.
        void ClearCaches()
        {
            for (var loop = this; loop != null; loop = loop.ParentLoop)
            {
                // Nulling the backing fields makes the lazy properties rebuild on their next read.
                loop._allSegments = loop._allTopLevelSegments = null;
                loop._allLoops = loop._allTopLevelLoops = null;
            }
        }

    }
}
