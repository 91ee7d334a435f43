using System;
using System.Collections.Generic;
using System.Linq;

namespace IxreNix.AuroraStandardsEditor.Helpers
{
    // Static class to expand ranges like 1:5, A:B, etc.
    public static class RangeExpander
    {
        // Expands a list of ranges into a list of individual values
        public static List<string> ExpandRanges(List<string> ranges)
        {
            // Order follows the input, with each range expanded in place; duplicates are kept, and
            // an empty input list gives an empty result.
            List<string> expandedValues = new List<string>();

            foreach (var range in ranges)
            {
                // Only FormatException is caught, so a null entry or an overflowing number still
                // propagates out of the whole call.
                try
                {
                    // Check if it is a range and expand it
                    if (range.Contains(":"))
                    {
                        expandedValues.AddRange(ExpandSingleRange(range));
                    }
                    else
                    {
                        // No expansion needed, just add the value
                        expandedValues.Add(range);
                    }
                }
                catch (FormatException ex)
                {
                    // A malformed entry is logged and dropped, and the remaining entries are still
                    // processed.
                    Console.WriteLine($"Error processing range '{range}': {ex.Message}");
                }
            }

            return expandedValues;
        }

        // Expands a single range string into a list of values
        private static List<string> ExpandSingleRange(string range)
        {
            // Split the range string to get start and end values
            var parts = range.Split(':');
            // Rejects "1:2:3" and similar, since only one start and one end are accepted.
            if (parts.Length != 2)
            {
                throw new FormatException($"Invalid range format: {range}");
            }

            var start = parts[0];
            var end = parts[1];

            // Check the pattern for numeric, alphabetic, and alphanumeric ranges
            if (System.Text.RegularExpressions.Regex.IsMatch(start, @"^\d+$") &&
                System.Text.RegularExpressions.Regex.IsMatch(end, @"^\d+$"))
            {
                // Numeric range (e.g., 1:5)
                return ExpandNumericRange(start, end);
            }
            else if (System.Text.RegularExpressions.Regex.IsMatch(start, @"^[A-Za-z]+$") &&
                     System.Text.RegularExpressions.Regex.IsMatch(end, @"^[A-Za-z]+$"))
            {
                // Alphabetic range (e.g., A:Z or AA:XFD)
                return ExpandAlphabeticRange(start, end);
            }
            else if (System.Text.RegularExpressions.Regex.IsMatch(start, @"^(\d+[A-Za-z]+|[A-Za-z]+\d+)$") &&
                     System.Text.RegularExpressions.Regex.IsMatch(end, @"^(\d+[A-Za-z]+|[A-Za-z]+\d+)$"))
            {
                // Alphanumeric range (e.g., A2:B3 or 2A:3B)
                return ExpandAlphanumericRange(start, end);
            }
            else
            {
                // Mixed kinds such as "1:B" or "A:2B" fall through to here and are skipped by the
                // caller.
                throw new FormatException($"Invalid range format: {range}");
            }
        }

        // Expands a numeric range from start to end
        private static List<string> ExpandNumericRange(string start, string end)
        {
            var expanded = new List<string>();
            // If start is greater than end the loop never runs, so "5:1" yields an empty list
            // rather than an error.
            for (int i = int.Parse(start); i <= int.Parse(end); i++)
            {
                expanded.Add(i.ToString());
            }
            return expanded;
        }

        // Expands an alphabetic range from start to end
        private static List<string> ExpandAlphabeticRange(string start, string end)
        {
            var expanded = new List<string>();
            // Columns are compared case-insensitively but always emitted in upper case, so "a:c"
            // gives A, B, C.
            for (int i = ColumnToIndex(start); i <= ColumnToIndex(end); i++)
            {
                expanded.Add(IndexToColumn(i));
            }
            return expanded;
        }

        // Expands an alphanumeric range from start to end
        private static List<string> ExpandAlphanumericRange(string start, string end)
        {
            var expanded = new List<string>();
            var (startCol, startRow) = ExtractColumnAndRow(start);
            var (endCol, endRow) = ExtractColumnAndRow(end);

            // Handle both row-wise and column-wise scenarios
            if (startRow == endRow) // Same row, different columns
            {
                // Output is row then column whatever order the input used, so A2:C2 gives 2A, 2B,
                // 2C.
                for (int col = ColumnToIndex(startCol); col <= ColumnToIndex(endCol); col++)
                {
                    expanded.Add(startRow + IndexToColumn(col));  // Row first, then column
                }
            }
            else if (startCol == endCol) // Same column, different rows
            {
                for (int row = startRow; row <= endRow; row++)
                {
                    // This branch keeps the column-first form, so A2:A4 gives A2, A3, A4, unlike
                    // the other branches.
                    expanded.Add(startCol + row);  // Column first, then row
                }
            }
            else // Both row and column ranges (e.g., 3B:5C)
            {
                // Iterate over rows and columns
                for (int row = startRow; row <= endRow; row++)
                {
                    // Rows form the outer loop, so 3B:4C gives 3B, 3C, 4B, 4C.
                    for (int col = ColumnToIndex(startCol); col <= ColumnToIndex(endCol); col++)
                    {
                        expanded.Add(row + IndexToColumn(col));  // Row first, then column
                    }
                }
            }

            return expanded;
        }

        // Extracts the column and row from an alphanumeric string
        private static (string col, int row) ExtractColumnAndRow(string cell)
        {
            string column = new string(cell.TakeWhile(char.IsLetter).ToArray());
            string row = new string(cell.SkipWhile(char.IsLetter).ToArray());

            // In case the cell starts with numbers, reverse the logic
            if (string.IsNullOrEmpty(column))
            {
                // Handles the digits-first form, where "12AB" gives column "AB" and row 12.
                column = new string(cell.SkipWhile(char.IsDigit).ToArray());
                row = new string(cell.TakeWhile(char.IsDigit).ToArray());
            }

            return (column, int.Parse(row));
        }

        // Converts a column label to its corresponding index (A=0, B=1, ..., Z=25, AA=26, etc.)
        private static int ColumnToIndex(string column)
        {
            int index = 0;
            column = column.ToUpper();
            foreach (char c in column)
            {
                // Bijective base 26 with no zero digit, so "AB" is 1*26 + 2 = 28, minus 1 gives
                // 27.
                index = index * 26 + (c - 'A' + 1);
            }
            return index - 1;  // Adjust index to be zero-based (A=0, B=1, ...)
        }

        // Converts a numeric index to its corresponding column label
        private static string IndexToColumn(int index)
        {
            // Shifting back to one-based undoes the final minus one in ColumnToIndex, so index 27
            // becomes 28 and then "AB".
            index += 1;  // Adjust for one-based index
            string column = string.Empty;
            while (index > 0)
            {
                int remainder = (index - 1) % 26;
                column = Convert.ToChar('A' + remainder) + column;
                // Subtracting the remainder first keeps the division exact; for 28 the remainder
                // is 1 ("B"), then (28-1)/26 = 1 gives "A".
                index = (index - remainder) / 26;
            }
            return column;
        }
    }
}
