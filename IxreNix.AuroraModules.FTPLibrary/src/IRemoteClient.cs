/*
 * Declares the blocking remote file contract, disposable through a using block. Unlike
 * IRemoteClientAsync, it offers recursive listing, directory creation, renaming, working-directory
 * control and a connection flag, but has no batch transfers of many files.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace IxreNix.AuroraModules.FTPLibrary
{
    /// <summary>
    /// Synchronous remote file client (FTP, FTPS, SFTP; the SSH client supports only connecting).
    /// </summary>
    public interface IRemoteClient : IDisposable
    {
        void Connect();
        void Disconnect();
        List<IRemoteClientObject> ListDirectory(string path);
        List<IRemoteClientObject> ListDirectoryRecursively(string path);
        void DownloadFile(string remotePath, string localPath);
        void UploadFile(string localPath, string remotePath);
        void DeleteFile(string remotePath);
        void DeleteDirectory(string remotePath, bool force = false);
        void UploadDirectoryRecursively(string localDir, string remoteDir);
        void DownloadDirectoryRecursively(string remoteDir, string localDir);
        bool FileExists(string path);
        bool DirectoryExists(string path);
        bool CreateDirectory(string path);
        /// <summary>
        /// The stream variants read from or write to a caller's Stream in place of a local file
        /// path.
        /// </summary>
        void UploadStream(Stream source, string remotePath);
        void DownloadStream(string remotePath, Stream destination);
        void RenameFile(string oldPath, string newPath);
        void SetWorkingDirectory(string path);
        string GetWorkingDirectory();
        /// <summary>
        /// Only this contract exposes connection state; the async one has no such property.
        /// </summary>
        bool IsConnected { get; }
    }
}
