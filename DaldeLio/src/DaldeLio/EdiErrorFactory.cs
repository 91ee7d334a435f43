/*
 * Builds the error objects that EDI validation reports, one static method per rule, grouped into
 * nested classes by SNIP level 1 to 5 plus an X12 syntax group. Each method writes a readable
 * Description from the offending segment, its element standard or counts passed in by the caller.
 * It pairs that text with an IK3 segment code or IK4 data-element code and an ErrorCodeEnum value.
 * Segment problems become EdiSegmentError, field problems EdiFieldError with a field index, and
 * component problems EdiSubFieldError with field and sub-field indexes. The factory keeps no
 * fields, so its methods share no state and need no call order.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace DaldeLio
{
    /// <summary>
    /// Static entry point for error construction; callers pick the nested class that matches the
    /// SNIP level of the rule they checked. Each nested class stamps its own EdiErrorSnipLevel on
    /// everything it returns, except X12SyntaxLine, which stamps SNIP2.
    /// </summary>
    public static class EdiErrorFactory
    {
        /// <summary>
        /// SNIP level 1 errors: an unexpected segment, missing mandatory values, length and
        /// repetition limits, and malformed numeric, date and time values. Every public method here
        /// goes through one of the three initializers below without passing an interchange note
        /// code, so all of these errors leave InterchangeNoteCode null. Each field method has a
        /// sub-field twin that adds subFieldIndex, says "Sub Field" in its text and uses its own
        /// ErrorCodeEnum value.
        /// </summary>
        public static class Snip1Line
        {
            /// <summary>
            /// Has no access modifier, so it is private to Snip1Line. Builds the EdiSegmentError
            /// from segment, IK3 code and error code, then sets SNIPLevel, Description and
            /// InterchangeNoteCode in an object initializer. Those assignments run after the
            /// constructor, so they replace whatever the constructor may have put in the same
            /// properties. errorCodeEnum falls back to Unknown when a caller omits it.
            /// </summary>
            static EdiSegmentError EdiSegmentErrorInitializer(Segment segment, string description, EDIGenerator.Ack999Line.Components.IK3.ImplementationSegmentSyntaxErrorCodeEnum ImplementationErrorCode, InterchangeNote.InterchangeNoteCodeEnum? InterchangeNoteCode = null, ErrorCodeEnum errorCodeEnum = ErrorCodeEnum.Unknown) =>
                new EdiSegmentError(segment, ImplementationErrorCode, errorCodeEnum)
                { SNIPLevel = EdiErrorSnipLevel.SNIP1, Description = description, InterchangeNoteCode = InterchangeNoteCode };
            /// <summary>
            /// Field-level counterpart of the segment initializer. fieldIndex goes to the
            /// EdiFieldError constructor with an IK4 data-element code, not an IK3 segment code,
            /// and SNIP1 and the description are then set the same way.
            /// </summary>
            static EdiFieldError EdiFieldErrorInitializer(Segment segment, string description, int fieldIndex, EDIGenerator.Ack999Line.Components.IK4.ImplementationDataElementSyntaxErrorCodeEnum ImplementationErrorCode, InterchangeNote.InterchangeNoteCodeEnum? InterchangeNoteCode = null, ErrorCodeEnum errorCodeEnum = ErrorCodeEnum.Unknown) =>
                new EdiFieldError(segment, fieldIndex, ImplementationErrorCode, errorCodeEnum)
                { SNIPLevel = EdiErrorSnipLevel.SNIP1, Description = description, InterchangeNoteCode = InterchangeNoteCode };
            /// <summary>
            /// Sub-field counterpart: fieldIndex picks the element and subFieldIndex the component
            /// inside it. Both go to the EdiSubFieldError constructor, and the rest matches the
            /// other two initializers.
            /// </summary>
            static EdiSubFieldError EdiSubFieldErrorInitializer(Segment segment, string description, int fieldIndex, int subFieldIndex, EDIGenerator.Ack999Line.Components.IK4.ImplementationDataElementSyntaxErrorCodeEnum ImplementationErrorCode, InterchangeNote.InterchangeNoteCodeEnum? InterchangeNoteCode = null, ErrorCodeEnum errorCodeEnum = ErrorCodeEnum.Unknown) =>
                new EdiSubFieldError(segment, fieldIndex, subFieldIndex, ImplementationErrorCode, errorCodeEnum)
                { SNIPLevel = EdiErrorSnipLevel.SNIP1, Description = description, InterchangeNoteCode = InterchangeNoteCode };
            /// <summary>
            /// The message names the found segment ID and lastSegment, then a line break and the
            /// expected standards, each printed with the "loop-long" format and joined by ", ".
            /// With two expected standards A and B the tail reads "A, B". An empty list leaves
            /// nothing after the line break. The call maps to IK3 UnexpectedSegment and to
            /// ErrorCodeEnum.UnExpectedSegment, spelled with the capital E as shown.
            /// </summary>
            public static EdiError CreateUnexpectedSegmentError(Segment segment, SegmentStandard lastSegment, List<SegmentStandard> expectedSegments) =>
                EdiSegmentErrorInitializer(segment, $"Unexpected segment {segment.ID} after {lastSegment}, " +
                "Expected one of the following \r\n" + string.Join(", ", expectedSegments.Select(s => s.ToString("loop-long"))), EDIGenerator.Ack999Line.Components.IK3.ImplementationSegmentSyntaxErrorCodeEnum.UnexpectedSegment, errorCodeEnum: ErrorCodeEnum.UnExpectedSegment);
            /// <summary>
            /// The field is named through element.ToString("seg-index-f"), and fieldIndex is passed
            /// separately, so the caller must keep the index in line with the element it reports.
            /// The call maps to IK4 RequiredDataElementMissing.
            /// </summary>
            public static EdiError CreateMandatoryFieldMissingError(Segment segment, ElementStandard element, int fieldIndex) =>
                EdiFieldErrorInitializer(segment, $"Mandatory Field " +
                $"{element.ToString("seg-index-f")} is missing!", fieldIndex, EDIGenerator.Ack999Line.Components.IK4.ImplementationDataElementSyntaxErrorCodeEnum.RequiredDataElementMissing, errorCodeEnum: ErrorCodeEnum.MandatoryField);
            /// <summary>
            /// Same RequiredDataElementMissing code as the field version. Only the wording, the
            /// extra subFieldIndex and ErrorCodeEnum.MandatorySubField differ.
            /// </summary>
            public static EdiError CreateMandatorySubFieldMissingError(Segment segment, ElementStandard element, int fieldIndex, int subFieldIndex) =>
                EdiSubFieldErrorInitializer(segment, $"Mandatory Sub Field " +
                    $"{element.ToString("seg-index-f")} is missing!", fieldIndex, subFieldIndex, EDIGenerator.Ack999Line.Components.IK4.ImplementationDataElementSyntaxErrorCodeEnum.RequiredDataElementMissing, errorCodeEnum: ErrorCodeEnum.MandatorySubField);
            /// <summary>
            /// Reads value.Length twice, so value must not be null. For value "AB" with minLength 3
            /// and maxLength 10, the text ends "length 2 Didn't meet Length Requirement of min: 3,
            /// max: 10 as it was 2!". It always maps to DataElementTooShort, even though it prints
            /// both bounds.
            /// </summary>
            public static EdiError CreateFieldNotMeetMinLenError(Segment segment, ElementStandard element, string value, int fieldIndex) =>
               EdiFieldErrorInitializer(segment, $"Field {element.ToString("seg-index-f")} with value \"{value}\" length {value.Length} " +
                    $"Didn't meet Length Requirement of min: {element.minLength}, max: {element.maxLength} as it was {value.Length}!", fieldIndex, EDIGenerator.Ack999Line.Components.IK4.ImplementationDataElementSyntaxErrorCodeEnum.DataElementTooShort, errorCodeEnum: ErrorCodeEnum.IncorrectFieldLength);
            /// <summary>
            /// Sub-field twin of the minimum-length error. It uses the same double Length read and
            /// the same example output, and it maps to IncorrectSubFieldLength.
            /// </summary>
            public static EdiError CreateSubFieldNotMeetMinLenError(Segment segment, ElementStandard element, string value, int fieldIndex, int subFieldIndex) =>
               EdiSubFieldErrorInitializer(segment, $"Sub Field {element.ToString("seg-index-f")} with value \"{value}\" length {value.Length} " +
                    $"Didn't meet Length Requirement of min: {element.minLength}, max: {element.maxLength} as it was {value.Length}!", fieldIndex, subFieldIndex, EDIGenerator.Ack999Line.Components.IK4.ImplementationDataElementSyntaxErrorCodeEnum.DataElementTooShort, errorCodeEnum: ErrorCodeEnum.IncorrectSubFieldLength);
            /// <summary>
            /// The limit printed is element.MaxRepetition, and value is quoted as given. The call
            /// maps to IK4 TooManyRepetitions.
            /// </summary>
            public static EdiError CreateFieldExceededMaxRepetitionError(Segment segment, ElementStandard element, string value, int fieldIndex) =>
                EdiFieldErrorInitializer(segment, $"Field " +
                $"{element.ToString("seg-index-f")} with value \"{value}\" Exceeded maximum repetitions of {element.MaxRepetition}!", fieldIndex, EDIGenerator.Ack999Line.Components.IK4.ImplementationDataElementSyntaxErrorCodeEnum.TooManyRepetitions, errorCodeEnum: ErrorCodeEnum.FieldExceededMaxRepetition);
            /// <summary>
            /// Same TooManyRepetitions mapping as the field version, with subFieldIndex added and
            /// ErrorCodeEnum.SubFieldExceededMaxRepetition.
            /// </summary>
            public static EdiError CreateSubFieldExceededMaxRepetitionError(Segment segment, ElementStandard element, string value, int fieldIndex, int subFieldIndex) =>
               EdiSubFieldErrorInitializer(segment, $"Sub Field " +
                $"{element.ToString("seg-index-f")} with value \"{value}\" Exceeded maximum repetitions of {element.MaxRepetition}!", fieldIndex, subFieldIndex, EDIGenerator.Ack999Line.Components.IK4.ImplementationDataElementSyntaxErrorCodeEnum.TooManyRepetitions, errorCodeEnum: ErrorCodeEnum.SubFieldExceededMaxRepetition);
            /// <summary>
            /// The leading plus sign, the trailing decimal point and the unneeded leading zeros all
            /// map to the same IK4 InvalidCharacterInDataElement code. Only the ErrorCodeEnum value
            /// tells these three numeric problems apart in a report.
            /// </summary>
            public static EdiError CreateNumericFieldHasLeadingPlusSignError(Segment segment, ElementStandard element, string value, int fieldIndex) =>
                EdiFieldErrorInitializer(segment, $"Numeric Field " +
                $"{element.ToString("seg-index-f")} with value \"{value}\" Has invalid leading plus sign!", fieldIndex, EDIGenerator.Ack999Line.Components.IK4.ImplementationDataElementSyntaxErrorCodeEnum.InvalidCharacterInDataElement, errorCodeEnum: ErrorCodeEnum.NumericFieldHasLeadingPlusSign);
            /// <summary>
            /// Sub-field form of the leading plus sign error. It shares
            /// InvalidCharacterInDataElement with its field twin.
            /// </summary>
            public static EdiError CreateNumericSubFieldHasLeadingPlusSignError(Segment segment, ElementStandard element, string value, int fieldIndex, int subFieldIndex) =>
                EdiSubFieldErrorInitializer(segment, $"Numeric Sub Field " +
                $"{element.ToString("seg-index-f")} with value \"{value}\" Has invalid leading plus sign!", fieldIndex, subFieldIndex, EDIGenerator.Ack999Line.Components.IK4.ImplementationDataElementSyntaxErrorCodeEnum.InvalidCharacterInDataElement, errorCodeEnum: ErrorCodeEnum.NumericSubFieldHasLeadingPlusSign);
            /// <summary>
            /// A value such as "12." would be reported here, and it maps to
            /// InvalidCharacterInDataElement like the leading-sign case.
            /// </summary>
            public static EdiError CreateNumericFieldHasTrailingDecimalPointError(Segment segment, ElementStandard element, string value, int fieldIndex) =>
                EdiFieldErrorInitializer(segment, $"Numeric Field " +
                $"{element.ToString("seg-index-f")} with value \"{value}\" Has invalid trailing decimal point!", fieldIndex, EDIGenerator.Ack999Line.Components.IK4.ImplementationDataElementSyntaxErrorCodeEnum.InvalidCharacterInDataElement, errorCodeEnum: ErrorCodeEnum.NumericFieldHasTrailingDecimalPoint);
            /// <summary>
            /// Sub-field form of the trailing decimal point error. It uses the same IK4 code and
            /// its own ErrorCodeEnum value.
            /// </summary>
            public static EdiError CreateNumericSubFieldHasTrailingDecimalPointError(Segment segment, ElementStandard element, string value, int fieldIndex, int subFieldIndex) =>
               EdiSubFieldErrorInitializer(segment, $"Numeric Sub Field " +
                $"{element.ToString("seg-index-f")} with value \"{value}\" Has invalid trailing decimal point!", fieldIndex, subFieldIndex, EDIGenerator.Ack999Line.Components.IK4.ImplementationDataElementSyntaxErrorCodeEnum.InvalidCharacterInDataElement, errorCodeEnum: ErrorCodeEnum.NumericSubFieldHasTrailingDecimalPoint);
            /// <summary>
            /// For leading zeros that the minimum length does not need, such as "007" when one
            /// digit would do. The caller decides which zeros are needed; this method only formats
            /// the message.
            /// </summary>
            public static EdiError CreateNumericFieldHasNonRequiredLeadingZerosError(Segment segment, ElementStandard element, string value, int fieldIndex) =>
                EdiFieldErrorInitializer(segment, $"Numeric Field " +
                $"{element.ToString("seg-index-f")} with value \"{value}\" Has invalid leading zeros that isn't required to satisfy minimum length value!", fieldIndex, EDIGenerator.Ack999Line.Components.IK4.ImplementationDataElementSyntaxErrorCodeEnum.InvalidCharacterInDataElement, errorCodeEnum: ErrorCodeEnum.NumericFieldHasNonRequiredLeadingZeros);
            /// <summary>
            /// Sub-field form of the leading zeros error. The wording is the same apart from "Sub
            /// Field".
            /// </summary>
            public static EdiError CreateNumericSubFieldHasNonRequiredLeadingZerosError(Segment segment, ElementStandard element, string value, int fieldIndex, int subFieldIndex) =>
                EdiSubFieldErrorInitializer(segment, $"Numeric Sub Field " +
                $"{element.ToString("seg-index-f")} with value \"{value}\" Has invalid leading zeros that isn't required to satisfy minimum length value!", fieldIndex, subFieldIndex, EDIGenerator.Ack999Line.Components.IK4.ImplementationDataElementSyntaxErrorCodeEnum.InvalidCharacterInDataElement, errorCodeEnum: ErrorCodeEnum.NumericSubFieldHasNonRequiredLeadingZeros);
            /// <summary>
            /// A numeric value that could not be accepted at all maps to IK4 InvalidCodeValue, not
            /// to the invalid-character code used by the three format errors above.
            /// </summary>
            public static EdiError CreateNumericFieldHasInvalidValueError(Segment segment, ElementStandard element, string value, int fieldIndex) =>
                EdiFieldErrorInitializer(segment, $"Numeric Field " +
                $"{element.ToString("seg-index-f")} with value \"{value}\" Has invalid value!", fieldIndex, EDIGenerator.Ack999Line.Components.IK4.ImplementationDataElementSyntaxErrorCodeEnum.InvalidCodeValue, errorCodeEnum: ErrorCodeEnum.NumericFieldHasInvalidValue);
            /// <summary>
            /// Sub-field form of the invalid numeric value error, with
            /// ErrorCodeEnum.NumericSubFieldHasInvalidValue.
            /// </summary>
            public static EdiError CreateNumericSubFieldHasInvalidValueError(Segment segment, ElementStandard element, string value, int fieldIndex, int subFieldIndex) =>
                EdiSubFieldErrorInitializer(segment, $"Numeric Sub Field " +
                $"{element.ToString("seg-index-f")} with value \"{value}\" Has invalid value!", fieldIndex, subFieldIndex, EDIGenerator.Ack999Line.Components.IK4.ImplementationDataElementSyntaxErrorCodeEnum.InvalidCodeValue, errorCodeEnum: ErrorCodeEnum.NumericSubFieldHasInvalidValue);
            /// <summary>
            /// The printed range -99999999.99 to 99999999.99 is a literal in the text and is not
            /// read from element, so it stays the same whatever limits the caller checked. The call
            /// maps to ImplementationPatternMatchFailure.
            /// </summary>
            public static EdiError CreateNumericFieldValueOutOfRangeError(Segment segment, ElementStandard element, string value, int fieldIndex) =>
                EdiFieldErrorInitializer(segment, $"Numeric Field " +
                $"{element.ToString("seg-index-f")} with value \"{value}\" is out of range!\r\n" +
                $" Valid range should be -99999999.99 to 99999999.99", fieldIndex, EDIGenerator.Ack999Line.Components.IK4.ImplementationDataElementSyntaxErrorCodeEnum.ImplementationPatternMatchFailure, errorCodeEnum: ErrorCodeEnum.NumericFieldValueOutOfRange);
            /// <summary>
            /// Sub-field twin of the out-of-range error. It has the same literal range text and the
            /// same IK4 code.
            /// </summary>
            public static EdiError CreateNumericSubFieldValueOutOfRangeError(Segment segment, ElementStandard element, string value, int fieldIndex, int subFieldIndex) =>
                EdiSubFieldErrorInitializer(segment, $"Numeric Sub Field " +
                $"{element.ToString("seg-index-f")} with value \"{value}\" is out of range!\r\n" +
                $" Valid range should be -99999999.99 to 99999999.99", fieldIndex, subFieldIndex, EDIGenerator.Ack999Line.Components.IK4.ImplementationDataElementSyntaxErrorCodeEnum.ImplementationPatternMatchFailure, errorCodeEnum: ErrorCodeEnum.NumericSubFieldValueOutOfRange);
            /// <summary>
            /// The format hint depends only on value length. A 6-character value gets "YYMMDD", and
            /// any other length, such as 8 or 4, gets "YYYYMMDD". value must not be null because
            /// Length is read. The call maps to IK4 InvalidDate.
            /// </summary>
            public static EdiError CreateDateFieldHasInvalidValueError(Segment segment, ElementStandard element, string value, int fieldIndex) =>
                EdiFieldErrorInitializer(segment, $"Field " +
                $"{element.ToString("seg-index-f")} with value \"{value}\" has invalid format!\r\n" +
                $" The value should be in the format of {(value.Length == 6 ? "YYMMDD" : "YYYYMMDD")}", fieldIndex, EDIGenerator.Ack999Line.Components.IK4.ImplementationDataElementSyntaxErrorCodeEnum.InvalidDate, errorCodeEnum: ErrorCodeEnum.DateFieldHasInvalidValue);
            /// <summary>
            /// Same length rule as the field version: "240115" gives YYMMDD, "2024011" gives
            /// YYYYMMDD. It maps to InvalidDate with ErrorCodeEnum.DateSubFieldHasInvalidValue.
            /// </summary>
            public static EdiError CreateDateSubFieldHasInvalidValueError(Segment segment, ElementStandard element, string value, int fieldIndex, int subFieldIndex) =>
                EdiSubFieldErrorInitializer(segment, $"Sub Field " +
                $"{element.ToString("seg-index-f")} with value \"{value}\" has invalid format!\r\n" +
                $" The value should be in the format of {(value.Length == 6 ? "YYMMDD" : "YYYYMMDD")}", fieldIndex, subFieldIndex, EDIGenerator.Ack999Line.Components.IK4.ImplementationDataElementSyntaxErrorCodeEnum.InvalidDate, errorCodeEnum: ErrorCodeEnum.DateSubFieldHasInvalidValue);
            /// <summary>
            /// The hint is the prefix of "HHmmssffffff" matching the value's length; for example, a
            /// 4-character value gives "HHmm". A value longer than 12 characters gives the whole
            /// "HHmmssffffff", and a null value throws.
            /// </summary>
            public static EdiError CreateTimeFieldHasInvalidValueError(Segment segment, ElementStandard element, string value, int fieldIndex) =>
                EdiFieldErrorInitializer(segment, $"Field " +
                $"{element.ToString("seg-index-f")} with value \"{value}\" has invalid format!\r\n" +
                $" The value should be in the format of {"HHmmssffffff".Substring(0, Math.Min(value.Length, 12))}", fieldIndex, EDIGenerator.Ack999Line.Components.IK4.ImplementationDataElementSyntaxErrorCodeEnum.InvalidTime, errorCodeEnum: ErrorCodeEnum.TimeFieldHasInvalidValue);
            /// <summary>
            /// Same prefix rule as the field version.
            /// </summary>
            public static EdiError CreateTimeSubFieldHasInvalidValueError(Segment segment, ElementStandard element, string value, int fieldIndex, int subFieldIndex) =>
                EdiSubFieldErrorInitializer(segment, $"Sub Field " +
                $"{element.ToString("seg-index-f")} with value \"{value}\" has invalid format!\r\n" +
                $" The value should be in the format of {"HHmmssffffff".Substring(0, Math.Min(value.Length, 12))}", fieldIndex, subFieldIndex, EDIGenerator.Ack999Line.Components.IK4.ImplementationDataElementSyntaxErrorCodeEnum.InvalidTime, errorCodeEnum: ErrorCodeEnum.TimeSubFieldHasInvalidValue);
            /// <summary>
            /// Both values arrive as strings and are quoted as given, so the caller decides how
            /// they are formatted. The call uses IK3 UnexpectedSegment with
            /// ErrorCodeEnum.IncorrectLXCount, so a report shows a segment-level problem for the LX
            /// segment passed in.
            /// </summary>
            public static EdiError CreateIncorrectLXCountError(Segment segment, string LXValue, string ExpectedLxValue) =>
                EdiSegmentErrorInitializer(segment, $"LX Segment had an unexpected value \"{LXValue}\" while the engine were expecting \"{ExpectedLxValue}\"", EDIGenerator.Ack999Line.Components.IK3.ImplementationSegmentSyntaxErrorCodeEnum.UnexpectedSegment, errorCodeEnum: ErrorCodeEnum.IncorrectLXCount);
        }

        /// <summary>
        /// SNIP level 2 errors: interchange envelope checks on ISA, GS, SE and IEA values, plus
        /// code-list, segment repetition and loop repetition checks. Many of these methods pass an
        /// InterchangeNote code, so those errors carry an interchange note as well as their IK4
        /// code. Field methods read the offending value through the segment indexer with the same
        /// number they pass as fieldIndex; for example, segment[13] goes with index 13.
        /// </summary>
        public static class Snip2Line
        {
            /// <summary>
            /// Private counterpart of the SNIP1 segment initializer. It differs only in stamping
            /// SNIP2, and errorCodeEnum again falls back to Unknown.
            /// </summary>
            private static EdiSegmentError EdiSegmentErrorInitializer(Segment segment, string description, EDIGenerator.Ack999Line.Components.IK3.ImplementationSegmentSyntaxErrorCodeEnum ImplementationErrorCode, InterchangeNote.InterchangeNoteCodeEnum? InterchangeNoteCode = null, ErrorCodeEnum errorCodeEnum = ErrorCodeEnum.Unknown) =>
                new EdiSegmentError(segment, ImplementationErrorCode, errorCodeEnum)
                { SNIPLevel = EdiErrorSnipLevel.SNIP2, Description = description, InterchangeNoteCode = InterchangeNoteCode };
            /// <summary>
            /// Field initializer for SNIP2. Callers that supply an interchange note pass it as the
            /// fourth argument and the error code as the fifth; callers without one name
            /// errorCodeEnum so that the note stays null.
            /// </summary>
            private static EdiFieldError EdiFieldErrorInitializer(Segment segment, string description, int fieldIndex, EDIGenerator.Ack999Line.Components.IK4.ImplementationDataElementSyntaxErrorCodeEnum ImplementationErrorCode, InterchangeNote.InterchangeNoteCodeEnum? InterchangeNoteCode = null, ErrorCodeEnum errorCodeEnum = ErrorCodeEnum.Unknown) =>
                new EdiFieldError(segment, fieldIndex, ImplementationErrorCode, errorCodeEnum)
                { SNIPLevel = EdiErrorSnipLevel.SNIP2, Description = description, InterchangeNoteCode = InterchangeNoteCode };
            /// <summary>
            /// Sub-field initializer for SNIP2. In this class it is used only by
            /// CreateSubFieldHasInvalidValueError.
            /// </summary>
            private static EdiSubFieldError EdiSubFieldErrorInitializer(Segment segment, string description, int fieldIndex, int subFieldIndex, EDIGenerator.Ack999Line.Components.IK4.ImplementationDataElementSyntaxErrorCodeEnum ImplementationErrorCode, InterchangeNote.InterchangeNoteCodeEnum? InterchangeNoteCode = null, ErrorCodeEnum errorCodeEnum = ErrorCodeEnum.Unknown) =>
                new EdiSubFieldError(segment, fieldIndex, subFieldIndex, ImplementationErrorCode, errorCodeEnum)
                { SNIPLevel = EdiErrorSnipLevel.SNIP2, Description = description, InterchangeNoteCode = InterchangeNoteCode };
            /// <summary>
            /// Reports ISA13 at field index 13 and quotes segment[13] in the text. The
            /// positive-integer test itself is done by the caller.
            /// </summary>
            public static EdiError CreateISA13NotPostiveIntegerError(Segment segment) =>
                             EdiFieldErrorInitializer(segment, $"ISA13 must be a positive unsigned integer, found {segment[13]} instead.", 13, EDIGenerator.Ack999Line.Components.IK4.ImplementationDataElementSyntaxErrorCodeEnum.InvalidCodeValue, errorCodeEnum: ErrorCodeEnum.ISA13NotPostiveInteger);
            /// <summary>
            /// NumberOfOccurances is the count found by the caller, so a GS06 value seen three
            /// times gives "was found 3 times". The field index is 6, and the text quotes
            /// segment[6].
            /// </summary>
            public static EdiError CreateGS06NotUniqueError(Segment segment, int NumberOfOccurances) =>
                                         EdiFieldErrorInitializer(segment, $"GS06 must be unique within a single transmission and was found that it is not." +
                                $"\r\nThe GS06 of {segment[6]} was found {NumberOfOccurances} times in the same transmission", 6, EDIGenerator.Ack999Line.Components.IK4.ImplementationDataElementSyntaxErrorCodeEnum.InvalidCodeValue, errorCodeEnum: ErrorCodeEnum.GS06NotUnique);
            /// <summary>
            /// The only ISA/IEA comparison error here. Both control numbers come in as strings from
            /// the caller, it reports at ISA13 (index 13), and it adds the
            /// HeaderTrailerControlNumberMismatch interchange note.
            /// </summary>
            public static EdiError CreateISA13NotIdenticalToIEA02(Segment segment, string ISA13Value, string IEA02Value) =>
                                         EdiFieldErrorInitializer(segment, $"The Interchange Control Number, ISA13, must be identical to the associated Interchange Trailer IEA02." +
        $"\r\nISA13 was found to be {ISA13Value} while IEA02 was {IEA02Value}", 13, EDIGenerator.Ack999Line.Components.IK4.ImplementationDataElementSyntaxErrorCodeEnum.InvalidCodeValue, InterchangeNote.InterchangeNoteCodeEnum.HeaderTrailerControlNumberMismatch, ErrorCodeEnum.ISA13NotIdenticalToIEA02);
            /// <summary>
            /// For an ISA12 value that is not a known standard. The text lists 00501 and 00401 as
            /// valid, and the call uses the InvalidInterchangeStandardsIdentifier note.
            /// </summary>
            public static EdiError CreateISA12NotValidError(Segment segment) =>
               EdiFieldErrorInitializer(segment, $"This standard as Noted in the control standards identifier {segment[12]} is Not Valid." +
               $" Only valid standards are 00501 and 00401", 12, EDIGenerator.Ack999Line.Components.IK4.ImplementationDataElementSyntaxErrorCodeEnum.InvalidCodeValue
               , InterchangeNote.InterchangeNoteCodeEnum.InvalidInterchangeStandardsIdentifier, ErrorCodeEnum.ISA12NotValid);
            /// <summary>
            /// For a known but unsupported ISA12 value. Unlike the method above, the text names
            /// only 00501 and the note is UnsupportedControlsVersion, so the caller picks between
            /// the two messages after deciding which case applies.
            /// </summary>
            public static EdiError CreateISA12NotSupportedError(Segment segment) =>
               EdiFieldErrorInitializer(segment, $"This standard as Noted in the control standards identifier {segment[12]} is Not Supported" +
               $". Only standard supported is 00501", 12, EDIGenerator.Ack999Line.Components.IK4.ImplementationDataElementSyntaxErrorCodeEnum.InvalidCodeValue
               , InterchangeNote.InterchangeNoteCodeEnum.UnsupportedControlsVersion, ErrorCodeEnum.ISA12NotSupported);
            /// <summary>
            /// The caller counts the segments; SE01 is read from segment[1] and reported at field
            /// 1. With 10 segments counted and SE01 of "12", the text reads "found was 10 while
            /// SE01 was 12". The call maps to IK4 ExclusionConditionViolated.
            /// </summary>
            public static EdiError CreateNumberOfSegmentDoesntMatchSE01(Segment segment, int NumberOfSegments) =>
                                         EdiFieldErrorInitializer(segment, $"The number of segments in the transaction set does not match the value in SE01.\r\nThe number of segments found was {NumberOfSegments} while SE01 was {segment[1]}", 1, EDIGenerator.Ack999Line.Components.IK4.ImplementationDataElementSyntaxErrorCodeEnum.ExclusionConditionViolated, errorCodeEnum: ErrorCodeEnum.NumberOfSegmentDoesntMatchSE01);
            /// <summary>
            /// ISA01 check at field 1. The list of valid qualifiers in the text is a literal, and
            /// the call adds the InvalidAuthorizationInfoQualifier note.
            /// </summary>
            public static EdiError CreateISA01NotValidError(Segment segment) =>
                EdiFieldErrorInitializer(segment, $"ISA01, Authorization Information Qualifier, contains an invalid value: {segment[1]}. Valid values are 00, 01, 02, 03, 04, 05, 06.", 1, EDIGenerator.Ack999Line.Components.IK4.ImplementationDataElementSyntaxErrorCodeEnum.InvalidCodeValue, InterchangeNote.InterchangeNoteCodeEnum.InvalidAuthorizationInfoQualifier, ErrorCodeEnum.ISA01NotValid);
            /// <summary>
            /// ISA03 check at field 3. The text lists 00 and 01 as valid, and the call uses the
            /// InvalidSecurityInfoQualifier note.
            /// </summary>
            public static EdiError CreateISA03NotValidError(Segment segment) =>
                EdiFieldErrorInitializer(segment, $"ISA03, Security Information Qualifier, contains an invalid value: {segment[3]}. Valid values are 00, 01.", 3, EDIGenerator.Ack999Line.Components.IK4.ImplementationDataElementSyntaxErrorCodeEnum.InvalidCodeValue, InterchangeNote.InterchangeNoteCodeEnum.InvalidSecurityInfoQualifier, ErrorCodeEnum.ISA03NotValid);
            /// <summary>
            /// ISA14 check at field 14. The text lists 0 and 1 as valid, and the call uses the
            /// InvalidAcknowledgmentRequested note.
            /// </summary>
            public static EdiError CreateISA14InvalidAcknowledgmentRequestedError(Segment segment) =>
                EdiFieldErrorInitializer(segment, $"ISA14, Acknowledgment Requested, contains an invalid value: {segment[14]}. Valid values are 0, 1.", 14, EDIGenerator.Ack999Line.Components.IK4.ImplementationDataElementSyntaxErrorCodeEnum.InvalidCodeValue, InterchangeNote.InterchangeNoteCodeEnum.InvalidAcknowledgmentRequested, ErrorCodeEnum.ISA14InvalidAcknowledgmentRequested);
            /// <summary>
            /// ISA05 check at field 5. It names no valid values and only refers to the X12
            /// standard.
            /// </summary>
            public static EdiError CreateISA05NotValidError(Segment segment) =>
                EdiFieldErrorInitializer(segment, $"ISA05, Interchange ID Qualifier for Sender, contains an invalid value: {segment[5]}. Refer to the X12 standard for valid values.", 5, EDIGenerator.Ack999Line.Components.IK4.ImplementationDataElementSyntaxErrorCodeEnum.InvalidCodeValue, InterchangeNote.InterchangeNoteCodeEnum.InvalidSenderInterchangeIdQualifier, ErrorCodeEnum.ISA05NotValid);
            /// <summary>
            /// ISA07 check at field 7, built the same way as ISA05 but with the receiver qualifier
            /// note.
            /// </summary>
            public static EdiError CreateISA07NotValidError(Segment segment) =>
                EdiFieldErrorInitializer(segment, $"ISA07, Interchange ID Qualifier for Receiver, contains an invalid value: {segment[7]}. Refer to the X12 standard for valid values.", 7, EDIGenerator.Ack999Line.Components.IK4.ImplementationDataElementSyntaxErrorCodeEnum.InvalidCodeValue, InterchangeNote.InterchangeNoteCodeEnum.InvalidReceiverInterchangeIdQualifier, ErrorCodeEnum.ISA07NotValid);
            /// <summary>
            /// ISA09 check at field 9. It maps to IK4 InvalidDate, and the text expects YYMMDD.
            /// </summary>
            public static EdiError CreateISA09InvalidDateFormatError(Segment segment) =>
                EdiFieldErrorInitializer(segment, $"ISA09, Interchange Date, contains an invalid date format: {segment[9]}. Expected format is YYMMDD.", 9, EDIGenerator.Ack999Line.Components.IK4.ImplementationDataElementSyntaxErrorCodeEnum.InvalidDate, InterchangeNote.InterchangeNoteCodeEnum.InvalidInterchangeDate, ErrorCodeEnum.ISA09InvalidDateFormat);
            /// <summary>
            /// ISA10 check at field 10. It maps to IK4 InvalidTime, and the text expects HHMM.
            /// </summary>
            public static EdiError CreateISA10InvalidTimeFormatError(Segment segment) =>
                EdiFieldErrorInitializer(segment, $"ISA10, Interchange Time, contains an invalid time format: {segment[10]}. Expected format is HHMM.", 10, EDIGenerator.Ack999Line.Components.IK4.ImplementationDataElementSyntaxErrorCodeEnum.InvalidTime, InterchangeNote.InterchangeNoteCodeEnum.InvalidInterchangeTime, ErrorCodeEnum.ISA10InvalidTimeFormat);
            /// <summary>
            /// ISA15 check at field 15. The text lists I, P and T, and the call uses the
            /// InvalidTestIndicator note.
            /// </summary>
            public static EdiError CreateISA15NotValidError(Segment segment) =>
                EdiFieldErrorInitializer(segment, $"ISA15, Interchange Usage Indicator, contains an invalid value: {segment[15]}. Valid values are I, P, T.", 15, EDIGenerator.Ack999Line.Components.IK4.ImplementationDataElementSyntaxErrorCodeEnum.InvalidCodeValue, InterchangeNote.InterchangeNoteCodeEnum.InvalidTestIndicator, ErrorCodeEnum.ISA15NotValid);
            /// <summary>
            /// ISA06 check at field 6. Whether the sender ID is recognized is decided by the
            /// caller; the text only reports that it was not.
            /// </summary>
            public static EdiError CreateISA06InvalidSenderIdError(Segment segment) =>
                         EdiFieldErrorInitializer(segment, $"ISA06, Interchange Sender ID, contains an invalid value: {segment[6]}. This ID is not recognized.", 6, EDIGenerator.Ack999Line.Components.IK4.ImplementationDataElementSyntaxErrorCodeEnum.InvalidCodeValue, InterchangeNote.InterchangeNoteCodeEnum.InvalidSenderInterchangeId, ErrorCodeEnum.ISA06InvalidSenderId);
            /// <summary>
            /// ISA08 check at field 8, the receiver-side mirror of the ISA06 error.
            /// </summary>
            public static EdiError CreateISA08InvalidReceiverIdError(Segment segment) =>
                EdiFieldErrorInitializer(segment, $"ISA08, Interchange Receiver ID, contains an invalid value: {segment[8]}. This ID is not recognized.", 8, EDIGenerator.Ack999Line.Components.IK4.ImplementationDataElementSyntaxErrorCodeEnum.InvalidCodeValue, InterchangeNote.InterchangeNoteCodeEnum.InvalidReceiverInterchangeId, ErrorCodeEnum.ISA08InvalidReceiverId);
            /// <summary>
            /// Returns the concrete EdiFieldError rather than EdiError. The allowed values are
            /// listed from element.AllowedValues joined by ", ". For allowed values Y and N the
            /// text ends "Allowed values are Y, N!", and an empty collection leaves "Allowed values
            /// are !".
            /// </summary>
            public static EdiFieldError CreateFieldHasInvalidValueError(Segment segment, ElementStandard element, string value, int fieldIndex) =>
               EdiFieldErrorInitializer(segment, $"Field " +
               $"{element.ToString("seg-index-f")} with value \"{value}\" has invalid value!\r\n" +
               $"Allowed values are {string.Join(", ", element.AllowedValues)}!", fieldIndex, EDIGenerator.Ack999Line.Components.IK4.ImplementationDataElementSyntaxErrorCodeEnum.InvalidCodeValue, errorCodeEnum: ErrorCodeEnum.FieldHasInvalidValue);
            /// <summary>
            /// Sub-field version that also returns its concrete type, EdiSubFieldError. It lists
            /// element.AllowedValues the same way and maps to SubFieldHasInvalidValue.
            /// </summary>
            public static EdiSubFieldError CreateSubFieldHasInvalidValueError(Segment segment, ElementStandard element, string value, int fieldIndex, int subFieldIndex) =>
                EdiSubFieldErrorInitializer(segment, $"Field " +
                                $"{element.ToString("seg-index-f")} with value \"{value}\" has invalid value!\r\n" +
                                $"Allowed values are {string.Join(", ", element.AllowedValues)}!", fieldIndex, subFieldIndex, EDIGenerator.Ack999Line.Components.IK4.ImplementationDataElementSyntaxErrorCodeEnum.InvalidCodeValue, errorCodeEnum: ErrorCodeEnum.SubFieldHasInvalidValue);
            /// <summary>
            /// The limit printed comes from segment.SegmentStandard.MaxRepetition, so SegmentStandard
            /// must be set.
            /// </summary>
            public static EdiError CreateSegmentExceededMaxRepetitionError(Segment segment, int occurrences) =>
               EdiSegmentErrorInitializer(segment, $"Segment {segment.ToString()} exceeded maximum repetition of " +
               $"{segment.SegmentStandard.MaxRepetition} and was found to exist {occurrences} times!", EDIGenerator.Ack999Line.Components.IK3.ImplementationSegmentSyntaxErrorCodeEnum.SegmentExceedsMaximumUse, errorCodeEnum: ErrorCodeEnum.SegmentExceededMaxRepetition);
            /// <summary>
            /// Builds the error directly, not through the initializer. A missing loop has no
            /// segment of its own, so nearSegment serves as the anchor. location is appended to the
            /// text as given, after the loop's string form. InterchangeNoteCode is not assigned
            /// here.
            /// </summary>
            public static EdiError CreateMandatoryLoopMissingError(LoopStandard loop, string location, Segment nearSegment) =>
                new EdiSegmentError(nearSegment,
                    EDIGenerator.Ack999Line.Components.IK3.ImplementationSegmentSyntaxErrorCodeEnum.ImplementationLoopOccursUnderMinimumTimes, ErrorCodeEnum.MandatoryLoopMissing)
                { SNIPLevel = EdiErrorSnipLevel.SNIP2, Description = $"Mandatory Loop {loop} is missing! {location}" };
            /// <summary>
            /// Also built directly and anchored at nearSegment. It prints loop.MaxRepetition next
            /// to actualRep; for a limit of 1 and actualRep 2 the text ends "maximum repetition of
            /// 1 and was found to exist 2 times!".
            /// </summary>
            public static EdiError CreateLoopMaxRepetitionExceededError(LoopStandard loop, int actualRep, Segment nearSegment) =>
                new EdiSegmentError(nearSegment,
                    EDIGenerator.Ack999Line.Components.IK3.ImplementationSegmentSyntaxErrorCodeEnum.LoopOccursOverMaximumTimes, ErrorCodeEnum: ErrorCodeEnum.LoopMaxRepetitionExceeded)
                {
                    SNIPLevel = EdiErrorSnipLevel.SNIP2,
                    Description = $"Loop {loop} exceeded maximum repetition of " +
                    $"{loop.MaxRepetition} and was found to exist {actualRep} times!"
                };
            /// <summary>
            /// Needs segment.SegmentStandard, which supplies both the "seg-index-f" name and the
            /// standard element count. With 14 elements found against 12 in the standard, the text
            /// reads "Actual length is 14 while standard length is 12". The call maps to IK3
            /// SegmentHasDataElementErrors.
            /// </summary>
            public static EdiError CreateSegmentContainingInvalidElements(Segment segment) =>
               EdiSegmentErrorInitializer(segment, $"Segment {segment.SegmentStandard.ToString("seg-index-f")} has invalid fields and/or exceeded fields length specified in the " +
               $"documentation. Actual length is {segment.Elements.Count} while standard length is {segment.SegmentStandard.Elements.Count}", EDIGenerator.Ack999Line.Components.IK3.ImplementationSegmentSyntaxErrorCodeEnum.SegmentHasDataElementErrors, errorCodeEnum: ErrorCodeEnum.SegmentContainingInvalid);
            /// <summary>
            /// IEA01 check at field 1, quoting segment[1]. The group count it is compared with is
            /// worked out by the caller.
            /// </summary>
            public static EdiError CreateIEA01InvalidIncludedGroupsCountError(Segment segment) =>
            EdiFieldErrorInitializer(segment, $"IEA01, Number of Included Groups, contains an invalid value: {segment[1]}. " +
                $"The count does not match the actual number of groups in the interchange.", 1, EDIGenerator.Ack999Line.Components.IK4.ImplementationDataElementSyntaxErrorCodeEnum.InvalidCodeValue, InterchangeNote.InterchangeNoteCodeEnum.InvalidIncludedGroupsCount, ErrorCodeEnum.IEA01InvalidIncludedGroupsCount);
            /// <summary>
            /// This error and the five builders after it, except the duplicate-ISA13 and ISA16
            /// ones, pass field index 0 because they describe the interchange as a whole and not
            /// one element. Each carries its own interchange note code.
            /// </summary>
            public static EdiError CreateInvalidControlStructureError(Segment segment) =>
                EdiFieldErrorInitializer(segment, $"The control structure of the interchange is invalid.", 0, EDIGenerator.Ack999Line.Components.IK4.ImplementationDataElementSyntaxErrorCodeEnum.InvalidCodeValue, InterchangeNote.InterchangeNoteCodeEnum.InvalidControlStructure, ErrorCodeEnum.InvalidControlStructure);
            /// <summary>
            /// Field index 0 with the PrematureEndOfFile note. The segment passed is whatever the
            /// caller has at hand when the input ends.
            /// </summary>
            public static EdiError CreatePrematureEndOfFileError(Segment segment) =>
                EdiFieldErrorInitializer(segment, $"The transmission ended prematurely, indicating incomplete data.", 0, EDIGenerator.Ack999Line.Components.IK4.ImplementationDataElementSyntaxErrorCodeEnum.InvalidCodeValue, InterchangeNote.InterchangeNoteCodeEnum.PrematureEndOfFile, ErrorCodeEnum.PrematureEndOfFile);
            /// <summary>
            /// Field index 0 with the InvalidInterchangeContent note. The text is fixed and does
            /// not quote the segment.
            /// </summary>
            public static EdiError CreateInvalidInterchangeContentError(Segment segment) =>
                EdiFieldErrorInitializer(segment, $"The interchange contains invalid content, such as an incorrect or malformed GS segment.", 0, EDIGenerator.Ack999Line.Components.IK4.ImplementationDataElementSyntaxErrorCodeEnum.InvalidCodeValue, InterchangeNote.InterchangeNoteCodeEnum.InvalidInterchangeContent, ErrorCodeEnum.InvalidInterchangeContent);
            /// <summary>
            /// Reports at ISA13 (index 13). The duplicate check against earlier interchanges is
            /// done by the caller.
            /// </summary>
            public static EdiError CreateDuplicateInterchangeControlNumberError(Segment segment) =>
                EdiFieldErrorInitializer(segment, $"The Interchange Control Number, ISA13, is a duplicate of a previously received interchange.", 13, EDIGenerator.Ack999Line.Components.IK4.ImplementationDataElementSyntaxErrorCodeEnum.InvalidCodeValue, InterchangeNote.InterchangeNoteCodeEnum.DuplicateInterchangeControlNumber, ErrorCodeEnum.DuplicateInterchangeControlNumber);
            /// <summary>
            /// Reports at ISA16 (index 16) with the InvalidDataElementSeparator note. The separator
            /// value itself is not quoted.
            /// </summary>
            public static EdiError CreateInvalidDataElementSeparatorError(Segment segment) =>
                EdiFieldErrorInitializer(segment, $"The Data Element Separator in ISA16 is invalid.", 16, EDIGenerator.Ack999Line.Components.IK4.ImplementationDataElementSyntaxErrorCodeEnum.InvalidCodeValue, InterchangeNote.InterchangeNoteCodeEnum.InvalidDataElementSeparator, ErrorCodeEnum.InvalidDataElementSeparator);
            /// <summary>
            /// Uses field index 0 and the InvalidComponentElementSeparator note. The text does not
            /// quote the separator.
            /// </summary>
            public static EdiError CreateInvalidComponentElementSeparatorError(Segment segment) =>
                EdiFieldErrorInitializer(segment, $"The Component Element Separator in ISA is invalid.", 0, EDIGenerator.Ack999Line.Components.IK4.ImplementationDataElementSyntaxErrorCodeEnum.InvalidCodeValue, InterchangeNote.InterchangeNoteCodeEnum.InvalidComponentElementSeparator, ErrorCodeEnum.InvalidComponentElementSeparator);
            /// <summary>
            /// Deferred delivery date problem, reported at field index 0 with its own note code and
            /// fixed text.
            /// </summary>
            public static EdiError CreateInvalidDeferredDeliveryDateError(Segment segment) =>
                EdiFieldErrorInitializer(segment, $"The Delivery Date in the deferred delivery request is invalid.", 0, EDIGenerator.Ack999Line.Components.IK4.ImplementationDataElementSyntaxErrorCodeEnum.InvalidCodeValue, InterchangeNote.InterchangeNoteCodeEnum.InvalidDeferredDeliveryDate, ErrorCodeEnum.InvalidDeferredDeliveryDate);
            /// <summary>
            /// Deferred delivery time problem, built the same way as the date error with a
            /// different note code.
            /// </summary>
            public static EdiError CreateInvalidDeferredDeliveryTimeError(Segment segment) =>
                EdiFieldErrorInitializer(segment, $"The Delivery Time in the deferred delivery request is invalid.", 0, EDIGenerator.Ack999Line.Components.IK4.ImplementationDataElementSyntaxErrorCodeEnum.InvalidCodeValue, InterchangeNote.InterchangeNoteCodeEnum.InvalidDeferredDeliveryTime, ErrorCodeEnum.InvalidDeferredDeliveryTime);
            /// <summary>
            /// Deferred delivery time code problem at field index 0, with its own note code.
            /// </summary>
            public static EdiError CreateInvalidDeferredDeliveryTimeCodeError(Segment segment) =>
                EdiFieldErrorInitializer(segment, $"The Delivery Time Code in the deferred delivery request is invalid.", 0, EDIGenerator.Ack999Line.Components.IK4.ImplementationDataElementSyntaxErrorCodeEnum.InvalidCodeValue, InterchangeNote.InterchangeNoteCodeEnum.InvalidDeferredDeliveryTimeCode, ErrorCodeEnum.InvalidDeferredDeliveryTimeCode);
            /// <summary>
            /// Grade of service code problem at field index 0. Like the other envelope builders
            /// here, its text is fixed.
            /// </summary>
            public static EdiError CreateInvalidGradeOfServiceCodeError(Segment segment) =>
                EdiFieldErrorInitializer(segment, $"The Grade of Service Code in the interchange is invalid.", 0, EDIGenerator.Ack999Line.Components.IK4.ImplementationDataElementSyntaxErrorCodeEnum.InvalidCodeValue, InterchangeNote.InterchangeNoteCodeEnum.InvalidGradeOfServiceCode, ErrorCodeEnum.InvalidGradeOfServiceCode);
        }
        
        /// <summary>
        /// SNIP level 3 balancing errors, split into Enrollments for QTY control totals and Claims
        /// for charge, payment and allowed-amount checks. The sums and comparisons are done by the
        /// callers; these methods only format the figures they receive. Enrollments and
        /// ClaimsBalancingError use the private initializers, while the other Claims methods build
        /// EdiSegmentError directly, set SNIP3 themselves and also assign Segment.
        /// </summary>
        public static class Snip3Line
        {
            /// <summary>
            /// Segment initializer for SNIP3. It is used by the Enrollments methods and by
            /// ClaimsBalancingError, which can reach it because nested classes may call private
            /// members of the class that contains them.
            /// </summary>
            private static EdiSegmentError EdiSegmentErrorInitializer(Segment segment, string description, EDIGenerator.Ack999Line.Components.IK3.ImplementationSegmentSyntaxErrorCodeEnum ImplementationErrorCode, InterchangeNote.InterchangeNoteCodeEnum? InterchangeNoteCode = null, ErrorCodeEnum errorCodeEnum = ErrorCodeEnum.Unknown) =>
                new EdiSegmentError(segment, ImplementationErrorCode, errorCodeEnum)
                { SNIPLevel = EdiErrorSnipLevel.SNIP3, Description = description, InterchangeNoteCode = InterchangeNoteCode };
            /// <summary>
            /// Field initializer for SNIP3, with the same shape as the SNIP1 and SNIP2 versions. It
            /// only stamps a different level.
            /// </summary>
            private static EdiFieldError EdiFieldErrorInitializer(Segment segment, string description, int fieldIndex, EDIGenerator.Ack999Line.Components.IK4.ImplementationDataElementSyntaxErrorCodeEnum ImplementationErrorCode, InterchangeNote.InterchangeNoteCodeEnum? InterchangeNoteCode = null, ErrorCodeEnum errorCodeEnum = ErrorCodeEnum.Unknown) =>
                new EdiFieldError(segment, fieldIndex, ImplementationErrorCode, errorCodeEnum)
                { SNIPLevel = EdiErrorSnipLevel.SNIP3, Description = description, InterchangeNoteCode = InterchangeNoteCode };
            /// <summary>
            /// Sub-field initializer for SNIP3, with the same shape as the other levels.
            /// </summary>
            private static EdiSubFieldError EdiSubFieldErrorInitializer(Segment segment, string description, int fieldIndex, int subFieldIndex, EDIGenerator.Ack999Line.Components.IK4.ImplementationDataElementSyntaxErrorCodeEnum ImplementationErrorCode, InterchangeNote.InterchangeNoteCodeEnum? InterchangeNoteCode = null, ErrorCodeEnum errorCodeEnum = ErrorCodeEnum.Unknown) =>
                new EdiSubFieldError(segment, fieldIndex, subFieldIndex, ImplementationErrorCode, errorCodeEnum)
                { SNIPLevel = EdiErrorSnipLevel.SNIP3, Description = description, InterchangeNoteCode = InterchangeNoteCode };
            /// <summary>
            /// QTY control-total errors for enrollment transactions. Each maps to IK3
            /// SegmentHasDataElementErrors on the QTY segment passed in.
            /// </summary>
            public static class Enrollments
            {
                /// <summary>
                /// expected is the QTY total and actual is the count on file. With expected 5 and
                /// actual 4, the text reads "of 5 didn't match the number of dependents on file of
                /// 4".
                /// </summary>
                public static EdiError CreateQTYIncorrectNumberOfDependentsError(Segment segment, int expected, int actual) =>
                    EdiSegmentErrorInitializer(segment, "QTY Transaction set control totals for dependents " +
                    $"of {expected} didn't match the number of dependents on file of {actual}.", 
                    EDIGenerator.Ack999Line.Components.IK3.ImplementationSegmentSyntaxErrorCodeEnum.SegmentHasDataElementErrors, errorCodeEnum: ErrorCodeEnum.QTYIncorrectNumberOfDependents);
                /// <summary>
                /// Same pattern for employees: the QTY total expected against the count actual,
                /// each with its own ErrorCodeEnum value.
                /// </summary>
                public static EdiError CreateQTYIncorrectNumberOfEmployeesError(Segment segment, int expected, int actual) =>
                    EdiSegmentErrorInitializer(segment, "QTY Transaction set control totals for employees " +
                    $"of {expected} didn't match the number of employees on file of {actual}.",
                    EDIGenerator.Ack999Line.Components.IK3.ImplementationSegmentSyntaxErrorCodeEnum.SegmentHasDataElementErrors, errorCodeEnum: ErrorCodeEnum.QTYIncorrectNumberOfEmployees);
                /// <summary>
                /// Same pattern for members. It uses the QTYIncorrectNumberOfMembers error code.
                /// </summary>
                public static EdiError CreateQTYIncorrectNumberOfMembersError(Segment segment, int expected, int actual) =>
                    EdiSegmentErrorInitializer(segment, "QTY Transaction set control totals for members " +
                    $"of {expected} didn't match the number of members on file of {actual}.",
                    EDIGenerator.Ack999Line.Components.IK3.ImplementationSegmentSyntaxErrorCodeEnum.SegmentHasDataElementErrors, errorCodeEnum: ErrorCodeEnum.QTYIncorrectNumberOfMembers);
                /// <summary>
                /// The parameter order is dependents, employees, total, but the text prints total
                /// first. For dependents 3, employees 2 and total 6, it reads "total number of
                /// members 6 isn't equal to total of employee 2 plus total number of dependents 3".
                /// </summary>
                public static EdiError CreateQTYEmployeesAndDependentsTotalMismatchError(Segment segment, int dependents, int employees, int total) =>
                    EdiSegmentErrorInitializer(segment, $"QTY Transaction set control total number of members {total} " +
                    $"isn't equal to total of employee {employees} plus total number of dependents {dependents}.",
                    EDIGenerator.Ack999Line.Components.IK3.ImplementationSegmentSyntaxErrorCodeEnum.SegmentHasDataElementErrors, errorCodeEnum: ErrorCodeEnum.QTYEmployeesAndDependentsTotalMismatch);
            }

            /// <summary>
            /// Claim and remittance balancing errors. Each is anchored at the segment the caller
            /// passes, which is the CLP, BPR, SVC or AMT segment named by the parameter.
            /// </summary>
            public static class Claims
            {
                /// <summary>
                /// Puts a literal dollar sign before each amount. A ClaimChargeAmount of 150.00m
                /// prints "$150.00", because decimal formatting keeps the scale of the value. The
                /// claim ID is quoted in single quotes.
                /// </summary>
                public static EdiError ClaimsBalancingError(Segment segment, string ClaimID, decimal ClaimChargeAmount, decimal SumOfServiceLineCharges) =>
                             EdiSegmentErrorInitializer(segment, $"The claim with the ID '{ClaimID}' does not balance. " +
                    $"The Claim Charge Amount of ${ClaimChargeAmount} " +
                    $"does not match the sum of all Service Line Charges of ${SumOfServiceLineCharges}.",
                    EDIGenerator.Ack999Line.Components.IK3.ImplementationSegmentSyntaxErrorCodeEnum.SegmentHasDataElementErrors, errorCodeEnum: ErrorCodeEnum.ClaimsBalancingError);
                /// <summary>
                /// Built directly with IK3 UnexpectedSegment and anchored at clpSegment. The text
                /// states the rule as paid plus adjustment equal to charge; for charge 100, paid 80
                /// and adjustment 15 it prints all three so the 5 gap can be seen.
                /// </summary>
                public static EdiError ServiceLineBalancingError(
                    Segment clpSegment, string claimId,
                    decimal svcCharge, decimal paid, decimal adjustment) =>
                    new EdiSegmentError(
                        clpSegment,
                        EDIGenerator.Ack999Line.Components.IK3.ImplementationSegmentSyntaxErrorCodeEnum.UnexpectedSegment, ErrorCodeEnum: ErrorCodeEnum.ServiceLineBalancingError)
                    {
                        SNIPLevel = EdiErrorSnipLevel.SNIP3,
                        Description = $"Claim ID: {claimId} — Service line does not balance. Charge: {svcCharge}, Paid: {paid}, " +
                                      $"Adjustment: {adjustment}. Total (Paid + Adj) must equal Charge.",
                        Segment = clpSegment
                    };

                /// <summary>
                /// expected is the CLP03 total and actual is the SVC charge sum worked out by the
                /// caller. Both are printed without a currency sign, unlike ClaimsBalancingError.
                /// </summary>
                public static EdiError ClaimChargeMismatch(
                    Segment clpSegment, string claimId,
                    decimal expected, decimal actual) =>
                    new EdiSegmentError(
                        clpSegment,
                        EDIGenerator.Ack999Line.Components.IK3.ImplementationSegmentSyntaxErrorCodeEnum.UnexpectedSegment, ErrorCodeEnum: ErrorCodeEnum.ClaimChargeMismatch)
                    {
                        SNIPLevel = EdiErrorSnipLevel.SNIP3,
                        Description = $"Claim ID: {claimId} — CLP03 (Total Charges) is {expected}, but sum of SVC charges is {actual}.",
                        Segment = clpSegment
                    };
                /// <summary>
                /// Reports the claim-level rule that paid plus adjustments equals total charge. For
                /// total 200, paid 150 and adjustments 40, the text shows the three figures that
                /// fail to add up.
                /// </summary>
                public static EdiError ClaimPaymentBalancingError(
                    Segment clpSegment, string claimId,
                    decimal totalCharge, decimal paid, decimal adjustments) =>
                    new EdiSegmentError(
                        clpSegment,
                        EDIGenerator.Ack999Line.Components.IK3.ImplementationSegmentSyntaxErrorCodeEnum.UnexpectedSegment, ErrorCodeEnum: ErrorCodeEnum.ClaimPaymentBalancingError)
                    {
                        SNIPLevel = EdiErrorSnipLevel.SNIP3,
                        Description = $"Claim ID: {claimId} — Paid amount ({paid}) plus adjustments " +
                                      $"({adjustments}) does not equal total charges ({totalCharge}).",
                        Segment = clpSegment
                    };
                /// <summary>
                /// Compares CLP04 with the sum of SVC03 line payments, both passed in already
                /// computed.
                /// </summary>
                public static EdiError ClaimPaymentMismatch(
                    Segment clpSegment, string claimId,
                    decimal clpPaid, decimal linePaid) =>
                    new EdiSegmentError(
                        clpSegment,
                        EDIGenerator.Ack999Line.Components.IK3.ImplementationSegmentSyntaxErrorCodeEnum.UnexpectedSegment, ErrorCodeEnum: ErrorCodeEnum.ClaimPaymentMismatch)
                    {
                        SNIPLevel = EdiErrorSnipLevel.SNIP3,
                        Description = $"Claim ID: {claimId} — CLP04 (Claim Payment) is {clpPaid}, " +
                                      $"but sum of SVC03 (service line payments) is {linePaid}.",
                        Segment = clpSegment
                    };

                /// <summary>
                /// Anchored at the BPR segment and not at a claim, so it takes no claim ID.
                /// expected is the amount the caller derived after subtracting PLB adjustments.
                /// </summary>
                public static EdiError PaymentHeaderMismatch(
                    Segment bprSegment, decimal bprAmount, decimal expected) =>
                    new EdiSegmentError(
                        bprSegment,
                        EDIGenerator.Ack999Line.Components.IK3.ImplementationSegmentSyntaxErrorCodeEnum.UnexpectedSegment, ErrorCodeEnum: ErrorCodeEnum.PaymentHeaderMismatch)
                    {
                        SNIPLevel = EdiErrorSnipLevel.SNIP3,
                        Description = $"BPR02 (Payment Amount) is {bprAmount}, " +
                                      $"but expected amount after subtracting PLB adjustments is {expected}.",
                        Segment = bprSegment
                    };
                /// <summary>
                /// Compares CLP04 with the AMT*AU amount. Both values are printed as given, next to
                /// the claim ID.
                /// </summary>
                public static EdiError ClaimAuMismatch(
                    Segment clpSegment, string claimId,
                    decimal clpPaid, decimal auPaid) =>
                    new EdiSegmentError(
                        clpSegment,
                        EDIGenerator.Ack999Line.Components.IK3.ImplementationSegmentSyntaxErrorCodeEnum.UnexpectedSegment, ErrorCodeEnum: ErrorCodeEnum.ClaimAMTSegmentAUMismatch)
                    {
                        SNIPLevel = EdiErrorSnipLevel.SNIP3,
                        Description = $"Claim ID: {claimId} — CLP04 (Claim Payment) is {clpPaid}, " +
                                      $"but AMT*AU (Actual Payment) is {auPaid}.",
                        Segment = clpSegment
                    };

                /// <summary>
                /// Anchored at the AMT segment passed as amtAuSegment, not at the claim's CLP.
                /// expectedAllowed is the paid plus patient responsibility figure worked out by the
                /// caller.
                /// </summary>
                public static EdiError AllowedMismatchClaim(
                    Segment amtAuSegment, string claimId,
                    decimal reportedAllowed, decimal expectedAllowed) =>
                    new EdiSegmentError(
                        amtAuSegment,
                        EDIGenerator.Ack999Line.Components.IK3.ImplementationSegmentSyntaxErrorCodeEnum.UnexpectedSegment, ErrorCodeEnum: ErrorCodeEnum.AllowedMismatchClaim)
                    {
                        SNIPLevel = EdiErrorSnipLevel.SNIP3,
                        Description = $"Claim ID: {claimId} — AMT*AU (Allowed Amount) is {reportedAllowed}, " +
                                      $"but expected allowed amount (Paid + Patient Responsibility) is {expectedAllowed}.",
                        Segment = amtAuSegment
                    };

                /// <summary>
                /// Line-level form, anchored at the SVC segment. The text cites AMT*B6 as the
                /// reported allowed amount.
                /// </summary>
                public static EdiError AllowedMismatchLine(
                    Segment svcSegment, string claimId,
                    decimal reportedAllowed, decimal expectedAllowed) =>
                    new EdiSegmentError(
                        svcSegment,
                        EDIGenerator.Ack999Line.Components.IK3.ImplementationSegmentSyntaxErrorCodeEnum.UnexpectedSegment, ErrorCodeEnum: ErrorCodeEnum.AllowedMismatchLine)
                    {
                        SNIPLevel = EdiErrorSnipLevel.SNIP3,
                        Description = $"Claim ID: {claimId} — AMT*B6 (Allowed Amount) is {reportedAllowed}, " +
                                      $"but expected allowed amount (Paid + Patient Responsibility) is {expectedAllowed}.",
                        Segment = svcSegment
                    };
            }

        }

        /// <summary>
        /// SNIP level 4 errors: semantic rules on element values and the order and parent links of
        /// HL segments. Most methods build the error directly and start the text with the whole
        /// segment, its elements joined by '*', so the message shows the raw segment. The HL
        /// builders use fixed field indexes for the element they describe: 1 for HL01, 2 for HL02
        /// links and loop presence, 3 for HL03 level codes, 4 for HL04.
        /// </summary>
        public static class Snip4Line
        {
            private static EdiSegmentError Snip4Initializer(Segment segment, string description, EDIGenerator.Ack999Line.Components.IK3.ImplementationSegmentSyntaxErrorCodeEnum ImplementationErrorCode, InterchangeNote.InterchangeNoteCodeEnum? InterchangeNoteCode = null, ErrorCodeEnum errorCodeEnum = ErrorCodeEnum.Unknown) =>
                new EdiSegmentError(segment, ImplementationErrorCode, errorCodeEnum)
                { SNIPLevel = EdiErrorSnipLevel.SNIP4, Description = description, InterchangeNoteCode = InterchangeNoteCode };
            public static EdiSegmentError CreateSemanticRuleViolationError(SemanticRule rule, LoopTreeNode loop, Segment segment = null)
            {
                if (loop.Data.VariableName == null)
                {
                    return new EdiSegmentError(segment,
                            EDIGenerator.Ack999Line.Components.IK3.ImplementationSegmentSyntaxErrorCodeEnum.UnexpectedSegment, ErrorCodeEnum.SemanticRuleViolation)
                    { SNIPLevel = EdiErrorSnipLevel.SNIP4, Description = $"{rule}" };
                }
                else
                {
                    return new EdiSegmentError(segment,
                        EDIGenerator.Ack999Line.Components.IK3.ImplementationSegmentSyntaxErrorCodeEnum.UnexpectedSegment, ErrorCodeEnum.SemanticRuleViolation)
                    { SNIPLevel = EdiErrorSnipLevel.SNIP4, Description = $"{rule} at loop {loop.Data.VariableName} near line {loop.LineNumber}" };
                }
            }
            /// <summary>
            /// The text is fixed and does not quote TRN04 or BPR11. Segment is also assigned in the
            /// object initializer.
            /// </summary>
            public static EdiSegmentError CreateSemanticRuleBPR11NotEqualTRNError(Segment segment) =>
                new EdiSegmentError(segment,
                EDIGenerator.Ack999Line.Components.IK3.ImplementationSegmentSyntaxErrorCodeEnum.UnexpectedSegment, ErrorCodeEnum.SemanticRuleBPR11NotEqualTRN)
                { SNIPLevel = EdiErrorSnipLevel.SNIP4, Description = "If both TRN04 and BPR11 are used, they must be identical, excluding trailing spaces.", Segment = segment };
            /// <summary>
            /// element.Ordinal is both the reported field index and the position read through
            /// segment[element.Ordinal]. With elements N3 and PO BOX 12, the text begins at "N3*PO
            /// BOX 12" and then quotes the address being rejected.
            /// </summary>
            public static EdiFieldError CreateSemanticRuleBillingProviderN3POError(Segment segment, ElementStandard element)
            {
                return new EdiFieldError(segment,
                    element.Ordinal,
                    EDIGenerator.Ack999Line.Components.IK4.ImplementationDataElementSyntaxErrorCodeEnum.InvalidCodeValue, ErrorCodeEnum.SemanticRuleBillingProviderN3POError)
                {
                    SNIPLevel = EdiErrorSnipLevel.SNIP4,
                    Description = $"at \"{string.Join("*", segment.Elements)}\" The Billing Provider Address \"{segment[element.Ordinal]}\" must be a street address.\r\n" +
                    $"Post Office Box or Lock Box addresses are to be sent in the Pay-To Address Loop (Loop ID-2010AB), if necessary.",
                    Segment = segment
                };
            }
            /// <summary>
            /// Reported at field 3, the HL03 level code. The non-consecutive billing provider check
            /// is done by the caller.
            /// </summary>
            internal static EdiError CreateMultipleNonConsecutiveBillingProviderHLViolation(Segment segment) => new EdiFieldError(segment,
                3,
                EDIGenerator.Ack999Line.Components.IK4.ImplementationDataElementSyntaxErrorCodeEnum.InvalidCodeValue, ErrorCodeEnum.MultipleNonConsecutiveBillingProviderHLViolation)
            {
                SNIPLevel = EdiErrorSnipLevel.SNIP4,
                Description = $"at \"{string.Join("*", segment.Elements)}\" Unexpected Billing Provider Hierarchical Level was found non consecutive to the original one in the same transaction set.",
                Segment = segment
            };
            /// <summary>
            /// HL01 at field 1, mapped to InvalidCharacterInDataElement. The caller decides that
            /// the value is not numeric.
            /// </summary>
            internal static EdiError CreateHL01NonNumericViolation(Segment segment) => new EdiFieldError(segment,
                1,
                EDIGenerator.Ack999Line.Components.IK4.ImplementationDataElementSyntaxErrorCodeEnum.InvalidCharacterInDataElement, ErrorCodeEnum.HL01NonNumericViolation)
            {
                SNIPLevel = EdiErrorSnipLevel.SNIP4,
                Description = $"at \"{string.Join("*", segment.Elements)}\" Only numeric values are allowed in HL01.",
                Segment = segment
            };
            /// <summary>
            /// Also at field 1 with InvalidCharacterInDataElement, but with its own ErrorCodeEnum
            /// value, HL01NonPositiveViolation, so reports can tell it apart from the non-numeric
            /// case.
            /// </summary>
            internal static EdiError CreateHL01NonPositiveViolation(Segment segment) => new EdiFieldError(segment,
                1,
                EDIGenerator.Ack999Line.Components.IK4.ImplementationDataElementSyntaxErrorCodeEnum.InvalidCharacterInDataElement, ErrorCodeEnum.HL01NonPositiveViolation)
            {
                SNIPLevel = EdiErrorSnipLevel.SNIP4,
                Description = $"at \"{string.Join("*", segment.Elements)}\" Only numeric values are allowed in HL01.",
                Segment = segment
            };
            /// <summary>
            /// HL01 sequence break, mapped to ImplementationPatternMatchFailure. A sequence 1, 2, 4
            /// would be reported on the HL whose HL01 is 4.
            /// </summary>
            internal static EdiError CreateHL01NotInSequenceViolation(Segment segment) => new EdiFieldError(segment,
                1,
                EDIGenerator.Ack999Line.Components.IK4.ImplementationDataElementSyntaxErrorCodeEnum.ImplementationPatternMatchFailure, ErrorCodeEnum.HL01NotInSequenceViolation)
            {
                SNIPLevel = EdiErrorSnipLevel.SNIP4,
                Description = $"at \"{string.Join("*", segment.Elements)}\" HL01 is not in sequence, The first HL01 within each ST-SE envelope must begin with “1”, and be incremented by one each time an HL is used in the transaction.",
                Segment = segment
            };
            /// <summary>
            /// Reported on the first HL of an ST-SE envelope when its HL01 is not 1. It shares the
            /// pattern-match IK4 code with the sequence error.
            /// </summary>
            internal static EdiError CreateFirstHL01DoesntStartAtOneViolation(Segment segment) => new EdiFieldError(segment,
                1,
                EDIGenerator.Ack999Line.Components.IK4.ImplementationDataElementSyntaxErrorCodeEnum.ImplementationPatternMatchFailure, ErrorCodeEnum.FirstHL01DoesntStartAtOneViolation)
            {
                SNIPLevel = EdiErrorSnipLevel.SNIP4,
                Description = $"at \"{string.Join("*", segment.Elements)}\" The first HL01 within each ST-SE envelope must begin with “1”, and be incremented by one each time an HL is used in the transaction.",
                Segment = segment
            };
            /// <summary>
            /// HL03 check at field 3. The text says a dependent loop was expected after the
            /// previous HL, where a subscriber loop was found instead.
            /// </summary>
            internal static EdiError CreateInvalidHL03ExpectedDependent(Segment segment) => new EdiFieldError(segment,
                3,
                EDIGenerator.Ack999Line.Components.IK4.ImplementationDataElementSyntaxErrorCodeEnum.ImplementationPatternMatchFailure, ErrorCodeEnum.InvalidHL03ExpectedDependent)
            {
                SNIPLevel = EdiErrorSnipLevel.SNIP4,
                Description = $"at \"{string.Join("*", segment.Elements)}\" Previous HL Indicates that there must be a dependent Loop rather than another subscriber loop.",
                Segment = segment
            };
            /// <summary>
            /// HL03 check at field 3, the opposite case: the previous HL requires a subscriber
            /// loop.
            /// </summary>
            internal static EdiError CreateInvalidHL03ExpectedSubscriber(Segment segment) => new EdiFieldError(segment,
                3,
                EDIGenerator.Ack999Line.Components.IK4.ImplementationDataElementSyntaxErrorCodeEnum.ImplementationPatternMatchFailure, ErrorCodeEnum.InvalidHL03ExpectedSubscriber)
            {
                SNIPLevel = EdiErrorSnipLevel.SNIP4,
                Description = $"at \"{string.Join("*", segment.Elements)}\" Previous HL Indicates that there must be a Subscriber Loop.",
                Segment = segment
            };
            /// <summary>
            /// HL03 check at field 3 for a level code that matches none of billing provider,
            /// subscriber or patient.
            /// </summary>
            internal static EdiError CreateInvalidHL03Value(Segment segment) => new EdiFieldError(segment,
                3,
                EDIGenerator.Ack999Line.Components.IK4.ImplementationDataElementSyntaxErrorCodeEnum.ImplementationPatternMatchFailure, ErrorCodeEnum.InvalidHL03Value)
            {
                SNIPLevel = EdiErrorSnipLevel.SNIP4,
                Description = $"at \"{string.Join("*", segment.Elements)}\" Invalid HL Value, could not be identified as billing provider, subscriber or patient.",
                Segment = segment
            };
            /// <summary>
            /// HL03 check at field 3 for a dependent level that appears with no subscriber above
            /// it.
            /// </summary>
            internal static EdiError CreateInvalidHL03OrphanDependent(Segment segment) => new EdiFieldError(segment,
                3,
                EDIGenerator.Ack999Line.Components.IK4.ImplementationDataElementSyntaxErrorCodeEnum.ImplementationPatternMatchFailure, ErrorCodeEnum.InvalidHL03OrphanDependent)
            {
                SNIPLevel = EdiErrorSnipLevel.SNIP4,
                Description = $"at \"{string.Join("*", segment.Elements)}\" Invalid Orphan dependent loop without a subscriber.",
                Segment = segment
            };
            /// <summary>
            /// Reported at field 4 (HL04). A dependent's HL04 must be zero, so any other value
            /// triggers this.
            /// </summary>
            internal static EdiError CreateInvalidHL04DependentCantHaveSubordinates(Segment segment) => new EdiFieldError(segment,
                4,
                EDIGenerator.Ack999Line.Components.IK4.ImplementationDataElementSyntaxErrorCodeEnum.ImplementationPatternMatchFailure, ErrorCodeEnum.InvalidHL04DependentCantHaveSubordinates)
            {
                SNIPLevel = EdiErrorSnipLevel.SNIP4,
                Description = $"at \"{string.Join("*", segment.Elements)}\" Invalid HL04 value, can't be non zero, Dependents can't have Subordinates.",
                Segment = segment
            };
            /// <summary>
            /// Reported at field 2 (HL02) when a dependent's parent number is not the HL01 of the
            /// last subscriber.
            /// </summary>
            internal static EdiError CreateInvalidHL02DependentMustReferenceParent(Segment segment) => new EdiFieldError(segment,
                2,
                EDIGenerator.Ack999Line.Components.IK4.ImplementationDataElementSyntaxErrorCodeEnum.ImplementationPatternMatchFailure, ErrorCodeEnum.InvalidHL02DependentMustReferenceParent)
            {
                SNIPLevel = EdiErrorSnipLevel.SNIP4,
                Description = $"at \"{string.Join("*", segment.Elements)}\" Invalid HL02 value, Dependents HL02 does not reference the last subscriber node HL01 properly.",
                Segment = segment
            };
            /// <summary>
            /// Reported at field 2 when a subscriber's HL02 does not point to a billing provider
            /// HL01.
            /// </summary>
            internal static EdiError CreateInvalidHL02SubscriberMustReferenceBillingProviderHL(Segment segment) => new EdiFieldError(segment,
                2,
                EDIGenerator.Ack999Line.Components.IK4.ImplementationDataElementSyntaxErrorCodeEnum.ImplementationPatternMatchFailure, ErrorCodeEnum.InvalidHL02SubscriberMustReferenceBillingProviderHL)
            {
                SNIPLevel = EdiErrorSnipLevel.SNIP4,
                Description = $"at \"{string.Join("*", segment.Elements)}\" Invalid HL02 value, Subscriber HL02 does not reference a valid billing provider HL01.",
                Segment = segment
            };
            /// <summary>
            /// Reported at field 2 for a subscriber that has neither a 2300 loop nor dependents.
            /// </summary>
            internal static EdiError CreateInvalidHLSubscriberWithout2300(Segment segment) => new EdiFieldError(segment,
                2,
                EDIGenerator.Ack999Line.Components.IK4.ImplementationDataElementSyntaxErrorCodeEnum.ImplementationPatternMatchFailure, ErrorCodeEnum.InvalidHLSubscriberWithout2300)
            {
                SNIPLevel = EdiErrorSnipLevel.SNIP4,
                Description = $"at \"{string.Join("*", segment.Elements)}\" Invalid HL Subscriber does not have 2300 loop or dependents.",
                Segment = segment
            };
            /// <summary>
            /// Reported at field 2 when a subscriber that already has a 2300 loop is followed by
            /// dependents.
            /// </summary>
            internal static EdiError CreateInvalidHLSubscriberWith2300ThenDependent(Segment segment) => new EdiFieldError(segment,
                2,
                EDIGenerator.Ack999Line.Components.IK4.ImplementationDataElementSyntaxErrorCodeEnum.ImplementationPatternMatchFailure, ErrorCodeEnum.InvalidHLSubscriberWith2300ThenDependent)
            {
                SNIPLevel = EdiErrorSnipLevel.SNIP4,
                Description = $"at \"{string.Join("*", segment.Elements)}\" Invalid HL values, a Subscriber with 2300 loop can't be followed by dependents",
                Segment = segment
            };
            /// <summary>
            /// Reported at field 2 for a dependent with no 2300 loop.
            /// </summary>
            internal static EdiError CreateInvalidHLDependentWithout2300(Segment segment) => new EdiFieldError(segment,
                2,
                EDIGenerator.Ack999Line.Components.IK4.ImplementationDataElementSyntaxErrorCodeEnum.ImplementationPatternMatchFailure, ErrorCodeEnum.InvalidHLDependentWithout2300)
            {
                SNIPLevel = EdiErrorSnipLevel.SNIP4,
                Description = $"at \"{string.Join("*", segment.Elements)}\" All Dependents must have a 2300 loop in them",
                Segment = segment
            };
            /// <summary>
            /// Segment-level error. The limit of 3 CRC segments per 2400 loop appears only in the
            /// fixed text; the count is checked by the caller. Unlike the methods around it, it
            /// does not assign Segment in the object initializer.
            /// </summary>
            internal static EdiError CreateInvalidCRCSegmentsCountInTheSame2400Loop(Segment segment) => new EdiSegmentError(
                segment,
                EDIGenerator.Ack999Line.Components.IK3.ImplementationSegmentSyntaxErrorCodeEnum.UnexpectedSegment, ErrorCodeEnum: ErrorCodeEnum.InvalidCRCSegmentsCountInTheSame2400Loop)
            {
                SNIPLevel = EdiErrorSnipLevel.SNIP4,
                Description = $"The maximum number of CRC segments which can occur per Loop ID 2400 is 3. Submitters are free to mix and match the three types of service line level CRC segments shown in this implementation guide to meet their billing or reporting needs but no more than a total of 3 CRC segments per Loop ID-2400 are allowed"
            };
            /// <summary>
            /// Reads segment[element.Ordinal] and uses element.Ordinal as the field index. The
            /// nine-digit rule appears only in the text; the check belongs to the caller.
            /// </summary>
            public static EdiFieldError CreateSemanticRuleEIIdNotValidError(Segment segment, ElementStandard element)
            {
                return new EdiFieldError(segment,
                    element.Ordinal,
                    EDIGenerator.Ack999Line.Components.IK4.ImplementationDataElementSyntaxErrorCodeEnum.InvalidCodeValue, ErrorCodeEnum.SemanticRuleEIIdNotValidError)
                {
                    SNIPLevel = EdiErrorSnipLevel.SNIP4,
                    Description = $"at \"{string.Join("*", segment.Elements)}\" The Employer's Identification Number \"{segment[element.Ordinal]}\" must be exactly nine digits with no separators.",
                    Segment = segment
                };
            }
            /// <summary>
            /// The count check lets the message be built when the segment has no element at
            /// element.Ordinal. For a segment with 3 elements and Ordinal 3, EMPTY is printed in
            /// quotes in place of the value.
            /// </summary>
            public static EdiFieldError CreateSemanticRuleSYIdNotValidError(Segment segment, ElementStandard element)
            {
                return new EdiFieldError(segment,
                    element.Ordinal,
                    EDIGenerator.Ack999Line.Components.IK4.ImplementationDataElementSyntaxErrorCodeEnum.InvalidCodeValue, ErrorCodeEnum.SemanticRuleSYIdNotValidError)
                {
                    SNIPLevel = EdiErrorSnipLevel.SNIP4,
                    Description = $"at \"{string.Join("*", segment.Elements)}\" The Social Security Number \"{(segment.Elements.Count <= element.Ordinal ? "\"EMPTY\"" : segment[element.Ordinal])}\" must be exactly nine digits with no separators.",
                    Segment = segment
                };
            }
            /// <summary>
            /// UPIN value error at element.Ordinal. The two allowed shapes, X99999 and XXX999,
            /// appear only in the text.
            /// </summary>
            public static EdiFieldError CreateSemanticRule1GIdNotValidError(Segment segment, ElementStandard element)
            {
                return new EdiFieldError(segment,
                    element.Ordinal,
                    EDIGenerator.Ack999Line.Components.IK4.ImplementationDataElementSyntaxErrorCodeEnum.InvalidCodeValue, ErrorCodeEnum.SemanticRule1GIdNotValidError)
                {
                    SNIPLevel = EdiErrorSnipLevel.SNIP4,
                    Description = $"at \"{string.Join("*", segment.Elements)}\" The Provider UPIN Number \"{segment[element.Ordinal]}\" must be formatted as either X99999 or XXX999.",
                    Segment = segment
                };
            }
            /// <summary>
            /// REF02 value for a REF01 of 4N. The text quotes the value found and lists 1 to 7 as
            /// allowed.
            /// </summary>
            public static EdiFieldError CreateSemanticRule4NIdNotValidError(Segment segment, ElementStandard element)
            {
                return new EdiFieldError(segment,
                    element.Ordinal,
                    EDIGenerator.Ack999Line.Components.IK4.ImplementationDataElementSyntaxErrorCodeEnum.InvalidCodeValue, ErrorCodeEnum.SemanticRule4NIdNotValidError)
                {
                    SNIPLevel = EdiErrorSnipLevel.SNIP4,
                    Description = $"at \"{string.Join("*", segment.Elements)}\" When REF01 is 4N (Special Payment Reference Number), value found \"{segment[element.Ordinal]}\" while allowed values for REF02 are (1, 2, 3, 4, 5, 6, 7).",
                    Segment = segment
                };
            }
            /// <summary>
            /// REF02 value for a REF01 of F5. The text lists Y and N but does not quote the value
            /// found.
            /// </summary>
            public static EdiFieldError CreateSemanticRuleF5IdNotValidError(Segment segment, ElementStandard element)
            {
                return new EdiFieldError(segment,
                    element.Ordinal,
                    EDIGenerator.Ack999Line.Components.IK4.ImplementationDataElementSyntaxErrorCodeEnum.InvalidCodeValue, ErrorCodeEnum.SemanticRuleF5IdNotValidError)
                {
                    SNIPLevel = EdiErrorSnipLevel.SNIP4,
                    Description = $"at \"{string.Join("*", segment.Elements)}\" When REF01 is F5 (Medicare Version Code), allowed values for REF02 are (Y, N).",
                    Segment = segment
                };
            }
            /// <summary>
            /// REF02 value for a REF01 of T4, where only Y is allowed. The value found is not
            /// quoted.
            /// </summary>
            public static EdiFieldError CreateSemanticRuleT4IdNotValidError(Segment segment, ElementStandard element)
            {
                return new EdiFieldError(segment,
                    element.Ordinal,
                    EDIGenerator.Ack999Line.Components.IK4.ImplementationDataElementSyntaxErrorCodeEnum.InvalidCodeValue, ErrorCodeEnum.SemanticRuleT4IdNotValidError)
                {
                    SNIPLevel = EdiErrorSnipLevel.SNIP4,
                    Description = $"at \"{string.Join("*", segment.Elements)}\" When REF01 is T4 (Signal Code), allowed value for REF02 is Y.",
                    Segment = segment
                };
            }
            /// <summary>
            /// Phone number error at element.Ordinal. The text quotes the value and asks for the
            /// ten-digit AAABBBCCCC form.
            /// </summary>
            public static EdiFieldError CreateSemanticRulePhoneNumberNotValidError(Segment segment, ElementStandard element)
            {
                return new EdiFieldError(segment,
                    element.Ordinal,
                    EDIGenerator.Ack999Line.Components.IK4.ImplementationDataElementSyntaxErrorCodeEnum.InvalidCodeValue, ErrorCodeEnum.SemanticRulePhoneNumberNotValidError)
                {
                    SNIPLevel = EdiErrorSnipLevel.SNIP4,
                    Description = $"at \"{string.Join("*", segment.Elements)}\" The telephone number \"{segment[element.Ordinal]}\" must be in the format AAABBBCCCC, without long distance access numbers or non-numeric extensions.",
                    Segment = segment
                };
            }
            /// <summary>
            /// Phone extension error at element.Ordinal. The text quotes the value and says it must
            /// be numeric.
            /// </summary>
            public static EdiFieldError CreateSemanticRuleExtensionNotValidError(Segment segment, ElementStandard element)
            {
                return new EdiFieldError(segment,
                    element.Ordinal,
                    EDIGenerator.Ack999Line.Components.IK4.ImplementationDataElementSyntaxErrorCodeEnum.InvalidCodeValue, ErrorCodeEnum.SemanticRuleExtensionNotValidError)
                {
                    SNIPLevel = EdiErrorSnipLevel.SNIP4,
                    Description = $"at \"{string.Join("*", segment.Elements)}\" The telephone extension \"{segment[element.Ordinal]}\" must be a numeric value.",
                    Segment = segment
                };
            }
            /// <summary>
            /// Reported at element.Ordinal, which the caller picks from PWK05 or PWK06. The PWK02
            /// codes that require them are listed only in the text.
            /// </summary>
            public static EdiFieldError CreateSemanticRulePWK0506Violation(Segment segment, ElementStandard element) => new EdiFieldError(segment,
                element.Ordinal,
                EDIGenerator.Ack999Line.Components.IK4.ImplementationDataElementSyntaxErrorCodeEnum.InvalidCodeValue, ErrorCodeEnum.SemanticRulePWK0506Violation)
            {
                SNIPLevel = EdiErrorSnipLevel.SNIP4,
                Description = $"at \"{string.Join("*", segment.Elements)}\" PAPERWORK PWK 05/06 (Identification Code Qualifier/ Identification Code) are required when PWK02 has one of the following values (\"BM\", \"EL\", \"EM\", \"FX\", \"FT\").",
                Segment = segment
            };
            /// <summary>
            /// Segment-level error for an HI segment with a decimal point in an ICD code. The
            /// caller finds the decimal point.
            /// </summary>
            public static EdiSegmentError CreateSemanticRuleHIDecimalPointViolation(Segment segment) => new EdiSegmentError(segment,
                EDIGenerator.Ack999Line.Components.IK3.ImplementationSegmentSyntaxErrorCodeEnum.SegmentHasDataElementErrors, ErrorCodeEnum.SemanticRuleHIDecimalPointViolation)
            {
                SNIPLevel = EdiErrorSnipLevel.SNIP4,
                Description = $"at \"{string.Join("*", segment.Elements)}\" HI Segment Do not transmit the decimal point for ICD codes. The decimal point is implied.",
                Segment = segment
            };
            /// <summary>
            /// Segment-level form of the HL01 checks above, used when a single error covers both
            /// non-numeric and non-positive values.
            /// </summary>
            public static EdiSegmentError CreateHL01NonNumericOrNonPositiveViolation(Segment segment) => new EdiSegmentError(segment,
                EDIGenerator.Ack999Line.Components.IK3.ImplementationSegmentSyntaxErrorCodeEnum.SegmentHasDataElementErrors, ErrorCodeEnum.HL01NonNumericOrNonPositiveViolation)
            {
                SNIPLevel = EdiErrorSnipLevel.SNIP4,
                Description = $"at \"{string.Join("*", segment.Elements)}\" HL01 must be a numeric and positive value.",
                Segment = segment
            };
            /// <summary>
            /// Segment-level HL02 link check for a receiver level, HL03 21, that must reference the
            /// source HL01 of HL03 20.
            /// </summary>
            public static EdiSegmentError CreateInvalidHL02ReceiverMustReferenceSource(Segment segment) => new EdiSegmentError(segment,
                EDIGenerator.Ack999Line.Components.IK3.ImplementationSegmentSyntaxErrorCodeEnum.SegmentHasDataElementErrors, ErrorCodeEnum.InvalidHL02ReceiverMustReferenceSource)
            {
                SNIPLevel = EdiErrorSnipLevel.SNIP4,
                Description = $"at \"{string.Join("*", segment.Elements)}\" HL02 for HL03 '21' (Receiver) must reference the source HL01 ('20').",
                Segment = segment
            };
            /// <summary>
            /// Segment-level order check: a dependent level, HL03 23, must not come before a
            /// subscriber level, HL03 22, in the same hierarchy.
            /// </summary>
            public static EdiSegmentError CreateInvalidHL03DependentPrecedesSubscriber(Segment segment) => new EdiSegmentError(segment,
                EDIGenerator.Ack999Line.Components.IK3.ImplementationSegmentSyntaxErrorCodeEnum.SegmentHasDataElementErrors, ErrorCodeEnum.InvalidHL03DependentPrecedesSubscriber)
            {
                SNIPLevel = EdiErrorSnipLevel.SNIP4,
                Description = $"at \"{string.Join("*", segment.Elements)}\" HL03 '23' (Dependent) cannot precede an HL03 '22' (Subscriber) in the same hierarchy.",
                Segment = segment
            };
            /// <summary>
            /// Segment-level error tied to the segment passed in, since the EQ segment it reports
            /// is absent and cannot be the anchor.
            /// </summary>
            public static EdiSegmentError CreateMissingMandatoryEQSegmentViolation(Segment segment) => new EdiSegmentError(segment,
                EDIGenerator.Ack999Line.Components.IK3.ImplementationSegmentSyntaxErrorCodeEnum.SegmentHasDataElementErrors, ErrorCodeEnum.MissingMandatoryEQSegmentViolation)
            {
                SNIPLevel = EdiErrorSnipLevel.SNIP4,
                Description = $"at \"{string.Join("*", segment.Elements)}\" The mandatory EQ segment is missing in the 271 response.",
                Segment = segment
            };
            /// <summary>
            /// Duplicate REF01 code with the loop name fixed as 2100B in the text.
            /// </summary>
            public static EdiSegmentError CreateDuplicateREF01In2100BLoop(Segment segment) => new EdiSegmentError(
                    segment,
                    EDIGenerator.Ack999Line.Components.IK3.ImplementationSegmentSyntaxErrorCodeEnum.SegmentHasDataElementErrors, ErrorCodeEnum.DuplicateREF01In2100BLoop)
            {
                SNIPLevel = EdiErrorSnipLevel.SNIP4,
                Description = $"at \"{string.Join("*", segment.Elements)}\" Duplicate REF01 code found in 2100B loop.",
                Segment = segment
            };
            /// <summary>
            /// General form of the duplicate REF01 error. LoopId is printed as given, so any loop
            /// can be named.
            /// </summary>
            public static EdiSegmentError CreateDuplicateREF01InLoop(Segment segment, string LoopId) => new EdiSegmentError(
                    segment,
                    EDIGenerator.Ack999Line.Components.IK3.ImplementationSegmentSyntaxErrorCodeEnum.SegmentHasDataElementErrors, ErrorCodeEnum.DuplicateREF01InLoop)
            {
                SNIPLevel = EdiErrorSnipLevel.SNIP4,
                Description = $"at \"{string.Join("*", segment.Elements)}\" Duplicate REF01 code found at loop {LoopId}.",
                Segment = segment
            };
            /// <summary>
            /// Segment-level error for a TRN segment in 2000C when the subscriber is not the
            /// patient. The caller decides that relationship.
            /// </summary>
            public static EdiSegmentError CreateInvalidTRNIn2000CWhenSubscriberIsNotPatient(Segment segment) => new EdiSegmentError(segment,
                EDIGenerator.Ack999Line.Components.IK3.ImplementationSegmentSyntaxErrorCodeEnum.SegmentHasDataElementErrors, ErrorCodeEnum.InvalidTRNIn2000CWhenSubscriberIsNotPatient)
            {
                SNIPLevel = EdiErrorSnipLevel.SNIP4,
                Description = $"at \"{string.Join("*", segment.Elements)}\" TRN segment should not be present in 2000C when the subscriber is not the patient.",
                Segment = segment
            };
            /// <summary>
            /// Segment-level error for an EQ segment that has both EQ01 and EQ02 present.
            /// </summary>
            public static EdiSegmentError CreateInvalidEQ01AndEQ02BothPresentError(Segment segment) => new EdiSegmentError(
                    segment,
                    EDIGenerator.Ack999Line.Components.IK3.ImplementationSegmentSyntaxErrorCodeEnum.SegmentHasDataElementErrors, ErrorCodeEnum.InvalidEQ01AndEQ02BothPresentError)
            {
                SNIPLevel = EdiErrorSnipLevel.SNIP4,
                Description = $"at \"{string.Join("*", segment.Elements)}\" Both EQ01 and EQ02 are present, only one should be sent.",
                Segment = segment
            };
        }
        
        /// <summary>
        /// SNIP level 5 code-set errors for states, postal codes, country codes and subdivision
        /// codes. Each builds an EdiFieldError at element.Ordinal with InvalidCodeValue. It quotes
        /// the whole segment joined by '*' and then the rejected value read through
        /// segment[element.Ordinal]; whether the value is valid is decided by the caller.
        /// </summary>
        public static class Snip5Line
        {
            /// <summary>
            /// State code error. The text limits valid values to US and Canadian states.
            /// </summary>
            public static EdiFieldError CreateSemanticRuleStateNotValidError(Segment segment, ElementStandard element)
            {
                return new EdiFieldError(segment,
                    element.Ordinal,
                    EDIGenerator.Ack999Line.Components.IK4.ImplementationDataElementSyntaxErrorCodeEnum.InvalidCodeValue, ErrorCodeEnum.SemanticRuleStateNotValidError)
                {
                    SNIPLevel = EdiErrorSnipLevel.SNIP5,
                    Description = $"at \"{string.Join("*", segment.Elements)}\" The state \"{segment[element.Ordinal]}\" is not a valid US or Canada State.",
                    Segment = segment
                };
            }
            /// <summary>
            /// Postal code error, with the same US or Canada wording as the state error.
            /// </summary>
            public static EdiFieldError CreateSemanticRuleZipCodeNotValidError(Segment segment, ElementStandard element)
            {
                return new EdiFieldError(segment,
                    element.Ordinal,
                    EDIGenerator.Ack999Line.Components.IK4.ImplementationDataElementSyntaxErrorCodeEnum.InvalidCodeValue, ErrorCodeEnum.SemanticRuleZipCodeNotValidError)
                {
                    SNIPLevel = EdiErrorSnipLevel.SNIP5,
                    Description = $"at \"{string.Join("*", segment.Elements)}\" The Zip code \"{segment[element.Ordinal]}\" is not a valid US or canada Zip code.",
                    Segment = segment
                };
            }
            /// <summary>
            /// Country code error. The text cites ISO 3166 part 1.
            /// </summary>
            public static EdiFieldError CreateSemanticRuleCountryCodeNotValidError(Segment segment, ElementStandard element)
            {
                return new EdiFieldError(segment,
                    element.Ordinal,
                    EDIGenerator.Ack999Line.Components.IK4.ImplementationDataElementSyntaxErrorCodeEnum.InvalidCodeValue, ErrorCodeEnum.SemanticRuleCountryCodeNotValidError)
                {
                    SNIPLevel = EdiErrorSnipLevel.SNIP5,
                    Description = $"at \"{string.Join("*", segment.Elements)}\" The Country code \"{segment[element.Ordinal]}\" is not a valid ISO 3166 part 1 Country Code.",
                    Segment = segment
                };
            }
            /// <summary>
            /// Subdivision code error. The text cites ISO 3166 part 2.
            /// </summary>
            public static EdiFieldError CreateSemanticRuleSubDivisionCodeNotValidError(Segment segment, ElementStandard element)
            {
                return new EdiFieldError(segment,
                    element.Ordinal,
                    EDIGenerator.Ack999Line.Components.IK4.ImplementationDataElementSyntaxErrorCodeEnum.InvalidCodeValue, ErrorCodeEnum.SemanticRuleSubDivisionCodeNotValidError)
                {
                    SNIPLevel = EdiErrorSnipLevel.SNIP5,
                    Description = $"at \"{string.Join("*", segment.Elements)}\" The Subdivision code \"{segment[element.Ordinal]}\" is not a valid ISO 3166 part 2 Subdivision Code.",
                    Segment = segment
                };
            }
        }

        /// <summary>
        /// General syntax-rule errors whose text comes from the caller. They are stamped SNIP2
        /// despite the class name, and they always use ErrorCodeEnum.X12SyntaxRuleError whatever
        /// IK3 code is passed.
        /// </summary>
        public static class X12SyntaxLine
        {
            /// <summary>
            /// Builds the EdiSegmentError directly with the caller's description and IK3 code.
            /// Every result shares the single X12SyntaxRuleError code, so only the IK3 code and the
            /// text tell one syntax rule from another.
            /// </summary>
            public static EdiSegmentError CreateX12SyntaxRuleError(Segment segment, string description, EDIGenerator.Ack999Line.Components.IK3.ImplementationSegmentSyntaxErrorCodeEnum ImplementationErrorCode, InterchangeNote.InterchangeNoteCodeEnum? InterchangeNoteCode = null) =>
                                            new EdiSegmentError(segment, ImplementationErrorCode, ErrorCodeEnum: ErrorCodeEnum.X12SyntaxRuleError)
                                            { SNIPLevel = EdiErrorSnipLevel.SNIP2, Description = description };
        }
    }
}
