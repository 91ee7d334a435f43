/*
 * Adapts an SSH.NET ISftpFile listing entry to IRemoteClientObject, reading each property from the
 * wrapped entry on access, so SFTP and FTP listings share one shape.
 */
using System;
using Renci.SshNet.Sftp;

namespace IxreNix.AuroraModules.FTPLibrary
{
    public class SftpClientObject : IRemoteClientObject
    {
        private readonly ISftpFile file;
        public SftpClientObject(ISftpFile file) => this.file = file;

        public string Name => file.Name;
        public string FullPath => file.FullName;
        public bool IsDirectory => file.IsDirectory;
        public long Size => file.Length;
        public DateTime ModifiedDate => file.LastWriteTime;
    }
}
