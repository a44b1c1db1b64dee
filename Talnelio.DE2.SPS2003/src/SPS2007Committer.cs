/*
 * Commits deployment commands to a SharePoint target on top of SPSCommitter. ConcreteCommitCommand
 * receives each command, prepares the contents manager and its license details, then picks a
 * commit routine by the command's exact type; each routine drives _contentManager and writes its
 * outcome to the commit or execution report, with caught exceptions turned into a false result.
 * When the migration API option is on, folder, new-file and certain security commands are parked
 * in a PackageCommandRepository instead, and a later StartMigrationJobCommand orders those items,
 * cuts them into batches limited by item count and size, and builds packages in parallel with
 * PackageCreator. BeforeCommit has to run before the link resolver methods, since it probes the
 * service and creates the queue they fill and RegisterItems drains.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Xml;
using System.Configuration;
using System.Data;
using System.Diagnostics;
using System.Threading.Tasks;
using System.Web;
using System.Windows.Forms;

using Talnelio.Common;
using Talnelio.Common.Commands;
using Talnelio.Common.ExecutionReport;
using Talnelio.Common.IoC;
using Talnelio.Common.ServiceClientManager;
using Talnelio.Common.Interop.WinApi;
using Talnelio.Common.License;
using Talnelio.Common.LongPath;
using Talnelio.Common.Security;
using Talnelio.Common.SPS2003Handler;
using Talnelio.Common.SPRemoteHandler;
using Talnelio.Common.SPS2003Handler.Security;
using Talnelio.Common.SPS2007Handler.ContentTypes;
using Talnelio.Common.SPS2007Handler;
using Talnelio.Common.SPS2007LicenseService;
using Talnelio.Common.SPS2007LinkResolverService;
using Talnelio.Common.SP2013OnlineHandler;

using Talnelio.DE2.BusinessLogic;
using Talnelio.DE2.BusinessLogic.Reports;
using Talnelio.DE2.BusinessLogic.Security;
using Talnelio.DE2.Common;
using Talnelio.DE2.SPS2003.Commands;
using Talnelio.DE2.SPS2003.Commands.SPOMigration;
using Talnelio.DE2.SPS2003.HelperClasses;
using Talnelio.DE2.SPS2003.HelperClasses.URLRedir;
using Talnelio.DE2.SPS2003.Helper_classes;
using Talnelio.DE2.SPS2003.MetaData;
using Talnelio.DE2.SPS2003.Security;
using Talnelio.DE2.SPS2003.SPOMigrationPackageHandler;
using Talnelio.DE2.SPS2003.SPOMigrationPackageHandler.Creator;
using Talnelio.DE2.SPS2003.Utilities;
using Talnelio.DE2.XmlStore;
using InfoItem = Talnelio.DE2.BusinessLogic.InfoItem;
using InfoStore = Talnelio.DE2.BusinessLogic.InfoStore;
using InfoStoreType = Talnelio.DE2.BusinessLogic.InfoStoreType;
using User = Talnelio.Common.Security.User;
using PropertyType = Talnelio.DE2.BusinessLogic.PropertyType;
using Utils = Talnelio.Common.Utils;
using Constants = Talnelio.DE2.SPS2003.SPOMigrationPackageHandler.Constants;
using LookupToChoice = Talnelio.Common.LookupToChoice;

namespace Talnelio.DE2.SPS2003
{
    /// <summary>
    /// Target-specific committer: it creates an SPS2007ContentsManager, dispatches commands, and
    /// overrides list creation, deletion, group association, navigation, web part and link resolver
    /// handling from SPSCommitter. Many routines follow one shape: resolve a manager object through
    /// SPS2003Converter, call _contentManager, add a commit report or execution report entry, and
    /// catch exceptions so the caller gets false.
    /// </summary>
    public class SPS2007Committer : SPSCommitter
    {
        /// <summary>
        /// Shared by every PackageCreatorJob thread that Parallel.ForEach starts in
        /// HandleStartMigrationJobCommand; UpdateCommitCommandsInfoItem takes this lock around
        /// RemoveCommand so removals from the committer's command list happen one at a time.
        /// </summary>
        private object _lockObject = "LockObject";

        /// <summary>
        /// Registration work for the link resolver service; it stays null unless BeforeCommit found
        /// the service available. Each entry is an object array that RegisterItems reads through
        /// RegistrationArgsIndex: the registration type, the source item, then either the target
        /// item or the list of associated URLs, then the register or unregister service reference.
        /// </summary>
        private Queue<object[]> _qForRegistration;
        /// <summary>
        /// Content types of the list being created whose names appear as keys in the ContentType
        /// value mapping. RemoveCTsMappedToDifferentCTs replaces it with a new list whenever the
        /// new list's ContentType child property exists, and ConcreteCreateList hands it to
        /// CreateList; when no such property exists the field keeps what the previous call left in
        /// it.
        /// </summary>
        private List<SPContentTypeData> _mappedCTObject;
        /// <summary>
        /// Read once in the constructor from the MigrationAPISkipPageMigration app setting;
        /// bool.TryParse leaves it false when the setting is missing or is not a valid boolean.
        /// </summary>
        private bool _migrationApiSkipPageMigration;

        /// <summary>
        /// True only for commands implementing ISPOMigrationPackageSecurityCommand whose item is a
        /// file, or a folder that is not a base list. By C# precedence the condition reads (not a
        /// list AND a folder) OR a file, so the list test applies only to folders. Used to decide
        /// whether an ACL or break-inheritance command can go into a migration package instead of
        /// being committed directly.
        /// </summary>
        private System.Func<Command, bool> _isSPOSecurityCommand = command =>
        {
            InfoItem infoItem = ((CommitCommand)command).CommitInfoItem;
            if (command is ISPOMigrationPackageSecurityCommand)
            {
                if ((infoItem is SPS2003BaseList == false &&
                     infoItem is SPS2003Folder ||
                     infoItem is SPS2003File))
                {
                    return true;
                }
            }
            return false;
        };

        public SPS2007Committer(SPS2007InfoStore infoStore)
            : base(infoStore)
        {
            bool.TryParse(ConfigurationManager.AppSettings["MigrationAPISkipPageMigration"], out _migrationApiSkipPageMigration);
        }

        /// <summary>
        /// Gives the base class its contents manager: an SPS2007ContentsManager built from the
        /// network configuration and the trusted-domain directory entities held in
        /// _trustedDomainAdEntities, cast to ADSecurityEntityCollection.
        /// </summary>
        protected override ISPSContentsManager CreateContentsManager(SPS2003NetworkConfiguration networkConfiguration)
		{
			return new SPS2007ContentsManager(networkConfiguration, (ADSecurityEntityCollection) _trustedDomainAdEntities);
		}

        /// <summary>
        /// Fills the target web URL, list name and list ID from the parent list of the command's
        /// file or folder, for the incremental matching in ConcreteCommitCommand. For any other
        /// item type the ref arguments are left as the caller passed them, which in
        /// ConcreteCommitCommand means empty strings.
        /// </summary>
        private void GetParentDetails(Command cmd, ref string webUrl, ref string listName, ref string listID)
        {
            InfoItem item = ((cmd as CommitCommand)).CommitInfoItem;
            if (item is SPS2003File)
            {
                listName = (item as SPS2003File).GetParentList().Name;
                listID = (item as SPS2003File).GetParentList().Guid.ToString();
                webUrl = (item as SPS2003File).GetParentList().GetParentSite().Url;
            }
            else if (item is SPS2003Folder)
            {
                listName = (item as SPS2003Folder).GetParentList().Name;
                listID = (item as SPS2003Folder).GetParentList().Guid.ToString();
                webUrl = (item as SPS2003Folder).GetParentList().GetParentSite().Url;
            }
        } 

        /// <summary>
        /// A file counts as a site or wiki page when it is a page and its parent list is either a
        /// site pages library as judged by SPSUtils.IsSitePage or a list built from the web page
        /// library template. GetOrderedInfoItemList uses this to treat folders holding only such
        /// pages as empty, and ConcreteCommitCommand uses it to flag page uploads.
        /// </summary>
        private bool IsFileOfSitePageOrWikiPageType(SPS2003File file)
        {
            var parentList = file.GetParentList();
            bool isSitePage = file.IsPage &&
                               (SPSUtils.IsSitePage(parentList, typeof (SPS2003DocumentLibrary)) ||
                                parentList.ServerTemplate == (int) SPListTemplateType.WebPageLibrary);
            return isSitePage;
        }

        /// <summary>
        /// Commits one command. Parent list details and the contents manager are prepared first,
        /// outside the try block, then the command's exact runtime type picks the routine and each
        /// branch returns that routine's result. Returning false means the command was not
        /// committed now, which is also what the migration API branches return after parking a
        /// command for a later package. Any exception inside the try, including the one thrown for
        /// an unknown command type, is logged under the item URL or command type name and becomes
        /// false.
        /// </summary>
        protected override bool ConcreteCommitCommand(Command cmd)
        {
            string webUrl = string.Empty;
            string listName = string.Empty;
            string listID = string.Empty;
            GetParentDetails(cmd, ref webUrl, ref listName, ref listID);
            // Must run before the license details are set and before any routine uses
            // _contentManager, since the commit routines below all work through it.
            InitContentsManagerForCommit();
            if (cmd is CommitItemCommand)
            {
                ((CommitCommand) cmd).FailureMessage = "";
                // License details go to whichever contents manager is active, tested in order:
                // SPS2007ContentsManager, then SPRemoteContentsManager, and any other manager is
                // cast to SP2013RemoteContentsManager, which throws InvalidCastException for a
                // different type. FailureMessage is emptied just before, so a message from an
                // earlier attempt on the same command object does not linger.
                SPS2007ContentsManager contentsManager = _contentManager as SPS2007ContentsManager;
                if(contentsManager != null)
                    contentsManager.LicenseActionDetails = ((CommitItemCommand)cmd).GenerateLicenseActionDetails();
                else
                {
                    if(_contentManager is SPRemoteContentsManager)
                        ((SPRemoteContentsManager)_contentManager).LicenseActionDetails = ((CommitItemCommand)cmd).GenerateLicenseActionDetails();
                    else
                        ((SP2013RemoteContentsManager)_contentManager).LicenseActionDetails = ((CommitItemCommand)cmd).GenerateLicenseActionDetails();
                }
            }

            var cmdType = cmd.GetType();
            bool isNewlyAddedQuickLaunch = false;
            var commitInfoItem = ((CommitCommand)cmd).CommitInfoItem;
            // Only file creation commands whose item is an SPS2003File can set
            // isNewlyAddedQuickLaunch, and only when that file is a site or wiki page; every other
            // command leaves it false.
            var fileCommit = cmd as CreateSPS2003FileCommand;
            if (fileCommit != null)
            {
                var file = fileCommit.CommitInfoItem as SPS2003File;
                if (file != null)
                {
                    isNewlyAddedQuickLaunch = IsFileOfSitePageOrWikiPageType(file);
                }
            }

            try
            {
                // Dispatch compares exact types with ==, so a subclass of one of these command
                // types matches none of the branches and reaches the DEUnexpectedException at the
                // end. The one exception is the security entity branch, which uses
                // TypeIsOrDerivedFrom and so accepts CommitItemSecurityEntityCommand and anything
                // derived from it. Document library, image library and generic list creation all
                // share CommitCreateList.
                if (cmdType == typeof(DeleteItemCommand))
                    return CommitDelete((DeleteItemCommand)cmd);
                else if (cmdType == typeof(RenameSPS2003ItemCommand))
                    return CommitRename((InfoItemCommand)cmd);
                else if (cmdType == typeof(CreateSPS2003AreaCommand))
                    return CommitCreateArea((CreateSPS2003AreaCommand)cmd);
                else if (cmdType == typeof(CreateSPS2003WssCommand))
                    return CommitCreateWss((CreateSPS2003WssCommand)cmd);
                else if (cmdType == typeof(CreateSPS2003DocumentLibraryCommand))
                    return CommitCreateList((CommitCommand)cmd);
                else if (cmdType == typeof(CreateSPS2003ImageLibraryCommand))
                    return CommitCreateList((CommitCommand)cmd);
                else if (cmdType == typeof(CreateSPS2003ListCommand))
                    return CommitCreateList((CommitCommand)cmd);
                else if (cmdType == typeof(AddViewsToListCommand))
                    return CommitListViews((AddViewsToListCommand)cmd);
                else if (cmdType == typeof(CreateSPS2003FolderCommand))
                {
                    // With the migration API option on, a folder whose store reports it as a
                    // migration API command is added through a PackageCommandRepository and false
                    // is returned, leaving it for HandleStartMigrationJobCommand to package from
                    // the repository. Otherwise the folder is created directly through
                    // CommitCreateFolder.
                    bool isMigrationAPICommand = ((InfoItemCommand)(CommitCommand)cmd).InfoStore.IsMigrationAPICommand((CommitCommand)cmd);
                    if (Talnelio.Common.Options.OptionMigrationApi_IsUsing && isMigrationAPICommand)
                    {
                        PackageCommandRepository packageRepository = new PackageCommandRepository();
                        packageRepository.AddCommands((CommitCommand)cmd);
                        return false;
                    }
                    else
                    {
                        return CommitCreateFolder((CreateSPS2003FolderCommand)cmd);
                    }
                }
                else if (cmdType == typeof(CreateSPS2003FileCommand))
                {
                    // Lookup, multi-lookup and multiple-choice values are rewritten for the target
                    // only on the direct upload path; with the migration API option on they are
                    // left as they are.
                    if (!Talnelio.Common.Options.OptionMigrationApi_IsUsing)
                        FixLookupPropertyValue((CreateSPS2003FileCommand)cmd);
                    bool isNewFile;
                    CreateSPS2003FileCommand commitFileCmd = cmd as CreateSPS2003FileCommand;
                    // CheckIfIncrementalAddNew decides whether the file is new; when an
                    // incremental name match finds it already present, that call also removes the
                    // command from the committer.
                    if (commitFileCmd != null)
                        isNewFile = CheckIfIncrementalAddNew(commitFileCmd);
                    else
                        isNewFile = true;

                    bool isMigrationAPICommand = ((InfoItemCommand)(CommitCommand)cmd).InfoStore.IsMigrationAPICommand((CommitCommand)cmd);
                    // Only new files go into a migration package. An existing file, or any file
                    // when the option is off or the store does not treat the command as a
                    // migration API command, continues down to the incremental match and the
                    // direct upload.
                    if (Talnelio.Common.Options.OptionMigrationApi_IsUsing && isNewFile && isMigrationAPICommand)
                    {
                        PackageCommandRepository packageRepository = new PackageCommandRepository();
                        packageRepository.AddCommands((CommitCommand)cmd);
                        return false;
                    }
                    // Incremental matching applies only to data items, and the block below runs
                    // only for an SPS2013Online store in IncrementalMigration mode; the mode test
                    // on the next line repeats what matchBasedOnProjMetName already holds.
                    bool matchBasedOnProjMetName = Talnelio.Common.Options.OptionHandleExistingItem == HandleExistingItem.IncrementalMigration && ((CommitCommand)cmd).CommitInfoItem.IsDataItem;
                    if (_infoStore.InfoStoreType == InfoStoreType.SPS2013Online && Talnelio.Common.Options.OptionHandleExistingItem == HandleExistingItem.IncrementalMigration && matchBasedOnProjMetName)
                    {
                        int maxFileVersion = -1;
                        ListItem file;
                        SPS2003File sourceFile = ((CommitCommand)cmd).CommitInfoItem as SPS2003File;
                        var lastVersion = sourceFile.Versions.Count() > 1 ? sourceFile.Versions.Last() : null;
                        file = SPS2003Converter.GetFileManager(sourceFile);
                        // Target list items are fetched and cached only when ItemExistsOffline
                        // returns false for this web, list and the configured duplicate-check
                        // field.
                        if (!_contentManager.ItemExistsOffline(webUrl, listName, listID, Talnelio.Common.Options.OptionTargetFieldToCheckForDuplicates))
                            _contentManager.FetchAndFillTargetListItems(webUrl, listName, listID, Talnelio.Common.Options.OptionTargetFieldToCheckForDuplicates);
                        // When UpdateTargetItemPropertiesIncremental updates an existing target
                        // item, the file is not uploaded: the manager's Id is copied onto the
                        // command item and every version, each version's DeploySource is cleared,
                        // the item raises its modified event, and the command is removed before
                        // returning true.
                        if (_contentManager.UpdateTargetItemPropertiesIncremental(((CommitCommand) cmd).CommitInfoItem, webUrl, listID, file, matchBasedOnProjMetName, ref maxFileVersion))
                        {
                            string itemId = file.Id;
                            ((SPS2003File)(cmd as CommitCommand).CommitInfoItem).SpsId = itemId;
                            InfoItem item = (cmd as CommitCommand).CommitInfoItem;
                            InfoItem currentVersion = item.LastVersion;
                            while (currentVersion != null)
                            {
                                (currentVersion as SPS2003File).SpsId = itemId;
                                currentVersion.DeploySource = null;
                                currentVersion = (SPS2003File)currentVersion.PrevVersion;
                            }
                            item.RaiseModified();
                            RemoveCommand((InfoItemCommand)cmd);
                            return true;
                        }
                        else if (matchBasedOnProjMetName && maxFileVersion > 0)
                        {
                            //The command is completed successfully, so the IDs should reflect in the related commands also.
                            InfoItem currentVersion = (cmd as CommitCommand).CommitInfoItem.LastVersion;
                            // If the update did not happen but maxFileVersion came back positive,
                            // every version gets that number as its SpsId, for example 3 becomes
                            // the string "3" on each version, so related commands see the IDs; the
                            // method still falls through to the upload below.
                            while (currentVersion != null)
                            {
                                (currentVersion as SPS2003File).SpsId = maxFileVersion.ToString();
                                currentVersion = (SPS2003File)currentVersion.PrevVersion;
                            }
                        }
                    }
                    // Reached for every file command that was neither parked for a package nor
                    // resolved by the incremental update above.
                    return CommitUploadFile((CreateSPS2003FileCommand)cmd);
                }
                else if (cmdType == typeof(Talnelio.DE2.SPS2003.Commands.SPOMigration.StartMigrationJobCommand))
                {
                    return HandleStartMigrationJobCommand(cmd as StartMigrationJobCommand);
                }
                else if (cmdType == typeof(ModifySPS2003PropertySetCommand))
                    return CommitModifyPropertySet((ModifySPS2003PropertySetCommand)cmd);
                else if (cmdType == typeof(ModifySPS2003PropertyCommand))
                    return CommitModifyProperty((ModifySPS2003PropertyCommand)cmd);
                else if (cmdType == typeof(CreateLookupPropertyCommand))
                    return CommitCreateLookupProperty((CreateLookupPropertyCommand)cmd);
                else if (cmdType == typeof(RemovePropertyCommand))
                    return CommitRemoveProperty((RemovePropertyCommand)cmd);
                else if (cmdType == typeof(AssignNewPropertySetCommand))
                    return ModifyListProperties((AssignNewPropertySetCommand)cmd);
                else if (cmdType == typeof(CreateInfoPathTemplatesCommand))
                    return CreateInfoPathTemplates((CreateInfoPathTemplatesCommand)cmd);
                else if (cmdType == typeof(UpdateSPS2003FilePropertiesCommand))
                    return ModifyFileProperties((UpdateSPS2003FilePropertiesCommand)cmd);
                else if (cmdType == typeof(ModifyListPropertiesCommand))
                    return ModifyListProperties((ModifyListPropertiesCommand)cmd);
                else if (cmdType == typeof(ModifyFolderPropertiesCommand))
                    return ModifyFolderProperties((ModifyFolderPropertiesCommand)cmd);
                else if (cmdType == typeof(ModifySitePropertiesCommand))
                    return ModifySiteProperties((ModifySitePropertiesCommand)cmd);
                else if (cmdType == typeof(ManageSPS2007AccessControlListCommand))
                {
                    // ACL changes for files and folders go into a migration package when the
                    // option is on, the command passes _isSPOSecurityCommand and the store says
                    // security is committed through SPO migration. If adding to the repository
                    // throws, the exception is discarded and the ACL is committed directly below
                    // instead.
                    if (Talnelio.Common.Options.OptionMigrationApi_IsUsing && _isSPOSecurityCommand.Invoke(cmd) && InfoStore.IsCommitSecurityUsingSpoMigration((CommitCommand)cmd))
                    {
                        try
                        {
                            PackageCommandRepository packageRepository = new PackageCommandRepository();
                            packageRepository.AddCommands((CommitCommand)cmd);
                            return false;
                        }
                        catch (Exception excep)
                        {
                            
                        }
                    }
                    return CommitManageAccessControlListMOSS((ManageSPS2007AccessControlListCommand)cmd);
                }
                else if (Utils.TypeIsOrDerivedFrom(cmdType, typeof(CommitItemSecurityEntityCommand)))
                    return CommitItemSecurityEntityCmd((CommitItemSecurityEntityCommand)cmd);
                else if (cmdType == typeof(BreakSecurityInheritanceCommand))
                {
                    // Same parking rule as the ACL branch: a break-inheritance command for a file
                    // or folder goes into the package when possible, and falls back to
                    // CommitBreakInheritance if the repository throws.
                    if (Talnelio.Common.Options.OptionMigrationApi_IsUsing && _isSPOSecurityCommand.Invoke(cmd) && InfoStore.IsCommitSecurityUsingSpoMigration((CommitCommand)cmd))
                    {
                        try
                        {
                            PackageCommandRepository packageRepository = new PackageCommandRepository();
                            packageRepository.AddCommands((CommitCommand)cmd);
                            return false;
                        }
                        catch (Exception excep)
                        {
                            
                        }
                    }
                    return CommitBreakInheritance((BreakSecurityInheritanceCommand)cmd);
                }
                else if (cmdType == typeof(CreateSecurityInheritanceCommand))
                    return CommitCreateInheritance((CreateSecurityInheritanceCommand)cmd);
                else if (cmdType == typeof(Talnelio.DE2.SPS2003.Security.UpdateSPS2007SecurityRolesCommand))
                    return CommitUpdatePermissionsLevel((Talnelio.DE2.SPS2003.Security.UpdateSPS2007SecurityRolesCommand)cmd);
                else if (cmdType == typeof(AddWebPartsCommand))
                    return AddWebPartsToPage((AddWebPartsCommand)cmd);
                else if (cmdType == typeof(AddWelcomePageWebPartsCommand))
                    return AddWelcomePageWebPartsToPage((AddWelcomePageWebPartsCommand)cmd);
                else if (cmdType == typeof(SPS2003.Commands.AddQuickLaunchCommand))
                    return CommitUpdateQuickLaunch((SPS2003.Commands.AddQuickLaunchCommand)cmd);
                else if (cmdType == typeof(SPS2003.Commands.AddTopNavigationBarCommand))
                    return CommitUpdateTopNavigationBar((SPS2003.Commands.AddTopNavigationBarCommand)cmd);
                else if (cmdType == typeof(SPS2003.Commands.AddContentTypesToListCommand))
                    return CommitAddContentTypesToList((SPS2003.Commands.AddContentTypesToListCommand)cmd);
                else if(cmdType == typeof (Talnelio.DE2.SPS2003.Commands.UpdateLookupSiteColumnsCommand))
                    return UpdateLookupSiteColumns((Talnelio.DE2.SPS2003.Commands.UpdateLookupSiteColumnsCommand)cmd);
                else
                    throw new DEUnexpectedException("command");
            }
            catch (Exception ex)
            {
                // The log names the failing item by URL when the command is a CommitItemCommand
                // with an item, and by the command's type name otherwise; the exception is passed
                // to the log and the caller receives false.
                string commandName = cmdType.Name;
                if (cmd is CommitItemCommand)
                {
                    CommitItemCommand cmdItem = (CommitItemCommand)cmd;
                    if (cmdItem.Item != null)
                        commandName = cmdItem.Item.Url;
                }

                Log.WriteLine(LogLevel.Error, LogName, "Failed committing {0}", commandName, ex);
                return false;
            }
        }

        /// <summary>
        /// Starts from the item's IsExistingItem flag and, only with the migration API option on in
        /// IncrementalMigration mode, checks a name match against the helper stored for the
        /// parent's URL. Example: with a helper registered for the lowercased parent URL and a
        /// matching display name, the file is treated as existing and its command is removed; with
        /// no helper for that URL the flag stands. Any exception is logged at debug level and the
        /// value computed so far is returned.
        /// </summary>
        private bool CheckIfIncrementalAddNew(CreateSPS2003FileCommand command)
        {
            bool isNewFile = !command.CreatedItem.IsExistingItem;
            try
            {
                var isMigrationApi = Talnelio.Common.Options.OptionMigrationApi_IsUsing;
                var matchProjenMetName = Talnelio.Common.Options.OptionHandleExistingItem == HandleExistingItem.IncrementalMigration;
                if (isMigrationApi && matchProjenMetName)
                {
                    string fileName = command.CreatedItem.DisplayName;
                    string listHierarchy = command.CreatedItem.Parent.Url;
                    MigrationDataHelper migrationHelper;
                    // The lookup key is the parent URL lowercased with the invariant culture, so
                    // the helper dictionary has to use keys in that same form for a match.
                    if (SPS2003SourceHandler._lrsDataHelperForCompositeAndNonCompositeCollection.TryGetValue(listHierarchy.ToLowerInvariant(), out migrationHelper))
                    {
                        isNewFile = !migrationHelper.CheckForNameMatch(fileName);
                        if (!isNewFile)
                            RemoveCommand(command);
                    }
                }
            }
            catch (Exception ex)
            {
                Log.DebugWrite(this, ex, "Failed to check if it is new command");
            }
            return isNewFile;
        }

        /// <summary>
        /// Builds and submits migration packages for everything parked in the repository. A null
        /// command returns false; an empty repository skips straight to cleanup. Otherwise the root
        /// list of the first stored item is the target: a null root list returns false at once, a
        /// list missing from the target is reported as a failure, and an existing one has its items
        /// ordered, batched and packaged in parallel. The command is removed only when nothing
        /// failed, cleanup runs unless an early return was taken, and true is returned even after a
        /// failed package.
        /// </summary>
        private bool HandleStartMigrationJobCommand(StartMigrationJobCommand cmd)
        {
            if (cmd == null)
            {
                Log.DebugWrite("SPS2007Committer", "Start migration job command is null.");
                return false;
            }
            
            Log.WriteLine( LogLevel.Verbose, LogName, "Started migration job : {0}", DateTime.Now.ToString("yyyy-MM-dd hh:mm:ss:ffffff"));
            PackageCommandRepository packageCommandRepo = new PackageCommandRepository();
            // Items the repository recorded as problems are written to the commit report before
            // packaging starts, whether or not any commands remain.
            AddProblematicItemToReport(_infoStore.CommitReport);
            var failedMigartion = false;
            if (!packageCommandRepo.IsRepositoryEmpty())
            {
                // The root list of the item at index 0 is used for every package in this job; a
                // null root list ends the job with false before the repository is cleared.
                SPS2003BaseList rootlist = InfoItemUtils.GetItemRootList(packageCommandRepo.GetItemAtIndex(0)) as SPS2003BaseList;
                if (rootlist == null)
                {
                    Log.DebugWrite("SPS2007Committer", "Root library is null.");
                    return false;
                }
                if (rootlist.IsInSps)
                {
                    List<InfoItem> emptyFolders = new List<InfoItem>();
                    // Ordered files come first and folders with no packable children are appended
                    // after them, so empty folders travel in the last batches.
                    var orderedItemList = GetOrderedInfoItemList(packageCommandRepo, emptyFolders);
                    orderedItemList.AddRange(emptyFolders);
                    bool allItemProcessed = false;
                    if (orderedItemList.Count > 0)
                    {
                        Dictionary<PackageCreator, List<CommitCommand>> commands = new Dictionary<PackageCreator, List<CommitCommand>>();
                        // Each pass takes the next batch from the front of orderedItemList, which
                        // GetMigrationPackageCommandList shrinks and which sets allItemProcessed
                        // once the list is empty; every batch is paired with its own
                        // PackageCreator as the dictionary key. packageSize restarts at zero per
                        // batch, and the last argument tells the batcher whether the root list is
                        // a document library.
                        while (!allItemProcessed)
                        {
                            double packageSize = 0;
                            var packageCommitCommands = GetMigrationPackageCommandList(orderedItemList, ref allItemProcessed, ref packageSize, rootlist.BaseType == (int)Talnelio.Common.SPS2003Handler.SPBaseType.DocumentLibrary);
                            PackageCreator packageCreator = new PackageCreator(cmd.PackageId, rootlist, _infoStore.InfoProject, this.ExecutionReport, _contentManager);
                                packageCreator.SetContentTypeIDs(rootlist);
                            commands.Add(packageCreator, packageCommitCommands);
                        }
                        // Batches are packaged concurrently, at most
                        // Constants.MaxMigrationAPIThreads at a time. failedMigartion is one
                        // captured local that every thread receives by ref; a job that fails sets
                        // it to true and no job sets it back to false. The return value of
                        // PackageCreatorJob is not used here.
                        Parallel.ForEach(commands, new ParallelOptions() { MaxDegreeOfParallelism = Constants.MaxMigrationAPIThreads }, item => PackageCreatorJob(packageCommandRepo, ref failedMigartion, item.Value, item.Key));
                    }
                }
                else
                {
                    Log.WriteLine(LogLevel.Info, this, string.Format("Failed committing package {0}.The List :'{1}({2})' doesn't exists in target.", cmd.PackageId, rootlist.DisplayName, rootlist.Url));
                    _executionReport.AddEntry(ExecutionReportEntryType.Error, string.Format("Failed committing package {0}.The List '{1}({2})' doesn't exists in target.", cmd.PackageId, rootlist.DisplayName, rootlist.Url));
                    failedMigartion = true;
                }

                // On any failure the StartMigrationJobCommand stays in the committer's command
                // list; only a run with no failed package removes it.
                if (!failedMigartion)
                {
                    RemoveCommand(cmd);
                }
            }
            // Runs after success and after failure alike, so the repository is emptied and its
            // temporary files deleted whatever the packages' outcome.
            packageCommandRepo.Clear();
            packageCommandRepo.DeleteTemporaryFiles(_infoStore.InfoProject);
            Log.WriteLine(LogLevel.Verbose, LogName, "Completed migration job : {0}", DateTime.Now.ToString("yyyy-MM-dd hh:mm:ss:ffffff"));
            return true;

        }

        /// <summary>
        /// Builds one package from a batch of commands and, when CreatePackage reports success,
        /// charges the license and marks the batch's items as migrated. License details declare a
        /// CommitSiteWithData action with a license service check, describe the target store by
        /// location and type, and describe the source store from the first command whose item has a
        /// DeploySource; if none has one, the source description stays unset. A false result or an
        /// exception sets failedMigartion, which is also returned.
        /// </summary>
        private bool PackageCreatorJob(PackageCommandRepository packageCommandRepo, ref bool failedMigartion, List<CommitCommand> packageCommitCommands, PackageCreator packageCreator)
        {
            Log.WriteLine(LogLevel.Verbose, LogName, "Parallel Migration creation : {0}", DateTime.Now.ToString("yyyy-MM-dd hh:mm:ss:ffffff"));
            // A fresh GUID per package names it in CreatePackage and in failure messages; it
            // differs from the job's cmd.PackageId that was given to the PackageCreator
            // constructor.
            string packageId = Guid.NewGuid().ToString();
            try
            {

                packageCreator.licenseActionDetail = new LicenseActionDetails
                {
                    action = ELicenseActions.CommitSiteWithData,
                    needToCheckLS = true,
                };
                packageCreator.licenseActionDetail.targetStoreDetailsStr = _infoStore.Location.ToString() + " " + _infoStore.InfoStoreType.ToString();

                foreach (var command in packageCommitCommands)
                {
                    if (command.CommitInfoItem.DeploySource != null)
                    {
                        var sourceStore = command.CommitInfoItem.DeploySource.InfoStore;
                        packageCreator.licenseActionDetail.sourceStoreDetailsStr = sourceStore.Location.ToString() + " " + sourceStore.InfoStoreType.ToString();
                        break;
                    }
                }

                var commitReport = _infoStore.CommitReport;
                bool createPackageSucceed = packageCreator.CreatePackage(packageCommitCommands, packageId,
                    SpoMigrationItemType.None,   commitReport);
                if (createPackageSucceed)
                {
                    Log.WriteLine(LogLevel.Info, this, "Package Created Successfully. Updating License File. Deducting " + packageCreator.licenseActionDetail.actionSize + " amount of license data");
                    // The license is charged only after the package was created, with the same
                    // licenseActionDetail whose actionSize is logged on the line above.
                    LicenseServiceClient.PerformAction(packageCreator.licenseActionDetail);
                    UpdateCommitCommandsInfoItem(packageCommitCommands, packageCommandRepo, packageCreator);
                }
                else
                {
                    failedMigartion = true;
                }
            }
            catch (Exception ex)
            {
                Log.WriteLine(LogLevel.Info, this, "Failed creating package {0}.", packageId, ex);
                _executionReport.AddEntry(ExecutionReportEntryType.Error, string.Format("Failed creating package {0}.", packageId), ex);
                failedMigartion = true;
            }
            return failedMigartion;
        }

        /// <summary>
        /// Adds one failed commit report entry per problem item the repository recorded, worded as
        /// a failed upload for files and a failed folder creation for folders, with the stored
        /// reason appended after the item URL. Items whose source is neither a file nor a folder
        /// are not reported.
        /// </summary>
        private void AddProblematicItemToReport(ICommitReport commitReport)
        {
            foreach (var pair in PackageCommandRepository.GetMigrationAPIProblematicItems())
            {
                if (pair.Key.SourceItem is SPS2003File)
                {
                    commitReport.AddItem("Uploading file", pair.Key, pair.Key, "Failed uploading file for Item URL: " + pair.Key.SourceItem.Url + ". " + pair.Value, false, false);
                }
                if (pair.Key.SourceItem is SPS2003Folder)
                {
                    commitReport.AddItem("Creating folder", pair.Key, pair.Key, "Failed creating folder for Item URL: " + pair.Key.SourceItem.Url + ". " + pair.Value, false, false);
                }
            }
        }

        /// <summary>
        /// Marks each packaged command's item as migrated and detaches it from its source. Folder
        /// items count as migrated only when their command carries a non-empty PackageId, other
        /// items always do. Files get SpsId "0" on every version from the newest back with
        /// DeploySource cleared per version; folders get the same on the item itself. The command
        /// is then removed under _lockObject, since several package jobs run this at once, and the
        /// creator's license fields are reset to null and zero on each pass.
        /// </summary>
        private void UpdateCommitCommandsInfoItem(List<CommitCommand> commands, PackageCommandRepository packageCommandRepo, PackageCreator packagecreator)
        {
            foreach (var cmd in commands)
            {
                InfoItem commitInfoItem = cmd.CommitInfoItem;
                if (cmd is CreateSPS2003FolderCommand)
                {
                    commitInfoItem.IsMigrationAPIMigratedItem = ((CreateSPS2003FolderCommand)cmd).PackageId != Guid.Empty ? true : false;
                }
                else
                {
                    commitInfoItem.IsMigrationAPIMigratedItem = true;
                }

                if (!(commitInfoItem is SPS2003Folder))
                {
                    InfoItem currentVersion = commitInfoItem.LastVersion;
                    while (currentVersion != null)
                    {
                        (currentVersion as SPS2003File).SpsId = "0";
                        currentVersion.DeploySource = null;
                        currentVersion = (SPS2003File)currentVersion.PrevVersion;
                    }
                }
                else
                {
                    (commitInfoItem as SPS2003Folder).SpsId = "0";
                    commitInfoItem.DeploySource = null;
                }
                commitInfoItem.RaiseModified();
                lock (_lockObject)
                {
                    RemoveCommand(cmd);
                }
                packagecreator.licenseActionDetail = null;
                packagecreator.licenseSize = 0;
            }
        }

        /// <summary>
        /// Copies the source site's Quick Launch to the target site. A disabled
        /// OptionUpdateSiteQuickLaunch counts as success, while an unavailable link resolver
        /// service, a target site that cannot be resolved, a null source Quick Launch, or an
        /// exception from UpdateQuickLaunch all return false. Sources read from disk supply their
        /// own include-subsites and include-pages flags; other sources use the command's
        /// current-navigation flags instead.
        /// </summary>
        public override bool CommitUpdateQuickLaunch(SPS2003.Commands.AddQuickLaunchCommand addQuickLaunchCommand)
        {
            if (!Talnelio.Common.Options.OptionUpdateSiteQuickLaunch)
            {
                // No need to handle this
                return true;
            }

            //New code to handle Quick Launch after Link Resolver Service deployment.
            if (!IsLinkResolverServiceAvailable)
            {
                // This check relies on IsLinkResolverServiceAvailable as set by BeforeCommit or
                // the most recent availability probe; no new probe is made here.
                Log.WriteLine(LogLevel.Debug, LogName, @"Failed updating Quick Launch of the target site '{0}' because either Link Resolver Service is unavailable or UseLinkResolverService flag is set to 'false' in the Deployer configuration file. Set UseLinkResolverService flag to 'true' in the Deployer.exe.config file in the Deployer installation folder and try again.", 
                    addQuickLaunchCommand.TargetSite.Title);
                ExecutionReport.AddEntry(ExecutionReportEntryType.Error, @"Failed updating Quick Launch of the target site '{0}' because either Link Resolver Service is unavailable or UseLinkResolverService flag is set to 'false' in the Deployer configuration file. See log for details.", addQuickLaunchCommand.TargetSite.Title );
                return false;
            }

            Site targetSiteManager;
            try
            {
                // Resolving the target site is the first call that can fail; its failure is
                // written to the log, the commit report and the execution report.
                targetSiteManager = SPS2003Converter.GetSiteManager(addQuickLaunchCommand.TargetSite);
            }
            catch (Exception ex)
            {
                (addQuickLaunchCommand).FailureMessage = Utils.GetExceptionStackMessages(ex);
                string Url = addQuickLaunchCommand.TargetSite != null
                                 ? (addQuickLaunchCommand.TargetSite).Url
                                 : "Unknown Site";
                string message = string.Format("Failed updating QuickLaunch {0}", Url);
                Log.WriteLine(LogLevel.Debug, LogName, message, ex);
                InfoStore.CommitReport.AddItem("Updating Quick Launch", null, (addQuickLaunchCommand).TargetSite, (addQuickLaunchCommand).FailureMessage, false);
                ExecutionReport.AddEntry(ExecutionReportEntryType.Error, "Failed updating Quick Launch of the target site", addQuickLaunchCommand.TargetSite );
                return false;
            }

            // The commit report gets a success entry before the update runs; if UpdateQuickLaunch
            // later throws, a second, failed entry is added for the same site.
            InfoStore.CommitReport.AddItem("Updating QuickLaunch of a site", null, addQuickLaunchCommand.TargetSite, "", true);
            Log.WriteLine(LogLevel.Info, LogName, "Updating Quick Launch for the target site '{0}' with url '{1}'", targetSiteManager.Title, targetSiteManager.Url);

            string quickLaunch = addQuickLaunchCommand.SourceQuickLaunch;
            Log.WriteLine(LogLevel.Debug, LogName, "The quick launch of the source site is '{0}'", quickLaunch);

            bool includePageNavigation = addQuickLaunchCommand.SourceIncludePageNavigation;
            Log.WriteLine(LogLevel.Debug, LogName, "The IncludePageNavigation of the source site is '{0}'", includePageNavigation);

            bool includeSubSiteNavigation = addQuickLaunchCommand.SourceIncludeSubSiteNavigation;
            Log.WriteLine(LogLevel.Debug, LogName, "The IncludeSubSiteNavigation of the source site is '{0}'", includeSubSiteNavigation);

            // A null source Quick Launch returns false after a debug log only, with no report
            // entry.
            if (quickLaunch == null)
            {
                Log.WriteLine(LogLevel.Debug, LogName, "Failed updating Quick Launch of the target site '{0}' because the quick launch of the source site is found to be null", addQuickLaunchCommand.TargetSite.Title);
                return false;
            }
            // The excluded current-navigation URLs and GUIDs are only logged here; the same
            // Hashtable is passed on unchanged to UpdateQuickLaunch.
            Hashtable excludedCurrentNavUrlsWithGuid = addQuickLaunchCommand.ExcludedCurrentNavUrlsWithGuid;
            IDictionaryEnumerator enumerator = addQuickLaunchCommand.ExcludedCurrentNavUrlsWithGuid.GetEnumerator();
            Log.WriteLine(LogLevel.Debug, LogName, "Updating hidden subsite and pages of source site to target site '{0}'", addQuickLaunchCommand.TargetSite.Title);
            while (enumerator.MoveNext())
            {
                Log.WriteLine(LogLevel.Debug, LogName, "The Url of hidden subsite or page is: '{0}'", enumerator.Key.ToString());
                Log.WriteLine(LogLevel.Debug, LogName, "The Guid of hidden subsite or page is: '{0}'", enumerator.Value.ToString());
            } 
            bool inheritCurrentNav = addQuickLaunchCommand.InheritCurrentNavigation;
            try
            {
                if (addQuickLaunchCommand.SourceSite.InfoStore.InfoStoreType == InfoStoreType.DiskContentSource)
                {
                    _contentManager.UpdateQuickLaunch(targetSiteManager, quickLaunch, inheritCurrentNav, includeSubSiteNavigation, includePageNavigation, excludedCurrentNavUrlsWithGuid);
                }
                else
                {
                    bool includeSubSites = addQuickLaunchCommand.CurrentIncludeSubsites;
                    bool includePages = addQuickLaunchCommand.CurrentIncludePages;
                    _contentManager.UpdateQuickLaunch(targetSiteManager, quickLaunch, inheritCurrentNav, includeSubSites, includePages, excludedCurrentNavUrlsWithGuid);
                }
            }
            catch (Exception ex)
            {
                addQuickLaunchCommand.FailureMessage = Utils.GetExceptionStackMessages(ex);
                string Url = addQuickLaunchCommand.TargetSite != null
                                 ? (addQuickLaunchCommand.TargetSite).Url
                                 : "Unknown Site";
                string message = string.Format("Failed updating QuickLaunch {0}", Url);
                Log.WriteLine(LogLevel.Debug, LogName, message, ex);
                InfoStore.CommitReport.AddItem("Updating Quick Launch", null, addQuickLaunchCommand.TargetSite, addQuickLaunchCommand.FailureMessage, false);
                ExecutionReport.AddEntry(ExecutionReportEntryType.Error, "Failed updating Quick Launch of the target site '{0}'.", Url); 
                return false;
            }
            Log.WriteLine(LogLevel.Info, LogName, "The updating of Quick Launch of Target Site '{0}' with url '{1}' is complete.", targetSiteManager.Title, targetSiteManager.Url);
            return true;
        }

        /// <summary>
        /// Copies the source site's top navigation bar to the target with the same guards as
        /// CommitUpdateQuickLaunch: a disabled OptionUpdateSiteTopNavigation counts as success, and
        /// an unavailable link resolver service or an unresolved target site returns false. Here an
        /// empty navigation string is rejected as well as null. Links the contents manager could
        /// not resolve come back as a list and each becomes a warning without turning the result to
        /// false.
        /// </summary>
        public override bool CommitUpdateTopNavigationBar(SPS2003.Commands.AddTopNavigationBarCommand addTopNavigationBarCommand)
        {
            if (!Talnelio.Common.Options.OptionUpdateSiteTopNavigation)
            {
                // No need to handle this
                return true;
            }

            //New code to handle Top Navigation Bar after Link Resolver Service deployment.
            if (!IsLinkResolverServiceAvailable)
            {
                Log.WriteLine(LogLevel.Debug, LogName, @"Failed updating TopNavigationBar of the target site '{0}' because either Link Resolver Service is unavailable or UseLinkResolverService flag is set to 'false' in the Deployer" +
                                                       " configuration file. Set UseLinkResolverService flag to 'true' in the Deployer.exe.config file in the Deployer installation folder and commit the site again.",
                    addTopNavigationBarCommand.TargetSite.Title);
                ExecutionReport.AddEntry(ExecutionReportEntryType.Error, @"Failed updating TopNavigationBar of the target site '{0}' because either Link Resolver Service is unavailable or UseLinkResolverService flag is set to 'false' in the Deployer configuration file. See log for details.", addTopNavigationBarCommand.TargetSite.Title);
                return false;
            }

            Site targetSiteManager;
            try
            {
                targetSiteManager = SPS2003Converter.GetSiteManager(addTopNavigationBarCommand.TargetSite);
            }
            catch (Exception ex)
            {
                (addTopNavigationBarCommand).FailureMessage = Utils.GetExceptionStackMessages(ex);
                string Url = addTopNavigationBarCommand.TargetSite != null
                                 ? (addTopNavigationBarCommand.TargetSite).Url
                                 : "Unknown Site";
                string message = string.Format("Failed updating TopNavigationBar of a site '{0}'", Url);
                Log.WriteLine(LogLevel.Info, LogName, message, ex);
                InfoStore.CommitReport.AddItem("Updating TopNavigationBar", null, addTopNavigationBarCommand.TargetSite, (addTopNavigationBarCommand).FailureMessage, false);
                ExecutionReport.AddEntry(ExecutionReportEntryType.Error, "Failed updating TopNavigationBar of the target site", addTopNavigationBarCommand.TargetSite);
                return false;
            }

            // As with Quick Launch, a success entry goes into the commit report before the update;
            // a thrown update adds a failed entry afterwards.
            InfoStore.CommitReport.AddItem("Updating TopNavigationBar of a site", null, addTopNavigationBarCommand.TargetSite, "", true);
            Log.WriteLine(LogLevel.Info, LogName, "Updating Top Navigation bar for the target site '{0}' with url '{1}'", targetSiteManager.Title, targetSiteManager.Url);

            string sourceTopNavigationBar = addTopNavigationBarCommand.SourceTopNavigationBar;
            Log.WriteLine(LogLevel.Debug, LogName, "The Top Navigation xml for the source site is '{0}'", sourceTopNavigationBar);
            if (String.IsNullOrEmpty(sourceTopNavigationBar))
            {
                Log.WriteLine(LogLevel.Debug, LogName, "The Top Navigation xml of the source site is null");
                return false;
            }

            bool sourceIncludePageNavigation = addTopNavigationBarCommand.SourceIncludePageNavigation;
            Log.WriteLine(LogLevel.Debug, LogName, "The boolean value of SourceIncludePageNavigation is '{0}'", sourceIncludePageNavigation);

            bool sourceIncludeSubSiteNavigation = addTopNavigationBarCommand.SourceIncludeSubSiteNavigation;
            Log.WriteLine(LogLevel.Debug, LogName, "The boolean value of SourceIncludeSubSiteNavigation is '{0}'", sourceIncludeSubSiteNavigation);

            bool onTopNavigationBar = addTopNavigationBarCommand.OnTopNavigationBar;
            Log.WriteLine(LogLevel.Debug, LogName, "The boolean value of OnTopNavigationBar is '{0}'", onTopNavigationBar);

            bool inheritParentNavigationBar = addTopNavigationBarCommand.InheritParentNavigationBar;
            Log.WriteLine(LogLevel.Debug, LogName, "The boolean value of InheritParentNavigationBar is '{0}'", inheritParentNavigationBar);

            bool isParentDeploySourceNull = addTopNavigationBarCommand.IsParentDeploySourceNull;
            Log.WriteLine(LogLevel.Debug, LogName, "The boolean value of IsParentDeploySourceNull is '{0}'", isParentDeploySourceNull);

            Hashtable excludedUrlsWithGuid = addTopNavigationBarCommand.ExcludedUrlsWithGuid;
            IDictionaryEnumerator enumerator = addTopNavigationBarCommand.ExcludedUrlsWithGuid.GetEnumerator();
            Log.WriteLine(LogLevel.Debug, LogName, "Updating hidden subsite and pages of source site to target site '{0}'", addTopNavigationBarCommand.TargetSite.Title);
            while (enumerator.MoveNext())
            {
                Log.WriteLine(LogLevel.Debug, LogName, "The Url of hidden subsite or page is: '{0}'", enumerator.Key.ToString());
                Log.WriteLine(LogLevel.Debug, LogName, "The Guid of hidden subsite or page is: '{0}'", enumerator.Value.ToString());
            }
            List<string> unResolvedLinks;
            try
            {
                // Disk sources pass their own subsite and page flags; other sources use the
                // command's global navigation flags. Both calls pass the same on-top, inherit and
                // parent-deploy-source flags and the excluded URL table.
                if (addTopNavigationBarCommand.SourceSite.InfoStore.InfoStoreType == InfoStoreType.DiskContentSource)
                {
                    unResolvedLinks = _contentManager.UpdateTopNavigationBar(targetSiteManager, sourceTopNavigationBar, sourceIncludeSubSiteNavigation,
                       sourceIncludePageNavigation, onTopNavigationBar, inheritParentNavigationBar, isParentDeploySourceNull, excludedUrlsWithGuid);
                }
                else
                {
                    bool currentIncludeSubSites = addTopNavigationBarCommand.GlobalIncludeSubSites;
                    Log.WriteLine(LogLevel.Debug, LogName, "The boolean value of SourceIncludePageNavigation is '{0}'", currentIncludeSubSites);
                    bool currentIncludePages = addTopNavigationBarCommand.GlobalIncludePages;
                    Log.WriteLine(LogLevel.Debug, LogName, "The boolean value of SourceIncludePageNavigation is '{0}'", currentIncludePages);
                    unResolvedLinks = _contentManager.UpdateTopNavigationBar(targetSiteManager, sourceTopNavigationBar, currentIncludeSubSites,
                      currentIncludePages, onTopNavigationBar, inheritParentNavigationBar, isParentDeploySourceNull, excludedUrlsWithGuid);
                }
            }
            catch (Exception ex)
            {
                (addTopNavigationBarCommand).FailureMessage = Utils.GetExceptionStackMessages(ex);
                string Url = addTopNavigationBarCommand.TargetSite != null
                                 ? (addTopNavigationBarCommand.TargetSite).Url
                                 : "Unknown Site";
                string message = string.Format("Failed updating TopNavigationBar of a site '{0}'", Url);
                Log.WriteLine(LogLevel.Info, LogName, message, ex);
                InfoStore.CommitReport.AddItem("Updating TopNavigationBar", null, addTopNavigationBarCommand.TargetSite, (addTopNavigationBarCommand).FailureMessage, false);
                ExecutionReport.AddEntry(ExecutionReportEntryType.Error, "Failed updating TopNavigationBar of the target site '{0}'", Url);
                return false;
            }

            // unResolvedLinks is assigned in both branches of the try and the catch returns, so it
            // is set whenever this loop runs.
            foreach (var item in unResolvedLinks)
            {
                ExecutionReport.AddEntry(ExecutionReportEntryType.Warning, "Failed to resolve Url '{0}'", item);
            }

            Log.WriteLine(LogLevel.Info, LogName, "The updating of Top Navigation Bar of Target Site '{0}' with url '{1}' is complete.", targetSiteManager.Title, targetSiteManager.Url);
            return true;
        }

        /// <summary>
        /// Uploads the list's InfoPath form templates that do not yet exist in the target. A list
        /// missing from the target store is skipped with true. Each template is tried separately: a
        /// failure appends to the command's FailureMessage on a new line and makes the whole result
        /// false but does not stop the remaining templates. One commit report entry records the
        /// overall outcome.
        /// </summary>
        private bool CreateInfoPathTemplates(CreateInfoPathTemplatesCommand cmd)
        {
            Log.WriteLine("Commands", "CreateInfoPathTemplates: {0}", cmd.List);
            if (!_infoStore.ItemExists(cmd.List))
            {
                Log.WriteLine("Commands", "SPSCommitter.ModifyListProperties was not committed since {0} does not exist", cmd.List);
                return true;
            }

            bool commitSucceeded = true;
            try
            {
                SPList list = SPS2003Converter.GetListManager(cmd.List);

                foreach (InfoPathTemplate template in cmd.List.Templates)
                {
                    if (!template.ExistInSP())
                    {
                        bool success;
                        try
                        {
                            //Checking whether a new content type has been added with the same name as the infopath template
                            //Afterwards we need to replace all the item names refering to infopath template if the infopath template gets added successfully.
                            string oldFormTemplateName = template.Title;
                            // The upload can rename the template, so its title is saved beforehand
                            // and compared afterwards. Casting to SPS2007ContentsManager means any
                            // other manager type throws here, which is recorded as that template's
                            // failure.
                            success = ((SPS2007ContentsManager)_contentManager).UploadInfoPathTemplate(list, template, cmd.List.TemplatesHandlingOption);
                            if (success)
                            {
                                //The following two lines are for filling up the choice values of the 'contentType'.
                                //Sadly the property values of the child items are not updated to a new list that gets created for the first three options. 
                                //Following for that, we have to explicitly update the choice values.
                                InfoItemProperty contentType = cmd.List.ChildrenPropertySet["ContentType"];
                                // After a successful upload the children's ContentType property is
                                // refreshed from the target list's ContentType choices and extra
                                // attributes, so child items can take the new template name as a
                                // value; when the target list has no such property, the children's
                                // choices are left as they were.
                                Property contentTypeProperty = list.Properties.GetPropertyByName("ContentType", true);
                                if (contentTypeProperty != null)
                                {
                                    contentType.SetListValues(contentTypeProperty.Choices);
                                    contentType.SetExtraData("PropertyExtraAttributesEntry", contentTypeProperty.ExtraAttributes);
                                }
                                

                                // A rename is detected with a case-insensitive comparison. Child
                                // items not yet in the target whose ContentType equals the old
                                // title exactly, case included, are switched to the new title; for
                                // example a template saved as "Quote" and uploaded as "Quote 2"
                                // moves children valued "Quote" to "Quote 2". Items already in the
                                // target keep their value.
                                if (string.Compare(oldFormTemplateName, template.Title, true) != 0)
                                {
                                    //This property has to change for all non-composite item.
                                    //Description : The infopath's content type in the target web has been renamed. And often even this content type's properties are also associated with the child items of the list.
                                    //In that case in the child item, we need to remove the reference to the old infopath content_type and associate the renamed infopath
                                    //Ex:during the course of run you named a previous content type 'Online Form'(or 'Form',Quote estimate) which is already existing in the target list as 'Quote Estimate'
                                    //And thereafter while updating the properties of the child its a surety that Quote estimate won't be getting updated as its a separate document.
                                    //You would need this info to update the list's data if it's required. 
                                    foreach (InfoItem item in cmd.List.AllNonCompositeDescendants)
                                    {
                                        if (!item.InfoStore.ItemExists(item))
                                        {
                                            object value = item.Properties[contentType];
                                            if (value is string && (string.Compare(oldFormTemplateName, value.ToString()) == 0))
                                            {
                                                item.Properties[contentType] = template.Title;
                                            }


                                        }
                                    }
                                }

                            }
                        }
                        catch (Exception ex)
                        {
                            success = false;
                            if (string.IsNullOrEmpty(cmd.FailureMessage))
                                cmd.FailureMessage = Utils.GetExceptionStackMessages(ex);
                            else
                                cmd.FailureMessage = cmd.FailureMessage + "\r\n" + Utils.GetExceptionStackMessages(ex);

                            Log.WriteLine(LogLevel.Error, LogName, "Failed creating InfoPath Form Template '{0}' (ID: {1}) for list '{2}' (URL: {3})", template.Title, template.Id, cmd.List.Title, cmd.List.Url, ex);
                            ExecutionReport.AddEntry(ExecutionReportEntryType.Error, "Failed creating InfoPath Form Template, See logs for details");
                        }

                        if (!success)
                            commitSucceeded = false;
                    }
                }
            }
            catch (Exception ex)
            {
                commitSucceeded = false;
                cmd.FailureMessage = Talnelio.Common.Utils.GetExceptionStackMessages(ex);
            }

            InfoStore.CommitReport.AddItem("Create InfoPath Form Templates", null, cmd.Item, commitSucceeded ? "" : cmd.FailureMessage, commitSucceeded);
            return commitSucceeded;
        }

        /// <summary>
        /// Area creation is not supported on this target; the exception reaches the catch in
        /// ConcreteCommitCommand, which logs it and returns false.
        /// </summary>
        protected override bool CommitCreateArea(CreateSPS2003AreaCommand cmd)
        {
            throw new NotImplementedException("Create area is NOT implemented for MOSS, please check!!!!");
        }

        /// <summary>
        /// Area renaming is not supported on this target and throws NotImplementedException to
        /// whoever calls it.
        /// </summary>
        protected override bool RenameSPS2003Area(RenameSPS2003ItemCommand cmd)
        {
            throw new NotImplementedException("Rename area is NOT implemented for MOSS, please check!!!!");
        }

        /// <summary>
        /// Applies the command's ACL to the target object for a site, list, folder or file. Entries
        /// whose entity is a target security entity with no SpsId are treated as invalid and
        /// collected once per Uid. Invalid entries are either removed from the ACL when
        /// OptionFixInvalidACLEntries is on, or the whole update fails with a report entry and a
        /// FailureMessage listing each entity. Any exception yields a failed report entry and
        /// false.
        /// </summary>
        private bool CommitManageAccessControlListMOSS(ManageSPS2007AccessControlListCommand cmd)
        {
            try
            {
                ISPSecurityElement file;

                // The manager type follows the item type, checked in this order; an item of any
                // other type throws DEUnexpectedException, which the catch below reports as a
                // failure.
                if (cmd.InfoItem is SPS2003Site)
                    file = SPS2003Converter.GetSiteManager((SPS2003Site)cmd.InfoItem);
                else if (cmd.InfoItem is SPS2003BaseList)
                    file = SPS2003Converter.GetListManager((SPS2003BaseList)cmd.InfoItem);
                else if (cmd.InfoItem is SPS2003Folder)
                    file = SPS2003Converter.GetFolderManager((SPS2003Folder)cmd.InfoItem);
                else if (cmd.InfoItem is SPS2003File)
                    file = SPS2003Converter.GetFileManager((SPS2003File)cmd.InfoItem);
                else
                    throw new DEUnexpectedException();

                // Prepare list of invalid entities:
                HashSet<string> invalidEntityProcessed = new HashSet<string>();
                SecurityEntityCollection invalidEntities = new SecurityEntityCollection();
                // Entities that are not ISPSecurityEntity are not checked at all, and those with
                // an SpsId count as valid; the HashSet keeps an entity listed once even when it
                // appears in several entries.
                foreach (AccessControlListEntry entry in cmd.ACL)
                {
                    ISPSecurityEntity entity = entry.Entity as ISPSecurityEntity;
                    if (entity == null || !string.IsNullOrEmpty(entity.SpsId))
                        continue;

                    // invalid entity

                    if (!invalidEntityProcessed.Contains(entry.Entity.Uid))
                    {
                        invalidEntities.Add(entry.Entity);
                        invalidEntityProcessed.Add(entry.Entity.Uid);
                    }
                }

                // log invalid entities
                if (invalidEntities.Count > 0)
                {
                    // Capacity is a rough 15 characters per invalid entity; the builder grows as
                    // needed.
                    StringBuilder sb = new StringBuilder(invalidEntities.Count * 15);
                    sb.AppendFormat("The following entities in the ACL of {0} are invalid:\r\n", cmd.InfoItem.Url);
                    foreach (SecurityEntity entity in invalidEntities)
                        sb.AppendFormat("{0} ({1})\r\n", entity.DisplayName, entity.Name);

                    Log.WriteLine(LogLevel.Error, LogName, sb.ToString());

                    bool bFix = false;
                    // If reading the option throws, the exception is swallowed and bFix stays
                    // false, which leads to the failure path.
                    try { bFix = Talnelio.Common.Options.OptionFixInvalidACLEntries;
                    }
                    catch { }
                    if (bFix)
                    {
                        // remove invalid entries
                        foreach (SecurityEntity entity in invalidEntities)
                            foreach (AccessControlListEntry entry in cmd.ACL.GetAccessControlEntries(entity))
                                cmd.ACL.RemoveEntry(entry);
                    }
                    else
                    {
                        InfoStore.CommitReport.AddItem("Update ACL", null, cmd.InfoItem, "Failed updating ACL due to invalid entities", false);

                        StringBuilder sb2 = new StringBuilder(invalidEntities.Count * 15);
                        sb2.AppendLine("Failed updating ACL due to invalid entities:");
                        foreach (SecurityEntity entity in invalidEntities)
                            sb2.AppendFormat("{0} ({1})\r\n", entity.DisplayName, entity.Name);

                        cmd.FailureMessage = sb2.ToString();
                        return false;
                    }
                }

                // The ACL, possibly trimmed above, is cast to SPPermissionCollection and stored on
                // the manager object before UpdateACL sends it.
                file.Permissions = (SPPermissionCollection)cmd.ACL;

                _contentManager.UpdateACL(file);

                InfoStore.CommitReport.AddItem("Update ACL", null, cmd.InfoItem, "", true);
                return true;
            }
            catch (Exception ex)
            {
                cmd.FailureMessage = Utils.GetExceptionStackMessages(ex);
                string url = cmd.InfoItem != null ? cmd.InfoItem.Url : "Unknown item";
                Log.WriteLine(LogLevel.Error, LogName, "Failed updating ACL for {0}", url, ex);
                InfoStore.CommitReport.AddItem("Update ACL", null, cmd.InfoItem, cmd.FailureMessage, false);
                return false;
            }
        }

        /// <summary>
        /// Pushes the site's role definitions to the target through the ISPS2007ContentsManager
        /// interface; a failure is logged at info level with the site URL, or "Unknown Site" when
        /// the command has none, and recorded as a failed report entry.
        /// </summary>
        protected override bool CommitUpdatePermissionsLevel(Talnelio.DE2.SPS2003.Security.UpdateSPS2007SecurityRolesCommand cmd)
        {
            try
            {
                Site site = SPS2003Converter.GetSiteManager(cmd.Site);
                ((ISPS2007ContentsManager)_contentManager).UpdateRoleDefinitionsInSite(site);
            }
            catch (Exception ex)
            {
                cmd.FailureMessage = Talnelio.Common.Utils.GetExceptionStackMessages(ex);
                string Url = cmd.Site != null ? cmd.Site .Url : "Unknown Site";
                string line = string.Format("Failed updating Permissions Levels of site: {0}", Url);
                Log.WriteLine(LogLevel.Info, LogName, line, ex);
                InfoStore.CommitReport.AddItem("Updating Permissions Levels", null, cmd.Site, cmd.FailureMessage, false);
                return false;
            }

            InfoStore.CommitReport.AddItem("Updating Site Permissions Levels", null, cmd.Site, "", true);
            return true;
        }

        /// <summary>
        /// This method gets called before the commit starts
        /// </summary>
        /// <returns></returns>
        protected override bool BeforeCommit()
        {
            //If the existing action is a commit and the corresponding destination configuration is MOSS
            //the corresponding license limits should be checked against the number of items to be deployed.
            if (!CheckLicenseValidity(true))
                return false;

            // Runs before any command, and a failed license check stops the commit. Availability
            // is probed even when OptionUseLinkResolverService is off, in which case the probe
            // returns false without contacting the service. A required but unreachable service
            // also stops the commit, and only a reachable one gets a registration queue, so
            // _qForRegistration stays null otherwise.
            UseLinkResolverService = Talnelio.Common.Options.OptionUseLinkResolverService;
            IsLinkResolverServiceAvailable = CheckLinkResolverServiceAvailability();
            if (UseLinkResolverService && !IsLinkResolverServiceAvailable)
            {
                Log.WriteLine(LogLevel.Error, "LinkResolverService", "Link Resolver Service is required in order to commit.");
                ExecutionReport.AddEntry(ExecutionReportEntryType.Error,
                                         "Link Resolver Service is required in order to commit.");
                return false;
            }

            if (IsLinkResolverServiceAvailable)
            {
                _qForRegistration = new Queue<object[]>();
            }
            return true;
        }

        /// <summary>
        /// This method gets called after commit ends
        /// </summary>
        protected override void AfterCommit()
        {
            // Re-checks the license after the commit; the result is discarded and does not change
            // the commit's outcome.
            CheckLicenseValidity();            
        }

        /// <summary>
        /// Finds list content types that the ContentType value mapping renames, reading the mapping
        /// for the ContentType child property of the list being created. For each mapping key
        /// matching a content type name in the list, it records that content type in
        /// _mappedCTObject and the key-to-value pair in the returned dictionary; with
        /// deleteContentType it also removes it from list.ContentTypes. Example: mapping Document
        /// to Report on a list with Item and Document returns {Document: Report} and, when
        /// deleting, leaves only Item. An unknown command type or missing property yields an empty
        /// dictionary.
        /// </summary>
        private Dictionary<string, string> RemoveCTsMappedToDifferentCTs(SPList list, CommitCommand cmd, bool deleteContentType)
        {
            //Let's check if the choice property has the mapping property. If it has then let's just remove it from the content type list so that on
            //choice ctype enabling , creating and updating choice values, the content types are not processed. 
            InfoItemProperty childPropertyContentType = null;
            Dictionary<string, string> mappedCTs = new Dictionary<string, string>();

            if (cmd is CreateSPS2003DocumentLibraryCommand)
                childPropertyContentType = ((CreateSPS2003DocumentLibraryCommand)cmd).NewDocumentLibrary.ChildrenPropertySet["ContentType"];
            else if (cmd is CreateSPS2003ImageLibraryCommand)
                childPropertyContentType = ((CreateSPS2003ImageLibraryCommand)cmd).NewImageLibrary.ChildrenPropertySet["ContentType"];
            else if (cmd is CreateSPS2003ListCommand)
                childPropertyContentType = ((CreateSPS2003ListCommand)cmd).NewList.ChildrenPropertySet["ContentType"];

            if (childPropertyContentType == null)
                return mappedCTs;

            _mappedCTObject = new List<SPContentTypeData>();
            IEnumerator previousValueMapping =
                _infoStore.GetPropertyValueMapping(childPropertyContentType).GetEnumerator();

            while (previousValueMapping.MoveNext())
            {
                if (previousValueMapping.Current != null)
                {
                    DictionaryEntry element = (DictionaryEntry)previousValueMapping.Current;

                    // list.ContentTypes is replaced by a fresh copy on each match, minus the
                    // matched entry when deleting.
                    for (int i = 0; i < list.ContentTypes.Count; i++)
                    {
                        if (list.ContentTypes[i].Name == element.Key.ToString())
                        {
                            _mappedCTObject.Add(list.ContentTypes[i]);
                            mappedCTs[element.Key.ToString()] = element.Value.ToString();

                            List<SPContentTypeData> cts = new List<SPContentTypeData>(list.ContentTypes);
                            if (deleteContentType) cts.RemoveAt(i);
                            list.ContentTypes = cts;
                        }
                    }
                }
            }

            return mappedCTs;
        }

        /// <summary>
        /// Creates the target list. For a list based on a non-global template with no feature ID,
        /// the content types are copied aside, mapped ones are removed, the list is created from
        /// the template by title, its Guid and Url are taken from the created list, and CreateList
        /// completes it with the saved content types. Every other list keeps its content types and
        /// goes through CreateList with the command's error info and no content type list to
        /// process.
        /// </summary>
        protected override SPList ConcreteCreateList(SPList list, SPS2003ListTemplate listTemplate, CommitCommand cmd)
        {
            if (listTemplate != null && !(listTemplate.Parent is SPS2003GlobalSiteTemplate))
            {
                if (list.FeatureId.Equals(Guid.Empty))
                {
                    // The snapshot is taken before RemoveCTsMappedToDifferentCTs deletes mapped
                    // types, so CreateList still sees the full set; only lists that support
                    // content types and have some contribute to it.
                    List<SPContentTypeData> CTsListToProcess = new List<SPContentTypeData>();
                    if (list.SupportContentType && list.ContentTypes.Count > 0)
                    {
                        CTsListToProcess.AddRange(list.ContentTypes);
                    }
                    Dictionary<string, string> previousValueMapping = RemoveCTsMappedToDifferentCTs(list, cmd, true);
                    SPList newList = _contentManager.CreateListFromListTemplate(list.ParentSite,
                                                                                list.Name, listTemplate.Title);
                    list.Guid = newList.Guid;
                    list.Url = newList.Url;
                    return _contentManager.CreateList(list, true, previousValueMapping, CTsListToProcess, _mappedCTObject);
                }
            }

            Dictionary<string, string> remainingPreviousValueMappings = RemoveCTsMappedToDifferentCTs(list, cmd, false);
            return _contentManager.CreateList(list, cmd.ErrorInfo, remainingPreviousValueMappings, null, _mappedCTObject);
        }

        /// <summary>
        /// After a group is recreated with a new ID, updates each original site that referred to
        /// its old ID. The member, owner and visitor associations are checked in that order and the
        /// first match wins; a match sets that association and the group creation link, while a
        /// site matching none gets a custom association only. The site's stored association is then
        /// switched from the old ID to the group's new SpsId.
        /// </summary>
        protected override void UpdateSiteGroupAssociation(SPGroup owningGroup, List<SPS2003Wss> originalSites, string owningGroupOldSPSId)
        {
            foreach (SPS2003Wss originalSite in originalSites)
            {
                Site newSite = SPS2003Converter.GetSiteManager(originalSite);

                if (originalSite.AssociateMemberGroup == owningGroupOldSPSId)
                {
                    _contentManager.SetSiteGroupAssociation(newSite, owningGroup, SPWebGroupType.Member);
                    _contentManager.SetSiteGroupCreation(newSite, owningGroup);
                }
                else if (originalSite.AssociateOwnerGroup == owningGroupOldSPSId)
                {
                    _contentManager.SetSiteGroupAssociation(newSite, owningGroup, SPWebGroupType.Owner);
                    _contentManager.SetSiteGroupCreation(newSite, owningGroup);
                }
                else if (originalSite.AssociateVisitorGroup == owningGroupOldSPSId)
                {
                    _contentManager.SetSiteGroupAssociation(newSite, owningGroup, SPWebGroupType.Visitor);
                    _contentManager.SetSiteGroupCreation(newSite, owningGroup);
                }
                else
                {
                    _contentManager.SetSiteGroupAssociation(newSite, owningGroup, SPWebGroupType.Custom);
                }

                originalSite.UpdateAssociateGroup(owningGroupOldSPSId, owningGroup.SpsId);
            }
        }

        /// <summary>
        /// Deletes the target object for a command. A delete that the deployment itself executed is
        /// replayed from the stored name, URL, item ID, site URL and list ID; otherwise the item's
        /// type picks the delete routine, checked in the order shown. On failure, including an
        /// exception or an unsupported type, the command's Item and CommitInfoItem are set to the
        /// item and false is returned.
        /// </summary>
        protected override bool CommitDelete(DeleteItemCommand cmd)
        {
            bool bSucceeded;

            InfoItem failedItem = null;
            InfoItem item = cmd.Item;
            try
            {
                if (cmd.DeploymentExecutedDeleteCommand)
                {
                    ListItem listItem = new ListItem(cmd.DeploymentItemName, cmd.DeploymentItemUrl,
                                                    cmd.DeploymentItemId);
                    bSucceeded = _contentManager.DeleteDocument(listItem, cmd.DeploymentSiteUrl,
                                                                cmd.DeploymentItemListID);
                }
                else if (item is SPS2003Wss)
                    bSucceeded = DeleteSPS2003Wss(cmd, (SPS2003Wss)item);
                else if (item is SPS2003DocumentLibrary)
                    bSucceeded = DeleteSPS2003List(cmd, (SPS2003DocumentLibrary)item);
                else if (item is SPS2003ImageLibrary)
                    bSucceeded = DeleteSPS2003List(cmd, (SPS2003ImageLibrary)item);
                else if (item is SPS2003List)
                    bSucceeded = DeleteSPS2003List(cmd, (SPS2003List)item);
                else if (item is SPS2003Folder)
                    bSucceeded = DeleteSPS2003Folder(cmd, (SPS2003Folder)item);
                else if (item is SPS2003File)
                    bSucceeded = DeleteSPS2003File(cmd, (SPS2003File)item);
                else
                    throw new DEUnexpectedException("item");
            }
            catch (Exception ex)
            {
                string cmdName = cmd.GetType().Name;
                Log.WriteLine(LogLevel.Error, LogName, "Failed committing {0}", cmdName, ex);
                bSucceeded = false;
            }

            if (!bSucceeded)
                failedItem = item;

            if (failedItem == null)
                return true;

            cmd.Item = failedItem;
            cmd.CommitInfoItem = cmd.Item;
            return false;
        }

        /// <summary>
        /// Delegates to the contents manager through ISPS2007ContentsManager, so the active manager
        /// has to implement that interface.
        /// </summary>
        protected override void AddPropertiesToDefaultView(SPList listToCreate, Talnelio.Common.SPS2003Handler.PropertyCollection properties)
        {
            ((ISPS2007ContentsManager)_contentManager).AddPropertiesToDefaultView(listToCreate, properties);
        }

        /// <summary>
        /// Adds content types to a target list. The manager is first given the property names
        /// GetUpdatedPropertyName reports for the list URL. New content types are converted
        /// together with their fields; one that fails to convert is silently left out while the
        /// rest are added. The source store type comes from the list's SourceXml when present and
        /// from the command otherwise. The method returns true unless an exception escapes to
        /// ConcreteCommitCommand.
        /// </summary>
        protected override bool CommitAddContentTypesToList(SPS2003.Commands.AddContentTypesToListCommand cmd)
        {
            ((ISPS2007ContentsManager)_contentManager).AddedMissingProperties = _contentManager.GetUpdatedPropertyName(cmd.List.Url);

            SPList listManager = SPS2003Converter.GetListManager(cmd.List);

            if (cmd._newContentTypes.Count() > 0)
            {
                List<SPContentTypeData> newData = new List<SPContentTypeData>();

                foreach (var newContentType in cmd._newContentTypes)
                {
                    try
                    {
                        SPContentTypeData SPContentType = SPS2003Converter.ConvertToSPContentTypeData(newContentType);
                        foreach (var field in newContentType.Fields)
                        {
                            var tmp = SPS2003Converter.CreatePropertyFromInfoItemProperty(field);
                            SPContentType.Fields.Add(Property.ToField(tmp));
                        }
                        newData.Add(SPContentType);
                    }
                    catch { }
                }
                listManager.ContentTypes.AddRange(newData);
            }
            string sourceInfoStoreType = listManager.SourceXml != null ? listManager.SourceXml.SourceInfoStoreType : cmd.sourceInfoStoreType;
            ((ISPS2007ContentsManager)_contentManager).AddContentTypesToList(listManager, cmd.IsNewlyCreatedList, cmd.mappedCTDictionary, cmd.sourceFieldList,
                sourceInfoStoreType);
            return true;
        }

        /// <summary>
        /// Rebuilds lookup site columns on the target from the source site's lookup columns, keyed
        /// by column name with the ID of the list each one looks at. A duplicate column name makes
        /// Dictionary.Add throw, which lands in the catch and returns false. A false result from
        /// the contents manager is only logged and the method still returns true; with no site
        /// columns or no lookups, nothing is sent.
        /// </summary>
        protected bool UpdateLookupSiteColumns(SPS2003.Commands.UpdateLookupSiteColumnsCommand cmd)
        {
            string targetUrl = cmd.TargetUrl;
            //key - column name, value- list id
            Dictionary<string, string> dic = new Dictionary<string, string>(0);

            try
            {
                Site sourceSite = SPS2003Converter.GetSiteManager(cmd.SourceSite);
                if (sourceSite.SiteColumns != null && sourceSite.SiteColumns.Count > 0)
                {
                    foreach (Property column in sourceSite.SiteColumns)
                    {
                        if (column.IsLookup)
                        {
                            dic.Add(column.Name, column.IdOfListLookingAt);
                        }
                    }

                    if (dic.Count > 0)
                    {
                        if (!_contentManager.UpdateLookupSiteColumns(targetUrl, dic))
                        {
                            Log.WriteLine(LogName, "Failed updating Lookup Site Columns for site: '{0}'", targetUrl);
                        }
                    }
                }
            }
            catch (Exception excep)
            {
                cmd.FailureMessage = Utils.GetExceptionStackMessages(excep);
                string Url = cmd.SourceSite != null ? cmd.SourceSite.Url : "Unknown Site";
                string message = string.Format("Failed updating Lookup Site Columns for site '{0}'", Url);
                Log.WriteLine(LogLevel.Info, LogName, message, excep);
                ExecutionReport.AddEntry(ExecutionReportEntryType.Error, "Failed updating Lookup Site Columns", cmd.SourceSite );
                return false;
            }
            return true;
        }

        /// <summary>
        /// Rewrites lookup-style values on every version of the new file, oldest first, so they
        /// suit the target: multi-lookup and multiple-choice values are converted according to
        /// OptionAutoFixLookup, and plain lookup values are remapped to the target list through
        /// GetUpdatedLookupValue. The three if blocks run in sequence for each property, so a
        /// property that matches more than one gets each later rewrite on top of the earlier one.
        /// </summary>
        protected void FixLookupPropertyValue(CreateSPS2003FileCommand cmd)
        {
            // 1. need to fill the list values of the property
            // 2. if the property value should be a choice for targetInfoStore
            //    we need to fix the propertyValue string
            for (SPS2003File fileVersion = cmd.NewFile.OldestVersion as SPS2003File;
                fileVersion != null; 
                fileVersion = fileVersion.NextVersion as SPS2003File)
            {
                foreach (InfoItemProperty property in fileVersion.PropertySet)
                {
                    // Multi-lookup values are held as one string and null values are skipped.
                    // Managed metadata values go through UpdateOriginalChoiceValue when list
                    // values exist and are otherwise left alone.
                    if (property.PropertyType == PropertyType.LookUpMulti)
                    {
                        object propertyValue = fileVersion.Properties[property];
                        if (propertyValue == null)
                            continue;

                        //For the Set Columns of WssWeb, the Value is set as choice for Managed Metadata Column in order to migrate the set we need to the Set column only in migration case
                        if (property.IsManagedMetadataProperty)
                        {
                            String[] values = new string[] { propertyValue.ToString() };
                            if (property.ListValues != null)
                            {
                                fileVersion.Properties[property] = UpdateOriginalChoiceValue(property.ListValues, values)[0];
                            }
                        }
                        else
                        {
                            // Every ID-value separator ;# becomes ;* first. Cascade mode restores
                            // the original text when the list values contain it; single-value mode
                            // keeps only the text after the separator, trimmed, if that text is
                            // one of the list values. Example: 3;#Sales becomes 3;*Sales, then in
                            // single-value mode Sales when the list holds Sales, and stays
                            // 3;*Sales otherwise.
                            string tmpValue = propertyValue.ToString().Replace(";#", ";*");

                            if (property.ListValues != null && property.ListValues.Count > 0 && Talnelio.Common.Options.OptionAutoFixLookup == LookupToChoice.AsACascade)
                            {
                                string valueAfterReplacel = tmpValue.Replace(";*", ";#");
                                if (property.ListValues.Contains(valueAfterReplacel))
                                {
                                    tmpValue = valueAfterReplacel;
                                }
                            }
                            if (Talnelio.Common.Options.OptionAutoFixLookup == LookupToChoice.AsASingeValue)
                            {
                                string tmpValueSingle = tmpValue;
                                int index = tmpValue.IndexOf(";*");
                                if (index != -1)
                                {
                                    tmpValueSingle = tmpValue.Substring(index + 2);
                                }
                                index = tmpValue.IndexOf(";#");
                                if (index != -1)
                                {
                                    tmpValueSingle = tmpValue.Substring(index + 2);
                                }
                                if (property.ListValues != null && property.ListValues.Contains(tmpValueSingle.Trim()))
                                {
                                    tmpValue = tmpValueSingle.Trim();
                                }
                            }
                            fileVersion.Properties[property] = tmpValue;
                        }
                    }

                    // Multiple-choice values are a string array; a null array is skipped, and a
                    // managed metadata property maps its values through UpdateOriginalChoiceValue
                    // only when list values exist.
                    if (property.PropertyType == PropertyType.MultipleChoice)
                    {
                        string[] values = (string[])fileVersion.Properties[property];

                        if (values == null)
                            continue;

                        if (property.IsManagedMetadataProperty)
                        {
                            //Value fix
                            if (property.ListValues == null)
                            {
                                fileVersion.Properties[property] = values;
                            }
                            else
                            {
                                fileVersion.Properties[property] = UpdateOriginalChoiceValue(property.ListValues, values);
                            }
                        }
                        else
                        {
                            // The choices copy has each ;# turned into ;*, and tmp starts as an
                            // array of nulls of the same length, filled only for choices processed
                            // below.
                            List<string> choices = new List<string>(values);
                            string[] tmp = new string[choices.Count];

                            for (int i = 0; i < choices.Count; i++)
                            {
                                if (choices[i].Contains("#"))
                                    choices[i] = choices[i].Replace(";#", ";*");
                            }
                            bool update = false;
                            // In cascade mode the property's own ListValues are rewritten to the
                            // ;* form; in single-value mode they are cut to the text after the
                            // separator, dropping empty entries. The change is made on the
                            // property object, so later versions handled in this loop see the
                            // rewritten list values.
                            if (Talnelio.Common.Options.OptionAutoFixLookup == LookupToChoice.AsACascade)
                            {
                                List<string> cTypeList = new List<string>();
                                foreach (String tempStr in property.ListValues)
                                {
                                    string temp = tempStr;
                                    if (temp.Contains(";#"))
                                    {
                                        temp = tempStr.Replace(";#", ";*");
                                    }
                                    cTypeList.Add(temp);
                                }
                                property.ListValues = cTypeList;
                            }
                            if (property.ListValues != null && Talnelio.Common.Options.OptionAutoFixLookup == LookupToChoice.AsASingeValue)
                            {
                                List<string> cTypeList = new List<string>();
                                foreach (String tempStr in property.ListValues)
                                {
                                    if (!string.IsNullOrEmpty(tempStr))
                                    {
                                        int itemIndex;
                                        string tempStr1 = tempStr;
                                        itemIndex = tempStr.IndexOf(";*");
                                        if (itemIndex != -1)
                                        {
                                            tempStr1 = tempStr.Substring(itemIndex + 2);
                                        }
                                        itemIndex = tempStr.IndexOf(";#");
                                        if (itemIndex != -1)
                                        {
                                            tempStr1 = tempStr.Substring(itemIndex + 2);
                                        }
                                        cTypeList.Add(tempStr1);
                                    }
                                }
                                property.ListValues = cTypeList;
                            }
							for (int i = 0; i < choices.Count; i++)
							{
								string choice = choices[i];
								// A choice is skipped when it is null, or in cascade mode when it
								// lacks ;*; in the other modes every non-null choice is processed.
								// Skipped positions remain null in tmp, and tmp replaces the
								// stored value only if at least one choice was processed.
								if (choice == null || !(choice.Contains(";*") || Talnelio.Common.Options.OptionAutoFixLookup != LookupToChoice.AsACascade))
									continue;
								tmp[i] = choice;
								if (Talnelio.Common.Options.OptionAutoFixLookup == LookupToChoice.AsACascade)
								{
									string valueAfterRepl = tmp[i].Replace(";*", ";#");
									if (property.ListValues.Contains(valueAfterRepl))
									{
										tmp[i] = valueAfterRepl;
									}
								}
								// Example in single-value mode: 7;*North gives North, trimmed only
								// when the list values contain the trimmed form.
								if (Talnelio.Common.Options.OptionAutoFixLookup == LookupToChoice.AsASingeValue)
								{
									String tmpValueSingle = tmp[i];
									int index = tmp[i].IndexOf(";*");
									if (index != -1)
									{
										tmpValueSingle = tmp[i].Substring(index + 2);
									}
									index = tmp[i].IndexOf(";#");
									if (index != -1)
									{
										tmpValueSingle = tmp[i].Substring(index + 2);
									}
									if (property.ListValues != null && property.ListValues.Contains(tmpValueSingle.Trim()))
									{
										tmpValueSingle = tmpValueSingle.Trim();
									}
									tmp[i] = tmpValueSingle;
								}
								update = true;
							}

                            if (update)
                            {
                                fileVersion.Properties[property] = tmp;
                            }
                        }
                    }

                    // Plain lookups skip built-in internal lookups, properties that are not
                    // SPS2003InfoItemProperty, and null values; a string or string array is
                    // normalized to an array and any other value type is left untouched.
                    if (property.IsLookupProperty)
                    {
                        if (property.BuiltInProperty && property.IsInternalLookupProperty)
                        {
                            continue;
                        }
                        if (!(property is SPS2003InfoItemProperty))
                        {
                            continue;
                        }
                        object propertyValue = fileVersion.Properties[property];
                        List<string> lookupList = new List<string>();

                        if (propertyValue == null)
                        {
                            // That is fine, the value is not specified
                            continue;
                        }

                        //The value may be string like ";#" or string[]
                        //Get the string list
                        string[] returnValues;


                        if (propertyValue is string[])
                        {
                            returnValues = propertyValue as string[];
                        }
                        else if (propertyValue is string)
                        {
                            returnValues = new string[] { propertyValue.ToString() };
                        }
                        else
                        {
                            continue;
                        }

                        foreach (string value in returnValues)
                        {
                            // If the property has no looked-at list GUID the loop stops at the
                            // first value with lookupList empty, so the property is written as an
                            // empty array. Values that GetUpdatedLookupValue maps to null or empty
                            // are dropped, and the rest are written back as an array even when the
                            // original was a single string.
                            Guid LookupListGuid = LookupUtils.GetLookingAtListGuid(property);
                            if (LookupListGuid == Guid.Empty)
                            {
                                break;
                            }
                            string updatedLookupValue = GetUpdatedLookupValue(value, property, LookupListGuid, fileVersion);
                            if (!string.IsNullOrEmpty(updatedLookupValue))
                            {
                                lookupList.Add(updatedLookupValue);
                            }
                        }

                        fileVersion.Properties[property] = lookupList.ToArray();
                    }
                }
            }
        }

        /// <summary>
        /// Queues a registration of the source-to-target mapping with the link resolver service and
        /// drains the queue straight away. It returns false for a null source, a source store type
        /// not named in LinkResolverSupportedInfoStoreType, an unavailable service, or no
        /// IURLRedirRegister resolved for the store type name. An exception re-probes availability
        /// and returns false.
        /// </summary>
        protected override bool RegisterToLinkResolverService(InfoItem sourceItem, InfoItem targetItem)
        {
            if (sourceItem == null) return false;

            if (!Enum.IsDefined(typeof(LinkResolverSupportedInfoStoreType), sourceItem.InfoStore.InfoStoreType.ToString()))
                return false;

            if (!IsLinkResolverServiceAvailable)
                return false;

            try
            {
                var iocContainer = Container.Current;
                // The IoC container resolves the registrar by the store type's name, the same
                // string checked against the supported enum above.
                var urlRedirRegister = iocContainer.Resolve<IURLRedirRegister>(sourceItem.InfoStore.InfoStoreType.ToString());
                if (urlRedirRegister == null)
                    return false;

                ExecutionReport.AddEntry(ExecutionReportEntryType.Info, "Registering the item '{0}' to Link Resolver Service.", targetItem.Url);
                // Enqueue and dequeue both lock the queue object itself; RegisterItems then drains
                // the queue on this thread.
                lock (_qForRegistration)
                {
                    _qForRegistration.Enqueue(new Object[] { RegistrationType.Register, sourceItem, targetItem, urlRedirRegister });
                }
                RegisterItems();
                return true;
            }
            catch (Exception)
            {
                IsLinkResolverServiceAvailable = CheckLinkResolverServiceAvailability();
            }
            return false;
        }

        /// <summary>
        /// Drains _qForRegistration, performing each register or unregister entry through the
        /// service reference stored with it. Each entry is dequeued under the queue lock, while the
        /// Count check in the loop condition is read outside it. An exception on one entry
        /// re-probes the service and adds a warning with its message, then the loop moves to the
        /// next entry. A false result from the service is neither logged nor reported.
        /// </summary>
        private void RegisterItems()
        {
            while (_qForRegistration.Count != 0)
            {
                try
                {
                    Object[] args;
                    lock (_qForRegistration)
                    {
                        args = _qForRegistration.Dequeue();
                    }
                    // Slot positions come from RegistrationArgsIndex; for unregistration the
                    // target slot holds the URL list instead of an item.
                    var source = (InfoItem)args[(int)RegistrationArgsIndex.SourceItem];

                    switch ((RegistrationType)args[(int)RegistrationArgsIndex.RegistrationType])
                    {
                        case RegistrationType.Register:
                            var target = (InfoItem)args[(int)RegistrationArgsIndex.TargetItem];
                            var urlRedirRegister = (IURLRedirRegister)args[(int)RegistrationArgsIndex.ServiceReference];
                            Log.WriteLine(LogLevel.Verbose, this,
                                          string.Format("Begin registration of '{0}' with the Link Resolver Service",
                                                        source.Url));
                            if (urlRedirRegister.RegisterToRedirectorService(_contentManager, source, target))
                            {
                                Log.WriteLine(LogLevel.Verbose, this,
                                              string.Format("Succesfully registered '{0}' with the Link Resolver Service",
                                                            source.Url));
                            }
                            break;
                        case RegistrationType.Unregister:
                            var urlsList = (List<RegisterUrlRequest>)args[(int)RegistrationArgsIndex.TargetItem];
                            var urlRedirUnRegister = (IURLRedirUnRegister)args[(int)RegistrationArgsIndex.ServiceReference];
                            Log.WriteLine(LogLevel.Verbose, this,
                                          string.Format("Begin unregistration of '{0}' from the Link Resolver Service",
                                                        source.Url));
                            if (urlRedirUnRegister.UnRegisterFromRedirectorService(_contentManager, source, urlsList))
                            {
                                Log.WriteLine(LogLevel.Verbose, this,
                                              string.Format("Successfully unregistered '{0}' from the Redirector Service",
                                                            source.Url));
                            }
                            break;
                        default:
                            break;
                    }
                }
                catch (Exception exc)
                {
                    IsLinkResolverServiceAvailable = CheckLinkResolverServiceAvailability();
                    if (ExecutionReport != null)
                    {
                        ExecutionReport.AddEntry(ExecutionReportEntryType.Warning, exc.Message);
                    }
                }
            }
           
        }

        /// <summary>
        /// Queues removal of the source item and its associated URLs from the link resolver
        /// service, with the same guards and failure handling as registration. The associated URLs
        /// are gathered before queueing, so a failure there takes the exception path and returns
        /// false without queueing anything.
        /// </summary>
        protected override bool UnRegisterFromLinkResolverService(InfoItem sourceItem)
        {
            if (sourceItem == null) return false;

            if (!Enum.IsDefined(typeof(LinkResolverSupportedInfoStoreType), sourceItem.InfoStore.InfoStoreType.ToString()))
                return false;

            if (!IsLinkResolverServiceAvailable)
                return false;

            try
            {
                var iocContainer = Container.Current;
                var urlRedirUnRegister = iocContainer.Resolve<IURLRedirUnRegister>(sourceItem.InfoStore.InfoStoreType.ToString());
                if (urlRedirUnRegister == null)
                    return false;

                ExecutionReport.AddEntry(ExecutionReportEntryType.Info, "UnRegistering the item '{0}' (and its children, if exists) from Link Resolver Service", sourceItem.Url);
                var associatedUrlsList = urlRedirUnRegister.GetAllAssociatedUrlsOfItem(sourceItem);
                lock (_qForRegistration)
                {
                    _qForRegistration.Enqueue(new Object[] { RegistrationType.Unregister, sourceItem, associatedUrlsList, urlRedirUnRegister });
                }
                RegisterItems();
                return true;
            }
            catch (Exception)
            {
                IsLinkResolverServiceAvailable = CheckLinkResolverServiceAvailability();
            }
            return false;
        }

        /// <summary>
        /// Probes the link resolver service and stores the answer in
        /// IsLinkResolverServiceAvailable. With OptionUseLinkResolverService off it returns false
        /// without touching the property. The service is reached through SPS2007ContentsManager, so
        /// any other manager type throws and, like a failed probe, gives a logged error, a warning
        /// entry and false.
        /// </summary>
        protected override bool CheckLinkResolverServiceAvailability()
        {
            if (!Talnelio.Common.Options.OptionUseLinkResolverService)
                return false;
            try
            {
                IsLinkResolverServiceAvailable = ((SPS2007ContentsManager)_contentManager).RedirectorService.TestConnectivity();
                if (IsLinkResolverServiceAvailable)
                    ExecutionReport.AddEntry(ExecutionReportEntryType.Info, "Test connectivity succeeded to Link Resolver Service");
                return IsLinkResolverServiceAvailable;
            }
            catch(Exception exc)
            {
                Log.WriteLine(LogLevel.Error , "RedirectorService" , "Test connectivity to Link Resolver Service failed." , exc );
                ExecutionReport.AddEntry(ExecutionReportEntryType.Warning, "Test connectivity to Link Resolver Service failed", exc);
                return false;
            }
        }

        /// <summary>
        /// Adds the file's web parts to its page on the target, skipping parts already listed in
        /// CommittedWebParts. Files that are not pages or have no web parts return true at once.
        /// Afterwards the file's parts are replaced with those the manager returns and the earlier
        /// committed ones are re-added, and CommittedWebParts is rebuilt from the earlier IDs plus
        /// each newly committed part; any part that failed logs its error and makes the result
        /// false. The web part mapping entry is cleared in every case.
        /// </summary>
        public override bool AddWebPartsToPage(AddWebPartsCommand cmd)
        {
            SPS2003File file = cmd.Item.LastVersion as SPS2003File;

            if (file == null || file.IsPage == false || file.TzSPWebPartCollection .Count == 0)
                return true;

            GetTargetZonesFromMapping(cmd);
            PopulateWebPartMappingEntry(cmd);

            try
            {
                string webUrl = file.GetParentList().GetParentSite().Url;
                InfoStoreType sourceInfoStoreType = cmd.SourceFile.InfoStore.InfoStoreType;

                Log.WriteLine(LogLevel.Error, LogName, "Adding web parts to the page '{0}'.", file.Url);
                ExecutionReport.AddEntry(ExecutionReportEntryType.Info, "Adding web parts to the page '{0}'.", file.Url);

                // CommittedWebParts is a pipe-separated list of UniqueIds. Example: with a|b
                // stored and parts a, b and c on the file, only c is sent; if c commits, the field
                // becomes a|b|c.
                string[] committedWebPartList = cmd.CommittedWebParts.Split(StringSplits.Pipe, StringSplitOptions.RemoveEmptyEntries);
                TzSPWebPartCollection webParts = new TzSPWebPartCollection();
                TzSPWebPartCollection committedWebParts = new TzSPWebPartCollection();
                foreach (TzSPWebPart webPart in file.TzSPWebPartCollection)
                {
                    if (Array.IndexOf(committedWebPartList, webPart.UniqueId) == -1)
                    {
                        webParts.Add(webPart);
                    }
                    else
                    {
                        committedWebParts.Add(webPart);
                    }
                }
                if (webParts.Count == 0)
                {
                    Log.WriteLine(LogLevel.Error, LogName, "No Web Part found to commit.");
                }

                object title = cmd.SourceFile.Properties["Title"];
                object contentType = file.Properties.GetPropertyValueByDisplayName("Content Type");
                TzSPWebPartCollection alreadyCommittedWPs;
                string errors;
                // Wiki page handling applies to ECM workspace sources whose title is neither Web
                // Part Page nor Basic Page and whose content type is Wiki Page, and to site or web
                // application sources with that content type; everything else uses the ordinary
                // page call.
                if ((sourceInfoStoreType == InfoStoreType.ECMWorkspace) && (title != null)
                    && (!title.Equals("Web Part Page")) && (!title.Equals("Basic Page")) && contentType.Equals("Wiki Page") && !contentType.Equals("Document"))
                {
                    _contentManager.AddWebPartsToWikiPage(webUrl, file.Url, webParts, false, true, out alreadyCommittedWPs, out errors);
                }
                else if (sourceInfoStoreType == InfoStoreType.SPWeb || sourceInfoStoreType == InfoStoreType.SPWebApp)
                {
                    if (contentType.Equals("Wiki Page"))
                    {
                        _contentManager.AddWebPartsToWikiPage(webUrl, file.Url, webParts, false, false, out alreadyCommittedWPs,
                                                           out errors);
                    }
                    else
                    {
                        _contentManager.AddWebPartsToPage(webUrl, file.Url, webParts, out alreadyCommittedWPs, out errors);
                    }
                }
                else
                {
                    _contentManager.AddWebPartsToPage(webUrl, file.Url, webParts, out alreadyCommittedWPs, out errors);
                }

                if (!String.IsNullOrEmpty(errors))
                    ExecutionReport.AddEntry(ExecutionReportEntryType.Warning, errors);

                file.ReplaceWebPartsOfFile(alreadyCommittedWPs);

                file.AddWebPartsToFile(committedWebParts);

                bool success = true;
                StringBuilder tempBuilder = new StringBuilder();
                foreach (TzSPWebPart webPart in committedWebParts)
                {
                    tempBuilder.AppendFormat(webPart.UniqueId + "|", string.Empty);
                }
                foreach (TzSPWebPart webPart in alreadyCommittedWPs)
                {
                    if (webPart.Committed)
                    {
                        tempBuilder.AppendFormat(webPart.UniqueId + "|", string.Empty);
                    }
                    else
                    {
                        success = false;
                        Log.WriteLine(LogLevel.Error, LogName, webPart.CommitError);
                        ExecutionReport.AddEntry(ExecutionReportEntryType.Error, webPart.CommitError);
                    }
                }

                cmd.CommittedWebParts = tempBuilder.ToString().TrimEnd(StringSplits.Pipe);
                return success;
            }
            catch (Exception ex)
            {
                // The one error code checked here is reported as a missing welcome page; every
                // other exception is reported as a general failure to add web parts.
                if (ex is TalnelioException && ((TalnelioException)ex).ErrorInfo.ErrorCode == 19851016)
                {
                    Log.WriteLine(LogLevel.Error, LogName, @"Welcome page '{0}' does not exist for the web. See logs for detail.", file.Url, ex);
                    ExecutionReport.AddEntry(ExecutionReportEntryType.Error, @"Welcome page does not exist for the web '{0}'. See logs for detail.", file.Url);
                }
                else 
                {
                    Log.WriteLine(LogLevel.Error, LogName, "Failed adding web parts to the page '{0}'", file.Url, ex);
                    ExecutionReport.AddEntry(ExecutionReportEntryType.Error, @"Failed adding web parts to the page '{0}'. See logs for detail.", file.Url);
                }
                return false;
            }
            finally
            {
                // Cleared in finally so the mapping entry populated above does not outlive this
                // call, whether the add succeeded, failed or threw.
                ClearWebPartMappingEntry(cmd);
            }
        }

        /// <summary>
        /// Adds the site's welcome page web parts. Unlike AddWebPartsToPage, a site with no welcome
        /// page web parts returns false, and any previously committed entry makes it return true
        /// without trying again. Target and source store types, plus whether the site is a
        /// document, meeting or blog site, pick between replacing the page's web parts outright and
        /// adding them to a wiki page. Committed parts are appended to CommittedWebParts by
        /// UniqueId, or by title when the ID is null; a failed part makes the result false.
        /// </summary>
        public override bool AddWelcomePageWebPartsToPage(AddWelcomePageWebPartsCommand cmd)
        {
            SPS2003Site file = cmd.Item as SPS2003Site;

            if (file == null || file.WelcomePageWebParts == null || file.WelcomePageWebParts.Count == 0)
                return false;

            string[] committedWebPartList = cmd.CommittedWebParts.Split(StringSplits.Pipe, StringSplitOptions.RemoveEmptyEntries);
            string welcomePageUrl = file.WelcomePageUrl;

            if (committedWebPartList.Length != 0)
            {
                Log.WriteLine(LogLevel.Error, LogName, "Escaped retrying to add webparts to the welcome page '{0}'.", welcomePageUrl);
                return true;
            }

            GetTargetZonesFromMapping(cmd);
            PopulateWebPartMappingEntry(cmd);

            try
            {
                TzSPWebPartCollection webParts = new TzSPWebPartCollection();
                TzSPWebPartCollection alreadyCommittedWPs;
                string errors;
                bool success = true;

                string webUrl = file.Url;
                InfoStoreType sourceInfoStoreType = cmd.SourceSite.InfoStore.InfoStoreType;
                InfoStoreType targetInfoStoreType = file.InfoStore.InfoStoreType;

                Log.WriteLine(LogLevel.Error, LogName, "Adding web parts to the welcome page '{0}'.", welcomePageUrl);
                ExecutionReport.AddEntry(ExecutionReportEntryType.Info, "Adding web parts to the welcome page '{0}'.", welcomePageUrl);
                
                webParts.AddRange(file.WelcomePageWebParts);

                // Disk targets and document, meeting and blog sites have their existing web parts
                // removed first and get the ordinary page call; the remaining branches use the
                // wiki call, and only the final fallback passes the site's IsEnterpriseWiki flag.
                if (targetInfoStoreType == InfoStoreType.DiskContentSource || file.IsDocumentSite || file.IsMeetingSite || file.IsBlogSite)
                {
                    _contentManager.RemoveExistingWebParts(webUrl, welcomePageUrl);
                    _contentManager.AddWebPartsToPage(webUrl, welcomePageUrl, webParts, out alreadyCommittedWPs, out errors);
                }
                else if (sourceInfoStoreType == InfoStoreType.ECMWorkspace &&
                         (targetInfoStoreType == InfoStoreType.SPWebApp || targetInfoStoreType == InfoStoreType.SPWeb))
                {
                    _contentManager.AddWebPartsToWikiPage(webUrl, welcomePageUrl, webParts, false, true,
                                                       out alreadyCommittedWPs, out errors);
                }
                else if (sourceInfoStoreType == InfoStoreType.DiskContentSource &&
                         (targetInfoStoreType == InfoStoreType.SPWeb || targetInfoStoreType == InfoStoreType.SPWebApp ||
                          targetInfoStoreType == InfoStoreType.SPRemoteWeb || targetInfoStoreType == InfoStoreType.SPRemoteWebApp))
                {
                    _contentManager.AddWebPartsToWikiPage(webUrl, welcomePageUrl, webParts, false, true,
                                                       out alreadyCommittedWPs, out errors);
                }
                else if (targetInfoStoreType == InfoStoreType.SPWebApp)
                {
                    _contentManager.AddWebPartsToWikiPage(webUrl, welcomePageUrl, webParts, false, false, out alreadyCommittedWPs,
                                out errors);
                }
                else
                {
                    _contentManager.AddWebPartsToWikiPage(webUrl, welcomePageUrl, webParts, file.IsEnterpriseWiki, false, out alreadyCommittedWPs,
                                out errors);
                }

                if (!String.IsNullOrEmpty(errors))
                    ExecutionReport.AddEntry(ExecutionReportEntryType.Warning, errors);

                string tempWebPartList = cmd.CommittedWebParts;

                // A null collection from the manager is treated as empty, so no web part counts as
                // failed and the result stays true.
                alreadyCommittedWPs = alreadyCommittedWPs == null ? new TzSPWebPartCollection() : alreadyCommittedWPs;
                foreach (TzSPWebPart webPart in alreadyCommittedWPs)
                {
                    if (webPart.Committed)
                    {
						if (webPart.UniqueId != null)
							tempWebPartList += string.Format("{0}|", webPart.UniqueId);
						else
							tempWebPartList += string.Format("{0}|", webPart.Title);
                    }
                    else
                    {
                        success = false;
                        Log.WriteLine(LogLevel.Error, LogName, webPart.CommitError);
                        ExecutionReport.AddEntry(ExecutionReportEntryType.Error, webPart.CommitError);
                    }
                }

                cmd.CommittedWebParts = tempWebPartList.TrimEnd(StringSplits.Pipe);
                return success;
            }
            catch (Exception ex)
            {
                Log.WriteLine(LogLevel.Error, LogName, "Failed adding web parts to the welcome page '{0}'", welcomePageUrl, ex);
                ExecutionReport.AddEntry(ExecutionReportEntryType.Error, "Failed adding web parts to the welcome page '{0}'. See logs for detail.", welcomePageUrl);
                return false;
            }
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
        }

        /// <summary>
        /// Takes items from the front of sortedFilesList and returns the commands for one package,
        /// with each item's missing parent folder commands placed before it. Filling stops at
        /// Constants.ItemsPerPackageLimit items or once packageSize exceeds 2,097,152 KB, which is
        /// 2 GiB since sizes are added in kilobytes. Processed and failed items are removed from
        /// both sortedFilesList and the repository's command map, and allItemProcessed reports
        /// whether the list is now empty.
        /// </summary>
        public List<CommitCommand> GetMigrationPackageCommandList(List<InfoItem> sortedFilesList, ref bool allItemProcessed, ref double packageSize, bool isLibrary=true)
        {
            int lastProcessedIndex = 0;
            List<InfoItem> processedDocuments = new List<InfoItem>();
            List<CommitCommand> packageCommands = new List<CommitCommand>();
            InfoItem currentParent = null;
            int itemsPerPacakge = 0;
            // Both limits are checked before taking the next item, so a package can go past them
            // by its last item: at 2,097,000 KB a 500 KB file is still added, giving 2,097,500 KB,
            // and the loop stops at the next check. Parent folder commands found in the repository
            // also count toward the item limit.
            while (itemsPerPacakge < Constants.ItemsPerPackageLimit && packageSize <= 2097152d)
            {
                if (sortedFilesList.Count > 0)
                {
                    bool isAttachmentExists = false;
                    List<CommitCommand> commitCommands = null;
                    InfoItem file = sortedFilesList[0];
                    List<CommitCommand> tempCommands = new List<CommitCommand>();

                    //If attachment are present.
                    if (file.DeploySource != null)
                    {
                        // Sources from an ECM workspace, disk, site or web application take the
                        // SPS download path below; other sources and items with no DeploySource
                        // take the ECM path, which applies only to files.
                        var infoSource = file.DeploySource.InfoStore.InfoStoreType;
                        if (infoSource == InfoStoreType.ECMWorkspace || infoSource == InfoStoreType.DiskContentSource || infoSource == InfoStoreType.SPWeb || infoSource == InfoStoreType.SPWebApp)
                        {
                            isAttachmentExists = true;
                        }
                    }

                    //Check item type is document and file has attachments.
                    if (isLibrary || (file.IsDataItem && file.Attachments.Length > 0))
                    {
                        // Reached for every item of a document library, and in other lists only
                        // for data items that have attachments. These downloads sit before the try
                        // below, so an exception they raise leaves this method.
                        if (isAttachmentExists)
                        {
                            //Extract attachments.
                            if (PackageCommandRepository.InfoItemCommandsMapper.TryGetValue(file, out tempCommands))
                            {
                                foreach (var command in tempCommands)
                                {
                                    if (command is CreateSPS2003FileCommand)
                                    {
                                        // The download runs once for each file creation command
                                        // mapped to the item.
                                        DownloadSPSFileFromUrl(file);
                                    }
                                }
                            }
                        }
                        else
                        {
                            if (file is SPS2003File)
                            {
                                DownloadEcmsFileFromUrl(file);
                            }
                        }
                    }
                    string location = string.Empty;
                    //Calculate package size.
                    try
                    {
                        // Size is added only for non-folder items in document libraries, in
                        // kilobytes, from the downloaded copy recorded in UrlToLocationMapper or
                        // from the source path itself when no copy is recorded. An item whose file
                        // cannot be opened lands in the catch below and is removed from the map
                        // and the list without being packaged.
                        if (!(file is SPS2003Folder))
                        {
                            if (isLibrary)
                            {
                                if (PackageCommandRepository.UrlToLocationMapper != null && PackageCommandRepository.UrlToLocationMapper.TryGetValue(file.DeploySource.UrlForOpenCommand, out location))
                                {
                                    using (FileStream fileStream = LongPathFile.Open(location, FileMode.Open, FileAccess.Read, FileShare.Read))
                                    {
                                        packageSize += (double) fileStream.Length/1024d;
                                    }
                                }
                                else
                                {
                                    using (FileStream fileStream = LongPathFile.Open(file.DeploySource.UrlForOpenCommand, FileMode.Open, FileAccess.Read, FileShare.Read))
                                    {
                                        packageSize += (double) fileStream.Length/1024d;
                                    }
                                }
                            }
                        }

                        //Add commands to package.
                        if (PackageCommandRepository.InfoItemCommandsMapper.TryGetValue(file, out commitCommands))
                        {
                            //Add parent command
                            for (var commitInfoItem = file.Parent;
                                !(commitInfoItem is SPS2003BaseList) &&
                                commitInfoItem != currentParent &&
                                !(commitInfoItem as SPS2003Folder).IsInSps;
                                commitInfoItem = commitInfoItem.Parent)
                            {
                                // Walks up from the item's parent while the parent is not the root
                                // list, not the previous item's parent and not yet in the target,
                                // treating each such parent as a folder; a parent already added to
                                // this package ends the walk. Each parent's commands are inserted
                                // at lastProcessedIndex, so higher folders end up before lower
                                // ones: for a file in A/B, B is inserted first and A then lands
                                // ahead of it, giving A, B, file.
                                if (processedDocuments.Contains(commitInfoItem))
                                    break;
                                processedDocuments.Add(commitInfoItem);
                                List<CommitCommand> tempParentCommands = null;
                                if (PackageCommandRepository.InfoItemCommandsMapper.TryGetValue(commitInfoItem, out tempParentCommands))
                                {
                                    // After its commands are copied in, a parent with several
                                    // commands keeps only its folder creation command in the
                                    // repository's map, so a later package that meets the same
                                    // parent adds just the folder creation again.
                                    packageCommands.InsertRange(lastProcessedIndex, tempParentCommands);
                                    if (tempParentCommands.Count>1)
                                    {
                                        tempParentCommands.RemoveAll(x => !(x is CreateSPS2003FolderCommand));
                                    }
                                    itemsPerPacakge++;
                                }
                                else
                                {
                                    //Create command if it doesn't exists in repository.
                                    CreateSPS2003FolderCommand cmd = new CreateSPS2003FolderCommand
                                        (commitInfoItem as SPS2003Folder, commitInfoItem.Name);
                                    // A parent with nothing in the repository gets a new folder
                                    // creation command so the package still creates it, and the
                                    // gap is logged; such parents do not count toward the item
                                    // limit.
                                    cmd.CommitInfoItem = commitInfoItem as InfoItem;
                                    packageCommands.Insert(lastProcessedIndex, cmd);
                                    Log.WriteLine(LogLevel.Verbose, LogName, "Command related to parent {0}('{1}') of item {2}('{3}') wasn't found.", commitInfoItem, commitInfoItem.Url, file.Name, file.Url);
                                }
                            }
                            // The item's own commands follow its parents; the next insertion point
                            // moves past them, and remembering the parent lets the next sibling
                            // skip the parent walk.
                            packageCommands.AddRange(commitCommands);
                            itemsPerPacakge++;
                            lastProcessedIndex = packageCommands.Count;
                            PackageCommandRepository.InfoItemCommandsMapper.Remove(file);
                            sortedFilesList.Remove(file);
                            currentParent = file.Parent;
                        }
                        else
                        {
                            // An item with no mapped commands is dropped from the list so the loop
                            // does not come back to it.
                            Log.WriteLine(LogLevel.Verbose, LogName, "Command related to {0}('{1}') wasn't found.", file.Name, file.Url);
                            if(PackageCommandRepository.InfoItemCommandsMapper.Keys.Contains(file))
                            {
                                PackageCommandRepository.InfoItemCommandsMapper.Remove(file);
                            }
                            sortedFilesList.Remove(file);
                        }
                    }
                    catch (Exception ex)
                    {
                        Log.WriteLine(LogLevel.Verbose, LogName,
                            "Error adding command to command hierarchy. Item {0}('{1}')", file.Name, file.Url, ex);
                        if (PackageCommandRepository.InfoItemCommandsMapper.Keys.Contains(file))
                        {
                            PackageCommandRepository.InfoItemCommandsMapper.Remove(file);
                        }
                        sortedFilesList.Remove(file);
                    }
                }
                else
                {
                    break;   
                }
            }

            // This flag ends the batching loop in HandleStartMigrationJobCommand once every
            // ordered item has been taken.
            allItemProcessed = sortedFilesList.Count==0;
            return packageCommands;
        }

        /// <summary>
        /// Downloads a source item through its store's handler when that handler implements
        /// IInfoStoreSourceHandlerDownloader, then records the downloaded files for every version.
        /// A failed download is logged and the method returns without extracting; when the handler
        /// is not a downloader, extraction still runs with a null files manager, which records
        /// nothing but still resolves each version's file manager.
        /// </summary>
        private void DownloadSPSFileFromUrl(Talnelio.DE2.BusinessLogic.InfoItem item)
        {
            try
            {
                LiteExportItemInfo filesManager = null;
                var infoSource = item.DeploySource.InfoStore;
                InfoItem deploySource = item.DeploySource.SourceItem;
                try
                {
                    IInfoStoreSourceHandlerDownloader downloader = item.InfoStore.InfoProject.GetStoreHandler(infoSource) as IInfoStoreSourceHandlerDownloader;
                    if (downloader != null)
                    {
                        filesManager = downloader.DownloadItem(deploySource);
                    }
                }
                catch (Exception ex)
                {
                    Log.WriteLine(Talnelio.Common.LogLevel.Error, this, "Download SPS File for Migration API : DownloadItem() failed.", ex);
                    return;
                }
                ExtractFilesFromFilesManager(item, filesManager);
            }
            catch (Exception ex)
            {
                throw;
            }
        }

        /// <summary>
        /// Walks the item's versions from newest to oldest and fills each version's file manager
        /// from the downloaded files: the main file becomes the source list item, carrying the
        /// source file's ProgId and page zones, and any attachments are attached. The repository
        /// maps record, once per source URL, the attachment Hrefs and, for items that are not data
        /// items, the downloaded file's Href, which GetMigrationPackageCommandList later opens to
        /// measure package size.
        /// </summary>
        private static void ExtractFilesFromFilesManager(InfoItem item, LiteExportItemInfo filesManager)
        {
            try
            {
                var currentVersion = (SPS2003File)item.LastVersion;
                while (currentVersion != null)
                {
                    //Copy files.
                    var fileManager = SPS2003Converter.GetFileManager(currentVersion, true);
                    if (filesManager != null)
                    {
                        FileDetails file = filesManager.GetMainFile(currentVersion.DeploySource);
                        if (file != null)
                        {
                            fileManager.SourceItem = new ListItem(file.Title, file.Href, file.Id);
                            if (currentVersion.DeploySource is SPS2003File)
                            {
                                fileManager.SourceItem.ProgId = (currentVersion.DeploySource as SPS2003File).ProgId;
                                fileManager.SourceItem.PageZones = (currentVersion.DeploySource as SPS2003File).PageZones;
                            }
                        }
                        FileDetailsCollection attachments = filesManager.GetAttachments(currentVersion.DeploySource);
                        if (attachments != null && attachments.Count > 0)
                        {
                            fileManager.Attachments = attachments;
                            // The ContainsKey checks keep the first entry recorded for a source
                            // URL; later versions or repeated downloads do not overwrite it.
                            if (!PackageCommandRepository.URLToAttachmentMapper.ContainsKey(currentVersion.DeploySource.UrlForOpenCommand))
                            {
                                //Add attachments entry.
                                List<String> attachmentFileList = new List<string>();
                                foreach (FileDetails attachment in attachments)
                                {
                                    attachmentFileList.Add(attachment.Href);
                                }
                                PackageCommandRepository.URLToAttachmentMapper.Add(currentVersion.DeploySource.UrlForOpenCommand, attachmentFileList);
                            }
                        }

                        if (!item.IsDataItem && !PackageCommandRepository.UrlToLocationMapper.ContainsKey(currentVersion.DeploySource.UrlForOpenCommand))
                        {
                            PackageCommandRepository.UrlToLocationMapper.Add(currentVersion.DeploySource.UrlForOpenCommand, file.Href);
                        }
                    }
                    currentVersion = currentVersion.PrevVersion as SPS2003File;
                }
            }
            catch (Exception ex)
            {
                throw;
            }
        }

        /// <summary>
        /// Downloads an ECM item only when its source root item exposes IInfoItemExportingDetails
        /// and was not fully downloaded, then records the files for every version. Unlike the SPS
        /// variant, a failed download is logged and rethrown, so it propagates out of
        /// GetMigrationPackageCommandList.
        /// </summary>
        private void DownloadEcmsFileFromUrl(Talnelio.DE2.BusinessLogic.InfoItem currentProcessingItem)
        {
            try
            {
                LiteExportItemInfo filesManager = null;
                if (currentProcessingItem.DeploySource != null && currentProcessingItem.DeploySource.RootItem != null)
                {
                    IInfoItemExportingDetails info = (currentProcessingItem.DeploySource.RootItem) as IInfoItemExportingDetails;
                    if (info != null)
                    {
                        if (!info.FullDownload)
                        {
                            InfoItem sourceItem = currentProcessingItem.DeploySource;
                            try
                            {
                                IInfoStoreSourceHandlerDownloader downloader =
                                    currentProcessingItem.InfoStore.InfoProject.GetStoreHandler(sourceItem.InfoStore) as
                                    IInfoStoreSourceHandlerDownloader;
                                if (downloader != null)
                                {
                                    filesManager = downloader.DownloadItem(sourceItem);
                                }
                            }
                            catch (Exception ex)
                            {
                                Log.WriteLine(Talnelio.Common.LogLevel.Error, 
                                    this, 
                                    "UploadSPS2003FileCommand: DownloadItem() failed.", 
                                    ex);
                                throw;
                            }
                            //Copy files.
                            ExtractFilesFromFilesManager(currentProcessingItem, filesManager);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                throw;
            }
        }

        /// <summary>
        /// Orders parked file items for packaging by grouping them under their parent folder
        /// commands. Folders whose children are not all site or wiki pages become groups; other
        /// folders, including those holding only such pages, go to emptyFolders. Each file joins
        /// its parent's group when that folder was already seen, and otherwise the list of items
        /// without a parent folder. Groups are emitted in reverse of the dictionary's key order,
        /// the parentless files follow, and when no file was collected at all the folder items
        /// themselves are returned.
        /// </summary>
        public List<InfoItem> GetOrderedInfoItemList(PackageCommandRepository packageCommandRepo, List<InfoItem> emptyFolders)
        {
            //Get file and folder commands.
            var filteredList=packageCommandRepo.GetAllCommands().FindAll(x => x is CreateSPS2003FileCommand || x is CreateSPS2003FolderCommand);
            List<InfoItem> itemsWithoutParentFolder = new List<InfoItem>();
            List<InfoItem> listAllItems = new List<InfoItem>();
            Dictionary<InfoItem, List<InfoItem>> nestedDic = new Dictionary<InfoItem, List<InfoItem>>();
            foreach (var cmd in filteredList)
            {
                // select parent InfoItem
                var commitInfoItem = cmd.CommitInfoItem;
                if (commitInfoItem is SPS2003Folder)
                {
                    // Example: a folder with two children, both site pages, has ChildCount 2 equal
                    // to the page count 2 and is treated as empty; with one ordinary file added
                    // the counts differ and it becomes a group.
                    if ((commitInfoItem as SPS2003Folder).ChildCount > 0 &&
                        (commitInfoItem as SPS2003Folder).ChildCount !=
                        (commitInfoItem as SPS2003Folder).Children.Where(d => d is SPS2003File).Where(
                            f => IsFileOfSitePageOrWikiPageType(f as SPS2003File)).Count())
                    {
                        nestedDic[commitInfoItem] = new List<InfoItem>();
                    }
                    else
                    {
                        emptyFolders.Add(commitInfoItem);
                    }
                }
                else
                {
                    //Create nested dictionary of files and folders.
                    var parent = commitInfoItem.Parent;
                    try
                    {
                        // The indexer throws KeyNotFoundException when the parent folder has no
                        // group yet, which routes the file to itemsWithoutParentFolder; a folder
                        // command listed after its files therefore does not collect them.
                        nestedDic[parent].Add(commitInfoItem);
                    }
                    catch
                    {
                        itemsWithoutParentFolder.Add(commitInfoItem);
                    }
                }
            }

            //Fetch nested files and folders.
            var nestedItemList1 = nestedDic.Keys.ToList();
            // Reversing the key list puts the files of later-registered folders ahead of earlier
            // ones.
            nestedItemList1.Reverse();
            foreach (var key in nestedItemList1)
            {
                listAllItems.AddRange(nestedDic[key]);
            }

            //Add items whose parent folder has no command at the end.
            listAllItems.AddRange(itemsWithoutParentFolder);

            // With no files collected, every folder from the filtered commands is returned, so a
            // job holding only folders still yields items to package.
            if (listAllItems.Count == 0)
            {
                listAllItems.AddRange(filteredList.Where(x=>x is CreateSPS2003FolderCommand).Select(x=>x.CommitInfoItem));
            }

            return listAllItems;
        }
    }
}
