/*
 * Holds a segment's elements in an ObservableList and caches an xxHash32 of their text. The list's
 * change event marks the cache stale. CalculateHash recomputes only then, and staleness is not
 * passed up to the set, group or interchange.
 */
using System;
using System.Linq;
using System.Text;

namespace DaldeLio
{
    public abstract class SegmentBase : IXXHashable
    {
        private ObservableList<string> _elements;
        public Interchange Interchange { get; }
        public FunctionalGroup FunctionalGroup { get; }
        public TransactionSet TransactionSet { get; }
        private uint _cachedHash = 0; // Stores the cached hash value
        private bool _isHashStale = true;
        private bool _disposed = false;

        /// <summary>
        /// Replacing the list moves the subscription to the new one, so edits made to the old list
        /// no longer affect this hash.
        /// </summary>
        public ObservableList<string> Elements
        {
            get => _elements;
            set
            {
                if (_elements != value)
                {
                    if (_elements != null)
                    {
                        _elements.ItemChanged -= OnElementChanged;
                    }

                    _elements = value;
                    if (_elements != null)
                    {
                        _elements.ItemChanged += OnElementChanged;
                    }

                    InvalidateHash();
                }
            }
        }

        /// <summary>
        /// The array is copied, so later changes to the caller's array are not seen.
        /// </summary>
        protected SegmentBase(string[] elements, Interchange interchange, FunctionalGroup functionalGroup, TransactionSet transactionSet)
        {
            Interchange = interchange;
            FunctionalGroup = functionalGroup;
            TransactionSet = transactionSet;
            _elements = new ObservableList<string>(elements);
            _elements.ItemChanged += OnElementChanged;
            CalculateHash();
        }

        public void InvalidateHash()
        {
            _isHashStale = true; // Mark the cached value as outdated
        }

        /// <summary>
        /// Hashes the UTF-8 bytes of the elements joined with no separator, using seed 0. Element
        /// boundaries therefore do not count: AB, C and A, BC hash alike.
        /// </summary>
        public uint CalculateHash()
        {
            if (!_isHashStale)
                return _cachedHash; // Return cached hash if not stale

            // Perform hash calculation only if necessary
            _cachedHash = xxHash32.ComputeHash(Encoding.UTF8.GetBytes(string.Join("", _elements)), 0); // Use xxHash32
            _isHashStale = false; // Mark the cached hash as valid

            return _cachedHash;
        }

        // Method to retrieve the cached hash value
        public uint GetCachedHash()
        {
            return _cachedHash;
        }
        private void OnElementChanged(object sender, EventArgs e)
        {
            InvalidateHash();
        }
    }
}
