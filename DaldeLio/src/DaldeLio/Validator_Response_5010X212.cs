using DaldeLio.CommonSegments;
using IxreNix.DaldeLio.EDI_Components;
using System;
using System.Collections.Generic;
using System.Linq;

namespace DaldeLio
{
    /// <summary>
    /// Aurora provided validation rule definitions that are not derived from the APF.
    /// </summary>
    public class Validator_Response_5010X212 : Validator
    {

        //Access common segment standards to build standard segment members
        internal static Dictionary<CommonSegmentEnum, SegmentStandard> CommonSegmentStandards;

        /// <summary>
        /// Static state shared by all instances and filled once by LoadAPF.
        /// </summary>
        internal static TransactionSetStandard ts;
        //Standard loop tree from APF
        public static LoopTreeRoot StandardLoopTreeRoot;


        /// <summary>
        /// Runs once per type so all instances share one standard and one loop tree.
        /// </summary>
        static Validator_Response_5010X212()
        {

            LoadAPF();

        }

        /// <summary>
        /// Appends to the shared envelope standards, so repeated calls add duplicates.
        /// </summary>
        public static void LoadAPF()
        {
            Console.WriteLine("[Validator_Response_5010X212] Loading APF...");

            // Initialize must precede GetOrInitialize so the claim-status response standard is
            // present.
            APFFactory.Initialize(APFFileEnum.ClaimStatusResponse_5010X212, null);
            ts = APFFactory.GetOrInitialize<TransactionSetStandard>(APFFileEnum.ClaimStatusResponse_5010X212);

            // Stops type initialization when the standard is missing, since later steps
            // dereference ts.
            if (ts == null)
                throw new System.Exception("Validator_Response_5010X212 was not loaded correctly!");


            // Envelope standards for the response, later linked to the transaction's first and
            // last segments.
            CommonSegmentStandards = CommonSegmentStandardFactory.GetSegmentStandardDictionary(CommonSegmentStandardTypeEnum.ClaimStatusResponse_5010X212);


            //Pre-add all standard segments that may not be explicitly set in the APF (But will always be required)
            CommonSegmentStandards[CommonSegmentEnum.GS].PreExpectedSegmentsIdsAfter.Add(ts.AllSegments.First().UniqueId);
            // GS is followed by the transaction's first segment, registered by id and by object.
            CommonSegmentStandards[CommonSegmentEnum.GS].PreExpectedSegmentsAfter.Add(ts.AllSegments.First());

            // Throws when there is no ST; the next line throws when there is no SE.
            SegmentStandard StartSegmentStandard = ts.AllSegments.First(s => s.ID == "ST");
            SegmentStandard EndSegmentStandard = ts.AllSegments.Last(s => s.ID == "SE");

            // Lets a new ST follow SE in the same functional group.
            EndSegmentStandard.PreExpectedSegmentsIdsAfter.Add(StartSegmentStandard.UniqueId);
            EndSegmentStandard.PreExpectedSegmentsAfter.Add(StartSegmentStandard);
            // GE is expected after the last transaction segment, registered by object and by id.
            ts.AllSegments.Last().PreExpectedSegmentsAfter.Add(CommonSegmentStandards[CommonSegmentEnum.GE]);
            ts.AllSegments.Last().PreExpectedSegmentsIdsAfter.Add(CommonSegmentStandards[CommonSegmentEnum.GE].UniqueId);


            //Generates the standard loops (Always has to be called last)
            StandardLoopTreeRoot = GenerateLoopTreeRoot(ts, StandardLoopTreeRoot);
        }


        /// <summary>
        /// The interchange must be non-null because its separators are read here.
        /// </summary>
        public Validator_Response_5010X212(Interchange interchange, IEnumerable<string> ignoredErrorCodes = null) : base()
        {

            // Each instance starts with empty errors and counts.
            LastSegmentIndex = 0;
            Errors = new List<EdiError>();
            ProcessedCounts = new Dictionary<string, int>();


            this.Interchange = interchange;
            LastLx = 0;
            // Separators follow the parsed file's delimiters.
            RS = interchange.RS;
            ES = interchange.ES;
            CS = interchange.CS;
            SS = interchange.SS;

            // Shares the static standards with the base class by reference.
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
