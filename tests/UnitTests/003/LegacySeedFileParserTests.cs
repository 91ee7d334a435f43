/*
 * Checks that LegacySeedFileParser turns a seed text with comment lines, blank lines and
 * star-separated fields into rules. The text covers criteria, targets, a replacement used when the
 * element is missing, and a disabled rule, and two lines yield no rule.
 */
using System.Linq;
using IxreNix.Deidentifier;
using IxreNix.Deidentifier.Configuration;
using Xunit;

namespace UnitTests._003
{
    public class LegacySeedFileParserTests
    {
        [Fact]
        public void ParsesCriteriaTargetsOverridesDisabledAndDescribedRules()
        {
            // The lines are joined with CRLF, so the parser must split on that line ending.
            string content = string.Join("\r\n",
                "#Subscriber",
                "NM1*IL ***DOE*+JOHN*~",
                "",
                "REF*SY **?123456789",
                "#",
                "# NM1*QC NM2***X Y",
                "NOSPACE*LINE",
                "N4*X *");

            var rules = LegacySeedFileParser.Parse(content);

            // Of the eight lines, the blank line, the two comment-only lines, "NOSPACE*LINE" and
            // "N4*X *" yield no rule, leaving three.
            Assert.Equal(3, rules.Count);

            var name = rules[0];
            // The "#Subscriber" line sets the description for the NM1 rule that follows it.
            Assert.Equal(("NM1", true, "Subscriber"), (name.SegmentId, name.Enabled, name.Description));
            Assert.Equal(new[] { (1, "IL") }, name.Criteria.Select(c => (c.ElementPosition, c.ExpectedValue)));
            // Targets 3 and 4 take fixed values, the "+" marker before JOHN still leaves JOHN as
            // the value, and the empty field before the final "~" gives a Blank target at 5.
            Assert.Equal(new[]
                {
                    (3, TargetCondition.Always, ReplacementType.FixedValue, "DOE"),
                    (4, TargetCondition.Always, ReplacementType.FixedValue, "JOHN"),
                    (5, TargetCondition.Always, ReplacementType.Blank, "")
                },
                name.Targets.Select(t => (t.ElementPosition, t.Condition, t.Replacement.Type, t.Replacement.FixedValue)));

            var reference = rules[1];
            // The REF rule still carries "Subscriber" even though a blank line comes between them.
            Assert.Equal(("REF", true, "Subscriber"), (reference.SegmentId, reference.Enabled, reference.Description));
            var whenMissing = Assert.Single(reference.Targets);
            // The "?" prefix makes target 2 a WhenMissing replacement with the text after it.
            Assert.Equal((2, TargetCondition.WhenMissing, "123456789"),
                (whenMissing.ElementPosition, whenMissing.Condition, whenMissing.Replacement.FixedValue));

            var disabled = rules[2];
            // The rule written after "# " is disabled, and the lone "#" before it has cleared the
            // description.
            Assert.Equal(("NM2", false, ""), (disabled.SegmentId, disabled.Enabled, disabled.Description));
            Assert.Equal(new[] { (1, "QC") }, disabled.Criteria.Select(c => (c.ElementPosition, c.ExpectedValue)));
            Assert.Equal(new[] { (3, "X Y") }, disabled.Targets.Select(t => (t.ElementPosition, t.Replacement.FixedValue)));
        }
    }
}
