using DaldeLio;
using IxreNix.Licensing;
using System;
using System.Collections.Generic;
using System.Linq;

namespace IxreNix.Data;

/// <summary>
/// Handles common EDI file processing for X12 transaction sets, providing hooks for parsing events and managing structured access to segments, functional groups, and transaction sets.
/// Implements DaldeLio.IEDIHandler to integrate with the DaldeLio EDI framework and implements IDisposable for resource management.
/// </summary>
public class CommonEDIHandler : IEDIHandler, IDisposable
{
  /// <summary>
  /// Runs once per application domain before the type is first used. The instance constructor
  /// repeats the license check for every new handler.
  /// </summary>
  static CommonEDIHandler()
  {
    LicenseManager.EnsureLicensed();
  }

  /// <summary>
  /// Gets or sets the action invoked for each parsed segment, receiving the segment array, line number, and segment offset.
  /// </summary>
  public Action<string[], int, int> SegmentParsedEvent { get; set; }

  /// <summary>
  /// Gets or sets the action invoked when a segment is read, providing the raw segment content.
  /// </summary>
  public Action<string> SegmentReadEvent { get; set; }

  /// <summary>
  /// Gets or sets the action invoked when an interchange is fully parsed.
  /// </summary>
  public Action<Interchange> InterchangeParsedEvent { get; set; }

  /// <summary>
  /// Gets or sets the action invoked when a functional group is fully parsed.
  /// </summary>
  public Action<FunctionalGroup> FunctionalGroupParsedEvent { get; set; }

  /// <summary>
  /// Gets or sets the action invoked when a transaction set is fully parsed.
  /// </summary>
  public Action<TransactionSet> TransactionSetParsedEvent { get; set; }

  /// <summary>
  /// Gets or sets the action invoked to report processing progress as a percentage.
  /// </summary>
  public Action<float> ReportProgressEvent { get; set; }

  /// <summary>
  /// Gets or sets the action invoked when processing starts, providing the start DateTime.
  /// </summary>
  public Action<DateTime> ProcessingStartedEvent { get; set; }

  /// <summary>
  /// Gets or sets the action invoked when processing finishes, providing the end DateTime.
  /// </summary>
  public Action<DateTime> ProcessingFinishedEvent { get; set; }

  /// <summary>
  /// Gets or sets the action invoked when an exception occurs during processing.
  /// </summary>
  public Action<Exception> ExceptionOccurredEvent { get; set; }

  /// <summary>
  /// Gets or sets the current Interchange being processed.
  /// </summary>
  public Interchange CurrentInterchange { get; set; }

  /// <summary>
  /// Gets or sets the current FunctionalGroup being processed.
  /// </summary>
  public FunctionalGroup CurrentFunctionalGroup { get; set; }

  /// <summary>
  /// Gets or sets the current TransactionSet being processed.
  /// </summary>
  public TransactionSet CurrentTransaction { get; set; }

  /// <summary>
  /// Gets or sets the repetition separator character used in EDI segment parsing.
  /// </summary>
  public char RS { get; set; }

  /// <summary>
  /// Gets or sets the element separator character used in EDI segment parsing.
  /// </summary>
  public char ES { get; set; }

  /// <summary>
  /// Gets or sets the component separator character used in EDI segment parsing.
  /// </summary>
  public char CS { get; set; }

  /// <summary>
  /// Gets or sets the segment suffix character used to terminate EDI segments.
  /// </summary>
  public char SS { get; set; }

  /// <summary>
  /// Gets or sets the file path of the EDI file being processed.
  /// </summary>
  public string FilePath { get; set; }

  /// <summary>
  /// Gets or sets the file name of the EDI file being processed.
  /// </summary>
  public string FileName { get; set; }

  /// <summary>
  /// Gets the list of parsed Interchange objects.
  /// </summary>
  public List<Interchange> Interchanges { get; set; } = new();

  private bool _disposed = false;

  /// <summary>
  /// Initializes a new instance of the CommonEDIHandler class, setting up the segment parsing event handler for processing EDI segments.
  /// </summary>
  public CommonEDIHandler()
  {
    LicenseManager.EnsureLicensed();

    // This subscribes with += so that parser-raised segment events drive the state tracking below.
    // Assigning SegmentParsedEvent later with = replaces this handler, and then no interchanges,
    // groups or transactions are built.
    SegmentParsedEvent += SegmentParsedEventHandler;
  }

  /// <summary>
  /// Handles the SegmentParsedEvent, parsing the segment and delegating to specified logic for specific segment types (ISA, GS, ST, SE, GE, IEA).
  /// </summary>
  /// <param name="Segment">The array of segment elements from DaldeLio.</param>
  /// <param name="LineNumber">The line number of the segment in the EDI file.</param>
  /// <param name="SegmentOffset">The offset of the segment in the EDI file.</param>
  protected virtual void SegmentParsedEventHandler(string[] Segment, int LineNumber, int SegmentOffset)
  {
    switch (Segment[0])
    {
      case "ISA":
        int interchangeStartLineNumber = CurrentInterchange != null
          ? CurrentInterchange.InterchangeStartLineNumber + CurrentInterchange.Segments.Count
          : 1;

        CurrentInterchange = new Interchange(interchangeStartLineNumber, (RS, ES, CS, SS), FileName);
        // The ISA is recorded at the computed start line, not at LineNumber.
        CurrentInterchange.ISA = new(Segment, CurrentInterchange.InterchangeStartLineNumber, SegmentOffset, CurrentInterchange, null, null, null);
        break;
      case "GS":
        // Arguments are evaluated before the assignment, so this GS segment receives the previous
        // functional group, or null for the first one. A GS before any ISA leaves
        // CurrentInterchange null, and this line throws.
        CurrentFunctionalGroup = new FunctionalGroup(CurrentInterchange, new(Segment, LineNumber, SegmentOffset, CurrentInterchange, CurrentFunctionalGroup, null, null));
        CurrentInterchange.FunctionalGroups.Add(CurrentFunctionalGroup);

        // GS-08 is read at fixed positions and must be at least 7 characters long. For
        // "005010X222A1" the version is "5010" and the transaction type is "222" (12 - 9 = 3
        // characters from index 7). The addendum is "A1", taken from the first "A" anywhere in the
        // string. For "004010X091" the type is "091" and the addendum is empty.
        CurrentFunctionalGroup.X12VersionString = Segment[8];
        CurrentFunctionalGroup.VersionNumber = CurrentFunctionalGroup.X12VersionString.Substring(2, 4);
        CurrentFunctionalGroup.TransactionType = CurrentFunctionalGroup.X12VersionString.Substring(7).Length > 3
          ? CurrentFunctionalGroup.X12VersionString.Substring(7, (CurrentFunctionalGroup.X12VersionString.Length - 9))
          : CurrentFunctionalGroup.X12VersionString.Substring(7);
        CurrentFunctionalGroup.Addendum = CurrentFunctionalGroup.X12VersionString.IndexOf("A") != -1
          ? CurrentFunctionalGroup.X12VersionString.Substring(CurrentFunctionalGroup.X12VersionString.IndexOf("A"))
                : string.Empty;
        break;
      case "ST":
        CurrentTransaction = new TransactionSet();
        // ST is kept both as the first entry of Segments and in the ST property, as two separate
        // objects.
        CurrentTransaction.Segments.Add(new(Segment, LineNumber, SegmentOffset, CurrentInterchange, CurrentFunctionalGroup, CurrentTransaction, null));
        CurrentTransaction.ST = new(Segment, LineNumber, SegmentOffset, CurrentInterchange, CurrentFunctionalGroup, CurrentTransaction, null);
        CurrentFunctionalGroup.TransactionSets.Add(CurrentTransaction);
        break;
      case "SE":
        CurrentTransaction.Segments.Add(new(Segment, LineNumber, SegmentOffset, CurrentInterchange, CurrentFunctionalGroup, CurrentTransaction, null));
        CurrentTransaction.SE = new(Segment, LineNumber, SegmentOffset, CurrentInterchange, CurrentFunctionalGroup, CurrentTransaction, null);
        // This is raised after SE is appended, so handlers see the complete segment list.
        TransactionSetParsedEvent?.Invoke(CurrentTransaction);
        break;
      case "GE":
        CurrentFunctionalGroup.GE = new(Segment, LineNumber, SegmentOffset, CurrentInterchange, CurrentFunctionalGroup, null, null);
        FunctionalGroupParsedEvent?.Invoke(CurrentFunctionalGroup);
        break;
      case "IEA":
        CurrentInterchange.IEA = new(Segment, LineNumber, SegmentOffset, CurrentInterchange, null, null, null);
        InterchangeParsedEvent?.Invoke(CurrentInterchange);
        // An interchange is listed only when its IEA arrives, so one without an IEA is never
        // added.
        Interchanges.Add(CurrentInterchange);
        break;
      default:
        // Implementation not available in Daldelio, can be defined by library user
        break;
    }

    // ST and SE are already appended in the switch, so envelope segments are excluded here to
    // avoid duplicates. CurrentTransaction is not cleared at SE, so non-envelope segments between
    // an SE and the next ST go to the last transaction.
    if (CurrentTransaction != null && !new List<string> { "ISA", "IEA", "SE", "GS", "GE", "ST" }.Contains(Segment[0]))
      CurrentTransaction.Segments.Add(new(Segment, LineNumber, SegmentOffset, CurrentInterchange, CurrentFunctionalGroup, CurrentTransaction, null));
  }

  /// <summary>
  /// Releases the unmanaged resources used by the CommonEDIHandler and optionally releases the managed resources.
  /// </summary>
  public void Dispose()
  {
    Dispose(true);
    GC.SuppressFinalize(this);
  }

  /// <summary>
  /// Releases the unmanaged resources used by the CommonEDIHandler and optionally releases the managed resources.
  /// </summary>
  /// <param name="disposing">True to release both managed and unmanaged resources.</param>
  protected virtual void Dispose(bool disposing)
  {
    // Makes repeated Dispose calls a no-op.
    if (_disposed)
      return;

    if (disposing)
    {
      // Unsubscribing first keeps further segment events from reaching objects disposed below.
      SegmentParsedEvent -= SegmentParsedEventHandler;

      // After its IEA, the current interchange is also in Interchanges and is disposed again in
      // the loop.
      CurrentInterchange?.Dispose();
      CurrentFunctionalGroup?.Dispose();
      CurrentTransaction?.Dispose();

      if (Interchanges != null)
      {
        foreach (var interchange in Interchanges)
        {
          interchange.Dispose();
        }
        Interchanges.Clear();
      }
    }

    _disposed = true;
  }

  /// <summary>
  /// Finalizes the CommonEDIHandler, ensuring resources are released if not already disposed.
  /// </summary>
  ~CommonEDIHandler()
  {
    // Passes false so that other managed objects, which may already be finalized, are not touched.
    Dispose(false);
  }
}
