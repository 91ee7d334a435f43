/*
 * Runs three independent demonstrations: it lists the ISA headers of the given file, parses that
 * file with any failure reported but not fatal, and validates then splits an 837P built in memory.
 * The built interchange never touches the file.
 */
using System;
using System.Linq;
using DaldeLio;
using DaldeLio.CommonSegments;
using IxreNix.Data;
using IxreNix.DaldeLio;
using IxreNix.DaldeLio.Helpers;

// Shows the EDI library: the ISA headers of an X12 file, parsing it, then validating and splitting
// an 837P built in code.
if (args.Length != 1)
{
    Console.WriteLine("usage: dotnet run --project examples/EdiExample -- <path of an X12 file>");
    return 1;
}

Console.WriteLine($"ISA headers in {args[0]}:");
// The IDs are trimmed because ISA06 and ISA08 are 15-character fields padded with spaces, like
// those in the built ISA below.
foreach (var isa in ISASegmentsFinder.FindISASegments(args[0]))
    Console.WriteLine($"  ISA13 {isa.InterchangeControlNumber}  {isa.InterchangeDate} {isa.InterchangeTime}  " +
        $"from {isa.SenderIDQualifier}:{isa.SenderID.Trim()} to {isa.ReceiverIDQualifier}:{isa.ReceiverID.Trim()}");

Console.WriteLine("Parsing it with LazyParserLite and CommonEDIHandler:");
try
{
    // Both objects are disposed at the end of the try block, even when Parse throws. The parser
    // feeds the handler, whose Interchanges count is then printed.
    using var handler = new CommonEDIHandler();
    using var parser = new LazyParserLite(handler);
    Console.WriteLine($"  parsed: {parser.Parse(args[0])}, {handler.Interchanges.Count} interchange(s)");
}
catch (Exception ex)
{
    // GetBaseException unwraps to the innermost exception, so the root cause is printed.
    Console.WriteLine($"  refused: {ex.GetBaseException().Message}");
}

// The second claim's service line charges 90 of the claim's 100.
var interchange = Build837P(("CLAIM1", "100"), ("CLAIM2", "90"));
var validator = Validator.GetValidator(interchange);
validator.ValidateInterchange();
Console.WriteLine($"Validating the 837P built in code with {validator.GetType().Name}: {validator.Errors.Count} error(s)");
foreach (var error in validator.Errors)
    Console.WriteLine($"  line {error.Segment?.LineNumber} [{error.ComputeErrorCode()}]: {error}");

Console.WriteLine("Split per transaction set:");
foreach (var piece in interchange.SplitInterchangeToTransactionsets(false, false, false))
    Console.WriteLine($"  {piece.Metadata}: {piece.TransactionSetString}");
return 0;

// One interchange with one 837P transaction set per claim (ID and service line charge), joined as
// CommonEDIHandler joins parsed segments.
static Interchange Build837P(params (string Id, string LineCharge)[] claims)
{
    // Line numbers run across the whole interchange: ISA is 1, GS is 2, the first set is 3 to 25,
    // and each further set takes the next 23. With two claims, GE is 49 and IEA is 50. Every
    // offset is 0.
    int line = 1;
    var interchange = new Interchange(1, ('^', '*', ':', '~'), "built-837P.edi");
    interchange.ISA = new ISA_Segment(new[] { "ISA", "00", "          ", "00", "          ", "ZZ", "SUBMITTER      ", "ZZ", "PAYER          ", "240101", "1023", "^", "00501", "000000001", "0", "T", ":" }, line++, 0, interchange, null, null, null);
    var group = new FunctionalGroup(interchange, new GS_Segment(new[] { "GS", "HC", "SUBMITTER", "PAYER", "20240101", "1023", "1", "X", "005010X222A1" },
        line++, 0, interchange, null, null, null))
    {
        X12VersionString = "005010X222A1", VersionNumber = "5010", TransactionType = "222", Addendum = "A1"
    };
    interchange.FunctionalGroups.Add(group);

    for (int i = 0; i < claims.Length; i++)
    {
        // Four-digit control numbers from "0001". ST02 and SE02 share one, so each trailer matches
        // its header.
        string controlNumber = $"{i + 1:D4}";
        var set = new TransactionSet();
        group.TransactionSets.Add(set);
        // SE01 is 23, the count of segments from ST to SE inclusive in this list.
        foreach (var elements in new[]
        {
            new[] { "ST", "837", controlNumber, "005010X222A1" },
            new[] { "BHT", "0019", "00", "244579", "20240101", "1023", "CH" },
            new[] { "NM1", "41", "2", "SUBMITTER", "", "", "", "", "46", "TGJ23" },
            new[] { "PER", "IC", "JERRY", "TE", "3055552222" },
            new[] { "NM1", "40", "2", "PAYER", "", "", "", "", "46", "66783JJT" },
            new[] { "HL", "1", "", "20", "1" },
            new[] { "NM1", "85", "2", "BILLING PROVIDER", "", "", "", "", "XX", "1234567893" },
            new[] { "N3", "123 MAIN STREET" },
            new[] { "N4", "MIAMI", "FL", "33111" },
            new[] { "REF", "EI", "123456789" },
            new[] { "HL", "2", "1", "22", "0" },
            new[] { "SBR", "P", "18", "", "", "", "", "", "", "CI" },
            new[] { "NM1", "IL", "1", "DOE", "JOHN", "", "", "", "MI", "123456789" },
            new[] { "N3", "1 ELM ST" },
            new[] { "N4", "MIAMI", "FL", "33111" },
            new[] { "DMG", "D8", "19700101", "M" },
            new[] { "NM1", "PR", "2", "PAYER", "", "", "", "", "PI", "12345" },
            new[] { "CLM", claims[i].Id, "100", "", "", "11:B:1", "Y", "A", "Y", "Y" },
            new[] { "HI", "ABK:J459" },
            new[] { "LX", "1" },
            new[] { "SV1", "HC:99213", claims[i].LineCharge, "UN", "1", "", "", "1" },
            new[] { "DTP", "472", "D8", "20240101" },
            new[] { "SE", "23", controlNumber },
        })
        {
            // ST and SE are appended with the rest and also stored as the set's header and
            // trailer.
            set.Segments.Add(new Segment(elements, line, 0, interchange, group, set, null));
            if (elements[0] == "ST")
                set.ST = new ST_Segment(elements, line, 0, interchange, group, set, null);
            if (elements[0] == "SE")
                set.SE = new SE_Segment(elements, line, 0, interchange, group, set, null);
            line++;
        }
    }

    // GE01 counts the transaction sets, one per claim.
    group.GE = new GE_Segment(new[] { "GE", claims.Length.ToString(), "1" }, line++, 0, interchange, group, null, null);
    interchange.IEA = new IEA_Segment(new[] { "IEA", "1", "000000001" }, line, 0, interchange, null, null, null);
    return interchange;
}
