namespace IxreNix.DaldeLio;

/// <summary>
/// Represents the ISA segment values found in an X12 EDI document, with defaults in place of values that could not be parsed.
/// </summary>
public class NonParsableISAWithDefaults
{
  /// <summary>
  /// Qualifier for receiver ID (ISA-07)
  /// </summary>
  public string ReceiverIDQualifier { get; set; }

  /// <summary>
  /// Receiver interchange ID (ISA-08)
  /// </summary>
  public string ReceiverID { get; set; }

  /// <summary>
  /// Qualifier for sender ID (ISA-05)
  /// </summary>
  public string SenderIDQualifier { get; set; }

  /// <summary>
  /// Sender interchange ID (ISA-06)
  /// </summary>
  public string SenderID { get; set; }

  /// <summary>
  /// Interchange date (ISA-09)
  /// </summary>
  public string InterchangeDate { get; set; }

  /// <summary>
  /// Interchange time (ISA-10)
  /// </summary>
  public string InterchangeTime { get; set; }

  /// <summary>
  /// Interchange control number (ISA-13)
  /// </summary>
  public string InterchangeControlNumber { get; set; }
}
