using System.Linq;

namespace DaldeLio.CommonSegments
{
    /// <summary>
    /// Describes the common complex element directly from the EDI Standard.  
    /// Parsed like other segments but uses named elements instead.
    /// </summary>
    public class IEA_Segment : Segment, IStringifyableEDIComponent
    {

        /// <summary>
        /// IEA01 parsed as an int; it returns 0 when the text is missing or not a number, so 0
        /// cannot be told apart from bad input.
        /// </summary>
        public int NumberOfIncludedFunctionalGroups
        {
            //01
            //NumberOfFunctionalGroupsIncluded  Value - FunctionalGroup Count
            get
            {
                int count;
                if (int.TryParse(this.GetElementValue(1), out count))
                    return count;
                else
                    return 0;
            }

            set
            {
                // Written back as plain decimal text with no padding.
                SetElementValue(1, value.ToString());
            }
        }
        /// <summary>
        /// IEA02 stays text so leading zeros are kept.
        /// </summary>
        public string InterchangeControlNumber
        {
            //02
            get { return this.GetElementValue(2); }
            set { this.SetElementValue(2, value); }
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
        public IEA_Segment(string[] elements, int lineNumber, int SegmentOffset, Interchange interchange, FunctionalGroup functionalGroup, TransactionSet transactionSet, SegmentStandard segmentStandard) : base(elements, lineNumber, SegmentOffset, interchange, functionalGroup, transactionSet, segmentStandard)
        {
        }

        /// <summary>
        /// Elements are copied, and parent references are shared.
        /// </summary>
        public override Segment Clone()
        {
            return new IEA_Segment(this.Elements.ToArray(), this.LineNumber, this.SegmentOffset, this.Interchange, this.FunctionalGroup, this.TransactionSet, this.SegmentStandard);
        }



    }
}
