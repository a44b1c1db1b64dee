/*
 * Wraps a List<T> so each member that touches the list runs under one Monitor lock taken on the
 * list's own SyncRoot, for the generic IList<T> members and the non-generic IList and ICollection
 * members alike. Non-generic members first check through IsCompatibleObject or
 * EnsureCompatibleValue that an object can be cast to T, then reach the list directly or through
 * the generic members, which take the same lock again; Monitor is reentrant, so that nesting does
 * not block the thread. A sequence of calls is atomic only when the caller holds SyncRoot across
 * it.
 */
namespace Talnelio.Common.Collection
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Runtime.CompilerServices;
    using System.Threading;
    using df = GooglCC.ii;

    public partial class SynchronizedList<T> : IList<T>, ICollection<T>, IEnumerable<T>, IEnumerable, System.Collections.IList, System.Collections.ICollection
    {
        /// <summary>
        /// Kept as given, not copied, so code still holding this list can change it without taking
        /// the lock.
        /// </summary>
        private readonly List<T> _list;
        private readonly object _syncRoot;
        public SynchronizedList(List<T> list)
        {
            this._list = list;
            // Using the list's own SyncRoot shares the lock with any other code that locks on it;
            // a null list fails here with NullReferenceException.
            this._syncRoot = ((System.Collections.ICollection) list).SyncRoot;
        }

        public int IndexOf(T item)
        {
            // The root is copied to a local and released in finally, so the lock is freed even
            // when the list call throws.
            object sync = this._syncRoot;
            Monitor.Enter(sync);
            try
            {
                return this._list.IndexOf(item);
            }
            finally
            {
                Monitor.Exit(sync);
            }
        }

        public void Insert(int index, T item)
        {
            object sync = this._syncRoot;
            Monitor.Enter(sync);
            try
            {
                // Index may range from 0 to Count inclusive, where Count appends; outside that
                // range ArgumentOutOfRangeException propagates after finally releases the lock.
                this._list.Insert(index, item);
            }
            finally
            {
                Monitor.Exit(sync);
            }
        }

        public void RemoveAt(int index)
        {
            object sync = this._syncRoot;
            Monitor.Enter(sync);
            try
            {
                // Valid indexes are 0 to Count - 1; on a list of 3 items, RemoveAt(3) throws
                // ArgumentOutOfRangeException.
                this._list.RemoveAt(index);
            }
            finally
            {
                Monitor.Exit(sync);
            }
        }

        public T this[int index]
        {
            get
            {
                object sync = this._syncRoot;
                Monitor.Enter(sync);
                try
                {
                    return this._list[index];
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
                    this._list[index] = value;
                }
                finally
                {
                    Monitor.Exit(sync);
                }
            }
        }

        public void Add(T item)
        {
            object sync = this._syncRoot;
            Monitor.Enter(sync);
            try
            {
                this._list.Add(item);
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
                this._list.Clear();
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
                return this._list.Contains(item);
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
                this._list.CopyTo(array, arrayIndex);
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
                    return this._list.Count;
                }
                finally
                {
                    Monitor.Exit(sync);
                }
            }
        }

        bool ICollection<T>.IsReadOnly
        {
            get
            {
                return false;
            }
        }

        public bool Remove(T item)
        {
            object sync = this._syncRoot;
            Monitor.Enter(sync);
            try
            {
                return this._list.Remove(item);
            }
            finally
            {
                Monitor.Exit(sync);
            }
        }

        public IEnumerator<T> GetEnumerator()
        {
            object sync = this._syncRoot;
            Monitor.Enter(sync);
            try
            {
                // List<T>'s enumerator is returned boxed; its MoveNext throws
                // InvalidOperationException if the list is changed after the enumerator was
                // created.
                return this._list.GetEnumerator();
            }
            finally
            {
                Monitor.Exit(sync);
            }
        }

        IEnumerator<T> IEnumerable<T>.GetEnumerator()
        {
            object sync = this._syncRoot;
            Monitor.Enter(sync);
            try
            {
                return this._list.GetEnumerator();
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
                return this._list.GetEnumerator();
            }
            finally
            {
                Monitor.Exit(sync);
            }
        }

        int System.Collections.IList.Add(object value)
        {
            // The type check reads no list state, so it runs before the lock is taken.
            SynchronizedList<T>.EnsureCompatibleValue(value);
            object sync = this._syncRoot;
            Monitor.Enter(sync);
            try
            {
                this._list.Add((T) value);
                // Count takes the same lock again, which Monitor allows on the owning thread; as
                // the lock is still held, this is the new item's index, e.g. 3 items before the
                // add gives Count 4 and returns 3.
                return (this.Count - 1);
            }
            finally
            {
                Monitor.Exit(sync);
            }
        }

        /// <summary>
        /// True for a T, or for null when T accepts null, so the value can be cast to T.
        /// </summary>
        private static bool IsCompatibleObject(object value)
        {
            // For T = int a boxed 5 passes, while null and the string "5" fail because
            // default(int) is 0; for T = string or int?, null passes since default(T) is null.
            return (value is T) || (value == null && default(T) == null);
        }

        bool System.Collections.IList.Contains(object value)
        {
            object sync = this._syncRoot;
            Monitor.Enter(sync);
            try
            {
                // The && stops incompatible values before the cast, so they give false instead of
                // an InvalidCastException.
                return (SynchronizedList<T>.IsCompatibleObject(value) && this.Contains((T) value));
            }
            finally
            {
                Monitor.Exit(sync);
            }
        }

        int System.Collections.IList.IndexOf(object value)
        {
            object sync = this._syncRoot;
            Monitor.Enter(sync);
            try
            {
                if (SynchronizedList<T>.IsCompatibleObject(value))
                {
                    return this.IndexOf((T) value);
                }
                // -1 is what IndexOf returns for an absent item, so a value of another type reads
                // as not found.
                return -1;
            }
            finally
            {
                Monitor.Exit(sync);
            }
        }

        void System.Collections.IList.Insert(int index, object value)
        {
            object sync = this._syncRoot;
            Monitor.Enter(sync);
            try
            {
                // A failed check throws ArgumentException inside the try, and finally still
                // releases the lock before it propagates.
                SynchronizedList<T>.EnsureCompatibleValue(value);
                this.Insert(index, (T) value);
            }
            finally
            {
                Monitor.Exit(sync);
            }
        }

        bool System.Collections.IList.IsFixedSize
        {
            get
            {
                return false;
            }
        }

        void System.Collections.IList.Remove(object value)
        {
            object sync = this._syncRoot;
            Monitor.Enter(sync);
            try
            {
                // A value that cannot be a T is ignored without error, and the result of Remove is
                // dropped because the non-generic Remove returns nothing.
                if (SynchronizedList<T>.IsCompatibleObject(value))
                {
                    this.Remove((T) value);
                }
            }
            finally
            {
                Monitor.Exit(sync);
            }
        }

        object System.Collections.IList.this[int index]
        {
            get
            {
                object sync = this._syncRoot;
                Monitor.Enter(sync);
                try
                {
                    // Goes through the generic indexer, which re-enters the lock; a value-type
                    // element is boxed on return.
                    return this[index];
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
                    SynchronizedList<T>.EnsureCompatibleValue(value);
                    this[index] = (T) value;
                }
                finally
                {
                    Monitor.Exit(sync);
                }
            }
        }

        bool System.Collections.IList.IsReadOnly
        {
            get
            {
                return false;
            }
        }

        void System.Collections.ICollection.CopyTo(Array array, int index)
        {
            object sync = this._syncRoot;
            Monitor.Enter(sync);
            try
            {
                // A null or multidimensional target is rejected with ArgumentException before
                // anything is copied.
                if ((array == null) || (array.Rank != 1))
                {
                    throw new ArgumentException(df.bxy(103964));
                }
                try
                {
                    // Copies from a ToArray snapshot; with 3 items and index 2 the target needs at
                    // least 5 slots, or Array.Copy throws.
                    System.Array.Copy(this._list.ToArray(), 0, array, index, this._list.Count);
                }
                catch (ArrayTypeMismatchException)
                {
                    // An element type the target cannot hold surfaces as ArgumentException instead
                    // of ArrayTypeMismatchException.
                    throw new ArgumentException(df.bxy(103877));
                }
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
                // True because each member locks, yet callers needing several calls to act as one
                // must lock SyncRoot themselves.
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

        public T[] ToArray()
        {
            object sync = this._syncRoot;
            Monitor.Enter(sync);
            try
            {
                // ToArray returns a new array, so the caller can iterate it without holding the
                // lock.
                return this._list.ToArray();
            }
            finally
            {
                Monitor.Exit(sync);
            }
        }

        private static void EnsureCompatibleValue(object value)
        {
            if (!IsCompatibleObject(value))
            {
                // The message is formatted with the rejected value and the type T.
                throw new ArgumentException(string.Format(df.bxy(103819), value, typeof(T)), df.bxy(37606));
            }
        }
    }
}
