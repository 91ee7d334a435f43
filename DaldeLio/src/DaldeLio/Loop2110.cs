/*
 * Wraps a single IK4 element error as a loop so it can sit in Loop2100's list. GetSegments returns
 * just that IK4, and ToString joins its text with the segment separator.
 */
using System.Collections.Generic;
using System.Linq;

namespace DaldeLio
{
    public static partial class EDIGenerator
    {
        public static partial class Ack999Line
        {
            public static partial class Assembly
            {
                public class Loop2110 : LoopGeneratorBase
                {
                    #region Properties
                    public Components.IK4 ImplementationDataElementNote { get; set; }
                    #endregion

                    #region Methods
                    public Loop2110(string SegmentSeparator,
                                    Components.IK4 implementationDataElementNote)
                        : base(SegmentSeparator)
                    {
                        this.ImplementationDataElementNote = implementationDataElementNote;
                    }
                    /// <summary>
                    /// Converting to strings first and using the string overload gives the same
                    /// result as the component overload, because empty texts are dropped either
                    /// way.
                    /// </summary>
                    public override string ToString()
                        => GenerateLoop(GetSegments().Select(s => s.ToString()).ToList());
                    public override List<IStringifyableEDIComponent> GetSegments()
                        => new List<IStringifyableEDIComponent>() { ImplementationDataElementNote };
                    #endregion
                }
            }
        }
    }
}
