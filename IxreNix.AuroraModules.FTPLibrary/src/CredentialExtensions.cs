using System.Net;

namespace IxreNix.AuroraModules.FTPLibrary
{
    public static class CredentialExtensions
    {
        /// <summary>
        /// Converts custom ICredentials into a standard NetworkCredential object.
        /// If the credentials are unspecified, it returns an empty credentials object.
        /// If the password is null, it is replaced with an empty string.
        /// </summary>
        /// <param name="creds">The credentials to convert.</param>
        /// <returns>A NetworkCredential constructed from the provided credentials.</returns>
        public static NetworkCredential ToNetworkCredential(this ICredentials creds)
        {
            // If no credentials are provided, return an empty NetworkCredential.
            if (creds == null)
                return new NetworkCredential();

            // Ensure that a non-null password is used.
            return new NetworkCredential(creds.Username, creds.Password ?? string.Empty);
        }
    }
}
