namespace DaldeLio
{
    /// <summary>
    /// An error on one component of a composite element; SubFieldIndex is its 1-based position.
    /// </summary>
    public class EdiSubFieldError : EdiFieldError
    {
        public int SubFieldIndex { get; }

        public EdiSubFieldError(Segment segment, int fieldIndex, int subFieldIndex, EDIGenerator.Ack999Line.Components.IK4.ImplementationDataElementSyntaxErrorCodeEnum implementationErrorCode, ErrorCodeEnum errorCodeEnum)
            : base(segment, fieldIndex, implementationErrorCode, errorCodeEnum)
        {
            SubFieldIndex = subFieldIndex;
        }
    }
}
