/*
 * Declares the keys of the envelope segment standards and the guide-specific transaction types
 * they are built for. Validator holds its ISA, GS, GE and IEA standards in a dictionary keyed by
 * CommonSegmentEnum.
 */
namespace IxreNix.DaldeLio.EDI_Components
{
    /// <summary>
    /// The envelope segments CommonSegmentStandardFactory builds per transaction type.
    /// </summary>
    public enum CommonSegmentEnum
    {
        ISA,
        GS,
        GE,
        IEA
    }

    public enum CommonSegmentStandardTypeEnum
    {
        Enrollment_5010X220,
        /// <summary>
        /// Member casing differs here ("x221"), so names must be matched exactly when parsed or
        /// compared.
        /// </summary>
        Payment_5010x221,
        Claim_5010X222,
        Claim_5010X223,
        Claim_5010X224,
        EligibilityRequest_5010X279A1,
        EligibilityResponse_5010X279A1,
        ClaimStatusRequest_5010X212,
        ClaimStatusResponse_5010X212,
        ClaimCA_5010X214,
        ClaimAttachments_6020X316,
        PremiumPayment_5010X218,
        ServiceReview_5010X217_Request,
        ServiceReview_5010X217_Response
    }
}
