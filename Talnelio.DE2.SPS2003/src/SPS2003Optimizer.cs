/*
 * Prunes, merges and reorders the commit commands waiting in an InfoStore before commit. Optimize
 * walks a copy of the executed-command list once. Per-key dictionaries track the latest surviving
 * command for each property, item, ACL, security entity or list, so a later command can cancel,
 * absorb or be absorbed by an earlier one. The helper methods scan the same copy up to the current
 * command and remove or move entries in the store itself. When the migration API option is on,
 * commands are grouped into packages by the URL of their root list, and a StartMigrationJobCommand
 * is added for each new package. After the main pass, Optimize re-reads the store, moves renames,
 * refreshes creation commands and moves file creations after the commands that create their
 * folders.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Talnelio.Common;
using Talnelio.Common.Commands;
using Talnelio.Common.Security;
using Talnelio.DE2.BusinessLogic;
using Talnelio.DE2.BusinessLogic.Security;
using Talnelio.DE2.Common;
using Talnelio.DE2.SPS2003.Commands.SPOMigration;
using Talnelio.DE2.SPS2003.Security;
using Talnelio.DE2.SPS2003.Utilities;

namespace Talnelio.DE2.SPS2003
{
    /// <summary>
    /// Relies on inherited members called here without qualification (_infoStore, RemoveCommand,
    /// AddCommands, MoveCommand, ContainsCommand, IndexOfExecutedCommand, ClearCommands,
    /// RemoveItemCommandExecuted). Every pass iterates a copy while these members change the store,
    /// so ContainsCommand is checked again before acting on a command taken from a copy.
    /// </summary>
    public class SPS2003Optimizer : CommandsOptimizer
    {
        #region Constructor

        public SPS2003Optimizer(InfoStore infoStore) : base(infoStore) { }
        #endregion

        #region Private Fields
        /// <summary>
        /// Holds the ancestor sequences that GetItemAncestors computes, keyed by the item's parent.
        /// Optimize clears it at the start and at the end, so cached sequences never outlive one
        /// run.
        /// </summary>
        private readonly Dictionary<InfoItem, IEnumerable<InfoItem>> _ancestorsCache = new Dictionary<InfoItem, IEnumerable<InfoItem>>();
        #endregion
        #region Public Functions

        /// <summary>
        /// With isCommitting set, only CommitCommands whose Commit flag is true are considered;
        /// otherwise every executed command is copied. Entries that are not CommitCommands are
        /// never acted on by the main pass.
        /// </summary>
        public void Optimize(bool isCommitting = false)
        {
            _ancestorsCache.Clear();
            // The loop works on this copy because RemoveCommand, MoveCommand and AddCommands
            // change _infoStore.ExecutedCommands while it runs; removed commands stay in the copy
            // and are recognised through ContainsCommand.
            var commands = new List<Command>(_infoStore.ExecutedCommands);

            if (isCommitting)
            {
                commands = commands.Where(c => c is CommitCommand && ((CommitCommand) c).Commit).ToList();
            }

            // Each dictionary maps a key to the newest command still kept for it. Most are filled
            // with Add at the end of the loop, so a superseded entry must be removed first or Add
            // would throw on the duplicate key.
            var modifyPropertyDictionary = new Dictionary<InfoItemProperty, Command>();
            var modifyPropertySetDictionary = new Dictionary<InfoItemProperty, Command>();
            // Maps an item to the ICreateSPS2003ObjectCommand that creates it in this batch;
            // several rules below drop later commands on an item found here.
            var itemStateDictionary = new Dictionary<InfoItem, Command>();
            // Holds UpdateSPS2003FilePropertiesCommand entries keyed by file, so any later update
            // of the same file is dropped.
            var createObjectDictionary = new Dictionary<InfoItem, Command>();
            // Holds RenameSPS2003ItemCommand entries keyed by item, which lets consecutive renames
            // of one item be merged.
            var modifyListsDictionary = new Dictionary<InfoItem, Command>();
            var assignPropertySetDictionary = new Dictionary<InfoItem, Command>();
            var infopathStateDictionary = new Dictionary<InfoItem, Command>();
            var aclDictionary = new Dictionary<AccessControlList, Command>();
            var itemSecurityDictionary = new Dictionary<SecurityEntity, Command>();
            var securitySyncDictionary = new Dictionary<InfoItem, Command>();
            var modifyListPropertiesCommands = new Dictionary<InfoItem, Command>();

            Log.WriteLine(LogLevel.Debug, "SPS2003Optimizer", "Starting optimization of {0} commands", commands.Count);


            int currentCommands = 0;
            // Matches SPO package security commands whose item is a file, or a folder that is not
            // a list, since && binds tighter than ||. The cast to CommitCommand runs before the
            // type test, so the predicate must only receive CommitCommands.
            System.Func<Command, bool> isSPOSecurityCommand = c =>
            {
                InfoItem commitInfoItem = ((CommitCommand)c).CommitInfoItem;
                return c is ISPOMigrationPackageSecurityCommand &&
                       (!(commitInfoItem is SPS2003BaseList) && commitInfoItem is SPS2003Folder || commitInfoItem is SPS2003File);
            };

            // Maps a root list URL to its migration package id, so every migration command under
            // the same list shares one id and one StartMigrationJobCommand.
            var packageIdsByRootList = new Dictionary<string, Guid>();
            
            // Pre-pass that seeds the map from package ids already set on start-job and SPO
            // security commands, so the main pass reuses those ids for their lists instead of
            // choosing new ones.
            if (Options.OptionMigrationApi_IsUsing)
            {
                var startMigrationJobCommands = commands.Where(x => x is StartMigrationJobCommand || isSPOSecurityCommand(x)).ToList();
                foreach (var command in startMigrationJobCommands)
                {
                    InfoItem commitInfoItem = ((CommitCommand)command).CommitInfoItem;

                    // The first non-empty id per URL wins; Guid.Empty means no package has been
                    // set and is skipped. A command implementing ISPOMigrationPackageCommand is
                    // keyed by its own item URL, and an SPO security command by the URL of its
                    // item's root list.
                    if (commitInfoItem is not null && !packageIdsByRootList.Any(x => x.Key == commitInfoItem.Url) &&
                        command is ISPOMigrationPackageCommand sccCommand && sccCommand.PackageId != Guid.Empty)
                    {
                        packageIdsByRootList.Add(commitInfoItem.Url, sccCommand.PackageId);
                    }
                    else if (commitInfoItem is not null && isSPOSecurityCommand(command))
                    {
                        InfoItem itemRootList = InfoItemUtils.GetItemRootList(commitInfoItem);

                        if (!packageIdsByRootList.Any(x => x.Key == itemRootList.Url) &&
                            command is ISPOMigrationPackageSecurityCommand sccCommand1 && sccCommand1.PackageId != Guid.Empty)
                        {
                            packageIdsByRootList.Add(itemRootList.Url, sccCommand1.PackageId);
                        }
                    }
                }
            }

            foreach (Command command in commands)
            {
                // Logs progress on every 50th command; a 120-command run logs at 50 and 100.
                if (++currentCommands % 50 == 0)
                {
                    Log.WriteLine(LogLevel.Debug, "SPS2003Optimizer", "At command {0} out of {1}", currentCommands,
                                  commands.Count);
                }
                // Only CommitCommands go through the rules below; any other executed command stays
                // where it is.
                if (command is CommitCommand)
                {
                    // Drops commands that have no commit item, unless they are deployment-executed
                    // deletes (see CommandIsValid).
                    if (!CommandIsValid((CommitCommand)command))
                    {
                        RemoveCommand((IPersistentCommand)command);
                        continue;
                    }
                    // Skips start-job commands and commands that an earlier step has already
                    // removed from the store, because the copy still lists those.
                    if (command is StartMigrationJobCommand || !ContainsCommand((IPersistentCommand)command))
                    {
                        continue;
                    }
                    // A delete removes earlier commands on the item and below it, and may remove
                    // itself; it then goes on through the checks below, and the registration at
                    // the end skips it once it has been removed.
                    if (command is DeleteItemCommand)
                    {
                        RemoveDeletedItemsFromAllPreviousCommands((DeleteItemCommand)command, commands);
                    }

                    if (command is RenameSPS2003ItemCommand)
                    {
                        InfoItem item = ((RenameSPS2003ItemCommand)command).Item;
                        
                        // Drops a rename when a creation command is recorded for the item, its
                        // last version or its oldest version.
                        if (itemStateDictionary.ContainsKey(item) || itemStateDictionary.ContainsKey(item.LastVersion) || itemStateDictionary.ContainsKey(item.OldestVersion))
                        {
                            RemoveCommand((IPersistentCommand)command);
                            continue;
                        }

                        RenameSPS2003ItemCommand previousRenameCommand = null;
                        if (modifyListsDictionary.ContainsKey(item))
                        {
                            previousRenameCommand = (RenameSPS2003ItemCommand)modifyListsDictionary[item];
                        }

                        // Consecutive renames collapse into one: the new command takes the earlier
                        // OldName and the earlier command is removed. A→B then B→C becomes A→C;
                        // A→B then B→A becomes A→A, which is removed as well.
                        if (previousRenameCommand != null)
                        {
                            ((RenameSPS2003ItemCommand)command).OldName = previousRenameCommand.OldName;

                            RemoveCommand((IPersistentCommand)previousRenameCommand);
                            modifyListsDictionary.Remove(item);
                            if (((RenameSPS2003ItemCommand)command).OldName == ((RenameSPS2003ItemCommand)command).NewName)
                            {
                                RemoveCommand((IPersistentCommand)command);
                                continue;
                            }
                        }
                        // Drops a rename on an item that already has a ModifyListPropertiesCommand
                        // recorded.
                        if (ContainsCommand((IPersistentCommand)command) && modifyListPropertiesCommands.ContainsKey(item))
                        {
                            RemoveCommand((IPersistentCommand)command);
                            continue;
                        }
                    }

                    // A second creation of the same item replaces the first: the earlier creation
                    // command is removed here, and this one is recorded at the end of the loop.
                    if (command is ICreateSPS2003ObjectCommand)
                    {
                        InfoItem createTemporaryItem = ((ICreateSPS2003ObjectCommand)command).CreatedItem;
                        if (itemStateDictionary.TryGetValue(createTemporaryItem, out Command temporaryCommand))
                        {
                            RemoveCommand(temporaryCommand as IPersistentCommand);
                            itemStateDictionary.Remove(createTemporaryItem);
                        }
                    }
                    // Every command counts as a migration command except a
                    // CreateSPS2003FileCommand whose file is an existing item.
                    bool isMigrationCommand = true;
                    if (command is CreateSPS2003FileCommand)
                    {
                        isMigrationCommand = !(command as CreateSPS2003FileCommand).CreatedItem.IsExistingItem;
                    }
                    if (Options.OptionMigrationApi_IsUsing && isMigrationCommand)
                    {
                        if (command is ISPOMigrationPackageCommand || isSPOSecurityCommand(command))
                        {
                            // Package ids are assigned only when the item's root list is an
                            // SPS2003BaseList; other commands keep whatever package state they
                            // had.
                            if (InfoItemUtils.GetItemRootList(((CommitCommand)command).CommitInfoItem) is SPS2003BaseList)
                            {
                                InfoItem itemRootList = InfoItemUtils.GetItemRootList(((CommitCommand)command).CommitInfoItem);

                                Guid packageId;

                                // A root list seen for the first time uses its own Guid as the
                                // package id, or a fresh Guid when that is empty. Later commands
                                // with the same URL reuse it, so two files uploaded to one list
                                // share one id and one job.
                                if (!packageIdsByRootList.ContainsKey(itemRootList.Url))
                                {
                                    packageId = ((SPS2003BaseList)itemRootList).Guid;
                                    if (packageId == Guid.Empty)
                                        packageId = Guid.NewGuid();

                                    packageIdsByRootList.Add(itemRootList.Url, packageId);
                                }
                                else
                                    packageId = packageIdsByRootList[itemRootList.Url];

                                // Only package commands whose Commit flag is set receive the id.
                                // If no executed command is a StartMigrationJobCommand with this
                                // id, one is added for the root list. It goes into the store
                                // through AddCommands and not into the copy, so this loop never
                                // visits it.
                                if (command is ISPOMigrationPackageCommand sccCommand && ((CommitCommand)command).Commit)
                                {
                                    ((ISPOMigrationPackageCommand)command).PackageId = packageId;
                                    if (!_infoStore.ExecutedCommands.Any(x => x is StartMigrationJobCommand && (x as StartMigrationJobCommand).PackageId == packageId))
                                    {
                                        AddCommands(new List<Command>() { new StartMigrationJobCommand(itemRootList) { PackageId = packageId } });
                                    }
                                }

                                // Security commands receive the package id whatever their Commit
                                // flag is, but never cause a job to be added.
                                if (command is ISPOMigrationPackageSecurityCommand sccCommand1)
                                {
                                    ((ISPOMigrationPackageSecurityCommand)command).PackageId = packageId;
                                }
                            }
                        }
                    }
                    if (command is RemovePropertyCommand || command is ModifySPS2003PropertyCommand)
                    {
                        InfoItemProperty infoItemProperty = command is RemovePropertyCommand
                                                                   ? ((RemovePropertyCommand)command).Property
                                                                   : ((ModifySPS2003PropertyCommand)command).InfoItemProperty;
                        // A newer modify or remove of a property supersedes the earlier modify
                        // recorded for the same property, which is removed.
                        if (modifyPropertyDictionary.ContainsKey(infoItemProperty))
                        {
                            IPersistentCommand previousCommand = (IPersistentCommand)modifyPropertyDictionary[infoItemProperty];
                            RemoveCommand(previousCommand);
                            modifyPropertyDictionary.Remove(infoItemProperty);
                        }
                        // A remove that follows a property-set modification of the same property
                        // cancels both: the set command and this remove are dropped. The remove
                        // then still reaches the list check below.
                        if (command is RemovePropertyCommand && modifyPropertySetDictionary.ContainsKey(infoItemProperty))
                        {
                            IPersistentCommand previousCommand =
                                (IPersistentCommand)modifyPropertySetDictionary[infoItemProperty];
                            RemoveCommand(previousCommand);
                            modifyPropertySetDictionary.Remove(infoItemProperty);
                            RemoveCommand((IPersistentCommand)command);
                        }
                        // A property remove is dropped when its list is deleted or already has an
                        // AssignNewPropertySetCommand recorded.
                        if (command is RemovePropertyCommand)
                        {
                            SPS2003BaseList itemList = ((RemovePropertyCommand)command).List;
                            if (itemList.IsDeleted || assignPropertySetDictionary.ContainsKey(itemList))
                            {
                                RemoveCommand((IPersistentCommand)command);
                                continue;
                            }
                        }
                    }
                    // Property-set modifications on a list that neither exists in the store nor is
                    // automatically created are dropped; assign commands below follow the same
                    // rule.
                    if (command is ModifySPS2003PropertySetCommand && !_infoStore.ItemExists(((ModifySPS2003PropertySetCommand)command).List) &&
                        !((ModifySPS2003PropertySetCommand)command).List.IsAutomaticallyCreated)
                    {
                        RemoveCommand((IPersistentCommand)command);
                        continue;
                    }

                    if (command is AssignNewPropertySetCommand)
                    {
                        if (!_infoStore.ItemExists(((AssignNewPropertySetCommand)command).List) && !((AssignNewPropertySetCommand)command).List.IsAutomaticallyCreated)
                        {
                            RemoveCommand((IPersistentCommand)command);
                            continue;
                        }
                        // A surviving assign pulls itself toward the list's first pending file
                        // creation and absorbs earlier assigns and property-set modifications on
                        // that list.
                        UpdateAssignPropertySetAffectedCommands((AssignNewPropertySetCommand)command, commands);
                    }

                    // Only the first InfoPath template creation per list survives; any later one
                    // for the same list is dropped.
                    if (command is CreateInfoPathTemplatesCommand && infopathStateDictionary.ContainsKey(((CreateInfoPathTemplatesCommand)command).List))
                    {
                        RemoveCommand((IPersistentCommand)command);
                        continue;
                    }
                    if (command is AssignColumnSetToListCommand)
                    {
                        // A column-set assignment aborts the whole optimization with
                        // NotSupportedException.
                        throw new NotSupportedException("AssignColumnSetToListCommand");
                    }
                    if (command is ModifyListPropertiesCommand)
                    {
                        // Earlier list-property modifications on the same list are removed. The
                        // dictionary entry is cleared so that the Add at the end can record this
                        // command without a duplicate key.
                        RemovePreviouseModifyListPropertiesCommands((ModifyListPropertiesCommand)command, commands);
                        if (modifyListPropertiesCommands.ContainsKey(((ModifyListPropertiesCommand)command).List))
                        {
                            modifyListPropertiesCommands.Remove(((ModifyListPropertiesCommand)command).List);
                        }
                    }
                    // Folder and site property modifications collapse the same way, keeping only
                    // the newest, without using a dictionary.
                    if (command is ModifyFolderPropertiesCommand)
                    {
                        RemovePreviouseModifyFolderPropertiesCommands((ModifyFolderPropertiesCommand)command, commands);
                    }
                    if (command is ModifySitePropertiesCommand)
                    {
                        RemovePreviouseModifySitePropertiesCommands((ModifySitePropertiesCommand)command, commands);
                    }
                    if (command is UpdateSPS2003FilePropertiesCommand)
                    {
                        SPS2003File spsFile = ((UpdateSPS2003FilePropertiesCommand)command).File;

                        // Drops a file-property update when the file is created in this batch or
                        // already has an update recorded, so at most one update per file survives
                        // and it is the first one.
                        if (itemStateDictionary.ContainsKey(spsFile) || createObjectDictionary.ContainsKey(spsFile))
                        {
                            RemoveCommand((IPersistentCommand)command);
                            continue;
                        }
                    }

                    // For stores other than SPS2013, the SPS2007 role and ACL commands are
                    // collapsed; for SPS2013 stores, ManageAccessControlListCommand is.
                    if (_infoStore.InfoStoreType != InfoStoreType.SPS2013)
                    {
                        if (command is UpdateSPS2007SecurityRolesCommand)
                        {
                            InfoItem commitInfoItem = ((UpdateSPS2007SecurityRolesCommand)command).CommitInfoItem;
                            IPersistentCommand previousCommand = null;
                            // Keeps only the newest role sync for each item; after removing an
                            // earlier one, this sync is itself dropped when the item is created in
                            // this batch.
                            if (securitySyncDictionary.ContainsKey(commitInfoItem))
                            {
                                previousCommand = (IPersistentCommand)securitySyncDictionary[commitInfoItem];
                            }
                            if (previousCommand != null)
                            {
                                RemoveCommand(previousCommand);
                                securitySyncDictionary.Remove(commitInfoItem);
                            }

                            IPersistentCommand itemStateCommand = null;
                            if (itemStateDictionary.ContainsKey(commitInfoItem))
                            {
                                itemStateCommand = (IPersistentCommand)itemStateDictionary[commitInfoItem];
                            }
                            if (itemStateCommand != null)
                            {
                                RemoveCommand((IPersistentCommand)command);
                                continue;
                            }
                        }
                        if (command is ManageSPS2007AccessControlListCommand)
                        {
                            // Drops ACL management on an item without an ACL; otherwise an earlier
                            // command for the same ACL object is removed and this one replaces it.
                            if (!((ManageSPS2007AccessControlListCommand)command).InfoItem.HasACL)
                            {
                                RemoveCommand((IPersistentCommand)command);
                                continue;
                            }
                            AccessControlList acl = ((ManageSPS2007AccessControlListCommand)command).ACL;
                            IPersistentCommand previousCommand = null;
                            if (aclDictionary.ContainsKey(acl))
                            {
                                previousCommand = (IPersistentCommand)aclDictionary[acl];
                            }
                            if (previousCommand != null)
                            {
                                RemoveCommand(previousCommand);
                                aclDictionary.Remove(acl);
                            }
                        }
                    }
                    else
                    {
                        if (command is ManageAccessControlListCommand)
                        {
                            // Same ACL replacement as above, and the command is dropped outright
                            // when its item is created in this batch.
                            AccessControlList acl = ((ManageAccessControlListCommand)command).ACL;
                            IPersistentCommand previousCommand = null;
                            if (aclDictionary.ContainsKey(acl))
                            {
                                previousCommand = (IPersistentCommand)aclDictionary[acl];
                            }
                            if (previousCommand != null)
                            {
                                RemoveCommand(previousCommand);
                                aclDictionary.Remove(acl);
                            }

                            InfoItem infoItem = ((ManageAccessControlListCommand)command).InfoItem;
                            IPersistentCommand createItemCommand = null;
                            if (itemStateDictionary.ContainsKey(infoItem))
                            {
                                createItemCommand = (IPersistentCommand)itemStateDictionary[infoItem];
                            }
                            if (createItemCommand != null)
                            {
                                RemoveCommand((IPersistentCommand)command);
                                continue;
                            }
                        }
                    }
                    // A security-entity command is dropped when every one of its target items is
                    // either deleted or created in this batch.
                    if (command is CommitItemSecurityEntityCommand)
                    {
                        SecurityEntity securityEntity = ((CommitItemSecurityEntityCommand)command).SecurityEntity;

                        List<InfoItem> items;
                        bool SecurityEntityHasACreateCommand = true;

                        // A root-site group targets its original sites and starts with the flag
                        // false, so the rule below never drops it.
                        if (command is CreateGroupInRootSiteCommand)
                        {
                            items = new List<InfoItem>(((CreateGroupInRootSiteCommand)command).OriginalSites.Count);
                            foreach (SPS2003Wss itemWss in ((CreateGroupInRootSiteCommand)command).OriginalSites)
                            {
                                items.Add(itemWss);
                            }
                            SecurityEntityHasACreateCommand = false;
                        }
                        else
                        {
                            items = new List<InfoItem>(1);
                            InfoItem item = ((InfoItemCommand)((CommitItemSecurityEntityCommand)command)).Item;
                            items.Add(item);
                        }

                        foreach (InfoItem item in items)
                        {
                            IPersistentCommand itemStateCommand = null;
                            if (itemStateDictionary.ContainsKey(item))
                            {
                                itemStateCommand = (IPersistentCommand)itemStateDictionary[item];
                            }
                            // One live target without a creation command keeps the command. With
                            // sites S1 (created here) and S2 (existing), S2 clears the flag and
                            // the command stays.
                            if (!item.IsDeleted && (itemStateCommand == null))
                            {
                                SecurityEntityHasACreateCommand = false;
                                break;
                            }
                        }

                        if (SecurityEntityHasACreateCommand)
                        {
                            RemoveCommand((IPersistentCommand)command);
                            continue;
                        }

                        IPersistentCommand previousCommand = null;
                        if (itemSecurityDictionary.ContainsKey(securityEntity))
                        {
                            previousCommand = (IPersistentCommand)itemSecurityDictionary[securityEntity];
                        }
                        // Pairs this command with the previous one recorded for the same security
                        // entity.
                        if (previousCommand != null)
                        {
                            // A remove after a create, either CreateItemGroupCommand or
                            // CreateGroupInRootSiteCommand, cancels both commands; a remove after
                            // any other command removes only the earlier one.
                            if (command is RemoveItemSecurityEntityCommand)
                            {
                                RemoveCommand(previousCommand);
                                itemSecurityDictionary.Remove(securityEntity);

                                if (previousCommand is CreateItemGroupCommand)
                                {
                                    RemoveCommand((IPersistentCommand)command);
                                    continue;
                                }
                                if (previousCommand is CreateGroupInRootSiteCommand)
                                {
                                    RemoveCommand((IPersistentCommand)command);
                                    continue;
                                }
                            }
                            // A modify after a create is dropped, and a modify after a modify
                            // removes the earlier one and keeps the newer.
                            if (command is ModifyItemGroupCommand)
                            {
                                if (previousCommand is CreateItemGroupCommand)
                                {
                                    RemoveCommand((IPersistentCommand)command);
                                    continue;
                                }
                                else if (previousCommand is ModifyItemGroupCommand)
                                {
                                    RemoveCommand(previousCommand);
                                    itemSecurityDictionary.Remove(securityEntity);
                                }
                                else if (previousCommand is CreateGroupInRootSiteCommand)
                                {
                                    RemoveCommand((IPersistentCommand)command);
                                    continue;
                                }
                            }
                        }
                    }

                    // Breaking and creating security inheritance logic

                    if (command is BreakSecurityInheritanceCommand || command is CreateSecurityInheritanceCommand)
                    {
                        InfoItem item = ((CommitItemCommand)command).Item;

                        // An inheritance restore on any item, or an inheritance break on a site,
                        // is dropped when the item is created in this batch; a dropped restore
                        // still clears the earlier security commands on the item.
                        if (command is CreateSecurityInheritanceCommand || item is SPS2003Site)
                        {
                            IPersistentCommand itemStateCommand = null;
                            if (itemStateDictionary.ContainsKey(item))
                            {
                                itemStateCommand = (IPersistentCommand)itemStateDictionary[item];
                            }
                            if (itemStateCommand != null)
                            {
                                RemoveCommand((IPersistentCommand)command);
                                if (command is CreateSecurityInheritanceCommand)
                                {
                                    RemoveAllSecurityEntityAndACLPreviousCommands((CommitItemCommand)command, commands);
                                }
                                continue;
                            }
                        }
                        // A restore makes earlier ACL and security commands on the item (and, for
                        // a site, on its direct lists) redundant, and cancels with a matching
                        // earlier break.
                        if (command is CreateSecurityInheritanceCommand)
                        {
                            RemoveAllSecurityEntityAndACLPreviousCommands((CommitItemCommand)command, commands);
                        }
                    }
                    // Only surviving commands are registered. The else-if chain puts each command
                    // into at most one dictionary, chosen by the first type that matches in this
                    // order.
                    if (ContainsCommand((IPersistentCommand)command))
                    {
                        if (command is UpdateSPS2003FilePropertiesCommand)
                        {
                            createObjectDictionary.Add(((UpdateSPS2003FilePropertiesCommand)command).File, command);
                        }
                        else if (command is ModifySPS2003PropertyCommand)
                        {
                            modifyPropertyDictionary.Add(((ModifySPS2003PropertyCommand)command).InfoItemProperty, command);
                        }
                        else if (command is ModifySPS2003PropertySetCommand)
                        {
                            // Keyed by the first property of the set, so InfoItemProperties must
                            // not be empty; the indexer lets a later set overwrite the entry.
                            modifyPropertySetDictionary[((ModifySPS2003PropertySetCommand)command).InfoItemProperties[0]] = command;
                        }
                        else if (command is RenameSPS2003ItemCommand)
                        {
                            modifyListsDictionary.Add(((RenameSPS2003ItemCommand)command).Item, command);
                        }
                        else if (command is AssignNewPropertySetCommand)
                        {
                            assignPropertySetDictionary[((AssignNewPropertySetCommand)command).List] = command;
                        }
                        else if (command is CreateInfoPathTemplatesCommand)
                        {
                            infopathStateDictionary[((CreateInfoPathTemplatesCommand)command).List] = command;
                        }
                        else if (command is ICreateSPS2003ObjectCommand)
                        {
                            itemStateDictionary.Add(((ICreateSPS2003ObjectCommand)command).CreatedItem, command);
                        }
                        else if (command is ManageAccessControlListCommand)
                        {
                            aclDictionary.Add(((ManageAccessControlListCommand)command).ACL, command);
                        }
                        else if (command is CommitItemSecurityEntityCommand)
                        {
                            itemSecurityDictionary.Add(((CommitItemSecurityEntityCommand)command).SecurityEntity, command);
                        }
                        else if (command is UpdateSPS2007SecurityRolesCommand)
                        {
                            securitySyncDictionary.Add(((UpdateSPS2007SecurityRolesCommand)command).CommitInfoItem, command);
                        }
                        else if (command is ModifyListPropertiesCommand)
                        {
                            modifyListPropertiesCommands.Add(((ModifyListPropertiesCommand)command).List, command);
                        }
                    }
                }
            }
            // Handle rename commands
            commands = new List<Command>(_infoStore.ExecutedCommands);
            
            // Works on a fresh copy, because the first pass removed, moved and added commands in
            // the store.
            Log.WriteLine(LogLevel.Debug, "SPS2003Optimizer", "Handling rename commands");
            foreach (Command command in commands)
            {
                if (command is RenameSPS2003ItemCommand)
                {
                    // Each surviving rename is moved to the earliest earlier command on its item
                    // or on a descendant.
                    MoveRenameCommandBeforeAllCommandsOnItemAndDescendants((RenameSPS2003ItemCommand)command, commands);
                }
            }
            // Refresh commands
            commands = new List<Command>(_infoStore.ExecutedCommands);
            Log.WriteLine(LogLevel.Debug, "SPS2003Optimizer", "Refreshing creation commands");
            foreach (Command command in commands)
            {
                // A creation command's change is written back with ModifyCommandExecuted only when
                // Refresh returns true.
                if (command is ICreateSPS2003ObjectCommand && ((ICreateSPS2003ObjectCommand)command).Refresh())
                {
                    _infoStore.ModifyCommandExecuted((IPersistentCommand)command);
                }
            }
            // Move CreateFile commands after CreateParentFolder command.
            MoveCreateFileCommandsAfterCreateParentFolderCommand(commands);
            Log.WriteLine(LogLevel.Debug, "SPS2003Optimizer", "Optimize completed");

            // Cleared again so that no cached ancestor sequence is kept after the run.
            _ancestorsCache.Clear();
        }

        /// <summary>
        /// True only when exactly one site is given and the entity's Uid equals, ignoring case,
        /// that site's associated member, owner or visitor group. An empty list, two or more sites,
        /// or a null site all return false.
        /// </summary>
        private static bool IsAssociatedGroup(SecurityEntity entity, IList<SPS2003Wss> items)
        {
            if (items.Count == 1)
            {
                SPS2003Wss wss = items[0];
                if (wss != null)
                {
                    if (string.Compare(wss.AssociateMemberGroup, entity.Uid, true) == 0 ||
                        string.Compare(wss.AssociateOwnerGroup, entity.Uid, true) == 0 ||
                        string.Compare(wss.AssociateVisitorGroup, entity.Uid, true) == 0)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Rebuilds the store in a fixed order of CommitCommandType: AddSystem, Delete, Add,
        /// UpdateState, Update, Rename, CreateTenant, CreateSecurityGroup, then CreateDocument with
        /// SetUri, then ModifyList, ModifyItem, ModifyFolder and ModifySite. Order inside each
        /// group is kept.
        /// </summary>
        protected void OrderCommands()
        {
            List<Command> systemCommands = new List<Command>();
            List<Command> updateCommands = new List<Command>();
            List<Command> deleteCommands = new List<Command>();
            List<Command> createCommands = new List<Command>();
            List<Command> renameCommands = new List<Command>();
            List<Command> changeStateCommands = new List<Command>();
            List<Command> modifyListsCommands = new List<Command>();
            List<Command> modifyFoldersCommands = new List<Command>();
            List<Command> modifyListItemsCommands = new List<Command>();
            List<Command> createTenantCommands = new List<Command>();
            List<Command> createGroupCommands = new List<Command>();
            List<Command> modifyItemProperties = new List<Command>();
            List<Command> createDocumentCommands = new List<Command>();

            // The foreach casts every entry to CommitCommand, so the store must hold only
            // CommitCommands. An unknown CommandType throws DEUnexpectedException before
            // ClearCommands, leaving the store as it was.
            foreach (CommitCommand command in _infoStore.ExecutedCommands)
            {
                if (command.CommandType == CommitCommandType.AddSystem)
                {
                    systemCommands.Add(command);
                }
                else if (command.CommandType == CommitCommandType.Add)
                {
                    updateCommands.Add(command);
                }
                else if (command.CommandType == CommitCommandType.Delete)
                {
                    deleteCommands.Add(command);
                }
                else if (command.CommandType == CommitCommandType.Update)
                {
                    createCommands.Add(command);
                }
                else if (command.CommandType == CommitCommandType.Rename)
                {
                    renameCommands.Add(command);
                }
                else if (command.CommandType == CommitCommandType.UpdateState)
                {
                    changeStateCommands.Add(command);
                }
                else if (command.CommandType == CommitCommandType.CreateTenant)
                {
                    createTenantCommands.Add(command);
                }
                else if (command.CommandType == CommitCommandType.CreateSecurityGroup)
                {
                    createGroupCommands.Add(command);
                }
                else if (command.CommandType == CommitCommandType.ModifySite)
                {
                    modifyListsCommands.Add(command);
                }
                else if (command.CommandType == CommitCommandType.ModifyFolder)
                {
                    modifyFoldersCommands.Add(command);
                }
                else if (command.CommandType == CommitCommandType.ModifyList)
                {
                    modifyListItemsCommands.Add(command);
                }
                else if (command.CommandType == CommitCommandType.ModifyItem)
                {
                    modifyItemProperties.Add(command);
                }
                else if (command.CommandType == CommitCommandType.CreateDocument)
                {
                    createDocumentCommands.Add(command);
                }
                else if (command.CommandType == CommitCommandType.SetUri)
                {
                    createDocumentCommands.Add(command);
                }
                else
                {
                    throw new DEUnexpectedException("CommandType");
                }
            }

            ClearCommands();

            AddCommands(systemCommands);
            AddCommands(deleteCommands);
            AddCommands(updateCommands);
            AddCommands(changeStateCommands);
            AddCommands(createCommands);
            AddCommands(renameCommands);
            AddCommands(createTenantCommands);
            AddCommands(createGroupCommands);

            // Document uploads are reordered first, so that discussion posts follow their parents.
            OrderUploadCommands(createDocumentCommands);
            AddCommands(createDocumentCommands);

            AddCommands(modifyListItemsCommands);
            AddCommands(modifyItemProperties);
            AddCommands(modifyFoldersCommands);
            AddCommands(modifyListsCommands);

        }

        /// <summary>
        /// Reorders the given list in place: non-discussion uploads keep their order and come
        /// first, followed by discussion posts ordered so that each reply comes after its parent
        /// post.
        /// </summary>
        protected void OrderUploadCommands(List<Command> uploadCommands)
        {
            List<Command> filteredComands = new List<Command>();
            List<Command> commands = new List<Command>();
            foreach (Command command in uploadCommands)
            {
                if (!(command is CreateSPS2003FileCommand))
                {
                    commands.Add(command);
                }
                else
                {
                    CreateSPS2003FileCommand commandFile = (CreateSPS2003FileCommand)command;

                    SPS2003BaseList parentList = commandFile.NewFile.GetParentList();

                    // A discussion post is a file creation in an SPS2003List whose ServerTemplate
                    // is the DiscussionBoard template and whose file has an "Ordering" property.
                    if (parentList is SPS2003List && parentList.ServerTemplate == (int)Talnelio.Common.SPS2003Handler.SPListTemplateType.DiscussionBoard && commandFile.NewFile.PropertySet["Ordering"] != null)
                    { // Discussion list
                        filteredComands.Add(command);
                    }
                    else
                    {
                        commands.Add(command);
                    }

                }
            }

            // With no discussion posts, the caller's list is left unchanged.
            if (filteredComands.Count == 0)
            {
                return;
            }

            List<Command> orderedCommands = new List<Command>();
            Dictionary<SPS2003File, Command> commitedPosts = new Dictionary<SPS2003File, Command>();

            List<Command> currentItems = filteredComands;
            // Each pass places the posts that have no parent item, or whose parent post has
            // already been placed. commitedPosts is updated during the pass, so a reply listed
            // after its parent is placed in the same pass. From A (top), C (reply to B), B (reply
            // to A), pass 1 places A and B, and pass 2 places C.
            while (currentItems.Count > 0)
            {

                int lastNumber = orderedCommands.Count;

                List<Command> newcommands = currentItems;
                currentItems = new List<Command>();

                foreach (CreateSPS2003FileCommand command in newcommands)
                {
                    if (command.NewFile.ParentItem == null ||
                        (command.NewFile.ParentItem is SPS2003File parentPost && commitedPosts.ContainsKey(parentPost)))
                    {
                        orderedCommands.Add(command);
                        commitedPosts[command.NewFile] = command;
                    }
                    else
                    {
                        currentItems.Add(command);
                    }
                }

                // A pass that places nothing means the remaining posts have parents outside the
                // set, or parents that are not files. They are appended in their original order
                // and the loop ends, so every pass either makes progress or stops.
                if (lastNumber == orderedCommands.Count)
                {
                    foreach (CreateSPS2003FileCommand command in filteredComands)
                    {
                        if (!orderedCommands.Contains(command))
                        {
                            orderedCommands.Add(command);
                        }
                    }
                    break;
                }

            }

            // Writes back into the caller's list: the other commands first, then the ordered
            // posts.
            uploadCommands.Clear();
            uploadCommands.AddRange(commands);
            uploadCommands.AddRange(orderedCommands);
        }

        protected bool CommandIsValid(CommitCommand cmd)
        {
            // A command is valid when it has a commit item, or when it is a delete already
            // executed by deployment.
            return cmd.CommitInfoItem != null || cmd.DeploymentExecutedDeleteCommand;
        }

        /// <summary>
        /// Walks backward from the current restore over surviving commands. For the sequence
        /// Break(X), ACL(X), Restore(X), the walk removes ACL(X), then finds Break(X) and removes
        /// both it and the restore, leaving nothing.
        /// </summary>
        protected void RemoveAllSecurityEntityAndACLPreviousCommands(CommitItemCommand currentCommand, List<Command> allCommands)
        {
            InfoItem currentItem = currentCommand.Item;
            // When the current command is not in the list, IndexOf gives -1 and the loop does not
            // run.
            int currentCommandIndex = allCommands.IndexOf(currentCommand);
            for (int i = currentCommandIndex - 1; i >= 0; i--)
            {
                Command command = allCommands[i];
                if (ContainsCommand((IPersistentCommand)command))
                {
                    // The nearest surviving break on the same item cancels with this restore; both
                    // are removed and the walk stops, so commands before that break are kept.
                    if (command is BreakSecurityInheritanceCommand &&
                        ((BreakSecurityInheritanceCommand)command).Item == ((InfoItemCommand)currentCommand).Item)
                    {
                        RemoveCommand((IPersistentCommand)command);
                        RemoveCommand((IPersistentCommand)currentCommand);
                        return;
                    }
                    if (command is CommitCommand && command is IPersistentCommand)
                    {
                        // ACL, security-entity, restore (except root-site group) and break
                        // commands are removed when they target the same item, or, when the
                        // current item is a site, a list directly under that site.
                        if (command is ManageAccessControlListCommand || command is CommitItemSecurityEntityCommand
                            || (((command is CreateSecurityInheritanceCommand) && !(command is CreateGroupInRootSiteCommand)) ||
                                command is BreakSecurityInheritanceCommand)
                            )
                        {
                            InfoItem commandItem = ((InfoItemCommand)((CommitItemCommand)command)).Item;
                            bool commandItemShouldBeRemoved = false;
                            if (currentItem == commandItem)
                            {
                                commandItemShouldBeRemoved = true;
                            }
                            else if (currentItem is SPS2003Site && commandItem is SPS2003BaseList && commandItem.Parent == currentItem)
                            {
                                commandItemShouldBeRemoved = true;
                            }
                            if (commandItemShouldBeRemoved)
                            {
                                RemoveCommand((IPersistentCommand)command);
                            }
                        }
                    }
                }
            }
        }

        protected void RemoveDeletedItemsFromAllPreviousCommands(DeleteItemCommand currentCommand, List<Command> allCommands)
        {
            List<InfoItem> deletedItems = new List<InfoItem>();
            InfoItem currentItem = currentCommand.Item;

            // A deployment-executed delete without an item has nothing to match, so it returns at
            // once.
            if (currentItem == null && currentCommand.DeploymentExecutedDeleteCommand)
                return;

            // The item counts as a message when it is a file whose parent list has the
            // DiscussionBoard base type.
            bool isMessage = (currentItem is SPS2003File && ((SPS2003File)currentItem).GetParentList().BaseType == (int)Talnelio.Common.SPS2003Handler.SPBaseType.DiscussionBoard);
            bool itemExists = ((SPS2003InfoStore)currentItem.InfoStore).ExistsInSPS2003(currentItem);

            // For a message not present on the server, or a top-level post, every other command on
            // replies beneath it is removed, including commands that come after the delete.
            if (isMessage)
            {
                // handle delete of all replies under deleted item.
                if ((!itemExists) || ((SPS2003File)currentItem).ParentItem == null)
                {
                    RemoveAllCommandsForSubReplies(allCommands, currentItem, currentCommand);
                }
            }
            // Only commands before the delete are examined; the loop stops when it reaches the
            // delete itself.
            foreach (Command command in allCommands)
            {
                if (command is CommitCommand)
                {
                    if (!(command is IPersistentCommand))
                    {
                        continue;
                    }
                    // IMPORTANT: Don't remove commands of the current command.
                    if (command == currentCommand)
                    {
                        break;
                    }
                    if (ContainsCommand((IPersistentCommand)command))
                    {
                        // A command is removed when any version of its item is the deleted item or
                        // lies beneath it. Only creation commands for exactly the deleted item are
                        // recorded. For Create(F), Modify(F), Delete(F), both earlier commands are
                        // removed and F is recorded.
                        foreach (InfoItem versionOrPart in ((CommitCommand)command).CommitInfoItem.Versions)
                        {
                            if (((CommitCommand)currentCommand).CommitInfoItem == versionOrPart ||
                                IsCommandRefersToAncestor(currentCommand, versionOrPart))
                            {
                                RemoveCommand((IPersistentCommand)command);
                                if ((command is ICreateSPS2003ObjectCommand) && ((CommitCommand)currentCommand).CommitInfoItem == versionOrPart)
                                {
                                    deletedItems.Add(versionOrPart);
                                }
                                break;
                            }
                        }
                        if (command is CreateGroupInRootSiteCommand && ContainsCommand((IPersistentCommand)command))
                        {
                            // A surviving root-site group loses each original site, and each later
                            // version reached through NextVersion, that is the deleted item or
                            // lies beneath it, and the change is stored. The associated flag is
                            // computed before this pruning, so a group tied to its single site is
                            // removed once that site is gone.
                            IList<SPS2003Wss> originalSites = new List<SPS2003Wss>(((CreateGroupInRootSiteCommand)command).OriginalSites);
                            bool associatedGroup = IsAssociatedGroup(((CreateGroupInRootSiteCommand)command).SecurityEntity, originalSites);
                            foreach (SPS2003Wss originalSite in originalSites)
                            {
                                for (InfoItem wss = originalSite; wss != null; wss = wss.NextVersion)
                                {
                                    if (((CommitCommand)currentCommand).CommitInfoItem == wss || IsCommandRefersToAncestor(currentCommand, wss))
                                    {
                                        ((CreateGroupInRootSiteCommand)command).OriginalSites.Remove(wss as SPS2003Wss);
                                        _infoStore.ModifyCommandExecuted((IPersistentCommand)command);
                                    }
                                }
                            }
                            if (associatedGroup && ((CreateGroupInRootSiteCommand)command).OriginalSites.Count == 0)
                            {
                                RemoveCommand((IPersistentCommand)command);
                            }
                        }
                    }
                }
            }

            // When the deleted item was created in this batch, its creation was removed above, and
            // the delete is removed as well.
            bool removeDeleteItemCommand = true;
            if (!deletedItems.Contains(((CommitCommand)currentCommand).CommitInfoItem))
            {
                removeDeleteItemCommand = false;
            }
            if (removeDeleteItemCommand)
            {
                RemoveCommand((IPersistentCommand)currentCommand);
            }
            else
            {
                foreach (InfoItem deleteItem in deletedItems)
                {
                    if (((CommitCommand)currentCommand).CommitInfoItem == deleteItem)
                    {
                        RemoveItemCommandExecuted(deleteItem, (IPersistentCommand)currentCommand);
                        RemoveCommand((IPersistentCommand)currentCommand);
                    }
                }
            }
        }

        /// <summary>
        /// Removes every other surviving commit command whose item is a file beneath the deleted
        /// item in the ParentItem chain. It scans the whole list, not only the commands before the
        /// delete.
        /// </summary>
        protected void RemoveAllCommandsForSubReplies(List<Command> allCommands, InfoItem itemBeingDeleted, Command currentCommand)
        {
            foreach (Command command in allCommands)
            {
                if (command is CommitCommand)
                {
                    if (!(command is IPersistentCommand))
                        continue;

                    if ((command != currentCommand) && ContainsCommand((IPersistentCommand)command))
                    {
                        if (IsItemParentOfAnyItemsInCommand((CommitCommand)command, itemBeingDeleted))
                        {
                            RemoveCommand((IPersistentCommand)command);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Scans the commands before the assign, stopping at it. The first pending file creation in
        /// the list moves the assign to that command's current index; an earlier assign on the same
        /// list also moves it to that assign's index and is then removed; earlier property-set
        /// modifications on the list are removed.
        /// </summary>
        protected void UpdateAssignPropertySetAffectedCommands(AssignNewPropertySetCommand currentCommand, List<Command> allCommands)
        {
            bool createCommandWasFound = false;
            foreach (Command command in allCommands)
            {
                if (command == currentCommand)
                {
                    return;
                }
                if (ContainsCommand((IPersistentCommand)command))
                {
                    SPS2003BaseList list = currentCommand.List;

                    // Only the first matching file creation moves the assign; after that the flag
                    // skips this branch, and later file creations match no other branch.
                    if (command is CreateSPS2003FileCommand && !createCommandWasFound)
                    {
                        if (((CreateSPS2003FileCommand)command).NewFile.GetParentList() == list)
                        {
                            MoveCommand(currentCommand, IndexOfExecutedCommand((IPersistentCommand)command));
                            createCommandWasFound = true;
                        }
                    }
                    else if (command is AssignNewPropertySetCommand && ((AssignNewPropertySetCommand)command).List == list)
                    {
                        MoveCommand(currentCommand, IndexOfExecutedCommand((IPersistentCommand)command));
                        RemoveCommand((IPersistentCommand)command);
                    }
                    else if (command is ModifySPS2003PropertySetCommand && ((ModifySPS2003PropertySetCommand)command).List == list)
                    {
                        RemoveCommand((IPersistentCommand)command);
                    }
                }
            }
        }

        /// <summary>
        /// Moves the rename to the current index of the earliest surviving command before it that
        /// acts on the renamed item or a descendant. Nothing moves when the item is null or no such
        /// command exists.
        /// </summary>
        protected void MoveRenameCommandBeforeAllCommandsOnItemAndDescendants(RenameSPS2003ItemCommand currentCommand, List<Command> allCommands)
        {
            InfoItem renameItem = currentCommand.Item;
            if (renameItem == null)
                return;

            Command lastCommandVersionItem = null;
            foreach (Command command in allCommands)
            {
                if (command is CommitCommand)
                {
                    if (!(command is IPersistentCommand))
                        continue;

                    if (command == currentCommand)
                    {
                        break;
                    }
                    if (ContainsCommand((IPersistentCommand)command))
                    {
                        InfoItem item = ((CommitCommand)command).CommitInfoItem;
                        if (item.IsDescendantOf(renameItem) || (item == renameItem))
                        {
                            lastCommandVersionItem = command;
                        }
                        // The loop stops at the first match, so the earliest such command is
                        // chosen.
                        if (lastCommandVersionItem != null)
                        {
                            break;
                        }
                    }
                }
            }
            if (lastCommandVersionItem != null)
            {
                MoveCommand(currentCommand, IndexOfExecutedCommand((IPersistentCommand)lastCommandVersionItem));
            }
        }

        /// <summary>
        /// Makes file uploads follow the creation of their target container. It first indexes the
        /// commands that create folders, document libraries, webs and areas, then pairs each file
        /// creation with the command that creates its folder or enclosing site, and moves the file
        /// creation just after that command.
        /// </summary>
        private void MoveCreateFileCommandsAfterCreateParentFolderCommand(IList<Command> allCommands)
        {
            var foldersCommandIndexes = new Dictionary<InfoItem, int>();
            var foldersCommands = new Dictionary<InfoItem, Command>();

            var webCommandIndexes = new Dictionary<InfoItem, int>();
            var webCommands = new Dictionary<InfoItem, Command>();

            // Records each creation command against the container it creates, together with its
            // position in the copy; a second creation of the same container would make Add throw.
            for (int idx = 0; idx < allCommands.Count; idx++)
            {
                Command command = allCommands[idx];
                if (!ContainsCommand((IPersistentCommand)command))
                    continue;

                if (command is CreateSPS2003DocumentLibraryCommand || command is CreateSPS2003FolderCommand)
                {
                    var folder = command is CreateSPS2003DocumentLibraryCommand
                        ? ((CreateSPS2003DocumentLibraryCommand) command).NewDocumentLibrary
                        : ((CreateSPS2003FolderCommand) command).NewFolder;
                    foldersCommandIndexes.Add(folder, idx);
                    foldersCommands.Add(folder, command);
                }
                else if (command is CreateSPS2003WssCommand || command is CreateSPS2003AreaCommand)
                {
                    SPS2003Site wss = command is CreateSPS2003AreaCommand
                        ? (SPS2003Site)((CreateSPS2003AreaCommand) command).NewArea
                        : ((CreateSPS2003WssCommand) command).NewWss;
                    webCommandIndexes.Add(wss, idx);
                    webCommands.Add(wss, command);
                }
            }

            var commandToCommandIndexCommand = new Dictionary<Command, Command>();
            for (int idx = 0; idx < allCommands.Count; idx++)
            {
                Command command = allCommands[idx];
                if (!ContainsCommand((IPersistentCommand)command) || !(command is CreateSPS2003FileCommand))
                {
                    continue;
                }
                var parentFolder = ((CreateSPS2003FileCommand) command).TargetFolder;
                int newCommandIndex = -1;
                Command indexCommand = null;
                // Only files whose target folder does not yet exist on the server are considered.
                // The folder's own creation command is preferred; otherwise the walk up Parent
                // finds the nearest SPS2003Site and uses that site's creation command, if there is
                // one.
                if (!((SPS2003InfoStore)_infoStore).ExistsInSPS2003(parentFolder))
                {
                    if (foldersCommandIndexes.ContainsKey(parentFolder))
                    {
                        newCommandIndex = foldersCommandIndexes[parentFolder];
                        indexCommand = foldersCommands[parentFolder];
                    }
                    else
                    {
                        InfoItem parent = parentFolder.Parent;
                        while (!(parent is SPS2003Site) && parent != null)
                        {
                            parent = parent.Parent;
                        }
                        if (parent is SPS2003Site &&  webCommandIndexes.ContainsKey(parent))
                        {
                            newCommandIndex = webCommandIndexes[parent];
                            indexCommand = webCommands[parent];
                        }
                    }
                }
                // A move is needed only when the creating command comes after the file command in
                // the copy; -1 means no creating command was found.
                if (newCommandIndex > idx)
                {
                    commandToCommandIndexCommand.Add(command, indexCommand);
                }
            }

            foreach (KeyValuePair<Command, Command> keyValue in commandToCommandIndexCommand)
            {
                // Each file goes to the position just after its creating command.
                // IndexOfExecutedCommand is read at move time because earlier moves shift
                // positions in the store.
                MoveCommand((IPersistentCommand)keyValue.Key, IndexOfExecutedCommand((IPersistentCommand)keyValue.Value) + 1);
            }
        }

        /// <summary>
        /// Removes earlier surviving list-property modifications for the same list, stopping at the
        /// current one. Since Optimize calls this for each such command in order, only the newest
        /// per list remains.
        /// </summary>
        protected void RemovePreviouseModifyListPropertiesCommands(ModifyListPropertiesCommand currentCommand, List<Command> allCommands)
        {
            foreach (Command command in allCommands)
            {
                if (command is ModifyListPropertiesCommand)
                {
                    // IMPORTANT: Don't remove commands of the current command.
                    if (command == currentCommand)
                    {
                        return;
                    }
                    if (ContainsCommand((IPersistentCommand)command))
                    {// if user fix before commit
                        if (((ModifyListPropertiesCommand)command).List == currentCommand.List)
                        {
                            RemoveCommand((IPersistentCommand)command);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Same collapse as for list properties, keyed by folder.
        /// </summary>
        protected void RemovePreviouseModifyFolderPropertiesCommands(ModifyFolderPropertiesCommand currentCommand, List<Command> allCommands)
        {
            foreach (Command command in allCommands)
            {
                if (command is ModifyFolderPropertiesCommand)
                {
                    // IMPORTANT: Don't remove commands of the current command.
                    if (command == currentCommand)
                    {
                        return;
                    }
                    if (ContainsCommand((IPersistentCommand)command))
                    {// if user fix before commit
                        if (((ModifyFolderPropertiesCommand)command).Folder == currentCommand.Folder)
                        {
                            RemoveCommand((IPersistentCommand)command);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Same collapse as for list properties, keyed by site.
        /// </summary>
        protected void RemovePreviouseModifySitePropertiesCommands(ModifySitePropertiesCommand currentCommand, List<Command> allCommands)
        {
            foreach (Command command in allCommands)
            {
                if (command is ModifySitePropertiesCommand)
                {
                    // IMPORTANT: Don't remove commands of the current command.
                    if (command == currentCommand)
                    {
                        return;
                    }
                    if (ContainsCommand((IPersistentCommand)command))
                    {// if user fix before commit
                        if (((ModifySitePropertiesCommand)command).Site == currentCommand.Site)
                        {
                            RemoveCommand((IPersistentCommand)command);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// True when the command's item is among the ancestors of item. Returns false when item or
        /// its parent is null, because no ancestor sequence is looked up then.
        /// </summary>
        protected bool IsCommandRefersToAncestor(CommitCommand command, InfoItem item)
        {
            IEnumerable<InfoItem> ancestors = GetItemAncestors(item);
            if (ancestors != null && ancestors.Contains(command.CommitInfoItem))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Caches ancestors under item.Parent, so siblings reuse the sequence computed for the
        /// first of them. Returns null for a null item or for an item without a parent.
        /// </summary>
        protected IEnumerable<InfoItem> GetItemAncestors(InfoItem item)
        {
            IEnumerable<InfoItem> result = null;
            if (item?.Parent != null && !_ancestorsCache.TryGetValue(item.Parent, out result))
            {
                result = item.Ancestors;
                _ancestorsCache.Add(item.Parent, result);
            }
            return result;
        }
        /// <summary>
        /// True only when the command's item is a file strictly beneath item in the ParentItem
        /// chain; returns false for the item itself and for items that are not files.
        /// </summary>
        protected bool IsItemParentOfAnyItemsInCommand(CommitCommand command, InfoItem item)
        {
            InfoItem commitInfoItem = command.CommitInfoItem;
            if (commitInfoItem == item)
            {
                return false;
            }
            if (commitInfoItem is SPS2003File && GetItemAncestor(commitInfoItem, item) == item)
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// Climbs ParentItem from commandItem until it reaches item or a post with no parent,
        /// casting each step to SPS2003File, so the chain must consist of files. For reply R2 → R1
        /// → post P, item P returns P, while an unrelated item Q also returns P, which differs from
        /// Q.
        /// </summary>
        private static InfoItem GetItemAncestor(InfoItem commandItem, InfoItem item)
        {
            InfoItem tempItem = commandItem;
            while (((SPS2003File)tempItem).ParentItem != null && tempItem != item )
            {
                tempItem = ((SPS2003File)tempItem).ParentItem;
            }
            return tempItem;
        }
        #endregion
    }
}
