/*
 * Collects the distinct segment IDs present in an interchange as a set.
 */
using System.Collections.Generic;
using System.Linq;
using DaldeLio;

namespace IxreNix.DaldeLio.Helpers;

public static class SyntaxHighlighterHelper
{
    public static HashSet<string> GetSegmentIds(this Interchange interchange)
    {
        return new HashSet<string>(interchange.Segments.Select(s => s.ID).Distinct());
    }
}
