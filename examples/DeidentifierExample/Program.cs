/*
 * Writes either a legacy seed file or the shipped seed as a JSON config, then prints each rule
 * compactly and prints sample generated values. Finally it runs the rules on one sample NM1
 * segment and prints the segment before and after.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using DaldeLio;
using IxreNix.Deidentifier;
using IxreNix.Deidentifier.Configuration;
using IxreNix.Deidentifier.Generators;

// Usage: [legacy seed file] <output.json>. Without a seed file the shipped one is used.
if (args.Length < 1 || args.Length > 2)
{
    Console.Error.WriteLine("usage: DeidentifierExample [seed-file] <output.json>");
    return 1;
}

// The output path is always the last argument.
string outputPath = args[args.Length - 1];
List<SegmentRule> rules;
if (args.Length == 2)
{
    rules = LegacySeedFileParser.ParseFile(args[0]);
    var config = new DeidentifierConfig { Rules = rules };
    // RandomSeed stays null in the written config.
    File.WriteAllText(outputPath, JsonSerializer.Serialize(config, new JsonSerializerOptions { WriteIndented = true }));
}
else
{
    rules = DefaultSeedProvider.LoadDefaultRules();
    DefaultSeedProvider.WriteDefaultConfig(outputPath);
}

Console.WriteLine($"{rules.Count} rules:");
foreach (var rule in rules)
{
    // A criterion prints as the segment ID plus a two-digit position, so NM1 position 1 expecting
    // IL prints "NM101=IL".
    string criteria = string.Join(" ", rule.Criteria.Select(c => $"{rule.SegmentId}{c.ElementPosition:00}={c.ExpectedValue}"));
    // The condition is shown unless it is Always, e.g. "NM104 WhenPresent := ". Non-blank
    // strategies print FixedValue, which is empty for list and generator strategies unless set.
    string targets = string.Join(", ", rule.Targets.Select(t =>
        $"{rule.SegmentId}{t.ElementPosition:00}{(t.Condition == TargetCondition.Always ? "" : " " + t.Condition)} := " +
        (t.Replacement.Type == ReplacementType.Blank ? "(blank)" : t.Replacement.FixedValue)));
    Console.WriteLine($"  {(rule.Enabled ? "" : "(disabled) ")}{rule.SegmentId} [{criteria}] {targets}{(rule.Description.Length > 0 ? "  # " + rule.Description : "")}");
}
Console.WriteLine($"Configuration written to {outputPath}");

var generator = new RandomValueGenerator();
foreach (string key in new[] { "person.name", "us.address_line1", "date.d8", "person.ssn", "identifier" })
{
    Console.WriteLine($"{key}: {generator.Generate(key)}");
}

var segment = new Segment(new[] { "NM1", "IL", "1", "SMITH", "JOHN", "Q", "", "", "MI", "555001234" }, 1, 0, null, null, null, null);
Console.WriteLine("Before: " + string.Join("*", segment.Elements));
try
{
    new SegmentDeidentifier(new DeidentifierConfig { Rules = rules }).ProcessSegment(segment);
    // Printed from the same object, so only in-place changes show.
    Console.WriteLine("After:  " + string.Join("*", segment.Elements));
}
catch (Exception ex)
{
    // A failure only prints its message; the exit code stays 0.
    Console.WriteLine("Not applied: " + ex.Message);
}
return 0;
