using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;

namespace Talnelio.Common.Security
{
    /// <summary>
    /// The handlers' view of the directory users and groups a reader or committer collected in an
    /// ADSecurityEntityCollectionSync: entities are looked up by SID and added to that same store.
    /// </summary>
    public class ADSecurityEntityCollection : IEnumerable
    {
        private readonly ADSecurityEntityCollectionSync _entities;

        private ADSecurityEntityCollection(ADSecurityEntityCollectionSync entities)
        {
            _entities = entities;
        }

        public static explicit operator ADSecurityEntityCollection(ADSecurityEntityCollectionSync entities)
        {
            return entities == null ? null : new ADSecurityEntityCollection(entities);
        }

        public int Count
        {
            get { return _entities.Count; }
        }

        public void Add(IADSecurityEntity entity)
        {
            _entities.Add(entity);
        }

        public void AddRange(IEnumerable<IADSecurityEntity> range)
        {
            _entities.AddRange(range);
        }

        public void Clear()
        {
            _entities.Clear();
        }

        /// <summary>
        /// The entity of that SID (case ignored), or null.
        /// </summary>
        public IADSecurityEntity GetBySid(string sid)
        {
            foreach (KeyValuePair<string, IADSecurityEntity> entity in _entities)
            {
                if (string.Equals(entity.Key, sid, StringComparison.OrdinalIgnoreCase))
                {
                    return entity.Value;
                }
            }
            return null;
        }

        /// <summary>
        /// Locks the shared store for a scan; SyncOut releases it.
        /// </summary>
        public void SyncIn()
        {
            Monitor.Enter(_entities);
        }

        public void SyncOut()
        {
            Monitor.Exit(_entities);
        }

        /// <summary>
        /// The entities as DictionaryEntry pairs (key: SID, value: the IADSecurityEntity).
        /// </summary>
        public IEnumerator GetEnumerator()
        {
            foreach (KeyValuePair<string, IADSecurityEntity> entity in _entities)
            {
                yield return new DictionaryEntry(entity.Key, entity.Value);
            }
        }
    }
}
