namespace DaldeLio
{
    /// <summary>
    /// An error on one element of a segment, carrying its 999 IK4 code. FieldIndex is the 1-based
    /// element position, 0 for the whole interchange.
    /// </summary>
    public class EdiFieldError : EdiError, IPositionalEDIError, IContainSegmentStandardError
    {
        public int FieldIndex { get; }
        public EDIGenerator.Ack999Line.Components.IK4.ImplementationDataElementSyntaxErrorCodeEnum ImplementationErrorCode { get; }

        public EdiFieldError(Segment segment, int fieldIndex, EDIGenerator.Ack999Line.Components.IK4.ImplementationDataElementSyntaxErrorCodeEnum implementationErrorCode, ErrorCodeEnum errorCodeEnum)
        {
            Segment = segment;
            SegmentStandard = segment?.SegmentStandard;
            FieldIndex = fieldIndex;
            ImplementationErrorCode = implementationErrorCode;
            ErrorCodeEnum = errorCodeEnum;
        }
    }
}
