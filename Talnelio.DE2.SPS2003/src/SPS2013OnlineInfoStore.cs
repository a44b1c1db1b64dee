/*
 * Provides the SharePoint Online variant of SPS2013InfoStore. It reads one app setting at
 * construction, supplies a remote reader, committer and visual manager, and decides which commit
 * commands go through SPO migration API packages. Its main commit-time work is OrderCommands: when
 * the migration API option is on, it sorts every executed CommitCommand into buckets by
 * CommandType and by whether its item is a site, a list or a plain item, then joins the buckets in
 * a fixed dependency order. Commands bound for a migration package are ordered by
 * CommandOrderManager and then grouped per PackageId. File and folder names are also cleaned for
 * the target by URL-decoding them, applying the IoC-resolved IInvalidCharsMap and replacing
 * characters that SharePoint rejects.
 */
using System;
using System.Collections.Generic;
using Talnelio.Common.Commands;
using Talnelio.Common.ExecutionReport;
using Talnelio.DE2.Common;
using System.Linq;
using Talnelio.Common;
using Talnelio.DE2.BusinessLogic;
using Talnelio.DE2.BusinessLogic.Security;
using Talnelio.Common.SPS2003Handler;
using Talnelio.DE2.SPS2003.Commands.SPOMigration;
using Talnelio.DE2.SPS2003.Helper_classes;
using System.Text;
using System.Configuration;

namespace Talnelio.DE2.SPS2003
{
    public class SPS2013OnlineInfoStore : SPS2013InfoStore
    {
        /// <summary>
        /// The match is by exact runtime type through GetType, so a subclass of either command type
        /// is not kept by FilterPackageSupportedCommand.
        /// </summary>
        private static readonly List<Type> PackageSupportedCommands =
            new List<Type> { typeof(CreateSPS2003FileCommand), typeof(CreateSPS2003FolderCommand) };

        public SPS2013OnlineInfoStore()
            : this(InfoStoreType.SPS2013Online)
        { }

        /// <summary>
        /// Casts to CommitCommand, so it only accepts commit commands. Because &amp;&amp; binds
        /// tighter than ||, it returns true for an ISPOMigrationPackageSecurityCommand whose item
        /// is an SPS2003File, or an SPS2003Folder that is not an SPS2003BaseList. OrderCommands
        /// uses it to move such ACL and break-inheritance commands into the migration package
        /// bucket.
        /// </summary>
        private System.Func<Command, bool> isSPOSecurityCommand = command =>
        {
            InfoItem parentInfoItem = ((CommitCommand)command).CommitInfoItem;
            if (command is ISPOMigrationPackageSecurityCommand)
            {
                if (!(parentInfoItem is SPS2003BaseList) && parentInfoItem is SPS2003Folder ||
                   parentInfoItem is SPS2003File)
                    return true;
            }
            return false;

        };

        /// <summary>
        /// True when the committed item is itself a list (SPS2003BaseList). This lets OrderCommands
        /// run list-level update and security commands before views and before item-level commands.
        /// </summary>
        private System.Func<Command, bool> isListItemCommand = command =>
        {
            InfoItem parentInfoItem = ((CommitCommand)command).CommitInfoItem;
            if (parentInfoItem is SPS2003BaseList)
                return true;
            return false;

        };

        /// <summary>
        /// True when the committed item is a site. OrderCommands tests this before
        /// isListItemCommand, so an item that passed both would be treated as a site.
        /// </summary>
        private System.Func<Command, bool> isSiteItemCommand = command =>
        {
            InfoItem parentInfoItem = ((CommitCommand)command).CommitInfoItem;
            if (parentInfoItem is SPS2003Site)
                return true;
            return false;

        };

        /// <summary>
        /// Boolean.TryParse leaves the flag false when the setting is missing or is not
        /// "true"/"false" text, so dots in online folder names are off unless the setting turns
        /// them on.
        /// </summary>
        protected SPS2013OnlineInfoStore(InfoStoreType type)
            : base(type)
        {
            bool includeDotOnFolderForOnline = false;
            Boolean.TryParse(ConfigurationManager.AppSettings["SupportDotOnFolderNameForOnline"],
                out includeDotOnFolderForOnline);

            Options.OptionSupportDotOnFolderForOnline = includeDotOnFolderForOnline;
        }

        /// <summary>
        /// Yields "Source" when no project is attached or Location is 0, and "Target" otherwise.
        /// For example, with a project and Location 1 the title is "Target SharePoint Online".
        /// </summary>
        public override string Title => (_infoProject == null || Location == 0 ? "Source" : "Target") + " SharePoint Online";

        internal override SPS2003NetworkConfigurationWrapper CreateNetworkConfiguration(
            string serverName,
            string userName,
            string password)
        {
            // The SharePointType set here marks the connection as online for the handler layer
            // that uses this wrapper.
            return new SPS2003NetworkConfigurationWrapper(serverName, userName, password)
            {
                SharePointType = Talnelio.Common.SPS2003Handler.SharePointType.SPS2013Online
            };
        }

        public override InfoStoreVisualManager CreateVisualManager()
        {
            return new SPS2013OnlineInfoStoreVisualManager(this);
        }

        #region EXTRACTION

        public override IReader CreateReader()
        {
            return new SPRemoteReader(this);
        }
        #endregion

        #region COMMIT

        protected override ICommitter CreateCommitter()
        {
            return new SPRemoteCommitter(this);
        }

        public override bool SupportsContentTypes => true;
        #endregion

        #region Web Services Migration

        /// <summary>
        /// Always true for this store. Whether the API is actually used is decided separately by
        /// Options.OptionMigrationApi_IsUsing in IsMigrationAPICommand and OrderCommands.
        /// </summary>
        public override bool IsSpoMigrationApiSupported => true;

        public override List<T> FilterPackageSupportedCommand<T>(List<T> listCommands)
        {
            return listCommands.Where(x => PackageSupportedCommands.Contains(x.GetType())).ToList();
        }

        public override List<T> FilterListLibraryCommands<T>(List<T> listCommands)
        {
            // Uses an is check, so subclasses of CreateSPS2003ListCommand are kept as well, unlike
            // the exact-type filter above.
            return listCommands.Where(x => x is CreateSPS2003ListCommand).ToList();
        }

        public override bool IsListLibraryCommand<T>(T command)
        {
            return command is CreateSPS2003ListCommand;
        }

        /// <summary>
        /// Groups commands by the nearest list or library above each committed item. Each group is
        /// flagged true when that list's Url equals the Url of an item created by
        /// listLibraryCommands. For example, files in /Docs/a and /Docs/b plus a list command for
        /// /Docs give one entry keyed by the Docs list, holding (true, both commands).
        /// </summary>
        public override Dictionary<InfoItem, Tuple<bool, List<CommitCommand>>> GroupCommandBySameParentList(
            List<CommitCommand> commands, List<CommitCommand> listLibraryCommands)
        {
            var result = new Dictionary<InfoItem, Tuple<bool, List<CommitCommand>>>();
            var commandsItemList = new Dictionary<InfoItem, List<CommitCommand>>();
            // Holds the Urls of the items created by the list commands. The flag for each group is
            // a match against these Urls.
            var listLibraryList =
                new HashSet<String>(listLibraryCommands.Select(x => x.CommitInfoItem.Url).Distinct());

            foreach (var commitCommand in commands)
            {
                // Despite its name, the key is the parent list InfoItem, so grouping follows
                // InfoItem equality and not string comparison.
                var infoItemUrl = GetItemParentList(commitCommand.CommitInfoItem);
                if (!commandsItemList.ContainsKey(infoItemUrl))
                {
                    commandsItemList.Add(infoItemUrl, new List<CommitCommand> { commitCommand });
                }
                else
                {
                    var itemCommands = commandsItemList[infoItemUrl];
                    itemCommands.Add(commitCommand);
                    commandsItemList[infoItemUrl] = itemCommands;
                }

            }


            foreach (var commandKeyValuePair in commandsItemList)
            {
                var isOnTop =
                    new Tuple<bool, List<CommitCommand>>(listLibraryList.Any(x => x == commandKeyValuePair.Key.Url),
                        commandKeyValuePair.Value);
                result.Add(commandKeyValuePair.Key, isOnTop);
            }

            return result;
        }

        public override void CreateAndExecuteMigrationPackage(InfoItem parentInfoItem, List<CommitCommand> commands)
        {
        }

        /// <summary>
        /// Starts from the item's Parent, so the item itself is never returned even when it is a
        /// list. It recurses upward until a parent is an SPS2003DocumentLibrary or SPS2003BaseList,
        /// so the item needs such an ancestor.
        /// </summary>
        private static InfoItem GetItemParentList(InfoItem item)
        {
            if (item.Parent is SPS2003DocumentLibrary || item.Parent is SPS2003BaseList)
                return item.Parent;
            return GetItemParentList(item.Parent);
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Applies the same security test as the matching branch of IsMigrationAPICommand, but
        /// without checking whether the migration API option is on. The command must be a
        /// break-inheritance or ACL command, and its item must either have package commands in
        /// InfoItemCommandsMapper or be flagged by IsProblematicMigrationAPICommand.
        /// </summary>
        public override bool IsCommitSecurityUsingSpoMigration(CommitCommand command)
        {
            return (

                (command is BreakSecurityInheritanceCommand || command is Security.ManageSPS2007AccessControlListCommand))
                &&
                ((SPOMigrationPackageHandler.PackageCommandRepository.InfoItemCommandsMapper
                      .ContainsKey(command.CommitInfoItem)) || IsProblematicMigrationAPICommand(command));

        }

        /// <summary>
        /// The checks run in order, with exclusions first. Pages, StartMigrationJobCommand,
        /// discussion board items, folders in wiki or pages libraries, and package commands without
        /// a PackageId all return false before the security and interface checks can return true.
        /// With the option off, the result is always false.
        /// </summary>
        public override bool IsMigrationAPICommand(CommitCommand command)
        {
            if (Options.OptionMigrationApi_IsUsing)
            {
                if ((command.CommitInfoItem is SPS2003File && isPageCommand(command)) ||
                    command is StartMigrationJobCommand)
                    return false;
                if (IsDiscussionBoardItemCommand(command))
                    return false;
                if (IsWikiLibraryFolderCommand(command))
                    return false;
                // A Guid.Empty PackageId counts as no package, so such a command runs outside the
                // migration API even though it implements the package interface.
                if ((command is ISPOMigrationPackageCommand) &&
                    (((ISPOMigrationPackageCommand)command).PackageId == Guid.Empty))
                    return false;
                if (command is BreakSecurityInheritanceCommand ||
                    command is Security.ManageSPS2007AccessControlListCommand)
                    return SPOMigrationPackageHandler.PackageCommandRepository.InfoItemCommandsMapper
                               .ContainsKey(command.CommitInfoItem) || IsProblematicMigrationAPICommand(command);
                if (command is ISPOMigrationPackageCommand || command is ISPOMigrationPackageSecurityCommand)

                    return true;
            }

            return false;
        }

        /// <summary>
        /// True only when the committed item is a folder whose parent list template is
        /// WikiPageLibrary or PagesLibrary. Any other item type returns false.
        /// </summary>
        private bool IsWikiLibraryFolderCommand(CommitCommand command)
        {

            var commandAsCreateFolder = (command.CommitInfoItem as SPS2003Folder);
            if (commandAsCreateFolder != null)
            {
                int parentTemplateType = commandAsCreateFolder.GetParentList().ServerTemplate;
                if ((parentTemplateType == (int)SPListTemplateType.WikiPageLibrary)
                    //Wiki Library
                    || (parentTemplateType == (int)SPListTemplateType.PagesLibrary)) //Wiki Library Page
                    return true;
            }
            return false;
        }

        /// <summary>
        /// True for a file flagged IsPage that sits in a list SPSUtils.IsSitePage recognises as a
        /// document-library site page list, or in a list whose ServerTemplate is WikiPageLibrary.
        /// </summary>
        public override bool isPageCommand(CommitCommand command)
        {
            var commitInfoItem = command.CommitInfoItem;

            // check that command is createFile command and its a page command
            if (commitInfoItem is SPS2003File && ((SPS2003File)commitInfoItem).IsPage)
            {
                // check if the command in a sitePages/pages library
                if (SPSUtils.IsSitePage((commitInfoItem.Parent as SPS2003Folder).GetParentList(), typeof(SPS2003DocumentLibrary))
                    || (((command.CommitInfoItem as SPS2003File)?.GetParentList().ServerTemplate).Equals((int)SPListTemplateType.WikiPageLibrary)))
                //Wiki Page Library
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// True only for a file whose parent list template is DiscussionBoard.
        /// IsMigrationAPICommand uses this to keep such items out of migration packages.
        /// </summary>
        public override bool IsDiscussionBoardItemCommand(CommitCommand command)
        {
            var commitInfoItem = command.CommitInfoItem;
            if (commitInfoItem is SPS2003File)
            {
                var commandAsCreateFile = (command.CommitInfoItem as SPS2003File);
                if (commandAsCreateFile != null &&
                    commandAsCreateFile.GetParentList().ServerTemplate == (int)SPListTemplateType.DiscussionBoard)
                {
                    //Discussion Board
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// True only when the item has no entry in InfoItemCommandsMapper and either the item is a
        /// key of ProblematicInfoItems or its parent is in ProblematicInfoItemParent. For example,
        /// a file absent from the mapper whose parent folder was recorded as problematic gives
        /// true.
        /// </summary>
        private bool IsProblematicMigrationAPICommand(CommitCommand command)
        {
            return !SPOMigrationPackageHandler.PackageCommandRepository.InfoItemCommandsMapper
                       .ContainsKey(command.CommitInfoItem) &&
                   ((SPOMigrationPackageHandler.PackageCommandRepository.ProblematicInfoItems.Keys
                         .Contains(command.CommitInfoItem)) ||
                    SPOMigrationPackageHandler.PackageCommandRepository.ProblematicInfoItemParent.Contains(
                        (InfoItem)(command.CommitInfoItem.Parent)));
        }

        #endregion

        #region Commits

        /// <summary>
        /// Without the migration API option the base ordering is used unchanged. Otherwise each
        /// executed command is placed in exactly one bucket and the buckets are joined in the order
        /// below.
        /// </summary>
        protected override IEnumerable<Command> OrderCommands(IExecutionReport executionReport)
        {
            if (!Options.OptionMigrationApi_IsUsing)
                return base.OrderCommands(executionReport);

            Log.WriteLine(LogLevel.DEBUG, this, "Start ordering {0} executed commands", ExecutedCommandsCount);

            var createSitesCommands = new List<Command>();
            var createListsCommands = new List<Command>();
            var renameItemCommands = new List<Command>();
            var createContentTypesCommands = new List<Command>();
            var setLookupValuesCommands = new List<Command>();
            var createSiteColumnsCommands = new List<Command>();
            var enableVersioningCommands = new List<Command>();
            var securityEntityCommands = new List<Command>();
            var addAttachmentsCommands = new List<Command>();
            var assignContentTypesCommands = new List<Command>();
            var itemBreakInheritanceCommands = new List<Command>();
            var itemAccessControlCommands = new List<Command>();
            var addSecurityEntityMembersCommands = new List<Command>();
            var itemUpdateCommands = new List<Command>();
            var createViewsCommands = new List<Command>();
            var changeCheckOutCommands = new List<Command>();
            var validateCommitCommands = new List<Command>();
            var updateLinkTableCommands = new List<Command>();
            var addAdditionalInfoCommands = new List<Command>();
            var listingPagesWithContentCommands = new List<Command>();
            var listingPagesWithoutContentCommands = new List<Command>();
            var migrationPackageCommands = new List<Command>();
            var listBreakInheritanceCommands = new List<Command>();
            var listAccessControlCommands = new List<Command>();
            var listUpdateCommands = new List<Command>();
            var siteBreakInheritanceCommands = new List<Command>();
            var siteAccessControlCommands = new List<Command>();
            var siteUpdateCommands = new List<Command>();

            // OfType skips executed commands that are not CommitCommand, so those never appear in
            // the returned sequence.
            foreach (CommitCommand command in ExecutedCommands.OfType<CommitCommand>())
            {
                // This chain of else-if checks puts each command in one bucket. A CommandType that
                // no branch covers throws DEUnexpectedException and stops the ordering.
                if (command.CommandType == CommitCommandType.CreateSite)
                    createSitesCommands.Add(command);
                else if (command.CommandType == CommitCommandType.CreateList)
                    createListsCommands.Add(command);
                else if (command.CommandType == CommitCommandType.RenameItem)
                    renameItemCommands.Add(command);
                else if (command.CommandType == CommitCommandType.ChangeCheckOut)
                    changeCheckOutCommands.Add(command);
                else if (command.CommandType == CommitCommandType.CreateSiteColumn)
                    createSiteColumnsCommands.Add(command);
                else if (command.CommandType == CommitCommandType.CreateContentType)
                    createContentTypesCommands.Add(command);
                else if (command.CommandType == CommitCommandType.SetLookupValues)
                    setLookupValuesCommands.Add(command);
                else if (command.CommandType == CommitCommandType.EnableVersioning)
                    enableVersioningCommands.Add(command);
                else if (command.CommandType == CommitCommandType.CreateSecurityEntity)
                    securityEntityCommands.Add(command);
                else if (command.CommandType == CommitCommandType.UpdateItem || command.CommandType == CommitCommandType.ModifyFileProperties || command.CommandType == CommitCommandType.ModifyFolderProperties)
                {
                    // Update and property commands are split by where their item lives, so
                    // site-level and list-level ones can run early and item-level ones can run
                    // last.
                    if (isSiteItemCommand(command))
                        siteUpdateCommands.Add(command);
                    else if (isListItemCommand(command))
                        listUpdateCommands.Add(command);
                    else
                        itemUpdateCommands.Add(command);
                }
                else if (command.CommandType == CommitCommandType.AddAttachments)
                    addAttachmentsCommands.Add(command);
                else if (command.CommandType == CommitCommandType.AssignContentTypes)
                    assignContentTypesCommands.Add(command);
                else if (command.CommandType == CommitCommandType.CopyFile)
                    migrationPackageCommands.Add(command);

                #region Listing Pages

                else if (command.CommandType == CommitCommandType.CreateFile)
                {
                    // If anything in this branch throws, the error is logged and the command is
                    // added to no bucket, so it is left out of the ordered result.
                    try
                    {
                        var siteToExtract = (command as CreateSPS2003FileCommand)?.NewFile.GetParentList();
                        // A file whose deploy source parent Url ends with "lstman.aspx" is treated
                        // as a listing page and kept out of the migration package.
                        if (command.CommitInfoItem.DeploySource != null
                            && command.CommitInfoItem.DeploySource.Parent != null
                            && ((InfoItem)command.CommitInfoItem.DeploySource.Parent).Url.EndsWith("lstman.aspx"))
                        {
                            // this is a listing page, the pages whose content was already found come first.
                            var param = command.CommitInfoItem.SourceItem.Properties["ListingContent"];
                            // A non-empty ListingContent property puts the page in the first
                            // listing bucket, which is added ahead of the listing pages without
                            // content.
                            if (param != null && !String.IsNullOrEmpty(param.ToString()))
                            {
                                listingPagesWithContentCommands.Add(command);
                            }
                            else
                            {
                                listingPagesWithoutContentCommands.Add(command);
                            }
                        }
                        else
                        {
                            // this is a normal create file command.
                            migrationPackageCommands.Add(command);
                        }
                        continue;
                    }
                    catch (Exception ex)
                    {
                        Log.WriteLine(LogLevel.ERROR, this, "Error while adding upload command in the list.", ex);
                    }
                }
                #endregion

                #region Security

                else if (command.CommandType == CommitCommandType.ManageAccessControlList)
                {
                    // Package security commands on files and folders travel inside the migration
                    // package. All other ACL commands go to the site, list or item bucket, chosen
                    // by the committed item.
                    if (Options.OptionMigrationApi_IsUsing && isSPOSecurityCommand(command))
                        migrationPackageCommands.Add(command);
                    else if (isSiteItemCommand(command))
                        siteAccessControlCommands.Add(command);
                    else if (isListItemCommand(command))
                        listAccessControlCommands.Add(command);
                    else
                    {
                        itemAccessControlCommands.Add(command);
                    }
                }
                else if (command.CommandType == CommitCommandType.AddSecurityEntityMembers)
                    addSecurityEntityMembersCommands.Add(command);
                else if (command.CommandType == CommitCommandType.BreakSecurityInheritance)
                {
                    // Break-inheritance commands are routed exactly like the ACL commands above,
                    // so each level keeps break-inheritance, then update, then ACL order when the
                    // buckets are joined.
                    if (Options.OptionMigrationApi_IsUsing && isSPOSecurityCommand(command))
                        migrationPackageCommands.Add(command);
                    else if (isSiteItemCommand(command))
                        siteBreakInheritanceCommands.Add(command);
                    else if (isListItemCommand(command))
                        listBreakInheritanceCommands.Add(command);
                    else
                    {
                        itemBreakInheritanceCommands.Add(command);
                    }
                }
                #endregion

                else if (command.CommandType == CommitCommandType.CreateFolder)
                    migrationPackageCommands.Add(command);
                else if (command.CommandType == CommitCommandType.CreateView)
                    createViewsCommands.Add(command);
                else if (command.CommandType == CommitCommandType.ValidateCommit)
                    validateCommitCommands.Add(command);
                else if (command.CommandType == CommitCommandType.UpdateLinkTable)
                    updateLinkTableCommands.Add(command);
                else if (command.CommandType == CommitCommandType.AddAdditionalInfo)
                    addAdditionalInfoCommands.Add(command);
                else
                {
                    throw new DEUnexpectedException("CommandType");
                }
            }

            // Final order: sites, renames, lists, site columns, content types, security entities
            // and members, then site-level and list-level break-inheritance, update and ACL, then
            // views, lookups, attachments, content-type assignment, checkout and versioning, then
            // package commands, listing pages, link table, additional info and validation.
            // Item-level break-inheritance, update and ACL come last, after the package commands
            // that create files and folders.
            var totalOrderedCommands = new CommandCollection();
            totalOrderedCommands.AddRange(createSitesCommands);

            // Reordering happens only when there are at least two RenameSPS2003ItemCommand
            // instances, since a single rename has nothing to be ordered against.
            if (renameItemCommands.Count(x => x is RenameSPS2003ItemCommand) > 1)
                renameItemCommands = OrderRenameItemCommands(renameItemCommands).ToList();
            totalOrderedCommands.AddRange(renameItemCommands);

            totalOrderedCommands.AddRange(createListsCommands);
            totalOrderedCommands.AddRange(createSiteColumnsCommands);
            totalOrderedCommands.AddRange(createContentTypesCommands);
            // Sorts the list in place, so the same list reference is then appended in its new
            // order.
            OrderSecurityEntityCommands(securityEntityCommands);
            totalOrderedCommands.AddRange(securityEntityCommands);
            totalOrderedCommands.AddRange(addSecurityEntityMembersCommands);
            totalOrderedCommands.AddRange(siteBreakInheritanceCommands);
            totalOrderedCommands.AddRange(siteUpdateCommands);
            totalOrderedCommands.AddRange(siteAccessControlCommands);
            totalOrderedCommands.AddRange(listBreakInheritanceCommands);
            totalOrderedCommands.AddRange(listUpdateCommands);
            totalOrderedCommands.AddRange(listAccessControlCommands);
            totalOrderedCommands.AddRange(createViewsCommands);
            totalOrderedCommands.AddRange(setLookupValuesCommands);
            totalOrderedCommands.AddRange(addAttachmentsCommands);
            totalOrderedCommands.AddRange(assignContentTypesCommands);
            totalOrderedCommands.AddRange(changeCheckOutCommands);
            totalOrderedCommands.AddRange(enableVersioningCommands);

            // CommandOrderManager orders the package bucket first. OrderMigrationCommands then
            // groups it by PackageId. GroupBy keeps groups in order of first appearance and keeps
            // element order, and OrderBy is stable, so the manager's order survives within each
            // CommandType of a package.
            OrderUploadCommands(migrationPackageCommands, executionReport);
            OrderMigrationCommands(migrationPackageCommands);
            totalOrderedCommands.AddRange(migrationPackageCommands);
            totalOrderedCommands.AddRange(listingPagesWithContentCommands);
            totalOrderedCommands.AddRange(listingPagesWithoutContentCommands);
            totalOrderedCommands.AddRange(updateLinkTableCommands);
            totalOrderedCommands.AddRange(addAdditionalInfoCommands);
            totalOrderedCommands.AddRange(validateCommitCommands);
            totalOrderedCommands.AddRange(itemBreakInheritanceCommands);
            totalOrderedCommands.AddRange(itemUpdateCommands);
            totalOrderedCommands.AddRange(itemAccessControlCommands);
            Log.WriteLine(LogLevel.DEBUG, this, "End ordering {0} executed commands", ExecutedCommandsCount);
            return totalOrderedCommands;
        }

        private void OrderMigrationCommands(List<Command> migrationCommands)
        {
            // Every command in the list must implement ISPOMigrationPackageCommand or
            // ISPOMigrationPackageSecurityCommand. Any other command fails the cast in the key
            // selector.
            var commandsGroupedByPackage = migrationCommands.GroupBy(x => (x is ISPOMigrationPackageCommand) ? ((ISPOMigrationPackageCommand)x).PackageId : ((ISPOMigrationPackageSecurityCommand)x).PackageId);
            var orderedCommands = new List<Command>();
            foreach (var packageCommands in commandsGroupedByPackage)
            {
                var orderedPackageCommands = packageCommands.ToList();
                // All CreateFile Commands should be before all the CopyFile commands
                orderedCommands.AddRange(orderedPackageCommands.OrderBy(x => ((CommitCommand)x).CommandType));
            }
            // The caller's list is cleared and refilled rather than replaced, so the reference
            // held by OrderCommands sees the new order.
            migrationCommands.Clear();
            migrationCommands.AddRange(orderedCommands);
        }

        /// <summary>
        /// A stable partition: users added to the root site come first, then groups created in the
        /// root site, then all other security entity commands, each in its original order.
        /// </summary>
        private static void OrderSecurityEntityCommands(List<Command> securityEntityCommands)
        {
            var addUserToRootSitecommands = new List<Command>();
            var createGroupInRootSitecommands = new List<Command>();
            var otherCommands = new List<Command>();
            foreach (var command in securityEntityCommands)
            {
                if (command is Security.AddUserToRootSiteCommand)
                {
                    addUserToRootSitecommands.Add(command);
                }
                else if (command is Security.CreateGroupInRootSiteCommand)
                {
                    createGroupInRootSitecommands.Add(command);
                }
                else
                {
                    otherCommands.Add(command);
                }
            }

            securityEntityCommands.Clear();
            securityEntityCommands.AddRange(addUserToRootSitecommands);
            securityEntityCommands.AddRange(createGroupInRootSitecommands);
            securityEntityCommands.AddRange(otherCommands);
        }

        /// <summary>
        /// Returns a linked list in which a rename is inserted before the first already-placed
        /// rename whose item it is an ancestor of. For example, if /A/B is placed first and then /A
        /// arrives, /A goes before /A/B, giving [/A, /A/B]. Non-rename commands, and renames with
        /// no placed descendant, are appended at the end.
        /// </summary>
        private IEnumerable<Command> OrderRenameItemCommands(IEnumerable<Command> commands)
        {
            var reorderedCommands = new LinkedList<Command>();

            foreach (Command command in commands)
            {
                // 1. if command is CommitCommand and it is type of RenameItemCommand
                if (command is CommitCommand && command is RenameSPS2003ItemCommand)
                {
                    // This cast is valid because the condition above also checks CommitCommand.
                    var commitCommand = ((CommitCommand)command).CommitInfoItem;
                    LinkedListNode<Command> renameCommandToInsertCommandBefore = null;
                    foreach (var currentCommand in reorderedCommands)
                    {
                        // 2. compare if command's commitCommand is inside another parent command (if so apply the fix)
                        // make sure the current command is a rename item and not suppose to be renamed before the new command (else move to next command in list)
                        if (currentCommand is RenameSPS2003ItemCommand)
                        {
                            var currentRenameCommitCommand = ((CommitCommand)currentCommand).CommitInfoItem;
                            if (commitCommand.IsAncestorOf(currentRenameCommitCommand))
                            {
                                // Find returns the node holding that command, which AddBefore
                                // needs in order to insert the new command directly ahead of it.
                                renameCommandToInsertCommandBefore = reorderedCommands.Find(currentCommand);
                                break;
                            }
                        }
                    }
                    // 3. if so find the most relevant command and move command to the right place
                    if (renameCommandToInsertCommandBefore != null)
                    {
                        reorderedCommands.AddBefore(renameCommandToInsertCommandBefore, command);
                        continue;
                    }
                }

                // 4. regular add command if dependency not met
                reorderedCommands.AddLast(command);
            }
            return reorderedCommands;
        }

        #endregion

        #region Validations

        /// <summary>
        /// Decodes the name, applies the configured character map once per map key, then repeatedly
        /// replaces whatever SPSUtils reports as illegal until nothing is reported. The error text
        /// is set once, and only when the illegal-character loop runs. The result is trimmed.
        /// </summary>
        protected override string GetValidSPSFileName(string name, out string error, bool isSitePage)
        {
            error = null;

            // This is the fallback replacement when no mapping is available. If the map was used,
            // the last mapped value stays in place instead.
            var invalidCharMapping = "_";
            var itemInvalidChar = "";
            // Decoded as .NET Framework's HttpUtility.UrlDecode decodes it, '+' kept: each run of %XX as UTF-8 bytes, %uXXXX as its
            // character (Mono's writes a character of U+0080-U+00FF as one byte and reads the bytes as UTF-8, losing it).
            string resultName = System.Text.RegularExpressions.Regex.Replace(name, "(?:%[0-9a-fA-F]{2})+|%u[0-9a-fA-F]{4}", m => m.Value[1] == 'u'
                ? ((char)Convert.ToInt32(m.Value.Substring(2), 16)).ToString() : Encoding.UTF8.GetString(m.Value.Split('%').Skip(1).Select(h => Convert.ToByte(h, 16)).ToArray()));

            var mapping = Talnelio.Common.IoC.Container.Current.Resolve<IInvalidCharsMap>();

            // Makes sure '#' always has a replacement ("_") before the map is applied, unless a
            // non-empty mapping already exists.
            if (string.IsNullOrEmpty(mapping.GetValue("#")))
                mapping.SetMapping("#", "_");

            if (mapping != null)
            {
                try
                {
                    // The map must be a Dictionary<string, string>. If the cast or any lookup
                    // throws, the empty catch skips the rest of this mapping step and the
                    // illegal-character loop still runs.
                    foreach (var map in (Dictionary<string, string>)mapping)
                    {
                        if (!InvalidCharsMap.ReserveName.Contains(map.Key))
                        {
                            // Only the first occurrence of each key is replaced here. Later
                            // occurrences are changed only if the loop below reports them as
                            // illegal.
                            int index = resultName.IndexOf(map.Key);
                            if (index >= 0)
                            {
                                // Only the single character at the match is replaced, and its
                                // replacement is looked up by that character rather than by the
                                // whole key.
                                itemInvalidChar = resultName[index].ToString();
                                invalidCharMapping = mapping.GetMapping(itemInvalidChar);
                                resultName = GetValidNameReplacingInvalidChar(invalidCharMapping, resultName, index);
                            }
                        }
                    }
                }
                catch { }
            }

            int indexOfIllegalChar = SPSUtils.IndexOfIllegalCharInUrlLeafName(resultName, isSitePage, SPSFileInvalidCharacters.ToList());
            // Each pass replaces one character and searches again. The loop ends once the
            // replacements no longer contain characters SPSUtils treats as illegal.
            while (indexOfIllegalChar > -1)
            {
                if (string.IsNullOrEmpty(error))
                    error = "File name contains illegal character(s).";
                if (mapping != null)
                {
                    itemInvalidChar = resultName[indexOfIllegalChar].ToString();
                    invalidCharMapping = mapping.GetMapping(itemInvalidChar);
                }
                resultName = GetValidNameReplacingInvalidChar(invalidCharMapping, resultName, indexOfIllegalChar);
                indexOfIllegalChar = SPSUtils.IndexOfIllegalCharInUrlLeafName(resultName, isSitePage, SPSFileInvalidCharacters.ToList());
            }

            return resultName.Trim();
        }

        /// <summary>
        /// allows us to replace the invalid char with its replacement
        /// </summary>
        private static String GetValidNameReplacingInvalidChar(string newChar, string destName, int illegalCharIndex)
        {
            if (illegalCharIndex == 0)
            {
                destName = newChar + destName.Substring(1);
            }
            else if (illegalCharIndex == destName.Length - 1)
            {
                destName = destName.Substring(0, destName.Length - 1) + newChar;
            }
            else
            {
                destName = destName.Substring(0, illegalCharIndex) + newChar
                           + destName.Substring(illegalCharIndex + 1);
            }

            return destName;
        }

        /// <summary>
        /// Applies the checks in order: the "_vti_" segment, trailing periods, reserved endings,
        /// blocked extensions, the character map, and then per-character filtering. Each problem
        /// adds a line to error. An empty result becomes "(Untitled)".
        /// </summary>
        protected override string GetValidSPSFolderName(string folderName, string[] blockedExtensions, out string error)
        {
            // Cannot be null
            if (blockedExtensions == null)
                blockedExtensions = Talnelio.Common.Collection.EmptyArray<string>.Instance;

            error = null;
            var resultName = folderName;
            if (resultName.Trim().ToLower().Contains("_vti_"))
            {
                // The whole name is lower-cased when this replacement happens. For example,
                // "My_VTI_Dir" becomes "my_dir".
                resultName = resultName.ToLower().Replace("_vti_", "_");
                error = "Folder name cannot contain '_vti_'\r\n";
            }

            if (resultName.EndsWith("."))
            {
                if (error != null)
                    error += "\r\nFolder name cannot end with '.'";
                else
                    error = "Folder name cannot end with '.'";
                resultName = resultName.TrimEnd(StringSplits.Period);
            }

            var lowerCasedName = resultName.Trim().ToLower();

            // Each matching reserved ending appends "_", so a name ending in such an ending gets
            // the underscore after it. lowerCasedName is then set to the new, non-lowered name for
            // the remaining checks.
            foreach (var illegalNameEnding in Talnelio.Common.SPS2003Handler.Constants.SPSFoldersInvalidEndings)
            {
                if (lowerCasedName.EndsWith(illegalNameEnding, StringComparison.CurrentCultureIgnoreCase))
                {
                    resultName += "_";
                    lowerCasedName = resultName;
                    if (error != null)
                        error += String.Format("\r\nFolder name cannot end with '{0}'", illegalNameEnding);
                    else
                        error = String.Format("Folder name cannot end with '{0}'", illegalNameEnding);
                }
            }

            foreach (var illegalNameEnding in blockedExtensions)
            {
                // Extensions are normalised with a leading dot, so "exe" and ".exe" both turn
                // "tools.exe" into "tools.exe_". Only the first matching extension is handled,
                // because of the break.
                var blockedExt = illegalNameEnding.StartsWith(".") ? illegalNameEnding : "." + illegalNameEnding;
                if (lowerCasedName.EndsWith(blockedExt, StringComparison.CurrentCultureIgnoreCase))
                {
                    resultName += "_";
                    if (error != null)
                        error += String.Format("\r\nFolder name cannot end with '{0}' - it is a blocked extension.", blockedExt);
                    else
                        error = String.Format("Folder name cannot end with '{0}' - it is a blocked extension.", blockedExt);
                    break;
                }
            }

            var mapping = Talnelio.Common.IoC.Container.Current.Resolve<IInvalidCharsMap>();

            if (string.IsNullOrEmpty(mapping.GetValue("#")))
                mapping.SetMapping("#", "_");

            // Decoding happens after the ending checks, so encoded characters are only seen by the
            // mapping and character filtering below.
            var tmpResult = Talnelio.Common.Utils.UrlDecode(resultName);
            if (mapping != null)
            {
                try
                {
                    foreach (var map in (Dictionary<string, string>)mapping)
                    {
                        if (!Talnelio.Common.InvalidCharsMap.ReserveName.Contains(map.Key))
                        {
                            int index = tmpResult.IndexOf(map.Key);
                            if (index >= 0)
                            {
                                var itemInvalidChar = tmpResult[index].ToString();
                                var invalidCharMapping = mapping.GetMapping(itemInvalidChar);
                                tmpResult = GetValidNameReplacingInvalidChar(invalidCharMapping, tmpResult, index);
                            }
                        }
                    }
                }
                catch { }
            }

            var sb = new StringBuilder();
            bool containsInvalidChar = false;
            // Control characters are dropped and flagged. Characters in SPSFolderInvalidCharacters
            // are replaced by their mapping and flagged. Other characters with a non-empty mapping
            // are replaced without adding an error.
            foreach (char ch in tmpResult)
            {
                if (char.IsControl(ch))
                {
                    containsInvalidChar = true;
                }
                else if (ch < ' ' || Array.IndexOf(SPSFolderInvalidCharacters, ch) >= 0)
                {
                    containsInvalidChar = true;
                    if (mapping != null)
                        sb.Append(mapping.GetMapping(ch));
                    else
                        sb.Append('_');
                }
                else if (mapping != null && mapping.GetValue(ch.ToString()) != string.Empty)
                {
                    sb.Append(mapping.GetMapping(ch));
                }
                else
                {
                    sb.Append(ch);
                }
            }
            if (containsInvalidChar)
            {
                if (error != null)
                    error += "\r\nFolder name contains illegal character.";
                else
                    error = "Folder name contains illegal character.";
            }
            resultName = sb.ToString().Trim();

            // A name that ends up empty, for example one made only of control characters, gets
            // "(Untitled)".
            if (resultName.Trim().Length == 0)
            {
                resultName = "(Untitled)";
            }


            return resultName;

        }
        #endregion

        /// <summary>
        /// Hands the commands to CommandOrderManager.OrderCommandsForItemsInLists and copies its
        /// SortedCommands back into the same list, so the caller's reference holds the sorted
        /// order.
        /// </summary>
        private static void OrderUploadCommands(List<Command> uploadCommands, IExecutionReport executionReport)
        {
            var orderManager = new CommandOrderManager(uploadCommands, executionReport);
            orderManager.OrderCommandsForItemsInLists();

            uploadCommands.Clear();
            uploadCommands.AddRange(orderManager.SortedCommands);
        }
    }
}
