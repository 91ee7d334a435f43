using System.Collections.Generic;
using IxreNix.DaldeLio.EDI_Components;

namespace DaldeLio
{
    /// <summary>
    /// Base of the per-guide validators. Each subclass loads its standard once into static fields
    /// and hands it to the instance state below in its constructor.
    /// </summary>
    public abstract partial class Validator
    {
        /// <summary>
        /// All findings of the last validation.
        /// </summary>
        public ErrorCollection Errors { get; protected set; }

        public Interchange Interchange { get; protected set; }

        /// <summary>
        /// Error codes removed from Errors after all checks have run; null removes none.
        /// </summary>
        public IEnumerable<string> IgnoredErrorCodes { get; protected set; }

        /// <summary>
        /// Repetition, element, component and segment separators of the interchange.
        /// </summary>
        public char RS { get; protected set; }
        public char ES { get; protected set; }
        public char CS { get; protected set; }
        public char SS { get; protected set; }

        /// <summary>
        /// Position of the last matched standard segment while scanning a transaction set.
        /// </summary>
        protected int LastSegmentIndex { get; set; }

        /// <summary>
        /// The last LX01 seen, to check that LX numbers run in sequence.
        /// </summary>
        protected int LastLx { get; set; }

        /// <summary>
        /// Occurrences counted per segment standard, to check MaxRepetition.
        /// </summary>
        protected Dictionary<string, int> ProcessedCounts { get; set; }

        protected TransactionSetStandard ValidatorTs { get; set; }

        /// <summary>
        /// The ISA, GS, GE and IEA standards of the guide.
        /// </summary>
        protected Dictionary<CommonSegmentEnum, SegmentStandard> ValidatorCommonSegmentStandards { get; set; }

        protected LoopTreeRoot ValidatorStandardLoopTreeRoot { get; set; }

        /// <summary>
        /// Loop tree of the validated file, built by ValidateInterchange.
        /// </summary>
        public LoopTreeRoot FileLoopTreeRoot { get; protected set; }

        /// <summary>
        /// Builds the loop tree of a standard: the transaction set at the root, its loops below it.
        /// A tree already built for the same standard instance is returned as it is.
        /// </summary>
        public static LoopTreeRoot GenerateLoopTreeRoot(TransactionSetStandard ts, LoopTreeRoot existing)
        {
            if (existing != null && ReferenceEquals(existing.Root?.Data, ts))
                return existing;

            var root = new LoopTreeRoot(ts);
            root.AddChildrenRecursively(root.Root, ts.AllTopLevelLoops);
            return root;
        }
    }
}
