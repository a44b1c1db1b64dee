/*
 * Maps each key to a list of values, keeping the lists in one private dictionary. Every
 * constructor ends in the capacity/comparer constructor, which creates that dictionary and fixes
 * the duplicate-value rule for the map's lifetime. AddValue and AddValueRange create a key's list
 * on first use and apply that rule. Lookups and removals mostly go through GetListForKey, and
 * RemoveValue deletes a key whose list becomes empty. Enumeration, Keys, ValuesCollections and the
 * indexer hand out the stored lists or wrappers over them, not copies.
 */
using System;
using System.Diagnostics;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;



namespace Talnelio.Common.Collection
{
    [DebuggerTypeProxy(typeof(OneToListMap<,>.CollectionDebuggerView<,>))]
    [DebuggerDisplay("Count = {Count}")]
    public class OneToListMap<TKey, TValue>
      : IEnumerable<KeyValuePair<TKey, IList<TValue>>>,
      IEnumerable
    {

        #region Fields

        /// <summary>
        /// Key to value list; lists are created lazily by the add methods and may be left empty by
        /// ClearKey.
        /// </summary>
        private readonly Dictionary<TKey, List<TValue>> m_Map;
        /// <summary>
        /// When false, a value already in a key's list (by List.Contains equality) is skipped on
        /// add, which costs a linear scan per value.
        /// </summary>
        private readonly bool m_AllowsDuplicateValues;

        #endregion


        #region Constructors

        public OneToListMap()
          : this(0, null, true)
        {
        }
        public OneToListMap(Boolean allowDuplicateValues)
          : this(0, null, allowDuplicateValues)
        { }

        public OneToListMap(IEnumerable<KeyValuePair<TKey, IList<TValue>>> enumerable)
          : this(enumerable, null, true)
        {
        }
        public OneToListMap(IEnumerable<KeyValuePair<TKey, IList<TValue>>> enumerable, Boolean allowDuplicateValues)
          : this(enumerable, null, allowDuplicateValues)
        { }

        public OneToListMap(Int32 capacity)
          : this(capacity, null, true)
        {
        }
        public OneToListMap(Int32 capacity, Boolean allowDuplicateValues)
          : this(capacity, null, allowDuplicateValues)
        { }

        public OneToListMap(IEnumerable<KeyValuePair<TKey, IList<TValue>>> enumerable, IEqualityComparer<TKey> comparer)
          : this(enumerable, comparer, true)
        {
        }
        public OneToListMap(IEqualityComparer<TKey> keyComparer, Boolean allowDuplicateValues)
          : this(0, keyComparer, allowDuplicateValues)
        { }

        public OneToListMap(IEqualityComparer<TKey> keyComparer)
          : this(0, keyComparer, true)
        {
        }
        /// <summary>
        /// Seeds through AddValueRange, so the duplicate rule applies to the input and a pair whose
        /// list is null stores one default(TValue) under its key.
        /// </summary>
        public OneToListMap(IEnumerable<KeyValuePair<TKey, IList<TValue>>> enumerable, IEqualityComparer<TKey> keyComparer, Boolean allowDuplicateValues)
          : this(0, keyComparer, allowDuplicateValues)
        {

            using (IEnumerator<KeyValuePair<TKey, IList<TValue>>> enumerator = enumerable.GetEnumerator())
            {
                while (enumerator.MoveNext())
                {
                    KeyValuePair<TKey, IList<TValue>> kvp = enumerator.Current;
                    this.AddValueRange(kvp.Key, kvp.Value);
                }
            }
        }

        public OneToListMap(Int32 capacity, IEqualityComparer<TKey> keyComparer, Boolean allowDuplicateValues)
        {
            // A null comparer makes the dictionary use the default equality comparer for TKey.
            this.m_Map = new Dictionary<TKey, List<TValue>>(capacity, keyComparer);
            this.m_AllowsDuplicateValues = allowDuplicateValues;
        }

        #endregion


        #region Public methods

        public void Add(TKey key, TValue value)
        {
            this.AddValue(key, value);
        }

        public void AddValue(TKey key, TValue value)
        {
            List<TValue> list = this.GetListForKey(key);
            if (list == null)
            {
                list = new List<TValue>();
                m_Map[key] = list;
            }
            // With duplicates disallowed and list [1, 2], adding 2 leaves [1, 2] while adding 3
            // gives [1, 2, 3].
            if (this.m_AllowsDuplicateValues || !list.Contains(value))
            {
                list.Add(value);
            }
        }

        /// <summary>
        /// The key gets a list even if the input adds nothing, so an empty range still registers
        /// the key.
        /// </summary>
        public void AddValueRange(TKey key, IEnumerable<TValue> list)
        {
            List<TValue> myList = this.GetListForKey(key);
            if (myList == null)
            {
                myList = new List<TValue>();
                m_Map[key] = myList;
            }

            if (m_AllowsDuplicateValues)
            {
                if (list == null)
                {
                    // A null range counts as a single default value, not as nothing.
                    myList.Add(default(TValue));
                }
                else
                {
                    myList.AddRange(list);
                }
            }
            else
            {
                // Dedup is checked against the growing list, so duplicates inside the input are
                // dropped too: existing [1, 2] plus [2, 3, 3] gives [1, 2, 3].
                foreach (TValue value in list ?? new TValue[] { default(TValue) })
                {
                    if (!myList.Contains(value))
                    {
                        myList.Add(value);
                    }
                }
            }
        }

        public void Clear()
        {
            this.m_Map.Clear();
        }

        /// <summary>
        /// Empties the list but keeps the key, so ContainsKey and HasValues still report it
        /// afterwards, unlike RemoveValue which drops a key once its list is empty.
        /// </summary>
        public void ClearKey(TKey key)
        {
            if (m_Map.ContainsKey(key))
            {
                m_Map[key].Clear();
            }
        }

        public Boolean ContainsKey(TKey key)
        {
            return this.m_Map.ContainsKey(key);
        }

        public Boolean ContainsPair(TKey key, TValue value)
        {
            IList<TValue> list = this.GetListForKey(key);
            return (list != null) && list.Contains(value);
        }

        /// <summary>
        /// Scans every list in turn, so the cost grows with the total number of stored values.
        /// </summary>
        public Boolean ContainsValue(TValue value)
        {
            using (IEnumerator<KeyValuePair<TKey, IList<TValue>>> enumerator = GetEnumerator())
            {
                while (enumerator.MoveNext())
                {
                    KeyValuePair<TKey, IList<TValue>> kvp = enumerator.Current;
                    if (kvp.Value.Contains(value))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        public IEnumerator<KeyValuePair<TKey, IList<TValue>>> GetEnumerator()
        {
            foreach (KeyValuePair<TKey, List<TValue>> kvp in m_Map)
            {
                // Yields the stored list objects themselves typed as IList, so changes through
                // them reach the map.
                yield return new KeyValuePair<TKey, IList<TValue>>(kvp.Key, kvp.Value);
            }
        }

        /// <summary>
        /// Matches keys by parsing their string forms as Int32 and comparing the numbers, returning
        /// the first match in dictionary order; a key whose text does not parse, or a null key,
        /// ends the search with false and a null list.
        /// </summary>
        public bool TzTryGetValue(TKey key, out List<TValue> value)
        {
            try
            {
                foreach (var item in m_Map.Keys)
                {
                    if (int.Parse(item.ToString()) == int.Parse(key.ToString()))
                    {
                        value = this.m_Map[item];
                        return true;
                    }
                }
            }
            catch (Exception)
            {
                value = null;
                return false;
            }

            value = null;
            return false;
        }

        private List<TValue> GetListForKey(TKey key)
        {
            List<TValue> output;
            bool found = m_Map.TryGetValue(key, out output);
            if (!found)
            {
                // The numeric fallback only runs for long or int keys on a non-empty map; its
                // result is not used, and the method returns null here.
                if (m_Map.Count > 0 && (key is long || key is int))
                {
                    TzTryGetValue(key, out output);
                }
                return null;
            }
            return output;
        }

        public System.Collections.ObjectModel.ReadOnlyCollection<TValue> GetValuesCollection(TKey key)
        {
            // The read-only wrapper views the live list, so later adds and removes for this key
            // show through it; a missing key yields a wrapper over EmptyArray instead.
            IList<TValue> temp = this.GetListForKey(key);
            if (temp == null)
            {
                temp = EmptyArray<TValue>.Instance;
            }
            return new ReadOnlyCollection<TValue>(temp);
        }

        public Int32 GetValuesCount(TKey key)
        {
            List<TValue> list = this.GetListForKey(key);
            if (list == null)
            {
                return 0;
            }
            return list.Count;
        }

        /// <summary>
        /// True for any key that has a list, including one emptied by ClearKey.
        /// </summary>
        public bool HasValues(TKey key)
        {
            return (this.GetListForKey(key) != null);
        }


        public IList<TValue> this[TKey key]
        {
            get
            {
                List<TValue> list;
                // Uses the dictionary directly rather than GetListForKey; a missing key returns
                // EmptyArray's instance instead of throwing.
                if (!m_Map.TryGetValue(key, out list))
                {
                    return EmptyArray<TValue>.Instance;
                }
                // AsReadOnly wraps the live list, so the caller sees later changes but cannot
                // modify it through this view.
                return list.AsReadOnly();
            }
        }

        /// <summary>
        /// The dictionary's live key collection; changing the map while enumerating it makes the
        /// enumeration fail.
        /// </summary>
        public ICollection<TKey> Keys
        {
            get
            {
                return m_Map.Keys;
            }
        }

        public Boolean RemoveKey(TKey key)
        {
            return this.m_Map.Remove(key);
        }

        /// <summary>
        /// List.Remove drops only the first equal value, so with duplicates allowed other copies
        /// stay; the key goes once its list reaches zero entries.
        /// </summary>
        public Boolean RemoveValue(TKey key, TValue value)
        {
            IList<TValue> list = this.GetListForKey(key);
            if (list == null)
            {
                return false;
            }
            if (!list.Remove(value))
            {
                return false;
            }
            if (list.Count == 0)
            {
                this.RemoveKey(key);
            }
            return true;
        }

        /// <summary>
        /// Same as the two-argument overload, but keyRemoved reports whether the emptied key was
        /// also deleted; it stays false on every failure path.
        /// </summary>
        public Boolean RemoveValue(TKey key, TValue value, out Boolean keyRemoved)
        {
            keyRemoved = false;
            IList<TValue> list = this.GetListForKey(key);
            if (list == null)
            {
                return false;
            }
            if (!list.Remove(value))
            {
                return false;
            }
            if (list.Count == 0)
            {
                this.RemoveKey(key);
                keyRemoved = true;
            }
            return true;
        }

        #endregion


        #region Debugging code
        /// <summary>
        /// Per-key snapshot shown by the debugger, with the values flattened so they appear
        /// directly under the key.
        /// </summary>
        [DebuggerDisplay("Key = {Key}, Count = {Count}")]
        private struct DebuggerKVP
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            private readonly TKey key;
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            private readonly TValue[] values;

            public DebuggerKVP(TKey key, TValue[] list)
            {
                this.key = key;
                values = list;
            }

            [DebuggerBrowsable(DebuggerBrowsableState.Never)] public int Count { get { return values.Length; } }
            [DebuggerBrowsable(DebuggerBrowsableState.Never)] public TKey Key { get { return key; } }
            [DebuggerBrowsable(DebuggerBrowsableState.RootHidden)] public TValue[] Values { get { return values; } }
        }

        private class CollectionDebuggerView<T2, T3>
        {
            private readonly OneToListMap<T2, T3>.DebuggerKVP[] items;

            public CollectionDebuggerView(OneToListMap<T2, T3> data)
            {
                if (data == null)
                {
                    throw new ArgumentNullException("data");
                }

                // Sized by the number of keys, with one entry per dictionary pair, each holding a
                // copied array of that key's values.
                items = new OneToListMap<T2, T3>.DebuggerKVP[data.Count];
                int index = 0;
                using (var enumerator = data.m_Map.GetEnumerator())
                {
                    while (enumerator.MoveNext())
                    {
                        KeyValuePair<T2, List<T3>> kvp = enumerator.Current;
                        items[index++] = new OneToListMap<T2, T3>.DebuggerKVP(kvp.Key, kvp.Value.ToArray());
                    }
                }
            }
            [DebuggerBrowsable(DebuggerBrowsableState.RootHidden)]
            public OneToListMap<T2, T3>.DebuggerKVP[] Items
            {
                get
                {
                    return items;
                }
            }
        }
        #endregion
        /// <summary>
        /// Unlike the generic enumerator, this yields the dictionary's own KeyValuePair&lt;TKey,
        /// List&lt;TValue&gt;&gt; items.
        /// </summary>
        IEnumerator IEnumerable.GetEnumerator()
        {
            return this.m_Map.GetEnumerator();
        }
        #region

        /// <summary>
        /// Number of keys, not of stored values; keys with empty lists are counted.
        /// </summary>
        public Int32 Count
        {
            get
            {
                return this.m_Map.Count;
            }
        }

        #endregion
        /// <summary>
        /// Yields the stored lists, not copies, in dictionary order.
        /// </summary>
        public IEnumerable<IList<TValue>> ValuesCollections
        {
            get
            {
                foreach (List<TValue> values in m_Map.Values)
                {
                    yield return values;
                }
            }
        }
    }
}
