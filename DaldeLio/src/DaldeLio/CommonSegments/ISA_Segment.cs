/*
 * Exposes the sixteen fields of an ISA interchange header as named properties over the base
 * Segment's Elements, at positions 1 through 16. Most are plain strings routed through
 * GetElementValue and SetElementValue. The repetition and component separators are single
 * characters read and written on Elements directly, each with its own bounds check. Clone rebuilds
 * the segment from a new copy of the element array and keeps the same parent and standard
 * references.
 */
using System.Linq;

namespace DaldeLio.CommonSegments
{

    /// <summary>
    /// Describes the common complex element directly from the EDI Standard.  
    /// Parsed like other segments but uses named elements instead.
    /// </summary>
    public class ISA_Segment : Segment, IStringifyableEDIComponent
    {

        public string AuthorizationInformationQualifier
        {
            //01
            get { return this.GetElementValue(1); }
            set { this.SetElementValue(1, value); }
        }
        public string AuthorizationInformation
        {
            //02
            get { return this.GetElementValue(2); }
            set { this.SetElementValue(2, value); }
        }
        public string SecurityInformationQualifier
        {
            //03
            get { return this.GetElementValue(3); }
            set { this.SetElementValue(3, value); }
        }
        public string SecurityInformation
        {
            //04
            get { return this.GetElementValue(4); }
            set { this.SetElementValue(4, value); }
        }
        public string InterchangeIDQualifierSender
        {
            //05
            get { return this.GetElementValue(5); }
            set { this.SetElementValue(5, value); }
        }
        public string InterchangeSenderID
        {
            //06
            get { return this.GetElementValue(6); }
            set { this.SetElementValue(6, value); }
        }
        public string InterchangeIDQualifierReceiver
        {
            //07
            get { return this.GetElementValue(7); }
            set { this.SetElementValue(7, value); }
        }
        public string InterchangeReceiverID
        {
            //08
            get { return this.GetElementValue(8); }
            set { this.SetElementValue(8, value); }
        }
        public string InterchangeDate
        {
            //09
            get { return this.GetElementValue(9); }
            set { this.SetElementValue(9, value); }
        }
        public string InterchangeTime
        {
            //10
            get { return this.GetElementValue(10); }
            set { this.SetElementValue(10, value); }
        }
        /// <summary>
        /// Returns the first character of element 11, or (char)0 when the list is null, has 11 or
        /// fewer entries, or element 11 is empty; for example "^" gives '^' and "" gives '\0', so
        /// callers must treat '\0' as no separator. Only the first character counts, so "^x" also
        /// yields '^'.
        /// </summary>
        public char RepetitionSeparator
        {
            //11
            get { return (this.Elements != null && this.Elements.Count > 11 && this.Elements[11].Count() > 0) ? this.Elements[11][0] : (char)0; }
            // The setter replaces element 11 with the one-character string only when that element
            // already exists; on a shorter list the assignment is silently dropped and the list
            // does not grow.
            set { if (this.Elements != null && this.Elements.Count > 11) this.Elements[11] = value.ToString(); }
        }
        public string InterchangeControlVersionNumber
        {
            //12
            get { return this.GetElementValue(12); }
            set { this.SetElementValue(12, value); }
        }
        /// <summary>
        /// Element 13 is the interchange control number, which the X12 standard expects to match
        /// element 2 of the IEA segment that ends the interchange.
        /// </summary>
        public string InterchangeControlNumber
        {
            //13
            get { return this.GetElementValue(13); }
            set { this.SetElementValue(13, value); }
        }
        public string AcknowledgmentRequested
        {
            //14
            get { return this.GetElementValue(14); }
            set { this.SetElementValue(14, value); }
        }
        public string UsageIndicator
        {
            //15
            get { return this.GetElementValue(15); }
            set { this.SetElementValue(15, value); }
        }
        /// <summary>
        /// Same rule as RepetitionSeparator, applied to element 16: for ":" the getter returns ':',
        /// and a missing or empty element gives (char)0.
        /// </summary>
        public char ComponentElementSeparator
        {
            //16
            get { return (this.Elements != null && this.Elements.Count > 16 && this.Elements[16].Length > 0) ? this.Elements[16][0] : (char)0; }
            // Writes only when element 16 exists, so setting the separator on a segment with 16 or
            // fewer elements has no effect.
            set { if (this.Elements != null && this.Elements.Count > 16) this.Elements[16] = value.ToString(); }
        }


        /// <summary>
        /// 显式构造函数。
        /// </summary>
        /// <param name="elements">段字符串按分隔符分割后片段的数组。</param>
        /// <param name="lineNumber">段在文档中的相对行号，单文件上下午是文档编号；多文件上下文是交易集编号。从1起始。</param>
        /// <param name="segmentOffset">段在文档中的真实偏移量（以char为单位），从0起始。</param>
        /// <param name="interchange">该段所属的交换对象。</param>
        /// <param name="functionalGroup">该段所属的功能组。</param>
        /// <param name="transactionSet">该段所属的交易集。</param>
        /// <param name="segmentStandard">该段语法规范。</param>
        public ISA_Segment(string[] elements, int lineNumber, int SegmentOffset, Interchange interchange, FunctionalGroup functionalGroup, TransactionSet transactionSet, SegmentStandard segmentStandard) : base(elements, lineNumber, SegmentOffset, interchange, functionalGroup, transactionSet, segmentStandard)
        {
        }


        public override Segment Clone()
        {
            return new ISA_Segment(this.Elements.ToArray(), this.LineNumber, this.SegmentOffset, this.Interchange, this.FunctionalGroup, this.TransactionSet, this.SegmentStandard);
        }

    }
}
