using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

namespace Talnelio.Common.Security
{
    /// <summary>
    /// Group is itself a SecurityEntity, so a group can be a member of another group; membership
    /// changes raise the same Modified event as property changes.
    /// </summary>
    public class Group : SecurityEntity, IEnumerable<SecurityEntity>, ICloneable
    {
        string description;

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="Group"/> class.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <param name="displayName">The display name.</param>
        /// <param name="description">The description.</param>
        /// <param name="uid">The UID.</param>
        public Group(string name, string displayName, string description, string uid)
            : this(name, displayName, description, uid, Enumerable.Empty<SecurityEntity>())
        {
            
        }


        /// <summary>
        /// Initializes a new instance of the <see cref="Group"/> class.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <param name="displayName">The display name.</param>
        /// <param name="description">The description.</param>
        /// <param name="uid">The UID.</param>
        /// <param name="members">The members.</param>
        public Group(string name, string displayName, string description, string uid, IEnumerable<SecurityEntity> members) : base(name, displayName, uid)
        {
            this.description = description;
            // Members are added as given, with no duplicate check, unlike AddEntity; a null
            // members sequence is not accepted by AddRange.
            _entities.AddRange(members);
        }

        /// <summary>
        /// Members are left out of XML serialization, so a deserialized group starts with an empty
        /// member list.
        /// </summary>
        [XmlIgnore]
        protected SecurityEntityCollection _entities = new SecurityEntityCollection();


        #endregion
        #region Properties

        /// <summary>
        /// Gets or sets the description.
        /// </summary>
        /// <value>The description.</value>
        public string Description
        {
          get { return description; }
          set
          {
            // Setting an equal value raises no event, so listeners fire only on a real change.
            if (value != description)
            {
              description = value;
              RaiseSecurityEntityModified(this, new SecurityEntityEventArgs(this));
            }
          }
        }



        #endregion

        #region Methods

        /// <summary>
        /// Adds the security entity.
        /// </summary>
        /// <param name="entity">The entity.</param>
        public void AddEntity(SecurityEntity entity)
        {
            // Adding an entity that is already a member does nothing and raises no event.
            if (!_entities.Contains(entity))
            {
                _entities.Add(entity);
                RaiseSecurityEntityModified(this, new SecurityEntityEventArgs(this));

            }
        }

        /// <summary>
        /// Removes the security entity.
        /// </summary>
        /// <param name="entity">The entity.</param>
        public void RemoveEntity(SecurityEntity entity)
        {
            // The event is raised only when something was actually removed.
            if (_entities.Remove(entity))
                RaiseSecurityEntityModified(this, new SecurityEntityEventArgs(this));
        }

        /// <summary>
        /// Sets the entities.
        /// 
        /// </summary>
        /// <param name="entities">The entities.</param>
        public void SetEntities(SecurityEntityCollection entities)
        {
            // Clear empties the old collection in place, so anyone still holding the earlier
            // Members reference sees it emptied, while the group moves on to a new copy.
            _entities.Clear();
            _entities = new SecurityEntityCollection(entities);
            // Raised on every call, even when the new set equals the old one.
            RaiseSecurityEntityModified(this, new SecurityEntityEventArgs(this));
        }

        public bool Contains(SecurityEntity entity)
        {
            return _entities.Contains(entity);
        }

        /// <summary>
        /// Gets how many entities are in this group
        /// </summary>
        public int Count { get { return _entities.Count; } }

        /// <summary>
        /// This returns the live collection; changes made through it bypass AddEntity and
        /// RemoveEntity and raise no Modified event.
        /// </summary>
        [XmlIgnore]
        public SecurityEntityCollection Members
        {
            get { return _entities; }
        }

        /// <summary>
        /// Creates a new object that is a copy of the current instance.
        /// </summary>
        /// <returns>
        /// A new object that is a copy of this instance.
        /// </returns>
        public new object Clone()
        {
            // The base clone drops handlers, Uid and Id; without a new collection here the copy
            // would share its member list with the original.
            var result = (Group)base.Clone();
            // Only the list is copied; the member entities themselves are shared between original
            // and clone.
            result._entities = new SecurityEntityCollection(_entities);
            return result;
        }


        #endregion

        #region Implementation of IEnumerable<SecurityEntity>

        IEnumerator<SecurityEntity> IEnumerable<SecurityEntity>.GetEnumerator()
        {
            return _entities.GetEnumerator();
        }

        #endregion

        #region Implementation of IEnumerable

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return _entities.GetEnumerator();
        }

        #endregion
    }
}
