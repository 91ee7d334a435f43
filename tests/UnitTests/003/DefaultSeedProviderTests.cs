/*
 * Checks that DefaultSeedProvider loads rules from its seed file, and that the configuration it
 * writes as JSON deserializes back to the same rules, with the same targets and criteria in the
 * same order.
 */
using System.IO;
using System.Linq;
using System.Text.Json;
using IxreNix.Deidentifier;
using IxreNix.Deidentifier.Configuration;
using Xunit;

namespace UnitTests._003
{
    public class DefaultSeedProviderTests
    {
        [Fact]
        public void LoadsTheRulesOfTheShippedSeedFile()
        {
            Assert.True(File.Exists(DefaultSeedProvider.GetSeedFilePath()));

            var rules = DefaultSeedProvider.LoadDefaultRules();

            // The distinct segment IDs of all loaded rules, sorted, must be exactly these five.
            Assert.Equal(new[] { "DMG", "N3", "N4", "NM1", "REF" }, rules.Select(r => r.SegmentId).Distinct().OrderBy(s => s));
            Assert.All(rules, r => Assert.True(r.Enabled));
            // Single requires exactly one NM1 rule whose criterion is IL at element 1. That rule
            // must replace element 3 with a fixed value.
            var subscriber = rules.Single(r => r.SegmentId == "NM1" && r.Criteria.Any(c => c.ElementPosition == 1 && c.ExpectedValue == "IL"));
            Assert.Contains(subscriber.Targets, t => t.ElementPosition == 3 && t.Replacement.Type == ReplacementType.FixedValue);
        }

        [Fact]
        public void WritesTheDefaultConfigurationAsJsonThatReadsBack()
        {
            string path = Path.GetTempFileName();
            try
            {
                // Fills the file with 100000 characters first, so a write that left old text
                // behind would break the JSON read below.
                File.WriteAllText(path, new string('x', 100000));

                DefaultSeedProvider.WriteDefaultConfig(path);

                var config = JsonSerializer.Deserialize<DeidentifierConfig>(File.ReadAllText(path));
                var expected = DefaultSeedProvider.LoadDefaultRules();
                // The written configuration has no random seed.
                Assert.Null(config.RandomSeed);
                // Projects every target and every criterion into tuples and compares them in
                // order, since the rule objects themselves are not compared.
                Assert.Equal(
                    expected.SelectMany(r => r.Targets.Select(t => (r.SegmentId, r.Description, t.ElementPosition, t.Condition, t.Replacement.Type, t.Replacement.FixedValue))),
                    config.Rules.SelectMany(r => r.Targets.Select(t => (r.SegmentId, r.Description, t.ElementPosition, t.Condition, t.Replacement.Type, t.Replacement.FixedValue))));
                Assert.Equal(
                    expected.SelectMany(r => r.Criteria.Select(c => (c.ElementPosition, c.ExpectedValue))),
                    config.Rules.SelectMany(r => r.Criteria.Select(c => (c.ElementPosition, c.ExpectedValue))));
            }
            finally
            {
                File.Delete(path);
            }
        }
    }
}
