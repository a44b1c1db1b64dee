/*
 * Holds issue-macro data in two levels: IssueMacroCollection is a list of IssueMacroItem rows with
 * the macro's Name and Width, and each IssueMacroItem is a list of PropertyValuePair entries. Both
 * types pass their list operations to a private List, so indexing, insertion, removal and
 * enumeration follow List<T> behaviour, including its exceptions for out-of-range indexes.
 * IssueMacroItem also hands out its backing list through PropertyPairs, so edits through either
 * path are seen by both. Values are read back by property id through GetPropertyValueById.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Talnelio.Common.EcmConfluenceExporter;
using Talnelio.Common.EcmConfluenceExporter.Extensions;
using Talnelio.Common.EcmExporter;

namespace Talnelio.Common.EcmConfluenceExporter.Handlers
{
    /// <summary>
    /// A list of issue-macro items, plus the macro's name and width.
    /// </summary>
    public class IssueMacroCollection : IList<IssueMacroItem>
    {
        /// <summary>
        /// The only row storage; row order is the order of Add and Insert calls.
        /// </summary>
        private readonly List<IssueMacroItem> _items = new List<IssueMacroItem>();

        public string Name { get; set; }
        public string Width { get; set; }


        public IssueMacroItem this[int index]
        {
            get { return _items[index]; }
            set { _items[index] = value; }
        }

        /// <summary>
        /// Read from the backing list, so it always matches the number of rows held.
        /// </summary>
        public int Count => _items.Count;

        /// <summary>
        /// Always reports writable; no member here refuses a change.
        /// </summary>
        public bool IsReadOnly => false;

        public void Add(IssueMacroItem item)
        {
            _items.Add(item);
        }

        public void Clear()
        {
            _items.Clear();
        }

        public bool Contains(IssueMacroItem item)
        {
            return _items.Contains(item);
        }

        public void CopyTo(IssueMacroItem[] array, int arrayIndex)
        {
            _items.CopyTo(array, arrayIndex);
        }

        public IEnumerator<IssueMacroItem> GetEnumerator()
        {
            return _items.GetEnumerator();
        }

        public int IndexOf(IssueMacroItem item)
        {
            return _items.IndexOf(item);
        }

        public void Insert(int index, IssueMacroItem item)
        {
            _items.Insert(index, item);
        }

        public bool Remove(IssueMacroItem item)
        {
            return _items.Remove(item);
        }

        public void RemoveAt(int index)
        {
            _items.RemoveAt(index);
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return _items.GetEnumerator();
        }
    }

    /// <summary>
    /// One issue row as property/value pairs, backed by a list.
    /// </summary>
    public partial class IssueMacroItem : IList<PropertyValuePair>
    {
        /// <summary>
        /// Shared with PropertyPairs, so this list is the single store for the item's pairs.
        /// </summary>
        private readonly List<PropertyValuePair> _pairs = new List<PropertyValuePair>();

        /// <summary>
        /// Returns the live backing list rather than a copy, and the empty setter discards any
        /// value assigned.
        /// </summary>
        public List<PropertyValuePair> PropertyPairs { get { return _pairs; } private set { } }

        public IEnumerator<PropertyValuePair> GetEnumerator()
        {
            return _pairs.GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public void Add(PropertyValuePair item)
        {
            _pairs.Add(item);
        }

        public void Clear()
        {
            _pairs.Clear();
        }

        public bool Contains(PropertyValuePair item)
        {
            return _pairs.Contains(item);
        }

        public void CopyTo(PropertyValuePair[] array, int arrayIndex)
        {
            _pairs.CopyTo(array, arrayIndex);
        }

        public bool Remove(PropertyValuePair item)
        {
            return _pairs.Remove(item);
        }

        /// <summary>
        /// Count and IsReadOnly are plain settable properties unrelated to the list, so Count does
        /// not track how many pairs are held.
        /// </summary>
        public int Count { get; set; }
        /// <summary>
        /// A plain flag that defaults to false; Add, Insert and Remove never consult it.
        /// </summary>
        public bool IsReadOnly { get; set; }
        public int IndexOf(PropertyValuePair item)
        {
            return _pairs.IndexOf(item);
        }

        public void Insert(int index, PropertyValuePair item)
        {
            _pairs.Insert(index, item);
        }

        public void RemoveAt(int index)
        {
            _pairs.RemoveAt(index);
        }

        public PropertyValuePair this[int index]
        {
            get
            {
                return _pairs[index];
            }
            set
            {
                _pairs[index] = value;
            }
        }

        /// <summary>
        /// Returns the value of the first pair with this property id, or null when there is none.
        /// </summary>
        public object GetPropertyValueById(string propertyId)
        {
            // Both Find calls stop at the first match, so with ids "a", "b", "a" a lookup of "a"
            // returns the first pair's value. A matching pair whose Value is null also yields
            // null, the same as no match.
            if (_pairs.Find(x => x.Property.Id == propertyId) == null)
                return null;
            return _pairs.Find(x => x.Property.Id == propertyId).Value;
        }
    }
}
