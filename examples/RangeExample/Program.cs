using System;
using System.Linq;
using IxreNix.AuroraStandardsEditor.Helpers;

// Expands the ranges given on the command line (e.g. 1:3 A:C) and prints one value a line.
foreach (var value in RangeExpander.ExpandRanges(args.ToList()))
{
    Console.WriteLine(value);
}
