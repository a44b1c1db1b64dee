/*
 * Groups ACE option sets by their security entity in a one-to-many map, and can refuse a second
 * entry for the same entity. Entries are exposed as a read-only list per entity, or as one flat
 * enumeration across all entities.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Talnelio.Common.Collection;
using Talnelio.Common.Security;

namespace Talnelio.DE2.BusinessLogic.Security
{
    public class AceOptionsCollection : ICollection
    {
        private readonly OneToListMap<SecurityEntity, AceOptions> _aces = new OneToListMap<SecurityEntity, AceOptions>();
        /// <summary>
        /// When false, Add throws on a second entry for an entity that already has one.
        /// </summary>
        private readonly bool _allowMultipleEntriesForSingleEntity;

        public AceOptionsCollection(bool allowMultipleEntriesForSingleEntity)
        {
            _allowMultipleEntriesForSingleEntity = allowMultipleEntriesForSingleEntity;
        }

        public void Add(AceOptions aceOptions)
        {
            // A null entry is ignored rather than stored.
            if (aceOptions == null) return;

            // A key with an empty list still counts as free, so the check needs both the key and a
            // non-zero count.
            if (_aces.ContainsKey(aceOptions.Entity) && _aces[aceOptions.Entity].Count > 0 && !_allowMultipleEntriesForSingleEntity)
            {
                throw new ArgumentException("Collection already contain an entry for that entity", "aceOptions");
            }

            _aces.AddValue(aceOptions.Entity, aceOptions);
        }

        public ReadOnlyCollection<AceOptions> this[SecurityEntity entity]
        {
            get
            {
                if (entity == null)
                {
                    throw new ArgumentNullException("entity");
                }
                return _aces.GetValuesCollection(entity);
            }
        }

        public SecurityRoleCollection RolesToCreate { get; set; }

        #region ICollection Members

        /// <summary>
        /// Walks each entity's list in turn and yields its entries, so entries of one entity come
        /// out together.
        /// </summary>
        public IEnumerator GetEnumerator()
        {
            foreach (IList<AceOptions> col in _aces.ValuesCollections)
            {
                IEnumerator enumerator = col.GetEnumerator();
                while (enumerator.MoveNext())
                {
                    yield return enumerator.Current;
                }
            }
        }

        public bool IsSynchronized
        {
            get { return false; }
        }

        public int Count
        {
            get { return _aces.Count; }
        }

        public void CopyTo(Array array, int index)
        {

        }

        public object SyncRoot
        {
            get { return null; }
        }

        #endregion
    }
}
