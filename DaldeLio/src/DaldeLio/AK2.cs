/*
 * Builds the AK2 segment that opens each transaction set response in a 999 reply. Its three values
 * are plain strings, and ToString writes them after the AK2 ID in constructor order.
 */
namespace DaldeLio
{
    public static partial class EDIGenerator
    {
        public static partial class Ack999Line
        {
            public static partial class Components
            {
                public class AK2 : SegmentGeneratorBase
                {
                    #region Properties
                    public string TransactionSetIdentifierCode { get; set; }
                    public string TransactionSetControlNumber { get; set; }
                    public string ImplementationConventionReference { get; set; }
                    #endregion

                    #region Methods
                    /// <summary>
                    /// The implementation convention reference defaults to an empty string, and
                    /// GenerateSegment trims it with its separator: identifier 837, control number
                    /// 0001 and no reference give AK2*837*0001 when the separator is *.
                    /// </summary>
                    public AK2(string ElementSeparator,
                               string transactionSetIdentifierCode,
                               string transactionSetControlNumber,
                               string implementationConventionReference = "")
                        : base(ElementSeparator, "AK2")
                    {
                        this.TransactionSetIdentifierCode = transactionSetIdentifierCode;
                        this.TransactionSetControlNumber = transactionSetControlNumber;
                        this.ImplementationConventionReference = implementationConventionReference;
                    }

                    public override string ToString()
                        => GenerateSegment(new string[] {
                                                        this.SegmentID,
                                                        this.TransactionSetIdentifierCode,
                                                        this.TransactionSetControlNumber,
                                                        this.ImplementationConventionReference});

                    #endregion
                }
            }
        }
    }
}
