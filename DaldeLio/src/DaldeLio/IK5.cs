/*
 * Builds the IK5 segment that closes one transaction set response in a 999 reply. It holds an
 * acknowledgment code and up to five optional syntax error codes, and two static dictionaries turn
 * each enum value into its code text. ToString writes the letter and the five codes in order, null
 * ones as empty elements, and GenerateSegment trims only the empties at the end.
 * Ack999Generator.GenerateIK5 sets code 1 from the error verdict and codes 2 to 4 from the trailer
 * checks.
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
                public class IK5 : SegmentGeneratorBase
                {
                    #region Properties
                    /// <summary>
                    /// Acknowledgment outcomes for one set. Description is a label; the letter
                    /// written comes from TransactionSetAcknowledgmentCodeDictionary.
                    /// </summary>
                    public enum TransactionSetAcknowledgmentCodeEnum
                    {
                        [Description("Accepted")]
                        Accepted,
                        [Description("Accepted But Errors Were Noted")]
                        AcceptedButErrorsWereNoted,
                        [Description("Rejected - MAC Failed")]
                        RejectedMacFailed,
                        [Description("Rejected")]
                        Rejected,
                        [Description("Rejected - Assurance Failed")]
                        RejectedAssuranceFailed,
                        [Description("Rejected - Decryption Analysis Failed")]
                        RejectedDecryptionAnalysisFailed
                    }
                    /// <summary>
                    /// Six members and six entries, so each lookup of a defined member returns one
                    /// letter.
                    /// </summary>
                    public static Dictionary<TransactionSetAcknowledgmentCodeEnum, string> TransactionSetAcknowledgmentCodeDictionary = new Dictionary<TransactionSetAcknowledgmentCodeEnum, string>()
                    {
                        {
                            TransactionSetAcknowledgmentCodeEnum.Accepted,
                            "A"
                        },
                        {
                            TransactionSetAcknowledgmentCodeEnum.AcceptedButErrorsWereNoted,
                            "E"
                        },
                        {
                            TransactionSetAcknowledgmentCodeEnum.RejectedMacFailed,
                            "M"
                        },
                        {
                            TransactionSetAcknowledgmentCodeEnum.Rejected,
                            "R"
                        },
                        {
                            TransactionSetAcknowledgmentCodeEnum.RejectedAssuranceFailed,
                            "W"
                        },
                        {
                            TransactionSetAcknowledgmentCodeEnum.RejectedDecryptionAnalysisFailed,
                            "X"
                        }
                    };
                    /// <summary>
                    /// This property is not nullable, so the acknowledgment letter is present in
                    /// every IK5.
                    /// </summary>
                    public TransactionSetAcknowledgmentCodeEnum TransactionSetAcknowledgmentCode { get; set; }
                    /// <summary>
                    /// Syntax error reasons for a set. The member none maps to an empty string, so
                    /// a code set to none writes the same empty element as a null one.
                    /// </summary>
                    public enum ImplementationTransactionSetSyntaxErrorCodeEnum
                    {
                        [Description("None")]
                        none,
                        [Description("Transaction Set Not Supported")]
                        TransactionSetNotSupported,
                        [Description("Transaction Set Trailer Missing")]
                        TransactionSetTrailerMissing,
                        [Description("Transaction Set Control Number Mismatch")]
                        TransactionSetControlNumberMismatch,
                        [Description("Segment Count Mismatch")]
                        SegmentCountMismatch,
                        [Description("Segments in Error")]
                        SegmentsInError,
                        [Description("Missing or Invalid Transaction Set Identifier")]
                        MissingOrInvalidTransactionSetIdentifier,
                        [Description("Missing or Invalid Transaction Set Control Number")]
                        MissingOrInvalidTransactionSetControlNumber,
                        [Description("Authentication Key Name Unknown")]
                        AuthenticationKeyNameUnknown,
                        [Description("Encryption Key Name Unknown")]
                        EncryptionKeyNameUnknown,
                        [Description("Requested Service Not Available")]
                        RequestedServiceNotAvailable,
                        [Description("Unknown Security Recipient")]
                        UnknownSecurityRecipient,
                        [Description("Incorrect Message Length")]
                        IncorrectMessageLength,
                        [Description("Message Authentication Code Failed")]
                        MessageAuthenticationCodeFailed,
                        [Description("Unknown Security Originator")]
                        UnknownSecurityOriginator,
                        [Description("Syntax Error in Decrypted Text")]
                        SyntaxErrorInDecryptedText,
                        [Description("Security Not Supported")]
                        SecurityNotSupported,
                        [Description("Transaction Set Not in Functional Group")]
                        TransactionSetNotInFunctionalGroup,
                        [Description("Invalid Transaction Set Implementation Convention Reference")]
                        InvalidTransactionSetImplementationConventionReference,
                        [Description("Transaction Set Control Number Not Unique")]
                        TransactionSetControlNumberNotUnique,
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
                    /// All 25 members have an entry. The codes are not consecutive (13 is followed
                    /// by 15, and 19 by 23), so a code cannot be derived from member position. A
                    /// new member needs an entry here, or ToString throws KeyNotFoundException.
                    /// </summary>
                    public static Dictionary<ImplementationTransactionSetSyntaxErrorCodeEnum, string> ImplementationTransactionSetSyntaxErrorCodeDictionary = new Dictionary<ImplementationTransactionSetSyntaxErrorCodeEnum, string>()
                    {
                        {
                            ImplementationTransactionSetSyntaxErrorCodeEnum.none,
                            ""
                        },
                        {
                            ImplementationTransactionSetSyntaxErrorCodeEnum.TransactionSetNotSupported,
                            "1"
                        },
                        {
                            ImplementationTransactionSetSyntaxErrorCodeEnum.TransactionSetTrailerMissing,
                            "2"
                        },
                        {
                            ImplementationTransactionSetSyntaxErrorCodeEnum.TransactionSetControlNumberMismatch,
                            "3"
                        },
                        {
                            ImplementationTransactionSetSyntaxErrorCodeEnum.SegmentCountMismatch,
                            "4"
                        },
                        {
                            ImplementationTransactionSetSyntaxErrorCodeEnum.SegmentsInError,
                            "5"
                        },
                        {
                            ImplementationTransactionSetSyntaxErrorCodeEnum.MissingOrInvalidTransactionSetIdentifier,
                            "6"
                        },
                        {
                            ImplementationTransactionSetSyntaxErrorCodeEnum.MissingOrInvalidTransactionSetControlNumber,
                            "7"
                        },
                        {
                            ImplementationTransactionSetSyntaxErrorCodeEnum.AuthenticationKeyNameUnknown,
                            "8"
                        },
                        {
                            ImplementationTransactionSetSyntaxErrorCodeEnum.EncryptionKeyNameUnknown,
                            "9"
                        },
                        {
                            ImplementationTransactionSetSyntaxErrorCodeEnum.RequestedServiceNotAvailable,
                            "10"
                        },
                        {
                            ImplementationTransactionSetSyntaxErrorCodeEnum.UnknownSecurityRecipient,
                            "11"
                        },
                        {
                            ImplementationTransactionSetSyntaxErrorCodeEnum.IncorrectMessageLength,
                            "12"
                        },
                        {
                            ImplementationTransactionSetSyntaxErrorCodeEnum.MessageAuthenticationCodeFailed,
                            "13"
                        },
                        {
                            ImplementationTransactionSetSyntaxErrorCodeEnum.UnknownSecurityOriginator,
                            "15"
                        },
                        {
                            ImplementationTransactionSetSyntaxErrorCodeEnum.SyntaxErrorInDecryptedText,
                            "16"
                        },
                        {
                            ImplementationTransactionSetSyntaxErrorCodeEnum.SecurityNotSupported,
                            "17"
                        },
                        {
                            ImplementationTransactionSetSyntaxErrorCodeEnum.TransactionSetNotInFunctionalGroup,
                            "18"
                        },
                        {
                            ImplementationTransactionSetSyntaxErrorCodeEnum.InvalidTransactionSetImplementationConventionReference,
                            "19"
                        },
                        {
                            ImplementationTransactionSetSyntaxErrorCodeEnum.TransactionSetControlNumberNotUnique,
                            "23"
                        },
                        {
                            ImplementationTransactionSetSyntaxErrorCodeEnum.S3ESecurityEndSegmentMissing,
                            "24"
                        },
                        {
                            ImplementationTransactionSetSyntaxErrorCodeEnum.S3SSecurityStartSegmentMissing,
                            "25"
                        },
                        {
                            ImplementationTransactionSetSyntaxErrorCodeEnum.S4ESecurityEndSegmentMissing,
                            "26"
                        },
                        {
                            ImplementationTransactionSetSyntaxErrorCodeEnum.S4SSecurityStartSegmentMissing,
                            "27"
                        },
                        {
                            ImplementationTransactionSetSyntaxErrorCodeEnum.ImplementationConventionNotSupported,
                            "I6"
                        }
                    };
                    /// <summary>
                    /// The five optional codes fill the five elements after the letter, in order.
                    /// GenerateIK5 uses code 1 for the error verdict, 2 for a segment count
                    /// mismatch, 3 for a control number mismatch and 4 for a MAC mismatch, leaving
                    /// 5 null.
                    /// </summary>
                    public ImplementationTransactionSetSyntaxErrorCodeEnum? ImplementationTransactionSetSyntaxErrorCode1 { get; set; }
                    public ImplementationTransactionSetSyntaxErrorCodeEnum? ImplementationTransactionSetSyntaxErrorCode2 { get; set; }
                    public ImplementationTransactionSetSyntaxErrorCodeEnum? ImplementationTransactionSetSyntaxErrorCode3 { get; set; }
                    public ImplementationTransactionSetSyntaxErrorCodeEnum? ImplementationTransactionSetSyntaxErrorCode4 { get; set; }
                    public ImplementationTransactionSetSyntaxErrorCodeEnum? ImplementationTransactionSetSyntaxErrorCode5 { get; set; }
                    #endregion

                    #region Methods
                    /// <summary>
                    /// Only the acknowledgment code is required; the five syntax codes default to
                    /// null.
                    /// </summary>
                    public IK5(string ElementSeparator,
                               TransactionSetAcknowledgmentCodeEnum transactionSetAcknowledgmentCode,
                               ImplementationTransactionSetSyntaxErrorCodeEnum? implementationTransactionSetSyntaxErrorCode1 = null,
                               ImplementationTransactionSetSyntaxErrorCodeEnum? implementationTransactionSetSyntaxErrorCode2 = null,
                               ImplementationTransactionSetSyntaxErrorCodeEnum? implementationTransactionSetSyntaxErrorCode3 = null,
                               ImplementationTransactionSetSyntaxErrorCodeEnum? implementationTransactionSetSyntaxErrorCode4 = null,
                               ImplementationTransactionSetSyntaxErrorCodeEnum? implementationTransactionSetSyntaxErrorCode5 = null
                                )
                        : base(ElementSeparator, "IK5")
                    {
                        this.TransactionSetAcknowledgmentCode = transactionSetAcknowledgmentCode;
                        this.ImplementationTransactionSetSyntaxErrorCode1 = implementationTransactionSetSyntaxErrorCode1;
                        this.ImplementationTransactionSetSyntaxErrorCode2 = implementationTransactionSetSyntaxErrorCode2;
                        this.ImplementationTransactionSetSyntaxErrorCode3 = implementationTransactionSetSyntaxErrorCode3;
                        this.ImplementationTransactionSetSyntaxErrorCode4 = implementationTransactionSetSyntaxErrorCode4;
                        this.ImplementationTransactionSetSyntaxErrorCode5 = implementationTransactionSetSyntaxErrorCode5;
                    }

                    /// <summary>
                    /// Worked example: Accepted with code 1 set to none and the rest null gives
                    /// IK5, A and five empty elements, trimmed to IK5*A. Rejected with code 1
                    /// SegmentsInError and code 2 SegmentCountMismatch gives IK5*R*5*4.
                    /// </summary>
                    public override string ToString()
                    {
                        return GenerateSegment(new string[] {
                                                        this.SegmentID,
                                                        TransactionSetAcknowledgmentCodeDictionary [this.TransactionSetAcknowledgmentCode],
                                                        this.ImplementationTransactionSetSyntaxErrorCode1.HasValue? ImplementationTransactionSetSyntaxErrorCodeDictionary[this.ImplementationTransactionSetSyntaxErrorCode1.Value]: "",
                                                        this.ImplementationTransactionSetSyntaxErrorCode2.HasValue? ImplementationTransactionSetSyntaxErrorCodeDictionary[this.ImplementationTransactionSetSyntaxErrorCode2.Value]: "",
                                                        this.ImplementationTransactionSetSyntaxErrorCode3.HasValue? ImplementationTransactionSetSyntaxErrorCodeDictionary[this.ImplementationTransactionSetSyntaxErrorCode3.Value]: "",
                                                        this.ImplementationTransactionSetSyntaxErrorCode4.HasValue? ImplementationTransactionSetSyntaxErrorCodeDictionary[this.ImplementationTransactionSetSyntaxErrorCode4.Value]: "",
                                                        this.ImplementationTransactionSetSyntaxErrorCode5.HasValue? ImplementationTransactionSetSyntaxErrorCodeDictionary[this.ImplementationTransactionSetSyntaxErrorCode5.Value]: ""});
                    }
                    #endregion
                }
            }
        }
    }
}
