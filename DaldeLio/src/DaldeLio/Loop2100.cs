/*
 * Groups one segment error of a 999: an IK3 naming the segment, followed by the Loop2110 loops for
 * its element errors. GetSegments flattens them in that order, and ToString joins their texts with
 * the separator given at construction.
 */
using System.Collections.Generic;

namespace DaldeLio
{
    public static partial class EDIGenerator
    {
        public static partial class Ack999Line
        {
            public static partial class Assembly
            {
                public class Loop2100 : LoopGeneratorBase
                {
                    #region Properties
                    public Components.IK3 ErrorIdentification { get; set; }
                    public List<Loop2110> Loop2110s { get; set; }
                    #endregion

                    #region Methods
                    public Loop2100(string SegmentSeparator, 
                                    Components.IK3 errorIdentification,
                                    List<Loop2110> loop2110s) 
                        : base(SegmentSeparator)
                    {
                        this.ErrorIdentification = errorIdentification;
                        this.Loop2110s = loop2110s;
                    }
                    public override string ToString() => GenerateLoop(GetSegments());
                    public override List<IStringifyableEDIComponent> GetSegments()
                    {
                        // The IK3 always comes first, and each Loop2110 adds its own segments
                        // after it, so one element problem yields IK3 then IK4.
                        var response = new List<IStringifyableEDIComponent>() { ErrorIdentification };
                        foreach (var l in Loop2110s)
                            response.AddRange(l.GetSegments());
                        return response;
                    }
                    #endregion
                }
            }
        }
    }
}
