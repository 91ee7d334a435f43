using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace DaldeLio
{
    /// <summary>
    /// Keeps errors in insertion order with no two sharing the same ToString() text; that text is
    /// the identity used by add, remove, contains and except.
    /// </summary>
    public class ErrorCollection : IEnumerable<EdiError>
    {
        private readonly HashSet<string> uniqueErrorStrings = new HashSet<string>();
        private readonly List<EdiError> errors = new List<EdiError>();
        /// <summary>
        /// Cached line grouping, rebuilt lazily; every mutation sets it to null so a stale grouping
        /// is never returned.
        /// </summary>
        private Dictionary<int, List<EdiError>> errorGroups = null;

        public int Count => errors.Count;

        // Add a new error while avoiding duplicates
        public void Add(EdiError error)
        {
            // HashSet.Add returns false for a repeated string, so a second error rendering the
            // same text is silently dropped and null is ignored.
            if (error != null && uniqueErrorStrings.Add(error.ToString()))
            {
                errors.Add(error);
                // Invalidate cache
                errorGroups = null;
            }
        }

        // Add a range of errors while avoiding duplicates
        public void AddRange(IEnumerable<EdiError> errorList)
        {
            if (errorList == null) return;

            foreach (var error in errorList)
            {
                Add(error);
            }
        }

        // Remove a specific error
        public bool Remove(EdiError error)
        {
            if (error == null) return false;
            // The list is only touched when the text was known, keeping the set and the list in
            // step.
            if (uniqueErrorStrings.Remove(error.ToString()))
            {
                errorGroups = null;
                // List.Remove uses the error's own equality, so an equal-text but different
                // instance may leave the list unchanged while its text is already gone from the
                // set.
                return errors.Remove(error);
            }
            return false;
        }

        // Clear all errors
        public void Clear()
        {
            errors.Clear();
            uniqueErrorStrings.Clear();
            errorGroups = null;
        }

        // Check if an error exists
        public bool Contains(EdiError error)
        {
            return error != null && uniqueErrorStrings.Contains(error.ToString());
        }

        // Enumerable implementation to support iteration
        public IEnumerator<EdiError> GetEnumerator()
        {
            return errors.GetEnumerator();
        }

        // Explicit interface implementation for IEnumerable
        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        // Indexing support to match List<EdiError> syntax
        public EdiError this[int index]
        {
            get => errors[index];

            set
            {
                // A replacement whose text already exists is ignored, leaving the slot unchanged;
                // adding first then removing the old text keeps duplicates out.
                if (value != null && uniqueErrorStrings.Add(value.ToString()))
                {
                    uniqueErrorStrings.Remove(errors[index].ToString());
                    errors[index] = value;
                    errorGroups = null;
                }
            }
        }

        // Convert ErrorCollection to List<EdiError>
        public List<EdiError> ToList()
        {
            return new List<EdiError>(errors);
        }

        // Implicit conversion from ErrorCollection to List<EdiError>
        public static implicit operator List<EdiError>(ErrorCollection errorCollection)
        {
            // A null collection converts to an empty list rather than null.
            return errorCollection?.ToList() ?? new List<EdiError>();
        }

        // Implicit conversion from List<EdiError> to ErrorCollection
        public static implicit operator ErrorCollection(List<EdiError> errorList)
        {
            // Converting from a list drops nulls and duplicate texts, so the result can be shorter
            // than the source.
            var collection = new ErrorCollection();
            collection.AddRange(errorList);
            return collection;
        }

        // Group errors by line number
        public Dictionary<int, List<EdiError>> GroupedByLineNumber
        {
            get
            {
                if (errorGroups == null)
                {
                    // Errors without a segment or with line number zero or below never appear in
                    // the grouping, though they still count.
                    errorGroups = errors.Where(error => error.Segment != null && error.Segment.LineNumber > 0) // Filter out errors not associated with any line number
                                       .GroupBy(error => error.Segment.LineNumber) // Group by line number
                                       .ToDictionary(group => group.Key, group => group.ToList()); // Ensure grouped errors are converted to List<EdiError>
                }
                // Returns the cached dictionary itself, so callers changing it alter what later
                // calls see until the next mutation.
                return errorGroups;
            }
        }

        // Retrieve errors for a specific line number
        public List<EdiError> GetErrorsForLine(int lineNumber)
        {
            // A line with no errors yields a fresh empty list, never null.
            return GroupedByLineNumber.TryGetValue(lineNumber, out var errorsForLine) ? errorsForLine : new List<EdiError>();
        }

        // Excepts a given collection of errors, ignoring duplicates.
        // This returns a new ErrorCollection and does not implicitly cast to List
        // to avoid accidentally de-duping inadvertently. Use .ToList() to convert.
        public ErrorCollection Except(IEnumerable<EdiError> other)
        {
            var errorCollection = new ErrorCollection();
            // A null exclusion set copies every error unchanged.
            if (other == null)
            {
                errorCollection.AddRange(errors);
                return errorCollection;
            }

            var otherErrorHashSet = new HashSet<string>();
            foreach (var error in other)
            {
                if (error != null)
                {
                    otherErrorHashSet.Add(error.ToString());
                }
            }

            foreach (var error in errors)
            {
                // Matching is by ToString() text, so an excluded error need not be the same
                // instance.
                if (error != null && !otherErrorHashSet.Contains(error.ToString()))
                {
                    errorCollection.Add(error);
                }
            }

            return errorCollection;
        }

        // Remove any errors that match a given list of ignored error codes.
        internal void FilterOn(IEnumerable<string> ignoredErrorCodes)
        {
            // Count() enumerates the sequence once here and again in the loop below, so a one-pass
            // sequence would be consumed before filtering.
            if (ignoredErrorCodes == null || ignoredErrorCodes.Count() == 0) return;

            foreach (string code in ignoredErrorCodes)
            {
                // Matches are copied into a list first because removing while enumerating errors
                // would throw.
                var matches = errors.Where(e => e != null && e.ComputeErrorCode() == code).ToList();
                foreach (var e in matches)
                {
                    this.Remove(e);
                }
            }
        }
    }
}
