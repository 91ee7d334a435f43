/*
 * Splits parsed X12 interchanges into one rebuilt ISA/GS/ST...SE/GE/IEA envelope per transaction
 * set, with an option to replace the interchange, group and transaction set control numbers, and
 * can also rebuild several transaction sets into one envelope, either all at once or in batches.
 * BuildTransactionSet produces the text of each single-set envelope along with metadata about
 * where it came from, and the Split methods call it for every transaction set in every functional
 * group. The ProcessAndValidate methods reparse each piece with a fresh CommonEDIHandler and
 * LazyParserLite, run the validator chosen for it, and sort the pieces into good and bad lists,
 * into individual files, or into two grouped files built by BuildTransactionSets. The parallel
 * variants share the static MaxDegreeOfParallelism setting and collect results in ConcurrentBags,
 * whose order is not the input order.
 */
using DaldeLio;
using DaldeLio.CommonSegments;
using DaldeLio.Interfaces;
using IxreNix.Data;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace IxreNix.DaldeLio.Helpers
{
    public static class FileSplitter
    {
        /// <summary>
        /// Builds the text for one transaction set in its own envelope: copies of the source ISA
        /// and GS, the set's ST, its body segments and SE, then copies of GE and IEA with counts of
        /// one. Each update flag puts a new control number on the header copy and copies it into
        /// the matching trailer so the pair agrees; with updateGroupControlNumber, for example,
        /// both GS and GE carry "000000001". Segments are rendered with the interchange's element
        /// separator ES and joined with its segment separator SS, and one more SS follows the last
        /// segment.
        /// </summary>
        private static TransactionsetWithMetadata BuildTransactionSet(
           TransactionSet ts, FunctionalGroup fg, Interchange interchange,
           bool updateInterchangeControlNumber, bool updateGroupControlNumber, bool updateTransactionSetControlNumber)
        {
            // The metadata records the file name, the control numbers read from the source ISA, GS
            // and ST, and the source TransactionSet itself. A null FileName is recorded as
            // "UnknownFile". The grouping methods later rebuild envelopes from
            // OriginalTransactionSet rather than from the split text.
            TransactionsetWithMetadata result = new TransactionsetWithMetadata()
            {
                Metadata = new TransactionsetMetadata
                {
                    OriginalFileName = interchange.FileName ?? "UnknownFile",
                    OriginalInterchangeControlNumber = interchange.ISA.InterchangeControlNumber,
                    OriginalGroupControlNumber = fg.GS.GroupControlNumber,
                    OriginalTransactionSetControlNumber = ts.ST.TransactionSetControlNumber,
                    OriginalTransactionSet = ts
                },
                interchange = interchange,
            };

            var segments = new List<string>(ts.Segments.Count + 6); // 6 for ISA, GS, ST, SE, GE, IEA

            // The new control number is set on the clone, not on interchange.ISA. When
            // updateInterchangeControlNumber is false, the cloned number is kept as it is.
            var newISA = (ISA_Segment)interchange.ISA.Clone();
            if (updateInterchangeControlNumber)
                newISA.InterchangeControlNumber = TimeBasedControlNumberGenerator.GenerateInterchangeControlNumber();
            segments.Add(newISA.ToString(interchange.ES.ToString()));

            var newGS = (GS_Segment)fg.GS.Clone();
            // "1".PadLeft(9, '0') gives "000000001". Each single-set envelope holds exactly one
            // group, so a replaced group number is 1 in every piece.
            if (updateGroupControlNumber)
                newGS.GroupControlNumber = "1".PadLeft(9, '0');
            segments.Add(newGS.ToString(interchange.ES.ToString()));

            var newST = (ST_Segment)ts.ST.Clone();
            // For the same reason, a replaced ST number is "000000001", because this set is the
            // only one in its envelope.
            if (updateTransactionSetControlNumber)
                newST.TransactionSetControlNumber = "1".PadLeft(9, '0');
            segments.Add(newST.ToString(interchange.ES.ToString()));

            // Skip(1) with Take(Count - 2) drops the first and last entries, so a list of 5
            // segments emits entries 2 to 4. With fewer than two segments, Take gets a zero or
            // negative count and nothing is emitted.
            foreach (var seg in ts.Segments.Skip(1).Take(ts.Segments.Count - 2)) // Skip ST and SE
                segments.Add(seg.ToString(interchange.ES.ToString()));

            var newSE = (SE_Segment)ts.SE.Clone();
            // The SE copy takes the ST's new number so the ST/SE pair still match.
            if (updateTransactionSetControlNumber)
                newSE.TransactionSetControlNumber = newST.TransactionSetControlNumber;
            // The count is the full size of ts.Segments, which includes ST and SE. ST, two body
            // segments and SE therefore give 4.
            newSE.NumberOfIncludedSegments = ts.Segments.Count;
            segments.Add(newSE.ToString(interchange.ES.ToString()));

            var newGE = (GE_Segment)fg.GE.Clone();
            if (updateGroupControlNumber)
                newGE.GroupControlNumber = newGS.GroupControlNumber;
            // GE's transaction set count is a string here, while the IEA group count below is an
            // integer.
            newGE.NumberOfTransactionSetsIncluded = 1.ToString();
            segments.Add(newGE.ToString(interchange.ES.ToString()));

            var newIEA = (IEA_Segment)interchange.IEA.Clone();
            if (updateInterchangeControlNumber)
                newIEA.InterchangeControlNumber = newISA.InterchangeControlNumber;
            // Every rebuilt interchange holds exactly one functional group.
            newIEA.NumberOfIncludedFunctionalGroups = 1;
            segments.Add(newIEA.ToString(interchange.ES.ToString()));

            // With SS "~" the result looks like "ISA...~GS...~ST...~...~SE...~GE...~IEA...~",
            // ending with its own terminator.
            result.TransactionSetString = string.Join(interchange.SS.ToString(), segments) + interchange.SS.ToString();
            return result;
        }
        /// <summary>
        /// Builds one envelope holding all the given transaction sets in list order. It uses the
        /// interchange's ISA and IEA and the GS and GE of its first functional group. With
        /// updateTransactionSetControlNumber the STs are numbered from 1 in list order, so the
        /// third set gets "000000003", and GE carries the number of sets. An empty list gives ISA,
        /// GS, GE with count "0", and IEA. Body segments are rendered as in BuildTransactionSet.
        /// </summary>
        private static string BuildTransactionSets(List<TransactionSet> transactionsets, Interchange interchange,
            bool updateInterchangeControlNumber = false, bool updateGroupControlNumber = false, bool updateTransactionSetControlNumber = false)
        {
            var segments = new List<string>();
            // First() throws InvalidOperationException when the interchange has no functional
            // groups. All sets go under this group's GS and GE, whichever group they came from.
            var fg = interchange.FunctionalGroups.First();

            var newISA = (ISA_Segment)interchange.ISA.Clone();
            // The generator is called once per call, and IEA copies the same value. Each batch or
            // group built therefore asks for its own interchange number.
            if (updateInterchangeControlNumber)
                newISA.InterchangeControlNumber = TimeBasedControlNumberGenerator.GenerateInterchangeControlNumber();
            segments.Add(newISA.ToString(interchange.ES.ToString()));

            var newGS = (GS_Segment)fg.GS.Clone();
            if (updateGroupControlNumber)
                newGS.GroupControlNumber = "1".PadLeft(9, '0');
            segments.Add(newGS.ToString(interchange.ES.ToString()));

            // ts_count starts at 1 and rises after each set, giving 1 to n for n sets; it also
            // feeds each SE's copy of the number.
            int ts_count = 1;
            foreach (var ts in transactionsets)
            {
                var newST = (ST_Segment)ts.ST.Clone();
                if (updateTransactionSetControlNumber)
                    newST.TransactionSetControlNumber = ts_count.ToString().PadLeft(9, '0');
                segments.Add(newST.ToString(interchange.ES.ToString()));

                foreach (var seg in ts.Segments.Skip(1).Take(ts.Segments.Count - 2)) // Skip ST and SE
                    segments.Add(seg.ToString(interchange.ES.ToString()));

                var newSE = (SE_Segment)ts.SE.Clone();
                if (updateTransactionSetControlNumber) newSE.TransactionSetControlNumber = newST.TransactionSetControlNumber;
                // As in BuildTransactionSet, each SE counts its own set's full segment list, ST
                // and SE included.
                newSE.NumberOfIncludedSegments = ts.Segments.Count;
                segments.Add(newSE.ToString(interchange.ES.ToString()));
                ts_count++;
            }

            var newGE = (GE_Segment)fg.GE.Clone();
            if (updateGroupControlNumber)
                newGE.GroupControlNumber = newGS.GroupControlNumber;
            // For example, "3" for three sets; it matches the number of ST/SE pairs written above.
            newGE.NumberOfTransactionSetsIncluded = transactionsets.Count().ToString();
            segments.Add(newGE.ToString(interchange.ES.ToString()));

            var newIEA = (IEA_Segment)interchange.IEA.Clone();
            if (updateInterchangeControlNumber)
                newIEA.InterchangeControlNumber = newISA.InterchangeControlNumber;
            newIEA.NumberOfIncludedFunctionalGroups = 1;
            segments.Add(newIEA.ToString(interchange.ES.ToString()));

            return string.Join(interchange.SS.ToString(), segments) + interchange.SS.ToString();
        }

        /// <summary>
        /// Cuts the list into consecutive slices of at most batchMaxCount sets and builds one
        /// envelope per slice with BuildTransactionSets. With 2500 sets and the default 1000, the
        /// slices start at 0, 1000 and 2000 and hold 1000, 1000 and 500 sets. An empty list returns
        /// an empty list. With updateTransactionSetControlNumber, ST numbers restart at 1 in each
        /// batch.
        /// </summary>
        public static List<string> BuildAndBatchTransactionSets(List<TransactionSet> transactionsets, Interchange interchange,
            bool updateInterchangeControlNumber = false, bool updateGroupControlNumber = false, bool updateTransactionSetControlNumber = false, int batchMaxCount = 1000)
        {
            var results = new List<string>();

            for (int count = 0; count < transactionsets.Count; count += batchMaxCount)
            {
                results.Add(BuildTransactionSets(
                    transactionsets.Skip(count).Take(batchMaxCount).ToList(), interchange,
                    updateInterchangeControlNumber,
                   updateGroupControlNumber,
                   updateTransactionSetControlNumber
                    ));
            }

            return results;
        }


        /// <summary>
        /// Keeps only the envelope text of BuildTransactionSet's result and drops the metadata. The
        /// string-returning async split uses it.
        /// </summary>
        private static string BuildTransactionSetStr(
        TransactionSet ts, FunctionalGroup fg, Interchange interchange,
        bool updateInterchangeControlNumber, bool updateGroupControlNumber, bool updateTransactionSetControlNumber)
        { 
            return  BuildTransactionSet( ts, fg,  interchange,
            updateInterchangeControlNumber, updateGroupControlNumber,  updateTransactionSetControlNumber).TransactionSetString;
        }
        /// <summary>
        /// Extension that returns one BuildTransactionSet result per transaction set, in group
        /// order and then in set order within each group. Groups of 2 and 3 sets give 5 results.
        /// The same flags apply to every piece, so when updated, every piece's group and set
        /// numbers are "000000001".
        /// </summary>
        public static List<TransactionsetWithMetadata> SplitInterchangeToTransactionsets(this Interchange interchange,
            bool updateInterchangeControlNumber, bool updateGroupControlNumber, bool updateTransactionSetControlNumber)
        {
            var results = new List<TransactionsetWithMetadata>();

            // Iterate through functional groups and transaction sets to build data sets based on user input.
            foreach (var fg in interchange.FunctionalGroups)
            {
                // Iterate through each transaction set within the functional group.
                foreach (var ts in fg.TransactionSets)
                {
                    var tsWithMetadata = BuildTransactionSet(ts, fg, interchange,
                        updateInterchangeControlNumber, updateGroupControlNumber, updateTransactionSetControlNumber);
                    results.Add(tsWithMetadata);
                }
            }

            return results;
        }

        /// <summary>
        /// Gives the same pieces as SplitInterchangeToTransactionsets, but handles functional
        /// groups in parallel. Results collect in a ConcurrentBag, so the returned order need not
        /// match the interchange: sets within one group are built in order, but they can interleave
        /// with other groups. Task.Run moves the blocking Parallel.ForEach off the awaiting caller.
        /// </summary>
        public static async Task<IEnumerable<TransactionsetWithMetadata>> SplitInterchangeToTransactionsetsAsync(this Interchange interchange,
            bool updateInterchangeControlNumber, bool updateGroupControlNumber, bool updateTransactionSetControlNumber)
        {
            var results = new ConcurrentBag<TransactionsetWithMetadata>();

            await Task.Run(() =>
            {
                // Parallel processing of Functional Groups
                var parallelOptions = new ParallelOptions { MaxDegreeOfParallelism = MaxDegreeOfParallelism };
                // Each functional group is one unit of parallel work, capped by the static
                // MaxDegreeOfParallelism that the other parallel methods also read. On 8 cores its
                // default is 80.
                Parallel.ForEach(interchange.FunctionalGroups, parallelOptions, fg =>
                {
                    // Sequential processing of Transaction Sets within each Functional Group
                    foreach (var ts in fg.TransactionSets)
                    {
                        // The segment list and the result object are local to each call, so the
                        // bag is the only collection written from several threads.
                        var tsWithMetadata = BuildTransactionSet(ts, fg, interchange,
                            updateInterchangeControlNumber, updateGroupControlNumber, updateTransactionSetControlNumber);
                        results.Add(tsWithMetadata);
                    }
                });
            });

            return results; // Already thread-safe
        }

        /// <summary>
        /// Sequential, text-only form of the split: same group-then-set order as
        /// SplitInterchangeToTransactionsets, with the metadata discarded.
        /// </summary>
        public static List<string> SplitInterchangeToTransactionsetsStr(this Interchange interchange,
            bool updateInterchangeControlNumber, bool updateGroupControlNumber, bool updateTransactionSetControlNumber)
        {
            var results = new List<string>();

            // Iterate through functional groups and transaction sets to build data sets based on user input.
            foreach (var fg in interchange.FunctionalGroups)
            {
                // Iterate through each transaction set within the functional group.
                foreach (var ts in fg.TransactionSets)
                {
                    var tsWithMetadata = BuildTransactionSet(ts, fg, interchange,
                        updateInterchangeControlNumber, updateGroupControlNumber, updateTransactionSetControlNumber);
                    results.Add(tsWithMetadata.TransactionSetString);
                }
            }

            return results;
        }

        /// <summary>
        /// Starts one Task.Run per transaction set before awaiting any of them, because ToList
        /// forces every task to be created. It then awaits them in creation order, so results keep
        /// the group-then-set order of the sequential version while the builds run concurrently.
        /// MaxDegreeOfParallelism does not limit these tasks; the thread pool schedules them.
        /// </summary>
        public static async Task<IEnumerable<string>> SplitInterchangeToTransactionsetsStrAsync(this Interchange interchange,
        bool updateInterchangeControlNumber, bool updateGroupControlNumber, bool updateTransactionSetControlNumber)
        {
            var results = new List<string>();
            var tasks = interchange.FunctionalGroups
                .SelectMany(fg => fg.TransactionSets.Select(ts => Task.Run(async () =>
                {
                    return BuildTransactionSetStr(ts, fg, interchange,
                        updateInterchangeControlNumber, updateGroupControlNumber, updateTransactionSetControlNumber);
                })))
                .ToList();

            foreach (var task in tasks)
            {
                // A slow early task delays adding later results but never changes their positions.
                // An exception from a task surfaces at its await and ends the loop.
                results.Add(await task);
            }

            return results;
        }
        /// <summary>
        /// For each incoming interchange in parallel, this splits it into single-set envelopes,
        /// reparses each envelope text into a new Interchange and validates it. The reparsed
        /// Interchange objects, not the incoming ones, go to goodFiles when the validator reports
        /// no errors and to badFiles otherwise. An input with n transaction sets adds up to n
        /// entries across the two lists, in no fixed order.
        /// </summary>
        public static async Task<(List<Interchange> goodFiles, List<Interchange> badFiles)> ProcessAndValidateInterchangesAsync(
            List<Interchange> incomingInterchanges,
            bool updateInterchangeControlNumber, bool updateGroupControlNumber, bool updateTransactionSetControlNumber)
        {
            var goodFiles = new ConcurrentBag<Interchange>();
            var badFiles = new ConcurrentBag<Interchange>();

            await Task.Run(() =>
            {
                // Parallelize for processing of the Interchanges which Splits and 'cleans' Interchanges.
                var parallelOptions = new ParallelOptions { MaxDegreeOfParallelism = MaxDegreeOfParallelism };
                Parallel.ForEach(incomingInterchanges, parallelOptions, incomingInterchange =>
                {
                    var unfoldedInterchanges = SplitInterchangeToTransactionsets(incomingInterchange,
                        updateInterchangeControlNumber, updateGroupControlNumber, updateTransactionSetControlNumber);

                    foreach (var tsWithMetadata in unfoldedInterchanges)
                    {
                        // A fresh handler per piece means its Interchanges holds only this piece's
                        // result, so FirstOrDefault below picks that piece. Both objects are
                        // disposed before the next piece.
                        using (var contentHandler = new CommonEDIHandler())
                        using (var parser = new LazyParserLite(contentHandler, 512))
                        {
                            // The returned bool is not checked. Success is judged only by whether
                            // the handler produced an interchange.
                            parser.ParseString(tsWithMetadata.TransactionSetString); //Returns bool
                            var interchange = contentHandler.Interchanges.FirstOrDefault();
                            // A piece that yields no interchange is left out of both lists.
                            if (interchange == null)
                                continue;

                            // Validator.GetValidator picks a validator for the reparsed
                            // interchange. Any entry in its Errors marks the piece bad.
                            var validator = Validator.GetValidator(interchange);
                            validator.ValidateInterchange();

                            if (validator.Errors.Any())
                            {
                                badFiles.Add(interchange);
                            }
                            else
                            {
                                goodFiles.Add(interchange);
                            }
                        }
                    }
                });
            });

            return (goodFiles.ToList(), badFiles.ToList());
        }
        /// <summary>
        /// Sequential form: interchanges are handled one at a time in input order through
        /// ProcessSingleInterchange, so both lists follow that order.
        /// </summary>
        public static (List<Interchange> goodFiles, List<Interchange> badFiles) ProcessAndValidateInterchanges(
            List<Interchange> incomingInterchanges,
            bool updateInterchangeControlNumber, bool updateGroupControlNumber, bool updateTransactionSetControlNumber)
        {
            var goodFiles = new List<Interchange>();
            var badFiles = new List<Interchange>();

            // Sequential processing for processing of the Interchanges which Splits and 'cleans' Interchanges.
            foreach (var incomingInterchange in incomingInterchanges)
            {
                // Both lists are passed in, and ProcessSingleInterchange appends to them directly.
                ProcessSingleInterchange(incomingInterchange, goodFiles, badFiles,
                    updateInterchangeControlNumber, updateGroupControlNumber, updateTransactionSetControlNumber);
            }

            return (goodFiles, badFiles);
        }

        /// <summary>
        /// Async form of ProcessSingleInterchange. It takes split texts from the concurrent string
        /// split, reparses each with ParseStringAsync, validates it, and appends the reparsed
        /// interchange to goodFiles or badFiles under a lock on that list. The locks let several
        /// calls share the same lists.
        /// </summary>
        private static async Task ProcessSingleInterchangeAsync(Interchange incomingInterchange,
        List<Interchange> goodFiles, List<Interchange> badFiles,
        bool updateInterchangeControlNumber, bool updateGroupControlNumber, bool updateTransactionSetControlNumber)
        {
            var unfoldedInterchangesStr = await SplitInterchangeToTransactionsetsStrAsync(
                incomingInterchange, updateInterchangeControlNumber, updateGroupControlNumber, updateTransactionSetControlNumber);

            // Iterate through the split transaction sets.
            foreach (var interchangeStr in unfoldedInterchangesStr)
            {
                using (var contentHandler = new CommonEDIHandler())
                using (var parser = new LazyParserLite(contentHandler, 512))
                {
                    await parser.ParseStringAsync(interchangeStr);
                    var interchange = contentHandler.Interchanges.FirstOrDefault();
                    if (interchange == null)
                        continue;

                    var validator = Validator.GetValidator(interchange);
                    validator.ValidateInterchange();

                    if (validator.Errors.Any())
                        lock (badFiles) { badFiles.Add(interchange);  }
                    else
                        lock (goodFiles) { goodFiles.Add(interchange); }
                }
            }
        }


        /// <summary>
        /// Splits one interchange into single-set envelope texts, then reparses and validates them
        /// in group-then-set order. Each reparsed interchange is appended to the matching list. The
        /// locks on each list allow callers to share the lists across threads, although
        /// ProcessAndValidateInterchanges calls this from a single loop.
        /// </summary>
        private static void ProcessSingleInterchange(Interchange incomingInterchange,
       List<Interchange> goodFiles, List<Interchange> badFiles,
       bool updateInterchangeControlNumber, bool updateGroupControlNumber, bool updateTransactionSetControlNumber)
        {
            var unfoldedInterchangesStr = incomingInterchange.SplitInterchangeToTransactionsetsStr(
                updateInterchangeControlNumber, updateGroupControlNumber, updateTransactionSetControlNumber);

            // Iterate through the split transaction sets.
            foreach (var interchangeStr in unfoldedInterchangesStr)
            {
                using (var contentHandler = new CommonEDIHandler())
                using (var parser = new LazyParserLite(contentHandler, 512))
                {
                    parser.ParseString(interchangeStr);
                    var interchange = contentHandler.Interchanges.FirstOrDefault();
                    // As in the other paths, a text that parses to no interchange is skipped.
                    if (interchange == null)
                        continue;

                    var validator = Validator.GetValidator(interchange);
                    validator.ValidateInterchange();

                    if (validator.Errors.Any())
                        lock (badFiles) { badFiles.Add(interchange); }
                    else
                        lock (goodFiles) { goodFiles.Add(interchange); }
                }
            }
        }

        /// <summary>
        /// Works like ProcessAndValidateInterchangesAsync, but writes each piece's envelope text to
        /// a file in goodDirectoryPath or badDirectoryPath and returns the written paths instead of
        /// the interchanges. Output names come from DefaultFileNameProvider using the piece's
        /// metadata; fileName only reaches the parser. An IOException during a write is rethrown
        /// inside Parallel.ForEach, which then throws an AggregateException.
        /// </summary>
        public static async Task<(List<string> goodFilePaths, List<string> badFilePaths)> ProcessAndValidateInterchangesToDirectoriesAsync(
            List<Interchange> incomingInterchanges, string goodDirectoryPath, string badDirectoryPath, string fileName,
            bool updateInterchangeControlNumber, bool updateGroupControlNumber, bool updateTransactionSetControlNumber)
        {
            // The paths are folders, so the folders themselves are created.
            Directory.CreateDirectory(goodDirectoryPath);
            // CreateDirectory does nothing when the folder already exists, so repeated calls reuse
            // the same folders.
            Directory.CreateDirectory(badDirectoryPath);

            var goodFilePaths = new ConcurrentBag<string>();
            var badFilePaths = new ConcurrentBag<string>();

            await Task.Run(() =>
            {
                // Parallelize for processing of the Interchanges which Splits and 'cleans' Interchanges.
                var parallelOptions = new ParallelOptions { MaxDegreeOfParallelism = MaxDegreeOfParallelism };
                Parallel.ForEach(incomingInterchanges, parallelOptions, incomingInterchange =>
                {
                    var unfoldedInterchanges = SplitInterchangeToTransactionsets(incomingInterchange,
                        updateInterchangeControlNumber, updateGroupControlNumber, updateTransactionSetControlNumber);

                    foreach (var tsWithMetadata in unfoldedInterchanges)
                    {
                        using (var contentHandler = new CommonEDIHandler())
                        using (var parser = new LazyParserLite(contentHandler, 512))
                        {
                            // The fileName argument goes to the parser along with the text and
                            // plays no part in naming output files.
                            parser.ParseString(tsWithMetadata.TransactionSetString, fileName);
                            var interchange = contentHandler.Interchanges.FirstOrDefault();
                            if (interchange == null)
                                continue;

                            var validator = Validator.GetValidator(interchange);
                            validator.ValidateInterchange();

                            if (validator.Errors.Any())
                            {
                                // The file receives the splitter's envelope text, not a
                                // re-rendering of the reparsed interchange.
                                var badFilePath = WriteInterchangeToFile(tsWithMetadata, badDirectoryPath);
                                badFilePaths.Add(badFilePath);
                            }
                            else
                            {
                                var goodFilePath = WriteInterchangeToFile(tsWithMetadata, goodDirectoryPath);
                                goodFilePaths.Add(goodFilePath);
                            }
                        }
                    }
                });
            });

            return (goodFilePaths.ToList(), badFilePaths.ToList());
        }
        /// <summary>
        /// Sequential form: creates both folders, then handles each interchange in input order
        /// through ProcessSingleInterchangeToDirectories. Returned paths follow input order, and an
        /// IOException from a write stops the remaining interchanges.
        /// </summary>
        public static (List<string> goodFilePaths, List<string> badFilePaths) ProcessAndValidateInterchangesToDirectories(
            List<Interchange> incomingInterchanges, string goodDirectoryPath, string badDirectoryPath, string fileName,
            bool updateInterchangeControlNumber, bool updateGroupControlNumber, bool updateTransactionSetControlNumber)
        {
            Directory.CreateDirectory(goodDirectoryPath);
            Directory.CreateDirectory(badDirectoryPath);

            var goodFilePaths = new List<string>();
            var badFilePaths = new List<string>();

            foreach (var incomingInterchange in incomingInterchanges)
            {
                ProcessSingleInterchangeToDirectories(incomingInterchange, goodDirectoryPath, badDirectoryPath,
                    goodFilePaths, badFilePaths, fileName, updateInterchangeControlNumber,
                    updateGroupControlNumber, updateTransactionSetControlNumber);
            }

            return (goodFilePaths, badFilePaths);
        }

        /// <summary>
        /// Sorts the transaction sets of each incoming interchange into good and bad. For each
        /// interchange, it appends one rebuilt envelope of its good sets to goodFilePath and one of
        /// its bad sets to badFilePath. After three inputs, the good file can hold up to three
        /// ISA...IEA envelopes one after another. Both paths are file paths, not folders.
        /// </summary>
        public static void ProcessAndValidateInterchangesToDirectoriesWithGrouping(
       List<Interchange> incomingInterchanges, string goodFilePath, string badFilePath, string fileName,
       bool updateInterchangeControlNumber = false, bool updateGroupControlNumber = false, bool updateTransactionSetControlNumber = false)
        {
            // A null list throws here. A null element inside the list is thrown by the callee and
            // then only logged below.
            if (incomingInterchanges == null) throw new ArgumentNullException(nameof(incomingInterchanges), "Incoming interchanges list cannot be null.");
            // Files left by an earlier call are removed, since each interchange appends to them.
            if (File.Exists(goodFilePath)) File.Delete(goodFilePath);
            if (File.Exists(badFilePath)) File.Delete(badFilePath);
            foreach (var incomingInterchange in incomingInterchanges)
            {
                // Errors from one interchange are printed to the console and the loop moves on, so
                // the caller never receives an exception from this step.
                try
                {
                    // Every interchange writes to the same two file paths, each appending its
                    // rebuilt interchange after those of the interchanges before it.
                    ProcessSingleInterchangeToDirectoriesWithGrouping(incomingInterchange, goodFilePath, badFilePath, fileName,
                        updateInterchangeControlNumber, updateGroupControlNumber, updateTransactionSetControlNumber);
                }
                catch (Exception ex)
                {
                    // Handle any other exceptions
                    Console.WriteLine("Error processing interchange: " + ex.Message);
                }
            }
        }

        /// <summary>
        /// Async counterpart of ProcessSingleInterchangeToDirectoriesWithGrouping. It uses the
        /// parallel split, so sets can land in each group in a different order than in the source.
        /// It writes with WriteAllText, which replaces each file's content instead of appending to
        /// it.
        /// </summary>
        private static async Task ProcessSingleInterchangeToDirectoriesWithGroupingAsync(
        Interchange incomingInterchange,
        string goodFilePath,
        string badFilePath,
        string fileName,
        bool updateInterchangeControlNumber = false,
        bool updateGroupControlNumber = false,
        bool updateTransactionSetControlNumber = false,
        IFileNameProvider fileNameProvider = null)
        {
            // Thrown before the try, so it reaches the caller instead of being logged.
            if (incomingInterchange == null) throw new ArgumentNullException(nameof(incomingInterchange), "Interchange cannot be null.");

            try
            {
                // Here the split only feeds validation. The envelopes written later are rebuilt
                // from each piece's OriginalTransactionSet.
                var unfoldedInterchanges = await SplitInterchangeToTransactionsetsAsync(incomingInterchange, updateInterchangeControlNumber, updateGroupControlNumber, updateTransactionSetControlNumber);

                var GoodTsGroup = new List<TransactionSet>();
                var BadTsGroup = new List<TransactionSet>();

                foreach (var tsWithMetadata in unfoldedInterchanges)
                {
                    using (var contentHandler = new CommonEDIHandler())
                    using (var parser = new LazyParserLite(contentHandler, 512))
                    {
                        await parser.ParseStringAsync(tsWithMetadata.TransactionSetString, fileName);
                        var interchange = contentHandler.Interchanges.FirstOrDefault();
                        if (interchange == null)
                            continue;

                        var validator = Validator.GetValidator(interchange);
                        validator.ValidateInterchange();

                        // The source TransactionSet is kept rather than the reparsed one, so the
                        // written output reuses the source segments.
                        if (validator.Errors.Any())
                            BadTsGroup.Add(tsWithMetadata.Metadata.OriginalTransactionSet);
                        else
                            GoodTsGroup.Add(tsWithMetadata.Metadata.OriginalTransactionSet);
                    }
                }

                // Ensure directories exist
                EnsureDirectoryExists(goodFilePath);
                // Creates the parent folder of each file path. A bare file name has none and is
                // written relative to the current directory.
                EnsureDirectoryExists(badFilePath);

                // Write files using the FileSplitter
                if (GoodTsGroup.Any())
                {
                    // One envelope for all good sets, placed under the source's first functional
                    // group. With updateTransactionSetControlNumber the sets are renumbered from
                    // 1, whatever numbers the split pieces had. For example, 5 sets with 2 failing
                    // give a good envelope of 3 sets numbered 1 to 3 and a bad envelope of 2
                    // numbered 1 to 2.
                    var goodFile = BuildTransactionSets(GoodTsGroup, incomingInterchange, updateInterchangeControlNumber, updateGroupControlNumber, updateTransactionSetControlNumber);
                    File.WriteAllText(goodFilePath, goodFile);
                }

                if (BadTsGroup.Any())
                {
                    var badFile = BuildTransactionSets(BadTsGroup, incomingInterchange, updateInterchangeControlNumber, updateGroupControlNumber, updateTransactionSetControlNumber);
                    File.WriteAllText(badFilePath, badFile);
                }
            }
            catch (IOException ioEx)
            {
                // Handle file IO exceptions
                Console.WriteLine("File IO error: " + ioEx.Message);
            }
            catch (Exception ex)
            {
                // Handle any other exceptions
                Console.WriteLine("An error occurred during interchange processing: " + ex.Message);
            }
        }


        /// <summary>
        /// Validates every transaction set of one interchange through its own single-set envelope.
        /// It then appends one envelope of the good sets and one of the bad sets to the two files,
        /// each built by BuildTransactionSets from the source sets. Any error inside the try,
        /// including the IOException from EnsureDirectoryExists, is printed to the console and not
        /// rethrown.
        /// </summary>
        private static void ProcessSingleInterchangeToDirectoriesWithGrouping(Interchange incomingInterchange,
        string goodFilePath,
        string badFilePath,
        string fileName,
        bool updateInterchangeControlNumber = false, bool updateGroupControlNumber = false, bool updateTransactionSetControlNumber = false,
        IFileNameProvider fileNameProvider = null)
        {
            if (incomingInterchange == null) throw new ArgumentNullException(nameof(incomingInterchange), "Interchange cannot be null.");
            try
            {
                // The sequential split keeps group-then-set order, so each grouped envelope keeps
                // its sets in source order.
                var unfoldedInterchanges = incomingInterchange.SplitInterchangeToTransactionsets(updateInterchangeControlNumber, updateGroupControlNumber, updateTransactionSetControlNumber);
                var GoodTsGroup = new List<TransactionSet>();
                var BadTsGroup = new List<TransactionSet>();

                foreach (var tsWithMetadata in unfoldedInterchanges)
                {
                    using (var contentHandler = new CommonEDIHandler())
                    using (var parser = new LazyParserLite(contentHandler, 512))
                    {
                        // fileName is passed to the parser only; the output paths are fixed by the
                        // caller.
                        parser.ParseString(tsWithMetadata.TransactionSetString, fileName);
                        var interchange = contentHandler.Interchanges.FirstOrDefault();
                        if (interchange == null)
                            continue;

                        var validator = Validator.GetValidator(interchange);
                        validator.ValidateInterchange();

                        if (validator.Errors.Any())
                            BadTsGroup.Add(tsWithMetadata.Metadata.OriginalTransactionSet);
                        else
                            GoodTsGroup.Add(tsWithMetadata.Metadata.OriginalTransactionSet);
                    }
                }

                // Ensure directories exist
                EnsureDirectoryExists(goodFilePath);
                EnsureDirectoryExists(badFilePath);

                // Write files using the FileSplitter
                if (GoodTsGroup.Any())
                {
                    var goodFile = BuildTransactionSets(GoodTsGroup, incomingInterchange, updateInterchangeControlNumber, updateGroupControlNumber, updateTransactionSetControlNumber);
                    // AppendAllText creates the file if it is missing and otherwise writes after
                    // the existing content. This is why the public caller deletes both files
                    // before its loop.
                    File.AppendAllText(goodFilePath, goodFile);
                }

                if (BadTsGroup.Any())
                {
                    var badFile = BuildTransactionSets(BadTsGroup, incomingInterchange, updateInterchangeControlNumber, updateGroupControlNumber, updateTransactionSetControlNumber);
                    // An interchange with no failing sets writes nothing to the bad file, and
                    // likewise for the good file.
                    File.AppendAllText(badFilePath, badFile);
                }
            }
            catch (IOException ioEx)
            {
                // Handle file IO exceptions
                Console.WriteLine("File IO error: " + ioEx.Message);
            }
            catch (Exception ex)
            {
                // Handle any other exceptions
                Console.WriteLine("An error occurred during interchange processing: " + ex.Message);
            }
        }


        /// <summary>
        /// Creates the parent folder of a file path when the path has one and the folder is
        /// missing. Path.GetDirectoryName returns null or an empty string for a bare name, and in
        /// that case nothing is created. Any failure is rethrown as an IOException carrying the
        /// path and the original message, which the grouping methods' IOException handlers then
        /// catch.
        /// </summary>
        private static void EnsureDirectoryExists(string filePath)
        {
            try
            {
                var directory = Path.GetDirectoryName(filePath);
                if (!string.IsNullOrEmpty(directory) && !Directory.Exists(directory))
                {
                    Directory.CreateDirectory(directory);
                }
            }
            catch (Exception ex)
            {
                // Only the original message is kept; the original exception is not attached as
                // InnerException.
                throw new IOException($"Failed to create directory for path: {filePath}. Error: {ex.Message}");
            }
        }
        /// <summary>
        /// Async per-interchange writer. It uses the parallel split and async reparse, validates
        /// each piece, writes its text to the good or bad folder, and adds the path to the shared
        /// list under a lock. Because the split comes from a ConcurrentBag, pieces are written in
        /// no fixed order.
        /// </summary>
        private static async Task ProcessSingleInterchangeToDirectoriesAsync(Interchange incomingInterchange,
        string goodDirectoryPath, string badDirectoryPath, List<string> goodFilePaths, List<string> badFilePaths,
        string fileName, bool updateInterchangeControlNumber, bool updateGroupControlNumber, bool updateTransactionSetControlNumber,
        IFileNameProvider fileNameProvider = null)
        {
            var unfoldedInterchanges = await SplitInterchangeToTransactionsetsAsync(incomingInterchange, updateInterchangeControlNumber, updateGroupControlNumber, updateTransactionSetControlNumber);

            foreach (var tsWithMetadata in unfoldedInterchanges)
            {
                using (var contentHandler = new CommonEDIHandler())
                using (var parser = new LazyParserLite(contentHandler, 512))
                {
                    await parser.ParseStringAsync(tsWithMetadata.TransactionSetString, fileName);
                    var interchange = contentHandler.Interchanges.FirstOrDefault();
                    if (interchange == null)
                        continue;

                    var validator = Validator.GetValidator(interchange);
                    validator.ValidateInterchange();

                    if (validator.Errors.Any())
                    {
                        fileNameProvider = fileNameProvider ?? new DefaultFileNameProvider();
                        var badFilePath = WriteInterchangeToFile(tsWithMetadata, badDirectoryPath);
                        lock (badFilePaths) { badFilePaths.Add(badFilePath); }
                    }
                    else
                    {
                        var goodFilePath = WriteInterchangeToFile(tsWithMetadata, goodDirectoryPath);
                        lock (goodFilePaths) { goodFilePaths.Add(goodFilePath); }
                    }
                }
            }
        }

        /// <summary>
        /// Sequential per-interchange writer used by ProcessAndValidateInterchangesToDirectories.
        /// Pieces are handled in group-then-set order; each is written to its folder and its path
        /// appended under a lock to the matching list.
        /// </summary>
        private static void ProcessSingleInterchangeToDirectories(Interchange incomingInterchange,
        string goodDirectoryPath, string badDirectoryPath, List<string> goodFilePaths, List<string> badFilePaths,
        string fileName, bool updateInterchangeControlNumber, bool updateGroupControlNumber, bool updateTransactionSetControlNumber,
        IFileNameProvider fileNameProvider = null)
        {
            var unfoldedInterchanges = incomingInterchange.SplitInterchangeToTransactionsets(
                updateInterchangeControlNumber, updateGroupControlNumber, updateTransactionSetControlNumber);

            foreach (var tsWithMetadata in unfoldedInterchanges)
            {
                using (var contentHandler = new CommonEDIHandler())
                using (var parser = new LazyParserLite(contentHandler, 512))
                {
                    parser.ParseString(tsWithMetadata.TransactionSetString, fileName);
                    var interchange = contentHandler.Interchanges.FirstOrDefault();
                    if (interchange == null)
                        continue;

                    var validator = Validator.GetValidator(interchange);
                    validator.ValidateInterchange();

                    if (validator.Errors.Any())
                    {
                        fileNameProvider = fileNameProvider ?? new DefaultFileNameProvider();
                        var badFilePath = WriteInterchangeToFile(tsWithMetadata, badDirectoryPath);
                        lock (badFilePaths) { badFilePaths.Add(badFilePath); }
                    }
                    else
                    {
                        var goodFilePath = WriteInterchangeToFile(tsWithMetadata, goodDirectoryPath);
                        lock (goodFilePaths) { goodFilePaths.Add(goodFilePath); }
                    }
                }
            }
        }

        /// <summary>
        /// Writes one piece's envelope text to directoryPath under the name the provider derives
        /// from its metadata, using DefaultFileNameProvider when none is given, and returns the
        /// combined path. WriteAllText replaces any file already at that path.
        /// </summary>
        private static string WriteInterchangeToFile(TransactionsetWithMetadata tsWithMetadata, string directoryPath, IFileNameProvider fileNameProvider = null)
        {
            if (fileNameProvider == null)
                fileNameProvider = new DefaultFileNameProvider();

            var fileName = fileNameProvider.GetFileName(tsWithMetadata.Metadata);
            var filePath = Path.Combine(directoryPath, fileName);

            try
            {
                File.WriteAllText(filePath, tsWithMetadata.TransactionSetString);
            }
            catch (IOException ioEx)
            {
                // The path and message are printed before the exception is rethrown. Exceptions
                // other than IOException pass through without this message.
                Console.WriteLine($"Error writing file {filePath}: {ioEx.Message}");
                throw;
            }

            return filePath;
        }

        // Defaults to ten times the number of processor cores.
        public static int MaxDegreeOfParallelism { get; set; } = Environment.ProcessorCount * 10;
    }
}
