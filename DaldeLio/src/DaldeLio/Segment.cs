/*
 * A parsed segment: its element strings, held by SegmentBase, plus the line and offset it was read
 * from and the standard it was matched to. Indexed access tolerates out-of-range positions. Three
 * renderers copy characters into a char array sized in advance. One is a debug form with a line
 * prefix and a fixed '*', one takes a caller-given delimiter, and Line() uses the interchange's
 * element separator.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace DaldeLio
{
    public class Segment : SegmentBase, IDisposable
    {
        public int LineNumber { get; }
        public int SegmentOffset { get; set; }
        public SegmentStandard SegmentStandard { get; set; }
        /// <summary>
        /// The offset is -1 when there is no transaction set. IndexOf also yields -1 if this
        /// instance is missing from that set's list.
        /// </summary>
        public int TransactionSetOffset => TransactionSet == null ? -1 : TransactionSet.Segments.IndexOf(this);
        private bool _disposed = false;

        public Segment(string[] elements, int LineNumber, int SegmentOffset, Interchange interchange, FunctionalGroup functionalGroup, TransactionSet transactionSet, SegmentStandard segmentStandard)
            : base(elements, interchange, functionalGroup, transactionSet)
        {
            this.LineNumber = LineNumber;
            this.SegmentStandard = segmentStandard;
            this.SegmentOffset = SegmentOffset;
        }

        /// <summary>
        /// The element strings go into a new array and therefore a new observed list. The
        /// interchange, group, set and standard references are shared with the original. The clone
        /// is not placed in any segment list.
        /// </summary>
        public virtual Segment Clone()
        {
            return new Segment(Elements.ToArray(), LineNumber, SegmentOffset, Interchange, FunctionalGroup, TransactionSet, SegmentStandard);
        }

        /// <summary>
        /// Retrieves the element of this Segment at the specified index.
        /// </summary>
        public string this[int index]
        {
            // In-range writes pass through ObservableList, which marks the hash stale only when
            // the value changes.
            get => index >= 0 && index < Elements.Count ? Elements[index] : string.Empty;
            set
            {
                if (index >= 0 && index < Elements.Count)
                {
                    Elements[index] = value;
                }
            }
        }
        /// <summary>
        /// There is no bounds guard here, so a segment with no elements throws.
        /// </summary>
        public string ID { get { return Elements[0]; } }

        public override string ToString()
        {
            string delimiter = "*";
            int totalCapacity = Elements.Sum(e => e.Length) + Math.Max(Elements.Count - 1, 0) * delimiter.Length + 2 + LineNumber.ToString().Length; // Adding brackets and line number
            var combined = new char[totalCapacity];

            unsafe
            {
                fixed (char* pCombined = combined)
                {
                    char* pCur = pCombined;


                    string formattedElem = $"[{LineNumber}]";
                    fixed (char* pElement = formattedElem)
                    {
                        for (int i = 0; i < formattedElem.Length; i++)
                        {
                            *pCur = pElement[i];
                            pCur++;
                        }
                    }   
                    for (int i = 0; i < Elements.Count; i++)
                    {
                        string elem = Elements[i];
                        fixed (char* pElement = elem)
                        {
                            for (int j = 0; j < elem.Length; j++)
                            {
                                *pCur = pElement[j];
                                pCur++;
                            }
                        }

                        if (i < Elements.Count - 1) // Add delimiter between elements
                        {
                            fixed (char* pDelim = delimiter)
                            {
                                for (int j = 0; j < delimiter.Length; j++)
                                {
                                    *pCur = pDelim[j];
                                    pCur++;
                                }
                            }
                        }
                    }
                    // No need to null-terminate for a string.
                }
            }
           
            return new string(combined);
        }
        /// <summary>
        /// The delimiter may be several characters long. A segment with no elements gives an empty
        /// string.
        /// </summary>
        public string ToString(string delimiter)
        {
            int totalCapacity = Elements.Sum(e => e.Length) + Math.Max(Elements.Count - 1, 0) * delimiter.Length;
            var combined = new char[totalCapacity];

            unsafe
            {
                fixed (char* pCombined = combined)
                {
                    char* pCur = pCombined;

                    for (int i = 0; i < Elements.Count; i++)
                    {
                        string elem = Elements[i];
                        fixed (char* pElement = elem)
                        {
                            for (int j = 0; j < elem.Length; j++)
                            {
                                *pCur = pElement[j];
                                pCur++;
                            }
                        }

                        if (i < Elements.Count - 1) // Add delimiter between elements
                        {
                            fixed (char* pDelim = delimiter)
                            {
                                for (int j = 0; j < delimiter.Length; j++)
                                {
                                    *pCur = pDelim[j];
                                    pCur++;
                                }
                            }
                        }
                    }
                    // No need to null-terminate for a string.
                }
            }

            return new string(combined);
        }
        /// <summary>
        /// Needs a non-null Interchange. No segment separator is appended.
        /// </summary>
        public string Line()
        {
            string delimiter = this.Interchange.ES.ToString();
            int totalCapacity = Elements.Sum(e => e.Length) + Math.Max(Elements.Count - 1, 0) * delimiter.Length;
            var combined = new char[totalCapacity];

            unsafe
            {
                fixed (char* pCombined = combined)
                {
                    char* pCur = pCombined;

                    for (int i = 0; i < Elements.Count; i++)
                    {
                        string elem = Elements[i];
                        fixed (char* pElement = elem)
                        {
                            for (int j = 0; j < elem.Length; j++)
                            {
                                *pCur = pElement[j];
                                pCur++;
                            }
                        }

                        if (i < Elements.Count - 1) // Add delimiter between elements
                        {
                            fixed (char* pDelim = delimiter)
                            {
                                for (int j = 0; j < delimiter.Length; j++)
                                {
                                    *pCur = pDelim[j];
                                    pCur++;
                                }
                            }
                        }
                    }
                    // No need to null-terminate for a string.
                }
            }
            return new string(combined);
        }

        /// <summary>
        /// Allows for implicit conversion between the Segment class and string[].
        /// </summary>
        public static implicit operator string[](Segment segment) => segment.Elements.ToArray();

        /// <summary>
        /// Allows for implicit conversion between the Segment class and List&lt;string&gt;.
        /// </summary>
        public static implicit operator List<string>(Segment segment) => segment.Elements.ToList();

        /// <summary>
        /// Unlike the indexer, this tolerates a null element list.
        /// </summary>
        internal string GetElementValue(int index)
        {
            return Elements != null && Elements.Count > index ? Elements[index] : string.Empty;
        }

        internal void SetElementValue(int index, string value)
        {
            if (Elements != null && Elements.Count > index)
                Elements[index] = value;
        }

        public void Dispose()
        {
            Dispose(true);
            System.GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Clearing raises ItemChanged, so the base hash is marked stale. The segment stays in any
        /// list that holds it.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (_disposed)
                return;

            if (disposing)
            {
                // Dispose of managed resources if any
                Elements?.Clear();
            }
            _disposed = true;
        }

        ~Segment()
        {
            Dispose(false);
        }
    }
}
