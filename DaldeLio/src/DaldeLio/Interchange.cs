/*
 * Represents one interchange taken from a file: the ISA and IEA envelope, its functional groups,
 * the separators it was parsed with, and the line where it starts. Swapping the envelope or the
 * group list marks the cached xxHash32 stale and cascades into every group. CalculateHash rebuilds
 * only when the value is stale. Segments and ToString walk the live structure on each call, so
 * they show later edits, while the hash does not change until InvalidateHash runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using DaldeLio.CommonSegments;

namespace DaldeLio
{
    public class Interchange : IDisposable, IXXHashable
    {
        private ISA_Segment _isa;
        private IEA_Segment _iea;
        
        /// <summary>
        /// ToString joins elements with ES and segments with SS. Segment.Line reads ES through this
        /// interchange.
        /// </summary>
        public char RS;
        public char ES;
        public char CS;
        public char SS;
        public string FileName;
        private List<FunctionalGroup> _functionalGroups = new List<FunctionalGroup>();
        private Func<List<Segment>> _segments;
        public int InterchangeStartLineNumber { get; }

        public List<FunctionalGroup> FunctionalGroups
        {
            get => _functionalGroups;
            set
            {
                if (_functionalGroups != value)
                {
                    _functionalGroups = value;
                    InvalidateHash();
                }
            }
        }
        public ISA_Segment ISA
        {
            get => _isa;
            set
            {
                if (_isa != value)
                {
                    _isa = value;
                    InvalidateHash();
                }
            }
        }
        public IEA_Segment IEA
        {
            get => _iea;
            set
            {
                if (_iea != value)
                {
                    _iea = value;
                    InvalidateHash();
                }
            }
        }

        public List<Segment> Segments => _segments();

        private bool _disposed = false;
        private uint _cachedHash = 0; // Stores the cached hash value
        private bool _isHashStale = true; // Indicates whether the cached value is outdated

        public Interchange(int InterchangeStartLineNumber, (char RecordSeperator, char ElementSeperator, char ComponentSeperator, char SegmentSeperator)  Separators, string fileName)
        {
            this.InterchangeStartLineNumber = InterchangeStartLineNumber;
            RS = Separators.RecordSeperator;
            ES = Separators.ElementSeperator;
            CS = Separators.ComponentSeperator;
            SS = Separators.SegmentSeperator;
            FileName = fileName;
            // Segments is set up before anything can read it. The hash is then computed with ISA
            // and IEA still null.
            ResetSegmentsCache();
            CalculateHash();
        }

        private void ResetSegmentsCache()
        {
            // Rebuilt on every read of Segments, as FunctionalGroup.Segments is, so later changes to
            // ISA, IEA and the groups show. Only the constructor creates it.
            _segments = () => new Segment[] { ISA }.OfType<Segment>().Concat(FunctionalGroups.SelectMany(group => group.Segments)).Concat(new Segment[] { IEA }.OfType<Segment>()).ToList();
        }

        public void InvalidateHash()
        {
            _isHashStale = true;
            foreach (var functionalGroup in FunctionalGroups)
            {
                functionalGroup.InvalidateHash();
            }
        }

        /// <summary>
        /// Serializes the ISA and IEA hashes (0 when null) and each group's hash as four bytes
        /// apiece, so two groups give 16 bytes, and hashes them with seed 0. Stale groups recompute
        /// here. A group whose inner edits were never flagged keeps its old value.
        /// </summary>
        public uint CalculateHash()
        {
            if (!_isHashStale)
                return _cachedHash; // Return cached hash if not stale

            // Perform hash calculation only if necessary
            List<byte> combinedHashBytes = new List<byte>();
            combinedHashBytes.AddRange(BitConverter.GetBytes(ISA?.CalculateHash() ?? 0));
            combinedHashBytes.AddRange(BitConverter.GetBytes(IEA?.CalculateHash() ?? 0));

            foreach (var functionalGroup in FunctionalGroups)
            {
                combinedHashBytes.AddRange(BitConverter.GetBytes(functionalGroup.CalculateHash()));
            }
            _cachedHash = xxHash32.ComputeHash(combinedHashBytes.ToArray(), 0); // Use xxHash32
            _isHashStale = false; // Mark the cached hash as valid

            return _cachedHash;
        }

        // Method to retrieve the cached hash value
        public uint GetCachedHash()
        {
            return _cachedHash;
        }

        /// <summary>
        /// Writes ISA, then every group's segments including GS and GE, then IEA. Each segment
        /// after ISA is preceded by SS, and nothing follows the last segment. With ES '*' and SS
        /// '~' this reads ISA*…~GS*…~…~IEA*…. If ISA is null, the text begins with SS.
        /// </summary>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();

            if (ISA != null)
                sb.Append(ISA.ToString(ES.ToString()));

            foreach (var fg in FunctionalGroups)
            {
                foreach (var seg in fg.Segments)
                {
                    sb.Append(SS).Append(seg.ToString(ES.ToString()));
                }
            }

            if(IEA != null)
                sb.Append(SS).Append(IEA.ToString(ES.ToString()));

            return sb.ToString();
        }

        public void Dispose()
        {
            Dispose(true);
            System.GC.SuppressFinalize(this);
        }

        /// <summary>
        /// FunctionalGroups remains the same list object, now emptied.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (_disposed)
                return;

            if (disposing)
            {
                // Dispose of managed resources if any
                ISA?.Dispose();
                IEA?.Dispose();
                foreach (var functionalGroup in FunctionalGroups)
                {
                    functionalGroup.Dispose();
                }
                FunctionalGroups.Clear();
            }
            _disposed = true;
        }

        ~Interchange()
        {
            Dispose(false);
        }
    }
}
