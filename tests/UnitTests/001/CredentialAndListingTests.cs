/*
 * Checks three small adapters of the FTP library with xUnit facts. The first turns each credential
 * type into a NetworkCredential, the second joins a remote folder and a name, and the third wraps
 * a FluentFTP listing entry as a client object. Each fact builds its inputs inline and compares
 * tuples, so one assertion covers several properties at once.
 */
using System;
using FluentFTP;
using IxreNix.AuroraModules.FTPLibrary;
using Xunit;

namespace UnitTests._001
{
    public class CredentialAndListingTests
    {
        [Fact]
        public void ToNetworkCredentialCarriesUserAndPasswordAndBlanksMissingPassword()
        {
            var userPass = new UserPassCredentials { Username = "user", Password = "secret" }.ToNetworkCredential();
            Assert.Equal(("user", "secret"), (userPass.UserName, userPass.Password));

            // A key credential has no password, so the expected password is an empty string rather
            // than null.
            var key = new KeyCredentials { Username = "deploy", PrivateKeyPath = "id_ed25519" }.ToNetworkCredential();
            Assert.Equal(("deploy", ""), (key.UserName, key.Password));

            var anonymous = new AnonymousCredentials().ToNetworkCredential();
            Assert.Equal(("", ""), (anonymous.UserName, anonymous.Password));
        }

        [Fact]
        public void CombineRemotePathJoinsWithOneSlash()
        {
            Assert.Equal("/in/a.txt", Extensions.CombineRemotePath("/in", "a.txt"));
            // A trailing slash on the folder must not double up with the one the join adds.
            Assert.Equal("/in/a.txt", Extensions.CombineRemotePath("/in/", "a.txt"));
        }

        [Fact]
        public void FtpListItemAdapterMapsTheListingEntry()
        {
            var modified = new DateTime(2024, 5, 1, 12, 30, 0);
            var folder = new FtpClientObject(new FtpListItem { Name = "in", FullName = "/data/in", Type = FtpObjectType.Directory, Modified = modified });
            var file = new FtpClientObject(new FtpListItem { Name = "a.txt", FullName = "/data/a.txt", Type = FtpObjectType.File, Size = 42 });

            Assert.Equal(("in", "/data/in", true, modified), (folder.Name, folder.FullPath, folder.IsDirectory, folder.ModifiedDate));
            // 42L keeps the last tuple item a long, like Size, so both tuples have the same type
            // for Assert.Equal.
            Assert.Equal(("a.txt", "/data/a.txt", false, 42L), (file.Name, file.FullPath, file.IsDirectory, file.Size));
        }
    }
}
