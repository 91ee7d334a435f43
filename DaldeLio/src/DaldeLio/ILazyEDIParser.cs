using System.IO;
using System.Threading.Tasks;

namespace DaldeLio
{
    /// <summary>
    /// Parses X12 text from a file, a stream or a string and reports it to an IEDIHandler.
    /// </summary>
    public interface ILazyEDIParser
    {
        IEDIHandler Handler { get; }
        string FilePath { get; }
        string FileName { get; }
        bool Parse(string filePath);
        bool Parse(Stream st);
        Task<bool> ParseAsync(string filePath);
        Task<bool> ParseAsync(Stream st);
        bool ParseString(string ediString, string fileName = null);
        Task<bool> ParseStringAsync(string ediString, string fileName = null);
    }
}
