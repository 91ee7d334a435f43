/*
 * Builds the AK9 segment that closes a functional group response in a 999 reply. Two enums name
 * the group acknowledgment codes and the group syntax error codes. Two static dictionaries turn
 * each enum value into the code text the segment carries. ToString looks up the acknowledgment
 * code and writes the three transaction set counts as decimal text. It then writes up to five
 * syntax error codes, each null one as an empty element that GenerateSegment trims when it trails.
 */
using System.Collections.Generic;
using System.ComponentModel;

namespace DaldeLio
{
    public static partial class EDIGenerator
    {
        public static partial class Ack999Line
        {
            public static partial class Components
            {
                public class AK9: SegmentGeneratorBase
                {
                    #region Properties
                    /// <summary>
                    /// Syntax error reasons for a functional group. Description is only a readable
                    /// label. The written code comes from FunctionalGroupSyntaxErrorCodeDictionary,
                    /// not from the member's underlying number, so the output does not depend on
                    /// member order.
                    /// </summary>
                    public enum FunctionalGroupSyntaxErrorCodeEnum
                    {
                        /// <summary>
                        /// None maps to an empty string in the dictionary, so a code set to None is
                        /// written exactly like an absent, null code.
                        /// </summary>
                        [Description("None")]
                        None,
                        [Description("Functional Group Not Supported")]
                        FunctionalGroupNotSupported,
                        [Description("Functional Group Version Not Supported")]
                        FunctionalGroupVersionNotSupported,
                        [Description("Functional Group Trailer Missing")]
                        FunctionalGroupTrailerMissing,
                        [Description("Group Control Number Mismatch")]
                        GroupControlNumberMismatch,
                        [Description("Included TransactionSets Mismatch")]
                        IncludedTransactionSetsMismatch,
                        [Description("Group Control Number Violates Syntax")]
                        GroupControlNumberViolatesSyntax,
                        [Description("Authentication Key Name Unknown")]
                        AuthenticationKeyNameUnknown,
                        [Description("Encryption Key Name Unknown")]
                        EncryptionKeyNameUnknown,
                        [Description("Requested Service Not Available")]
                        RequestedServiceNotAvailable,
                        [Description("Unknown Security Recipient")]
                        UnknownSecurityRecipient,
                        [Description("Unknown Security Originator")]
                        UnknownSecurityOriginator,
                        [Description("Syntax Error In Decrypted Text")]
                        SyntaxErrorInDecryptedText,
                        [Description("Security Not Supported")]
                        SecurityNotSupported,
                        [Description("Incorrect Message Length")]
                        IncorrectMessageLength,
                        [Description("Message Authentication Code Failed")]
                        MessageAuthenticationCodeFailed,
                        [Description("Functional Group Control Number Not Unique")]
                        FunctionalGroupControlNumberNotUnique,
                        [Description("S3E Security End Segment Missing")]
                        S3ESecurityEndSegmentMissing,
                        [Description("S3S Security Start Segment Missing")]
                        S3SSecurityStartSegmentMissing,
                        [Description("S4E Security End Segment Missing")]
                        S4ESecurityEndSegmentMissing,
                        [Description("S4S Security Start Segment Missing")]
                        S4SSecurityStartSegmentMissing,
                        [Description("Implementation Convention Not Supported")]
                        ImplementationConventionNotSupported
                    }
                    /// <summary>
                    /// Maps each syntax error member to its code text. The codes are not
                    /// consecutive (6 is followed by 10, and 19 by 23), so they cannot be derived
                    /// from member position. All 22 members have an entry. A new member needs an
                    /// entry here, or ToString throws KeyNotFoundException when it is used.
                    /// </summary>
                    public static Dictionary<FunctionalGroupSyntaxErrorCodeEnum, string> FunctionalGroupSyntaxErrorCodeDictionary = new Dictionary<FunctionalGroupSyntaxErrorCodeEnum, string>()
                    {
                        {
                            FunctionalGroupSyntaxErrorCodeEnum.None,
                            ""
                        },
                        {
                            FunctionalGroupSyntaxErrorCodeEnum.FunctionalGroupNotSupported,
                            "1"
                        },
                        {
                            FunctionalGroupSyntaxErrorCodeEnum.FunctionalGroupVersionNotSupported,
                            "2"
                        },
                        {
                            FunctionalGroupSyntaxErrorCodeEnum.FunctionalGroupTrailerMissing,
                            "3"
                        },
                        {
                            FunctionalGroupSyntaxErrorCodeEnum.GroupControlNumberMismatch,
                            "4"
                        },
                        {
                            FunctionalGroupSyntaxErrorCodeEnum.IncludedTransactionSetsMismatch,
                            "5"
                        },
                        {
                            FunctionalGroupSyntaxErrorCodeEnum.GroupControlNumberViolatesSyntax,
                            "6"
                        },
                        {
                            FunctionalGroupSyntaxErrorCodeEnum.AuthenticationKeyNameUnknown,
                            "10"
                        },
                        {
                            FunctionalGroupSyntaxErrorCodeEnum.EncryptionKeyNameUnknown,
                            "11"
                        },
                        {
                            FunctionalGroupSyntaxErrorCodeEnum.RequestedServiceNotAvailable,
                            "12"
                        },
                        {
                            FunctionalGroupSyntaxErrorCodeEnum.UnknownSecurityRecipient,
                            "13"
                        },
                        {
                            FunctionalGroupSyntaxErrorCodeEnum.UnknownSecurityOriginator,
                            "14"
                        },
                        {
                            FunctionalGroupSyntaxErrorCodeEnum.SyntaxErrorInDecryptedText,
                            "15"
                        },
                        {
                            FunctionalGroupSyntaxErrorCodeEnum.SecurityNotSupported,
                            "16"
                        },
                        {
                            FunctionalGroupSyntaxErrorCodeEnum.IncorrectMessageLength,
                            "17"
                        },
                        {
                            FunctionalGroupSyntaxErrorCodeEnum.MessageAuthenticationCodeFailed,
                            "18"
                        },
                        {
                            FunctionalGroupSyntaxErrorCodeEnum.FunctionalGroupControlNumberNotUnique,
                            "19"
                        },
                        {
                            FunctionalGroupSyntaxErrorCodeEnum.S3ESecurityEndSegmentMissing,
                            "23"
                        },
                        {
                            FunctionalGroupSyntaxErrorCodeEnum.S3SSecurityStartSegmentMissing,
                            "24"
                        },
                        {
                            FunctionalGroupSyntaxErrorCodeEnum.S4ESecurityEndSegmentMissing,
                            "25"
                        },
                        {
                            FunctionalGroupSyntaxErrorCodeEnum.S4SSecurityStartSegmentMissing,
                            "26"
                        },
                        {
                            FunctionalGroupSyntaxErrorCodeEnum.ImplementationConventionNotSupported,
                            "I6"
                        }
                    };
                    /// <summary>
                    /// Acknowledgment outcomes for a functional group. As with the syntax errors,
                    /// the letter that is written comes from the dictionary below, and Description
                    /// is only a label.
                    /// </summary>
                    public enum FunctionalGroupAcknowledgmentCodeEnum
                    {
                        [Description("Accepted")]
                        Accepted,
                        [Description("Accepted But Errors Were Noted")]
                        AcceptedButErrorsWereNoted,
                        [Description("Rejected Mac Failed")]
                        RejectedMacFailed,
                        [Description("Partially Accepted")]
                        PartiallyAccepted,
                        [Description("Rejected")]
                        Rejected,
                        [Description("Rejected Assurance Failed")]
                        RejectedAssuranceFailed,
                        [Description("Rejected Decryption Analysis Failed")]
                        RejectedDecryptionAnalysisFailed
                    }
                    /// <summary>
                    /// One letter for each acknowledgment member, seven entries for seven members.
                    /// ToString indexes this dictionary for the first element, so a member without
                    /// an entry would throw.
                    /// </summary>
                    public static Dictionary<FunctionalGroupAcknowledgmentCodeEnum, string> FunctionalGroupAcknowledgmentCodeDictionary = new Dictionary<FunctionalGroupAcknowledgmentCodeEnum, string>()
                    {
                        {
                            FunctionalGroupAcknowledgmentCodeEnum.Accepted,
                            "A"
                        },
                        {
                            FunctionalGroupAcknowledgmentCodeEnum.AcceptedButErrorsWereNoted,
                            "E"
                        },
                        {
                            FunctionalGroupAcknowledgmentCodeEnum.RejectedMacFailed,
                            "M"
                        },
                        {
                            FunctionalGroupAcknowledgmentCodeEnum.PartiallyAccepted,
                            "P"
                        },
                        {
                            FunctionalGroupAcknowledgmentCodeEnum.Rejected,
                            "R"
                        },
                        {
                            FunctionalGroupAcknowledgmentCodeEnum.RejectedAssuranceFailed,
                            "W"
                        },
                        {
                            FunctionalGroupAcknowledgmentCodeEnum.RejectedDecryptionAnalysisFailed,
                            "X"
                        }
                    };
                    /// <summary>
                    /// This property is not nullable, and every dictionary letter is non-empty, so
                    /// the acknowledgment element is present in every AK9 that is written.
                    /// </summary>
                    public FunctionalGroupAcknowledgmentCodeEnum FunctionalGroupAcknowledgmentCode { get; set; }
                    /// <summary>
                    /// The three counts are written as plain decimal text, so a count of 0 still
                    /// fills its element with "0" rather than leaving it empty.
                    /// </summary>
                    public int NumberOfTransactionSetsIncluded { get; set; }
                    public int NumberOfReceivedTransactionSets { get; set; }
                    public int NumberOfAcceptedTransactionSets { get; set; }
                    /// <summary>
                    /// The five optional syntax error codes fill the five elements after the
                    /// counts, in order, and null writes an empty element. Only trailing empties
                    /// are trimmed. Setting code 3 to GroupControlNumberViolatesSyntax while codes
                    /// 1 and 2 are null therefore gives AK9*R*2*2*0***6.
                    /// </summary>
                    public FunctionalGroupSyntaxErrorCodeEnum? FunctionalGroupSyntaxErrorCode1 { get; set; }
                    public FunctionalGroupSyntaxErrorCodeEnum? FunctionalGroupSyntaxErrorCode2 { get; set; }
                    public FunctionalGroupSyntaxErrorCodeEnum? FunctionalGroupSyntaxErrorCode3 { get; set; }
                    public FunctionalGroupSyntaxErrorCodeEnum? FunctionalGroupSyntaxErrorCode4 { get; set; }
                    public FunctionalGroupSyntaxErrorCodeEnum? FunctionalGroupSyntaxErrorCode5 { get; set; }
                    #endregion

                    #region Methods
                    /// <summary>
                    /// Only the acknowledgment code and the three counts are required; the syntax
                    /// error codes default to null. Ack999Generator passes one syntax error code,
                    /// which fills the first slot.
                    /// </summary>
                    public AK9(string ElementSeparator,
                               FunctionalGroupAcknowledgmentCodeEnum functionalGroupAcknowledgmentCode,
                               int numberOfTransactionSetsIncluded,
                               int numberOfReceivedTransactionSets,
                               int numberOfAcceptedTransactionSets,
                               FunctionalGroupSyntaxErrorCodeEnum? functionalGroupSyntaxErrorCode1 = null,
                               FunctionalGroupSyntaxErrorCodeEnum? functionalGroupSyntaxErrorCode2 = null,
                               FunctionalGroupSyntaxErrorCodeEnum? functionalGroupSyntaxErrorCode3 = null,
                               FunctionalGroupSyntaxErrorCodeEnum? functionalGroupSyntaxErrorCode4 = null,
                               FunctionalGroupSyntaxErrorCodeEnum? functionalGroupSyntaxErrorCode5 = null
                               )
                        : base(ElementSeparator, "AK9")
                    {
                        // The constructor copies every argument into its property as given. The
                        // properties stay settable, and ToString reads them only when it is
                        // called.
                        this.FunctionalGroupAcknowledgmentCode = functionalGroupAcknowledgmentCode;
                        this.NumberOfTransactionSetsIncluded = numberOfTransactionSetsIncluded;
                        this.NumberOfReceivedTransactionSets = numberOfReceivedTransactionSets;
                        this.NumberOfAcceptedTransactionSets = numberOfAcceptedTransactionSets;
                        this.FunctionalGroupSyntaxErrorCode1 = functionalGroupSyntaxErrorCode1;
                        this.FunctionalGroupSyntaxErrorCode2 = functionalGroupSyntaxErrorCode2;
                        this.FunctionalGroupSyntaxErrorCode3 = functionalGroupSyntaxErrorCode3;
                        this.FunctionalGroupSyntaxErrorCode4 = functionalGroupSyntaxErrorCode4;
                        this.FunctionalGroupSyntaxErrorCode5 = functionalGroupSyntaxErrorCode5;
                    }
                    /// <summary>
                    /// Builds the segment text from the current property values each time it is
                    /// called.
                    /// </summary>
                    public override string ToString()
                    {
                        // Worked example: Accepted with counts 3, 3, 3 and code 1 set to None
                        // gives AK9, A, 3, 3, 3 and five empty elements. Joined, that is
                        // AK9*A*3*3*3*****, which is trimmed to AK9*A*3*3*3.
                        return GenerateSegment(new string[] {
                                                        this.SegmentID,
                                                        FunctionalGroupAcknowledgmentCodeDictionary[this.FunctionalGroupAcknowledgmentCode],
                                                        this.NumberOfTransactionSetsIncluded.ToString(),
                                                        this.NumberOfReceivedTransactionSets.ToString(),
                                                        this.NumberOfAcceptedTransactionSets.ToString(),
                                                        this.FunctionalGroupSyntaxErrorCode1.HasValue? FunctionalGroupSyntaxErrorCodeDictionary[this.FunctionalGroupSyntaxErrorCode1.Value]: "",
                                                        this.FunctionalGroupSyntaxErrorCode2.HasValue? FunctionalGroupSyntaxErrorCodeDictionary[this.FunctionalGroupSyntaxErrorCode2.Value]: "",
                                                        this.FunctionalGroupSyntaxErrorCode3.HasValue? FunctionalGroupSyntaxErrorCodeDictionary[this.FunctionalGroupSyntaxErrorCode3.Value]: "",
                                                        this.FunctionalGroupSyntaxErrorCode4.HasValue? FunctionalGroupSyntaxErrorCodeDictionary[this.FunctionalGroupSyntaxErrorCode4.Value]: "",
                                                        this.FunctionalGroupSyntaxErrorCode5.HasValue? FunctionalGroupSyntaxErrorCodeDictionary[this.FunctionalGroupSyntaxErrorCode5.Value]: ""});
                    }
                    #endregion
                }
            }
        }
    }
}
