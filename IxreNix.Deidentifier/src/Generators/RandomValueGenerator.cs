/*
 * Produces random replacement values for EDI elements, such as names, digit and alphanumeric
 * strings, times, dates, US address parts, SSN-shaped numbers and code values, and draws every
 * random choice from one shared Random. Many methods first look up a named value list in
 * DeidentifierCatalog and pick from it when it has values; otherwise they return a fixed fallback
 * or a digit string. Generate resolves a generator name through the catalog first and hands this
 * instance to the generator it finds, so catalog generators draw from the same Random. Because all
 * methods share that Random, a seeded instance repeats its output only when the same calls happen
 * in the same order.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using IxreNix.Deidentifier.Discovery;

namespace IxreNix.Deidentifier.Generators
{
    /// <summary>
    /// Simple per-segment random value generator that supports a deterministic seed for reproducible output.
    /// </summary>
    public class RandomValueGenerator
    {
        /// <summary>
        /// The single source of randomness for every method here, including Pick calls made by
        /// catalog generators reached through Generate; sharing it ties reproducibility to the
        /// order of calls.
        /// </summary>
        private readonly Random _random;

        /// <summary>
        /// With a seed, the Random sequence is fixed, so the same seed and the same sequence of
        /// calls give identical values; without one, the sequence differs from run to run.
        /// </summary>
        public RandomValueGenerator(int? seed = null)
        {
            _random = seed.HasValue ? new Random(seed.Value) : new Random();
        }

        /// <summary>
        /// Produces a random person-style name using built-in first/last name data.
        /// </summary>
        public string NextName()
        {
            // Lists are found by exact key match, and the fallback names apply only when no list
            // has the key or its Values is null, so a list that is found but empty reaches Pick,
            // which throws.
            var first = DeidentifierCatalog.ValueLists.FirstOrDefault(l => l.Key == "person.first_names")?.Values
                        ?? new[] { "Alex", "Taylor", "Jordan" };
            var last = DeidentifierCatalog.ValueLists.FirstOrDefault(l => l.Key == "person.last_names")?.Values
                       ?? new[] { "Smith", "Johnson", "Davis" };

            return $"{Pick(first)} {Pick(last)}";
        }

        /// <summary>
        /// Generates a random identifier made up of digits. Length defaults to a typical CR1-style identifier.
        /// </summary>
        /// <param name="length">Number of characters to emit.</param>
        public string NextIdentifier(int length = 10)
        {
            const string digits = "0123456789";
            // Each character is drawn independently from the ten digits, so the result may start
            // with 0, and a length of 0 gives an empty string.
            char[] chars = new char[length];
            for (int i = 0; i < length; i++)
            {
                chars[i] = digits[_random.Next(digits.Length)];
            }

            return new string(chars);
        }

        /// <summary>
        /// Generates a random alphanumeric token (A–Z, 0–9) with the requested length.
        /// </summary>
        public string NextAlphaNumeric(int length = 10)
        {
            const string alphabet = "ABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789";
            char[] chars = new char[length];
            for (int i = 0; i < length; i++)
            {
                chars[i] = alphabet[_random.Next(alphabet.Length)];
            }

            return new string(chars);
        }

        /// <summary>
        /// Produces an hhmm time string based on a 24-hour clock.
        /// </summary>
        public string NextTimeHHmm()
        {
            // Next excludes its upper bound, so hour is 0 to 23 and minute 0 to 59; both are
            // zero-padded, so 9 and 5 give "0905".
            int hour = _random.Next(0, 24);
            int minute = _random.Next(0, 60);
            return $"{hour:00}{minute:00}";
        }

        public string NextUsZip5()
        {
            // A catalog list with values wins; otherwise five random digits are returned, which
            // may include leading zeros.
            if (DeidentifierCatalog.TryGetValueList("us.zip_codes", out var list) && list.Values.Count > 0)
            {
                return Pick(list.Values);
            }

            return NextIdentifier(5);
        }

        public string NextUsZip9()
        {
            // The result has no hyphen: a zip5 of "12345" and extra digits "0042" give
            // "123450042".
            string zip5 = NextUsZip5();
            string plus = NextIdentifier(4);
            return zip5 + plus;
        }

        public string NextUsState()
        {
            if (DeidentifierCatalog.TryGetValueList("us.states", out var list) && list.Values.Count > 0)
            {
                return Pick(list.Values);
            }

            // This fallback, and the ones in the methods below, is a fixed value, so with no
            // catalog list every call returns the same text and consumes no random number, which
            // shifts the sequence later calls see.
            return "PA";
        }

        public string NextUsCity()
        {
            if (DeidentifierCatalog.TryGetValueList("us.cities", out var list) && list.Values.Count > 0)
            {
                return Pick(list.Values);
            }

            return "Centerville";
        }

        public string NextUsAddressLine1()
        {
            // The upper bound is exclusive, so the house number runs from 10 to 9998; street and
            // suffix fall back to "Main" and "St" independently, giving for example "482 Main St".
            string number = _random.Next(10, 9999).ToString(CultureInfo.InvariantCulture);
            string street;
            if (DeidentifierCatalog.TryGetValueList("us.street_names", out var streetList) && streetList.Values.Count > 0)
            {
                street = Pick(streetList.Values);
            }
            else
            {
                street = "Main";
            }

            string suffix;
            if (DeidentifierCatalog.TryGetValueList("us.street_suffixes", out var suffixList) && suffixList.Values.Count > 0)
            {
                suffix = Pick(suffixList.Values);
            }
            else
            {
                suffix = "St";
            }

            return number + " " + street + " " + suffix;
        }

        public string NextCompanyName()
        {
            // The first word always comes from this built-in array; only the suffix can come from
            // the catalog.
            string first = Pick(new[] { "Aurora", "Crammer", "Union", "Progressive", "Medical", "Integrated", "First", "Second" });

            string suffix;
            if (DeidentifierCatalog.TryGetValueList("edi.company_suffixes", out var suffixList) && suffixList.Values.Count > 0)
            {
                suffix = Pick(suffixList.Values);
            }
            else
            {
                suffix = "Inc";
            }

            return first + " " + suffix;
        }

        public string NextPhoneNumberDigits()
        {
            return NextIdentifier(10);
        }

        public string NextSsn9()
        {
            // Area is drawn from 1 to 899 and redrawn while it equals 666; group is 1 to 99 and
            // serial 1 to 9999, so no part is all zeros. Zero-padding yields nine digits: area 7,
            // group 5 and serial 42 give "007050042".
            int area;
            do
            {
                area = _random.Next(1, 900);
            } while (area == 666);

            int group = _random.Next(1, 100);
            int serial = _random.Next(1, 10000);

            return $"{area:000}{group:00}{serial:0000}";
        }

        /// <summary>
        /// Picks a random value from a list, throwing when the list is empty.
        /// </summary>
        public T Pick<T>(IReadOnlyList<T> values)
        {
            // Null and empty lists are rejected with ArgumentException; otherwise each item has
            // equal chance, so duplicate entries raise the odds of their value.
            if (values == null || values.Count == 0)
            {
                throw new ArgumentException("At least one value must be provided.", nameof(values));
            }

            return values[_random.Next(values.Count)];
        }

        public string NextDate(DateTime? start = null, DateTime? end = null)
        {
            // The defaults span the last five years up to today as UTC dates at midnight; bounds
            // given in the wrong order are swapped.
            DateTime min = start ?? DateTime.UtcNow.Date.AddYears(-5);
            DateTime max = end ?? DateTime.UtcNow.Date;

            if (max < min)
            {
                (min, max) = (max, min);
            }

            // Days drops any time-of-day remainder, and the offset runs from 0 to rangeDays
            // inclusive, so bounds ten days apart give rangeDays 10 and eleven possible dates; a
            // zero range returns min without drawing.
            int rangeDays = (max - min).Days;
            int offset = rangeDays > 0 ? _random.Next(rangeDays + 1) : 0;
            DateTime result = min.AddDays(offset);
            return result.ToString("yyyyMMdd", CultureInfo.InvariantCulture);
        }

        public string NextDateRangeRd8(DateTime? start = null, DateTime? end = null, int maxSpanDays = 14)
        {
            // The start date is formatted and parsed back, which drops any time of day; span runs
            // from 0 to maxSpanDays inclusive, or from 0 to 1 when maxSpanDays is 0 or negative.
            DateTime from = DateTime.ParseExact(NextDate(start, end), "yyyyMMdd", CultureInfo.InvariantCulture);
            int span = _random.Next(0, Math.Max(1, maxSpanDays) + 1);
            // The end date is not limited by end, so it can fall up to the span past it; a span of
            // 3 gives a start date and the date three days later joined by a hyphen.
            DateTime to = from.AddDays(span);

            return $"{from:yyyyMMdd}-{to:yyyyMMdd}";
        }

        public string NextTaxonomyCode()
        {
            if (DeidentifierCatalog.TryGetValueList("edi.taxonomy_codes", out var list) && list.Values.Count > 0)
            {
                return Pick(list.Values);
            }

            return "207Q00000X";
        }

        public string NextIcd10DiagnosisCode()
        {
            if (DeidentifierCatalog.TryGetValueList("edi.icd10_diagnosis_codes", out var list) && list.Values.Count > 0)
            {
                return Pick(list.Values);
            }

            return "Z0000";
        }

        public string NextCptHcpcsCode()
        {
            if (DeidentifierCatalog.TryGetValueList("edi.cpt_hcpcs_codes", out var list) && list.Values.Count > 0)
            {
                return Pick(list.Values);
            }

            return "99213";
        }

        /// <summary>
        /// Generates a value based on a named generator ("identifier", "name", custom lambda, etc.).
        /// </summary>
        public string Generate(string generatorName)
        {
            if (string.IsNullOrWhiteSpace(generatorName))
            {
                throw new ArgumentException("A generator name is required.", nameof(generatorName));
            }

            // Catalog generators are tried first under the trimmed name as given, so a catalog
            // entry can use any name, including "identifier"; they receive this instance and draw
            // from the same Random.
            if (DeidentifierCatalog.TryGetGenerator(generatorName.Trim(), out var gen))
            {
                return gen.Generate(this);
            }

            // Only "identifier" is built in, matched case-insensitively after trimming, and it
            // yields a 10-digit string; any other name unknown to the catalog throws
            // InvalidOperationException.
            switch (generatorName.Trim().ToLowerInvariant())
            {
                case "identifier":
                    return NextIdentifier();
                default:
                    throw new InvalidOperationException($"Unknown generator '{generatorName}'.");
            }
        }
    }
}
