using DaldeLio.CommonSegments;
using IxreNix.DaldeLio.EDI_Components;
using System;
using System.Collections.Generic;
using System.Linq;

/******************************************
*  Validator_Response_5010X217 class is used for
*  Validation Rules & Data   
*******************************************/
namespace DaldeLio
{
    /// <summary>
    /// Aurora provided validation rule definitions that are not derived from the APF.
    /// </summary>
    public class Validator_Response_5010X217 : Validator
    {
        //Access common segment standards to build standard segment members
        internal static Dictionary<CommonSegmentEnum, SegmentStandard> CommonSegmentStandards;

        /// <summary>
        /// Shared static state filled once by LoadAPF.
        /// </summary>
        internal static TransactionSetStandard ts;
        //Standard loop tree from APF
        public static LoopTreeRoot StandardLoopTreeRoot;


        /// <summary>
        /// Loads the standard once per type before first use.
        /// </summary>
        static Validator_Response_5010X217()
        {
            LoadAPF();
        }

        /// <summary>
        /// Appends to shared standards, so calling it again would duplicate the links.
        /// </summary>
        public static void LoadAPF()
        {
            Console.WriteLine("[Validator_Response_5010X217] Loading APF...");

            // Initialize must run before GetOrInitialize for the service-review response standard.
            APFFactory.Initialize(APFFileEnum.ServiceReview_5010X217_Response, null);
            ts = APFFactory.GetOrInitialize<TransactionSetStandard>(APFFileEnum.ServiceReview_5010X217_Response);

            // A missing standard aborts type initialization.
            if (ts == null)
                throw new System.Exception("Validator_Response_5010X217 was not loaded correctly!");


            // Envelope standards for this response type, linked below to the transaction's
            // segments.
            CommonSegmentStandards = CommonSegmentStandardFactory.GetSegmentStandardDictionary(CommonSegmentStandardTypeEnum.ServiceReview_5010X217_Response);


            //Pre-add all standard segments that may not be explicitly set in the APF (But will always be required)
            CommonSegmentStandards[CommonSegmentEnum.GS].PreExpectedSegmentsIdsAfter.Add(ts.AllSegments.First().UniqueId);
            // GS must be followed by the first transaction segment, registered by id and by
            // object.
            CommonSegmentStandards[CommonSegmentEnum.GS].PreExpectedSegmentsAfter.Add(ts.AllSegments.First());

            // Throws when ST is absent; the next line throws when SE is absent.
            SegmentStandard StartSegmentStandard = ts.AllSegments.First(s => s.ID == "ST");
            SegmentStandard EndSegmentStandard = ts.AllSegments.Last(s => s.ID == "SE");

            // Allows another transaction set to start after SE.
            EndSegmentStandard.PreExpectedSegmentsIdsAfter.Add(StartSegmentStandard.UniqueId);
            EndSegmentStandard.PreExpectedSegmentsAfter.Add(StartSegmentStandard);
            // GE follows the last transaction segment, registered by object and by id.
            ts.AllSegments.Last().PreExpectedSegmentsAfter.Add(CommonSegmentStandards[CommonSegmentEnum.GE]);
            ts.AllSegments.Last().PreExpectedSegmentsIdsAfter.Add(CommonSegmentStandards[CommonSegmentEnum.GE].UniqueId);

            //Generates the standard loops (Always has to be called last)
            StandardLoopTreeRoot = GenerateLoopTreeRoot(ts, StandardLoopTreeRoot);
        }


        /// <summary>
        /// The interchange must be non-null; its separators are copied.
        /// </summary>
        public Validator_Response_5010X217(Interchange interchange, IEnumerable<string> ignoredErrorCodes = null) : base()
        {

            // Fresh per-run state for this instance.
            LastSegmentIndex = 0;
            Errors = new List<EdiError>();
            ProcessedCounts = new Dictionary<string, int>();


            this.Interchange = interchange;
            LastLx = 0;
            // Delimiters come from the interchange being validated.
            RS = interchange.RS;
            ES = interchange.ES;
            CS = interchange.CS;
            SS = interchange.SS;

            // References to the shared static standards, not copies.
            ValidatorTs = ts;
            ValidatorCommonSegmentStandards = CommonSegmentStandards;
            ValidatorStandardLoopTreeRoot = StandardLoopTreeRoot;

            // Null means no error codes are filtered.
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
