/*
 * Builds the IK3 segment that names one segment in error inside a 999 transaction set response.
 * The error reason is held as an enum and written through a static dictionary. ToString writes the
 * IK3 ID, the segment ID code, its position, the loop identifier and the reason code, in that
 * order.
 */
using System.Collections.Generic;

namespace DaldeLio
{
    public static partial class EDIGenerator
    {
        public static partial class Ack999Line
        {
            public static partial class Components
            {
                public class IK3 : SegmentGeneratorBase
                {
                    #region Properties
                    public string SegmentIDCode { get; set; }
                    public string SegmentPositionInTransactionSet { get; set; }
                    /// <summary>
                    /// Member order is not the written code. SegmentNotInProperSequence has
                    /// underlying value 6 but is written as 7, so code that parses a number into
                    /// this enum, as GenerateIK3 does, gets a member by position.
                    /// </summary>
                    public enum ImplementationSegmentSyntaxErrorCodeEnum
                    {
                        UnrecognizedSegmentID,
                        UnexpectedSegment,
                        RequiredSegmentMissing,
                        LoopOccursOverMaximumTimes,
                        SegmentExceedsMaximumUse,
                        SegmentNotInDefinedTransactionSet,
                        SegmentNotInProperSequence,
                        SegmentHasDataElementErrors,
                        ImplementationNotUsedSegmentPresent,
                        ImplementationDependentSegmentMissing,
                        ImplementationLoopOccursUnderMinimumTimes,
                        ImplementationSegmentBelowMinimumUse,
                        ImplementationDependentNotUsedSegmentPresent
                    }
                    /// <summary>
                    /// All 13 members have an entry (1 to 8, I4 and I6 to I9). A new member needs
                    /// an entry here, or ToString throws KeyNotFoundException.
                    /// </summary>
                    public static Dictionary<ImplementationSegmentSyntaxErrorCodeEnum, string> ImplementationSegmentSyntaxErrorCodeDictionary = new Dictionary<ImplementationSegmentSyntaxErrorCodeEnum, string>()
                    {
                        {
                            ImplementationSegmentSyntaxErrorCodeEnum.UnrecognizedSegmentID,
                            "1"
                        },
                        {
                            ImplementationSegmentSyntaxErrorCodeEnum.UnexpectedSegment,
                            "2"
                        },
                        {
                            ImplementationSegmentSyntaxErrorCodeEnum.RequiredSegmentMissing,
                            "3"
                        },
                        {
                            ImplementationSegmentSyntaxErrorCodeEnum.LoopOccursOverMaximumTimes,
                            "4"
                        },
                        {
                            ImplementationSegmentSyntaxErrorCodeEnum.SegmentExceedsMaximumUse,
                            "5"
                        },
                        {
                            ImplementationSegmentSyntaxErrorCodeEnum.SegmentNotInDefinedTransactionSet,
                            "6"
                        },
                        {
                            ImplementationSegmentSyntaxErrorCodeEnum.SegmentNotInProperSequence,
                            "7"
                        },
                        {
                            ImplementationSegmentSyntaxErrorCodeEnum.SegmentHasDataElementErrors,
                            "8"
                        },
                        {
                            ImplementationSegmentSyntaxErrorCodeEnum.ImplementationNotUsedSegmentPresent,
                            "I4"
                        },
                        {
                            ImplementationSegmentSyntaxErrorCodeEnum.ImplementationDependentSegmentMissing,
                            "I6"
                        },
                        {
                            ImplementationSegmentSyntaxErrorCodeEnum.ImplementationLoopOccursUnderMinimumTimes,
                            "I7"
                        },
                        {
                            ImplementationSegmentSyntaxErrorCodeEnum.ImplementationSegmentBelowMinimumUse,
                            "I8"
                        },
                        {
                            ImplementationSegmentSyntaxErrorCodeEnum.ImplementationDependentNotUsedSegmentPresent,
                            "I9"
                        }
                    };
                    /// <summary>
                    /// The loop identifier defaults to empty and sits between the position and the
                    /// error code. An empty value therefore leaves a double separator, as in
                    /// IK3*NM1*5**7.
                    /// </summary>
                    public string LoopIdentifierCode { get; set; }
                    public ImplementationSegmentSyntaxErrorCodeEnum ImplementationSegmentSyntaxErrorCode { get; set; }
                    #endregion

                    #region Methods
                    /// <summary>
                    /// The constructor copies the values as given. GenerateIK3 replaces the error
                    /// code after construction.
                    /// </summary>
                    public IK3(string ElementSeparator,
                                string segmentIDCode,
                                string segmentPositionInTransactionSet,
                                ImplementationSegmentSyntaxErrorCodeEnum implementationSegmentSyntaxErrorCode,
                                string loopIdentifierCode = "")
                        : base(ElementSeparator, "IK3")
                    {
                        this.SegmentIDCode = segmentIDCode;
                        this.SegmentPositionInTransactionSet = segmentPositionInTransactionSet;
                        this.LoopIdentifierCode = loopIdentifierCode;
                        this.ImplementationSegmentSyntaxErrorCode = implementationSegmentSyntaxErrorCode;
                    }
                    /// <summary>
                    /// The error code is last and never empty, so GenerateSegment's trim leaves an
                    /// inner empty loop element in place.
                    /// </summary>
                    public override string ToString()
                        => GenerateSegment(new string[] {
                                                        this.SegmentID,
                                                        this.SegmentIDCode,
                                                        this.SegmentPositionInTransactionSet,
                                                        this.LoopIdentifierCode,
                                                        ImplementationSegmentSyntaxErrorCodeDictionary[this.ImplementationSegmentSyntaxErrorCode]});
                    #endregion
                }
            }
        }
    }
}
