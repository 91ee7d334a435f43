using System;
using System.Collections.Generic;
using DaldeLio.CommonSegments;

namespace DaldeLio
{
    /// <summary>
    /// One transaction set: its segments from ST to SE in order, plus the ST and SE envelope
    /// segments. The checksum is an xxHash32 over the 4-byte hashes of the segments and stays
    /// cached until InvalidateHash.
    /// </summary>
    public class TransactionSet : IDisposable, IXXHashable
    {
        private uint _cachedHash = 0;
        private bool _isHashStale = true;
        private bool _disposed = false;

        public ST_Segment ST { get; set; }
        public SE_Segment SE { get; set; }

        /// <summary>
        /// ST, the body segments and SE. Adding or removing items in place does not invalidate the
        /// hash, so call InvalidateHash after such edits.
        /// </summary>
        public List<Segment> Segments { get; } = new List<Segment>();

        public void InvalidateHash()
        {
            _isHashStale = true;
        }

        public uint CalculateHash()
        {
            if (!_isHashStale) return _cachedHash;

            var bytes = new List<byte>();
            foreach (var segment in Segments)
            {
                bytes.AddRange(BitConverter.GetBytes(segment.CalculateHash()));
            }
            _cachedHash = xxHash32.ComputeHash(bytes.ToArray(), 0);
            _isHashStale = false;

            return _cachedHash;
        }

        public uint GetCachedHash()
        {
            return _cachedHash;
        }

        public void Dispose()
        {
            Dispose(true);
            System.GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (_disposed)
                return;

            if (disposing)
            {
                ST?.Dispose();
                SE?.Dispose();
                foreach (var segment in Segments)
                {
                    segment.Dispose();
                }
                Segments.Clear();
            }
            _disposed = true;
        }

        ~TransactionSet()
        {
            Dispose(false);
        }
    }
}
