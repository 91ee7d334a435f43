/*
 * Declares the task-based remote file contract, released with await using through
 * IAsyncDisposable. Beyond what it shares with IRemoteClient, it adds batch uploads and downloads
 * of many files, and it lacks recursive listing, renaming, directory creation and
 * working-directory calls.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;

namespace IxreNix.AuroraModules.FTPLibrary
{
    /// <summary>
    /// Asynchronous remote file client (FTP, FTPS, SFTP; the SSH client supports only connecting).
    /// </summary>
    public interface IRemoteClientAsync : IAsyncDisposable
    {
        Task ConnectAsync();
        Task DisconnectAsync();
        Task<List<IRemoteClientObject>> ListDirectoryAsync(string path);
        Task DownloadFileAsync(string remotePath, string localPath);
        Task UploadFileAsync(string localPath, string remotePath);
        Task DeleteFileAsync(string remotePath);
        Task DeleteDirectoryAsync(string remotePath, bool force = false);
        Task UploadDirectoryRecursivelyAsync(string localDir, string remoteDir);
        Task DownloadDirectoryRecursivelyAsync(string remoteDir, string localDir);
        Task<bool> FileExistsAsync(string path);
        Task<bool> DirectoryExistsAsync(string path);
        /// <summary>
        /// Both batch calls default maxConcurrency to 4 when the argument is not passed.
        /// </summary>
        Task UploadManyFilesAsync(IEnumerable<string> localPaths, string remoteDir, int maxConcurrency = 4);
        Task DownloadManyFilesAsync(IEnumerable<string> remotePaths, string localDir, int maxConcurrency = 4);
        /// <summary>
        /// These take or fill a caller's Stream in place of a local file path.
        /// </summary>
        Task UploadStreamAsync(Stream source, string remotePath);
        Task DownloadStreamAsync(string remotePath, Stream destination);
    }
}
