/*
 * Keeps a list of SecurityEntity objects and raises Modified, with the collection itself as the
 * argument, after Add, either AddRange, Clear, or a Remove that actually removed an item. These
 * members hide the List<T> ones with "new" instead of overriding them, so calls made through a
 * List<SecurityEntity> or IList reference, and members such as Insert, RemoveAt or the integer
 * indexer setter, change the list without raising the event. Lookups find entities by name or Uid,
 * filter by subtype, and compare two collections without regard to order.
 */
namespace Talnelio.Common.Security
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// Collection for SecurityEntity.
    /// </summary>
    public class SecurityEntityCollection : List<SecurityEntity>
    {
        /// <summary>
        /// Модифицировалась ли коллекция.
        /// </summary>
        public event EventHandler<SecurityEntityCollectionEventArgs> Modified;

        /// <summary>
        /// Initializes a new instance of the SecurityEntityCollection class.
        /// </summary>
        public SecurityEntityCollection()
        {
        }

        public SecurityEntityCollection(IEnumerable<SecurityEntity> collection)
            : base(collection)
        {
        }

        public SecurityEntityCollection(IEnumerable entities)
        {
            // Each element is cast to SecurityEntity, so a non-null element of another type throws
            // InvalidCastException. Add is called here, but no handler can be attached yet, so
            // Modified fires for no one.
            foreach (SecurityEntity entity in entities)
            {
                Add(entity);
            }
        }

        public SecurityEntityCollection(SecurityEntity entity)
            : base(1)
        {
            Add(entity);
        }

        public SecurityEntityCollection(int capacity)
            : base(capacity)
        {
        }

        /// <summary>
        /// Вызывает событие Modified.
        /// </summary> 
        private void OnModified()
        {
            if (Modified != null)
            {
                Modified(this, new SecurityEntityCollectionEventArgs(this));
            }
        }

        public new void Add(SecurityEntity entity)
        {
            base.Add(entity);
            OnModified();
        }

        /// <summary>
        /// Items go through base.Add, so Modified fires once after the whole range instead of once
        /// per item; an empty sequence still fires it once.
        /// </summary>
        public void AddRange(IEnumerable<SecurityEntity> entities)
        {
            if (entities == null)
            {
                throw new ArgumentNullException("entities");
            }

            foreach (SecurityEntity entity in entities)
            {
                base.Add(entity);
            }

            OnModified();
        }

        /// <summary>
        /// Same as the overload above, for sequences typed as a subclass of SecurityEntity.
        /// </summary>
        public void AddRange<T>(IEnumerable<T> entities) where T : SecurityEntity
        {
            if (entities == null)
            {
                throw new ArgumentNullException("entities");
            }

            foreach (SecurityEntity entity in entities)
            {
                base.Add(entity);
            }

            OnModified();
        }

        public new bool Remove(SecurityEntity entity)
        {
            // List.Remove matches by Equals and removes only the first match; the event fires only
            // when it returns true.
            bool result = base.Remove(entity);
            if (result)
            {
                OnModified();
            }

            return result;
        }

        public new void Clear()
        {
            base.Clear();
            OnModified();
        }

        /// <summary>
        /// Returns the first entity whose Name matches ignoring case under the current culture, or
        /// null. Unlike FindEntityByName, neither side is trimmed, so an entity named " Admins " is
        /// not found by "admins" here.
        /// </summary>
        public SecurityEntity this[string entityName]
        {
            get
            {
                foreach (SecurityEntity entity in this)
                {
                    if (string.Compare(entity.Name, entityName, true) == 0)
                    {
                        return entity;
                    }
                }

                return null;
            }
        }

        /// <summary>
        /// Matching uses Contains, so the count of each item is not compared: [a, a, b] and [a, b,
        /// b] have equal Count and each contains every item of the other, giving true.
        /// </summary>
        public bool IsEqual(SecurityEntityCollection otherEntities)
        {
            if (Count != otherEntities.Count)
            {
                return false;
            }

            foreach (SecurityEntity entity in this)
            {
                if (!otherEntities.Contains(entity))
                {
                    return false;
                }
            }

            foreach (SecurityEntity entity in otherEntities)
            {
                if (!Contains(entity))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Both properties are fixed at false and are not tied to any locking or write protection.
        /// </summary>
        public bool IsSynchronized
        {
            get { return false; }
        }

        public bool IsReadOnly
        {
            get { return false; }
        }

        /// <summary>
        /// The entity's Name is trimmed but the argument is not, and the comparison ignores case
        /// under the invariant culture, so " Admins " matches "admins" but not " admins".
        /// </summary>
        public SecurityEntity FindEntityByName(string name)
        {
            foreach (SecurityEntity entity in this)
            {
                if (string.Compare(entity.Name.Trim(), name, StringComparison.InvariantCultureIgnoreCase) == 0)
                {
                    return entity;
                }
            }

            return null;
        }

        /// <summary>
        /// Uses ordinal string equality, so the match is case-sensitive; a null uid matches an
        /// entity whose Uid is null.
        /// </summary>
        public SecurityEntity FindEntityByUid(string uid)
        {
            foreach (SecurityEntity entity in this)
            {
                if (entity.Uid == uid)
                {
                    return entity;
                }
            }

            return null;
        }

        /// <summary>
        /// Получает все объекты, относящиеся к требуемому подтипу.
        /// </summary>
        /// <typeparam name="T">Подтип SecurityEntity.</typeparam>
        /// <returns>Коллекция объектов подтипа.</returns>
        public IEnumerable<T> GetOfType<T>() where T : SecurityEntity
        {
            // Runs lazily on enumeration, so changing the list while the result is being
            // enumerated throws InvalidOperationException from the List enumerator.
            foreach (var entity in this)
            {
                if (entity is T)
                {
                    yield return (T)entity;
                }
            }
        }
    }
}
