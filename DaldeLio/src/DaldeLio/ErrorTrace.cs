/*
 * Declares an empty public class with no members.
 */
namespace DaldeLio
{
    public class ErrorTrace
    {
    }
}
