namespace IxreNix.AuroraStandardsEditor
{
    /// <summary>
    /// Each member names the transaction set numbers it selects, and All applies no filter.
    /// </summary>
    public enum ApfFilter
    {
        All,              // No filtering, includes all files
        Claims837,        // Filter for Claims (837)
        Enrollment834,    // Filter for Enrollment (834)
        Payments835,      // Filter for Payments (835)
        Eligibility270_271, // Filter for Eligibility (270/271)
        ClaimStatus276_277, // Filter for Claim Status (276/277)
        ServiceReview278, // Filter for Service Review (278)
        Attachments275,   // Filter for Attachment Data (275)
        Premium820,       // Filter for Premium Payments (820)
        Acknowledgment999 // Filter for Functional Group Acknowledgment (999)
    }
}
