namespace IxreNix.AuroraModules.FTPLibrary
{
    /// <summary>
    /// Retry policy for connecting and for each single operation.
    /// </summary>
    public class ReconnectSettings
    {
        // Attempts per operation; below 1 the retry loops never run.
        public int MaxAttempts { get; set; } = 3;

        // Pause between attempts, in milliseconds.
        public int DelayMs { get; set; } = 2000;
    }
}
