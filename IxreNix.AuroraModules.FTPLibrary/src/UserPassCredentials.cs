namespace IxreNix.AuroraModules.FTPLibrary
{
    /// <summary>
    /// Credentials for logging in with a username & password.
    /// </summary>
    public class UserPassCredentials : ICredentials
    {
        /// <summary>
        /// Either can be null; ToNetworkCredential replaces only a null Password with an empty
        /// string.
        /// </summary>
        public string? Username { get; set; }
        public string? Password { get; set; }

        // Typically no private key
        public bool UsePrivateKeyAuth { get; set; } = false;
        public string? PrivateKeyPath => null;
        public string? PassPhrase => null;
    }
}
