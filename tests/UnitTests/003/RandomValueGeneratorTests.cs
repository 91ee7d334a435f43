/*
 * Checks RandomValueGenerator: a fixed seed repeats the same values, generation works by catalog
 * key or built-in name, and the generated parts come from DeidentifierCatalog's value lists.
 */
using System;
using System.Linq;
using IxreNix.Deidentifier.Discovery;
using IxreNix.Deidentifier.Generators;
using Xunit;

namespace UnitTests._003
{
    public class RandomValueGeneratorTests
    {
        /// <summary>
        /// Draws one value from each generator in a fixed order, so two generators match only if
        /// their whole draw sequence matches.
        /// </summary>
        private static string[] Sequence(RandomValueGenerator g) => new[]
        {
            g.NextName(), g.NextIdentifier(), g.NextAlphaNumeric(), g.NextUsAddressLine1(), g.NextSsn9(),
            g.NextDate(new DateTime(2020, 1, 1), new DateTime(2020, 12, 31)), g.NextCptHcpcsCode()
        };

        [Fact]
        public void TheSameSeedGivesTheSameValues()
        {
            // Two generators built with seed 7 must give equal arrays.
            Assert.Equal(Sequence(new RandomValueGenerator(7)), Sequence(new RandomValueGenerator(7)));
        }

        [Fact]
        public void GeneratesByCatalogKeyAndByTheBuiltInName()
        {
            var g = new RandomValueGenerator(1);

            // Every key in the catalog must produce a non-empty value.
            Assert.All(DeidentifierCatalog.Generators, gen => Assert.False(string.IsNullOrEmpty(g.Generate(gen.Key))));
            Assert.Matches("^[0-9]{9}$", g.Generate("person.ssn"));
            // The key is matched despite its surrounding spaces.
            Assert.Contains(g.Generate(" us.state "), Values("us.states"));
            // The upper-case built-in name gives ten digits.
            Assert.Matches("^[0-9]{10}$", g.Generate("IDENTIFIER"));
            // An unknown key throws InvalidOperationException rather than returning a value.
            Assert.Throws<InvalidOperationException>(() => g.Generate("no.such.generator"));
        }

        [Fact]
        public void TheCatalogListsFeedTheValues()
        {
            var g = new RandomValueGenerator(3);

            // The name is split into a first name (part 0) and a last name (part 1).
            string[] name = g.NextName().Split(' ');
            Assert.Contains(name[0], Values("person.first_names"));
            Assert.Contains(name[1], Values("person.last_names"));
            // Only the first five characters of the nine-digit ZIP are looked up.
            Assert.Contains(g.NextUsZip9().Substring(0, 5), Values("us.zip_codes"));
            Assert.Contains(g.NextUsCity(), Values("us.cities"));
            // Part 1 of the address line must be a street name and part 2 a street suffix.
            string[] address = g.NextUsAddressLine1().Split(' ');
            Assert.Contains(address[1], Values("us.street_names"));
            Assert.Contains(address[2], Values("us.street_suffixes"));
            Assert.Contains(g.NextCompanyName().Split(' ')[1], Values("edi.company_suffixes"));
            Assert.Contains(g.NextTaxonomyCode(), Values("edi.taxonomy_codes"));
            Assert.Contains(g.NextIcd10DiagnosisCode(), Values("edi.icd10_diagnosis_codes"));
            Assert.Contains(g.NextCptHcpcsCode(), Values("edi.cpt_hcpcs_codes"));
        }

        private static string[] Values(string key)
        {
            // The key must exist in the catalog; the values are copied into an array for
            // Assert.Contains.
            Assert.True(DeidentifierCatalog.TryGetValueList(key, out var list));
            return list.Values.ToArray();
        }
    }
}
