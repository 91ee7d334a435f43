using DaldeLio.CommonSegments;
using IxreNix.DaldeLio.EDI_Components;
using System;
using System.Collections.Generic;
using System.Linq;

/******************************************
*  Validator_Request_5010X212 class is used for
*  Validation Rules & Data   
*******************************************/
namespace DaldeLio
{
    /// <summary>
    /// Aurora provided validation rule definitions that are not derived from the APF.
    /// </summary>
    public class Validator_Request_5010X212 : Validator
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
        /// The static constructor runs LoadAPF once, before first use of the type, so every
        /// instance shares one loaded standard and loop tree.
        /// </summary>
        static Validator_Request_5010X212()
        {
           

            LoadAPF();

        }

        /// <summary>
        /// Mutates the shared GS, GE and SE standards by appending to their expected-after lists,
        /// so a second call adds the same entries again.
        /// </summary>
        public static void LoadAPF()
        {

            Console.WriteLine("[Validator_Request_5010X212] Loading APF...");

            // Initialize must run before GetOrInitialize so the claim-status request standard is
            // present when it is fetched.
            APFFactory.Initialize(APFFileEnum.ClaimStatusRequest_5010X212, null);
            ts = APFFactory.GetOrInitialize<TransactionSetStandard>(APFFileEnum.ClaimStatusRequest_5010X212);

            // A missing standard stops type initialization here, since every later step
            // dereferences ts.
            if (ts == null)
                throw new System.Exception("Validator_Request_5010X212 was not loaded correctly!");


            // Taken after ts is loaded because the next steps link these envelope standards to the
            // transaction's first and last segments.
            CommonSegmentStandards = CommonSegmentStandardFactory.GetSegmentStandardDictionary(CommonSegmentStandardTypeEnum.ClaimStatusRequest_5010X212);

            //Pre-add all standard segments that may not be explicitly set in the APF (But will always be required)
            CommonSegmentStandards[CommonSegmentEnum.GS].PreExpectedSegmentsIdsAfter.Add(ts.AllSegments.First().UniqueId);
            // GS is then expected to be followed by the transaction's first segment, both by id
            // and by object.
            CommonSegmentStandards[CommonSegmentEnum.GS].PreExpectedSegmentsAfter.Add(ts.AllSegments.First());
            // GE is expected after the transaction's last segment; the matching id is added
            // further down.
            ts.AllSegments.Last().PreExpectedSegmentsAfter.Add(CommonSegmentStandards[CommonSegmentEnum.GE]);

            // First throws if the standard holds no ST, and Last below throws if it holds no SE.
            SegmentStandard StartSegmentStandard = ts.AllSegments.First(s => s.ID == "ST");
            SegmentStandard EndSegmentStandard = ts.AllSegments.Last(s => s.ID == "SE");

            // Linking SE back to ST lets a further transaction set start after SE in the same
            // group.
            EndSegmentStandard.PreExpectedSegmentsIdsAfter.Add(StartSegmentStandard.UniqueId);
            EndSegmentStandard.PreExpectedSegmentsAfter.Add(StartSegmentStandard);
            // Pairs with the object link to GE above so id and object lists stay matched.
            ts.AllSegments.Last().PreExpectedSegmentsIdsAfter.Add(CommonSegmentStandards[CommonSegmentEnum.GE].UniqueId);

            //Generates the standard loops (Always has to be called last)
            StandardLoopTreeRoot = GenerateLoopTreeRoot(ts, StandardLoopTreeRoot);



        }

        /// <summary>
        /// The interchange must not be null, because its separators are read here.
        /// </summary>
        public Validator_Request_5010X212(Interchange interchange, IEnumerable<string> ignoredErrorCodes = null) : base()
        {

            // Per-run state is reset so each instance validates from a clean start.
            LastSegmentIndex = 0;
            Errors = new List<EdiError>();
            ProcessedCounts = new Dictionary<string, int>();


            this.Interchange = interchange;

            LastLx = 0;
            // Separators come from the interchange so parsing follows the file's own delimiters.
            RS = interchange.RS;
            ES = interchange.ES;
            CS = interchange.CS;
            SS = interchange.SS;

            // Points the base class at this type's shared static standards; they are not copied.
            ValidatorTs = ts;
            ValidatorCommonSegmentStandards = CommonSegmentStandards;
            ValidatorStandardLoopTreeRoot = StandardLoopTreeRoot;

            // Null means no error codes are filtered out.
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
