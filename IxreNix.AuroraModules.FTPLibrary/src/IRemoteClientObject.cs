using System;

namespace IxreNix.AuroraModules.FTPLibrary
{
    /// <summary>
    /// One entry of a remote folder listing.
    /// </summary>
    public interface IRemoteClientObject
    {
        string Name { get; }
        string FullPath { get; }
        bool IsDirectory { get; }
        long Size { get; }
        DateTime ModifiedDate { get; }
    }
}
