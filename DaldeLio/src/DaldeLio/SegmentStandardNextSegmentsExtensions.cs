using System;
using System.Collections.Generic;
using System.Linq;

namespace DaldeLio
{
    /// <summary>
    /// Computes the set of segments that may legally follow a given segment definition, walking
    /// sibling lists, loop repeats, parent loops, the transaction's flat segment order and the HL
    /// parent chain. Every scan stops at the first required entry, because nothing beyond it can
    /// come next without it.
    /// </summary>
    public static class SegmentStandardNextSegmentsExtensions
    {
        /// <summary>
        /// Static suppression overrides:
        /// segmentId -> set of parent loop IDs for which the segment requirement is ignored.
        ///
        /// If 'seg' is inside any loop whose LOOP ID is contained in the override set
        /// for seg.Id, then we forcibly treat seg as NOT required within that context.
        /// </summary>
        private static readonly Dictionary<string, HashSet<string>> SegmentRequirementOverrides =
            new Dictionary<string, HashSet<string>>(StringComparer.OrdinalIgnoreCase)
            {
                ["CLM"] = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
                {
                    "2000B",
                    "2000C"
                },
            };

        /// <summary>
        /// True only when seg has an entry in SegmentRequirementOverrides and some ancestor loop,
        /// at any depth, has an ID in that entry's set. With the table as shown, CLM under 2000B or
        /// 2000C counts as optional, while CLM elsewhere keeps its own Required flag.
        /// </summary>
        private static bool IsRequirementSuppressedFor(SegmentStandard seg)
        {
            if (seg is null) return false;
            if (seg.NotUsed) return false;

            var id = seg.ID;
            if (string.IsNullOrWhiteSpace(id)) return false;

            // A segment with no entry, or an empty set, is never suppressed, so the loop walk
            // below runs only for listed segment IDs.
            if (!SegmentRequirementOverrides.TryGetValue(id, out var loopIds) || loopIds == null || loopIds.Count == 0)
                return false;

            // If seg lives ANYWHERE under any loop that matches (2000B, 2000C, etc.),
            // treat required as false for THIS segment.
            for (var loop = seg.ParentLoop; loop != null; loop = loop.ParentLoop)
            {
                var loopId = loop.ID;
                if (!string.IsNullOrWhiteSpace(loopId) && loopIds.Contains(loopId))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// If ALL segments in a transaction have ParentLoop == null, then the transaction is a flat list of segments.
        ///
        /// We must therefore compute "possible next segments" using position in the master list (TransactionSet.AllSegments),
        /// and ALSO preserve the expectation that the same segment type can repeat (e.g., N4 -> N4).
        /// </summary>
        public static List<SegmentStandard> GetPossibleNextSegments(this SegmentStandard? current)
        {
            // The parameter is nullable in signature, but a null receiver throws here instead of
            // returning an empty list.
            if (current is null) throw new ArgumentNullException(nameof(current));

            // IMPORTANT:
            // Always include "repeat self" if the segment is repeatable (MaxRepetition > 1 or '*'),
            // regardless of whether it lives directly under a TransactionSet (ParentLoop == null)
            // or inside a loop.
            var candidates = new List<SegmentStandard>();
            // Self is added first so a repeatable segment such as N4 can follow itself. This
            // applies at top level and inside loops alike; MaxRepetition "1" is the only value
            // that blocks it.
            if (IsRepeatableSegment(current))
                candidates.Add(current);
            // ---------------------------
            // Case 1: current is top-level (no ParentLoop)
            // ---------------------------
            if (current.ParentLoop == null)
            {
                bool requiredFound;
                // A top-level segment uses the transaction's flat AllSegments order, because it
                // has no loop whose Children could supply siblings.
                var next = GetNextTopLevelAfterSegmentFromAllSegments(current, out requiredFound);
                candidates.AddRange(next);
                return DistinctNonNull(candidates);
            }

            // ---------------------------
            // Case 2: current is inside a loop
            // ---------------------------
            var loop = current.ParentLoop;
            IEdiPart completedChild = current;

            // 1) Next siblings within the same loop
            var inLoopSiblings = GetNextSiblingsInLoopUntilRequired(loop, completedChild, out var requiredInLoopFound);
            candidates.AddRange(inLoopSiblings);

            // A required sibling ahead means the loop cannot be left yet, so no loop repeat or
            // parent candidates are added.
            if (requiredInLoopFound)
            {
                return DistinctNonNull(candidates);
            }

            // 2) Loop repetition, then escape upward to parents
            if (CanRepeatLoopHere(loop))
            {
                // Repeating the loop means its header segment comes next; a repeatable loop with
                // no segments offers nothing.
                var header = GetLoopHeaderSegment(loop);
                if (header != null) candidates.Add(header);
            }

            // Escape upward to parents
            completedChild = loop;
            var parent = loop.ParentLoop;

            // Each pass treats the loop just finished as a completed child of its parent and scans
            // the parent's later children. Climbing stops at the first level with a required
            // sibling, since nothing above it is reachable yet.
            while (parent != null)
            {
                // Next siblings under parent after completedChild
                var parentSiblings = GetNextSiblingsInLoopUntilRequired(parent, completedChild, out var requiredParentFound);
                candidates.AddRange(parentSiblings);

                if (requiredParentFound)
                {
                    return DistinctNonNull(candidates);
                }

                // If this parent is repeatable, the next iteration begins at its header segment
                if (CanRepeatLoopHere(parent))
                {
                    var parentHeader = GetLoopHeaderSegment(parent);
                    if (parentHeader != null) candidates.Add(parentHeader);
                }

                // Keep escaping
                completedChild = parent;
                parent = parent.ParentLoop;
            }

            // ---------------------------
            // Fully exited nested loops => start checking TOP-LEVEL segments (nested loops superseded)
            // from the outermost loop that was exited.
            // ---------------------------

            // Exiting the loop should yield top-level sequential scanning.
            // This is critical when a top-level loop contains an unused required segment (e.g., FS1/FS2 with Usage="NotUsed").
            var exitedLoop = completedChild as LoopStandard;
            // Reached only when no level had a required sibling; completedChild is then the
            // outermost exited loop. The flat scan starts after that loop's last segment, so its
            // own contents are not offered again.
            if (exitedLoop != null && exitedLoop.TransactionSet != null)
            {
                bool requiredTopLevelFound;
                var nextTopLevel = GetNextTopLevelAfterLoopFromAllSegments(exitedLoop, out requiredTopLevelFound);
                candidates.AddRange(nextTopLevel);

                // Ensure hierarchical parent loops (e.g., 2000A -> 2000B -> 2000C) are also considered.
                AddHlHierarchyCandidates(exitedLoop, candidates);
            }

            return DistinctNonNull(candidates);
        }

        // ---------------------------
        // In-loop sibling scanning that STOPS at required element
        // ---------------------------
        private static IList<SegmentStandard> GetNextSiblingsInLoopUntilRequired(
            LoopStandard loop,
            IEdiPart completedChild,
            out bool requiredFound)
        {
            requiredFound = false;
            var list = new List<SegmentStandard>();

            // Empty results with requiredFound false let callers keep climbing when the loop has
            // no children or completedChild is not among them.
            if (loop == null || loop.Children == null || !loop.Children.Any())
                return list;

            var completedIndex = loop.Children.IndexOf(completedChild);
            if (completedIndex < 0)
                return list;

            for (int i = completedIndex + 1; i < loop.Children.Count; i++)
            {
                var next = loop.Children[i];
                if (next is null) continue;

                if (next is SegmentStandard seg)
                {
                    // NotUsed entries are skipped without stopping the scan, even if flagged
                    // required, so an unused required segment never blocks what follows.
                    if (seg.NotUsed)
                        continue;

                    // Allow repeats: include seg even if its ID already exists elsewhere in this list,
                    // so N4 can see the following N4 (and then any required element after it).
                    list.Add(seg);

                    // Stop at first required segment encountered (with context suppression)
                    if (IsRequiredSegmentInSequence(seg))
                    {
                        requiredFound = true;
                        break;
                    }
                }
                else if (next is LoopStandard nextLoop)
                {
                    if (nextLoop.NotUsed)
                        continue;

                    // A nested loop is offered by its header segment only, since a loop can only
                    // be entered there.
                    var hdr = GetLoopHeaderSegment(nextLoop);
                    if (hdr != null && !hdr.NotUsed) list.Add(hdr);

                    // Stop at first required loop in sequence
                    if (IsRequiredLoopInSequence(nextLoop))
                    {
                        requiredFound = true;
                        break;
                    }
                }
            }

            return list;
        }

        // ---------------------------
        // Top-level scanning after a TOP-LEVEL segment, using Transaction master list (flat read)
        // IMPORTANT: even though NM1 has ParentLoop == null, it still has neighbors that are loops (2010BA/2010BB, ST_ loops).
        // ---------------------------
        private static IList<SegmentStandard> GetNextTopLevelAfterSegmentFromAllSegments(
            SegmentStandard current,
            out bool requiredFound)
        {
            requiredFound = false;
            var candidates = new List<SegmentStandard>();

            if (current == null) return candidates;

            // Find transaction set container
            var tsContainer = current.TransactionSet;
            var allSegs = tsContainer?.AllSegments;
            if (allSegs == null || allSegs.Count == 0) return candidates;

            int currentIndex = allSegs.IndexOf(current);
            if (currentIndex < 0) return candidates;

            // Walk forward until we hit the FIRST required element:
            // - required segment OR required loop header (loop is required if it has any required segment)
            var alreadyEnqueuedTopLevelLoops = new HashSet<LoopStandard>();
            // For example, after top-level BHT, optional REF is added and the scan continues; a
            // required NM1 is added and the scan stops.
            for (int i = currentIndex + 1; i < allSegs.Count; i++)
            {
                var next = allSegs[i];
                if (next is null || next.NotUsed) continue;

                if (next.ParentLoop == null)
                {
                    // Top-level segment
                    candidates.Add(next);

                    if (IsRequiredSegmentInSequence(next))
                    {
                        requiredFound = true;
                        break;
                    }
                }
                else
                {
                    // Inside some loop. If it's a top-level loop header (ParentLoop chain length == 1),
                    // include the loop HEADER segment as a possible next segment.
                    var parent = next.ParentLoop;

                    // The HashSet guards so each top-level loop's header is offered once, although
                    // many of its segments appear in AllSegments. Segments in loops two or more
                    // levels deep are skipped, since they are reachable only through their
                    // top-level loop.
                    if (parent != null && parent.ParentLoop == null && alreadyEnqueuedTopLevelLoops.Add(parent))
                    {
                        var hdr = GetLoopHeaderSegment(parent);
                        if (hdr != null && !hdr.NotUsed)
                        {
                            candidates.Add(hdr);

                            if (IsRequiredLoopInSequence(parent))
                            {
                                requiredFound = true;
                                break;
                            }
                        }
                    }
                }
            }

            return candidates;
        }
        // ---------------------------
        // Top-level scanning after ANY nested loop exit, but skip siblings of that nested loop.
        //
        // Example: exiting nested loop 2100C via LX->2100C should see NEXT top-level loops (2300) and NOT PER/2100C again.
        // ---------------------------
        private static IList<SegmentStandard> GetNextTopLevelAfterLoopFromAllSegments(
            LoopStandard loop,
            out bool requiredFound)
        {
            requiredFound = false;
            var candidates = new List<SegmentStandard>();

            if (loop == null) return candidates;

            var tsContainer = loop.TransactionSet;
            var allSegs = tsContainer?.AllSegments;
            if (allSegs == null || allSegs.Count == 0) return candidates;

            var loopSegs = loop.AllSegments;
            if (loopSegs == null || loopSegs.Count == 0) return candidates;

            var first = loopSegs.First();
            var last = loopSegs.Last();

            // The exited loop's span in the flat list is located by its first and last segments.
            // The swap guards against the loop's own segment order running opposite to the
            // transaction's.
            int firstIdx = allSegs.IndexOf(first);
            int lastIdx = allSegs.IndexOf(last);
            if (firstIdx < 0 || lastIdx < 0) return candidates;
            if (lastIdx < firstIdx) { var tmp = firstIdx; firstIdx = lastIdx; lastIdx = tmp; }

            // Skip all segments inside this loop.
            var alreadyEnqueuedTopLevelLoops = new HashSet<LoopStandard> { loop };

            for (int i = lastIdx + 1; i < allSegs.Count; i++)
            {
                var next = allSegs[i];
                if (next is null || next.NotUsed) continue;

                if (next.ParentLoop == null)
                {
                    // Top-level segment
                    candidates.Add(next);

                    if (IsRequiredSegmentInSequence(next))
                    {
                        requiredFound = true;
                        break;
                    }
                }
                else
                {
                    // Skip other segments that are inside this exited loop (should not happen after lastIdx, but safe).
                    var parent = next.ParentLoop;
                    if (parent != null && parent.ParentLoop == null && alreadyEnqueuedTopLevelLoops.Add(parent))
                    {
                        var hdr = GetLoopHeaderSegment(parent);
                        if (hdr != null && !hdr.NotUsed)
                        {
                            candidates.Add(hdr);

                            if (IsRequiredLoopInSequence(parent))
                            {
                                requiredFound = true;
                                break;
                            }
                        }
                    }
                }
            }

            return candidates;
        }
        private static bool CanRepeatLoopHere(LoopStandard loop)
        {
            return IsRepeatableLoop(loop);
        }

        private static SegmentStandard? GetLoopHeaderSegment(LoopStandard loop)
        {
            if (loop == null) return null;
            // prefer top-level header if present
            return loop.AllTopLevelSegments?.FirstOrDefault()
                ?? loop.AllSegments?.FirstOrDefault();
        }

        private static bool IsRepeatableLoop(LoopStandard loop)
        {
            if (loop == null) return false;
            if (loop.NotUsed) return false;

            // repeat if not exactly "1"
            if (string.Equals(loop.MaxRepetition, "1", StringComparison.Ordinal)) return false;

            // must have the header segment for a concrete suggestion
            return loop.AllSegments != null && loop.AllSegments.Count > 0;
        }

        private static bool IsRequiredSegmentInSequence(SegmentStandard? seg)
        {
            if (seg is null) return false;
            if (seg.NotUsed) return false;

            // Context-specific requirement suppression
            if (IsRequirementSuppressedFor(seg)) return false;

            if (seg.Required) return true;

            // HeaderSegment inside required loop becomes required in sequence context
            var parent = seg.ParentLoop;
            if (parent != null && !parent.NotUsed)
            {
                var header = parent.AllSegments?.FirstOrDefault();
                // The first segment of a required loop is treated as required, since entering the
                // loop at all means starting with it. It is checked by reference, so an equal but
                // distinct instance does not count.
                if (header != null && ReferenceEquals(header, seg) && parent.Required) return true;
            }

            return false;
        }

        private static bool IsRequiredLoopInSequence(LoopStandard loop)
        {
            if (loop == null) return false;
            if (loop.NotUsed) return false;

            // If the loop's header segment is context-suppressed, the loop is not "required" in this context
            var header = loop.AllSegments?.FirstOrDefault();
            // A loop whose header is suppressed in this context, as CLM under 2000B, does not stop
            // a scan even when Required is set.
            if (header != null && IsRequirementSuppressedFor(header)) return false;

            return loop.Required;
        }

        private static bool IsRepeatableSegment(SegmentStandard seg)
        {
            if (seg is null)
                return false;

            if (seg.NotUsed)
                return false;

            // Repeatable if anything other than "1" (includes "*")
            if (string.Equals(seg.MaxRepetition, "1", StringComparison.Ordinal))
                return false;

            return true;
        }

        private static List<SegmentStandard> DistinctNonNull(IEnumerable<SegmentStandard> segments)
            => segments.Where(s => s != null).Distinct().ToList();

        // ---------------------------
        // Walk the logical HL parent chain (e.g., 2000C parent = 2000B) when metadata misses the link
        // This is a heuristic: it resolves parent HL loops by loop ID within the transaction.
        // ---------------------------
        private static void AddHlHierarchyCandidates(LoopStandard exitedTopLevelLoop, List<SegmentStandard> candidates)
        {
            if (exitedTopLevelLoop == null || candidates == null) return;
            // Only loops headed by an HL segment take part; any other exited loop adds no
            // hierarchy candidates.
            if (!IsHlLoop(exitedTopLevelLoop)) return;

            // Walk upward through the logical HL parent chain starting at the exited loop.
            // e.g., PPO 2100C exit => 2000C (itself HL) then 2000B then 2000A then stop (superseded beyond that).
            var currentHlLoop = exitedTopLevelLoop;
            var logicalParent = TryGetHlLogicalParentLoop(currentHlLoop);

            while (logicalParent != null)
            {
                bool parentRequiredFound;
                var siblings = GetNextHlSiblingsUnderParentUntilRequired(logicalParent, currentHlLoop, out parentRequiredFound);
                candidates.AddRange(siblings);

                // A required later child under this parent must come first, so ancestors further
                // up are not reachable yet.
                if (parentRequiredFound)
                    break;

                if (CanRepeatLoopHere(logicalParent))
                {
                    var parentHeader = GetLoopHeaderSegment(logicalParent);
                    if (parentHeader != null && !parentHeader.NotUsed)
                        candidates.Add(parentHeader);
                }

                currentHlLoop = logicalParent;
                logicalParent = TryGetHlLogicalParentLoop(currentHlLoop);
            }
        }

        /// <summary>
        /// Moves the trailing letter back one step, keeping the prefix: "2000C" gives "2000B". A
        /// trailing 'A' or a non-letter gives null, ending the chain. The result is uppercase even
        /// for lowercase input.
        /// </summary>
        private static string InferParentIdBySuffixLetter(string loopId)
        {
            // 2000C -> 2000B, 2000B -> 2000A
            if (string.IsNullOrWhiteSpace(loopId) || loopId.Length < 2)
                return null;

            char suffix = loopId[loopId.Length - 1];
            if (!char.IsLetter(suffix))
                return null;

            char upper = char.ToUpperInvariant(suffix);
            if (upper <= 'A')
                return null;

            char prev = (char)(upper - 1);
            return loopId.Substring(0, loopId.Length - 1) + prev;
        }

        /// <summary>
        /// Explicit parents take priority over suffix inference; inference is used only if the
        /// listed parent loop is not found.
        /// </summary>
        private static readonly Dictionary<string, string> HlLoopParentOverrides =
            new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
            {
                ["2000B"] = "2000A",
                ["2000C"] = "2000B",
            };

        private static bool IsHlLoop(LoopStandard loop)
        {
            if (loop == null || loop.NotUsed) return false;
            var hdr = GetLoopHeaderSegment(loop);
            return hdr != null && !hdr.NotUsed && string.Equals(hdr.ID, "HL", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Resolve the HL hierarchy parent for an HL loop using (1) explicit overrides and (2) loop ID suffix inference,
        /// looking the parent up by ID among the loops of the transaction.
        /// </summary>
        private static LoopStandard TryGetHlLogicalParentLoop(LoopStandard loop)
        {
            if (loop == null) return null;
            if (loop.TransactionSet == null) return null;
            if (!IsHlLoop(loop)) return null;

            var loopId = loop.ID;
            if (string.IsNullOrWhiteSpace(loopId)) return null;

            // 1) Explicit overrides
            if (HlLoopParentOverrides.TryGetValue(loopId, out var parentId) && !string.IsNullOrWhiteSpace(parentId))
            {
                var p = FindLoopById(loop.TransactionSet, parentId);
                if (p != null) return p;
            }

            // 2) Suffix inference (strong for X12 naming conventions)
            var inferred = InferParentIdBySuffixLetter(loopId);
            if (!string.IsNullOrWhiteSpace(inferred))
            {
                var p = FindLoopById(loop.TransactionSet, inferred);
                if (p != null) return p;
            }

            return null;
        }

        /// <summary>
        /// Loops are found only through segment ancestry, so a loop with no segments in AllSegments
        /// cannot be found. The first match in segment order wins when IDs repeat.
        /// </summary>
        private static LoopStandard FindLoopById(IEdiContainer tsContainer, string loopId)
        {
            if (tsContainer == null || string.IsNullOrWhiteSpace(loopId)) return null;

            var allSegs = tsContainer.AllSegments;
            if (allSegs == null) return null;

            foreach (var seg in allSegs)
            {
                for (var p = seg?.ParentLoop; p != null; p = p.ParentLoop)
                {
                    if (string.Equals(p.ID, loopId, StringComparison.OrdinalIgnoreCase))
                        return p;
                }
            }

            return null;
        }

        private static IList<SegmentStandard> GetNextHlSiblingsUnderParentUntilRequired(
            LoopStandard hlParent,
            LoopStandard completedChild,
            out bool requiredFound)
        {
            requiredFound = false;
            var list = new List<SegmentStandard>();

            if (hlParent == null || completedChild == null) return list;
            if (hlParent.TransactionSet == null) return list;

            // Gather HL loops in order as they appear in the transaction.
            // We use overall segment order (AllSegments) to map loops to their first segment index.
            var hlChildren = GetHlChildrenInOrder(hlParent);
            if (hlChildren.Count == 0) return list;

            // IndexOf uses reference identity here; a completedChild that does not resolve to
            // hlParent is not in the list, so nothing is added.
            int idx = hlChildren.IndexOf(completedChild);
            if (idx < 0) return list;

            for (int i = idx + 1; i < hlChildren.Count; i++)
            {
                var c = hlChildren[i];
                if (c == null || c.NotUsed) continue;

                var hdr = GetLoopHeaderSegment(c);
                if (hdr != null && !hdr.NotUsed)
                    list.Add(hdr);

                if (IsRequiredLoopInSequence(c))
                {
                    requiredFound = true;
                    break;
                }
            }

            return list;
        }
        private static List<LoopStandard> GetHlChildrenInOrder(LoopStandard hlParent)
        {
            var ts = hlParent.TransactionSet as IEdiContainer;
            var allSegs = ts?.AllSegments;
            if (allSegs == null) return new List<LoopStandard>();

            // Find HL loops by enumerating loops referenced by segments (e.g., seg.ParentLoop),
            // select loops whose header is HL and whose logical HL parent is hlParent.
            var candidateLoops = new HashSet<LoopStandard>();

            // Every loop, collected from each segment's ancestor chain, is checked once. For each
            // HL loop the parent is then resolved by ID, which rescans all segments, so the cost
            // grows with the square of the segment count.
            foreach (var seg in allSegs)
            {
                for (var p = seg?.ParentLoop; p != null; p = p.ParentLoop)
                {
                    // p is a loop in the ancestor chain
                    candidateLoops.Add(p);
                }
            }

            return candidateLoops
                .Where(l => IsHlLoop(l))
                .Where(l => ReferenceEquals(TryGetHlLogicalParentLoop(l), hlParent))
                .Select(l => new { Loop = l, Start = GetLoopStartIndex(l, allSegs) })
                .OrderBy(x => x.Start)
                .Select(x => x.Loop)
                .ToList();
        }

        private static int GetLoopStartIndex(LoopStandard loop, IList<SegmentStandard> allSegs)
        {
            if (loop == null || allSegs == null) return int.MaxValue;

            var hdr = GetLoopHeaderSegment(loop);
            if (hdr != null)
            {
                int idx = allSegs.IndexOf(hdr);
                if (idx >= 0) return idx;
            }

            var first = loop.AllSegments?.FirstOrDefault();
            if (first != null)
            {
                int idx = allSegs.IndexOf(first);
                if (idx >= 0) return idx;
            }

            // int.MaxValue sorts loops with no locatable segment last instead of dropping them.
            return int.MaxValue;
        }
    }
}
