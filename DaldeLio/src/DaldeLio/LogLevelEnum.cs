/*
 * Log severity levels; Error is the only member defined here.
 */
namespace DaldeLio
{
    public enum LogLevelEnum
    {
        Error
    }
}
