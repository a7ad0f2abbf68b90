/*
 * Wraps a List<T> behind one private lock, and every read and write takes the lock for a single
 * call. Enumeration walks a copy made by Snapshot, so a foreach does not fail when another thread
 * changes the list, but it also does not see those changes. Each change raises Changed after the
 * lock is released.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Models
{
    /// <summary>A list that many threads may read and change at once; enumeration walks a snapshot.</summary>
    public class ThreadSafeList<T> : IList<T>, IReadOnlyList<T>
    {
        private readonly List<T> _items = new List<T>();
        private readonly object _lock = new object();

        public ThreadSafeList() { }

        public ThreadSafeList(IEnumerable<T> items)
        {
            _items.AddRange(items);
        }

        /// <summary>Raised after an item is added or removed, or the list is cleared.</summary>
        public event Action Changed;

        public T this[int index]
        {
            get { lock (_lock) return _items[index]; }
            // The lock covers only the assignment; Changed runs after it, as in every other
            // mutator.
            set { lock (_lock) _items[index] = value; Changed?.Invoke(); }
        }

        public int Count { get { lock (_lock) return _items.Count; } }

        public bool IsReadOnly => false;

        public void Add(T item)
        {
            lock (_lock) _items.Add(item);
            // Handlers run without the lock held, so they may take time or change the list;
            // DataContext's handler adds to its LoadedData from inside Changed.
            Changed?.Invoke();
        }

        /// <summary>Adds every item of the sequence.</summary>
        public void Add(IEnumerable<T> items)
        {
            // The sequence is enumerated before locking, so a lazy source is not run while the
            // lock is held.
            var list = items.ToList();
            lock (_lock) _items.AddRange(list);
            Changed?.Invoke();
        }

        /// <summary>Adds the item unless the list holds it already; true when added.</summary>
        public bool AddIfMissing(T item)
        {
            lock (_lock)
            {
                // The check and the add share one lock, so two threads adding the same item cannot
                // both succeed.
                if (_items.Contains(item)) return false;
                _items.Add(item);
            }
            Changed?.Invoke();
            return true;
        }

        public void Clear()
        {
            lock (_lock) _items.Clear();
            Changed?.Invoke();
        }

        public bool Contains(T item) { lock (_lock) return _items.Contains(item); }

        public void CopyTo(T[] array, int arrayIndex) { lock (_lock) _items.CopyTo(array, arrayIndex); }

        public int IndexOf(T item) { lock (_lock) return _items.IndexOf(item); }

        public void Insert(int index, T item)
        {
            lock (_lock) _items.Insert(index, item);
            Changed?.Invoke();
        }

        public bool Remove(T item)
        {
            bool removed;
            lock (_lock) removed = _items.Remove(item);
            if (removed) Changed?.Invoke();
            return removed;
        }

        public int RemoveAll(Predicate<T> match)
        {
            int removed;
            lock (_lock) removed = _items.RemoveAll(match);
            // Changed fires only when at least one item matched.
            if (removed > 0) Changed?.Invoke();
            return removed;
        }

        public void RemoveAt(int index)
        {
            lock (_lock) _items.RemoveAt(index);
            Changed?.Invoke();
        }

        public List<T> Snapshot() { lock (_lock) return new List<T>(_items); }

        public List<T> AsList => Snapshot();

        public IEnumerator<T> GetEnumerator() => Snapshot().GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
