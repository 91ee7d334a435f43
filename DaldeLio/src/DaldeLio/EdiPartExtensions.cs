using System.Collections.Generic;
using System.Linq;

namespace DaldeLio
{
    /// <summary>
    /// Flattening helpers over the children of loops and tables.
    /// </summary>
    public static class EdiPartExtensions
    {
        /// <summary>
        /// A segment gives itself, a loop all its segments at every depth in document order.
        /// </summary>
        public static IEnumerable<SegmentStandard> GetSegments(this IEdiPart part)
        {
            switch (part)
            {
                case SegmentStandard segment:
                    return new List<SegmentStandard> { segment };
                case LoopStandard loop:
                    return loop.GetAllSegments(true);
                default:
                    return new List<SegmentStandard>();
            }
        }

        /// <summary>
        /// Nested loops of a loop, depth-first, without the loop itself.
        /// </summary>
        public static IEnumerable<LoopStandard> GetLoops(this LoopStandard loop) => loop.GetAllLoops(true);

        /// <summary>
        /// The parts of the loop that come after s, in document order.
        /// </summary>
        public static IEnumerable<IEdiPart> GetEdiPartsAfter(this LoopStandard loop, SegmentStandard s) =>
            loop.GetAllPartsRecursively().SkipWhile(p => !(p is SegmentStandard segment && segment == s)).Skip(1).ToList();

        /// <summary>
        /// The parts of the loop that come before s, nearest first.
        /// </summary>
        public static IEnumerable<IEdiPart> GetEdiPartsBefore(this LoopStandard loop, SegmentStandard s)
        {
            var before = loop.GetAllPartsRecursively().TakeWhile(p => !(p is SegmentStandard segment && segment == s)).ToList();
            before.Reverse();
            return before;
        }

        public static IEnumerable<SegmentStandard> GetSegmentsFromParts(this IEnumerable<IEdiPart> parts) =>
            parts.SelectMany(p => p.GetSegments()).ToList();
    }
}
