/*
 * Breaks each transaction set of a parsed interchange into several standalone interchanges, one
 * for each repetition of a chosen loop. Each set is cut into three parts: a header (the segments
 * before the first loop), a repeating middle, and a trailer (the segments after the last segment
 * of the final loop). SplitList groups the middle, optionally copying anchor segments onto every
 * group, and HL segments are renumbered per group. Each group is then wrapped in cloned ISA, GS,
 * ST, SE, GE and IEA segments with rewritten counts and control numbers, and joined with the
 * interchange's separators. Segment standards must already be attached, because IsChildOfLoop
 * walks their parent-loop chain.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DaldeLio;
using DaldeLio.CommonSegments;

namespace IxreNix.DaldeLio.Helpers
{
    public static class FileSplitterLoopLevel
    {
        /// <summary>
        /// Splits an interchange at the specified loop, moving preceding segments into each resulting transaction set.
        /// </summary>
        /// <param name="interchange">The interchange to split.</param>
        /// <param name="loops">List of loop IDs to split on.</param>
        /// <param name="updateInterchangeControlNumber">Whether to update the ISA/IEA control numbers.</param>
        /// <param name="updateGroupControlNumber">Whether to update the GS/GE control numbers.</param>
        /// <param name="updateTransactionSetControlNumber">Whether to update the ST/SE control numbers.</param>
        /// <returns>List of serialized interchanges as strings.</returns>
        public static List<string> SplitOnLoops(
            Interchange interchange,
            IList<string> loops,
            IEnumerable<string>? anchorLoops = null,
            bool updateInterchangeControlNumber = true,
            bool updateGroupControlNumber = true,
            bool updateTransactionSetControlNumber = true
        )
        {
            if (loops == null || loops.Count == 0)
                throw new ArgumentException("loops cannot be null or empty", nameof(loops));

            if (interchange == null)
                throw new ArgumentNullException(nameof(interchange));

            // Only the first and last IDs bound the repeating middle. The IDs in between matter
            // only to the non-anchored search for the split segment.
            var startLoopLower = loops[0].ToLowerInvariant();
            var endLoopLower = loops[loops.Count - 1].ToLowerInvariant();
            
            // Anchor IDs are lowercased and empty ones are dropped. Anchored mode engages only
            // when the start loop is itself one of the anchors.
            var anchorSet = new HashSet<string>();
            if (anchorLoops != null)
            {
                foreach (var a in anchorLoops)
                {
                    if (!string.IsNullOrEmpty(a))
                        anchorSet.Add(a.ToLowerInvariant());
                }
            }

            var loopInterchangeResult = new List<string>();

            foreach (var fg in interchange.FunctionalGroups)
            {
                foreach (var st in fg.TransactionSets)
                {
                    // Only the first segment is checked for an attached standard, and an empty
                    // transaction set fails with the same exception.
                    if (st.Segments.Count == 0 || st.Segments[0].SegmentStandard == null)
                        throw new Exception("Segments standards are null, you need to run validation first!!");

                    // 1) Separate header
                    var segmentsBefore = new List<Segment>();
                    // The header ends at the first segment inside the start loop or any loop
                    // nested in it. If no segment is inside, the whole set becomes the header and
                    // the body is empty.
                    foreach (var segment in st.Segments)
                    {
                        if (IsChildOfLoop(segment, startLoopLower))
                            break;
                        segmentsBefore.Add(segment);
                    }

                    // 2) Separate trailer
                    var body = st.Segments.Skip(segmentsBefore.Count).ToList();
                    int splitCountTrailer = -1;
                    // This scans backward for the last segment inside the end loop. If none is
                    // found, splitCountTrailer stays -1, so Take yields nothing and Skip keeps the
                    // whole body. The middle is then empty, and First below throws
                    // InvalidOperationException.
                    for (var i = body.Count - 1; i >= 0; i--)
                    {
                        if (IsChildOfLoop(body[i], endLoopLower))
                        {
                            splitCountTrailer = i + 1;
                            break;
                        }
                    }
                    var multiLoopSegment = body.Take(splitCountTrailer).ToList();
                    var segmentsAfter   = body.Skip(splitCountTrailer).ToList();

                    var splitGroups = new List<List<Segment>>();

                    // Anchored mode first splits the middle into chunks at each anchor occurrence.
                    // Each chunk is then split again after its anchor prefix, and that prefix is
                    // prepended to every piece.
                    if (anchorSet.Count > 0 && anchorSet.Contains(startLoopLower))
                    {
                        // Handle anchored splitting
                        var firstSegmentofAnchor = multiLoopSegment.First(s => anchorSet.Any(al => IsChildOfLoop(s, al)));
                        // A new chunk starts at each segment with the same standard and the same
                        // parent loop as the first anchor segment.
                        var splitAnchorResult = multiLoopSegment.SplitList(s => s.SegmentStandard.UniqueId == firstSegmentofAnchor.SegmentStandard.UniqueId && s.SegmentStandard.ParentLoop.UniqueId == firstSegmentofAnchor.SegmentStandard.ParentLoop.UniqueId);

                        foreach (var splits in splitAnchorResult)
                        {
                            // The anchor prefix ends at the first segment that is not inside every
                            // anchor loop; with a single anchor, that is the first segment outside
                            // it. First throws if the chunk has no such segment.
                            var firstSegmentAfterAnchor = splits.First(s => !anchorSet.All(al => IsChildOfLoop(s, al)));
                            var anchorSegments = splits.Take(splits.IndexOf(firstSegmentAfterAnchor)).ToList();
                            var restOfSegments = splits.Skip(anchorSegments.Count);
                            // The rest of the chunk is split at each segment sharing the standard
                            // of firstSegmentAfterAnchor. Unlike the anchor split, the parent loop
                            // is not compared here.
                            var splitAnchorRestResult = restOfSegments.ToList().SplitList(
                                s => s.SegmentStandard.UniqueId == firstSegmentAfterAnchor.SegmentStandard.UniqueId
                            );
                            // Union has set semantics, so a piece segment that equals an anchor
                            // segment under Segment's equality appears only once.
                            splitAnchorRestResult.ForEach(ssg => splitGroups.Add(anchorSegments.Union(ssg).ToList()));
                        }
                    }
                    else
                    {
                        // 3) Split the middle on the first segment of the first loop
                        var firstSegmentofFirstLoop = multiLoopSegment.First(s => loops.Any(al => IsChildOfLoop(s, al)));
                        // For example, a middle of [NM1, N3, NM1, N3, DMG] split on NM1 gives
                        // [[NM1, N3], [NM1, N3, DMG]]. The header already ends at the start loop,
                        // so the match is normally the first middle segment.
                        splitGroups.AddRange(multiLoopSegment.SplitList(s => s.SegmentStandard.UniqueId == firstSegmentofFirstLoop.SegmentStandard.UniqueId && s.SegmentStandard.ParentLoop.UniqueId == firstSegmentofFirstLoop.SegmentStandard.ParentLoop.UniqueId));
                    }

                    // 4) Reassemble each resulting set
                    foreach (var group in splitGroups)
                    {
                        // HL numbering is rebuilt only when the transaction set has HL segments;
                        // the group's HL segments are replaced by renumbered clones.
                        if (st.Segments.Any(s => s.ID == "HL"))
                            HandleHLIndexing(segmentsBefore, group);

                        // The loop over middle segments below skips the first and last entries and
                        // treats them as the ST and SE, which the cloned envelope segments
                        // replace.
                        var finalSegments = segmentsBefore.Concat(group).Concat(segmentsAfter).ToList();
                        var resultArray = new List<string>(finalSegments.Count + 6);

                        // Every output gets its own ISA clone. When requested, its control number
                        // comes from the time-based generator, which never repeats within the
                        // process.
                        ISA_Segment defaultISA = (ISA_Segment)interchange.ISA.Clone();

                        if (updateInterchangeControlNumber)
                            defaultISA.InterchangeControlNumber = TimeBasedControlNumberGenerator.GenerateInterchangeControlNumber();

                        resultArray.Add(defaultISA.ToString(interchange.ES.ToString()));

                        GS_Segment defaultGS = (GS_Segment)fg.GS.Clone();
                        if (updateGroupControlNumber)
                            defaultGS.GroupControlNumber = "1".PadLeft(9, '0');
                        resultArray.Add(defaultGS.ToString(interchange.ES.ToString()));

                        ST_Segment defaultST = (ST_Segment)st.ST.Clone();
                        if (updateTransactionSetControlNumber)
                            defaultST.TransactionSetControlNumber = "1".PadLeft(9, '0');
                        resultArray.Add(defaultST.ToString(interchange.ES.ToString()));

                        // Add all middle segments (except first ST and last SE)
                        foreach (var seg in finalSegments.Skip(1).Take(finalSegments.Count - 2))
                        {
                            resultArray.Add(seg.ToString(interchange.ES.ToString()));
                        }

                        SE_Segment defaultSE = (SE_Segment)st.SE.Clone();
                        if (updateTransactionSetControlNumber)
                            defaultSE.TransactionSetControlNumber = defaultST.TransactionSetControlNumber;
                        // The count includes the ST and SE themselves. For example, a 4-segment
                        // header, a 5-segment group and a 2-segment trailer give 11.
                        defaultSE.NumberOfIncludedSegments = finalSegments.Count;
                        resultArray.Add(defaultSE.ToString(interchange.ES.ToString()));

                        GE_Segment defaultGE = (GE_Segment)fg.GE.Clone();
                        if (updateGroupControlNumber)
                            defaultGE.GroupControlNumber = defaultGS.GroupControlNumber;

                        defaultGE.NumberOfTransactionSetsIncluded = "1";

                        resultArray.Add(defaultGE.ToString(interchange.ES.ToString()));

                        IEA_Segment defaultIEA = (IEA_Segment)interchange.IEA.Clone();
                        if (updateInterchangeControlNumber)
                            defaultIEA.InterchangeControlNumber = defaultISA.InterchangeControlNumber;
                        defaultIEA.NumberOfIncludedFunctionalGroups = 1;
                        resultArray.Add(defaultIEA.ToString(interchange.ES.ToString()));
                        // Segments are joined with the segment separator, and a trailing one
                        // terminates the IEA. ES separates elements inside each segment.
                        loopInterchangeResult.Add(string.Join(interchange.SS.ToString(), resultArray) + interchange.SS.ToString());
                    }
                }
            }

            // Results follow group order, then set order, then split-group order.
            return loopInterchangeResult;
        }
        
        /// <summary>Fix the HL indexing after splitting.</summary>
        private static void HandleHLIndexing(List<Segment> segmentsBefore, List<Segment> group)
        {
            // An HL04 other than "0" marks a header HL that has children. A missing HL, or a
            // number that fails to parse, leaves lastParentHlNumber at 0, because TryParse writes
            // 0 on failure.
            var lastParentHl = segmentsBefore.LastOrDefault(s => s.ID == "HL" && s[4] != "0");
            _ = int.TryParse(lastParentHl?.Elements[1], out var lastParentHlNumber);
            
            // Group numbering continues after the last HL number in the header.
            var lastHl = segmentsBefore.LastOrDefault(s => s.ID == "HL");
            _ = int.TryParse(lastHl?.Elements[1], out var lastHlNumber);
            
            // Without numbered HL segments in the header, numbering starts at 1 and the first HL
            // has no parent.
            var newHlIds = new Dictionary<string, string>();
            for (int i = 0; i < group.Count; i++)
            {
                if (group[i].ID != "HL")
                    continue;
                // The source interchange keeps its own HL segments.
                var segment = group[i] = group[i].Clone();
                
                // The old ID is mapped before the parent lookup so later children can find it. For
                // example, with header HLs 1 and 2 (1 is the parent), group HL*7*1 becomes 3 with
                // parent 1, and HL*8*7 becomes 4 with parent 3.
                newHlIds[segment[1]] = (++lastHlNumber).ToString();
                segment[1] = lastHlNumber.ToString();
                // An HL whose parent (HL02) is in the group gets that parent's new number; the
                // others hang under the header's last parent HL.
                segment[2] = newHlIds.TryGetValue(segment[2], out var parent) ? parent : lastParentHlNumber == 0 ? "" : lastParentHlNumber.ToString();

            }
        }
        
        /// <summary>
        /// Returns true when the segment's loop or any enclosing loop has the ID, compared trimmed
        /// and case-insensitively. A segment in a nested loop therefore counts as a child of the
        /// outer loop, and a segment outside every loop returns false.
        /// </summary>
        private static bool IsChildOfLoop(Segment? segment, string loopIdLower)
        {
            if (segment == null || string.IsNullOrEmpty(loopIdLower))
                throw new Exception("[IsChildOfLoop] Segment or loop Id are null or empty");
            
            if (segment.SegmentStandard.ParentLoop == null)
                return false;

            var parentLoopIds = new List<string>();
            var current = segment.SegmentStandard.ParentLoop;
    
            while (current != null)
            {
                parentLoopIds.Add(current.ID);
                current = current.ParentLoop;
            }
            
            return parentLoopIds.Any(l => l.Trim().ToLower() == loopIdLower.Trim().ToLower());
        }
        
        /// <summary>
        /// Each item that meets the condition starts a new list that includes it, and any items
        /// before the first match form a leading list. For example, [A, b, A, c] split on A gives
        /// [[A, b], [A, c]], and an empty source gives an empty result.
        /// </summary>
        public static List<List<T>> SplitList<T>(this List<T> source, Func<T,bool> splitCondition)
        {
            var result = new List<List<T>>();
            var workingList = new List<T>();
            foreach (var item in source)
            {
                if (splitCondition.Invoke(item))
                {
                    // Prevents an empty leading list when the very first item matches.
                    if (workingList.Count > 0)
                        result.Add(workingList);
                    workingList = new() { item };
                    continue;
                }
                workingList.Add(item);
            }
            if (workingList.Count > 0)
                result.Add(workingList);
            return result;
        }
    }
}
