using System;
using System.Collections.Generic;
using System.Linq;
using Talnelio.DE2.Common;
using Talnelio.Common;
using System.ComponentModel;

namespace Talnelio.DE2.BusinessLogic
{
    /// <summary>
    /// A generic collection of <c>InfoItemPropertySet</c> objects, 
    /// </summary>
    public class InfoItemPropertySetCollection : ICollection<InfoItemPropertySet>
    {

        protected string _name;
        protected string _description;
        protected InfoStore _infoStore;
        protected bool _readOnly;

        protected List<InfoItemPropertySet> _propertySets = new List<InfoItemPropertySet>(4);// init with a safe size

        public InfoItemPropertySetCollection()
        {

        }

        public InfoItemPropertySetCollection(InfoItemPropertySet propertySet)
        {
            if (propertySet != null)
                Add(propertySet);
        }
        public InfoItemPropertySetCollection(IEnumerable<InfoItemPropertySet> propertySets)
        {
            // Duplicate references are dropped, but unlike Add, neither the name check nor the
            // read-only check is applied.
            lock (this)
            {
                foreach (InfoItemPropertySet propertySet in propertySets)
                {
                    if (!Contains(propertySet))
                        _propertySets.Add(propertySet);
                }
            }
        }

        /// <summary>
        /// Adds a InfoItemPropertySet to the collection when all items are known
        /// </summary>
        /// <param name="propertySet">the InfoItemPropertySet</param>
        public void Add(InfoItemPropertySet propertySet)
        {
            if (propertySet == null)
                throw new ArgumentNullException("propertySet");
            lock (this)
            {
                if (_readOnly)
                    throw new InvalidOperationException("Cannot add property set to a read-only property set collection.");

                // Name uniqueness here is case-sensitive, although a set's own column lookup
                // ignores case.
                if (_propertySets.Count > 0  && _propertySets.AsParallel().Any(existingPropertySet => propertySet.Name == existingPropertySet.Name))
                    throw new ArgumentException(StringResourceManager.Instance[StringResource.Strings.ErrItemAlreadyExists], "propertySet");
                _propertySets.Add(propertySet);
            }
        }
        public bool Remove(InfoItemPropertySet propertySet)
        {
            lock (this)
            {
                if (_readOnly)
                    throw new InvalidOperationException("Cannot remove a property set from a read-only property set collection.");
                return _propertySets.Remove(propertySet);
            }
        }

        /// <summary>
        /// Tests whether a given <c>InfoItemPropertySet</c> is a member of one of the items in the collection
        /// </summary>
        public bool Contains(InfoItemPropertySet propertySet)
        {
            return _propertySets.Contains(propertySet);
        }

        internal bool EqualsPropertySetCollection(object obj)
        {
            if (obj == this)
            {
                return true;
            }
            InfoItemPropertySetCollection propertySetCollection = obj as InfoItemPropertySetCollection;
            if (propertySetCollection == null)
            {
                return false;
            }
            if (propertySetCollection.Count != this.Count)
            {
                return false;
            }
            if (propertySetCollection.InfoStore != this.InfoStore)
            {
                return false;
            }
            for (int nCount = 0; nCount < this.Count; nCount++)
            {
                if (!propertySetCollection.Contains(this[nCount]))
                {
                    return false;
                }
            }
            return true;

        }

        /// <summary>
        /// Clears all references from and to the current collection.
        /// </summary>
        public void Clear()
        {
            _propertySets.Clear();
        }


        /// <summary>
        /// Returns The number of InfoItemPropertySet objects that exist in this collection
        /// </summary>
        public int Count
        {
            get { return _propertySets.Count; }
        }

        public void CopyTo(InfoItemPropertySet[] array, int index)
        {
            _propertySets.CopyTo(array, index);
        }

        #region ICollection<InfoItemPropertySet> Members

        IEnumerator<InfoItemPropertySet> IEnumerable<InfoItemPropertySet>.GetEnumerator()
        {
            return _propertySets.GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return _propertySets.GetEnumerator();
        }

        #endregion
        /// <summary>
        /// Returns the name of the collection type (not the specific collection instance!!!)
        /// I.e all InfoItemPropertySetCollection objects have the same name
        /// </summary>
        public string Name
        {
            get { return _name; }
        }
        /// <summary>
        /// Returns the description of the collection type (not the specific collection instance!!!)
        /// I.e all InfoItemPropertySetCollection objects have the same description
        /// </summary>
        public string Description
        {
            get { return _description; }
        }
        /// <summary>
        /// Allows the access to an InfoItemPropertySet with a specific name.
        /// If the set does not exists, the result will be null
        /// </summary>
        /// <param name="setName"></param>
        /// <returns></returns>
        public InfoItemPropertySet this[string setName]
        {
            get
            {
                lock (this)
                {
                    // Returns the first set whose name matches case-sensitively, or null.
                    return _propertySets.FirstOrDefault(propertySet => propertySet.Name == setName);
                }
            }
        }
        /// <summary>
        /// Allows the access to an InfoItemPropertySet by its index (position) within the collection.
        /// If the index is out of range, the result is null.
        /// </summary>
        /// <param name="index"></param>
        /// <returns></returns>
        public InfoItemPropertySet this[int index]
        {
            get
            {
                // Only indexes past the end give null. A negative index throws from the list.
                if (index >= _propertySets.Count)
                {
                    return null;
                }
                return _propertySets[index];
            }
        }

        /// <summary>
        /// Returns the InfoStore which this collection (and all its associated sets) has
        /// been associated with.
        /// </summary>
        public InfoStore InfoStore
        {
            get
            {
                return _infoStore;
            }
        }

        public InfoStore BaseInfoStore
        {
            get
            {
                // This cast throws when the store is not a PropertiesInfoStore, including when it
                // is null.
                return ((PropertiesInfoStore)_infoStore).BaseInfoStore;
            }
        }
        /// <summary>
        /// Returns whether this a read only collection
        /// </summary>
        public bool IsReadOnly
        {
            get
            {
                return _readOnly;
            }
        }

        /// <summary>
        /// Returns a new read-only property set collection with the same content as the
        /// given property set collection.
        /// </summary>
        /// <param name="collection">The property set collection from which to create a read only version</param>
        /// <returns>A read-only version of the given collection</returns>
        public static InfoItemPropertySetCollection ReadOnly(InfoItemPropertySetCollection collection)
        {
            if (collection == null)
                throw new ArgumentNullException("collection");
            lock (collection)
            {
                // MemberwiseClone shares the store and name. The list is replaced so later changes
                // to the source do not show in the read-only copy, but the sets themselves are
                // shared.
                InfoItemPropertySetCollection retVal = (InfoItemPropertySetCollection)collection.MemberwiseClone();
                retVal._readOnly = true;
                retVal._propertySets = new List<InfoItemPropertySet>();
                foreach (InfoItemPropertySet propertySet in collection._propertySets)
                {
                    retVal._propertySets.Add(propertySet);
                }
                return retVal;
            }
        }
    }
}
