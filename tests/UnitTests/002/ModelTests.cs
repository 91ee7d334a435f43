/*
 * Exercises the EDI object model on a small 837 interchange from EdiBuilder. It covers licence
 * refusals for parsing and TA1 generation, the wire text an interchange writes, hash changes after
 * an edit, the live segment list, disposal, and ISA headers read back from files. Later facts
 * cover the helpers around it: control number generators, file names, note codes, an observable
 * list and xxHash32. Facts that make temporary files delete them in finally blocks. The
 * control-number fact works on a state file beside the test binaries.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using DaldeLio;
using DaldeLio.CommonSegments;
using IxreNix.Data;
using IxreNix.DaldeLio;
using IxreNix.DaldeLio.Helpers;
using IxreNix.Licensing;
using Xunit;
using TA1Generator = DaldeLio.EDIGenerator.TA1Line.Assembly.TA1Generator;

namespace UnitTests._002
{
    public class ModelTests
    {
        /// <summary>
        /// SE01 is 3 because the set has three segments, ST, BHT and SE.
        /// </summary>
        private static readonly string[][] Claim =
        {
            new[] { "ST", "837", "0001", "005010X222A1" },
            new[] { "BHT", "0019", "00", "1", "20240101", "1200", "CH" },
            new[] { "SE", "3", "0001" }
        };

        /// <summary>
        /// A fresh interchange comes back on each call, so facts that edit one do not affect each
        /// other.
        /// </summary>
        private static Interchange Build() => EdiBuilder.Build("HC", "005010X222A1", Claim);

        [Fact]
        public void ParsingIsRefusedWithoutLicence()
        {
            // The refusal is expected during type initialization, so it arrives wrapped in
            // TypeInitializationException with the LicenseException inside.
            var handler = Assert.Throws<TypeInitializationException>(() => new CommonEDIHandler());
            Assert.IsType<LicenseException>(handler.InnerException);
            // The lite parser is refused the same way, here while parsing the text of a built
            // interchange.
            var parser = Assert.Throws<TypeInitializationException>(() => new LazyParserLite(null).ParseString(Build().ToString()));
            Assert.IsType<LicenseException>(parser.InnerException);
        }

        [Fact]
        public void TA1GenerationIsRefusedWithoutLicence()
        {
            var refused = Assert.Throws<LicenseException>(() => new TA1Generator(Build(), new List<IPositionalEDIError>(), true, out _));
            Assert.Contains(nameof(LicenseFeature.TA1), refused.Message);
            // The second constructor, which takes a default-filled ISA with only sender and
            // receiver set, is refused too.
            var isa = new NonParsableISAWithDefaults { SenderID = "SENDER", SenderIDQualifier = "ZZ", ReceiverID = "RECEIVER", ReceiverIDQualifier = "ZZ" };
            Assert.Throws<LicenseException>(() => new TA1Generator(isa, true));
        }

        [Fact]
        public void InterchangeBuiltInCodeWritesItsWireText()
        {
            // Segments are joined by ~ with no trailing terminator. The ISA keeps its padded
            // fields, and GE01 is 1 for the one set.
            Assert.Equal(string.Join("~",
                "ISA*00*          *00*          *ZZ*SENDER         *ZZ*RECEIVER       *240101*1200*^*00501*000000001*0*T*:",
                "GS*HC*SENDER*RECEIVER*20240101*1200*1*X*005010X222A1",
                "ST*837*0001*005010X222A1",
                "BHT*0019*00*1*20240101*1200*CH",
                "SE*3*0001",
                "GE*1*1",
                "IEA*1*000000001"), Build().ToString());
        }

        [Fact]
        public void EditingAnElementChangesTheInterchangeHash()
        {
            var interchange = Build();
            // Two separate builds of the same data must hash alike, so the value depends only on
            // content.
            uint before = interchange.CalculateHash();
            Assert.Equal(before, Build().CalculateHash());

            // Segment 1 of the first set is BHT; its first element changes by one character.
            interchange.FunctionalGroups[0].TransactionSets[0].Segments[1][1] = "0018";
            interchange.InvalidateHash();

            Assert.NotEqual(before, interchange.CalculateHash());
        }

        [Fact]
        public void InterchangeSegmentsFollowLaterEnvelopeAndGroupChanges()
        {
            var interchange = Build();
            // These are ISA, GS, ST, BHT, SE, GE and IEA.
            Assert.Equal(7, interchange.Segments.Count);

            // IEA is replaced after the build, and a group holding only a GS is added.
            var iea = new IEA_Segment(new[] { "IEA", "2", "000000001" }, 10, 0, interchange, null, null, null);
            interchange.IEA = iea;
            var gs = new GS_Segment(new[] { "GS", "HC", "SENDER", "RECEIVER", "20240101", "1200", "2", "X", "005010X222A1" }, 8, 0, interchange, null, null, null);
            interchange.FunctionalGroups.Add(new FunctionalGroup(interchange, gs));

            // Swapping the IEA leaves seven, and the new GS makes eight, so the list must follow
            // the current IEA and groups rather than a snapshot from build time.
            Assert.Equal(8, interchange.Segments.Count);
            // The added GS comes after the first group's GE and just before IEA; it has no GE of
            // its own.
            Assert.Same(gs, interchange.Segments[^2]);
            Assert.Same(iea, interchange.Segments[^1]);
        }

        [Fact]
        public void DisposedSegmentPrintsItsLineAlone()
        {
            var segment = new Segment(new[] { "BHT", "0019" }, 7, 0, null, null, null, null);
            segment.Dispose();
            // After disposal the plain form gives only the bracketed line number, and the
            // separator form gives nothing.
            Assert.Equal("[7]", segment.ToString());
            Assert.Equal("", segment.ToString("*"));
        }

        [Fact]
        public void FindISASegmentsSalvagesEveryInterchangeOfAFile()
        {
            // Writes one ISA with its fixed widths, the sender left-aligned in 15 characters. A
            // 9-character control number and a 6-character date keep every field in place.
            static string Isa(string senderQualifier, string sender, string date, string controlNumber) =>
                $"ISA*00*          *00*          *{senderQualifier}*{sender,-15}*ZZ*PAYER          *{date}*1200*^*00501*{controlNumber}*0*T*:~";
            // Group and trailer text shared by all three interchanges; IEA02 is appended for each
            // interchange.
            string body = "GS*HC*SUBMITTER*PAYER*20240101*1200*1*X*005010X222A1~GE*0*1~IEA*1*";
            string path = Path.GetTempFileName();
            try
            {
                // The second ISA ends exactly where the first 4096-character read ends.
                File.WriteAllText(path,
                    (Isa("ZZ", "SUBMITTER", "240101", "000000001") + body + "000000001~\n").PadRight(3991) +
                    Isa("30", "123456789", "240102", "000000002") + body + "000000002~\n" +
                    Isa("XX", "SUB MITTER", "241399", "00000000A") + body + "00000000A~");

                // The file is padded so that the first interchange fills 3991 characters. The
                // second ISA's 105 characters up to its last element bring the total to 4096,
                // leaving only its terminator for the next read.
                var found = ISASegmentsFinder.FindISASegments(path);

                // One header per interchange, the damaged one included.
                Assert.Equal(3, found.Count);
                Assert.Equal(("ZZ", "SUBMITTER      ", "PAYER          ", "240101", "000000001"),
                    (found[0].SenderIDQualifier, found[0].SenderID, found[0].ReceiverID, found[0].InterchangeDate, found[0].InterchangeControlNumber));
                // Sender IDs come back with their padding, 15 characters as in the file.
                Assert.Equal(("30", "123456789      ", "000000002"), (found[1].SenderIDQualifier, found[1].SenderID, found[1].InterchangeControlNumber));
                // The damaged ISA gets the defaults, each ID kept 15 characters wide.
                Assert.Equal(("ZZ", "NOTPARSABLE    ", "PAYER          ", "999999999"),
                    (found[2].SenderIDQualifier, found[2].SenderID, found[2].ReceiverID, found[2].InterchangeControlNumber));
                // The damaged date is not copied into the header.
                Assert.NotEqual("241399", found[2].InterchangeDate);
            }
            finally
            {
                File.Delete(path);
            }
        }

        [Fact]
        public void FindISASegmentsTakesNoHeaderFromAValueEndingInIsa()
        {
            string path = Path.GetTempFileName();
            try
            {
                // One line, with the subscriber's first name LISA.
                File.WriteAllText(path,
                    "ISA*00*          *00*          *ZZ*SUBMITTER      *ZZ*PAYER          *240101*1200*^*00501*000000001*0*T*:~" +
                    "GS*HC*SUBMITTER*PAYER*20240101*1200*1*X*005010X222A1~ST*837*0001*005010X222A1~NM1*IL*1*DOE*LISA****MI*123456789~" +
                    "N3*1 ELM ST~N4*MIAMI*FL*33111~DMG*D8*19700101*M~NM1*PR*2*PAYER*****PI*12345~SE*7*0001~GE*1*1~IEA*1*000000001~");

                // *LISA* contains ISA*, so a search for that text alone would report a second
                // header; only the real one is expected.
                Assert.Equal(new[] { "000000001" }, ISASegmentsFinder.FindISASegments(path).Select(isa => isa.InterchangeControlNumber));
            }
            finally
            {
                File.Delete(path);
            }
        }

        [Fact]
        public void ControlNumberGeneratorsIssueRisingNumbers()
        {
            // Time-based numbers are nine digits, and two calls in a row must rise.
            string first = TimeBasedControlNumberGenerator.GenerateInterchangeControlNumber();
            string second = TimeBasedControlNumberGenerator.GenerateInterchangeControlNumber();
            Assert.Equal(9, first.Length);
            Assert.True(long.Parse(second) > long.Parse(first));

            // The counters live in control_numbers.json beside the test assembly, and deleting it
            // resets them. File.Delete does not throw when the file is absent.
            string state = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "control_numbers.json");
            File.Delete(state);
            // From a fresh state the interchange counter starts at 1, zero-padded to nine digits,
            // and each call adds one.
            Assert.Equal("000000001", StateBasedControlNumberGenerator.GenerateInterchangeControlNumber());
            Assert.Equal("000000002", StateBasedControlNumberGenerator.GenerateInterchangeControlNumber());
            // The transaction set counter is separate and six digits wide.
            Assert.Equal("000001", StateBasedControlNumberGenerator.GenerateTransactionSetControlNumber());
            // The file stores the last interchange number issued as a plain JSON number.
            Assert.Contains("\"InterchangeControlNumber\":2", File.ReadAllText(state));
        }

        [Fact]
        public void FileNamesSegmentIdsAndNoteCodes()
        {
            var metadata = new TransactionsetMetadata
            {
                OriginalFileName = "claims.edi",
                OriginalInterchangeControlNumber = "000000001",
                OriginalGroupControlNumber = "1",
                OriginalTransactionSetControlNumber = "0001"
            };
            // The name is the original file name followed by the ISA, GS and ST control numbers in
            // brackets, with .edi added.
            Assert.Equal("claims.edi-ISA[000000001]-GS[1]-ST[0001].edi", new DefaultFileNameProvider().GetFileName(metadata));

            // Each ID appears once, and the ordinal sort keeps the comparison from depending on
            // the order of the results.
            Assert.Equal(new[] { "BHT", "GE", "GS", "IEA", "ISA", "SE", "ST" }, Build().GetSegmentIds().OrderBy(id => id, StringComparer.Ordinal));

            // Note codes are three-digit strings, and a value outside the enum gives the text
            // Unknown code.
            Assert.Equal("000", InterchangeNote.GetCode(InterchangeNote.InterchangeNoteCodeEnum.NoError));
            Assert.Equal("031", InterchangeNote.GetCode(InterchangeNote.InterchangeNoteCodeEnum.InvalidGradeOfServiceCode));
            Assert.Equal("Unknown code", InterchangeNote.GetCode((InterchangeNote.InterchangeNoteCodeEnum)99));
        }

        [Fact]
        public void ObservableListRaisesItemChangedOnRealChanges()
        {
            var list = new ObservableList<string>(new[] { "a" });
            int changes = 0;
            list.ItemChanged += (_, _) => changes++;

            // Assigning the value already there raises no event.
            list[0] = "a";
            Assert.Equal(0, changes);
            list[0] = "b";
            list.Add("c");
            list.RemoveAt(0);
            // Setting a new value, Add and RemoveAt raise one event each, three in all.
            Assert.Equal(3, changes);
        }

        [Fact]
        public void XxHash32MatchesPublishedVectors()
        {
            // Fixed expected values cover the empty string, a short string and a byte array, so
            // both overloads are checked.
            Assert.Equal(0x02CC5D05u, xxHash32.ComputeHash(""));
            Assert.Equal(0x32D153FFu, xxHash32.ComputeHash("abc"));
            Assert.Equal(0xE2293B2Fu, xxHash32.ComputeHash(Encoding.UTF8.GetBytes("Nobody inspects the spammish repetition")));
        }
    }
}
