namespace DaldeLio
{
    /// <summary>
    /// A model object whose content is summed up by a cached xxHash32.
    /// </summary>
    public interface IXXHashable
    {
        uint CalculateHash();
        uint GetCachedHash();
        void InvalidateHash();
    }
}
