/*
 * Binds the shared Validator to the 005010X218 standard, held in static fields that every instance
 * of this class shares. The static constructor loads and links the standard once, before the type
 * is first used. Each instance then copies those statics and the interchange's separators into the
 * fields the base validation reads. After the base rules run, the collected errors are filtered on
 * the ignored codes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IxreNix.DaldeLio;
using IxreNix.DaldeLio.EDI_Components;

namespace DaldeLio;

public class Validator_5010X218 : Validator
{
    /// <summary>
    /// Holds standards for envelope segments such as GS and GE, taken from the factory for this
    /// standard.
    /// </summary>
    internal static Dictionary<CommonSegmentEnum, SegmentStandard> CommonSegmentStandards;
    internal static TransactionSetStandard ts;
    // Static constructor - runs once per process
    static Validator_5010X218()
    {
        LoadAPF();
    }
    public static void LoadAPF()
    {
        Console.WriteLine("[Validator_5010X218] Loading APF...");
        APFFactory.Initialize(APFFileEnum.PremiumPayment_5010X218);
        // An exception thrown here inside the static constructor surfaces as a type initialization
        // failure on first use of the class.
        ts = APFFactory.GetOrInitialize<TransactionSetStandard>(APFFileEnum.PremiumPayment_5010X218);
        if (ts == null)
            throw new Exception("Standard 005010X218 was not loaded correctly!");
        CommonSegmentStandards = CommonSegmentStandardFactory.GetSegmentStandardDictionary(CommonSegmentStandardTypeEnum.PremiumPayment_5010X218);
        // Letting the set standard's first segment follow GS links the group header into the
        // transaction set.
        CommonSegmentStandards[CommonSegmentEnum.GS].PreExpectedSegmentsIdsAfter.Add(ts.AllSegments.First().UniqueId);
        CommonSegmentStandards[CommonSegmentEnum.GS].PreExpectedSegmentsAfter.Add(ts.AllSegments.First());
        
        var stStandard = ts.AllSegments.FirstOrDefault(s => string.Equals(s?.ID, "ST", StringComparison.Ordinal));
        var seStandard = ts.AllSegments.LastOrDefault(s => string.Equals(s?.ID, "SE", StringComparison.Ordinal));
        if (stStandard == null || seStandard == null)
            throw new Exception("Standard 005010X218 is missing required ST/SE segments after load.");

        // Use non-null mutable lists defensively (some loaders may leave these null)
        if (seStandard.PreExpectedSegmentsIdsAfter == null) seStandard.PreExpectedSegmentsIdsAfter = new List<string>();
        if (seStandard.PreExpectedSegmentsAfter == null) seStandard.PreExpectedSegmentsAfter = new List<SegmentStandard>();

        // Letting ST follow SE allows several transaction sets in one group.
        seStandard.PreExpectedSegmentsIdsAfter.Add(stStandard.UniqueId);
        seStandard.PreExpectedSegmentsAfter.Add(stStandard);
        
        var lastSegmentStandard = ts.AllSegments.LastOrDefault();
        if (lastSegmentStandard == null) throw new Exception("Standard 005010X218 has no segments after load.");
        if (lastSegmentStandard.PreExpectedSegmentsAfter == null) lastSegmentStandard.PreExpectedSegmentsAfter = new List<SegmentStandard>();
        if (lastSegmentStandard.PreExpectedSegmentsIdsAfter == null) lastSegmentStandard.PreExpectedSegmentsIdsAfter = new List<string>();

        // Letting GE follow the standard's final segment closes the group.
        lastSegmentStandard.PreExpectedSegmentsAfter.Add(CommonSegmentStandards[CommonSegmentEnum.GE]);
        lastSegmentStandard.PreExpectedSegmentsIdsAfter.Add(CommonSegmentStandards[CommonSegmentEnum.GE].UniqueId);
        
        // The loop tree is built only after these links are added.
        StandardLoopTreeRoot = GenerateLoopTreeRoot(ts, StandardLoopTreeRoot);
    }
    public static LoopTreeRoot StandardLoopTreeRoot;
    public Validator_5010X218(Interchange interchange, IEnumerable<string> ignoredErrorCodes)
    {
        // Per-run state starts empty, while the standards are shared references to the statics, so
        // a change to them reaches every instance.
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
    
    /// <summary>
    /// Runs synchronously, and an exception from a check reaches the caller. Ignored codes are
    /// filtered only after all rules have run.
    /// </summary>
    public override void ValidateInterchange()
    {
        base.ValidateInterchange();
        Errors.FilterOn(IgnoredErrorCodes);
    }

    public override void ValidateInterchangeLegacy()
    {
        base.ValidateInterchangeLegacy();
        Errors.FilterOn(IgnoredErrorCodes);
    }
}
