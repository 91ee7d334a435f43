/*
 * Declares a static class with no members, so it holds no state and offers no methods to call.
 */
namespace IxreNix.DaldeLio.Helpers;

public static class ExcelExporter
{
}
