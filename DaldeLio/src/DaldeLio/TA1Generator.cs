/*
 * Builds a TA1 interchange acknowledgment wrapped in its own ISA and IEA. One constructor works
 * from a parsed interchange: it filters errors by ignored codes, keeps only those on the ISA or
 * IEA segment, and accepts or rejects by MaximumAllowedErrorsCount. The other works from an ISA
 * that could not be parsed, fills a reply ISA from defaults, and rejects in every case. ToString
 * joins the three segments with the interchange's separators, or with * and ~ when there is no
 * interchange.
 */
using IxreNix.Licensing;
using System;
using System.Collections.Generic;
using System.Linq;

namespace DaldeLio
{
    public static partial class EDIGenerator
    {
        public static partial class TA1Line
        {
            public static partial class Assembly
            {
                public class TA1Generator : LoopGeneratorBase
                {
                    #region Properties
                    public CommonSegments.ISA_Segment ISA { get; set; }
                    public Components.TA1 TA1 { get; set; }
                    public CommonSegments.IEA_Segment IEA { get; set; }
                    /// <summary>
                    /// Null when the generator is built from an unparsable ISA. ToString checks for
                    /// that.
                    /// </summary>
                    public Interchange Interchange { get; }
                    /// <summary>
                    /// When true, segments are separated by the terminator alone. When false, CR LF
                    /// follows each terminator.
                    /// </summary>
                    public bool NoCLRF { get; }

                    /// <summary>Error codes whose errors are left out when the TA1 is built.</summary>
                    public ISet<string> IgnoredErrorCodes { get; private set; }

                    /// <summary>maximum number of allowed errors before rejection (0 = no threshold)</summary>
                    public int MaximumAllowedErrorsCount { get; private set; }
                    #endregion

                    #region Methods
                    /// <summary>
                    /// Order matters here. Interchange is assigned before GenerateISASegment, which
                    /// reads this.Interchange. ISA is built before IEA, which copies its control
                    /// number.
                    /// </summary>
                    public TA1Generator(Interchange interchange,
                        List<IPositionalEDIError> Errors,
                        bool noCLRF,
                        out string InterchangeID,
                        InterchangeNote.InterchangeNoteCodeEnum defaultRejectionNoteCode = InterchangeNote.InterchangeNoteCodeEnum.InvalidInterchangeContent,
                        IEnumerable<string> ignoredErrorCodes = null,
                        int maximumAllowedErrorsCount = 0)
                        : base(interchange.SS.ToString())
                    {
                        LicenseManager.EnsureFeature(LicenseFeature.TA1);
                        Interchange = interchange;
                        NoCLRF = noCLRF;
                        IgnoredErrorCodes = ignoredErrorCodes != null
                            ? new HashSet<string>(ignoredErrorCodes, StringComparer.OrdinalIgnoreCase)
                            : new HashSet<string>(StringComparer.OrdinalIgnoreCase);
                        MaximumAllowedErrorsCount = maximumAllowedErrorsCount;
                        ISA = GenerateISASegment(interchange, out InterchangeID);
                        // apply code-based filter before analysing errors
                        var effectiveErrors = FilterErrorsByIgnoredCodes(Errors);
                        // Only the filtered list reaches GenerateTA1Segment, so an ISA or IEA
                        // error with an ignored code cannot cause a rejection.
                        TA1 = GenerateTA1Segment(interchange, effectiveErrors, defaultRejectionNoteCode);
                        IEA = GenerateIEASegment(interchange, ISA);
                    }
                    /// <summary>
                    /// Used for an interchange whose ISA could not be parsed. The segment separator
                    /// is fixed at ~ and Interchange stays null. No error list is taken, so the TA1
                    /// built here is Rejected in every case.
                    /// </summary>
                    public TA1Generator(IxreNix.DaldeLio.NonParsableISAWithDefaults nonParsableISAWithDefaults,
                        bool noCLRF,
                        InterchangeNote.InterchangeNoteCodeEnum defaultRejectionNoteCode = InterchangeNote.InterchangeNoteCodeEnum.InvalidInterchangeContent,
                        IEnumerable<string> ignoredErrorCodes = null,
                        int maximumAllowedErrorsCount = 0)
                        : base("~")
                    {
                        LicenseManager.EnsureFeature(LicenseFeature.TA1);
                        IgnoredErrorCodes = ignoredErrorCodes != null
                            ? new HashSet<string>(ignoredErrorCodes, StringComparer.OrdinalIgnoreCase)
                            : new HashSet<string>(StringComparer.OrdinalIgnoreCase);
                        MaximumAllowedErrorsCount = maximumAllowedErrorsCount;
                        ISA = GenerateISASegment(nonParsableISAWithDefaults);
                        TA1 = GenerateTA1Segment(nonParsableISAWithDefaults, defaultRejectionNoteCode);
                        IEA = GenerateIEASegment(nonParsableISAWithDefaults, ISA);
                        NoCLRF = noCLRF;
                    }
                    /// <summary>
                    /// Copies the parsed ISA's elements into a new array and swaps the sender and
                    /// receiver qualifiers and IDs. It stamps the local date (yyMMdd), the time
                    /// (HHmm) and a day-of-year plus HHmmss control number. It reads
                    /// this.Interchange, so the constructor must set that first.
                    /// </summary>
                    public CommonSegments.ISA_Segment GenerateISASegment(Interchange interchange, out string InterchangeID)
                    {
                        CommonSegments.ISA_Segment response;
                        response = new CommonSegments.ISA_Segment(this.Interchange.ISA.Elements.ToArray(),
                                                    0, 0, null, null, null, null)
                        {
                            InterchangeIDQualifierSender = this.Interchange.ISA.InterchangeIDQualifierReceiver,
                            InterchangeSenderID = this.Interchange.ISA.InterchangeReceiverID,
                            InterchangeIDQualifierReceiver = this.Interchange.ISA.InterchangeIDQualifierSender,
                            InterchangeReceiverID = this.Interchange.ISA.InterchangeSenderID,
                            InterchangeDate = DateTime.Now.ToString("yyMMdd"),
                            InterchangeTime = DateTime.Now.ToString("HHmm"),
                            InterchangeControlNumber = (DateTime.Now.DayOfYear.ToString() + DateTime.Now.ToString("HHmmss")).PadLeft(9, '0'),
                            AcknowledgmentRequested = "0"
                        };
                        // The out InterchangeID is the reply sender ID, which is the incoming
                        // receiver ID.
                        InterchangeID = response.InterchangeSenderID;
                        return response;
                    }
                    /// <summary>
                    /// Builds a reply ISA from scratch for an unparsable input: a 17-slot element
                    /// array with ISA in slot 0, blank-padded authorization and security fields,
                    /// sender and receiver swapped from the defaults object, and fixed separator
                    /// and indicator values.
                    /// </summary>
                    public CommonSegments.ISA_Segment GenerateISASegment(IxreNix.DaldeLio.NonParsableISAWithDefaults nonParsableISAWithDefaults)
                    {
                        CommonSegments.ISA_Segment response;
                        response = new CommonSegments.ISA_Segment(new string[17], 0, 0, null, null, null, null);
                        response.Elements[0] = "ISA";
                        response.AuthorizationInformationQualifier = "00";
                        response.AuthorizationInformation = new string(' ', 10);
                        response.SecurityInformationQualifier = "00";
                        response.SecurityInformation = new string(' ', 10);
                        response.InterchangeIDQualifierSender = nonParsableISAWithDefaults.ReceiverIDQualifier;
                        response.InterchangeSenderID = nonParsableISAWithDefaults.ReceiverID;
                        response.InterchangeIDQualifierReceiver = nonParsableISAWithDefaults.SenderIDQualifier;
                        response.InterchangeReceiverID = nonParsableISAWithDefaults.SenderID;
                        response.InterchangeDate = DateTime.Now.ToString("yyMMdd");
                        response.InterchangeTime = DateTime.Now.ToString("HHmm");
                        response.RepetitionSeparator = '^';
                        response.InterchangeControlVersionNumber = "00501";
                        // Day 45 at 13:07:09 gives 45130709, left-padded with zeros to 045130709.
                        response.InterchangeControlNumber = (DateTime.Now.DayOfYear.ToString() + DateTime.Now.ToString("HHmmss")).PadLeft(9, '0');
                        response.AcknowledgmentRequested = "0";
                        response.UsageIndicator = "P";
                        response.ComponentElementSeparator = ':';
                        return response;
                    }
                    /// <summary>
                    /// Counts only errors on a segment whose ID is ISA or IEA, skipping null errors
                    /// and errors without a segment. Errors elsewhere in the interchange do not
                    /// affect the TA1.
                    /// </summary>
                    public Components.TA1 GenerateTA1Segment(Interchange interchange, List<IPositionalEDIError> errors, InterchangeNote.InterchangeNoteCodeEnum defaultRejectionNoteCode = InterchangeNote.InterchangeNoteCodeEnum.InvalidInterchangeContent)
                    {
                        var relevantErrors = (errors ?? Enumerable.Empty<IPositionalEDIError>())
                            .Where(e => e != null && e.Segment != null && (e.Segment.ID == "ISA" || e.Segment.ID == "IEA"))
                            .ToList();
                        var isaIeaErrorCount = relevantErrors.Count;
                        bool isAccepted;
                        // With a positive maximum, the count must stay below it: a maximum of 2
                        // accepts 1 error and rejects 2. With zero or a negative maximum, any ISA
                        // or IEA error rejects.
                        if (MaximumAllowedErrorsCount > 0)
                        {
                            isAccepted = isaIeaErrorCount < MaximumAllowedErrorsCount;
                        }
                        else
                        {
                            isAccepted = isaIeaErrorCount == 0;
                        }
                        // An accepted interchange is reported as AcceptedWithoutErrors with the
                        // NoError note, even when some errors were tolerated.
                        if (isAccepted)
                        {
                            return new Components.TA1(interchange.ES.ToString(),
                                                interchange.ISA.InterchangeControlNumber,
                                                interchange.ISA.InterchangeDate,
                                                interchange.ISA.InterchangeTime,
                                                InterchangeNote.InterchangeNoteCodeEnum.NoError,
                                                Components.TA1.InterchangeAcknowledgmentCodeEnum.AcceptedWithoutErrors);
                        }
                        // The note is the first non-null InterchangeNoteCode among the counted
                        // EdiError entries, in list order. If none has one,
                        // defaultRejectionNoteCode is used.
                        var noteCode = relevantErrors.OfType<EdiError>()
                            .Select(e => e.InterchangeNoteCode)
                            .FirstOrDefault(c => c.HasValue) ?? defaultRejectionNoteCode;
                        return new Components.TA1(interchange.ES.ToString(),
                                            interchange.ISA.InterchangeControlNumber,
                                            interchange.ISA.InterchangeDate,
                                            interchange.ISA.InterchangeTime,
                                            noteCode,
                                            Components.TA1.InterchangeAcknowledgmentCodeEnum.Rejected);
                    }
                    /// <summary>
                    /// Rejects in every case, with the caller's note code and the control number,
                    /// date and time from the defaults object. The element separator is fixed at *.
                    /// </summary>
                    public Components.TA1 GenerateTA1Segment(IxreNix.DaldeLio.NonParsableISAWithDefaults nonParsableISAWithDefaults, InterchangeNote.InterchangeNoteCodeEnum defaultRejectionNoteCode = InterchangeNote.InterchangeNoteCodeEnum.InvalidInterchangeContent)
                    {
                        return new Components.TA1(ElementSeparator: "*",
                                        interchangeControlNumber: nonParsableISAWithDefaults.InterchangeControlNumber,
                                            interchangeDate: nonParsableISAWithDefaults.InterchangeDate,
                                            interchangeTime: nonParsableISAWithDefaults.InterchangeTime,
                                            interchangeNoteCode: defaultRejectionNoteCode,
                                            interchangeAcknowledgmentCode: Components.TA1.InterchangeAcknowledgmentCodeEnum.Rejected);
                    }
                    /// <summary>
                    /// IEA01 is 1. IEA02 repeats the reply ISA's clock-based control number, not
                    /// the incoming one.
                    /// </summary>
                    public CommonSegments.IEA_Segment GenerateIEASegment(Interchange interchange, CommonSegments.ISA_Segment ISA)
                    {
                        return new CommonSegments.IEA_Segment(new string[]{
                                                                                        "IEA",
                                                                                        "1",
                                                                                        ISA.InterchangeControlNumber},
                                                                0, 0, null, null, null, null);
                    }
                    /// <summary>
                    /// Gives the same IEA content as the parsed-interchange overload.
                    /// </summary>
                    public CommonSegments.IEA_Segment GenerateIEASegment(IxreNix.DaldeLio.NonParsableISAWithDefaults nonParsableISAWithDefaults, CommonSegments.ISA_Segment ISA)
                    {
                        return new CommonSegments.IEA_Segment(new string[]{
                                                                                        "IEA",
                                                                                        "1",
                                                                                        ISA.InterchangeControlNumber},
                                                                0, 0, null, null, null, null);
                    }
                    // helper that removes error objects whose code(s) are in IgnoredErrorCodes
                    private List<IPositionalEDIError> FilterErrorsByIgnoredCodes(IEnumerable<IPositionalEDIError> errors)
                    {
                        if (errors == null)
                            return new List<IPositionalEDIError>();
                        // With an empty set, the list is copied with null entries kept; the loop
                        // below drops them.
                        if (IgnoredErrorCodes == null || IgnoredErrorCodes.Count == 0)
                            return errors.ToList();

                        var result = new List<IPositionalEDIError>();
                        foreach (var e in errors)
                        {
                            if (e == null)
                                continue;

                            // Non-EdiError entries have no code to test and are kept.
                            var ediErr = e as EdiError;
                            if (ediErr == null)
                            {
                                result.Add(e);
                                continue;
                            }

                            var code = ediErr.ComputeErrorCode();
                            // The match ignores case through the set's OrdinalIgnoreCase comparer.
                            // Null or empty codes are kept.
                            if (!string.IsNullOrEmpty(code) && IgnoredErrorCodes.Contains(code))
                                continue;

                            result.Add(e);
                        }
                        return result;
                    }
                    /// <summary>
                    /// Lists ISA, TA1 and IEA in output order. ToString builds its own list
                    /// instead, passing separators to ISA and IEA.
                    /// </summary>
                    public override List<IStringifyableEDIComponent> GetSegments()
                        => new List<IStringifyableEDIComponent>() { ISA, TA1, IEA };
                    public override string ToString()
                    {
                        var segments = new List<string>();
                        // With no Interchange, Interchange?.ES is null, which differs from '\0',
                        // so ?? picks '*'. A parsed interchange whose ES is '\0' also falls back
                        // to '*'. The terminator follows the same rule with '~'.
                        char ElementSeparator = Interchange?.ES != '\0' ? Interchange?.ES ?? '*' : '*';
                        char SegmentTerminator = Interchange?.SS != '\0' ? Interchange?.SS ?? '~' : '~';
                        segments.Add(ISA.ToString(ElementSeparator.ToString()));
                        // The TA1 uses the separator it was built with, which for the unparsable
                        // path is *.
                        segments.Add(TA1.ToString());
                        segments.Add(IEA.ToString(ElementSeparator.ToString()));
                        // Each segment ends with the terminator, followed by CR LF unless NoCLRF
                        // is set, and the same ending is appended after the last segment.
                        var result = string.Join(NoCLRF ? $"{SegmentTerminator}" : $"{SegmentTerminator}\r\n",
                            segments.Where(s => !String.IsNullOrEmpty(s)));
                        result += NoCLRF ? $"{SegmentTerminator}" : $"{SegmentTerminator}\r\n";
                        // A newline terminator would produce \n\r\n, which Replace collapses to
                        // \r\n. TrimEnd then strips trailing CR and LF characters.
                        result = result.Replace("\n\r\n", "\r\n")
                                .TrimEnd(new char[] { '\r', '\n' });
                        return result;
                    }
                    #endregion
                }
            }
        }
    }
}
