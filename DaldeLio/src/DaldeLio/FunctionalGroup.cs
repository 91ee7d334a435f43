/*
 * Models one functional group: its GS and GE envelope segments, the transaction sets between them,
 * and version fields. It also keeps a cached xxHash32 built from the children's hashes. Each
 * setter calls InvalidateHash when the assigned value differs, which marks the group stale and
 * cascades into every transaction set. Version strings mark the group stale but are not hashed.
 * Adding to TransactionSets in place, or editing a segment's elements, does not mark the group
 * stale, so InvalidateHash must be called before the cached value is trusted.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using DaldeLio.CommonSegments;

namespace DaldeLio
{
    public class FunctionalGroup : IDisposable, IXXHashable
    {
        private List<TransactionSet> _transactionSets = new List<TransactionSet>();
        private GS_Segment _gs;
        private GE_Segment _ge;
        private string _x12VersionString;
        private string _versionNumber;
        private string _transactionType;
        private string _addendum;

        private uint _cachedHash = 0;
        private bool _isHashStale = true;
        private bool _disposed = false;
        public Interchange Interchange { get; }
        public GS_Segment GS
        {
            get => _gs;
            set
            {
                if (_gs != value)
                {
                    _gs = value;
                    InvalidateHash();
                }
            }
        }

        public GE_Segment GE
        {
            get => _ge;
            set
            {
                if (_ge != value)
                {
                    _ge = value;
                    InvalidateHash();
                }
            }
        }

        public List<TransactionSet> TransactionSets
        {
            get => _transactionSets;
            set
            {
                if (_transactionSets != value)
                {
                    _transactionSets = value;
                    InvalidateHash();
                }
            }
        }
        public string X12VersionString
        {
            get => _x12VersionString;
            set
            {
                if (_x12VersionString != value)
                {
                    _x12VersionString = value;
                    InvalidateHash();
                }
            }
        }

        public string VersionNumber
        {
            get => _versionNumber;
            set
            {
                if (_versionNumber != value)
                {
                    _versionNumber = value;
                    InvalidateHash();
                }
            }
        }

        public string TransactionType
        {
            get => _transactionType;
            set
            {
                if (_transactionType != value)
                {
                    _transactionType = value;
                    InvalidateHash();
                }
            }
        }

        public string Addendum
        {
            get => _addendum;
            set
            {
                if (_addendum != value)
                {
                    _addendum = value;
                    InvalidateHash();
                }
            }
        }

        /// <summary>
        /// The GS setter cascades into the still-empty list, and the first hash counts GE as 0.
        /// This constructor does not add the group to the interchange's list.
        /// </summary>
        public FunctionalGroup(Interchange interchange, GS_Segment gs)
        {
            Interchange = interchange;
            GS = gs;
            CalculateHash();
        }

        /// <summary>
        /// Builds a new list on every read: GS, then each set's segments in order, then GE. OfType
        /// drops whichever envelope segment is null. Changing the returned list leaves the group
        /// untouched.
        /// </summary>
        public List<Segment> Segments
        {
            get
            {
                return new Segment[] { GS }.OfType<Segment>()
                          .Concat(TransactionSets.SelectMany(ts => ts.Segments))
                          .Concat(new Segment[] { GE }.OfType<Segment>())
                          .ToList();
            }
        }

        public void InvalidateHash()
        {
            _isHashStale = true;
            foreach (var ts in TransactionSets)
            {
                ts.InvalidateHash();
            }
        }

        /// <summary>
        /// Writes each child hash as four bytes in machine byte order: GS, then GE (0 when null),
        /// then the transaction sets. It then hashes the used prefix with seed 0. The buffer starts
        /// at 32 hashes and doubles before the next write would overflow. For example, 30 sets
        /// bring the offset to 128, so it grows to 256 before the 31st.
        /// </summary>
        public uint CalculateHash()
        {
            if (!_isHashStale) return _cachedHash;

            byte[] bytes = new byte[128]; // Estimate or adjust based on typical data sizes
            int offset = 0;

            AddHash(GS?.CalculateHash() ?? 0, bytes, ref offset);
            AddHash(GE?.CalculateHash() ?? 0, bytes, ref offset);
            foreach (var ts in TransactionSets)
            {
                AddHash(ts.CalculateHash(), bytes, ref offset);
                if (offset + 4 > bytes.Length)
                    Array.Resize(ref bytes, bytes.Length * 2); // Dynamically resize if needed
            }

           var  finalBytes = new byte[offset];
            Array.Copy(bytes, finalBytes, offset);
            _cachedHash = xxHash32.ComputeHash(finalBytes, 0); // Use xxHash32
            _isHashStale = false;

            return _cachedHash;
        }

         /// <summary>
         /// The caller must leave at least four free bytes at index.
         /// </summary>
         private static void AddHash(uint hash, byte[] buffer, ref int index)
        {
            var hashBytes = BitConverter.GetBytes(hash);
            foreach (var b in hashBytes)
            {
                buffer[index++] = b;
            }
        }
        /// <summary>
        /// Returns the last computed value without recomputing it, so it may be stale.
        /// </summary>
        public uint GetCachedHash()
        {
            return _cachedHash;
        }

        public void Dispose()
        {
            Dispose(true);
            System.GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Children are torn down only once, and only on the Dispose path. The finalizer path just
        /// sets the flag.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (_disposed)
                return;

            if (disposing)
            {
                // Dispose of managed resources if any
                GS?.Dispose();
                GE?.Dispose();
                foreach (var transaction in TransactionSets)
                {
                    transaction.Dispose();
                }
                TransactionSets.Clear();
            }
            _disposed = true;
        }

        ~FunctionalGroup()
        {
            Dispose(false);
        }
    }
}
