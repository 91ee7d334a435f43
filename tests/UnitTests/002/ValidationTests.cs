/*
 * Runs the X12 validators over guide samples and checks which errors they report and on which
 * segment. Most tests copy a sample's segment rows, where each row is a string array with the
 * segment ID at index 0. They change a few rows, rebuild an interchange with EdiBuilder and run
 * the validator type from ValidatorOf through Validate. AssertReported then looks for an error
 * with a given code on the exact Segment object. SetSegments maps row indexes of the changed set
 * to the built transaction set's segments, so the tests depend on rows and built segments sharing
 * positions. Several tests run both ValidateInterchange and ValidateInterchangeLegacy on the same
 * input.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DaldeLio;
using Xunit;

namespace UnitTests._002
{
    public class ValidationTests
    {
        /// <summary>
        /// Maps each guide standard to the validator type that Validate constructs. The first test
        /// also checks that Validator.GetValidator picks this same type. A standard missing here
        /// makes the indexer in Validate throw KeyNotFoundException.
        /// </summary>
        static readonly Dictionary<APFFileEnum, Type> ValidatorOf = new()
        {
            [APFFileEnum.Claim_5010x222A1] = typeof(Validator_5010X222),
            [APFFileEnum.Claim_5010x223A2] = typeof(Validator_5010X223),
            [APFFileEnum.Claim_5010x224A2] = typeof(Validator_5010X224),
            [APFFileEnum.Payment_5010x221A1] = typeof(Validator_5010X221),
            [APFFileEnum.Enrollment_5010X220A1] = typeof(Validator_5010X220),
            [APFFileEnum.EligibilityRequest_5010X279A1] = typeof(Validator_EligibilityRequest_5010X279),
            [APFFileEnum.EligibilityResponse_5010X279A1] = typeof(Validator_EligibilityResponse_5010X279),
            [APFFileEnum.ClaimStatusRequest_5010X212] = typeof(Validator_Request_5010X212),
            [APFFileEnum.ClaimStatusResponse_5010X212] = typeof(Validator_Response_5010X212),
            [APFFileEnum.ClaimCA_5010X214] = typeof(Validator_CA_5010X214),
            [APFFileEnum.ClaimAttachments_6020X316] = typeof(Validator_6020X316),
            [APFFileEnum.PremiumPayment_5010X218] = typeof(Validator_5010X218),
            [APFFileEnum.ServiceReview_5010X217_Request] = typeof(Validator_Request_5010X217),
            [APFFileEnum.ServiceReview_5010X217_Response] = typeof(Validator_Response_5010X217),
        };

        /// <summary>
        /// Gives one theory row per guide sample, holding only its standard, which Sample then
        /// resolves back to the sample.
        /// </summary>
        public static IEnumerable<object[]> Guides => GuideSamples.All.Select(g => new object[] { g.Standard });

        /// <summary>
        /// First throws InvalidOperationException when no sample carries the standard.
        /// </summary>
        static GuideSample Sample(APFFileEnum standard) => GuideSamples.All.First(g => g.Standard == standard);

        static Validator Validate(GuideSample sample, Interchange interchange, IEnumerable<string> ignored = null, bool legacy = false)
        {
            // Creates the mapped validator type with the interchange and the ignored codes as
            // constructor arguments. The ignored codes are passed even when they are null.
            var validator = (Validator)Activator.CreateInstance(ValidatorOf[sample.Standard], interchange, ignored);
            // The 835 validator gets PaymentDebug set to false before every run, both here and in
            // the first test.
            if (validator is Validator_5010X221 payment) payment.PaymentDebug = false;
            // The flag picks between the two entry points, so one test body can cover both the
            // legacy and the current validation.
            if (legacy) validator.ValidateInterchangeLegacy();
            else validator.ValidateInterchange();
            return validator;
        }

        /// <summary>
        /// Reads only the first transaction set of the first group. The tests build a single set,
        /// so indexes into this list match rows of the array given to EdiBuilder.
        /// </summary>
        static List<Segment> SetSegments(Interchange interchange) => interchange.FunctionalGroups[0].TransactionSets[0].Segments;

        /// <summary>
        /// Formats each error as line number, code and description for assertion messages. An error
        /// without a segment prints a blank line number.
        /// </summary>
        static string Describe(Validator validator) => string.Join("\n", validator.Errors.Select(e => $"{e.Segment?.LineNumber} {e.ErrorCodeEnum} {e.Description}"));

        /// <summary>
        /// An error matches when its code is equal and its Segment compares equal to at. A null
        /// text accepts any description; otherwise the description must contain the text.
        /// </summary>
        static void AssertReported(Validator validator, ErrorCodeEnum code, Segment at, string text = null) =>
            Assert.True(validator.Errors.Any(e => e.ErrorCodeEnum == code && e.Segment == at && (text == null || e.Description.Contains(text))),
                $"{code} at line {at.LineNumber} not reported; errors:\n{Describe(validator)}");

        /// <summary>
        /// Every segment carries a standard of its own ID, and the file loop tree holds every segment
        /// of the interchange, envelope included, each paired with that standard.
        /// </summary>
        static void AssertIdentified(Interchange interchange, Validator validator)
        {
            Assert.All(interchange.Segments, s => Assert.Equal(s.ID, s.SegmentStandard?.ID));
            // Each entry pairs a placed segment (Value) with the standard it was placed under
            // (Key).
            var placed = validator.FileLoopTreeRoot.Root.AllSegments;
            // Assert.Equal compares the two sequences element by element, so the tree must list
            // segments in interchange order with none missing or repeated.
            Assert.Equal(interchange.Segments, placed.Select(p => p.Value));
            // Assert.Same demands the very standard object stored on the segment, not just an
            // equal one.
            Assert.All(placed, p => Assert.Same(p.Value.SegmentStandard, p.Key));
        }

        [Theory]
        [MemberData(nameof(Guides))]
        public void GuideSampleValidatesCleanAndItsFaultsAreReported(APFFileEnum standard)
        {
            var sample = Sample(standard);
            var interchange = sample.Build();
            // GetValidator chooses the validator from the interchange itself, and the next line
            // checks that choice against the table.
            var validator = Validator.GetValidator(interchange);
            Assert.IsType(ValidatorOf[standard], validator);
            if (validator is Validator_5010X221 payment) payment.PaymentDebug = false;

            validator.ValidateInterchange();

            // Passes the formatted errors as the message, so a failing sample shows what was
            // reported.
            Assert.True(!validator.Errors.Any(), Describe(validator));
            AssertIdentified(interchange, validator);

            // ST01 a wrong code, ST02 missing, the segment after ST moved before SE, SE01 one too high.
            var set = sample.Set.ToList();
            // ST01 receives a code that no guide uses, which gives FieldHasInvalidValue on ST.
            set[0][1] = "999";
            // ST02 is emptied, which gives MandatoryField on the same ST segment.
            set[0][2] = "";
            var moved = set[1];
            set.RemoveAt(1);
            // With n rows, RemoveAt leaves n-1 rows with SE at index n-2, which is Count-1.
            // Inserting there puts the moved row at n-2, just before SE, so segments[^2] is the
            // moved segment.
            set.Insert(set.Count - 1, moved);
            // SE01 counts the segments from ST through SE, which is set.Count (n). Writing n+1
            // makes it exactly one too high.
            set[^1][1] = (set.Count + 1).ToString();
            var faulty = EdiBuilder.Build(sample.Gs01, sample.Gs08, set.ToArray());
            var segments = SetSegments(faulty);

            validator = Validate(sample, faulty);

            AssertReported(validator, ErrorCodeEnum.FieldHasInvalidValue, segments[0]);
            AssertReported(validator, ErrorCodeEnum.MandatoryField, segments[0]);
            AssertReported(validator, ErrorCodeEnum.UnExpectedSegment, segments[^2]);
            AssertReported(validator, ErrorCodeEnum.NumberOfSegmentDoesntMatchSE01, segments[^1]);
            // Even the misplaced and faulty segments must still have a standard assigned.
            Assert.All(faulty.Segments, s => Assert.NotNull(s.SegmentStandard));
        }

        /// <summary>
        /// Returns the index of the nth (zero-based) row whose ID matches. First throws when fewer
        /// such rows exist.
        /// </summary>
        static int At(List<string[]> set, string id, int nth = 0) =>
            set.Select((s, i) => (s, i)).Where(p => p.s[0] == id).Skip(nth).First().i;

        /// <summary>
        /// Builds a change that writes value into position element of the nth row with that ID.
        /// Position 0 holds the segment ID, so position 1 is the first data element.
        /// </summary>
        static Action<List<string[]>> Set(string id, int nth, int element, string value) => set => set[At(set, id, nth)][element] = value;

        /// <summary>
        /// A fault put into a guide's sample, the check that must report it, and where: the index of
        /// the segment in the changed set.
        /// </summary>
        static readonly Dictionary<string, (GuideSample Sample, Action<List<string[]>> Change, Func<List<string[]>, int> At, ErrorCodeEnum Code, string Text)> Faults = new()
        {
            ["date"] = (GuideSamples.Professional837, Set("BHT", 0, 4, "20241301"), s => At(s, "BHT"), ErrorCodeEnum.DateFieldHasInvalidValue, null),
            ["time"] = (GuideSamples.Professional837, Set("BHT", 0, 5, "2460"), s => At(s, "BHT"), ErrorCodeEnum.TimeFieldHasInvalidValue, null),
            ["plus sign"] = (GuideSamples.Professional837, Set("SV1", 0, 4, "+1"), s => At(s, "SV1"), ErrorCodeEnum.NumericFieldHasLeadingPlusSign, null),
            ["trailing point"] = (GuideSamples.Professional837, Set("SV1", 0, 4, "1."), s => At(s, "SV1"), ErrorCodeEnum.NumericFieldHasTrailingDecimalPoint, null),
            ["leading zero"] = (GuideSamples.Professional837, Set("SV1", 0, 4, "01"), s => At(s, "SV1"), ErrorCodeEnum.NumericFieldHasNonRequiredLeadingZeros, null),
            ["not a number"] = (GuideSamples.Professional837, Set("SV1", 0, 4, "1O"), s => At(s, "SV1"), ErrorCodeEnum.NumericFieldHasInvalidValue, null),
            ["out of range"] = (GuideSamples.Professional837, Set("SV1", 0, 4, "100000000"), s => At(s, "SV1"), ErrorCodeEnum.NumericFieldValueOutOfRange, null),
            ["too short"] = (GuideSamples.Professional837, Set("N4", 0, 1, "A"), s => At(s, "N4"), ErrorCodeEnum.IncorrectFieldLength, null),
            ["component code"] = (GuideSamples.Professional837, Set("SV1", 0, 1, "ZZ:99213"), s => At(s, "SV1"), ErrorCodeEnum.SubFieldHasInvalidValue, null),
            ["component missing"] = (GuideSamples.Professional837, Set("CLM", 0, 5, "11:B"), s => At(s, "CLM"), ErrorCodeEnum.MandatorySubField, null),
            ["too many elements"] = (GuideSamples.Professional837, s => s[At(s, "N3")] = new[] { "N3", "1 MAIN ST", "SUITE 2", "X" }, s => At(s, "N3"), ErrorCodeEnum.SegmentContainingInvalid, null),
            ["repetitions"] = (GuideSamples.Professional837, Set("NM1", 3, 3, "DOE^ROE"), s => At(s, "NM1", 3), ErrorCodeEnum.FieldExceededMaxRepetition, null),
            ["syntax rule"] = (GuideSamples.Professional837, Set("NM1", 3, 8, ""), s => At(s, "NM1", 3), ErrorCodeEnum.X12SyntaxRuleError, null),
            ["segment repeated"] = (GuideSamples.Professional837, s => s.Insert(2, s[1]), s => 2, ErrorCodeEnum.SegmentExceededMaxRepetition, null),
            ["LX sequence"] = (GuideSamples.Professional837, Set("LX", 0, 1, "2"), s => At(s, "LX"), ErrorCodeEnum.IncorrectLXCount, null),
            ["mandatory loop"] = (GuideSamples.Professional837, s => s.RemoveAt(At(s, "NM1", 1)), s => 0, ErrorCodeEnum.MandatoryLoopMissing, "1000B"),
            ["semantic rule"] = (GuideSamples.Professional837, s => s[At(s, "SBR")] = new[] { "SBR", "P", "18", "GRP01" }, s => At(s, "SBR"), ErrorCodeEnum.SemanticRuleViolation, null),
            ["REF EI"] = (GuideSamples.Professional837, Set("REF", 0, 2, "12345"), s => At(s, "REF"), ErrorCodeEnum.SemanticRuleEIIdNotValidError, null),
            ["telephone"] = (GuideSamples.Professional837, Set("PER", 0, 4, "5551234"), s => At(s, "PER"), ErrorCodeEnum.SemanticRulePhoneNumberNotValidError, null),
            ["HI decimal point"] = (GuideSamples.Professional837, Set("HI", 0, 1, "ABK:J44.9"), s => At(s, "HI"), ErrorCodeEnum.SemanticRuleHIDecimalPointViolation, null),
            ["state"] = (GuideSamples.Professional837, Set("N4", 0, 2, "XX"), s => At(s, "N4"), ErrorCodeEnum.SemanticRuleStateNotValidError, null),
            ["ZIP code"] = (GuideSamples.Professional837, Set("N4", 0, 3, "00000"), s => At(s, "N4"), ErrorCodeEnum.SemanticRuleZipCodeNotValidError, null),
            ["country"] = (GuideSamples.Professional837, s => s[At(s, "N4")] = new[] { "N4", "TORONTO", "ON", "M5V", "XQ" }, s => At(s, "N4"), ErrorCodeEnum.SemanticRuleCountryCodeNotValidError, null),
            ["claim balancing"] = (GuideSamples.Professional837, Set("CLM", 0, 2, "99"), s => At(s, "CLM"), ErrorCodeEnum.ClaimsBalancingError, null),
            ["claim amount not a number"] = (GuideSamples.Professional837, Set("CLM", 0, 2, "ABC"), s => At(s, "CLM"), ErrorCodeEnum.ClaimsBalancingError, null),
            ["billing provider PO box"] = (GuideSamples.Professional837, Set("N3", 0, 1, "PO BOX 12"), s => At(s, "N3"), ErrorCodeEnum.SemanticRuleBillingProviderN3POError, null),
            ["CRC count"] = (GuideSamples.Professional837, s => s.InsertRange(At(s, "SV1") + 1, Enumerable.Range(0, 4).Select(_ => new[] { "CRC", "ZZ", "Y", "L1" })), s => At(s, "CRC"), ErrorCodeEnum.InvalidCRCSegmentsCountInTheSame2400Loop, null),
            ["HL hierarchy"] = (GuideSamples.Professional837, Set("HL", 1, 1, "3"), s => At(s, "HL", 1), ErrorCodeEnum.HL01NotInSequenceViolation, null),
            ["835 payment balancing"] = (GuideSamples.Payment835, Set("BPR", 0, 2, "140"), s => At(s, "BPR"), ErrorCodeEnum.PaymentHeaderMismatch, null),
            ["835 BPR11 and TRN04"] = (GuideSamples.Payment835, s => { s[At(s, "BPR")][11] = "A1"; s[At(s, "TRN")] = s[At(s, "TRN")].Append("B2").ToArray(); }, s => At(s, "TRN"), ErrorCodeEnum.SemanticRuleBPR11NotEqualTRN, null),
            ["835 claim and line adjustments"] = (GuideSamples.Payment835, s => { s[At(s, "CLP")][3] = "250"; s.Insert(At(s, "CLP") + 1, new[] { "CAS", "CO", "45", "20" }); },
                s => At(s, "CLP"), ErrorCodeEnum.ClaimPaymentBalancingError, "Paid amount (150) plus adjustments (70)"),
            ["834 QTY not a number"] = (GuideSamples.Enrollment834, Set("QTY", 2, 2, "A"), s => At(s, "QTY", 2), ErrorCodeEnum.NumericFieldHasInvalidValue, null),
            ["834 QTY totals"] = (GuideSamples.Enrollment834, Set("QTY", 0, 2, "2"), s => At(s, "QTY"), ErrorCodeEnum.QTYEmployeesAndDependentsTotalMismatch,
                "number of members 2 isn't equal to total of employee 1 plus total number of dependents 0"),
            ["270 EQ missing"] = (GuideSamples.EligibilityRequest270, s => s.RemoveAt(At(s, "EQ")), s => At(s, "HL"), ErrorCodeEnum.MissingMandatoryEQSegmentViolation, null),
            ["270 neither HL nor EQ"] = (GuideSamples.EligibilityRequest270, s => s.RemoveAll(e => e[0] == "HL" || e[0] == "EQ"), s => 0, ErrorCodeEnum.MissingMandatoryEQSegmentViolation, null),
            ["270 HL sequence"] = (GuideSamples.EligibilityRequest270, Set("HL", 2, 1, "4"), s => At(s, "HL", 2), ErrorCodeEnum.HL01NotInSequenceViolation, null),
            ["270 first HL01"] = (GuideSamples.EligibilityRequest270, s => { for (int i = 0; i < 3; i++) s[At(s, "HL", i)][1] = (i + 2).ToString(); },
                s => At(s, "HL"), ErrorCodeEnum.FirstHL01DoesntStartAtOneViolation, null),
            ["271 orphan dependent"] = (GuideSamples.EligibilityResponse271, Set("HL", 2, 3, "23"), s => At(s, "HL", 2), ErrorCodeEnum.InvalidHL03OrphanDependent, null),
        };

        /// <summary>
        /// Gives one theory row per key of Faults, so each fault runs and fails on its own.
        /// </summary>
        public static IEnumerable<object[]> FaultNames => Faults.Keys.Select(k => new object[] { k });

        [Theory]
        [MemberData(nameof(FaultNames))]
        public void FaultIsReportedAtItsSegment(string fault)
        {
            var (sample, change, at, code, text) = Faults[fault];
            var set = sample.Set.ToList();
            // The change edits the list. Some changes also overwrite elements inside the row
            // arrays themselves.
            change(set);
            // Resets SE01 to the changed row count, so inserted or removed rows do not add a count
            // error. ST and SE are both counted.
            set[^1][1] = set.Count.ToString();
            var interchange = EdiBuilder.Build(sample.Gs01, sample.Gs08, set.ToArray());

            var validator = Validate(sample, interchange);

            // The index is taken from the changed set. For "segment repeated", row 1 is copied
            // into index 2 and index 2 is expected. For "mandatory loop" and "270 neither HL nor
            // EQ", index 0 (ST) is expected.
            AssertReported(validator, code, SetSegments(interchange)[at(set)], text);
        }

        [Fact]
        public void EligibilityRequestDependentsRepeatUnderASubscriberWhoIsNotThePatient()
        {
            var sample = GuideSamples.EligibilityRequest270;
            var set = sample.Set.ToList();
            // The third HL gets HL04 = 1. The two dependent HL rows added below name parent 3 and
            // carry code 23.
            set[At(set, "HL", 2)][4] = "1";
            set.InsertRange(set.Count - 1, new[]
            {
                new[] { "HL", "4", "3", "23", "0" }, new[] { "NM1", "03", "1", "DOE", "JANE" }, new[] { "EQ", "30" },
                new[] { "HL", "5", "3", "23", "0" }, new[] { "NM1", "03", "1", "DOE", "JIM" }, new[] { "EQ", "30" },
            });
            // The six inserted rows raise the count, so SE01 is rewritten to match it.
            set[^1][1] = set.Count.ToString();
            var interchange = EdiBuilder.Build(sample.Gs01, sample.Gs08, set.ToArray());

            var validator = Validate(sample, interchange);

            // The first TRN row is expected to carry the subscriber-not-patient error, and the
            // added dependents must not be reported as orphans.
            AssertReported(validator, ErrorCodeEnum.InvalidTRNIn2000CWhenSubscriberIsNotPatient, SetSegments(interchange)[At(set, "TRN")]);
            Assert.DoesNotContain(validator.Errors, e => e.ErrorCodeEnum == ErrorCodeEnum.InvalidHL03OrphanDependent);
        }

        /// <summary>
        /// A subscriber with a dependent, then a second subscriber, then a second receiver with its
        /// own subscriber: a valid hierarchy whose HL order draws no error.
        /// </summary>
        [Theory]
        [InlineData(APFFileEnum.EligibilityRequest_5010X279A1, false)]
        [InlineData(APFFileEnum.EligibilityRequest_5010X279A1, true)]
        [InlineData(APFFileEnum.EligibilityResponse_5010X279A1, false)]
        [InlineData(APFFileEnum.EligibilityResponse_5010X279A1, true)]
        public void EligibilitySubscribersAndReceiversRepeatAfterDependents(APFFileEnum standard, bool legacy)
        {
            var sample = Sample(standard);
            var set = sample.Set.ToList();
            set[At(set, "HL", 2)][4] = "1";
            // Takes the second and third NM1 rows and the row just before SE. These array objects
            // are reused below, so each reused row is the same array inserted several times.
            var (receiver, subscriber, last) = (set[At(set, "NM1", 1)], set[At(set, "NM1", 2)], set[^2]);
            // Adds HL 4 as a dependent of 3, HL 5 as a subscriber of 2, HL 6 under 1 with code 21,
            // and HL 7 as a subscriber of the new 6.
            set.InsertRange(set.Count - 1, new[]
            {
                new[] { "HL", "4", "3", "23", "0" }, new[] { "NM1", "03", "1", "DOE", "JANE" }, last,
                new[] { "HL", "5", "2", "22", "0" }, subscriber, last,
                new[] { "HL", "6", "1", "21", "1" }, receiver,
                new[] { "HL", "7", "6", "22", "0" }, subscriber, last,
            });
            set[^1][1] = set.Count.ToString();

            var validator = Validate(sample, EdiBuilder.Build(sample.Gs01, sample.Gs08, set.ToArray()), legacy: legacy);

            // Only the two HL-order codes must be absent. Other errors from the repeated rows are
            // not checked.
            Assert.DoesNotContain(validator.Errors, e => e.ErrorCodeEnum is ErrorCodeEnum.InvalidHL03DependentPrecedesSubscriber
                or ErrorCodeEnum.InvalidHL02ReceiverMustReferenceSource);
        }

        /// <summary>
        /// With TO, ET and ET the total is not cross-checked, and the ET count is still compared.
        /// </summary>
        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void EnrollmentQtyOfARepeatedTypeIsCheckedAlone(bool legacy)
        {
            var sample = GuideSamples.Enrollment834;
            var set = sample.Set.ToList();
            // The third QTY row becomes an ET quantity of 2. A replacement keeps the row count
            // unchanged, so SE01 needs no update.
            set[At(set, "QTY", 2)] = new[] { "QTY", "ET", "2" };
            var interchange = EdiBuilder.Build(sample.Gs01, sample.Gs08, set.ToArray());

            var validator = Validate(sample, interchange, legacy: legacy);

            // The employee-count error must be reported on the replaced third QTY row.
            AssertReported(validator, ErrorCodeEnum.QTYIncorrectNumberOfEmployees, SetSegments(interchange)[At(set, "QTY", 2)]);
        }

        /// <summary>
        /// An amount the 835 balancing cannot read ends the validation with an exception the caller
        /// can catch.
        /// </summary>
        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void PaymentAmountThatDoesNotParseThrowsToTheCaller(bool legacy)
        {
            var sample = GuideSamples.Payment835;
            var set = sample.Set.ToList();
            // CLP03 gets a value that is not a number.
            set[At(set, "CLP")][3] = "ABC";

            // Both entry points must let FormatException escape Validate. In the 837, a
            // non-numeric claim amount is instead reported as ClaimsBalancingError (the "claim
            // amount not a number" fault).
            Assert.Throws<FormatException>(() => Validate(sample, EdiBuilder.Build(sample.Gs01, sample.Gs08, set.ToArray()), legacy: legacy));
        }

        [Theory]
        [InlineData("123 ELBOW LN")]
        public void BillingProviderStreetWithAPoTermInsideAWordIsNoPoBox(string street)
        {
            var sample = GuideSamples.Professional837;
            var set = sample.Set.ToList();
            // The InlineData street replaces the first element of the first N3 row.
            set[At(set, "N3")][1] = street;

            var validator = Validate(sample, EdiBuilder.Build(sample.Gs01, sample.Gs08, set.ToArray()));

            // Only the absence of the PO-box error is asserted.
            Assert.DoesNotContain(validator.Errors, e => e.ErrorCodeEnum == ErrorCodeEnum.SemanticRuleBillingProviderN3POError);
        }

        [Theory]
        [InlineData(1, "99", ErrorCodeEnum.ISA01NotValid)]
        [InlineData(6, "SENDER", ErrorCodeEnum.ISA06InvalidSenderId)]
        [InlineData(9, "241301", ErrorCodeEnum.ISA09InvalidDateFormat)]
        [InlineData(10, "2500", ErrorCodeEnum.ISA10InvalidTimeFormat)]
        [InlineData(12, "00401", ErrorCodeEnum.ISA12NotSupported)]
        [InlineData(12, "00999", ErrorCodeEnum.ISA12NotValid)]
        [InlineData(13, "00000000X", ErrorCodeEnum.ISA13NotPostiveInteger)]
        [InlineData(13, "000000002", ErrorCodeEnum.ISA13NotIdenticalToIEA02)]
        [InlineData(15, "X", ErrorCodeEnum.ISA15NotValid)]
        [InlineData(16, "*", ErrorCodeEnum.InvalidComponentElementSeparator)]
        public void IsaFaultIsReported(int element, string value, ErrorCodeEnum code)
        {
            var sample = GuideSamples.Professional837;
            var interchange = sample.Build();
            // Element number element of the built ISA segment is overwritten in place. The error
            // must be reported on that same segment object.
            interchange.ISA[element] = value;

            AssertReported(Validate(sample, interchange), code, interchange.ISA);
        }

        [Fact]
        public void GroupAndInterchangeCountsAndGs06AreChecked()
        {
            var sample = GuideSamples.Professional837;
            var interchange = sample.Build();
            var group = interchange.FunctionalGroups[0];
            // GE01 now claims two transaction sets while the group holds one, so
            // InvalidControlStructure is expected on GE.
            group.GE[1] = "2";
            // Adds a second group taken from a fresh build of the same sample. That gives two
            // groups with the same GS06, while IEA01 keeps its value from the first build.
            interchange.FunctionalGroups.Add(sample.Build().FunctionalGroups[0]);

            var validator = Validate(sample, interchange);

            AssertReported(validator, ErrorCodeEnum.InvalidControlStructure, group.GE);
            AssertReported(validator, ErrorCodeEnum.IEA01InvalidIncludedGroupsCount, interchange.IEA);
            AssertReported(validator, ErrorCodeEnum.GS06NotUnique, group.GS);
            // The second group is identified after the first one's GE like the first.
            Assert.DoesNotContain(validator.Errors, e => e.ErrorCodeEnum == ErrorCodeEnum.UnExpectedSegment);
        }

        [Fact]
        public void IgnoredCodesAreDropped()
        {
            var sample = GuideSamples.Professional837;
            // Uses sample.Set without ToList. The At calls below index a ToList copy, but its rows
            // are the same arrays, so the element writes still reach set.
            var set = sample.Set;
            set[0][1] = "999";
            set[At(set.ToList(), "CLM")][2] = "99";
            // The codes have the form produced by ComputeErrorCode, and each matches one of the
            // two faults made above.
            var codes = new[] { "837-SNIP2-FieldHasInvalidValue", "837-SNIP3-ClaimsBalancingError" };

            var all = Validate(sample, EdiBuilder.Build(sample.Gs01, sample.Gs08, set));
            var kept = Validate(sample, EdiBuilder.Build(sample.Gs01, sample.Gs08, set), codes);

            // The unfiltered run must report both codes. Intersect followed by ordinal-like
            // sorting yields SNIP2 before SNIP3, which is the order of codes.
            Assert.Equal(codes, all.Errors.Select(e => e.ComputeErrorCode()).Intersect(codes).OrderBy(c => c));
            // With both codes ignored, no error is left at all, so these two faults are the only
            // errors the changed sample produces.
            Assert.Empty(kept.Errors);
        }

        [Fact]
        public void LegacyValidationIdentifiesAndChecksLikeTheCurrentOne()
        {
            var sample = GuideSamples.Professional837TwoClaims;
            var interchange = sample.Build();
            var legacy = Validate(sample, interchange, legacy: true);

            Assert.True(!legacy.Errors.Any(), Describe(legacy));
            AssertIdentified(interchange, legacy);
            // Collects the loop IDs of the legacy tree in traversal order, which must equal those
            // of the current validation run on a fresh build.
            var legacyLoops = legacy.FileLoopTreeRoot.GetAllLoopTreeNodes().Select(n => n.Data.ID).ToList();
            Assert.Equal(Validate(sample, sample.Build()).FileLoopTreeRoot.GetAllLoopTreeNodes().Select(n => n.Data.ID), legacyLoops);
            // Each of the two claims must open its own 2300 loop.
            Assert.Equal(2, legacyLoops.Count(id => id == "2300"));

            var set = sample.Set;
            // Changes LX01 of the second LX row and CLM02 of the second CLM row. Both are expected
            // to be reported on those rows by the legacy run.
            set[At(set.ToList(), "LX", 1)][1] = "2";
            set[At(set.ToList(), "CLM", 1)][2] = "49";
            var faulty = EdiBuilder.Build(sample.Gs01, sample.Gs08, set);
            var segments = SetSegments(faulty);

            legacy = Validate(sample, faulty, legacy: true);

            AssertReported(legacy, ErrorCodeEnum.IncorrectLXCount, segments[At(set.ToList(), "LX", 1)]);
            AssertReported(legacy, ErrorCodeEnum.ClaimsBalancingError, segments[At(set.ToList(), "CLM", 1)]);
        }
    }
}
