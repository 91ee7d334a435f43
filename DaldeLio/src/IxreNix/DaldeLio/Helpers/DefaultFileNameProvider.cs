#nullable disable
using DaldeLio.Interfaces;

namespace IxreNix.DaldeLio.Helpers;

/// <summary>
/// Class that is used as a default implementation for file name provider in Interchange
/// </summary>
public class DefaultFileNameProvider : IFileNameProvider
{
    /// <summary>
    /// Default implementation of file name provider for Interchange
    /// </summary>
    /// <param name="metadata">TransactionsetMetadata; metadata of the transaction set</param>
    /// <returns>string; generated file name</returns>
    public string GetFileName(TransactionsetMetadata metadata)
    {
        // The metadata object is formatted through its ToString, giving
        // "<OriginalFileName>-<metadata text>.edi".
        return $"{metadata.OriginalFileName}-{metadata}.edi";
    }
}
