/*
 * Validates interchanges against the 006020X316 transaction set standard. The static constructor
 * calls LoadAPF once for this type. LoadAPF loads the standard, adds its first segment to the GS
 * standard's expected-after lists and adds GE to those of its last segment, then builds the loop
 * tree. Every instance reads these shared statics. A validation run does the base checks and then
 * drops errors whose codes are on the ignore list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IxreNix.DaldeLio.EDI_Components;

namespace DaldeLio
{
    public class Validator_6020X316 : Validator
    {
        internal static Dictionary<CommonSegmentEnum, SegmentStandard> CommonSegmentStandards;
        /// <summary>
        /// All instances share this one standard; LoadAPF appends to its segments' lists, so every
        /// instance sees the same linked objects.
        /// </summary>
        internal static TransactionSetStandard ts;
        public static LoopTreeRoot StandardLoopTreeRoot;
        static Validator_6020X316()
        {
            LoadAPF();
        }

        public static void LoadAPF()
        {
            Console.WriteLine("[Validator_6020X316] Loading APF...");
            APFFactory.Initialize(APFFileEnum.ClaimAttachments_6020X316, null);
            ts = APFFactory.GetOrInitialize<TransactionSetStandard>(APFFileEnum.ClaimAttachments_6020X316);

            // An exception thrown here runs inside the static constructor, so it surfaces as a
            // TypeInitializationException and the type cannot be used afterwards.
            if (ts == null)
                throw new Exception("Standard 006020X316 was not loaded correctly!");

            CommonSegmentStandards = CommonSegmentStandardFactory.GetSegmentStandardDictionary(CommonSegmentStandardTypeEnum.ClaimAttachments_6020X316);
            // The ID list and the object list are appended in pairs so that they stay in step;
            // First throws if the standard has no segments.
            CommonSegmentStandards[CommonSegmentEnum.GS].PreExpectedSegmentsIdsAfter.Add(ts.AllSegments.First().UniqueId);
            CommonSegmentStandards[CommonSegmentEnum.GS].PreExpectedSegmentsAfter.Add(ts.AllSegments.First());

            var STSegment = ts.AllSegments.First(s => s.ID == "ST");
            var SESegment = ts.AllSegments.Last(s => s.ID == "SE");
            SESegment.PreExpectedSegmentsIdsAfter.Add(STSegment.UniqueId);
            SESegment.PreExpectedSegmentsAfter.Add(STSegment);
            // The GE standard is linked to the last segment in the standard, which need not be the
            // SE found above.
            ts.AllSegments.Last().PreExpectedSegmentsAfter.Add(CommonSegmentStandards[CommonSegmentEnum.GE]);
            ts.AllSegments.Last().PreExpectedSegmentsIdsAfter.Add(CommonSegmentStandards[CommonSegmentEnum.GE].UniqueId);

            // The current root is passed in, and it is null on the first load.
            StandardLoopTreeRoot = GenerateLoopTreeRoot(ts, StandardLoopTreeRoot);
        }

        public Validator_6020X316(Interchange interchange, IEnumerable<string> ignoredErrorCodes)
        {
            // Each instance starts with empty run state and its own error list, and takes its
            // separators from the interchange being validated.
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
            // Filtering after the base run removes ignored codes from every error that run added.
            Errors.FilterOn(IgnoredErrorCodes);
        }

        public override void ValidateInterchangeLegacy()
        {
            base.ValidateInterchangeLegacy();
            Errors.FilterOn(IgnoredErrorCodes);
        }
    }
}
