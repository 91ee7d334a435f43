/*
 * Checks that remote clients cannot be made without a licence. The factory refuses both protocols
 * tried. Each client constructor throws a LicenseException whose message names its own feature.
 */
using IxreNix.AuroraModules.FTPLibrary;
using IxreNix.Licensing;
using Xunit;

namespace UnitTests._001
{
    public class RemoteClientLicenceTests
    {
        /// <summary>
        /// Builds a minimal server description with user and password credentials for the given
        /// protocol.
        /// </summary>
        private static ServerInformation Server(ProtocolTypeEnum protocol) => new ServerInformation
        {
            Host = "localhost",
            Protocol = protocol,
            Credentials = new UserPassCredentials { Username = "user", Password = "secret" }
        };

        [Fact]
        public void FactoryRefusesWithoutLicence()
        {
            Assert.Throws<LicenseException>(() => RemoteClientFactory.CreateClient(Server(ProtocolTypeEnum.FTP)));
            // Assert.Throws sees only an exception raised during the call, so the async factory
            // must refuse before it returns any task.
            Assert.Throws<LicenseException>(() => RemoteClientFactory.CreateClientAsync(Server(ProtocolTypeEnum.SFTP)));
        }

        [Fact]
        public void EachClientConstructorChecksItsOwnFeature()
        {
            // An FTPS server goes to the FTP client, whose refusal names FtpClientAdvanced;
            // further down, the SSH client is tied to the SFTP feature.
            var ftp = Assert.Throws<LicenseException>(() => new FtpRemoteClient(Server(ProtocolTypeEnum.FTPS)));
            Assert.Contains(nameof(LicenseFeature.FtpClientAdvanced), ftp.Message);
            var sftp = Assert.Throws<LicenseException>(() => new SftpRemoteClient(Server(ProtocolTypeEnum.SFTP)));
            Assert.Contains(nameof(LicenseFeature.SftpRemoteClient), sftp.Message);
            var ssh = Assert.Throws<LicenseException>(() => new SshRemoteClient(Server(ProtocolTypeEnum.SSH)));
            Assert.Contains(nameof(LicenseFeature.SFTP), ssh.Message);

            // The licence check comes before the null check on info.
            Assert.Throws<LicenseException>(() => new FtpRemoteClient(null!));
        }
    }
}
