using System;
using Renci.SshNet;

namespace IxreNix.AuroraModules.FTPLibrary
{
    /// <summary>
    /// Loads the private key file named by the credentials, with their passphrase when one is set.
    /// </summary>
    public static class SshPrivateKeyLoader
    {
        public static SshPrivateKeyLoadResult Load(ICredentials creds)
        {
            var keyFile = string.IsNullOrEmpty(creds.PassPhrase)
                ? new PrivateKeyFile(creds.PrivateKeyPath)
                : new PrivateKeyFile(creds.PrivateKeyPath, creds.PassPhrase);
            return new SshPrivateKeyLoadResult(keyFile);
        }
    }

    /// <summary>
    /// A loaded private key; disposing it releases the key once the connection is made.
    /// </summary>
    public sealed class SshPrivateKeyLoadResult : IDisposable
    {
        public SshPrivateKeyLoadResult(PrivateKeyFile keyFile) => KeyFile = keyFile;

        public PrivateKeyFile KeyFile { get; }

        public void Dispose() => KeyFile.Dispose();
    }
}
