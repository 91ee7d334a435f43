/*
 * Wraps a FluentFTP client behind the module's remote-client interfaces, covering connect,
 * listing, file and stream transfers, existence checks, deletes and working-directory calls.
 * Connect or ConnectAsync must run first: it builds a new FtpClient from the ServerInformation
 * (credentials, passive or active mode, FTPS mode, certificate handling) and stores it in the one
 * client field. Every other method reads that field after EnsureConnected checks it. Most single
 * operations repeat in a loop of MaxAttempts tries with a DelayMs pause, logging each failure. The
 * async methods mostly push the same blocking calls onto the thread pool, and Disconnect and
 * Dispose share one path that closes and drops the client.
 */
using FluentFTP;
using FluentFTP.Exceptions;
using IxreNix.Licensing;
using System.Linq;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Threading;
using System.Threading.Tasks;

namespace IxreNix.AuroraModules.FTPLibrary
{
    /// <summary>
    /// Implements the IRemoteClient/IRemoteClientAsync interfaces using FluentFTP.
    /// Logging uses:
    ///   1) the logger passed to the constructor if non-null
    ///   2) else info.Logger if non-null
    ///   3) else DualLogger.Instance
    /// 
    /// Supports optional progress reporting via ServerInformation.ProgressCallback.
    /// 
    /// Each single operation is retried according to info.GetReconnectSettings().
    /// </summary>
    public class FtpRemoteClient : IRemoteClient, IRemoteClientAsync, IDisposable, System.IAsyncDisposable
    {
        /// <summary>
        /// Settings source for every call; it is read at each operation, so host, credentials,
        /// progress callback and retry settings are taken at the moment of use.
        /// </summary>
        private readonly ServerInformation info;
        private readonly ILogger? logger;
        /// <summary>
        /// The single live FluentFTP connection; null before Connect and after Dispose, and
        /// replaced on each connect attempt.
        /// </summary>
        private FtpClient? client;
        /// <summary>
        /// True once Dispose has run; Dispose(bool) does nothing while it is set.
        /// </summary>
        private bool disposed;

        public FtpRemoteClient(ServerInformation info, ILogger? logger = null)
        {
            LicenseManager.EnsureFeature(LicenseFeature.FtpClientAdvanced);

            this.info = info ?? throw new ArgumentNullException(nameof(info));
            // prefer constructor-passed logger, then info.Logger, then DualLogger.Instance
            this.logger = logger ?? info.Logger ?? DualLogger.Instance;
        }

        // -------------------------------------------------------
        // Logging helpers
        // -------------------------------------------------------
        private void LogInformation(string message)
        {
            // The constructor falls back to DualLogger.Instance, so this is null only if that
            // instance is null.
            logger?.LogInformation(message);
        }

        private void LogError(string message, Exception? exception = null)
        {
            logger?.LogError(message, exception);
        }

        // -------------------------------------------------------
        // Synchronous Methods
        // -------------------------------------------------------
        public void Connect()
        {
            // The resolved port is only logged here; ConnectOnce resolves it again for the client
            // and for the implicit-FTPS choice.
            int port = info.GetPortOrDefault();
            var reconnect = GetReconnectSettings();

            LogInformation($"[FTPS/FTP] Connect() Host={info.Host}, Port={port}, UsePassive={info.UsePassive}.");

            // With MaxAttempts 3 and DelayMs 2000, a failing server gets three tries with
            // two-second sleeps between them, and then the last exception is rethrown with its
            // stack intact. With MaxAttempts below 1 the body never runs, and Connect returns
            // without a client.
            for (int attempt = 1; attempt <= reconnect.MaxAttempts; attempt++)
            {
                LogInformation($"[FTPS/FTP] Attempt {attempt} of {reconnect.MaxAttempts}...");
                try
                {
                    // FluentFTP handles FTP, FTPS, or FTPS Implicit
                    ConnectOnce();
                    LogInformation("[FTPS/FTP] Connected successfully.");
                    return;
                }
                catch (Exception ex)
                {
                    // Every exception is retried, including the InvalidOperationException
                    // ConnectOnce throws for a missing FTPS validator, so that settings error is
                    // logged on each attempt before it escapes.
                    LogError($"[FTPS/FTP] Connect failed: {ex.Message}.", ex);

                    if (attempt < reconnect.MaxAttempts)
                    {
                        // Blocks the calling thread; under ConnectAsync this runs on a thread-pool
                        // thread.
                        System.Threading.Thread.Sleep(reconnect.DelayMs);
                        continue;
                    }
                    throw;
                }
            }
        }

        private void ConnectOnce()
        {
            // cred may be null; the null-conditional checks below then count as no user and no
            // password, which gives anonymous login.
            var cred = info.Credentials;
            int port = info.GetPortOrDefault();

            // Decide how to set up the FtpClient
            bool hasUser = !string.IsNullOrWhiteSpace(cred?.Username);
            bool hasPass = !string.IsNullOrWhiteSpace(cred?.Password);

            // Both present uses the user/password constructor. A user alone sends a
            // NetworkCredential with an empty password when Password is null, and a whitespace
            // password is passed as is. No user means anonymous, even if a password is set.
            if (hasUser && hasPass)
            {
                LogInformation("[FTPS/FTP] Using Username/Password.");
                client = new FtpClient(info.Host!, cred!.Username!, cred.Password!, port);
            }
            else if (hasUser)
            {
                LogInformation("[FTPS/FTP] Using Username, blank password.");
                client = new FtpClient(info.Host!, new NetworkCredential(cred!.Username, cred.Password ?? string.Empty), port);
            }
            else
            {
                LogInformation("[FTPS/FTP] Using anonymous login.");
                client = new FtpClient(info.Host!, port);
            }

            // The new client is closed by the next Dispose, also after an earlier Disconnect.
            disposed = false;

            // Set a connection timeout
            client.Config.ConnectTimeout = info.TimeoutMs;

            // Passive vs. Active
            if (info.UsePassive)
            {
                // DisableEpsv picks the variant: PASVEX instead of PASV in passive mode. Active mode
                // has no EPSV, so it is AutoActive either way.
                client.Config.DataConnectionType = info.DisableEpsv
                    ? FtpDataConnectionType.PASVEX
                    : FtpDataConnectionType.PASV;
            }
            else
            {
                // FluentFTP chooses the active-mode command itself.
                client.Config.DataConnectionType = FtpDataConnectionType.AutoActive;
            }

            // FTPS if needed
            if (info.Protocol == ProtocolTypeEnum.FTPS)
            {
                // Applies to FTPS only; plain FTP leaves both channels unencrypted.
                client.Config.DataConnectionEncryption = true; // ensures data channel is also encrypted

                // With no explicit mode, a port of 990 makes TLS start as soon as the socket opens
                // (Implicit), while 21 or 2121 gives Explicit.
                if (info.FtpEncryptionMode == Models.EncryptionModeEnum.None)
                {
                    // No explicit user choice => implicit if port=990, else explicit
                    client.Config.EncryptionMode = (port == 990)
                        ? FtpEncryptionMode.Implicit
                        : FtpEncryptionMode.Explicit;
                }
                else
                {
                    switch (info.FtpEncryptionMode)
                    {
                        case Models.EncryptionModeEnum.Implicit:
                            client.Config.EncryptionMode = FtpEncryptionMode.Implicit;
                            break;
                        case Models.EncryptionModeEnum.Explicit:
                            client.Config.EncryptionMode = FtpEncryptionMode.Explicit;
                            break;
                        // Any other enum value falls back to Explicit as well.
                        default:
                            client.Config.EncryptionMode = FtpEncryptionMode.Explicit;
                            break;
                    }
                }

                // Validate certificates
                if (info.FtpsCertificateValidator != null)
                {
                    LogInformation("[FTPS] Using provided FTPS certificate validator.");
                    // The handler is attached before Connect, so it is consulted during this
                    // attempt's TLS handshake.
                    client.ValidateCertificate += info.FtpsCertificateValidator;
                }
                else if (info.AllowInsecureFtps)
                {
                    LogInformation("[FTPS] Insecure mode enabled; accepting all certificates.");
                    // Sets Accept for every certificate, so the handshake proceeds without any
                    // certificate check.
                    client.ValidateCertificate += (ctrl, e) => { e.Accept = true; };
                }
                else
                {
                    // Thrown after the client object is built but before client.Connect, so no
                    // connection is opened on this attempt; the Connect loop still retries it.
                    throw new InvalidOperationException("FTPS requires a certificate validator unless AllowInsecureFtps is true.");
                }
            }

            // Opens the control connection and logs in with the settings above.
            client.Connect();
        }

        public void Disconnect()
        {
            LogInformation("[FTPS/FTP] Disconnect() called.");
            // Disconnect goes through Dispose, so the disposed flag is set and a later Dispose
            // does nothing until Connect makes a new client.
            Dispose();
        }

        public List<IRemoteClientObject> ListDirectory(string path)
        {
            // EnsureConnected throws before the retry loop, so a missing connection is not
            // retried, and every retry reuses the same client without reconnecting.
            EnsureConnected();
            LogInformation($"[FTPS/FTP] ListDirectory('{path}')");

            var reconnect = GetReconnectSettings();
            for (int attempt = 1; attempt <= reconnect.MaxAttempts; attempt++)
            {
                try
                {
                    var items = client!.GetListing(path);
                    // Each FtpListItem is wrapped in FtpClientObject, whose properties read the
                    // item on each access.
                    return items.Select(f => (IRemoteClientObject)new FtpClientObject(f)).ToList();
                }
                catch (Exception ex)
                {
                    LogError($"[FTPS/FTP] ListDirectory failed: {ex.Message}.", ex);

                    if (attempt < reconnect.MaxAttempts)
                    {
                        System.Threading.Thread.Sleep(reconnect.DelayMs);
                        continue;
                    }
                    throw;
                }
            }
            // Reached only when MaxAttempts is below 1.
            return new List<IRemoteClientObject>();
        }

        public List<IRemoteClientObject> ListDirectoryRecursively(string path)
        {
            EnsureConnected();
            LogInformation($"[FTPS/FTP] ListDirectoryRecursively('{path}')");

            var results = new List<IRemoteClientObject>();
            // Depth-first, pre-order: each directory appears just before its contents, e.g. /a,
            // /a/b, /a/b/f.txt, /a/g.txt. Each level calls ListDirectory, so every directory gets
            // its own connection check and retries.
            var dirItems = ListDirectory(path);
            foreach (var f in dirItems)
            {
                results.Add(f);
                if (f.IsDirectory)
                {
                    results.AddRange(ListDirectoryRecursively(f.FullPath));
                }
            }
            return results;
        }

        public void DownloadFile(string remotePath, string localPath)
        {
            EnsureConnected();
            LogInformation($"[FTPS/FTP] DownloadFile('{remotePath}' => '{localPath}')");

            var reconnect = GetReconnectSettings();
            for (int attempt = 1; attempt <= reconnect.MaxAttempts; attempt++)
            {
                try
                {
                    // If user wants progress, we can do a read/write loop. Otherwise just call
                    // FluentFTP's built-in method.
                    if (info.ProgressCallback == null)
                    {
                        // Overwrite replaces an existing local file.
                        client!.DownloadFile(localPath, remotePath, FtpLocalExists.Overwrite);
                    }
                    else
                    {
                        // We'll do it manually so that we can track bytes read
                        DownloadFileWithProgress(remotePath, localPath);
                    }
                    return;
                }
                catch (Exception ex)
                {
                    // A retry restarts the whole file from byte 0, and the partial local file is
                    // overwritten on the next try.
                    LogError($"[FTPS/FTP] DownloadFile failed: {ex.Message}.", ex);
                    if (attempt < reconnect.MaxAttempts)
                    {
                        System.Threading.Thread.Sleep(reconnect.DelayMs);
                        continue;
                    }
                    throw;
                }
            }
        }

        private void DownloadFileWithProgress(string remotePath, string localPath)
        {
            // Fetch the remote file size first (-1 if unknown):
            long totalBytes = -1;
            // If the size lookup throws or returns null, totalBytes stays -1 and the download
            // still goes ahead; callbacks then receive -1 as the total.
            try
            {
                var remoteItem = client!.GetObjectInfo(remotePath, false);
                totalBytes = remoteItem?.Size ?? -1;
            }
            catch { }

            long bytesSoFar = 0;
            // Binary mode transfers the bytes unchanged.
            using var remoteStream = client!.OpenRead(remotePath, FtpDataType.Binary);
            // File.Create creates or truncates the target, so a retried attempt starts on an empty
            // file.
            using var localStream = File.Create(localPath);

            // 64 KiB chunks: a 150,000-byte file read in full chunks reports 65,536, then 131,072,
            // then 150,000. Shorter reads add more calls, and an empty file triggers no callback
            // at all.
            var buffer = new byte[64 * 1024];
            int read;
            while ((read = remoteStream.Read(buffer, 0, buffer.Length)) > 0)
            {
                localStream.Write(buffer, 0, read);
                bytesSoFar += read;
                // The last argument is false for downloads and true in UploadFileWithProgress.
                info.ProgressCallback?.Invoke(bytesSoFar, totalBytes, false);
            }
        }

        public void UploadFile(string localPath, string remotePath)
        {
            EnsureConnected();
            LogInformation($"[FTPS/FTP] UploadFile('{localPath}' => '{remotePath}')");

            var reconnect = GetReconnectSettings();
            for (int attempt = 1; attempt <= reconnect.MaxAttempts; attempt++)
            {
                try
                {
                    if (info.ProgressCallback == null)
                    {
                        // Overwrite replaces an existing remote file.
                        client!.UploadFile(localPath, remotePath, FtpRemoteExists.Overwrite);
                    }
                    else
                    {
                        UploadFileWithProgress(localPath, remotePath);
                    }
                    return;
                }
                catch (Exception ex)
                {
                    // A retry sends the whole file again from the start.
                    LogError($"[FTPS/FTP] UploadFile failed: {ex.Message}.", ex);
                    if (attempt < reconnect.MaxAttempts)
                    {
                        System.Threading.Thread.Sleep(reconnect.DelayMs);
                        continue;
                    }
                    throw;
                }
            }
        }

        private void UploadFileWithProgress(string localPath, string remotePath)
        {
            // totalBytes stays -1 if FileInfo throws, and callbacks then receive -1 as the total.
            long totalBytes = -1;
            try
            {
                var fi = new FileInfo(localPath);
                totalBytes = fi.Length;
            }
            catch { }

            long bytesSoFar = 0;
            // The local file is opened before the remote write stream, so a missing local file
            // fails before any data connection is opened.
            using var fs = File.OpenRead(localPath);
            using var remoteStream = client!.OpenWrite(remotePath, FtpDataType.Binary);

            var buffer = new byte[64 * 1024];
            int read;
            while ((read = fs.Read(buffer, 0, buffer.Length)) > 0)
            {
                remoteStream.Write(buffer, 0, read);
                bytesSoFar += read;
                // Counts bytes handed to the remote stream as each Write returns.
                info.ProgressCallback?.Invoke(bytesSoFar, totalBytes, true);
            }
        }

        public bool FileExists(string path)
        {
            EnsureConnected();
            LogInformation($"[FTPS/FTP] FileExists('{path}')");

            var reconnect = GetReconnectSettings();
            for (int attempt = 1; attempt <= reconnect.MaxAttempts; attempt++)
            {
                try
                {
                    return client!.FileExists(path);
                }
                catch (Exception ex)
                {
                    LogError($"[FTPS/FTP] FileExists failed: {ex.Message}.", ex);
                    if (attempt < reconnect.MaxAttempts)
                    {
                        System.Threading.Thread.Sleep(reconnect.DelayMs);
                        continue;
                    }
                    // After the last failed attempt the error is logged and false is returned
                    // instead of an exception, so callers cannot tell a missing file from a failed
                    // check.
                    return false;
                }
            }
            return false;
        }

        public bool DirectoryExists(string path)
        {
            EnsureConnected();
            LogInformation($"[FTPS/FTP] DirectoryExists('{path}')");

            var reconnect = GetReconnectSettings();
            for (int attempt = 1; attempt <= reconnect.MaxAttempts; attempt++)
            {
                try
                {
                    return client!.DirectoryExists(path);
                }
                catch (Exception ex)
                {
                    LogError($"[FTPS/FTP] DirectoryExists failed: {ex.Message}.", ex);
                    if (attempt < reconnect.MaxAttempts)
                    {
                        System.Threading.Thread.Sleep(reconnect.DelayMs);
                        continue;
                    }
                    // As in FileExists, running out of attempts returns false;
                    // UploadDirectoryRecursively uses this result to decide whether to create the
                    // folder.
                    return false;
                }
            }
            return false;
        }

        public bool CreateDirectory(string path)
        {
            EnsureConnected();
            LogInformation($"[FTPS/FTP] CreateDirectory('{path}')");

            var reconnect = GetReconnectSettings();
            for (int attempt = 1; attempt <= reconnect.MaxAttempts; attempt++)
            {
                try
                {
                    // FluentFTP's bool result is passed through, and false is returned after all
                    // attempts fail.
                    return client!.CreateDirectory(path);
                }
                catch (Exception ex)
                {
                    LogError($"[FTPS/FTP] CreateDirectory failed: {ex.Message}.", ex);
                    if (attempt < reconnect.MaxAttempts)
                    {
                        System.Threading.Thread.Sleep(reconnect.DelayMs);
                        continue;
                    }
                    return false;
                }
            }
            return false;
        }

        public void DeleteFile(string remotePath)
        {
            EnsureConnected();
            LogInformation($"[FTPS/FTP] DeleteFile('{remotePath}')");
            // Runs once with no retry loop; errors propagate to the caller.
            client!.DeleteFile(remotePath);
        }

        public void DeleteDirectory(string remotePath, bool force = false)
        {
            EnsureConnected();
            LogInformation($"[FTPS/FTP] DeleteDirectory('{remotePath}', force={force})");

            if (!force)
            {
                // force=false makes one FluentFTP DeleteDirectory call with no retry.
                client!.DeleteDirectory(remotePath);
            }
            else
            {
                // force walks the tree itself, deleting file by file.
                RecursivelyDeleteDirectory(remotePath);
            }
        }

        private void RecursivelyDeleteDirectory(string remotePath)
        {
            // The server's "." and ".." entries are dropped so the walk does not recurse into the
            // same folder or its parent.
            var listing = client!.GetListing(remotePath)
                .Where(f => f.Name != "." && f.Name != "..");

            foreach (var item in listing)
            {
                // FullName is the path from the listing, so recursion needs no CombineFtpPath.
                var fullItemPath = item.FullName;
                if (item.Type == FtpObjectType.Directory)
                {
                    // A failure in any child stops the walk and leaves the remaining items,
                    // including this folder, in place; nothing here retries.
                    RecursivelyDeleteDirectory(fullItemPath);
                }
                else
                {
                    client.DeleteFile(fullItemPath);
                }
            }

            // After deleting children, remove the folder itself
            client.DeleteDirectory(remotePath);
        }

        public void UploadDirectoryRecursively(string localDir, string remoteDir)
        {
            EnsureConnected();
            LogInformation($"[FTPS/FTP] UploadDirectoryRecursively('{localDir}' => '{remoteDir}')");

            // Checked before any remote change, so a bad local path creates nothing remotely.
            if (!Directory.Exists(localDir))
            {
                throw new DirectoryNotFoundException($"Local dir not found: {localDir}");
            }

            // The retrying DirectoryExists returns false if every check fails, so creation is then
            // attempted. The CreateDirectory call here is FluentFTP's own and has no retry.
            if (!DirectoryExists(remoteDir))
            {
                client!.CreateDirectory(remoteDir);
            }

            foreach (var entry in Directory.GetFileSystemEntries(localDir))
            {
                var name = Path.GetFileName(entry);
                // e.g. remoteDir "/site" and local entry "C:\src\a.txt" give "/site/a.txt"; only
                // the file name is joined, so local separators never reach the remote path.
                var remoteChildPath = CombineFtpPath(remoteDir, name);

                // Attributes are read per entry to tell subfolders from files; subfolders recurse
                // with the matching remote child path.
                if (File.GetAttributes(entry).HasFlag(FileAttributes.Directory))
                {
                    UploadDirectoryRecursively(entry, remoteChildPath);
                }
                else
                {
                    // Each file goes through UploadFile, so it gets per-file retries and progress
                    // reporting.
                    UploadFile(entry, remoteChildPath);
                }
            }
        }

        public void DownloadDirectoryRecursively(string remoteDir, string localDir)
        {
            EnsureConnected();
            LogInformation($"[FTPS/FTP] DownloadDirectoryRecursively('{remoteDir}' => '{localDir}')");

            if (!Directory.Exists(localDir))
            {
                // Creates any missing parent folders too.
                Directory.CreateDirectory(localDir);
            }

            // The listing runs once, without the retry loop of ListDirectory; dot entries are
            // filtered as in RecursivelyDeleteDirectory.
            var items = client!.GetListing(remoteDir)
                .Where(f => f.Name != "." && f.Name != "..");
            foreach (var item in items)
            {
                var name = item.Name;
                // The server-supplied name is checked by CombineLocalPath; a name such as "../x"
                // throws InvalidDataException and stops the rest of the download.
                var localChild = CombineLocalPath(localDir, name);

                var remoteChild = item.FullName;
                if (item.Type == FtpObjectType.Directory)
                {
                    DownloadDirectoryRecursively(remoteChild, localChild);
                }
                else
                {
                    // Files go through DownloadFile, with its retries and progress callback.
                    DownloadFile(remoteChild, localChild);
                }
            }
        }

        public void UploadStream(Stream source, string remotePath)
        {
            EnsureConnected();
            LogInformation($"[FTPS/FTP] UploadStream('{remotePath}')");

            // Copies from source's current position to its end, once and without retry. The source
            // is left open for the caller, and the using block disposes the remote stream after
            // the copy.
            using var remoteStream = client!.OpenWrite(remotePath, FtpDataType.Binary);
            source.CopyTo(remoteStream);
        }

        public void DownloadStream(string remotePath, Stream destination)
        {
            EnsureConnected();
            LogInformation($"[FTPS/FTP] DownloadStream('{remotePath}')");

            using var remoteStream = client!.OpenRead(remotePath, FtpDataType.Binary);
            // The same steps in reverse: destination is written from its current position and left
            // open.
            remoteStream.CopyTo(destination);
        }

        public void RenameFile(string oldPath, string newPath)
        {
            EnsureConnected();
            LogInformation($"[FTPS/FTP] RenameFile('{oldPath}'->'{newPath}')");
            // Overwrite replaces any existing file at newPath; the call runs once.
            client!.MoveFile(oldPath, newPath, FtpRemoteExists.Overwrite);
        }

        public void SetWorkingDirectory(string path)
        {
            EnsureConnected();
            LogInformation($"[FTPS/FTP] SetWorkingDirectory('{path}')");
            // Sets the FluentFTP working directory used for later relative paths on this client.
            client!.SetWorkingDirectory(path);
        }

        public string GetWorkingDirectory()
        {
            EnsureConnected();
            LogInformation("[FTPS/FTP] GetWorkingDirectory");
            return client!.GetWorkingDirectory();
        }

        public bool IsConnected
        {
            get
            {
                LogInformation("[FTPS/FTP] IsConnected");
                // Tests IsAuthenticated, while EnsureConnected tests IsConnected, so this property
                // and the guard can disagree; the getter also logs on every read.
                return client != null && client.IsAuthenticated;
            }
        }

        // -------------------------------------------------------
        // Async Methods
        // -------------------------------------------------------
        public async Task ConnectAsync()
        {
            LogInformation($"[FTPS/FTP] ConnectAsync() Host={info.Host}, Port={info.Port}, UsePassive={info.UsePassive}.");

            var reconnect = GetReconnectSettings();
            for (int attempt = 1; attempt <= reconnect.MaxAttempts; attempt++)
            {
                LogInformation($"[FTPS/FTP] Attempt {attempt} of {reconnect.MaxAttempts}...");
                try
                {
                    // Connect runs its own retry loop inside each attempt here, so a server that
                    // keeps failing sees MaxAttempts times MaxAttempts tries, e.g. 3 × 3 = 9.
                    await Task.Run(() => Connect());
                    LogInformation("[FTPS/FTP] Connected successfully (async).");
                    break;
                }
                catch (Exception ex)
                {
                    LogError($"[FTPS/FTP] ConnectAsync failed: {ex.Message}.", ex);

                    if (attempt < reconnect.MaxAttempts)
                    {
                        // Task.Delay waits without holding a thread, unlike Thread.Sleep in the
                        // sync methods.
                        await Task.Delay(reconnect.DelayMs);
                        continue;
                    }
                    throw;
                }
            }
        }

        public Task DisconnectAsync()
        {
            LogInformation("[FTPS/FTP] DisconnectAsync() called.");
            // Runs Dispose on the thread pool; afterwards Connect can build a new client on the
            // same instance.
            return Task.Run(() => Disconnect());
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        public ValueTask DisposeAsync()
        {
            // Disposes synchronously and returns an already completed ValueTask.
            Dispose();
            return default;
        }

        protected virtual void Dispose(bool disposing)
        {
            if (!disposed)
            {
                if (disposing)
                {
                    try
                    {
                        // Disconnect errors are logged and swallowed, so the client is still
                        // disposed and dropped below.
                        client?.Disconnect();
                    }
                    catch (Exception ex)
                    {
                        LogError($"[FTPS/FTP] Dispose disconnect failed: {ex.Message}.", ex);
                    }

                    client?.Dispose();
                    // Clearing the field makes EnsureConnected throw for every later call until
                    // the next Connect.
                    client = null;
                }
                // Set even when disposing is false, in which case the client is left untouched.
                disposed = true;
            }
        }

        public async Task<List<IRemoteClientObject>> ListDirectoryAsync(string path)
        {
            EnsureConnected();
            LogInformation($"[FTPS/FTP] ListDirectoryAsync('{path}')");

            var reconnect = GetReconnectSettings();
            for (int attempt = 1; attempt <= reconnect.MaxAttempts; attempt++)
            {
                try
                {
                    // Only GetListing moves to the thread pool; since this is an async method, an
                    // EnsureConnected failure surfaces through the returned task.
                    var listing = await Task.Run(() => client!.GetListing(path));
                    return listing.Select(f => (IRemoteClientObject)new FtpClientObject(f)).ToList();
                }
                catch (Exception ex)
                {
                    LogError($"[FTPS/FTP] ListDirectoryAsync failed: {ex.Message}.", ex);
                    if (attempt < reconnect.MaxAttempts)
                    {
                        await Task.Delay(reconnect.DelayMs);
                        continue;
                    }
                    throw;
                }
            }
            // Reached only when MaxAttempts is below 1.
            return new List<IRemoteClientObject>();
        }

        public async Task DownloadFileAsync(string remotePath, string localPath)
        {
            EnsureConnected();
            LogInformation($"[FTPS/FTP] DownloadFileAsync('{remotePath}' => '{localPath}')");

            var reconnect = GetReconnectSettings();
            for (int attempt = 1; attempt <= reconnect.MaxAttempts; attempt++)
            {
                try
                {
                    // Same two paths as DownloadFile, each inside Task.Run, so a progress callback
                    // runs on a thread-pool thread.
                    if (info.ProgressCallback == null)
                    {
                        // Simple, no manual read/write
                        await Task.Run(() => client!.DownloadFile(localPath, remotePath, FtpLocalExists.Overwrite));
                    }
                    else
                    {
                        // With progress
                        await Task.Run(() => DownloadFileWithProgress(remotePath, localPath));
                    }
                    break;
                }
                catch (Exception ex)
                {
                    LogError($"[FTPS/FTP] DownloadFileAsync failed: {ex.Message}.", ex);
                    if (attempt < reconnect.MaxAttempts)
                    {
                        await Task.Delay(reconnect.DelayMs);
                        continue;
                    }
                    throw;
                }
            }
        }

        public async Task UploadFileAsync(string localPath, string remotePath)
        {
            EnsureConnected();
            LogInformation($"[FTPS/FTP] UploadFileAsync('{localPath}' => '{remotePath}')");

            var reconnect = GetReconnectSettings();
            for (int attempt = 1; attempt <= reconnect.MaxAttempts; attempt++)
            {
                try
                {
                    // Each attempt is a single upload with no inner loop, so MaxAttempts is the
                    // total number of tries.
                    if (info.ProgressCallback == null)
                    {
                        await Task.Run(() => client!.UploadFile(localPath, remotePath, FtpRemoteExists.Overwrite));
                    }
                    else
                    {
                        await Task.Run(() => UploadFileWithProgress(localPath, remotePath));
                    }
                    break;
                }
                catch (Exception ex)
                {
                    LogError($"[FTPS/FTP] UploadFileAsync failed: {ex.Message}.", ex);
                    if (attempt < reconnect.MaxAttempts)
                    {
                        await Task.Delay(reconnect.DelayMs);
                        continue;
                    }
                    throw;
                }
            }
        }

        /// <summary>
        /// These wrappers run the sync method, including its retries and blocking sleeps, on the
        /// thread pool, and an EnsureConnected failure arrives as a faulted task rather than a
        /// direct throw.
        /// </summary>
        public Task<bool> FileExistsAsync(string path)
            => Task.Run(() => FileExists(path));

        public Task<bool> DirectoryExistsAsync(string path)
            => Task.Run(() => DirectoryExists(path));

        public Task DeleteFileAsync(string remotePath)
            => Task.Run(() => DeleteFile(remotePath));

        public Task DeleteDirectoryAsync(string remotePath, bool force = false)
            => Task.Run(() => DeleteDirectory(remotePath, force));

        public Task UploadDirectoryRecursivelyAsync(string localDir, string remoteDir)
            => Task.Run(() => UploadDirectoryRecursively(localDir, remoteDir));

        public Task DownloadDirectoryRecursivelyAsync(string remoteDir, string localDir)
            => Task.Run(() => DownloadDirectoryRecursively(remoteDir, localDir));

        /// <summary>
        /// One upload is in flight at a time, whatever maxConcurrency, because every task drives the
        /// one FtpClient and its control connection carries one transfer at a time: the loop waits
        /// for the slot before starting each task, and finally releases the slot even when an
        /// upload fails. Only the file name is kept, so two local files with the same name map to
        /// one remote path and one overwrites the other.
        /// </summary>
        public async Task UploadManyFilesAsync(IEnumerable<string> localPaths, string remoteDir, int maxConcurrency = 4)
        {
            EnsureConnected();
            LogInformation($"[FTP/FTPS] UploadManyFilesAsync => '{remoteDir}', concurrency={maxConcurrency}");

            var sem = new SemaphoreSlim(1);
            var tasks = new List<Task>();

            foreach (var localPath in localPaths)
            {
                await sem.WaitAsync();
                // Each task retries its own upload through UploadFileAsync. A failing task still
                // frees the slot in finally, so the loop goes on starting the remaining files.
                tasks.Add(Task.Run(async () =>
                {
                    try
                    {
                        // e.g. "/tmp/a/report.csv" with remoteDir "/in" goes to "/in/report.csv".
                        var remotePath = CombineFtpPath(remoteDir, Path.GetFileName(localPath));
                        LogInformation($"[FTP/FTPS] Upload {localPath} => {remotePath}");
                        await UploadFileAsync(localPath, remotePath);
                    }
                    finally
                    {
                        sem.Release();
                    }
                }));
            }
            // Waits for every started task and rethrows the first failure only after all of them
            // have ended.
            await Task.WhenAll(tasks);
            LogInformation("[FTP/FTPS] UploadManyFilesAsync complete.");
            sem.Dispose();
        }

        public async Task DownloadManyFilesAsync(IEnumerable<string> remotePaths, string localDir, int maxConcurrency = 4)
        {
            EnsureConnected();
            LogInformation($"[FTP/FTPS] DownloadManyFilesAsync => '{localDir}', concurrency={maxConcurrency}");

            // A one-slot semaphore, as in UploadManyFilesAsync, so downloads also run one after
            // another whatever maxConcurrency is.
            var sem = new SemaphoreSlim(1);
            var tasks = new List<Task>();

            foreach (var remotePath in remotePaths)
            {
                await sem.WaitAsync();
                tasks.Add(Task.Run(async () =>
                {
                    try
                    {
                        // e.g. "/data/r.csv" into "out" gives "out/r.csv" on Unix or "out\r.csv"
                        // on Windows.
                        var localPath = Path.Combine(localDir, Path.GetFileName(remotePath));
                        LogInformation($"[FTP/FTPS] Download {remotePath} => {localPath}");
                        await DownloadFileAsync(remotePath, localPath);
                    }
                    finally
                    {
                        sem.Release();
                    }
                }));
            }
            await Task.WhenAll(tasks);
            LogInformation("[FTP/FTPS] DownloadManyFilesAsync complete.");
            sem.Dispose();
        }

        public async Task UploadStreamAsync(Stream source, string remotePath)
        {
            LogInformation($"[FTPS/FTP] UploadStreamAsync => {remotePath}");
            // Logged before the connection check, so the message appears even when EnsureConnected
            // throws.
            EnsureConnected();

            await Task.Run(() =>
            {
                using var remoteStream = client!.OpenWrite(remotePath, FtpDataType.Binary);
                // The blocking copy runs on the thread pool; source is read from its current
                // position and not disposed.
                source.CopyTo(remoteStream);
            });
        }

        public async Task DownloadStreamAsync(string remotePath, Stream destination)
        {
            LogInformation($"[FTPS/FTP] DownloadStreamAsync => local Stream");
            EnsureConnected();

            await Task.Run(() =>
            {
                using var remoteStream = client!.OpenRead(remotePath, FtpDataType.Binary);
                remoteStream.CopyTo(destination);
            });
        }

        // -------------------------------------------------------
        // Utility Helpers
        // -------------------------------------------------------
        private static string CombineFtpPath(string dir, string file)
        {
            // ("/up", "a.txt") and ("/up/", "a.txt") both give "/up/a.txt", and an empty dir gives
            // "/a.txt".
            if (dir.EndsWith("/"))
                return dir + file;
            return dir + "/" + file;
        }

        private static string CombineLocalPath(string baseDir, string name)
        {
            // An empty baseDir is checked against the current directory.
            var baseFull = Path.GetFullPath(string.IsNullOrEmpty(baseDir) ? "." : baseDir);
            // The trailing separator on the prefix stops a sibling such as "/tmp/outside" from
            // passing as inside "/tmp/out".
            var prefix = baseFull.EndsWith(Path.DirectorySeparatorChar.ToString())
                ? baseFull
                : baseFull + Path.DirectorySeparatorChar;
            var combinedFull = Path.GetFullPath(Path.Combine(baseFull, name));
            // e.g. baseDir "/tmp/out" with name "../x" resolves to "/tmp/x", which lacks the
            // prefix "/tmp/out/", so it throws. A rooted name such as "/etc/x" also fails, while
            // "sub/f.txt" gives "/tmp/out/sub/f.txt" and passes. Case is ignored on every
            // platform.
            if (!combinedFull.StartsWith(prefix, StringComparison.OrdinalIgnoreCase))
            {
                throw new InvalidDataException($"Remote item name '{name}' resolves outside the local directory '{baseDir}'.");
            }
            // Built from baseDir as given rather than the normalized form, so a relative baseDir
            // stays relative.
            return Path.Combine(baseDir, name);
        }

        /// <summary>
        /// Reads info each time, so changes to the retry settings apply from the next operation.
        /// </summary>
        private ReconnectSettings GetReconnectSettings()
            => info.GetReconnectSettings();

        private void EnsureConnected()
        {
            // Only checks FluentFTP's IsConnected flag; it never reconnects.
            if (client == null || !client.IsConnected)
            {
                throw new InvalidOperationException("FTP/FTPS client is not connected. Call Connect() first.");
            }
        }
    }

    /// <summary>
    /// Adapts a FluentFTP list entry to IRemoteClientObject; each property reads the wrapped item
    /// on every access.
    /// </summary>
    public class FtpClientObject : IRemoteClientObject
    {
        private readonly FtpListItem item;
        public FtpClientObject(FtpListItem item) => this.item = item;

        public string Name => item.Name;
        public string FullPath => item.FullName;
        public bool IsDirectory => item.Type == FtpObjectType.Directory;
        public long Size => item.Size;
        public DateTime ModifiedDate => item.Modified;
    }
}
