using System;

namespace Talnelio.Common.Security
{
    /// <summary>
    /// Describes a single security entity.
    /// </summary>
    public abstract class SecurityEntity : ICloneable, IComparable<SecurityEntity>
    {
        #region Fields

        /// <summary>
        /// Backing field for the Modified event, updated lock-free by the custom add and remove
        /// below.
        /// </summary>
        private EventHandler<SecurityEntityEventArgs> modifiedEvent;

        #endregion

        #region Constructors

        protected SecurityEntity() : this(null,null,null) { }

        protected SecurityEntity(string name, string displayName, string uid)
        {
            _name = name;
            _displayName = displayName;
            _uid = uid;
        }

        #endregion

        #region Events

        /// <summary>
        /// Subscribing retries with CompareExchange until no other thread has changed the handler
        /// list in between, so concurrent subscriptions are never lost.
        /// </summary>
        public event EventHandler<SecurityEntityEventArgs> Modified
        {
            add
            {
                EventHandler<SecurityEntityEventArgs> originalHandler;
                EventHandler<SecurityEntityEventArgs> combinedHandler;
                do
                {
                    originalHandler = modifiedEvent;
                    combinedHandler = (EventHandler<SecurityEntityEventArgs>)Delegate.Combine(originalHandler, value);
                } while (originalHandler != System.Threading.Interlocked.CompareExchange(ref modifiedEvent, combinedHandler, originalHandler));
            }

            // Removal uses the same retry loop; removing a handler that is not subscribed leaves
            // the list unchanged.
            remove
            {
                EventHandler<SecurityEntityEventArgs> originalHandler;
                EventHandler<SecurityEntityEventArgs> removedHandler;
                do
                {
                    originalHandler = modifiedEvent;
                    removedHandler = (EventHandler<SecurityEntityEventArgs>)Delegate.Remove(originalHandler, value);
                } while (originalHandler != System.Threading.Interlocked.CompareExchange(ref modifiedEvent, removedHandler, originalHandler));
            }
        }

        /// <summary>
        /// For cloning the entity!
        /// </summary>
        protected void ClearEvents()
        {
            modifiedEvent = null;
        }

        /// <summary>
        /// Raises the security entity modified.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="Talnelio.Common.Security.SecurityEntityEventArgs"/> instance containing the event data.</param>
        protected void RaiseSecurityEntityModified(object sender, SecurityEntityEventArgs e)
        {
            // The field is read twice, so a concurrent unsubscribe between the check and the call
            // could leave it null at the call.
            if (modifiedEvent != null)
                modifiedEvent(sender, e);
        }

        #endregion

        #region Properties


        string _name;
        public virtual string Name
        {
            get { return _name; }
            set
            {
                if (value != _name)
                {
                    _name = value;
                    RaiseSecurityEntityModified(this, new SecurityEntityEventArgs(this));

                }
            }
        }

        string _uid;
        public virtual string Uid
        {
            get { return _uid; }
            set
            {
                if (value != _uid)
                {
                    _uid = value;
                    RaiseSecurityEntityModified(this, new SecurityEntityEventArgs(this));

                }
            }
        }

        /// <summary>
        /// Gets or sets the display name. if DisplayName is not specified, the name will be returned.
        /// </summary>
        /// <value>The display name.</value>
        protected string _displayName;
        public virtual string DisplayName
        {
            get
            {
                // An empty or null display name falls back to Name, so DisplayName returns null
                // only when both are unset.
                return string.IsNullOrEmpty(_displayName) ? Name : _displayName;
            }
            set
            {
                // The raw field is compared, not the fallback, so setting DisplayName to the
                // current Name still stores it and raises the event.
                if (_displayName != value)
                {
                    _displayName = value;
                    RaiseSecurityEntityModified(this, new SecurityEntityEventArgs(this));

                }
            }
        }

        /// <summary>
        /// Returns a <see cref="T:System.String"/> that represents the current <see cref="T:System.Object"/>.
        /// </summary>
        /// <returns>
        /// A <see cref="T:System.String"/> that represents the current <see cref="T:System.Object"/>.
        /// </returns>
        public override string ToString()
        {
            // Shows just the display name when it adds nothing; for example, display "Admins" with
            // name "adm" gives "Admins (adm)".
            if (DisplayName == Name || string.IsNullOrEmpty(Name))
                return DisplayName;
            else
                return string.Format(
                    "{0} ({1})" 
                    , DisplayName
                    , Name
                    );
        }

        bool _isDeleted;
        /// <summary>
        /// Gets or sets a value indicating whether this instance is deleted.
        /// </summary>
        /// <value>
        /// 	<c>true</c> if this instance is deleted; otherwise, <c>false</c>.
        /// </value>
        public bool IsDeleted
        {
            get
            {
                return _isDeleted;
            }
            set
            {
                if (value == _isDeleted) return;
                _isDeleted = value;
                RaiseSecurityEntityModified(this, new SecurityEntityEventArgs(this));
            }
        }



        /// <summary>
        /// Gets or sets a value indicating whether this instance is dummy user.
        /// </summary>
        /// <value><c>true</c> if this instance is dummy user; otherwise, <c>false</c>.</value>
        public bool IsDummyUser
        {
            get { return _isDummyUser; }
            // Unlike the other setters, IsDummyUser and Id raise no Modified event.
            set { _isDummyUser = value; }
        }

        int _id;

        /// <summary>
        /// Gets or sets the id.
        /// </summary>
        /// <value>The id.</value>
        public int Id
        {
            get { return _id; }
            set { _id = value; }
        }


        bool _isDummyUser;

        #endregion

        #region Methods

        /// <summary>
        /// Creates a new object that is a copy of the current instance.
        /// </summary>
        /// <returns>
        /// A new object that is a copy of this instance.
        /// </returns>
        public object Clone()
        {
            // The clone has no subscribers and no Uid or Id, so it is treated as a new, unsaved
            // entity rather than a second handle to the same one.
            var entity = (SecurityEntity)MemberwiseClone();
            entity.ClearEvents();
            entity._uid = null;
            entity._id = 0;
            return entity;
        }

        #endregion

        #region Implementation of IComparable<SecurityEntity>

        public int CompareTo(SecurityEntity other)
        {
            if (other == null)
                return 1;

            // Ordering follows the ToString text, so entities with equal display text compare as
            // equal even when their Uids differ; any instance sorts after null.
            return string.Compare(ToString(), other.ToString());
        }

        #endregion
    }
}
