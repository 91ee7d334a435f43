/*
 * Builds a complete 999 reply for one parsed functional group: ISA, GS, ST, AK1, one AK2-to-IK5
 * loop per transaction set with IK3 and IK4 loops per error, AK9, SE, GE and IEA. The constructor
 * does all the work in a fixed order. It filters the errors by the ignored codes once, derives the
 * envelope from the incoming ISA and GS with sender and receiver swapped and the local clock
 * stamped in, and builds each part from the filtered list. Acceptance depends on the remaining
 * errors, the trailer count and control number checks, and MaximumAllowedErrorsCount. ToString
 * joins everything with the interchange separators and recomputes SE01.
 */
using DaldeLio.CommonSegments;
using IxreNix.Licensing;
using System;
using System.Collections.Generic;
using System.Linq;
using static DaldeLio.EDIComponents.CommonCompositeDataElements;
using static DaldeLio.EDIGenerator.Ack999Line.Components;
using static DaldeLio.EDIGenerator.Ack999Line.Components.AK9;
using static DaldeLio.EDIGenerator.Ack999Line.Components.IK3;
using static DaldeLio.EDIGenerator.Ack999Line.Components.IK4;
using static DaldeLio.Interchange;
using static DaldeLio.InterchangeNote;

namespace DaldeLio
{
    public static partial class EDIGenerator
    {
        public static partial class Ack999Line
        {
            public static partial class Assembly
            {
                /// <summary>
                /// Holds the built reply parts as settable properties. They are produced once by
                /// the constructor and read by GetSegments and ToString, so replacing one
                /// afterwards changes the output without rebuilding the parts that were derived
                /// alongside it.
                /// </summary>
                public class Ack999Generator : LoopGeneratorBase
                {
                    #region Properties
                    public ISA_Segment ISA { get; set; }
                    public GS_Segment GS { get; set; }
                    public ST_Segment ST { get; set; }
                    public AK1 AK1 { get; set; }
                    /// <summary>
                    /// Holds one Loop2000 per transaction set of the source group, in the group's
                    /// order.
                    /// </summary>
                    public List<Loop2000> TransactionSetsResponseHeader { get; set; }
                    public AK9 AK9 { get; set; }
                    public SE_Segment SE { get; set; }
                    public GE_Segment GE { get; set; }
                    public IEA_Segment IEA { get; set; }
                    /// <summary>
                    /// When true, segments are separated by the terminator alone. When false, CR LF
                    /// follows each terminator.
                    /// </summary>
                    public bool NoCLRF { get; }
                    /// <summary>
                    /// The source functional group. GenerateLoop2000, GenerateAK2, GenerateIK3,
                    /// GenerateLoop2110s, GenerateIK5 and ToString read the interchange delimiters
                    /// through it.
                    /// </summary>
                    private FunctionalGroup Fg { get; }

                    /// <summary>
                    /// Error codes whose errors are left out of the 999 response.
                    /// </summary>
                    public ISet<string> IgnoredErrorCodes { get; private set; }

                    /// <summary>
                    /// Number of remaining errors up to which a transaction set or functional group is still accepted;
                    /// zero accepts only when no errors remain.
                    /// </summary>
                    public int MaximumAllowedErrorsCount { get; private set; }

                    // helper that removes errors whose code is in IgnoredErrorCodes
                    private List<IPositionalEDIError> FilterErrorsByIgnoredCodes(IEnumerable<IPositionalEDIError> errors)
                    {
                        // A null list becomes an empty list, so the constructor accepts null
                        // errors.
                        if (errors == null)
                            return new List<IPositionalEDIError>();
                        // With no ignored codes the input is copied unchanged, null entries
                        // included; only the loop below drops null entries.
                        if (IgnoredErrorCodes == null || IgnoredErrorCodes.Count == 0)
                            return errors.ToList();

                        var result = new List<IPositionalEDIError>();
                        foreach (var e in errors)
                        {
                            if (e == null)
                                continue;
                            // Only EdiError entries carry a code to test. Any other error type is
                            // kept.
                            var edi = e as EdiError;
                            if (edi == null)
                            {
                                result.Add(e);
                                continue;
                            }
                            // The set was built with StringComparer.OrdinalIgnoreCase, so the
                            // match ignores case: ignoring "i6" also drops an error whose computed
                            // code is "I6".
                            var code = edi.ComputeErrorCode();

                            // Errors whose computed code is null or empty are kept whatever the
                            // set holds.
                            if (!string.IsNullOrEmpty(code) && IgnoredErrorCodes.Contains(code))
                                continue; // skip
                            result.Add(e);
                        }
                        return result;
                    }
                    #endregion

                    #region Methods
                    /// <summary>
                    /// Errors may be null. ignoredErrorCodes is copied into a case-insensitive set.
                    /// A maximumAllowedErrorsCount of zero or less tolerates no remaining error in
                    /// the acceptance checks.
                    /// </summary>
                    public Ack999Generator(
                        FunctionalGroup functionalGroup,
                        List<IPositionalEDIError> Errors,
                        bool noCLRF,
                        out string ResponseControlNumber,
                        InterchangeNoteCodeEnum defaultRejectionNoteCode = InterchangeNoteCodeEnum.InvalidInterchangeContent,
                        IEnumerable<string> ignoredErrorCodes = null,
                        int maximumAllowedErrorsCount = 0)
                        : base(functionalGroup.Interchange.ES.ToString())
                    {
                        // The license feature check runs before any part of the reply is built.
                        LicenseManager.EnsureFeature(LicenseFeature.Ack999);
                        // Fg must be assigned before the builders below, because GenerateLoop2000
                        // and the IK builders read delimiters through it.
                        Fg = functionalGroup ?? throw new ArgumentNullException(nameof(functionalGroup));
                        NoCLRF = noCLRF;
                        // new HashSet copies the caller's sequence, so later changes to that
                        // sequence do not affect this generator. A null sequence gives an empty
                        // set, which the filter treats as keeping everything.
                        IgnoredErrorCodes = ignoredErrorCodes != null
                            ? new HashSet<string>(ignoredErrorCodes, StringComparer.OrdinalIgnoreCase)
                            : new HashSet<string>(StringComparer.OrdinalIgnoreCase);
                        MaximumAllowedErrorsCount = maximumAllowedErrorsCount;
                        string ISA_ID;
                        string GS_ID;
                        // ISA is built before IEA, which reads the reply ISA's control number at
                        // the end of the constructor.
                        ISA = GenerateISASegment(functionalGroup, out ISA_ID);
                        // GS_ID is the reply group control number built from the clock. GE below
                        // repeats it, so GS must come first.
                        GS = GenerateGSSegment(functionalGroup, out GS_ID);
                        // ST carries only its ID and 999. No control number element is given here.
                        ST = new ST_Segment(functionalGroup.Interchange.Delimiters.ElementSeparator.ToString(),
                                                new string[]{
                                                    "ST",
                                                    "999"});
                        // apply ignored-code filter before inspecting the error list
                        var effectiveErrors = FilterErrorsByIgnoredCodes(Errors);
                        // AK1, the loops and AK9 all use this one filtered list, so an ignored
                        // error disappears from every part alike.
                        AK1 = GenerateAK1Segment(functionalGroup, GS_ID, effectiveErrors, defaultRejectionNoteCode);
                        // Builds one Loop2000 per source transaction set, in group order.
                        TransactionSetsResponseHeader = functionalGroup.TransactionSets.Select(ts => GenerateLoop2000(ts, effectiveErrors, defaultRejectionNoteCode)).ToList();
                        // GenerateAK9Segment calls GenerateIK5 again for each set to count the
                        // accepted ones. It uses the same filtered list, so the AK9 accepted count
                        // agrees with the IK5 trailers in the loops.
                        AK9 = GenerateAK9Segment(functionalGroup, effectiveErrors);
                        // SE01 starts as 1, and ToString replaces it with the real segment count.
                        // SE02 is fixed at 0001.
                        SE = new SE_Segment(functionalGroup.Interchange.Delimiters.ElementSeparator.ToString(),
                                                new string[]{
                                                    "SE",
                                                    "1",
                                                    "0001"});
                        // GE01 is 1, the one 999 set of the reply group; GE02 repeats the reply's
                        // GS06.
                        GE = new GE_Segment(functionalGroup.Interchange.Delimiters.ElementSeparator.ToString(),
                                                new string[]{
                                                    "GE",
                                                    "1",
                                                    GS_ID});
                        // IEA is built from the finished reply ISA, so it must follow ISA.
                        IEA = GenerateIEASegment(functionalGroup, ISA);
                        // The out value is read from the reply ISA's ISA06 element.
                        // GenerateISASegment filled that element from the incoming receiver ID.
                        ResponseControlNumber = ((InterchangeSenderID_ISA)ISA.Elements[ISA_Segment.ISA06]).value;
                    }
                    /// <summary>
                    /// Builds the reply ISA from a new array holding the incoming ISA's elements.
                    /// It swaps the sender and receiver qualifiers and IDs, stamps the local date
                    /// (yyMMdd) and time (HHmm), and sets a clock-based control number. The out
                    /// value is the new sender ID.
                    /// </summary>
                    public ISA_Segment GenerateISASegment(FunctionalGroup functionalGroup, out string ResponseControlNumber)
                    {
                        var ISA = functionalGroup.Interchange.ISA;
                        // This assigns the interchange delimiters to the parsed incoming ISA
                        // object itself, not to the reply.
                        ISA.Sep = functionalGroup.Interchange.Delimiters;
                        ISA_Segment response;
                        // The control number joins the day of year with HHmmss and left-pads the
                        // result to nine characters with zeros. Day 45 at 13:07:09 gives 45130709,
                        // padded to 045130709. Day 300 gives 300130709, which needs no padding.
                        response = new ISA_Segment(ISA.Elements.ToArray(),
                                                    9,
                                                    3,
                                                    null,
                                                    null,
                                                    null,
                                                    null)
                        {
                            InterchangeIDQualifierSender = ISA.InterchangeIDQualifierReceiver,
                            InterchangeSenderID = ISA.InterchangeReceiverID,
                            InterchangeIDQualifierReceiver = ISA.InterchangeIDQualifierSender,
                            InterchangeReceiverID = ISA.InterchangeSenderID,
                            InterchangeDate = DateTime.Now.ToString("yyMMdd"),
                            InterchangeTime = DateTime.Now.ToString("HHmm"),
                            InterchangeControlNumber = (DateTime.Now.DayOfYear.ToString() + DateTime.Now.ToString("HHmmss")).PadLeft(9, '0'),
                            AcknowledgmentRequested = "0"
                        };
                        ResponseControlNumber = response.InterchangeSenderID;
                        return response;
                    }

                    /// <summary>
                    /// Builds the reply GS from the incoming GS elements and fields, with the date
                    /// as yyyyMMdd and the time as HHmmss. The out value becomes GS06 and is
                    /// repeated in GE02.
                    /// </summary>
                    public GS_Segment GenerateGSSegment(FunctionalGroup functionalGroup, out string ResponseControlNumber, string InterchangeControlNumber = "0001")
                    {
                        // The reply group control number is 999 followed by HHmmss, so a reply
                        // built at 13:07:09 gets 999130709.
                        ResponseControlNumber = ("999" + DateTime.Now.ToString("HHmmss"));
                        var GS = functionalGroup.GS;
                        return new GS_Segment(GS.Elements.ToArray(),
                                                        1,
                                                        7,
                                                        1,
                                                        GS.SenderCode,//submitter id code qualifier
                                                        GS.ApplicationReceiverCode,// submitter id
                                                        GS.Elements[4],
                                                        GS.ApplicationSenderCode,//receiver id
                                                        DateTime.Now.ToString("yyyyMMdd"),
                                                        DateTime.Now.ToString("HHmmss"),
                                                        ResponseControlNumber,
                                                        GS.ResponsibleAgencyCode,
                                                        GS.VersionReleaseIndustryIdentifierCode);
                    }

                    /// <summary>
                    /// AK1 echoes element 1 (GS01) and element 6 (GS06) of the acknowledged group,
                    /// plus its version code. The separator comes from the interchange.
                    /// </summary>
                    public AK1 GenerateAK1Segment(FunctionalGroup functionalGroup, string GS_ID, List<IPositionalEDIError> errors, InterchangeNoteCodeEnum defaultRejectionNoteCode = InterchangeNoteCodeEnum.InvalidInterchangeContent)
                    {
                        return new AK1(functionalGroup.Interchange.ES.ToString(),
                                        functionalGroup.GS.Elements[1],
                                        functionalGroup.GS.Elements[6],
                                        functionalGroup.GS.VersionReleaseIndustryIdentifierCode);
                    }
                    /// <summary>
                    /// Builds one AK2, Loop2100 and IK5 loop for a set. Only errors of this set
                    /// whose type is not exactly SegmentError get a Loop2100. GenerateIK5 receives
                    /// the whole list, so SegmentError entries still count toward the IK5 verdict.
                    /// </summary>
                    public Loop2000 GenerateLoop2000(TransactionSet transactionSet, List<IPositionalEDIError> errors, InterchangeNoteCodeEnum defaultRejectionNoteCode = InterchangeNoteCodeEnum.InvalidInterchangeContent)
                    {
                        // Filtering an already filtered list removes nothing further, and the
                        // filter also turns a null list into an empty one.
                        var errorsNullSafe = FilterErrorsByIgnoredCodes(errors);
                        // The loop joins its segments with the interchange segment terminator, and
                        // each error becomes one Loop2100 in list order.
                        return new Loop2000(Fg.Interchange.Delimiters.SegmentTerminator.ToString(),
                                        errorsNullSafe.Where(e => e.GetType() != typeof(SegmentError) && e.Segment?.TransactionSet == transactionSet).Select(e => GenerateLoop2100(e, transactionSet.Interchange.Delimiters.ElementSeparator.ToString())).ToList(),
                                        GenerateIK5(transactionSet, errors, defaultRejectionNoteCode),
                                        GenerateAK2(transactionSet));
                    }

                    /// <summary>
                    /// AK2 takes the set's ST identifier code and its ST02 control number, which is
                    /// element 2 of ST. No convention reference is passed, so that element is
                    /// trimmed away.
                    /// </summary>
                    public AK2 GenerateAK2(TransactionSet transactionSet)
                    {
                        return new AK2(Fg.Interchange.Delimiters.ElementSeparator.ToString(), transactionSet.ST.TransactionSetIdentifierCode.ToString(), ((InterchangeControlNumber_ST)transactionSet.ST.Elements[2]).value);
                    }

                    /// <summary>
                    /// Each error gives exactly one Loop2100: one IK3 naming the segment, followed
                    /// by the Loop2110s for the element at fault.
                    /// </summary>
                    public Loop2100 GenerateLoop2100(IPositionalEDIError error, string ElementSeparator)
                    {
                        return new Loop2100(error.Segment.Interchange.Delimiters.SegmentTerminator.ToString(),
                                                GenerateIK3(error),
                                                GenerateLoop2110s(error, ElementSeparator)
                                            );
                    }
                    /// <summary>
                    /// IK3 reports the error segment's ID, its position and its loop ID from
                    /// GetLoopId. The error code is then overwritten through the switch below.
                    /// </summary>
                    public IK3 GenerateIK3(IPositionalEDIError error)
                    {
                        var segment = (Segment)error.Segment;
                        var response = new IK3(Fg.Interchange.Delimiters.ElementSeparator.ToString(), segment.ID, segment.Position.ToString(), ImplementationSegmentSyntaxErrorCodeEnum.SegmentNotInProperSequence, segment.GetLoopId());
                        string code = string.Empty;
                        // The switch has only a default arm, so every error gets the text "6"
                        // here.
                        switch (error)
                        {
                            default:
                                code = "6";
                                break;
                        }
                        // Enum.Parse on "6" picks the member whose underlying value is 6, the
                        // seventh member, SegmentNotInProperSequence. IK3 writes that member as 7,
                        // so the written code is 7, not 6.
                        response.ImplementationSegmentSyntaxErrorCode = (ImplementationSegmentSyntaxErrorCodeEnum)Enum.Parse(typeof(ImplementationSegmentSyntaxErrorCodeEnum), code);
                        return response;
                    }

                    /// <summary>
                    /// Maps the error type to one IK4 error code and returns a single Loop2110. The
                    /// tests run in order and the first match wins: required missing, the
                    /// validation family, relational conditions, too short, too long, and
                    /// InvalidCodeValue for anything else. Several tests compare exact types with
                    /// GetType, so a subclass of those types falls through to later branches.
                    /// </summary>
                    public List<Loop2110> GenerateLoop2110s(IPositionalEDIError error, string ElementSeparator)
                    {
                        // Component and repetition are "0", so IK4 writes the position as
                        // element:0:0, for example 3:0:0 for element index 3.
                        if (error.GetType() == typeof(EDIParser.Validation.RequiredElementMissingError))
                        {
                            return new List<Loop2110>() { new Loop2110(Fg.Interchange.Delimiters.SegmentTerminator.ToString(), new IK4(ElementSeparator, Fg.Interchange.Delimiters.ComponentElementSeparator.ToString(), ((Element)error.Element).Index.ToString(), "0", "0", "0", error is EDIParser.Validation.ConditionalRequiredError ? ImplementationDataElementSyntaxErrorCodeEnum.ConditionalRequiredDataElementMissing : ImplementationDataElementSyntaxErrorCodeEnum.RequiredDataElementMissing)) };
                        }
                        else if (error.GetType() == typeof(EDIParser.Validation.TooManyElementsError)
                                    || error.GetType() == typeof(EDIParser.Validation.TooManyRepetitionsError)
                                    || error.GetType() == typeof(EDIParser.Validation.ValueNotAmongAllowedElementsError)
                                    || error.GetType() == typeof(EDIParser.Validation.InvalidPostTradingCountryError)
                                    || error is EDIParser.Validation.ElementFailsPatternTestError)
                        {
                            // Inside this branch the is tests pick the code. An error matching
                            // none of the four, such as a plain ValueNotAmongAllowedElementsError,
                            // gets InvalidCodeValue.
                            ImplementationDataElementSyntaxErrorCodeEnum implementationDataElementSyntaxErrorCode;
                            if (error is EDIParser.Validation.TooManyElementsError)
                                implementationDataElementSyntaxErrorCode = ImplementationDataElementSyntaxErrorCodeEnum.TooManyDataElements;
                            else if (error is EDIParser.Validation.TooManyRepetitionsError)
                                implementationDataElementSyntaxErrorCode = ImplementationDataElementSyntaxErrorCodeEnum.TooManyRepetitions;
                            else if (error is EDIParser.Validation.InvalidPostTradingCountryError)
                                implementationDataElementSyntaxErrorCode = ImplementationDataElementSyntaxErrorCodeEnum.ImplementationPatternMatchFailure;
                            else if (error is EDIParser.Validation.ElementFailsPatternTestError)
                                implementationDataElementSyntaxErrorCode = ImplementationDataElementSyntaxErrorCodeEnum.InvalidCharacterInDataElement;
                            else
                                implementationDataElementSyntaxErrorCode = ImplementationDataElementSyntaxErrorCodeEnum.InvalidCodeValue;
                            // The error is cast to ElementFailsValidationError for Element and
                            // RepIndex, so every type admitted above must derive from it. A null
                            // Element gives position 0. The repetition is RepIndex plus one, so
                            // RepIndex 0 on element 3 gives position 3:0:1.
                            return new List<Loop2110>() { new Loop2110(Fg.Interchange.Delimiters.SegmentTerminator.ToString(),
                                    new IK4(ElementSeparator,
                                            Fg.Interchange.Delimiters.ComponentElementSeparator.ToString(),
                                            ((EDIParser.Validation.ElementFailsValidationError)error).Element == null ? "0" : ((Element)((EDIParser.Validation.ElementFailsValidationError)error).Element).Index.ToString(),
                                            "0",
                                            (((EDIParser.Validation.ElementFailsValidationError)error).RepIndex + 1).ToString(),
                                            "0",
                                            implementationDataElementSyntaxErrorCode
                                            ))};
                        }
                        else if (error.GetType() == typeof(EDIParser.Validation.RelationalConditionViolation))
                        {
                            // An exclusion violation gets ExclusionConditionViolated. Any other
                            // condition type takes the code on the following line.
                            if (((EDIParser.Validation.RelationalConditionViolation)error).Type == EDIParser.Validation.RelationalConditionViolation.ConditionType.Exclusion)
                                return new List<Loop2110>() { new Loop2110(Fg.Interchange.Delimiters.SegmentTerminator.ToString(), new IK4(ElementSeparator, Fg.Interchange.Delimiters.ComponentElementSeparator.ToString(), ((Element)error.Element).Index.ToString(), "0", "0", "0", ImplementationDataElementSyntaxErrorCodeEnum.ExclusionConditionViolated)) };
                            return new List<Loop2110>() { new Loop2110(Fg.Interchange.Delimiters.SegmentTerminator.ToString(), new IK4(ElementSeparator, Fg.Interchange.Delimiters.ComponentElementSeparator.ToString(), ((Element)error.Element).Index.ToString(), "0", "0", "0", ImplementationDataElementSyntaxErrorCodeEnum.DependentElementValuesInvalidCombination)) };
                        }
                        else if (error is EDIParser.Validation.ElementBelowMinimumLengthError || error is InvalidNumericSeparatorLengthError)
                        {
                            // A numeric separator length error is reported as too short, together
                            // with below-minimum errors, at position element:0:0.
                            return new List<Loop2110>() { new Loop2110(Fg.Interchange.Delimiters.SegmentTerminator.ToString(),
                                        new IK4(ElementSeparator,
                                                Fg.Interchange.Delimiters.ComponentElementSeparator.ToString(),
                                                ((Element)error.Element).Index.ToString(),
                                                "0",
                                                "0",
                                                "0",
                                                ImplementationDataElementSyntaxErrorCodeEnum.DataElementTooShort
                                                ))
                            };
                        }
                        else if (error is EDIParser.Validation.ElementAboveMaximumLengthError)
                        {
                            return new List<Loop2110>() {
                                new Loop2110(Fg.Interchange.Delimiters.SegmentTerminator.ToString(),
                                    new IK4(ElementSeparator,
                                            Fg.Interchange.Delimiters.ComponentElementSeparator.ToString(),
                                            ((Element)error.Element).Index.ToString(),
                                            "0",
                                            "0",
                                            "0",
                                            ImplementationDataElementSyntaxErrorCodeEnum.DataElementTooLong))
                            };
                        }
                        // Any other error type falls back to InvalidCodeValue at position
                        // element:0:0, reading the index from error.Element.
                        return new List<Loop2110>() { new Loop2110(Fg.Interchange.Delimiters.SegmentTerminator.ToString(), new IK4(ElementSeparator, Fg.Interchange.Delimiters.ComponentElementSeparator.ToString(), ((Element)error.Element).Index.ToString(), "0", "0", "0", ImplementationDataElementSyntaxErrorCodeEnum.InvalidCodeValue)) };
                    }
                    /// <summary>
                    /// Decides one set's IK5. The set starts Rejected when any error belongs to it,
                    /// and the rejection can be lifted when the remaining count is within
                    /// MaximumAllowedErrorsCount. A segment count, ST/SE control number or MAC
                    /// control number disagreement forces Rejected.
                    /// </summary>
                    public IK5 GenerateIK5(TransactionSet transactionSet, List<IPositionalEDIError> errors, InterchangeNoteCodeEnum defaultRejectionNoteCode = InterchangeNoteCodeEnum.InvalidInterchangeContent)
                    {
                        // A missing trailer MAC value is compared as 0.
                        int MAC = transactionSet.ST.TrailerMAC ?? 0;
                        // The expected count excludes ST and any SE in the set's segment list,
                        // then adds 2 for them. A set with two segments between ST and SE gives 2
                        // + 2 = 4, which must equal SE01.
                        int count = transactionSet.Segments.Count(s => (s != transactionSet.ST) && (s.ID != "SE")) + 2; int SECount = ((InterchangeNumberOfSegments)(((SE_Segment)transactionSet.SE).NumberOfIncludedSegments)).value;
                        // SE02 may be null. A null value never equals the parsed ST02, so it
                        // counts as a control number mismatch below.
                        UInt32? seControlNumber = ((InterchangeControlNumber_SE)(((SE_Segment)transactionSet.SE).TransactionSetControlNumber))?.value;
                        // ST02 is read as text from element 2 of ST and parsed below.
                        string stControlNumberText = ((InterchangeControlNumber_ST)transactionSet.ST.Elements[2]).value;
                        // macControlNumberText is null for a transaction set without MAC data.
                        string macControlNumberText = ((InterchangeControlNumber_ST)transactionSet.MAC?.DecryptedMACFieldSegment?.Elements[0])?.value;

                        IK5.TransactionSetAcknowledgmentCodeEnum code;
                        // Any error whose segment lies in this set, SegmentError included, makes
                        // the starting verdict Rejected.
                        if (errors.Any(e => e.Segment.TransactionSet == transactionSet))
                        {
                            code = IK5.TransactionSetAcknowledgmentCodeEnum.Rejected;
                        }
                        else
                            code = IK5.TransactionSetAcknowledgmentCodeEnum.Accepted;

                        // Each failed check appends its own marker, and Contains reads the markers
                        // back below. The markers 4, 3 and 16 share no characters, so all three
                        // together ("4316") cannot be confused.
                        string mismatches="";
                        if(count != SECount)
                        {
                            mismatches = "4";
                        }

                        // An ST02 that does not parse as an unsigned integer counts as a mismatch,
                        // as does one whose number differs from SE02. Because ST02 is parsed, 0001
                        // and 1 compare equal.
                        if(!UInt32.TryParse(stControlNumberText, out var stControlNumber) || stControlNumber != seControlNumber)
                        {
                            mismatches += "3";
                        }

                        // The MAC check runs only when the set has decrypted MAC field data. Its
                        // first element must parse as an int equal to the trailer MAC, which is 0
                        // when absent.
                        if (macControlNumberText != null && (!int.TryParse(macControlNumberText, out var macControlNumber) || macControlNumber != MAC))
                        {
                            mismatches += "16";
                        }

                        // accept when the remaining errors are ignored or within the allowed count
                        if (code == IK5.TransactionSetAcknowledgmentCodeEnum.Rejected && errors != null)
                        {
                            // Rejection is overridden only when the remaining errors for this set,
                            // segment errors included, are within MaximumAllowedErrorsCount. With 0,
                            // only an empty remainder is accepted.
                            var remaining = FilterErrorsByIgnoredCodes(errors)
                                             .Where(e => e.Segment?.TransactionSet == transactionSet)
                                             .ToList();
                            // The constructor always assigns a set to IgnoredErrorCodes, so this
                            // test holds and the count check runs. Worked example: with
                            // MaximumAllowedErrorsCount 3 and two remaining errors, 2 ≤ 3 turns
                            // Rejected into Accepted.
                            if (IgnoredErrorCodes != null || MaximumAllowedErrorsCount > 0)
                            {
                                // A negative maximum is treated like 0.
                                bool withinAllowed = remaining.Count <= (MaximumAllowedErrorsCount > 0 ? MaximumAllowedErrorsCount : 0);
                                if (withinAllowed)
                                    code = IK5.TransactionSetAcknowledgmentCodeEnum.Accepted;
                            }
                        }

                        // A set with a count, control number or MAC mismatch is rejected. A set
                        // accepted by its errors carries the code none, which serializes to an
                        // empty element; the mismatch codes go in elements 2–4.
                        var response = new IK5(Fg.Interchange.Delimiters.ElementSeparator.ToString(),
                                               mismatches != "" ? IK5.TransactionSetAcknowledgmentCodeEnum.Rejected : code,
                                               code == IK5.TransactionSetAcknowledgmentCodeEnum.Accepted ? IK5.ImplementationTransactionSetSyntaxErrorCodeEnum.none : IK5.ImplementationTransactionSetSyntaxErrorCodeEnum.SegmentsInError);
                        // Mismatch codes fill elements by kind. A set with errors and only a
                        // control number mismatch writes IK5*R*5**3. A set with no errors and the
                        // same mismatch writes IK5*R***3.
                        if (mismatches.Contains("4"))
                            response.ImplementationTransactionSetSyntaxErrorCode2 = IK5.ImplementationTransactionSetSyntaxErrorCodeEnum.SegmentCountMismatch;
                        if (mismatches.Contains("3"))
                            response.ImplementationTransactionSetSyntaxErrorCode3 = IK5.ImplementationTransactionSetSyntaxErrorCodeEnum.TransactionSetControlNumberMismatch;
                        if (mismatches.Contains("16"))
                            response.ImplementationTransactionSetSyntaxErrorCode4 = IK5.ImplementationTransactionSetSyntaxErrorCodeEnum.MessageAuthenticationCodeFailed;
                        return response;
                    }

                    /// <summary>
                    /// Counts the transaction sets of this group, and compares its GE01 with that
                    /// count.
                    /// </summary>
                    public AK9 GenerateAK9Segment(FunctionalGroup functionalGroup, List<IPositionalEDIError> errors)
                    {
                        // All AK9 elements use the interchange element separator.
                        string elementSeparator = functionalGroup.Interchange.Delimiters.ElementSeparator.ToString();
                        // Selects the groups in the interchange that share this group's GS01 code
                        // (element 1).
                        var sameCodeGroups = functionalGroup.Interchange.FunctionalGroups.Where(f => f.GS.Elements[1] == functionalGroup.GS.Elements[1]);
                        // TSCount is this group's transaction set count. GECounts holds the
                        // nullable GE01 values of the same-code groups. GECount below counts how
                        // many of them declare exactly TSCount.
                        int TSCount = functionalGroup.TransactionSets.Count; int?[] GECounts = sameCodeGroups.Select(f => ((InterchangeNumberOfTransactionSets)((GE_Segment)f.GE).NumberOfTransactionSetsIncluded).value).ToArray();
                        int count = TSCount;
                        int GECount = GECounts.Where(i => count == i).Count();
                        FunctionalGroupSyntaxErrorCodeEnum FunctionalGroupSyntaxError;
                        // The code starts as Rejected, and each branch below may replace it.
                        FunctionalGroupAcknowledgmentCodeEnum code = FunctionalGroupAcknowledgmentCodeEnum.Rejected;
                        // MAC errors are the errors on the group's MAC segment whose type is not
                        // exactly SegmentError. The mismatch subset holds those that are
                        // MACFieldValueMismatchError.
                        var macErrors = errors.Where(e => e.Segment == functionalGroup.MAC && e.GetType() != typeof(SegmentError));
                        var macMismatchErrors = macErrors.Where(e => e is MACFieldValueMismatchError);
                        IEnumerable<IPositionalEDIError> segmentErrors = Enumerable.Empty<IPositionalEDIError>();
                        bool neverRejected = false;
                        // With no error in any of this group's sets, the group is Accepted with
                        // reason None. The GE checks below can still reject it.
                        if (!errors.Any(e => functionalGroup.TransactionSets.Contains(e.Segment.TransactionSet)))
                        {
                            code = FunctionalGroupAcknowledgmentCodeEnum.Accepted;
                            FunctionalGroupSyntaxError = FunctionalGroupSyntaxErrorCodeEnum.None;
                        }
                        else
                        {
                            // Otherwise the default reason is GroupControlNumberViolatesSyntax,
                            // written as 6, and it stays unless a later branch changes it.
                            FunctionalGroupSyntaxError = FunctionalGroupSyntaxErrorCodeEnum.GroupControlNumberViolatesSyntax;
                            // neverRejected is true only when there is at least one MAC field
                            // mismatch and every MAC error is such a mismatch. It later turns a
                            // rejection into acceptance in two places.
                            neverRejected = macMismatchErrors.Count() != 0 && (macErrors.Count() == macMismatchErrors.Count());
                            // segmentErrors is taken from the whole error list, not only this
                            // group's sets, and holds the entries whose type is exactly
                            // SegmentError. With none, the code stays Rejected with the default
                            // reason.
                            if ((segmentErrors = errors.Where(e => e.GetType() == typeof(SegmentError))).Count() != 0)
                            {
                                // A missing anchor segment ends the method at once: AK9 is
                                // Rejected with TSCount included, 0 received, 0 accepted and
                                // reason IncludedTransactionSetsMismatch. The GE checks and the
                                // tolerance override are skipped.
                                if (segmentErrors.Any(e => e is MissingSegmentErrorAnchor || e is SegmentNotReceivedError && ((SegmentNotReceivedError)e).IsAnchorError))
                                {
                                    return new AK9(elementSeparator,
                                               FunctionalGroupAcknowledgmentCodeEnum.Rejected,
                                               count,
                                               0,
                                               0,
                                               FunctionalGroupSyntaxErrorCodeEnum.IncludedTransactionSetsMismatch);
                                }
                                if (neverRejected)
                                {
                                    code = FunctionalGroupAcknowledgmentCodeEnum.Accepted;
                                    FunctionalGroupSyntaxError = FunctionalGroupSyntaxErrorCodeEnum.None;
                                }
                                else
                                {
                                    code = FunctionalGroupAcknowledgmentCodeEnum.Rejected;
                                    FunctionalGroupSyntaxError = FunctionalGroupSyntaxErrorCodeEnum.GroupControlNumberViolatesSyntax;
                                }
                            }
                        }
                        string GE01_Matches = "n";
                        bool GE02_Matches = false;
                        // Without a GE, the GE01 and GE02 checks and the tolerance override below
                        // are all skipped, and the verdict set above stands.
                        if (functionalGroup.GE != null)
                        {
                            // geCount may be null. A null value never equals the count, so a
                            // missing GE01 value leaves GE01_Matches as n.
                            var geCount = ((InterchangeNumberOfTransactionSets)((GE_Segment)functionalGroup.GE).NumberOfTransactionSetsIncluded).value;
                            var geControl = ((GSNumber_GE)((GE_Segment)functionalGroup.GE).FunctionGroupControlNumber).value;
                            var gsControl = ((GSNumber_GS)functionalGroup.GS.Elements[6]).value;
                            if (geCount == count)
                                GE01_Matches = "y";
                            // GE02 must equal GS06, which is element 6 of GS.
                            if (geControl == gsControl)
                                GE02_Matches = true;

                            if (GE01_Matches == "n")
                            {
                                code = FunctionalGroupAcknowledgmentCodeEnum.Rejected;
                                FunctionalGroupSyntaxError = FunctionalGroupSyntaxErrorCodeEnum.IncludedTransactionSetsMismatch;
                            }
                            // GE02 is checked after GE01, so when both fail, the reason written is
                            // GroupControlNumberMismatch.
                            if (!GE02_Matches)
                            {
                                code = FunctionalGroupAcknowledgmentCodeEnum.Rejected;
                                FunctionalGroupSyntaxError = FunctionalGroupSyntaxErrorCodeEnum.GroupControlNumberMismatch;
                            }
                            // Only a rejection that still carries the default syntax reason can be
                            // lifted here, and only when neverRejected holds and both GE checks
                            // passed.
                            if (!(code == FunctionalGroupAcknowledgmentCodeEnum.Accepted) && FunctionalGroupSyntaxError == FunctionalGroupSyntaxErrorCodeEnum.GroupControlNumberViolatesSyntax)
                            {
                                if (neverRejected)
                                {
                                    if (GE01_Matches == "y" && GE02_Matches)
                                    {
                                        code = FunctionalGroupAcknowledgmentCodeEnum.Accepted;
                                        FunctionalGroupSyntaxError = FunctionalGroupSyntaxErrorCodeEnum.None;
                                    }
                                }
                            }

                            // Accept the functional group when the remaining errors are ignored or within the allowed count;
                            // a GE01 or GE02 mismatch stays rejected.
                            if (code == FunctionalGroupAcknowledgmentCodeEnum.Rejected && GE01_Matches == "y" && GE02_Matches)
                            {
                                // The remainder is counted over this group's transaction sets,
                                // segment errors included.
                                var remaining = FilterErrorsByIgnoredCodes(errors)
                                                   .Where(e => functionalGroup.TransactionSets.Contains(e.Segment.TransactionSet))
                                                   .ToList();
                                // As in GenerateIK5, IgnoredErrorCodes is always set, so this test
                                // holds. A group with 4 remaining errors and a maximum of 5
                                // becomes Accepted with reason None.
                                if (IgnoredErrorCodes != null || MaximumAllowedErrorsCount > 0)
                                {
                                    bool withinAllowed = remaining.Count <= (MaximumAllowedErrorsCount > 0 ? MaximumAllowedErrorsCount : 0);
                                    if (withinAllowed)
                                    {
                                        code = FunctionalGroupAcknowledgmentCodeEnum.Accepted;
                                        FunctionalGroupSyntaxError = FunctionalGroupSyntaxErrorCodeEnum.None;
                                    }
                                }
                            }
                        }
                        // Included and received both take TSCount, the number of sets in the
                        // source group.
                        int NumberOfTransactionSetsIncluded, NumberOfReceivedTransactionSets, NumberOfAcceptedTransactionSets;
                        NumberOfTransactionSetsIncluded = TSCount;
                        NumberOfReceivedTransactionSets = TSCount;
                        // The accepted sets are those of this group whose IK5 is Accepted.
                        NumberOfAcceptedTransactionSets = functionalGroup.TransactionSets.Count(ts => GenerateIK5(ts, errors).TransactionSetAcknowledgmentCode == IK5.TransactionSetAcknowledgmentCodeEnum.Accepted);

                        // Worked example: three sets, one with two remaining errors under a
                        // maximum of 1, the other two clean and matching their trailers, with GE01
                        // and GE02 matching. The group stays Rejected, two IK5s are Accepted, and
                        // the result is AK9*R*3*3*2*6.
                        return new AK9(elementSeparator,
                                               code,
                                               NumberOfTransactionSetsIncluded,
                                               NumberOfReceivedTransactionSets,
                                               NumberOfAcceptedTransactionSets,
                                               FunctionalGroupSyntaxError);
                    }
                    /// <summary>
                    /// IEA01 is fixed at 1 group. IEA02 is element 13 of the reply ISA, its ISA13
                    /// control number, so it repeats the clock-based value that GenerateISASegment
                    /// built.
                    /// </summary>
                    public IEA_Segment GenerateIEASegment(FunctionalGroup functionalGroup, ISA_Segment ISA)
                    {
                        return new IEA_Segment(new string[]{
                                                            "IEA",
                                                            "1",
                                                            ((InterchangeSenderID_ISA) ISA.Elements[13]).value},
                                                0, 0, null, null, null, null);
                    }
                    /// <summary>
                    /// Returns only ST through SE. The ISA, GS, GE and IEA envelope is added by
                    /// ToString alone.
                    /// </summary>
                    public override List<IStringifyableEDIComponent> GetSegments()
                    {
                        var response = new List<IStringifyableEDIComponent>();
                        response.Add(ST);
                        response.Add(AK1);
                        foreach (var l in TransactionSetsResponseHeader)
                            response.AddRange(l.GetSegments());
                        response.Add(AK9);
                        response.Add(SE);
                        return response;
                    }
                    /// <summary>
                    /// Builds the full text on each call and overwrites SE.NumberOfIncludedSegments
                    /// as it goes.
                    /// </summary>
                    public override string ToString()
                    {
                        var segments = new List<string>();
                        segments.Add(ISA.ToString(Fg.Interchange.ES.ToString()));
                        segments.Add(GS.ToString(Fg.Interchange.ES.ToString()));
                        segments.Add(ST.ToString(Fg.Interchange.ES.ToString()));
                        segments.Add(AK1.ToString());
                        foreach (var l in TransactionSetsResponseHeader)
                            segments.AddRange(l.GetSegments().Select(s=>s.ToString()));
                        segments.Add(AK9.ToString());
                        // At this point the list holds ISA, GS and ST through AK9. Count − 1
                        // therefore equals ST through AK9 plus the SE about to be added. ISA, GS,
                        // ST, AK1, AK2, IK5 and AK9 make 7 entries, giving SE01 = 6. Empty texts
                        // are counted here even though the join drops them.
                        SE.NumberOfIncludedSegments = segments.Count - 1;
                        segments.Add(SE.ToString(Fg.Interchange.ES.ToString()));
                        segments.Add(GE.ToString(Fg.Interchange.ES.ToString()));
                        segments.Add(IEA.ToString(Fg.Interchange.ES.ToString()));
                        // Each segment is followed by the terminator, plus CR LF unless NoCLRF is
                        // set. The same ending is appended once more after the last segment.
                        var result = string.Join(NoCLRF? $"{Fg.Interchange.SS}": $"{Fg.Interchange.SS}\r\n",
                                segments.Select(s => s.ToString())
                                .Where(s => !String.IsNullOrEmpty(s)));
                        result += NoCLRF ? $"{Fg.Interchange.SS}": $"{Fg.Interchange.SS}\r\n";
                        // If the terminator is itself a newline, the separator becomes \n\r\n, and
                        // Replace collapses it to \r\n. TrimEnd then strips trailing CR and LF
                        // characters.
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
