/*
 * Wraps an SSH.NET SshClient to run remote commands and open local port forwardings; the file,
 * directory and working-directory members, and IsConnected, throw NotSupportedException. Connect
 * retries ConnectOnce according to the server's reconnect settings, and ConnectOnce builds the
 * authentication list from the credentials, creates the client and decides host-key trust through
 * the optional validator. ExecuteCommand and StartPortForward need a connected client, and each
 * forwarding started is kept in a list so Dispose can stop it before disconnecting. Disconnect is
 * Dispose, and the supported async members run the synchronous ones on the thread pool.
 */
using IxreNix.Licensing; using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Renci.SshNet;
using Renci.SshNet.Common;

namespace IxreNix.AuroraModules.FTPLibrary
{
    /// <summary>
    /// Implements both the sync and async client interfaces, so RemoteClientFactory can return this
    /// type from CreateClient and from CreateClientAsync.
    /// </summary>
    public class SshRemoteClient : IRemoteClient, IRemoteClientAsync, IDisposable, IAsyncDisposable
    {
        /// <summary>
        /// Read on every connect attempt for host, port, credentials, timeout, host-key validator
        /// and reconnect settings.
        /// </summary>
        private readonly ServerInformation info;
        private readonly ILogger logger;

        /// <summary>
        /// Assigned in ConnectOnce before the connection is attempted, so after a failed attempt it
        /// can be non-null but unconnected; Dispose sets it back to null.
        /// </summary>
        private SshClient? client;
        /// <summary>
        /// Keeps Dispose(bool) from repeating its cleanup; ConnectOnce sets it back to false.
        /// </summary>
        private bool disposed;

        // Track active local port-forwardings created dynamically.
        private readonly List<ForwardedPortLocal> activeForwardings
            = new List<ForwardedPortLocal>();

        /// <summary>
        /// Constructor: store the ServerInformation and prepare logging.
        /// </summary>
        public SshRemoteClient(ServerInformation info, ILogger? logger = null)
        { 
            // The SFTP license feature is required here as well as in the factory, so direct
            // construction is checked too.
            LicenseManager.EnsureFeature(LicenseFeature.SFTP);
            // A null info throws at construction instead of at the first connect.
            this.info = info ?? throw new ArgumentNullException(nameof(info));
            // If no logger given, try info.Logger or fallback to DualLogger
            this.logger = logger ?? info.Logger ?? DualLogger.Instance;
        }

        // -------------------
        // Logging Helpers
        // -------------------
        private void LogInformation(string message)
        {
            // The null-conditional call drops the message when no logger was resolved.
            logger?.LogInformation(message);
        }

        private void LogError(string message, Exception? exception = null)
        {
            logger?.LogError(message, exception);
        }

        // -------------------
        // Connect & Disconnect
        // -------------------
        public void Connect()
        {
            // Uses the same GetPortOrDefault as ConnectOnce, so the logged port is the one
            // dialled.
            int port = info.GetPortOrDefault();
            var settings = GetReconnectSettings();
            LogInformation($"[SSH] Connect() called. Host={info.Host}, Port={port}.");

            // With MaxAttempts 3 and DelayMs 500, three failures cause two 500 ms sleeps and the
            // third exception is rethrown; a MaxAttempts below 1 skips the loop and returns
            // without connecting or throwing.
            for (int attempt = 1; attempt <= settings.MaxAttempts; attempt++)
            {
                LogInformation($"[SSH] Attempt {attempt} of {settings.MaxAttempts}...");
                try
                {
                    // Each attempt builds a fresh SshClient and authentication list in
                    // ConnectOnce.
                    ConnectOnce();
                    LogInformation("[SSH] Connected successfully.");
                    return;
                }
                catch (Exception ex)
                {
                    LogError($"[SSH] Connect failed: {ex.Message}.", ex);
                    // Only the final failure propagates; earlier ones are logged and retried.
                    if (attempt >= settings.MaxAttempts)
                        throw;

                    // Blocks the calling thread; ConnectAsync moves this wait onto the thread
                    // pool.
                    Thread.Sleep(settings.DelayMs);
                }
            }
        }

        public void Disconnect()
        {
            LogInformation("[SSH] Disconnect() called.");
            // Disconnecting disposes, stopping forwardings and dropping the client, yet Connect
            // can still be called again because ConnectOnce creates a new client.
            Dispose();
        }

        // -------------------
        // SSH Command & Port Forward
        // -------------------
        public string ExecuteCommand(string command)
        {
            // Also refuses after Dispose, since Dispose sets client to null.
            if (client == null || !client.IsConnected)
                throw new InvalidOperationException("SSH client is not connected.");

            LogInformation($"[SSH] ExecuteCommand: {command}");
            // RunCommand blocks until the remote command finishes.
            var cmd = client.RunCommand(command);
            // Standard output comes first, then standard error, with no separator, e.g. Result
            // "a\n" and Error "err\n" give "a\nerr\n"; the exit status is logged but not returned.
            var output = (cmd.Result ?? string.Empty) + (cmd.Error ?? string.Empty);
            LogInformation($"[SSH] ExitStatus={cmd.ExitStatus}");
            return output;
        }

        public void StartPortForward(int localPort, string remoteHost, int remotePort)
        {
            if (client == null || !client.IsConnected)
                throw new InvalidOperationException("SSH client is not connected.");

            // Listens on the loopback address only; both ports are cast to uint for SSH.NET.
            var portForwarding = new ForwardedPortLocal("127.0.0.1", (uint)localPort, remoteHost, (uint)remotePort);
            // The forwarding is attached to this client before Start so it runs over this
            // connection.
            client.AddForwardedPort(portForwarding);
            portForwarding.Start();

            // Recorded only after Start succeeds; StopForwardings stops and disposes every
            // recorded entry during Dispose.
            activeForwardings.Add(portForwarding);

            LogInformation($"[SSH] Started port forward 127.0.0.1:{localPort} -> {remoteHost}:{remotePort}");
        }

        // -------------------
        // IRemoteClientAsync
        // -------------------
        public Task ConnectAsync() => Task.Run(() => Connect());

        /// <summary>
        /// Runs Dispose on the thread pool, so the instance is disposed once the task completes.
        /// </summary>
        public Task DisconnectAsync() => Task.Run(() => Disconnect());

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        public ValueTask DisposeAsync()
        {
            // Cleanup is synchronous; the default ValueTask returned is already completed.
            Dispose();
            return default;
        }

        protected virtual void Dispose(bool disposing)
        {
            // Makes repeated Dispose or Disconnect calls do nothing until ConnectOnce creates a
            // new client.
            if (disposed) return;

            if (disposing)
            {
                // 1) Stop any dynamically created local port forwardings.
                StopForwardings();

                // 2) Disconnect and dispose the SSH client.
                try
                {
                    // A failing disconnect is logged and swallowed, so the client is still
                    // disposed and cleared below.
                    client?.Disconnect();
                }
                catch (Exception ex)
                {
                    LogError($"[SSH] Dispose disconnect failed: {ex.Message}", ex);
                }
                client?.Dispose();
                // Clearing the field makes ExecuteCommand and StartPortForward refuse to run until
                // the next connect.
                client = null;
            }
            disposed = true;
        }

        private void StopForwardings()
        {
            foreach (var pf in activeForwardings)
            {
                try
                {
                    // Only started forwardings are stopped; a Stop error is logged at information
                    // level and the loop goes on to the next one.
                    if (pf.IsStarted)
                        pf.Stop();
                }
                catch (Exception ex)
                {
                    LogInformation($"[SSH] Failed to stop port forward {pf}: {ex.Message}");
                }
                finally
                {
                    // Disposed whether or not Stop threw.
                    pf.Dispose();
                }
            }
            // Emptying the list after the loop means a later Dispose finds nothing left to stop
            // again.
            activeForwardings.Clear();
        }

        public Task<string> ExecuteCommandAsync(string command)
            => Task.Run(() => ExecuteCommand(command));

        public Task StartPortForwardAsync(int localPort, string remoteHost, int remotePort)
            => Task.Run(() => StartPortForward(localPort, remoteHost, remotePort));

        // The rest of the interface methods (unsupported).
        public List<IRemoteClientObject> ListDirectory(string path)
            => throw new NotSupportedException("SSH command client does not support ListDirectory.");
        /// <summary>
        /// These synchronous members throw at the call itself, while the async ones below return
        /// faulted tasks.
        /// </summary>
        public List<IRemoteClientObject> ListDirectoryRecursively(string path)
            => throw new NotSupportedException("SSH command client does not support ListDirectoryRecursively.");
        public void DownloadFile(string remotePath, string localPath)
            => throw new NotSupportedException("SSH command client does not support DownloadFile.");
        public void UploadFile(string localPath, string remotePath)
            => throw new NotSupportedException("SSH command client does not support UploadFile.");
        public void DeleteFile(string remotePath)
            => throw new NotSupportedException("SSH command client does not support DeleteFile.");
        public void DeleteDirectory(string remotePath, bool force = false)
            => throw new NotSupportedException("SSH command client does not support DeleteDirectory.");
        public void UploadDirectoryRecursively(string localDir, string remoteDir)
            => throw new NotSupportedException("SSH command client does not support UploadDirectoryRecursively.");
        public void DownloadDirectoryRecursively(string remoteDir, string localDir)
            => throw new NotSupportedException("SSH command client does not support DownloadDirectoryRecursively.");
        public bool FileExists(string path)
            => throw new NotSupportedException("SSH command client does not support FileExists.");
        public bool DirectoryExists(string path)
            => throw new NotSupportedException("SSH command client does not support DirectoryExists.");
        public bool CreateDirectory(string path)
            => throw new NotSupportedException("SSH command client does not support CreateDirectory.");
        public void UploadStream(Stream source, string remotePath)
            => throw new NotSupportedException("SSH command client does not support UploadStream.");
        public void DownloadStream(string remotePath, Stream destination)
            => throw new NotSupportedException("SSH command client does not support DownloadStream.");
        public void RenameFile(string oldPath, string newPath)
            => throw new NotSupportedException("SSH command client does not support RenameFile.");
        public void SetWorkingDirectory(string path)
            => throw new NotSupportedException("SSH command client does not support SetWorkingDirectory.");

        public string GetWorkingDirectory()
            => throw new NotSupportedException("SSH command client does not support GetWorkingDirectory.");

        /// <summary>
        /// Reading this property always throws; the class checks client.IsConnected itself instead.
        /// </summary>
        public bool IsConnected => throw new NotSupportedException("SSH command client does not support IsConnected.");

        // Async unsupported
        public Task<List<IRemoteClientObject>> ListDirectoryAsync(string path)
            => Task.FromException<List<IRemoteClientObject>>(new NotSupportedException("SSH command client does not support ListDirectoryAsync."));
        /// <summary>
        /// Returned as faulted tasks, so the exception surfaces when the task is awaited, not when
        /// the method is called.
        /// </summary>
        public Task DownloadFileAsync(string remotePath, string localPath)
            => Task.FromException(new NotSupportedException("SSH command client does not support DownloadFileAsync."));
        public Task UploadFileAsync(string localPath, string remotePath)
            => Task.FromException(new NotSupportedException("SSH command client does not support UploadFileAsync."));
        public Task DeleteFileAsync(string remotePath)
            => Task.FromException(new NotSupportedException("SSH command client does not support DeleteFileAsync."));
        public Task DeleteDirectoryAsync(string remotePath, bool force = false)
            => Task.FromException(new NotSupportedException("SSH command client does not support DeleteDirectoryAsync."));
        public Task UploadDirectoryRecursivelyAsync(string localDir, string remoteDir)
            => Task.FromException(new NotSupportedException("SSH command client does not support UploadDirectoryRecursivelyAsync."));
        public Task DownloadDirectoryRecursivelyAsync(string remoteDir, string localDir)
            => Task.FromException(new NotSupportedException("SSH command client does not support DownloadDirectoryRecursivelyAsync."));
        public Task<bool> FileExistsAsync(string path)
            => Task.FromException<bool>(new NotSupportedException("SSH command client does not support FileExistsAsync."));
        public Task<bool> DirectoryExistsAsync(string path)
            => Task.FromException<bool>(new NotSupportedException("SSH command client does not support DirectoryExistsAsync."));
        public Task UploadManyFilesAsync(IEnumerable<string> localPaths, string remoteDir, int maxConcurrency = 4)
            => Task.FromException(new NotSupportedException("SSH command client does not support UploadManyFilesAsync."));
        public Task DownloadManyFilesAsync(IEnumerable<string> remotePaths, string localDir, int maxConcurrency = 4)
            => Task.FromException(new NotSupportedException("SSH command client does not support DownloadManyFilesAsync."));
        public Task UploadStreamAsync(Stream source, string remotePath)
            => Task.FromException(new NotSupportedException("SSH command client does not support UploadStreamAsync."));
        public Task DownloadStreamAsync(string remotePath, Stream destination)
            => Task.FromException(new NotSupportedException("SSH command client does not support DownloadStreamAsync."));

        // -------------------
        // Private: Actual connection
        // -------------------
        private void ConnectOnce()
        {
            var creds = info.Credentials;
            // A null, empty or blank username becomes "anonymous"; the ! holds because a null
            // creds takes the first branch. AnonymousCredentials, for instance, ends up as
            // "anonymous" and, having no key or password, gets only None auth.
            string username = string.IsNullOrWhiteSpace(creds?.Username)
                ? "anonymous"
                : creds!.Username;

            // Methods are added in order: private key, then password, then None only if the list
            // is still empty.
            var authMethods = new List<AuthenticationMethod>();

            // Key authentication
            if (creds is { UsePrivateKeyAuth: true } && !string.IsNullOrWhiteSpace(creds.PrivateKeyPath))
            {
                // Reached only when UsePrivateKeyAuth is true and the key path is not blank; a
                // KeyCredentials with no path skips key auth.
                LogInformation("[SSH] Using PrivateKey auth.");

                // An empty passphrase counts as none, so the key file is opened without one.
                var keyFile = string.IsNullOrEmpty(creds.PassPhrase)
                    ? new PrivateKeyFile(creds.PrivateKeyPath)
                    : new PrivateKeyFile(creds.PrivateKeyPath, creds.PassPhrase);

                var keyAuth = new PrivateKeyAuthenticationMethod(username, keyFile);
                authMethods.Add(keyAuth);
            }

            // Password authentication
            if (creds is { Password: not null and not "" })
            {
                // Added whenever a non-empty password exists, even beside key auth, so both
                // methods can be offered together.
                LogInformation("[SSH] Using Username/Password auth.");

                var pwdAuth = new PasswordAuthenticationMethod(username, creds.Password);
                authMethods.Add(pwdAuth);
            }

            // None auth (fallback)
            if (authMethods.Count == 0)
            {
                LogInformation("[SSH] No authentication supplied; using none.");
                // Offered only when neither key nor password auth applied.
                authMethods.Add(new NoneAuthenticationMethod(username));
            }

            // Build the ConnectionInfo
            var connectionInfo = new ConnectionInfo(info.Host, info.GetPortOrDefault(), username, authMethods.ToArray())
            {
                Timeout = TimeSpan.FromMilliseconds(info.TimeoutMs)
            };

            // Create the SshClient
            client = new SshClient(connectionInfo)
            {
                KeepAliveInterval = TimeSpan.FromMilliseconds(info.TimeoutMs)
            };
            // The new client is closed by the next Dispose, also after an earlier Disconnect.
            disposed = false;

            // Use the host key validator if provided
            if (info.SshHostKeyValidator != null)
            {
                client.HostKeyReceived += (s, e) =>
                {
                    // The validator receives the raw host key bytes;
                    // HostKeyHelper.TrustOnlySha256, for example, hashes them and compares the
                    // base64 SHA-256 with its pinned value.
                    bool accept = info.SshHostKeyValidator(e.HostKey);
                    LogInformation($"[SSH] HostKeyReceived => Accept={accept}");
                    // A false CanTrust makes SSH.NET abort the connection, which Connect counts as
                    // a failed attempt and may retry.
                    e.CanTrust = accept;
                };
            }
            else
            {
                // Without a validator no host key is trusted, as FTPS refuses to connect without a
                // certificate validator; a pin such as HostKeyHelper.TrustOnlySha256 must be set.
                client.HostKeyReceived += (s, e) =>
                {
                    // Logged as an error so the refused host key is visible when every attempt
                    // fails the same way.
                    LogError("[SSH] HostKeyReceived => Accept=False: no SshHostKeyValidator is set.");
                    e.CanTrust = false;
                };
            }

            // Perform the actual connect
            client.Connect();
        }

        /// <summary>
        /// Delegates to the server information, which supplies the MaxAttempts and DelayMs that
        /// Connect uses.
        /// </summary>
        private ReconnectSettings GetReconnectSettings()
            => info.GetReconnectSettings();
    }
}
