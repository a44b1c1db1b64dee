/*
 * Defines two list types for task macro data. TaskMacroCollection is a list of TaskMacroItem
 * entries that also carries a Name and a Width, and passes every IList operation to a private
 * List. TaskMacroItem is in turn a list of PropertyValuePair entries over its own private List,
 * and adds a lookup of a value by property id.
 */
namespace Talnelio.Common.EcmConfluenceExporter.Handlers
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    using Talnelio.Common.EcmExporter;

    public class TaskMacroCollection : IList<TaskMacroItem>
    {
        /// <summary>
        /// Name and Width are plain values kept beside the items; no list operation reads them.
        /// </summary>
        public string Name { get; set; }
        public string Width { get; set; }

        private readonly List<TaskMacroItem> _items = new List<TaskMacroItem>();

        public IEnumerator<TaskMacroItem> GetEnumerator()
        {
            return _items.GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return _items.GetEnumerator();
        }

        public void Add(TaskMacroItem item)
        {
            _items.Add(item);
        }

        public void Clear()
        {
            _items.Clear();
        }

        public bool Contains(TaskMacroItem item)
        {
            return _items.Contains(item);
        }

        public void CopyTo(TaskMacroItem[] array, int arrayIndex)
        {
            _items.CopyTo(array, arrayIndex);
        }

        public bool Remove(TaskMacroItem item)
        {
            return _items.Remove(item);
        }

        public int Count
        {
            get
            {
                return _items.Count;
            }
        }

        public bool IsReadOnly
        {
            get
            {
                // Always false, because the collection accepts changes at any time.
                return false;
            }
        }
        public int IndexOf(TaskMacroItem item)
        {
            return _items.IndexOf(item);
        }

        public void Insert(int index, TaskMacroItem item)
        {
            _items.Insert(index, item);
        }

        public void RemoveAt(int index)
        {
            _items.RemoveAt(index);
        }

        /// <summary>
        /// Indexes pass straight to the inner List, so an index outside 0 to Count - 1 throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        public TaskMacroItem this[int index]
        {
            get
            {
                return _items[index];
            }
            set
            {
                _items[index] = value;
            }
        }

    }


    public class TaskMacroItem : IList<PropertyValuePair>
    {

        /// <summary>
        /// The getter hands out the inner list itself, so changes made through it show up in
        /// enumeration and Count. The setter body is empty, so assignments have no effect.
        /// </summary>
        public List<PropertyValuePair> PropertyPairs { get { return _pairs; } private set { } }

        #region IList<PropertyValuePair> Members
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
        /// Count reflects the number of pairs; IsReadOnly is a plain settable value.
        /// </summary>
        public int Count { get { return _pairs.Count; } set { } }

        public bool IsReadOnly {get;set;}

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
        /// Searches in order and returns the Value of the first pair whose Property.Id equals
        /// propertyId, or null when none does. A matching pair whose Value is null gives the same
        /// null. A pair with a null Property that is reached before a match throws during the
        /// search.
        /// </summary>
        public object GetPropertyValueById(string propertyId)
        {
            
            if ( _pairs.Find(x => x.Property.Id == propertyId) != null)
                return _pairs.Find(x => x.Property.Id == propertyId).Value;
            return null;
        }

        /// <summary>
        /// The field is initialized at construction whatever its position in the class, so every
        /// member above can use it.
        /// </summary>
        private readonly List<PropertyValuePair> _pairs = new List<PropertyValuePair>();
        #endregion
    }
}
