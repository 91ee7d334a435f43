/*
 * Builds the TA1 interchange acknowledgment segment. It holds the acknowledged interchange's
 * control number, date and time as strings, an acknowledgment code that a static dictionary turns
 * into a letter, and a note code whose text comes from InterchangeNote.GetCode. ToString writes
 * these in that order after the TA1 ID.
 */
using System.Collections.Generic;
using System.ComponentModel;

namespace DaldeLio
{
    public static partial class EDIGenerator
    {
        public static partial class TA1Line
        {
            public static partial class Components
            {
                public class TA1 : SegmentGeneratorBase
                {
                    #region Properties
                    public string InterchangeControlNumber { get; set; }
                    public string InterchangeDate { get; set; }
                    public string InterchangeTime { get; set; }
                    public InterchangeNote.InterchangeNoteCodeEnum InterchangeNoteCode { get; set; }
                    /// <summary>
                    /// Three outcomes. Description is only a label; the letter written comes from
                    /// the dictionary below.
                    /// </summary>
                    public enum InterchangeAcknowledgmentCodeEnum
                    {
                        [Description("Accepted Without Errors")]
                        AcceptedWithoutErrors,
                        [Description("Accepted With Errors")]
                        AcceptedWithErrors,
                        [Description("Rejected")]
                        Rejected
                    }
                    /// <summary>
                    /// Three members and three entries, A, E and R. An undefined value cast into
                    /// the enum would make ToString throw KeyNotFoundException.
                    /// </summary>
                    public static Dictionary<InterchangeAcknowledgmentCodeEnum, string> InterchangeAcknowledgmentCodeDictionary = new Dictionary<InterchangeAcknowledgmentCodeEnum, string>()
                    {
                        {
                            InterchangeAcknowledgmentCodeEnum.AcceptedWithoutErrors,
                            "A"
                        },
                        {
                            InterchangeAcknowledgmentCodeEnum.AcceptedWithErrors,
                            "E"
                        },
                        {
                            InterchangeAcknowledgmentCodeEnum.Rejected,
                            "R"
                        }
                    };
                    public InterchangeAcknowledgmentCodeEnum InterchangeAcknowledgmentCode { get; set; }
                    #endregion

                    #region Methods
                    /// <summary>
                    /// All values are copied as given. TA1Generator passes the control number, date
                    /// and time of the acknowledged interchange.
                    /// </summary>
                    public TA1(string ElementSeparator,
                                string interchangeControlNumber,
                                string interchangeDate,
                                string interchangeTime,
                                InterchangeNote.InterchangeNoteCodeEnum interchangeNoteCode,
                                InterchangeAcknowledgmentCodeEnum interchangeAcknowledgmentCode)
                        : base(ElementSeparator, "TA1")
                    {
                        this.InterchangeControlNumber = interchangeControlNumber;
                        this.InterchangeDate = interchangeDate;
                        this.InterchangeTime = interchangeTime;
                        this.InterchangeNoteCode = interchangeNoteCode;
                        this.InterchangeAcknowledgmentCode = interchangeAcknowledgmentCode;
                    }

                    /// <summary>
                    /// The acknowledgment letter is never empty, so GenerateSegment's trim can
                    /// remove only the note element, and only when GetCode returns empty text.
                    /// </summary>
                    public override string ToString()
                        => GenerateSegment(new string[] {
                                                        this.SegmentID,
                                                        this.InterchangeControlNumber,
                                                        this.InterchangeDate,
                                                        this.InterchangeTime,
                                                        InterchangeAcknowledgmentCodeDictionary[this.InterchangeAcknowledgmentCode],
                                                        InterchangeNote.GetCode(this.InterchangeNoteCode)});
                    #endregion
                }
            }
        }
    }
}
