using System.Threading.Tasks;
using FluentFTP;

namespace IxreNix.AuroraModules.FTPLibrary
{
    /// <summary>
    /// Provides asynchronous wrapper methods for FluentFTP.FtpClient.
    /// </summary>
    public static class FtpClientExtensions
    {
        /// <summary>
        /// Asynchronously retrieves a directory listing from the FTP server.
        /// </summary>
        /// <param name="client">The FTP client.</param>
        /// <param name="path">The directory path to list.</param>
        /// <returns>A task that returns an array of FTP list items.</returns>
        public static Task<FtpListItem[]> GetListingAsync(this FluentFTP.FtpClient client, string path)
        {
            // The blocking GetListing runs on a thread-pool thread. The caller is freed, but that
            // pool thread stays busy until the listing finishes.
            return Task.Run(() => client.GetListing(path));
        }
    }
}
