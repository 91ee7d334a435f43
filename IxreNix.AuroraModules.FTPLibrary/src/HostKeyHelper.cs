using System;
using System.Security.Cryptography;

namespace IxreNix.AuroraModules.FTPLibrary
{
    public static class HostKeyHelper
    {
        /// <summary>
        /// Accept only host keys whose SHA256 matches a specific base64 string.
        /// </summary>
        /// <param name="expectedSha256Base64">Base64-encoded SHA256 of the host key.</param>
        /// <returns>A validation function that accepts only keys with a matching SHA256.</returns>
        public static Func<byte[], bool> TrustOnlySha256(string expectedSha256Base64)
        {
            return (hostKey) =>
            {
                using var sha256 = SHA256.Create();
                var hash = sha256.ComputeHash(hostKey);
                var actualBase64 = Convert.ToBase64String(hash);
                var accept = string.Equals(actualBase64, expectedSha256Base64, StringComparison.Ordinal);

                // Log for diagnostics
                Console.WriteLine($"[SFTP] HostKeyCallback => ActualSHA256={actualBase64}, Expected={expectedSha256Base64}, Accept={accept}.");
                return accept;
            };
        }
    }
}
