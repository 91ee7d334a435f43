/*
 * Builds the AK1 segment of a 999 reply from three strings held in settable properties. The
 * constructor fixes the element separator and the AK1 segment ID through SegmentGeneratorBase.
 * ToString writes the ID, then the functional identifier code, the group control number and the
 * version code, in that order.
 */
namespace DaldeLio
{
    public static partial class EDIGenerator
    {
        public static partial class Ack999Line
        {
            public static partial class Components
            {
                public class AK1 : SegmentGeneratorBase
                {
                    #region Properties
                    public string FunctionalIdentifierCode { get; set; }
                    public string GroupControlNumber { get; set; }
                    public string Version_Release_IndustryIdentifierCode { get; set; }
                    #endregion

                    #region Methods
                    public AK1(string ElementSeparator,
                               string functionalIdentifierCode,
                               string groupControlNumber,
                               string version_Release_IndustryIdentifierCode) 
                        : base(ElementSeparator, "AK1")
                    {
                        this.FunctionalIdentifierCode = functionalIdentifierCode;
                        this.GroupControlNumber = groupControlNumber;
                        this.Version_Release_IndustryIdentifierCode = version_Release_IndustryIdentifierCode;
                    }

                    /// <summary>
                    /// GenerateSegment trims empty trailing values together with their separators,
                    /// so an empty version code ends the segment after the group control number:
                    /// AK1*X*12* becomes AK1*X*12.
                    /// </summary>
                    public override string ToString()
                        => GenerateSegment(new string[] {
                                                        this.SegmentID,
                                                        this.FunctionalIdentifierCode,
                                                        this.GroupControlNumber,
                                                        this.Version_Release_IndustryIdentifierCode});

                    #endregion
                }
            }
        }
    }
}
