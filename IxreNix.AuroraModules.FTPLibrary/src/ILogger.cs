using System;

namespace IxreNix.AuroraModules.FTPLibrary
{
    /// <summary>
    /// Log sink of the remote clients.
    /// </summary>
    public interface ILogger
    {
        void LogInformation(string message);
        void LogError(string message, Exception? exception = null);
    }
}
