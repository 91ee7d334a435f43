/*
 * Maps interchange note conditions to three-digit string codes. Each condition is an enum member
 * carrying a readable Description label, and a static lookup table pairs each member with its
 * code. Callers pass an enum value to GetCode and get the code string back. The Description text
 * and the three-digit code are kept separately, so changing one does not change the other.
 */
using System.Collections.Generic;
using System.ComponentModel;

namespace DaldeLio
{
    public class InterchangeNote
    {
        /// <summary>
        /// Only NoError has an explicit value of 0; every later member takes the previous value
        /// plus one, ending with InvalidGradeOfServiceCode at 31. Inserting or reordering members
        /// shifts these integers, but the codes in the lookup table below are keyed by member, not
        /// by integer.
        /// </summary>
        public enum InterchangeNoteCodeEnum
        {
            /// <summary>
            /// The Description attribute from System.ComponentModel holds display text only;
            /// GetCode does not read it.
            /// </summary>
            [Description("No Error")]
            NoError = 0,

            [Description("Header/Trailer Control Number Mismatch")]
            HeaderTrailerControlNumberMismatch,

            [Description("Unsupported Control Standards Identifier")]
            UnsupportedControlStandardsIdentifier,

            [Description("Unsupported Controls Version")]
            UnsupportedControlsVersion,

            [Description("Invalid Segment Terminator")]
            InvalidSegmentTerminator,

            [Description("Invalid Sender Interchange ID Qualifier")]
            InvalidSenderInterchangeIdQualifier,

            [Description("Invalid Sender Interchange ID")]
            InvalidSenderInterchangeId,

            [Description("Invalid Receiver Interchange ID Qualifier")]
            InvalidReceiverInterchangeIdQualifier,

            [Description("Invalid Receiver Interchange ID")]
            InvalidReceiverInterchangeId,

            [Description("Unknown Receiver Interchange ID")]
            UnknownReceiverInterchangeId,

            [Description("Invalid Authorization Info Qualifier")]
            InvalidAuthorizationInfoQualifier,

            [Description("Invalid Authorization Info")]
            InvalidAuthorizationInfo,

            [Description("Invalid Security Info Qualifier")]
            InvalidSecurityInfoQualifier,

            [Description("Invalid Security Info")]
            InvalidSecurityInfo,

            [Description("Invalid Interchange Date")]
            InvalidInterchangeDate,

            [Description("Invalid Interchange Time")]
            InvalidInterchangeTime,

            [Description("Invalid Interchange Standards Identifier")]
            InvalidInterchangeStandardsIdentifier,

            [Description("Invalid Interchange Version ID")]
            InvalidInterchangeVersionId,

            [Description("Invalid Interchange Control Number")]
            InvalidInterchangeControlNumber,

            [Description("Invalid Acknowledgment Requested")]
            InvalidAcknowledgmentRequested,

            [Description("Invalid Test Indicator")]
            InvalidTestIndicator,

            [Description("Invalid Included Groups Count")]
            InvalidIncludedGroupsCount,

            [Description("Invalid Control Structure")]
            InvalidControlStructure,

            [Description("Premature End of File")]
            PrematureEndOfFile,

            [Description("Invalid Interchange Content")]
            InvalidInterchangeContent,

            [Description("Duplicate Interchange Control Number")]
            DuplicateInterchangeControlNumber,

            [Description("Invalid Data Element Separator")]
            InvalidDataElementSeparator,

            [Description("Invalid Component Element Separator")]
            InvalidComponentElementSeparator,

            [Description("Invalid Deferred Delivery Date")]
            InvalidDeferredDeliveryDate,

            [Description("Invalid Deferred Delivery Time")]
            InvalidDeferredDeliveryTime,

            [Description("Invalid Deferred Delivery Time Code")]
            InvalidDeferredDeliveryTimeCode,

            [Description("Invalid Grade of Service Code")]
            InvalidGradeOfServiceCode
        }

        /// <summary>
        /// Static and read-only, so the table is built once and shared by all callers. It has one
        /// entry for each of the 32 enum members, and each code's numeric value matches its
        /// member's integer value: InvalidSegmentTerminator is 4 and maps to "004". A new enum
        /// member needs its own entry here, or GetCode falls back to "Unknown code" for it.
        /// </summary>
        private static readonly Dictionary<InterchangeNoteCodeEnum, string> _noteCodes
            = new Dictionary<InterchangeNoteCodeEnum, string>
        {
            { InterchangeNoteCodeEnum.NoError, "000" },
            { InterchangeNoteCodeEnum.HeaderTrailerControlNumberMismatch, "001" },
            { InterchangeNoteCodeEnum.UnsupportedControlStandardsIdentifier, "002" },
            { InterchangeNoteCodeEnum.UnsupportedControlsVersion, "003" },
            { InterchangeNoteCodeEnum.InvalidSegmentTerminator, "004" },
            { InterchangeNoteCodeEnum.InvalidSenderInterchangeIdQualifier, "005" },
            { InterchangeNoteCodeEnum.InvalidSenderInterchangeId, "006" },
            { InterchangeNoteCodeEnum.InvalidReceiverInterchangeIdQualifier, "007" },
            { InterchangeNoteCodeEnum.InvalidReceiverInterchangeId, "008" },
            { InterchangeNoteCodeEnum.UnknownReceiverInterchangeId, "009" },
            { InterchangeNoteCodeEnum.InvalidAuthorizationInfoQualifier, "010" },
            { InterchangeNoteCodeEnum.InvalidAuthorizationInfo, "011" },
            { InterchangeNoteCodeEnum.InvalidSecurityInfoQualifier, "012" },
            { InterchangeNoteCodeEnum.InvalidSecurityInfo, "013" },
            { InterchangeNoteCodeEnum.InvalidInterchangeDate, "014" },
            { InterchangeNoteCodeEnum.InvalidInterchangeTime, "015" },
            { InterchangeNoteCodeEnum.InvalidInterchangeStandardsIdentifier, "016" },
            { InterchangeNoteCodeEnum.InvalidInterchangeVersionId, "017" },
            { InterchangeNoteCodeEnum.InvalidInterchangeControlNumber, "018" },
            { InterchangeNoteCodeEnum.InvalidAcknowledgmentRequested, "019" },
            { InterchangeNoteCodeEnum.InvalidTestIndicator, "020" },
            { InterchangeNoteCodeEnum.InvalidIncludedGroupsCount, "021" },
            { InterchangeNoteCodeEnum.InvalidControlStructure, "022" },
            { InterchangeNoteCodeEnum.PrematureEndOfFile, "023" },
            { InterchangeNoteCodeEnum.InvalidInterchangeContent, "024" },
            { InterchangeNoteCodeEnum.DuplicateInterchangeControlNumber, "025" },
            { InterchangeNoteCodeEnum.InvalidDataElementSeparator, "026" },
            { InterchangeNoteCodeEnum.InvalidComponentElementSeparator, "027" },
            { InterchangeNoteCodeEnum.InvalidDeferredDeliveryDate, "028" },
            { InterchangeNoteCodeEnum.InvalidDeferredDeliveryTime, "029" },
            { InterchangeNoteCodeEnum.InvalidDeferredDeliveryTimeCode, "030" },
            { InterchangeNoteCodeEnum.InvalidGradeOfServiceCode, "031" }
        };

        /// <summary>
        /// Gets its result with a single dictionary lookup and no formatting. For example,
        /// GetCode(InterchangeNoteCodeEnum.PrematureEndOfFile) returns "023".
        /// </summary>
        public static string GetCode(InterchangeNoteCodeEnum code)
        {
            // TryGetValue keeps a lookup miss from throwing. A value cast from an out-of-range
            // integer, such as (InterchangeNoteCodeEnum)99, is not a key, so the method returns
            // the text "Unknown code" instead of a three-digit string.
            return _noteCodes.TryGetValue(code, out var noteCode)
                ? noteCode
                : "Unknown code";
        }
    }
}
