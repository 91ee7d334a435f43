/*
 * Checks one server from the command line. It builds ServerInformation from the arguments, lets
 * the factory choose the client by protocol, then lists the root or runs a shell listing. It exits
 * with 0 on success, 1 on failure and 2 on bad arguments.
 */
using System;
using IxreNix.AuroraModules.FTPLibrary;

// Usage: <host> <port> <FTP|FTPS|SFTP|SSH> <user> <password>
// Connects, lists "/" (over SSH by running "ls -la /") and prints the entries, or the error.
if (args.Length < 5 || !Enum.TryParse(args[2], true, out ProtocolTypeEnum protocol))
{
    Console.Error.WriteLine("usage: FtpExample <host> <port> <FTP|FTPS|SFTP|SSH> <user> <password>");
    return 2;
}

var info = new ServerInformation
{
    Host = args[0],
    Port = int.Parse(args[1]),
    Protocol = protocol,
    Credentials = new UserPassCredentials { Username = args[3], Password = args[4] }
};
try
{
    // The using declaration disposes the client even when Connect or the listing throws.
    using var client = RemoteClientFactory.CreateClient(info);
    client.Connect();
    if (client is SshRemoteClient ssh)
    {
        Console.Write(ssh.ExecuteCommand("ls -la /"));
    }
    else
    {
        foreach (var item in client.ListDirectory("/"))
            Console.WriteLine($"{(item.IsDirectory ? "d" : "-")} {item.Size,12} {item.ModifiedDate:yyyy-MM-dd HH:mm} {item.FullPath}");
    }
    client.Disconnect();
    return 0;
}
catch (Exception ex)
{
    // A port of 0 prints as the default, e.g. 22 for SFTP.
    Console.WriteLine($"{protocol} {info.Host}:{info.GetPortOrDefault()} failed: {ex.GetType().Name}: {ex.Message}");
    return 1;
}
