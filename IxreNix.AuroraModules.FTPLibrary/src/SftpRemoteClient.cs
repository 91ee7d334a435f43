using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security;
using System.Threading;
using System.Threading.Tasks;
using Renci.SshNet;
using Renci.SshNet.Common;
using Renci.SshNet.Sftp;

namespace IxreNix.AuroraModules.FTPLibrary
{
    /// <summary>
    /// Provides SFTP (SSH File Transfer Protocol) support by implementing the
    /// <see cref="IRemoteClient"/> and <see cref="IRemoteClientAsync"/> contracts.
    /// This class uses the SSH.NET library to handle connections, directory
    /// operations, and file transfers over SSH-based protocols.
    /// </summary>
    public class SftpRemoteClient : IRemoteClient, IRemoteClientAsync, IDisposable, IAsyncDisposable
    {
        private readonly ServerInformation info;
        private readonly ILogger logger;
        private SftpClient? client;
        private bool disposed;

        /// <summary>
        /// Initializes a new instance of the <see cref="SftpRemoteClient"/> class
        /// using the specified server configuration and optional logger.
        /// </summary>
        /// <param name="info">Connection details for the SFTP server.</param>
        /// <param name="logger">Optional logger broadcaster shared with other clients.</param>
        public SftpRemoteClient(ServerInformation info, ILogger? logger = null)
        {
            Licensing.LicenseManager.EnsureFeature(Licensing.LicenseFeature.SftpRemoteClient);
            this.info = info ?? throw new ArgumentNullException(nameof(info));
            this.logger = logger ?? info.Logger ?? DualLogger.Instance;
        }

        #region Logging Helpers
        private void LogInformation(string message)
        {
            logger?.LogInformation(message);
        }

        private void LogError(string message, Exception? exception = null)
        {
            logger?.LogError(message, exception);
        }
        #endregion

        #region IRemoteClient Implementation

        /// <summary>
        /// Connects to the SFTP server defined in <see cref="info"/> using SSH protocol,
        /// applying either private key authentication (if available) or password-based authentication.
        /// </summary>
        public void Connect()
        {
            var port = info.GetPortOrDefault();
            var reconnect = GetReconnectSettings();

            LogInformation($"[SFTP] Connect() called. Host={info.Host}, Port={port}.");

            for (int attempt = 1; attempt <= reconnect.MaxAttempts; attempt++)
            {
                LogInformation($"[SFTP] Attempt {attempt} of {reconnect.MaxAttempts}...");

                try
                {
                    ConnectOnce();
                    LogInformation("[SFTP] Connected successfully.");
                    return;
                }
                catch (Exception ex)
                {
                    LogError($"[SFTP] Connect failed: {ex.Message}.", ex);

                    if (attempt >= reconnect.MaxAttempts)
                        throw WrapSftpException(ex, "connect to the SFTP server");

                    Thread.Sleep(reconnect.DelayMs);
                }
            }
        }

        private void ConnectOnce()
        {
            var creds = info.Credentials;
            string username = string.IsNullOrWhiteSpace(creds?.Username)
                ? "anonymous"
                : creds.Username;

            // Build authentication methods
            var authMethods = new List<AuthenticationMethod>();

            // Prepare a list of disposables to clean up after connection
            var disposables = new List<IDisposable>();

            // 1) Private key authentication first if configured
            if (creds?.UsePrivateKeyAuth == true &&
                !string.IsNullOrWhiteSpace(creds.PrivateKeyPath))
            {
                LogInformation("[SFTP] Using PrivateKey auth.");
                var loadResult = SshPrivateKeyLoader.Load(creds);
                disposables.Add(loadResult);

                var pkAuthMethod = new PrivateKeyAuthenticationMethod(username, loadResult.KeyFile);
                authMethods.Add(pkAuthMethod);
            }

            // 2) Password fallback if a password is supplied
            if (creds != null && !string.IsNullOrEmpty(creds.Password))
            {
                LogInformation("[SFTP] Using Username/Password auth.");
                var passwordAuth = new PasswordAuthenticationMethod(username, creds.Password);
                authMethods.Add(passwordAuth);
            }

            // 3) If still none, fallback to None
            if (authMethods.Count == 0)
            {
                LogInformation("[SFTP] No authentication supplied; using none.");
                authMethods.Add(new NoneAuthenticationMethod(username));
            }

            int port = info.GetPortOrDefault();
            var connInfo = new ConnectionInfo(info.Host, port, username, authMethods.ToArray())
            {
                Timeout = TimeSpan.FromMilliseconds(info.TimeoutMs)
            };

            client = new SftpClient(connInfo)
            {
                OperationTimeout = TimeSpan.FromMilliseconds(info.TimeoutMs)
            };
            // The new client is closed by the next Dispose, also after an earlier Disconnect.
            disposed = false;

            // If the user provided a custom SFTP host key validator, hook it up
            if (info.SftpHostKeyValidator != null)
            {
                client.HostKeyReceived += (s, e) =>
                {
                    bool accept = info.SftpHostKeyValidator!(e.HostKey);
                    LogInformation($"[SFTP] HostKeyReceived => Accept={accept}");
                    e.CanTrust = accept;
                };
            }
            else
            {
                // Without a validator no host key is trusted, as FTPS refuses to connect without a
                // certificate validator; a pin such as HostKeyHelper.TrustOnlySha256 must be set.
                client.HostKeyReceived += (s, e) =>
                {
                    LogError("[SFTP] HostKeyReceived => Accept=False: no SftpHostKeyValidator is set.");
                    e.CanTrust = false;
                };
            }

            // Perform the actual connection
            try
            {
                client.Connect();
            }
            finally
            {
                // Dispose PK file objects or other temp auth resources
                foreach (var d in disposables)
                {
                    d.Dispose();
                }
            }
        }

        /// <summary>
        /// Disconnects from the SFTP server by disposing of the client instance.
        /// </summary>
        public void Disconnect()
        {
            LogInformation("[SFTP] Disconnect() called.");
            Dispose();
        }

        /// <summary>
        /// Lists the objects (files and directories) in the specified SFTP path.
        /// </summary>
        /// <param name="path">SFTP path to list.</param>
        /// <returns>A list of <see cref="IRemoteClientObject"/> representing files and directories.</returns>
        public List<IRemoteClientObject> ListDirectory(string path)
        {
            EnsureConnected();
            LogInformation($"[SFTP] ListDirectory('{path}')");
            var reconnect = GetReconnectSettings();
            int attempt = 1;

            while (attempt <= reconnect.MaxAttempts)
            {
                try
                {
                    return client!.ListDirectory(path)
                        .Where(f => f.Name != "." && f.Name != "..")
                        .Select(f => (IRemoteClientObject)new SftpClientObject(f))
                        .ToList();
                }
                catch (Exception ex)
                {
                    LogError($"[SFTP] ListDirectory failed: {ex.Message}.", ex);

                    if (attempt >= reconnect.MaxAttempts)
                        throw WrapSftpException(ex, "list directory", path);

                    Thread.Sleep(reconnect.DelayMs);

                    attempt++;
                }
            }

            return new List<IRemoteClientObject>();
        }

        /// <summary>
        /// Recursively lists all files and directories starting from the specified path.
        /// </summary>
        /// <param name="path">SFTP path to start listing from.</param>
        /// <returns>
        /// A list of <see cref="IRemoteClientObject"/> objects encompassing all nested files and directories.
        /// </returns>
        public List<IRemoteClientObject> ListDirectoryRecursively(string path)
        {
            EnsureConnected();
            LogInformation($"[SFTP] ListDirectoryRecursively('{path}')");
            var result = new List<IRemoteClientObject>();
            var items = ListDirectory(path);

            foreach (var it in items)
            {
                result.Add(it);
                if (it.IsDirectory)
                {
                    result.AddRange(ListDirectoryRecursively(it.FullPath));
                }
            }

            return result;
        }

        /// <summary>
        /// Downloads a file from the SFTP server to a specified local path.
        /// </summary>
        /// <param name="remotePath">SFTP path of the source file.</param>
        /// <param name="localPath">Local filesystem path where the downloaded file will be saved.</param>
        public void DownloadFile(string remotePath, string localPath)
        {
            EnsureConnected();
            LogInformation($"[SFTP] DownloadFile('{remotePath}' => '{localPath}')");
            var reconnect = GetReconnectSettings();
            int attempt = 1;

            while (attempt <= reconnect.MaxAttempts)
            {
                try
                {
                    // If we have a progress callback, do streaming
                    if (info.ProgressCallback == null)
                    {
                        using var fs = File.Create(localPath);
                        client!.DownloadFile(remotePath, fs);
                    }
                    else
                    {
                        DownloadFileWithProgress(remotePath, localPath);
                    }
                    return;
                }
                catch (Exception ex)
                {
                    LogError($"[SFTP] DownloadFile failed: {ex.Message}.", ex);

                    if (attempt >= reconnect.MaxAttempts)
                        throw WrapSftpException(ex, "download file", remotePath);

                    Thread.Sleep(reconnect.DelayMs);

                    attempt++;
                }
            }
        }

        /// <summary>
        /// Downloads a file from the SFTP server to a specified local path while reporting progress.
        /// </summary>
        /// <remarks>
        /// Performs a streaming download so that the configured <see cref="ServerInformation.ProgressCallback"/> can be
        /// invoked periodically with the number of bytes transferred and total file size. Used when
        /// <see cref="ServerInformation.ProgressCallback"/> is not <see langword="null"/>.
        /// </remarks>
        /// <param name="remotePath">SFTP path of the source file.</param>
        /// <param name="localPath">Local filesystem path where the downloaded file will be saved.</param>
        private void DownloadFileWithProgress(string remotePath, string localPath)
        {
            var attrs = client!.GetAttributes(remotePath);
            long totalBytes = attrs?.Size ?? -1;
            long bytesDone = 0;

            LogInformation($"[SFTP] DownloadFileWithProgress totalBytes={totalBytes}.");

            using (var sftpStream = client.OpenRead(remotePath))
            using (var localStream = File.Create(localPath))
            {
                byte[] buffer = new byte[64 * 1024];
                int read;

                while ((read = sftpStream.Read(buffer, 0, buffer.Length)) > 0)
                {
                    localStream.Write(buffer, 0, read);
                    bytesDone += read;

                    // Let your callback handle partial updates
                    info.ProgressCallback?.Invoke(bytesDone, totalBytes, false);
                }
            }
        }

        /// <summary>
        /// Uploads a local file to the SFTP server at the specified path.
        /// </summary>
        /// <param name="localPath">Local filesystem path of the file to upload.</param>
        /// <param name="remotePath">SFTP path where the file will be stored.</param>
        public void UploadFile(string localPath, string remotePath)
        {
            EnsureConnected();
            LogInformation($"[SFTP] UploadFile('{localPath}' => '{remotePath}')");
            var reconnect = GetReconnectSettings();
            int attempt = 1;

            while (attempt <= reconnect.MaxAttempts)
            {
                try
                {
                    if (info.ProgressCallback == null)
                    {
                        using var fs = File.OpenRead(localPath);
                        client!.UploadFile(fs, remotePath);
                    }
                    else
                    {
                        UploadFileWithProgress(localPath, remotePath);
                    }
                    return;
                }
                catch (Exception ex)
                {
                    LogError($"[SFTP] UploadFile failed: {ex.Message}.", ex);

                    if (attempt >= reconnect.MaxAttempts)
                        throw WrapSftpException(ex, "upload file", remotePath);

                    Thread.Sleep(reconnect.DelayMs);

                    attempt++;
                }
            }
        }

        private void UploadFileWithProgress(string localPath, string remotePath)
        {
            long totalBytes = -1;
            try
            {
                var localInfo = new FileInfo(localPath);
                totalBytes = localInfo.Length;
            }
            catch { }

            long bytesDone = 0;

            LogInformation($"[SFTP] UploadFileWithProgress totalBytes={totalBytes}.");

            using var fsLocal = File.OpenRead(localPath);
            using var sftpStream = client!.Open(remotePath, FileMode.Create, FileAccess.Write);
            byte[] buffer = new byte[64 * 1024];
            int read;

            while ((read = fsLocal.Read(buffer, 0, buffer.Length)) > 0)
            {
                sftpStream.Write(buffer, 0, read);
                bytesDone += read;
                info.ProgressCallback?.Invoke(bytesDone, totalBytes, true);
            }
        }

        /// <summary>
        /// Checks whether a specified file exists at the given SFTP path.
        /// </summary>
        /// <param name="path">SFTP path to check for file existence.</param>
        /// <returns>True if the file exists; otherwise, false.</returns>
        public bool FileExists(string path)
        {
            EnsureConnected();
            LogInformation($"[SFTP] FileExists('{path}')");
            var reconnect = GetReconnectSettings();
            int attempt = 1;

            while (attempt <= reconnect.MaxAttempts)
            {
                try
                {
                    var attrs = client!.GetAttributes(path);
                    return !attrs.IsDirectory;
                }
                catch (Exception ex)
                {
                    LogError($"[SFTP] FileExists failed: {ex.Message}.", ex);

                    if (attempt >= reconnect.MaxAttempts)
                        return false;

                    Thread.Sleep(reconnect.DelayMs);

                    attempt++;
                }
            }

            return false;
        }

        /// <summary>
        /// Checks whether a specified directory exists at the given SFTP path.
        /// </summary>
        /// <param name="path">SFTP path to check for directory existence.</param>
        /// <returns>True if the directory exists; otherwise, false.</returns>
        public bool DirectoryExists(string path)
        {
            EnsureConnected();
            LogInformation($"[SFTP] DirectoryExists('{path}')");
            var reconnect = GetReconnectSettings();
            int attempt = 1;

            while (attempt <= reconnect.MaxAttempts)
            {
                try
                {
                    return client!.Exists(path) && client.GetAttributes(path).IsDirectory;
                }
                catch (Exception ex)
                {
                    LogError($"[SFTP] DirectoryExists failed: {ex.Message}.", ex);

                    if (attempt >= reconnect.MaxAttempts)
                        return false;

                    Thread.Sleep(reconnect.DelayMs);

                    attempt++;
                }
            }

            return false;
        }

        /// <summary>
        /// Creates a directory at the specified SFTP path.
        /// </summary>
        /// <param name="path">SFTP path where the directory will be created.</param>
        /// <returns>True if the directory creation is successful; otherwise, false.</returns>
        public bool CreateDirectory(string path)
        {
            EnsureConnected();
            LogInformation($"[SFTP] CreateDirectory('{path}')");
            var reconnect = GetReconnectSettings();
            int attempt = 1;

            while (attempt <= reconnect.MaxAttempts)
            {
                try
                {
                    client!.CreateDirectory(path);
                    return true;
                }
                catch (Exception ex)
                {
                    LogError($"[SFTP] CreateDirectory failed: {ex.Message}.", ex);

                    if (attempt >= reconnect.MaxAttempts)
                        return false;

                    Thread.Sleep(reconnect.DelayMs);

                    attempt++;
                }
            }

            return false;
        }

        /// <summary>
        /// Deletes a file at the specified SFTP path.
        /// </summary>
        /// <param name="remotePath">SFTP path of the file to be deleted.</param>
        public void DeleteFile(string remotePath)
        {
            EnsureConnected();
            LogInformation($"[SFTP] DeleteFile('{remotePath}')");
            client!.DeleteFile(remotePath);
        }

        /// <summary>
        /// Deletes a directory at the specified SFTP path. If <paramref name="force"/> is true,
        /// recursively deletes all files and subdirectories.
        /// </summary>
        /// <param name="remotePath">SFTP path of the directory to be deleted.</param>
        /// <param name="force">Indicates whether to force recursive deletion even if files exist.</param>
        public void DeleteDirectory(string remotePath, bool force = false)
        {
            EnsureConnected();
            LogInformation($"[SFTP] DeleteDirectory('{remotePath}', force={force})");

            if (!force)
            {
                client!.DeleteDirectory(remotePath);
            }
            else
            {
                RecursivelyDeleteDirectory(remotePath);
            }
        }

        private void RecursivelyDeleteDirectory(string remotePath)
        {
            var items = client!.ListDirectory(remotePath)
                     .Where(f => f.Name != "." && f.Name != "..");

            foreach (var item in items)
            {
                string itemPath = item.FullName;
                if (item.IsDirectory)
                {
                    RecursivelyDeleteDirectory(itemPath);
                }
                else
                {
                    client.DeleteFile(itemPath);
                }
            }
            client.DeleteDirectory(remotePath);
        }

        /// <summary>
        /// Uploads a local directory and all its contents to the specified SFTP path.
        /// </summary>
        /// <param name="localDir">Local directory path to upload from.</param>
        /// <param name="remoteDir">SFTP path where the directory will be uploaded.</param>
        public void UploadDirectoryRecursively(string localDir, string remoteDir)
        {
            EnsureConnected();
            LogInformation($"[SFTP] UploadDirectoryRecursively('{localDir}' => '{remoteDir}')");

            if (!Directory.Exists(localDir))
            {
                throw new DirectoryNotFoundException($"Local dir not found: {localDir}");
            }

            if (!DirectoryExists(remoteDir))
            {
                client!.CreateDirectory(remoteDir);
            }

            foreach (var entry in Directory.GetFileSystemEntries(localDir))
            {
                string name = Path.GetFileName(entry);
                string remoteSubPath = CombineRemotePath(remoteDir, name);

                if (File.GetAttributes(entry).HasFlag(FileAttributes.Directory))
                {
                    UploadDirectoryRecursively(entry, remoteSubPath);
                }
                else
                {
                    UploadFile(entry, remoteSubPath);
                }
            }
        }

        /// <summary>
        /// Downloads a directory and all its contents from the specified SFTP path to a local path.
        /// </summary>
        /// <param name="remoteDir">SFTP path to download from.</param>
        /// <param name="localDir">Local directory path to save the downloaded content.</param>
        public void DownloadDirectoryRecursively(string remoteDir, string localDir)
        {
            EnsureConnected();
            LogInformation($"[SFTP] DownloadDirectoryRecursively('{remoteDir}' => '{localDir}')");

            if (!Directory.Exists(localDir))
            {
                Directory.CreateDirectory(localDir);
            }

            var items = client!.ListDirectory(remoteDir)
                .Where(f => f.Name != "." && f.Name != "..");

            foreach (var item in items)
            {
                string name = item.Name;
                string localPath = CombineLocalPath(localDir, name);
                string sftpPath = item.FullName;

                if (item.IsDirectory)
                {
                    DownloadDirectoryRecursively(sftpPath, localPath);
                }
                else
                {
                    DownloadFile(sftpPath, localPath);
                }
            }
        }

        /// <summary>
        /// Uploads a stream of data to the specified SFTP path.
        /// </summary>
        /// <param name="source">The <see cref="Stream"/> containing data to upload.</param>
        /// <param name="remotePath">SFTP path where the stream's data will be stored.</param>
        public void UploadStream(Stream source, string remotePath)
        {
            EnsureConnected();
            LogInformation($"[SFTP] UploadStream('{remotePath}')");

            using var sftpFile = client!.Open(remotePath, FileMode.Create, FileAccess.Write);
            source.CopyTo(sftpFile);
        }

        /// <summary>
        /// Downloads data from a specified SFTP path to a provided <see cref="Stream"/>.
        /// </summary>
        /// <param name="remotePath">SFTP path of the source file.</param>
        /// <param name="destination">Stream where the downloaded data will be stored.</param>
        public void DownloadStream(string remotePath, Stream destination)
        {
            EnsureConnected();
            LogInformation($"[SFTP] DownloadStream('{remotePath}')");

            using var sftpFile = client!.OpenRead(remotePath);
            sftpFile.CopyTo(destination);
        }

        /// <summary>
        /// Renames a file at the specified SFTP path to a new path.
        /// </summary>
        /// <param name="oldPath">The current SFTP path of the file.</param>
        /// <param name="newPath">The new SFTP path to rename the file to.</param>
        public void RenameFile(string oldPath, string newPath)
        {
            EnsureConnected();
            LogInformation($"[SFTP] RenameFile('{oldPath}'->'{newPath}')");
            client!.RenameFile(oldPath, newPath);
        }

        /// <summary>
        /// Sets the working directory on the SFTP server to the specified path.
        /// </summary>
        /// <param name="path">SFTP path to set as the working directory.</param>
        public void SetWorkingDirectory(string path)
        {
            EnsureConnected();
            LogInformation($"[SFTP] SetWorkingDirectory('{path}')");
            client!.ChangeDirectory(path);
        }

        /// <summary>
        /// Gets the current working directory on the SFTP server.
        /// </summary>
        /// <returns>The current working directory path.</returns>
        public string GetWorkingDirectory()
        {
            EnsureConnected();
            LogInformation("[SFTP] GetWorkingDirectory");
            return client!.WorkingDirectory!;
        }

        /// <summary>
        /// Gets a value indicating whether the current SFTP client is connected to the server.
        /// </summary>
        public bool IsConnected
        {
            get
            {
                LogInformation("[SFTP] IsConnected");
                return client != null && client.IsConnected;
            }
        }

        private static string CombineLocalPath(string baseDir, string name)
        {
            string baseFull = Path.GetFullPath(baseDir);
            string combined = Path.GetFullPath(Path.Combine(baseFull, name));
            string prefix = baseFull.EndsWith(Path.DirectorySeparatorChar.ToString())
                ? baseFull
                : baseFull + Path.DirectorySeparatorChar;

            if (!combined.StartsWith(prefix, StringComparison.Ordinal))
                throw new InvalidDataException($"Remote entry name '{name}' resolves outside the local directory '{baseDir}'.");

            return combined;
        }

        private static string CombineRemotePath(string dir, string filename)
        {
            if (dir.EndsWith("/"))
                return dir + filename;
            else
                return dir + "/" + filename;
        }

        /// <summary>
        /// Retrieves reconnect settings from the server configuration.
        /// </summary>
        /// <returns>Reconnect settings.</returns>
        private ReconnectSettings GetReconnectSettings()
        {
            return info.GetReconnectSettings();
        }

        private Exception WrapSftpException(Exception ex, string action, string? target = null)
        {
            var targetInfo = string.IsNullOrWhiteSpace(target) ? string.Empty : $" '{target}'";

            return ex switch
            {
                SftpPermissionDeniedException => new UnauthorizedAccessException($"Permission denied while attempting to {action}{targetInfo}. {ex.Message}", ex),
                SftpPathNotFoundException => new FileNotFoundException($"Path not found while attempting to {action}{targetInfo}. {ex.Message}", target),
                SshAuthenticationException => new InvalidOperationException($"Authentication failed while attempting to {action}. {ex.Message}", ex),
                _ => new InvalidOperationException($"Failed to {action}{targetInfo}: {ex.Message}", ex)
            };
        }
        #endregion

        #region IRemoteClientAsync Implementation
        /// <summary>
        /// Asynchronously connects to the SFTP server.
        /// </summary>
        /// <returns>A task that represents the asynchronous connect operation.</returns>
        public Task ConnectAsync() => Task.Run(Connect);

        /// <summary>
        /// Asynchronously disconnects from the SFTP server.
        /// </summary>
        /// <returns>A task that represents the asynchronous disconnect operation.</returns>
        public Task DisconnectAsync() => Task.Run(Disconnect);

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        public ValueTask DisposeAsync()
        {
            Dispose();
            return default;
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposed) return;
            if (disposing)
            {
                try
                {
                    client?.Disconnect();
                }
                catch (Exception ex)
                {
                    LogError($"[SFTP] Dispose disconnect failed: {ex.Message}.", ex);
                }
                client?.Dispose();
                client = null;
            }
            disposed = true;
        }
        #endregion

        #region Additional async convenience methods
        /// <summary>
        /// Asynchronously lists the contents of a specified SFTP directory.
        /// </summary>
        /// <param name="path">SFTP path to list files and directories from.</param>
        /// <returns>A task that represents the asynchronous listing operation. The task result contains
        /// a list of <see cref="IRemoteClientObject"/> instances representing files and directories.</returns>
        public Task<List<IRemoteClientObject>> ListDirectoryAsync(string path) => Task.Run(() => ListDirectory(path));

        /// <summary>
        /// Asynchronously downloads a file from a specified SFTP path to a local file path.
        /// </summary>
        /// <param name="remotePath">SFTP path of the file to download.</param>
        /// <param name="localPath">Local filesystem path where the downloaded file should be saved.</param>
        /// <returns>A task that represents the asynchronous download operation.</returns>
        public Task DownloadFileAsync(string remotePath, string localPath) => Task.Run(() => DownloadFile(remotePath, localPath));

        /// <summary>
        /// Asynchronously uploads a local file to a specified SFTP path.
        /// </summary>
        /// <param name="localPath">Local filesystem path of the file to upload.</param>
        /// <param name="remotePath">SFTP path where the file should be uploaded to.</param>
        /// <returns>A task that represents the asynchronous upload operation.</returns>
        public Task UploadFileAsync(string localPath, string remotePath) => Task.Run(() => UploadFile(localPath, remotePath));
        #endregion

        #region Additional async convenience methods
        /// <summary>
        /// Asynchronously checks whether a file exists at the specified SFTP path.
        /// </summary>
        /// <param name="path">SFTP path of the file to check.</param>
        /// <returns>A task that represents the asynchronous file existence check operation.
        /// The task result contains <c>true</c> if the file exists; otherwise, <c>false</c>.</returns>
        public Task<bool> FileExistsAsync(string path) => Task.Run(() => FileExists(path));

        /// <summary>
        /// Asynchronously checks whether a directory exists at the specified SFTP path.
        /// </summary>
        /// <param name="path">SFTP path of the directory to check.</param>
        /// <returns>A task that represents the asynchronous directory existence check operation.
        /// The task result contains <c>true</c> if the directory exists; otherwise, <c>false</c>.</returns>
        public Task<bool> DirectoryExistsAsync(string path) => Task.Run(() => DirectoryExists(path));

        /// <summary>
        /// Asynchronously deletes a file at the specified SFTP path.
        /// </summary>
        /// <param name="remotePath">SFTP path of the file to delete.</param>
        /// <returns>A task that represents the asynchronous file deletion operation.</returns>
        public Task DeleteFileAsync(string remotePath) => Task.Run(() => DeleteFile(remotePath));

        /// <summary>
        /// Asynchronously deletes a directory at the specified SFTP path. Set the <paramref name="force"/> parameter
        /// to <c>true</c> to delete the directory even if it contains files or subdirectories.
        /// </summary>
        /// <param name="remotePath">SFTP path of the directory to delete.</param>
        /// <param name="force">Indicates whether to force deletion of the directory, including its contents.</param>
        /// <returns>A task that represents the asynchronous directory deletion operation.</returns>
        public Task DeleteDirectoryAsync(string remotePath, bool force = false) => Task.Run(() => DeleteDirectory(remotePath, force));

        /// <summary>
        /// Asynchronously uploads a local directory, including its contents recursively, to a specified SFTP path.
        /// </summary>
        /// <param name="localDir">Local filesystem path of the directory to upload.</param>
        /// <param name="remoteDir">SFTP path where the directory should be uploaded to.</param>
        /// <returns>A task that represents the asynchronous directory upload operation.</returns>
        public Task UploadDirectoryRecursivelyAsync(string localDir, string remoteDir) => Task.Run(() => UploadDirectoryRecursively(localDir, remoteDir));

        /// <summary>
        /// Asynchronously downloads a directory, including its contents recursively, from a specified SFTP path
        /// to a local filesystem path.
        /// </summary>
        /// <param name="remoteDir">SFTP path of the directory to download.</param>
        /// <param name="localDir">Local filesystem path where the directory should be downloaded to.</param>
        /// <returns>A task that represents the asynchronous directory download operation.</returns>
        public Task DownloadDirectoryRecursivelyAsync(string remoteDir, string localDir) => Task.Run(() => DownloadDirectoryRecursively(remoteDir, localDir));
        #endregion

        #region Concurrency helpers
        /// <summary>
        /// Asynchronously uploads multiple local files to a remote SFTP directory, with optional
        /// concurrency control. Uses <paramref name="maxConcurrency"/> to limit the number of
        /// simultaneous uploads.
        /// </summary>
        /// <param name="localPaths">A collection of local file paths that need to be uploaded.</param>
        /// <param name="remoteDir">The destination directory on the SFTP server.</param>
        /// <param name="maxConcurrency">The maximum number of files to upload simultaneously. Defaults to 4.</param>
        /// <returns>A task that represents the asynchronous upload operation of multiple files.</returns>
        public async Task UploadManyFilesAsync(IEnumerable<string> localPaths, string remoteDir, int maxConcurrency = 4)
        {
            EnsureConnected();
            LogInformation($"[SFTP] UploadManyFilesAsync to '{remoteDir}', concurrency={maxConcurrency}");

            var sem = new SemaphoreSlim(maxConcurrency);
            var tasks = new List<Task>();

            foreach (var localPath in localPaths)
            {
                await sem.WaitAsync().ConfigureAwait(false);
                tasks.Add(Task.Run(async () =>
                {
                    try
                    {
                        string fileName = Path.GetFileName(localPath);
                        string newRemotePath = CombineRemotePath(remoteDir, fileName);

                        LogInformation($"[SFTP] Upload {localPath} => {newRemotePath}");
                        await UploadFileAsync(localPath, newRemotePath);
                    }
                    finally
                    {
                        sem.Release();
                    }
                }));
            }

            await Task.WhenAll(tasks).ConfigureAwait(false);
            LogInformation("[SFTP] UploadManyFilesAsync complete.");
        }

        /// <summary>
        /// Asynchronously downloads multiple remote SFTP files to a specified local directory, with optional
        /// concurrency control. Uses <paramref name="maxConcurrency"/> to limit the number of
        /// simultaneous downloads.
        /// </summary>
        /// <param name="remotePaths">A collection of remote file paths on the SFTP server that need to be downloaded.</param>
        /// <param name="localDir">The local directory where the downloaded files will be saved.</param>
        /// <param name="maxConcurrency">The maximum number of files to download simultaneously. Defaults to 4.</param>
        /// <returns>A task that represents the asynchronous download operation of multiple files.</returns>
        public async Task DownloadManyFilesAsync(IEnumerable<string> remotePaths, string localDir, int maxConcurrency = 4)
        {
            EnsureConnected();
            LogInformation($"[SFTP] DownloadManyFilesAsync to '{localDir}', concurrency={maxConcurrency}");

            var sem = new SemaphoreSlim(maxConcurrency);
            var tasks = new List<Task>();

            foreach (var remotePath in remotePaths)
            {
                await sem.WaitAsync().ConfigureAwait(false);
                tasks.Add(Task.Run(async () =>
                {
                    try
                    {
                        string fileName = Path.GetFileName(remotePath);
                        string localPath = Path.Combine(localDir, fileName);

                        LogInformation($"[SFTP] Download {remotePath} => {localPath}");
                        await DownloadFileAsync(remotePath, localPath);
                    }
                    finally
                    {
                        sem.Release();
                    }
                }));
            }

            await Task.WhenAll(tasks).ConfigureAwait(false);
            LogInformation("[SFTP] DownloadManyFilesAsync complete.");
        }
        #endregion

        #region Stream-based async methods
        /// <summary>
        /// Asynchronously uploads data from a provided <see cref="Stream"/> to a specified SFTP path.
        /// </summary>
        /// <param name="source">The <see cref="Stream"/> containing the data to upload.</param>
        /// <param name="remotePath">SFTP path where the stream's data should be uploaded to.</param>
        /// <returns>A task that represents the asynchronous upload operation.</returns>
        public async Task UploadStreamAsync(Stream source, string remotePath)
        {
            LogInformation("[SFTP] UploadStreamAsync => " + remotePath);
            EnsureConnected();
            await Task.Run(() =>
            {
                using var sftpFile = client!.Open(remotePath, FileMode.Create, FileAccess.Write);
                source.CopyTo(sftpFile);
            });
        }

        /// <summary>
        /// Asynchronously downloads data from a specified SFTP path into a destination <see cref="Stream"/>.
        /// </summary>
        /// <param name="remotePath">SFTP path of the file to download.</param>
        /// <param name="destination">The <see cref="Stream"/> where the downloaded data should be stored.</param>
        /// <returns>A task that represents the asynchronous download operation.</returns>
        public async Task DownloadStreamAsync(string remotePath, Stream destination)
        {
            LogInformation("[SFTP] DownloadStreamAsync => local Stream");
            EnsureConnected();
            await Task.Run(() =>
            {
                using var sftpFile = client!.OpenRead(remotePath);
                sftpFile.CopyTo(destination);
            });
        }
        #endregion

        #region Helpers

        private void EnsureConnected()
        {
            if (client == null || !client.IsConnected)
            {
                throw new InvalidOperationException("SFTP client is not connected. Call Connect() first.");
            }
        }
        #endregion
    }
}
