/*
 * Builds a FluentFTP certificate-validation callback that pins one server certificate by its hash,
 * accepting it only when the presented thumbprint matches and logging each decision to the
 * console.
 */
using System;
using System.Security.Cryptography;
using FluentFTP;
using FluentFTP.Client.BaseClient;

namespace IxreNix.AuroraModules.FTPLibrary
{
    public static class CertificateHelper
    {
        /// <summary>
        /// Return an FtpSslValidation callback that accepts only the matching thumbprint.
        /// </summary>
        public static FtpSslValidation TrustOnlyThumbprint(string trustedThumbprint) =>
            (FluentFTP.Client.BaseClient.BaseFtpClient control,
                FtpSslValidationEventArgs e) =>
        {
            string? actualThumbprint = e.Certificate?.GetCertHashString();
            // Case is ignored, so upper- and lower-case hex forms match; a missing certificate
            // gives a null thumbprint and is refused.
            bool accept = string.Equals(actualThumbprint, trustedThumbprint, StringComparison.OrdinalIgnoreCase);

            Console.WriteLine($"[FTPS] ValidateCertificate => CertThumbprint={actualThumbprint}, Trusted={trustedThumbprint}, Accept={accept}.");
            e.Accept = accept;
        };
    }
}
