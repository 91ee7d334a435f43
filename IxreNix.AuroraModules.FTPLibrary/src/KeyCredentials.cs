namespace IxreNix.AuroraModules.FTPLibrary
{
    /// <summary>
    /// Credentials for logging in with a private key file.
    /// </summary>
    public class KeyCredentials : ICredentials
    {
        public string? Username { get; set; }
        /// <summary>
        /// Null by default; ToNetworkCredential turns a null Password into an empty string.
        /// </summary>
        public string? Password { get; set; } = null;

        // Use private key auth if true
        public bool UsePrivateKeyAuth { get; set; } = true;

        // Path to the private key
        public string? PrivateKeyPath { get; set; }

        // Optional passphrase
        public string? PassPhrase { get; set; }
    }
}
