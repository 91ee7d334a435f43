/*
 * Checks that RangeExpander expands "from:to" entries over numbers, letter columns (Y to AB
 * carries past Z) and cell references, passes plain entries through, and drops malformed ones.
 */
using System.Collections.Generic;
using IxreNix.AuroraStandardsEditor.Helpers;
using Xunit;

namespace UnitTests._004
{
    public class RangeExpanderTests
    {
        [Fact]
        public void ExpandsNumericLetterAndCellRanges()
        {
            var result = RangeExpander.ExpandRanges(new List<string> { "1:3", "A:C", "Y:AB", "A2:A4", "3B:4C", "X" });
            Assert.Equal(new[] { "1", "2", "3", "A", "B", "C", "Y", "Z", "AA", "AB", "A2", "A3", "A4", "3B", "3C", "4B", "4C", "X" }, result);
        }

        [Fact]
        public void DropsMalformedEntryAndKeepsTheOthers()
        {
            // A number-to-letter range and a two-colon entry are dropped, while the valid range
            // still expands.
            var result = RangeExpander.ExpandRanges(new List<string> { "1:B", "1:2:3", "5:6" });
            Assert.Equal(new[] { "5", "6" }, result);
        }
    }
}
