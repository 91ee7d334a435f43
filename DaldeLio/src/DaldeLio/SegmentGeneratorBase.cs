/*
 * Base for the single-segment builders. It stores the element separator and segment ID, and joins
 * element texts into one segment.
 */
using System.Linq;

namespace DaldeLio
{
    public static partial class EDIGenerator
    {
        public abstract class SegmentGeneratorBase : IStringifyableEDIComponent
        {
            #region Properties
            public string ElementSeparator { get; }
            public string SegmentID { get; }
            #endregion

            #region Methods
            public SegmentGeneratorBase(string ElementSeparator, string segmentID)
            {
                this.ElementSeparator = ElementSeparator;
                this.SegmentID = segmentID;
            }
            /// <summary>
            /// Trim removes separator characters from both ends, so empty trailing elements vanish
            /// while inner ones stay: AK2, 837, 0001 and "" give AK2*837*0001*, trimmed to
            /// AK2*837*0001.
            /// </summary>
            public string GenerateSegment(string [] elements)
                => string.Join(ElementSeparator, elements).Trim(ElementSeparator.ToCharArray());
            #endregion
        }
    }
}
