/*
 * Validates 270 eligibility requests against the 005010X279 standard. The static constructor runs
 * LoadAPF, which loads the standard, links its first and last segments to the GS and GE standards
 * and builds a loop tree; each instance copies these shared statics together with the
 * interchange's separators. After the base checks, ValidateHL checks HL numbering and the order of
 * levels 20, 21, 22 and 23 in each transaction set. Validate270Transaction then splits each set
 * into HL loops, runs checks for each level and requires an EQ segment. Ignored error codes are
 * filtered out last, so the filter removes errors from all three passes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IxreNix.DaldeLio.EDI_Components;

namespace DaldeLio
{
    public class Validator_EligibilityRequest_5010X279 : Validator
    {
        internal static Dictionary<CommonSegmentEnum, SegmentStandard> CommonSegmentStandards;
        internal static TransactionSetStandard ts;
        public static LoopTreeRoot StandardLoopTreeRoot;
        static Validator_EligibilityRequest_5010X279()
        {
            LoadAPF();
        }

        public static void LoadAPF()
        {
            Console.WriteLine("[EligibilityRequest_5010X279] Loading APF...");
            APFFactory.Initialize(APFFileEnum.EligibilityRequest_5010X279A1, null);
            ts = APFFactory.GetOrInitialize<TransactionSetStandard>(APFFileEnum.EligibilityRequest_5010X279A1);

            // Throwing inside the static constructor makes the type fail to initialise for the
            // rest of the process.
            if (ts == null)
                throw new Exception("Standard 005010X279 was not loaded correctly!");

            CommonSegmentStandards = CommonSegmentStandardFactory.GetSegmentStandardDictionary(CommonSegmentStandardTypeEnum.EligibilityRequest_5010X279A1);
            // Both lists receive the first segment of the standard so that they stay paired.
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

        public Validator_EligibilityRequest_5010X279(Interchange interchange, IEnumerable<string> ignoredErrorCodes)
        {
            // Each instance gets fresh run state and a new error list, but it shares the static
            // standard objects with every other instance.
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
            // The HL pass runs before the loop pass, and filtering comes last so that one ignore
            // list covers the base checks and both passes.
            ValidateHL();
            Validate270Transaction();
            Errors.FilterOn(IgnoredErrorCodes);
        }

        public override void ValidateInterchangeLegacy()
        {
            base.ValidateInterchangeLegacy();
            ValidateHL();
            Validate270Transaction();
            Errors.FilterOn(IgnoredErrorCodes);
        }
        /// <summary>
        /// Walks each transaction set's HL segments in order, keeping the previous HL's values and
        /// the HL01 of the latest 22. Example: HL*1**20*1, HL*2*1*21*1, HL*3*2*22*1, HL*4*3*23*0
        /// raises nothing; with the last HL02 changed to 2, that HL raises the dependent-parent
        /// error.
        /// </summary>
        public void ValidateHL()
        {
            foreach (var ts in Interchange.FunctionalGroups.SelectMany(fg => fg.TransactionSets))
            {
                // Null marks the first HL of the set; the trackers reset for every set.
                string? prevHL01 = null;
                string lastHL02 = null;
                string lastHL03 = null;
                string currentParentHL01 = null;

                foreach (var segment in ts.Segments.Where(s => s.ID == "HL"))
                {
                    var hl01 = segment[1].ToString();
                    var hl02 = segment[2].ToString();
                    var hl03 = segment[3].ToString();
                    var hl04 = segment[4].ToString();

                    // A non-numeric HL01, or one below 1, skips the sequence checks but still
                    // becomes prevHL01. The next HL then fails to parse it and is reported out of
                    // sequence, so "A" followed by "2" gives one error each.
                    if (!int.TryParse(hl01, out int hl01Int) || hl01Int < 1)
                    {
                        Errors.Add(EdiErrorFactory.Snip4Line.CreateHL01NonNumericOrNonPositiveViolation(segment));
                    }
                    else if (prevHL01 != null && (!int.TryParse(prevHL01, out int prevHL01Int) || hl01Int != prevHL01Int + 1))
                    {
                        Errors.Add(EdiErrorFactory.Snip4Line.CreateHL01NotInSequenceViolation(segment));
                    }
                    else if (prevHL01 == null && hl01Int != 1)
                    {
                        Errors.Add(EdiErrorFactory.Snip4Line.CreateFirstHL01DoesntStartAtOneViolation(segment));
                    }

                    switch (hl03)
                    {
                        // A source level has no ordering rule in this pass.
                        case "20":
                            break;
                        case "21":
                            // Only the segment right before is compared, not HL02: a 21 follows the
                            // source or a previous receiver's subscriber or dependent levels.
                            if (lastHL03 != "20" && lastHL03 != "22" && lastHL03 != "23")
                            {
                                Errors.Add(EdiErrorFactory.Snip4Line.CreateInvalidHL02ReceiverMustReferenceSource(segment));
                            }
                            break;
                        case "22":
                            // A 23 right before is reported only when its HL02 points to this 22;
                            // a dependent of the previous subscriber may precede the next one.
                            if (lastHL03 == "23" && lastHL02 == hl01)
                            {
                                Errors.Add(EdiErrorFactory.Snip4Line.CreateInvalidHL03DependentPrecedesSubscriber(segment));
                            }
                            // Only a 22 changes the parent, so each 23 is compared with the latest
                            // subscriber; until the set's first 22 the parent is still null.
                            currentParentHL01 = hl01;
                            break;
                        case "23":
                            // A 23 must follow its 22 or another 23 of the same 22 (2000D repeats);
                            // the HL02 check below ties it to that 22.
                            if (lastHL03 != "22" && lastHL03 != "23")
                            {
                                Errors.Add(EdiErrorFactory.Snip4Line.CreateInvalidHL03OrphanDependent(segment));
                            }
                            // Any value other than "0", including an empty HL04, is reported.
                            if (hl04 != "0")
                            {
                                Errors.Add(EdiErrorFactory.Snip4Line.CreateInvalidHL04DependentCantHaveSubordinates(segment));
                            }
                            if (hl02 != currentParentHL01)
                            {
                                Errors.Add(EdiErrorFactory.Snip4Line.CreateInvalidHL02DependentMustReferenceParent(segment));
                            }
                            break;
                        default:
                            // Any other code is reported here, including an empty one, and the
                            // loop pass later dispatches nothing for that HL's loop.
                            Errors.Add(EdiErrorFactory.Snip4Line.CreateInvalidHL03Value(segment));
                            break;
                    }

                    // The trackers move on after every HL, including ones that raised errors, so
                    // each check compares with the HL directly before it.
                    prevHL01 = hl01;
                    lastHL02 = hl02;
                    lastHL03 = hl03;
                }
            }
        }

        /// <summary>
        /// Splits each set into loops that start at an HL and run until the next HL, then
        /// dispatches on that HL's HL03. Segments before the first HL join no loop because
        /// currentLoop is still null, and trailing segments fall into the last loop. Example: ST,
        /// BHT, HL(20), NM1, HL(21), NM1, SE gives the loops [HL, NM1] and [HL, NM1, SE].
        /// </summary>
        public void Validate270Transaction()
        {
            foreach (TransactionSet ts in Interchange.FunctionalGroups.SelectMany(fg => fg.TransactionSets))
            {
                List<List<Segment>> hlLoops = new List<List<Segment>>();
                List<Segment>? currentLoop = null;

                foreach (var segment in ts.Segments)
                {
                    if (segment.ID == "HL")
                    {
                        if (currentLoop != null) hlLoops.Add(currentLoop);
                        currentLoop = new List<Segment>();
                    }
                    currentLoop?.Add(segment);
                }
                if (currentLoop != null && currentLoop.Count > 0) hlLoops.Add(currentLoop);

                foreach (var loop in hlLoops)
                {
                    // Every loop begins with its HL, so this returns the segment that opened the
                    // loop.
                    var hlSegment = loop.First(s => s.ID == "HL");
                    var hierarchyLevelCode = hlSegment[3].ToString();

                    switch (hierarchyLevelCode)
                    {
                        case "20":
                            Validate2000ALoop(loop);
                            break;
                        case "21":
                            Validate2000BLoop(loop);
                            break;
                        case "22":
                            Validate2000CLoop(loop);
                            break;
                        case "23":
                            Validate2000DLoop(loop);
                            break;
                    }
                }

                // Reported against the first HL, or against the first segment of a set with no HL.
                if (!ts.Segments.Any(s => s.ID == "EQ"))
                {
                    // A single EQ anywhere in the set satisfies this check; the code does not look
                    // at which loop holds it.
                    Errors.Add(EdiErrorFactory.Snip4Line.CreateMissingMandatoryEQSegmentViolation(ts.Segments.FirstOrDefault(s => s.ID == "HL") ?? ts.Segments.First()));
                }
            }
        }

        private void Validate2000ALoop(List<Segment> loop)
        {
        }

        /// <summary>
        /// The loop runs until the next HL, so the REFs in its nested name loop are included;
        /// loopId only labels the error.
        /// </summary>
        private void Validate2000BLoop(List<Segment> loop)
        {
            // Validate 2000B loop
            ValidateUniqueREF01InLoop(loop, "2100B");
        }

        private void Validate2000CLoop(List<Segment> loop)
        {
            // Validate 2000C loop
            ValidateTRN2000C(loop);
        }

        private void Validate2000DLoop(List<Segment> loop)
        {
            // Validate 2000D loop
            ValidateUniqueREF01InLoop(loop, "2100D");
        }

        /// <summary>
        /// Compares only REF01, with ordinal, case-sensitive matching. REF*SY*1 and REF*SY*2
        /// therefore clash, and three REF*SY segments give two errors. Each call starts a new set,
        /// so a duplicate that spans two loops is not reported.
        /// </summary>
        private void ValidateUniqueREF01InLoop(List<Segment> loop, string loopId)
        {
            HashSet<string> ref01Values = new HashSet<string>();
            foreach (var refSegment in loop.Where(s => s.ID == "REF"))
            {
                var ref01 = refSegment[1].ToString();
                if (!ref01Values.Add(ref01))
                {
                    Errors.Add(EdiErrorFactory.Snip4Line.CreateDuplicateREF01InLoop(refSegment, loopId));
                }
            }
        }

        /// <summary>
        /// A TRN in 2000C is reported when the subscriber is not the patient, that is when the 22 HL
        /// has child levels (HL04 = "1").
        /// </summary>
        private void ValidateTRN2000C(List<Segment> loop)
        {
            // Only the first TRN in the loop is examined, so a loop raises at most one error.
            var trnSegment = loop.FirstOrDefault(s => s.ID == "TRN");
            if (trnSegment != null)
            {
                // This loop was dispatched for code 22 and contains a single HL, so in practice
                // the test is whether HL04 is "1".
                var hlSegment = loop.FirstOrDefault(s => s.ID == "HL" && s[3].ToString() == "22" && s[4].ToString() == "1");
                if (hlSegment != null)
                {
                    Errors.Add(EdiErrorFactory.Snip4Line.CreateInvalidTRNIn2000CWhenSubscriberIsNotPatient(trnSegment));
                }
            }
        }
    }
}
