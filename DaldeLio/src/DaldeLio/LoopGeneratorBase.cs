/*
 * Base for the 999 and TA1 loop builders. It holds a segment separator and joins segment texts
 * with it, dropping null or empty texts so an absent segment leaves no doubled separator.
 * Subclasses supply their segments through GetSegments.
 */
using System.Collections.Generic;
using System.Linq;

namespace DaldeLio
{
    public static partial class EDIGenerator
    {
        public abstract class LoopGeneratorBase : IStringifyableEDIComponent
        {
            #region Properties
            public string SegmentSeparator { get; }
            #endregion

            #region Methods
            public LoopGeneratorBase(string SegmentSeparator)
                => this.SegmentSeparator = SegmentSeparator;
            public string GenerateLoop(List<IStringifyableEDIComponent> segments)
                => string.Join(SegmentSeparator, segments.Select(s => s.ToString()).Where(s => !string.IsNullOrEmpty(s)));
            public string GenerateLoop(List<string> segments)
                => string.Join(SegmentSeparator, segments.Where(s => !string.IsNullOrEmpty(s)));
            public abstract List<IStringifyableEDIComponent> GetSegments();
            #endregion
        }
    }
}
