/*
 * Maps SharePoint-style store security onto the shared InfoStoreSecurity model by finding the site
 * that holds security for an item and reading roles, users and groups from the base caches kept
 * for that site or its root. Directory entities are turned into site users (SPUser) whenever they
 * enter an ACL, a group or an owner slot. Deployment goes from CreateGroupsFromGroupMapping into a
 * two-pass routine that creates or fills target groups and then rewrites the group and entity
 * mappings. Mapping suggestions go from GeneratePermissionMappingSuggestion to
 * GenerateMappingSPSToSPS, which matches source roles to target groups or roles by name. Default
 * site groups are cached per option flag, title, URL and LCID.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using Talnelio.Common;
using Talnelio.Common.Collection;
using Talnelio.Common.Commands;
using Talnelio.Common.Security;
using Talnelio.Common.SPS2003Handler;
using Talnelio.Common.SPS2003Handler.Security;
using Talnelio.DE2.BusinessLogic;
using Talnelio.DE2.BusinessLogic.Security;
using Talnelio.DE2.Common;
using TargetGroupType = Talnelio.DE2.SPS2003.Security.TargetGroupType;

namespace Talnelio.DE2.SPS2003.Security
{
    /// <summary>
    /// Abstract: subclasses supply the permission and role collections, inheritance breaking,
    /// flag-taking ACL entry creation and SharePoint role IDs. This class holds the shared site
    /// resolution, user creation, deployment and mapping logic, built on the base class's caches
    /// (_uidToEntity, _itemToSecurityEntities, _itemToSecurityRoles, _itemToUsersCache).
    /// </summary>
    public abstract class SPSInfoStoreSecurity : InfoStoreSecurity
    {
        #region ... Fields ...
        protected GroupCollection _dummyWssGroups;

        /// <summary>
        /// Names of the built-in permission levels, held as readonly instance fields, so they are
        /// fixed once the object exists and are read through an instance rather than through the
        /// type.
        /// </summary>
        public readonly string GroupNameLimitedAccess = "Limited Access";
        public readonly string GroupNameRead = "Read";
        public readonly string GroupNameContribute = "Contribute";
        public readonly string GroupNameWebDesign = "Web Design";
        public readonly string GroupNameFullControl = "Full Control";

        /// <summary>
        /// Marks the built-in Limited Access role. IsLimitedAccessRole and IsNoPermissionsEntry
        /// both match role.UniqueID against it, and IsLimitedAccessRole also requires the role to
        /// be BuiltIn.
        /// </summary>
        private const int LimitedAccessRoleUniqueId = 1073741825;

        /// <summary>
        /// Runs from the Initialize overrides below while the base constructor is still executing.
        /// An implementation therefore runs before any subclass constructor body and can't rely on
        /// fields that the body assigns.
        /// </summary>
        protected abstract void InitializeSecurityPermissionCollection();
        protected abstract void InitializeSecurityRoleCollection();

        public abstract void BreakInheritance(InfoItem item, bool copyParentAcl);
        protected abstract AccessControlListEntry AddAclEntry(InfoItem item, SecurityEntity entity, bool replaceExisting);
        public abstract int GetSPRoleID(Type context, SPRole role);

        //Hack: Save these members here because Initialize calls InitializeSecurityPermissions, etc... and these members are null until after Initialize is done...
        private readonly Dictionary<string, SPGroup> _siteMembersCreated = new Dictionary<string, SPGroup>();
        /// <summary>
        /// C# runs field initializers before the base constructor, so these dictionaries already
        /// exist when the base constructor reaches the Initialize hooks. Each maps a key built in
        /// GetDefaultSecurityGroups to one cached default group.
        /// </summary>
        private readonly Dictionary<string, SPGroup> _siteOwnersCreated = new Dictionary<string, SPGroup>();
        private readonly Dictionary<string, SPGroup> _siteVisitorsCreated = new Dictionary<string, SPGroup>();
        private readonly Dictionary<string, SPGroup> _siteViewersCreated = new Dictionary<string, SPGroup>();
        /// <summary>
        /// Records the LCID that each key's groups were built for; GetDefaultSecurityGroups treats
        /// a key as cached only when this value equals the requested LCID.
        /// </summary>
        private readonly Dictionary<string, int> _defaultGroupsCreatedForLCID = new Dictionary<string, int>();

        #endregion

        #region ... Initialization ...

        /// <summary>
        /// Passes supportDeny through together with two fixed flags. All setup happens inside the
        /// base constructor through the overrides below, so the body is empty.
        /// </summary>
        protected SPSInfoStoreSecurity(SPS2003InfoStore infoStore, bool supportDeny): base(infoStore, supportDeny, false, true)
        {
        }

        protected override void InitializeSecurityPermissions() //Called from InfoStoreSecurity Ctor
        {
            InitializeSecurityPermissionCollection();
        }

        protected override void InitializeSecurityRoles()//Called from InfoStoreSecurity Ctor
        {
          InitializeSecurityRoleCollection();
        }

        #endregion

        #region ... Permissions ..

        /// <summary>
        /// Only items of a target store can change inheritance, and a root site never can; every
        /// source-store item reports false.
        /// </summary>
        public override bool CanChangeInheritance(InfoItem item)
        {
            return item.InfoStore.Location == InfoStoreLocation.Target && !(item is ISPS2003RootSite);
        }

        /// <summary>
        /// Read-only view of the base class's _isInitializing flag for outside callers.
        /// </summary>
        public bool IsInitializing
        {
            get { return _isInitializing; }
        }

        /// <summary>
        /// Each call creates a new visual manager bound to this security object.
        /// </summary>
        public override InfoStoreSecurityVisualManager CreateVisualManager()
        {
            return new SPS2003InfoStoreSecurityVisualManager(this);
        }
        
        /// <summary>
        /// Maps an item to the type whose permission definitions apply to it, found from the
        /// nearest area, virtual server or site at or above the item.
        /// </summary>
        public override Type GetPermissionsItemType(InfoItem item)
        {
            InfoItem searchItem = item;
            // Stops at the first of the three kinds. When none of them is an ancestor, the loop
            // ends at null and the base implementation decides.
            while (searchItem != null && !(searchItem is SPS2003Area) && !(searchItem is SPS2003VirtualServer) && !(searchItem is SPS2003Site))
            {
                searchItem = searchItem.Parent;
            }

            // Both WSS sites and virtual servers report SPS2003Wss. A site that is neither a WSS
            // nor an area falls through to the base implementation.
            if (searchItem is SPS2003Wss)
            {
                return typeof (SPS2003Wss);
            }

            if (searchItem is SPS2003VirtualServer)
            {
                return typeof (SPS2003Wss);
            }

            if (searchItem is SPS2003Area)
            {
                return typeof(SPS2003Area);
            }

            return base.GetPermissionsItemType(item);
        }

        /// <summary>
        /// Decided from the item's runtime type alone, through SPS2003Wss.IsOrParentOfType; the
        /// item's ACL and inheritance state play no part.
        /// </summary>
        public override bool HasPermissionDefinitions(InfoItem item)
        {
            return SPS2003Wss.IsOrParentOfType(item.GetType());
        }

        #endregion

        #region ... Roles & Permissions ...

        /// <summary>
        /// A null role list from GetItemSecurityRoles becomes an empty collection, so callers never
        /// get null.
        /// </summary>
        public override SecurityRoleCollection GetRoles(InfoItem item) 
        {
            List<SecurityRole> itemSecurityRoles = GetItemSecurityRoles(item);

            return itemSecurityRoles != null
                ? new SecurityRoleCollection(itemSecurityRoles)
                : new SecurityRoleCollection();
        }

        /// <summary>
        /// The collection overload of GetItemSecurityRoles always returns a list, so no null check
        /// is needed here.
        /// </summary>
        public override SecurityRoleCollection GetRoles(InfoItemCollection items)
        {
            return new SecurityRoleCollection(GetItemSecurityRoles(items));
        }

        /// <summary>
        /// Virtual servers have no site roles and get an empty list. Any other item is answered by
        /// the nearest site that holds its own security, and the base lookup runs on that site.
        /// </summary>
        public override List<SecurityRole> GetItemSecurityRoles(InfoItem item)
        {
            if (item is SPS2003VirtualServer)
            {
                return new List<SecurityRole>(0);
            }

            SPS2003Site site = GetCloserNonInheritedSite(item);

            return base.GetItemSecurityRoles(site);
        }

        /// <summary>
        /// Merges the roles of the security-holding sites behind all the items. Example: three
        /// documents under an inheriting subsite whose root holds security cause a single lookup on
        /// the root. Roles are not deduplicated across different sites.
        /// </summary>
        public override IEnumerable<SecurityRole> GetItemSecurityRoles(InfoItemCollection items)
        {
            var existingRoles = new List<SecurityRole>();
            var alreadyProcessedSites = new HashSet<CompositeInfoItem>();

            foreach (InfoItem item in items)
            {
                if (item is SPS2003VirtualServer)
                {
                    continue;
                }

                // Resolved per item, so items from different site collections each contribute
                // their own site.
                SPS2003Site nonInheritedSite = GetCloserNonInheritedSite(item);

                if (alreadyProcessedSites.Contains(nonInheritedSite))
                {
                    continue;
                }

                // A failure on one site is logged, and the site is still marked processed, so it
                // is not retried and the other sites' roles are still returned.
                try
                {
                    // Passing the resolved site back through the single-item overload gives the
                    // same site again, because that site either holds its own security or has a
                    // parent that is not a site.
                    List<SecurityRole> roles = GetItemSecurityRoles(nonInheritedSite);
                    existingRoles.AddRange(roles);
                }
                catch (Exception ex)
                {
                    Log.WriteLine(LogLevel.ERROR, this, "Error while getting roles of a site with site url '{0}'",
                        nonInheritedSite.Url, ex);
                }

                alreadyProcessedSites.Add(nonInheritedSite);
            }

            return existingRoles;
        }

        public override IEnumerable<SecurityRole> GetDummyItemSecurityRoles(InfoItem item)
        {
            return GetDummyItemSecurityRoles(1033, item, null);//default lcid
        }

        public override IEnumerable<SecurityRole> GetDummyItemSecurityRoles(int languageId, InfoItem item)
        {
            return GetDummyItemSecurityRoles(languageId, item, null);
        }

        /// <summary>
        /// Returns the default role definitions that a new site of this kind would have, not roles
        /// read from the store.
        /// </summary>
        public override IEnumerable<SecurityRole> GetDummyItemSecurityRoles(int languageId, InfoItem item, Guid[] associatedSiteFeatures)
        {
            List<SPRoleDefinition> defaultSiteRoles;

            if (item is SPS2003VirtualServer)
            {//Virtual server standard permissions. Fixed.
                // Virtual servers use the passed language and features with the second flag false;
                // the site branches below pass true.
                defaultSiteRoles = SPS2007PermissionRepository.DefaultRoleDefinitions(languageId, false, associatedSiteFeatures);
            }
            else
            {//Standard site permissions.
                // The `as` cast gives null when the root is not an SPS2003Site, and the non-WSS
                // branch below then runs.
                SPS2003Site infoItem = GetNonInheritingAncestorSite(item).GetRootSite() as SPS2003Site;

                // For a WSS root, the site's own language and template features are used, and the
                // languageId and associatedSiteFeatures arguments are ignored.
                if (infoItem is SPS2003Wss)
                {//WSS ("Teamroom") permissions
                    defaultSiteRoles = SPS2007PermissionRepository.DefaultRoleDefinitions(
                        infoItem.Language.LanguageId, true, infoItem.Template.AssociatedSiteFeatures);
                }
                else
                {//Moss permissions 
                    defaultSiteRoles = SPS2007PermissionRepository.DefaultRoleDefinitions(
                        languageId, true, associatedSiteFeatures);
                }
            }

            return defaultSiteRoles;
        }

        /// <summary>
        /// Unlike GetNonInheritingAncestorSite, which looks for a site with an ACL in this store,
        /// this follows the InheritSecurity flags and never climbs past a root site. Example: a
        /// list item in subsite B of root A, where B inherits and A does not, resolves to A. If A
        /// also inherits, A is still returned because its parent is not a site.
        /// </summary>
        protected static SPS2003Site GetCloserNonInheritedSite(InfoItem item)
        {
            if (item is SPS2003GlobalSiteTemplate)
            {//Hack: Since these entities are not really accesible (like other managment storage) they will not be returned in the dropdown list!
                return (SPS2003Site) item;
            }

            InfoItem itemToCheck = item;
            // Climbs to the nearest site, then up through sites that inherit security; it stops at
            // a root whose parent is not a site, and throws when no site ancestor exists.
            while (!(itemToCheck is SPS2003Site))
            {
                itemToCheck = itemToCheck.Parent;
            }

            while (itemToCheck.InheritSecurity)//while item itemToCheck not unique...
            {
                if (!(itemToCheck.Parent is SPS2003Site))
                {
                    break;
                }
                itemToCheck = itemToCheck.Parent;
            }

            return (SPS2003Site)itemToCheck;
        }

        /// <summary>
        /// Names are resolved in the security-holding site, so a role defined on that site is found
        /// from any inheriting item below it.
        /// </summary>
        public override SecurityRole GetItemSecurityRoleByName(InfoItem item, string roleName)
        {
            SPS2003Site site = GetCloserNonInheritedSite(item);
            return base.GetItemSecurityRoleByName(site, roleName);
        }

        /// <summary>
        /// Reads the base cache _itemToSecurityRoles directly, so a site not yet cached gives null
        /// and no load is attempted. Only SPRoleDefinition roles are searched, by SpsId.
        /// </summary>
        public override SecurityRole GetItemSecurityRoleById(InfoItem item, int id)
        {
            SPS2003Site site = GetCloserNonInheritedSite(item);

            List<SecurityRole> roles;
            if (!_itemToSecurityRoles.TryGetValue(site, out roles))
            {
                return null;
            }

            return roles.OfType<SPRoleDefinition>().FirstOrDefault(role => role.SpsId == id);
        }

        /// <summary>
        /// Only SharePoint role definitions in a target store are marked built in; source roles and
        /// other role types are left as they are.
        /// </summary>
        public override void SetRoleBuiltIn(SecurityRole securityRole)
        {
            if (_infoStore.Location == InfoStoreLocation.Target && securityRole is SPRoleDefinition)
            {
                ((SPRoleDefinition) securityRole).BuiltIn = true;
            }
        }

        #endregion

        #region ... SecurityEntities ...

        /// <summary>
        /// Entities that implement ISPSecurityEntity belong to a site; every other entity is
        /// treated as global.
        /// </summary>
        public override bool IsGlobalEntity(SecurityEntity entity)
        {
            return !(entity is ISPSecurityEntity)
                ? true
                : false;
        }

        /// <summary>
        /// Users are cached per root site, but a miss fills the cache from the entities of the site
        /// passed in. Example: a first call with subsite B stores B's users under root A, and a
        /// later call with A returns that same list.
        /// </summary>
        public SPUserCollection GetSiteSPUsers(SPS2003Site site)
        {
            SPS2003Site rootSite = (SPS2003Site) site.GetRootSite();
            // An empty cached list is treated as a miss and read again.
            if (!_itemToUsersCache.Contains(rootSite) || ((SPUserCollection) _itemToUsersCache[rootSite]).Count == 0)
            {
                SPUserCollection users = new SPUserCollection(GetSiteEntitiesByType<SPUser>(site));
                _itemToUsersCache[rootSite] = users;
                return users;
            }
            return (SPUserCollection) _itemToUsersCache[rootSite];
        }

        /// <summary>
        /// Groups and roles are not cached; each call builds a new collection from the site's
        /// entities.
        /// </summary>
        public SPGroupCollection GetSiteSPGroups(SPS2003Site site)
        {
            SPGroupCollection groups = new SPGroupCollection();
            groups.AddRange(GetSiteEntitiesByType<SPGroup>(site));
            return groups;
        }

        public SPRoleCollection GetSiteSPRoles(SPS2003Site site)
        {
            SPRoleCollection roles = new SPRoleCollection();
            roles.AddRange(GetSiteEntitiesByType<SPRole>(site));
            return roles;
        }

        /// <summary>
        /// Filters the base per-item entity cache by type. A site missing from that cache yields an
        /// empty list rather than triggering a load.
        /// </summary>
        private IEnumerable<T> GetSiteEntitiesByType<T>(SPS2003Site site) where T : SecurityEntity
        {
            SecurityEntityCollection entities;
            if (!_itemToSecurityEntities.TryGetValue(site, out entities))
            {
                return new List<T>(0);
            }

            return entities.GetOfType<T>();
        }

        /// <summary>
        /// Only sites offer members; any other item returns null. The result holds the site's
        /// users, then its SharePoint groups when the group type is SPRole, then store-wide
        /// entities not already listed.
        /// </summary>
        public override SecurityEntityCollection GetItemAvailableGroupMembers(InfoItem item, Type groupType)
        {
            if (item is SPS2003Site)
            {
                var users = (List<SPUser>) GetSiteSPUsers((SPS2003Site) item);
                var users2 = new SecurityEntityCollection(users.Count);

                var cacheUsers = new Dictionary<string, SPUser>(users.Count);

                // Users are deduplicated by Sid and groups by SpsId, so each appears once.
                foreach (SPUser user in users)
                {
                    SPUser user2;
                    if (!cacheUsers.TryGetValue(user.Sid, out user2))
                    {
                        cacheUsers.Add(user.Sid, user);
                        users2.Add(user);
                    }
                }

                var groups = new Dictionary<string, SPGroup>();

                // SharePoint groups are offered only when the members are for an SPRole. For other
                // group types, the list holds users and store-wide entities only.
                if (groupType == typeof (SPRole))
                {
                    foreach (SPGroup group in GetSiteSPGroups((SPS2003Site) item))
                    {
                        SPGroup group2;
                        if (!groups.TryGetValue(group.SpsId, out group2))
                        {
                            groups.Add(group.SpsId, group);
                            users2.Add(group);
                        }
                    }
                }

                //Users deleted from AD and in SharePoint security store...
                foreach (var uidToEntity in _uidToEntity)
                {
                    string sid = uidToEntity.Key;
                    SecurityEntity entity = uidToEntity.Value;
                    // A store-wide entity is added only when its key matches no listed user's Sid
                    // and no listed group's SpsId, and it is neither a deleted nor a dummy user of
                    // the item's store.
                    if (
                        !cacheUsers.ContainsKey(sid) &&
                        !groups.ContainsKey(sid) &&
                        !item.InfoStore.InfoStoreSecurity.DeletedUsers.Contains(sid) &&
                        !item.InfoStore.InfoStoreSecurity.DummyUsers.Contains(sid)
                    )
                    {
                        users2.Add(entity);
                    }
                }

                return users2;
            }
            return null;
        }

        /// <summary>
        /// A store that can't update security forbids every deletion. SharePoint groups can always
        /// be deleted, Administrator and Guest roles never can, other roles can, and all remaining
        /// entities follow the base rules.
        /// </summary>
        public override bool CanBeDeleted(SecurityEntity entity)
        {
            if (!_infoStore.CanUpdateSecurity)
            {
                return false;
            }

            if (entity is SPGroup)
                return true;

            if (entity is SPRole)
            {
                SPRole role = (SPRole)entity;
                return role.Type != SPRoleType.Administrator && role.Type != SPRoleType.Guest;
            }

            return base.CanBeDeleted(entity);
        }

        /// <summary>
        /// Uses the same store gate as CanBeDeleted, but only Guest roles are protected, so
        /// Administrator roles can be modified.
        /// </summary>
        public override bool CanBeModified(SecurityEntity entity)
        {
            if (!_infoStore.CanUpdateSecurity)
            {
                return false;
            }

            if (entity is SPGroup)
                return true;

            if (entity is SPRole)
            {
                return ((SPRole) entity).Type != SPRoleType.Guest;
            }

            return base.CanBeModified(entity);
        }

        /// <summary>
        /// Every non-role entity can be renamed. A role can be renamed only when its Type is None,
        /// which is the type CreateItemGroup gives the roles it creates.
        /// </summary>
        public override bool CanBeRenamed(SecurityEntity entity)
        {
            if (!_infoStore.CanUpdateSecurity)
            {
                return false;
            }

            if (!(entity is SPRole))
                return true;

            return ((SPRole) entity).Type == SPRoleType.None;
        }

        /// <summary>
        /// Guest and Administrator roles keep their permissions fixed. Any other entity's
        /// permissions can be edited when the store allows updates.
        /// </summary>
        public override bool CanModifyEntityPermissions(SecurityEntity entity)
        {
            if (!_infoStore.CanUpdateSecurity)
            {
                return false;
            }

            if (!(entity is SPRole))
                return true;

            return ((SPRole) entity).Type != SPRoleType.Guest && ((SPRole) entity).Type != SPRoleType.Administrator;
        }

        /// <summary>
        /// Only directory entities may be added; the creation methods below wrap them in SPUsers
        /// when they reach a site.
        /// </summary>
        protected override bool CanAddEntity(SecurityEntity entity)
        {
            return entity is IADSecurityEntity;
        }

        /// <summary>
        /// A non-group SharePoint entity exists when it has a non-empty SpsId. All other entity
        /// types use the base check.
        /// </summary>
        public override bool ItemSecurityEntityExists(InfoItem item, SecurityEntity entity)
        {
            if (entity is ISPSecurityEntity)
            {
                // A group still carrying a GUID SpsId was created locally and does not yet exist
                // on the server.
                return entity is Group
                    ? !Utils.IsGuid(((ISPSecurityEntity) entity).SpsId)
                    : !String.IsNullOrEmpty(((ISPSecurityEntity) entity).SpsId);
            }
            return base.ItemSecurityEntityExists(item, entity);
        }

        /// <summary>
        /// Matches the cached site users by reference to the directory entity, so a different
        /// object with equal data is not found. The parallel search returns a match or null.
        /// </summary>
        public SPUser GetSPUserByADEntity(SPS2003Site site, SecurityEntity entity)
        {
            return GetSiteSPUsers(site).AsParallel().FirstOrDefault(user => ReferenceEquals(user.AdEntity, entity));
        }

        #endregion

        #region ... AccessControlList ...

        public override IEnumerable<SecurityPermission> GetAllowedPermissions(InfoItem item, ulong mask)
        {
            // Keeps permissions whose bits all fall inside the mask, e.g. a value of 0x3 passes
            // the mask 0x7 but fails 0x1.
            return GetPermissions(item).Where(permission => (permission.Value[0] & mask) == permission.Value[0]);
        }

        /// <summary>
        /// Null arguments throw, and an item with no ACL in this store gives null. SharePoint
        /// users, roles and groups are matched by reference. Entities that are neither SharePoint
        /// nor directory entities give null.
        /// </summary>
        public override AccessControlListEntry GetACLEntry(InfoItem item, SecurityEntity entity)
        {
            if (item == null)
            {
                throw new ArgumentNullException("item");
            }
            if (entity == null)
            {
                throw new ArgumentNullException("entity");
            }

            AccessControlList acl = this[item];
            if (acl == null)
                return null;

            if (entity is SPUser || entity is SPRole || entity is SPGroup)
            {
                return acl.FirstOrDefault(entry => ReferenceEquals(entry.Entity, entity));
            }
            if (entity is IADSecurityEntity)
            {
                // Directory entities are matched through the SPUser that wraps them.
                return acl.FirstOrDefault(entry => entry.Entity is SPUser && ((SPUser) entry.Entity).AdEntity == (IADSecurityEntity) entity);
            }
            return null;
        }

        /// <summary>
        /// Finds the site-level object that stands for entity on item: the object itself for a
        /// SharePoint entity, or the SPUser wrapping a directory entity.
        /// </summary>
        public override SecurityEntity GetItemSecurityEntity(InfoItem item, SecurityEntity entity)
        {
            if (item == null)
            {
                throw new ArgumentNullException("item");
            }
            if (entity == null)
            {
                throw new ArgumentNullException("entity");
            }

            SPS2003Site site;
            // A site with its own ACL answers for itself. Anything else, including an inheriting
            // site, uses the nearest ancestor site that has an ACL.
            if (item is SPS2003Site && this[item] != null)
            {
                site = item as SPS2003Site;
            }
            else
            {
                site = GetNonInheritingAncestorSite(item);
            }

            // Non-home areas use the home area's users, taken from the root site.
            if (site is SPS2003Area && !(site is SPS2003HomeArea))
            {
                // The cast requires the root of a non-home area to be an SPS2003HomeArea and
                // throws otherwise.
                site = (SPS2003HomeArea) site.GetRootSite();
            }

            SPUserCollection users = GetSiteSPUsers(site);

            // SPUsers are first looked up among the site's cached users. Any SharePoint entity not
            // found there is searched by reference among the root site's own entities.
            if (entity is SPUser || entity is SPRole || entity is SPGroup)
            {
                if (entity is SPUser)
                {
                    foreach (SPUser user in users)
                    {
                        if (ReferenceEquals(user, entity))
                            return user;
                    }
                }
                
                return GetItemSecurityEntities((InfoItem) site.GetRootSite()).AsParallel().FirstOrDefault(
                    itemEntity => ReferenceEquals(itemEntity, entity));
            }
            // A directory entity is answered with the site user that wraps it, or with null when
            // no site user does.
            if (entity is IADSecurityEntity)
            {
                return users.AsParallel().FirstOrDefault(
                    user => ReferenceEquals(user.AdEntity, entity));
            }
            return null;
        }
        #endregion

        #region ... Owner ...
        /// <summary>
        /// Only SharePoint groups carry an owner; roles and directory groups report that they don't
        /// support owners.
        /// </summary>
        public override bool IsEntityTypeSupportOwner(Type entityType)
        {
            return entityType == typeof (SPGroup);
        }

        /// <summary>
        /// Throws for a null group and returns null for group types without owners. A SharePoint
        /// group whose Owner is not a SecurityEntity also gives null, through the `as` cast.
        /// </summary>
        public override SecurityEntity GetGroupOwner(Group group)
        {
            if (group == null)
            {
                throw new NullReferenceException("group");
            }
            if (!IsEntityTypeSupportOwner(group.GetType()))
            {
                return null;
            }
            if (group is SPGroup)
            {
                return ((SPGroup) group).Owner as SecurityEntity;
            }
            return null;
        }

        public override int CompareGroupDetails(Group group, SecurityEntityCollection groupMembers, string groupName,
                                       string groupDescription, string groupEmail, SecurityEntity groupOwner)
        {
            // Any base difference returns -1; SharePoint groups also compare display name and
            // owner.
            if (base.CompareGroupDetails(group, groupMembers, groupName, groupDescription, groupEmail, groupOwner) != 0)
            {
                return -1;
            }
            if (group is SPGroup)
            {
                if (group.DisplayName != groupName)
                {
                    return -1;
                }
                if (((SPGroup)group).Owner != groupOwner)
                {
                    return -1;
                }
            }
            return 0;
        }

        #endregion

        #region ... INfoStoreSecurity Related ... (for Preview mode)

        /// <summary>
        /// Compares the Uid with those of the repository's four default site groups (members,
        /// owners, visitors, viewers). A group with a null Uid is never a default one.
        /// </summary>
        protected static bool IsDefaultSPGroup(SPGroup group)
        {
            return group.Uid != null && (group.Uid == SPS2007PermissionRepository.SiteMembers.Uid || group.Uid == SPS2007PermissionRepository.SiteOwners.Uid || group.Uid == SPS2007PermissionRepository.SiteVisitors.Uid || group.Uid == SPS2007PermissionRepository.SiteViewers.Uid);
        }

        /// <summary>
        /// Looks up by Uid in the item's own entities.
        /// </summary>
        protected SecurityEntity GetItemSecurityEntityBySPID(InfoItem item, string spId)
        {
            // The base call skips any override of GetItemSecurityEntities, so only the entities
            // stored on this exact item are searched, by Uid.
            return base.GetItemSecurityEntities(item).FindEntityByUid(spId);
        }

        public InfoItem GetSiteAssociatedTo(SecurityEntity entity, InfoItem itemToStartSearchFrom)
        {
            InfoItem item = itemToStartSearchFrom;
            while (item != null)
            {
                // The nearest WSS ancestor that associates the entity's Uid wins; otherwise the
                // entity's own item is returned.
                if (item is SPS2003Wss)
                {
                    if (((SPS2003Wss)item).IsAssociateGroup(entity.Uid))
                    {
                        return item;
                    }
                }
                item = item.Parent;
            }
            return base.GetSecurityEntityItem(entity);
        }

        /// <summary>
        /// Works between StartManagingSecurity and EndManagingSecurity, and the finally block ends
        /// managing even when a step throws. CreateItemUsers checks IsManagingSecurity to decide
        /// whether each new user is pushed to the site at once.
        /// </summary>
        public override void AddNeededUsers(InfoItem item, List<string> addedUsersNames)
        {
            try
            {
                base.InfoStore.StartManagingSecurity();

                // Climbs to the root site; the cast below returns null when the root is not an
                // SPS2003RootWss.
                while (!(item is ISPS2003RootSite) && item != null)
                    item = item.Parent;
                if (item == null)
                {
                    // Thrown on purpose when the walk runs past the top without finding a root
                    // site.
                    throw new NullReferenceException("Item has no root");
                }
                var rootWss = item as SPS2003RootWss;

                SPUserCollection siteAllSpUsers = GetSiteSPUsers(rootWss);

                var dictAdUserToSpUser = new Dictionary<IADSecurityEntity, SPUser>();
                var adEntityUserNames = new HashSet<string>();
                // Existing site users fill two indexes. The one by directory entity is passed to
                // CreateItemUsers so known users are reused; the one by login name picks which
                // names still need a user.
                foreach (SPUser user in siteAllSpUsers)
                {
                    // When two site users share a directory entity, the later one overwrites the
                    // earlier one in the map.
                    dictAdUserToSpUser[user.AdEntity] = user;
                    adEntityUserNames.Add(user.LoginName);
                }
                // Users are matched by login name against the current site users; only names not
                // found are created.
                var usersToCreate = addedUsersNames.Where(userName => !adEntityUserNames.Contains(userName)).ToList();

                if (usersToCreate.Count > 0)
                {
                    // Users are created on the root site only; CreateItemUsers skips any name that
                    // has no cached directory entity.
                    CreateItemUsers(rootWss, usersToCreate, dictAdUserToSpUser);
                }
            }
            finally
            {
                base.InfoStore.EndManagingSecurity();
            }
        }

        public override IEnumerable<SecurityEntity> GetAllEntities(InfoItem item, bool userOnly)
        {
            // A null item returns every entity of the store and of all items, and userOnly is
            // ignored.
            if (item == null)
                return GetAllEntities();

            var dicEntities = new Dictionary<string, SecurityEntity>(_uidToEntity.Count);

            foreach (var entity in _uidToEntity)
            {
                // Store-wide entities come first, then item entities from the item up to the root;
                // equal Uids are overwritten each time, so the entity closest to the root wins.
                if (!userOnly || entity.Value is User)
                    dicEntities.Add(entity.Key, entity.Value);
            }

            while (item != null)
            {
                SecurityEntityCollection entities = GetItemSecurityEntities(item);
                if (entities != null && entities.Count > 0)
                {
                    foreach (SecurityEntity entity in entities)
                    {
                        if (!userOnly || entity is User)
                        {
                            // On SPS2010 stores, SPUsers flagged IsGroup are left out of the
                            // result.
                            if (base.InfoStore.InfoStoreType == InfoStoreType.SPS2010)
                            {
                                if (entity is User && (entity as SPUser).IsGroup)
                                    continue;
                            }
                            if (dicEntities.ContainsKey(entity.Uid))
                                dicEntities[entity.Uid] = entity; //override
                            else
                                dicEntities.Add(entity.Uid, entity);
                        }
                    }
                }
                item = item.Parent;
            }

            return new SecurityEntityCollection(dicEntities.Values);
        }

        /// <summary>
        /// Starts from the store-wide entities and lays every item's entities over them. Where Uids
        /// repeat, the item enumerated last wins, so each Uid appears once.
        /// </summary>
        private IEnumerable<SecurityEntity> GetAllEntities()
        {
            var dicEntities = new Dictionary<string, SecurityEntity>(_uidToEntity.Count);
            foreach (var entity in _uidToEntity)
            {
                dicEntities.Add(entity.Key, entity.Value);
            }

            foreach (var itemToEntities in _itemToSecurityEntities)
            {
                SecurityEntityCollection entities = itemToEntities.Value;
                if (entities != null && entities.Count > 0)
                {
                    foreach (SecurityEntity entity in entities)
                    {
                        if (dicEntities.ContainsKey(entity.Uid))
                            dicEntities[entity.Uid] = entity;
                        else
                            dicEntities.Add(entity.Uid, entity);
                    }
                }
            }

            return new SecurityEntityCollection(dicEntities.Values);
        }

        /// <summary>
        /// Collects the users of the sites enumerated under each root and merges them by Uid with
        /// the comparer below. Distinct keeps the first user seen for each Uid.
        /// </summary>
        public override UserCollection GetUsers()
        {
            return new UserCollection(
                base.InfoStore.Roots.SelectMany(vserver => vserver.OfType<SPS2003Site>())
                .SelectMany(s => s.Users)
                .Distinct(new UserUniquenessByUid())
                );
        }

        /// <summary>
        /// Two SPUsers are equal when their Uids are equal; two null Uids count as equal and both
        /// hash to 0.
        /// </summary>
        private class UserUniquenessByUid : IEqualityComparer<SPUser>
        {
            public bool Equals(SPUser x, SPUser y)
            {
                return String.Equals(x.Uid, y.Uid);
            }

            public int GetHashCode(SPUser obj)
            {
                // Hashes by Uid so users with equal Uids share a bucket and Distinct merges them.
                return obj.Uid == null ? 0 : obj.Uid.GetHashCode();
            }
        }

        /// <summary>
        /// Files use their parent folder's groups, folders and sites use their own, and a virtual
        /// server uses the store-wide groups. Any other type throws DEUnexpectedException with the
        /// type name. A file's parent is cast to SPS2003Folder.
        /// </summary>
        public override GroupCollection GetGroups(InfoItem item)
        {
            GroupCollection groups;
            if (item is SPS2003File)
            {
                groups = (GroupCollection) ((SPS2003Folder) item.Parent).Groups;
            }
            else if (item is SPS2003Folder)
            {
                groups = (GroupCollection) ((SPS2003Folder) item).Groups;
            }
            else if (item is SPS2003Site)
            {
                groups = (GroupCollection) ((SPS2003Site) item).Groups;
            }
            else if (item is SPS2003VirtualServer)
            {
                groups = item.InfoStore.InfoStoreSecurity.Groups;
            }
            else
            {
                throw new DEUnexpectedException(item.GetType().Name);
            }

            return groups;
        }

        protected override void RemoveGroupAsOwner(SecurityEntity entity, SecurityEntityCollection existEntities)
        {
            foreach (SPGroup group in existEntities.GetOfType<SPGroup>())
            {
                // A group owned by the removed entity becomes its own owner.
                if (group != entity && group.Owner == entity)
                {
                    group.Owner = group;
                }
            }
        }

        /// <summary>
        /// Same dispatch as GetGroups, but returns user collections.
        /// </summary>
        public override UserCollection GetUsers(InfoItem item)
        {
            UserCollection users;
            if (item is SPS2003File)
            {
                users = (UserCollection) ((SPS2003Folder)item.Parent).Users;
            }
            else if (item is SPS2003Folder)
            {
                users = (UserCollection) ((SPS2003Folder)item).Users;
            }
            else if (item is SPS2003Site)
            {
                users = (UserCollection) ((SPS2003Site)item).Users;
            }
            else if (item is SPS2003VirtualServer)
            {
                users = item.InfoStore.InfoStoreSecurity.Users;
            }
            else
            {
                throw new DEUnexpectedException(item.GetType().Name);
            }
            return users;
        }

        /// <summary>
        /// Null arguments throw NullReferenceException, and an item without an ACL in this store
        /// throws DEUnexpectedException. Otherwise the entity's entry is looked up and removed.
        /// </summary>
        public override void RemoveAclEntry(InfoItem item, SecurityEntity entity)
        {
            if (item == null)
            {
                throw new NullReferenceException("item");
            }
            if (entity == null)
            {
                throw new NullReferenceException("entity");
            }

            AccessControlList acl = this[item];
            if (acl == null)
            {
                throw new DEUnexpectedException("acl");
            }
            acl.RemoveEntry(acl.GetAccessControlEntry(entity));
        }

        /// <summary>
        /// The cast gives the null a SecurityRole type, so the role overload is chosen and the
        /// entry is added with an empty mask.
        /// </summary>
        public override AccessControlListEntry AddAclEntry(InfoItem item, SecurityEntity entity)
        {
            return AddAclEntry(item, entity, (SecurityRole) null);
        }

        /// <summary>
        /// Forwards with replaceExisting false.
        /// </summary>
        public override AccessControlListEntry AddAclEntry(InfoItem item, SecurityEntity entity, SecurityRole role)
        {
            return AddAclEntry(item, entity, role, false);
        }

        protected override void RemoveAllItemSecurityEntities(InfoItem item, bool inheritedSecurity)
        {
            RemoveAllItemSecurityEntities(item, inheritedSecurity, false);
        }

        /// <summary>
        /// A directory entity is first swapped for the SPUser that wraps it in the site collection,
        /// reusing an existing one or creating and registering a new one. The entry is then added
        /// to the item's ACL, either with a role or with no rights.
        /// </summary>
        protected AccessControlListEntry AddAclEntry(InfoItem item, SecurityEntity entity, SecurityRole role,
                                                     bool replaceExisting)
        {
            bool needSecurityEntityCreated = false;
            if (entity is IADSecurityEntity)
            {
                SPS2003Site nonInheritingAncestorSite;

                // Picks the site whose root receives the user: a WSS item itself, an area's root,
                // or else the nearest ancestor site with an ACL. In every case the user ends up on
                // that site's root.
                if (item is SPS2003Wss)
                {
                    nonInheritingAncestorSite = (SPS2003Site) item;
                }
                else if (item is SPS2003Area)
                {
                    nonInheritingAncestorSite = (SPS2003Site) ((SPS2003Site) item).GetRootSite();
                }
                else
                {
                    nonInheritingAncestorSite = GetNonInheritingAncestorSite(item);
                }

                var rootWss = (SPS2003Site) nonInheritingAncestorSite.GetRootSite();

                SPUser newUser;

                if (!(entity is SPUser))
                {
                    // An existing site user for this directory entity is reused, so repeated
                    // grants to one directory user share a single SPUser.
                    newUser = GetSPUserByADEntity(rootWss, entity);

                    if (newUser == null)
                    {
                        needSecurityEntityCreated = true;
                        newUser = (SPUser) CreateItemUser(rootWss, entity.Name);
                    }
                }
                else
                {
                    // An SPUser passed in is used as it is and is not registered again.
                    newUser = (SPUser) entity;
                }
                if (needSecurityEntityCreated)
                {
                    AddItemSecurityEntity(rootWss, newUser);
                }
                entity = newUser;
            }
            // Later stores take only SharePoint users and groups in ACLs; a directory entity was
            // already swapped for its SPUser above.
            if (base.InfoStore.InfoStoreType != InfoStoreType.SPS2003 && !(entity is SPUser) && !(entity is SPGroup))
            {
                throw new DEUnexpectedException("wrong type of entity");
            }
            // Items with no ACL in this store throw instead of getting a new list.
            AccessControlList acl = this[item];
            if (acl == null)
            {
                throw new DEUnexpectedException();
            }

            AccessControlListEntry newEntry;
            if (role == null)
            {
                // An empty one-word mask adds the entry with no rights.
                newEntry = acl.AddEntry(entity, new ulong[1]);
            }
            else
            {
                newEntry = acl.AddEntry(entity, role);
            }
            return newEntry;
        }

        public override AccessControlList GetReadOnlyPermissions(InfoItem item)
        {
            InfoItem currentItem = item;
            var readACL = new AccessControlList(currentItem);
            AccessControlList acl;
            // Collects entries from the item and each inheriting parent; the loop stops at the
            // first ACL that doesn't inherit.
            do
            {
                // Example: a document and its folder, neither with an ACL, under a site whose ACL
                // doesn't inherit give the site's entries. InheritFromParent is true because the
                // document has no ACL of its own.
                acl = this[currentItem];
                if (currentItem == item)
                {
                    readACL.InheritFromParent = acl == null || acl.InheritFromParent;
                }
                currentItem = currentItem.Parent;
                if (acl != null)
                {
                    foreach (AccessControlListEntry entry in acl)
                    {
                        // SPS2003 copies every entry as raw allow and deny masks. Later stores
                        // keep role-based entries as roles, so the result has the same form as the
                        // source ACLs.
                        if (base.InfoStore.InfoStoreType == InfoStoreType.SPS2003)
                        {
                            readACL.AddEntry(entry.Entity, entry.AllowMask, entry.DenyMask);
                        }
                        else
                        {
                            if (entry.IsRoleBasedEntry)
                                readACL.AddEntry(entry.Entity, entry.Role);
                            else
                                readACL.AddEntry(entry.Entity, entry.AllowMask, entry.DenyMask);
                        }
                    }
                }
            } while (currentItem != null && (acl == null || acl.InheritFromParent));
            return readACL;
        }

        #endregion

        #region ... Creation ...

        public override User CreateUser(string name, string displayName, string uid, string email, ArrayList additionalData)
        {
            // additionalData must hold exactly one value: the email here, or the owner login name
            // in CreateGroup.
            if (!(additionalData != null && additionalData.Count != 0 && additionalData.Count <= 1))
            {
                throw new DEUnexpectedException("additionalData");
            }
            if (String.IsNullOrEmpty(email))
            {
                // A null or DBNull value gives a null email. A non-empty email argument is kept,
                // and additionalData is not read for it.
                email = additionalData[0] == null || additionalData[0] == DBNull.Value ? null : additionalData[0].ToString();
            }
            // Creates a directory user (ADUser); SPUsers wrap such entities when they are added to
            // sites.
            return new ADUser(displayName, name, uid, email);
        }

        /// <summary>
        /// Checks additionalData with the same single-value rule as CreateUser; a null or DBNull
        /// value gives a null owner, and an ADGroup is built.
        /// </summary>
        public override Group CreateGroup(string name, string displayName, string description, string uid, ArrayList additionalData)
        {
            if (!(additionalData != null && additionalData.Count != 0 && additionalData.Count <= 1))
            {
                throw new DEUnexpectedException("additionalData");
            }
            string ownerUser = additionalData[0] == null || additionalData[0] == DBNull.Value ? null : additionalData[0].ToString();
            return new ADGroup(displayName, name, description, uid, ownerUser);
        }

        #endregion

        #region ... Creation & Modification ...

        /// <summary>
        /// This store's ACLs are SharePoint permission collections, with or without an owning item.
        /// </summary>
        public override AccessControlList CreateAccessControlList()
        {
            return new SPPermissionCollection();
        }

        public override AccessControlList CreateAccessControlList(InfoItem item)
        {
            return new SPPermissionCollection(item);
        }

        /// <summary>
        /// Normalises the members to SharePoint entities and updates the group through the base
        /// method with no owner. The owner is then resolved and set separately.
        /// </summary>
        public override void UpdateItemGroup(InfoItem item, Group group, SecurityEntityCollection members,
                                             SecurityEntity groupOwner)
        {
            var newMembers = new SecurityEntityCollection(members.Count);
            // The item must be a site, or the cast throws; users created below go to its root.
            SPS2003Site rootWss = (SPS2003Site)((SPS2003Site)item).GetRootSite();
            foreach (SecurityEntity member in members)
            {
                SecurityEntity userOrGroup = null;
                // SPGroups and SPUsers pass through. Directory entities that are not SharePoint
                // entities become the root site's existing or new site user.
                if (member is SPGroup || member is SPUser)
                {
                    userOrGroup = member;
                }
                else if (member is IADSecurityEntity && !(member is ISPSecurityEntity))
                {
                    userOrGroup = GetSPUserByADEntity(rootWss, member);
                    if (userOrGroup == null)
                    {
                        userOrGroup = CreateItemUser(rootWss, member.Name);
                    }
                }
                newMembers.Add(userOrGroup);
            }

            // The owner is passed as null here and set below, once a directory owner has been
            // turned into a site user.
            base.UpdateItemGroup(item, group, newMembers, null);

            // The owner is set only when it differs. SharePoint owners are assigned directly, and
            // directory owners are turned into site users first. An owner of neither kind, null
            // included, leaves the group's owner unchanged.
            if (group is SPGroup &&((SPGroup) group).Owner != groupOwner)
            {
                if (groupOwner is ISPSecurityEntity)
                {
                    ((SPGroup) group).Owner = (ISPSecurityEntity) groupOwner;
                }
                else if (groupOwner is IADSecurityEntity)
                {
                    SecurityEntity user = GetSPUserByADEntity(rootWss, groupOwner);
                    if (user == null)
                    {
                        user = CreateItemUser(rootWss, groupOwner.Name);
                    }
                    ((SPGroup) group).Owner = (ISPSecurityEntity) user;
                }
            }
        }

        /// <summary>
        /// Normalises the members as UpdateItemGroup does, but creates all missing site users in
        /// one CreateItemUsers call. It then builds either a role or a SharePoint group, registers
        /// it and returns it.
        /// </summary>
        public override Group CreateItemGroup(InfoItem owner, string name, string email, string description,
                                              SecurityEntityCollection groupMembers, SecurityEntity groupOwner,
                                              Type groupType)
        {
            // Only sites can own groups; any other owner throws.
            if (!(owner is SPS2003Site))
            {
                throw new DEUnexpectedException("owner");
            }
            Group group;

            {
                // The cast throws unless the owner's root site is an SPS2003RootWss.
                var rootWss = (SPS2003RootWss) ((SPS2003Site) owner).GetRootSite();
                var newMembers = new SecurityEntityCollection();
                SPUserCollection users = GetSiteSPUsers(rootWss);

                var currentSPUsers = new Dictionary<IADSecurityEntity, SPUser>();

                // Indexes the site's users by directory entity, so directory members can be
                // matched to existing site users.
                foreach (SPUser user in users)
                {
                    currentSPUsers[user.AdEntity] = user;
                }

                var usersToCreate = new List<string>();

                foreach (SecurityEntity entity in groupMembers)
                {
                    SecurityEntity userOrGroup = null;
                    // Directory members that are not yet site users are collected by name and
                    // created in one batch after the loop.
                    if (entity is IADSecurityEntity && !(entity is ISPSecurityEntity))
                    {
                        var adEntity = entity as IADSecurityEntity;
                        SPUser spUser;
                        // A directory member that already has a site user is replaced by that
                        // user; one without a site user is left to the batch below.
                        if (currentSPUsers.TryGetValue(adEntity, out spUser))
                        {
                            userOrGroup = spUser;
                        }

                        if (userOrGroup == null)
                        {
                            usersToCreate.Add(entity.Name);
                            continue;
                        }
                    }
                    else
                    {
                        userOrGroup = entity;
                    }
                    newMembers.Add(userOrGroup);
                }

                if (usersToCreate.Count > 0)
                {
                    // Passing the same index lets CreateItemUsers reuse known users. Names with no
                    // cached directory entity are dropped, so the group can end up with fewer
                    // members than were passed in.
                    var newSPUsers = CreateItemUsers(rootWss, usersToCreate, currentSPUsers);
                    newMembers.AddRange(newSPUsers);
                }

                if (groupType == typeof (SPRole))
                {
                    // A new role gets a fresh GUID as its ID and Type None, which both
                    // CanBeRenamed and CanBeDeleted allow.
                    group = new SPRole(
                        Guid.NewGuid().ToString(),
                        name, description, SPRoleType.None
                        );

                    // When the owner site has an ACL, the role is entered in it with an empty
                    // one-word mask, which grants no rights.
                    AccessControlList aclStore = this[owner];
                    if (aclStore != null)
                    {
                        aclStore.AddEntry(group, new ulong[1]);
                    }

                    foreach (SecurityEntity entity in newMembers)
                    {
                        ((SPRole) group).AddEntity(entity);
                    }
                }
                else if (groupType == typeof (SPGroup))
                {
                    ISPSecurityEntity spGroupOwner;
                    // A directory owner becomes a site user of the root. When no cached entity
                    // matches, CreateItemUser returns null and the check below throws.
                    if (groupOwner is IADSecurityEntity && !(groupOwner is ISPSecurityEntity))
                    {
                        spGroupOwner = (SPUser)CreateItemUser(rootWss, groupOwner.Name);
                    }
                    else
                    {
                        spGroupOwner = (ISPSecurityEntity) groupOwner;
                    }

                    if (spGroupOwner == null)
                    {
                        throw new NullReferenceException("group owner is null");
                    }
                    // The GUID serves as the group's placeholder SpsId, which
                    // ItemSecurityEntityExists reads as not yet on the server.
                    group = new SPGroup(name, description, Guid.NewGuid().ToString(), spGroupOwner, newMembers);
                }
                else
                {
                    throw new DEUnexpectedException("groupType");
                }

                // On SPS2003 an empty SharePoint group gets the owning site's owner as its member.
                if (group.Members.Count == 0 && group is SPGroup && _infoStore.InfoStoreType == InfoStoreType.SPS2003)
                {
                    var user = ((owner as SPS2003Site).Owner);
                    group.AddEntity(user);
                }

                // SPS2003 keeps groups on the owning site; later stores keep them on the root site
                // collection.
                if (base.InfoStore.InfoStoreType == InfoStoreType.SPS2003)
                {
                    AddItemSecurityEntity(owner, group);
                }
                else
                    AddItemSecurityEntity(rootWss, group);
            }
            return group;
        }

        /// <summary>
        /// Reports true only for SPGroup; other group types may be empty.
        /// </summary>
        public override bool GroupTypeRequiresMember(Type groupType)
        {
            return groupType == typeof(SPGroup);
        }

        #endregion

        /// <summary>
        /// Virtual servers, and items with no site above them, have no owner and give null.
        /// Otherwise the nearest site's owner login is returned, whether or not that site inherits
        /// security.
        /// </summary>
        public override string GetItemOwner(InfoItem item)
        {
            if (item is SPS2003VirtualServer)
            {
                return null;
            }
            InfoItem nonInheriting = item;
            while (nonInheriting != null && !(nonInheriting is SPS2003Site))
            {
                nonInheriting = nonInheriting.Parent;
            }
            if (nonInheriting == null)
            {
                return null;
            }
            // Throws when the site has no Owner.
            return ((SPS2003Site) nonInheriting).Owner.LoginName;
        }

        /// <summary>
        /// Looks each name up in a Name-keyed index of cached directory entities and reuses any
        /// site user already wrapping that entity; otherwise it creates and registers a new SPUser
        /// on the root. Example: for names A and B, where only A is cached and A already has a site
        /// user, just A's existing SPUser is returned.
        /// </summary>
        private SPUserCollection CreateItemUsers(SPS2003RootWss rootWss, IEnumerable<string> usersToCreate, IDictionary<IADSecurityEntity, SPUser> siteAdEntityToSPUser)
        {
            var newUsers = new SPUserCollection();
            
            var dictAdEntityByName = new Dictionary<string, IADSecurityEntity>();
            // Built fresh on each call from the store-wide entities. If two directory entities
            // share a Name, the later one replaces the earlier one in the index.
            foreach (var idToEntity in _uidToEntity)
            {
                if (idToEntity.Value is IADSecurityEntity)
                {
                    dictAdEntityByName[idToEntity.Value.Name] = idToEntity.Value as IADSecurityEntity;
                }
            }

            foreach (string user in usersToCreate)
            {
                // Names with no cached directory entity are skipped silently, so the result can
                // hold fewer users than requested.
                if (!dictAdEntityByName.ContainsKey(user)) 
                    continue;
                IADSecurityEntity newSecurityEntity = dictAdEntityByName[user];

                SPUser newSPUser;
                if (!siteAdEntityToSPUser.TryGetValue(newSecurityEntity, out newSPUser))
                {
                    newSPUser = new SPUser(newSecurityEntity, null);
                    AddItemSecurityEntity(rootWss, newSPUser);
                    // On SPS2003, the new user also joins the first Guest-type role of the root
                    // site.
                    if (base.InfoStore.InfoStoreType == InfoStoreType.SPS2003)
                    {
                        foreach (SPRole role in GetSiteSPRoles(rootWss))
                        {
                            if (role.Type == SPRoleType.Guest)
                            {
                                role.AddEntity(newSPUser);
                                break;
                            }
                        }
                    }
                    //If we're deploying/countermigrating/preparing we must add the user right away into the site, otherwise the branding would link to a non existing resource (which would result in an unexpected error upon deploy/mgiration)
                    if (_infoStore.IsDeploying || _infoStore.IsManagingSecurity)
                    {
                        // Unlike CreateItemUser, an SPS2010 store alone does not trigger the
                        // immediate push here.
                        new AddUserToRootSiteCommand(
                            (ISPS2003RootSite) rootWss, newSPUser).Execute();
                    }
                }

                newUsers.Add(newSPUser);
                
            }
            return newUsers;
        }

        /// <summary>
        /// Finds the root site at or above owner and returns an existing site user whose directory
        /// name matches loginName. Otherwise it wraps a matching cached directory entity in a new
        /// SPUser registered on that root.
        /// </summary>
        public override User CreateItemUser(InfoItem owner, string loginName)
        {
            InfoItem nonInheriting = owner;
            while (nonInheriting != null && !(nonInheriting is ISPS2003RootSite))
                nonInheriting = nonInheriting.Parent;

            // Returns null when no ISPS2003RootSite ancestor exists; several callers cast the
            // result straight to SPUser and use it.
            if (nonInheriting == null)
                return null;
            // Locks on the root site so two callers can't both miss the same login and each add a
            // duplicate SPUser to the site.
            lock (nonInheriting)
            {
                foreach (SPUser user in ((SPS2003Site)nonInheriting).Users)
                {
                    // Names are compared ignoring case.
                    if (String.Compare(user.AdEntity.Name, loginName, true) == 0)
                        return user;

                    if (user.AdEntity.Name.StartsWith("i:0#.w"))
                    {
                        int pos = user.AdEntity.Name.IndexOf('|');
                        if (String.Compare(user.AdEntity.Name.Substring(pos + 1), loginName, true) == 0)
                            return user;
                    }
                }

                IADSecurityEntity newUser = null;
                // Store-wide entities are tried in dictionary order. For each directory entity,
                // the name is tried first, then the rewritten claims name, then the display name,
                // and the first match ends the search.
                foreach (var uidToEntity in _uidToEntity)
                {
                    if (uidToEntity.Value is IADSecurityEntity)
                    {
                        if (string.Compare(uidToEntity.Value.Name, loginName, true) == 0)
                        {
                            newUser = uidToEntity.Value as IADSecurityEntity;
                            break;
                        }
                        if (!uidToEntity.Value.Name.StartsWith("i:0#.w") && !uidToEntity.Value.Name.Contains("|") &&
                             base.InfoStore.InfoStoreType != InfoStoreType.SPS2010)
                        {
                            // Rewrites the cached entity's Name in place to the claims form, so a
                            // plain name becomes "i:0#.w|" plus the lowercased name and keeps that
                            // prefix for every later lookup; a claims name (one with a '|') and the
                            // names on SPS2010UM stores are left untouched.
                            uidToEntity.Value.Name = "i:0#.w|" + uidToEntity.Value.Name.ToLower();
                            if (string.Compare(uidToEntity.Value.Name, loginName, true) == 0)
                            {
                                newUser = uidToEntity.Value as IADSecurityEntity;
                                break;
                            }
                        }
                        if (string.Compare(uidToEntity.Value.DisplayName, loginName, true) == 0)
                        {
                            newUser = uidToEntity.Value as IADSecurityEntity;
                            break;
                        }
                    }
                }

                // Returns null when no cached directory entity matches by name, claims name or
                // display name; no SPUser is created then.
                if (newUser == null)
                {
                    return null;
                }

                var spUser = new SPUser(newUser, null);
                AddItemSecurityEntity(nonInheriting, spUser);

                // On SPS2003 stores a new user is also put into the first Guest-type role of the
                // root site, which gives it a place in the site's role list.
                if (base.InfoStore.InfoStoreType == InfoStoreType.SPS2003)
                {
                    foreach (SPRole role in GetSiteSPRoles((SPS2003Site) nonInheriting))
                    {
                        if (role.Type == SPRoleType.Guest)
                        {
                            role.AddEntity(spUser);
                            break;
                        }
                    }
                }

                //If we're deploying/countermigrating/preparing we must add the user right away into the site, otherwise the branding would link to a non existing resource (which would result in an unexpected error upon deploy/mgiration)
                if (_infoStore.IsDeploying || _infoStore.IsManagingSecurity || _infoStore.InfoStoreType == InfoStoreType.SPS2010)
                {
                    // Unlike CreateItemUsers, an SPS2010 store pushes the new user at once, even
                    // when it is neither deploying nor managing security.
                    new AddUserToRootSiteCommand((ISPS2003RootSite) nonInheriting,
                                                                  spUser).
                        Execute();
                }
                return spUser;
            }
        }

        /// <summary>
        /// Starts at the item itself and walks up to the nearest site that has an ACL in this
        /// store, returning null when there is none. The test is having an ACL, not the
        /// InheritSecurity flag.
        /// </summary>
        public SPS2003Site GetNonInheritingAncestorSite(InfoItem item)
        {
            InfoItem nonInheriting = item;
            while (nonInheriting != null && (!(nonInheriting is SPS2003Site) || this[nonInheriting] == null))
                nonInheriting = nonInheriting.Parent;
            return (nonInheriting as SPS2003Site);
        }

        /// <summary>
        /// Takes the effective entries from GetReadOnlyPermissions and keys SharePoint users by
        /// their directory entity, so the result can be matched against another store. Roles and
        /// groups keep their own entity, other entity types are dropped, and only allow masks are
        /// carried over.
        /// </summary>
        protected override IEnumerable<AccessControlListEntry> GetDeployReadOnlyPermissions(InfoItem sourceItem)
        {
            AccessControlList aclToCheck = GetReadOnlyPermissions(sourceItem);

            var readEntries = new AccessControlList();
            foreach (
                AccessControlListEntry entry in aclToCheck)
            {
                if (entry.Entity is SPUser)
                {
                    var user = (SPUser) entry.Entity;
                    SecurityEntity adEntity = (SecurityEntity) user.AdEntity;
                    // On SPS2003 a later ACE for the same directory entity replaces the earlier
                    // one.
                    if ((base.InfoStore.InfoStoreType == InfoStoreType.SPS2003) && readEntries.Contains(adEntity))
                    {
                        readEntries.RemoveEntry(adEntity);
                    }
                    // Role-based entries keep their role; all others keep their allow mask.
                    if (entry.IsRoleBasedEntry)
                        readEntries.AddEntry(adEntity, entry.Role);
                    else
                        readEntries.AddEntry(adEntity, entry.AllowMask);
                }
                else if (entry.Entity is SPRole || entry.Entity is SPGroup)
                {
                    if (entry.IsRoleBasedEntry)
                        readEntries.AddEntry(entry.Entity, entry.Role);
                    else
                        readEntries.AddEntry(entry.Entity, entry.AllowMask);
                }
            }
            return readEntries;
        }

        /// <summary>
        /// Reports whether valStr, once cleaned into a valid group name, is already claimed by a
        /// mapping: either as a mapped target group's name or as the name a create-new mapping
        /// would receive. Example: a source group Members, with an SPGroup Members already in the
        /// root site, gives the candidate Members 1, so valStr Members 1 returns true.
        /// </summary>
        public override bool HasGroupInGroupMapping(string valStr, InfoItem infoItem)
        {
            SPS2003RootWss rootWss = null;
            var legalValue = GetValidGroupName(valStr);

            foreach(var map in GroupsMappings)
            {
                foreach(SecurityGroupsPair groupsPair in map)
                {
                    // Compared with ==, so this match is case-sensitive, while the create-new
                    // check below ignores case.
                    if (groupsPair.TargetGroup.Name == legalValue)
                        return true;
                    else if(groupsPair.TargetGroup == SecurityGroupsMapping.CreateNewGroup)//Check also against OTF groups
                    {
                        // The root site is found from infoItem once, on the first create-new pair.
                        if (rootWss == null)
                            rootWss = GetRootSite(infoItem);
                        // Mirrors the unique-name search from deployment, so a name that an
                        // on-the-fly group would take is reported as taken.
                        int append = 1;
                        var newName = GetValidGroupName(groupsPair.SourceGroup.Name);

                        string newGroupNameCandidate = newName;
                        while (true)
                        {
                            var existingGroup = GetItemSecurityEntityByName(rootWss, newGroupNameCandidate);
                            // Any Group, not only an SPGroup, blocks a candidate here. When the
                            // candidate is free, an entity mapping whose target carries the name
                            // also counts as a claim.
                            if (existingGroup == null || !(existingGroup is Group))
                            {
                                if (EntitiesMappings.SelectMany(entityMapping => entityMapping)
                                        .Any(entityPair => entityPair.TargetEntity.Name == legalValue))
                                    return true;
                                break;
                            }
                            newGroupNameCandidate = newName + " " + append;
                            append++;
                        }

                        if (String.Compare(newGroupNameCandidate, legalValue, true) == 0)
                            return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Delegates to SPSUtils, so all name cleaning here follows one rule.
        /// </summary>
        public override string GetValidGroupName(string groupName)
        {
            return SPSUtils.GetValidGroupName(groupName);
        }

        public void CreateGroupsFromGroupMapping(IDictionary<InfoItem, InfoItemCollection> targetToSourceItems,
                                                 InfoStore sourceInfoStore, DeployItemsOptions deployOptions)
        {
            // A virtual-server target splits the run by each selected site collection.
            if (deployOptions.Target is SPS2003VirtualServer)
            {
                //If entire Hierarchy is being deployed, create groups by site-collection (outer loop would iterate over virtual-server's sites)
                foreach (var item in deployOptions.Items)
                {
                    // Each selected item is passed as its own one-item collection, so the root
                    // site and group names are resolved per site collection.
                    CreateGroupsAndCreateGroupAssociationForHierarchy(deployOptions, new InfoItemCollection(item),
                                                                      targetToSourceItems, sourceInfoStore);
                }
            }
            else
            {
                //if sites from only one site-collection are deployed, create groups only for it's well..specific site-collection
                CreateGroupsAndCreateGroupAssociationForHierarchy(deployOptions, deployOptions.Items,
                                                                  targetToSourceItems, sourceInfoStore);
            }
        }

        //Target Item should be ONLY site-collection!!!
        public void CreateGroupsAndCreateGroupAssociationForHierarchy(DeployItemsOptions deployOptions,
                                                                      InfoItemCollection rootItemForDeployment/*should contain only
                                                                      one sitecollection*/, IDictionary<InfoItem, InfoItemCollection> targetToSourceItems,
                                                                      InfoStore sourceInfoStore)
        {
            Group targetGroup = null;
            SPS2003RootWss rootSite = null;
            bool deployFlattenGroupMembers = false;
            // Reading the flatten option may throw; any failure leaves flattening off.
            try
            {
                deployFlattenGroupMembers = Options.OptionFlatGroupMembers;
            }
            catch { }

            // Maps each source group to the target sites it is associated with; the dequeue pass
            // uses the first site inserted for the group's title prefix and passes the WSS sites
            // to CreateGroupInRootSiteCommand.
            var associatedGroupsMap = new OneToListMap<Group, SPS2003Site>(false);
            //Hack: Add values according to this: 'GetValueByKey' will return the first value which was inserted in the list under the key
            var dicGroupsModified = new Dictionary<Group, Group>();
            // createNewGroupsDic maps a source group to the existing target group that replaces a
            // placeholder; dicGroupsModified maps it to a real target group that is updated in
            // place.
            var createNewGroupsDic = new Dictionary<Group, Group>();

            var sourceItemToTargetItemFromTree = new Dictionary<InfoItem, InfoItem>();

            #region enqueue

            // Only source items that both take part under the deploy options and appear in
            // targetToSourceItems are placed in the source-to-target lookup, so every later lookup
            // is limited to this site collection's deployment.
            InfoItemCollection selectieItemsFromSourceTree = deployOptions.GetItemsParticipatingAccordingToOptions(rootItemForDeployment, false);
            foreach (var targetToSourceItem in targetToSourceItems)
            {
                InfoItemCollection sourceTreeItems = targetToSourceItem.Value;
                InfoItem targetTreeItem = targetToSourceItem.Key;
                foreach (InfoItem sourceTreeItem in sourceTreeItems)
                {
                    if (selectieItemsFromSourceTree.Contains(sourceTreeItem))
                    {
                        sourceItemToTargetItemFromTree[sourceTreeItem] = targetTreeItem;
                    }
                }
            }

            // Both passes handle only the source groups that GetMappingGroups reports for the
            // participating items. The group and entity mappings come from this target store for
            // the given source store.
            var mappingGroups = sourceInfoStore.InfoStoreSecurity.GetMappingGroups(selectieItemsFromSourceTree, true);
            var groupMappings = GetGroupsMapping(sourceInfoStore);
            var entitiesMapping = GetEntitiesMapping(sourceInfoStore);

            foreach (InfoItem sourceItem in selectieItemsFromSourceTree)
            {
                if (!sourceItemToTargetItemFromTree.ContainsKey(sourceItem))
                {
                    continue;
                }

                var targetItem = sourceItemToTargetItemFromTree[sourceItem];
                // The root site is taken from the first mapped target item, so all groups are
                // created and looked up in that one site collection.
                if (rootSite == null)
                {
                    rootSite = GetRootSite(targetItem);
                }

                // Every group mapping is checked for each participating source item, so one source
                // group can be recorded once per item.
                foreach (SecurityGroupsPair map in groupMappings)
                {
                    Group sourceGroup = map.SourceGroup;
                    if (!mappingGroups.Contains(sourceGroup))
                    {
                        continue;
                    }
                    targetGroup = map.TargetGroup;
                    // Create-new mappings are only recorded here; the groups are created in the
                    // dequeue pass once the associated target sites of every source group are
                    // known.
                    if (targetGroup == SecurityGroupsMapping.CreateNewGroup)
                    {
                        // For a SharePoint source, the site that the group is associated with in
                        // the source tree is mapped to a target site in one of three ways.
                        if (sourceInfoStore is SPS2003InfoStore)
                        {

                            InfoItem siteAssociatedWithSourceGroupInSourceTree =
                                ((SPSInfoStoreSecurity) sourceInfoStore.InfoStoreSecurity).GetSiteAssociatedTo(sourceGroup, sourceItem);

                            bool sourceItemExists = sourceItemToTargetItemFromTree.ContainsKey(
                                siteAssociatedWithSourceGroupInSourceTree);
                            // The associated source site maps straight to a target site.
                            if (sourceItemExists &&
                                sourceItemToTargetItemFromTree[siteAssociatedWithSourceGroupInSourceTree] is SPS2003Site)
                            {
                                var targetSite =
                                    sourceItemToTargetItemFromTree[siteAssociatedWithSourceGroupInSourceTree] as
                                    SPS2003Site;
                                if (targetSite != null) associatedGroupsMap.AddValue(sourceGroup, targetSite);
                            }
                            else if (sourceItemExists)
                            {
                                // The associated site's target is not a site, so the nearest site
                                // above that target is used.
                                InfoItem item = sourceItemToTargetItemFromTree[siteAssociatedWithSourceGroupInSourceTree];
                                while (item != null && !(item is SPS2003Site))
                                {
                                    item = item.Parent;
                                }

                                var newItem = item as SPS2003Site;
                                if (newItem != null) associatedGroupsMap.AddValue(sourceGroup, newItem);
                            }
                            else
                            {
                                // The associated site lies outside this deployment, so the target
                                // is found from the participating items' ACLs instead.
                                SPS2003Site site = GetTargetItemWhoseSourceHasACLEntryForSourceGroup(sourceInfoStore,
                                                                                                     sourceGroup,
                                                                                                     selectieItemsFromSourceTree,
                                                                                                     sourceItemToTargetItemFromTree, sourceItem);
                                if (site != null)
                                {
                                    associatedGroupsMap.AddValue(sourceGroup, site);
                                }
                            }

                        }
                        else if(targetItem is SPS2003Site)
                        {
                            // A non-SharePoint source associates the group with the current target
                            // item when that item is a site.
                            var targetSite = targetItem as SPS2003Site;
                            associatedGroupsMap.AddValue(sourceGroup, targetSite);
                        }
                        continue;
                    } 
                    else if(targetGroup.Uid == SecurityGroupsMapping.NewDummyGroupID) 
                    {//replaced by a group from the target site-collection
                        // The placeholder target is resolved by name in the target root site; a
                        // renamed group would not be found and would leave null in the dictionary.
                        var targetEntity = GetItemSecurityEntityByName(rootSite, targetGroup.Name);//Hack: This had to be by ID in case of name change, but we assume people wont do such weird things :)
                        targetGroup = targetEntity as Group;
                        createNewGroupsDic[sourceGroup] = targetGroup;
                        continue;
                    }
                    else
                    {
                        // A real target group is recorded for in-place update; later items
                        // overwrite the entry with the same value.
                        dicGroupsModified[sourceGroup] = targetGroup;
                    }
                }
            }

            #endregion

            var toRemoveMaps = new List<SecurityGroupsPair>();
            var newMaps = new List<SecurityGroupsPair>();
            var toRemove = new List<SecurityEntityPair>();
            var newEntityNaps = new List<SecurityEntityPair>();

            var dictTargetGroupsByName = new Dictionary<string, SecurityEntity>();
            // Groups created by earlier executed commands are indexed by name, so group owners
            // that point to those groups can be relinked at the end.
            var CreateGroupCommands = base.InfoStore.ExecutedCommands.OfType<CreateGroupInRootSiteCommand>().ToList();
            foreach(var sec in CreateGroupCommands)
            {
                dictTargetGroupsByName[sec.SecurityEntity.Name] = sec.SecurityEntity;
            }
            

            #region dequeue
            // This second pass runs once per group mapping, with every associated site now known.
            // It picks or creates the target group, gathers the source members, maps them to site
            // users of the root and adds the new ones.
            foreach (SecurityGroupsPair map in groupMappings)
            { //We don't touch source here, because group (probably) still in use on site..
                //And we dont want to mod target groups just by touching the mapping..
                //We create a completelly new one and use it in site.

                if (mappingGroups.Contains(map.SourceGroup))
                {
                    Group sourceGroup = map.SourceGroup;
                    targetGroup = map.TargetGroup;
                    // The group type decides whether the mapping is rewritten and whether the
                    // modify command runs.
                    TargetGroupType groupType;
                    if (targetGroup == SecurityGroupsMapping.CreateNewGroup)
                    {
                        groupType = TargetGroupType.CreateNew;
                        // The owner is resolved through the entity mapping; GetGroupOwnerAtTarget
                        // supplies a default when the source owner is missing or unmapped.
                        var ownerSource = GetGroupOwnerAtTarget(rootSite, sourceGroup, entitiesMapping);
                        SecurityEntity ownerExisting = null;

                        int append = 1;
                        var siteTitle = string.Empty;

                        // With a SharePoint source and a recorded associated site, the first
                        // associated site's cleaned title is kept for prefixing. Otherwise a
                        // mapped target entity, if there is one, supplies the base name.
                        if (InfoStoreUtility.GetInfoStoreGenericType(sourceInfoStore) == InfoStoreGenericType.SharePoint &&
                            associatedGroupsMap.ContainsKey(sourceGroup))
                        {
                            siteTitle = associatedGroupsMap[sourceGroup][0].DisplayName;
                            siteTitle = SPSUtils.GetValidGroupName(siteTitle);
                        }
                        else
                            ownerExisting = entitiesMapping.GetTarget(sourceGroup);

                        var newName = ownerExisting != null
                                          ? SPSUtils.GetValidGroupName(ownerExisting.Name)
                                          : SPSUtils.GetValidGroupName(sourceGroup.Name);

                        var newGroupNameCandidate = newName;
                        // With the option on and a Moss source, the group name is prefixed with
                        // the associated site's title, e.g. "Team" + " " + "Members" gives "Team
                        // Members".
                        if (!String.IsNullOrEmpty(siteTitle) && Options.OptionAddSiteNameToGroups)
                            newGroupNameCandidate = siteTitle + " " + newGroupNameCandidate;

                        // Appends " 1", " 2", ... until no SPGroup of that name exists in the root
                        // site, e.g. "Members", then "Members 1", then "Members 2". A non-group
                        // entity with the same name does not block the name.
                        while (true)
                        {
                            var existingGroup = GetItemSecurityEntityByName(rootSite, newGroupNameCandidate);
                            if (existingGroup == null || !(existingGroup is SPGroup))
                                break;
                            newGroupNameCandidate = newName + " " + append;
                            if(!String.IsNullOrEmpty(siteTitle) && Options.OptionAddSiteNameToGroups)
                                newGroupNameCandidate = siteTitle + " " + newGroupNameCandidate;

                            append++;
                        }

                        // The group is created empty in the root site with the resolved owner; on
                        // SPS2003, CreateItemGroup adds the site owner to the empty group. Members
                        // are added further down.
                        targetGroup =  CreateItemGroup(rootSite,
                            newGroupNameCandidate, string.Empty,
                            sourceGroup.Description, new SecurityEntityCollection(0),
                            ownerSource, typeof(SPGroup)) as SPGroup;
                        // A group of this name created by an earlier command is replaced in the
                        // index; the loop above only checks existing SPGroups.
                        dictTargetGroupsByName[targetGroup.Name] = targetGroup;

                        // Indexes associatedGroupsMap by the source group, so a create-new source
                        // group with no recorded associated site will fail here.
                        var cmd = new CreateGroupInRootSiteCommand((ISPS2003RootSite) rootSite,
                            new List<SPS2003Wss>(associatedGroupsMap[sourceGroup].OfType<SPS2003Wss>()),
                                                                   targetGroup as SPGroup);
                        // Runs at once and is kept in CreateGroupCommands, so the owner relinking
                        // at the end covers it.
                        cmd.Execute();
                        CreateGroupCommands.Add(cmd);
                    }
                    else if (targetGroup.Uid == SecurityGroupsMapping.NewDummyGroupID)
                    { // replaced by a group from the target site-collection
                        groupType = TargetGroupType.ReplaceWithExisting;
                        // Throws when the enqueue pass never recorded this source group, for
                        // example when none of its participating items had a target mapping.
                        targetGroup = createNewGroupsDic[sourceGroup];
                        // Groups of type Everyone are left alone. For any other group made by an
                        // earlier create command, the owner is re-resolved and replaced when its
                        // name differs.
                        if (targetGroup is SPGroup && ((SPGroup)targetGroup).Type != GroupType.Everyone)
                        {
                            var createCommand = CreateGroupCommands.FirstOrDefault(cmd => cmd.SecurityEntity.Equals(targetGroup));
                            if (createCommand != null)
                            {
                                var ownerSource = GetGroupOwnerAtTarget(rootSite, sourceGroup, entitiesMapping);

                                if (ownerSource.Name != ((SPGroup) createCommand.SecurityEntity).Owner.Name)
                                    ((SPGroup)createCommand.SecurityEntity).Owner = (ISPSecurityEntity)ownerSource;
                            }
                        }
                        //Group contents updated later (for everyone) - because it should be checked for in the loop afterwards
                    }
                    else
                    { //Normal existing group to update
                        // An existing target group keeps its name and owner; only missing members
                        // are added.
                        groupType = TargetGroupType.ModifyExisting;
                        targetGroup = dicGroupsModified[sourceGroup];
                    }
                    var modifiedMembers = new SecurityEntityCollection();
                    var processedEntities = new Dictionary<string, SecurityEntity>();
                    // Direct members are kept once per Uid. Nested groups are dropped unless the
                    // flatten option is set; with it, their user members are added breadth-first,
                    // and processGroups stops a group cycle from looping forever.
                    foreach (SecurityEntity sourceGroupMember in sourceGroup)
                    {
                        if (!(sourceGroupMember is Group))
                        {
                            if (!processedEntities.ContainsKey(sourceGroupMember.Uid))
                            {
                                modifiedMembers.Add(sourceGroupMember);
                                processedEntities[sourceGroupMember.Uid] = sourceGroupMember;
                            }
                            continue;
                        }
                        if (!deployFlattenGroupMembers)
                            continue;
                        var membersQueue = new Queue<SecurityEntity>((sourceGroupMember as Group).Members);
                        var processGroups = new List<string>();
                        while (membersQueue.Count > 0)
                        {
                            SecurityEntity member = membersQueue.Dequeue();
                            if (!(member is Group))
                            {
                                if (!processedEntities.ContainsKey(member.Uid))
                                {
                                    processedEntities[member.Uid] = member;
                                    modifiedMembers.Add(member);
                                }
                                continue;
                            }

                            if (processGroups.Contains(member.Uid))
                                continue;

                            foreach (SecurityEntity groupMember in (member as Group).Members)
                            {
                                membersQueue.Enqueue(groupMember);
                            }
                            processGroups.Add(member.Uid);
                        }
                    }
                    // The set is cleared because the next pass deduplicates by the mapped target
                    // user rather than the source Uid.
                    processedEntities.Clear();
                    
                    //remove people not mapped
                    var modifiedMembersPlusMapped = new SecurityEntityCollection();
                    // Each gathered member is mapped to its target entity: SPUsers through their
                    // directory user or group, all others directly. Members with no mapping drop
                    // out.
                    foreach (SecurityEntity entity in modifiedMembers)
                    {
                        SecurityEntity added = null;
                        
                        if (entity is SPUser)
                        {
                            IADSecurityEntity adEntity = ((SPUser)entity).AdEntity;
                            if (adEntity is ADUser)
                                added = entitiesMapping.GetTarget(adEntity as ADUser);
                            else if (adEntity is ADGroup)
                                added = entitiesMapping.GetTarget(adEntity as ADGroup);
                        }
                        else
                            added = entitiesMapping.GetTarget(entity);

                        SPUser spUser = null;
                        if (added != null)
                        {
                            // A mapped directory entity becomes the root site's existing site user
                            // or a new one. Other mapped kinds give no SPUser and are dropped.
                            if (added is SPUser)
                                spUser = (SPUser) added;
                            else if (added is IADSecurityEntity)
                            {
                                spUser = GetSPUserByADEntity(rootSite, added);
                                if (spUser == null)
                                {
                                    spUser = (SPUser) CreateItemUser(rootSite, added.Name);
                                }
                            }

                        }
                        // Only mapped members that resolve to an SPUser are added, and members
                        // already in the target group are skipped, so repeated deploys add nothing
                        // twice.
                        if (spUser != null &&
                            !modifiedMembersPlusMapped.Contains(spUser)
                            && !(targetGroup.Contains(spUser)))
                        {
                            modifiedMembersPlusMapped.Add(spUser);
                        }
                    }
                    foreach(SecurityEntity modgrp in modifiedMembersPlusMapped)
                    { 
                        Log.WriteLine(LogLevel.ERROR, "SPS2003InfoStoreSecurity",
                        "Adding member '{0}' to group '{1}' during deployment",
                        modgrp.Name, 
                        targetGroup.Name);
                        // Members are added to the group object here; for groups that already
                        // existed, ModifyItemGroupCommand below then runs with the updated group.
                        targetGroup.AddEntity(modgrp);
                    }
                    // Create-new and replace-with-existing mappings hold a placeholder target, so
                    // they are swapped for a pair naming the real target group; the entity mapping
                    // is swapped too when it points at the dummy group ID.
                    if (groupType != TargetGroupType.ModifyExisting)
                    {
                        // The pair that still holds the placeholder target is looked up through
                        // the source group's current target.
                        SecurityGroupsPair sentinelGroupPair = groupMappings.GetPair(
                            sourceGroup, groupMappings.GetTarget(sourceGroup));
                        toRemoveMaps.Add(sentinelGroupPair);
                        var newMappingPair = new SecurityGroupsPair(sourceGroup, targetGroup);
                        newMaps.Add(newMappingPair);

                        var checkNewGroupMapping = entitiesMapping.GetTarget(sourceGroup);
                        if(checkNewGroupMapping != null && checkNewGroupMapping is SPGroup &&
                            ((SPGroup)checkNewGroupMapping).SpsId == SecurityGroupsMapping.NewDummyGroupID)
                        {
                            var sentinelEntityPair = entitiesMapping.GetPair((SecurityEntity) sourceGroup,
                                                                             (SecurityEntity) checkNewGroupMapping);
                            if (sentinelEntityPair != null)
                            {
                                var newEntityMappingPair = new SecurityEntityPair(
                                    (SecurityEntity) sourceGroup, (SecurityEntity) targetGroup);
                                newEntityNaps.Add(newEntityMappingPair);
                                toRemove.Add(sentinelEntityPair);
                            }
                        }
                    }
                    // New groups are not sent through ModifyItemGroupCommand, and neither are
                    // existing groups when no member was added.
                    if (groupType != TargetGroupType.CreateNew && modifiedMembersPlusMapped.Count > 0)
                    {
                        Log.WriteLine(LogLevel.ERROR, "SPS2003InfoStoreSecurity",
                        "Adding '{0}' users to group '{1}' during deployment",
                        modifiedMembersPlusMapped.Count, 
                        targetGroup.Name);
                        new ModifyItemGroupCommand(rootSite, targetGroup).Execute();
                    }
                }
            }

            // Mapping changes are collected and applied only after the loop, because groupMappings
            // is being enumerated above.
            foreach (SecurityGroupsPair p in toRemoveMaps)
            {
                groupMappings.Remove(p);
            }

            foreach (var map in newMaps)
            {
                groupMappings.Add(map);
            }

            foreach (var map in toRemove)
            {
                entitiesMapping.Remove(map);
            }

            foreach (var map in newEntityNaps)
            {
                entitiesMapping.Add(map);
            }

            // Owners that are groups are relinked to the group object created in the target with
            // the same name, so the owner is not a source-side instance.
            foreach (var cmd in CreateGroupCommands)
            {
                // Only owners that are SPGroups are relinked, and only when the index has a group
                // of that name; user owners stay as they are.
                if((cmd.SecurityEntity as SPGroup).Owner as SPGroup != null)
                {
                    var owner = ((SPGroup)cmd.SecurityEntity).Owner as SPGroup;
                    SecurityEntity found;
                    if (dictTargetGroupsByName.TryGetValue(owner.Name, out found))
                    {
                        ((SPGroup)cmd.SecurityEntity).Owner = (ISPSecurityEntity) found;
                    }
                }
            }
            #endregion
        }

        private SecurityEntity GetGroupOwnerAtTarget(SPS2003RootWss rootSite, Group sourceGroup,
                                                     SecurityEntityMapping entityMapping)
        {
            // The default owner is the logged-in account on SPS2010UM targets when it can be
            // found, and the root site owner otherwise.
            SecurityEntity defaultUser = entityMapping.
                TargetSecurity.InfoStore.InfoStoreType == InfoStoreType.SPS2010
                                  ? GetCurrentlyLoggedInUser(entityMapping.TargetSecurity.InfoStore)
                                  : null;
            if (defaultUser == null)
                defaultUser = rootSite.Owner;
            // Only SharePoint source groups carry an owner; for any other group the default is
            // used without a warning.
            var sourceOwner = sourceGroup is SPGroup ? (sourceGroup as SPGroup).Owner : null;
            if (sourceOwner != null)
            {
                bool validSourceOwner = false;
                // Group owners are looked up as groups, and user owners through their directory
                // entity. An unmapped owner is logged and the default is kept.
                if(sourceOwner is Group)
                {
                    if (entityMapping.IsMapped(sourceOwner as Group))
                    {
                        defaultUser = entityMapping.GetTarget(sourceOwner as Group);
                        validSourceOwner = true;
                    }
                }
                else if (sourceOwner is User &&
                    entityMapping.IsMapped((SecurityEntity) ((SPUser) sourceOwner).AdEntity))
                {
                    defaultUser = entityMapping.GetTarget((SecurityEntity) ((SPUser)sourceOwner).AdEntity);
                    validSourceOwner = true;
                }
                if(!validSourceOwner)
                {
                    Log.WriteLine(LogLevel.WARNING, "SPSInfoStoreSecurity",
                        "Owner -'{0}' of group '{1}' was not mapped. " +
                        "So, assigning rootsite admin-'{2}' as owner",
                        sourceOwner.Name, sourceGroup.Name, defaultUser.Name);
                }
            }
            // A directory entity used as owner is turned into a site user in the root site; this
            // can yield null when no cached entity matches.
            if (defaultUser is IADSecurityEntity && !(defaultUser is ISPSecurityEntity))
            {
                defaultUser = CreateItemUser(rootSite, defaultUser.Name);
            }
            return defaultUser;
        }

        /// <summary>
        /// Starts at the item itself and walks up to the nearest SPS2003RootWss, giving null when
        /// there is none.
        /// </summary>
        private static SPS2003RootWss GetRootSite(InfoItem targetItem)
        {
            InfoItem root = targetItem;
            while (root != null && !(root is SPS2003RootWss))
            {
                root = root.Parent;
            }
            return root as SPS2003RootWss;
        }

        /// <summary>
        /// Finds the target site that a create-new group is associated with when its source site
        /// lies outside the deployment.
        /// </summary>
        private static SPS2003Site GetTargetItemWhoseSourceHasACLEntryForSourceGroup(InfoStore sourceInfoStore,
                                                                                     Group sourceGroup,
                                                                                     InfoItemCollection allItemsParticipating,
                                                                                     IDictionary<InfoItem, InfoItem>
                                                                                         sourceItemToTargetItem,
                                                                                     InfoItem sourceItem)
        {
            SPS2003Site targetSite;
            InfoItem txItem = null;
            InfoItem candidateSourceItem = null;
            // Walks up from the source item while items still take part, keeping the outermost
            // ancestor whose ACL gives the group more than limited access and which has a target
            // item.
            for (InfoItem currentItem = sourceItem; 
                                            currentItem != null && allItemsParticipating.Contains(currentItem); 
                                            currentItem = currentItem.Parent)
            {
                AccessControlList acl = sourceInfoStore.InfoStoreSecurity[currentItem];
                if (acl != null)
                {
                    // Gives the group's entries on this item. An entry whose rights are no more
                    // than Limited Access does not qualify.
                    IEnumerable<AccessControlListEntry> entries = acl[sourceGroup];

                    if (entries.Any())
                    {
                        foreach (var entry in entries)
                        {
                            if (!sourceInfoStore.InfoStoreSecurity.IsNoPermissionsEntry(currentItem, entry))
                            {
                                // Each later qualifying ancestor's URL is a prefix of the previous
                                // candidate's, so the candidate moves outward. Example: qualifying
                                // entries on /a/b and /a leave /a, provided /a has a target item.
                                if (candidateSourceItem == null ||
                                    candidateSourceItem.Url.StartsWith(currentItem.Url))
                                {
                                    if (sourceItemToTargetItem.ContainsKey(currentItem))
                                    {
                                        txItem = sourceItemToTargetItem[currentItem];
                                        candidateSourceItem = currentItem;
                                    }
                                }
                            }
                        }
                    }
                }
            }

            // With no such ACL entry, falls back to following the first participating item's
            // mapped target upward; it returns null if any item on that path has no target.
            if (txItem == null)
            {
                var root = allItemsParticipating[0];
                while (root != null && allItemsParticipating.Contains(root))
                {
                    if (!sourceItemToTargetItem.TryGetValue(root, out txItem))
                    {
                        Log.WriteLine(LogLevel.ERROR, "SPS2003InfoStoreSecurity",
                            "Failed finding matching target item for '{0}', item exists in participating items, but not in source to target item dictionary",
                            root.Url);
                        return null;
                    }
                    root = txItem.Parent;

                }
            }

            // The chosen target item is raised to its nearest site; the result is null when there
            // is none.
            while (txItem != null && !(txItem is SPS2003Site))
            {
                txItem = txItem.Parent;
            }

            targetSite = txItem as SPS2003Site;
            return targetSite;
        }

        #region ... Grpups, Roles and Permissions created on site creation ...

        /// <summary>
        /// Returns the default groups a new site would get, reusing the cached objects when the key
        /// and LCID match.
        /// </summary>
        public override GroupCollection GetDefaultSecurityGroups(string siteTitle, string siteUrl, SecurityEntity owner, int lcid, bool isSubsite, Guid[] associatedFeatures)
        {
            var def = new SPGroupCollection();

            // The cache key holds the add-site-name option flag, the title and the URL, e.g.
            // "1|Team|/sites/team", so turning the option on or off never reuses groups built
            // under the other setting.
            var groupKey = (Options.OptionAddSiteNameToGroups ? "1" : "0") + "|" + siteTitle + "|" + siteUrl;
            // A cache hit also needs the LCID that built the entry; a new language for the same
            // key rebuilds the groups and overwrites all four caches.
            if (_siteMembersCreated.TryGetValue(groupKey, out var siteMembersGroup) && _defaultGroupsCreatedForLCID.TryGetValue(groupKey, out var lcidTimeOfExecution) && lcidTimeOfExecution == lcid)
            {
                // A hit returns the same group objects as the earlier call, not copies.
                def.Add(siteMembersGroup);
                def.Add(_siteOwnersCreated[groupKey]);
                def.Add(_siteVisitorsCreated[groupKey]);
                if (_siteViewersCreated.TryGetValue(groupKey, out var viewerGroup))
                {
                    def.Add(viewerGroup);
                }
            }
            else
            {
                // A miss asks the repository for new groups, with owner cast to SPUser; a non-null
                // owner that is not an SPUser throws here.
                def = SPS2007PermissionRepository.DefaultSiteGroups(siteTitle, siteUrl,
                    (SPUser) owner, lcid, isSubsite, associatedFeatures);
                // Relies on DefaultSiteGroups returning members, owners and visitors at indexes 0,
                // 1 and 2, with viewers at index 3 only when that fourth group exists.
                _siteMembersCreated[groupKey] = def[0];
                _siteOwnersCreated[groupKey] = def[1];
                _siteVisitorsCreated[groupKey] = def[2];
                if (def.Count > 3)
                {
                    _siteViewersCreated[groupKey] = def[3];
                }
                _defaultGroupsCreatedForLCID[groupKey] = lcid;
            }
            return (GroupCollection) def;
        }

        /// <summary>
        /// Clears the cached default groups for a composite item and its composite descendants;
        /// non-composite items are ignored.
        /// </summary>
        public override void ClearDefaultSecurityGroupsCaching(InfoItem composite)
        {
            if (!(composite is CompositeInfoItem))
                return;
            // Must build the key exactly as GetDefaultSecurityGroups does, using DisplayName for
            // the title; otherwise nothing would be cleared. The LCID entry is left in place, but
            // a hit also needs a members entry, so removing that is enough to force a rebuild.
            var groupKey = (Options.OptionAddSiteNameToGroups ? "1" : "0") + "|" + composite.DisplayName + "|" + composite.Url;

            if (_siteMembersCreated.ContainsKey(groupKey))
            {
                _siteMembersCreated.Remove(groupKey);
            }
            if (_siteOwnersCreated.ContainsKey(groupKey))
            {
                _siteOwnersCreated.Remove(groupKey);
            }
            if (_siteVisitorsCreated.ContainsKey(groupKey))
            {
                _siteVisitorsCreated.Remove(groupKey);
            }
            if (_siteViewersCreated.ContainsKey(groupKey))
            {
                _siteViewersCreated.Remove(groupKey);
            }
            // Recurses through composite children so the caches for a whole subtree are cleared.
            foreach (CompositeInfoItem subItem in ((CompositeInfoItem) composite).Children.OfType<CompositeInfoItem>())
            {
                ClearDefaultSecurityGroupsCaching(subItem);
            }
        }

        #endregion

        /// <summary>
        /// Any exception is logged and swallowed, so a failed suggestion leaves the mapping as far
        /// as it got.
        /// </summary>
        public override void GeneratePermissionMappingSuggestion(PermissionMapping mapping, InfoItemCollection sourceItems, InfoItem targetItem, object deployOptions)
        {
            try
            {
                DeployItemsOptions options = null;
                if (deployOptions is DeployItemsOptions)
                {
                    options = deployOptions as DeployItemsOptions;
                }

                // All entries are first initialised with false. For SharePoint sources, each
                // unique site's entries are then initialised with true by URL before that site's
                // mapping is generated.
                mapping.InitializeAllEntries(false);
                if (InfoStoreUtility.GetInfoStoreGenericType(mapping.SourceSecurity.InfoStore) == InfoStoreGenericType.SharePoint)
                {
                    InfoItemCollection sourceItemsToDeploy = sourceItems;
                    // Deploy options narrow the source items to those with ACLs that take part in
                    // the deployment.
                    if (options != null)
                        sourceItemsToDeploy = options.GetItemsWithACLParticipatingAccordingToOptions(sourceItemsToDeploy);

                    // One mapping pass runs per site with unique permissions. Each site is its own
                    // source collection, so its entries are keyed by its URL.
                    List<InfoItem> sitesForDeployment = GetSitesWithUniquePermissions(sourceItemsToDeploy, mapping.SourceSecurity);

                    for (int i = 0; i < sitesForDeployment.Count; i++)
                    {
                        mapping.InitializeAllEntries(sitesForDeployment[i].Url, true);

                        Guid[] associatedFeaturesIds = null;
                        // 1033 is used when the options set no language.
                        int lcid = 1033;
                        if (options != null)
                        {
                            InfoItem targetSiteForDeploy = sitesForDeployment[i];
                            // For a virtual-server target, the selected item whose first
                            // non-inheriting ancestor has this site's URL supplies the options;
                            // otherwise the site itself is looked up.
                            if (targetItem is SPS2003VirtualServer)
                                foreach (InfoItem item in options.Items)
                                {
                                    InfoItem parent = item;
                                    // Climbs to the first ancestor that doesn't inherit security
                                    // to find which selected item this unique site belongs to, so
                                    // that item's language and template can be used.
                                    while (parent.InheritSecurity)
                                    {
                                        parent = parent.Parent;
                                    }
                                    if (parent.Url == sitesForDeployment[i].Url)
                                    {
                                        targetSiteForDeploy = item;
                                        break;
                                    }
                                }

                            CompositeDeploymentOptions compositeOptions = options[targetSiteForDeploy as CompositeInfoItem];
                            if (compositeOptions != null)
                            {
                                if (compositeOptions.Language != null)
                                {
                                    lcid = compositeOptions.Language.LanguageId;
                                }

                                if (compositeOptions.Template != null)
                                {
                                    associatedFeaturesIds = compositeOptions.Template.AssociatedSiteFeatures;
                                }
                            }
                        }

                        GenerateMapping(mapping, new InfoItemCollection(sitesForDeployment[i]), targetItem, lcid, associatedFeaturesIds);
                    }
                }
                else
                {
                    var compositeItem = sourceItems.OfType<CompositeInfoItem>().FirstOrDefault();//Fetches the first SPS2003Site from list
                    // Non-SharePoint sources get one pass over all source items, using the first
                    // composite item's language and template, or LCID 1033 and no features when
                    // there is no composite item.
                    mapping.InitializeAllEntries(true);

                    Guid[] associatedFeaturesIds = null;
                    int lcid = 1033;
                    if (options != null && compositeItem != null)
                    {
                        CompositeDeploymentOptions compositeOptions = options[compositeItem];
                        if (compositeOptions != null)
                        {
                            if (compositeOptions.Language != null)
                            {
                                lcid = compositeOptions.Language.LanguageId;
                            }

                            if (compositeOptions.Template != null)
                            {
                                associatedFeaturesIds = compositeOptions.Template.AssociatedSiteFeatures;
                            }
                        }
                    }

                    GenerateMapping(mapping, sourceItems, targetItem, lcid, associatedFeaturesIds);
                }
            }
            catch (Exception ex)
            {
                Log.WriteLine(LogLevel.ERROR, this, "Failed to generate suggetion for mapping.", ex);
            }
        }

        /// <summary>
        /// Collects distinct non-inheriting ancestor sites through the given store's lookup rather
        /// than this one's. Non-composite items give their site directly, and composites are walked
        /// breadth-first with all their composite descendants.
        /// </summary>
        public List<InfoItem> GetSitesWithUniquePermissions(InfoItemCollection sourceItems, InfoStoreSecurity storeSecurity)
        {
            SPSInfoStoreSecurity spsInfoStoreSecurity = (SPSInfoStoreSecurity)storeSecurity;
            var queue = new Queue<CompositeInfoItem>();
            var sitesWithUniquePermissions = new List<InfoItem>();
            for (int i = 0; i < sourceItems.Count; i++)
            {
                if (sourceItems[i] is CompositeInfoItem)
                {
                    queue.Enqueue((CompositeInfoItem)sourceItems[i]);
                }
                else
                {
                    SPS2003Site site = spsInfoStoreSecurity.GetNonInheritingAncestorSite(sourceItems[i]);
                    if (!sitesWithUniquePermissions.Contains(site))
                        sitesWithUniquePermissions.Add(site);
                }
            }
            while (queue.Count > 0)
            {
                CompositeInfoItem current = queue.Dequeue();
                foreach (CompositeInfoItem subItem in current.Children.OfType<CompositeInfoItem>())
                {
                    queue.Enqueue(subItem);
                }
                var site = spsInfoStoreSecurity.GetNonInheritingAncestorSite(current);
                // Broken and filtered sites are skipped only for composites found through the
                // queue; sites of non-composite items are added even when broken or filtered.
                if (!sitesWithUniquePermissions.Contains(site) && !((InfoItem)site).IsBroken && !((InfoItem)site).IsFiltered)
                    sitesWithUniquePermissions.Add(((InfoItem)site));
            }
            return sitesWithUniquePermissions;
        }

        /// <summary>
        /// Dispatches on the source store's generic type. SharePoint, file-system and offline
        /// sources all end in GenerateMappingSPSToSPS, and other types add nothing.
        /// </summary>
        private void GenerateMapping(PermissionMapping mapping, InfoItemCollection sourceItemsCollection, InfoItem targetItem, int languageId, Guid[] associatedSiteFeatures)
        {
            if (InfoStoreUtility.GetInfoStoreGenericType(mapping.SourceSecurity.InfoStore) == InfoStoreGenericType.SharePoint)
            {
                GenerateMappingSPSToSPS(mapping, sourceItemsCollection, targetItem, languageId, associatedSiteFeatures);
            }
            else if (InfoStoreUtility.GetInfoStoreGenericType(mapping.SourceSecurity.InfoStore) == InfoStoreGenericType.FileSystem)
            {
                GenerateMappingFSToSPS(mapping, sourceItemsCollection, targetItem, languageId, associatedSiteFeatures);
            }
            else if (InfoStoreUtility.GetInfoStoreGenericType(mapping.SourceSecurity.InfoStore) == InfoStoreGenericType.Offline)
            {
                GenerateMappingXMLToSPS(mapping, sourceItemsCollection, targetItem, languageId, associatedSiteFeatures);
            }
        }

        /// <summary>
        /// Builds candidate target groups (SPS2003) or roles (later stores) and keeps valid
        /// existing mappings. For each unmapped source role it adds a name-matched suggestion and
        /// switches off that role's older entries.
        /// </summary>
        private void GenerateMappingSPSToSPS(PermissionMapping mapping, InfoItemCollection sourceItems, InfoItem targetItem, int languageId, Guid[] associatedSiteFeatures)
        {
            InfoStoreGenericType sourceStoreGenericType = InfoStoreUtility.GetInfoStoreGenericType(mapping.SourceSecurity.InfoStore);
            // Stays empty when the source is SharePoint and no items are given, because neither
            // branch below sets it.
            string instanceUrl = string.Empty;

            bool createSentinelMap = false;

            // One Moss source item keys its entries by that item's URL; anything else shares the
            // "General" key.
            if (sourceItems.Count == 1 && sourceStoreGenericType == InfoStoreGenericType.SharePoint)
            {
                instanceUrl = sourceItems[0].Url;
            }
            else if ((sourceItems.Count > 1 || sourceStoreGenericType != InfoStoreGenericType.SharePoint))
            {
                Log.WriteLine(LogLevel.ERROR, this, "Generating general role mapping, source items count is {0}", sourceItems.Count);
                instanceUrl = "General";
            }

            Type securityEntityType = mapping.TargetSecurity.GetPermissionsItemType(targetItem);

            SecurityRoleCollection sourceItemsCollectionRoles;
            if(sourceStoreGenericType == InfoStoreGenericType.SharePoint)
            {
                sourceItemsCollectionRoles = new SecurityRoleCollection();
                sourceItemsCollectionRoles.AddRange(mapping.SourceSecurity.GetRoles(sourceItems));
            }
            else
            {
                sourceItemsCollectionRoles = mapping.SourceSecurity.GetRoles(sourceItems);
            }

            // The target's own roles. On SPS2003 they serve only HasValidSPRoleMapping, while
            // later stores also use them as candidates.
            var targetSiteRoles = GetRoles(targetItem).ToList();

            var realTargetGroups = new List<object>();
            InfoItem parentItem = targetItem;
            InfoStore targetStore = parentItem.InfoStore;
            // SPS2003 targets use the groups of the nearest item, from the target upward, that has
            // any entities. The first such item ends the walk even if it holds no groups.
            if (targetStore.InfoStoreType == InfoStoreType.SPS2003)
            {
                while (parentItem != null)
                {
                    SecurityEntityCollection entities = mapping.TargetSecurity.GetItemSecurityEntities(parentItem);
                    if (entities.Count == 0)
                    {
                        parentItem = parentItem.Parent;
                        continue;
                    }
                    
                    foreach (var sse in entities)
                    {
                        if(sse is Group)
                            realTargetGroups.Add(sse);
                    }

                    break;
                }
            }
            else
                realTargetGroups.AddRange(targetSiteRoles);

            // When the target has no real groups or roles, the defaults become the candidates and
            // createSentinelMap marks them as placeholders.
            if (realTargetGroups.Count == 0)
            {
                if (targetStore.InfoStoreType == InfoStoreType.SPS2003)
                {
                    realTargetGroups.AddRange(mapping.TargetSecurity.GetDummyGroups(securityEntityType));
                    createSentinelMap = true;
                }
                else
                {
                    //Add dummy site groups and create sentinel mapping for not matched roles
                    IEnumerable<SecurityRole> defaultRoles =
                        mapping.TargetSecurity.GetDummyItemSecurityRoles(languageId, targetItem, associatedSiteFeatures);
                    realTargetGroups.AddRange(defaultRoles);
                    // The dummy roles also join targetSiteRoles, so HasValidSPRoleMapping accepts
                    // mappings to them.
                    targetSiteRoles.AddRange(defaultRoles);
                    createSentinelMap = true;
                }
                
            }

            foreach (SecurityRole sourceGroup in sourceItemsCollectionRoles)
            {
                // Existing mappings to real or dummy target entities are kept; only unmapped
                // source roles get a name-based suggestion.
                if (!HasValidGroupMapping(mapping, realTargetGroups, sourceGroup, instanceUrl, createSentinelMap) &&
                    !HasValidSPRoleMapping(mapping, targetSiteRoles, sourceGroup, instanceUrl, createSentinelMap))
                {
                    object defaultSitePermission = null;
                    // Limited Access is never suggested as a target.
                    foreach (object dummyRole in realTargetGroups)
                    {
                        if (IsLimitedAccessRole(dummyRole))
                            continue;
                        string name, displayName;
                        if (targetStore.InfoStoreType == InfoStoreType.SPS2003)
                        {
                            
                            name = ((Group) dummyRole).Name;
                            displayName = ((Group) dummyRole).DisplayName;
                        }
                        else
                        {
                            name = ((SecurityRole) dummyRole).Name;
                            displayName = ((SecurityRole) dummyRole).DisplayName;
                        }
                        // Roles match by Name or DisplayName, and the first non-limited-access
                        // match wins.
                        if (sourceGroup.Name == name ||
                            sourceGroup.DisplayName == displayName)
                        {
                            defaultSitePermission = dummyRole;
                            break;
                        }
                    }
                    if (defaultSitePermission != null)
                    {
                        // Older entries for this source role are switched off for deploy so that
                        // only the new suggestion is used.
                        IEnumerable<PermissionMappingEntry> roleEntry = mapping.GetRoleEntries(sourceGroup);
                        if (roleEntry != null && roleEntry.Any())
                        {
                            foreach (var entryToRemove in roleEntry)
                            {
                                entryToRemove.UseInDeployProcess = false;
                            }
                        }

                        PermissionMappingEntry entry;
                        if (targetStore.InfoStoreType == InfoStoreType.SPS2003)
                        {
                            // SPS2003 targets get a role-to-group entry; later stores get a
                            // role-to-roles entry holding the single matched role.
                            entry =
                                new RoleToGroupEntry(instanceUrl, sourceGroup, (Group) defaultSitePermission, securityEntityType);
                        }
                        else
                        {
                            entry = new RoleToSPRolesEntry(
                                instanceUrl, sourceGroup,
                                new SecurityRoleCollection(
                                    new SecurityRole[1]
                                        {(SecurityRole) defaultSitePermission}
                                    ),
                                securityEntityType);
                        }
                        mapping.Add(entry);
                    }
                }
            }
            // When no entry exists for this URL, an empty RoleToGroupEntry is added so the item
            // still has a row in the mapping.
            if (!mapping.ContainsEntriesForItem(instanceUrl))
            {
                PermissionMappingEntry entry =
                    new RoleToGroupEntry(instanceUrl, null, null, securityEntityType);
                mapping.Add(entry);
            }
        }

        private static bool IsLimitedAccessRole(object group)
        {
            if (!(group is SecurityRole))
                return false;
            SecurityRole role = group as SecurityRole;
            // Limited Access is recognised only by its built-in unique ID, so a custom role with
            // the same name is still offered as a match.
            return role.UniqueID == LimitedAccessRoleUniqueId && role.BuiltIn;
        }

        public override bool IsNoPermissionsEntry(InfoItem item, AccessControlListEntry entry)
        {
            // The Limited Access permissions are read from the nearest site with an ACL. An item
            // with no such site never counts as a no-permissions entry.
            SPS2003Site nonInheriting = GetNonInheritingAncestorSite(item);
            if (nonInheriting == null)
            {
                return false;
            }

            // An entry counts as "no permissions" when its allowed permissions are no more than
            // the Limited Access role's permissions: fewer in number returns true, more returns
            // false, and an equal count needs the same set.
            var limitedAccessPermissions = nonInheriting.Roles.Where(role=> role.UniqueID == LimitedAccessRoleUniqueId).SelectMany(role=>role.Permissions).ToList();
            // Only the first word of the allow mask is tested. Example: with two Limited Access
            // permissions, an entry allowing three returns false, and one allowing those same two
            // returns true.
            var aceAllowed = GetAllowedPermissions(item, entry.AllowMask[0]);
            var countAllowed = aceAllowed.Count();
            if (countAllowed > limitedAccessPermissions.Count)
                return false;
            if (countAllowed < limitedAccessPermissions.Count)
                return true;

            return aceAllowed.All(limitedAccessPermissions.Contains);
        }

        /// <summary>
        /// File-system sources reuse the SharePoint routine unchanged.
        /// </summary>
        private void GenerateMappingFSToSPS(PermissionMapping mapping, InfoItemCollection sourceItems, InfoItem targetItem, int languageId, Guid[] associatedSiteFeatures)
        {
            GenerateMappingSPSToSPS(mapping, sourceItems, targetItem, languageId, associatedSiteFeatures);
        }

        /// <summary>
        /// Offline sources reuse the SharePoint routine unchanged.
        /// </summary>
        private void GenerateMappingXMLToSPS(PermissionMapping mapping, InfoItemCollection sourceItems, InfoItem targetItem, int languageId, Guid[] associatedSiteFeatures)
        {
            GenerateMappingSPSToSPS(mapping, sourceItems, targetItem, languageId, associatedSiteFeatures);
        }

        /// <summary>
        /// True when an entry for this source role and URL already targets a candidate group, and
        /// that entry is then marked for deploy. With dummy candidates, an entry whose group has a
        /// dummy's name is re-pointed to that dummy.
        /// </summary>
        private static bool HasValidGroupMapping(PermissionMapping mapping, IList targetGroups, SecurityRole sourceRole, string sourceItemUrl, bool areDummyTargetEntities)
        {
            if (!mapping.HasGroupEntries(sourceRole))
            {
                return false;
            }

            var dummyGroupNames = new List<string>();

            if (areDummyTargetEntities)
            {
                dummyGroupNames.AddRange(targetGroups.Cast<Group>().Select(g => g.Name));
            }

            // Entries count only for the same source URL key.
            foreach (var entry in (IEnumerable<PermissionMappingEntry>)mapping[sourceRole])
            {
                if (entry is RoleToGroupEntry && entry.SourceItemUrl == sourceItemUrl)
                {
                    var groupEntry = (RoleToGroupEntry)entry;
                    var group = groupEntry.Group;
                    if (targetGroups.Contains(group))
                    {
                        entry.UseInDeployProcess = true;
                        return true;
                    }

                    if (areDummyTargetEntities && dummyGroupNames.Contains(group.Name))
                    {
                        // The mapping is re-pointed to the dummy group with the same name, and
                        // that new entry is marked for deployment.
                        ReplaceRealGroupWithDummyGroup(mapping, entry, targetGroups);
                        // Returns as soon as the mapping has changed, so the enumeration over
                        // mapping[sourceRole] does not continue.
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Each dummy whose name matches the entry's group gets a new deploy-enabled entry with the
        /// same URL, role and type, and the old entry is removed.
        /// </summary>
        private static void ReplaceRealGroupWithDummyGroup(PermissionMapping mapping, PermissionMappingEntry entry, IList targetGroups)
        {
            foreach (Group item in targetGroups)
            {
                if (item.Name == ((RoleToGroupEntry)entry).Group.Name)
                {
                    var newEntry = new RoleToGroupEntry(entry.SourceItemUrl, entry.SourceRole, item, entry.Type)
                                       {UseInDeployProcess = true};
                    mapping.Add(newEntry);
                    mapping.Remove(entry);
                }
            }
        }

        /// <summary>
        /// The same check for role-to-roles entries: an entry is valid when any of its target roles
        /// is a candidate or, with dummy candidates, shares a name with one. Nothing is re-pointed
        /// here.
        /// </summary>
        private static bool HasValidSPRoleMapping(PermissionMapping mapping, ICollection<SecurityRole> targetRoles, SecurityRole sourceRole, string sourceItemUrl, bool areDummyTargetEntities)
        {
            if (!mapping.HasSPRolesEntries(sourceRole))
            {
                return false;
            }

            var dummyRoleNames = new List<string>();

            if (areDummyTargetEntities)
            {
                dummyRoleNames.AddRange(targetRoles.Select(role => role.Name));
            }

            foreach (PermissionMappingEntry entry in mapping[sourceRole])
            {
                if (entry is RoleToSPRolesEntry && entry.SourceItemUrl == sourceItemUrl)
                {
                    foreach (SecurityRole targetSpRole in ((RoleToSPRolesEntry)entry).TargetRoles)
                    {
                        if (targetRoles.Contains(targetSpRole))
                        {
                            entry.UseInDeployProcess = true;
                            return true;
                        }

                        if (areDummyTargetEntities && dummyRoleNames.Contains(targetSpRole.Name))
                        {
                            entry.UseInDeployProcess = true;
                            return true;
                        }
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// A name is valid when none of its characters is in Constants.SPSGroupInvalidChars; an
        /// empty name passes.
        /// </summary>
        public override bool IsLegalNameForGroup(string name)
        {
            return name.All(ch => Array.IndexOf(Constants.SPSGroupInvalidChars, ch) < 0);
        }

        public override string GetIllegalCharsForGroup()
        {
            // Lists the invalid characters, each followed by a space; for example, the characters
            // x and y would give "x y ".
            return Constants.SPSGroupInvalidChars.Aggregate(String.Empty, (current, ch) => current + ch + " ");
        }

        /// <summary>
        /// Directory groups can't own a SharePoint group; any other entity can.
        /// </summary>
        public override bool IsEntityTypeValidAsGroupOwner(SecurityEntity entity)
        {
            return !(entity is ADGroup);
        }

        #region ... PermissionMapping-Related Methods ...

        public override SecurityEntityCollection GetMappingEntities(InfoItemCollection items, bool itemsWereAlreadyCalculated)
        {
            var entities = new HashSet<SecurityEntity>();

            // A target offers the entities its items may take; a source those of its items' ACLs, its users as the
            // directory entities a deploy maps (GetDeployReadOnlyPermissions).
            if (_infoStore.Location == InfoStoreLocation.Target)
            {
                foreach (InfoItem currentItem in items)
                {
                    // Deleted and dummy users are filtered by Name here, while
                    // GetItemAvailableGroupMembers checks them by Uid.
                    if (currentItem.IsFiltered || currentItem.IsBroken || currentItem.IsDeleted)
                        continue;

                    // Each usable target item adds the entities available for its ACL, and the
                    // HashSet drops repeats across items.
                    foreach (SecurityEntity entity in GetAclAvailableEntities(currentItem))
                    {
                        if (!DeletedUsers.Contains(entity.Name) && !DummyUsers.Contains(entity.Name))
                        {//Do not include deleted/dummy user
                            entities.Add(entity);
                        }
                    }
                }
            }
            else
            {
                // On the source side, items are walked breadth-first, with children queued unless
                // itemsWereAlreadyCalculated says the list is already complete.
                var queueItem = new Queue<InfoItem>(items);
                var checkedItems = new HashSet<InfoItem>();

                while (queueItem.Count > 0)
                {
                    InfoItem currentItem = queueItem.Dequeue();

                    if (currentItem.IsFiltered || currentItem.IsBroken || currentItem.IsDeleted)
                        continue;

                    if (!itemsWereAlreadyCalculated && currentItem is CompositeInfoItem)
                    {
                        foreach (InfoItem subItem in ((CompositeInfoItem)currentItem).Children)
                        {
                            if (subItem.IsFiltered || subItem.IsBroken || subItem.IsDeleted)
                                continue;

                            queueItem.Enqueue(subItem);
                        }
                    }

                    InfoItem parent = currentItem;
                    // Inheriting items are checked through their next non-inheriting parent, and
                    // checkedItems ensures each such ACL is read once.
                    if (currentItem.InheritSecurity)
                    {
                        parent = GetNextNonInheritedParent(currentItem);
                    }
                    if (!checkedItems.Contains(parent))
                    {
                        checkedItems.Add(parent);

                        AccessControlList acl = this[parent];
                        if (acl != null)
                        {
                            foreach (SecurityEntity entity in acl.SecurityEntities)
                            {
                                SecurityEntity targetEntity;

                                if (entity is SPUser)
                                {
                                    targetEntity = (Talnelio.Common.Security.SecurityEntity)((SPUser)entity).AdEntity;
                                }
                                else
                                {
                                    targetEntity = entity;
                                }

                                // The set stops groups from being expanded twice and so ends a
                                // membership cycle; SPUsers are replaced by their directory entity
                                // so the source and target sides can be compared.
                                if (!entities.Contains(targetEntity))
                                {
                                    entities.Add(targetEntity);

                                    if (targetEntity is Group)
                                    {
                                        var pendingGroup = new Queue<SecurityEntity>(((Group)targetEntity).Members);
                                        
                                        //Hack - to show the creator of the groups
                                        if (targetEntity is SPGroup && (targetEntity as SPGroup).Owner is SecurityEntity)
                                        {
                                            pendingGroup.Enqueue((targetEntity as SPGroup).Owner as SecurityEntity);
                                        }

                                        while (pendingGroup.Count > 0)
                                        {
                                            SecurityEntity groupMember = pendingGroup.Dequeue();
                                            SecurityEntity targetGroupMember;

                                            if (groupMember is SPUser)
                                            {
                                                targetGroupMember = (Talnelio.Common.Security.SecurityEntity)((SPUser)groupMember).AdEntity;
                                            }
                                            else
                                            {
                                                targetGroupMember = groupMember;
                                            }

                                            if (!entities.Contains(targetGroupMember))
                                            {
                                                entities.Add(targetGroupMember);

                                                if (targetGroupMember is Group)
                                                {
                                                    foreach (SecurityEntity member in ((Group)targetGroupMember).Members)
                                                    {
                                                        pendingGroup.Enqueue(member);
                                                    }

                                                    //Hack - to show the creator of the groups
                                                    if (targetGroupMember is SPGroup && (targetGroupMember as SPGroup).Owner is SecurityEntity)
                                                    {
                                                        pendingGroup.Enqueue((targetGroupMember as SPGroup).Owner as SecurityEntity);
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

                // The groups of the participating sites are added with their members even when no
                // ACL names them. Nested members are expanded, but owners are not queued in this
                // pass.
                var allGroups = GetMappingGroups(items, true, false);
                foreach (Group group in allGroups)
                {
                    if (!entities.Contains(group))
                    {
                        entities.Add(group);

                        var pendingMember = new Queue<SecurityEntity>(group.Members);

                        while (pendingMember.Count > 0)
                        {
                            SecurityEntity member = pendingMember.Dequeue();
                            SecurityEntity targetMember;

                            if (member is SPUser)
                            {
                                targetMember = (Talnelio.Common.Security.SecurityEntity)((SPUser)member).AdEntity;
                            }
                            else
                            {
                                targetMember = member;
                            }

                            if (!entities.Contains(targetMember))
                            {
                                entities.Add(targetMember);

                                if (targetMember is Group)
                                {
                                    foreach (SecurityEntity member2 in ((Group)targetMember).Members)
                                    {
                                        pendingMember.Enqueue(member2);
                                    }
                                }
                            }
                        }
                    }
                }
            }

            return new SecurityEntityCollection(entities);
        }

        public override GroupCollection GetMappingGroups(InfoItemCollection items, bool itemsWereAlreadyCalculated, bool ignoreEmptyPermissions)
        {
            // A virtual-server selection has no real groups, so the default groups are returned,
            // under the title and URL "Default" and LCID 1033.
            if (items != null && items.Count > 0 && items[0] is SPS2003VirtualServer)
            {
                if(_infoStore.InfoStoreType == InfoStoreType.SPS2003)
                {
                    // SPS2003 returns the WSS repository's default roles with no owner, wrapped as
                    // groups.
                    return new GroupCollection((GroupCollection) SPS2003WSSPermissionRepository.DefaultSiteRoles((SPUser) null));
                }
                return new GroupCollection(GetDefaultSecurityGroups("Default", "Default", null, 1033, false, null));
            }

            var groups = new HashSet<Group>();

            //Hack: avoid retrieval from same site many times: getitgroups - to optimize performance
            var processedSites = new HashSet<SPS2003Site>();

            foreach (InfoItem infoItem in items)
            {
                // Each item's security-holding site is read once; GetCloserNonInheritedSite throws
                // for an item with no site above it.
                SPS2003Site rootSite = GetCloserNonInheritedSite(infoItem);
                if (rootSite != null && !processedSites.Contains(rootSite))
                {
                    processedSites.Add(rootSite);
                    foreach (Group group in GetItemSecurityEntities(rootSite).GetOfType<Group>())
                    {
                        if (group.IsDeleted)
                        {
                            continue;
                        }
                        groups.Add(group);
                    }

                    // A subsite's groups are combined with its root site's groups, because
                    // SharePoint groups live at the site collection level.
                    if (!(rootSite is SPS2003RootWss)) //do not process twice
                    {
                        ISPS2003RootSite rootSiteDueToSubsite = rootSite.GetRootSite();
                        foreach (
                            Group group in GetItemSecurityEntities((InfoItem) rootSiteDueToSubsite).GetOfType<Group>())
                        {
                            if (group.IsDeleted)
                            {
                                continue;
                            }
                            groups.Add(group);
                        }
                    }
                }
            }

            if (_infoStore.Location == InfoStoreLocation.Target)
            {
                // Only target stores expand nested sub-groups into the result.
                InfoStoreSecurity.CollectSubGroups(groups);
            }

            return new GroupCollection(groups);
        }

        public override Dictionary<string, List<PermissionMappingEntry>> GetAllPermissionMappingEntriesForItemAndSubitems(CompositeInfoItem composite)
        {
            //Dictionary associating each node's among composite and it's descendants' Url to the permission mapping entries
            //which would apply when deploying the specific node in the desired context

            var compositeAndDescendants = new List<CompositeInfoItem>(){composite};
            compositeAndDescendants.AddRange(composite.AllCompositeDescendants);

            var itemToEntries =
                compositeAndDescendants.ToDictionary(
                    currentItem => currentItem.Url,
                    _=>new List<PermissionMappingEntry>());

            // Each mapping's entries are copied into a new list, but the entry objects are shared,
            // so edits to them change the mapping itself.
            foreach (PermissionMapping mapping in _permissionsMappings)
            {
                //Copy list of entries (note: reference to existing entries in the mapping SHOULD be passed to the DataGridView)
                var existingEntries = new List<PermissionMappingEntry>(mapping.Count);
                foreach (PermissionMappingEntry entry in mapping)
                {
                    existingEntries.Add(entry);
                }


                foreach (PermissionMappingEntry currentEntry in existingEntries)
                {
                    InfoItem currentEntryContextInfoItem = null;

                    //Get context info item for current entry
                    if (currentEntry is RoleToSPRolesEntry)
                    {
                        // A role-to-roles entry is placed under the item of its first target role
                        // that has a known item; entries with no target roles are skipped.
                        var sharePointEntry = currentEntry as RoleToSPRolesEntry;
                        if (sharePointEntry.TargetRoles == null)
                        {
                            continue;
                        }

                        foreach (SecurityRole role in sharePointEntry.TargetRoles)
                        {
                            currentEntryContextInfoItem = GetItemFromSecurityRole(role);
                            if (currentEntryContextInfoItem != null)
                            {
                                break;
                            }
                        }
                    }
                    else if (currentEntry is RoleToGroupEntry)
                    {
                        // A role-to-group entry is placed under the item the base class records
                        // for its target group, when such an item is known.
                        var fileEntry = (RoleToGroupEntry) currentEntry;
                        var group = (Group) fileEntry.Target;
                        if(group != null)
                            _securityEntityToItem.TryGetValue(group, out currentEntryContextInfoItem);
                    }

                    //add role item from dictionary for specifid url
                    List<PermissionMappingEntry> rolesForTheUpperContext;
                    // Entries whose item is neither the composite nor one of its composite
                    // descendants are left out.
                    if (currentEntryContextInfoItem != null &&
                        itemToEntries.TryGetValue(currentEntryContextInfoItem.Url, out rolesForTheUpperContext))
                    {
                        rolesForTheUpperContext.Add(currentEntry);
                    }

                }
            }

            return itemToEntries;
        }

        private SecurityEntity GetCurrentlyLoggedInUser(InfoStore infostore)
        {
            string userName = string.Empty;

            // The credentials come from the store's network configuration, and the cast requires
            // an SPS2003InfoStore.
            NetworkCredential creds = ((SPS2003InfoStore) infostore).NetworkConfiguration.GlobalCredentials;

            string domain = creds.Domain;
            // A domain gives a UPN-style uid ("user" + "@" + domain with trailing backslashes
            // removed); when that is not found, the forms membership claims prefix is tried.
            if (domain.Trim().Length > 0)
            {
                // Example: UserName u with Domain corp\ gives u@corp, and an empty domain gives
                // just u.
                domain = "@" + domain.TrimEnd(StringSplits.BackSlash);
            }
            userName = creds.UserName + domain;
            var entity = infostore.InfoStoreSecurity.GetEntityByUid(userName);
            if (entity == null)
            {
                // The membership claims prefix goes in front of the whole uid, domain part
                // included.
                userName = "i:0#.f|membership|" + userName;
                entity = infostore.InfoStoreSecurity.GetEntityByUid(userName);
            }
            return entity;
        }

        #endregion
    }
}
