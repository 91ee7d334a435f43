/*
 * Validates payment transaction sets against the 005010X221 standard. The static constructor loads
 * that standard once, links it to the group envelope segments and builds a loop tree. Each
 * instance copies these shared statics into the base validator's fields. After the base structural
 * pass, ValidateInterchange or ValidateInterchangeLegacy compares BPR11 with TRN04, runs
 * ValidatePaymentBalancing and then drops ignored error codes. Balancing splits each transaction
 * set into claim bundles at CLP and service-line bundles at SVC, sums CAS, PLB and SVC amounts,
 * and compares the totals within a small tolerance, tracing its steps when PaymentDebug is on.
 */
using IxreNix.DaldeLio.EDI_Components;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace DaldeLio
{
    public class Validator_5010X221 : Validator
    {
        /// <summary>
        /// Filled once by LoadAPF and handed to the base class by the constructor, so every
        /// instance works from the same segment objects.
        /// </summary>
        internal static Dictionary<CommonSegmentEnum, SegmentStandard> CommonSegmentStandards;
        internal static TransactionSetStandard ts;

        /// <summary>
        /// Defaults to true, so Dbg writes balancing traces to the console unless a caller turns it
        /// off after construction.
        /// </summary>
        public bool PaymentDebug { get; set; } = true;

        public static LoopTreeRoot StandardLoopTreeRoot;
        /// <summary>
        /// Runs LoadAPF once, before the first instance or static member is used; an exception
        /// thrown there reaches callers wrapped in a TypeInitializationException.
        /// </summary>
        static Validator_5010X221() => LoadAPF();

        /// <summary>
        /// Loads the standard, then adds "may follow" links in pairs: an id list and an object
        /// list, which are updated together. The links run GS to the first standard segment, SE
        /// back to ST and the last standard segment to GE.
        /// </summary>
        public static void LoadAPF()
        {
            Console.WriteLine("[Validator_5010X221] Loading APF...");

            APFFactory.Initialize(APFFileEnum.Payment_5010x221A1, null);
            ts = APFFactory.GetOrInitialize<TransactionSetStandard>(APFFileEnum.Payment_5010x221A1);
            // Failing here stops type initialisation, so no validator instance can exist without a
            // loaded standard.
            if (ts == null) throw new Exception("Standard 005010X221 was not loaded correctly!");

            CommonSegmentStandards = CommonSegmentStandardFactory.GetSegmentStandardDictionary(CommonSegmentStandardTypeEnum.Payment_5010x221);
            // Lets the transaction set's first segment follow GS.
            CommonSegmentStandards[CommonSegmentEnum.GS].PreExpectedSegmentsIdsAfter.Add(ts.AllSegments.First().UniqueId);

            CommonSegmentStandards[CommonSegmentEnum.GS].PreExpectedSegmentsAfter.Add(ts.AllSegments.First());

            // Allowing ST after SE lets one functional group hold several transaction sets in a
            // row.
            SegmentStandard st = ts.AllSegments.First(s => s.ID == "ST");
            SegmentStandard se = ts.AllSegments.Last(s => s.ID == "SE");
            se.PreExpectedSegmentsIdsAfter.Add(st.UniqueId);
            se.PreExpectedSegmentsAfter.Add(st);


            // The last segment of the standard may be followed by GE, which closes the group.
            ts.AllSegments.Last().PreExpectedSegmentsAfter.Add(CommonSegmentStandards[CommonSegmentEnum.GE]);
            ts.AllSegments.Last().PreExpectedSegmentsIdsAfter.Add(CommonSegmentStandards[CommonSegmentEnum.GE].UniqueId);

            // On the first load StandardLoopTreeRoot is still null when it is passed in.
            StandardLoopTreeRoot = Validator.GenerateLoopTreeRoot(ts, StandardLoopTreeRoot);
        }

        /// <summary>
        /// Resets per-run counters and the error list and points the base validator at this class's
        /// shared standard, loop tree and envelope segments.
        /// </summary>
        public Validator_5010X221(Interchange interchange, IEnumerable<string> ignoredErrorCodes)
        {
            LastSegmentIndex = 0;
            Errors = new List<EdiError>();
            ProcessedCounts = new Dictionary<string, int>();
            Interchange = interchange;
            LastLx = 0;
            RS = interchange.RS;
            ES = interchange.ES;
            CS = interchange.CS;
            SS = interchange.SS;
            ValidatorTs = ts;
            ValidatorCommonSegmentStandards = CommonSegmentStandards;
            ValidatorStandardLoopTreeRoot = StandardLoopTreeRoot;
            IgnoredErrorCodes = ignoredErrorCodes;
        }

        public override void ValidateInterchange()
        {
            // The structural pass runs first; the payload checks below append to the same Errors
            // list before it is filtered.
            base.ValidateInterchange();
            // Payload-level checks
            foreach (var ts in Interchange.FunctionalGroups.SelectMany(fg => fg.TransactionSets))
            {
                var bpr = ts.Segments.FirstOrDefault(s => s.ID == "BPR");
                var trn = ts.Segments.FirstOrDefault(s => s.ID == "TRN");

                if (bpr != null && trn != null)
                {
                    // Compared only when both elements are non-empty, and after trimming, so
                    // padding alone does not raise the error.
                    if (!string.IsNullOrEmpty(bpr[11]) && !string.IsNullOrEmpty(trn[4]))
                        if (bpr[11].Trim() != trn[4].Trim())
                            Errors.Add(EdiErrorFactory.Snip4Line.CreateSemanticRuleBPR11NotEqualTRNError(trn));

                }
            }
            // Balancing throws instead of recording an error when BPR is missing or a required
            // amount does not parse, so that exception leaves this method before filtering.
            ValidatePaymentBalancing();
            // Filtering comes last so ignored codes suppress both structural and payload errors.
            Errors.FilterOn(this.IgnoredErrorCodes);
        }
        public override void ValidateInterchangeLegacy()
        {
            // Same payload checks and filtering as ValidateInterchange, after the legacy
            // structural pass.
            base.ValidateInterchangeLegacy();
            // Payload-level checks
            foreach (var ts in Interchange.FunctionalGroups.SelectMany(fg => fg.TransactionSets))
            {
                var bpr = ts.Segments.FirstOrDefault(s => s.ID == "BPR");
                var trn = ts.Segments.FirstOrDefault(s => s.ID == "TRN");

                if (bpr != null && trn != null)
                {
                    if (!string.IsNullOrEmpty(bpr[11]) && !string.IsNullOrEmpty(trn[4]))
                        if (bpr[11].Trim() != trn[4].Trim())
                            Errors.Add(EdiErrorFactory.Snip4Line.CreateSemanticRuleBPR11NotEqualTRNError(trn));

                }
            }
            ValidatePaymentBalancing();
            Errors.FilterOn(this.IgnoredErrorCodes);
        }

        // ------------------------
        // Balancing & Diagnostics
        // ------------------------
        private void Dbg(string msg)
        {
            if (!PaymentDebug) return;
            Console.WriteLine(msg);
        }

        /// <summary>
        /// Streaming CLP iteration using the transaction set's segments in order with local accumulators.
        /// </summary>
        public void ValidatePaymentBalancing()
        {
            // Invariant culture makes '.' the decimal separator whatever the machine locale is.
            var inv = CultureInfo.InvariantCulture;

            // ---- iterate TransactionSets in interchange path
            foreach (var ts in Interchange.FunctionalGroups.SelectMany(fg => fg.TransactionSets))
            {
                // A transaction set without BPR aborts the whole balancing pass rather than
                // producing an error entry.
                var bpr = ts.Segments.FirstOrDefault(s => s.ID == "BPR") ?? throw new InvalidOperationException("835 missing BPR");

                decimal bpr02 = ParseDec(bpr, 2, inv, "BPR02");

                // ---- TS-level PLB
                decimal sumPLB = 0m;
                // PLB amounts are read at element positions 4, 6, 8 and so on; empty or unparsable
                // entries are skipped, and negative adjustments stay negative.
                foreach (var plb in ts.Segments.Where(s => s.ID == "PLB"))
                    for (int i = 4; i < plb.Elements.Count; i += 2)
                        if (decimal.TryParse(plb.Elements[i], NumberStyles.Any, inv, out var amt))
                            sumPLB += amt; // signed; no Abs()

                Dbg($"[TS] BPR02={bpr02:0.00}, SUM PLB(signed)={sumPLB:0.00}");

                // ---- Partition CLP bundles
                decimal sumCLP04 = 0m;
                // Claims are processed in file order, and CLP04 of each one feeds the
                // transaction-level check at the end.
                foreach (var claim in PartitionByCLP(ts))
                {
                    var clp = claim.First(s => s.ID == "CLP");
                    string claimId = clp[1];
                    decimal clp03 = ParseDec(clp, 3, inv, "CLP03");
                    decimal clp04 = ParseDec(clp, 4, inv, "CLP04");
                    sumCLP04 += clp04;

                    // The claim-level section runs from CLP up to the first SVC, so its CAS
                    // segments are counted apart from line CAS. With no SVC it spans the whole
                    // bundle.
                    var claimLevelSectionSegments = claim
                        .TakeWhile(s => s.ID != "SVC")   // stop before first service line
                        .ToList();

                    decimal sumAllCasAmounts = SumCasAmounts(claimLevelSectionSegments, inv);
                    decimal sumCasByPR = SumCasByGroup(claimLevelSectionSegments, inv, "PR");

                    // An empty result still lets the claim balance check run, but the charge and
                    // paid-sum checks below are skipped.
                    var services = PartitionServiceLines(claim);

                    if (services.Count == 0)
                    {
                        Dbg($"[CLAIM {claimId}] WARNING: No SVC lines detected inside claim bundle. Check service-line partitioning.");
                    }

                    decimal sumSvc02 = 0m, sumSvc03 = 0m, sumSvcCas = 0m, sumSvcPR = 0m;



                    int b6Matches = 0;

                    Dbg($"[CLAIM {claimId}] CLP03(charge)={clp03:0.00}, CLP04(paid)={clp04:0.00}, ClaimCAS={sumAllCasAmounts:0.00}, ClaimPR={sumCasByPR:0.00}, Lines={services.Count}");

                    int idx = 0;
                    foreach (var svcBundle in services)
                    {
                        idx++;
                        var svc = svcBundle.First(s => s.ID == "SVC");
                        decimal svc02 = ParseDec(svc, 2, inv, "SVC02");
                        decimal svc03 = ParseDec(svc, 3, inv, "SVC03");
                        decimal lineCAS = SumCasAmounts(svcBundle, inv);   // segment CAS only
                        decimal linePR = SumCasByGroup(svcBundle, inv, "PR");

                        sumSvc02 += svc02;
                        sumSvc03 += svc03;
                        sumSvcCas += lineCAS;
                        sumSvcPR += linePR;

                        var amtB6 = svcBundle.FirstOrDefault(a => a.ID == "AMT" && a[1] == "B6");
                        decimal b6 = 0m;
                        if (amtB6 != null)
                        {
                            b6 = ParseDec(amtB6, 2, inv, "AMT02(B6)");
                            // if B6 == paid, this SVC03 should *not* be double-added at CLP level
                            if (NearlyEqual(b6, svc03)) b6Matches++;
                        }

                        Dbg($"   [Line {idx}] SVC02={svc02:0.00}, SVC03={svc03:0.00}, SUM CAS(line)={lineCAS:0.00}, PR(line)={linePR:0.00}, B6={b6:0.00}");

                        // per-line rule:
                        //  - claim-level CAS present: SVC03 + CAS must not exceed SVC02
                        //  - no claim-level CAS:      SVC03 + CAS ≈ SVC02
                        if (sumAllCasAmounts != 0m)
                        {
                            // When claim-level CAS exists, a line fails only if paid plus line CAS
                            // exceeds the charge by more than a cent. For example SVC02 100.00,
                            // SVC03 80.00 and CAS 20.02 fails.
                            if ((svc03 + lineCAS > (svc02 + 0.01m))) Errors.Add(EdiErrorFactory.Snip3Line.Claims.ServiceLineBalancingError(clp, claimId, svc02, svc03, lineCAS));
                        }
                        else
                        {
                            // Without claim-level CAS, paid plus line CAS must equal the charge
                            // within 0.011. For example 70.00 + 30.00 against 100.00 passes, and
                            // 70.00 + 29.98 fails.
                            if (!NearlyEqual(svc03 + lineCAS, svc02)) Errors.Add(EdiErrorFactory.Snip3Line.Claims.ServiceLineBalancingError(clp, claimId, svc02, svc03, lineCAS));
                        }
                    }

                    // AMT:AU = SVC03 + TotalPR (claim level)
                    var amtAU = claim.FirstOrDefault(s => s.ID == "AMT" && s[1] == "AU");
                    if (amtAU != null)
                    {
                        decimal au = ParseDec(amtAU, 2, inv, "AMT02(AU)");
                        decimal exp = sumSvc03 + sumSvcPR + sumCasByPR;
                        Dbg($"[CLAIM {claimId}] AU={au:0.00}, ExpectedAU=SUM SVC03({sumSvc03:0.00}) + TotalPR({sumSvcPR + sumCasByPR:0.00}) = {exp:0.00}");
                    }

                    Dbg($"[CLAIM {claimId}] Check: CLP03({clp03:0.00}) ~= CLP04({clp04:0.00}) + SUM CAS(line)({sumSvcCas:0.00}) + SUM CAS(claim)({sumAllCasAmounts:0.00}) = {clp04 + sumSvcCas + sumAllCasAmounts:0.00}");

                    // Balance: CLP03 (charge) ≈ CLP04 (paid) + line CAS + claim CAS
                    if (!NearlyEqual(clp03, clp04 + sumSvcCas + sumAllCasAmounts))
                    {
                        // Example: CLP03 100.00, CLP04 80.00, line CAS 15.00 and claim CAS 5.00
                        // balance, because 80 + 15 + 5 = 100.
                        Errors.Add(EdiErrorFactory.Snip3Line.Claims.ClaimPaymentBalancingError(clp, claimId, clp03, clp04, sumSvcCas + sumAllCasAmounts));
                    }

                    // CLP03 (charge) vs sum SVC02 (charges)
                    if (services.Count > 0)
                    {
                        Dbg($"[CLAIM {claimId}] SUM LineCharges={sumSvc02:0.000} vs CLP03={clp03:0.00}");
                        // Line charges must add up to the claim charge within the same 0.011
                        // tolerance.
                        if (!NearlyEqual(sumSvc02, clp03)) Errors.Add(EdiErrorFactory.Snip3Line.Claims.ClaimChargeMismatch(clp, claimId, clp03, sumSvc02));
                    }

                    // Decide if SVC03 looks like ALLOWED (B6 matches SVC03 on at least half of the lines)
                    bool svc03LooksAllowed = (services.Count > 0) && (b6Matches >= Math.Max(1, (int)Math.Ceiling(0.5 * services.Count)));
                    Dbg($"[CLAIM {claimId}] SUM SVC03={sumSvc03:0.00}, CLP04={clp04:0.00}, SVC03LooksAllowed={svc03LooksAllowed}");

                    // Claim-level: SUM SVC03 ≈ CLP04 only if NOT treating SVC03 as ALLOWED
                    if (!svc03LooksAllowed && services.Count > 0)
                    {
                        // When SVC03 appears to be an allowed amount, its sum would not match the
                        // paid amount, so this comparison applies only when it does not.
                        if (!NearlyEqual(sumSvc03, clp04)) Errors.Add(EdiErrorFactory.Snip3Line.Claims.ClaimPaymentMismatch(clp, claimId, clp04, sumSvc03));
                    }
                }

                // TS-level reconciliation (BPR02 = SUM CLP04 − SUM PLB)
                decimal diff = sumCLP04 - sumPLB;
                Dbg($"[TS] Check: BPR02({bpr02:0.00}) ?= SUM CLP04({sumCLP04:0.00}) - SUM PLB({sumPLB:0.00}) = {diff:0.00}");
                // Example: CLP04 values 500.00 and 300.00 with a PLB sum of 50.00 expect a BPR02
                // of 750.00.
                if (!NearlyEqual(bpr02, diff))
                {
                    Errors.Add(EdiErrorFactory.Snip3Line.Claims.PaymentHeaderMismatch(bpr, bpr02, diff));
                }
            }
        }

        // ------------------------
        // Helpers
        // ------------------------
        private static bool NearlyEqual(decimal a, decimal b, decimal eps = 0.011m) => Math.Abs(a - b) <= eps;

        /// <summary>
        /// The Segment indexer is one-based here. NumberStyles.Any accepts signs, thousands
        /// separators, currency symbols and exponents, and a failed parse throws with the label and
        /// position.
        /// </summary>
        private static decimal ParseDec(Segment seg, int oneBasedIndex, IFormatProvider inv, string label)
        {
            if (!decimal.TryParse(seg[oneBasedIndex], NumberStyles.Any, inv, out var val))
                throw new FormatException($"Cannot parse {label} from segment {seg.ID} at element {oneBasedIndex}.");
            return val;
        }

        /// <summary>
        /// Partition a TransactionSet into per-claim bundles starting at CLP and ending before next CLP,
        /// iterating only ts.Segments so original order is preserved.
        /// </summary>
        private List<List<Segment>> PartitionByCLP(TransactionSet ts)
        {
            // Segments before the first CLP are dropped. Each CLP opens a new bundle that keeps
            // every later segment until the next CLP, so the last bundle also carries trailing
            // segments such as PLB and SE.
            var bundles = new List<List<Segment>>();
            List<Segment> current = null;

            foreach (var seg in ts.Segments.SkipWhile(s => s.ID != "CLP"))
            {
                if (seg.ID == "CLP")
                {
                    if (current != null && current.Count > 0) bundles.Add(current);
                    current = new List<Segment>();
                }
                current?.Add(seg);
            }
            if (current != null && current.Count > 0) bundles.Add(current);
            return bundles;
        }

        /// <summary>
        /// Within a CLP bundle, split SVC→{CAS, AMT}* until next SVC or the next CLP.
        /// </summary>
        private List<List<Segment>> PartitionServiceLines(List<Segment> claim)
        {
            var lines = new List<List<Segment>>();
            List<Segment> current = null;

            // Index 0 is the bundle's CLP and is skipped. Segments between CLP and the first SVC
            // are ignored because current is still null.
            for (int i = 1; i < claim.Count; i++)
            {
                var seg = claim[i];
                if (seg.ID == "SVC")
                {
                    if (current != null && current.Count > 0) lines.Add(current);
                    current = new List<Segment> { seg };
                }
                else if (current != null)
                {
                    // Segments other than CAS and AMT (and CLP) are left out but do not close the
                    // current line.
                    if (seg.ID == "CAS" || seg.ID == "AMT")
                    {
                        current.Add(seg);
                    }
                    else if (seg.ID == "CLP")
                    {
                        break;
                    }
                }
            }
            if (current != null && current.Count > 0) lines.Add(current);
            return lines;
        }

        private decimal GetSvc03(Segment svcSeg, IFormatProvider inv)
            => ParseDec(svcSeg, 3, inv, "SVC03");

        /// <summary>
        /// Amounts sit at positions 3, 6, 9 and so on, following the CAS layout noted below. Every
        /// adjustment group is counted and empty or unparsable amounts are skipped.
        /// </summary>
        private decimal SumCasAmounts(IEnumerable<Segment> segs, IFormatProvider inv)
        {
            decimal sum = 0m;
            foreach (var cas in segs.Where(s => s.ID == "CAS"))
            {
                // X12 CAS: CAS*01(group)*02(reasonCode)*03(amt)*04(qty)*05(reasonCode)*06(amt)*...
                for (int i = 3; i < cas.Elements.Count; i += 3)
                {
                    if (decimal.TryParse(cas.Elements[i], NumberStyles.Any, inv, out var amt))
                        sum += amt;
                }
            }
            return sum;
        }

        private decimal SumCasByGroup(IEnumerable<Segment> segs, IFormatProvider inv, params string[] groups)
        {
            // Group codes match without regard to case, so "pr" and "PR" count the same.
            var want = new HashSet<string>(groups, StringComparer.OrdinalIgnoreCase);
            decimal sum = 0m;
            foreach (var cas in segs.Where(s => s.ID == "CAS" && want.Contains(s[1])))
            {
                for (int i = 3; i < cas.Elements.Count; i += 3)
                {
                    if (decimal.TryParse(cas.Elements[i], NumberStyles.Any, inv, out var amt))
                        sum += amt;
                }
            }
            return sum;
        }
    }
}
