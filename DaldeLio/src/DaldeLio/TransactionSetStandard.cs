using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using Newtonsoft.Json;

namespace DaldeLio
{
    /// <summary>
    /// Root of a loaded standard (one APF): the transaction set's segments and loops in document
    /// order, with lazily built flat lists of them. It is the Data of the root node of both loop
    /// trees.
    /// </summary>
    [JsonObject]
    public class TransactionSetStandard : IEdiContainer
    {
        /// <summary>
        /// Transaction set ID such as "837"; it prefixes the error codes of this standard.
        /// </summary>
        public string ID { get; set; }
        public string Name { get; set; }
        public string Version { get; set; }
        public string UniqueId { get; set; } = System.Guid.NewGuid().ToString();
        public string VariableName { get; set; }
        public List<IEdiPart> Children { get; set; } = new List<IEdiPart>();
        public List<SemanticRule> SemanticRules { get; set; } = new List<SemanticRule>();

        public bool Root => true;
        public bool Required => true;

        #region cache

        [JsonIgnore]
        [IgnoreDataMember]
        List<SegmentStandard> _allSegments;

        [JsonIgnore]
        [IgnoreDataMember]
        public List<SegmentStandard> AllSegments => _allSegments ?? (_allSegments = GetAllSegments(true));

        [JsonIgnore]
        [IgnoreDataMember]
        List<LoopStandard> _allLoops;

        [JsonIgnore]
        [IgnoreDataMember]
        public List<LoopStandard> AllLoops => _allLoops ?? (_allLoops = GetAllLoops(true));

        [JsonIgnore]
        [IgnoreDataMember]
        public List<SegmentStandard> AllTopLevelSegments => Children.OfType<SegmentStandard>().ToList();

        [JsonIgnore]
        [IgnoreDataMember]
        public List<LoopStandard> AllTopLevelLoops => Children.OfType<LoopStandard>().ToList();

        [JsonIgnore]
        [IgnoreDataMember]
        List<string> _allSegmentsNames;

        /// <summary>
        /// Set when a segment's ID, Name or parent changes; the next read of AllSegmentsNames
        /// rebuilds the list.
        /// </summary>
        [JsonIgnore]
        [IgnoreDataMember]
        public bool BustSegmentsNameCache { get; set; } = true;

        /// <summary>
        /// The "init" text of every segment. It must not use SegmentStandard.ToString(), which
        /// reads this list.
        /// </summary>
        [JsonIgnore]
        [IgnoreDataMember]
        public List<string> AllSegmentsNames
        {
            get
            {
                if (BustSegmentsNameCache || _allSegmentsNames == null)
                {
                    _allSegmentsNames = AllSegments.Select(s => s.ToString("init")).ToList();
                    BustSegmentsNameCache = false;
                }

                return _allSegmentsNames;
            }
        }

        #endregion

        public List<SegmentStandard> GetAllSegments(bool recalculate = false)
        {
            if (!recalculate && _allSegments != null)
                return _allSegments;

            return Children.Where(c => c != null).SelectMany(c => c.GetSegments()).ToList();
        }

        /// <summary>
        /// Every loop at every depth, each before its nested loops.
        /// </summary>
        public List<LoopStandard> GetAllLoops(bool recalculate = false)
        {
            if (!recalculate && _allLoops != null)
                return _allLoops;

            var loops = new List<LoopStandard>();
            foreach (var loop in Children.OfType<LoopStandard>())
            {
                loops.Add(loop);
                loops.AddRange(loop.GetLoops());
            }

            return loops;
        }

        public IEnumerator<IEdiPart> GetEnumerator() => Children.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        public string GenerateVariableName() => "ROOT";

        public IEnumerable<IUniqueEntity> GetAllUniqueSubEntities()
        {
            var allEntities = new List<IUniqueEntity> { this };
            if (SemanticRules?.Any() ?? false)
                allEntities.AddRange(SemanticRules);
            allEntities.AddRange(Children.SelectMany(child => child.GetAllUniqueSubEntities()).Distinct());
            return allEntities;
        }

        /// <summary>
        /// Searches the whole standard; the first match wins.
        /// </summary>
        public IUniqueEntity Find(string uniqueId)
        {
            if (UniqueId == uniqueId)
                return this;

            foreach (var child in Children)
            {
                var found = child.Find(uniqueId);
                if (found != null)
                    return found;
            }

            return SemanticRules?.FirstOrDefault(r => r.UniqueId == uniqueId);
        }

        public IEnumerable<IUniqueEntity> FindAll(string uniqueId)
        {
            var found = new List<IUniqueEntity>();
            if (UniqueId == uniqueId)
                found.Add(this);
            foreach (var child in Children)
                found.AddRange(child.FindAll(uniqueId));
            if (SemanticRules != null)
                found.AddRange(SemanticRules.Where(r => r.UniqueId == uniqueId));
            return found;
        }

        public override string ToString() => Name == null ? ID : $"{ID} <{Name}>";
    }
}
