/*
 * Binds the shared Validator to the 005010X220 enrollment standard and adds checks comparing each
 * transaction set's QTY header counts with its INS member segments. The static constructor loads
 * and links the standard once, and each instance copies those statics and the interchange's
 * separators into the base fields. Both validation entry points run the base rules, then the QTY
 * checks, then filter the collected errors on the ignored codes, so QTY errors can be ignored too.
 */
using System.Collections.Generic;
using System.Linq;
using IxreNix.DaldeLio;
using IxreNix.DaldeLio.EDI_Components;

namespace DaldeLio;

using System;
public class Validator_5010X220 : Validator
{
    internal static Dictionary<CommonSegmentEnum, SegmentStandard> CommonSegmentStandards;
    internal static TransactionSetStandard ts;
    static Validator_5010X220()
    {
        LoadAPF();
    }
    public static void LoadAPF()
    {
        Console.WriteLine("[Validator_5010X220] Loading APF...");
        APFFactory.Initialize(APFFileEnum.Enrollment_5010X220A1);
        ts = APFFactory.GetOrInitialize<TransactionSetStandard>(APFFileEnum.Enrollment_5010X220A1);
        if (ts == null)
            throw new Exception("Standard 005010X220 was not loaded correctly!");
        CommonSegmentStandards = CommonSegmentStandardFactory.GetSegmentStandardDictionary(CommonSegmentStandardTypeEnum.Enrollment_5010X220);
        CommonSegmentStandards[CommonSegmentEnum.GS].PreExpectedSegmentsIdsAfter.Add(ts.AllSegments.First().UniqueId);
        CommonSegmentStandards[CommonSegmentEnum.GS].PreExpectedSegmentsAfter.Add(ts.AllSegments.First());
        // First and Last throw when no ST or SE segment is present, which fails the type's
        // initialization.
        var stStandard = ts.AllSegments.First(s => s.ID == "ST");
        var seStandard = ts.AllSegments.Last(s => s.ID == "SE");
        // Letting ST follow SE allows several sets in one group, and letting GE follow the
        // standard's last segment closes the group.
        seStandard.PreExpectedSegmentsIdsAfter.Add(stStandard.UniqueId);
        seStandard.PreExpectedSegmentsAfter.Add(stStandard);
        ts.AllSegments.Last().PreExpectedSegmentsAfter.Add(CommonSegmentStandards[CommonSegmentEnum.GE]);
        ts.AllSegments.Last().PreExpectedSegmentsIdsAfter.Add(CommonSegmentStandards[CommonSegmentEnum.GE].UniqueId);
        
        // The loop tree is built only after these links are added.
        StandardLoopTreeRoot = GenerateLoopTreeRoot(ts, StandardLoopTreeRoot);
    }
    public static LoopTreeRoot StandardLoopTreeRoot;
    /// <summary>
    /// Starts each run with empty errors and counts, and points the base at the shared static
    /// standard and loop tree.
    /// </summary>
    public Validator_5010X220(Interchange interchange, IEnumerable<string> ignoredErrorCodes)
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
        // Runs after the base validation.
        ValidateQTYs();
        
        Errors.FilterOn(IgnoredErrorCodes);
    }

    public override void ValidateInterchangeLegacy()
    {
        base.ValidateInterchangeLegacy();
        // The legacy entry point applies the same QTY checks and filtering after its own base
        // pass.
        ValidateQTYs();
        Errors.FilterOn(IgnoredErrorCodes);
    }

    /// <summary>
    /// The QTY checks apply separately within each transaction set.
    /// </summary>
    private void ValidateQTYs()
    {
        foreach (var set in Interchange.FunctionalGroups.SelectMany(fg => fg.TransactionSets))
        {
            // Where is lazy, so each later use of QTYs, including the count check below, scans the
            // set's segments again.
            var QTYs = set.Segments.Where(s => s.ID == "QTY");

            foreach (var QTY in QTYs)
            {
                // A blank or non-numeric QTY02 is left to the base pass's error, with no count check.
                if (!Int32.TryParse(QTY[2], out var qty02))
                {
                    continue;
                }

                // QTY01 picks the count: DT counts INS with INS01 N, ET counts INS01 Y, and TO
                // counts every INS. Other qualifiers are not checked. For example, INS Y, INS N
                // and INS N give ET 1, DT 2 and TO 3, so QTY DT 2 passes and QTY DT 3 is reported
                // with 3 and 2.
                switch (QTY[1])
                {
                    case "DT":
                    {
                        // Counting spans the whole transaction set, not only the segments after
                        // the QTY.
                        var dtCounts = set.Segments.Count(s => s.ID == "INS" && s[1] == "N");
                        if (qty02 != dtCounts)
                        {
                            Errors.Add(
                                EdiErrorFactory.Snip3Line.Enrollments.CreateQTYIncorrectNumberOfDependentsError(QTY,
                                    qty02, dtCounts));
                        }
                        break;
                    }  
                    case "ET":
                    {
                        var etCounts = set.Segments.Count(s => s.ID == "INS" && s[1] == "Y");
                        if (qty02 != etCounts)
                        {
                            Errors.Add(EdiErrorFactory.Snip3Line.Enrollments.CreateQTYIncorrectNumberOfEmployeesError(QTY, qty02, etCounts));
                        }
                        break;
                    }  
                    case "TO":
                    {
                        var toCounts = set.Segments.Count(s => s.ID == "INS");
                        if (qty02 != toCounts)
                        {
                            Errors.Add(
                                EdiErrorFactory.Snip3Line.Enrollments.CreateQTYIncorrectNumberOfMembersError(QTY,
                                    qty02, toCounts));
                        }
                        break;
                    }  
                }
                
            }
            
            // The total is cross-checked only when exactly three QTYs are present. For example, TO
            // 5 against ET 2 plus DT 3 passes, while TO 6 fails; it is skipped when one of the three
            // does not parse or the three QTYs do not include TO, DT and ET.
            if (QTYs.Count() == 3)
            {
                // Only the first QTY with each qualifier is read, and a missing qualifier gives
                // null here, which fails to parse.
                var QTYTO = QTYs.FirstOrDefault(s => s[1] == "TO")?[2];
                var QTYDT = QTYs.FirstOrDefault(s => s[1] == "DT")?[2];
                var QTYET = QTYs.FirstOrDefault(s => s[1] == "ET")?[2];
                if (Int32.TryParse(QTYTO, out var to) && Int32.TryParse(QTYDT, out var dt) && Int32.TryParse(QTYET, out var et)
                    && to != dt + et)
                {
                    // The error is tied to the TO segment and passes the parsed DT, ET and TO
                    // values in that order.
                    Errors.Add(
                        EdiErrorFactory.Snip3Line.Enrollments
                            .CreateQTYEmployeesAndDependentsTotalMismatchError(QTYs.First(s => s[1] == "TO"),
                                dt, et, to));
                }
            }
        }
    }
}
