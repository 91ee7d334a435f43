/*
 * Tests the cutting of an X12 interchange into smaller interchanges: one per transaction set,
 * batches of a given size, or one per loop occurrence. They also test the licence refusal of the
 * reparse-and-validate paths. Each test builds its input with EdiBuilder, either from segment
 * arrays or from GuideSamples. It then compares the produced text against expected strings built
 * from the ISA and GS prefixes below. The split methods must leave the source interchange's
 * numbers as they were, and the list, string and async variants must give the same pieces.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using DaldeLio;
using IxreNix.DaldeLio.Helpers;
using IxreNix.Licensing;
using Xunit;

namespace UnitTests._002
{
    public class SplitterTests
    {
        /// <summary>
        /// ISA header through ISA12. Piece appends ISA13, ISA14 "0", ISA15 "T" and the ":"
        /// component separator, so the fixed-width ISA puts ISA13 at offset Isa.Length, where the
        /// renumbering check reads it.
        /// </summary>
        private const string Isa = "ISA*00*          *00*          *ZZ*SENDER         *ZZ*RECEIVER       *240101*1200*^*00501*";
        /// <summary>
        /// GS header through GS05. Piece appends GS06, the "X" of GS07 and GS08.
        /// </summary>
        private const string Gs = "GS*HC*SENDER*RECEIVER*20240101*1200*";

        /// <summary>
        /// A minimal 837 set of ST, BHT and SE, with the control number repeated in ST02, BHT03 and
        /// SE02 so each piece can be traced back to its set. SE01 is 3 because the set has three
        /// segments.
        /// </summary>
        private static string[][] Set(string controlNumber) => new[]
        {
            new[] { "ST", "837", controlNumber, "005010X222A1" },
            new[] { "BHT", "0019", "00", controlNumber, "20240101", "1200", "CH" },
            new[] { "SE", "3", controlNumber }
        };

        /// <summary>
        /// One interchange whose group holds 'sets' sets numbered 0001, 0002 and so on. The
        /// expectations below show it comes out with ISA13 000000001 and GS06 1.
        /// </summary>
        private static Interchange Build(int sets) =>
            EdiBuilder.Build("HC", "005010X222A1", Enumerable.Range(1, sets).Select(i => Set($"000{i}")).ToArray());

        /// <summary>
        /// Expected text of one piece: a full envelope around a single set, with GE01 and IEA01
        /// both 1. For example, Piece("000000001", "1", "0002", "0002") is the second set of
        /// Build(2) kept under its source numbers.
        /// </summary>
        private static string Piece(string icn, string gcn, string stcn, string bht02) =>
            $"{Isa}{icn}*0*T*:~{Gs}{gcn}*X*005010X222A1~ST*837*{stcn}*005010X222A1~BHT*0019*00*{bht02}*20240101*1200*CH~SE*3*{stcn}~GE*1*{gcn}~IEA*1*{icn}~";

        [Fact]
        public void SplitGivesOneInterchangePerTransactionSet()
        {
            var interchange = Build(2);

            // With all three flags false, no control number is rewritten, so both pieces carry the
            // source ISA13 and GS06.
            var pieces = interchange.SplitInterchangeToTransactionsets(false, false, false);

            Assert.Equal(new[] { Piece("000000001", "1", "0001", "0001"), Piece("000000001", "1", "0002", "0002") },
                pieces.Select(p => p.TransactionSetString));
            // Metadata records where a piece came from: the source ISA13, GS06 and ST02.
            Assert.Equal(("000000001", "1", "0002"), (pieces[1].Metadata.OriginalInterchangeControlNumber,
                pieces[1].Metadata.OriginalGroupControlNumber, pieces[1].Metadata.OriginalTransactionSetControlNumber));
            Assert.Equal(pieces.Select(p => p.TransactionSetString), interchange.SplitInterchangeToTransactionsetsStr(false, false, false));
            Assert.Equal(pieces.Select(p => p.TransactionSetString), interchange.SplitInterchangeToTransactionsetsStrAsync(false, false, false).Result);
            // The async piece list is compared after sorting, so it need not keep set order; the
            // async string variant is compared in order.
            Assert.Equal(pieces.Select(p => p.TransactionSetString).OrderBy(s => s),
                interchange.SplitInterchangeToTransactionsetsAsync(false, false, false).Result.Select(p => p.TransactionSetString).OrderBy(s => s));

            // With all three flags true, the piece gets a new ISA13, and GS06 and ST02/SE02
            // restart at 000000001. BHT03 stays 0002, so only the envelope numbers are rewritten.
            var renumbered = interchange.SplitInterchangeToTransactionsetsStr(true, true, true);
            string icn = renumbered[1].Substring(Isa.Length, 9);
            Assert.NotEqual("000000001", icn);
            Assert.Equal(Piece(icn, "000000001", "000000001", "0002"), renumbered[1]);
            // The source interchange keeps its numbers.
            Assert.Equal("0002", interchange.FunctionalGroups[0].TransactionSets[1].ST.TransactionSetControlNumber);
        }

        [Fact]
        public void RebatchingCutsTheSetsIntoInterchangesOfTheBatchSize()
        {
            // Three sets with batchMaxCount 2 give two interchanges: two sets with GE01 2, then
            // one set with GE01 1.
            var interchange = Build(3);

            // ST02 is renumbered by position within each batch. Set 0002 becomes 000000002 in the
            // first batch, and set 0003 restarts as 000000001 in the second. Both batches keep
            // ISA13 000000001 and GS06 1.
            var batches = FileSplitter.BuildAndBatchTransactionSets(interchange.FunctionalGroups[0].TransactionSets, interchange,
                updateTransactionSetControlNumber: true, batchMaxCount: 2);

            Assert.Equal(2, batches.Count);
            Assert.Contains("~ST*837*000000002*005010X222A1~BHT*0019*00*0002*", batches[0]);
            Assert.EndsWith("~SE*3*000000002~GE*2*1~IEA*1*000000001~", batches[0]);
            Assert.Contains("~ST*837*000000001*005010X222A1~BHT*0019*00*0003*", batches[1]);
            Assert.EndsWith("~GE*1*1~IEA*1*000000001~", batches[1]);
        }

        [Fact]
        public void SplitOnLoopsGivesOneInterchangePerClaimOfAValidatedSet()
        {
            var interchange = GuideSamples.Professional837TwoClaims.Build();
            // Splitting an interchange that has not been validated throws, so ValidateInterchange
            // must run first.
            Assert.Throws<Exception>(() => FileSplitterLoopLevel.SplitOnLoops(interchange, new[] { "2300" }));
            var validator = Validator.GetValidator(interchange);
            validator.ValidateInterchange();
            Assert.Empty(validator.Errors);

            // updateInterchangeControlNumber false keeps ISA13 at 000000001 in every piece.
            var pieces = FileSplitterLoopLevel.SplitOnLoops(interchange, new[] { "2300" }, updateInterchangeControlNumber: false);

            // Each of the two 2300 claims gets its own interchange, repeating the subscriber and
            // payer segments ahead of it. SE01 is 23 in both, counted for the piece.
            Assert.Equal(2, pieces.Count);
            Assert.Contains("~HL*2*1*22*0~SBR*P*18*GRP01******CI~", pieces[0]);
            Assert.EndsWith("~NM1*PR*2*PAYER*****PI*12345~CLM*CLM001*100***11:B:1*Y*A*Y*Y~HI*ABK:J449~LX*1~SV1*HC:99213*100*UN*1***1~" +
                "DTP*472*D8*20240115~SE*23*000000001~GE*1*000000001~IEA*1*000000001~", pieces[0]);
            Assert.EndsWith("~NM1*PR*2*PAYER*****PI*12345~CLM*CLM002*50***11:B:1*Y*A*Y*Y~HI*ABK:R51~LX*1~SV1*HC:99212*50*UN*1***1~" +
                "DTP*472*D8*20240116~SE*23*000000001~GE*1*000000001~IEA*1*000000001~", pieces[1]);
        }

        [Fact]
        public void SplitOnLoopsNumbersEachPiecesHLsFromOneAndLeavesTheSourceAlone()
        {
            // The sample (837P by default) with a copy of its segments from index 'from' on (up to
            // SE) appended, each HL of the copy given the numbers in 'hls' (HL01, HL02).
            static Interchange Repeated(int from, params (string, string)[] hls) => RepeatedIn(GuideSamples.Professional837, from, hls);
            static Interchange RepeatedIn(GuideSample sample, int from, params (string, string)[] hls)
            {
                var set = sample.Set.ToList();
                // Takes segments from 'from' up to but not including SE, the last one. Each array
                // is cloned, so setting the copy's HL elements leaves the sample's arrays
                // unchanged.
                var copy = set.Skip(from).Take(set.Count - 1 - from).Select(s => (string[])s.Clone()).ToList();
                // Zip stops at the shorter sequence, so only the first hls.Length HL segments of
                // the copy are renumbered.
                foreach (var (hl, (hl01, hl02)) in copy.Where(s => s[0] == "HL").Zip(hls))
                    (hl[1], hl[2]) = (hl01, hl02);
                // Inserts the copy before SE, whose SE01 is then set to the new segment count.
                set.InsertRange(set.Count - 1, copy);
                set[^1][1] = set.Count.ToString();
                var interchange = EdiBuilder.Build(sample.Gs01, sample.Gs08, set.ToArray());
                // Validation is needed because SplitOnLoops refuses input that has not been
                // validated; the errors are not looked at.
                Validator.GetValidator(interchange).ValidateInterchange();
                return interchange;
            }

            // Copies from index 10 on, adding a subscriber HL 3 under parent 1.
            var twoSubscribers = Repeated(10, ("3", "1"));
            // The second piece has its HLs renumbered from 1 (provider 1, subscriber 2 under 1),
            // while the source still holds HL 1, 2 and 3.
            var pieces = FileSplitterLoopLevel.SplitOnLoops(twoSubscribers, new[] { "2000B" });
            Assert.Contains("~HL*1**20*1~NM1*85*", pieces[1]);
            Assert.Contains("~HL*2*1*22*0~SBR*", pieces[1]);
            Assert.Equal(new[] { "1", "2", "3" }, twoSubscribers.Segments.Where(s => s.ID == "HL").Select(s => s[1]));

            // Copies from index 5 on, adding a second provider HL 3 with no parent and its
            // subscriber HL 4 under 3. Splitting on 2000A and 2000B still gives two pieces, the
            // second renumbered to 1 and 2.
            var twoProviders = Repeated(5, ("3", ""), ("4", "3"));
            pieces = FileSplitterLoopLevel.SplitOnLoops(twoProviders, new[] { "2000A", "2000B" });
            Assert.Equal(2, pieces.Count);
            Assert.Contains("~HL*1**20*1~NM1*85*", pieces[1]);
            Assert.Contains("~HL*2*1*22*0~SBR*", pieces[1]);

            // Two receivers, each with a subscriber: the second receiver hangs under the source again.
            var twoReceivers = RepeatedIn(GuideSamples.EligibilityRequest270, 4, ("4", "1"), ("5", "4"));
            // Only one piece comes out. Inside it, the copied receiver becomes HL 4 under HL 1,
            // and its subscriber becomes HL 5 under 4.
            var piece = FileSplitterLoopLevel.SplitOnLoops(twoReceivers, new[] { "2000A", "2000B", "2000C" }).Single();
            Assert.Contains("~HL*3*2*22*0~TRN*", piece);
            Assert.Contains("~HL*4*1*21*1~NM1*1P*2*CLINIC*****XX*1234567893~HL*5*4*22*0~", piece);
        }

        [Fact]
        public void SplitReparseAndValidateIsRefusedWithoutLicence()
        {
            // The licence check surfaces as a TypeInitializationException wrapping
            // LicenseException, so it is raised from a static initializer that this call reaches.
            var refused = Assert.Throws<TypeInitializationException>(() =>
                FileSplitter.ProcessAndValidateInterchanges(new List<Interchange> { Build(2) }, false, false, false));
            Assert.IsType<LicenseException>(refused.InnerException);
        }

        [Fact]
        public async Task SplitToDirectoriesCreatesTheMissingFoldersBeforeTheRefusal()
        {
            // A fresh folder under the temp path, deleted in finally whatever the outcome.
            string root = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            try
            {
                var refused = Assert.Throws<TypeInitializationException>(() => FileSplitter.ProcessAndValidateInterchangesToDirectories(
                    new List<Interchange> { Build(1) }, Path.Combine(root, "accepted"), Path.Combine(root, "rejected"), "in.edi", false, false, false));
                Assert.IsType<LicenseException>(refused.InnerException);
                // The async variant fails with an AggregateException, and the LicenseException
                // sits two InnerException levels down.
                var refusedAsync = await Assert.ThrowsAsync<AggregateException>(() => FileSplitter.ProcessAndValidateInterchangesToDirectoriesAsync(
                    new List<Interchange> { Build(1) }, Path.Combine(root, "a", "accepted"), Path.Combine(root, "a", "rejected"), "in.edi", false, false, false));
                Assert.IsType<LicenseException>(refusedAsync.InnerException.InnerException);

                // All four target folders exist although processing was refused, so the folders
                // are created before the licence check runs.
                Assert.All(new[] { "accepted", "rejected", "a/accepted", "a/rejected" }, d => Assert.True(Directory.Exists(Path.Combine(root, d)), d));
            }
            finally
            {
                if (Directory.Exists(root))
                    Directory.Delete(root, true);
            }
        }
    }
}
