/*
 * Exposes the fields of a GS segment as named string properties. Each property is tied to a fixed
 * element position and goes through the base Segment's GetElementValue and SetElementValue, so its
 * value stays in the same Elements store the base class parsed. Clone builds an equal segment from
 * a fresh array of those elements.
 */
using System.Linq;

namespace DaldeLio.CommonSegments
{

    /// <summary>
    /// Describes the common complex element directly from the EDI Standard.  
    /// Parsed like other segments but uses named elements instead.
    /// </summary>
    public class GS_Segment : Segment, IStringifyableEDIComponent
    {

        public string FunctionalIdentifierCode
        {
            //01
            get { return this.GetElementValue(1); }
            set { this.SetElementValue(1, value); }
        }
        public string ApplicationSendersCode
        {
            //02
            get { return this.GetElementValue(2); }
            set { this.SetElementValue(2, value); }
        }
        public string ApplicationReceiversCode
        {
            //03
            get { return this.GetElementValue(3); }
            set { this.SetElementValue(3, value); }
        }
        /// <summary>
        /// Date and Time are kept as the raw element text, and nothing here parses or checks their
        /// format, so callers get back exactly what was parsed or set.
        /// </summary>
        public string Date
        {
            //04
            get { return this.GetElementValue(4); }
            set { this.SetElementValue(4, value); }
        }
        public string Time
        {
            //05
            get { return this.GetElementValue(5); }
            set { this.SetElementValue(5, value); }
        }
        /// <summary>
        /// Element 6 is the group control number; the X12 standard expects the GE segment that
        /// closes the group to carry the same value, which GE_Segment exposes as its element 2.
        /// </summary>
        public string GroupControlNumber
        {
            //06
            get { return this.GetElementValue(6); }
            set { this.SetElementValue(6, value); }
        }
        public string ResponsibleAgencyCode
        {
            //07
            get { return this.GetElementValue(7); }
            set { this.SetElementValue(7, value); }
        }
        public string Version
        {
            //08
            get { return this.GetElementValue(8); }
            set { this.SetElementValue(8, value); }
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
        public GS_Segment(string[] elements, int lineNumber, int SegmentOffset, Interchange interchange, FunctionalGroup functionalGroup, TransactionSet transactionSet, SegmentStandard segmentStandard) : base(elements, lineNumber, SegmentOffset, interchange, functionalGroup, transactionSet, segmentStandard)
        {
        }


        /// <summary>
        /// Elements.ToArray() makes a new array, so editing the clone's elements leaves this
        /// segment's array alone, while the interchange, group, transaction set and standard stay
        /// shared references.
        /// </summary>
        public override Segment Clone()
        {
            return new GS_Segment(this.Elements.ToArray(), this.LineNumber, this.SegmentOffset, this.Interchange, this.FunctionalGroup, this.TransactionSet, this.SegmentStandard);
        }

    }
}
