using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using IxreNix.Licensing;

namespace DaldeLio
{
    public class LazyParserLite : EDIParserBase, ILazyEDIParser, IDisposable
    {
        /// <summary>
        /// Runs once per type, before the first instance or static access. A failure here surfaces
        /// as a TypeInitializationException.
        /// </summary>
        static LazyParserLite()
        {
            // Ensure that we are licensed!
            LicenseManager.EnsureLicensed();
        }
        /// <summary>
        /// These fields hold the objects of the current parse so Dispose can release them; each
        /// parse overwrites them.
        /// </summary>
        private StreamReader sr;
        private MemoryStream stream;
        private FileStream fs;
        /// <summary>
        /// The 512 default is replaced by the clamped constructor argument.
        /// </summary>
        private readonly int chunkSize = 512;
        private int currentSeekPosition = 0;
        /// <summary>
        /// Holds chunkSize characters. ReadMore may swap in a new array of the same length, so
        /// references to it must not be kept across reads.
        /// </summary>
        private char[] buffer;
        private long totalSize = 0;
        private bool CanReportProgress = true;

        private int readCharsCountTotal;

        public char RS;
        public char ES;
        public char CS;
        public char SS;

        /// <summary>
        /// The path to the currently parsed file (if applicable).
        /// </summary>
        public string FilePath { get; private set; }

        /// <summary>
        /// The name to the currently parsed file (if applicable).
        /// </summary>
        public string FileName { get; private set; }

        /// <summary>
        /// Exposes access to the <see cref="IEDIHandler"/> used by this instance.
        /// </summary>
        public IEDIHandler Handler { get; }

        /// <summary>
        /// Only the first read assigns this property, so progress fires once during parsing, plus
        /// the forced 100 at the end.
        /// </summary>
        private int ReadCharsCountTotal
        {
            get => readCharsCountTotal;
            set
            {
                readCharsCountTotal = value;
                // Each assignment raises the progress callback with the running count divided by
                // the buffer length.
                Handler?.ReportProgressEvent?.Invoke((float)readCharsCountTotal / buffer.Length);
            }
        }

        /// <summary>
        /// Used to track the current line number while the parser is processing segments.
        /// </summary>
        public int LineCounter = 1;

        /// <summary>
        /// Used to track the current segment's position within the file.
        /// </summary>
        public int SegmentOffset = 0;

        /// <summary>
        /// Allows the binding of an <see cref="IEDIHandler"/> instance to be used by this parser. This interface controls all event callbacks during parser execution.
        /// </summary>
        /// <param name="handler"></param>
        /// <param name="readChunkSize"></param>
        public LazyParserLite(IEDIHandler handler, int readChunkSize = 512)
        {
            try
            {
                // Checked again per instance. Any failure is rewrapped with the licensing message,
                // and the original is kept as the inner exception.
                LicenseManager.EnsureLicensed();
            }
            catch (Exception ex)
            {
                throw new Exception("Failed to register licensing properly.", ex);
            }
            // The chunk size is clamped to 512..65535 characters: 100 becomes 512, 70000 becomes
            // 65535, and 4096 stays 4096. The buffer always holds exactly this many characters.
            chunkSize = readChunkSize < 512 ? 512 : readChunkSize > 65535 ? 65535 : readChunkSize;
            buffer = new char[chunkSize];
            Handler = handler;
        }

        /// <summary>
        /// Asynchronously parses the specified file.
        /// </summary>
        /// <param name="filePath"><see langword="String"/> value of the file's path.</param>
        /// <returns><see langword="Task"/> <see langword="Boolean"/> representing whether the operation was successful.</returns>
        /// <exception cref="System.ArgumentNullException"></exception>
        public async Task<bool> ParseAsync(string filePath)
        {
            if (string.IsNullOrEmpty(filePath)) throw new ArgumentNullException(nameof(filePath));

            Handler.FilePath = FilePath = filePath;
            Handler.FileName = FileName = Path.GetFileName(filePath);

            try
            {
                using (fs = File.OpenRead(filePath))
                {
                    return await ParseAsync(fs);
                }
            }
            catch (Exception ex)
            {
                // With an exception handler attached, the error is reported and false returned.
                // Without one it is rethrown to the caller.
                if (Handler?.ExceptionOccurredEvent != null) Handler?.ExceptionOccurredEvent?.Invoke(ex);
                else throw;
                return false;
            }
            finally
            {
                // The file is disposed by the inner Parse as well; disposing a FileStream again
                // has no further effect.
                fs?.Dispose();
            }
        }
        public bool Parse(string filePath)
        {
            if (string.IsNullOrEmpty(filePath)) throw new ArgumentNullException(nameof(filePath));

            Handler.FilePath = FilePath = filePath;
            Handler.FileName = FileName = Path.GetFileName(filePath);

            try
            {
                using (fs = File.OpenRead(filePath))
                {
                    return Parse(fs);
                }
            }
            catch (Exception ex)
            {
                if (Handler?.ExceptionOccurredEvent != null) Handler?.ExceptionOccurredEvent?.Invoke(ex);
                else throw;
                return false;
            }
            finally
            {
                fs?.Dispose();
            }
        }
        /// <summary>
        /// Asynchronously parses the provided EDI string.
        /// </summary>
        /// <param name="ediString"></param>
        /// <param name="fileName"></param>
        /// <returns></returns>
        /// <exception cref="ArgumentNullException"></exception>
        public async Task<bool> ParseStringAsync(string ediString, string fileName = null)
        {
            if (string.IsNullOrEmpty(ediString)) throw new ArgumentNullException(nameof(ediString));

            // fileName may be null. FilePath keeps whatever value an earlier file parse set.
            FileName = Handler.FileName = fileName;

            try
            {
                // The string is encoded to UTF-8 bytes, which the StreamReader reads back with its
                // default UTF-8 decoding.
                using (stream = new MemoryStream(Encoding.UTF8.GetBytes(ediString)))
                {
                    return await ParseAsync(stream);
                }
            }
            catch (Exception ex)
            {
                if (Handler?.ExceptionOccurredEvent != null) Handler?.ExceptionOccurredEvent?.Invoke(ex);
                else throw;
                return false;
            }
            finally
            {
                stream?.Dispose();
            }
        }

        /// <summary>
        /// Parses the provided EDI string.
        /// </summary>
        /// <param name="ediString"></param>
        /// <param name="fileName"></param>
        /// <returns></returns>
        /// <exception cref="ArgumentNullException"></exception>
        public bool ParseString(string ediString, string fileName = null)
        {
            if (string.IsNullOrEmpty(ediString)) throw new ArgumentNullException(nameof(ediString));

            FileName = Handler.FileName = fileName;

            try
            {
                using (stream = new MemoryStream(Encoding.UTF8.GetBytes(ediString)))
                {
                    return Parse(stream);
                }
            }
            catch (Exception ex)
            {
                if (Handler?.ExceptionOccurredEvent != null) Handler?.ExceptionOccurredEvent?.Invoke(ex);
                else throw;
                return false;
            }
            finally
            {
                stream?.Dispose();
            }
        }

        /// <summary>
        /// Asynchronously parses the specified file.
        /// </summary>
        /// <param name="st"><see cref="Stream"/> holding an EDI file.</param>
        /// <returns><see langword="Task"/> <see langword="Boolean"/> representing whether the operation was successful.</returns>
        /// <exception cref="System.ArgumentNullException"></exception>
        /// <exception cref="System.IO.IOException"></exception>
        public async Task<bool> ParseAsync(Stream st)
        {
            if (st == null) throw new ArgumentNullException(nameof(st));
            if (!st.CanRead) throw new IOException("Stream is not readable");
            try
            {
                // A stream that cannot seek marks progress as unavailable and leaves totalSize at
                // -1.
                if (st.CanSeek) { totalSize = st.Length; }
                else { CanReportProgress = false; totalSize = -1; }
                Handler?.ProcessingStartedEvent?.Invoke(DateTime.Now);

                using (sr = new StreamReader(st))
                {
                    if (!st.CanRead) throw new IOException("Stream is not readable");
                    // 105 characters is the length of an ISA header without its terminator;
                    // shorter input cannot hold one. Only a seekable stream has a Length to check.
                    if (st.CanSeek && st.Length < 105) throw new IOException("Stream is too short");

                    Array.Clear(buffer, 0, buffer.Length); // Clear what an earlier parse left
                    ReadCharsCountTotal = await sr.ReadAsync(buffer, 0, chunkSize); //read chunkSizel from the start of file

                    // Parse all batches in this EDI file
                    Reset:
                    while (true) //main parse loop
                    {
                        // The search covers the whole buffer, including any zeroed tail left by
                        // ReadMore. With no ISA the parse ends and completion is still reported.
                        int ISA_Location = (new string(buffer)).IndexOf("ISA");
                        if (ISA_Location == -1) break; //exit the parse loop if there is no IS


                        int trash_in_ISA = 0;
                        // The whole 105-character header must lie within the characters already
                        // read. A header found near the end of a chunk raises "Stream is too
                        // short" rather than triggering another read.
                        if (ISA_Location + 105 > ReadCharsCountTotal) throw new IOException("Stream is too short");

                        currentSeekPosition = ISA_Location;
                        char[] ISA = new char[105];
                        Array.Copy(buffer, currentSeekPosition, ISA, 0, ISA.Length);
                        currentSeekPosition += 105;
                        string ISAstr = new string(ISA);

                        // Header characters found in BytesBlockTrash are dropped, and more
                        // characters are pulled from the buffer until exactly 105 remain.
                        // currentSeekPosition stays past everything consumed. Example: a header
                        // holding one CRLF loses 2 characters, so 2 more are copied in.
                        trash_in_ISA = ISAstr.Count(c => BytesBlockTrash.Contains(c));
                        if (trash_in_ISA != 0)
                        {
                            foreach (char c in BytesBlockTrash) //deleting problematic characters (\r, \n, etc)
                                ISAstr = ISAstr.Replace(c.ToString(), string.Empty);
                            while (!(ISAstr.Length == 105))
                            {
                                ISA = new char[105 - ISAstr.Length];
                                Array.Copy(buffer, currentSeekPosition, ISA, 0, ISA.Length);
                                currentSeekPosition += ISA.Length;
                                trash_in_ISA += ISA.Count(c => BytesBlockTrash.Contains(c));
                                ISAstr += new string(ISA);
                                foreach (char c in BytesBlockTrash) //deleting problematic characters (\r, \n, etc)
                                    ISAstr = ISAstr.Replace(c.ToString(), string.Empty);
                            }
                        }

                        // Delimiters come from fixed 1-based positions of the cleaned header:
                        // 83, 104 and 105. So RS, ES and CS are ISAstr[82], [103] and [104].
                        Handler.RS = RS = ISAstr[83 - 1];
                        Handler.ES = ES = ISAstr[104 - 1];
                        Handler.CS = CS = ISAstr[105 - 1];
                        // The character right after the header, shifted by the count of removed
                        // characters, becomes SS. A CR or LF there makes '\n' the terminator, so
                        // files with one segment per line split on line feeds.
                        Handler.SS = SS = NLCR.Contains(buffer[ISA_Location + 105 + trash_in_ISA]) ? '\n' : buffer[ISA_Location + 105 + trash_in_ISA];

                        //read + parse ISA
                        Handler?.SegmentParsedEvent?.Invoke(ISAstr.Trim().Split(ES), LineCounter++, SegmentOffset);
                        Handler?.SegmentReadEvent?.Invoke(ISAstr.Trim());
                        // The +1 counts the segment terminator, so the 105-character header
                        // advances SegmentOffset to 106. Offsets are measured on cleaned text, not
                        // on raw stream positions.
                        SegmentOffset += ISAstr.Length + 1;

                        // Each pass skips break characters and empty terminators at the seek
                        // position. It then emits every segment whose terminator is already in the
                        // buffer; the unterminated tail waits for the next refill.
                        while (st.CanRead) //scrolling through the rest of the file in a loop
                        {
                            while (BytesBlockTrash.Contains(buffer[currentSeekPosition]) || buffer[currentSeekPosition] == SS) currentSeekPosition++;
                            while (!(Array.IndexOf(buffer, SS, currentSeekPosition) == -1))
                            {
                                // Example: with "NM1*85*2~" at the seek position and '~' as SS,
                                // the length is 8 and the seek position then moves just past the
                                // '~'.
                                int SegmentLength = Array.IndexOf(buffer, SS, currentSeekPosition) - currentSeekPosition;
                                string segment = (new string(buffer, currentSeekPosition, SegmentLength)).Trim(BytesBlockTrash);

                                foreach (char c in BytesBlockTrash) //deleting problematic characters (\r, \n, etc)
                                    segment = segment.Replace(c.ToString(), string.Empty);
                                currentSeekPosition += SegmentLength + 1;

                                // Text without an element separator raises no event and does not
                                // advance LineCounter or SegmentOffset.
                                if (segment.Contains(ES))
                                {
                                    string[] segmentArr = segment.Split(ES);
                                    Handler?.SegmentParsedEvent?.Invoke(segmentArr, LineCounter++, SegmentOffset);
                                    Handler?.SegmentReadEvent?.Invoke(segment.Trim());
                                    SegmentOffset += segment.Length + 1;

                                    // An IEA closes the interchange. The buffer is refilled and
                                    // the reset loop starts over, searching for the next ISA in
                                    // the shifted data, also when the stream had nothing more
                                    // but the data kept holds another ISA.
                                    if (segmentArr[0] == "IEA")
                                    {
                                        if (await ReadMoreAsync(st, sr, ReadCharsCountTotal) || new string(buffer).Contains("ISA")) goto Reset; //seek start of next batch, if any, and reset loop
                                        // ReadMoreAsync returned false, but any data it kept was
                                        // moved to the front, so the remainder step below reads
                                        // from position 0.
                                        currentSeekPosition = 0;
                                        break;
                                    }
                                }
                            } // end identifying segment loop
                            // next iteration of while loop if the SS is not found in this buffer
                            if (currentSeekPosition == -1) break;

                            // Refilling shifts the unconsumed partial segment to the front, so
                            // seek positions restart at 0 after this call.
                            if (!await ReadMoreAsync(st, sr, ReadCharsCountTotal))
                            {
                                currentSeekPosition = 0;
                                break; //we've reached the end of file
                            }
                        } // end reading file loop

                        // The zeros written by ReadMore mark where valid data ends, so the text
                        // between the seek position and the first '\0' is a final segment without
                        // a terminator. With no '\0' after the seek position the difference is
                        // negative and this block is skipped.
                        int RemainderLength = Array.IndexOf(buffer, '\0', currentSeekPosition) - currentSeekPosition;
                        if (RemainderLength > -1)
                        {
                            string segment = (new string(buffer, currentSeekPosition, RemainderLength)).Trim(BytesBlockTrash);
                            if (string.IsNullOrEmpty(segment)) break;

                            var segmentArr = segment.Split(ES);
                            // Here the read event fires before the parsed event, the reverse of
                            // the order used for every other segment.
                            Handler?.SegmentReadEvent?.Invoke(segment.Trim()); // Reported just before calling the completion event!
                            Handler?.SegmentParsedEvent?.Invoke(segmentArr, LineCounter++, SegmentOffset);
                            SegmentOffset += segment.Length + 1;

                            // A trailing IEA restarts the reset loop to look for another ISA in
                            // the buffer; anything else ends the parse.
                            if (segmentArr[0] == "IEA") continue; //checking if we're at the end of a batch, and then resetting to find more batches
                        }
                        break; //we are done
                    } //end reset loop
                }

                // Send a completion event finally.
                Handler?.ProcessingFinishedEvent?.Invoke(DateTime.Now);
                // Also force report the progress at the end to make sure it shows 100%.
                Handler?.ReportProgressEvent?.Invoke(100);

                return true;
            }
            catch (Exception e)
            {
                if (Handler?.ExceptionOccurredEvent != null) Handler?.ExceptionOccurredEvent?.Invoke(e);
                else throw;
                Handler?.ReportProgressEvent?.Invoke(100);
                return false;
            }
            finally
            {
                // The caller's stream is always disposed here, even on success, so it cannot be
                // reused after parsing.
                st?.Dispose();
                sr?.Dispose();
            }
        }
        /// <summary>
        /// Parses the specified file.
        /// </summary>
        /// <param name="st"><see cref="Stream"/> holding an EDI file.</param>
        /// <returns><see langword="Boolean"/> representing whether the operation was successful.</returns>
        /// <exception cref="System.ArgumentNullException"></exception>
        /// <exception cref="System.IO.IOException"></exception>
        public bool Parse(Stream st)
        {
            if (st == null) throw new ArgumentNullException(nameof(st));
            if (!st.CanRead) throw new IOException("Stream is not readable");
            try
            {
                if (st.CanSeek) { totalSize = st.Length; }
                else { CanReportProgress = false; totalSize = -1; }
                Handler?.ProcessingStartedEvent?.Invoke(DateTime.Now);

                using (sr = new StreamReader(st))
                {
                    if (!st.CanRead) throw new IOException("Stream is not readable");
                    if (st.CanSeek && st.Length < 105) throw new IOException("Stream is too short");

                    Array.Clear(buffer, 0, buffer.Length); // Clear what an earlier parse left
                    ReadCharsCountTotal = sr.Read(buffer, 0, chunkSize); //read chunkSizel from the start of file

                    // Parse all batches in this EDI file
                    Reset:
                    while (true) //main parse loop
                    {
                        int ISA_Location = (new string(buffer)).IndexOf("ISA");
                        if (ISA_Location == -1) break; //exit the parse loop if there is no IS

                        int trash_in_ISA = 0;
                        if (ISA_Location + 105 > ReadCharsCountTotal) throw new IOException("Stream is too short");

                        currentSeekPosition = ISA_Location;
                        char[] ISA = new char[105];
                        Array.Copy(buffer, currentSeekPosition, ISA, 0, ISA.Length);
                        currentSeekPosition += 105;
                        string ISAstr = new string(ISA);

                        trash_in_ISA = ISAstr.Count(c => BytesBlockTrash.Contains(c));
                        if (trash_in_ISA != 0)
                        {
                            foreach (char c in BytesBlockTrash) //deleting problematic characters (\r, \n, etc)
                                ISAstr = ISAstr.Replace(c.ToString(), string.Empty);
                            while (!(ISAstr.Length == 105))
                            {
                                ISA = new char[105 - ISAstr.Length];
                                Array.Copy(buffer, currentSeekPosition, ISA, 0, ISA.Length);
                                currentSeekPosition += ISA.Length;
                                trash_in_ISA += ISA.Count(c => BytesBlockTrash.Contains(c));
                                ISAstr += new string(ISA);
                                foreach (char c in BytesBlockTrash) //deleting problematic characters (\r, \n, etc)
                                    ISAstr = ISAstr.Replace(c.ToString(), string.Empty);
                            }
                        }

                        Handler.RS = RS = ISAstr[83 - 1];
                        Handler.ES = ES = ISAstr[104 - 1];
                        Handler.CS = CS = ISAstr[105 - 1];
                        Handler.SS = SS = NLCR.Contains(buffer[ISA_Location + 105 + trash_in_ISA]) ? '\n' : buffer[ISA_Location + 105 + trash_in_ISA];


                        //read + parse ISA
                        Handler?.SegmentParsedEvent?.Invoke(ISAstr.Trim().Split(ES), LineCounter++, SegmentOffset);
                        Handler?.SegmentReadEvent?.Invoke(ISAstr.Trim());
                        SegmentOffset += ISAstr.Length + 1;

                        while (st.CanRead) //scrolling through the rest of the file in a loop
                        {
                            while (BytesBlockTrash.Contains(buffer[currentSeekPosition]) || buffer[currentSeekPosition] == SS) currentSeekPosition++;
                            while (!(Array.IndexOf(buffer, SS, currentSeekPosition) == -1))
                            {
                                int SegmentLength = Array.IndexOf(buffer, SS, currentSeekPosition) - currentSeekPosition;
                                string segment = (new string(buffer, currentSeekPosition, SegmentLength)).Trim(BytesBlockTrash);

                                foreach (char c in BytesBlockTrash) //deleting problematic characters (\r, \n, etc)
                                    segment = segment.Replace(c.ToString(), string.Empty);
                                currentSeekPosition += SegmentLength + 1;

                                if (segment.Contains(ES))
                                {
                                    string[] segmentArr = segment.Split(ES);
                                    Handler?.SegmentParsedEvent?.Invoke(segmentArr, LineCounter++, SegmentOffset);
                                    Handler?.SegmentReadEvent?.Invoke(segment.Trim());
                                    SegmentOffset += segment.Length + 1;

                                    if (segmentArr[0] == "IEA")
                                    {
                                        // With no more data and no other ISA kept, the seek
                                        // position is reset to 0 and only the segment loop is left.
                                        // The outer read loop then calls ReadMore once more before
                                        // ending.
                                        if (!ReadMore(st, sr, ReadCharsCountTotal) && !new string(buffer).Contains("ISA")) { currentSeekPosition = 0; break; }
                                        goto Reset;
                                    }
                                }
                            }
                            // next iteration of while loop if the SS is not found in this buffer
                            if (currentSeekPosition == -1) break;

                            if (!ReadMore(st, sr, ReadCharsCountTotal)) { currentSeekPosition = 0; break; }
                        }

                        int RemainderLength = Array.IndexOf(buffer, '\0', currentSeekPosition) - currentSeekPosition;
                        if (RemainderLength > -1)
                        {
                            string segment = (new string(buffer, currentSeekPosition, RemainderLength)).Trim(BytesBlockTrash);
                            if (string.IsNullOrEmpty(segment)) break;

                            var segmentArr = segment.Split(ES);
                            Handler?.SegmentReadEvent?.Invoke(segment.Trim()); // Reported just before calling the completion event!
                            Handler?.SegmentParsedEvent?.Invoke(segmentArr, LineCounter++, SegmentOffset);
                            SegmentOffset += segment.Length + 1;

                            if (segmentArr[0] == "IEA") continue; //checking if we're at the end of a batch, and then resetting to find more batches
                        }
                        break; //we are done
                    } //end reset loop
                }

                // Send a completion event finally.
                Handler?.ProcessingFinishedEvent?.Invoke(DateTime.Now);
                // Also force report the progress at the end to make sure it shows 100%.
                Handler?.ReportProgressEvent?.Invoke(100);

                return true;
            }
            catch (Exception e)
            {
                if (Handler?.ExceptionOccurredEvent != null) Handler?.ExceptionOccurredEvent?.Invoke(e);
                else throw;
                Handler?.ReportProgressEvent?.Invoke(100);
                return false;
            }
            finally
            {
                st?.Dispose();
                sr?.Dispose();
            }
        }
        private async Task<bool> ReadMoreAsync(Stream st, StreamReader sr, int readCharsCountTotal)
        {
            // Only the end of the stream makes this return false, which callers treat as end of
            // data; a read error reaches the caller's handler.
            try
            {
                // The unconsumed characters from currentSeekPosition to the end are moved to index
                // 0, the rest is zeroed, and the gap is filled from the reader. Example: with a
                // 512 chunk and seek position 500, 12 characters are kept and up to 500 are read
                // after them.
                int lenRemaining = buffer.Length - currentSeekPosition;

                // Check if remaining + rest of file < chunk size, handle below
                if (st.CanSeek && lenRemaining + (st.Length - readCharsCountTotal) < chunkSize)
                {
                    char[] temp = new char[lenRemaining];
                    Array.Copy(buffer, currentSeekPosition, temp, 0, lenRemaining);
                    buffer = new char[chunkSize];
                    Array.Copy(temp, 0, buffer, 0, lenRemaining);
                    if (lenRemaining < chunkSize)
                    {
                        Array.Clear(buffer, lenRemaining, chunkSize - lenRemaining); // Clear the leftovers
                    }
                }
                else
                {
                    Array.Copy(buffer, currentSeekPosition, buffer, 0, lenRemaining);
                    int leftoverStart = lenRemaining;
                    if (leftoverStart < buffer.Length)
                    {
                        Array.Clear(buffer, leftoverStart, buffer.Length - leftoverStart); // Clear the leftovers
                    }
                }

                // Requests exactly enough to bring the buffer back to chunkSize characters; fewer
                // may arrive near the end.
                int readCount = await sr.ReadAsync(buffer, lenRemaining, chunkSize - lenRemaining); // Supplement to chunkSize

                // On a zero read the seek position is left as it was while the kept data already
                // sits at the front, so callers set currentSeekPosition to 0 themselves.
                if (readCount == 0) return false; // We've read everything!
                readCharsCountTotal += readCount;
                currentSeekPosition = 0;
                return true;
            }
            catch (EndOfStreamException) { return false; } // return false if we cannot read more into the buffer (we've come to the end of the file)
        }
        private bool ReadMore(Stream st, StreamReader sr, int readCharsCountTotal)
        {
            try
            {
                int lenRemaining = buffer.Length - currentSeekPosition;

                // Check if remaining + rest of file < chunk size, handle below
                if (st.CanSeek && lenRemaining + (st.Length - readCharsCountTotal) < chunkSize)
                {
                    char[] temp = new char[lenRemaining];
                    Array.Copy(buffer, currentSeekPosition, temp, 0, lenRemaining);
                    buffer = new char[chunkSize];
                    Array.Copy(temp, 0, buffer, 0, lenRemaining);
                    if (lenRemaining < chunkSize)
                    {
                        Array.Clear(buffer, lenRemaining, chunkSize - lenRemaining); // Clear the leftovers
                    }
                }
                else
                {
                    Array.Copy(buffer, currentSeekPosition, buffer, 0, lenRemaining);
                    int leftoverStart = lenRemaining;
                    if (leftoverStart < buffer.Length)
                    {
                        Array.Clear(buffer, leftoverStart, buffer.Length - leftoverStart); // Clear the leftovers
                    }
                }

                int readCount = sr.Read(buffer, lenRemaining, chunkSize - lenRemaining); // Non-Async version

                if (readCount == 0) return false; // We've read everything!
                readCharsCountTotal += readCount;
                currentSeekPosition = 0;
                return true;
            }
            catch (EndOfStreamException) { return false; } // return false if we cannot read more into the buffer (we've come to the end of the file)
        }
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        private bool _disposed = false;
        protected virtual void Dispose(bool disposing)
        {
            // Repeated calls return at once. The readers are disposed on both the Dispose and the
            // finalizer paths.
            if (_disposed) return;
            // Only an explicit Dispose drops the buffer; the finalizer path leaves managed fields
            // alone.
            if (disposing)
            {
                // Free other state (managed objects).
                buffer = null;
            }
            // Free your own state (unmanaged objects).
            sr?.Dispose();
            stream?.Dispose();
            fs?.Dispose();
            // Indicate that this instance has been disposed.
            _disposed = true;
        }

        /// <summary>
        /// Runs only if Dispose was never called, since Dispose suppresses finalization.
        /// </summary>
        ~LazyParserLite()
        {
            // Do not change this code. Set clean-up code in Dispose(bool disposing) above
            Dispose(false);
        }

    }
}
