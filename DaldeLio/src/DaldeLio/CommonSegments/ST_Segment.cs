/*
 * Wraps the ST header that opens a transaction set, gives named string access to its first three
 * elements through the base Segment's accessors, and clones itself from a new copy of its element
 * array.
 */
using System.Linq;

namespace DaldeLio.CommonSegments
{

    /// <summary>
    /// Describes the common complex element directly from the EDI Standard.  
    /// Parsed like other segments but uses named elements instead.
    /// </summary>
    public class ST_Segment : Segment, IStringifyableEDIComponent
    {

        public string TransactionSetIdentifierCode
        {
            //01
            get { return this.GetElementValue(1); }
            set { this.SetElementValue(1, value); }
        }
        /// <summary>
        /// The X12 standard expects this control number to equal the one in the matching SE
        /// segment, which SE_Segment also reads from element 2.
        /// </summary>
        public string TransactionSetControlNumber
        {
            //02
            get { return this.GetElementValue(2); }
            set { this.SetElementValue(2, value); }
        }
        public string ImplementationConventionReference
        {
            //03
            get { return this.GetElementValue(3); }
            set { this.SetElementValue(3, value); }
        }


        /// <summary>
        /// Explicit constructor.  
        /// </summary>
        public ST_Segment(string[] elements, int lineNumber, int segmentOffset, Interchange interchange, FunctionalGroup functionalGroup, TransactionSet transactionSet, SegmentStandard segmentStandard) : base(elements, lineNumber, segmentOffset, interchange, functionalGroup, transactionSet, segmentStandard)
        {

        }


        /// <summary>
        /// Only the element array is copied; the parent interchange, functional group, transaction
        /// set and segment standard objects are shared with the original.
        /// </summary>
        public override Segment Clone()
        {
            return new ST_Segment(this.Elements.ToArray(), this.LineNumber, this.SegmentOffset, this.Interchange, this.FunctionalGroup, this.TransactionSet, this.SegmentStandard);
        }

    }
}
