using System.Linq;

namespace DaldeLio.CommonSegments
{
    /// <summary>
    /// Describes the common complex element directly from the EDI Standard.  
    /// Parsed like other segments but uses named elements instead.
    /// </summary>
    public class GE_Segment : Segment, IStringifyableEDIComponent
    {

        /// <summary>
        /// GE02, the group control number, is held at element index 2.
        /// </summary>
        public string GroupControlNumber
        {
            //02
            get { return this.GetElementValue(2); }
            set { this.SetElementValue(2, value); }
        }
        /// <summary>
        /// GE01 holds the transaction set count as text; it is not parsed here.
        /// </summary>
        public string NumberOfTransactionSetsIncluded
        {
            //01
            get { return this.GetElementValue(1); }
            set { this.SetElementValue(1, value); }

        }


        /// <summary>
        /// Explicit constructor.  
        /// </summary>
        public GE_Segment(string[] elements, int lineNumber, int SegmentOffset, Interchange interchange, FunctionalGroup functionalGroup, TransactionSet transactionSet, SegmentStandard segmentStandard) : base(elements, lineNumber, SegmentOffset, interchange, functionalGroup, transactionSet, segmentStandard)
        {
        }

        /// <summary>
        /// The element array is copied, but the interchange, group, set and standard are shared
        /// references.
        /// </summary>
        public override Segment Clone()
        {
            return new GE_Segment(this.Elements.ToArray(), this.LineNumber, this.SegmentOffset, this.Interchange, this.FunctionalGroup, this.TransactionSet, this.SegmentStandard);
        }

    }
}
