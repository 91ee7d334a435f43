// Stand-in for the maker's licence module, which cannot be had here.
// It always refuses: no setting, key, date or call makes it grant anything.
using System;

namespace IxreNix.Licensing
{
    public enum LicenseFeature
    {
        SFTP,
        FtpClientAdvanced,
        SftpRemoteClient,
        Ack999,
        TA1,
        Deidentifier
    }

    public sealed class LicenseException : InvalidOperationException
    {
        public LicenseException(string message) : base(message) { }
    }

    public static class LicenseManager
    {
        public static void EnsureLicensed()
        {
            throw new LicenseException("No licence is installed.");
        }

        public static void EnsureFeature(LicenseFeature feature)
        {
            throw new LicenseException($"No licence is installed for the feature {feature}.");
        }
    }
}
