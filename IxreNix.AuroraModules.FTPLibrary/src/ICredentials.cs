namespace IxreNix.AuroraModules.FTPLibrary
{
    /// <summary>
    /// Login data for a server: user and password, and optionally a private key file for SFTP/SSH.
    /// </summary>
    public interface ICredentials
    {
        string? Username { get; }
        string? Password { get; }
        bool UsePrivateKeyAuth { get; }
        string? PrivateKeyPath { get; }
        string? PassPhrase { get; }
    }
}
