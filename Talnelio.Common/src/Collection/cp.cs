/*
 * Provides locking wrappers over Dictionary<TKey, TValue> and Stack<T>. Each member that reaches
 * the wrapped collection enters a Monitor on that collection's own SyncRoot, does its work and
 * exits in a finally block, so single calls from different threads run one at a time and the lock
 * is freed even when the collection throws. The dictionary wrapper serves the generic interfaces
 * and the non-generic IDictionary, handing non-generic calls to Dictionary's own explicit
 * implementations, which do the type checks, and Clone snapshots it into an independent wrapper.
 * Neither wrapper copies a collection passed to its constructor.
 */
namespace Talnelio.Common.Collection
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Runtime.CompilerServices;
    using System.Threading;
    using df = GooglCC.ii;

    public class SynchronizedDictionary<TKey, TValue> : IDictionary<TKey, TValue>, ICollection<KeyValuePair<TKey, TValue>>, IEnumerable<KeyValuePair<TKey, TValue>>, IEnumerable, System.Collections.IDictionary, System.Collections.ICollection
    {
        /// <summary>
        /// Comes from the wrapped dictionary's SyncRoot, so other code locking that same object is
        /// serialised with this wrapper.
        /// </summary>
        private readonly object _syncRoot;
        /// <summary>
        /// Protected, so derived classes can reach it directly; such access takes no lock unless
        /// they lock the object from SyncRoot themselves.
        /// </summary>
        protected Dictionary<TKey, TValue> _table;

        internal SynchronizedDictionary(Dictionary<TKey, TValue> dictionary)
        {
            // Stored without copying; a null dictionary throws NullReferenceException when its
            // SyncRoot is read next.
            this._table = dictionary;
            this._syncRoot = ((System.Collections.ICollection) dictionary).SyncRoot;
        }


        internal SynchronizedDictionary()
        {
            // A new empty table with the default key comparer, reachable only through this wrapper
            // and derived classes.
            this._table = new Dictionary<TKey, TValue>();
            this._syncRoot = ((System.Collections.ICollection) _table).SyncRoot;
        }

        public void Add(TKey key, TValue value)
        {
            object sync = this._syncRoot;
            Monitor.Enter(sync);
            try
            {
                // A duplicate key throws ArgumentException and a null key ArgumentNullException;
                // the indexer setter overwrites instead.
                this._table.Add(key, value);
            }
            finally
            {
                Monitor.Exit(sync);
            }
        }

        public bool ContainsKey(TKey key)
        {
            object sync = this._syncRoot;
            Monitor.Enter(sync);
            try
            {
                // A null key throws ArgumentNullException from Dictionary.
                return this._table.ContainsKey(key);
            }
            finally
            {
                Monitor.Exit(sync);
            }
        }

        public ICollection<TKey> Keys
        {
            get
            {
                object sync = this._syncRoot;
                Monitor.Enter(sync);
                try
                {
                    // Returns the dictionary's own key view, not a copy, so it reflects later
                    // additions and removals.
                    return this._table.Keys;
                }
                finally
                {
                    Monitor.Exit(sync);
                }
            }
        }

        public bool Remove(TKey key)
        {
            object sync = this._syncRoot;
            Monitor.Enter(sync);
            try
            {
                // Returns false for an absent key, so removing the same key twice does not throw.
                return this._table.Remove(key);
            }
            finally
            {
                Monitor.Exit(sync);
            }
        }

        public bool TryGetValue(TKey key, out TValue value)
        {
            object sync = this._syncRoot;
            Monitor.Enter(sync);
            try
            {
                // One locked lookup; ContainsKey followed by the indexer releases the lock between
                // the two calls, so another thread may remove the key in between.
                return this._table.TryGetValue(key, out value);
            }
            finally
            {
                Monitor.Exit(sync);
            }
        }

        public ICollection<TValue> Values
        {
            get
            {
                object sync = this._syncRoot;
                Monitor.Enter(sync);
                try
                {
                    return this._table.Values;
                }
                finally
                {
                    Monitor.Exit(sync);
                }
            }
        }

        public TValue this[TKey key]
        {
            get
            {
                object sync = this._syncRoot;
                Monitor.Enter(sync);
                try
                {
                    // A missing key throws KeyNotFoundException, unlike the non-generic indexer,
                    // which returns null.
                    return this._table[key];
                }
                finally
                {
                    Monitor.Exit(sync);
                }
            }
            set
            {
                object sync = this._syncRoot;
                Monitor.Enter(sync);
                try
                {
                    // Adds or overwrites, so unlike Add a duplicate key never throws.
                    this._table[key] = value;
                }
                finally
                {
                    Monitor.Exit(sync);
                }
            }
        }


        void ICollection<KeyValuePair<TKey, TValue>>.Add(KeyValuePair<TKey, TValue> item)
        {
            object sync = this._syncRoot;
            Monitor.Enter(sync);
            try
            {
                // Goes through Add, so a duplicate key throws ArgumentException rather than
                // replacing the value.
                this._table.Add(item.Key, item.Value);
            }
            finally
            {
                Monitor.Exit(sync);
            }
        }

        public void Clear()
        {
            object sync = this._syncRoot;
            Monitor.Enter(sync);
            try
            {
                this._table.Clear();
            }
            finally
            {
                Monitor.Exit(sync);
            }
        }

        bool ICollection<KeyValuePair<TKey, TValue>>.Contains(KeyValuePair<TKey, TValue> item)
        {
            object sync = this._syncRoot;
            Monitor.Enter(sync);
            try
            {
                foreach (KeyValuePair<TKey, TValue> pair in (IEnumerable<KeyValuePair<TKey, TValue>>) this._table)
                {
                    // Every pair is scanned; keys compare with the table's own comparer and values
                    // with the default comparer, so under a case-insensitive comparer ("A", 1)
                    // matches a stored ("a", 1) but not ("a", 2).
                    if (this._table.Comparer.Equals(pair.Key, item.Key) && EqualityComparer<TValue>.Default.Equals(pair.Value, item.Value))
                    {
                        return true;
                    }
                }
                return false;
            }
            finally
            {
                Monitor.Exit(sync);
            }
        }

        /// <summary>
        /// Copies in the dictionary's enumeration order; the target needs Count free slots from
        /// arrayIndex or Dictionary throws ArgumentException.
        /// </summary>
        void ICollection<KeyValuePair<TKey, TValue>>.CopyTo(KeyValuePair<TKey, TValue>[] array, int arrayIndex)
        {
            object sync = this._syncRoot;
            Monitor.Enter(sync);
            try
            {
                ((ICollection<KeyValuePair<TKey, TValue>>) this._table).CopyTo(array, arrayIndex);
            }
            finally
            {
                Monitor.Exit(sync);
            }
        }

        public int Count
        {
            get
            {
                object sync = this._syncRoot;
                Monitor.Enter(sync);
                try
                {
                    return this._table.Count;
                }
                finally
                {
                    Monitor.Exit(sync);
                }
            }
        }

        public bool IsReadOnly
        {
            get
            {
                return false;
            }
        }
        bool ICollection<KeyValuePair<TKey, TValue>>.Remove(KeyValuePair<TKey, TValue> item)
        {
            object sync = this._syncRoot;
            Monitor.Enter(sync);
            try
            {
                // Dictionary removes the pair only when the key is present and its stored value
                // equals item.Value; for a stored ("a", 1), removing ("a", 2) returns false and
                // keeps the entry.
                return ((ICollection<KeyValuePair<TKey, TValue>>) this._table).Remove(item);
            }
            finally
            {
                Monitor.Exit(sync);
            }
        }

        IEnumerator<KeyValuePair<TKey, TValue>> IEnumerable<KeyValuePair<TKey, TValue>>.GetEnumerator()
        {
            object sync = this._syncRoot;
            Monitor.Enter(sync);
            try
            {
                // Created under the lock, but MoveNext throws InvalidOperationException if an
                // entry is added to the table afterwards.
                return ((IEnumerable<KeyValuePair<TKey, TValue>>) this._table).GetEnumerator();
            }
            finally
            {
                Monitor.Exit(sync);
            }
        }



        IEnumerator IEnumerable.GetEnumerator()
        {
            object sync = this._syncRoot;
            Monitor.Enter(sync);
            try
            {
                // Items come back as boxed KeyValuePair values, while the IDictionary enumerator
                // yields DictionaryEntry.
                return ((IEnumerable) this._table).GetEnumerator();
            }
            finally
            {
                Monitor.Exit(sync);
            }
        }
        /// <summary>
        /// Dictionary accepts a KeyValuePair&lt;TKey, TValue&gt;[], DictionaryEntry[] or object[]
        /// target here and throws ArgumentException for other element types.
        /// </summary>
        void System.Collections.ICollection.CopyTo(Array array, int index)
        {
            object sync = this._syncRoot;
            Monitor.Enter(sync);
            try
            {
                ((System.Collections.ICollection) this._table).CopyTo(array, index);
            }
            finally
            {
                Monitor.Exit(sync);
            }
        }

        bool System.Collections.ICollection.IsSynchronized
        {
            get
            {
                return true;
            }
        }

        object System.Collections.ICollection.SyncRoot
        {
            get
            {
                return this._syncRoot;
            }
        }

        /// <summary>
        /// Dictionary checks types here: a key or value not of TKey or TValue throws
        /// ArgumentException, as does a duplicate key, and a null key throws ArgumentNullException.
        /// </summary>
        void System.Collections.IDictionary.Add(object key, object value)
        {
            object sync = this._syncRoot;
            Monitor.Enter(sync);
            try
            {
                ((System.Collections.IDictionary) this._table).Add(key, value);
            }
            finally
            {
                Monitor.Exit(sync);
            }
        }

        bool System.Collections.IDictionary.Contains(object key)
        {
            object sync = this._syncRoot;
            Monitor.Enter(sync);
            try
            {
                // A key that is not a TKey gives false instead of throwing.
                return ((System.Collections.IDictionary) this._table).Contains(key);
            }
            finally
            {
                Monitor.Exit(sync);
            }
        }

        System.Collections.IDictionaryEnumerator System.Collections.IDictionary.GetEnumerator()
        {
            object sync = this._syncRoot;
            Monitor.Enter(sync);
            try
            {
                // Yields DictionaryEntry items holding the key and the boxed value.
                return ((System.Collections.IDictionary) this._table).GetEnumerator();
            }
            finally
            {
                Monitor.Exit(sync);
            }
        }

        bool System.Collections.IDictionary.IsFixedSize
        {
            get
            {
                object sync = this._syncRoot;
                Monitor.Enter(sync);
                try
                {
                    // Dictionary reports false, as it grows as needed.
                    return ((System.Collections.IDictionary) this._table).IsFixedSize;
                }
                finally
                {
                    Monitor.Exit(sync);
                }
            }
        }

        ICollection System.Collections.IDictionary.Keys
        {
            get
            {
                object sync = this._syncRoot;
                Monitor.Enter(sync);
                try
                {
                    // Also a live view of the keys rather than a copy.
                    return ((System.Collections.IDictionary) this._table).Keys;
                }
                finally
                {
                    Monitor.Exit(sync);
                }
            }
        }

        /// <summary>
        /// A key that is not a TKey is ignored without error.
        /// </summary>
        void System.Collections.IDictionary.Remove(object key)
        {
            object sync = this._syncRoot;
            Monitor.Enter(sync);
            try
            {
                ((System.Collections.IDictionary) this._table).Remove(key);
            }
            finally
            {
                Monitor.Exit(sync);
            }
        }

        ICollection System.Collections.IDictionary.Values
        {
            get
            {
                object sync = this._syncRoot;
                Monitor.Enter(sync);
                try
                {
                    return ((System.Collections.IDictionary) this._table).Values;
                }
                finally
                {
                    Monitor.Exit(sync);
                }
            }
        }

        object System.Collections.IDictionary.this[object key]
        {
            get
            {
                object sync = this._syncRoot;
                Monitor.Enter(sync);
                try
                {
                    // Returns null for a missing key or one that is not a TKey, where the generic
                    // indexer throws.
                    return ((System.Collections.IDictionary) this._table)[key];
                }
                finally
                {
                    Monitor.Exit(sync);
                }
            }
            // Adds or overwrites like the generic setter; a key or value of the wrong type throws
            // ArgumentException.
            set
            {
                object sync = this._syncRoot;
                Monitor.Enter(sync);
                try
                {
                    ((System.Collections.IDictionary) this._table)[key] = value;
                }
                finally
                {
                    Monitor.Exit(sync);
                }
            }
        }
        public IDictionary<TKey, TValue> Clone ()
		{
			object sync = this._syncRoot;
			Monitor.Enter(sync);
			try
			{
				// Copies every pair while this lock is held, so the snapshot is consistent;
				// reference-type keys and values are shared, not deep-copied, and the clone locks
				// its own new dictionary, so later adds and removes on either side do not reach
				// the other.
				return new SynchronizedDictionary<TKey,TValue>(new Dictionary<TKey, TValue>(this._table));
			}
			finally
			{
				Monitor.Exit(sync);
			}
		}
    }

    /// <summary>
    /// Each call is atomic on its own, but a Count check followed by Pop is not unless the caller
    /// locks SyncRoot across both, since another thread may empty the stack in between.
    /// </summary>
    public class SynchronizedStack<T> : IEnumerable<T>, IEnumerable, ICollection
    {
        private readonly Stack<T> _stack;
        private readonly object _syncRoot;
        public SynchronizedStack(Stack<T> stack)
        {
            this._stack = stack;
            // The stack is kept without copying and its SyncRoot becomes the lock; a null stack
            // throws NullReferenceException here.
            this._syncRoot = ((ICollection) stack).SyncRoot;
        }

        public IEnumerator<T> GetEnumerator()
        {
            object sync = this._syncRoot;
            Monitor.Enter(sync);
            try
            {
                // Enumerates from the top down, most recently pushed item first.
                return this._stack.GetEnumerator();
            }
            finally
            {
                Monitor.Exit(sync);
            }
        }
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            object sync = this._syncRoot;
            Monitor.Enter(sync);
            try
            {
                return this._stack.GetEnumerator();
            }
            finally
            {
                Monitor.Exit(sync);
            }
        }

        /// <summary>
        /// Forwards to Stack&lt;T&gt;'s non-generic CopyTo, which rejects a multidimensional array
        /// with ArgumentException.
        /// </summary>
        void ICollection.CopyTo(Array array, int index)
        {
            object sync = this._syncRoot;
            Monitor.Enter(sync);
            try
            {
                ((ICollection) this._stack).CopyTo(array, index);
            }
            finally
            {
                Monitor.Exit(sync);
            }
        }

        public int Count
        {
            get
            {
                object sync = this._syncRoot;
                Monitor.Enter(sync);
                try
                {
                    return this._stack.Count;
                }
                finally
                {
                    Monitor.Exit(sync);
                }
            }
        }

        bool ICollection.IsSynchronized
        {
            get
            {
                return true;
            }
        }

        object ICollection.SyncRoot
        {
            get
            {
                return this._syncRoot;
            }
        }

        public void Clear()
        {
            object sync = this._syncRoot;
            Monitor.Enter(sync);
            try
            {
                this._stack.Clear();
            }
            finally
            {
                Monitor.Exit(sync);
            }
        }

        public bool Contains(T item)
        {
            object sync = this._syncRoot;
            Monitor.Enter(sync);
            try
            {
                // Compares with the default equality comparer for T, scanning every item.
                return this._stack.Contains(item);
            }
            finally
            {
                Monitor.Exit(sync);
            }
        }

        public void CopyTo(T[] array, int arrayIndex)
        {
            object sync = this._syncRoot;
            Monitor.Enter(sync);
            try
            {
                // Writes items in pop order from arrayIndex: after pushing 1, 2 and 3 the array
                // receives 3, 2, 1.
                this._stack.CopyTo(array, arrayIndex);
            }
            finally
            {
                Monitor.Exit(sync);
            }
        }

        public T Peek()
        {
            object sync = this._syncRoot;
            Monitor.Enter(sync);
            try
            {
                // Returns the top item without removing it; an empty stack throws
                // InvalidOperationException.
                return this._stack.Peek();
            }
            finally
            {
                Monitor.Exit(sync);
            }
        }

        public T Pop()
        {
            object sync = this._syncRoot;
            Monitor.Enter(sync);
            try
            {
                // Removes and returns the top item; an empty stack throws
                // InvalidOperationException, and finally still releases the lock.
                return this._stack.Pop();
            }
            finally
            {
                Monitor.Exit(sync);
            }
        }

        public void Push(T item)
        {
            object sync = this._syncRoot;
            Monitor.Enter(sync);
            try
            {
                this._stack.Push(item);
            }
            finally
            {
                Monitor.Exit(sync);
            }
        }

        public T[] ToArray()
        {
            object sync = this._syncRoot;
            Monitor.Enter(sync);
            try
            {
                // A new array in pop order, top item at index 0, which the caller may read without
                // the lock.
                return this._stack.ToArray();
            }
            finally
            {
                Monitor.Exit(sync);
            }
        }

        public void TrimExcess()
        {
            object sync = this._syncRoot;
            Monitor.Enter(sync);
            try
            {
                // Shrinks capacity to Count only when under 90% of it is used; capacity 16 with 10
                // items trims to 10, while 15 items leaves it at 16.
                this._stack.TrimExcess();
            }
            finally
            {
                Monitor.Exit(sync);
            }
        }
    }
}
