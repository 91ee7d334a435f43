/*
 * Joins a remote directory and file name, adding a slash only when the directory lacks one.
 */
namespace IxreNix.AuroraModules.FTPLibrary
{
    public static class Extensions
    {
        public static string CombineRemotePath(string remoteDir, string fileName)
        {
            if (remoteDir.EndsWith("/"))
            {
                return remoteDir + fileName;
            }
            return remoteDir + "/" + fileName;
        }
    }
}
