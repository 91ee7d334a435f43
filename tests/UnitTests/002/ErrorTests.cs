/*
 * Tests the EDI error model in three parts. The first covers errors made by the SNIP-level
 * factories, and the second an error collection that drops ignored codes and finds errors by line.
 * The third covers the 999 acknowledgment segments and loops that render as text. Segments are
 * built by hand with only a segment standard attached, and the facts show that the error code's
 * prefix follows that standard's transaction set ID.
 */
using System.Collections.Generic;
using DaldeLio;
using Xunit;
using static DaldeLio.EDIGenerator.Ack999Line.Assembly;
using static DaldeLio.EDIGenerator.Ack999Line.Components;

namespace UnitTests._002
{
    public class ErrorTests
    {
        /// <summary>
        /// Parents are null. The standard carries the segment ID and the transaction set ID that
        /// prefixes the error code, which is 837 unless another is given.
        /// </summary>
        private static Segment Segment(string[] elements, int line, string transactionSetId = "837")
        {
            var standard = new SegmentStandard { ID = elements[0], TransactionSet = new TransactionSetStandard { ID = transactionSetId } };
            return new Segment(elements, line, 0, null, null, null, standard);
        }

        /// <summary>
        /// Both properties build a new segment on each read, so each fact gets its own instance.
        /// </summary>
        private static Segment Isa => Segment(EdiBuilder.IsaElements, 1);
        private static Segment Hi => Segment(new[] { "HI", "ABK:J45.909" }, 20);

        [Fact]
        public void FactoryErrorsCarryTransactionSetSnipLevelAndCode()
        {
            var hi = Hi;
            var segmentError = Assert.IsType<EdiSegmentError>(EdiErrorFactory.Snip4Line.CreateSemanticRuleHIDecimalPointViolation(hi));
            // The code joins the transaction set, the SNIP level and the rule name with hyphens.
            Assert.Equal("837-SNIP4-SemanticRuleHIDecimalPointViolation", segmentError.ComputeErrorCode());
            Assert.Same(hi, ((IPositionalEDIError)segmentError).Segment);
            Assert.Same(hi.SegmentStandard, ((IContainSegmentStandardError)segmentError).SegmentStandard);
            Assert.Equal(IK3.ImplementationSegmentSyntaxErrorCodeEnum.SegmentHasDataElementErrors, segmentError.ImplementationErrorCode);

            // A field error tied to ISA13. The ISA13 and IEA02 values that disagree are passed in.
            var fieldError = Assert.IsType<EdiFieldError>(EdiErrorFactory.Snip2Line.CreateISA13NotIdenticalToIEA02(Isa, "000000001", "000000002"));
            Assert.Equal("837-SNIP2-ISA13NotIdenticalToIEA02", fieldError.ComputeErrorCode());
            Assert.Equal(13, fieldError.FieldIndex);
            Assert.Equal(InterchangeNote.InterchangeNoteCodeEnum.HeaderTrailerControlNumberMismatch, fieldError.InterchangeNoteCode);
            // The text form starts with the SNIP level in parentheses.
            Assert.StartsWith("(SNIP 2) => ", fieldError.ToString());

            // Without a segment standard there is no code to match an ignore list against.
            var bare = new Segment(new[] { "HI" }, 3, 0, null, null, null, null);
            Assert.Equal("", EdiErrorFactory.Snip4Line.CreateSemanticRuleHIDecimalPointViolation(bare).ComputeErrorCode());
        }

        [Fact]
        public void TimeErrorsAreBuiltForValuesLongerThanTwelveCharacters()
        {
            // BHT05 here is thirteen characters, one more than the twelve the HHmmssffffff pattern
            // allows.
            var bht = Segment(new[] { "BHT", "0019", "00", "1", "20240101", "1200000000000" }, 2);
            var time = new ElementStandard { ID = "337", Name = "Time", Type = ElementTypeEnum.TM, ParentSegment = bht.SegmentStandard };
            // The time standard sits at list index 4, while the field index passed below is 5; the
            // other entries are null.
            bht.SegmentStandard.Elements = new List<ElementStandard> { null, null, null, null, time };

            var field = EdiErrorFactory.Snip1Line.CreateTimeFieldHasInvalidValueError(bht, time, bht[5], 5);
            // The sub-field variant also takes a component index, 1 here.
            var subField = EdiErrorFactory.Snip1Line.CreateTimeSubFieldHasInvalidValueError(bht, time, bht[5], 5, 1);

            Assert.Equal((ErrorCodeEnum.TimeFieldHasInvalidValue, ErrorCodeEnum.TimeSubFieldHasInvalidValue), (field.ErrorCodeEnum, subField.ErrorCodeEnum));
            Assert.EndsWith("format of HHmmssffffff", field.Description);
            Assert.EndsWith("format of HHmmssffffff", subField.Description);
        }

        [Fact]
        public void ErrorCollectionDropsIgnoredCodesAndFindsErrorsByLine()
        {
            var isaError = EdiErrorFactory.Snip2Line.CreateISA13NotPostiveIntegerError(Isa);
            var errors = new ErrorCollection
            {
                isaError,
                EdiErrorFactory.Snip4Line.CreateSemanticRuleHIDecimalPointViolation(Hi),
                EdiErrorFactory.Snip4Line.CreateSemanticRuleHIDecimalPointViolation(Segment(new[] { "HI", "ABK:J45.9" }, 21, "835"))
            };

            // Only the 837 HI code is ignored. The line-21 error carries an 835 prefix, so it
            // survives, as does the ISA error.
            errors.FilterOn(new[] { "837-SNIP4-SemanticRuleHIDecimalPointViolation" });

            // Three errors went in and one was removed.
            Assert.Equal(2, errors.Count);
            Assert.Empty(errors.GetErrorsForLine(20));
            Assert.Single(errors.GetErrorsForLine(21));
            Assert.Same(isaError, Assert.Single(errors.GetErrorsForLine(1)));
        }

        [Fact]
        public void Ack999SegmentsAndLoopsRenderTheirText()
        {
            // Each segment is its ID and values joined by the separator that is passed first.
            Assert.Equal("AK1*HC*1*005010X222A1", new AK1("*", "HC", "1", "005010X222A1").ToString());
            // This reads as rejected, three included, three received and two accepted, with the
            // group syntax code written as 5.
            Assert.Equal("AK9*R*3*3*2*5", new AK9("*", AK9.FunctionalGroupAcknowledgmentCodeEnum.Rejected, 3, 3, 2,
                AK9.FunctionalGroupSyntaxErrorCodeEnum.IncludedTransactionSetsMismatch).ToString());

            var ik5 = new IK5("*", IK5.TransactionSetAcknowledgmentCodeEnum.Rejected,
                IK5.ImplementationTransactionSetSyntaxErrorCodeEnum.SegmentsInError,
                IK5.ImplementationTransactionSetSyntaxErrorCodeEnum.none,
                IK5.ImplementationTransactionSetSyntaxErrorCodeEnum.TransactionSetControlNumberMismatch);
            // A none code writes an empty element, so two separators end up side by side.
            Assert.Equal("IK5*R*5**3", ik5.ToString());

            var ik3 = new IK3("*", "NM1", "12", IK3.ImplementationSegmentSyntaxErrorCodeEnum.SegmentHasDataElementErrors);
            // The empty fourth argument adds no third component, which gives 3:0.
            var ik4 = new IK4("*", ":", "3", "0", "", "66", IK4.ImplementationDataElementSyntaxErrorCodeEnum.InvalidCodeValue, "XX");
            var loop = new Loop2000("~", new List<Loop2100> { new Loop2100("~", ik3, new List<Loop2110> { new Loop2110("~", ik4) }) },
                ik5, new AK2("*", "837", "0001"));
            // AK2 is written first, then each 2100 loop's IK3 followed by its IK4 lines, then IK5,
            // all joined by the terminator passed to each loop.
            Assert.Equal("AK2*837*0001~IK3*NM1*12**8~IK4*3:0*66*7*XX~IK5*R*5**3", loop.ToString());
        }

        [Fact]
        public void Ak9WritesImplementationConventionNotSupportedAsI6()
        {
            // Unlike the numeric codes above, this syntax code is written as I6.
            Assert.Equal("AK9*R*1*1*0*I6", new AK9("*", AK9.FunctionalGroupAcknowledgmentCodeEnum.Rejected, 1, 1, 0,
                AK9.FunctionalGroupSyntaxErrorCodeEnum.ImplementationConventionNotSupported).ToString());
        }
    }
}
