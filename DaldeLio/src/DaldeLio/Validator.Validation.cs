/*
 * Validates a parsed X12 interchange against the loaded standard of its implementation guide. One
 * pass walks ISA, then each group's GS, transaction set segments and GE, then IEA. Each segment is
 * matched to a segment standard among the candidates that may follow the last one identified,
 * added to a loop tree through a stack of open loop nodes, and has its elements checked. After
 * each transaction set, that set's slice of the tree is checked against the standard loop tree and
 * the semantic rules, and SE is checked against ST. Envelope, fixed situational and code-set
 * checks run last. Every check adds to Errors, which is never cleared here.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using IxreNix.DaldeLio.CodeSets;
using IxreNix.DaldeLio.EDI_Components;
using IK3Code = DaldeLio.EDIGenerator.Ack999Line.Components.IK3.ImplementationSegmentSyntaxErrorCodeEnum;
using Snip1 = DaldeLio.EdiErrorFactory.Snip1Line;
using Snip2 = DaldeLio.EdiErrorFactory.Snip2Line;

namespace DaldeLio
{
    public abstract partial class Validator
    {
        /// <summary>
        /// Identifies every segment of the interchange from the segments that may follow the last
        /// one identified (GetPossibleNextSegments with the PreExpectedSegmentsAfter links), builds
        /// FileLoopTreeRoot, then runs the SNIP 1-5 checks. Errors are added, not filtered.
        /// </summary>
        public virtual void ValidateInterchange()
        {
            // Candidate lists keyed by the UniqueId of the last standard, so each list is built
            // once per call and reused whenever that standard is last again.
            var cache = new Dictionary<string, List<SegmentStandard>>();
            // The lookup doubles as the insert: on a miss, the assignment expression stores the
            // new list and also returns it.
            Validate(last => cache.TryGetValue(last.UniqueId, out var next) ? next : cache[last.UniqueId] =
                last.GetPossibleNextSegments().Concat(last.PreExpectedSegmentsAfter ?? new List<SegmentStandard>()).Distinct().ToList());
        }

        /// <summary>
        /// The same checks, with the older identification: a forward scan of the standard's flat
        /// segment list from LastSegmentIndex up to the first required segment, the headers of the
        /// repeatable loops already passed, and the PreExpectedSegmentsAfter links.
        /// </summary>
        public virtual void ValidateInterchangeLegacy() => Validate(LegacyCandidates);

        /// <summary>
        /// The scan starts at LastSegmentIndex itself when the last standard may repeat, otherwise
        /// one past it. For example, with last at index 10 and MaxRepetition "1", the scan starts
        /// at 11; with any other MaxRepetition it starts at 10, so the same standard can be chosen
        /// again.
        /// </summary>
        List<SegmentStandard> LegacyCandidates(SegmentStandard last)
        {
            var all = ValidatorTs.AllSegments;
            var list = new List<SegmentStandard>(last.PreExpectedSegmentsAfter ?? new List<SegmentStandard>());
            // LastSegmentIndex is -1 when nothing has been identified yet, or when the last
            // standard is not in the flat list (IndexOf gave -1 at the end of Identify). Only the
            // pre-expected links are then offered.
            if (LastSegmentIndex < 0) return list;
            // Loops that hold the last standard. A required segment inside one of these loops
            // stops the scan, because that loop is already entered.
            var open = last.GetLoopParentsHierarchy();
            for (int i = LastSegmentIndex + (last.MaxRepetition == "1" ? 1 : 0); i < all.Count; i++)
            {
                var s = all[i];
                // Unused segments are skipped but do not stop the scan.
                if (s.NotUsed) continue;
                list.Add(s);
                // A required segment ends the scan unless one of its loops, not yet entered, is optional.
                if (i > LastSegmentIndex && s.Required && s.GetLoopParentsHierarchy().All(l => l.Required || open.Contains(l)))
                    break;
            }
            // Headers of repeatable loops that start at or before the last index are added so that
            // a new occurrence of such a loop can begin. For example, a loop whose first segment
            // is at index 4 qualifies when LastSegmentIndex is 12.
            list.AddRange(ValidatorTs.AllLoops.Where(l => !l.NotUsed && l.MaxRepetition != "1" && l.AllSegments.Any()
                && all.IndexOf(l.AllSegments[0]) <= LastSegmentIndex).Select(l => l.AllSegments[0]));
            // A header can be added both by the scan and by the loop pass, so duplicates are
            // removed.
            return list.Distinct().ToList();
        }

        /// <summary>
        /// Picks the validator of the interchange's guide by GS08, and by ST01 (270/271, 276/277)
        /// or BHT02 (278 request 13, response 11) where guides share a version.
        /// </summary>
        public static Validator GetValidator(Interchange interchange)
        {
            // Only the first group and its first transaction set choose the validator; every other
            // group is validated with the same one.
            var group = interchange.FunctionalGroups.FirstOrDefault();
            // GS08 is taken first, then X12VersionString. When neither is present the empty string
            // falls to the default case and throws.
            var gs08 = group?.GS?[8] ?? group?.X12VersionString ?? string.Empty;
            var segments = group?.TransactionSets.FirstOrDefault()?.Segments;
            var st01 = segments?.FirstOrDefault(s => s.ID == "ST")?[1];
            var bht02 = segments?.FirstOrDefault(s => s.ID == "BHT")?[2];
            // Only the first 10 characters are compared, so "005010X222A1" matches "005010X222".
            switch (gs08.Length > 10 ? gs08.Substring(0, 10) : gs08)
            {
                case "005010X220": return new Validator_5010X220(interchange, null);
                case "005010X221": return new Validator_5010X221(interchange, null);
                case "005010X222": return new Validator_5010X222(interchange, null);
                case "005010X223": return new Validator_5010X223(interchange, null);
                case "005010X224": return new Validator_5010X224(interchange, null);
                // Any ST01 other than "271", including a missing ST, selects the request
                // validator.
                case "005010X279": return st01 == "271" ? new Validator_EligibilityResponse_5010X279(interchange, null) : new Validator_EligibilityRequest_5010X279(interchange, null);
                // Any ST01 other than "277" selects the request validator.
                case "005010X212": return st01 == "277" ? new Validator_Response_5010X212(interchange, null) : new Validator_Request_5010X212(interchange, null);
                case "005010X214": return new Validator_CA_5010X214(interchange, null);
                case "006020X316": return new Validator_6020X316(interchange, null);
                case "005010X218": return new Validator_5010X218(interchange, null);
                // Only BHT02 "11" selects the response validator; any other value, or no BHT,
                // selects the request.
                case "005010X217": return bht02 == "11" ? new Validator_Response_5010X217(interchange, null) : new Validator_Request_5010X217(interchange, null);
                default: throw new NotSupportedException($"No validator supports the version '{gs08}'.");
            }
        }

        /// <summary>
        /// One pass over ISA, each group (GS, its transaction sets, GE) and IEA: each segment is
        /// identified among candidatesOf(the last standard identified), placed in FileLoopTreeRoot
        /// and checked; then loop structure and semantic rules per set, the envelope, the fixed
        /// SNIP4 rules and the code sets.
        /// </summary>
        void Validate(Func<SegmentStandard, List<SegmentStandard>> candidatesOf)
        {
            // Tuple order is CS, ES, RS, SS, as the LoopTreeRoot constructor takes it.
            var delimiters = (CS, ES, RS, SS);
            FileLoopTreeRoot = new LoopTreeRoot(ValidatorTs, delimiters);
            var root = FileLoopTreeRoot.Root;
            // Stack of open loop nodes from the root inward: path[i + 1] is the node for chain[i]
            // of the segment being placed.
            var path = new List<LoopTreeNode> { root };
            var common = ValidatorCommonSegmentStandards;
            // Rules are collected once per call; Distinct drops a rule reached through more than
            // one entity.
            var rules = ValidatorTs.GetAllUniqueSubEntities().OfType<SemanticRule>().Where(r => !r.NotUsed).Distinct().ToList();
            // Per-call state is reset, so the first segment can only be matched as ISA.
            SegmentStandard last = null;
            ProcessedCounts.Clear();
            LastSegmentIndex = -1;

            // Loops of the standard still open in the tree: a segment can only go into open loops, or
            // open a loop with its header, so no loop node is ever left without its first segment.
            int Open(List<LoopStandard> chain)
            {
                // Counts how many loops of the chain, outermost first, match the open nodes. For
                // example, chain [A, B, C] with path [root, A, X] gives 1, because X is not B.
                int open = 0;
                while (open < chain.Count && open + 1 < path.Count && path[open + 1].Data.UniqueId == chain[open].UniqueId) open++;
                return open;
            }
            bool Placeable(SegmentStandard s)
            {
                var chain = Chain(s);
                int open = Open(chain);
                // A segment fits when all of its loops are already open, or when all but the
                // innermost are open and it heads that innermost loop, which it would then open.
                return open == chain.Count || open == chain.Count - 1 && IsHeader(s);
            }

            void Identify(Segment segment)
            {
                if (segment == null) return;
                // Before any segment has been identified, only the common ISA standard is a
                // candidate. After that, candidates that cannot be placed in the open loops are
                // dropped.
                var candidates = last == null ? new List<SegmentStandard> { common[CommonSegmentEnum.ISA] } : candidatesOf(last).Where(Placeable).ToList();
                // The last standard again (unless it heads a loop): a repeat beyond MaxRepetition is reported as such below.
                var standard = Best(last != null && !IsHeader(last) ? candidates.Append(last) : candidates, segment);
                // expected means the segment matched a normal candidate. moved means it will
                // advance the tree path, last and the counts.
                bool expected = standard != null, moved = expected;
                if (!expected)
                {
                    // Resynchronise forward in the standard; else name it after any standard with its ID.
                    standard = Best(ValidatorTs.AllSegments.Skip(ValidatorTs.AllSegments.IndexOf(last) + 1).Where(s => !s.NotUsed && Placeable(s)), segment)
                        ?? common.Values.FirstOrDefault(s => s.ID == segment.ID);
                    // moved stays false when neither the forward resync nor a common standard with
                    // the same ID found a match.
                    moved = standard != null;
                    // As a last resort any standard with the ID is used, even one that cannot be
                    // placed. Failing that, a stub with no elements is used.
                    standard = standard ?? Best(ValidatorTs.AllSegments, segment)
                        ?? new SegmentStandard { ID = segment.ID, Name = "Unknown segment", Elements = new List<ElementStandard>(), TransactionSet = ValidatorTs };
                }
                // Every segment gets a standard, including unexpected ones.
                segment.SegmentStandard = standard;
                if (!expected)
                    Errors.Add(Snip1.CreateUnexpectedSegmentError(segment, last, candidates));
                // A segment that cannot move the position goes into the innermost open node as is.
                // Path, last, counts, the LX check and the element checks are all skipped for it.
                if (!moved)
                {
                    path.Last().TopLevelSegments.Add(new KeyValuePair<SegmentStandard, Segment>(standard, segment));
                    return;
                }

                var loops = Chain(standard);
                bool header = IsHeader(standard);
                // A header keeps one loop fewer open, so its own loop gets a fresh node. For chain
                // [A, B] and path [root, A, B] the header of B gives depth 1: the path is cut to
                // [root, A] and a new B node is added. A non-header segment of B gives depth 2 and
                // no new node.
                int depth = Math.Min(Open(loops), header ? loops.Count - 1 : loops.Count);
                path.RemoveRange(depth + 1, path.Count - depth - 1);
                // At most one node is added, which is why Placeable allows only one loop that is
                // not open yet.
                if (depth < loops.Count)
                    path.Add(path[depth].AddChild(loops[depth]));
                path.Last().TopLevelSegments.Add(new KeyValuePair<SegmentStandard, Segment>(standard, segment));

                // The count grows only while the same non-header standard follows itself; any
                // other case restarts it at 1. The previous entry always exists here, because last
                // was stored on the previous placement.
                ProcessedCounts[standard.UniqueId] = !header && ReferenceEquals(last, standard) ? ProcessedCounts[standard.UniqueId] + 1 : 1;
                // A MaxRepetition that is not an integer skips the check. For example, with
                // MaxRepetition "2", three repeats in a row give a count of 3 on the third, which
                // is reported.
                if (int.TryParse(standard.MaxRepetition, out var max) && ProcessedCounts[standard.UniqueId] > max)
                    Errors.Add(Snip2.CreateSegmentExceededMaxRepetitionError(segment, ProcessedCounts[standard.UniqueId]));
                last = standard;
                // This is -1 for standards that are not in the flat list, such as envelope
                // standards.
                LastSegmentIndex = ValidatorTs.AllSegments.IndexOf(standard);

                // LX01 counts from 1 within each occurrence of the loop that holds the LX loops.
                if (header && standard.ParentLoop.AllTopLevelLoops.Any(l => l.AllSegments.FirstOrDefault()?.ID == "LX"))
                    LastLx = 0;
                // LX01 must be one more than the previous LX01. A value that does not parse counts
                // as 0. For example, LX*1 followed by LX*3 reports that 2 was expected.
                if (segment.ID == "LX")
                {
                    int.TryParse(segment[1], out var lx);
                    if (lx != LastLx + 1)
                        Errors.Add(Snip1.CreateIncorrectLXCountError(segment, segment[1], (LastLx + 1).ToString()));
                    LastLx = lx;
                }
                // ISA elements are checked by CheckEnvelope instead.
                if (segment.ID != "ISA")
                    CheckElements(segment, standard);
            }

            // Identify ignores null, so a missing GS, GE or IEA is skipped here and reported
            // further down.
            Identify(Interchange.ISA);
            foreach (var group in Interchange.FunctionalGroups)
            {
                Identify(group.GS);
                foreach (var set in group.TransactionSets)
                {
                    // The root's sizes are recorded before the set, so that only the items this
                    // set adds at root level make up its view.
                    int segmentsBefore = root.TopLevelSegments.Count, loopsBefore = root.Children.Count;
                    // LX numbering restarts with each transaction set.
                    LastLx = 0;
                    set.Segments.ForEach(Identify);

                    // Loop structure and semantic rules per transaction set, on a view of its part of the tree.
                    var view = new LoopTreeRoot(ValidatorTs, delimiters);
                    // The view gets new lists holding the same nodes, so the loop check and the
                    // rules see only this set's part of the tree.
                    view.Root.TopLevelSegments = root.TopLevelSegments.Skip(segmentsBefore).ToList();
                    view.Root.Children = root.Children.Skip(loopsBefore).ToList();
                    // A set that placed nothing at root level gets no loop or semantic checks.
                    if (view.Root.TopLevelSegments.Any())
                    {
                        Errors.AddRange(LoopTreeRoot.ValidateLoopTree(ValidatorStandardLoopTreeRoot.Root, view.Root));
                        foreach (var rule in rules)
                            Errors.AddRange(rule.Evaluate(view));
                    }

                    // SE01 must equal the number of segments from ST to SE inclusive. For example,
                    // 25 segments with SE01 "24" is reported, and so is an SE01 that is not a
                    // number.
                    var se = set.Segments.LastOrDefault(s => s.ID == "SE");
                    if (se != null && (!int.TryParse(se[1], out var count) || count != set.Segments.Count))
                        Errors.Add(Snip2.CreateNumberOfSegmentDoesntMatchSE01(se, set.Segments.Count));
                    // A non-null SE means Segments is not empty, so Segments[0] exists. SE02 must
                    // equal ST02.
                    if (se != null && set.Segments[0].ID == "ST" && se[2] != set.Segments[0][2])
                        Errors.Add(Snip2.CreateInvalidControlStructureError(se));
                }
                // A missing GE is reported on the GS. Otherwise GE01 must equal the set count and
                // GE02 must equal GS06.
                Identify(group.GE);
                if (group.GE == null)
                    Errors.Add(Snip2.CreatePrematureEndOfFileError(group.GS));
                else if (group.GE[1] != group.TransactionSets.Count.ToString() || group.GE[2] != group.GS?[6])
                    Errors.Add(Snip2.CreateInvalidControlStructureError(group.GE));
            }
            Identify(Interchange.IEA);

            // These checks run after every segment has its standard, which the later checks read.
            CheckEnvelope();
            CheckSituationalRules();
            CheckCodeSets();
        }

        /// <summary>
        /// Open compares chain[i] with path[i + 1], and path runs from the root inward, so the
        /// chain is used outermost first after this Reverse.
        /// </summary>
        static List<LoopStandard> Chain(SegmentStandard standard)
        {
            var chain = standard.GetLoopParentsHierarchy();
            chain.Reverse();
            return chain;
        }

        /// <summary>
        /// A header is the first segment, depth-first, of its parent loop. Segments with no parent
        /// loop are never headers.
        /// </summary>
        static bool IsHeader(SegmentStandard standard) => standard.ParentLoop != null && standard.ParentLoop.AllSegments.FirstOrDefault() == standard;

        /// <summary>
        /// The candidate with the segment's ID, chosen by CanBeIdentifiedUsingAllowedValues when
        /// several share it; null when none has the ID.
        /// </summary>
        SegmentStandard Best(IEnumerable<SegmentStandard> candidates, Segment segment)
        {
            var matches = candidates.Where(c => c.ID == segment.ID).ToList();
            // With zero or one match there is nothing to score.
            if (matches.Count < 2) return matches.FirstOrDefault();
            string[] values = segment;
            // Because the comparison is strict, equal scores keep the earlier candidate.
            return matches.Select(c => (c, score: c.CanBeIdentifiedUsingAllowedValues(values, this)))
                .Aggregate((best, next) => next.score > best.score ? next : best).c;
        }

        void CheckElements(Segment segment, SegmentStandard standard)
        {
            if (standard.Elements == null) return;
            for (int i = 0; i < standard.Elements.Count; i++)
            {
                var element = standard.Elements[i];
                // Standard elements are 0-based; segment positions are 1-based, with the segment
                // ID at position 0.
                int position = i + 1;
                var value = segment[position];
                // Unused elements are not checked, even when they hold a value.
                if (element.NotUsed) continue;
                if (value.Length == 0)
                {
                    if (element.Requirement == RequirementEnum.Mandatory)
                        Errors.Add(Snip1.CreateMandatoryFieldMissingError(segment, element, position));
                    continue;
                }

                // Repetitions are split on the repetition separator, and each repeat is checked on
                // its own.
                var repeats = value.Split(RS);
                if (int.TryParse(element.MaxRepetition, out var max) && repeats.Length > max)
                    Errors.Add(Snip1.CreateFieldExceededMaxRepetitionError(segment, element, value, position));
                foreach (var repeat in repeats)
                {
                    // A simple element, or a composite without component standards, is checked as
                    // a whole field (subField 0).
                    if (!(element is CompositeElement composite) || composite.Elements == null)
                    {
                        CheckValue(segment, element, repeat, position, 0);
                        continue;
                    }
                    var parts = repeat.Split(CS);
                    for (int j = 0; j < composite.Elements.Count; j++)
                    {
                        var component = composite.Elements[j];
                        // Missing trailing components count as empty.
                        var part = j < parts.Length ? parts[j] : string.Empty;
                        if (component.NotUsed) continue;
                        if (part.Length > 0)
                            CheckValue(segment, component, part, position, j + 1);
                        else if (component.Requirement == RequirementEnum.Mandatory)
                            Errors.Add(Snip1.CreateMandatorySubFieldMissingError(segment, component, position, j + 1));
                    }
                    // Composite syntax rules use 1-based component positions within this repeat.
                    CheckSyntaxRules(segment, composite.Rules, k => k <= parts.Length ? parts[k - 1] : string.Empty);
                }
            }
            // Elements includes the segment ID, hence the -1. For example, a standard with 5
            // elements and a segment with 6 data elements is reported.
            if (segment.Elements.Count - 1 > standard.Elements.Count)
                Errors.Add(Snip2.CreateSegmentContainingInvalidElements(segment));
            CheckSyntaxRules(segment, standard.Rules, k => segment[k]);
        }

        /// <summary>
        /// Checks one non-empty value against its element's type, codes and minimum length;
        /// subField 0 means a whole field.
        /// </summary>
        void CheckValue(Segment segment, ElementStandard element, string value, int field, int subField)
        {
            // In the numeric branch the first failing check wins, so at most one format error is
            // reported per value.
            bool whole = subField == 0;
            var type = element.Type.ToString();
            // Every N type (N0 to N9) and R count as numeric.
            bool numeric = type == "R" || type[0] == 'N';
            EdiError error = null;
            if (numeric)
            {
                // Leading minus signs are stripped only for the leading-zero test.
                var unsigned = value.TrimStart('-');
                if (value.StartsWith("+"))
                    error = whole ? Snip1.CreateNumericFieldHasLeadingPlusSignError(segment, element, value, field) : Snip1.CreateNumericSubFieldHasLeadingPlusSignError(segment, element, value, field, subField);
                else if (value.EndsWith("."))
                    error = whole ? Snip1.CreateNumericFieldHasTrailingDecimalPointError(segment, element, value, field) : Snip1.CreateNumericSubFieldHasTrailingDecimalPointError(segment, element, value, field, subField);
                else if (!decimal.TryParse(value, NumberStyles.AllowLeadingSign | NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out var number) || (type != "R" && value.Contains(".")))
                    error = whole ? Snip1.CreateNumericFieldHasInvalidValueError(segment, element, value, field) : Snip1.CreateNumericSubFieldHasInvalidValueError(segment, element, value, field, subField);
                else if (unsigned.Length > 1 && unsigned[0] == '0' && unsigned[1] != '.' && unsigned.Count(char.IsDigit) > element.minLength)
                    error = whole ? Snip1.CreateNumericFieldHasNonRequiredLeadingZerosError(segment, element, value, field) : Snip1.CreateNumericSubFieldHasNonRequiredLeadingZerosError(segment, element, value, field, subField);
                else if (type != "N0" && Math.Abs(number) > 99999999.99m)
                    error = whole ? Snip1.CreateNumericFieldValueOutOfRangeError(segment, element, value, field) : Snip1.CreateNumericSubFieldValueOutOfRangeError(segment, element, value, field, subField);
            }
            else if (element.Type == ElementTypeEnum.DT && !IsDate(value))
                error = whole ? Snip1.CreateDateFieldHasInvalidValueError(segment, element, value, field) : Snip1.CreateDateSubFieldHasInvalidValueError(segment, element, value, field, subField);
            else if (element.Type == ElementTypeEnum.TM && !IsTime(value))
            {
                // Only the first 12 characters are shown in the error.
                var shown = value.Length > 12 ? value.Substring(0, 12) : value;
                error = whole ? Snip1.CreateTimeFieldHasInvalidValueError(segment, element, shown, field) : Snip1.CreateTimeSubFieldHasInvalidValueError(segment, element, shown, field, subField);
            }
            else if (element.Type == ElementTypeEnum.ID && element.AllowedValues?.Count > 0 && !element.AllowedValues.Contains(value))
                error = whole ? Snip2.CreateFieldHasInvalidValueError(segment, element, value, field) : Snip2.CreateSubFieldHasInvalidValueError(segment, element, value, field, subField);
            Errors.Add(error);

            // The length check runs even after a format error. For numbers it counts digits only,
            // so a sign or a decimal point does not count.
            if ((numeric ? value.Count(char.IsDigit) : value.Length) < element.minLength)
                Errors.Add(whole ? Snip1.CreateFieldNotMeetMinLenError(segment, element, value, field) : Snip1.CreateSubFieldNotMeetMinLenError(segment, element, value, field, subField));
        }

        /// <summary>
        /// Six characters are read as yyMMdd, eight as yyyyMMdd; any other length fails.
        /// </summary>
        static bool IsDate(string value) => (value.Length == 6 || value.Length == 8) &&
            DateTime.TryParseExact(value, value.Length == 6 ? "yyMMdd" : "yyyyMMdd", CultureInfo.InvariantCulture, DateTimeStyles.None, out _);

        /// <summary>HHMM, HHMMSS or HHMMSS followed by one or two decimal seconds.</summary>
        static bool IsTime(string value) => new[] { 4, 6, 7, 8 }.Contains(value.Length) && value.All(char.IsDigit) &&
            DateTime.TryParseExact(value.Substring(0, value.Length == 4 ? 4 : 6), value.Length == 4 ? "HHmm" : "HHmmss", CultureInfo.InvariantCulture, DateTimeStyles.None, out _);

        /// <summary>X12 relational conditions (P, R, E, C, L) on the rule's 1-based positions.</summary>
        void CheckSyntaxRules(Segment segment, IEnumerable<SyntaxRule> rules, Func<int, string> valueAt)
        {
            foreach (var rule in rules ?? Enumerable.Empty<SyntaxRule>())
            {
                // One flag per rule position, in rule order; position 0 of this list is the rule's
                // first position.
                var present = rule.RuleElements.Select(p => valueAt(p).Length > 0).ToList();
                int count = present.Count(p => p);
                bool holds;
                switch (rule.RuleType)
                {
                    case RuleTypeEnum.Required: holds = count > 0; break;
                    case RuleTypeEnum.Exclusion: holds = count <= 1; break;
                    // Paired: all or none. For example, positions 3 and 4 with only 3 present give
                    // count 1, which is neither 0 nor 2, so the rule fails.
                    case RuleTypeEnum.Paired: holds = count == 0 || count == present.Count; break;
                    // Conditional: if the first position is present, every other position must be
                    // too.
                    case RuleTypeEnum.Conditional: holds = !present[0] || count == present.Count; break;
                    // ListConditional: if the first position is present, at least one other
                    // position must be. For example, positions 2 and 3 with only 2 present fail.
                    default: holds = !present[0] || count > 1; break;
                }
                if (!holds)
                    Errors.Add(EdiErrorFactory.X12SyntaxLine.CreateX12SyntaxRuleError(segment, rule.GetDescription(), IK3Code.SegmentHasDataElementErrors));
            }
        }

        /// <summary>
        /// ISA fields (codes as the guide's ISA standard allows them), separators, ISA13 = IEA02,
        /// IEA01 and GS06 uniqueness.
        /// </summary>
        void CheckEnvelope()
        {
            var isa = Interchange.ISA;
            var iea = Interchange.IEA;
            // Without ISA, neither ISA nor IEA is checked.
            if (isa == null) return;
            var isaStandard = ValidatorCommonSegmentStandards[CommonSegmentEnum.ISA];
            // Each listed position is checked against the allowed values of the guide's ISA
            // standard. A null list gives null, not false, so it is not checked.
            foreach (var (position, create) in new (int, Func<Segment, EdiError>)[]
                { (1, Snip2.CreateISA01NotValidError), (3, Snip2.CreateISA03NotValidError), (5, Snip2.CreateISA05NotValidError),
                  (7, Snip2.CreateISA07NotValidError), (14, Snip2.CreateISA14InvalidAcknowledgmentRequestedError), (15, Snip2.CreateISA15NotValidError) })
                if (isaStandard.Elements[position - 1].AllowedValues?.Contains(isa[position]) == false)
                    Errors.Add(create(isa));
            // ISA06 and ISA08 must be exactly 15 characters and not all spaces.
            if (isa[6].Length != 15 || isa[6].Trim().Length == 0) Errors.Add(Snip2.CreateISA06InvalidSenderIdError(isa));
            if (isa[8].Length != 15 || isa[8].Trim().Length == 0) Errors.Add(Snip2.CreateISA08InvalidReceiverIdError(isa));
            // ISA09 must be a valid six-character date and ISA10 a valid four-digit time.
            if (!IsDate(isa[9]) || isa[9].Length != 6) Errors.Add(Snip2.CreateISA09InvalidDateFormatError(isa));
            if (!IsTime(isa[10]) || isa[10].Length != 4) Errors.Add(Snip2.CreateISA10InvalidTimeFormatError(isa));
            // Elements[11] is the standard for ISA12. The value "00401" gets its own error.
            if (isaStandard.Elements[11].AllowedValues?.Contains(isa[12]) == false)
                Errors.Add(isa[12] == "00401" ? Snip2.CreateISA12NotSupportedError(isa) : Snip2.CreateISA12NotValidError(isa));
            // ISA13 must be nine digits and not all zeros.
            if (isa[13].Length != 9 || !isa[13].All(char.IsDigit) || isa[13].All(c => c == '0'))
                Errors.Add(Snip2.CreateISA13NotPostiveIntegerError(isa));
            // All separators must differ. The element separator must not be a letter, digit or
            // whitespace.
            if (char.IsLetterOrDigit(ES) || char.IsWhiteSpace(ES) || ES == CS || ES == SS || ES == RS)
                Errors.Add(Snip2.CreateInvalidDataElementSeparatorError(isa));
            // ISA16 must be exactly the component separator in use.
            if (isa[16].Length != 1 || isa[16][0] != CS || char.IsLetterOrDigit(CS) || CS == SS || CS == RS)
                Errors.Add(Snip2.CreateInvalidComponentElementSeparatorError(isa));

            // Without IEA, the IEA checks are skipped.
            if (iea == null)
            {
                Errors.Add(Snip2.CreatePrematureEndOfFileError(isa));
                return;
            }
            if (iea[2] != isa[13]) Errors.Add(Snip2.CreateISA13NotIdenticalToIEA02(isa, isa[13], iea[2]));
            if (iea[1] != Interchange.FunctionalGroups.Count.ToString()) Errors.Add(Snip2.CreateIEA01InvalidIncludedGroupsCountError(iea));
            // Each group in a set of groups sharing a GS06 gets its own error carrying the shared
            // count. For example, three groups with the same GS06 produce three errors, each with
            // count 3.
            foreach (var same in Interchange.FunctionalGroups.Where(g => g.GS != null).GroupBy(g => g.GS[6]).Where(g => g.Count() > 1))
                foreach (var group in same)
                    Errors.Add(Snip2.CreateGS06NotUniqueError(group.GS, same.Count()));
        }

        /// <summary>
        /// Fixed SNIP4 rules: REF02 forms by REF01 qualifier, telephone numbers and extensions in
        /// PER, PWK05/06 with transmission codes, no decimal point in HI codes, EQ01 with EQ02.
        /// </summary>
        void CheckSituationalRules()
        {
            // Only transaction set segments are checked; envelope segments are not.
            foreach (var segment in Interchange.FunctionalGroups.SelectMany(g => g.TransactionSets).SelectMany(s => s.Segments))
            {
                var elements = segment.SegmentStandard?.Elements;
                // A standard without element definitions, such as the unknown-segment stub, is
                // skipped.
                if (elements == null) continue;
                switch (segment.ID)
                {
                    // REF02 is checked against a form chosen by the REF01 qualifier; other
                    // qualifiers pass. Errors are attached to the REF02 standard, elements[1].
                    case "REF" when elements.Count > 1:
                        var id = segment[2];
                        Func<Segment, ElementStandard, EdiError> create = null;
                        switch (segment[1])
                        {
                            case "EI": if (!Regex.IsMatch(id, @"^\d{9}$")) create = EdiErrorFactory.Snip4Line.CreateSemanticRuleEIIdNotValidError; break;
                            case "SY": if (!Regex.IsMatch(id, @"^\d{9}$")) create = EdiErrorFactory.Snip4Line.CreateSemanticRuleSYIdNotValidError; break;
                            case "1G": if (!Regex.IsMatch(id, @"^([A-Z]\d{5}|[A-Z]{3}\d{3})$")) create = EdiErrorFactory.Snip4Line.CreateSemanticRule1GIdNotValidError; break;
                            case "4N": if (!Regex.IsMatch(id, "^[1-7]$")) create = EdiErrorFactory.Snip4Line.CreateSemanticRule4NIdNotValidError; break;
                            case "F5": if (id != "Y" && id != "N") create = EdiErrorFactory.Snip4Line.CreateSemanticRuleF5IdNotValidError; break;
                            case "T4": if (id != "Y") create = EdiErrorFactory.Snip4Line.CreateSemanticRuleT4IdNotValidError; break;
                        }
                        if (create != null) Errors.Add(create(segment, elements[1]));
                        break;
                    case "PER":
                        // Qualifier and number pairs at positions 3/4, 5/6, 7/8, and so on. A pair
                        // is checked only while both the standard and the segment reach its number
                        // position.
                        for (int q = 3; q + 1 <= elements.Count && q + 1 < segment.Elements.Count; q += 2)
                        {
                            var number = segment[q + 1];
                            // TE and FX numbers must be exactly 10 digits; elements[q] is the
                            // standard for position q + 1. An empty EX passes.
                            if ((segment[q] == "TE" || segment[q] == "FX") && !Regex.IsMatch(number, @"^\d{10}$"))
                                Errors.Add(EdiErrorFactory.Snip4Line.CreateSemanticRulePhoneNumberNotValidError(segment, elements[q]));
                            else if (segment[q] == "EX" && !number.All(char.IsDigit))
                                Errors.Add(EdiErrorFactory.Snip4Line.CreateSemanticRuleExtensionNotValidError(segment, elements[q]));
                        }
                        break;
                    case "PWK":
                        // For the listed PWK02 codes, PWK05 and PWK06 must both be present; each
                        // empty one is reported separately.
                        if (new[] { "BM", "EL", "EM", "FX", "FT" }.Contains(segment[2]) && elements.Count >= 6)
                            foreach (var position in new[] { 5, 6 }.Where(p => segment[p].Length == 0))
                                Errors.Add(EdiErrorFactory.Snip4Line.CreateSemanticRulePWK0506Violation(segment, elements[position - 1]));
                        break;
                    case "HI":
                        // Index 0 is the segment ID, so only data elements are searched.
                        if (segment.Elements.Skip(1).Any(e => e.Contains(".")))
                            Errors.Add(EdiErrorFactory.Snip4Line.CreateSemanticRuleHIDecimalPointViolation(segment));
                        break;
                    case "EQ":
                        // Having both EQ01 and EQ02 is an error.
                        if (segment[1].Length > 0 && segment[2].Length > 0)
                            Errors.Add(EdiErrorFactory.Snip4Line.CreateInvalidEQ01AndEQ02BothPresentError(segment));
                        break;
                }
            }
        }

        /// <summary>
        /// SNIP5: N4 state (US and Canada), ZIP code (US), country and subdivision against the
        /// embedded code sets.
        /// </summary>
        void CheckCodeSets()
        {
            var n4s = Interchange.FunctionalGroups.SelectMany(g => g.TransactionSets).SelectMany(s => s.Segments)
                .Where(s => s.ID == "N4" && s.SegmentStandard?.Elements?.Count > 0).ToList();
            // When there is no N4, the code sets are never loaded.
            if (!n4s.Any()) return;
            var loader = CsvLoader.Instance;
            // Loading is started and then waited on, so the lookups below see complete sets.
            loader.StartLoading(new Dictionary<string, int>
                { { nameof(CsvFileEnum.States), 0 }, { nameof(CsvFileEnum.ZipCodes), 0 }, { nameof(CsvFileEnum.CountryCodes_ISO_3166_1), 0 }, { nameof(CsvFileEnum.Subdivisions_ISO_3166_2), 0 } });
            loader.WaitUntilLoaded();
            foreach (var n4 in n4s)
            {
                // An empty N404 counts as US.
                bool us = n4[4].Length == 0 || n4[4] == "US";
                void Check(int position, CsvFileEnum file, Func<Segment, ElementStandard, EdiError> create, Func<string, string> key = null)
                {
                    var element = n4.SegmentStandard[position - 1];
                    var value = n4[position];
                    // Lookups are lowercased, and a key function can shorten the value first. An
                    // empty value or a missing element standard is not checked.
                    if (element != null && value.Length > 0 && !loader.GetValues(file).Contains((key?.Invoke(value) ?? value).ToLowerInvariant()))
                        Errors.Add(create(n4, element));
                }
                // State is checked for US and Canada, ZIP only for US.
                if (us || n4[4] == "CA") Check(2, CsvFileEnum.States, EdiErrorFactory.Snip5Line.CreateSemanticRuleStateNotValidError);
                // ZIP+4 is cut to five characters, so "123456789" is looked up as "12345".
                if (us) Check(3, CsvFileEnum.ZipCodes, EdiErrorFactory.Snip5Line.CreateSemanticRuleZipCodeNotValidError, v => v.Length > 5 ? v.Substring(0, 5) : v);
                Check(4, CsvFileEnum.CountryCodes_ISO_3166_1, EdiErrorFactory.Snip5Line.CreateSemanticRuleCountryCodeNotValidError);
                // Country (N404) and subdivision (N407) are checked for every N4, whatever its
                // country.
                Check(7, CsvFileEnum.Subdivisions_ISO_3166_2, EdiErrorFactory.Snip5Line.CreateSemanticRuleSubDivisionCodeNotValidError);
            }
        }
    }
}
