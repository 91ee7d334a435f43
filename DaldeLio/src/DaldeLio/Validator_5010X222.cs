/*
 * Sets up and runs validation for 005010X222 claim transaction sets. The static constructor loads
 * that standard once, lets its first segment follow GS, ST follow SE and GE follow its last
 * segment, and builds the loop tree. Each instance copies these shared statics into the base
 * fields. Both validate methods run the structural pass, then the inherited claim checks in a
 * fixed order, then filter out ignored error codes.
 */
using IxreNix.DaldeLio.EDI_Components;
using System.Collections.Generic;
using System.Linq;

namespace DaldeLio
{
    public class Validator_5010X222 : ClaimValidatorBase
    {
        /// <summary>
        /// Shared by all instances and filled by LoadAPF before any instance is built.
        /// </summary>
        internal static Dictionary<CommonSegmentEnum, SegmentStandard> CommonSegmentStandards;
        internal static TransactionSetStandard ts;

        public static LoopTreeRoot StandardLoopTreeRoot;
        /// <summary>
        /// Runs LoadAPF once per process; a failure there makes the type unusable for later calls.
        /// </summary>
        static Validator_5010X222() => LoadAPF();

        public static void LoadAPF()
        {
            System.Console.WriteLine("[Validator_5010X222] Loading APF...");

            APFFactory.Initialize(APFFileEnum.Claim_5010x222A1, null);
            ts = APFFactory.GetOrInitialize<TransactionSetStandard>(APFFileEnum.Claim_5010x222A1);
            if (ts == null) throw new System.Exception("Standard 005010X222 was not loaded correctly!");
            CommonSegmentStandards = CommonSegmentStandardFactory.GetSegmentStandardDictionary(CommonSegmentStandardTypeEnum.Claim_5010X222);
            // The id list and the object list are kept in step, so any new link is added to both.
            CommonSegmentStandards[CommonSegmentEnum.GS].PreExpectedSegmentsIdsAfter.Add(ts.AllSegments.First().UniqueId);

            CommonSegmentStandards[CommonSegmentEnum.GS].PreExpectedSegmentsAfter.Add(ts.AllSegments.First());

            SegmentStandard st = ts.AllSegments.First(s => s.ID == "ST");
            // Linking SE back to ST allows several transaction sets in one group.
            SegmentStandard se = ts.AllSegments.Last(s => s.ID == "SE");
            se.PreExpectedSegmentsIdsAfter.Add(st.UniqueId);
            se.PreExpectedSegmentsAfter.Add(st);


            ts.AllSegments.Last().PreExpectedSegmentsAfter.Add(CommonSegmentStandards[CommonSegmentEnum.GE]);
            ts.AllSegments.Last().PreExpectedSegmentsIdsAfter.Add(CommonSegmentStandards[CommonSegmentEnum.GE].UniqueId);

            StandardLoopTreeRoot = Validator.GenerateLoopTreeRoot(ts, StandardLoopTreeRoot);
        }

        /// <summary>
        /// Resets per-run state and points the base validator at this class's shared standard.
        /// </summary>
        public Validator_5010X222(Interchange interchange, IEnumerable<string> ignoredErrorCodes)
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
            base.ValidateInterchange();
            ValidateClaimBalancing();
            ValidateBillingProviderN3PO();
            ValidateCRCCounts();
            ValidateHLHierarchy();
            // Filtering last lets ignored codes suppress errors from every step above.
            Errors.FilterOn(IgnoredErrorCodes);
        }

        public override void ValidateInterchangeLegacy()
        {
            base.ValidateInterchangeLegacy();
            ValidateClaimBalancing();
            ValidateBillingProviderN3PO();
            ValidateCRCCounts();
            ValidateHLHierarchy();
            Errors.FilterOn(IgnoredErrorCodes);
        }
    }
}
