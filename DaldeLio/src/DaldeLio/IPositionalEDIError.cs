namespace DaldeLio
{
    /// <summary>
    /// An error anchored to the segment it was found on.
    /// </summary>
    public interface IPositionalEDIError
    {
        Segment Segment { get; }
    }
}
