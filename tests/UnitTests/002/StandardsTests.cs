/*
 * Tests the loaded implementation-guide standards and the rules built on them. Covered are the
 * envelope segments of each guide and the wiring of the 005010X222A1 claim standard: parents,
 * ordinals, paths, lookup by unique id and display strings. Also covered are loops edited in
 * memory, segment identification scores, loop trees, syntax and semantic rules, and CSV code sets.
 * Most tests read the shared claim standard through Claim and pick loops and segments by ID with
 * Loop and Seg. File content is placed straight into a LoopTreeRoot with Pair, with ':', '*', '^'
 * and '~' as separators, so no parsing takes part.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DaldeLio;
using IxreNix.DaldeLio.CodeSets;
using IxreNix.DaldeLio.EDI_Components;
using Xunit;

namespace UnitTests._002
{
    public class StandardsTests
    {
        /// <summary>
        /// GetOrInitialize returns the same instance on each call, as
        /// LoadedStandardIsSharedAndWired asserts, so every test shares one standard and none may
        /// change it.
        /// </summary>
        private static TransactionSetStandard Claim => APFFactory.GetOrInitialize<TransactionSetStandard>(APFFileEnum.Claim_5010x222A1);

        /// <summary>
        /// First throws when no loop has the ID, so a mistyped ID fails the test at once.
        /// </summary>
        private static LoopStandard Loop(string id) => Claim.AllLoops.First(l => l.ID == id);

        /// <summary>
        /// Searches only the loop's own top-level segments, not those of nested loops.
        /// </summary>
        private static SegmentStandard Seg(string loopId, string segmentId) => Loop(loopId).AllTopLevelSegments.First(s => s.ID == segmentId);

        /// <summary>
        /// Pairs a segment standard with a Segment made from raw elements, where element 0 is the
        /// segment ID, and a line number that error assertions later read back.
        /// </summary>
        private static KeyValuePair<SegmentStandard, Segment> Pair(SegmentStandard standard, int line, params string[] elements) =>
            new KeyValuePair<SegmentStandard, Segment>(standard, new Segment(elements, line, 0, null, null, null, standard));

        [Theory]
        [InlineData(CommonSegmentStandardTypeEnum.Enrollment_5010X220, "BE", "005010X220A1")]
        [InlineData(CommonSegmentStandardTypeEnum.Payment_5010x221, "HP", "005010X221,005010X221A1")]
        [InlineData(CommonSegmentStandardTypeEnum.Claim_5010X222, "HC", "005010X222,005010X222A1")]
        [InlineData(CommonSegmentStandardTypeEnum.Claim_5010X223, "HC", "005010X223,005010X223A2")]
        [InlineData(CommonSegmentStandardTypeEnum.Claim_5010X224, "HC", "005010X224,005010X224A2")]
        [InlineData(CommonSegmentStandardTypeEnum.EligibilityRequest_5010X279A1, "HB,HS", "005010X279,005010X279A1")]
        [InlineData(CommonSegmentStandardTypeEnum.EligibilityResponse_5010X279A1, "HB,HS", "005010X279,005010X279A1")]
        [InlineData(CommonSegmentStandardTypeEnum.ClaimStatusRequest_5010X212, "HR,HN", "005010X212")]
        [InlineData(CommonSegmentStandardTypeEnum.ClaimStatusResponse_5010X212, "HR,HN", "005010X212")]
        [InlineData(CommonSegmentStandardTypeEnum.ClaimCA_5010X214, "HN", "005010X214")]
        [InlineData(CommonSegmentStandardTypeEnum.ClaimAttachments_6020X316, "PI", "006020X316")]
        [InlineData(CommonSegmentStandardTypeEnum.PremiumPayment_5010X218, "RA", "005010X218")]
        [InlineData(CommonSegmentStandardTypeEnum.ServiceReview_5010X217_Request, "HI", "005010X217")]
        [InlineData(CommonSegmentStandardTypeEnum.ServiceReview_5010X217_Response, "HI", "005010X217")]
        public void EnvelopeStandardsOfEachGuide(CommonSegmentStandardTypeEnum type, string gs01, string gs08)
        {
            // For every guide, the dictionary holds exactly the four envelope segments, in ISA,
            // GS, GE, IEA order.
            var envelope = CommonSegmentStandardFactory.GetSegmentStandardDictionary(type);

            Assert.Equal(new[] { "ISA", "GS", "GE", "IEA" }, envelope.Values.Select(s => s.ID));
            var gs = CommonSegmentStandardFactory.GetSegmentStandard(type, CommonSegmentEnum.GS);
            Assert.Same(envelope[CommonSegmentEnum.GS], gs);
            // Allowed values are compared in order. A comma in the inline data separates several
            // codes, as in "HB,HS".
            Assert.Equal(gs01.Split(','), gs.Elements[0].AllowedValues);
            Assert.Equal(gs08.Split(','), gs.Elements[7].AllowedValues);
            // ISA -> GS, GE -> IEA or another GS, IEA -> ISA
            Assert.Contains(gs, envelope[CommonSegmentEnum.ISA].PreExpectedSegmentsAfter);
            // GE may be followed by IEA or another GS, in that order.
            Assert.Equal(new[] { envelope[CommonSegmentEnum.IEA], gs }, envelope[CommonSegmentEnum.GE].PreExpectedSegmentsAfter);
            Assert.Contains(envelope[CommonSegmentEnum.ISA], envelope[CommonSegmentEnum.IEA].PreExpectedSegmentsAfter);
        }

        [Fact]
        public void LoadedStandardIsSharedAndWired()
        {
            var ts = Claim;

            Assert.Same(ts, APFFactory.GetOrInitialize<TransactionSetStandard>(APFFileEnum.Claim_5010x222A1));
            Assert.Equal("ST", ts.AllSegments.First().ID);
            Assert.Equal("SE", ts.AllSegments.Last().ID);
            // There are as many top-level segments as segments with no parent loop.
            Assert.Equal(ts.AllTopLevelSegments.Count, ts.AllSegments.Count(s => s.ParentLoop == null));
            foreach (var segment in ts.AllSegments)
            {
                Assert.Same(ts, segment.TransactionSet);
                Assert.NotNull(segment.PreExpectedSegmentsAfter);
                Assert.NotNull(segment.PreExpectedSegmentsIdsAfter);
                // Segment ordinals are 1-based positions in the owning list: the parent loop's
                // top-level segments, or the set's when there is no parent.
                Assert.Equal(segment.ParentLoop == null ? ts.AllTopLevelSegments.IndexOf(segment) + 1 : segment.ParentLoop.AllTopLevelSegments.IndexOf(segment) + 1, segment.Ordinal);
                for (var i = 0; i < segment.Elements.Count; i++)
                {
                    Assert.Same(segment, segment.Elements[i].ParentSegment);
                    // Element ordinals are 1-based, so Elements[2] has ordinal 3; that is why it
                    // prints as NM103 below.
                    Assert.Equal(i + 1, segment.Elements[i].Ordinal);
                }
                foreach (var composite in segment.Elements.OfType<CompositeElement>())
                    Assert.All(composite.Elements, c => Assert.Same(composite, c.ParentElement));
                // Rules may be null, and null is treated here as no rules.
                Assert.All(segment.Rules ?? new List<SyntaxRule>(), r => Assert.Same(segment, r.Parent));
            }

            // Parents follow the nesting of the loops.
            Assert.Equal("2000A", Loop("2010AA").ParentLoop.ID);
            Assert.Equal("2300", Loop("2400").ParentLoop.ID);
            // Ancestors are listed nearest first: 2400 sits in 2300, which sits in 2000B.
            Assert.Equal(new[] { "2300", "2000B" }, Loop("2400").GetLoopParentsHierarchy().Select(l => l.ID));
            foreach (var loop in ts.AllLoops)
            {
                Assert.Same(ts, loop.TransactionSet);
                Assert.Equal((loop.ParentLoop?.AllTopLevelLoops ?? ts.AllTopLevelLoops).IndexOf(loop) + 1, loop.Ordinal);
                // The path chains ordinals from ROOT with backslashes. For example, a child with
                // ordinal 1 under a top-level loop with ordinal 2 is ROOT\2\1.
                Assert.Equal($"{loop.ParentLoop?.OrdinalPath ?? "ROOT"}\\{loop.Ordinal}", loop.OrdinalPath);
            }
        }

        [Fact]
        public void BrowseLoadedStandard()
        {
            var ts = Claim;
            var nm1 = Seg("2010AA", "NM1");
            var element = nm1.Elements[2];

            // Find resolves elements, segments and loops by UniqueId and returns null for an
            // unknown id. FindAll gives the single match.
            Assert.Same(element, ts.Find(element.UniqueId));
            Assert.Same(nm1, ts.Find(nm1.UniqueId));
            Assert.Same(Loop("2400"), ts.Find(Loop("2400").UniqueId));
            Assert.Null(ts.Find("no such id"));
            Assert.Equal(new IUniqueEntity[] { element }, ts.FindAll(element.UniqueId));

            // Each format string selects a layout. "loop" gives loop:segment, "init" puts the loop
            // in brackets before the ID and name, and "long-fullID" chains the loop ancestry with
            // arrows. With no format, a top-level segment shows [Root].
            Assert.Equal("2010AA:NM1", nm1.ToString("loop"));
            Assert.Equal($"[2010AA] NM1 {nm1.Name}", nm1.ToString("init"));
            Assert.Equal($"2000A->2010AA->NM1 <{nm1.Name}>", nm1.ToString("long-fullID"));
            Assert.Equal($"[Root] ST {ts.AllSegments[0].Name}", ts.AllSegments[0].ToString());
            // "seg-index" joins the segment ID and the padded ordinal, so ordinal 3 gives NM103.
            Assert.Equal("NM103", element.ToString("seg-index"));
            Assert.Equal("[2010AA]:" + Loop("2010AA").Name, Loop("2010AA").ToString("short-name&id"));
        }

        [Fact]
        public void CompositeHeldAsAnElementFindsItsComponents()
        {
            // CLM05 is a composite. Held as its base type ElementStandard, Find and FindAll still
            // reach its components.
            var composite = (CompositeElement)Seg("2300", "CLM").Elements[4];
            ElementStandard element = composite;

            Assert.Same(composite[1], element.Find(composite[1].UniqueId));
            Assert.Equal(new IUniqueEntity[] { composite[1] }, element.FindAll(composite[1].UniqueId));
        }

        [Fact]
        public void EditedLoopsKeepTheirOrderAndParentLinks()
        {
            // Deserialized so that ParentUniqueId starts with a stale value, which setting
            // ParentLoop must replace.
            var nm1 = Newtonsoft.Json.JsonConvert.DeserializeObject<SegmentStandard>("{\"ID\":\"NM1\",\"ParentUniqueId\":\"a removed loop\"}");
            var first = new LoopStandard { ID = "2010A", Children = new List<IEdiPart> { nm1 } };
            var second = new LoopStandard { ID = "2010B", Children = new List<IEdiPart> { new SegmentStandard { ID = "N3" } } };
            var loop = new LoopStandard { ID = "2000", Children = new List<IEdiPart> { new SegmentStandard { ID = "HL" }, first, second } };
            var outer = new LoopStandard { ID = "1000", Children = new List<IEdiPart> { loop } };
            // Parent links are set by hand after the children lists are built.
            first.ParentLoop = loop;
            second.ParentLoop = loop;
            loop.ParentLoop = outer;
            // The loaded segment moved into a loop.
            nm1.ParentLoop = first;

            Assert.Equal(first.UniqueId, nm1.ParentUniqueId);
            // GetAllLoopsAfter lists the sibling loops that follow the given loop.
            Assert.Equal(new[] { "2010B" }, loop.GetAllLoopsAfter(first).Select(l => l.ID));
            Assert.Equal(1, first.CalculateOrdinal());
            // AllSegments walks children in order and descends into nested loops, so NM1 appears
            // between HL and N3.
            Assert.Equal("HL NM1 N3", string.Join(" ", outer.AllSegments.Select(s => s.ID)));

            // Moves first one place down, after second. Its ordinal goes from 1 to 2, and no loop
            // follows it any more.
            loop.MoveChildDown(first);

            Assert.Equal(2, first.CalculateOrdinal());
            Assert.Equal("HL N3 NM1", string.Join(" ", outer.AllSegments.Select(s => s.ID)));
            Assert.Empty(loop.GetAllLoopsAfter(first));
        }

        [Fact]
        public void PossibleNextSegments()
        {
            var ts = Claim;

            // ST can only be followed by BHT.
            Assert.Equal(new[] { "BHT" }, ts.AllSegments[0].GetPossibleNextSegments().Select(s => s.ID));
            // The last segment of a service line may be followed by another service line.
            var lastOfServiceLine = Loop("2400").AllSegments.Last();
            Assert.Contains(Loop("2400").AllSegments.First(), lastOfServiceLine.GetPossibleNextSegments());
        }

        [Fact]
        public void HLIsIdentifiedByItsLevelCode()
        {
            // A billing-provider HL: HL03 is level code 20 and there is no parent.
            string[] billingProvider = { "HL", "1", "", "20", "1" };

            // 2000A's HL matches code 20 and scores 1; 2000B's HL, whose level code differs,
            // scores 0.
            Assert.Equal(1, Seg("2000A", "HL").CanBeIdentifiedUsingAllowedValues(billingProvider, null));
            Assert.Equal(0, Seg("2000B", "HL").CanBeIdentifiedUsingAllowedValues(billingProvider, null));
        }

        [Fact]
        public void LastComponentOfACompositeAddsToTheScore()
        {
            // The score of 2 comes from two components of the single CLM05, so components are
            // scored one by one rather than as one value.
            var validator = Validator.GetValidator(GuideSamples.Professional837.Build());

            // CLM05-2 "B" and CLM05-3 "1", the last of the three pieces, are allowed values.
            Assert.Equal(2, Seg("2300", "CLM").CanBeIdentifiedUsingAllowedValues(new[] { "CLM", "CLAIM1", "100", "", "", "11:B:1" }, validator));
        }

        [Fact]
        public void StandardLoopTreeMirrorsTheLoops()
        {
            var ts = Claim;
            // Null builds a new tree whose root holds the standard and whose nodes mirror
            // AllTopLevelLoops at each level. Passing an existing tree returns that same tree.
            var tree = Validator.GenerateLoopTreeRoot(ts, null);

            Assert.Same(ts, tree.Root.Data);
            // Minus one for the root node, which stands for the set itself.
            Assert.Equal(ts.AllLoops.Count, tree.GetAllLoopTreeNodes().Count - 1);
            Assert.All(tree.GetAllLoopTreeNodes(), node => Assert.Equal(node.Data.AllTopLevelLoops, node.Children.Select(c => c.Data)));
            Assert.Same(tree, Validator.GenerateLoopTreeRoot(ts, tree));
        }

        [Fact]
        public void LoopTreeValidationFindsMissingAndRepeatedLoops()
        {
            var ts = Claim;
            var standardTree = Validator.GenerateLoopTreeRoot(ts, null);
            var file = new LoopTreeRoot(ts, (':', '*', '^', '~'));
            file.Root.TopLevelSegments.Add(Pair(ts.AllSegments[0], 1, "ST", "837", "0001"));
            var line = 2;
            // 1000A (max 1) twice, 1000B not at all
            foreach (var _ in new[] { 1, 2 })
                file.Root.AddChild(Loop("1000A")).TopLevelSegments.Add(Pair(Seg("1000A", "NM1"), line++, "NM1", "41", "2", "SUBMITTER"));

            var errors = LoopTreeRoot.ValidateLoopTree(standardTree.Root, file.Root);

            var missing = Assert.Single(errors, e => e.ErrorCodeEnum == ErrorCodeEnum.MandatoryLoopMissing && e.Description.Contains("1000B"));
            Assert.Equal(1, missing.Segment.LineNumber);
            Assert.EndsWith("is missing! near ROOT near Line 1", missing.Description);
            var repeated = Assert.Single(errors, e => e.ErrorCodeEnum == ErrorCodeEnum.LoopMaxRepetitionExceeded);
            Assert.Contains("1000A", repeated.Description);
            Assert.Equal(3, repeated.Segment.LineNumber);
            Assert.DoesNotContain(errors, e => e.ErrorCodeEnum == ErrorCodeEnum.MandatoryLoopMissing && e.Description.Contains("1000A"));
        }

        [Fact]
        public void FileTreeLooksUpSegmentsAndElementsBelowTheQueriedNode()
        {
            var ts = Claim;
            var sbr = Seg("2000B", "SBR");
            var clm = Seg("2300", "CLM");
            var file = new LoopTreeRoot(ts, (':', '*', '^', '~'));
            file.Root.TopLevelSegments.Add(Pair(ts.AllSegments[0], 1, "ST", "837", "0001"));
            var subscriber = file.Root.AddChild(Loop("2000B"));
            subscriber.TopLevelSegments.Add(Pair(sbr, 2, "SBR", "P", "18"));
            subscriber.AddChild(Loop("2300")).TopLevelSegments.Add(Pair(clm, 3, "CLM", "CLAIM1", "100", "", "", "11:B:1"));

            // From the root each segment counts once, and a component gives its own piece.
            Assert.Single(file.Root.GetSegments(clm));
            // Returns element values paired with their segment; SBR01 holds P.
            Assert.Equal(new[] { "P" }, file.Root.GetElementsWithSegments(sbr.Elements[0]).Select(p => p.Value));
            // Component 0 of CLM05 yields only "11", the first piece of "11:B:1".
            Assert.Equal(new[] { "11" }, file.Root.GetElementsWithSegments(((CompositeElement)clm.Elements[4])[0]).Select(p => p.Value));
            // SBR01 and CLM05 are present. NM103 of 2010BA is not, since the tree has no 2010BA
            // loop.
            Assert.True(file.SemanticSubjectExists(sbr.Elements[0]));
            Assert.True(file.SemanticSubjectExists(clm.Elements[4]));
            Assert.False(file.SemanticSubjectExists(Seg("2010BA", "NM1").Elements[2]));
        }

        [Theory]
        [InlineData(RuleTypeEnum.Required, new[] { 1, 2 }, "At least one of N301 and N302 is required.")]
        [InlineData(RuleTypeEnum.Conditional, new[] { 1, 2, 3 }, "If N301 is present, then both N302 and N303 are required.")]
        [InlineData(RuleTypeEnum.Exclusion, new[] { 1, 2 }, "Only one of N301 or N302 may be present.")]
        [InlineData(RuleTypeEnum.ListConditional, new[] { 1, 2, 3 }, "If N301 is present, then at least one of N302 or N303 is required.")]
        [InlineData(RuleTypeEnum.Paired, new[] { 1, 2 }, "If either N301 or N302 is present, then the other is required")]
        public void SyntaxRuleDescriptions(RuleTypeEnum type, int[] positions, string expected)
        {
            // The lower-case ID "n3" is shown upper-cased in descriptions, and positions become
            // references such as N301.
            var rule = new SyntaxRule(type, new SegmentStandard { ID = "n3" }, positions.ToList());

            Assert.Equal(expected, rule.GetDescription());
        }

        [Theory]
        [InlineData("P", "", 1)]
        [InlineData("P", "CI", 0)]
        [InlineData("S", "", 0)]
        public void SemanticRuleRaisesViolationOnlyWhenPremiseHoldsAndConclusionFails(string sbr01, string sbr09, int expected)
        {
            var ts = Claim;
            var sbr = Seg("2000B", "SBR");
            // If SBR01 = "P" then SBR09 must have a value, for every 2000B loop.
            var rule = new SemanticRule(sbr.Elements[8]) { ScopeId = Loop("2000B").UniqueId };
            rule.Premise.Clauses.Add(new SemanticRuleClause(sbr.Elements[0]) { Operator = SemanticRuleOperatorEnum.Equal, Object = "P" });
            rule.Conclusion.Clause.Operator = SemanticRuleOperatorEnum.HasValue;

            var file = new LoopTreeRoot(ts, (':', '*', '^', '~'));
            file.Root.TopLevelSegments.Add(Pair(ts.AllSegments[0], 1, "ST", "837", "0001"));
            var subscriber = file.Root.AddChild(Loop("2000B"));
            subscriber.TopLevelSegments.Add(Pair(Seg("2000B", "HL"), 2, "HL", "2", "1", "22", "0"));
            // Empty elements pad the SBR segment so sbr09 lands at index 9, which is SBR09.
            subscriber.TopLevelSegments.Add(Pair(sbr, 3, "SBR", sbr01, "18", "", "", "", "", "", "", sbr09));

            var errors = rule.Evaluate(file);

            Assert.Equal(expected, errors.Count);
            Assert.All(errors, e => Assert.Equal(ErrorCodeEnum.SemanticRuleViolation, e.ErrorCodeEnum));
            Assert.All(errors, e => Assert.Equal(3, e.Segment.LineNumber));
        }

        [Theory]
        [InlineData(SemanticRuleOperatorEnum.StartsWith, 0)]
        [InlineData(SemanticRuleOperatorEnum.NotContains, 1)]
        public void PremiseAppliesEachChainOperatorInTurnAndAnAbsentElementHasNoText(SemanticRuleOperatorEnum onNm103, int expected)
        {
            var ts = Claim;
            var sbr = Seg("2000B", "SBR");
            // If SBR01 = "S" And SBR02 = "18" Or NM103 (no 2010BA here) <onNm103> "DOE", then SBR09 must have a value.
            var rule = new SemanticRule(sbr.Elements[8]) { ScopeId = Loop("2000B").UniqueId };
            rule.Premise.Clauses.Add(new SemanticRuleClause(sbr.Elements[0]) { Operator = SemanticRuleOperatorEnum.Equal, Object = "S" });
            rule.Premise.Clauses.Add(new SemanticRuleClause(sbr.Elements[1]) { Operator = SemanticRuleOperatorEnum.Equal, Object = "18" });
            rule.Premise.Clauses.Add(new SemanticRuleClause(Seg("2010BA", "NM1").Elements[2]) { Operator = onNm103, Object = "DOE" });
            // Operators join the clauses in turn: (S And 18) Or NM103-clause. SBR01 is P here, so
            // the result rests on the NM103 clause.
            rule.Premise.Operators.AddRange(new[] { SemanticRuleClauseChainOperatorEnum.And, SemanticRuleClauseChainOperatorEnum.Or });
            rule.Conclusion.Clause.Operator = SemanticRuleOperatorEnum.HasValue;

            var file = new LoopTreeRoot(ts, (':', '*', '^', '~'));
            file.Root.TopLevelSegments.Add(Pair(ts.AllSegments[0], 1, "ST", "837", "0001"));
            var subscriber = file.Root.AddChild(Loop("2000B"));
            subscriber.TopLevelSegments.Add(Pair(Seg("2000B", "HL"), 2, "HL", "2", "1", "22", "0"));
            subscriber.TopLevelSegments.Add(Pair(sbr, 3, "SBR", "P", "18"));

            // With no 2010BA, NM103 has no text. StartsWith "DOE" is then false and gives no
            // error, while NotContains "DOE" is true, and with SBR09 absent it gives one
            // violation.
            Assert.Equal(expected, rule.Evaluate(file).Count);
        }

        [Fact]
        public void CodeSetsLoadFromEmbeddedCsvs()
        {
            // A program's own load of one code set, then a request such as the validator's.
            var loader = (CsvLoader)Activator.CreateInstance(typeof(CsvLoader), nonPublic: true);
            loader.StartLoading(new Dictionary<string, int> { { nameof(CsvFileEnum.States), 0 } });
            // The second request repeats States and adds an unknown name; neither call is expected
            // to throw.
            loader.StartLoading(new Dictionary<string, int>
            {
                { nameof(CsvFileEnum.States), 0 },
                { nameof(CsvFileEnum.ZipCodes), 0 },
                { nameof(CsvFileEnum.CountryCodes_ISO_3166_1), 0 },
                { nameof(CsvFileEnum.Subdivisions_ISO_3166_2), 0 },
                { "NoSuchCodeSet", 0 }
            });
            // Values are read only after WaitUntilLoaded returns.
            loader.WaitUntilLoaded();

            // Codes are looked up in lower case, and States holds "on" as well as "ny".
            Assert.Contains("ny", loader.GetValues(CsvFileEnum.States));
            Assert.Contains("on", loader.GetValues(CsvFileEnum.States));
            var zips = loader.GetValues(CsvFileEnum.ZipCodes);
            // ZIP codes are kept as text with their leading zeros: 00502 is present, 00000 is not.
            Assert.Contains("00502", zips);
            Assert.Contains("90210", zips);
            Assert.DoesNotContain("00000", zips);
            Assert.Contains("us", loader.GetValues(CsvFileEnum.CountryCodes_ISO_3166_1));
            Assert.Contains("on", loader.GetValues(CsvFileEnum.Subdivisions_ISO_3166_2));
        }
    }
}
