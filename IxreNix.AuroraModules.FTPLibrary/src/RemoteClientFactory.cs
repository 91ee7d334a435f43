/*
 * Chooses the remote-client implementation from a server's protocol: SFTP and SSH each get their
 * own client, FTP and FTPS share FtpRemoteClient, and any other value throws
 * NotSupportedException. The sync and async methods make the same choice and differ only in the
 * interface they return.
 */
using IxreNix.Licensing;

namespace IxreNix.AuroraModules.FTPLibrary
{
    public static class RemoteClientFactory
    {
        public static IRemoteClient CreateClient(ServerInformation info)
        {
            // The SFTP license feature is checked for every protocol, FTP included, before any
            // client is built.
            LicenseManager.EnsureFeature(LicenseFeature.SFTP);

            return info.Protocol switch
            {
                ProtocolTypeEnum.SFTP => new SftpRemoteClient(info),
                ProtocolTypeEnum.SSH => new SshRemoteClient(info),
                ProtocolTypeEnum.FTP or ProtocolTypeEnum.FTPS => new FtpRemoteClient(info),
                _ => throw new System.NotSupportedException("Protocol not supported"),
            };
        }

        public static IRemoteClientAsync CreateClientAsync(ServerInformation info)
        {
            LicenseManager.EnsureFeature(LicenseFeature.SFTP);

            return info.Protocol switch
            {
                ProtocolTypeEnum.SFTP => new SftpRemoteClient(info),
                ProtocolTypeEnum.SSH => new SshRemoteClient(info),
                ProtocolTypeEnum.FTP or ProtocolTypeEnum.FTPS => new FtpRemoteClient(info),
                _ => throw new System.NotSupportedException("Protocol not supported"),
            };
        }
    }
}
