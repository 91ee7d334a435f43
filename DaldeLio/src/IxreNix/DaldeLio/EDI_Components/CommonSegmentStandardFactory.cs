/*
 * Builds one table of envelope segment standards for every supported transaction type and hands
 * them out by lookup. The table covers the ISA and GS headers and the GE and IEA trailers. The
 * static constructor calls InitializeCommonSegments once per type. That method asks the four
 * generators for fresh SegmentStandard objects, each with its element rules. It then links them
 * through the paired PreExpectedSegmentsAfter and PreExpectedSegmentsIdsAfter lists and stores
 * them under the type. Only the GS standard varies by type, through the switch that sets its GS01
 * and GS08 allowed values. The two getters return the stored objects themselves, so every caller
 * shares the same instances.
 */
using DaldeLio;
using System;
using System.Collections.Generic;

namespace IxreNix.DaldeLio.EDI_Components
{
    public static class CommonSegmentStandardFactory
    {
        /// <summary>
        /// Outer key is the transaction type and inner key is the envelope segment. It is filled
        /// only by the static constructor and read afterwards without copying, so a caller that
        /// edits a returned standard changes it for every later caller.
        /// </summary>
        static Dictionary<CommonSegmentStandardTypeEnum, Dictionary<CommonSegmentEnum, SegmentStandard>> SegmentStandards;
        /// <summary>
        /// The runtime runs this once, before the first access to the class. Dictionary.Add throws
        /// on a repeated key, so listing a type twice here makes the type initializer fail and
        /// every later use of the class throw TypeInitializationException. A new enum value needs a
        /// line here before either getter can find it. It also needs a case in
        /// GSSegmentStandardGenerator, or its GS01 and GS08 get no values from the switch.
        /// </summary>
        static CommonSegmentStandardFactory()
        {
            SegmentStandards = new Dictionary<CommonSegmentStandardTypeEnum, Dictionary<CommonSegmentEnum, SegmentStandard>>();
            InitializeCommonSegments(CommonSegmentStandardTypeEnum.Enrollment_5010X220);
            InitializeCommonSegments(CommonSegmentStandardTypeEnum.Payment_5010x221);
            InitializeCommonSegments(CommonSegmentStandardTypeEnum.Claim_5010X222);
            InitializeCommonSegments(CommonSegmentStandardTypeEnum.Claim_5010X223);
            InitializeCommonSegments(CommonSegmentStandardTypeEnum.Claim_5010X224);
            InitializeCommonSegments(CommonSegmentStandardTypeEnum.EligibilityRequest_5010X279A1);
            InitializeCommonSegments(CommonSegmentStandardTypeEnum.EligibilityResponse_5010X279A1);
            InitializeCommonSegments(CommonSegmentStandardTypeEnum.ClaimStatusRequest_5010X212);
            InitializeCommonSegments(CommonSegmentStandardTypeEnum.ClaimStatusResponse_5010X212);
            InitializeCommonSegments(CommonSegmentStandardTypeEnum.ClaimCA_5010X214);
            InitializeCommonSegments(CommonSegmentStandardTypeEnum.ClaimAttachments_6020X316);
            InitializeCommonSegments(CommonSegmentStandardTypeEnum.PremiumPayment_5010X218);
            InitializeCommonSegments(CommonSegmentStandardTypeEnum.ServiceReview_5010X217_Request);
            InitializeCommonSegments(CommonSegmentStandardTypeEnum.ServiceReview_5010X217_Response);
        }

        /// <summary>
        /// Each call builds new objects instead of reusing shared ones. This keeps every type's GS,
        /// with its own allowed codes, separate from the others. Because every generator calls
        /// Guid.NewGuid, the UniqueId values also differ from one type to the next.
        /// </summary>
        static void InitializeCommonSegments(CommonSegmentStandardTypeEnum segmentType)
        {
            var isa = ISASegmentStandardGenerator();
            var gs = GSSegmentStandardGenerator(segmentType);
            var ge = GESegmentStandardGenerator();
            var iea = IEASegmentStandardGenerator();

            // The object list and the id list hold the same segments in the same order, so any
            // link added to one must be added to the other. Here GS is the segment that may follow
            // ISA.
            isa.PreExpectedSegmentsAfter.Add(gs);
            isa.PreExpectedSegmentsIdsAfter.Add(gs.UniqueId);

            // After a functional group closes with GE, either IEA may follow to close the
            // interchange or another GS may follow to open a new group, so GE gets two entries.
            ge.PreExpectedSegmentsAfter.Add(iea);
            ge.PreExpectedSegmentsIdsAfter.Add(iea.UniqueId);
            ge.PreExpectedSegmentsAfter.Add(gs);
            ge.PreExpectedSegmentsIdsAfter.Add(gs.UniqueId);
            // After IEA a new interchange may start, which makes the links circular: ISA, GS, ...,
            // GE, IEA, ISA. GS's own list is left empty by this method.
            iea.PreExpectedSegmentsAfter.Add(isa);
            iea.PreExpectedSegmentsIdsAfter.Add(isa.UniqueId);

            // The inner dictionary is created and registered in one step. Add throws
            // ArgumentException if this type was already registered.
            SegmentStandards.Add(segmentType, new Dictionary<CommonSegmentEnum, SegmentStandard>()
            {
                { CommonSegmentEnum.ISA, isa },
                { CommonSegmentEnum.GS, gs },
                { CommonSegmentEnum.GE, ge },
                { CommonSegmentEnum.IEA, iea },
            });
        }

        /// <summary>
        /// Returns the stored inner dictionary itself, not a copy, so adding or removing entries on
        /// the result changes the shared table. An unregistered type throws KeyNotFoundException.
        /// </summary>
        public static Dictionary<CommonSegmentEnum, SegmentStandard> GetSegmentStandardDictionary(CommonSegmentStandardTypeEnum segmentType)
        {
            return SegmentStandards[segmentType];
        }

        /// <summary>
        /// Two indexer lookups, and either one throws KeyNotFoundException on a missing key. For
        /// example, (Claim_5010X222, GS) yields the GS standard whose GS01 allows only "HC" and
        /// whose GS08 allows "005010X222" or "005010X222A1".
        /// </summary>
        public static SegmentStandard GetSegmentStandard(CommonSegmentStandardTypeEnum segmentType, CommonSegmentEnum segment)
        {
            return SegmentStandards[segmentType][segment];
        }

        #region Generators

        /// <summary>
        /// The segment is created before its elements because every ElementStandard sets
        /// ParentSegment to ss. Each element therefore points back to the same SegmentStandard that
        /// owns it.
        /// </summary>
        static SegmentStandard ISASegmentStandardGenerator()
        {
            SegmentStandard ss = new SegmentStandard()
            {
                Requirement = RequirementEnum.Mandatory,
                ID = "ISA",
                MaxRepetition = "1",
                NotUsed = false,
                UniqueId = Guid.NewGuid().ToString(),
                IndentationIndex = 1,
                Name = "Interchange Control Header",
                PreExpectedSegmentsAfter = new List<SegmentStandard>(),
                PreExpectedSegmentsIdsAfter = new List<string>()
            };

            // Elements are listed from ISA01 to ISA16, and minLength equals maxLength for each
            // one, so every ISA element has a fixed width. For example, ISA06 and ISA08 are
            // exactly 15 characters and ISA13 is exactly 9 digits. ISA11 and ISA16 are given no
            // AllowedValues list. ISA05 and ISA07 share the same nine qualifier codes.
            ss.Elements = new List<ElementStandard>()
            {
                new ElementStandard() { Name = "Authorization Information Qualifier", ID = "ISA01", Type = ElementTypeEnum.ID, minLength = 2, maxLength = 2,  AllowedValues = new List<string>() { "00", "03" }, Requirement = RequirementEnum.Mandatory, MaxRepetition = "1", NotUsed = false, UniqueId = Guid.NewGuid().ToString(), ParentSegment = ss },
                new ElementStandard() { Name = "Authorization Information", ID = "ISA02", Type = ElementTypeEnum.AN, minLength = 10, maxLength = 10, Requirement = RequirementEnum.Mandatory, MaxRepetition = "1", NotUsed = false, UniqueId = Guid.NewGuid().ToString(), ParentSegment = ss },
                new ElementStandard() { Name = "Security Information Qualifier", ID = "ISA03", Type = ElementTypeEnum.ID, minLength = 2, maxLength = 2,  AllowedValues = new List<string>() { "00", "01" }, Requirement = RequirementEnum.Mandatory, MaxRepetition = "1", NotUsed = false, UniqueId = Guid.NewGuid().ToString(), ParentSegment = ss },
                new ElementStandard() { Name = "Security Information", ID = "ISA04", Type = ElementTypeEnum.AN, minLength = 10, maxLength = 10, Requirement = RequirementEnum.Mandatory, MaxRepetition = "1", NotUsed = false, UniqueId = Guid.NewGuid().ToString(), ParentSegment = ss },
                new ElementStandard() { Name = "Interchange ID Qualifier", ID = "ISA05", Type = ElementTypeEnum.ID, minLength = 2, maxLength = 2,  AllowedValues = new List<string>() { "01", "14", "20", "27", "28", "29", "30", "33", "ZZ" }, Requirement = RequirementEnum.Mandatory, MaxRepetition = "1", NotUsed = false, UniqueId = Guid.NewGuid().ToString(), ParentSegment = ss },
                new ElementStandard() { Name = "Interchange Sender ID", ID = "ISA06", Type = ElementTypeEnum.AN, minLength = 15, maxLength = 15, Requirement = RequirementEnum.Mandatory, MaxRepetition = "1", NotUsed = false, UniqueId = Guid.NewGuid().ToString(), ParentSegment = ss },
                new ElementStandard() { Name = "Interchange ID Qualifier", ID = "ISA07", Type = ElementTypeEnum.ID, minLength = 2, maxLength = 2,  AllowedValues = new List<string>() { "01", "14", "20", "27", "28", "29", "30", "33", "ZZ" }, Requirement = RequirementEnum.Mandatory, MaxRepetition ="1", NotUsed = false, UniqueId = Guid.NewGuid().ToString(), ParentSegment = ss },
                new ElementStandard() { Name = "Interchange Receiver ID", ID = "ISA08", Type = ElementTypeEnum.AN, minLength = 15, maxLength = 15, Requirement = RequirementEnum.Mandatory, MaxRepetition = "1", NotUsed = false, UniqueId = Guid.NewGuid().ToString(), ParentSegment = ss },
                new ElementStandard() { Name = "Interchange Date", ID = "ISA09", Type = ElementTypeEnum.DT, minLength = 6, maxLength = 6, Requirement = RequirementEnum.Mandatory, MaxRepetition = "1", NotUsed = false, UniqueId = Guid.NewGuid().ToString(), ParentSegment = ss },
                new ElementStandard() { Name = "Interchange Time", ID = "ISA10", Type = ElementTypeEnum.TM, minLength = 4, maxLength = 4, Requirement = RequirementEnum.Mandatory, MaxRepetition = "1", NotUsed = false, UniqueId = Guid.NewGuid().ToString(), ParentSegment = ss },
                new ElementStandard() { Name = "Repetition Separator", ID = "ISA11", Type = ElementTypeEnum.AN, minLength = 1, maxLength = 1,  Requirement = RequirementEnum.Mandatory, MaxRepetition = "1", NotUsed = false, UniqueId = Guid.NewGuid().ToString(), ParentSegment = ss },
                new ElementStandard() { Name = "Interchange Control Version Number", ID = "ISA12", Type = ElementTypeEnum.ID, minLength = 5, maxLength = 5,  AllowedValues = new List<string>() { "00501" }, Requirement = RequirementEnum.Mandatory, MaxRepetition = "1", NotUsed = false, UniqueId = Guid.NewGuid().ToString(), ParentSegment = ss },
                new ElementStandard() { Name = "Interchange Control Number", ID = "ISA13", Type = ElementTypeEnum.N0, minLength = 9, maxLength = 9, Requirement = RequirementEnum.Mandatory, MaxRepetition = "1", NotUsed = false, UniqueId = Guid.NewGuid().ToString(), ParentSegment = ss },
                new ElementStandard() { Name = "Acknowledgment Requested", ID = "ISA14", Type = ElementTypeEnum.ID, minLength = 1, maxLength = 1,  AllowedValues = new List<string>() { "0", "1" }, Requirement = RequirementEnum.Mandatory, MaxRepetition = "1", NotUsed = false, UniqueId = Guid.NewGuid().ToString(), ParentSegment = ss },
                new ElementStandard() { Name = "Interchange Usage Indicator", ID = "ISA15", Type = ElementTypeEnum.ID, minLength = 1, maxLength = 1,  AllowedValues = new List<string>() { "P", "T" }, Requirement = RequirementEnum.Mandatory, MaxRepetition = "1", NotUsed = false, UniqueId = Guid.NewGuid().ToString(), ParentSegment = ss },
                new ElementStandard() { Name = "Component Element Separator", ID = "ISA16", Type = ElementTypeEnum.AN, minLength = 1, maxLength = 1,  Requirement = RequirementEnum.Mandatory, MaxRepetition = "1", NotUsed = false, UniqueId = Guid.NewGuid().ToString(), ParentSegment = ss },
            };
            // Links to other segments are added by the caller, InitializeCommonSegments; here both
            // lists are still empty.
            return ss;
        }

        /// <summary>
        /// The element list has eight entries, and the switch below reaches GS01 and GS08 by
        /// position, as Elements[0] and Elements[7]. Inserting or reordering elements in the list
        /// would make the switch set the wrong fields.
        /// </summary>
        static SegmentStandard GSSegmentStandardGenerator(CommonSegmentStandardTypeEnum segmentType)
        {
            SegmentStandard ss = new SegmentStandard()
            {
                Requirement = RequirementEnum.Mandatory,
                ID = "GS",
                MaxRepetition = "1",
                NotUsed = false,
                UniqueId = Guid.NewGuid().ToString(),
                IndentationIndex = 1,
                Name = "Functional Group Header",
                PreExpectedSegmentsAfter = new List<SegmentStandard>(),
                PreExpectedSegmentsIdsAfter = new List<string>()
            };

            // Only GS07 gets a fixed allowed value, "X", at this point. GS04 must be exactly 8
            // characters, while GS05 may be 4 to 8. GS06 allows 1 to 9 digits.
            ss.Elements = new List<ElementStandard>()
            {
                new ElementStandard() { Name = "Functional Identifier Code", ID = "GS01", Type = ElementTypeEnum.ID, minLength = 2, maxLength = 2, Requirement = RequirementEnum.Mandatory, MaxRepetition = "1", NotUsed = false, UniqueId = Guid.NewGuid().ToString(), ParentSegment = ss },
                new ElementStandard() { Name = "Application Sender's Code", ID = "GS02", Type = ElementTypeEnum.AN, minLength = 2, maxLength = 15, Requirement = RequirementEnum.Mandatory, MaxRepetition = "1", NotUsed = false, UniqueId = Guid.NewGuid().ToString(), ParentSegment = ss },
                new ElementStandard() { Name = "Application Receiver's Code", ID = "GS03", Type = ElementTypeEnum.AN, minLength = 2, maxLength = 15, Requirement = RequirementEnum.Mandatory, MaxRepetition = "1", NotUsed = false, UniqueId = Guid.NewGuid().ToString(), ParentSegment = ss },
                new ElementStandard() { Name = "Date", ID = "GS04", Type = ElementTypeEnum.DT, minLength = 8, maxLength = 8, Requirement = RequirementEnum.Mandatory, MaxRepetition = "1", NotUsed = false, UniqueId = Guid.NewGuid().ToString(), ParentSegment = ss },
                new ElementStandard() { Name = "Time", ID = "GS05", Type = ElementTypeEnum.TM, minLength = 4, maxLength = 8, Requirement = RequirementEnum.Mandatory, MaxRepetition = "1", NotUsed = false, UniqueId = Guid.NewGuid().ToString(), ParentSegment = ss },
                new ElementStandard() { Name = "Group Control Number", ID = "GS06", Type = ElementTypeEnum.N0, minLength = 1, maxLength = 9, Requirement = RequirementEnum.Mandatory, MaxRepetition = "1", NotUsed = false, UniqueId = Guid.NewGuid().ToString(), ParentSegment = ss },
                new ElementStandard() { Name = "Responsible Agency Code", ID = "GS07", Type = ElementTypeEnum.ID, minLength = 1, maxLength = 2,  AllowedValues = new List<string>() { "X" }, Requirement = RequirementEnum.Mandatory, MaxRepetition = "1", NotUsed = false, UniqueId = Guid.NewGuid().ToString(), ParentSegment = ss },
                new ElementStandard() { Name = "Version / Release / Industry Identifier Code", ID = "GS08", Type = ElementTypeEnum.ID, minLength = 1, maxLength = 12, Requirement = RequirementEnum.Mandatory, MaxRepetition = "1", NotUsed = false, UniqueId = Guid.NewGuid().ToString(), ParentSegment = ss }
            };

            // Each case assigns a new list, so no two types share a list instance even when their
            // values match. An enum value with no case keeps GS01 and GS08 without AllowedValues.
            // Stacked labels share one body: for example, both eligibility types accept GS01 "HB"
            // or "HS" and GS08 "005010X279" or "005010X279A1".
            switch (segmentType)
            {
                // Enrollment accepts only the addendum version string "005010X220A1". Most other
                // cases in this switch accept both the base string and the addendum string.
                case CommonSegmentStandardTypeEnum.Enrollment_5010X220:
                    ss.Elements[0].AllowedValues = new List<string>() { "BE" };
                    ss.Elements[7].AllowedValues = new List<string>() { "005010X220A1" };
                    break;

                case CommonSegmentStandardTypeEnum.Claim_5010X222:
                    ss.Elements[0].AllowedValues = new List<string>() { "HC" };
                    ss.Elements[7].AllowedValues = new List<string>() { "005010X222", "005010X222A1" };
                    break;

                case CommonSegmentStandardTypeEnum.Claim_5010X223:
                    ss.Elements[0].AllowedValues = new List<string>() { "HC" };
                    ss.Elements[7].AllowedValues = new List<string>() { "005010X223", "005010X223A2" };
                    break;

                case CommonSegmentStandardTypeEnum.Claim_5010X224:
                    ss.Elements[0].AllowedValues = new List<string>() { "HC" };
                    ss.Elements[7].AllowedValues = new List<string>() { "005010X224", "005010X224A2" };
                    break;

                case CommonSegmentStandardTypeEnum.Payment_5010x221:
                    ss.Elements[0].AllowedValues = new List<string>() { "HP" };
                    ss.Elements[7].AllowedValues = new List<string>() { "005010X221", "005010X221A1" };
                    break;

                case CommonSegmentStandardTypeEnum.EligibilityRequest_5010X279A1:
                case CommonSegmentStandardTypeEnum.EligibilityResponse_5010X279A1:
                    ss.Elements[0].AllowedValues = new List<string>() { "HB", "HS" };
                    ss.Elements[7].AllowedValues = new List<string>() { "005010X279", "005010X279A1" };
                    break;

                case CommonSegmentStandardTypeEnum.ClaimStatusRequest_5010X212:
                    ss.Elements[0].AllowedValues = new List<string>() { "HR", "HN" };
                    ss.Elements[7].AllowedValues = new List<string>() { "005010X212" };
                    break;

                case CommonSegmentStandardTypeEnum.ClaimStatusResponse_5010X212:
                    ss.Elements[0].AllowedValues = new List<string>() { "HR", "HN" };
                    ss.Elements[7].AllowedValues = new List<string>() { "005010X212" };
                    break;

                case CommonSegmentStandardTypeEnum.ClaimCA_5010X214:
                    ss.Elements[0].AllowedValues = new List<string>() { "HN" };
                    ss.Elements[7].AllowedValues = new List<string>() { "005010X214" };
                    break;

                // This is the only case whose GS08 value begins "006020" rather than "005010".
                // ISA12 above still allows only "00501" for every type.
                case CommonSegmentStandardTypeEnum.ClaimAttachments_6020X316:
                    ss.Elements[0].AllowedValues = new List<string>() { "PI" };
                    ss.Elements[7].AllowedValues = new List<string>() { "006020X316" };
                    break;

                case CommonSegmentStandardTypeEnum.PremiumPayment_5010X218:
                    ss.Elements[0].AllowedValues = new List<string>() { "RA" };
                    ss.Elements[7].AllowedValues = new List<string>() { "005010X218" };
                    break;

                // Request and response fall through to the same body, so both accept GS01 "HI" and
                // GS08 "005010X217".
                case CommonSegmentStandardTypeEnum.ServiceReview_5010X217_Request:
                case CommonSegmentStandardTypeEnum.ServiceReview_5010X217_Response:
                    ss.Elements[0].AllowedValues = new List<string>() { "HI" };
                    ss.Elements[7].AllowedValues = new List<string>() { "005010X217" };
                    break;

            }

            // The standard is returned whether or not a case matched.
            return ss;
        }

        /// <summary>
        /// GE has two numeric elements. GE01 allows 1 to 6 digits, and GE02 has the same 1 to 9
        /// digit range as GS06.
        /// </summary>
        static SegmentStandard GESegmentStandardGenerator()
        {
            SegmentStandard ss = new SegmentStandard()
            {
                Requirement = RequirementEnum.Mandatory,
                ID = "GE",
                MaxRepetition = "1",
                NotUsed = false,
                UniqueId = Guid.NewGuid().ToString(),
                IndentationIndex = 1,
                Name = "Functional Group Trailer",
                PreExpectedSegmentsAfter = new List<SegmentStandard>(),
                PreExpectedSegmentsIdsAfter = new List<string>()
            };

            ss.Elements = new List<ElementStandard>()
            {
                new ElementStandard() { Name = "Number of Transaction Sets Included", ID = "GE01", Type = ElementTypeEnum.N0, minLength = 1, maxLength = 6, Requirement = RequirementEnum.Mandatory, MaxRepetition = "1", NotUsed = false, UniqueId = Guid.NewGuid().ToString(), ParentSegment = ss },
                new ElementStandard() { Name = "Group Control Number", ID = "GE02", Type = ElementTypeEnum.N0, minLength = 1, maxLength = 9, Requirement = RequirementEnum.Mandatory, MaxRepetition = "1", NotUsed = false, UniqueId = Guid.NewGuid().ToString(), ParentSegment = ss }
            };

            return ss;
        }

        /// <summary>
        /// IEA02 has the same fixed 9-digit width as ISA13. IEA01 allows 1 to 5 digits.
        /// </summary>
        static SegmentStandard IEASegmentStandardGenerator()
        {
            SegmentStandard ss = new SegmentStandard()
            {
                Requirement = RequirementEnum.Mandatory,
                ID = "IEA",
                MaxRepetition = "1",
                NotUsed = false,
                UniqueId = Guid.NewGuid().ToString(),
                IndentationIndex = 1,
                Name = "Interchange Control Trailer",
                PreExpectedSegmentsAfter = new List<SegmentStandard>(),
                PreExpectedSegmentsIdsAfter = new List<string>()
            };

            ss.Elements = new List<ElementStandard>()
            {
                new ElementStandard() { Name = "Number of Included Functional Groups", ID = "IEA01", Type = ElementTypeEnum.N0, minLength = 1, maxLength = 5, Requirement = RequirementEnum.Mandatory, MaxRepetition = "1", NotUsed = false, UniqueId = Guid.NewGuid().ToString(), ParentSegment = ss },
                new ElementStandard() { Name = "Interchange Control Number", ID = "IEA02", Type = ElementTypeEnum.N0, minLength = 9, maxLength = 9, Requirement = RequirementEnum.Mandatory, MaxRepetition = "1", NotUsed = false, UniqueId = Guid.NewGuid().ToString(), ParentSegment = ss }
            };

            // IEA's link back to ISA is added later by InitializeCommonSegments, not here.
            return ss;
        }

        #endregion
    }
}
