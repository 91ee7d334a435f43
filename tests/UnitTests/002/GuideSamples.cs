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
    readonly string[] segments;

    public GuideSample(APFFileEnum standard, string gs01, string gs08, IEnumerable<string> segments)
    {
        Standard = standard;
        Gs01 = gs01;
        Gs08 = gs08;
        var body = segments.ToList();
        this.segments = body.Append($"SE*{body.Count + 1}*0001").ToArray();
    }

    public APFFileEnum Standard { get; }
    public string Gs01 { get; }
    public string Gs08 { get; }
    public string[][] Set => segments.Select(s => s.Split('*')).ToArray();
    public Interchange Build() => EdiBuilder.Build(Gs01, Gs08, Set);
    public override string ToString() => Standard.ToString();
}

/// <summary>
/// One valid transaction set per guide, matching its APF standard; ST02 and SE02 are 0001 and
/// SE01 is counted when the sample is made.
/// </summary>
public static class GuideSamples
{
    static IEnumerable<string> Claim837(string version, string provider) => new[]
    {
        $"ST*837*0001*{version}",
        "BHT*0019*00*0123*20240115*1023*CH",
        "NM1*41*2*SUBMITTER*****46*TGJ23",
        "PER*IC*JANE DOE*TE*5555551234",
        "NM1*40*2*RECEIVER*****46*66783JJT",
        "HL*1**20*1",
        $"NM1*85*2*{provider}*****XX*1234567893",
        "N3*123 MAIN ST",
        "N4*BEVERLY HILLS*CA*90210",
        "REF*EI*123456789",
        "HL*2*1*22*0",
        "SBR*P*18*GRP01******CI",
        "NM1*IL*1*DOE*JOHN****MI*123456789A",
        "N3*1 ELM ST",
        "N4*BEVERLY HILLS*CA*90210",
        "DMG*D8*19800101*M",
        "NM1*PR*2*PAYER*****PI*12345",
    };

    public static readonly GuideSample Professional837 = new(APFFileEnum.Claim_5010x222A1, "HC", "005010X222A1",
        Claim837("005010X222A1", "CLINIC").Concat(new[]
        {
            "CLM*CLM001*100***11:B:1*Y*A*Y*Y",
            "HI*ABK:J449",
            "LX*1",
            "SV1*HC:99213*100*UN*1***1",
            "DTP*472*D8*20240115",
        }));

    public static readonly GuideSample Professional837TwoClaims = new(APFFileEnum.Claim_5010x222A1, "HC", "005010X222A1",
        Claim837("005010X222A1", "CLINIC").Concat(new[]
        {
            "CLM*CLM001*100***11:B:1*Y*A*Y*Y",
            "HI*ABK:J449",
            "LX*1",
            "SV1*HC:99213*100*UN*1***1",
            "DTP*472*D8*20240115",
            "CLM*CLM002*50***11:B:1*Y*A*Y*Y",
            "HI*ABK:R51",
            "LX*1",
            "SV1*HC:99212*50*UN*1***1",
            "DTP*472*D8*20240116",
        }));

    public static readonly GuideSample Institutional837 = new(APFFileEnum.Claim_5010x223A2, "HC", "005010X223A2",
        Claim837("005010X223A2", "HOSPITAL").Concat(new[]
        {
            "CLM*CLM001*250***13:A:1**A*Y*Y",
            "DTP*434*RD8*20240115-20240115",
            "CL1*1*7*01",
            "HI*ABK:J449",
            "LX*1",
            "SV2*0450*HC:99283*250*UN*1",
            "DTP*472*D8*20240115",
        }));

    public static readonly GuideSample Dental837 = new(APFFileEnum.Claim_5010x224A2, "HC", "005010X224A2",
        Claim837("005010X224A2", "DENTAL CLINIC").Concat(new[]
        {
            "CLM*CLM001*50***11:B:1*Y*A*Y*Y",
            "DTP*472*D8*20240115",
            "LX*1",
            "SV3*AD:D0120*50****1",
            "TOO*JP*3",
        }));

    public static readonly GuideSample Payment835 = new(APFFileEnum.Payment_5010x221A1, "HP", "005010X221A1", new[]
    {
        "ST*835*0001",
        "BPR*I*150*C*ACH*CCP*01*999999999*DA*123456*1512345678**01*999988880*DA*98765*20240120",
        "TRN*1*12345*1512345678",
        "DTM*405*20240120",
        "N1*PR*PAYER",
        "N3*1 PAYER WAY",
        "N4*BEVERLY HILLS*CA*90210",
        "PER*BL*TECH SUPPORT*TE*5555551234",
        "N1*PE*CLINIC*XX*1234567893",
        "LX*1",
        "CLP*CLM001*1*200*150**12*PAYERCLM01*11*1",
        "NM1*QC*1*DOE*JOHN****MI*123456789A",
        "SVC*HC:99213*200*150",
        "DTM*472*20240115",
        "CAS*CO*45*50",
        "AMT*B6*150",
    });

    public static readonly GuideSample Enrollment834 = new(APFFileEnum.Enrollment_5010X220A1, "BE", "005010X220A1", new[]
    {
        "ST*834*0001*005010X220A1",
        "BGN*00*12456*20240101*1200****2",
        "REF*38*POLICY01",
        "DTP*007*D8*20240101",
        "QTY*TO*1",
        "QTY*ET*1",
        "QTY*DT*0",
        "N1*P5*SPONSOR*FI*123456789",
        "N1*IN*INSURER*FI*987654321",
        "INS*Y*18*021*28*A***FT",
        "REF*0F*123456789",
        "DTP*356*D8*20240101",
        "NM1*IL*1*DOE*JOHN****34*123456789",
        "N3*1 ELM ST",
        "N4*BEVERLY HILLS*CA*90210",
        "DMG*D8*19800101*M",
        "HD*021**HLT",
        "DTP*348*D8*20240101",
    });

    public static readonly GuideSample EligibilityRequest270 = new(APFFileEnum.EligibilityRequest_5010X279A1, "HS", "005010X279A1", new[]
    {
        "ST*270*0001*005010X279A1",
        "BHT*0022*13*10001234*20240115*1319",
        "HL*1**20*1",
        "NM1*PR*2*PAYER*****PI*12345",
        "HL*2*1*21*1",
        "NM1*1P*2*CLINIC*****XX*1234567893",
        "HL*3*2*22*0",
        "TRN*1*93175-012547*9877281234",
        "NM1*IL*1*DOE*JOHN****MI*123456789A",
        "DMG*D8*19800101*M",
        "DTP*291*D8*20240115",
        "EQ*30",
    });

    public static readonly GuideSample EligibilityResponse271 = new(APFFileEnum.EligibilityResponse_5010X279A1, "HB", "005010X279A1", new[]
    {
        "ST*271*0001*005010X279A1",
        "BHT*0022*11*10001234*20240115*1320",
        "HL*1**20*1",
        "NM1*PR*2*PAYER*****PI*12345",
        "HL*2*1*21*1",
        "NM1*1P*2*CLINIC*****XX*1234567893",
        "HL*3*2*22*0",
        "TRN*2*93175-012547*9877281234",
        "NM1*IL*1*DOE*JOHN****MI*123456789A",
        "DMG*D8*19800101*M",
        "DTP*346*D8*20240101",
        "EB*1*IND*30**GOLD PLAN",
    });

    public static readonly GuideSample ClaimStatusRequest276 = new(APFFileEnum.ClaimStatusRequest_5010X212, "HR", "005010X212", new[]
    {
        "ST*276*0001*005010X212",
        "BHT*0010*13*ABC276001*20240115*1425",
        "HL*1**20*1",
        "NM1*PR*2*PAYER*****PI*12345",
        "HL*2*1*21*1",
        "NM1*41*2*CLINIC*****46*X67E",
        "HL*3*2*19*1",
        "NM1*1P*2*CLINIC*****XX*1234567893",
        "HL*4*3*22*0",
        "DMG*D8*19800101*M",
        "NM1*IL*1*DOE*JOHN****MI*123456789A",
        "TRN*1*ABCXYZ1",
        "REF*EJ*PATACCT01",
        "AMT*T3*100",
        "DTP*472*RD8*20240101-20240115",
    });

    public static readonly GuideSample ClaimStatusResponse277 = new(APFFileEnum.ClaimStatusResponse_5010X212, "HN", "005010X212", new[]
    {
        "ST*277*0001*005010X212",
        "BHT*0010*08*ABC277001*20240116*1200*DG",
        "HL*1**20*1",
        "NM1*PR*2*PAYER*****PI*12345",
        "HL*2*1*21*1",
        "NM1*41*2*CLINIC*****46*X67E",
        "HL*3*2*19*1",
        "NM1*1P*2*CLINIC*****XX*1234567893",
        "HL*4*3*22*0",
        "NM1*IL*1*DOE*JOHN****MI*123456789A",
        "TRN*2*ABCXYZ1",
        "STC*F1:65*20240116**100*100",
        "REF*1K*PAYERCLM01",
        "REF*EJ*PATACCT01",
        "DTP*472*RD8*20240101-20240115",
    });

    public static readonly GuideSample ClaimAcknowledgment277CA = new(APFFileEnum.ClaimCA_5010X214, "HN", "005010X214", new[]
    {
        "ST*277*0001*005010X214",
        "BHT*0085*08*ABC277CA01*20240116*1200*TH",
        "HL*1**20*1",
        "NM1*PR*2*PAYER*****PI*12345",
        "TRN*1*TRACE0001",
        "DTP*050*D8*20240116",
        "DTP*009*D8*20240116",
        "HL*2*1*21*1",
        "NM1*41*2*CLINIC*****46*X67E",
        "TRN*2*BATCH0001",
        "STC*A1:19:PR*20240116*WQ*100",
        "QTY*90*1",
        "AMT*YU*100",
        "HL*3*2*19*1",
        "NM1*85*2*CLINIC*****XX*1234567893",
        "TRN*1*0",
        "QTY*QA*1",
        "AMT*YU*100",
        "HL*4*3*PT",
        "NM1*QC*1*DOE*JOHN****MI*123456789A",
        "TRN*2*PATACCT01",
        "STC*A2:20:PR*20240116*WQ*100",
        "REF*1K*PAYERCLM01",
        "DTP*472*RD8*20240101-20240115",
    });

    public static readonly GuideSample Attachment275 = new(APFFileEnum.ClaimAttachments_6020X316, "PI", "006020X316", new[]
    {
        "ST*275*0001*006020X316",
        "BGN*02*ATTACH0001*20240115",
        "NM1*PR*2*PAYER*****PI*12345",
        "NM1*41*2*CLINIC*****46*X67E",
        "NM1*1P*2*CLINIC*****XX*1234567893",
        "NM1*QC*1*DOE*JOHN****MI*123456789A",
        "REF*EJ*PATACCT01",
        "DTP*472*D8*20240115",
        "LX*1",
        "TRN*2*ATTCTRL0001",
        "DTP*097*D8*20240115",
        "CAT*AE*MB",
        "EFI*05",
        "BIN*5*HELLO",
    });

    public static readonly GuideSample PremiumPayment820 = new(APFFileEnum.PremiumPayment_5010X218, "RA", "005010X218", new[]
    {
        "ST*820*0001*005010X218",
        "BPR*I*150*C*ACH*CCP*01*999999999*DA*123456*1512345678**01*999988880*DA*98765*20240120",
        "TRN*1*12345*1512345678",
        "REF*38*POLICY01",
        "N1*PE*INSURER*FI*987654321",
        "N1*PR*SPONSOR*FI*123456789",
        "ENT*1",
        "RMR*IK*INV0001**150",
    });

    public static readonly GuideSample ServiceReviewRequest278 = new(APFFileEnum.ServiceReview_5010X217_Request, "HI", "005010X217", new[]
    {
        "ST*278*0001*005010X217",
        "BHT*0007*13*REQ0001*20240115*1200",
        "HL*1**20*1",
        "NM1*X3*2*UMO*****PI*12345",
        "HL*2*1*21*1",
        "NM1*1P*2*CLINIC*****XX*1234567893",
        "HL*3*2*22*1",
        "NM1*IL*1*DOE*JOHN****MI*123456789A",
        "DMG*D8*19800101*M",
        "HL*4*3*EV*0",
        "UM*HS*I*1*11:B",
        "DTP*AAH*D8*20240201",
        "HI*ABK:J449",
    });

    public static readonly GuideSample ServiceReviewResponse278 = new(APFFileEnum.ServiceReview_5010X217_Response, "HI", "005010X217", new[]
    {
        "ST*278*0001*005010X217",
        "BHT*0007*11*REQ0001*20240115*1205",
        "HL*1**20*1",
        "NM1*X3*2*UMO*****PI*12345",
        "HL*2*1*21*1",
        "NM1*1P*2*CLINIC*****XX*1234567893",
        "HL*3*2*22*1",
        "NM1*IL*1*DOE*JOHN****MI*123456789A",
        "DMG*D8*19800101*M",
        "HL*4*3*EV*0",
        "UM*HS*I*1*11:B",
        "HCR*A1*CERT0001",
        "DTP*AAH*D8*20240201",
        "HI*ABK:J449",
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
