using DaldeLio.CommonSegments;
using IxreNix.DaldeLio.EDI_Components;
using System;
using System.Collections.Generic;
using System.Linq;

/******************************************
*  Validator_Request_5010X217 class is used for
*  Validation Rules & Data   
*******************************************/
namespace DaldeLio
{
    /// <summary>
    /// Aurora provided validation rule definitions that are not derived from the APF.
    /// </summary>
    public class Validator_Request_5010X217 : Validator
    {
        //Access common segment standards to build standard segment members
        internal static Dictionary<CommonSegmentEnum, SegmentStandard> CommonSegmentStandards;

        /// <summary>
        /// Static state shared by every instance of this validator, filled once by LoadAPF.
        /// </summary>
        internal static TransactionSetStandard ts;
        //Standard loop tree from APF
        public static LoopTreeRoot StandardLoopTreeRoot;


        /// <summary>
        /// The static constructor runs LoadAPF once, before first use, so every instance shares one
        /// loaded standard and loop tree.
        /// </summary>
        static Validator_Request_5010X217()
        {

            LoadAPF();

        }

        /// <summary>
        /// Appends to the shared GS, GE and SE standards, so calling this again adds duplicate
        /// entries.
        /// </summary>
        public static void LoadAPF()
        {
            Console.WriteLine("[Validator_Request_5010X217] Loading APF...");

            // Initialize must come before GetOrInitialize so the service-review request standard
            // exists when fetched.
            APFFactory.Initialize(APFFileEnum.ServiceReview_5010X217_Request, null);
            ts = APFFactory.GetOrInitialize<TransactionSetStandard>(APFFileEnum.ServiceReview_5010X217_Request);
            // A null standard aborts type initialization, since every later step dereferences ts.
            if (ts == null)
                throw new System.Exception("Validator_Request_5010X217 was not loaded correctly!");


            // Loaded after ts because the links below join these envelope standards to the
            // transaction's first and last segments.
            CommonSegmentStandards = CommonSegmentStandardFactory.GetSegmentStandardDictionary(CommonSegmentStandardTypeEnum.ServiceReview_5010X217_Request);

            //Pre-add all standard segments that may not be explicitly set in the APF (But will always be required)
            CommonSegmentStandards[CommonSegmentEnum.GS].PreExpectedSegmentsIdsAfter.Add(ts.AllSegments.First().UniqueId);
            // GS must be followed by the transaction's first segment, registered both by id and by
            // object.
            CommonSegmentStandards[CommonSegmentEnum.GS].PreExpectedSegmentsAfter.Add(ts.AllSegments.First());
            // GE is expected after the last segment; its id is added further down.
            ts.AllSegments.Last().PreExpectedSegmentsAfter.Add(CommonSegmentStandards[CommonSegmentEnum.GE]);

            // First throws when no ST exists, and Last below throws when no SE exists.
            SegmentStandard StartSegmentStandard = ts.AllSegments.First(s => s.ID == "ST");
            SegmentStandard EndSegmentStandard = ts.AllSegments.Last(s => s.ID == "SE");

            // SE links back to ST so several transaction sets can follow one another in a group.
            EndSegmentStandard.PreExpectedSegmentsIdsAfter.Add(StartSegmentStandard.UniqueId);
            EndSegmentStandard.PreExpectedSegmentsAfter.Add(StartSegmentStandard);
            // Keeps the id list matched with the GE object link added above.
            ts.AllSegments.Last().PreExpectedSegmentsIdsAfter.Add(CommonSegmentStandards[CommonSegmentEnum.GE].UniqueId);

            //Generates the standard loops (Always has to be called last)
            StandardLoopTreeRoot = GenerateLoopTreeRoot(ts, StandardLoopTreeRoot);
        }

        /// <summary>
        /// The interchange must be non-null because its separators are read here.
        /// </summary>
        public Validator_Request_5010X217(Interchange interchange, IEnumerable<string> ignoredErrorCodes = null) : base()
        {

            // Per-run state starts empty for each instance.
            LastSegmentIndex = 0;
            Errors = new List<EdiError>();
            ProcessedCounts = new Dictionary<string, int>();


            this.Interchange = interchange;
            LastLx = 0;
            // Delimiters are taken from the parsed interchange itself.
            RS = interchange.RS;
            ES = interchange.ES;
            CS = interchange.CS;
            SS = interchange.SS;

            // The base class receives references to the shared static standards.
            ValidatorTs = ts;
            ValidatorCommonSegmentStandards = CommonSegmentStandards;
            ValidatorStandardLoopTreeRoot = StandardLoopTreeRoot;

            // When this is null, no error codes are filtered.
            this.IgnoredErrorCodes = ignoredErrorCodes;

        }

        /// <summary>
        /// Most current Interchange validation workflow.
        /// Use this instead of ValidateInterchangeLegacy()
        /// </summary>
        public override void ValidateInterchange()
        {
 
            //Schedules work based on the standard loops that are pre-defined in the Vaidation classes.
            base.ValidateInterchange();

            //Removes ignored error codes
            Errors.FilterOn(this.IgnoredErrorCodes);

        }

        /// <summary>
        /// Use this instead of ValidateInterchange()
        /// </summary>
        public override void ValidateInterchangeLegacy()
        {

            //Schedules work based on the standard loops that are pre-defined in the Vaidation classes.
            base.ValidateInterchangeLegacy();

            //Removes ignored error codes
            Errors.FilterOn(this.IgnoredErrorCodes);
        }






    }
}
