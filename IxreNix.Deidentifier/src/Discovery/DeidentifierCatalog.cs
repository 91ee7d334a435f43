/*
 * Holds a fixed, in-memory registry of replacement sources: named value lists and named
 * generators, each found by a string key. Both tables are built once as static readonly arrays,
 * exposed as plain sequences and searched in declaration order. A generator entry holds only a
 * delegate over RandomValueGenerator, so the random state, and any seed, belongs to the generator
 * instance the caller passes to Generate.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IxreNix.Deidentifier.Generators;

namespace IxreNix.Deidentifier.Discovery
{
    /// <summary>
    /// The named value lists and generators that replacement strategies refer to by key.
    /// </summary>
    public static class DeidentifierCatalog
    {
        /// <summary>
        /// Each entry is a key, a display name and then its values in order. The params constructor
        /// takes everything after the first two arguments as values, so the ZIP list holds six
        /// codes.
        /// </summary>
        private static readonly CatalogValueList[] _valueLists =
        {
            new CatalogValueList("person.first_names", "First names", "JOHN", "JANE", "ALEX", "TAYLOR", "JORDAN", "CASEY"),
            new CatalogValueList("person.last_names", "Last names", "DOE", "SMITH", "JOHNSON", "DAVIS", "MILLER", "BROWN"),
            new CatalogValueList("us.zip_codes", "US ZIP codes", "19103", "10001", "60601", "73301", "94105", "33101"),
            new CatalogValueList("us.states", "US states", "PA", "NY", "IL", "TX", "CA", "FL"),
            new CatalogValueList("us.cities", "US cities", "CENTERVILLE", "SPRINGFIELD", "FRANKLIN", "GREENVILLE", "FAIRVIEW"),
            new CatalogValueList("us.street_names", "US street names", "MAIN", "OAK", "MAPLE", "PARK", "WASHINGTON", "LAKE"),
            new CatalogValueList("us.street_suffixes", "US street suffixes", "ST", "AVE", "RD", "BLVD", "LN", "DR"),
            new CatalogValueList("edi.company_suffixes", "Company suffixes", "INC", "LLC", "CORP", "GROUP", "ASSOCIATES"),
            new CatalogValueList("edi.taxonomy_codes", "Provider taxonomy codes", "207Q00000X", "208D00000X", "207R00000X", "363L00000X", "261QP2300X"),
            new CatalogValueList("edi.icd10_diagnosis_codes", "ICD-10 diagnosis codes", "Z0000", "I10", "E119", "J069", "K219"),
            new CatalogValueList("edi.cpt_hcpcs_codes", "CPT/HCPCS codes", "99213", "99214", "99203", "36415", "85025", "G0439")
        };

        /// <summary>
        /// Each entry maps a key to one RandomValueGenerator method. The lambda runs only when
        /// Generate is called, so building this table draws no values.
        /// </summary>
        private static readonly CatalogGenerator[] _generators =
        {
            new CatalogGenerator("person.name", "Person name", g => g.NextName()),
            new CatalogGenerator("id.digits", "Identifier (10 digits)", g => g.NextIdentifier()),
            new CatalogGenerator("id.alphanumeric", "Alphanumeric (10)", g => g.NextAlphaNumeric()),
            new CatalogGenerator("time.hhmm", "Time (HHMM)", g => g.NextTimeHHmm()),
            new CatalogGenerator("date.d8", "Date (CCYYMMDD)", g => g.NextDate()),
            new CatalogGenerator("date.rd8", "Date range (CCYYMMDD-CCYYMMDD)", g => g.NextDateRangeRd8()),
            new CatalogGenerator("us.zip5", "US ZIP (5)", g => g.NextUsZip5()),
            new CatalogGenerator("us.zip9", "US ZIP (9)", g => g.NextUsZip9()),
            new CatalogGenerator("us.state", "US state", g => g.NextUsState()),
            new CatalogGenerator("us.city", "US city", g => g.NextUsCity()),
            new CatalogGenerator("us.address_line1", "US address line", g => g.NextUsAddressLine1()),
            new CatalogGenerator("person.phone", "Phone number (10 digits)", g => g.NextPhoneNumberDigits()),
            new CatalogGenerator("person.ssn", "SSN (9 digits)", g => g.NextSsn9()),
            new CatalogGenerator("edi.company_name", "Company name", g => g.NextCompanyName()),
            new CatalogGenerator("edi.taxonomy_code", "Provider taxonomy code", g => g.NextTaxonomyCode()),
            new CatalogGenerator("edi.icd10_diagnosis_code", "ICD-10 diagnosis code", g => g.NextIcd10DiagnosisCode()),
            new CatalogGenerator("edi.cpt_hcpcs_code", "CPT/HCPCS code", g => g.NextCptHcpcsCode())
        };

        /// <summary>
        /// Enumerates the list entries in declaration order.
        /// </summary>
        public static IEnumerable<CatalogValueList> ValueLists => _valueLists;

        public static IEnumerable<CatalogGenerator> Generators => _generators;

        /// <summary>
        /// Finds a value list by its exact key.
        /// </summary>
        public static bool TryGetValueList(string key, out CatalogValueList list)
        {
            // A linear scan with ordinal, case-sensitive equality, so "US.STATES" finds nothing.
            // With duplicate keys the first entry wins. When nothing matches, list is null and
            // false is returned.
            list = _valueLists.FirstOrDefault(l => l.Key == key);
            return list != null;
        }

        /// <summary>
        /// Finds a generator by its exact key.
        /// </summary>
        public static bool TryGetGenerator(string key, out CatalogGenerator generator)
        {
            // The same rules as TryGetValueList apply: an exact, case-sensitive key, the first
            // match, and null with false when absent. For example, "us.state" finds a generator,
            // but "us.states" does not, since that key belongs to a value list.
            generator = _generators.FirstOrDefault(g => g.Key == key);
            return generator != null;
        }
    }

    /// <summary>
    /// A named list of plain replacement values.
    /// </summary>
    public class CatalogValueList
    {
        public CatalogValueList(string key, string displayName, params string[] values)
        {
            Key = key;
            DisplayName = displayName;
            // The params array is stored as given, without a copy.
            Values = values;
        }

        public string Key { get; }

        public string DisplayName { get; }

        public IReadOnlyList<string> Values { get; }
    }

    /// <summary>
    /// A named generator of replacement values.
    /// </summary>
    public class CatalogGenerator
    {
        /// <summary>
        /// The value-producing function, fixed at construction.
        /// </summary>
        private readonly Func<RandomValueGenerator, string> _generate;

        public CatalogGenerator(string key, string displayName, Func<RandomValueGenerator, string> generate)
        {
            Key = key;
            DisplayName = displayName;
            _generate = generate;
        }

        public string Key { get; }

        public string DisplayName { get; }

        public string Generate(RandomValueGenerator generator)
        {
            // Invokes the stored function on every call with the caller's generator; nothing is
            // cached.
            return _generate(generator);
        }
    }
}
