/*
 * Describes a table of an EDI standard as an ordered list of parts, each a segment or a loop that
 * holds further parts. Flattened views of all segments, all loops and the top-level ones are built
 * lazily and cached, and they are rebuilt after JSON deserialization. Find and FindAll search the
 * part tree recursively by UniqueId: Find stops at the first match, while FindAll keeps every
 * match.
 */
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using Newtonsoft.Json;

namespace DaldeLio
{
    [JsonObject]
    public class TableStandard: IEdiContainer
    {
        public string Name { get; set; }
        public List<IEdiPart> Parts { get; set; }

        public string Ordinal { get; set; }
        public string VariableName { get; set; }

        public string ID { get; set; }
        public bool Root { get => false; }

        public bool Required { get; }

        #region Lists

        /// <summary>
        /// Cache fields are filled on first read and are not refreshed when Parts is later changed;
        /// only OnDeserialization rebuilds them.
        /// </summary>
        [JsonIgnore]
        [IgnoreDataMember]
        private List<SegmentStandard> _allSegments { get; set; }
        [JsonIgnore]
        [IgnoreDataMember]
        public List<SegmentStandard> AllSegments => _allSegments ?? (_allSegments = GetAllSegments(true));
        [JsonIgnore]
        [IgnoreDataMember]
        private List<LoopStandard> _allLoops { get; set; }
        [JsonIgnore]
        [IgnoreDataMember]
        public List<LoopStandard> AllLoops => _allLoops ?? (_allLoops = GetAllLoops(true));
        [JsonIgnore]
        [IgnoreDataMember]
        private List<SegmentStandard> _allTopLevelSegments { get; set; }
        [JsonIgnore]
        [IgnoreDataMember]
        public List<SegmentStandard> AllTopLevelSegments 
        { 
            get {
                // Top-level means the segment's ParentUniqueId equals this table's UniqueId, so
                // segments nested inside loops are left out.
                return _allTopLevelSegments ?? (_allTopLevelSegments = AllSegments.Where(s => s.ParentUniqueId == UniqueId).ToList());
            } 
        }
        [JsonIgnore]
        [IgnoreDataMember]
        private List<LoopStandard> _allTopLevelLoops { get; set; }
        [JsonIgnore]
        [IgnoreDataMember]
        public List<LoopStandard> AllTopLevelLoops
        {
            get {
                return _allTopLevelLoops ?? (_allTopLevelLoops = AllLoops.Where(l => l.ParentUniqueId == UniqueId).ToList());
            }
        }

        /// <summary>
        /// Runs once JSON deserialization has populated Parts and UniqueId. The full lists are
        /// assigned first, so the top-level filters that follow read the freshly built lists rather
        /// than stale ones.
        /// </summary>
        [OnDeserialized]
        internal void OnDeserialization(StreamingContext context)
        {
            this._allSegments = GetAllSegments(true);
            this._allLoops = GetAllLoops(true);
            this._allTopLevelSegments = AllSegments.Where(s => s.ParentUniqueId == UniqueId).ToList();
            this._allTopLevelLoops = AllLoops.Where(l => l.ParentUniqueId == UniqueId).ToList();
        }
        #endregion

        #region Object Methods
        public List<SegmentStandard> GetAllSegments(bool recalculate = false)
        {
            // With recalculate false, reading AllSegments fills an empty cache through
            // GetAllSegments(true), so the call does not recurse endlessly. An empty cached list
            // counts as missing and is rebuilt on each such call.
            if (recalculate == true || AllSegments == null || !AllSegments.Any())
            {
                var segments = new List<SegmentStandard>();
                foreach (var part in Parts)
                {
                    // Null parts are skipped. A loop contributes its own flattened segment list,
                    // and the recalculate flag is passed down to it.
                    if (part == null) continue;
                    if (part is SegmentStandard s)
                        segments.Add(s);
                    else if (part is LoopStandard l)
                        segments.AddRange(l.GetAllSegments(recalculate));
                }
                return segments;
            }

            return AllSegments;
        }

        public List<LoopStandard> GetAllLoops(bool recalculate = false)
        {
            if (recalculate == true || AllLoops == null || !AllLoops.Any())
            {
                var loops = new List<LoopStandard>();
                // OfType also drops null parts. Each loop is added before whatever its GetLoops
                // returns, so a loop precedes its own loops in the result.
                foreach (var loop in Parts.OfType<LoopStandard>())
                {
                    loops.Add(loop);
                    loops.AddRange(loop.GetLoops());
                }
                return loops;
            }

            return AllLoops;
        }
        #endregion

        #region IEnumerator implementation
        public IEnumerator<IEdiPart> GetEnumerator() => Parts.GetEnumerator();
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
        #endregion

        /// <summary>
        /// Distinct drops an entity that is reached through more than one part.
        /// </summary>
        public IEnumerable<IUniqueEntity> GetAllUniqueSubEntities() => Parts.SelectMany(child => child.GetAllUniqueSubEntities()).Distinct().ToList();
        public string GenerateVariableName() => this.ToString();

        public IUniqueEntity Find(string uniqueId)
        {
            // Depth-first: each part is tested before its contents, so the first match in Parts
            // order wins; null is returned when nothing matches.
            foreach (var part in Parts.OfType<IUniqueEntity>())
            {
                if (part.UniqueId == uniqueId) return part;
                if (part is IEdiContainer ediContainer)
                {
                    var result = ediContainer.Find(uniqueId);
                    if (result != null) return result;
                }
            }

            return null;
        }

        public IEnumerable<IUniqueEntity> FindAll(string uniqueId)
        {
            var result = new List<IUniqueEntity>();
            // Unlike Find, every match is collected, so an id that occurs in several places
            // appears once per occurrence.
            foreach (var part in Parts.OfType<IUniqueEntity>())
            {
                if (part.UniqueId == uniqueId) result.Add(part);

                if(part is IEdiContainer ediContainer)
                    result.AddRange(ediContainer.FindAll(uniqueId));
            }

            return result;
        }

        public string UniqueId { get; set; } = System.Guid.NewGuid().ToString();
    }
}
