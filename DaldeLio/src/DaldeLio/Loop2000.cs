/*
 * Groups one transaction set response of a 999: an optional AK2 header, the Loop2100 error loops
 * and the IK5 trailer. GetSegments flattens them into one ordered list. ToString joins that list
 * with the separator given to the constructor, skipping empty segment texts.
 */
using DaldeLio.CommonSegments;
using System.Collections.Generic;

namespace DaldeLio
{
    public static partial class EDIGenerator
    {
        public static partial class Ack999Line
        {
            public static partial class Assembly
            {
                public class Loop2000 : LoopGeneratorBase
                {
                    #region Properties
                    public Components.AK2 TransactionSetResponseHeader { get; set; }
                    public Components.IK5 TransactionSetResponseTrailer { get; set; }
                    public List<Loop2100> Loop2100s { get; set; }
                    #endregion

                    #region Methods
                    /// <summary>
                    /// The AK2 header is optional and therefore last among the parameters.
                    /// Ack999Generator.GenerateLoop2000 passes one built by GenerateAK2.
                    /// </summary>
                    public Loop2000(string SegmentSeparator,
                                    List<Loop2100> loop2100s,
                                    Components.IK5 transactionSetResponseTrailer,
                                    Components.AK2 transactionSetResponseHeader = null) : base(SegmentSeparator)
                    {
                        this.TransactionSetResponseHeader = transactionSetResponseHeader;
                        this.Loop2100s = loop2100s;
                        this.TransactionSetResponseTrailer = transactionSetResponseTrailer;
                    }
                    public override string ToString() => GenerateLoop(GetSegments());
                    public override List<IStringifyableEDIComponent> GetSegments()
                    {
                        var response = new List<IStringifyableEDIComponent>();
                        // A null header is skipped, so the list then starts with the first IK3.
                        // The IK5 trailer is added in every case.
                        if (TransactionSetResponseHeader!=null)
                            response.Add(TransactionSetResponseHeader);
                        foreach (var l in Loop2100s)
                            response.AddRange(l.GetSegments());
                        response.Add(TransactionSetResponseTrailer);
                        return response;
                    }
                    #endregion
                }
            }
        }
    }
}
