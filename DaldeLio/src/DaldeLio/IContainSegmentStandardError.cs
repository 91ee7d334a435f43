namespace DaldeLio
{
    /// <summary>
    /// An error that knows the standard of the segment it was found on.
    /// </summary>
    public interface IContainSegmentStandardError
    {
        SegmentStandard SegmentStandard { get; }
    }
}
