namespace IxreNix.AuroraModules.FTPLibrary.Models
{
    /// <summary>
    /// TLS mode for FTPS. None lets the port decide (990 implicit, else explicit); Auto falls back to explicit.
    /// </summary>
    public enum EncryptionModeEnum
    {
        None,
        Implicit,
        Explicit,
        Auto
    }
}
