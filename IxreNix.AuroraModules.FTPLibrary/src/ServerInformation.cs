using System;
using FluentFTP;

namespace IxreNix.AuroraModules.FTPLibrary
{
    /// <summary>
    /// Connection settings of one server, shared by the FTP/FTPS, SFTP and SSH clients.
    /// </summary>
    public class ServerInformation
    {
        public string? Host { get; set; }

        // 0 = unset: GetPortOrDefault gives the protocol's default port.
        public int Port { get; set; }

        public ProtocolTypeEnum Protocol { get; set; }

        // null = anonymous login (FTP) or "none" authentication (SFTP/SSH).
        public ICredentials? Credentials { get; set; }

        public int TimeoutMs { get; set; } = 30000;

        public bool UsePassive { get; set; } = true;

        public bool DisableEpsv { get; set; }

        public Models.EncryptionModeEnum FtpEncryptionMode { get; set; }

        // FTPS certificate check, e.g. CertificateHelper.TrustOnlyThumbprint.
        public FtpSslValidation? FtpsCertificateValidator { get; set; }

        // Accept any FTPS certificate when no validator is set.
        public bool AllowInsecureFtps { get; set; }

        // Host key checks (raw key blob => trust), e.g. HostKeyHelper.TrustOnlySha256; null = no host key is trusted.
        public Func<byte[], bool>? SftpHostKeyValidator { get; set; }
        public Func<byte[], bool>? SshHostKeyValidator { get; set; }

        // (bytesSoFar, totalBytes or -1, isUpload)
        public Action<long, long, bool>? ProgressCallback { get; set; }

        public ILogger? Logger { get; set; }

        public ReconnectSettings? ReconnectSettings { get; set; }

        /// <summary>
        /// The port, or when unset the protocol's default: 21 for FTP and FTPS (explicit TLS), 22 for SFTP and SSH.
        /// </summary>
        public int GetPortOrDefault()
        {
            if (Port > 0)
                return Port;
            return Protocol == ProtocolTypeEnum.SFTP || Protocol == ProtocolTypeEnum.SSH ? 22 : 21;
        }

        public ReconnectSettings GetReconnectSettings() => ReconnectSettings ?? new ReconnectSettings();
    }
}
