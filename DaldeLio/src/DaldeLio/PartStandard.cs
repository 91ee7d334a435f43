/*
 * Supplies the shared identity and placement of a standard part: its ID, parent loop, indentation
 * and maximum repetition. Changing ID or ParentLoop raises the transaction set's
 * BustSegmentsNameCache flag when a transaction set is attached. The parent is carried through
 * serialization as a unique id string, which SetParent later turns back into a loop reference.
 */
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using Newtonsoft.Json;

namespace DaldeLio
{
    public abstract class PartStandard : IIdentifiable
    {
		[JsonIgnore]
		[IgnoreDataMember]
		string _id;

		[JsonIgnore]
        [IgnoreDataMember]
        LoopStandard _parentLoop;
        /// <summary>
        /// Holds a parent id from JSON until ParentLoop is assigned.
        /// </summary>
        string _ParentUniqueId;

        public string ID
        {
            get => _id;
            set
            {
                // Assigning an unchanged value returns early, so the cache flag is not raised.
                if (_id == value) return;

                _id = value;

                if (this?.TransactionSet != null)
                    this.TransactionSet.BustSegmentsNameCache = true;
            }
        }

        [JsonIgnore]
		[IgnoreDataMember]
		public LoopStandard ParentLoop
		{
			get
			{
				return _parentLoop;
			}
			set

			{
				if (_parentLoop == value) return;
				_parentLoop = value;
				// Setting ParentLoop to null also clears the stored id, so ParentUniqueId then
				// reads as an empty string.
				_ParentUniqueId = null;

                if(this?.TransactionSet != null)
                    this.TransactionSet.BustSegmentsNameCache = true;
			}
		}

		public int IndentationIndex { get; set; }

        public string ParentUniqueId
        {
            // Prefers the explicitly stored id, so a value loaded from JSON survives until
            // ParentLoop is set (as SetParent does), which clears it. Otherwise it falls back to
            // the live parent's id, or an empty string.
            get { return string.IsNullOrEmpty(_ParentUniqueId) ? ParentLoop?.UniqueId ?? string.Empty : _ParentUniqueId; }
            set { _ParentUniqueId = value; }
        }

        [JsonIgnore]
        [IgnoreDataMember]
        public TransactionSetStandard TransactionSet { get; set; }

        /// <summary>
        /// Requires TransactionSet to be assigned. First throws InvalidOperationException when no
        /// loop has the stored id. If the found loop is already the parent, the setter returns
        /// early and the stored id stays.
        /// </summary>
        public void SetParent()
        {
            if (string.IsNullOrEmpty(_ParentUniqueId))
                return;

            ParentLoop = this.TransactionSet.GetAllLoops().First(l => l.UniqueId == _ParentUniqueId);
        }

        public List<LoopStandard> GetAncestors()
        {
            var retVal = new List<LoopStandard>();

            // Ordered from the nearest parent upward.
            for(var l = ParentLoop; l != null; l = l.ParentLoop)
            {
                retVal.Add(l);
            }

            return retVal;
        }

        /// <summary>
        /// Kept as text; GetEdiSegmentsUntilRequiredBefore compares it with the string "1".
        /// </summary>
        public string MaxRepetition { get; set; } = "1";
    }
}
