/*
 * Checks that SegmentRuleSeeder turns each pair of original and replaced segments into one
 * fixed-value rule per differing element, with the matching elements of the original as criteria.
 * It also checks that a pair whose segment ids differ is rejected with an ArgumentException.
 */
using System;
using System.Linq;
using DaldeLio;
using IxreNix.Deidentifier;
using IxreNix.Deidentifier.Configuration;
using Xunit;

namespace UnitTests._003
{
    public class SegmentRuleSeederTests
    {
        private static Segment Seg(params string[] elements) => new Segment(elements, 1, 0, null, null, null, null);

        [Fact]
        public void BuildsOneFixedRulePerChangedElementWithTheKeptElementsAsCriteria()
        {
            // Trace for NM1: element 1 goes from IL to empty and element 2 stays "1", so both
            // become criteria with the original values; elements 3 and 4 differ, giving two rules.
            // For REF, element 1 is emptied and becomes a criterion, and element 2 exists only in
            // the replacement, giving one rule.
            var rules = SegmentRuleSeeder.BuildRules(new[]
            {
                new SegmentRuleSeed(Seg("NM1", "IL", "1", "SMITH", "JOHN"), Seg("NM1", "", "1", "DOE", "JANE")),
                new SegmentRuleSeed(Seg("REF", "SY"), Seg("REF", "", "123456789"))
            });

            Assert.Equal(new[] { ("NM1", 3, "DOE"), ("NM1", 4, "JANE"), ("REF", 2, "123456789") },
                rules.Select(r => (r.SegmentId, Assert.Single(r.Targets).ElementPosition, r.Targets[0].Replacement.FixedValue)));
            Assert.All(rules, r =>
            {
                Assert.True(r.Enabled);
                Assert.Equal(TargetCondition.Always, r.Targets[0].Condition);
                Assert.Equal(ReplacementType.FixedValue, r.Targets[0].Replacement.Type);
            });
            Assert.All(rules.Take(2), r => Assert.Equal(new[] { (1, "IL"), (2, "1") }, r.Criteria.Select(c => (c.ElementPosition, c.ExpectedValue))));
            Assert.Equal(new[] { (1, "SY") }, rules[2].Criteria.Select(c => (c.ElementPosition, c.ExpectedValue)));
            // The two NM1 rules hold separate criterion objects, so editing one rule's criteria
            // leaves the other as it is.
            Assert.NotSame(rules[0].Criteria[0], rules[1].Criteria[0]);

            // Only element 2 differs here, so exactly one rule with one target comes out.
            var dmg = SegmentRuleSeeder.BuildRules(new[] { new SegmentRuleSeed(Seg("DMG", "D8", "19800101", "M"), Seg("DMG", "D8", "19700101", "M")) });
            Assert.Equal((2, "19700101"), (Assert.Single(Assert.Single(dmg).Targets).ElementPosition, dmg[0].Targets[0].Replacement.FixedValue));
        }

        [Fact]
        public void RejectsPairsWithDifferentSegmentIds()
        {
            Assert.Throws<ArgumentException>(() =>
                SegmentRuleSeeder.BuildRules(new[] { new SegmentRuleSeed(Seg("NM1", "IL"), Seg("N3", "X")) }));
        }
    }
}
