using System;
using System.Diagnostics;

namespace IxreNix.AuroraModules.FTPLibrary
{
    /// <summary>
    /// Default logger of the remote clients, shared by the whole process: writes each line to the
    /// console and to the trace listeners.
    /// </summary>
    public class DualLogger : ILogger
    {
        public static DualLogger Instance { get; } = new DualLogger();

        public void LogInformation(string message) => Write("INFO", message);

        public void LogError(string message, Exception? exception = null)
            => Write("ERROR", exception == null ? message : message + Environment.NewLine + exception);

        private static void Write(string level, string message)
        {
            var line = $"{DateTime.Now:yyyy-MM-dd HH:mm:ss} [{level}] {message}";
            Console.WriteLine(line);
            Trace.WriteLine(line);
        }
    }
}
