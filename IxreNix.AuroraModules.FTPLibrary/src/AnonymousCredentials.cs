namespace IxreNix.AuroraModules.FTPLibrary
{
    /// <summary>
    /// Always-success "no auth" credentials.
    /// </summary>
    public class AnonymousCredentials : ICredentials
    {
        /// <summary>
        /// Both values are empty strings, never null, so conversion gives an empty
        /// NetworkCredential.
        /// </summary>
        public string Username => string.Empty;
        public string Password => string.Empty;

        // Force no private-key usage
        public bool UsePrivateKeyAuth { get; set; } = false;

        // No private key path/passphrase
        public string? PrivateKeyPath => null;
        public string? PassPhrase => null;
    }
}
