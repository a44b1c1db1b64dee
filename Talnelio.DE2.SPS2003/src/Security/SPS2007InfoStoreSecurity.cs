/*
 * Manages SharePoint 2007-style security for an info store. It registers the permissions and
 * default roles for the Wss item type, breaks and restores security inheritance on items, and
 * during deployment decides whether a target item needs its own ACL and then fills that ACL from
 * mapped ACE options. Every ACL stored through SetAccessControlList is bound to two events: when
 * an entity gets its first entry on a non-site item, it is given Limited Access on the next
 * non-inheriting parent; when an entity loses its last entry on a container, its entries are
 * cleared from the nearest non-inheriting descendants. Deployment runs through
 * AssignSecurityOptions, then AssignSecurityToSPS2007Item, which calls
 * AddMissingUsersToSiteCollection, IsSecurityDefinitionNeeded and DefineTargetItemSecurity in that
 * order. Changes are committed through command objects, while shared state lives in base-class
 * dictionaries such as _itemToSecurityRoles, _itemToSecurityEntities and _uidToEntity.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using Talnelio.Common.Commands;
using Talnelio.Common.Security;
using Talnelio.DE2.BusinessLogic;
using Talnelio.DE2.BusinessLogic.Reports;
using Talnelio.DE2.BusinessLogic.Security;
using Talnelio.DE2.Common;
using Talnelio.Common.SPS2003Handler;
using Talnelio.Common.SPS2003Handler.Security;
using Talnelio.Common;

namespace Talnelio.DE2.SPS2003.Security
{
    /// <summary>
    /// Specialises SPSInfoStoreSecurity with SPS2007 role handling, inheritance breaking that
    /// clones site roles, ACL event propagation between parents and children, and the deployment
    /// logic that compares source ACE options with the target's effective permissions.
    /// </summary>
    public class SPS2007InfoStoreSecurity : SPSInfoStoreSecurity
    {
        #region Constructors

        /// <summary>
        /// Holds no state of its own; the info store and the deny-support flag are passed straight
        /// to the base class.
        /// </summary>
        public SPS2007InfoStoreSecurity(SPS2003InfoStore infoStore, bool supportDeny)
            : base(infoStore, supportDeny)
        {
        }

        #endregion

        #region ISPSInfoStoreSecurity Members

        /// <summary>
        /// Valid only while the base class has _isInitializing set, and throws otherwise.
        /// Permissions are registered under SPS2003Wss only, which is why other methods here map
        /// SPS2003RootWss to SPS2003Wss before looking up roles or permissions by type.
        /// </summary>
        protected override void InitializeSecurityPermissionCollection()
        {
            // Guards against calls made outside the base initialization sequence, when the
            // dictionaries may not be ready for registration.
            if (!_isInitializing)
            {
                throw new DEUnexpectedException("initializing");
            }

            // add permissions
            _itemTypeToPermissions[typeof(SPS2003Wss)] = SPS2007PermissionRepository.PermissionCollection;
        }

        /// <summary>
        /// Same initialization guard as the permission setup. Each default role definition from the
        /// repository is copied into a plain SecurityRole with the same name, description and
        /// permissions, and is registered for the SPS2003Wss type.
        /// </summary>
        protected override void InitializeSecurityRoleCollection()
        {
            if (!_isInitializing)
            {
                throw new DEUnexpectedException("initializing");
            }

            // add roles definitions
            foreach (SPRoleDefinition role in SPS2007PermissionRepository.DefaultRoleDefinitions(1033, true, (Guid[])null))
            {
                // The copy keeps the repository definition itself out of the per-type role list,
                // so later edits to the registered role do not reach the shared repository object.
                SecurityRole copyRole = new SecurityRole(role.Name, role.Description, true, role.Permissions);
                AddRole(typeof(SPS2003Wss), copyRole);
            }
        }

        /// <summary>
        /// Decides whether the new ACL starts empty or as a copy of the nearest ancestor ACL,
        /// applies the break in memory through the two-argument overload, and then executes a
        /// command that creates the ACL for the item. Copying happens only while deploying or when
        /// the store is the source, and only when the deployment-logic option equals the copy text.
        /// </summary>
        public override void BreakInheritance(InfoItem item)
        {
            bool copyParentAcl = false;

            // check option to see if we want to create new ACL on broken item
            if (InfoStore.IsDeploying || InfoStore.Location == InfoStoreLocation.Source)
            {
                // 1 means a new empty ACL and 2 means a copy of the parent ACL. Only the exact
                // option text below switches the value to 2.
                int optNonInheritsPermission = 1;
                // Any exception while reading the option is swallowed, so the value stays 1 and
                // the item gets an empty ACL.
                try
                {
                    string optNonInheritsPermissionStr = Options.OptionSecurityDeploymentLogic;
                    if (optNonInheritsPermissionStr != null)
                    {
                        // Case-insensitive comparison, so "copy of TARGET parent ACL for broken
                        // inheritance" also selects the copy behaviour.
                        if (String.Compare(optNonInheritsPermissionStr, "Copy of target parent ACL for broken inheritance", true) == 0)
                        {
                            optNonInheritsPermission = 2;
                        }
                    }
                }
                catch
                {
                }

                if (optNonInheritsPermission == 2)
                {
                    copyParentAcl = true;
                }
            }

            // The in-memory ACL must exist before the command runs, because the command builds the
            // stored ACL from it.
            BreakInheritance(item, copyParentAcl);

            // create ACL for item
            (new ManageSPS2007AccessControlListCommand(item)).Execute();
        }

        /// <summary>
        /// Precondition: the item has no ACL of its own, otherwise it throws. The method finds the
        /// nearest ancestor ACL and, for sites, clones that site's roles onto the item and
        /// re-points descendant ACL entries to the clones. It then builds a fresh ACL for the item,
        /// optionally filled from the ancestor's entries, and stores it.
        /// </summary>
        public override void BreakInheritance(InfoItem item, bool copyParentAcl)
        {
            // An item that already holds its own ACL is already broken, so a second break is
            // rejected.
            if (base[item] != null)
            {
                throw new DEUnexpectedException("item does not inherit its parent");
            }

            // get the item ACL
            InfoItem current = item;
            AccessControlList acl;
            // Starts at the parent, because the item itself has no ACL. The loop stops at the
            // first ancestor that has one, or when the parent chain runs out.
            do
            {
                current = current.Parent;
                acl = base[current];
            }
            while (current != null && acl == null);

            // No ancestor with an ACL means there is nothing to inherit from or copy.
            if (acl == null)
            {
                throw new DEUnexpectedException();
            }

            // create a dictionary of old and new roles
            Dictionary<string, SPRoleDefinition> oldRole2NewRoleDictionary = null;

            // A site that stops inheriting needs its own role definitions, so the parent's roles
            // are duplicated before any ACL is built.
            if (item is SPS2003Site)
            {
                // The roles are read from the ancestor that holds the ACL, so that ancestor must
                // be a site.
                if (!(current is SPS2003Site))
                {
                    throw new DEUnexpectedException("parent item");
                }

                // check roles
                List<SecurityRole> roleList = ((SPS2003Site)current).Roles;
                // A site with no roles cannot supply definitions to clone, so it is treated as an
                // unexpected state.
                if (roleList == null || roleList.Count == 0)
                {
                    throw new DEUnexpectedException("roles");
                }

                oldRole2NewRoleDictionary = new Dictionary<string, SPRoleDefinition>();
                // create new roles to associate with the item
                foreach (SPRoleDefinition parentRole in roleList)
                {
                    // Each parent role is cloned, attached to the item and recorded under its
                    // name. Later lookups map entries by role name; if two parent roles share a
                    // name, the later clone wins.
                    SPRoleDefinition newRole = (SPRoleDefinition)parentRole.Clone();
                    this.AddItemSecurityRole(item, newRole);
                    oldRole2NewRoleDictionary[parentRole.Name] = newRole;
                }

                // update item's roles association in the child items
                Stack<CompositeInfoItem> items = new Stack<CompositeInfoItem>();
                // Depth-first walk over the item's subtree; order is irrelevant because each
                // descendant is updated independently.
                items.Push((SPS2003Site)item);

                while (items.Count > 0)
                {
                    CompositeInfoItem compositeItem = items.Pop();
                    foreach (InfoItem childItem in compositeItem)
                    {
                        // A child site with unique permissions keeps its own roles. It is skipped
                        // before being pushed, so nothing beneath it is visited either.
                        if (childItem is SPS2003Site && !childItem.InheritSecurity)
                        {
                            // if child is a site that already has unique permissions we can ignore it....
                            continue;
                        }

                        // should check child items of childs
                        if (childItem is CompositeInfoItem)
                        {
                            // Containers are pushed before the inheritance check, so an inheriting
                            // folder is still searched for descendants that hold their own ACL.
                            items.Push((CompositeInfoItem)childItem);
                        }

                        // update if item requires
                        if (childItem.InheritSecurity)
                        {
                            // An inheriting child has no ACL of its own, so there are no role
                            // references to rewrite.
                            continue;
                        }

                        // update the ACL of the item - create a new acl, replace the acl in the dictionary - make sure the replacement is reflected in the info store
                        AccessControlList childAcl = this[childItem];
                        // A non-inheriting descendant is expected to own an ACL; a missing one is
                        // raised as a NullReferenceException naming the child ACL.
                        if (childAcl == null)
                        {
                            throw new NullReferenceException("childAcl");
                        }

                        // save the new entries for replacement
                        List<AccessControlListEntry> toBeRemoved = new List<AccessControlListEntry>();

                        // change the role of the entries in child's ACL
                        foreach (AccessControlListEntry ace in childAcl)
                        {
                            // Every entry in the descendant ACL must use a role the parent site
                            // defined. For example, with parent roles Read and Contribute, a child
                            // entry using Design throws.
                            if (oldRole2NewRoleDictionary.ContainsKey(ace.Role.Name))
                            {
                                SPRoleDefinition newRole = oldRole2NewRoleDictionary[ace.Role.Name];
                                if (newRole == null)
                                {
                                    throw new NullReferenceException("newRole");
                                }
                                // The entry is updated in place, so the child keeps the same
                                // entities but now points at the item's cloned role of the same
                                // name.
                                ace.Role = newRole;
                            }
                            else
                            {
                                throw new DEUnexpectedException("WE WILL REACH HERE ONLY WHEN BREAKING INHERITANCE IN ACL LEVEL AND NOT PERMISSION LEVEL IS IMPELEMENTED");
                            }
                        }

                        // remove old entries from the ACL
                        foreach (AccessControlListEntry ace in toBeRemoved)
                        {
                            childAcl.RemoveEntry(ace);
                        }
                    }
                }
            }

            // update target item's ACL
            AccessControlList aCList = CreateAccessControlList(item);
            // When copying, every entry of the ancestor ACL found earlier is added to the new list
            // with the same entity.
            if (copyParentAcl)
            {
                foreach (AccessControlListEntry entry in acl)
                {
                    SecurityRole oldRole = entry.Role;
                    SecurityRole newRole;
                    // For a site, the role is swapped for the clone of the same name created
                    // above. For other items, the same role object is reused because no roles were
                    // cloned.
                    if (item is SPS2003Site)
                    {                       
                        //the new Role has been created
                        newRole = oldRole2NewRoleDictionary[oldRole.Name];
                    }

                    else
                    {
                        // use the exist role definition since nothing has been changed
                        newRole = oldRole;
                    }

                    aCList.AddEntry(entry.Entity, newRole);
                }
            }

            // The new list, empty or copied, becomes the item's own ACL and ends inheritance in
            // memory.
            base[item] = aCList;
        }

        /// <summary>
        /// Precondition: the item has its own ACL, otherwise it throws. The item's ACL is removed.
        /// For sites, the ACLs of non-inheriting descendants that do not sit under a child site
        /// with unique permissions are also removed. Finally, the item's entities and roles are
        /// removed permanently.
        /// </summary>
        public override void CreateInheritance(InfoItem item)
        {
            if (base[item] == null)
            {
                throw new DEUnexpectedException("item already inherits parent's permissions");
            }

            // Read before the ACL is removed, so the value passed to RemoveAllItemSecurityEntities
            // reflects the item's state on entry.
            bool itemWasInheriting = item.InheritSecurity;

            // remove ACL for item
            this.RemoveAccessControlList(item);

            if (item is SPS2003Site)
            {
                // Breadth-first walk over the site's subtree. It uses the same skip rules as
                // BreakInheritance, but removes ACLs instead of rewriting roles.
                Queue<CompositeInfoItem> items = new Queue<CompositeInfoItem>();
                items.Enqueue((SPS2003Site)item);

                while (items.Count > 0)
                {
                    CompositeInfoItem compositeItem = items.Dequeue();
                    foreach (InfoItem childItem in compositeItem)
                    {
                        // Child sites with unique permissions keep their ACL, roles and subtree
                        // untouched.
                        if (childItem is SPS2003Site && !childItem.InheritSecurity)
                        {
                            // if child is a site that already has unique permissions we can ignore it....
                            continue;
                        }

                        // should check child items of childs
                        if (childItem is CompositeInfoItem)
                        {
                            // Inheriting containers are still queued so deeper non-inheriting
                            // items are reached.
                            items.Enqueue(childItem as CompositeInfoItem);
                        }

                        // update if item requires
                        if (childItem.InheritSecurity)
                        {
                            continue;
                        }

                        // Only descendants that hold their own ACL reach this point, and they go
                        // back to inheriting from the restored chain.
                        this.RemoveAccessControlList(childItem);
                    }
                }
            }

            // remove entities and roles association from the item
            this.RemoveAllItemSecurityEntities(item, itemWasInheriting, true);
            // Roles are removed after entities, and both with deletePermanently set, because the
            // item now takes both from its parent.
            this.RemoveAllItemSecurityRoles(item, true);
        }

        /// <summary>
        /// Makes sure the source role of a mapping entry exists on the nearest site that owns its
        /// roles, and points the entry at it. The method reuses an existing role of the same name
        /// when one exists. Otherwise it creates a copy or a permission-mask match, with a unique
        /// name of at most 64 characters. exists is set true only when an inheriting item's site
        /// already has a role with the final new name.
        /// </summary>
        protected override void CreateRoleMappingRoles(InfoItem item, RoleToNewSPRolesEntry roleToNewSPRolesEntry, out bool exists)
        {
            // The walk starts at the item itself, so a site item that owns a role set is its own
            // target. It climbs to the first SPS2003Site present in _itemToSecurityRoles.
            InfoItem current = item;
            exists = false;

            // find first parent with unique permissions
            while (current != null && (!(current is SPS2003Site) || !_itemToSecurityRoles.Keys.Contains(current)))
            {
                // Each step moves one level up; reaching null means no site in the chain owns
                // roles.
                current = current.Parent;
            }

            // no need to replicate roles since we have on any parent
            if (current == null)
            {
                // No ancestor site owns roles, so the roles inherited from above are used as they
                // are and nothing is created.
                return;
            }

            // The loop guarantees current is an SPS2003Site here, so this cast yields a non-null
            // site.
            SPS2003Site nonInheritingItem = current as SPS2003Site;

            List<SecurityRole> siteRoles = null;
            // The site's role list is only kept for inheriting items. It is used later, and only
            // in the SPRoleDefinition branch, to detect a name collision.
            if (item.InheritSecurity)
            {
                siteRoles = nonInheritingItem.Roles;
            }

            // find the source role

            SecurityRole permissionMappingEntrySourceRole = roleToNewSPRolesEntry.SourceRole;

            // An entry with no source role has nothing to replicate.
            if (permissionMappingEntrySourceRole == null)
            {
                return;
            }

            // Role lookups are keyed by type, and roles are registered under SPS2003Wss. A root
            // Wss item, or a non-inheriting site of root Wss type, is therefore mapped to
            // SPS2003Wss. The comparisons are exact types, so subclasses are not mapped.
            Type itemType = item.GetType();
            if (itemType == typeof(SPS2003RootWss))
            {
                itemType = typeof(SPS2003Wss);
            }
            else
            {
                Type nonInheritsItemType = current.GetType();
                if (nonInheritsItemType == typeof(SPS2003RootWss))
                {
                    nonInheritsItemType = typeof(SPS2003Wss);
                }
                // For any item that is not itself a root Wss, the lookup uses the type of the site
                // that owns the roles, not the item's own type. For example, a list under a root
                // Wss site looks up roles under SPS2003Wss.
                itemType = nonInheritsItemType;
            }

            // Looks for an already registered role with the source role's name for the chosen
            // type.
            SecurityRole replacedRole = this.GetRoleByName(itemType, permissionMappingEntrySourceRole.Name);

            // if role already exists (for example ReadOnly), skip to the next role
            if (replacedRole != null)
            {
                // update the PermissionMappingEntry
                SecurityRoleCollection replaceRoles = new SecurityRoleCollection(new SecurityRole[] { replacedRole });
                // An existing role is reused by pointing the mapping entry at it. No command runs
                // and the security-management bracket is never opened.
                roleToNewSPRolesEntry.ReplaceRolesInEntry(replaceRoles);
                return;
            }

            // Opens a security-management bracket. Every later exit path calls
            // EndManagingSecurity, both on the name collision and after the command executes.
            item.InfoStore.StartManagingSecurity();

            UpdateSPS2007SecurityRolesCommand command;
            SecurityRoleCollection roleCollection;
            if (permissionMappingEntrySourceRole is SPRoleDefinition)
            {
                // create new role
                SPRoleDefinition newRole = new SPRoleDefinition((SPRoleDefinition)permissionMappingEntrySourceRole);
                // The copy is renamed so its name is unique among the roles already held by the
                // owning site. The Name getter is passed by reflection so the helper can read each
                // role's name. Name and DisplayName are kept equal.
                newRole.Name = newRole.DisplayName = Utils.GetUniqueNameForItem(_itemToSecurityRoles[current], newRole.Name, newRole.GetType().GetProperty("Name").GetGetMethod());

                // Names longer than 64 characters are cut to their first 64 characters and then
                // trimmed. For example, a 70-character name keeps characters 0 to 63, minus any
                // trailing spaces. The cut is applied after the uniqueness step.
                if (newRole.Name.Length > 64)
                {
                    newRole.Name = newRole.DisplayName = newRole.Name.Substring(0, 64).Trim();
                }

                if (siteRoles != null)
                {
                    foreach (SecurityRole role in siteRoles)
                    {
                        // Case-sensitive name comparison against the site's roles. A match sets
                        // exists, closes the bracket and returns without creating the role or
                        // updating the mapping entry.
                        if (String.Compare(role.Name, newRole.Name, false) == 0)
                        {
                            exists = true;
                            item.InfoStore.EndManagingSecurity();
                            return;
                        }
                    }
                }

                // The command adds the single new role to the owning site and removes none, as the
                // empty second list shows.
                command =
                    new UpdateSPS2007SecurityRolesCommand(nonInheritingItem, new List<SecurityRole>(new SecurityRole[] { newRole }), new List<SecurityRole>(0));
                roleCollection = new SecurityRoleCollection(new SPRoleDefinition[] { newRole });
            }
            else
            {
                // permission has a value which is not supported in SPS
                SecurityPermissionCollection permissionColl = this._infoStore.InfoStoreSecurity.GetPermissions(itemType);
                SecurityPermissionCollection matchingPermission = permissionColl.GetPermissionsByMask(permissionMappingEntrySourceRole.Permissions.GetPermissionsMask());
                string newRoleName = null;
                // Unlike the branch above, the 64-character cut happens before the uniqueness
                // rename. A shorter name is only trimmed.
                if (permissionMappingEntrySourceRole.Name.Length > 64)
                {
                    newRoleName = permissionMappingEntrySourceRole.Name.Substring(0, 64).Trim();
                }

                SPRoleDefinition newRole = new SPRoleDefinition(permissionMappingEntrySourceRole.Id, newRoleName ?? permissionMappingEntrySourceRole.Name.Trim(), permissionMappingEntrySourceRole.Description, -1, false, SPRoleType.None, matchingPermission, permissionMappingEntrySourceRole.Value);

                // The unique-name step runs against the owning site's roles, the same way as in
                // the SPRoleDefinition branch.
                newRole.Name = newRole.DisplayName = Utils.GetUniqueNameForItem(_itemToSecurityRoles[current], newRole.Name, newRole.GetType().GetProperty("Name").GetGetMethod());
                // create new role

                command =
                    new UpdateSPS2007SecurityRolesCommand(nonInheritingItem, new List<SecurityRole>(new SecurityRole[] { newRole }), new List<SecurityRole>(0));
                roleCollection = new SecurityRoleCollection(new SPRoleDefinition[] { newRole });
            }
            // Runs whichever single-role command the branch built, and creates the role on the
            // owning site.
            command.Execute();

            // update the PermissionMappingEntry
            roleToNewSPRolesEntry.ReplaceRolesInEntry(roleCollection);
            // Closes the bracket that was opened before the role was created.
            item.InfoStore.EndManagingSecurity();
        }

        /// <summary>
        /// Lazily yields the entities that may appear in an item's ACL. It starts from every known
        /// entity whose uid is not listed as deleted or dummy, then, for items other than virtual
        /// servers, adds the entities of the root site above the nearest non-inheriting ancestor
        /// site. Entities with a uid are merged by uid; those without one are yielded last. Nothing
        /// runs until the result is enumerated.
        /// </summary>
        public override IEnumerable<SecurityEntity> GetAclAvailableEntities(InfoItem item)
        {
            // Keyed by uid, so each uid appears once and a later site entity replaces an earlier
            // global one with the same uid.
            Dictionary<string, SecurityEntity> availableEntities = new Dictionary<string, SecurityEntity>(_uidToEntity.Count);
            foreach (KeyValuePair<string, SecurityEntity> entity in _uidToEntity)
            {
                // This first filter checks the dictionary key, the uid, against DeletedUsers and
                // DummyUsers.
                if (!DeletedUsers.Contains(entity.Key) && !DummyUsers.Contains(entity.Key))
                {
                    SecurityEntity value = entity.Value;
                    availableEntities[value.Uid] = value;
                }
            }

            SecurityEntityCollection newEntities = new SecurityEntityCollection();

            if (!(item is SPS2003VirtualServer))
            {
                // Site membership is taken from the root site above the nearest non-inheriting
                // ancestor site. No site is added when there is no such ancestor.
                SPS2003Site nonInheritingItem = GetNonInheritingAncestorSite(item);//site or wss
                if (nonInheritingItem != null)
                {
                    SPS2003Site rootSite = (SPS2003Site)nonInheritingItem.GetRootSite();

                    SecurityEntityCollection sitecoll = GetItemSecurityEntities(rootSite);

                    //we add all of the site security entities that are not yet in availableEntities
                    for (int i = 0; i < sitecoll.Count; i++)
                    {
                        SecurityEntity siteEntity = sitecoll[i];
                        if (siteEntity.Uid != null)
                        {
                            // The root site's instance replaces any global entity with the same
                            // uid.
                            availableEntities[siteEntity.Uid] = siteEntity;
                        }
                        else
                        {
                            // Entities without a uid cannot be keyed, so they are collected
                            // separately and yielded after the keyed ones.
                            newEntities.Add(siteEntity);
                        }
                    }
                }
            }

            // return the list of available entities
            foreach (SecurityEntity entity in availableEntities.Values.ToList().FindAll(x => !(DeletedUsers.Contains(x.Name) || (DummyUsers.Contains(x.Name)))))
            {
                // This second filter uses each entity's Name against the same two lists, so
                // root-site entities added above are also screened, by name.
                yield return entity;
            }

            foreach (SecurityEntity entity in newEntities)
            {
                // Uid-less entities are yielded without either filter.
                yield return entity;
            }
        }

        public override bool CanModifyItemSecurityEntities(InfoItem item)
        {
            // Only root sites allow their entity lists to be modified.
            return (item is ISPS2003RootSite);
        }

        public override bool CanBeEmpty(Talnelio.Common.Security.Group group)
        {
            // Any group may be empty.
            return true;
        }

        public override bool CanEntityTypeBeEmpty(Type entityType)
        {
            // Every entity type may be empty.
            return true;
        }

        /// <summary>
        /// Non-Wss items may not receive SPUser or SPGroup entities and throw for them. After the
        /// base add, an SPUser's AD entity is registered in the store, and the user is re-pointed
        /// to the returned instance when AddEntity returns a different object.
        /// </summary>
        public override void AddItemSecurityEntity(InfoItem item, SecurityEntity entity)
        {
            // only ISPS2003Wss can support users and groups other than the site user and groups
            if (!(item is SPS2003Wss))
            {
                if (entity is SPUser || entity is SPGroup)
                {
                    throw new DEUnexpectedException("entity");
                }
            }

            // now add the entity
            base.AddItemSecurityEntity(item, entity);


            // update ad user item
            if (entity is SPUser)
            {
                // populate ad entity in the user for later use
                SecurityEntity newAdInstance = this.AddEntity((SecurityEntity)((SPUser)entity).AdEntity);
                // Reference comparison; reassignment happens only when the store returns another
                // object than the user currently holds.
                if (newAdInstance != ((SPUser)entity).AdEntity)
                {
                    ((SPUser)entity).AdEntity = (IADSecurityEntity)newAdInstance;
                }
            }
        }

        /// <summary>
        /// Handler for an entity's last entry being removed from an ACL. For a container item, the
        /// entity's entries are also removed from each nearest non-inheriting descendant that is
        /// not a site. Child sites keep theirs.
        /// </summary>
        void OnAclLastEntityEntryRemoved(object sender, AccessControlListEntryEventArgs e)
        {
            // no need to fix groups if we are firing this event from the infostore who is removing internal stuff....
            if (_infoStore.IsCommitting || _infoStore.IsLoading || _infoStore.IsRefreshing || _infoStore.IsSaving || _infoStore.IsReading)
            {
                // Skipped while the store commits, loads, refreshes, saves or reads, so internal
                // bulk changes do not cascade into descendant ACLs.
                return;
            }

            // check type of the ACL, and act only if it belongs to InfoItem object
            if (!(e.Acl.Owner is InfoItem))
            {
                // ACLs owned by anything other than an InfoItem are ignored.
                return;
            }

            InfoItem item = (InfoItem)e.Acl.Owner;

            // if we remove the last entry from a group, we need to adjust the inherited ACL's as well
            if (!(item is CompositeInfoItem))
            {
                // A non-container has no descendants whose ACLs would need adjusting.
                return;
            }

            foreach (InfoItem child in GetNextNonInheritedChildren((CompositeInfoItem)item))
            {
                if (child is SPS2003Site)
                {
                    // Sites manage their own entries, so they are excluded from the cascade.
                    continue;
                }

                AccessControlList acl = this[child];
                // The entity's entries are copied to an array first, so removing them does not
                // change the sequence being iterated.
                AccessControlListEntry[] entries = acl[e.AclEntry.Entity].ToList().ToArray();

                foreach (AccessControlListEntry entry in entries)
                {
                    acl.RemoveEntry(entry);
                }
            }
        }

        /// <summary>
        /// Handler for an entity's first entry being added to a non-site item's ACL. It gives the
        /// entity Limited Access on the next non-inheriting parent unless that parent's ACL already
        /// has an entry for it. For example, adding user X to a list whose parent web lacks X adds
        /// X with Limited Access to the web.
        /// </summary>
        void OnAclFirstEntityEntryAdded(object sender, AccessControlListEntryEventArgs e)
        {
            // no need to fix groups if we are firing this event from the infostore who is removing internal stuff....
            if (_infoStore.IsCommitting || _infoStore.IsLoading || _infoStore.IsRefreshing || _infoStore.IsSaving || _infoStore.IsReading)
            {
                // Same guard as the removal handler: no cascading during commit, load, refresh,
                // save or read.
                return;
            }

            // check type of the ACL, and act only if it belongs to InfoItem object
            if (!(e.Acl.Owner is InfoItem))
            {
                return;
            }

            InfoItem item = (InfoItem)e.Acl.Owner;

            // sites are not handled here
            if (item is SPS2003Site)
            {
                // Site ACLs do not push Limited Access upward.
                return;
            }

            // get the next non inheriting parent
            CompositeInfoItem nonInheritingItem = InfoStoreSecurity.GetNextNonInheritedParent(item);
            if (nonInheritingItem == null)
            {
                // Without a non-inheriting parent there is no ACL to extend.
                return;
            }

            AccessControlList acl = this[nonInheritingItem];
            if (acl[e.AclEntry.Entity].Any())
            {
                // Any existing entry for the entity on the parent, whatever its role, already
                // gives the needed access.
                return;
            }

            // retrieve the Limited Access group
            SecurityRole limitedAccess = GetItemSecurityRoleById(nonInheritingItem, SPS2007PermissionRepository.LimitedAccess.SpsId);

            // give the entity limited access on the parent
            AccessControlListEntry toAdd = new AccessControlListEntry(e.AclEntry.Entity, limitedAccess);
            acl.AddEntry(toAdd);
        }

        /// <summary>
        /// Breadth-first search that yields each descendant owning an ACL and does not look below
        /// it. Inheriting containers are searched further. For example, web, then an inheriting
        /// folder, then a uniquely secured document yields only the document.
        /// </summary>
        private static IEnumerable<InfoItem> GetNextNonInheritedChildren(CompositeInfoItem parent)
        {
            Queue<CompositeInfoItem> inheritedComposites = new Queue<CompositeInfoItem>();
            inheritedComposites.Enqueue(parent);
            while (inheritedComposites.Count > 0)
            {
                CompositeInfoItem composite = inheritedComposites.Dequeue();
                foreach (InfoItem item in composite)
                {
                    // return items with unique ACL
                    if (!item.InheritSecurity)
                    {
                        // Items with unique permissions are yielded, and their children are not
                        // explored.
                        yield return item;
                        continue;
                    }

                    // go down this means we need to adjust the ACL of this inherited item
                    if (item is CompositeInfoItem)
                    {
                        // Inheriting containers are queued so the search continues through them.
                        inheritedComposites.Enqueue((CompositeInfoItem)item);
                    }
                }
            }
        }


        /// <summary>
        /// After the base stores the ACL, both propagation handlers are attached, so every ACL set
        /// through this method takes part in the parent and child adjustments.
        /// </summary>
        protected override void SetAccessControlList(InfoItem item, AccessControlList accessControlList)
        {
            base.SetAccessControlList(item, accessControlList);

            // bind to event
            accessControlList.AclFirstEntityEntryAdded += this.OnAclFirstEntityEntryAdded;
            accessControlList.AclLastEntityEntryRemoved += this.OnAclLastEntityEntryRemoved;
        }

        /// <summary>
        /// The base removal runs first. Unbinding happens only when base[item] still returns a list
        /// after that call.
        /// </summary>
        protected override void RemoveAccessControlList(InfoItem item)
        {
            base.RemoveAccessControlList(item);

            AccessControlList accessControlList = base[item];

            // unbind from event
            if (accessControlList != null)
            {
                accessControlList.AclFirstEntityEntryAdded -= this.OnAclFirstEntityEntryAdded;
                accessControlList.AclLastEntityEntryRemoved -= this.OnAclLastEntityEntryRemoved;
            }
        }

        /// <summary>
        /// For Wss items outside a refresh, when the item does not inherit or the caller passes
        /// inheritedSecurity as false, the root site's groups created as this item's associate
        /// groups are removed. They are deleted permanently or queued for removal through a
        /// command. Executed commands that created or modified those groups are also dropped. The
        /// base removal always runs afterwards.
        /// </summary>
        protected override void RemoveAllItemSecurityEntities(InfoItem item, bool inheritedSecurity, bool deletePermanently)
        {
            if (!_infoStore.IsRefreshing && item is SPS2003Wss)
            {
                if (!item.InheritSecurity || !inheritedSecurity)
                {
                    SPS2003Wss wss = item as SPS2003Wss;
                    SPS2003RootWss rootSite = (SPS2003RootWss)wss.GetRootSite();
                    // Groups are read from the root site's own store security, because associate
                    // groups live on the root site rather than on the Wss item.
                    SPGroupCollection siteGroupsColl = ((SPSInfoStoreSecurity)rootSite.InfoStore.InfoStoreSecurity).GetSiteSPGroups(rootSite);

                    IList<string> associateGroupsId = wss.CreatedAssociateGroupsId;
                    // A snapshot of executed group-creation and group-modification commands, taken
                    // once before any group is removed.
                    List<CommitItemSecurityEntityCommand> securityRelatedCommands = InfoStore.ExecutedCommands
                        .OfType<CommitItemSecurityEntityCommand>()
                        .Where(cmd => cmd is CreateGroupInRootSiteCommand || cmd is ModifyItemGroupCommand)
                        .ToList();

                    foreach (SPGroup group in siteGroupsColl)
                    {
                        // Only groups whose SharePoint id was recorded as created for this Wss are
                        // removed; other root-site groups remain.
                        if (associateGroupsId.Contains(group.SpsId))
                        {
                            if (deletePermanently)
                            {
                                // if requested delete permanently (used when breaking inheritance)
                                RemoveItemSecurityEntity(rootSite, group, true);
                            }
                            else
                            {
                                // just mark groups associated with the item for removal
                                (new RemoveItemSecurityEntityCommand(rootSite, group)).Execute();
                            }

                            // Skipped when no related commands were executed, since there is
                            // nothing to withdraw.
                            if (securityRelatedCommands.Count > 0)
                            {
                                RemoveCommandsRelatedToGroup(securityRelatedCommands, group);
                            }
                        }
                    }
                }
            }

            base.RemoveAllItemSecurityEntities(item, inheritedSecurity, deletePermanently);
        }

        /// <summary>
        /// Withdraws from the store's executed-command list every command in the snapshot whose
        /// security entity equals the group. This keeps a later commit from creating or modifying a
        /// group that has just been removed.
        /// </summary>
        void RemoveCommandsRelatedToGroup(List<CommitItemSecurityEntityCommand> securityRelatedCommands, SPGroup group)
        {
            // Equality is decided by the entity's Equals method. An empty match returns
            // immediately.
            List<CommitItemSecurityEntityCommand> toRemove = securityRelatedCommands.FindAll(cmd=> cmd.SecurityEntity.Equals(group));
            if (toRemove.Count == 0)
            {
                return;
            }
            foreach (CommitItemSecurityEntityCommand cmd in toRemove)
            {
                InfoStore.RemoveCommandExecuted(cmd);
            }
        }



        protected override AccessControlListEntry AddAclEntry(InfoItem item, SecurityEntity entity, bool replaceExisting)
        {
            // Forwards to the four-argument overload with null as the third argument, and keeps
            // the replace flag.
            return AddAclEntry(item, entity, null, replaceExisting);
        }

        public override bool HasSecurityDefinitions(InfoItem item)
        {
            // List templates and virtual servers carry no security definitions; every other item
            // type does.
            if (item is SPS2003ListTemplate ||
                item is SPS2003VirtualServer)
            {
                return false;
            }
            return true;
        }

        public override SecurityDeployOptions GetSecurityDeployOptions(InfoItem targetItem)
        {
            // Items without definitions get no deploy options; all others take security from the
            // source item.
            if (!this.HasSecurityDefinitions(targetItem))
            {
                return SecurityDeployOptions.None;
            }
            return SecurityDeployOptions.SourceItem;
        }

        /// <summary>
        /// Validates the target and the ACE options, rejects targets without security definitions,
        /// and forwards to the SPS2007 assignment. The mapping and report arguments are not passed
        /// on.
        /// </summary>
        protected override void AssignSecurityOptions(InfoItem targetItem, InfoItemCollection sourceItems, AceOptionsCollection acesColl, PermissionMapping mapping, bool reportMode, Report report, bool isFirst)

        {
            if (targetItem == null)
            {
                throw new ArgumentNullException("targetItem");
            }

            if (acesColl == null)
            {
                throw new ArgumentNullException("targetItem");
            }

            // Reaching here for a list template or virtual server is treated as unexpected,
            // because GetSecurityDeployOptions returns None for them.
            if (!this.HasSecurityDefinitions(targetItem))
            {
                throw new DEUnexpectedException();
            }

            // get acl options for SPS2007 items
            AssignSecurityToSPS2007Item(targetItem, sourceItems, acesColl, reportMode, isFirst);
        }

        /// <summary>
        /// Report mode returns at once. Otherwise the store must be deploying or managing security.
        /// ACE entities are first swapped for their target counterparts; then security is defined
        /// only when IsSecurityDefinitionNeeded says the target's effective permissions differ from
        /// the mapped ones.
        /// </summary>
        private void AssignSecurityToSPS2007Item(InfoItem targetItem, IEnumerable<InfoItem> sourceItems, AceOptionsCollection aces, bool reportMode, bool isFirst)
        {
            if (reportMode)
            {
                // no need to check anything if we just wanted the reports
                return;
            }

            // Commands that create users are only produced in these modes, so any other state is
            // rejected before entities are swapped.
            if (!_infoStore.IsDeploying && !_infoStore.IsManagingSecurity)
            {
                // We should have been in deployment mode. Only in deployment mode a command for creating the user will be created
                throw new DEUnexpectedException("We should have been in deployment mode. Only in deployment mode a command for creating the user will be created");
            }

            // check for new users to add...

            this.AddMissingUsersToSiteCollection(targetItem, aces);

            // A failure while reading the option leaves group prioritisation off.
            bool optPrioritizeGroups = false;
            try
            {
                optPrioritizeGroups = Options.OptionPrioritizeGroups;
            }
            catch { }

            bool hasInheritanceBreak;
            

            // The decision and the inheritance-break flag come from the comparison; the flag tells
            // DefineTargetItemSecurity whether to break inheritance first.
            if (IsSecurityDefinitionNeeded(targetItem, aces, optPrioritizeGroups, sourceItems, isFirst, out hasInheritanceBreak))
            {
                DefineTargetItemSecurity(targetItem, aces, optPrioritizeGroups, hasInheritanceBreak);
            }
        }

        /// <summary>
        /// Returns whether the target needs its own ACL, and reports through hasInheritanceBreak
        /// whether the source broke inheritance. Root Wss items always need one. Otherwise the
        /// merged ACE options are compared with the ACL from GetReadOnlyPermissions, using
        /// role-name sets and two counters. A final count mismatch forces true. When no unique ACL
        /// is needed and the empty-ACL option is on, inheritance is broken here through a command.
        /// </summary>
        private bool IsSecurityDefinitionNeeded(InfoItem targetItem, AceOptionsCollection aces, bool prioritizeGroups,
                                                IEnumerable<InfoItem> sourceItems, bool isFirst,
                                                out bool hasInheritanceBreak)
        {

            bool requiresUniqueACL = false;
            hasInheritanceBreak = false;

            // requiredCount starts at the raw ACE count; with null options it is -1, which keeps
            // the final count check from running.
            int requiredCount = aces != null ? aces.Count : -1;
            int existingCount = 0;
            AccessControlList acl = null;
            if (targetItem is SPS2003RootWss)
            {
                // Root webs always get a unique ACL. acl stays null, so the final count check is
                // skipped and hasInheritanceBreak stays false.
                requiresUniqueACL = true;
            }
            else
            {
                bool breakSecurityInheritanceForEmptyACLS = Options.OptionBreakSecurityInheritanceForEmptyACLS;

                if (targetItem is CompositeInfoItem)
                {
                    // Each source overwrites hasInheritanceBreak, and the loop stops at the first
                    // source with an ACL. For example, sources A (inheriting) and B (unique, with
                    // an ACL) leave the flag taken from B, with requiresUniqueACL true.
                    foreach (InfoItem sourceItem in sourceItems)
                    {

                        // For Wss targets, the break flag follows the target's own inheritance
                        // state rather than the source's.
                        if (targetItem is SPS2003Wss) //to keep the chain broken since some browsers do not work well with this
                        {
                            //in this case we just don't break the inheritance, it will use the property below : IsolateMembersInSite
                            hasInheritanceBreak = !targetItem.InheritSecurity;
                        }
                        else
                        {
                            hasInheritanceBreak = !sourceItem.InheritSecurity;
                        }

                        // With the unique-permission option for root items, the first item breaks
                        // inheritance even when its source inherited.
                        if (sourceItem.InheritSecurity && isFirst && Options.OptionUseUniquePermissionForRootItem)
                        {
                            hasInheritanceBreak = true;
                        }

                        if (sourceItem.HasACL)
                        {
                            requiresUniqueACL = true;
                            break;
                        }
                    }

                    // The detailed comparison only runs when inheritance breaks or no source has
                    // its own ACL. Otherwise the result is already true.
                    if (hasInheritanceBreak || !requiresUniqueACL)
                    {
                        acl = GetReadOnlyPermissions(targetItem);

                        // existingCount starts as the number of distinct entities in the target's
                        // effective ACL.
                        existingCount = acl.SecurityEntities.Count;

                        List<AceDeployOptions> uniqueAces = new List<AceDeployOptions>();
                        Dictionary<SecurityEntity, SecurityRoleCollection> rolesByEntity = new Dictionary<SecurityEntity, SecurityRoleCollection>();
                        // Merges the options per entity. The first ACE for each entity is kept and
                        // receives the union of all its roles. For example, X:Read, X:Contribute
                        // and Y:Read become X:{Read, Contribute} and Y:{Read}.
                        foreach (AceDeployOptions ace in aces)
                        {
                            SecurityRoleCollection roleColl;
                            if (!rolesByEntity.TryGetValue(ace.Entity, out roleColl))
                            {
                                uniqueAces.Add(ace);

                                roleColl = new SecurityRoleCollection();
                                rolesByEntity[ace.Entity] = roleColl;
                            }

                            // add new roles to this entity collection
                            if (ace.Roles != null)
                            {
                                foreach (SecurityRole role in ace.Roles)
                                {
                                    if (!roleColl.Contains(role))
                                    {
                                        roleColl.Add(role);
                                    }
                                }
                            }
                        }

                        // associate entity collections
                        foreach (AceDeployOptions ace in uniqueAces)
                        {
                            // The merged role set replaces the roles of the kept ACE, so later
                            // checks see one ACE per entity.
                            ace.Roles = rolesByEntity[ace.Entity];
                        }

                        // Builds entity to role-set from the effective ACL.
                        // firstPermissionEntityAdded becomes true as soon as any entry brings a
                        // new key, which happens for every non-empty ACL, and it later forces a
                        // unique ACL at the first ACE that reaches the role comparison.
                        Dictionary<SecurityEntity, SecurityRoleCollection> readOnlyPermissions = new Dictionary<SecurityEntity, SecurityRoleCollection>();
                        bool firstPermissionEntityAdded = false;
                        foreach (AccessControlListEntry aclEntry in acl.Entries)
                        {
                            bool found = false;
                            SecurityRoleCollection roleColl;
                            if (!readOnlyPermissions.TryGetValue(aclEntry.Entity, out roleColl))
                                // try to see if there is such user, perhaps different case?
                            {
                                bool addToDictionary = false;
                                foreach (SecurityEntity entity in readOnlyPermissions.Keys)
                                {
                                    // The fallback matches keys by exact Name; a match shares that
                                    // key's role set without adding a new key.
                                    if (entity.Name == aclEntry.Entity.Name)
                                    {
                                        roleColl = readOnlyPermissions[entity];
                                        addToDictionary = true;
                                        break;
                                    }
                                }
                                if (!addToDictionary)
                                {
                                    roleColl = new SecurityRoleCollection();
                                    readOnlyPermissions[aclEntry.Entity] = roleColl;
                                    firstPermissionEntityAdded = true;
                                }
                            }

                            if (!roleColl.Contains(aclEntry.Role))
                            {
                                roleColl.Add(aclEntry.Role);
                            }


                            // add the role that entities inherited from its parent
                            if (!(aclEntry.Entity is SPUser))
                            {
                                // A group entry's role is also added to members that already have
                                // a key. Members whose own entries come later in the ACL are not
                                // updated by this group entry.
                                foreach (SecurityEntity entity in ((Group)aclEntry.Entity).Members)
                                {
                                    if (readOnlyPermissions.TryGetValue(entity, out roleColl))
                                    {
                                        if (!roleColl.Contains(aclEntry.Role))
                                        {
                                            roleColl.Add(aclEntry.Role);
                                        }
                                    }
                                }

                                try
                                {
                                    // The cast sits inside the try, so a Group that is not an
                                    // SPGroup raises an exception that is logged and ignored.
                                    SPGroup gr = (SPGroup)aclEntry.Entity;
                                    // Default, Administrators, Intranet and Internet groups are
                                    // not counted unless a merged ACE names the same group object.
                                    // The decrement happens once per ACL entry, so such a group
                                    // with two role entries lowers existingCount by two.
                                    if (gr.Type == GroupType.Default || gr.Type == GroupType.Administrators || gr.Type == GroupType.Intranet || gr.Type == GroupType.Internet)
                                    {
                                        foreach (AceDeployOptions ace in uniqueAces)
                                        {
                                            if (!(ace.Entity is SPUser) && ((SPGroup)ace.Entity).Type == gr.Type && ace.Entity == gr)
                                            {
                                                found = true; // the default group was overriden already
                                                break;
                                            }
                                        }
                                        if (!found)
                                        {
                                            existingCount--; // default group does not need to be in the count
                                        }
                                    }
                                }
                                catch (Exception ex)
                                {
                                    Log.WriteLine(LogLevel.Error, this, "Found Exception when finding default group member", ex);
                                }
                            }
                        }

                        // Adjusts the counters for ACEs that will not produce entries. An ACE with
                        // no roles leaves both counts, or only requiredCount when the ACL lacks
                        // the entity. Group-covered ACEs, SPGroups absent from the ACL, and single
                        // "!<Create New>!" roles each drop requiredCount.
                        foreach (AceDeployOptions ace in uniqueAces)
                        {
                            if (ace.Roles == null || ace.Roles.Count == 0)
                            {
                                if ((acl != null) && (acl.SecurityEntities != null) && acl.Contains(ace.Entity))
                                {
                                    existingCount--; // this entity does not need to count - it will vanish
                                }
                                requiredCount--; // this entity does not need to count - it will vanish
                            }
                            else if (prioritizeGroups && CheckGroupsRolesCoverage(acl, ace))
                            {
                                // the problem is that even on the child the group entity appears.  Therefore if the group is on the child and the roles mapping produces exactly what is needed then we will not break inheritance
                                requiredCount--;
                            }
                            else if (ace.Entity is SPGroup)
                            {
                                if (!acl.Contains(ace.Entity))
                                {
                                    requiredCount--; // this entity does not need to count - it will vanish
                                }
                            }
                            else if (ace.Roles.Count == 1)
                            {
                                foreach (SecurityRole securityRole in ace.Roles)
                                {
                                    if (securityRole.Name.Equals("!<Create New>!", StringComparison.OrdinalIgnoreCase))
                                    {
                                        //the group will be in the parent and the roles will be created
                                        requiredCount--;
                                        break;
                                    }
                                }
                            }
                        }

                        // Compares role sets per ACE, skipping ACEs with no roles, ACEs covered by
                        // groups, and ACEs marked for role creation. The first mismatch sets
                        // requiresUniqueACL and ends the loop.
                        foreach (AceDeployOptions ace in uniqueAces)
                        {
                            if (ace.Roles != null && ace.Roles.Count != 0)
                            {
                                if (prioritizeGroups && CheckGroupsRolesCoverage(acl, ace))
                                {
                                    // already checked at this stage - see previous loop
                                    // this entity does not need to count, roles are covered by group
                                    continue;
                                }
                                bool createNew = false;
                                foreach (SecurityRole securityRole in ace.Roles)
                                {
                                    if (securityRole.Name.Equals("!<Create New>!", StringComparison.OrdinalIgnoreCase))
                                    {
                                        createNew = true;
                                        break;
                                    }
                                }
                                if (createNew)
                                {
                                    continue;
                                }
                                SecurityRoleCollection roles; //roles for permission                                                
                                // Looks the entity up by object first, and falls back to an exact
                                // Name match among the keys.
                                readOnlyPermissions.TryGetValue(ace.Entity, out roles);
                                if (roles == null)
                                {
                                    foreach (SecurityEntity entity in readOnlyPermissions.Keys)
                                    {
                                        if (entity.Name == ace.Entity.Name)
                                        {
                                            roles = readOnlyPermissions[entity];
                                            break;
                                        }
                                    }
                                }

                                // A missing entity or a different role count means a unique ACL.
                                // So does firstPermissionEntityAdded, which is set for any
                                // non-empty effective ACL.
                                if ((roles == null || roles.Count != ace.Roles.Count) || firstPermissionEntityAdded)
                                {
                                    // role does not exist in the ACL so we need to define it...
                                    requiresUniqueACL = true;
                                    break;
                                }

                                {
                                    // Both name sets must contain each other. For example, ACE
                                    // {Read, Contribute} against ACL {Read, Design} has equal
                                    // counts, but Design is missing from the ACE, so a unique ACL
                                    // is required.
                                    Dictionary<string, SecurityRole> uaceRoles = new Dictionary<string, SecurityRole>();
                                    {
                                        Dictionary<string, SecurityRole> existingAclRoles = new Dictionary<string, SecurityRole>();
                                        foreach (SecurityRole role in ace.Roles)
                                        {
                                            uaceRoles[role.Name] = role;
                                        }
                                        foreach (SecurityRole role in roles)
                                        {
                                            existingAclRoles[role.Name] = role;
                                        }

                                        // see that there are no extra roles in the permission ACL
                                        foreach (SecurityRole role in roles)
                                        {
                                            if (!uaceRoles.ContainsKey(role.Name))
                                            {
                                                requiresUniqueACL = true;
                                                break;
                                            }
                                        }

                                        // see that that all of the required roles are actually in the permission ACL
                                        foreach (SecurityRole role in ace.Roles)
                                        {
                                            if (!existingAclRoles.ContainsKey(role.Name))
                                            {
                                                requiresUniqueACL = true;
                                                break;
                                            }
                                        }
                                        if (requiresUniqueACL)
                                        {
                                            // Leaves the ACE loop once a mismatch is found.
                                            break;
                                        }
                                    }
                                }
                            }
                        }

                        // Both operands are plain booleans, so the non-short-circuit & behaves
                        // like &&. When permissions already match and the empty-ACL option is set,
                        // inheritance is broken here, and the return value may still be false.
                        if (!requiresUniqueACL & breakSecurityInheritanceForEmptyACLS)
                        {
                            (new BreakSecurityInheritanceCommand(targetItem)).Execute();
                        }
                    }
                }
                else
                {
                    // Non-container targets compare against their recorded deploy source, or
                    // otherwise against the first source item.
                    InfoItem sourceItem = (targetItem.DeploySource == null) ? sourceItems.FirstOrDefault() : targetItem.DeploySource;
                    if (!sourceItem.InheritSecurity)
                    {
                        hasInheritanceBreak = true;
                    }

                    // Same root-item rule as for containers: the first item can be forced to break
                    // inheritance.
                    if (sourceItem.InheritSecurity && isFirst && Options.OptionUseUniquePermissionForRootItem)
                    {
                        hasInheritanceBreak = true;
                    }

                    // A source with its own ACL needs a unique target ACL. The comparison is
                    // skipped and acl stays null, so the count check does not run.
                    if (sourceItem.HasACL)
                    {
                        requiresUniqueACL = true;
                    }
                    else
                    {
                        //That is, if the source document is breaking inheritance, then the target document will break inheritance
                        if (hasInheritanceBreak || !requiresUniqueACL)
                        {
                            // requiresUniqueACL is still false in this branch, so this block
                            // always runs when the source has no ACL.
                            acl = GetReadOnlyPermissions(targetItem);

                            existingCount = acl.SecurityEntities.Count;

                            List<AceDeployOptions> uniqueAces = new List<AceDeployOptions>();
                            Dictionary<SecurityEntity, SecurityRoleCollection> rolesByEntity = new Dictionary<SecurityEntity, SecurityRoleCollection>();
                            // optionWasChanged is set whenever an entity is seen for the first
                            // time, so any non-empty option list sets it. The role check below
                            // then marks a unique ACL at the first ACE that reaches it.
                            bool optionWasChanged = false;
                            foreach (AceDeployOptions ace in aces)
                            {
                                SecurityRoleCollection roleColl;
                                if (!rolesByEntity.TryGetValue(ace.Entity, out roleColl))
                                {
                                    uniqueAces.Add(ace);

                                    roleColl = new SecurityRoleCollection();
                                    rolesByEntity[ace.Entity] = roleColl;

                                    optionWasChanged = true;
                                }

                                // add new roles to this entity collection
                                if (ace.Roles != null)
                                {
                                    foreach (SecurityRole role in ace.Roles)
                                    {
                                        if (!roleColl.Contains(role))
                                        {
                                            roleColl.Add(role);
                                        }
                                    }
                                }
                            }

                            // associate entity collections
                            foreach (AceDeployOptions ace in uniqueAces)
                            {
                                ace.Roles = rolesByEntity[ace.Entity];
                            }

                            Dictionary<SecurityEntity, SecurityRoleCollection> readOnlyPermissions = new Dictionary<SecurityEntity, SecurityRoleCollection>();
                            foreach (AccessControlListEntry aclEntry in acl.Entries)
                            {
                                bool found = false;
                                SecurityRoleCollection roleColl;
                                // Unlike the container branch, there is no fallback by name. A new
                                // role set is stored only when the entry's role is added, and a
                                // repeated entity and role pair contributes one role.
                                if (!readOnlyPermissions.TryGetValue(aclEntry.Entity, out roleColl))
                                {
                                    roleColl = new SecurityRoleCollection();
                                }
                                // The case in which, at two different access ACLs have the same user with same role
                                // In this case, we should cound it twice
                                if (!roleColl.Contains(aclEntry.Role))
                                {
                                    roleColl.Add(aclEntry.Role);
                                    readOnlyPermissions[aclEntry.Entity] = roleColl;
                                }

                                // add the role that entities inherited from its parent
                                if (!(aclEntry.Entity is SPUser))
                                {
                                    // A group entry's role is added to members that already have a
                                    // key, the same way as for containers.
                                    foreach (SecurityEntity entity in ((Group)aclEntry.Entity).Members)
                                    {
                                        SecurityRoleCollection roles;
                                        if (readOnlyPermissions.TryGetValue(entity, out roles))
                                        {
                                            roleColl = roles;
                                            if (!roleColl.Contains(aclEntry.Role))
                                            {
                                                roleColl.Add(aclEntry.Role);
                                            }
                                        }
                                    }

                                    try
                                    {
                                        // Same default-group rule as for containers: unmatched
                                        // default-type groups reduce existingCount once per entry,
                                        // and a failed cast is logged.
                                        SPGroup gr = (SPGroup)aclEntry.Entity;
                                        if (gr.Type == GroupType.Default || gr.Type == GroupType.Administrators || gr.Type == GroupType.Intranet || gr.Type == GroupType.Internet)
                                        {
                                            foreach (AceDeployOptions ace in uniqueAces)
                                            {
                                                if (!(ace.Entity is SPUser) && ((SPGroup)ace.Entity).Type == gr.Type && ace.Entity == gr)
                                                {
                                                    found = true; // the default group was overriden already
                                                    break;
                                                }
                                            }
                                            if (!found)
                                            {
                                                existingCount--; // default group does not need to be in the count
                                            }
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        Log.WriteLine(LogLevel.Error, this, "Found Exception when finding default group member", ex);
                                    }
                                }
                            }

                            // Same counter adjustments as for containers: empty, group-covered,
                            // absent SPGroup and create-new ACEs drop out of requiredCount.
                            foreach (AceDeployOptions ace in uniqueAces)
                            {
                                if (ace.Roles == null || ace.Roles.Count == 0)
                                {
                                    if ((acl != null) && (acl.SecurityEntities != null) && acl.Contains(ace.Entity))
                                    {
                                        existingCount--; // this entity does not need to count - it will vanish
                                    }
                                    requiredCount--; // this entity does not need to count - it will vanish
                                }
                                else if (prioritizeGroups && CheckGroupsRolesCoverage(acl, ace))
                                {
                                    // the problem is that even on the child the group entity appears.  Therefore if the group is on the child and the roles mapping produces exactly what is needed then we will not break inheritance
                                    requiredCount--;
                                }
                                else if (ace.Entity is SPGroup)
                                {
                                    if (!acl.Contains(ace.Entity))
                                    {
                                        requiredCount--; // this entity does not need to count - it will vanish
                                    }
                                }
                                else if (ace.Roles.Count == 1)
                                {
                                    foreach (SecurityRole securityRole in ace.Roles)
                                    {
                                        if (securityRole.Name.Equals("!<Create New>!", StringComparison.OrdinalIgnoreCase))
                                        {
                                            //the group will be in the parent and the roles will be created
                                            requiredCount--;
                                            break;
                                        }
                                    }
                                }
                            }

                            foreach (AceDeployOptions ace in uniqueAces)
                            {
                                if (ace.Roles != null && ace.Roles.Count != 0)
                                {
                                    if (prioritizeGroups && CheckGroupsRolesCoverage(acl, ace))
                                    {
                                        // already checked at this stage - see previous loop
                                        continue;
                                    }
                                    bool createNew = false;
                                    foreach (SecurityRole securityRole in ace.Roles)
                                    {
                                        if (securityRole.Name.Equals("!<Create New>!", StringComparison.OrdinalIgnoreCase))
                                        {
                                            createNew = true;
                                            break;
                                        }
                                    }
                                    if (createNew)
                                    {
                                        continue;
                                    }

                                    SecurityRoleCollection roles; //roles for permission

                                    // Lookup by entity object only; an entity that is equal by
                                    // name but a different object counts as missing here.
                                    readOnlyPermissions.TryGetValue(ace.Entity, out roles);
                                    // A missing entity, a different role count, or any first-seen
                                    // entity makes the ACL unique and ends the loop.
                                    if ((roles == null || roles.Count != ace.Roles.Count) || optionWasChanged)
                                    {
                                        // role does not exist in the ACL so we need to define it...
                                        // OR
                                        // it has to create the role in the ACE options
                                        requiresUniqueACL = true;
                                        break;
                                    }
                                    {
                                        Dictionary<string, SecurityRole> uaceRoles = new Dictionary<string, SecurityRole>();
                                        {
                                            Dictionary<string, SecurityRole> existingAclRoles = new Dictionary<string, SecurityRole>();
                                            foreach (SecurityRole role in ace.Roles)
                                            {
                                                uaceRoles[role.Name] = role;
                                            }
                                            // The extra-role check runs inside the fill loop.
                                            // Breaking here stops filling existingAclRoles, but
                                            // requiresUniqueACL is already true, so the result is
                                            // the same.
                                            foreach (SecurityRole role in roles)
                                            {
                                                existingAclRoles[role.Name] = role;
                                                // see that there are no extra roles in the permission ACL
                                                if (!uaceRoles.ContainsKey(role.Name))
                                                {
                                                    requiresUniqueACL = true;
                                                    break;
                                                }
                                            }

                                            // see that that all of the required roles are actually in the permission ACL
                                            foreach (SecurityRole role in ace.Roles)
                                            {
                                                if (!existingAclRoles.ContainsKey(role.Name))
                                                {
                                                    requiresUniqueACL = true;
                                                    break;
                                                }
                                            }
                                            if (requiresUniqueACL)
                                            {
                                                break;
                                            }
                                        }
                                    }
                                }
                            }

                            // Same option-driven inheritance break as for containers when
                            // permissions already match.
                            if (!requiresUniqueACL & breakSecurityInheritanceForEmptyACLS)
                            {
                                (new BreakSecurityInheritanceCommand(targetItem)).Execute();
                            }
                        }
                    }
                }
            }

            // When an effective ACL was read and any entity is still required, the entity counts
            // must match. For example, requiredCount 3 against existingCount 2 returns true, and
            // logs an error when the role comparison alone had said false.
            if ((acl != null) && (acl.SecurityEntities != null) && requiredCount > 0)
            {
                if (existingCount != requiredCount)
                {
                    // if the permission either doesn't break inheritance or source ACL == 0, then we need to break the inheritance
                    if (!requiresUniqueACL)
                    {
                        Log.WriteLine(LogLevel.Error, this, "Item '{0}': isSecurityDefinitionNeeded is determined as {1} but since the source ACL count and target parent ACL are unequal, the item should have unique permission.", targetItem.Url, requiresUniqueACL);
                    }
                    return true;
                }
            }
            return requiresUniqueACL;
        }

        // this function will add a new user to the site if a user does not exist, or if he exists
        // but has a domain that appers with a different case than the domain, it will also
        // update the user to have the domain we would like to have
        private void AddMissingUsersToSiteCollection(InfoItem targetItem, AceOptionsCollection aces)
        {
            // if the office file is trying to define security over dummy group, we should
            // search for existing groups in the site and user those instead of new "created" groups
            SPS2003Site site = (SPS2003Site)this.GetNonInheritingAncestorSite(targetItem).GetRootSite();

            // ACE entities are swapped in place on the root site above the nearest non-inheriting
            // ancestor site. New dummy groups become an existing group with the same valid name,
            // default SP groups become the site's group with the same SharePoint id, and bare AD
            // entities become site users. Existing SPUser and SPGroup entities that are not
            // default groups are left unchanged.
            foreach (AceDeployOptions ace in aces)
            {
                SecurityEntity entity = ace.Entity;

                // check for creation of dummy groups that do not exist in the target (from Office files)
                if (entity.Uid == SecurityGroupsMapping.NewDummyGroupID)
                {
                    // The dummy group's name goes through GetValidGroupName before lookup, so it
                    // is compared in the form the site would store.
                    string groupName = SPSUtils.GetValidGroupName(entity.Name);
                    SPGroup existingGroup = (SPGroup)this.GetItemSecurityEntityByName(site, groupName);
                    // Without a matching site group, the ACE keeps the dummy group.
                    if (existingGroup != null)
                    {
                        // swap between new groups to its target one
                        ace.Entity = existingGroup;
                    }
                }
                    // for default groups swap
                else if (entity is SPGroup && SPSInfoStoreSecurity.IsDefaultSPGroup(entity as SPGroup))
                {
                    // Default groups are matched by SharePoint id rather than by name.
                    SecurityEntity existingGroup = GetItemSecurityEntityBySPID(site, entity.Uid);
                    if (existingGroup != null)
                    {
                        ace.Entity = (SPGroup)existingGroup;
                    }
                }
                    // check for new contact whose domain must be resolved
                else if (entity is IADSecurityEntity || entity is SPUser || entity is SPGroup)
                {
                    // for some reason the ACE options are not the current entity. need to do a manual fix until other area of entire product is fixed

                    if (!(entity is SPGroup) && !(entity is SPUser))
                    {
                        // Entities that are neither SPUser nor SPGroup are resolved to a site user
                        // by name; a null result throws.
                        SPUser user = (SPUser)this.CreateItemUser(site, entity.Name);
                        if (user == null)
                        {
                            throw new NullReferenceException("user: SPUSer");
                        }

                        ace.Entity = user;
                    }
                }
            }
        }

        /// <summary>
        /// Applies the merged ACE options to the target's own ACL. It first breaks inheritance when
        /// needed, clears or prunes entries for incremental migration, and merges options per
        /// entity. Group entries are added before non-group entries, each role only when no
        /// existing entry already EqualsOrMore it. One command commits the ACL when anything was
        /// added.
        /// </summary>
        private void DefineTargetItemSecurity(InfoItem targetItem, AceOptionsCollection aces, bool prioritizeGroups, bool hasInheritanceBreak)
        {
            bool changedAcl = false;

            // targetItem may not be dirty and it may still break inheritance when the source item
            // does break inheritance, no need to check the ACL ownership here
            if (targetItem.InheritSecurity && hasInheritanceBreak)
            {
                // break inheritance
                (new BreakSecurityInheritanceCommand(targetItem)).Execute();
            }

            // get permission related ACL
            AccessControlList permissionAcl = this[targetItem];
            // Without an own ACL, which can happen when inheritance was not broken, there is
            // nothing to write.
            if (permissionAcl == null)
            {
                // no point in configuring security for no ACL
                return;
            }

            // when merging into an existing item, the existing security definitions are either replaced or merged

            // in this comment we will refere to the target item's ACL as 'List', and the input ACL (aces) as 'UAM'

            if (Options.OptionHandleExistingItem > HandleExistingItem.Overwrite && Options.OptionHandleExistingItem == HandleExistingItem.IncrementalMigration)
            {
                // Merging applies only when the existing-item option equals IncrementalMigration
                // and is above Overwrite. OverwriteAll then empties the list, and OverwriteMapped
                // only drops entries of entities named in the options.
                if (Options.OptionHandleSecurity == HandleSecurity.OverwriteAll)
                {
                    // replace the ACL
                    permissionAcl.RemoveAllEntry();
                }
                else if (Options.OptionHandleSecurity == HandleSecurity.OverwriteMapped)
                {
                    // merge the ACLs - we don't want to remove any additional entries that
                    // exists in the List lists, only remove the ones that belong to the 
                    // UAM. From each UAM's entry we shall extract the entity and remove all
                    // entries in the List that behind this entity
                    foreach (AceDeployOptions mapped in aces)
                    {
                        // Entries are matched by entity Id and copied to a list before removal, so
                        // the ACL is not modified while being enumerated.
                        foreach (AccessControlListEntry existing in permissionAcl.Entries.Where(x => x.Entity.Id == mapped.Entity.Id).ToList())
                        {
                            permissionAcl.RemoveEntry(existing);
                        }
                    }
                }
            }
            // adding roles to target item

            // equalize roles among principles
            // create one role map per entity
            List<AceDeployOptions> uniqueAces = new List<AceDeployOptions>();
            Dictionary<SecurityEntity, SecurityRoleCollection> rolesByEntity = new Dictionary<SecurityEntity, SecurityRoleCollection>();

            // Same per-entity merge as in IsSecurityDefinitionNeeded: the first ACE per entity
            // keeps the union of roles.
            foreach (AceDeployOptions ace in aces)
            {
                SecurityRoleCollection roleColl;
                if (!rolesByEntity.TryGetValue(ace.Entity, out roleColl))
                {
                    uniqueAces.Add(ace);

                    roleColl = new SecurityRoleCollection();
                    rolesByEntity[ace.Entity] = roleColl;
                }

                // add new roles to this entity collection
                if (ace.Roles != null)
                {
                    foreach (SecurityRole role in ace.Roles)
                    {
                        if (!roleColl.Contains(role))
                        {
                            roleColl.Add(role);
                        }
                    }
                }
            }

            // associate entity collections
            foreach (AceDeployOptions ace in uniqueAces)
            {
                SecurityRoleCollection roleColl;
                if (rolesByEntity.TryGetValue(ace.Entity, out roleColl))
                {
                    ace.Roles = roleColl;
                }
            }

            //make ace list into dictionary
            Dictionary<SecurityEntity, IGrouping<SecurityEntity, AccessControlListEntry>> existingEntries = null;
            {
                // Built after any clearing or pruning, so removed entries do not block re-adding.
                // It is also built before any additions, so entries added below are not part of
                // it.
                IEnumerable<IGrouping<SecurityEntity, AccessControlListEntry>> query =
                    from ace in permissionAcl
                    group ace by ace.Entity into g
                    select g;

                // Group keys are unique, so each entity maps to all of its remaining entries.
                existingEntries = query.ToDictionary(g => g.Key);
            }


            // Target roles are resolved by name on the nearest non-inheriting ancestor site.
            SPS2003Site site = GetNonInheritingAncestorSite(targetItem);

            // in this part of the algorythm we only care for groups
            foreach (AceDeployOptions mapped in uniqueAces)
            {
                if (mapped.Roles != null && mapped.Roles.Count != 0)
                {
                    // Groups are written first so the non-group pass, which checks coverage
                    // against the live ACL, already sees group entries added here.
                    if (mapped.Entity is Group)
                    {
                        foreach (SecurityRole mappedRole in mapped.Roles)
                        {
                            SecurityRole targetRole = null;
                            // Roles named "!<Create New>!" are skipped and never added here.
                            if (!mappedRole.Name.Equals("!<Create New>!", StringComparison.OrdinalIgnoreCase))
                                // some roles may not exist (for example: Microsoft Read or Microsoft Contribute)
                            {
                                targetRole = this.GetItemSecurityRoleByName(site, mappedRole.Name);

                                if (targetRole != null)
                                {

                                    IGrouping<SecurityEntity, AccessControlListEntry> targetEntries;
                                    // A role is added only if the entity has no entry, or none of
                                    // its entries EqualsOrMore that role.
                                    if (!existingEntries.TryGetValue(mapped.Entity, out targetEntries) || !targetEntries.Any(x => x.EqualsOrMore(targetRole)))
                                    {
                                        changedAcl = true;
                                        // ONLY ADD PERMISION IF ROLE DOES NOT EXIST
                                        permissionAcl.AddEntry(mapped.Entity, targetRole);
                                    }
                                }
                                else
                                {
                                    // A role missing on the site is logged and skipped; the
                                    // entity's other roles are still processed.
                                    Log.WriteLine(LogLevel.Error, this, "Could not find target role for entity '{0}' it will not receive security definitions", mapped.Entity);
                                }
                            }
                        }
                    }
                }
            }

            // main permission definition loop for all non-group entities
            foreach (AceDeployOptions mapped in uniqueAces)
            {
                if (mapped.Roles != null && mapped.Roles.Count != 0)
                {
                    // Non-group entities; with prioritisation on, those whose roles a group in the
                    // current ACL already covers are skipped.
                    if (!(mapped.Entity is Group))
                    {
                        // skip entities whose roles are already covered by one of their groups
                        if (!prioritizeGroups || !CheckGroupsRolesCoverage(permissionAcl, mapped))
                        {
                            foreach (SecurityRole mappedRole in mapped.Roles)
                            {
                                SecurityRole targetRole = null;
                                if (!mappedRole.Name.Equals("!<Create New>!", StringComparison.OrdinalIgnoreCase))
                                    // some roles may not exist (for example: Microsoft Read or Microsoft Contribute)
                                {
                                    // Same resolution and duplicate rule as the group pass.
                                    targetRole = this.GetItemSecurityRoleByName(site, mappedRole.Name);

                                    if (targetRole != null)
                                    {

                                        IGrouping<SecurityEntity, AccessControlListEntry> targetEntries;
                                        if (!existingEntries.TryGetValue(mapped.Entity, out targetEntries) || !targetEntries.Any(x => x.EqualsOrMore(targetRole)))
                                        {
                                            changedAcl = true;
                                            // ONLY ADD PERMISION IF ROLE DOES NOT EXIST
                                            permissionAcl.AddEntry(mapped.Entity, targetRole);
                                        }
                                    }
                                    else
                                    {
                                        // Logged and skipped the same way as for groups.
                                        Log.WriteLine(LogLevel.Error, this, "Could not find target role for entity '{0}' it will not receive security definitions", mapped.Entity);
                                    }
                                }
                            }
                        }
                    }
                }
            }
            // actual commits to SPS infostore are made here.
            if (changedAcl)
            {
                (new ManageSPS2007AccessControlListCommand(targetItem)).Execute();
            }
        }


        /// <summary>
        /// Returns true when some single group in the ACL contains the ACE's entity and has entries
        /// covering every ACE role. Roles are matched by the string form of the first element of
        /// their Value, not by name. An ACE with no roles is covered by any group that contains the
        /// entity.
        /// </summary>
        private static bool CheckGroupsRolesCoverage(IEnumerable<AccessControlListEntry> acl, AceDeployOptions ace)
        {
            Dictionary<SecurityEntity, Dictionary<string, SecurityRole>> aceGroups = new Dictionary<SecurityEntity, Dictionary<string, SecurityRole>>();
            // collect groups that contain ACE's role
            foreach (AccessControlListEntry entry in acl)
            {
                // Only group entries whose group contains the ACE entity are collected, keyed per
                // group.
                if (entry.Entity is Group && ((Group)(entry.Entity)).Contains(ace.Entity))
                {
                    if (!aceGroups.ContainsKey(entry.Entity))
                    {
                        aceGroups[entry.Entity] = new Dictionary<string, SecurityRole>();
                    }
                    // Keyed by the first Value element of the role, so two roles sharing that
                    // element count as one.
                    aceGroups[entry.Entity][entry.Role.Value[0].ToString()] = entry.Role;
                }
            }

            // iterate and identify group coverage of ace roles
            foreach (var item in aceGroups)
            {
                bool rolesCovered = true;
                // One uncovered role rules this group out, and the next group is tried.
                foreach (SecurityRole role in ace.Roles)
                {
                    if (!item.Value.ContainsKey(role.Value[0].ToString()))
                    {
                        rolesCovered = false;
                        break;
                    }
                }

                if (rolesCovered)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// The five repository site roles are compared with == and mapped to -1 through -5 in a
        /// fixed order; any other role keeps its own Id. The context argument is not used.
        /// </summary>
        public override int GetSPRoleID(Type context, SPRole role)
        {
            if (role == SPS2007PermissionRepository.SiteFullControl)
            {
                return -1;
            }

            if (role == SPS2007PermissionRepository.SiteWebDesign)
            {
                return -2;
            }

            if (role == SPS2007PermissionRepository.SiteContribute)
            {
                return -3;
            }

            if (role == SPS2007PermissionRepository.SiteRead)
            {
                return -4;
            }

            if (role == SPS2007PermissionRepository.SiteLimitedAccess)
            {
                return -5;
            }

            return role.Id;
        }

        public override GroupCollection GetDummyGroups(Type context)
        {
            // Built once and cached for every context. It holds the same five site roles, in the
            // order of the ids above.
            if (_dummyWssGroups == null)
            {
                _dummyWssGroups = new GroupCollection(5);
                _dummyWssGroups.Add(SPS2007PermissionRepository.SiteFullControl);
                _dummyWssGroups.Add(SPS2007PermissionRepository.SiteWebDesign);
                _dummyWssGroups.Add(SPS2007PermissionRepository.SiteContribute);
                _dummyWssGroups.Add(SPS2007PermissionRepository.SiteRead);
                _dummyWssGroups.Add(SPS2007PermissionRepository.SiteLimitedAccess);
            }
            return _dummyWssGroups;
        }

        public override void RemoveOldOwnerFromSiteGroups(InfoItem item, SecurityEntity entity)
        {
            // Only root webs keep owner groups here, and a null entity changes nothing.
            if ((entity == null) || !(item is SPS2003RootWss))
            {
                return;
            }

            SecurityEntityCollection securityEntityCollection;

            // Items with no recorded entity collection are left unchanged.
            if (!_itemToSecurityEntities.TryGetValue(item, out securityEntityCollection))
            {
                //if we did not find entity collection,move on
                return;
            }

            // Iterates over a new collection of the groups, so removing the entity from
            // securityEntityCollection inside the loop does not disturb the enumeration.
            foreach (SPGroup group in new SPGroupCollection(securityEntityCollection.GetOfType<SPGroup>()))
            {
                if ((group.Type == Talnelio.Common.SPS2003Handler.Security.GroupType.Owners) && group.Members.Contains(entity))
                {
                    // The entity is removed from each Owners group that contains it, and from the
                    // item's entity collection.
                    group.RemoveEntity(entity);
                    securityEntityCollection.Remove(entity);
                }
            }
        }

        public override void AddNewOwnerToSiteGroups(InfoItem item, SecurityEntity entity)
        {
            if ((entity == null) || !(item is SPS2003RootWss))
            {
                return;
            }

            SecurityEntityCollection securityEntityCollection;

            // Items with no recorded entity collection are left unchanged.
            if (!_itemToSecurityEntities.TryGetValue(item, out securityEntityCollection))
            {
                //if we did not find entity collection,move on
                return;
            }

            foreach (SPGroup group in new SPGroupCollection(securityEntityCollection.GetOfType<SPGroup>()))
            {
                // The entity is added to each Owners group that lacks it; the item's entity
                // collection is not changed here.
                if ((group.Type == Talnelio.Common.SPS2003Handler.Security.GroupType.Owners) && !group.Members.Contains(entity))
                {
                    group.AddEntity(entity);
                }
            }
        }

        public override Type[] GetSupportedEntityTypes(InfoItem item, bool forAcl)
        {
            // Root webs and home areas accept only SPRole entries in ACLs, but users, roles and
            // groups as entities. Other sites accept roles and groups in both cases, and all other
            // items return the shared empty array.
            if (item is SPS2003RootWss || item is SPS2003HomeArea)
            {
                return forAcl
                    ? new Type[] { typeof(SPRole) }
                    : new Type[] { typeof(SPUser), typeof(SPRole), typeof(SPGroup) };
            }
            else if (item is SPS2003Site)
            {
                return new Type[] { typeof(SPRole), typeof(SPGroup) };
            }

            return Talnelio.Common.Collection.EmptyArray<Type>.Instance;
        }

        /// <summary>
        /// Unsupported group types throw. For SPGroup, the candidates are the users and groups of
        /// the item's root site, and the item must be an SPS2003Wss for the cast to succeed. Other
        /// supported types return null.
        /// </summary>
        public override SecurityEntityCollection GetGroupPotentialOwners(InfoItem item, Type groupType)
        {
            if (!this.IsEntityTypeSupportOwner(groupType))
            {
                throw new DEUnexpectedException("groupType");
            }
            else if (groupType == typeof(SPGroup))
            {
                InfoItem webSite = (InfoItem)((SPS2003Wss)item).GetRootSite();

                List<SecurityEntity> siteEntity = (List<SecurityEntity>)this.GetItemSecurityEntities(webSite);
                SecurityEntityCollection supportedOwners = new SecurityEntityCollection(siteEntity.Count);

                foreach (SecurityEntity entity in siteEntity)
                {
                    // Only SharePoint users and groups qualify as owners; other entity kinds on
                    // the site are left out.
                    if (entity is SPUser || entity is SPGroup)
                    {
                        supportedOwners.Add(entity);
                    }
                }

                return supportedOwners;
            }

            return null;
        }

        #endregion
    }
}
