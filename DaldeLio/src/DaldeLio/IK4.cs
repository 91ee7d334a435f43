/*
 * Builds the IK4 segment that reports one element error in a 999 reply. ToString assembles the
 * position element from three strings joined by the component separator. It then writes the
 * reference number, the error code text from a static dictionary and an optional copy of the bad
 * value. Ack999Generator.GenerateLoop2110s chooses the code and position and wraps each IK4 in a
 * Loop2110.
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
                /// <summary>
                /// IK4 reports an element-level error. The position is built as
                /// element:component:repetition, and empty trailing parts are dropped.
                /// </summary>
                public class IK4 : SegmentGeneratorBase
                {
                    #region Properties
                    public string ElementPositionInSegment { get; set; }
                    public string ComponentDataElementPositionInComposite { get; set; }
                    public string RepeatingDataElementPosition { get; set; }
                    /// <summary>
                    /// Every IK4 that Ack999Generator builds passes "0" here, and it is written as
                    /// the element after the position.
                    /// </summary>
                    public string DataElementReferenceNumber { get; set; }
                    /// <summary>
                    /// As in IK3, the written code comes from the dictionary, not the enum value.
                    /// TooManyRepetitions has underlying value 10 but writes 12, since no member
                    /// writes 11.
                    /// </summary>
                    public enum ImplementationDataElementSyntaxErrorCodeEnum
                    {
                        RequiredDataElementMissing,
                        ConditionalRequiredDataElementMissing,
                        TooManyDataElements,
                        DataElementTooShort,
                        DataElementTooLong,
                        InvalidCharacterInDataElement,
                        InvalidCodeValue,
                        InvalidDate,
                        InvalidTime,
                        ExclusionConditionViolated,
                        TooManyRepetitions,
                        TooManyComponents,
                        ImplementationNotUsedDataElementPresent,
                        ImplementationTooFewRepetitions,
                        ImplementationPatternMatchFailure,
                        ImplementationDependentNotUsedDataElementPresent,
                        CodeValueNotUsedInImplementation,
                        ImplementationDependentDataElementMissing
                    }
                    /// <summary>
                    /// All 18 members have an entry. A member without an entry would make ToString
                    /// throw KeyNotFoundException.
                    /// </summary>
                    public static Dictionary<ImplementationDataElementSyntaxErrorCodeEnum, string> ImplementationDataElementSyntaxErrorCodeDictionary = new Dictionary<ImplementationDataElementSyntaxErrorCodeEnum, string>()
                    {
                        {
                            ImplementationDataElementSyntaxErrorCodeEnum.RequiredDataElementMissing,
                            "1"
                        },
                        {
                            ImplementationDataElementSyntaxErrorCodeEnum.ConditionalRequiredDataElementMissing,
                            "2"
                        },
                        {
                            ImplementationDataElementSyntaxErrorCodeEnum.TooManyDataElements,
                            "3"
                        },
                        {
                            ImplementationDataElementSyntaxErrorCodeEnum.DataElementTooShort,
                            "4"
                        },
                        {
                            ImplementationDataElementSyntaxErrorCodeEnum.DataElementTooLong,
                            "5"
                        },
                        {
                            ImplementationDataElementSyntaxErrorCodeEnum.InvalidCharacterInDataElement,
                            "6"
                        },
                        {
                            ImplementationDataElementSyntaxErrorCodeEnum.InvalidCodeValue,
                            "7"
                        },
                        {
                            ImplementationDataElementSyntaxErrorCodeEnum.InvalidDate,
                            "8"
                        },
                        {
                            ImplementationDataElementSyntaxErrorCodeEnum.InvalidTime,
                            "9"
                        },
                        {
                            ImplementationDataElementSyntaxErrorCodeEnum.ExclusionConditionViolated,
                            "10"
                        },
                        {
                            ImplementationDataElementSyntaxErrorCodeEnum.TooManyRepetitions,
                            "12"
                        },
                        {
                            ImplementationDataElementSyntaxErrorCodeEnum.TooManyComponents,
                            "13"
                        },
                        {
                            ImplementationDataElementSyntaxErrorCodeEnum.ImplementationNotUsedDataElementPresent,
                            "I10"
                        },
                        {
                            ImplementationDataElementSyntaxErrorCodeEnum.ImplementationTooFewRepetitions,
                            "I11"
                        },
                        {
                            ImplementationDataElementSyntaxErrorCodeEnum.ImplementationPatternMatchFailure,
                            "I12"
                        },
                        {
                            ImplementationDataElementSyntaxErrorCodeEnum.ImplementationDependentNotUsedDataElementPresent,
                            "I13"
                        },
                        {
                            ImplementationDataElementSyntaxErrorCodeEnum.CodeValueNotUsedInImplementation,
                            "I6"
                        },
                        {
                            ImplementationDataElementSyntaxErrorCodeEnum.ImplementationDependentDataElementMissing,
                            "I9"
                        }
                    };
                    public ImplementationDataElementSyntaxErrorCodeEnum ImplementationDataElementSyntaxErrorCode { get; set; }
                    /// <summary>
                    /// This value defaults to empty and is the last element, so when empty it is
                    /// trimmed with its separator, as in IK4*3:0:1*0*7.
                    /// </summary>
                    public string CopyOfBadDataElement { get; set; }
                    /// <summary>
                    /// CompositeSeparator joins the position parts and is also the set of
                    /// characters trimmed from the position ends. Ack999Generator passes the
                    /// interchange component separator.
                    /// </summary>
                    public string CompositeSeparator { get; set; }
                    #endregion

                    #region Methods
                    public IK4(string ElementSeparator,
                                string CompositeSeparator,
                                string elementPositionInSegment,
                                string componentDataElementPositionInComposite,
                                string repeatingDataElementPosition,
                                string dataElementReferenceNumber,
                                ImplementationDataElementSyntaxErrorCodeEnum implementationDataElementSyntaxErrorCode,
                                string copyOfBadDataElement = "")
                        : base(ElementSeparator, "IK4")
                    {
                        this.CompositeSeparator = CompositeSeparator;
                        this.ElementPositionInSegment = elementPositionInSegment;
                        this.ComponentDataElementPositionInComposite = componentDataElementPositionInComposite;
                        this.RepeatingDataElementPosition = repeatingDataElementPosition;
                        this.DataElementReferenceNumber = dataElementReferenceNumber;
                        this.ImplementationDataElementSyntaxErrorCode = implementationDataElementSyntaxErrorCode;
                        this.CopyOfBadDataElement = copyOfBadDataElement;
                    }
                    public override string ToString()
                    {
                        // Trim removes the separator only at the ends, so "3::" becomes "3". A "0"
                        // component or repetition, as the generator passes them, is kept: "3:0:0".
                        var position = string.Join(CompositeSeparator, new string[] { ElementPositionInSegment, ComponentDataElementPositionInComposite, RepeatingDataElementPosition}).Trim(CompositeSeparator.ToCharArray());
                        // Worked example: position 3, component 0, repetition 1, reference 0,
                        // InvalidCodeValue and no copy give IK4*3:0:1*0*7 with * and : as
                        // separators.
                        return GenerateSegment(new string[] {
                                                        this.SegmentID,
                                                        position,
                                                        this.DataElementReferenceNumber,
                                                        ImplementationDataElementSyntaxErrorCodeDictionary[this.ImplementationDataElementSyntaxErrorCode],
                                                        this.CopyOfBadDataElement});
                    }
                    #endregion
                }
            }
        }
    }
}
