/*
 * Records an error that covers a whole segment, with its 999 IK3 code. It keeps the segment and
 * that segment's standard as they are at construction.
 */
namespace DaldeLio
{
    /// <summary>
    /// An error on a whole segment, carrying its 999 IK3 code.
    /// </summary>
    public class EdiSegmentError : EdiError, IPositionalEDIError, IContainSegmentStandardError
    {
        public EDIGenerator.Ack999Line.Components.IK3.ImplementationSegmentSyntaxErrorCodeEnum ImplementationErrorCode { get; }

        public EdiSegmentError(Segment segment, EDIGenerator.Ack999Line.Components.IK3.ImplementationSegmentSyntaxErrorCodeEnum implementationErrorCode, ErrorCodeEnum ErrorCodeEnum)
        {
            Segment = segment;
            SegmentStandard = segment?.SegmentStandard;
            ImplementationErrorCode = implementationErrorCode;
            // The `this.` is needed because the parameter has the same name as the property.
            this.ErrorCodeEnum = ErrorCodeEnum;
        }
    }
}
