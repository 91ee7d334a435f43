using IxreNix.DaldeLio;

namespace DaldeLio.Interfaces
{
    /// <summary>
    /// Names the file that a split transaction set is written to.
    /// </summary>
    public interface IFileNameProvider
    {
        string GetFileName(TransactionsetMetadata metadata);
    }
}
