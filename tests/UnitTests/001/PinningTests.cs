/*
 * Tests the two pinning validators, each made from one pin and fed one matching and one
 * non-matching input. The first is for TLS certificates and is built as a FluentFTP validation
 * handler. The second is for SSH host keys and is built as a predicate over the raw key bytes.
 */
using System;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using FluentFTP;
using IxreNix.AuroraModules.FTPLibrary;
using Xunit;

namespace UnitTests._001
{
    public class PinningTests
    {
        [Fact]
        public void CertificatePinAcceptsOnlyItsThumbprint()
        {
            using var rsa = RSA.Create(2048);
            var request = new CertificateRequest("CN=localhost", rsa, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
            // A throwaway self-signed certificate, valid from a day back to a day ahead, gives a
            // real thumbprint to pin.
            using var cert = request.CreateSelfSigned(DateTimeOffset.Now.AddDays(-1), DateTimeOffset.Now.AddDays(1));

            var matching = new FtpSslValidationEventArgs { Certificate = cert };
            // GetCertHashString gives upper-case hex, so matching a lower-cased pin also shows
            // that the thumbprint comparison ignores case. The handler is called with a null
            // sender.
            CertificateHelper.TrustOnlyThumbprint(cert.GetCertHashString().ToLowerInvariant())(null!, matching);
            Assert.True(matching.Accept);

            // Accept starts true, so the assertion shows that the handler clears it rather than
            // leaving it at a default.
            var other = new FtpSslValidationEventArgs { Certificate = cert, Accept = true };
            // Forty characters is the length of a hex SHA-1 thumbprint, and this one does not
            // match the certificate.
            CertificateHelper.TrustOnlyThumbprint(new string('A', 40))(null!, other);
            Assert.False(other.Accept);
        }

        [Fact]
        public void HostKeyPinAcceptsOnlyTheKeyWithItsExactSha256()
        {
            byte[] hostKey = { 0, 0, 0, 11, 115, 115, 104, 45, 101, 100, 50, 53, 53, 49, 57, 1, 2, 3 };
            string pin = Convert.ToBase64String(SHA256.HashData(hostKey));
            var validator = HostKeyHelper.TrustOnlySha256(pin);

            Assert.True(validator(hostKey));
            // Base64 is case-sensitive, so an upper-cased pin is a different pin and must be
            // refused.
            Assert.False(HostKeyHelper.TrustOnlySha256(pin.ToUpperInvariant())(hostKey));
            Assert.False(validator(new byte[] { 9, 9, 9 }));
        }
    }
}
