using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using Talnelio.Common;
using Talnelio.Common.Collection;
using Talnelio.Common.Security;
using Talnelio.DE2.Common;
using Talnelio.DE2.BusinessLogic.Reports;

namespace Talnelio.DE2.BusinessLogic.Security
{
	public abstract class InfoStoreSecurity : IDisposable
	{
		#region Enums

		protected const string DefaultUserSid = "0506BB13-2628-4E11-ABB0-19E97F97CDB3";

		#endregion

		#region Fields

		/// <summary>
		/// <see cref="InfoStore"/> where security belongs.
		/// </summary>
		protected readonly InfoStore _infoStore;

		/// <summary>
		/// Caches a <see cref="Users"/> for every call.
		/// Clears cachce whenever entities list is being modified.
		/// </summary>
		private UserCollection _usersCache;

		///<summary>
		/// Stores flag if source platform supports both Grants and Denies.
		///</summary>
		private readonly bool _supportsDeny;

		/// <summary>
		/// Indicates if object is initializing and needed for lazy initialization.
		/// </summary>
		protected readonly bool _isInitializing;

		/// <summary>
		/// Indicates if custom permissions should be able to be added.
		/// If set to false, then the list of permissions will be readonly.
		/// </summary>
		private readonly bool _allowCustomizedPermissions;

		/// <summary>
		/// Indicates if custom roles should be able to be added.
		/// If set to false, then the list of roles will be readonly.
		/// </summary>
		private readonly bool _allowCustomizedRoles;

		private bool _isClearing;

        /// <summary>
        /// Name of default 'Guest' group.
        /// </summary>
        public const string GroupNameGuest = "Guest";

        /// <summary>
        /// Name of default 'Reader' group.
        /// </summary>
        public const string GroupNameReader = "Reader";

        /// <summary>
        /// Name of default 'Contributor' group.
        /// </summary>
        public const string GroupNameContributor = "Contributor";

        /// <summary>
        /// Name of default 'Designer' group.
        /// </summary>
        public const string GroupNameWebDesigner = "Web Designer";

        /// <summary>
        /// Name of default 'Administrator' group.
        /// </summary>
        public const string GroupNameAdministrator = "Administrator";

		#endregion Fields

		#region Constructors

		protected InfoStoreSecurity(InfoStore infoStore, bool supportsDeny)
			: this(infoStore, supportsDeny, false, false)
		{
		} // end of .ctor()

		protected InfoStoreSecurity(InfoStore infoStore, bool supportsDeny, bool allowCustomizedPermissions)
			: this(infoStore, supportsDeny, allowCustomizedPermissions, false)
		{
		} // end of .ctor()

		protected InfoStoreSecurity(InfoStore infoStore, bool supportsDeny, bool allowCustomizedPermissions, bool allowCustomizedRoles)
		{
			// Raised while the abstract initializers run, so that AddPermission and AddRole accept
			// entries even when customization is off. Those initializers run before the derived
			// constructor body, so they must not rely on derived-class fields being set.
			_isInitializing = true;

			if (infoStore == null)
				throw new ArgumentNullException("infoStore");

			_infoStore = infoStore;
			_supportsDeny = supportsDeny;
			_allowCustomizedPermissions = allowCustomizedPermissions;
			_allowCustomizedRoles = allowCustomizedRoles;

			InitializeSecurityPermissions();
			InitializeSecurityRoles();

			// Registered only once the initializers have succeeded. DisposeEvents detaches it, and
			// Dispose does not.
			infoStore.InfoItemRemoved += infoStore_InfoItemRemoved;

			_isInitializing = false;
		} // end of .ctor()

		protected readonly ConcurrentDictionary<string, SecurityEntity> _uidToEntity = new ConcurrentDictionary<string, SecurityEntity>(StringComparer.OrdinalIgnoreCase);

		protected readonly ConcurrentDictionary<string, SecurityEntity> _userNameToEntity = new ConcurrentDictionary<string, SecurityEntity>(StringComparer.OrdinalIgnoreCase);

		protected readonly ConcurrentDictionary<string, SecurityEntity> _groupNameToEntity = new ConcurrentDictionary<string, SecurityEntity>(StringComparer.OrdinalIgnoreCase);

		private readonly Dictionary<int, SecurityEntity> _idToEntity = new Dictionary<int, SecurityEntity>();

		protected readonly Dictionary<Type, SecurityPermissionCollection> _itemTypeToPermissions = new Dictionary<Type, SecurityPermissionCollection>();

		private readonly Dictionary<Type, SecurityRoleCollection> _itemTypeToRoles = new Dictionary<Type, SecurityRoleCollection>();

		private readonly Dictionary<InfoItem, AccessControlList> _itemToAccessControl = new Dictionary<InfoItem, AccessControlList>();

		protected readonly Dictionary<InfoItem, SecurityEntityCollection> _itemToSecurityEntities = new Dictionary<InfoItem, SecurityEntityCollection>();

		protected readonly Dictionary<InfoItem, List<SecurityRole>> _itemToSecurityRoles = new Dictionary<InfoItem, List<SecurityRole>>();

		private readonly Dictionary<SecurityPermission, InfoItem> _securityRoleToItem = new Dictionary<SecurityPermission, InfoItem>();

		protected readonly Hashtable _itemToUsersCache = new Hashtable();

		protected readonly Dictionary<SecurityEntity, InfoItem> _securityEntityToItem = new Dictionary<SecurityEntity, InfoItem>();

		protected List<PermissionMapping> _permissionsMappings = new List<PermissionMapping>(1);

		private readonly List<SecurityEntityMapping> _entitiesMappings = new List<SecurityEntityMapping>(1);

		private readonly List<SecurityGroupsMapping> _groupsMappings = new List<SecurityGroupsMapping>(1);

		public List<string> DeletedUsers = new List<string>();

		public List<string> DummyUsers = new List<string>();

		public static readonly User DefaultUser = new User("Default User", "!<Default>!", "0506BB13-2628-4E11-ABB0-19E97F97CDB3");

		#endregion

		private void infoStore_InfoItemRemoved(object sender, InfoItemModifiedEventArgs e)
		{
			// Read before any cleanup, because the removal steps below may change the item's
			// state.
			bool inheritedSecurity = e.Item.InheritSecurity;

			// Remove ACL
			if (this[e.Item] != null)
				RemoveAccessControlList(e.Item);

			// Remove Item (and linked) Security Entities
			if (e.Item.Parent == null || !e.Item.Parent.Children.Contains(e.Item))
			{
				// Security entities and roles are dropped permanently only when the item is really
				// gone from its parent. An item still listed in its parent's Children keeps them.
				RemoveAllItemSecurityEntities(e.Item, inheritedSecurity, true);
				RemoveAllItemSecurityRoles(e.Item, true);
			}
		}

        public virtual bool IsGlobalEntity(SecurityEntity entity)
        {
            return true;
        }

		#region Public Properties

		/// <summary>
		/// Gets collection of users.
		/// Creates it for the first time if it wasn't before.
		/// </summary>
		public UserCollection Users
		{
			get
			{
				// The cache is reset only in AddEntity and RemoveEntity. Adding users to the
				// returned collection affects every later caller until the next reset.
				if (_usersCache != null)
					return _usersCache;

				UserCollection users = new UserCollection(_uidToEntity.Values.AsParallel().OfType<User>());

				_usersCache = users;

				return _usersCache;
			}
		} // end of Users

		/// <summary>
		/// Gets collection of groups.
		/// </summary>
		public GroupCollection Groups
		{
			get
			{
				// Unlike Users, this is rebuilt on every call.
				return new GroupCollection(_uidToEntity.Values.AsParallel().OfType<Group>());
			}
		} // end of Groups


        /// <summary>
		/// Gets collection of security entities.
		/// </summary>
		public SecurityEntityCollection Entities
		{
			get
			{
				return new SecurityEntityCollection(_uidToEntity.Values);
			}
		} // end of Entities

        /// <summary>
        /// Gets collection of login names of all enries.
        /// </summary>
        public IEnumerable<string> EntitiesLoginName
        {
            get
            {
                return _uidToEntity.Values.AsParallel().Select(entity => entity.Name);
            }
        } // end of EntitiesLoginName

		public IEnumerable<string> GetAllEntitiesNames(InfoItem item)
		{
			return GetAllEntities(item, false).Where(user => !DummyUsers.Contains(user.Name)).Select(entity => entity.Name);
		}

		public IEnumerable<SecurityEntity> GetAllUserEntities(InfoItem item)
		{
			return GetAllEntities(item, true);
		}

		public virtual IEnumerable<SecurityEntity> GetAllEntities(InfoItem item, bool userOnly)
		{
			// With a null item all global entities are yielded twice, once here and once by the
			// loop below, and the parent walk is then skipped.
			if (item == null)
			{
				foreach (var securityEntity in Entities)
				{
					yield return securityEntity;
				}
			}

			foreach (var securityEntity in Entities)
			{
				if (!userOnly || securityEntity is User)
				{
					yield return securityEntity;
				}
			}
			// Then yields item-scoped entities for the item and each ancestor, nearest first.
			// Duplicates across levels are not filtered.
			while (item != null)
			{
				SecurityEntityCollection entities = GetItemSecurityEntities(item);
				if (entities != null && entities.Count > 0)
				{
					foreach (var entity in entities)
					{
						yield return entity;
					}
				}

				item = item.Parent;
			}
		}

		#endregion

		public event EventHandler<SecurityEntityEventArgs> EntityAdded;

		public event EventHandler<SecurityEntityEventArgs> EntityModified;

		public event EventHandler<SecurityEntityEventArgs> EntityRemoved;

		public event EventHandler<AccessControlListEventArgs> AccessControlListAdded;

		public event EventHandler<AccessControlListEventArgs> AccessControlListModified;

		public event EventHandler<AccessControlListEventArgs> AccessControlListRemoved;

		public event EventHandler<AccessControlListEntryEventArgs> AccessControlListEntryAdded;

		public event EventHandler<AccessControlListEntryEventArgs> AccessControlListEntryRemoved;

		public event EventHandler<SecurityPermissionEventArgs> SecurityPermissionAdded;

		public event EventHandler<SecurityPermissionEventArgs> SecurityPermissionModified;

		public event EventHandler<SecurityPermissionEventArgs> SecurityPermissionRemoved;

		public event EventHandler<SecurityPermissionEventArgs> SecurityRoleAdded;

		public event EventHandler<SecurityPermissionEventArgs> SecurityRoleModified;

		public event EventHandler<SecurityPermissionEventArgs> SecurityRoleRemoved;

		public event EventHandler<ItemSecurityRoleEventArgs> ItemSecurityRoleAdded;

		public event EventHandler<ItemSecurityRoleEventArgs> ItemSecurityRoleModified;

		public event EventHandler<ItemSecurityRoleEventArgs> ItemSecurityRoleRemoved;

		public event EventHandler<ItemSecurityEntityEventArgs> ItemEntitiesAdded;

		public event EventHandler<ItemSecurityEntityEventArgs> ItemEntitiesModified;

		public event EventHandler<ItemSecurityEntityEventArgs> ItemEntitiesRemoved;

		public event EventHandler<SecurityEntityMappingEventArgs> SecurityEntityMappingAdded;

		public event EventHandler<SecurityEntityMappingEventArgs> SecurityEntityMappingModified;

		public event EventHandler<SecurityEntityMappingEventArgs> SecurityEntityMappingRemoved;

		public event EventHandler<SecurityEntityPairEventArgs> SecurityEntityPairAdded;

		public event EventHandler<SecurityEntityPairEventArgs> SecurityEntityPairRemoved;

		public event EventHandler<SecurityGroupsMappingEventArgs> SecurityGroupsMappingAdded;

		public event EventHandler<SecurityGroupsMappingEventArgs> SecurityGroupsMappingModified;

		public event EventHandler<SecurityGroupsMappingEventArgs> SecurityGroupsMappingRemoved;

		public event EventHandler<SecurityGroupPairEventArgs> SecurityGroupPairAdded;

		public event EventHandler<SecurityGroupPairEventArgs> SecurityGroupPairRemoved;

		public event EventHandler<PermissionMappingEventArgs> PermissionMappingAdded;

		public event EventHandler<PermissionMappingEventArgs> PermissionMappingModified;

		public event EventHandler<PermissionMappingEventArgs> PermissionMappingRemoved;

		public event EventHandler<PermissionMappingEntryEventArgs> PermissionMappingEntryAdded;

		public event EventHandler<PermissionMappingEntryEventArgs> PermissionMappingEntryRemoved;

		protected void RaiseAccessControlListAdded(object sender, AccessControlListEventArgs e)
		{
			if (AccessControlListAdded != null)
				AccessControlListAdded(sender, e);
		} // end of RaiseAccessControlListAdded()

		protected void RaiseAccessControlListModified(object sender, AccessControlListEventArgs e)
		{
			if (AccessControlListModified != null)
				AccessControlListModified(sender, e);
		} // end of RaiseAccessControlListModified()

		protected void RaiseAccessControlListRemoved(object sender, AccessControlListEventArgs e)
		{
			if (AccessControlListRemoved != null)
				AccessControlListRemoved(sender, e);
		} // end of RaiseAccessControlListRemoved()

		protected void RaiseAccessControlListEntryAdded(object sender, AccessControlListEntryEventArgs e)
		{
			if (AccessControlListEntryAdded != null)
				AccessControlListEntryAdded(sender, e);
		} // end of RaiseAccessControlListEntryAdded()

		protected void RaiseAccessControlListEntryRemoved(object sender, AccessControlListEntryEventArgs e)
		{
			if (AccessControlListEntryRemoved != null)
				AccessControlListEntryRemoved(sender, e);
		} // end of RaiseAccessControlListEntryRemoved()

		protected void RaiseSecurityPermissionAdded(object sender, SecurityPermissionEventArgs e)
		{
			if (SecurityPermissionAdded != null)
				SecurityPermissionAdded(sender, e);
		} // end of RaiseSecurityPermissionAdded()

		protected void RaiseSecurityPermissionModified(object sender, SecurityPermissionEventArgs e)
		{
			if (SecurityPermissionModified != null)
				SecurityPermissionModified(sender, e);
		} // end of RaiseSecurityPermissionModified()

		protected void RaiseSecurityPermissionRemoved(object sender, SecurityPermissionEventArgs e)
		{
			if (SecurityPermissionRemoved != null)
				SecurityPermissionRemoved(sender, e);
		} // end of RaiseSecurityPermissionRemoved()

		protected void RaiseSecurityRoleAdded(object sender, SecurityPermissionEventArgs e)
		{
			if (SecurityRoleAdded != null)
				SecurityRoleAdded(sender, e);
		} // end of RaiseSecurityRoleAdded()

		protected void RaiseSecurityRoleModified(object sender, SecurityPermissionEventArgs e)
		{
			if (SecurityRoleModified != null)
				SecurityRoleModified(sender, e);
		} // end of RaiseSecurityRoleModified()

		protected void RaiseSecurityRoleRemoved(object sender, SecurityPermissionEventArgs e)
		{
			if (SecurityRoleRemoved != null)
				SecurityRoleRemoved(sender, e);
		} // end of RaiseSecurityRoleRemoved()

		protected void RaiseItemSecurityRoleAdded(object sender, ItemSecurityRoleEventArgs e)
		{
			if (ItemSecurityRoleAdded != null)
				ItemSecurityRoleAdded(sender, e);
		} // end of RaiseItemSecurityRoleAdded()

		protected void RaiseItemSecurityRoleRemoved(object sender, ItemSecurityRoleEventArgs e)
		{
			if (ItemSecurityRoleRemoved != null)
				ItemSecurityRoleRemoved(sender, e);
		} // end of RaiseItemSecurityRoleRemoved()

		protected void RaiseItemSecurityRoleModified(object sender, ItemSecurityRoleEventArgs e)
		{
			if (ItemSecurityRoleModified != null)
				ItemSecurityRoleModified(sender, e);
		} // end of RaiseItemSecurityRoleModified()

		protected void RaiseEntityAdded(object sender, SecurityEntityEventArgs e)
		{
			if (EntityAdded != null)
				EntityAdded(sender, e);
		} // end of RaiseEntityAdded()

		protected void RaiseEntityRemoved(object sender, SecurityEntityEventArgs e)
		{
			if (EntityRemoved != null)
				EntityRemoved(sender, e);
		} // end of RaiseEntityRemoved()

		protected void RaiseEntityModified(object sender, SecurityEntityEventArgs e)
		{
			if (EntityModified != null)
				EntityModified(sender, e);
		} // end of RaiseEntityModified()

		private void OnAclEntryAdded(object sender, AccessControlListEntryEventArgs e)
		{
			RaiseAccessControlListEntryAdded(sender, e);
		} // end of OnAclEntryAdded()

		private void OnAclEntryRemoved(object sender, AccessControlListEntryEventArgs e)
		{
			RaiseAccessControlListEntryRemoved(sender, e);
		} // end of OnAclEntryRemoved(


		protected void RaiseItemSecurityEntityAdded(object sender, ItemSecurityEntityEventArgs e)
		{
			if (ItemEntitiesAdded != null)
				ItemEntitiesAdded(sender, e);
		} // end of RaiseItemSecurityEntityAdded()

		protected void RaiseItemSecurityEntityModified(object sender, ItemSecurityEntityEventArgs e)
		{
			if (ItemEntitiesModified != null)
				ItemEntitiesModified(sender, e);
		} // end of RaiseItemSecurityEntityModified()

		protected void RaiseItemSecurityEntityRemoved(object sender, ItemSecurityEntityEventArgs e)
		{
			if (ItemEntitiesRemoved != null)
				ItemEntitiesRemoved(sender, e);
		} // end of RaiseItemSecurityEntityRemoved()

		protected void RaiseSecurityEntityMappingAdded(object sender, SecurityEntityMappingEventArgs e)
		{
			if (SecurityEntityMappingAdded != null)
				SecurityEntityMappingAdded(sender, e);
		} // end of RaiseSecurityEntityMappingAdded()

		protected void RaiseSecurityEntityMappingModified(object sender, SecurityEntityMappingEventArgs e)
		{
			if (SecurityEntityMappingModified != null)
				SecurityEntityMappingModified(sender, e);
		} // end of RaiseSecurityEntityMappingModified()

		protected void RaiseSecurityEntityMappingRemoved(object sender, SecurityEntityMappingEventArgs e)
		{
			if (SecurityEntityMappingRemoved != null)
				SecurityEntityMappingRemoved(sender, e);
		} // end of RaiseSecurityEntityMappingRemoved()

		protected void RaiseSecurityEntityPairAdded(object sender, SecurityEntityPairEventArgs e)
		{
			if (SecurityEntityPairAdded != null)
				SecurityEntityPairAdded(sender, e);
		} // end of RaiseSecurityEntityPairAdded()

		protected void RaiseSecurityEntityPairRemoved(object sender, SecurityEntityPairEventArgs e)
		{
			if (SecurityEntityPairRemoved != null)
				SecurityEntityPairRemoved(sender, e);
		} // end of RaiseSecurityEntityPairRemoved()

		protected void RaiseSecurityGroupsMappingAdded(object sender, SecurityGroupsMappingEventArgs e)
		{
			if (SecurityGroupsMappingAdded != null)
				SecurityGroupsMappingAdded(sender, e);
		} // end of RaiseSecurityGroupsMappingAdded()

		protected void RaiseSecurityGroupsMappingModified(object sender, SecurityGroupsMappingEventArgs e)
		{
			if (SecurityGroupsMappingModified != null)
				SecurityGroupsMappingModified(sender, e);
		} // end of RaiseSecurityGroupsMappingModified()

		protected void RaiseSecurityGroupsMappingRemoved(object sender, SecurityGroupsMappingEventArgs e)
		{
			if (SecurityGroupsMappingRemoved != null)
				SecurityGroupsMappingRemoved(sender, e);
		} // end of RaiseSecurityGroupsMappingRemoved()

		protected void RaiseSecurityGroupsPairAdded(object sender, SecurityGroupPairEventArgs e)
		{
			if (SecurityGroupPairAdded != null)
				SecurityGroupPairAdded(sender, e);
		} // end of RaiseSecurityGroupsPairAdded()

		protected void RaiseSecurityGroupsPairRemoved(object sender, SecurityGroupPairEventArgs e)
		{
			if (SecurityGroupPairRemoved != null)
				SecurityGroupPairRemoved(sender, e);
		} // end of RaiseSecurityGroupsPairRemoved()

		protected void RaisePermissionMappingAdded(object sender, PermissionMappingEventArgs e)
		{
			if (PermissionMappingAdded != null)
				PermissionMappingAdded(sender, e);
		} // end of RaisePermissionMappingAdded()

		protected void RaisePermissionMappingModified(object sender, PermissionMappingEventArgs e)
		{
			if (PermissionMappingModified != null)
				PermissionMappingModified(sender, e);
		} // end of RaisePermissionMappingModified()

		protected void RaisePermissionMappingRemoved(object sender, PermissionMappingEventArgs e)
		{
			if (PermissionMappingRemoved != null)
				PermissionMappingRemoved(sender, e);
		} // end of RaisePermissionMappingRemoved()


		protected void RaisePermissionMappingEntryAdded(object sender, PermissionMappingEntryEventArgs e)
		{
			if (PermissionMappingEntryAdded != null)
				PermissionMappingEntryAdded(sender, e);
		} // end of RaisePermissionMappingEntryAdded()


		protected void RaisePermissionMappingEntryRemoved(object sender, PermissionMappingEntryEventArgs e)
		{
			if (PermissionMappingEntryRemoved != null)
				PermissionMappingEntryRemoved(sender, e);
		} // end of RaisePermissionMappingEntryRemoved()


		#region Abstract Methods

		protected abstract void InitializeSecurityPermissions();

		protected abstract void InitializeSecurityRoles();

		/// <summary>
		/// Determines whether the specified item has security definitions or not. (Many deployments do not need to iterate on security properties of the item)
		/// </summary>
		/// <param name="item">The item.</param>
		/// <returns>
		///   <c>true</c> if the specified item has security definitions; otherwise, <c>false</c>.
		/// </returns>
		public abstract bool HasSecurityDefinitions(InfoItem item);

		#endregion

		#region Public Methods

		/// <summary>
		/// Clears security stored for this object.
		/// </summary>
		public void Clear()
		{
			// Lets RemovePermission pass its customization guard while everything is torn down.
			_isClearing = true;

			#region AccessControlLists

			// Each dictionary is copied first, because the Remove* calls below modify the
			// originals during iteration.
			Dictionary<InfoItem, AccessControlList> acls = new Dictionary<InfoItem, AccessControlList>(_itemToAccessControl);
			foreach (var acl in acls)
			{
				// Entries are removed one by one so that the ACL raises its entry-removed events
				// before the list itself is dropped.
				while (acl.Value.Count > 0)
				{
					acl.Value.RemoveEntry(acl.Value.Entries[0]);
				}
				RemoveAccessControlList(acl.Key);
			}

			#endregion

			#region itemEntities

			List<SecurityEntity> entities = new SecurityEntityCollection(_uidToEntity.Values);
			foreach (var entity in entities)
			{
				RemoveEntity(entity);
			}

			#endregion

			#region Permissions

			var pairs = new Dictionary<Type, SecurityPermissionCollection>(_itemTypeToPermissions);
			foreach (var pair in pairs)
			{
				foreach (var permission in pair.Value.ToArray())
				{
					RemovePermission(pair.Key, permission);
				}
				_itemTypeToPermissions.Remove(pair.Key);
			}

			#endregion

			#region Roles
            
			// Roles are removed through RemoveRole, which throws unless the store is loading or
			// reading, or customized roles are allowed. Unlike permissions, this step is not
			// covered by _isClearing.
			var roles = new Dictionary<Type, SecurityRoleCollection>(_itemTypeToRoles);
			foreach (var pair in roles)
			{
				foreach (var role in pair.Value.ToArray())
				{
					RemoveRole(pair.Key, role);
				}
			}

			#endregion Roles

			#region itemEntities

			var itemEntities = new Dictionary<InfoItem, SecurityEntityCollection>(_itemToSecurityEntities);
			foreach (var pair in itemEntities)
			{
				foreach (var itemEntity in pair.Value.ToArray())
				{
					RemoveItemSecurityEntity(pair.Key, itemEntity, true);
				}

				_itemToSecurityEntities.Remove(pair.Key);
			}

			#endregion

			#region itemRoles

			var itemRoles = new Dictionary<InfoItem, List<SecurityRole>>(_itemToSecurityRoles);
			foreach (var pair in itemRoles)
			{
				foreach (var itemRole in pair.Value.ToArray())
				{
					RemoveItemSecurityRole(pair.Key, itemRole, true);
				}

				_itemToSecurityRoles.Remove(pair.Key);
			}
			// The per-item users cache would otherwise keep users of items that are no longer
			// tracked.
			_itemToUsersCache.Clear();

			#endregion

			#region PermissionsMappings

			var permissions = _permissionsMappings.ToArray();
			foreach (var mapppingItem in permissions)
			{
				RemovePermissionMapping(mapppingItem);
			}

			#endregion PermissionsMappings

			_isClearing = false;
		} // end of Clear()

		/// <summary>
		/// Gets all <see cref="SecurityEntity"/> organized per <see cref="InfoItem"/>.
		/// </summary>
		public AccessControlList this[InfoItem item]
		{
			get
			{
				AccessControlList acl;
				if (_itemToAccessControl.TryGetValue(item, out acl))
					return acl;

				return null;
			}
			set
			{
                SetAccessControlList(item, value);
			}
		} // end of Item[]
        protected virtual void SetAccessControlList(InfoItem item, AccessControlList accessControlList)
        {
            if (item == null)
                throw new NullReferenceException("item");

            if (accessControlList == null)
                throw new NullReferenceException("accessControlList");

            // ACLs may be replaced only on stores that allow security updates, or while the store
            // is reading, loading or refreshing.
            if (!_infoStore.CanUpdateSecurity && !_infoStore.IsReading && !_infoStore.IsLoading && !_infoStore.IsRefreshing)
                throw new NotSupportedException();

            AccessControlList oldAcl;
            // At most one ACL per item. A previous one is removed first so that its removal event
            // fires and its handlers are detached.
            if (_itemToAccessControl.TryGetValue(item, out oldAcl))
            {
                if (oldAcl != null)
                {
                    // if not null then remove the old one (we should not have more then 1 ACl per item)
                    RemoveAccessControlList(item);
                }
            }

            lock (_itemToAccessControl)
            {
                _itemToAccessControl[item] = accessControlList;
            }

            RaiseAccessControlListAdded(this, new AccessControlListEventArgs(accessControlList));

            // Handlers are attached after the added event, so entry events raised by listeners of
            // that event are not forwarded.
            accessControlList.AclEntryAdded += OnAclEntryAdded;
            accessControlList.AclEntryRemoved += OnAclEntryRemoved;
        }

        protected virtual void RemoveAccessControlList(InfoItem item)
        {
            AccessControlList acl;
            if (_itemToAccessControl.TryGetValue(item, out acl))
            {
                lock (_itemToAccessControl)
                {
                    _itemToAccessControl.Remove(item);
                }

                RaiseAccessControlListRemoved(this, new AccessControlListEventArgs(acl));

                acl.AclEntryAdded -= OnAclEntryAdded;
                acl.AclEntryRemoved -= OnAclEntryRemoved;
            }
        }

        /// <summary>
        /// Adds an entity to access control list of given item.
        /// </summary>
        public virtual AccessControlListEntry AddAclEntry(InfoItem item, SecurityEntity entity)
        {
            return AddAclEntry(item, entity, null);
        }

        /// <summary>
        /// Adds an entity with given role to access control list of given item.
        /// </summary>
        public virtual AccessControlListEntry AddAclEntry(InfoItem item, SecurityEntity entity, SecurityRole role)
        {
            throw new NotSupportedException();
        }

        public virtual void RemoveAclEntry(InfoItem item, SecurityEntity entity)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Gets effective read only cumulated permissions for item using parent tree and break inheritance indications
        /// </summary>
        public virtual AccessControlList GetReadOnlyPermissions(InfoItem item)
        {
            // Builds a flattened ACL by walking up the parent chain. A missing ACL counts as
            // inheriting, so the walk continues past it.
            InfoItem current = item;
            AccessControlList readOnlyACL = new AccessControlList(current);

            AccessControlList acl = this[current];
            if (acl == null)
            {
                readOnlyACL.InheritFromParent = true;
            }
            else
            {
                readOnlyACL.InheritFromParent = acl.InheritFromParent;	// inherit
            }
            
            do
            {
                acl = this[current];

                if (acl != null)
                {
                    foreach (AccessControlListEntry entry in acl)
                    {
                        // The nearest ACL that names an entity wins. Ancestors' entries for an
                        // entity already seen are ignored.
                        if (readOnlyACL.Contains(entry.Entity) == false) // Add only unique
                            readOnlyACL.AddEntry(entry.Entity, entry.AllowMask, entry.DenyMask);
                    }
                }

                current = current.Parent;
            } while (null != current && (acl == null || acl.InheritFromParent));

            return readOnlyACL;
        } // end of GetReadOnlyPermissions()

		/// <summary>
		/// Indicates whether the given entity can be added.
		/// </summary>
		protected virtual bool CanAddEntity(SecurityEntity entity)
		{
			return true;
		} // end of CanAddEntity()

		/// <summary>
		/// Adds security entity.
		/// </summary>
        /// <returns></returns>
        public SecurityEntity AddEntity(SecurityEntity entity)
		{
            if (!CanAddEntity(entity))
            {
                throw new DEUnexpectedException("entity");
            }

            SecurityEntity existsEntity;
			// Entities are unique by Uid, compared case-insensitively. A second instance with a
			// known Uid is not stored, and the first one is returned.
			if (_uidToEntity.TryGetValue(entity.Uid, out existsEntity))
            {
                return existsEntity;
            }

			_usersCache = null;

		    _uidToEntity.TryAdd(entity.Uid, entity);
		    // Entities are also indexed by Id. Here a later entity with the same Id replaces the
		    // earlier index entry.
		    _idToEntity[entity.Id] = entity;
            if (entity is User)
            {
                // Name lookups are keyed by lower-cased names. TryAdd keeps the first entity when
                // two share a name. Users and groups live in separate maps, so a user and a group
                // may share a name.
                _userNameToEntity.TryAdd(entity.Name.ToLower(), entity);
            }
            else
            {
                _groupNameToEntity.TryAdd(entity.Name.ToLower(), entity);
            }
			entity.Modified += entity_Modified;

			RaiseEntityAdded(this, new SecurityEntityEventArgs(entity));

            return entity;
		} // end of AddEntity()

		/// <summary>
		/// Removes security entity.
		/// </summary>
		public void RemoveEntity(SecurityEntity entity)
		{
            if (!_uidToEntity.ContainsKey(entity.Uid))
            {
                return;
            }

		    _usersCache = null;

		    SecurityEntity existEntity;
		    _uidToEntity.TryRemove(entity.Uid, out existEntity);
		    // The name is removed from both maps because the entity's kind is not checked here.
		    // Removing by name could drop a different entity that shares this name.
		    _userNameToEntity.TryRemove(entity.Name.ToLower(), out existEntity);
		    _groupNameToEntity.TryRemove(entity.Name.ToLower(), out existEntity);
		    _idToEntity.Remove(entity.Id);

            // Strips the entity from every stored ACL, so no ACL keeps pointing at an entity that
            // is gone.
            RemoveACLEntriesForEntity(entity);
			    
			entity.Modified -= entity_Modified;

			RaiseEntityRemoved(this, new SecurityEntityEventArgs(entity));
		} // end of RemoveEntity()

        /// <summary>
        /// Removes all ACL entries for given entity.
        /// Usually it is used for clear procedure.
        /// </summary>
        protected void RemoveACLEntriesForEntity(SecurityEntity entity)
        {
            lock (_itemToAccessControl)
            {
                foreach (var acl in _itemToAccessControl)
                {
                    AccessControlList list = acl.Value;
                    if (list != null)
                    {
                        // Assumes GetAccessControlEntries returns a snapshot, since entries are
                        // removed from the same list while iterating.
                        IEnumerable<AccessControlListEntry> aclEntires = list.GetAccessControlEntries(entity);
                        foreach (var entry in aclEntires)
                        {
                            list.RemoveEntry(entry);
                        }
                    }
                }
            }
        }

        private void RemoveEntityMappingEntriesForEntity(SecurityEntity entity)
        {
            foreach (var mapping in _entitiesMappings)
            {
                var pairs = mapping.Where(pair => pair.TargetEntity == entity).ToList();
                foreach (var pair in pairs)
                {
                    mapping.Remove(pair);
                }
            }
        }

        protected virtual void RemovePermissionMappingEntriesForEntity(SecurityEntity entity)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        private void RemoveGroupMappingEntriesForEntity(SecurityEntity entity)
        {
            if (!(entity is Group))
            {
                return;
            }

            foreach (var mapping in _groupsMappings)
            {
                var pairs = mapping.Where(pair => pair.TargetGroup == entity).ToList();
                foreach (var pair in pairs)
                {
                    mapping.Remove(pair);
                }
            }
        }

        protected static void RemoveUserFromAllGroups(SecurityEntity entity)
        {
        }

        /// <summary>
        /// Gets <see cref="SecurityEntity"/> by unique identifier (SID).
        /// </summary>
        public SecurityEntity GetEntityByUid(string uid)
        {
            SecurityEntity value;
            if (_uidToEntity.TryGetValue(uid, out value))
            {
                return value;
            }

            return null;
        } // end of GetEntityByUid()

        /// <summary>
        /// Gets <see cref="SecurityEntity"/> by name of the entry.
        /// </summary>
        public SecurityEntity GetEntityByName(string name)
        {
            SecurityEntity value;
            // Users are searched before groups, so a user wins over a group of the same name. The
            // name is lower-cased and trimmed, while HasUserName and HasGroupName do not trim.
            if (_userNameToEntity.TryGetValue(name.ToLower().Trim(), out value))
            {
                return value;
            }

            if (_groupNameToEntity.TryGetValue(name.ToLower().Trim(), out value))
            {
                return value;
            }

            return null;
        } // end of GetEntityByName()

        public SecurityEntity GetEntityById(int id)
        {
            SecurityEntity value;
            if (_idToEntity.TryGetValue(id, out value))
            {
                return value;
            }

            return null;
        } // end of GetEntityById()

		private void entity_Modified(object sender, SecurityEntityEventArgs e)
		{
			RaiseEntityModified(sender, e);
		}

		private void itemEntity_Modified(object sender, SecurityEntityEventArgs e)
		{
			InfoItem item;
			lock (_securityEntityToItem)
			{
				// Every item entity carrying this handler must be mapped to an item. Otherwise the
				// event throws.
				if (!_securityEntityToItem.TryGetValue(e.Entity, out item))
				{
					throw new NullReferenceException("item");
				}
			}
			RaiseItemSecurityEntityModified(sender, new ItemSecurityEntityEventArgs(item, e.Entity));
		}

		/// <summary>
		/// Adds list of security entities to an item without causing theirs deletion.
		/// </summary>
		public virtual void SetItemSecurityEntities(InfoItem item, SecurityEntityCollection entities)
		{
			// Only for items without entities yet. Use AddItemSecurityEntity to extend an existing
			// list.
			if (_itemToSecurityEntities.ContainsKey(item))
				throw new DEUnexpectedException("Item already has security entities");

			foreach (var entity in entities)
				AddItemSecurityEntity(item, entity);
		} // end of SetItemSecurityEntities()

		/// <summary>
		/// Gets list of security entities for given item.
		/// </summary>
		/// <returns>Never null.</returns>
		public SecurityEntityCollection GetItemSecurityEntities(InfoItem item)
		{
			lock (_itemToSecurityEntities)
			{
				SecurityEntityCollection entities;
				if (_itemToSecurityEntities.TryGetValue(item, out entities))
				{
					// This also removes deleted and dummy names from the stored collection itself,
					// not from a copy, so they stay gone. Only the first match per name is removed
					// on each call.
					foreach (var deleteduser in DeletedUsers)
					{
						if (entities.Any(x => x.Name == deleteduser))
							entities.Remove(entities.First(x => x.Name == deleteduser));
					}

					foreach (var dummyuser in DummyUsers)
					{
						if (entities.Any(x => x.Name == dummyuser))
							entities.Remove(entities.First(x => x.Name == dummyuser));
					}

					return entities;
				}
				// A fresh empty collection is returned for unknown items. Adding to it does not
				// register anything.
				return new SecurityEntityCollection(0);
			}
		} // end of GetItemSecurityEntities()

		/// <summary>
		/// Gets source mapping entities in separated or more structured method.
		/// Should be overloaded in inherited classes for each source separately.
		/// </summary>
		public virtual SecurityEntityCollection GetMappingEntities(InfoItemCollection items, bool itemsWereAlreadyCalculated)
		{
			// Breadth-first walk over the items and, unless already expanded, their composite
			// children. Only children with their own ACL, or composites, are queued.
			SecurityEntityCollection entities = new SecurityEntityCollection();
			var entitiesHash = new HashSet<SecurityEntity>();
			var queue = new Queue<InfoItem>(items);
			var processedItems = new HashSet<InfoItem>();

			while (queue.Count > 0)
			{
				AccessControlList sourceAcl = new AccessControlList();

				var item = queue.Dequeue();

				if (item.IsFiltered || item.IsBroken || item.IsDeleted)
					continue;

				if (!itemsWereAlreadyCalculated && item is CompositeInfoItem)
				{
					foreach (InfoItem subItem in (CompositeInfoItem)item)
					{
						if (subItem.IsFiltered || subItem.IsBroken || subItem.IsDeleted)
							continue;

						if (subItem.HasACL || subItem is CompositeInfoItem)
						{
							queue.Enqueue(subItem);
						}
					}
				}

                var parent = item;
				if (item.InheritSecurity)
				{
					parent = GetNextNonInheritedParent(item);
				}

				// Items are deduplicated by the item whose ACL actually applies, so siblings
				// inheriting the same ACL are scanned once. A null effective parent is also
				// recorded, so it is only skipped once.
				if (processedItems.Contains(parent))
					continue;

				processedItems.Add(parent);

				if (parent != null)
				{
					sourceAcl = this[parent];
				}

				if (sourceAcl == null)
					continue;
				
				foreach (SecurityEntity entity in sourceAcl.SecurityEntities)
				{
					if (entitiesHash.Contains(entity))
						continue;
					entitiesHash.Add(entity);

					entities.Add(entity);

					Group group = entity as Group;
					if (null != group)
					{
						// Group members are expanded transitively. The hash keeps each entity once
						// and stops membership cycles.
						Queue<SecurityEntity> groupMembersQueue = new Queue<SecurityEntity>(group.Members);
						while (groupMembersQueue.Count > 0)
						{
							SecurityEntity member = groupMembersQueue.Dequeue();
							if (entitiesHash.Contains(member))
								continue;
							entitiesHash.Add(member);
							entities.Add(member);

							Group memberAsGroup = member as Group;
							if (null != memberAsGroup)
							{
								foreach (SecurityEntity submember in memberAsGroup.Members)
								{
									groupMembersQueue.Enqueue(submember);
								}
							}
						}
					}
				}
			}

			entitiesHash.Clear();

			return entities;
		}


		/// <summary>
		/// Gets next non inherited parent starting from given item.
		/// </summary>
		protected static CompositeInfoItem GetNextNonInheritedParent(InfoItem item)
		{
			CompositeInfoItem parent = item.Parent;

			while (parent != null && parent.InheritSecurity)
			{
				parent = parent.Parent;
			}

			return parent;
		}


        public bool AreThereAnyGroupsForMapping(InfoItemCollection items, bool itemsWereAlreadyCalculated = false, bool ignoreEmptyPermissions = false)
        {
            var queue = new Queue<InfoItem>(items);
            var processedItems = new HashSet<InfoItem>();

            while (queue.Count > 0)
            {
                AccessControlList sourceAcl = new AccessControlList();

                InfoItem item = queue.Dequeue();

                if (item.IsFiltered || item.IsBroken || item.IsDeleted)
                    continue;

                if (!itemsWereAlreadyCalculated)
                {
                    CompositeInfoItem itemAsComposite = item as CompositeInfoItem;
                    if (itemAsComposite != null)
                    {

                        foreach (InfoItem subItem in itemAsComposite.Children)
                        {
                            if (subItem.IsFiltered || subItem.IsBroken || subItem.IsDeleted)
                                continue;

                            if (subItem is CompositeInfoItem || subItem.HasACL)
                            {
                                queue.Enqueue(subItem);
                            }
                        }
                    }
                }

                var parent = item;
                if (item.InheritSecurity)
                {
                    parent = GetNextNonInheritedParent(item);
                }

                if (processedItems.Contains(parent))
                    continue;

                processedItems.Add(parent);

                if (parent != null)
                {
                    sourceAcl = this[parent];
                }

                if (sourceAcl == null)
                    continue;

                foreach (SecurityEntity entity in sourceAcl.SecurityEntities)
                {
                    if (!entity.IsDeleted && entity is Group)
                    {
                        if (ignoreEmptyPermissions)
                        {
                            // With ignoreEmptyPermissions, a group counts only if at least one of
                            // its entries is not a no-permissions entry as judged by the item's
                            // store.
                            if (!sourceAcl[entity].Any(entry => !item.InfoStore.InfoStoreSecurity.IsNoPermissionsEntry(item, entry)))
                            {
                                continue;
                            }
                        }
                        return true;
                    }
                }
            }

            return false;
        }


        /// <summary>
        /// Gets source mapping groups in separated or more structured method.
        /// Should be overloaded in inherited classes for each source separately.
        /// </summary>
        public GroupCollection GetMappingGroups(InfoItemCollection items)
        {
            return GetMappingGroups(items, false, false);
        }

        /// <summary>
        /// Gets source mapping groups in separated or more structured method.
        /// Should be overloaded in inherited classes for each source separately.
        /// </summary>
        public GroupCollection GetMappingGroups(InfoItemCollection items, bool itemsWereAlreadyCalculated)
        {
            return GetMappingGroups(items, itemsWereAlreadyCalculated, false);
        }


        /// <summary>
        /// Gets source mapping groups in separated or more structured method.
        /// Should be overloaded in inherited classes for each source separately.
        /// </summary>
        public virtual GroupCollection GetMappingGroups(InfoItemCollection items, bool itemsWereAlreadyCalculated, bool ignoreEmptyPermissions)
		{
			HashSet<Group> groupsHash = new HashSet<Group>();

			var queue = new Queue<InfoItem>(items);
			var processedItems = new HashSet<InfoItem>();

			while (queue.Count > 0)
			{
				AccessControlList sourceAcl = new AccessControlList();
				
				InfoItem item = queue.Dequeue();

				if (item.IsFiltered || item.IsBroken || item.IsDeleted)
					continue;

				if (!itemsWereAlreadyCalculated && item is CompositeInfoItem)
				{
					foreach (InfoItem subItem in ((CompositeInfoItem)item).Children)
					{
						if (subItem.IsFiltered || subItem.IsBroken || subItem.IsDeleted)
							continue;

						// This tests the parent, which is always a composite at this point, so
						// every non-filtered child is queued regardless of HasACL. The other two
						// walkers test the child instead.
						if (item is CompositeInfoItem || subItem.HasACL)
						{
							queue.Enqueue(subItem);
						}
					}
				}

				var parent = item;
				if (item.InheritSecurity)
				{
					parent = GetNextNonInheritedParent(item);
				}

				if (processedItems.Contains(parent))
					continue;

				processedItems.Add(parent);

				if (parent != null)
				{
					sourceAcl = this[parent];
				}

				if (sourceAcl == null)
					continue;

				foreach (SecurityEntity entity in sourceAcl.SecurityEntities)
				{
					if (!entity.IsDeleted && entity is Group)
					{
                        if (ignoreEmptyPermissions)
                        {
                            if (!sourceAcl[entity].Any(entry => !item.InfoStore.InfoStoreSecurity.IsNoPermissionsEntry(item, entry)))
                            {
                                continue;
                            }
                        }
						Group group = (Group)entity;
						groupsHash.Add(group);
					}
				}
			}

			// Adds nested groups of the collected groups, skipping deleted ones. Users are never
			// added.
			CollectSubGroups(groupsHash);
			
			return new GroupCollection(groupsHash);

		} // end of GetMappingGroups()

		/// <summary>
		/// For multi process we do not want to calculate again each group for that, simple mapping (without autocreation) only
		/// </summary>
		/// <param name="groupsHash"></param>
		protected static void CollectSubGroups(HashSet<Group> groupsHash)
		{
			// Any exception while expanding is swallowed, and groupsHash is then left without the
			// sub-groups found so far.
			try
			{
				GroupCollection groups = new GroupCollection();
				foreach (Group group in groupsHash)
				{
					Queue<SecurityEntity> queue = new Queue<SecurityEntity>(group.Members);
					while (queue.Count > 0)
					{
						SecurityEntity entity = queue.Dequeue();
						if (entity.IsDeleted)
							continue;
						if (entity is Group)
						{
							Group subGroup = entity as Group;
							if (!groupsHash.Contains(subGroup))
							{
								groups.Add(subGroup);
								foreach (SecurityEntity subGroupMember in subGroup.Members)
								{
									if (subGroupMember.IsDeleted)
										continue;
									if (subGroupMember is Group)
									{
										queue.Enqueue(subGroupMember);
									}
								}
							}
						}
					}
				}

				foreach (Group group in groups)
				{
					groupsHash.Add(group);
				}
			}
			catch (Exception)
			{
			}
		}

        public virtual bool IsNoPermissionsEntry(InfoItem item, AccessControlListEntry mask)
        {
            return false;
        }

		public virtual IEnumerable<SecurityEntity> GetAclAvailableEntities(InfoItem item)
		{
			return _uidToEntity.Values.ToList().FindAll(x => !DeletedUsers.Contains(x.Name));
		}

		/// <summary>
		/// Gets the custom security entity for specified item by its name.
		/// </summary>
		/// <param name="item">Item to find entity for</param>
		/// <param name="entityName">Entity name as retrieved by <see cref="GetAclAvailableEntities"/></param>
		/// <returns>SecurityEntity or null</returns>
		public SecurityEntity GetItemSecurityEntityByName(InfoItem item, string entityName)
		{
			return GetItemSecurityEntities(item).FindEntityByName(entityName.Trim());
		} // end of GetItemSecurityEntityByName()

		/// <summary>
		/// Adds <see cref="SecurityEntity"/> to <see cref="InfoItem"/>.
		/// </summary>
		public virtual void AddItemSecurityEntity(InfoItem item, SecurityEntity entity)
		{
			if (entity == null)
			{
				throw new NullReferenceException("entity");
			}

			SecurityEntityCollection entities;
			if (!_itemToSecurityEntities.TryGetValue(item, out entities))
			{
				entities = new SecurityEntityCollection();
				_itemToSecurityEntities[item] = entities;
			}
			lock (entities)
			{
				lock (_securityEntityToItem)
				{
					// An entity belongs to at most one item. Once mapped to any item it is not
					// added again, including to a different item.
					if (!_securityEntityToItem.ContainsKey(entity))
					{
						entities.Add(entity);
						_securityEntityToItem[entity] = item;
						entity.Modified += itemEntity_Modified;
						RaiseItemSecurityEntityAdded(this, new ItemSecurityEntityEventArgs(item, entity));

						// The per-item users cache is invalidated only when a user is added. Group
						// changes leave it intact.
						if (entity is User)
						{
							_itemToUsersCache.Remove(item);
						}
					}
				}
			}
		} // end of AddItemSecurityEntity()

		/// <summary>
		/// Method to add multiple entities
		/// </summary>
		/// <param name="item"></param>
		/// <param name="entities"></param>
		public virtual void AddItemSecurityEntity(InfoItem item, SecurityEntityCollection entities)
		{
			foreach (SecurityEntity entityAdd in entities)
			{
				AddItemSecurityEntity(item, entityAdd);
			}
		} // end of AddItemSecurityEntity()

		/// <summary>
		/// Removes <see cref="SecurityEntity"/> from <see cref="InfoItem"/>.
		/// </summary>
		/// <param name="item"></param>
		/// <param name="entity"></param>
		public virtual void RemoveItemSecurityEntity(InfoItem item, SecurityEntity entity)
		{
			RemoveItemSecurityEntity(item, entity, false);
		} // end of RemoveItemSecurityEntity()

		/// <summary>
		/// Removes <see cref="SecurityEntity"/> from <see cref="InfoItem"/>.
		/// </summary>
		public virtual void RemoveItemSecurityEntity(InfoItem item, SecurityEntity entity, bool deletePermanently)
		{
			SecurityEntityCollection existEntities;
			if (!_itemToSecurityEntities.TryGetValue(item, out existEntities))
			{
				// Throws when the item was never given entities, unlike
				// RemoveAllItemSecurityEntities which returns quietly.
				throw new DEUnexpectedException("existEntities");
			}
			lock (existEntities)
			{
				if (!existEntities.Contains(entity))
					return;

				// Unless the removal is permanent, an entity still present on the source is only
				// flagged IsDeleted and stays listed. Otherwise it is unlinked from the item.
				if (deletePermanently || !ItemSecurityEntityExists(item, entity))
				{
					lock (_securityEntityToItem)
					{
						existEntities.Remove(entity);
						_securityEntityToItem.Remove(entity);
						RaiseItemSecurityEntityRemoved(this, new ItemSecurityEntityEventArgs(item, entity));
					}
				}
				else
				{
					entity.IsDeleted = true;
				}
				// ACL entries and entity and group mapping pairs that use this entity are removed
				// in both cases.
				RemoveACLEntriesForEntity(entity);
				RemoveEntityMappingEntriesForEntity(entity);

				RemoveGroupAsOwner(entity, existEntities);

				RemoveGroupMappingEntriesForEntity(entity);

				entity.Modified -= itemEntity_Modified;
				if (entity is User)
				{
					_itemToUsersCache.Remove(item);
				}
			}
		} // end of RemoveItemSecurityEntity()

		/// <summary>
		/// When removing a group do we have to tie it to the owner for specific items
		/// </summary>
		protected virtual void RemoveGroupAsOwner(SecurityEntity entity, SecurityEntityCollection existEntities)
		{
		}

		/// <summary>
		/// Removes <see cref="SecurityEntity"/> from <see cref="InfoItem"/> after the item was commited.
		/// </summary>
		public virtual void RemoveItemSecurityEntityAfterCommit(InfoItem item, SecurityEntity entity)
		{
			RemoveItemSecurityEntity(item, entity, true);
		} // end of RemoveItemSecurityEntityAfterCommit()

		/// <summary>
		/// Removes all <see cref="SecurityEntity"/>s for <see cref="InfoItem"/>.
		/// </summary>
		protected virtual void RemoveAllItemSecurityEntities(InfoItem item, bool inheritedSecurity)
		{
			RemoveAllItemSecurityEntities(item, inheritedSecurity, false);
		}

		protected virtual void RemoveAllItemSecurityEntities(InfoItem item, bool inheritedSecurity, bool deletePermanently)
		{
			SecurityEntityCollection entities;
			if (!_itemToSecurityEntities.TryGetValue(item, out entities))
			{
				return;
			}
			lock (entities)
			{
				// Iterates over a snapshot because each removal shrinks the live collection.
				foreach (SecurityEntity securityEntity in entities.ToArray())
				{
					RemoveItemSecurityEntity(item, securityEntity, deletePermanently);
				}

				_itemToSecurityEntities.Remove(item);
			}
		} // end of RemoveAllItemSecurityEntities()

		/// <summary>
		/// Gets available <see cref="SecurityEntity"/>s to be added to group <see cref="InfoItem"/>.
		/// </summary>
		public virtual SecurityEntityCollection GetItemAvailableGroupMembers(InfoItem item, Type groupType)
		{
			throw new NotImplementedException();
		} // end of GetItemAvailableGroupMembers()

		/// <summary>
		/// Indicates whether the given group can be empty during creation phase.
		/// </summary>
		public virtual bool CanBeEmpty(Group group)
		{
			return true;
		} // end of CanBeEmpty()

		/// <summary>
		/// Indicates whether the given entity can be removed.
		/// Assumes that the entity was already added by Add method.
		/// </summary>
		public virtual bool CanBeDeleted(SecurityEntity entity)
		{
			return false;
		} // end of CanBeDeleted()

		/// <summary>
		/// Indicates whether the entity is marked to be readonly by the source platform.
		/// </summary>
		public virtual bool CanBeModified(SecurityEntity entity)
		{
			return false;
		} // end of CanBeModified()

		/// <summary>
		/// Indicates whether the given entity supports permissions editor.
		/// </summary>
		public virtual bool CanModifyEntityPermissions(SecurityEntity entity)
		{
			return _infoStore.CanUpdateMetadata;
		} // end of CanModifyEntityPermissions()

		/// <summary>
		/// Indicates whether the specified entity can be renamed from the source.
		/// </summary>
		/// <returns>true if the entity can be renamed from the source; otherwise false.</returns>
		public virtual bool CanBeRenamed(SecurityEntity entity)
		{
			return true;
		} // end of CanBeRenamed()

		/// <summary>
		/// Indicates whether item's <see cref="SecurityEntity"/>s collection can be modified.
		/// </summary>
		public virtual bool CanModifyItemSecurityEntities(InfoItem item)
		{
			AccessControlList acl = this[item];

			// since we do not have the entities for inherited acls, there is no sense in letting the users modify them.
			return !(acl == null || acl.InheritFromParent);
		} // end of CanModifyItemSecurityEntities()

		/// <summary>
		/// Gets <see cref="SecurityEntity"/> types <see cref="InfoItem"/> can have.
		/// </summary>
		/// <remarks>
		/// Normally user can only add entities of these types.
		/// </remarks>
		public virtual Type[] GetSupportedEntityTypes(InfoItem item)
		{
			return GetSupportedEntityTypes(item, false);
		} // end of GetSupportedEntityTypes()

		public virtual bool ItemSecurityEntityExists(InfoItem item, SecurityEntity entity)
		{
			return true;
		}

		/// <summary>
		/// Gets <see cref="SecurityEntity"/> types of <see cref="InfoItem"/> can have for its Access Control List.
		/// </summary>
		public virtual Type[] GetSupportedEntityTypes(InfoItem item, bool forAcl)
		{
			return EmptyArray<Type>.Instance;
		} // end of GetSupportedEntityTypes()

		/// <summary>
		/// Gets whether item has <see cref="AccessControlListEntry"/>.
		/// </summary>
		public bool HasACLEntry(InfoItem item, SecurityEntity entity)
		{
			return (GetACLEntry(item, entity) != null);
		} // end of HasACLEntry()

		/// <summary>
		/// Gets <see cref="AccessControlListEntry"/>.
		/// </summary>
		/// <returns>Null if the item doesn't have such entity.</returns>
		public virtual AccessControlListEntry GetACLEntry(InfoItem item, SecurityEntity entity)
		{
			if (item == null)
			{
				throw new ArgumentNullException("item");
			}

			if (entity == null)
			{
				throw new ArgumentNullException("entity");
			}

			AccessControlList acl = this[item]; // Does not calculate inheritance

			if (acl == null)
				return null;

			return acl.AsParallel().FirstOrDefault(entry => entry.Entity == entity);
		} // end of GetACLEntry()

		/// <summary>
		/// Gets whether item has <see cref="SecurityEntity"/>s.
		/// </summary>
		public bool HasItemSecurityEntity(InfoItem item, SecurityEntity entity)
		{
			return (GetItemSecurityEntity(item, entity) != null);
		} // end of HasItemSecurityEntity()

		/// <summary>
		/// Gets <see cref="SecurityEntity"/>s.
		/// </summary>
		/// <returns>Null if the item doesn't have such entity.</returns>
		public virtual SecurityEntity GetItemSecurityEntity(InfoItem item, SecurityEntity entity)
		{
			if (item == null)
			{
				throw new ArgumentNullException("item");
			}

			if (entity == null)
			{
				throw new ArgumentNullException("entity");
			}

			return GetItemSecurityEntities(item).AsParallel().FirstOrDefault(itemEntity => itemEntity == entity);
		} // end of GetItemSecurityEntity()

		public InfoItem GetSecurityEntityItem(SecurityEntity entity)
		{
			lock (_securityEntityToItem)
			{
				InfoItem item;
				if (_securityEntityToItem.TryGetValue(entity, out item))
				{
					return item;
				}
			}
			return null;
		}

		/// <summary>
		/// Indicates whether specified entity type can be owner for infoitem
		/// </summary>
		public virtual bool IsEntityTypeSupportOwner(Type entityType)
		{
			return false;
		}

		/// <summary>
		/// Indicates whether entity can be owner for group for infoitem
		/// </summary>
		public virtual bool IsEntityTypeValidAsGroupOwner(SecurityEntity entity)
		{
			return true;
		}

		/// <summary>
		/// Can the entity type have memberdship in a group with no members?
		/// </summary>
		public virtual bool CanEntityTypeBeEmpty(Type entityType)
		{
			return false;
		}

		/// <summary>
		/// Gets available <see cref="SecurityEntity"/>s to be set as group's owner <see cref="InfoItem"/>.
		/// </summary>
		public virtual SecurityEntityCollection GetGroupPotentialOwners(InfoItem item, Type groupType)
		{
			return null;
		} // end of GetGroupPotentialOwners()

		/// <summary>
		/// Gets group owner <see cref="SecurityEntity"/>.
		/// </summary>
		public virtual SecurityEntity GetGroupOwner(Group group)
		{
			return null;
		} // end of GetGroupOwner()

		/// <summary>
		/// Checks group details whether they are identical to given group and compares them.
		/// Returns either zero (success) or -1 when they differ.
		/// </summary>
		/// <param name="group">Existing group on the target site</param>
		/// <param name="groupMembers">New member list</param>
		/// <param name="groupName">New group name</param>
		/// <param name="groupDescription">New group description</param>
		/// <param name="groupEmail">New group email</param>
		/// <param name="groupOwner">New group owner</param>
		/// <returns>Result of compare</returns>
		public virtual int CompareGroupDetails(Group group, SecurityEntityCollection groupMembers, string groupName, string groupDescription, string groupEmail, SecurityEntity groupOwner)
		{
			// Returns 0 only when name, description, email (for directory entities) and the set of
			// member names all match. Members are compared by name, not by identity.
			if (group.Name != groupName || group.Description != groupDescription)
				return -1;

			if (group is IADSecurityEntity && ((IADSecurityEntity)group).Email != groupEmail)
				return -1;

			// Counts must match first, so the name set check only needs to run one way.
			if (group.Members.Count != groupMembers.Count)
				return -1;
			
			var groupMembersNames = new HashSet<string>(group.Members.Select(m => m.Name));
			for (int j = 0; j < groupMembers.Count; j++)
			{
				if (!groupMembersNames.Contains(groupMembers[j].Name))
					return -1;
			}
			return 0;
		} // end of CompareGroupDetails()

		public virtual void AddNeededUsers(InfoItem item, List<string> addedUsersNames)
		{

		}

		public virtual GroupCollection GetGroups()
		{
			return Groups;
		} // end of GetGroups()

		public virtual GroupCollection GetGroups(InfoItem item)
		{
			return GetGroups();
		} // end of GetGroups()

		/// <summary>
		/// Adds custom user which had no foundation at the source into the list.
		/// </summary>
		protected internal virtual void AddUser(InfoItem item, User user)
		{
		} // end of AddUser()

		protected internal virtual void AddUser(User user)
		{
		}

		/// <summary>
		/// Gets the collection of users defined in the source.
		/// </summary>
		public virtual UserCollection GetUsers()
		{
			return Users;
		} // end of GetUsers()

		/// <summary>
		/// Gets the collection of users defined in the source.
		/// </summary>
		public virtual UserCollection GetUsers(InfoItem item)
		{
			return GetUsers();
		} // end of GetUsers()

		public virtual IEnumerable<string> GetUserNames(InfoItem item)
		{
			// The returned collection is extended with item-scoped users. With the default
			// GetUsers this adds them to the shared Users cache.
			UserCollection users = item == null ? GetUsers() : GetUsers(item);
			foreach (var securityEntity in GetAllUserEntities(item))
			{
				User user = securityEntity as User;
				if (user != null)
					users.Add(user);
			}
			return users.AsParallel().Where(user => !DummyUsers.Contains(user.Name)).Select(user => user.Name);
		}

		public string GetUsernameByValueMappingName(string valuemappingname)
		{
			foreach (SecurityEntity entity in Entities)
			{
				// The value-mapping text is "DisplayName (Name)" unless both are equal or Name is
				// empty, in which case it is just DisplayName. When nothing matches, the input is
				// returned unchanged.
				string valueMapping = entity.DisplayName == entity.Name || string.IsNullOrEmpty(entity.Name) ? entity.DisplayName : entity.DisplayName + " (" + entity.Name + ")";
				if (valueMapping == valuemappingname)
				{
					return entity.Name;
				}
			}
			return valuemappingname;
		}

		public bool HasUserName(string name, InfoItem item)
		{
			return _userNameToEntity.ContainsKey(name.ToLower());
		} // end of HasUserName()
        public bool HasGroupName(string name, InfoItem item)
        {
            return _groupNameToEntity.ContainsKey(name.ToLower());
        } // end of HasGroupName()

		public virtual bool HasGroupInGroupMapping(string valStr, InfoItem infoItem)
		{
			return false;
		}

		public virtual IEnumerable<SecurityPermission> GetAllowedPermissions(InfoItem item, UInt64 mask)
		{
            yield break;
		} // end of GetAllowedPermissions()

		/// <summary>
		/// Adds <see cref="SecurityPermission"/> for <see cref="Type"/>.
		/// </summary>
		public void AddPermission(Type itemType, SecurityPermission permission)
		{
			if (permission is SecurityRole)
				throw new DEUnexpectedException("permission");

			// Outside initialization, reading or loading, permissions are read-only unless
			// customization was allowed at construction.
			if (!_isInitializing && !(InfoStore.IsReading || InfoStore.IsLoading) && !_allowCustomizedPermissions)
				throw new DEUnexpectedException("permission");

			SecurityPermissionCollection permissions;
			if (!_itemTypeToPermissions.TryGetValue(itemType, out permissions))
			{
				permissions = new SecurityPermissionCollection();
				_itemTypeToPermissions[itemType] = permissions;
			}
			else if (permissions.Contains(permission))
			{
				permissions[permission.Value].Id = permission.Id;
				return;
			}
			permissions.Add(permission);

			RaiseSecurityPermissionAdded(this, new SecurityPermissionEventArgs(permission));
		} // end of AddPermission()

		/// <summary>
		/// Removes <see cref="SecurityPermission"/> for <see cref="Type"/>.
		/// </summary>
		public void RemovePermission(Type itemType, SecurityPermission permission)
		{
			if (permission is SecurityRole)
				throw new DEUnexpectedException("permission");

			if (!InfoStore.IsReading && !InfoStore.IsLoading && !_isClearing && !_allowCustomizedPermissions)
				throw new DEUnexpectedException("permission");

			SecurityPermissionCollection permissions;
			if (_itemTypeToPermissions.TryGetValue(itemType, out permissions))
			{
				if (!permissions.Contains(permission))
					return;

				permissions.Remove(permission);

				RaiseSecurityPermissionRemoved(this, new SecurityPermissionEventArgs(permission));
			}
		} // end of RemovePermission()

		/// <summary>
		/// Gets <see cref="SecurityPermission"/> by name for <see cref="Type"/>.
		/// </summary>
		public SecurityPermission GetPermissionByName(Type itemType, String permissionName)
		{
			// The built-in no-permissions value resolves without any registration.
			if (permissionName == SecurityPermission.NoPermissions.Name)
				return SecurityPermission.NoPermissions;

			SecurityPermissionCollection permissions;
			if (_itemTypeToPermissions.TryGetValue(itemType, out permissions))
			{
				return permissions[permissionName];
			}
			throw new InvalidOperationException("No permissions for given type");
		} // end of GetPermissionByName()

		/// <summary>
		/// Gets <see cref="SecurityPermission"/> by id for <see cref="Type"/>.
		/// </summary>
		public SecurityPermission GetPermissionById(Type itemType, int id)
		{
			SecurityPermissionCollection permissions;
			if(_itemTypeToPermissions.TryGetValue(itemType, out permissions))
			{
				return permissions.AsParallel().FirstOrDefault(permission => permission.Id == id);
			}
			throw new InvalidOperationException("No permissions for given type");
		} // end of GetPermissionById()

		/// <summary>
		/// Gets <see cref="SecurityPermission"/>s object can have.
		/// </summary>
		public SecurityPermissionCollection GetPermissions(InfoItem item)
		{
			if (item == null)
				return new SecurityPermissionCollection();

			Type permissionType = GetPermissionsItemType(item);

			return GetPermissions(permissionType);
		} // end of GetPermissions()

		/// <summary>
		/// Gets <see cref="SecurityPermission"/>s object can have.
		/// </summary>
		public SecurityPermissionCollection GetPermissions(Type itemType)
		{
			if (itemType == null)
				throw new NullReferenceException("itemType");

			SecurityPermissionCollection permissions;
			// Types with no registered permissions fall back to those registered for InfoItem, and
			// then to an empty collection.
			if (!_itemTypeToPermissions.TryGetValue(itemType, out permissions))
			{
				_itemTypeToPermissions.TryGetValue(typeof(InfoItem), out permissions);
			}

			// Provide empty collection otherwise
			return permissions ?? new SecurityPermissionCollection();
		} // end of GetPermissions()

        public SecurityPermission[] GetPermissions()
        {
            List<SecurityPermission> permissions = new List<SecurityPermission>();

            foreach (SecurityPermissionCollection collection in _itemTypeToPermissions.Values)
            {
                permissions.AddRange(collection);
            }

            return permissions.ToArray();
        }

		/// <summary>
		/// Gets the info item type that tells which permission collection to get in the method GetPermissions.
		/// </summary>
		/// <remarks>The default type returned is 'typeof(InfoItem)'.</remarks>
		public virtual Type GetPermissionsItemType(InfoItem item)
		{
			return typeof(InfoItem);
		} // end of GetPermissionsItemType()

		/// <summary>
		/// Gets the info item type that defines the permission context type. 
		/// Returns null if the permission does not exists.
		/// </summary>
		public Type GetPermissionContextType(SecurityPermission permission)
		{
			Type retType = null;
			foreach (KeyValuePair<Type, SecurityPermissionCollection> pair in _itemTypeToPermissions)
			{
				if (pair.Value.Contains(permission))
				{
					retType = pair.Key;
					break;
				}
			}
			return retType;
		} // end of GetPermissionContextType()


		/// <summary>
		/// Adds <see cref="SecurityRole"/>s for <see cref="InfoItem"/>.
		/// </summary>
		public void AddItemSecurityRole(InfoItem item, List<SecurityRole> roles)
		{
			foreach (var role in roles)
				AddItemSecurityRole(item, role);
		} // end of AddItemSecurityRole()

		/// <summary>
		/// Adds <see cref="SecurityRole"/> for <see cref="InfoItem"/>.
		/// </summary>
		public virtual void AddItemSecurityRole(InfoItem item, SecurityRole role)
		{
			if (role == null)
			{
				throw new NullReferenceException("role");
			}

			List<SecurityRole> roles;
			if (!_itemToSecurityRoles.TryGetValue(item, out roles))
			{
				roles = new List<SecurityRole>();
				_itemToSecurityRoles[item] = roles;
			}
			// The same role is registered once per item. The reverse map remembers only the last
			// item a role was added to.
			if (!roles.Contains(role))
			{
				roles.Add(role);
				_securityRoleToItem[role] = item;
				role.Modified += itemRole_Modified;
				RaiseItemSecurityRoleAdded(this, new ItemSecurityRoleEventArgs(item, role));
			}
		} // end of AddItemSecurityRole()

		/// <summary>
		/// Remove <see cref="SecurityRole"/>s for <see cref="InfoItem"/>.
		/// </summary>
		public void RemoveItemSecurityRole(InfoItem item, List<SecurityRole> roles)
		{
			RemoveItemSecurityRole(item, roles, false);
		} // end of RemoveItemSecurityRole()

		/// <summary>
		/// Remove <see cref="SecurityRole"/>s for <see cref="InfoItem"/>.
		/// </summary>
		public void RemoveItemSecurityRole(InfoItem item, List<SecurityRole> roles, bool deletePermanently)
		{
			foreach (var role in roles)
				RemoveItemSecurityRole(item, role, deletePermanently);
		} // end of RemoveItemSecurityRole()


		/// <summary>
		/// Remove <see cref="SecurityRole"/> for <see cref="InfoItem"/>.
		/// </summary>
		public virtual void RemoveItemSecurityRole(InfoItem item, SecurityRole role)
		{
			RemoveItemSecurityRole(item, role, false);
		} // end of RemoveItemSecurityRole()

		/// <summary>
		/// Remove <see cref="SecurityRole"/> for <see cref="InfoItem"/>.
		/// </summary>
		public virtual void RemoveItemSecurityRole(InfoItem item, SecurityRole role, bool deletePermanently)
		{
			List<SecurityRole> roles;
			if (!_itemToSecurityRoles.TryGetValue(item, out roles))
			{
				throw new DEUnexpectedException("existRoles");
			}
			if (roles.Contains(role))
			{
				// As with entities, a role still existing on the source is only flagged IsDeleted
				// unless the removal is permanent. Its ACL entries are removed either way.
				if (deletePermanently || !ItemSecurityRoleExists(item, role))
				{
					roles.Remove(role);
					_securityRoleToItem.Remove(role);
					RaiseItemSecurityRoleRemoved(this, new ItemSecurityRoleEventArgs(item, role));
				}
				else
				{
					role.IsDeleted = true;
				}
				RemoveACLEntriesForRole(role);
				role.Modified -= itemRole_Modified;
			}
		} // end RemoveItemSecurityRole()

		protected virtual void RemoveAllItemSecurityRoles(InfoItem item)
		{
			RemoveAllItemSecurityRoles(item, false);
		} // end of RemoveAllItemSecurityRoles()

		/// <summary>
		/// Remove all <see cref="SecurityRole"/>s for <see cref="InfoItem"/>.
		/// </summary>
		protected virtual void RemoveAllItemSecurityRoles(InfoItem item, bool deletePermanently)
		{
			List<SecurityRole> roles;
			if (!_itemToSecurityRoles.TryGetValue(item, out roles))
			{
				return;
			}
			foreach (SecurityRole securityRole in roles.ToArray())
			{
				RemoveItemSecurityRole(item, securityRole, deletePermanently);
			}

			_itemToSecurityRoles.Remove(item);
		} // end of RemoveAllItemSecurityRoles()

		protected void RemoveACLEntriesForRole(SecurityRole role)
		{
			lock (_itemToAccessControl)
			{
				foreach (var acl in _itemToAccessControl)
				{
					AccessControlList list = acl.Value;

					foreach (AccessControlListEntry entry in list.Where(acle => acle.Role == role).ToList())
						list.RemoveEntry(entry);
				}
			}
		} // end of RemoveACLEntriesForRole()

		/// <summary>
		/// Indicates whether the given <see cref="SecurityRole"/> exists on the current source.
		/// </summary>
		public virtual bool ItemSecurityRoleExists(InfoItem item, SecurityRole role)
		{
			return false;
		} // end of ItemSecurityRoleExists()

		private void itemRole_Modified(object sender, SecurityPermissionEventArgs e)
		{
			InfoItem item;
			if (!_securityRoleToItem.TryGetValue(e.Permission, out item))
			{
				throw new NullReferenceException("item");
			}
			RaiseItemSecurityRoleModified(sender, new ItemSecurityRoleEventArgs(item, (SecurityRole)e.Permission));
		}

		/// <summary>
		/// Adds <see cref="SecurityRole"/> for <see cref="Type"/>.
		/// </summary>
		public void AddRole(Type itemType, SecurityRole role)
		{
			// Same guard as AddPermission, except that AddRole does not reject plain permissions.
			if (!_isInitializing && !(InfoStore.IsReading || InfoStore.IsLoading) && !_allowCustomizedRoles)
				throw new DEUnexpectedException("role");

			SecurityRoleCollection roles;
			if (!_itemTypeToRoles.TryGetValue(itemType, out roles))
			{
				roles = new SecurityRoleCollection();
				_itemTypeToRoles[itemType] = roles;
			}
			else if (roles.Contains(role)) return;

			roles.Add(role);

			RaiseSecurityRoleAdded(this, new SecurityPermissionEventArgs(role));

		} // end of AddRole()

		/// <summary>
		/// Removes <see cref="SecurityRole"/> for <see cref="Type"/>.
		/// </summary>
		public void RemoveRole(Type itemType, SecurityRole role)
		{
			if (!(InfoStore.IsLoading || InfoStore.IsReading) && !_allowCustomizedRoles)
				throw new DEUnexpectedException("role");

			SecurityRoleCollection roles;
			if (_itemTypeToRoles.TryGetValue(itemType, out roles))
			{
				if (!roles.Contains(role))
					return;

				roles.Remove(role);

				// A type whose last role is removed is dropped, so GetRoles(type) then falls back
				// to the InfoItem roles.
				if (roles.Count == 0)
				{
					_itemTypeToRoles.Remove(itemType);
				}

				RaiseSecurityRoleRemoved(this, new SecurityPermissionEventArgs(role));
			}
		} // end of RemoveRole()

		/// <summary>
		/// Updates <see cref="SecurityRole"/> for <see cref="Type"/>.
		/// </summary>
		public void ModifyRole(Type itemType, SecurityRole role, string roleName, SecurityPermissionCollection permissions)
		{
			if (!(InfoStore.IsLoading || InfoStore.IsReading) && !_allowCustomizedRoles)
				throw new DEUnexpectedException("role");

			SecurityRoleCollection roles;
			if (_itemTypeToRoles.TryGetValue(itemType, out roles))
			{
				if (!roles.Contains(role))
					throw new DEUnexpectedException("role");

				// Updates the stored instance, which may be a different object equal to the given
				// role.
				foreach (SecurityRole securityRole in roles)
				{
					if (securityRole == role)
					{
						securityRole.DisplayName = roleName;
						securityRole.Permissions = permissions;
						RaiseSecurityRoleModified(this, new SecurityPermissionEventArgs(securityRole));
						return;
					}
				}
			}
		} // end of ModifyRole()

		/// <summary>
		/// Gets <see cref="SecurityRole"/> by name for <see cref="Type"/>.
		/// </summary>
		public SecurityRole GetRoleByName(Type itemType, String roleName)
		{
			if (roleName == SecurityPermission.NoPermissions.Name)
				return SecurityRole.NoRole;

			SecurityRoleCollection roles;
			if (_itemTypeToRoles.TryGetValue(itemType, out roles))
			{
				return roles[roleName];
			}
			throw new InvalidOperationException("No roles to provided type");
		} // end of GetRoleByName()


		/// <summary>
		/// Actually this would get an itemRole, but the code's flow is about infoItemRoles that have already been deployed.
		/// </summary>
		public SecurityRole GetRoleById(int id)
		{
			return GetRoleById(null, id);
		}

		/// <summary>
		/// Actually this would get an itemRole, but the code's flow is about infoItemRoles that have already been deployed.
		/// </summary>
		public SecurityRole GetRoleById(Type itemType, int id)
		{
			foreach (var typeRoles in _itemTypeToRoles)
			{
				// With a null type, only the first type's collection is searched, because the loop
				// returns on its first pass.
				if (itemType != null && itemType != typeRoles.Key)
					continue;

				var roles = typeRoles.Value;
				if (roles == null)
					return null;

				return roles.FirstOrDefault(role => role.Id == id);
			}

			return null;
		}

		/// <summary>
		/// Gets <see cref="SecurityRole"/>s for <see cref="InfoItem"/> of <see cref="Type"/>.
		/// </summary>
		/// <returns>Empty collection if the item has no roles.</returns>
		public SecurityRoleCollection GetRoles(Type itemType)
		{
			SecurityRoleCollection roles;
			// Falls back to the InfoItem roles, then to an empty collection, the same way as
			// GetPermissions.
			if (!_itemTypeToRoles.TryGetValue(itemType, out roles))
			{
				_itemTypeToRoles.TryGetValue(typeof(InfoItem), out roles);
			}
			// Provide empty collection otherwise
			return roles ?? new SecurityRoleCollection();
		} // end of GetRoles()

		/// <summary>
		/// Gets <see cref="SecurityRole"/>s for supported <see cref="InfoItem"/>s of <see cref="InfoItemCollection"/>.
		/// </summary>
		public virtual SecurityRoleCollection GetRoles(InfoItem item)
		{
			Type permissionType = GetPermissionsItemType(item);

			return GetRoles(permissionType);
		} // end of GetRoles()

		/// <summary>
		/// Gets <see cref="SecurityRole"/>s for supported <see cref="InfoItem"/> types of <see cref="InfoItemCollection"/>.
		/// </summary>
		public virtual SecurityRoleCollection GetRoles(InfoItemCollection items)
		{
			SecurityRoleCollection roles = new SecurityRoleCollection();
			foreach (InfoItem item in items)
			{
				Type permissionType = GetPermissionsItemType(item);
				foreach (SecurityRole role in GetRoles(permissionType))
				{
					if (!roles.Contains(role))
					{
						roles.Add(role);
					}
				}
			}

			return roles;
		} // end of GetRoles()

		/// <summary>
		/// Gets <see cref="SecurityRole"/>s for <see cref="InfoStore"/>.
		/// This is <see cref="SecurityRole"/>s that can be this source or which will be generateds to this source.
		/// </summary>
		public List<SecurityRole> GetRoles()
		{
			List<SecurityRole> roles = new List<SecurityRole>();
			foreach (var collection in _itemTypeToRoles.Values)
			{
				roles.AddRange(collection);
			}
			return roles;
		} // end of GetRoles()

		/// <summary>
		/// Removes all <see cref="SecurityRole"/>s.
		/// </summary>
		public void ClearRoles()
		{
			foreach (var roles in _itemTypeToRoles.Values)
			{
				roles.Clear();
			}

			_itemTypeToRoles.Clear();
		} // end of ClearRoles()

		/// <summary>
		/// Removes all <see cref="SecurityRole"/>s.
		/// </summary>
		public void ClearRoles(Type itemType)
		{
			SecurityRoleCollection roles;
			if (!_itemTypeToRoles.TryGetValue(itemType, out roles))
				return;

			roles.Clear();
		} // end of ClearRoles()

		/// <summary>
		/// Gets list of security roles for given item.
		/// </summary>
		/// <returns>Null if the item has no roles.</returns>
		public virtual List<SecurityRole> GetItemSecurityRoles(InfoItem item)
		{
			List<SecurityRole> roles;
			if (_itemToSecurityRoles.TryGetValue(item, out roles))
			{
				return roles;
			}
			return null;
		} // end of GetItemSecurityRoles()

		/// <summary>
		/// Gets <see cref="SecurityRole"/>s attached to collection of items (used in bulk deployment).
		/// </summary>
		public virtual IEnumerable<SecurityRole> GetItemSecurityRoles(InfoItemCollection items)
		{
			if(items == null) yield break;

			foreach (var item in items)
			{
				List<SecurityRole> itemRoles = GetItemSecurityRoles(item);
				if (itemRoles == null)
					continue;

				foreach (var role in itemRoles)
				{
					yield return role;
				}
			}
		}

		/// <summary>
		/// Gets <see cref="InfoItem"/> <see cref="SecurityRole"/> belongs to.
		/// </summary>
		public virtual InfoItem GetItemFromSecurityRole(SecurityRole role)
		{
			InfoItem item;
			if (_securityRoleToItem.TryGetValue(role, out item))
			{
				return item;
			}
			return null;
		} // end of GetItemFromSecurityRole()

		/// <summary>
		/// Gets dummy <see cref="SecurityRole"/>s given item can have assigned to itself.
		/// Should be overloaded where it is mandatory.
		/// </summary>
		/// <returns></returns>
		public virtual IEnumerable<SecurityRole> GetDummyItemSecurityRoles(InfoItem item)
		{
			// default, do nothing
			yield break;
		}

		public virtual IEnumerable<SecurityRole> GetDummyItemSecurityRoles(int languageId, InfoItem item)
		{
			// default, do nothing
			yield break;
		}

		public virtual IEnumerable<SecurityRole> GetDummyItemSecurityRoles(int languageId, InfoItem item, Guid[] associatedSiteFeatures)
		{
			// default, do nothing
			yield break;
		}

		public virtual SecurityRole GetItemSecurityRoleById(InfoItem item, int id)
		{
			throw new NotSupportedException();
		}

		/// <summary>
		/// Gets <see cref="SecurityRole"/> by name of the role of the given info item.
		/// </summary>
		public virtual SecurityRole GetItemSecurityRoleByName(InfoItem item, string roleName)
		{
			List<SecurityRole> roles;
			if (!_itemToSecurityRoles.TryGetValue(item, out roles))
				return null;

			return roles.AsParallel().FirstOrDefault(role => role.Name == roleName);
		} // end of GetItemSecurityRoleByName()

		/// <summary>
		/// Gets  the info item type that defines the role context type. 
		/// Returns null if the role does not exists.
		/// </summary>
		public Type GetRoleContextType(SecurityRole role)
		{
			Type retType = null;
			foreach (KeyValuePair<Type, SecurityRoleCollection> pair in _itemTypeToRoles)
			{
				if (pair.Value.Contains(role))
				{
					retType = pair.Key;
					break;
				}
			}
			return retType;
		} // end of GetRoleContextType()

		public virtual void BreakInheritance(InfoItem item)
		{
			throw new NotSupportedException();
		} // end of BreakInheritance()

		public virtual void CreateInheritance(InfoItem item)
		{
			throw new NotSupportedException();
		} // end of CreateInheritance()

		public virtual bool CanChangeInheritance(InfoItem item)
		{
			return false;

		} // end of CanChangeInheritance()

		public virtual User CreateUser(string name, string displayName, string uid, string email, ArrayList additionalData)
		{
			return new User(name, displayName, uid, email);
		} // end of CreateUser()

		public virtual Group CreateGroup(string name, string displayName, string description, string uid,
			ArrayList additionalData)
		{
			return new Group(name, displayName, description, uid);
		} // end of CreateGroup()

		public virtual SecurityPermission CreatePermission(string name, string displayName, UInt64[] mask, string description, bool readOnly)
		{
			return new SecurityPermission(name, displayName, mask, description, readOnly);
		} // end of CreatePermission()

		public virtual SecurityRole CreateRole(string name, string displayName, string description, SecurityPermission[] permissions)
		{
			return new SecurityRole(name, description, permissions);
		} // end of CreateRole()

		public virtual AccessControlList CreateAccessControlList()
		{
			return CreateAccessControlList(null);
		} // end of CreateAccessControlList()

		public virtual AccessControlList CreateAccessControlList(InfoItem item)
		{
			if (item == null)
				return new AccessControlList();
			return new AccessControlList(item);
		} // end of CreateAccessControlList()



		/// <summary>
		/// Updates group members when they differ from the given ones.
		/// </summary>
		public virtual void UpdateItemGroup(InfoItem item, Group group, SecurityEntityCollection members, SecurityEntity groupOwner)
		{
			bool update = group.Count != members.Count;

			if (!update && members.AsParallel().Any(entity => !@group.Contains(entity)))
				update = true;

			if (update)
			{
				group.SetEntities(members);
			}
		} // end of UpdateItemGroup()

		/// <summary>
		/// Creates group used for storing <see cref="SecurityEntity"/>s in it.
		/// </summary>
		public virtual Group CreateItemGroup(InfoItem owner, string name, string email, string description, SecurityEntityCollection groupMembers, SecurityEntity groupOwner, Type groupType)
		{
			throw new NotSupportedException();
		} // end of CreateItemGroup()

		public virtual User CreateItemUser(InfoItem owner, string loginName)
		{
			return null;
		} // end of CreateItemUser()

		#region PermissionsMappings

		public void AddPermissionMapping(PermissionMapping mapping)
		{
			if (mapping == null)
			{
				throw new ArgumentNullException("mapping");
			}

			// Prevent multiple mappings between the same stores
			if (_permissionsMappings.Contains(mapping))
			{
				return;
			}

			// Only one permission mapping is kept per source store. A mapping from the same store
			// but a different security object replaces the old one. One from the same security
			// object is ignored.
			foreach (PermissionMapping permissionsMapping in _permissionsMappings)
			{
				if (permissionsMapping.SourceSecurity.InfoStore == mapping.SourceSecurity.InfoStore)
				{
					if (permissionsMapping.SourceSecurity != mapping.SourceSecurity)
					{
						RemovePermissionMapping(permissionsMapping);
						break;
					}
					return;
				}
			}

			_permissionsMappings.Add(mapping);
			mapping.Register();
			mapping.MappingModified += OnPermissionMappingModified;
			mapping.EntryAdded += OnPermissionMappingEntryAdded;
			mapping.EntryRemoved += OnPermissionMappingEntryRemoved;

			// Removing a source role or a target item entity prunes the mapping entries that refer
			// to it.
			mapping.SourceSecurity.SecurityRoleRemoved += OnSecurityRoleRemoved;
			mapping.TargetSecurity.ItemEntitiesRemoved += OnTargetItemEntityRemoved;
			
			RaisePermissionMappingAdded(this, new PermissionMappingEventArgs(mapping));
		} // end of AddPermissionMapping()
		    
		public void RemovePermissionMapping(PermissionMapping mapping)
		{
			if (mapping == null)
			{
				throw new ArgumentNullException("mapping");
			}

			if (_permissionsMappings.Contains(mapping))
			{
				_permissionsMappings.Remove(mapping);
				mapping.MappingModified -= OnPermissionMappingModified;
				mapping.EntryAdded -= OnPermissionMappingEntryAdded;
				mapping.EntryRemoved -= OnPermissionMappingEntryRemoved;

				mapping.SourceSecurity.SecurityRoleRemoved -= OnSecurityRoleRemoved;
				mapping.TargetSecurity.ItemEntitiesRemoved -= OnTargetItemEntityRemoved;

				RaisePermissionMappingRemoved(this, new PermissionMappingEventArgs(mapping));
				// The mapping is disposed once removed, so it cannot be re-added afterwards.
				mapping.Dispose();
			}
		} // end of RemovePermissionMapping()

		public IEnumerable<PermissionMapping> PermissionMappings
		{
			get
			{
				return _permissionsMappings;
			}
		} // end of PermissionMappings

		public PermissionMapping GetPermissionMapping(InfoStore sourceStore)
		{
			// Requires the mapping's security to be the store's current security object, so
			// mappings left over from a replaced security object are not returned.
			return _permissionsMappings.AsParallel().FirstOrDefault(spm => spm.SourceSecurity.InfoStore == sourceStore && spm.SourceSecurity == sourceStore.InfoStoreSecurity);
		} // end of GetPermissionMapping()

	    public void OnPermissionMappingModified(object sender, PermissionMappingEventArgs e)
		{
			RaisePermissionMappingModified(this, e);
		}

		public void OnPermissionMappingEntryAdded(object sender, PermissionMappingEntryEventArgs e)
		{
			RaisePermissionMappingEntryAdded(this, e);	
		}

		public void OnPermissionMappingEntryRemoved(object sender, PermissionMappingEntryEventArgs e)
		{
			RaisePermissionMappingEntryRemoved(this, e);
		}

		#endregion PermissionsMappings

		public virtual void GeneratePermissionMappingSuggestion(PermissionMapping mapping, InfoItemCollection sourceItems, InfoItem targetItem, object deployOptions)
		{
			// Default do nothing
		} // end of GeneratePermissionMappingSuggestion()

		public virtual GroupCollection GetDummyGroups(Type context)
		{
			return new GroupCollection(0);
		}

		public bool IsDummyGroup(Group group, Type context)
		{
			return GetDummyGroups(context).Contains(group);
		} // end of IsDummyGroup()

		/// <summary>
		/// Used for custom groups mapping; maps from dummy group to real group.
		/// </summary>
		/// <param name="dummyGroup">group preloaded and saved to current item</param>
		/// <param name="item">item the group belongs to</param>
		/// <returns>InfoStoreSecurity group explicitly for the item</returns>
		protected Group DummyGroupToGroup(Group dummyGroup, InfoItem item)
		{
			Type contextPermissionType = GetPermissionsItemType(item);

			if (!IsDummyGroup(dummyGroup, contextPermissionType))
			{
				throw new ArgumentException("Provide group is not a dummy group", "dummyGroup");
			}

			return (Group)GetItemSecurityEntityByName(item, dummyGroup.Name);
		} // end of DummyGroupToGroup()

		#region Mapping Events Handlers

		private void OnSecurityRoleRemoved(object sender, SecurityPermissionEventArgs e)
		{
			if (!(e.Permission is SecurityRole))
			{
				return;
			}

			foreach (PermissionMapping mapping in _permissionsMappings)
			{
				foreach (PermissionMappingEntry entry in mapping.GetRoleEntries((SecurityRole) e.Permission))
				{
					mapping.Remove(entry);
				}
			}
		} // end of OnSecurityRoleRemoved()

		private void OnTargetItemEntityRemoved(object sender, ItemSecurityEntityEventArgs e)
		{
			// The target's removed-entity events must carry at least one entity. Non-user entities
			// are treated as groups.
			if(e.Entities == null || e.Entities.Count == 0)
				throw new DEUnexpectedException("no entities");
				
			foreach (var entity in e.Entities)
			{
				if (!(entity is User))
				{
					foreach (PermissionMapping mapping in _permissionsMappings)
					{
						foreach (PermissionMappingEntry entry in mapping.GetRoleToGroupEntries((Group) entity))
						{
							mapping.Remove(entry);
						}
					}
				}
			}
		} // end of OnTargetItemEntityRemoved()

		#endregion

		#region SecurityEntityMapping

		public void UpdatePermissionMapping(PermissionMapping permissionMapping)
		{
			PermissionMapping targetPermissionMapping = GetPermissionMapping(permissionMapping.SourceSecurity.InfoStore);

			if (targetPermissionMapping == null)
			{
				// Failures while adding or replacing are swallowed, and the previous mapping may
				// already be gone when AddPermissionMapping throws.
				try
				{
					AddPermissionMapping(permissionMapping);
				}
				catch {}
			}
			else
			{
				try
				{
					RemovePermissionMapping(targetPermissionMapping);
					AddPermissionMapping(permissionMapping);
				}
				catch {}
			}
		} // end of UpdatePermissionMapping()


		public void AddSecurityEntityMapping(SecurityEntityMapping mapping)
		{
			
			if (mapping == null)
			{
				throw new ArgumentNullException("mapping");
			}

			// Prevent multiple mappings between the same stores
			if (_entitiesMappings.Contains(mapping))
			{
				return;
			}

			// Only the first entity mapping per source store is kept. Later ones are ignored, not
			// merged; use UpdateSecurityEntityMapping to merge.
			if (_entitiesMappings.Any(m => m.SourceSecurity.InfoStore == mapping.SourceSecurity.InfoStore))
			{
				return;
			}

			_entitiesMappings.Add(mapping);
			mapping.Register();
			mapping.SecurityEntityPairAdded += OnSecurityEntityPairAdded;
			mapping.SecurityEntityPairRemoved += OnSecurityEntityPairRemoved;
			
			RaiseSecurityEntityMappingAdded(this, new SecurityEntityMappingEventArgs(mapping, null));
		} // end of AddSecurityEntityMapping()

		public void RemoveSecurityEntityMapping(SecurityEntityMapping mapping)
		{
			if (mapping == null)
			{
				throw new ArgumentNullException("mapping");
			}

			if (_entitiesMappings.Contains(mapping))
			{
				_entitiesMappings.Remove(mapping);
				mapping.SecurityEntityPairAdded -= OnSecurityEntityPairAdded;
				mapping.SecurityEntityPairRemoved -= OnSecurityEntityPairRemoved;

				RaiseSecurityEntityMappingRemoved(this, new SecurityEntityMappingEventArgs(mapping, null));
				mapping.Dispose();
			}
		} // end of RemoveSecurityEntityMapping()

		public void OnSecurityEntityPairAdded(object sender, SecurityEntityPairEventArgs e)
		{
			RaiseSecurityEntityPairAdded(this, e);
		}

		public void OnSecurityEntityPairRemoved(object sender, SecurityEntityPairEventArgs e)
		{
			RaiseSecurityEntityPairRemoved(this, e);
		}

		public IEnumerable<SecurityEntityMapping> EntitiesMappings
		{
			get
			{
				return _entitiesMappings.ToArray();
			}
		} // end of EntitiesMappings

        public SecurityEntityMapping GetEntitiesMapping(InfoStore sourceStore)
		{
            return _entitiesMappings.AsParallel().FirstOrDefault(sem => sem.SourceSecurity.InfoStore == sourceStore);
		}

		public void UpdateSecurityEntityMapping(SecurityEntityMapping entitiesMapping)
		{
            SecurityEntityMapping targetEntitiesMapping = GetEntitiesMapping(entitiesMapping.SourceSecurity.InfoStore);

			if (targetEntitiesMapping == null)
			{
				try
				{
					AddSecurityEntityMapping(entitiesMapping);
				}
				catch {}
			}
			else
			{
				// Merges into the existing mapping in place. Pairs with no similar counterpart are
				// removed, and new pairs are added as clones so the two mappings share no pair
				// objects.
				var removed = targetEntitiesMapping.AsParallel().Where(pair => !entitiesMapping.ContainsSimilar(pair)).ToList();
				targetEntitiesMapping.RemoveRange(removed);
				var added = entitiesMapping.AsParallel().Where(pair => !targetEntitiesMapping.ContainsSimilar(pair)).Select(pair => (SecurityEntityPair)pair.Clone()).ToList();
				targetEntitiesMapping.AddRange(added);
			}
		} // end of UpdateSecurityEntityMapping()

		
		public virtual string GetValidGroupName(string groupName)
		{
			return groupName;
		} // end of GetValidGroupName()

		public void UpdateGroupMapping(SecurityGroupsMapping groupsMapping)
		{
            SecurityGroupsMapping targetGroupsMapping = GetGroupsMapping(groupsMapping.SourceSecurity.InfoStore);

			if (targetGroupsMapping == null)
			{
				try
				{
					AddSecurityGroupMapping(groupsMapping);
				}
				catch {}
			}
			else
			{
				var removed = targetGroupsMapping.AsParallel().Where(pair => !groupsMapping.ContainsSimilar(pair)).ToList();
				targetGroupsMapping.RemoveRange(removed);
				var added = groupsMapping.AsParallel().Where(pair => !targetGroupsMapping.ContainsSimilar(pair)).Select(pair => (SecurityGroupsPair)pair.Clone()).ToList();
				targetGroupsMapping.AddRange(added);
			}
		} // end of UpdateGroupMapping()

        public SecurityGroupsMapping GetGroupsMapping(InfoStore sourceStore)
		{
            return _groupsMappings.AsParallel().FirstOrDefault(sem => sem.SourceSecurity.InfoStore == sourceStore);
		}


		public void AddSecurityGroupMapping(SecurityGroupsMapping mapping)
		{
			if (mapping == null)
			{
				throw new ArgumentNullException("mapping");
			}

			// Prevent multiple mappings between the same stores
			if (_groupsMappings.Contains(mapping))
			{
				return;
			}

			if (_groupsMappings.Any(m => m.SourceSecurity.InfoStore == mapping.SourceSecurity.InfoStore))
			{
				return;
			}

			_groupsMappings.Add(mapping);
			mapping.Register();
			mapping.SecurityGroupPairAdded += OnSecurityGroupsPairAdded;
			mapping.SecurityGroupPairRemoved += OnSecurityGroupsPairRemoved;

			RaiseSecurityGroupsMappingAdded(this, new SecurityGroupsMappingEventArgs(mapping, null));
		} // end of AddSecurityGroupMapping()

		public void RemoveSecurityGroupMapping(SecurityGroupsMapping mapping)
		{
			if (mapping == null)
			{
				throw new ArgumentNullException("mapping");
			}

			if (_groupsMappings.Contains(mapping))
			{
				_groupsMappings.Remove(mapping);
				mapping.SecurityGroupPairAdded -= OnSecurityGroupsPairAdded;
				mapping.SecurityGroupPairRemoved -= OnSecurityGroupsPairRemoved;

				RaiseSecurityGroupsMappingRemoved(this, new SecurityGroupsMappingEventArgs(mapping, null));
				mapping.Dispose();
			}
		} // end of RemoveSecurityGroupMapping()

		public void OnSecurityGroupsPairAdded(object sender, SecurityGroupPairEventArgs e)
		{
			RaiseSecurityGroupsPairAdded(this, e);
		}

		public void OnSecurityGroupsPairRemoved(object sender, SecurityGroupPairEventArgs e)
		{
			RaiseSecurityGroupsPairRemoved(this, e);
		}

		public SecurityGroupsMapping[] GroupsMappings
		{
			get
			{
				return _groupsMappings.ToArray();
			}
		} // end of GroupsMappings

		#endregion SecurityEntityMapping

		#region SecuritySynchronization

		public virtual GroupCollection GetDefaultSecurityGroups(string siteTitle, string siteUrl, SecurityEntity owner, int lcid, bool isSubsite, Guid[] associatedFeatures)
		{
			throw new NotImplementedException();
		} // end of GetDefaultSecurityGroups()

        public virtual void ClearDefaultSecurityGroupsCaching(InfoItem composite)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        /// <summary>
        /// Returns tagged security deployment options for InfoItems of the concrete platform.
        /// </summary>
        /// <returns>Tagged options if infoitem supports them, or none if any source item needs to be taken.</returns>
        public virtual SecurityDeployOptions GetSecurityDeployOptions(InfoItem targetItem)
        {
            return SecurityDeployOptions.None;
        }

		/// <summary>
		/// Sets security for items on the given <see cref="InfoStore"/>.
		/// </summary>
		/// <remarks>Takes into account only the first url.</remarks>
		public void SetInfoItemSecurity(InfoItem targetItem, InfoItemCollection sourceItems, bool reportMode, Report report, bool isFirst)
		{
			//no need to deal with this unless relevant...
			if (!HasSecurityDefinitions(targetItem))
				return;

            AceOptionsCollection aces = GenerateInfoItemSecurityOptions(targetItem, sourceItems);
			
            // The mapping is looked up for the first source item's store only, so all source items
            // are assumed to come from one store.
            PermissionMapping mapping = GetPermissionMapping(sourceItems[0].InfoStore);

			AssignSecurityOptions(targetItem, sourceItems, aces, mapping, reportMode, report, isFirst);
		} // end of SetInfoItemSecurity()

		protected virtual void AssignSecurityOptions(InfoItem targetItem, InfoItemCollection sourceItems, AceOptionsCollection acesColl, PermissionMapping mapping, bool reportMode, Report report, bool isFirst)
		{
			throw new NotSupportedException();
		} // end of AssignSecurityOptions()

		/// <summary>
		/// Converts the given nodes to their appropriate <see cref="AceOptionsCollection"/>s.
		/// </summary>
		private AceOptionsCollection GenerateInfoItemSecurityOptions(InfoItem targetItem, InfoItemCollection sourceItems)
		{
			AceOptionsCollection acesColl = new AceOptionsCollection(InfoStoreUtility.IsInfoStoreTypeSps2007Plus(targetItem.InfoStore.InfoStoreType));

			foreach (InfoItem sourceItem in sourceItems)
			{
				GenerateInfoItemSecurityOptions(targetItem, sourceItem, acesColl);
			}

			return acesColl;
		} // end of GenerateInfoItemSecurityOptions()

		/// <summary>
		/// Converts the given node into an <see cref="AceOptionsCollection"/>.
		/// </summary>
		private void GenerateInfoItemSecurityOptions(InfoItem targetItem, InfoItem sourceItem, AceOptionsCollection acesColl)
		{
			// Climbs from the target item to the nearest ancestor that declares security deploy
			// options. If none declares them, targetItem ends as null.
			while (targetItem != null && GetSecurityDeployOptions(targetItem) == SecurityDeployOptions.None)
				targetItem = targetItem.Parent;

			//no need to deal with this unless relevant...
			if (!HasSecurityDefinitions(targetItem))
				return;

			switch (GetSecurityDeployOptions(targetItem))
			{
				case SecurityDeployOptions.SourceItem:
					DeploySourceItemSecurity(targetItem, sourceItem, acesColl);
					break;
				case SecurityDeployOptions.CompositeHierarchy:
					if (sourceItem is CompositeInfoItem)
					{
						DeployCompositeHierarchySecurity(targetItem, (CompositeInfoItem)sourceItem, acesColl);
					}
					else //In the case of subsites fallback to source item security...
					{
						DeploySourceItemSecurity(targetItem, sourceItem, acesColl);
					}
					break;
				case SecurityDeployOptions.DirectItems:
					// DirectItems casts the source item to a collection, so the source item must
					// be an InfoItemCollection in this mode.
					DeployDirectItemsSecurity(targetItem, (InfoItemCollection)sourceItem, acesColl);
					break;
				case SecurityDeployOptions.None:
					break;
				default:
					throw new DEUnexpectedException(); //sanity
			}

			PermissionMapping mapping = GetPermissionMapping(sourceItem.InfoStore);

            // Mapping entries that ask for a new target role are resolved here. If the role does
            // not exist yet on the target it is created, and the entry is swapped for a plain
            // role-to-roles entry. A role that already exists only gets logged, and its entry is
            // left unchanged.
            foreach (SecurityRole role in sourceItem.InfoStore.InfoStoreSecurity.GetRoles(sourceItem))
            {
                var entries = mapping.GetRoleEntries(role);
                if (entries != null)
                {
                    RoleToNewSPRolesEntry roleToEntry = entries.FirstOrDefault() as RoleToNewSPRolesEntry;
                    if (roleToEntry != null && roleToEntry.TargetRoles.Contains(RoleToNewSPRolesEntry.CreateNewRole))
                    {
                        bool exists;
                        CreateRoleMappingRoles(targetItem, roleToEntry, out exists);
                        if (exists)
                        {
                            Log.WriteLine(LogLevel.Debug, "SPS2003Handler", "Cannot add role as it already exists in target, avoiding addin role '{0}' in target", role.DisplayName);
                        }
                        else
                        {
                            mapping.Remove(roleToEntry);
                            mapping.Add(new RoleToSPRolesEntry(roleToEntry.SourceItemUrl, roleToEntry.SourceRole, roleToEntry.TargetRoles, roleToEntry.Type));
                        }
                    }
                }
            }

			// Each collected ace is matched back to a source role by its merged allow mask. The
			// role's mapping then decides the target roles (2007+) or the target groups (older
			// stores).
			foreach (AceDeployOptions ace in acesColl)
			{
				SecurityRoleCollection matchingRoles = GetBestMatchRoles(ace.SourceAllowMask, sourceItem.InfoStore, sourceItem);
				if (matchingRoles != null && matchingRoles.Count != 0)
			    {
			        SecurityRole role = GetCorrectBestRole(matchingRoles, ace.RoleName);
			        IEnumerable<PermissionMappingEntry> entries = mapping.GetItemRoleEntries(targetItem, role);
					if (InfoStoreUtility.IsInfoStoreTypeSps2007Plus(_infoStore.InfoStoreType))
					{
						PermissionMappingEntry entry = entries.FirstOrDefault();
						var entryAsSpRoles = entry as RoleToSPRolesEntry;
			            if (entryAsSpRoles != null)
			            {
			                SecurityRoleCollection targetRoles = entryAsSpRoles.TargetRoles;
			                ace.Roles = targetRoles;
			            }
					}
					else
					{
						foreach (RoleToGroupEntry entry in entries.OfType<RoleToGroupEntry>())
						{
							Group g = entry.Group;
							// The same group is not added twice to one ace.
							if (!ace.Groups.Contains(g))
								ace.Groups.Add(g);
						}
					}
				}
			}
		} // end of GenerateInfoItemSecurityOptions()


        /// <summary>
        /// Returns the first role unless a source role name is given and several candidates exist.
        /// In that case a candidate whose Name equals that name is preferred.
        /// </summary>
        public SecurityRole GetCorrectBestRole(SecurityRoleCollection matchingRoles, string roleNameAtSource)
        {
            var roleAtTarget = matchingRoles.First();
            if (string.IsNullOrEmpty(roleNameAtSource) || matchingRoles.Count <= 1)
                return roleAtTarget;
            foreach (var secRole in matchingRoles)
                if (secRole.Name == roleNameAtSource)
                {
                    roleAtTarget = secRole;
                    break;
                }
            return roleAtTarget;
        }
		protected virtual void CreateRoleMappingRoles(InfoItem targetItem, RoleToNewSPRolesEntry roleToNewSPRolesEntry, out bool exists)
		{
			exists = false;
		}

		private void DeploySourceItemSecurity(InfoItem targetItem, InfoItem sourceItem, AceOptionsCollection aceOptionsColl)
		{
			if (targetItem.InfoStore.InfoStoreSecurity != this)
				throw new DEUnexpectedException("InfoStoreSecurity");

			IEnumerable<AccessControlListEntry> entries = sourceItem.InfoStore.InfoStoreSecurity.GetDeployReadOnlyPermissions(sourceItem);
			if (entries == null)
			{
				return;
			}

			PermissionMapping mapping = GetPermissionMapping(sourceItem.InfoStore);
			SecurityEntityMapping entitiesMapping = GetEntitiesMapping(sourceItem.InfoStore);
			
			foreach (AccessControlListEntry entry in entries)
			{
				SecurityEntity securityEntity = entry.Entity;

                // The entry's entity plus every nested group reachable through membership is
                // collected. The set stops a group that contains itself, directly or indirectly,
                // from looping forever. Users inside groups are not added to the set.
                var set = new HashSet<SecurityEntity>();
                set.Add(securityEntity);
                if (securityEntity is Group)
                {
                    var groupsMembersQueue = new Queue<Group>();
                    groupsMembersQueue.Enqueue((Group)securityEntity);
                    while (groupsMembersQueue.Count > 0)
                    {
                        foreach (SecurityEntity member in groupsMembersQueue.Dequeue())
                        {
                            if (member is Group && !set.Contains(member))
                            {
                                groupsMembersQueue.Enqueue((Group)member);
                                set.Add(member);
                            }
                        }
                    }
                }

                foreach (SecurityEntity member in set)
                {
                    // Each collected entity is translated through the entity mapping. Entities
                    // without a target are skipped.
                    SecurityEntity targetSecurityEntity = entitiesMapping.GetTarget(member);

                    if (targetSecurityEntity == null)
                    {
                        // this happens usually when target item security entities are not yet loaded, usually planned for the middle of sorting phase.
                        continue;
                    }

                    // Directory-backed entities are always accepted. Other targets must already
                    // belong to the target item.
                    if (targetSecurityEntity is IADSecurityEntity || HasItemSecurityEntity(targetItem, targetSecurityEntity))
                    {
                        // whether it is the first occurence of the entity
                        bool firstEntry = false;

                        AceDeployOptions ace = null;
                        // Only for SPS2003 targets is an existing ace for the same entity reused.
                        // Otherwise every entry creates a new ace, and firstEntry is then always
                        // true.
                        if (targetItem.InfoStore.InfoStoreType == InfoStoreType.SPS2003)
                        {
                            var aces = aceOptionsColl[targetSecurityEntity];
                            if (aces.Count > 0)
                                ace = (AceDeployOptions)aces[0];
                        }

                        if (ace == null)
                        {
                            ace = new AceDeployOptions(targetSecurityEntity, entry.Role == null ? null : entry.Role.Name, new ulong[] { 0 }, new ulong[] { 0 });
                            aceOptionsColl.Add(ace);
                            firstEntry = true;
                        }

                        // The first source entry for a target entity seeds the mask. Later entries
                        // for the same entity are merged into it.
                        if (firstEntry)
                        {
                            ace.SourceAllowMask[0] = entry.AllowMask[0];
                        }
                        else
                        {
                            // Strict mappings intersect masks and others unite them. For example,
                            // 1100 and 0110 give 0100 when strict and 1110 otherwise. Only the
                            // first 64-bit word is merged.
                            if (mapping.IsStrict)
                            {
                                ace.SourceAllowMask[0] = ace.SourceAllowMask[0] & entry.AllowMask[0];
                            }
                            else
                            {
                                ace.SourceAllowMask[0] = ace.SourceAllowMask[0] | entry.AllowMask[0];
                            }
                        }

                        // Pre-2007 targets translate the matched source role into target
                        // permission masks here. For 2007+ targets the roles are assigned later in
                        // GenerateInfoItemSecurityOptions.
                        if (!InfoStoreUtility.IsInfoStoreTypeSps2007Plus(_infoStore.InfoStoreType))
                        {
                            SecurityRoleCollection matchingRoles = GetBestMatchRoles(entry.AllowMask,
                                                                                     sourceItem.InfoStore, sourceItem);
                            if (matchingRoles != null && matchingRoles.Count != 0)
                            {
                                SecurityRole targetItemSecurityRole = GetCorrectBestRole(matchingRoles,
                                                                                         ace.RoleName);
                                foreach (
                                    PermissionMappingEntry targetEntry in
                                        mapping.GetItemRoleEntries(targetItem, targetItemSecurityRole))
                                {
                                    // Group entries are handled by the caller's ace.Groups loop,
                                    // so they are skipped here. Any entry type other than group or
                                    // permissions throws.
                                    if (targetEntry is RoleToGroupEntry)
                                    {
                                        continue;
                                    }

                                    if (targetEntry is RoleToPermissionsEntry)
                                    {
                                        ulong permissionsMask = ((RoleToPermissionsEntry)targetEntry).TargetPermissions.GetPermissionsMask()[0];
                                        if (firstEntry)
                                        {
                                            ace.AllowMask[0] = permissionsMask;
                                        }
                                        else
                                        {
                                            if (mapping.IsStrict)
                                            {
                                                ace.AllowMask[0] = ace.AllowMask[0] & permissionsMask;
                                            }
                                            else
                                            {
                                                ace.AllowMask[0] = ace.AllowMask[0] | permissionsMask;
                                            }
                                        }
                                    }
                                    else
                                    {
                                        throw new DEUnexpectedException("targetEntry"); //sanity
                                    }
                                }
                            }
                        }
                    }
                }
			}
		} // end of DeploySourceItemSecurity()


		private void DeployCompositeHierarchySecurity(InfoItem targetItem, CompositeInfoItem sourceItem, AceOptionsCollection aceOptionsColl)
		{
            var queue = new Queue<CompositeInfoItem>();
            queue.Enqueue(sourceItem);

            while (queue.Count > 0)
            {
                var currentSource = queue.Dequeue();

                DeploySourceItemSecurity(targetItem, currentSource, aceOptionsColl);

                foreach (InfoItem child in currentSource)
                {
                    if (child is CompositeInfoItem)
                        queue.Enqueue((CompositeInfoItem)child);
                    else
                        DeploySourceItemSecurity(targetItem, child, aceOptionsColl);
                }
            }
		} // end of DeployCompositeHierarchySecurity()

		private void DeployDirectItemsSecurity(InfoItem targetItem, InfoItemCollection sourceItems, AceOptionsCollection aceOptionsColl)
		{
			foreach (InfoItem item in sourceItems)
			{
				DeploySourceItemSecurity(targetItem, item, aceOptionsColl);
			}
		} // end of DeployDirectItemsSecurity()

		/// <summary>
		/// Gets the specific info store security role that best match given permission mask enum
        /// Actually needed for creating a role in the target if the display name does not exists
		/// </summary>
		public SecurityRoleCollection GetBestMatchRoles(UInt64[] mask, InfoStore sourceStore, InfoItem item)
		{
			return GetBestMatchRoles(mask, sourceStore, new InfoItemCollection(item));
		} // end of GetBestMatchRoles()

		/// <summary>
		/// Gets the specific info store security role that best match given permission mask enum,for multiple items that are currently being migrated.
		/// </summary>
		protected SecurityRoleCollection GetBestMatchRoles(UInt64[] mask, InfoStore sourceStore, InfoItemCollection items)
		{
			// Picks the source role whose first mask word shares the most set bits with the given
			// mask. On a tie it keeps the role with fewer bits in total, so the narrower role
			// wins. For example, with mask 0111, role A = 1111 overlaps by 3 bits out of 4 and
			// role B = 0111 overlaps by 3 out of 3, so B is chosen. Only element [0] of each mask
			// is compared.
			SecurityRoleCollection roles = sourceStore.InfoStoreSecurity.GetRoles(items);
			SecurityRole matchingRole = null;
			int maxNumberOfBits = 0;
			int numberOfBits = 0;
		    SecurityRoleCollection s = new SecurityRoleCollection();
			foreach (SecurityRole role in roles)
			{
				// On specific case, the role has more then one permission because it was made by the combination of several predefined permissions
				// this should be respected and get the role that contains the most permissions
				UInt64 combinedMask = role.Value[0] & mask[0];
				// A zero overlap never qualifies, so a role sharing no bits with the mask is never
				// chosen.
				if (combinedMask > 0 && role != matchingRole)
				{
					int bits = BitsUtils.GetBitsCount(combinedMask);
					if (bits > maxNumberOfBits)
					{
						matchingRole = role;
						numberOfBits = BitsUtils.GetBitsCount(role.Value[0]);
						maxNumberOfBits = bits;
					}
					else if (bits == maxNumberOfBits)
					{
						int roleBitsCount = BitsUtils.GetBitsCount(role.Value[0]);
						if (numberOfBits > roleBitsCount)
						{
							matchingRole = role;
							numberOfBits = roleBitsCount;
						}
					}
				}
			}
			// The chosen role goes first, so GetCorrectBestRole's default of First() is the best
			// match. With no match the collection stays empty.
			if (matchingRole != null)
				s.Add(matchingRole);
			// Roles with exactly the same first mask word as the chosen one are added after it, so
			// a caller can pick among equivalents by name.
			foreach (SecurityRole role in roles)
			{
				if (role != matchingRole && matchingRole != null && matchingRole.Value[0] == role.Value[0])
					s.Add(role);
			}
			return s;
		} // end of GetBestMatchRoles()

		protected virtual IEnumerable<AccessControlListEntry> GetDeployReadOnlyPermissions(InfoItem sourceItem)
		{
			// An inheriting item uses the ACL of its nearest non-inheriting ancestor. With no such
			// ancestor, an empty ACL is returned.
			InfoItem current = sourceItem;
			if (sourceItem.InheritSecurity)
			{
				current = GetNextNonInheritedParent(sourceItem);
			}
            // This may still be null when the chosen item has no ACL, and callers return early on
            // null.
            if (current != null)
				return this[current];

			return new AccessControlList();
		} // end of GetDeployReadOnlyPermissions()

        /// <summary>
		/// Removes all permission mappings that are related to the security store being removed.
		/// </summary>
		/// <param name="removedSecurityStore"></param>
		internal void RemoveTracesOfSecurityStore(InfoStoreSecurity removedSecurityStore)
		{
			if(removedSecurityStore == null)
				return;

			// Snapshots are taken because each removal edits the list being filtered.
			foreach (var item in _permissionsMappings.ToArray().AsParallel().Where(mapping => mapping.SourceSecurity == removedSecurityStore))
			{
				RemovePermissionMapping(item);
			}
			foreach (var item in _entitiesMappings.ToArray().AsParallel().Where(mapping => mapping.SourceSecurity == removedSecurityStore))
			{
				RemoveSecurityEntityMapping(item);
			}
			foreach (var item in _groupsMappings.ToArray().AsParallel().Where(mapping => mapping.SourceSecurity == removedSecurityStore))
			{
				RemoveSecurityGroupMapping(item);
			}
		}

        public bool SupportsDeny
        {
            get
            {
                return _supportsDeny;
            }
        } // end of SupportsDeny

        public bool AllowCustomizedRoles
        {
            get
            {
                return _allowCustomizedRoles;
            }
        }

        public virtual InfoStoreSecurityVisualManager CreateVisualManager()
        {
            return null;
        } // end of CreateVisualManager()

		public InfoStore InfoStore
		{
			get
			{
				return _infoStore;
			}
		} // end of InfoStore

		public void DisposeEvents()
		{
			if (_infoStore != null)
				_infoStore.InfoItemRemoved -= infoStore_InfoItemRemoved;
		}

        public virtual void RemoveOldOwnerFromSiteGroups(InfoItem item, SecurityEntity entity)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        public virtual void AddNewOwnerToSiteGroups(InfoItem item, SecurityEntity entity)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        public void Dispose()
        {
            // Clear releases all tracked security. The item-removed subscription is only detached
            // by DisposeEvents.
            Clear();
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// For performance reasons not all items have permissions, such workspaces and members etc.
        /// </summary> 
        public virtual bool HasPermissionDefinitions(InfoItem firstItem)
        {
            return true;
        }


        internal void RemoveItemPermissionMappingEntries(CompositeInfoItem composite)
        {
            foreach (PermissionMapping mapping in _permissionsMappings.AsParallel())
            {
                // Copied before removal, since mapping.Remove changes the enumerated mapping.
                var entries = new List<PermissionMappingEntry>(mapping);
                foreach (PermissionMappingEntry entry in entries.AsParallel().Where(entry => entry.SourceItemUrl == composite.Url))
                {
                    mapping.Remove(entry);
                }
            }
        }

        internal void ReplaceItemPermissionMappingEntries(CompositeInfoItem composite, IList<PermissionMappingEntry> entriesUsingItemAsTarget)
        {
            PermissionMappingEntry newEntry = null;

			InfoStoreSecurity sourceStoreSecurity = composite.InfoStore.InfoStoreSecurity;

            foreach (PermissionMapping mapping in _permissionsMappings)
            {
                var list = new List<PermissionMappingEntry>(mapping);
                foreach (PermissionMappingEntry entry in list)
                {
                    newEntry = null;
                    Type type = entry.Type;

                    if (entry.SourceItemUrl == composite.Url)
                    {
						// For source stores, entries keyed by this item's URL are rebuilt to point
						// at the item's own role of the same name. Entries whose role is not found
						// are dropped.
						if(composite.InfoStore.Location == InfoStoreLocation.Source)
						{
							// Set a mapping of new role to source item roles (does not exist on the target)
							SecurityRole role = entry.SourceRole;
							object target = entry.Target;
							mapping.Remove(entry);
							SecurityRole newRole = sourceStoreSecurity.GetItemSecurityRoleByName(composite, role.Name);
							if (newRole != null)
							{
								if (entry is RoleToGroupEntry)
								{
									newEntry = new RoleToGroupEntry(composite.Url, newRole, (Group)target, type);
								}
								else if (entry is RoleToSPRolesEntry)
								{
									newEntry = new RoleToSPRolesEntry(composite.Url, newRole, (SecurityRoleCollection)target, type);
								}
								// An entry type that builds nothing adds nothing.
								if (newEntry != null)
								{
									mapping.Add(newEntry);
								}
							}
						}
						else if(InfoStore.Location == InfoStoreLocation.Target)
						{
							// Do nothing: the role has been created as copy of source
						}
                    }
                    else if (entriesUsingItemAsTarget.Count > 0 && entriesUsingItemAsTarget.Contains(entry))
                    {
                        SecurityRole entrySourceRole = entry.SourceRole;
                        object entryTarget = entry.Target;
                        if (entry is RoleToGroupEntry)
                        {
                            Group entryAsGroup = (Group)entryTarget;
                            // Entries that target this item are re-pointed to the item's group or
                            // roles with the same names. If none of the names resolve, the entry
                            // is dropped.
                            Group newGroup = sourceStoreSecurity.GetItemSecurityEntityByName(composite, entryAsGroup.Name) as Group;
                            if (newGroup != null)
                            {
                                newEntry = new RoleToGroupEntry(entry.SourceItemUrl, entrySourceRole, newGroup, type);
                            }
                        }
                        else if (entry is RoleToSPRolesEntry)
                        {
                            SecurityRoleCollection entryTargetCollection = (SecurityRoleCollection) entryTarget;
                            var newEntryTargetCollection = new SecurityRoleCollection();
                            foreach (SecurityRole securityRole in entryTargetCollection)
                            {
                                SecurityRole newRole = sourceStoreSecurity.GetItemSecurityRoleByName(composite, securityRole.Name);
                                if (newRole != null)
                                {
                                    newEntryTargetCollection.Add(newRole);
                                }
                            }
                            if (newEntryTargetCollection.Count > 0)
                            {
                                newEntry = new RoleToSPRolesEntry(entry.SourceItemUrl, entrySourceRole, newEntryTargetCollection, type);
                            }
                        }
                        mapping.Remove(entry);
                        if (newEntry != null)
                        {
                            mapping.Add(newEntry);
                        }
                    }
                }
            }
        }
        public virtual void SetRoleBuiltIn(SecurityRole securityRole)
        {
        }
        public virtual bool GroupTypeRequiresMember(Type groupType)
        {
            return false;
        }


        public virtual string GetItemOwner(InfoItem item)
        {
            return null;
        }

        public virtual bool IsLegalNameForGroup(string name)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        public virtual string GetIllegalCharsForGroup()
        {
            throw new Exception("The method or operation is not implemented.");
        }


        public virtual Dictionary<string, List<PermissionMappingEntry>> GetAllPermissionMappingEntriesForItemAndSubitems(CompositeInfoItem composite)
        {
            throw new Exception("The method or operation is not implemented.");
        }

		#endregion

		#endregion Public Methods
	} // end of InfoStoreSecurity
} // end of namespace
