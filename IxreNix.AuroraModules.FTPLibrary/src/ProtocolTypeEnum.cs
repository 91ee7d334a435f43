namespace IxreNix.AuroraModules.FTPLibrary
{
    /// <summary>
    /// The protocol of a server; RemoteClientFactory picks the client by it.
    /// </summary>
    public enum ProtocolTypeEnum
    {
        FTP,
        FTPS,
        SFTP,
        SSH
    }
}
