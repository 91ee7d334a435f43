/*
 * Wraps a List<T> as an IList<T> that raises ItemChanged, with empty event args, after changes
 * made through it. SegmentBase listens to this event to mark its hash stale.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace DaldeLio
{
    public class ObservableList<T> : IList<T>
    {
        private readonly List<T> _items;

        public event EventHandler ItemChanged;

        public ObservableList()
        {
            _items = new List<T>();
        }

        /// <summary>
        /// The sequence is copied, so later changes to the source neither show here nor raise the
        /// event.
        /// </summary>
        public ObservableList(IEnumerable<T> collection)
        {
            _items = new List<T>(collection);
        }

        public T this[int index]
        {
            get => _items[index];
            // Raises the event only when object.Equals reports a different value, so assigning an
            // equal string is silent.
            set
            {
                if (!Equals(_items[index], value))
                {
                    _items[index] = value;
                    ItemChanged?.Invoke(this, EventArgs.Empty);
                }
            }
        }

        public int Count => _items.Count;
        public bool IsReadOnly => false;

        public void Add(T item)
        {
            _items.Add(item);
            ItemChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Raises the event even when the list was already empty.
        /// </summary>
        public void Clear()
        {
            _items.Clear();
            ItemChanged?.Invoke(this, EventArgs.Empty);
        }

        public bool Contains(T item)
        {
            return _items.Contains(item);
        }

        public void CopyTo(T[] array, int arrayIndex)
        {
            _items.CopyTo(array, arrayIndex);
        }

        public IEnumerator<T> GetEnumerator()
        {
            return _items.GetEnumerator();
        }

        public int IndexOf(T item)
        {
            return _items.IndexOf(item);
        }

        public void Insert(int index, T item)
        {
            _items.Insert(index, item);
            ItemChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Raises the event only when an item was actually removed.
        /// </summary>
        public bool Remove(T item)
        {
            bool result = _items.Remove(item);
            if (result)
            {
                ItemChanged?.Invoke(this, EventArgs.Empty);
            }
            return result;
        }

        public void RemoveAt(int index)
        {
            _items.RemoveAt(index);
            ItemChanged?.Invoke(this, EventArgs.Empty);
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return _items.GetEnumerator();
        }
    }

}
