using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using IxreNix.Deidentifier.Configuration;

namespace IxreNix.Deidentifier
{
    /// <summary>
    /// Provides access to the bundled X12 sample seed file that ships with the Deidentifier project.
    /// </summary>
    public static class DefaultSeedProvider
    {
        /// <summary>Relative path of the packaged seed file.</summary>
        public const string SeedFileName = "Seeds/X12deidSample.txt";

        /// <summary>
        /// Resolves the absolute path of the packaged seed file.
        /// </summary>
        public static string GetSeedFilePath()
        {
            // Resolves against the application base directory, not the working directory, so the
            // seed file must be deployed beside the binaries.
            return Path.Combine(AppContext.BaseDirectory, SeedFileName);
        }

        /// <summary>
        /// Loads the X12 sample seed file and converts it into deidentification rules.
        /// </summary>
        public static List<SegmentRule> LoadDefaultRules()
        {
            string path = GetSeedFilePath();
            // Checked up front so a missing seed reports the expected path instead of failing
            // inside the parser.
            if (!File.Exists(path))
            {
                throw new FileNotFoundException("Default seed file was not found.", path);
            }

            return LegacySeedFileParser.ParseFile(path);
        }

        /// <summary>
        /// Writes a ready-to-use deidentifier configuration that contains the seed file rules.
        /// </summary>
        /// <param name="outputPath">Destination path for the generated configuration JSON file.</param>
        public static void WriteDefaultConfig(string outputPath)
        {
            if (string.IsNullOrWhiteSpace(outputPath))
            {
                throw new ArgumentException("An output path is required.", nameof(outputPath));
            }

            // Only the rules are filled from the seed; every other setting keeps its constructor
            // default.
            var config = new DeidentifierConfig();
            config.Rules = LoadDefaultRules();

            // Indented output keeps the generated file readable for hand editing.
            var options = new JsonSerializerOptions { WriteIndented = true };
            string json = JsonSerializer.Serialize(config, options);
            // Overwrites any existing file at the output path.
            File.WriteAllText(outputPath, json);
        }
    }
}
