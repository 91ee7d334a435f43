namespace DaldeLio
{
    /// <summary>
    /// A segment or loop that can be written out; loops join the ToString() of their parts.
    /// </summary>
    public interface IStringifyableEDIComponent
    {
        string ToString();
    }
}
