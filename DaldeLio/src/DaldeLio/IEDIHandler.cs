using System;

namespace DaldeLio
{
    /// <summary>
    /// Receives the parser's callbacks. The callbacks are delegate properties that the parser
    /// invokes; the separators and file name are handed over before the segments.
    /// </summary>
    public interface IEDIHandler
    {
        string FilePath { get; set; }
        string FileName { get; set; }
        char RS { get; set; }
        char ES { get; set; }
        char CS { get; set; }
        char SS { get; set; }
        Action<string[], int, int> SegmentParsedEvent { get; set; }
        Action<string> SegmentReadEvent { get; set; }
        Action<DateTime> ProcessingStartedEvent { get; set; }
        Action<DateTime> ProcessingFinishedEvent { get; set; }
        Action<float> ReportProgressEvent { get; set; }
        Action<Exception> ExceptionOccurredEvent { get; set; }
    }
}
