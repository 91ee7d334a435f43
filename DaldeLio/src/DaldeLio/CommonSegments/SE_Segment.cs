/*
 * Wraps the SE trailer that closes a transaction set. It exposes the segment count as an int and
 * the control number as a string over the base Segment's elements, and Clone copies the element
 * array into a new segment.
 */
using System.Linq;

namespace DaldeLio.CommonSegments
{
    /// <summary>
    /// Describes the common complex element directly from the EDI Standard.  
    /// Parsed like other segments but uses named elements instead.
    /// </summary>
    public class SE_Segment : Segment, IStringifyableEDIComponent
    {

        public int NumberOfIncludedSegments
        {
            //01
            get
            {
                int count;
                // Any text that int.TryParse rejects, such as "", "1x" or a value above
                // int.MaxValue, reads as 0, so a zero count cannot be told apart from a missing or
                // bad element; "12" reads as 12.
                if (int.TryParse(this.GetElementValue(1), out count))
                    return count;
                else
                    return 0;
            }

            set
            {
                SetElementValue(1, value.ToString());
            }
        }

        public string TransactionSetControlNumber
        {
            //02
            get { return this.GetElementValue(2); }
            set { this.SetElementValue(2, value); }
        }



        /// <summary>
        /// Explicit constructor.  
        /// </summary>
        public SE_Segment(string[] elements, int lineNumber, int SegmentOffset, Interchange interchange, FunctionalGroup functionalGroup, TransactionSet transactionSet, SegmentStandard segmentStandard) : base(elements, lineNumber, SegmentOffset, interchange, functionalGroup, transactionSet, segmentStandard)
        {
        }

        public override Segment Clone()
        {
            return new SE_Segment(this.Elements.ToArray(), this.LineNumber, this.SegmentOffset, this.Interchange, this.FunctionalGroup, this.TransactionSet, this.SegmentStandard);
        }

    }
}
