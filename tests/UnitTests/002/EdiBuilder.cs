/*
 * Assembles a complete X12 interchange in memory from element arrays. Each segment gets a running
 * line number and a character offset, as if the segments had been written one after another with a
 * one-character terminator. Build creates the interchange and its ISA, then one functional group
 * from the GS01 and GS08 given, the transaction sets in order, and finally GE and IEA. Along the
 * way it fills the group's version fields from GS08.
 */
using DaldeLio;
using DaldeLio.CommonSegments;

namespace UnitTests;

/// <summary>
/// Builds interchanges in code through the public constructors, joined the way CommonEDIHandler
/// joins parsed segments. Separators ~ * : ^; lines counted from 1.
/// </summary>
public static class EdiBuilder
{
    /// <summary>
    /// Joined by asterisks, these fixed-width ISA elements come to 105 characters, so the GS that
    /// follows starts at offset 106.
    /// </summary>
    public static readonly string[] IsaElements =
    {
        "ISA", "00", "          ", "00", "          ", "ZZ", "SENDER         ", "ZZ", "RECEIVER       ",
        "240101", "1200", "^", "00501", "000000001", "0", "T", ":"
    };

    /// <summary>
    /// One interchange (ISA, one GS, the sets, GE, IEA); each set is its segments from ST to SE.
    /// </summary>
    public static Interchange Build(string gs01, string gs08, params string[][][] sets)
    {
        int line = 1, offset = 0;
        (int Line, int Offset) Next(string[] elements)
        {
            var position = (line++, offset);
            // The offset advances by the joined length plus one for the terminator; for GE*1*1
            // that is 6 + 1 = 7.
            offset += string.Join("*", elements).Length + 1;
            return position;
        }

        var interchange = new Interchange(1, ('^', '*', ':', '~'), "built.edi");
        var p = Next(IsaElements);
        // Clone gives this ISA its own copy of the shared static array rather than the array
        // itself.
        interchange.ISA = new ISA_Segment((string[])IsaElements.Clone(), p.Line, p.Offset, interchange, null, null, null);

        string[] gsElements = { "GS", gs01, "SENDER", "RECEIVER", "20240101", "1200", "1", "X", gs08 };
        p = Next(gsElements);
        var group = new FunctionalGroup(interchange, new GS_Segment(gsElements, p.Line, p.Offset, interchange, null, null, null));
        interchange.FunctionalGroups.Add(group);
        // As CommonEDIHandler reads GS08.
        group.X12VersionString = gs08;
        // This takes four characters from index 2 of GS08, so 005010X222A1 gives 5010.
        group.VersionNumber = gs08.Substring(2, 4);
        // This takes the tail after the X. When the tail is longer than three, two characters are
        // cut from its end, so 222A1 gives 222, while 005010X212 gives 212 unchanged.
        group.TransactionType = gs08.Substring(7).Length > 3 ? gs08.Substring(7, gs08.Length - 9) : gs08.Substring(7);
        // Everything from the first A is kept, so 005010X222A1 gives A1 and 005010X212 gives an
        // empty string.
        group.Addendum = gs08.IndexOf("A") != -1 ? gs08.Substring(gs08.IndexOf("A")) : string.Empty;

        foreach (var set in sets)
        {
            var transactionSet = new TransactionSet();
            group.TransactionSets.Add(transactionSet);
            foreach (var elements in set)
            {
                p = Next(elements);
                transactionSet.Segments.Add(new Segment(elements, p.Line, p.Offset, interchange, group, transactionSet, null));
                if (elements[0] == "ST")
                    transactionSet.ST = new ST_Segment(elements, p.Line, p.Offset, interchange, group, transactionSet, null);
                else if (elements[0] == "SE")
                    transactionSet.SE = new SE_Segment(elements, p.Line, p.Offset, interchange, group, transactionSet, null);
            }
        }

        // GE01 is the number of sets passed in, and GE02 repeats the group control number 1
        // written in GS06.
        string[] geElements = { "GE", sets.Length.ToString(), "1" };
        p = Next(geElements);
        group.GE = new GE_Segment(geElements, p.Line, p.Offset, interchange, group, null, null);
        // IEA02 repeats ISA13, so the two envelope control numbers agree.
        string[] ieaElements = { "IEA", "1", IsaElements[13] };
        p = Next(ieaElements);
        interchange.IEA = new IEA_Segment(ieaElements, p.Line, p.Offset, interchange, null, null, null);
        return interchange;
    }
}
