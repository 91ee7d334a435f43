/*
 * Adds claim-level checks to the shared Validator, and each check appends EdiError entries to the
 * inherited Errors list rather than throwing. Two checks walk the raw segments of every
 * transaction set in Interchange. One splits those segments into CLM-started groups and compares
 * each claim total with its service-line charges. The other reads HL segments in order to check
 * numbering, parent links and level codes, then makes a second pass pairing subscriber and
 * dependent levels with CLM segments. The remaining two checks walk nodes of FileLoopTreeRoot,
 * looking for PO-box wording in 2010AA N3 lines and too many CRC segments in 2400 loops; the four
 * checks share no state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using IxreNix.DaldeLio.EDI_Components;
using Segment = DaldeLio.Segment;

namespace DaldeLio;

public abstract class ClaimValidatorBase : Validator
{
    /// <summary>
    /// Reports one balancing error for each claim whose CLM02 differs from the sum of its service
    /// line charges, compared as exact decimals.
    /// </summary>
    public void ValidateClaimBalancing()
    {
        IEnumerable<TransactionSet> tsets = Interchange.FunctionalGroups.SelectMany(fg => fg.TransactionSets);

        foreach (var tset in tsets)
        {
            // Each inner list is one claim: a CLM segment followed by every segment up to the next
            // CLM or the end of the set, so trailing segments such as SE also land in the last
            // group.
            List<List<Segment>> loopSegments = [];

            List<Segment> currentLoop = null;

            // SkipWhile drops everything before the first CLM, so a set with no CLM yields no
            // groups and no balancing errors.
            foreach (var segment in tset.Segments.SkipWhile(s => s.ID != "CLM"))
            {
                if (segment.ID == "CLM")
                {
                    // A new CLM closes the previous group before starting its own.
                    if (currentLoop != null)
                    {
                        loopSegments.Add(currentLoop);
                    }

                    currentLoop = [];
                }

                currentLoop?.Add(segment);
            }

            // The last group has no following CLM to close it, so it is added here.
            if (currentLoop != null && currentLoop.Count > 0)
            {
                loopSegments.Add(currentLoop);
            }

            foreach (var loop in loopSegments)
            {
                // Each group starts with its CLM, so this finds that segment.
                var clmSegment = loop.First(s => s.ID == "CLM");
                // An empty or non-numeric CLM02 counts as zero, like a bad service line amount
                // below. The parse uses the current culture.
                Decimal.TryParse(clmSegment[2], out var clmAmt);
                var serviceLinesSum = new decimal();
                // Only SV1, SV2 and SV3 segments add to the sum; every other segment in the group
                // is ignored.
                foreach (var segment in loop.Where(segment => new List<string> { "SV1", "SV2", "SV3" }.Contains(segment.ID)))
                {
                    switch (segment.ID)
                    {
                        // SV1 and SV3 carry the charge in element 2 and SV2 carries it in element
                        // 3; a line whose amount does not parse adds nothing.
                        case "SV1":
                        case "SV3":
                            if (Decimal.TryParse(segment[2], out var sv1Amt))
                            {
                                serviceLinesSum += sv1Amt;
                            }

                            break;
                        case "SV2":
                            if (Decimal.TryParse(segment[3], out var sv2Amt))
                            {
                                serviceLinesSum += sv2Amt;
                            }

                            break;
                    }
                }

                // For example, CLM02 100.00 with SV1 amounts 60 and 40 balances, while 60 and 30
                // reports 100 against 90, quoting CLM01 in the error.
                if (serviceLinesSum != clmAmt)
                {
                    Errors.Add(EdiErrorFactory.Snip3Line.Claims.ClaimsBalancingError(clmSegment, clmSegment[1], clmAmt, serviceLinesSum));
                }
            }
        }
    }
    
    // Add rule for if any N3 values contain a term indicating it's a PO Box
    public void ValidateBillingProviderN3PO()
    {
        // Every 2010AA node anywhere in the tree is checked, but within each one only the first N3
        // segment is read.
        var all2010AA = FileLoopTreeRoot.GetAllLoopTreeNodes().Where(loop => loop.Data.ID == "2010AA");
        foreach (var twenty10AALoop in all2010AA)
        {
            if (twenty10AALoop.AllSegments.Any(seg => seg.Key.ID == "N3"))
            {
                var  n3Pair = twenty10AALoop.AllSegments.First(seg => seg.Key.ID == "N3");
                SegmentStandard n3Standard = n3Pair.Key;
                Segment n3Segment = n3Pair.Value;
                // The match is case-insensitive and a term must not touch a letter on either side,
                // so "lb" matches "LB 12" but not "ELBOW". Any hit in an address line is reported.
                var poTerms = new List<string> { "po box", "p.o. box", "p o box", "post office box",
                    "p.o.b.", "p.o", "p.o.", "lockbox", "lock box", "lb", "drawer" };
                // N3 01 is checked only when the segment has enough elements, and a hit names the
                // standard's first N3 element.
                if (n3Segment.Elements.Count() > 1 && poTerms.Any(poval => Regex.IsMatch(n3Segment[1].ToLower(), $"(?<![a-z]){Regex.Escape(poval)}(?![a-z])")))
                {
                    Errors.Add(EdiErrorFactory.Snip4Line.CreateSemanticRuleBillingProviderN3POError(n3Segment, 
                        n3Standard.Elements[0]));
                }
                // N3 02 is checked on its own, so a PO term in both lines gives two errors, the
                // second naming the standard's second element.
                if (n3Segment.Elements.Count() > 2 && poTerms.Any(poval => Regex.IsMatch(n3Segment[2].ToLower(), $"(?<![a-z]){Regex.Escape(poval)}(?![a-z])")))
                {
                    Errors.Add(EdiErrorFactory.Snip4Line.CreateSemanticRuleBillingProviderN3POError(n3Segment, 
                        n3Standard.Elements[1]));
                }
            }
        }
    }

    public void ValidateCRCCounts()
    {
        // At most one error is reported per 2400 loop: when the loop holds four or more CRC
        // segments, the error is tied to the first CRC.
        var all2400 = FileLoopTreeRoot.GetAllLoopTreeNodes().Where(loop => loop.Data.ID == "2400");
        foreach (var twenty400Loop in all2400)
        {
            try
            {
                if (twenty400Loop.AllSegments.Count(seg => seg.Key.ID == "CRC") > 3)
                {
                    var crcPair = twenty400Loop.AllSegments.First(s => s.Key.ID == "CRC");
                    Errors.Add(EdiErrorFactory.Snip4Line.CreateInvalidCRCSegmentsCountInTheSame2400Loop(crcPair.Value));
                }
            }
            catch (Exception ex)
            {
                // An exception while checking one loop is written to the console and the remaining
                // loops are still checked.
                Console.WriteLine(ex);
            }
        }
    }

    /// <summary>
    /// Makes two passes over every transaction set: the first checks each HL's numbering and parent
    /// links, the second checks that each subscriber or dependent level is followed by a claim.
    /// </summary>
    public void ValidateHLHierarchy()
    {
        var tsets = Interchange.FunctionalGroups.SelectMany(fg => fg.TransactionSets);

        foreach (var tset in tsets)
        {
            Boolean seen20 = false;
            // Holds the HL01 of every billing provider level (HL03 20) seen so far; a subscriber's
            // HL02 must match one of them.
            List<string> ids20 = new List<string>();
            string prevHL01 = "";
            string prevHL02 = "";
            string prevHL03 = "";
            string prevHL04 = "";
            string parentHL01 = "";
            string parentHL02 = "";
            string parentHL03 = "";
            string parentHL04 = "";
            // HL segments are read in file order. The prevHL01 to prevHL04 variables hold the previous
            // HL's elements, and the parentHL variables hold the most recent HL whose HL04 is 1.
            foreach (var hlSegment in tset.Segments.Where(s => s.ID == "HL"))
            {
                string hl01 = hlSegment[1].ToString();
                string hl02 = hlSegment[2].ToString();
                string hl03 = hlSegment[3].ToString();
                string hl04 = hlSegment[4].ToString();

                // The parent is updated before the checks below, so an HL with HL04 1 is already
                // its own recorded parent when its HL03 case runs.
                if (hl04 == "1")
                {
                    parentHL01 = hl01;
                    parentHL02 = hl02;
                    parentHL03 = hl03;
                    parentHL04 = hl04;
                }
                
                // HL01 must be "1" on the first HL and only there. An empty prevHL01 means no HL has
                // been seen yet in this set.
                if ((hl01 == "1" && prevHL01 != "") || (hl01 != "1" && prevHL01 == ""))
                {
                    Errors.Add(EdiErrorFactory.Snip4Line.CreateFirstHL01DoesntStartAtOneViolation(hlSegment));
                }
                
                int hlNum;
                if (!Int32.TryParse(hl01, out hlNum))
                {
                    Errors.Add(EdiErrorFactory.Snip4Line.CreateHL01NonNumericViolation(hlSegment));
                }
                else
                {
                    // Zero and negative numbers get their own error and skip the sequence check.
                    if (hlNum < 1)
                    {
                        Errors.Add(EdiErrorFactory.Snip4Line.CreateHL01NonPositiveViolation(hlSegment));
                    }
                    else
                    {
                        int prevNum;
                        // Each HL01 after the first must be exactly one more than the one before,
                        // so 1, 2, 4 reports the 4; when the previous HL01 was not numeric, the
                        // next value other than 1 is reported as well.
                        if (hlNum != 1 && (!Int32.TryParse(prevHL01, out prevNum) || hlNum - prevNum != 1))
                        {
                            Errors.Add(EdiErrorFactory.Snip4Line.CreateHL01NotInSequenceViolation(hlSegment));
                        }
                    }
                }
                
                switch (hl03)
                {
                    case "20":
                        ids20.Add(hl01);
                        seen20 = true;
                        break;
                    case "22":
                        // A subscriber that directly follows a subscriber with HL04 1 is reported
                        // as a place where a dependent was expected.
                        if (prevHL03 == "22" && prevHL04 == "1")
                        {
                            Errors.Add(EdiErrorFactory.Snip4Line.CreateInvalidHL03ExpectedDependent(hlSegment));
                        }
                        if (!ids20.Contains(hl02))
                        {
                            Errors.Add(EdiErrorFactory.Snip4Line.CreateInvalidHL02SubscriberMustReferenceBillingProviderHL(hlSegment));
                        }
                        break;
                    case "23":
                        // A dependent must sit under the latest HL with HL04 1, that parent must
                        // be a subscriber, its HL02 must name that parent's HL01, and its own HL04
                        // must be 0. For example, HL 3 with HL03 22 and HL04 1, then HL 4 with
                        // HL02 3, HL03 23 and HL04 0, passes all three.
                        if (parentHL03 != "22")
                        {
                            Errors.Add(EdiErrorFactory.Snip4Line.CreateInvalidHL03OrphanDependent(hlSegment));
                        }
                        if (hl04 != "0")
                        {
                            Errors.Add(EdiErrorFactory.Snip4Line.CreateInvalidHL04DependentCantHaveSubordinates(hlSegment));
                        }
                        if (hl02 != parentHL01)
                        {
                            Errors.Add(EdiErrorFactory.Snip4Line.CreateInvalidHL02DependentMustReferenceParent(hlSegment));
                        }
                        break;
                    default:
                        // Any HL03 other than 20, 22 or 23 is reported as an invalid level code.
                        Errors.Add(EdiErrorFactory.Snip4Line.CreateInvalidHL03Value(hlSegment));
                        break;
                }
                
                // Update tracking variables
                prevHL01 = hl01;
                prevHL02 = hl02;
                prevHL03 = hl03;
                prevHL04 = hl04;
            }
        }
        
        // Claim part
        foreach (var tset in tsets)
        {
            // hasClaim records whether a CLM has appeared since the last HL; prevLevel and
            // prevWasSubscriber describe that last HL.
            bool hasClaim = false;
            string prevLevel = "";
            bool prevWasSubscriber = false;
        
            foreach (var segment in tset.Segments)
            {
                if (segment.ID == "HL")
                {
                    string hl03 = segment[3].ToString();
                    string hl04 = segment[4].ToString();
                
                    // Each HL closes the level before it. After a subscriber, a new subscriber
                    // with no CLM in between is reported, and so is a dependent that comes after
                    // the subscriber's CLM. After a dependent with no CLM, the new HL reports that
                    // missing claim; after a billing provider level nothing is checked.
                    if (prevWasSubscriber)
                    {
                        // If moving from a subscriber to another subscriber without a claim, mark error
                        if (hl03 == "22" && !hasClaim)
                        {
                            Errors.Add(EdiErrorFactory.Snip4Line.CreateInvalidHLSubscriberWithout2300(segment));
                        }
                        if (hl03 == "23" && hasClaim)
                        {
                            Errors.Add(EdiErrorFactory.Snip4Line.CreateInvalidHLSubscriberWith2300ThenDependent(segment));
                        }
                    }
                    else if ((prevLevel == "23") && !hasClaim)
                    {
                        Errors.Add(EdiErrorFactory.Snip4Line.CreateInvalidHLDependentWithout2300(segment));
                    }
                
                    // Reset claim flag at each new HL segment
                    hasClaim = false;
                    prevLevel = hl03;
                    prevWasSubscriber = (hl03 == "22");
                }
                else if (segment.ID == "CLM")
                {
                    hasClaim = true;
                }
            }
        
            // Final check for last HL segment in the transaction set
            if (prevLevel == "22" && !hasClaim)
            {
                Errors.Add(EdiErrorFactory.Snip4Line.CreateInvalidHLSubscriberWithout2300(tset.Segments.Last(s => s.ID == "HL")));
            }
            else if (prevLevel == "23" && !hasClaim)
            {
                Errors.Add(EdiErrorFactory.Snip4Line.CreateInvalidHLDependentWithout2300(tset.Segments.Last(s => s.ID == "HL")));
            }
        }
    }
}
