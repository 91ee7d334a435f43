using IxreNix.Licensing;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace IxreNix.DaldeLio;

/// <summary>
/// Provides functionality to find and validate ISA segments within EDI files by scanning buffered content for potential delimiters and validating the segment structure.
/// Invalid ISA values are replaced by defaults so that every candidate found yields usable information.
/// </summary>
public static class ISASegmentsFinder
{
  // Possible element separators in EDI files
  private static readonly char[] PotentialElementSeparators = new char[] { '*', ':', '>', '|' };

  // Possible segment terminators in EDI files
  private static readonly char[] PossibleSegmentTerminators = new char[] { '~', '\r', '\n', '\\' };

  // Blocks in EDI files to trim or replace
  private static readonly char[] BytesBlockTrash = new char[] { '\0' };

  // Valid qualifiers for sender and receiver IDs
  private static readonly HashSet<string> ValidQualifiers = new(StringComparer.OrdinalIgnoreCase)
  {
    "01", "14", "20", "27", "28", "29", "30", "33", "ZZ"
  };

  private const int BufferSize = 4096; // 4KB buffer size
  /// <summary>
  /// Every candidate is cut to exactly this many characters, starting at "ISA". At most this many
  /// characters are carried between reads.
  /// </summary>
  private const int MaxISALength = 105;

  /// <summary>
  /// Scans an EDI file using a buffer, locating ISA segments based on potential delimiters.
  /// Validates the ISA segment structure if delimiters are found and adds it to the list of valid ISA segments.
  /// </summary>
  /// <param name="filePath">The file path using which the file will be searched</param>
  /// <returns>A list of NonParsableISAWithDefaults objects representing valid ISA segments found in the file.</returns>
  public static List<NonParsableISAWithDefaults> FindISASegments(string filePath)
  {

    // Errors are written to the console and never thrown. The caller gets whatever candidates were
    // found before the failure.
    var parsedISAs = new List<NonParsableISAWithDefaults>();
    var accumulatedContent = new StringBuilder();

    try
    {
      using (var fs = new FileStream(filePath, FileMode.Open, FileAccess.Read))
      using (var sr = new StreamReader(fs, Encoding.UTF8, true, BufferSize))
      {
        char[] buffer = new char[BufferSize];
        while (!sr.EndOfStream)
        {
          int charsRead;
          try
          {
            charsRead = sr.Read(buffer, 0, buffer.Length);
          }
          catch (IOException ioEx)
          {
            Console.WriteLine($"[ISASegmentsFinder] [Error] IO issue while reading file: {ioEx.Message}");
            continue;
          }

          if (charsRead == 0)
          {
            break;
          }

          accumulatedContent.Append(buffer, 0, charsRead);

          // The carried-over tail is rescanned together with the new chunk, so an "ISA" split
          // across two 4096-character reads is still found.
          string content = accumulatedContent.ToString();

          try
          {
            var isaSegments = FindISAInContent(content, out string remainingContent);
            parsedISAs.AddRange(isaSegments);

            // This runs only when the scan succeeds. After a failure the whole accumulated text is
            // kept and rescanned with the next chunk.
            accumulatedContent.Clear();
            accumulatedContent.Append(remainingContent);
          }
          catch (Exception ex)
          {
            Console.WriteLine($"[ISASegmentsFinder] [Error] Failed to process buffer: {ex.Message}");
          }
        }
      }
    }
    catch (FileNotFoundException fnfEx)
    {
      Console.WriteLine($"[ISASegmentsFinder] [Error] File not found: {filePath} - {fnfEx.Message}");
    }
    catch (UnauthorizedAccessException uaEx)
    {
      Console.WriteLine($"[ISASegmentsFinder] [Error] Access denied to file: {filePath} - {uaEx.Message}");
    }
    catch (IOException ioEx)
    {
      Console.WriteLine($"[ISASegmentsFinder] [Error] IO error while accessing file: {ioEx.Message}");
    }
    catch (Exception ex)
    {
      Console.WriteLine($"[ISASegmentsFinder] [Error] Unexpected error while processing file: {ex.Message}");
    }

    return parsedISAs;
  }

  /// <summary>
  /// Searches for "ISA" in the given content, processes valid candidates, and returns valid ISA information along with the remaining content.
  /// </summary>
  /// <param name="content">The content to search within.</param>
  /// <param name="remainingContent">The content that remains after processing the buffer.</param>
  /// <returns>A list of NonParsableISAWithDefaults objects found in the content.</returns>
  private static List<NonParsableISAWithDefaults> FindISAInContent(string content, out string remainingContent)
  {
    var parsedISAs = new List<NonParsableISAWithDefaults>();
    int searchStartIndex = 0;
    remainingContent = ""; // Initially empty

    while (true)
    {
      // The search is case-insensitive, so "isa" and "Isa" also start candidates. The fourth
      // character must be one of the potential element separators.
      int isaIndex = content.IndexOf("ISA", searchStartIndex, StringComparison.OrdinalIgnoreCase);

      // If no ISA string found, exit loop
      if (isaIndex == -1)
      {
        break;
      }

      // Check if there is a potential element separator after "ISA", and that "ISA" starts a
      // segment rather than ends a value such as the name "LISA*"
      if (isaIndex + 3 < content.Length &&
          PotentialElementSeparators.Contains(content[isaIndex + 3]) &&
          (isaIndex == 0 || !char.IsLetterOrDigit(content[isaIndex - 1]) && content[isaIndex - 1] != content[isaIndex + 3]))
      {
        // A candidate running past the end of the buffer stops the scan. The text from this "ISA"
        // onward, including any later matches, is scanned again once more data arrives.
        if (isaIndex + MaxISALength > content.Length)
        {
          // Set remainingContent to unprocessed part of content, including ISA
          remainingContent = content.Substring(isaIndex);
          return parsedISAs;
        }

        // Extract candidate substring (exactly MaxISALength chars)
        string candidateISA = content.Substring(isaIndex, MaxISALength);

        // Remove null characters from the candidate
        candidateISA = RemoveTrash(candidateISA);

        try
        {
          var validatedISA = ValidateAndExtractISA(candidateISA);
          if (validatedISA != null)
            parsedISAs.Add(validatedISA);
        }
        catch (Exception ex)
        {
          Console.WriteLine($"[ISASegmentsFinder] [Warning] Failed to parse ISA segment: {ex.Message}");
        }
      }

      // Move search start index to continue after the current found ISA string
      searchStartIndex = isaIndex + 1;
    }

    // Keep the last 104 characters, if any, as unprocessed part for future parsing; an ISA that
    // starts earlier was complete and has been parsed here
    remainingContent = content.Substring(Math.Max(content.Length - (MaxISALength - 1), 0));

    return parsedISAs;
  }

  /// <summary>
  /// Removes invalid characters from the candidate ISA string.
  /// </summary>
  /// <param name="input">The input string to clean.</param>
  /// <returns>A cleaned string with invalid characters removed.</returns>
  static string RemoveTrash(string input)
  {
    try
    {
      // Null characters are removed after cutting, so a candidate containing them becomes shorter
      // than 105 characters.
      foreach (char trashChar in BytesBlockTrash)
      {
        input = input.Replace(trashChar.ToString(), string.Empty);
      }
      return input;
    }
    catch (Exception ex)
    {
      Console.WriteLine($"[ISASegmentsFinder] [Warning] Failed to clean input data: {ex.Message}");
      return input;
    }
  }

  /// <summary>
  /// Validates if a given ISA candidate string conforms to the required ISA segment structure.
  /// </summary>
  /// <param name="candidate">The candidate ISA string to validate.</param>
  /// <returns>A NonParsableISAWithDefaults object if valid, or null if invalid.</returns>
  private static NonParsableISAWithDefaults ValidateAndExtractISA(string candidate)
  {
    try
    {
      if (candidate.Length < 4)
        return null;

      char elementDelimiter = candidate[3]; // 4th character is element separator

      // The fourth character is taken as the separator. At least 15 separators, and below at least
      // 16 parts, are required.
      int elementCount = candidate.Count(c => c == elementDelimiter);
      if (elementCount < 15)
        return null;

      // Find the segment terminators present in the candidate
      char[] terminators = [.. PossibleSegmentTerminators.Where(t => candidate.Contains(t)).Distinct()];

      if (terminators.Length > 1)
        return null;  //More than one terminator symbol

      var parts = candidate.Split(elementDelimiter);

      // ISA must have at least 16 elements (0-based index 0 ... 15)
      if (parts.Length < 16)
        return null;

      // parts[0] is "ISA", so parts[n] holds ISA-n.
      string senderQualifier = parts[5];
      string senderIdRaw = parts[6];

      string receiverQualifier = parts[7];
      string receiverIdRaw = parts[8];

      string date = parts[9];
      string time = parts[10];

      string icn = parts[13];

      if (!ValidQualifiers.Contains(senderQualifier))
        senderQualifier = "ZZ";

      if (!ValidQualifiers.Contains(receiverQualifier))
        receiverQualifier = "ZZ";

      // The space padding is trimmed before the check, then only letters and digits pass; any
      // other ID takes the default. IDs are right-padded back to 15 characters, and longer ones
      // are kept.
      senderIdRaw = IsAlphanumeric(senderIdRaw.Trim()) ? senderIdRaw.Trim().PadRight(15) :
        "NOTPARSABLE".PadRight(15);

      receiverIdRaw = IsAlphanumeric(receiverIdRaw.Trim()) ? receiverIdRaw.Trim().PadRight(15) :
        "NOTPARSABLE".PadRight(15);

      DateTime dateDummy;
      // An invalid or impossible date such as "240230" is replaced by today's local date. The time
      // is handled the same way using "HHmm".
      if (date.Length != 6 || !DateTime.TryParseExact(date, "yyMMdd", CultureInfo.InvariantCulture, DateTimeStyles.None, out dateDummy))
      {
        dateDummy = DateTime.Now;
        date = dateDummy.ToString("yyMMdd");
      }

      if (time.Length != 4 || !DateTime.TryParseExact(time, "HHmm", CultureInfo.InvariantCulture, DateTimeStyles.None, out dateDummy))
      {
        dateDummy = DateTime.Now;
        time = dateDummy.ToString("HHmm");
      }

      // The control number must be exactly 9 characters and parse to a positive int. Values such
      // as "000000000" and "12345" become "999999999".
      if (!(int.TryParse(icn, out int icnNum) && icnNum > 0) || icn.Length != 9) icn = "999999999";

      return new NonParsableISAWithDefaults
      {
        ReceiverIDQualifier = receiverQualifier,
        ReceiverID = receiverIdRaw,
        SenderIDQualifier = senderQualifier,
        SenderID = senderIdRaw,
        InterchangeDate = date,
        InterchangeTime = time,
        InterchangeControlNumber = icn
      };
    }
    catch (Exception ex)
    {
      Console.WriteLine($"[ISASegmentsFinder] [Error] ISA segment validation failed: {ex.Message}");
      return null;
    }
  }

  private static bool IsAlphanumeric(string input)
  {
    // Null or empty input is rejected. char.IsLetterOrDigit also accepts non-ASCII letters and
    // digits.
    return !string.IsNullOrEmpty(input) && input.All(char.IsLetterOrDigit);
  }
}
