/*
 * Holds ready-made transaction sets, one per implementation guide. Each is kept as element arrays
 * from ST up to the segment before SE, together with the GS01 and GS08 that go with it. The
 * constructor appends the SE trailer with its count, Set hands out copies of the arrays, and Build
 * passes those copies to EdiBuilder to get a whole interchange. The three claim guides share one
 * builder for their common opening and add their own claim lines.
 */
using System.Collections.Generic;
using System.Linq;
using DaldeLio;

namespace UnitTests;

/// <summary>
/// A small valid transaction set of one guide (ST to SE, SE01 correct) with the GS01 and GS08 of
/// its functional group. Set gives fresh arrays on every read, so a test may change them.
/// </summary>
public sealed class GuideSample
{
    /// <summary>
    /// The finished set, including the appended SE; it is only ever handed out through the copies
    /// that Set makes.
    /// </summary>
    readonly string[][] segments;

    /// <summary>
    /// The segments given must run from ST up to, but not including, SE. gs01 and gs08 are kept as
    /// given for Build.
    /// </summary>
    public GuideSample(APFFileEnum standard, string gs01, string gs08, IEnumerable<string[]> segments)
    {
        Standard = standard;
        Gs01 = gs01;
        Gs08 = gs08;
        // Materialised once, so the count and the appended trailer see the same segments even when
        // the source is a lazy sequence.
        var body = segments.ToList();
        // SE01 counts every segment from ST to SE, so it is the body count plus one. For the
        // professional claim, 22 body segments give 23. SE03 0001 matches the ST02 of every
        // sample.
        this.segments = body.Append(new[] { "SE", (body.Count + 1).ToString(), "0001" }).ToArray();
    }

    public APFFileEnum Standard { get; }
    public string Gs01 { get; }
    public string Gs08 { get; }
    /// <summary>
    /// Each inner array is cloned on every read, so a fact that edits an element changes only its
    /// copy and leaves the static samples intact.
    /// </summary>
    public string[][] Set => segments.Select(s => (string[])s.Clone()).ToArray();
    /// <summary>
    /// Each call builds a new interchange from a fresh copy, with GS01 and GS08 passed through
    /// unchanged.
    /// </summary>
    public Interchange Build() => EdiBuilder.Build(Gs01, Gs08, Set);
    /// <summary>
    /// The sample prints as its standard's name.
    /// </summary>
    public override string ToString() => Standard.ToString();
}

/// <summary>
/// One valid transaction set per guide, matching its APF standard; ST02 and SE02 are 0001 and
/// SE01 is counted when the sample is made.
/// </summary>
public static class GuideSamples
{
    /// <summary>
    /// Provides the opening shared by the three claim guides: ST with the guide version as ST03,
    /// BHT, submitter with contact, and receiver. Then comes a level-20 HL named by the provider
    /// argument, and a level-22 HL whose HL02 points back to it. That HL carries SBR, the
    /// subscriber's name and demographics, and the payer.
    /// </summary>
    static IEnumerable<string[]> Claim837(string version, string provider) => new[]
    {
        new[] { "ST", "837", "0001", version },
        new[] { "BHT", "0019", "00", "0123", "20240115", "1023", "CH" },
        new[] { "NM1", "41", "2", "SUBMITTER", "", "", "", "", "46", "TGJ23" },
        new[] { "PER", "IC", "JANE DOE", "TE", "5555551234" },
        new[] { "NM1", "40", "2", "RECEIVER", "", "", "", "", "46", "66783JJT" },
        new[] { "HL", "1", "", "20", "1" },
        new[] { "NM1", "85", "2", provider, "", "", "", "", "XX", "1234567893" },
        new[] { "N3", "123 MAIN ST" },
        new[] { "N4", "BEVERLY HILLS", "CA", "90210" },
        new[] { "REF", "EI", "123456789" },
        new[] { "HL", "2", "1", "22", "0" },
        new[] { "SBR", "P", "18", "GRP01", "", "", "", "", "", "CI" },
        new[] { "NM1", "IL", "1", "DOE", "JOHN", "", "", "", "MI", "123456789A" },
        new[] { "N3", "1 ELM ST" },
        new[] { "N4", "BEVERLY HILLS", "CA", "90210" },
        new[] { "DMG", "D8", "19800101", "M" },
        new[] { "NM1", "PR", "2", "PAYER", "", "", "", "", "PI", "12345" },
    };

    /// <summary>
    /// The professional claim is one CLM with an HI diagnosis and one service line made of LX, SV1
    /// and a DTP with qualifier 472.
    /// </summary>
    public static readonly GuideSample Professional837 = new(APFFileEnum.Claim_5010x222A1, "HC", "005010X222A1",
        Claim837("005010X222A1", "CLINIC").Concat(new[]
        {
            new[] { "CLM", "CLM001", "100", "", "", "11:B:1", "Y", "A", "Y", "Y" },
            new[] { "HI", "ABK:J449" },
            new[] { "LX", "1" },
            new[] { "SV1", "HC:99213", "100", "UN", "1", "", "", "1" },
            new[] { "DTP", "472", "D8", "20240115" },
        }));

    /// <summary>
    /// Same opening, but with two CLM blocks back to back under the one subscriber. Each block has
    /// its own HI, and LX numbering restarts at 1 in the second claim.
    /// </summary>
    public static readonly GuideSample Professional837TwoClaims = new(APFFileEnum.Claim_5010x222A1, "HC", "005010X222A1",
        Claim837("005010X222A1", "CLINIC").Concat(new[]
        {
            new[] { "CLM", "CLM001", "100", "", "", "11:B:1", "Y", "A", "Y", "Y" },
            new[] { "HI", "ABK:J449" },
            new[] { "LX", "1" },
            new[] { "SV1", "HC:99213", "100", "UN", "1", "", "", "1" },
            new[] { "DTP", "472", "D8", "20240115" },
            new[] { "CLM", "CLM002", "50", "", "", "11:B:1", "Y", "A", "Y", "Y" },
            new[] { "HI", "ABK:R51" },
            new[] { "LX", "1" },
            new[] { "SV1", "HC:99212", "50", "UN", "1", "", "", "1" },
            new[] { "DTP", "472", "D8", "20240116" },
        }));

    /// <summary>
    /// In the institutional claim, CLM is followed by a DTP 434 range, CL1 and HI before the LX.
    /// The service line is SV2, whose first element comes ahead of the procedure composite.
    /// </summary>
    public static readonly GuideSample Institutional837 = new(APFFileEnum.Claim_5010x223A2, "HC", "005010X223A2",
        Claim837("005010X223A2", "HOSPITAL").Concat(new[]
        {
            new[] { "CLM", "CLM001", "250", "", "", "13:A:1", "", "A", "Y", "Y" },
            new[] { "DTP", "434", "RD8", "20240115-20240115" },
            new[] { "CL1", "1", "7", "01" },
            new[] { "HI", "ABK:J449" },
            new[] { "LX", "1" },
            new[] { "SV2", "0450", "HC:99283", "250", "UN", "1" },
            new[] { "DTP", "472", "D8", "20240115" },
        }));

    /// <summary>
    /// In the dental claim, a DTP follows CLM directly and there is no HI. The service line is SV3
    /// followed by TOO.
    /// </summary>
    public static readonly GuideSample Dental837 = new(APFFileEnum.Claim_5010x224A2, "HC", "005010X224A2",
        Claim837("005010X224A2", "DENTAL CLINIC").Concat(new[]
        {
            new[] { "CLM", "CLM001", "50", "", "", "11:B:1", "Y", "A", "Y", "Y" },
            new[] { "DTP", "472", "D8", "20240115" },
            new[] { "LX", "1" },
            new[] { "SV3", "AD:D0120", "50", "", "", "", "1" },
            new[] { "TOO", "JP", "3" },
        }));

    /// <summary>
    /// In the remittance, ST stops at ST02. The body runs BPR, TRN, DTM and the payer and payee N1
    /// groups, then one LX holding a CLP claim payment, its patient NM1, and one SVC with DTM, CAS
    /// and AMT.
    /// </summary>
    public static readonly GuideSample Payment835 = new(APFFileEnum.Payment_5010x221A1, "HP", "005010X221A1", new[]
    {
        new[] { "ST", "835", "0001" },
        new[] { "BPR", "I", "150", "C", "ACH", "CCP", "01", "999999999", "DA", "123456", "1512345678", "", "01", "999988880", "DA", "98765", "20240120" },
        new[] { "TRN", "1", "12345", "1512345678" },
        new[] { "DTM", "405", "20240120" },
        new[] { "N1", "PR", "PAYER" },
        new[] { "N3", "1 PAYER WAY" },
        new[] { "N4", "BEVERLY HILLS", "CA", "90210" },
        new[] { "PER", "BL", "TECH SUPPORT", "TE", "5555551234" },
        new[] { "N1", "PE", "CLINIC", "XX", "1234567893" },
        new[] { "LX", "1" },
        new[] { "CLP", "CLM001", "1", "200", "150", "", "12", "PAYERCLM01", "11", "1" },
        new[] { "NM1", "QC", "1", "DOE", "JOHN", "", "", "", "MI", "123456789A" },
        new[] { "SVC", "HC:99213", "200", "150" },
        new[] { "DTM", "472", "20240115" },
        new[] { "CAS", "CO", "45", "50" },
        new[] { "AMT", "B6", "150" },
    });

    /// <summary>
    /// The enrollment has a BGN header, REF, DTP and three QTY totals, then sponsor and insurer
    /// N1s. After those comes one member INS with REF, DTP, NM1, N3, N4 and DMG, plus one HD
    /// coverage with its DTP.
    /// </summary>
    public static readonly GuideSample Enrollment834 = new(APFFileEnum.Enrollment_5010X220A1, "BE", "005010X220A1", new[]
    {
        new[] { "ST", "834", "0001", "005010X220A1" },
        new[] { "BGN", "00", "12456", "20240101", "1200", "", "", "", "2" },
        new[] { "REF", "38", "POLICY01" },
        new[] { "DTP", "007", "D8", "20240101" },
        new[] { "QTY", "TO", "1" },
        new[] { "QTY", "ET", "1" },
        new[] { "QTY", "DT", "0" },
        new[] { "N1", "P5", "SPONSOR", "FI", "123456789" },
        new[] { "N1", "IN", "INSURER", "FI", "987654321" },
        new[] { "INS", "Y", "18", "021", "28", "A", "", "", "FT" },
        new[] { "REF", "0F", "123456789" },
        new[] { "DTP", "356", "D8", "20240101" },
        new[] { "NM1", "IL", "1", "DOE", "JOHN", "", "", "", "34", "123456789" },
        new[] { "N3", "1 ELM ST" },
        new[] { "N4", "BEVERLY HILLS", "CA", "90210" },
        new[] { "DMG", "D8", "19800101", "M" },
        new[] { "HD", "021", "", "HLT" },
        new[] { "DTP", "348", "D8", "20240101" },
    });

    /// <summary>
    /// The eligibility request chains three HL levels, 20, 21 and 22, each HL02 naming the one
    /// before. The last has HL04 0 because nothing hangs below it. The subscriber level carries
    /// TRN, NM1, DMG, DTP and an EQ inquiry.
    /// </summary>
    public static readonly GuideSample EligibilityRequest270 = new(APFFileEnum.EligibilityRequest_5010X279A1, "HS", "005010X279A1", new[]
    {
        new[] { "ST", "270", "0001", "005010X279A1" },
        new[] { "BHT", "0022", "13", "10001234", "20240115", "1319" },
        new[] { "HL", "1", "", "20", "1" },
        new[] { "NM1", "PR", "2", "PAYER", "", "", "", "", "PI", "12345" },
        new[] { "HL", "2", "1", "21", "1" },
        new[] { "NM1", "1P", "2", "CLINIC", "", "", "", "", "XX", "1234567893" },
        new[] { "HL", "3", "2", "22", "0" },
        new[] { "TRN", "1", "93175-012547", "9877281234" },
        new[] { "NM1", "IL", "1", "DOE", "JOHN", "", "", "", "MI", "123456789A" },
        new[] { "DMG", "D8", "19800101", "M" },
        new[] { "DTP", "291", "D8", "20240115" },
        new[] { "EQ", "30" },
    });

    /// <summary>
    /// The eligibility response uses the same HL chain, with TRN01 2 instead of 1 and an EB benefit
    /// line in place of EQ. It shares GS08 with the request and differs in GS01.
    /// </summary>
    public static readonly GuideSample EligibilityResponse271 = new(APFFileEnum.EligibilityResponse_5010X279A1, "HB", "005010X279A1", new[]
    {
        new[] { "ST", "271", "0001", "005010X279A1" },
        new[] { "BHT", "0022", "11", "10001234", "20240115", "1320" },
        new[] { "HL", "1", "", "20", "1" },
        new[] { "NM1", "PR", "2", "PAYER", "", "", "", "", "PI", "12345" },
        new[] { "HL", "2", "1", "21", "1" },
        new[] { "NM1", "1P", "2", "CLINIC", "", "", "", "", "XX", "1234567893" },
        new[] { "HL", "3", "2", "22", "0" },
        new[] { "TRN", "2", "93175-012547", "9877281234" },
        new[] { "NM1", "IL", "1", "DOE", "JOHN", "", "", "", "MI", "123456789A" },
        new[] { "DMG", "D8", "19800101", "M" },
        new[] { "DTP", "346", "D8", "20240101" },
        new[] { "EB", "1", "IND", "30", "", "GOLD PLAN" },
    });

    /// <summary>
    /// The claim status request chains four HL levels, 20, 21, 19 and 22, through HL02. It ends
    /// with the patient's DMG and NM1, a TRN trace, REF, AMT and a DTP date range.
    /// </summary>
    public static readonly GuideSample ClaimStatusRequest276 = new(APFFileEnum.ClaimStatusRequest_5010X212, "HR", "005010X212", new[]
    {
        new[] { "ST", "276", "0001", "005010X212" },
        new[] { "BHT", "0010", "13", "ABC276001", "20240115", "1425" },
        new[] { "HL", "1", "", "20", "1" },
        new[] { "NM1", "PR", "2", "PAYER", "", "", "", "", "PI", "12345" },
        new[] { "HL", "2", "1", "21", "1" },
        new[] { "NM1", "41", "2", "CLINIC", "", "", "", "", "46", "X67E" },
        new[] { "HL", "3", "2", "19", "1" },
        new[] { "NM1", "1P", "2", "CLINIC", "", "", "", "", "XX", "1234567893" },
        new[] { "HL", "4", "3", "22", "0" },
        new[] { "DMG", "D8", "19800101", "M" },
        new[] { "NM1", "IL", "1", "DOE", "JOHN", "", "", "", "MI", "123456789A" },
        new[] { "TRN", "1", "ABCXYZ1" },
        new[] { "REF", "EJ", "PATACCT01" },
        new[] { "AMT", "T3", "100" },
        new[] { "DTP", "472", "RD8", "20240101-20240115" },
    });

    /// <summary>
    /// The claim status response uses the same four-level chain. Its last level holds TRN, an STC
    /// status composite, two REFs and the date range.
    /// </summary>
    public static readonly GuideSample ClaimStatusResponse277 = new(APFFileEnum.ClaimStatusResponse_5010X212, "HN", "005010X212", new[]
    {
        new[] { "ST", "277", "0001", "005010X212" },
        new[] { "BHT", "0010", "08", "ABC277001", "20240116", "1200", "DG" },
        new[] { "HL", "1", "", "20", "1" },
        new[] { "NM1", "PR", "2", "PAYER", "", "", "", "", "PI", "12345" },
        new[] { "HL", "2", "1", "21", "1" },
        new[] { "NM1", "41", "2", "CLINIC", "", "", "", "", "46", "X67E" },
        new[] { "HL", "3", "2", "19", "1" },
        new[] { "NM1", "1P", "2", "CLINIC", "", "", "", "", "XX", "1234567893" },
        new[] { "HL", "4", "3", "22", "0" },
        new[] { "NM1", "IL", "1", "DOE", "JOHN", "", "", "", "MI", "123456789A" },
        new[] { "TRN", "2", "ABCXYZ1" },
        new[] { "STC", "F1:65", "20240116", "", "100", "100" },
        new[] { "REF", "1K", "PAYERCLM01" },
        new[] { "REF", "EJ", "PATACCT01" },
        new[] { "DTP", "472", "RD8", "20240101-20240115" },
    });

    /// <summary>
    /// The claim acknowledgment shares ST01 277 with the status response but has its own GS08. Each
    /// HL level carries its own TRN, and the levels below the payer add STC and amount or quantity
    /// segments.
    /// </summary>
    public static readonly GuideSample ClaimAcknowledgment277CA = new(APFFileEnum.ClaimCA_5010X214, "HN", "005010X214", new[]
    {
        new[] { "ST", "277", "0001", "005010X214" },
        new[] { "BHT", "0085", "08", "ABC277CA01", "20240116", "1200", "TH" },
        new[] { "HL", "1", "", "20", "1" },
        new[] { "NM1", "PR", "2", "PAYER", "", "", "", "", "PI", "12345" },
        new[] { "TRN", "1", "TRACE0001" },
        new[] { "DTP", "050", "D8", "20240116" },
        new[] { "DTP", "009", "D8", "20240116" },
        new[] { "HL", "2", "1", "21", "1" },
        new[] { "NM1", "41", "2", "CLINIC", "", "", "", "", "46", "X67E" },
        new[] { "TRN", "2", "BATCH0001" },
        new[] { "STC", "A1:19:PR", "20240116", "WQ", "100" },
        new[] { "QTY", "90", "1" },
        new[] { "AMT", "YU", "100" },
        new[] { "HL", "3", "2", "19", "1" },
        new[] { "NM1", "85", "2", "CLINIC", "", "", "", "", "XX", "1234567893" },
        new[] { "TRN", "1", "0" },
        new[] { "QTY", "QA", "1" },
        new[] { "AMT", "YU", "100" },
        new[] { "HL", "4", "3", "PT" },
        new[] { "NM1", "QC", "1", "DOE", "JOHN", "", "", "", "MI", "123456789A" },
        new[] { "TRN", "2", "PATACCT01" },
        new[] { "STC", "A2:20:PR", "20240116", "WQ", "100" },
        new[] { "REF", "1K", "PAYERCLM01" },
        new[] { "DTP", "472", "RD8", "20240101-20240115" },
    });

    /// <summary>
    /// The attachment is on the 006020 version: BGN, four NM1 parties, REF and DTP, then one LX
    /// holding TRN, DTP, CAT, EFI and BIN. BIN01 gives the length of the data that follows, which
    /// is 5 for HELLO.
    /// </summary>
    public static readonly GuideSample Attachment275 = new(APFFileEnum.ClaimAttachments_6020X316, "PI", "006020X316", new[]
    {
        new[] { "ST", "275", "0001", "006020X316" },
        new[] { "BGN", "02", "ATTACH0001", "20240115" },
        new[] { "NM1", "PR", "2", "PAYER", "", "", "", "", "PI", "12345" },
        new[] { "NM1", "41", "2", "CLINIC", "", "", "", "", "46", "X67E" },
        new[] { "NM1", "1P", "2", "CLINIC", "", "", "", "", "XX", "1234567893" },
        new[] { "NM1", "QC", "1", "DOE", "JOHN", "", "", "", "MI", "123456789A" },
        new[] { "REF", "EJ", "PATACCT01" },
        new[] { "DTP", "472", "D8", "20240115" },
        new[] { "LX", "1" },
        new[] { "TRN", "2", "ATTCTRL0001" },
        new[] { "DTP", "097", "D8", "20240115" },
        new[] { "CAT", "AE", "MB" },
        new[] { "EFI", "05" },
        new[] { "BIN", "5", "HELLO" },
    });

    /// <summary>
    /// The premium payment opens with the same BPR and TRN as the remittance. Then come a REF,
    /// payee and payer N1s, and one ENT entity with one RMR line.
    /// </summary>
    public static readonly GuideSample PremiumPayment820 = new(APFFileEnum.PremiumPayment_5010X218, "RA", "005010X218", new[]
    {
        new[] { "ST", "820", "0001", "005010X218" },
        new[] { "BPR", "I", "150", "C", "ACH", "CCP", "01", "999999999", "DA", "123456", "1512345678", "", "01", "999988880", "DA", "98765", "20240120" },
        new[] { "TRN", "1", "12345", "1512345678" },
        new[] { "REF", "38", "POLICY01" },
        new[] { "N1", "PE", "INSURER", "FI", "987654321" },
        new[] { "N1", "PR", "SPONSOR", "FI", "123456789" },
        new[] { "ENT", "1" },
        new[] { "RMR", "IK", "INV0001", "", "150" },
    });

    /// <summary>
    /// The service review request chains HL levels 20, 21, 22 and EV through HL02. The last level
    /// holds UM, a DTP and HI.
    /// </summary>
    public static readonly GuideSample ServiceReviewRequest278 = new(APFFileEnum.ServiceReview_5010X217_Request, "HI", "005010X217", new[]
    {
        new[] { "ST", "278", "0001", "005010X217" },
        new[] { "BHT", "0007", "13", "REQ0001", "20240115", "1200" },
        new[] { "HL", "1", "", "20", "1" },
        new[] { "NM1", "X3", "2", "UMO", "", "", "", "", "PI", "12345" },
        new[] { "HL", "2", "1", "21", "1" },
        new[] { "NM1", "1P", "2", "CLINIC", "", "", "", "", "XX", "1234567893" },
        new[] { "HL", "3", "2", "22", "1" },
        new[] { "NM1", "IL", "1", "DOE", "JOHN", "", "", "", "MI", "123456789A" },
        new[] { "DMG", "D8", "19800101", "M" },
        new[] { "HL", "4", "3", "EV", "0" },
        new[] { "UM", "HS", "I", "1", "11:B" },
        new[] { "DTP", "AAH", "D8", "20240201" },
        new[] { "HI", "ABK:J449" },
    });

    /// <summary>
    /// The response repeats the request's structure with an HCR decision after UM. The two share
    /// GS01 and GS08, so the GS envelope alone does not tell them apart.
    /// </summary>
    public static readonly GuideSample ServiceReviewResponse278 = new(APFFileEnum.ServiceReview_5010X217_Response, "HI", "005010X217", new[]
    {
        new[] { "ST", "278", "0001", "005010X217" },
        new[] { "BHT", "0007", "11", "REQ0001", "20240115", "1205" },
        new[] { "HL", "1", "", "20", "1" },
        new[] { "NM1", "X3", "2", "UMO", "", "", "", "", "PI", "12345" },
        new[] { "HL", "2", "1", "21", "1" },
        new[] { "NM1", "1P", "2", "CLINIC", "", "", "", "", "XX", "1234567893" },
        new[] { "HL", "3", "2", "22", "1" },
        new[] { "NM1", "IL", "1", "DOE", "JOHN", "", "", "", "MI", "123456789A" },
        new[] { "DMG", "D8", "19800101", "M" },
        new[] { "HL", "4", "3", "EV", "0" },
        new[] { "UM", "HS", "I", "1", "11:B" },
        new[] { "HCR", "A1", "CERT0001" },
        new[] { "DTP", "AAH", "D8", "20240201" },
        new[] { "HI", "ABK:J449" },
    });

    /// <summary>One sample per guide, in APFFileEnum order (the two-claim 837P is not in it).</summary>
    public static readonly IReadOnlyList<GuideSample> All = new[]
    {
        Professional837, Institutional837, Dental837, Payment835,
        Enrollment834, EligibilityRequest270, EligibilityResponse271, ClaimStatusRequest276,
        ClaimStatusResponse277, ClaimAcknowledgment277CA, Attachment275,
        PremiumPayment820, ServiceReviewRequest278, ServiceReviewResponse278,
    };
}
