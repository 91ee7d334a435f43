namespace DaldeLio
{
    /// <summary>
    /// Encapsulates an EDI data validation error with its associated segment, standard, and SNIP level.
    /// </summary>
    public abstract class EdiError
    {
        // Core error details
        public Segment Segment { get; set; }
        public SegmentStandard SegmentStandard { get; set; }

        // Error message
        public string Description { get; set; }

        // SNIP level that this error belongs to
        public EdiErrorSnipLevel SNIPLevel { get; set; }       

        // Indicates if the error has valid highlight information
        public bool CanHighlight => HighlightRegion.Item1 != -1 && HighlightRegion.Item2 != -1;

        // The interchange note code associated with this error
        public InterchangeNote.InterchangeNoteCodeEnum? InterchangeNoteCode { get; set; }

        // Highlight region (start index and length within the segment text)
        public (int, int) HighlightRegion { get; set; } = (-1, -1);

        /// <summary>
        /// Identifies the specific error; combined with the transaction set ID and SNIP level to
        /// build the code returned by ComputeErrorCode.
        /// </summary>
        public ErrorCodeEnum ErrorCodeEnum { get; set; }

        public override string ToString()
        {
            // The SNIP level is written as its underlying integer, so the output reads like "(SNIP
            // 2) => message".
            return string.Format("(SNIP {0}) => {1}", (int)SNIPLevel, Description);
        }

        /// <summary>
        /// Yields an empty string, not null, when the transaction set ID is unavailable, so callers
        /// must check for empty before using the code.
        /// </summary>
        public string ComputeErrorCode()
        {
            // If we don't have enough info, just return something
            if (SegmentStandard == null ||
                SegmentStandard.TransactionSet == null ||
                string.IsNullOrEmpty(SegmentStandard.TransactionSet.ID))
            {
                // Covers a missing standard, a missing transaction set, or a null or empty ID, so
                // Compose always receives a non-empty ID.
                return string.Empty;
            }

            // Compose final code
            return EdiErrorCodeComposer.Compose(
                SegmentStandard.TransactionSet.ID,
                SNIPLevel,
                this.ErrorCodeEnum
            );
        }


    }
}
