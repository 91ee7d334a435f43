/*
 * Checks that a deidentifier loaded with the default rules refuses all three processing entry
 * points with a LicenseException and leaves its input untouched. The interchange is flattened to
 * text before the calls and compared afterwards, and element 3 of the standalone segment is read
 * back, so a partial change made before the exception would fail the test.
 */
using System.Linq;
using DaldeLio;
using IxreNix.Deidentifier;
using IxreNix.Deidentifier.Configuration;
using IxreNix.Licensing;
using Xunit;

namespace UnitTests._003
{
    public class SegmentDeidentifierTests
    {
        [Fact]
        public void ApplyingRulesIsRefusedByTheLicenceAndChangesNothing()
        {
            var deidentifier = new SegmentDeidentifier(new DeidentifierConfig { Rules = DefaultSeedProvider.LoadDefaultRules() });
            var interchange = EdiBuilder.Build("HC", "005010X222A1", new[]
            {
                new[] { "ST", "837", "0001", "005010X222A1" },
                new[] { "NM1", "IL", "1", "SMITH", "JOHN", "", "", "", "MI", "555001234" },
                new[] { "SE", "3", "0001" }
            });
            var transaction = interchange.FunctionalGroups[0].TransactionSets[0];
            var segment = new Segment(new[] { "NM1", "IL", "1", "SMITH", "JOHN" }, 1, 0, null, null, null, null);
            // Elements are joined with "*" and segments with "~", so an edit to any element of any
            // segment changes this string.
            string before = string.Join("~", interchange.Segments.Select(s => string.Join("*", s.Elements)));

            Assert.Throws<LicenseException>(() => deidentifier.ProcessInterchange(interchange));
            Assert.Throws<LicenseException>(() => deidentifier.ProcessTransaction(transaction));
            Assert.Throws<LicenseException>(() => deidentifier.ProcessSegment(segment));

            Assert.Equal(before, string.Join("~", interchange.Segments.Select(s => string.Join("*", s.Elements))));
            Assert.Equal("SMITH", segment[3]);
        }
    }
}
