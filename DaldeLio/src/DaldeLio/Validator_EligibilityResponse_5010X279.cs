/*
 * Validates eligibility responses against the 005010X279 standard. LoadAPF runs once from the
 * static constructor: it loads the standard, links its first and last segments to the GS and GE
 * standards and builds the shared loop tree that every instance copies. ValidateInterchange and
 * ValidateInterchangeLegacy each run their base pass and then the same HL pass over every
 * transaction set, and they drop ignored error codes at the end. The HL pass tracks the previous
 * HL and the latest HL whose HL04 is "1". It checks that numbering starts at one and stays in
 * sequence, and it checks the order of levels 20 to 23.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IxreNix.DaldeLio.EDI_Components;

namespace DaldeLio
{
    public class Validator_EligibilityResponse_5010X279 : Validator
    {
        internal static Dictionary<CommonSegmentEnum, SegmentStandard> CommonSegmentStandards;
        internal static TransactionSetStandard ts;
        public static LoopTreeRoot StandardLoopTreeRoot;
        static Validator_EligibilityResponse_5010X279()
        {
            LoadAPF();
        }

        public static void LoadAPF()
        {
            Console.WriteLine("[EligibilityResponse_5010X279] Loading APF...");
            APFFactory.Initialize(APFFileEnum.EligibilityResponse_5010X279A1, null);
            ts = APFFactory.GetOrInitialize<TransactionSetStandard>(APFFileEnum.EligibilityResponse_5010X279A1);

            // Raised inside the static constructor, this leaves the type uninitialised, and any
            // later use of it fails as well.
            if (ts == null)
                throw new Exception("Standard 005010X279 was not loaded correctly!");

            CommonSegmentStandards = CommonSegmentStandardFactory.GetSegmentStandardDictionary(CommonSegmentStandardTypeEnum.EligibilityResponse_5010X279A1);
            // The ID list and the object list get the same first segment so that they stay paired.
            CommonSegmentStandards[CommonSegmentEnum.GS].PreExpectedSegmentsIdsAfter.Add(ts.AllSegments.First().UniqueId);
            CommonSegmentStandards[CommonSegmentEnum.GS].PreExpectedSegmentsAfter.Add(ts.AllSegments.First());

            var STSegment = ts.AllSegments.First(s => s.ID == "ST");
            var SESegment = ts.AllSegments.Last(s => s.ID == "SE");
            SESegment.PreExpectedSegmentsIdsAfter.Add(STSegment.UniqueId);
            SESegment.PreExpectedSegmentsAfter.Add(STSegment);
            ts.AllSegments.Last().PreExpectedSegmentsAfter.Add(CommonSegmentStandards[CommonSegmentEnum.GE]);
            ts.AllSegments.Last().PreExpectedSegmentsIdsAfter.Add(CommonSegmentStandards[CommonSegmentEnum.GE].UniqueId);

            StandardLoopTreeRoot = GenerateLoopTreeRoot(ts, StandardLoopTreeRoot);
        }

        public Validator_EligibilityResponse_5010X279(Interchange interchange, IEnumerable<string> ignoredErrorCodes)
        {
            // Instances share the static standard and loop tree; only the run state, the error
            // list and the separators belong to each instance.
            LastSegmentIndex = 0;
            this.Errors = new List<EdiError>();
            ProcessedCounts = new();
            this.Interchange = interchange;
            LastLx = 0;
            RS = interchange.RS;
            ES = interchange.ES;
            CS = interchange.CS;
            SS = interchange.SS;
            ValidatorTs = ts;
            ValidatorCommonSegmentStandards = CommonSegmentStandards;
            ValidatorStandardLoopTreeRoot = StandardLoopTreeRoot;
            this.IgnoredErrorCodes = ignoredErrorCodes;
        }

        public override void ValidateInterchange()
        {
            base.ValidateInterchange();

            foreach (var ts in Interchange.FunctionalGroups.SelectMany(fg => fg.TransactionSets))
            {
                // The trackers reset for each transaction set, and "" means that no HL has been
                // seen yet.
                string LastHL01 = "";
                string LastHL02 = "";
                string LastHL03 = "";
                string LastHL04 = "";

                string currentNodeHL01 = "";
                string currentNodeHL02 = "";
                string currentNodeHL03 = "";
                string currentNodeHL04 = "";

                foreach (Segment segment in ts.Segments.Where(s => s.ID == "HL"))
                {
                    string HL01 = segment[1].ToString();
                    string HL02 = segment[2].ToString();
                    string HL03 = segment[3].ToString();
                    string HL04 = segment[4].ToString();

                    // Any level with HL04 "1" becomes the current parent, not only a 22, and it is
                    // set before the checks below. Example: 20 as HL 1 with HL04 1, then 21 as HL
                    // 2 with HL04 1, then 22 as HL 3 with HL04 0, then a 23 with HL02 3. The
                    // parent is still HL 2, so the 23 raises both the orphan error and the
                    // parent-reference error.
                    if (HL04 == "1")
                    {
                        currentNodeHL01 = HL01;
                        currentNodeHL02 = HL02;
                        currentNodeHL03 = HL03;
                        currentNodeHL04 = HL04;
                    }

                    // Example: in 1, 2, 1 the repeated 1 is reported here but is not reported as
                    // out of sequence, because the check below skips HL01 1.
                    if ((HL01 == "1" && LastHL01 != "") || (HL01 != "1" && LastHL01 == ""))
                    {
                        Errors.Add(EdiErrorFactory.Snip4Line.CreateFirstHL01DoesntStartAtOneViolation(segment));
                    }

                    if (!int.TryParse(HL01, out int HL01Int) || HL01Int < 1)
                    {
                        Errors.Add(EdiErrorFactory.Snip4Line.CreateHL01NonNumericOrNonPositiveViolation(segment));
                    }
                    else
                    {
                        int LastHL01Int;
                        // A first HL01 of 2 fails both checks: it is not 1, and "" does not parse,
                        // so it is also reported out of sequence. For 1, 2, 4 the 4 is reported
                        // because 4 - 2 != 1.
                        if (HL01Int != 1 && (!int.TryParse(LastHL01, out LastHL01Int) || HL01Int - LastHL01Int != 1))
                        {
                            Errors.Add(EdiErrorFactory.Snip4Line.CreateHL01NotInSequenceViolation(segment));
                        }
                    }

                    switch (HL03)
                    {
                        case "21":
                            // Only the previous HL's level is compared, not HL02: a 21 follows the
                            // source or a previous receiver's subscriber or dependent levels.
                            if (LastHL03 != "20" && LastHL03 != "22" && LastHL03 != "23")
                            {
                                Errors.Add(EdiErrorFactory.Snip4Line.CreateInvalidHL02ReceiverMustReferenceSource(segment));
                            }
                            break;
                        case "22":
                            // A 23 right before is reported only when its HL02 points to this 22;
                            // a dependent of the previous subscriber may precede the next one.
                            if (LastHL03 == "23" && LastHL02 == HL01)
                            {
                                Errors.Add(EdiErrorFactory.Snip4Line.CreateInvalidHL03DependentPrecedesSubscriber(segment));
                            }
                            break;
                        case "23":
                            // This compares with the tracked parent, not the previous HL, so a 23
                            // that follows another 23 passes while the 22 is still current. A 23
                            // with HL04 1 made itself the current node above, so it raises the
                            // orphan error here.
                            if (currentNodeHL03 != "22")
                            {
                                Errors.Add(EdiErrorFactory.Snip4Line.CreateInvalidHL03OrphanDependent(segment));
                            }
                            if (HL04 != "0")
                            {
                                Errors.Add(EdiErrorFactory.Snip4Line.CreateInvalidHL04DependentCantHaveSubordinates(segment));
                            }
                            // For a 23 with HL04 1, HL02 is compared with its own HL01, so it is
                            // reported here too.
                            if (HL02 != currentNodeHL01)
                            {
                                Errors.Add(EdiErrorFactory.Snip4Line.CreateInvalidHL02DependentMustReferenceParent(segment));
                            }
                            break;
                        case "20":
                            break;
                        default:
                            // An empty or unknown HL03 code is reported here.
                            Errors.Add(EdiErrorFactory.Snip4Line.CreateInvalidHL03Value(segment));
                            break;
                    }

                    // These are updated after every HL, whether or not it raised errors. If this
                    // HL01 is non-numeric, the next HL reports an out-of-sequence error unless
                    // that HL's HL01 is 1.
                    LastHL01 = HL01;
                    LastHL02 = HL02;
                    LastHL03 = HL03;
                    LastHL04 = HL04;
                }
            }
            // Filtering after the HL pass lets the ignore list drop the pass's errors as well.
            Errors.FilterOn(IgnoredErrorCodes);
        }

        public override void ValidateInterchangeLegacy()
        {
            // The same HL rules as ValidateInterchange follow the legacy base pass, so a change to
            // one copy of the rules needs the same change in the other.
            base.ValidateInterchangeLegacy();
            foreach (var ts in Interchange.FunctionalGroups.SelectMany(fg => fg.TransactionSets))
            {
                string LastHL01 = "";
                string LastHL02 = "";
                string LastHL03 = "";
                string LastHL04 = "";

                string currentNodeHL01 = "";
                string currentNodeHL02 = "";
                string currentNodeHL03 = "";
                string currentNodeHL04 = "";

                foreach (Segment segment in ts.Segments.Where(s => s.ID == "HL"))
                {
                    string HL01 = segment[1].ToString();
                    string HL02 = segment[2].ToString();
                    string HL03 = segment[3].ToString();
                    string HL04 = segment[4].ToString();

                    // As in the method above, any HL with HL04 "1" becomes the parent before the
                    // checks run.
                    if (HL04 == "1")
                    {
                        currentNodeHL01 = HL01;
                        currentNodeHL02 = HL02;
                        currentNodeHL03 = HL03;
                        currentNodeHL04 = HL04;
                    }

                    if ((HL01 == "1" && LastHL01 != "") || (HL01 != "1" && LastHL01 == ""))
                    {
                        Errors.Add(EdiErrorFactory.Snip4Line.CreateFirstHL01DoesntStartAtOneViolation(segment));
                    }

                    if (!int.TryParse(HL01, out int HL01Int) || HL01Int < 1)
                    {
                        Errors.Add(EdiErrorFactory.Snip4Line.CreateHL01NonNumericOrNonPositiveViolation(segment));
                    }
                    else
                    {
                        int LastHL01Int;
                        // The first HL parses "" and fails, so it is reported here whenever its
                        // HL01 is not 1.
                        if (HL01Int != 1 && (!int.TryParse(LastHL01, out LastHL01Int) || HL01Int - LastHL01Int != 1))
                        {
                            Errors.Add(EdiErrorFactory.Snip4Line.CreateHL01NotInSequenceViolation(segment));
                        }
                    }

                    switch (HL03)
                    {
                        case "21":
                            if (LastHL03 != "20" && LastHL03 != "22" && LastHL03 != "23")
                            {
                                Errors.Add(EdiErrorFactory.Snip4Line.CreateInvalidHL02ReceiverMustReferenceSource(segment));
                            }
                            break;
                        case "22":
                            if (LastHL03 == "23" && LastHL02 == HL01)
                            {
                                Errors.Add(EdiErrorFactory.Snip4Line.CreateInvalidHL03DependentPrecedesSubscriber(segment));
                            }
                            break;
                        case "23":
                            // A 23 passes this check only while the most recent HL with HL04 "1"
                            // is a 22.
                            if (currentNodeHL03 != "22")
                            {
                                Errors.Add(EdiErrorFactory.Snip4Line.CreateInvalidHL03OrphanDependent(segment));
                            }
                            if (HL04 != "0")
                            {
                                Errors.Add(EdiErrorFactory.Snip4Line.CreateInvalidHL04DependentCantHaveSubordinates(segment));
                            }
                            if (HL02 != currentNodeHL01)
                            {
                                Errors.Add(EdiErrorFactory.Snip4Line.CreateInvalidHL02DependentMustReferenceParent(segment));
                            }
                            break;
                        case "20":
                            break;
                        default:
                            Errors.Add(EdiErrorFactory.Snip4Line.CreateInvalidHL03Value(segment));
                            break;
                    }

                    LastHL01 = HL01;
                    LastHL02 = HL02;
                    LastHL03 = HL03;
                    LastHL04 = HL04;
                }
            }
            // The ignore list applies to both the legacy base errors and the HL pass.
            Errors.FilterOn(IgnoredErrorCodes);
        }
    }
}
