/*
 * Converts a batch of SPS2003 commit commands into a SharePoint Online migration package and
 * starts its migration job. The constructor captures the project folder, target list, site users,
 * groups and roles, and Azure settings. CreatePackage then wires a file serializer, an Azure
 * target and an SpTarget into an SpoMigrationPackage and registers it. HandleMigrationCommands
 * turns folder, file and ACL commands into package items and role assignments, and
 * UploadFilesToAzure uploads their content in parallel. Several fields accumulate across calls:
 * licenseSize, reimburselicenseSize and propertiesCount, plus _isSourceSP, which AssignProperties
 * sets. contentTypeIDpair (filled by SetContentTypeIDs) and licenseActionDetail must be prepared
 * by the caller before CreatePackage.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Xml;
using Microsoft.SharePoint.Client;
using Talnelio.Common;
using Talnelio.Common.ExecutionReport;
using Talnelio.Common.IoC;
using Talnelio.Common.License;
using Talnelio.Common.LinkResolver;
using Talnelio.Common.SPS2003Handler;
using Talnelio.Common.SPS2003Handler.Security;
using Talnelio.Common.SPS2007LicenseService;
using Talnelio.DE2.BusinessLogic;
using Talnelio.DE2.BusinessLogic.Reports;
using Talnelio.DE2.BusinessLogic.Security;
using Talnelio.DE2.SPS2003.HelperClasses.URLRedir;
using Talnelio.DE2.SPS2003.MetaData;
using Talnelio.DE2.SPS2003.Security;
using Talnelio.SP2013Online.Utils;
using Talnelio.SPOMigrationPackage;
using Talnelio.SPOMigrationPackage.Models;
using Talnelio.SPOMigrationPackage.Serializer;
using Talnelio.SPOMigrationPackage.Targets;
using Constants = Talnelio.DE2.SPS2003.SPOMigrationPackageHandler.Constants;
using SpoFile = Talnelio.SPOMigrationPackage.Models.SpoFile;
using SpoGroup = Talnelio.SPOMigrationPackage.Models.SpoGroup;
using SpoUser = Talnelio.SPOMigrationPackage.Models.SpoUser;
using Utils = Talnelio.SPOMigrationPackage.Utils;
using PropertyType = Talnelio.DE2.BusinessLogic.PropertyType;
using RoleAssignment = Talnelio.SPOMigrationPackage.Models.RoleAssignment;
using SecurityEntity = Talnelio.Common.Security.SecurityEntity;


namespace Talnelio.DE2.SPS2003.SPOMigrationPackageHandler.Creator
{
     public class PackageCreator
    {
        /// <summary>
        /// Relative to the directory of the executing assembly; GetSpoWikiFileTemplateFullPath
        /// turns it into the absolute path kept in _spoWikiFileTemplatePath.
        /// </summary>
        private const string SpoWikiFileTemplateRelativePath = "O365\\TEMPLATE\\SpoWikiFileTemplate.aspx";
        /// <summary>
        /// Passed to Utils.CreatedDummyUser in AssignProperties when a User property names someone
        /// who is not in _users.
        /// </summary>
        private const string TalnelioDummyUserKey = "TzDummyUser";
        /// <summary>
        /// Absolute template path, compared by exact string against SpoFile.FilePath in
        /// UploadFilesToAzure, so the location HandleFileCommands writes for wiki pages must be
        /// this same string.
        /// </summary>
        private readonly string _spoWikiFileTemplatePath;
        /// <summary>
        /// These target fields start as empty strings or the empty GUID and are overwritten only
        /// when a parent list is given. CreatePackage builds Uris from _webUrl and
        /// _parentFolderUrl, so with no list, new Uri over an empty string throws there and
        /// CreatePackage returns false.
        /// </summary>
        private string _parentId;
        /// <summary>
        /// Declared as InfoItem but cast to SPS2003BaseList in GetPropertyAndFieldIDPair and to
        /// SPS2003DocumentLibrary when AssignProperties resolves hidden managed-metadata fields.
        /// </summary>
        private InfoItem _parentListInfoItem;
        private string _webUrl;
        private string _webId;
        private string _parentFolderUrl;
        private string _parentRootFolderId;
        private string _projectFolder;
        private Guid _projectId;
        /// <summary>
        /// True when the parent list's server template is the wiki page library; wiki pages then
        /// take the template file as their content.
        /// </summary>
        private bool _isTargetWikiPageLibrary;
        /// <summary>
        /// Set to true by AssignProperties the first time it sees an item whose deploy source store
        /// is a SharePoint store type, and never reset. HandleFileCommands and UploadFilesToAzure
        /// read it afterwards.
        /// </summary>
        private bool _isSourceSP;

        /// <summary>
        /// Azure connection string being provided by the user.
        /// </summary>
        private string _azureConnectionString;

        //Property to decide if the transfer of storage is from SPO to user provided Azure or vice versa is dependent on these two bool properties. 
        private bool _isSpoProvidedAzure;
        /// <summary>
        /// Read from global options in SetAzureConnectionString; handed to AzureTarget and used to
        /// pick the report text in CreatePackage.
        /// </summary>
        private bool _useEncryption;
        /// <summary>
        /// Defaults to true and becomes false when the parent list's base type is not a document
        /// library. It chooses between SpoFile and SpoDataItem, and its inverse is the
        /// PackageFileSerializer flag.
        /// </summary>
        private bool _isLibrary;
        /// <summary>
        /// Maps content type names to IDs; filled by SetContentTypeIDs and read by
        /// AssignProperties. Entries are never removed, so a name keeps the first ID stored for it.
        /// </summary>
        public Dictionary<string, string> contentTypeIDpair = new Dictionary<string, string>();
        /// <summary>
        /// Name of the first content type in the parent list's ContentTypeOrder. AssignProperties
        /// falls back to it when an item's content type cannot be resolved.
        /// </summary>
        public string DefaultCT;
        /// <summary>
        /// Number of properties written for data items, their versions and folders;
        /// HandleMigrationCommands adds 50 per property to licenseSize.
        /// </summary>
        public int propertiesCount = 0;
        private string _sitedomain;


        //maps display name of hidden field of choice multi-value fields (which are mapped to specified location) to its internal name. 
        private readonly Dictionary<string, string> mmHiddenFieldDisplayNameToInternalName = new Dictionary<string, string>(1);
        private readonly ISPSContentsManager _contentsManager;
        private readonly Talnelio.Common.Security.UserCollection _users = new Talnelio.Common.Security.UserCollection();
        private readonly Talnelio.Common.SPS2003Handler.Security.SPGroupCollection _groups = new Talnelio.Common.SPS2003Handler.Security.SPGroupCollection();
        private Guid _packageId;
        /// <summary>
        /// Running size total for the license check, in the units returned by
        /// Utils.GetBinaryFileSize and the fileSize property. File, version and attachment handling
        /// add to it, and it is never reset within an instance.
        /// </summary>
        public long licenseSize = 0;
        /// <summary>
        /// Sizes of items that RegisterMigrationAPIItems finds already mapped to the same target on
        /// re-migration; subtracted from licenseSize before the license check.
        /// </summary>
        public long reimburselicenseSize = 0;
        /// <summary>
        /// Must be assigned by the caller before CreatePackage. HandleMigrationCommands writes
        /// actionSize into it, and both license checks pass it to the license service.
        /// </summary>
        public LicenseActionDetails licenseActionDetail;
        private readonly IExecutionReport _executionReport;
        /// <summary>
        /// Holds the system roles from Constants first, then the site's custom role definitions;
        /// attached to every SpTarget that CreatePackage builds.
        /// </summary>
        private readonly DeploymentRoles _spoDeploymentRoles = new DeploymentRoles();

        /// <summary>
        /// Order matters: project, list and site data are copied before _sitedomain is derived,
        /// because the regex reads the _webUrl that SetListInformation sets. A null project or list
        /// is only logged, and the empty defaults stay in place.
        /// </summary>
        public PackageCreator(Guid packageId, SPS2003BaseList parentListItem, InfoProject infoProject, IExecutionReport executionReport, ISPSContentsManager contentsManager)
        {
            _webId = Guid.Empty.ToString();
            _projectFolder = string.Empty;
            _projectId = Guid.Empty;
            _parentRootFolderId = string.Empty;
            _parentId = Guid.Empty.ToString();
            _isTargetWikiPageLibrary = false;
            _isLibrary = true;
            _webUrl = string.Empty;
            _parentFolderUrl = string.Empty;
            _spoWikiFileTemplatePath = GetSpoWikiFileTemplateFullPath();
            _packageId = packageId;
            _contentsManager = contentsManager;
            _executionReport = executionReport;

            if (infoProject == null)
            {
                Log.DebugWrite("PackageCreator", "Info project is null.");
            }
            else
            {
                SetProjectInformation(infoProject);
            }

            if (parentListItem == null)
            {
                Log.DebugWrite("PackageCreator", "List item is null.");
            }
            else
            {
                SetListInformation(parentListItem);
                // Only a parent of type SPS2003Site supplies users, groups, the web ID and roles.
                // Otherwise _users, _groups and the custom roles stay empty for every later
                // lookup.
                var parentSite = parentListItem.Parent as SPS2003Site;
                if (parentSite != null)
                {
                    SetSiteInformation(parentSite);
                }
                else
                {
                    Log.DebugWrite("PackageCreator", "The parent of the list is not a site. Name={0}", parentListItem.Name);
                }
                SetAzureConnectionString(parentListItem.InfoStore);
            }

            try
            {
                _sitedomain = Regex.Match(_webUrl, string.Format("(?<={0})([\\S\\s]*)(?={1})", "https://", ".sharepoint.com"), RegexOptions.IgnoreCase).Value;
            }
            catch (Exception ex)
            {
                Log.WriteLine(LogLevel.Exception, this, "Failed to create Site domain for Package with Id '{0}' and target '{1}'", packageId, _parentFolderUrl, ex);
            }
            Log.WriteLine(LogLevel.Exception, this, "Package with Id '{0}' created for target '{1}'", packageId, _parentFolderUrl);
        }

        private void SetProjectInformation(InfoProject infoProject)
        {
            Log.DebugWrite("PackageCreator", "Setting info project.");
            // _projectFolder roots the package folder in CreatePackage and is sent as
            // ProjectLocation at registration; _projectId becomes the DeployerId in both service
            // records.
            _projectFolder = infoProject.ProjectFolder;
            _projectId = infoProject.ProjectId;
        }

        private void SetListInformation(SPS2003BaseList parentListItem)
        {
            Log.DebugWrite("PackageCreator", "Setting parent list item.");
            _parentListInfoItem = parentListItem;
            // _webUrl is the URL of the list's parent and _parentFolderUrl is the list's own URL.
            // CreatePackage turns both into Uris, so they must be absolute.
            _parentRootFolderId = parentListItem.RootFolderId.ToString();
            _parentId = parentListItem.Guid.ToString();
            _isTargetWikiPageLibrary = parentListItem.ServerTemplate.Equals(MetaData.TemplateTypes.TemplId.WIKI_PAGE_LIBRARY);
            _isLibrary = parentListItem.BaseType == (int)Talnelio.Common.SPS2003Handler.SPBaseType.DocumentLibrary;
            _webUrl = parentListItem.Parent.Url;
            _parentFolderUrl = parentListItem.Url;
        }

        private void SetSiteInformation(SPS2003Site site)
        {
            // These users and groups back every name lookup in AssignProperties,
            // HandleMigrationCommands and HandleDiscussionItem. Roles whose UniqueID is in
            // Constants.SystemRoleIds are skipped because the system roles were added in bulk just
            // before; roles that are not SPRoleDefinition are not added.
            Log.DebugWrite("PackageCreator", "Setting site information for package creator.");
            _users.AddRange(site.Users);
            _groups.AddRange(site.Groups);
            _webId = site.WebID.ToString();
            _spoDeploymentRoles.Roles.AddRange(Constants.SystemRoles);

            foreach (var role in site.Roles)
            {
                if (Constants.SystemRoleIds.Contains(role.UniqueID))
                {
                    continue;
                }

                var spRoleDefinition = role as SPRoleDefinition;
                if (spRoleDefinition != null)
                {
                    // The role type enum is stored as int and BasePermissions as ulong in the Role
                    // model, together with the definition's order and hidden flag.
                    var roleType = (int)spRoleDefinition.Type;
                    var order = spRoleDefinition.Order;
                    var spRole = new Role(spRoleDefinition.UniqueID, spRoleDefinition.Name,
                        spRoleDefinition.Description, (ulong)spRoleDefinition.BasePermissions,
                        spRoleDefinition.Hidden, order, roleType);
                    _spoDeploymentRoles.Roles.Add(spRole);
                }
            }
        }

        private void SetAzureConnectionString(SPS2003InfoStore infoStore)
        {
            Log.DebugWrite("PackageCreator", "Setting azure connection string.");
            // All values come from global Options. The storage counts as SPO-provided only when
            // the option string equals the name of MigrationAPIStorageType.SPOProvided, and an
            // empty account name leaves the connection string empty.
            _isSpoProvidedAzure = Options.OptionMigrationApi_AzureStorageType == MigrationAPIStorageType.SPOProvided.ToString();
            _useEncryption = Options.OptionMigrationApi_PackageEncryption;
            _azureConnectionString = !string.IsNullOrEmpty(Options.OptionMigrationApi_AzureAccountName) ? Talnelio.SPOMigrationPackage.Utils.GetConnectionString(Options.OptionMigrationApi_AzureAccountName, Options.OptionMigrationApi_AzureAccountKey) : string.Empty;
        }

        private static string GetSpoWikiFileTemplateFullPath()
        {
            // The directory comes from the assembly's CodeBase URI converted to a local path, so
            // an assembly in C:\App\bin gives C:\App\bin\O365\TEMPLATE\SpoWikiFileTemplate.aspx.
            return Path.GetFullPath(Path.Combine(Path.GetDirectoryName(new Uri(System.Reflection.Assembly.GetExecutingAssembly().CodeBase).LocalPath),
                SpoWikiFileTemplateRelativePath));
        }

        /// <summary>
        /// Builds one sub-package in _projectFolder\SPOPackages\subPackageId, registers it,
        /// converts and uploads the commands, and only then starts the migration job if the license
        /// service accepts the size computed during conversion. It returns false on license refusal
        /// or on any exception; registration and job-record failures only add warnings.
        /// </summary>
        public bool CreatePackage(List<CommitCommand> commands, string subPackageId, SpoMigrationItemType migrationItemType, ICommitReport commitReport)
        {
            try
            {
                //package location
                var packageLocation = Path.Combine(_projectFolder, "SPOPackages", subPackageId);
                //creating package
                var packageSerializer = new PackageFileSerializer(packageLocation, !_isLibrary);
                //launch target
                var azureTarget = new AzureTarget(_azureConnectionString, subPackageId, _isSpoProvidedAzure, _useEncryption);
                // The column name to field ID map is taken from the parent list's property set
                // now; AssignProperties may add hidden managed-metadata fields to it later.
                var spTarget = new SpTarget(new Uri(_webUrl), _webId, new Uri(_parentFolderUrl), _parentRootFolderId, _parentId, Admin.GetAuthenticatedClientContext(_webUrl))
                {
                    SpoDeploymentRoles = _spoDeploymentRoles,
                    ColumnNameToFieldId = GetPropertyAndFieldIDPair()
                };
                //create package
                var package = new Talnelio.SPOMigrationPackage.SpoMigrationPackage(subPackageId, spTarget, azureTarget, packageSerializer, packageLocation);
                // Registration comes before command handling, so a package that later fails
                // conversion or licensing is still recorded with status Registered.
                RegisterSubMigrationPackage(package, subPackageId);
                // Besides filling the package, this removes commands whose upload failed from the
                // list, so the commands.Count check below counts only the remaining commands.
                HandleMigrationCommands(commands, subPackageId, spTarget, package, commitReport);
                //Updated Executionreport and Log
                string reportDetails;
                // SPO-provided storage takes precedence over encryption when the report text is
                // chosen.
                if (_isSpoProvidedAzure)
                {
                    reportDetails = $"Starting migrating files and folder of package ID {subPackageId} from Azure to Target site using SPO-Provided Azure Storage.";
                }
                else if (_useEncryption)
                {
                    reportDetails = $"Starting migrating files and folder of package ID {subPackageId} from Azure to Target site with encryption";
                }
                else
                {
                    reportDetails = $"Starting migrating files and folder of package ID {subPackageId} from Azure to Target site.";
                }

                if (commands.Count > 0)
                {
                    _executionReport.AddEntry(ExecutionReportEntryType.Info, reportDetails);
                }

                Log.WriteLine(LogLevel.Debug, this, reportDetails);
                //Check License
                if (Talnelio.Common.ServiceClientManager.LicenseServiceClient.CanPerformAction(licenseActionDetail))
                {
                    //create post request
                    var jobid = package.Migrate();
                    // The job ID is written back to the Migration API service with status Pending.
                    // A failure there is only a warning, so the method still returns true.
                    UpdateMigrationApiService(jobid.ToString(), package);
                }
                else
                {
                    //Not allowing to migrate if filesize limit reach
                    _executionReport.AddEntry(ExecutionReportEntryType.Error, $"Action cannot be performed, Insufficient license quota.");
                    Log.WriteLine(LogLevel.Debug, this, $"Action cannot be performed, Insufficient license quota.");
                    return false;
                }

            }
            catch (Exception ex)
            {
                _executionReport.AddEntry(ExecutionReportEntryType.Warning, "Failed migrating files and folder of package ID {0} from Azure to Target site", subPackageId);
                Log.WriteLine(LogLevel.Debug, this,
                    "Failed migrating files and folder of package ID '{0}' from Azure to Target site. SPO-Provided Azure : '{1}', Encryption : '{2}'", subPackageId, _isSpoProvidedAzure, _useEncryption, ex);
                return false;
            }

            return true;
        }

        private void RegisterSubMigrationPackage(Talnelio.SPOMigrationPackage.SpoMigrationPackage package, string subPackageId)
        {
            // Makes two service calls: the first records the package with status Registered, and
            // the second links _packageId to this sub-package. Any exception is caught and
            // reported as a warning, and CreatePackage continues.
            try
            {
                SPOMigrationApiServiceClient.RegisterMigrationPackage(new Talnelio.Common.SPS2007SPOMigrationApiService.MigrationPackage
                {
                    DeployerId = this._projectId.ToString(),
                    PackageId = package.Name,
                    Status = "Registered",
                    AzureStorageConnectionString = this._azureConnectionString,
                    ProjectLocation = _projectFolder

                }, true);

                SPOMigrationApiServiceClient.WriteMigrationSubPackage(new Talnelio.Common.SPS2007SPOMigrationApiService.MigrationSubPackage
                {
                    PackageId = _packageId.ToString(),
                    SubPackageId = subPackageId
                }, true);
            }
            catch (Exception ex)
            {
                _executionReport.AddEntry(ExecutionReportEntryType.Warning, "Failed to register package ID {0} to Migration Api service." +
                    "Please delete the package manually from Azure ", subPackageId);
                Log.WriteLine(LogLevel.Debug, this, "Failed to register package ID {0} to Migration Api service. " +
                    "Please delete the package manually from Azure", subPackageId, ex);
            }
        }

        private void HandleMigrationCommands(List<CommitCommand> commands,
            string subPackageId, SpTarget spTarget, Talnelio.SPOMigrationPackage.SpoMigrationPackage package, ICommitReport commitReport)
        {
            // Holds the ID and URL of the most recent folder or file command. The ACL branch runs
            // only while both are non-blank.
            var lastItemCommandObjectId = string.Empty;
            var lastItemCommandObjectUrl = string.Empty;

            var roleAssignments = new List<RoleAssignment>();
            // Maps each SpoItem to its file command so that UploadFilesToAzure can write report
            // entries and drop failed commands. Items are the keys, so adding the same instance
            // twice would throw.
            var spoFileToCommands = new Dictionary<SpoItem, CommitCommand>();
            //breakinheritance
            var inheritanceCommandsUniqueIds = new List<InfoItem>();
            //security
            var securityCommandsUniqueIds = new List<InfoItem>();
            // Commands are handled in list order. A ManageSPS2007AccessControlListCommand applies
            // to the folder or file handled just before it, and other command types are ignored.
            foreach (var command in commands)
            {
                var commandType = command.GetType();
                SpoItem spoItem;
                if (command is CreateSPS2003FolderCommand)
                {
                    //create folder
                    var ctId = string.Empty;
                    HandleFolderCommands(subPackageId, spTarget, package, command, 
                                          ref lastItemCommandObjectId, ref lastItemCommandObjectUrl,
                                          ref ctId);
                    // The report entry uses NewFolder when it is set and otherwise falls back to
                    // the committed item cast to SPS2003Folder.
                    var commandElem = (command as CreateSPS2003FolderCommand).NewFolder;
                    if (commandElem == null)
                    {
                        commandElem =  (command as CreateSPS2003FolderCommand).CommitInfoItem as SPS2003Folder;
                    }
                    
                    commitReport.AddItem("Creating folder", commandElem.DeploySource, commandElem, string.Empty, true);
                }
                else if (command is CreateSPS2003FileCommand)
                {
                    //create file
                    command.CommitInfoItem.Url = CreateVersionUrl(command.CommitInfoItem);
                    spoItem = HandleFileCommands(subPackageId, spTarget, package, command,
                                          ref lastItemCommandObjectId, ref lastItemCommandObjectUrl);

                    spoFileToCommands.Add(spoItem, command);
                }
                else if (commandType == typeof(ManageSPS2007AccessControlListCommand) &&
                         !string.IsNullOrWhiteSpace(lastItemCommandObjectUrl) &&
                         !string.IsNullOrWhiteSpace(lastItemCommandObjectId))
                {
                    // handle role assignments command
                    var roleAssignment = new RoleAssignment(lastItemCommandObjectId, lastItemCommandObjectUrl, 2);
                    // Each ACL entry becomes one Assignment of the entry's role to a principal.
                    // Groups resolve through package.GroupSpsIdToPrincipalId, and users resolve
                    // through the package's user/group index.
                    foreach (var entry in ((ManageSPS2007AccessControlListCommand)command).ACL.Entries)
                    {
                        var roleId = entry.Role.UniqueID;
                        if (entry.Entity is SPGroup)
                        {
                            var spGroup = (SPGroup)entry.Entity;
                            
                            int spoPrincipalId;
                            //Check the Spo assigned Group security principal ID from the dictionary. If spGroup was already handled will return spoPrincipalId 
                            if (package.GroupSpsIdToPrincipalId.TryGetValue(spGroup.SpsId, out spoPrincipalId))
                            {
                                var assignment = new Assignment(roleId, spoPrincipalId);
                                roleAssignment.Assignments.Add(assignment);
                            }
                            else
                            {
                                //if spGroup was not handled, continue the logic to create Group
                                GetOrCreateGroupOwner(spGroup, package, package.GroupSpsIdToPrincipalId);

                                //check if the group was created successfully. eg. case that the group is owned by Everyone it is not created yet.
                                if (package.GroupSpsIdToPrincipalId.TryGetValue(spGroup.SpsId, out spoPrincipalId))
                                {
                                    var assignment = new Assignment(roleId, spoPrincipalId);
                                    roleAssignment.Assignments.Add(assignment);
                                }
                                
                                // Only entries whose group had to be created, plus every user
                                // entry, add the item to the ACL report list, so one item can be
                                // reported once per such entry.
                                securityCommandsUniqueIds.Add(command.CommitInfoItem);
                            }
                        }
                        else
                        {
                            // When the converted user is null, no assignment is added, but the
                            // item is still put on the report list below.
                            var spoUser = Utils.AsSpoUser(_users.FindUserByName(entry.Entity.Name));
                            if (spoUser != null)
                            {
                                var spoUserGroupXmlIndex = package.GetUserGroupXmlIndex(spoUser);

                                var assignment = new Assignment(roleId, spoUserGroupXmlIndex);
                                roleAssignment.Assignments.Add(assignment);
                            }

                            securityCommandsUniqueIds.Add(command.CommitInfoItem);
                        }
                    }

                    roleAssignments.Add(roleAssignment);
                    // Cleared so that a further ACL command with no new folder or file before it
                    // fails the branch condition and is skipped.
                    lastItemCommandObjectUrl = string.Empty;
                    lastItemCommandObjectId = string.Empty;
                }
                else if (commandType == typeof(BreakSecurityInheritanceCommand))
                {
                    inheritanceCommandsUniqueIds.Add(command.CommitInfoItem);
                    //inheritance does not count as item so we dont update lastObjectCommandId  
                }

            }

            // Calculate the license size of the package
            licenseSize -= reimburselicenseSize;
            // Reimbursed sizes are subtracted and the result floored at zero before property costs
            // are added. For example, licenseSize 1000, reimburse 1200 and 10 properties give
            // max(0, -200) + 500 = 500.
            if (licenseSize < 0)
                licenseSize = 0;
            licenseSize += (propertiesCount * 50);
            // Writes into the caller-supplied licenseActionDetail; if it is null this throws, and
            // CreatePackage catches that and returns false.
            licenseActionDetail.actionSize = licenseSize;
            package.RoleAssignments.AddRange(roleAssignments);
            if (commands.Count > 0)
            {
                _executionReport.AddEntry(ExecutionReportEntryType.Info, "Starting uploading files and folder of package ID {0} in Azure", subPackageId);
                // If the license service refuses here, no files are uploaded and no inheritance or
                // ACL entries are reported; CreatePackage asks the service again before calling
                // Migrate.
                if (Talnelio.Common.ServiceClientManager.LicenseServiceClient.CanPerformAction(licenseActionDetail))
                {
                    // Runs before the inheritance and ACL report entries. It also removes failed
                    // file commands from commands and failed items from package.Items.
                    UploadFilesToAzure(package, spoFileToCommands, commands, commitReport);

                    AddBreakInheritanceToCommitReport(inheritanceCommandsUniqueIds, commitReport);
                    UpdateAclToCommitReport(securityCommandsUniqueIds, commitReport);
                }
            }
        }

        private static string CreateVersionUrl(InfoItem item)
        {
            string url;
            string fileName = item.Url.Remove(0, item.RootItem.Url.Length);
            //Last version do not need to change url
            if (item.IsLastVersion)
            {
                url = item.RootItem.Url + fileName;
            }
            // Generating url for specific version
            else
            {
                // The version string is parsed with the invariant culture, so '.' is always the
                // decimal separator.
                double version = float.Parse(item.Version, System.Globalization.CultureInfo.InvariantCulture);
                int major = (int)version;
                double fractional = version - major;
                // The minor part is read from the text after '.', so "3.5" gives 512 * 3 + 5 = 1541.
                // The history path segment is 512 times the major number plus the minor number.
                int minorPart = item.Version.IndexOf('.') >= 0 ? int.Parse(item.Version.Substring(item.Version.IndexOf('.') + 1), System.Globalization.CultureInfo.InvariantCulture) : 0;
                int minor = (512 * major) + minorPart;
                url = item.RootItem.Url + "/_vti_history/" + minor + fileName;
            }
            return url;
        }

        private void GetOrCreateGroupOwner(SPGroup spGroup, Talnelio.SPOMigrationPackage.SpoMigrationPackage package, Dictionary<string, int> groupSpsIdToPrincipalId)
        {
            // Converts a source group to its SPO form and records its principal index in
            // groupSpsIdToPrincipalId so later ACL entries reuse it. With a user owner, the owner
            // is indexed first and the group is mapped right away. With any other owner, an
            // already mapped group returns early and a new one is built with owner index 0. Only
            // members that are users are added.
            SpoGroup spoGroup = null;

            if (spGroup.Owner is Talnelio.Common.Security.User)
            {
                var ownerSpoUser = Utils.AsSpoUser((Talnelio.Common.Security.User)spGroup.Owner);
                var ownerSpoUserGroupXmlIndex = package.GetUserGroupXmlIndex(ownerSpoUser);

                //create the spo format of the group and add owner 
                spoGroup = Utils.AsSpoGroup(spGroup, ownerSpoUserGroupXmlIndex, true);
                // The group is indexed and mapped before its members are added. The later
                // GetUserGroupXmlIndex call runs with members present, but the ContainsKey guards
                // keep this first index in the map.
                var spoGroupPrincipalId = package.GetUserGroupXmlIndex(spoGroup);
                if (!groupSpsIdToPrincipalId.ContainsKey(spGroup.SpsId))
                {
                    groupSpsIdToPrincipalId.Add(spGroup.SpsId, spoGroupPrincipalId);
                }
            }
            else
            {
                //The group already is handled.
                if (groupSpsIdToPrincipalId.ContainsKey(spGroup.SpsId))
                {
                    return;
                }
                //create the spo format of the group without owner, this group will be his own owner when setting the members later.
                spoGroup = Utils.AsSpoGroup(spGroup, 0, false);
            }

            //loop over the sp group members and create their expected spo format. 
            foreach (var member in spGroup.Members)
            {
                var user = member as Talnelio.Common.Security.User;

                if (user != null)
                {
                    var spoUserMember = Utils.AsSpoUser(user);
                    // The member's index is requested but its value is not kept; only the user
                    // object goes into Members.
                    var spoUserMemberGroupXmlIndex = package.GetUserGroupXmlIndex(spoUserMember);
                    spoGroup.Members.Add(spoUserMember);
                }
            }
            //add the final spoGroup to spoPackage and save the groupXmlIndex under SpsId key in the dictionary
            var spoGroupXmlIndex = package.GetUserGroupXmlIndex(spoGroup);
            //this spGroup should not be handled again ahead
            if (!groupSpsIdToPrincipalId.ContainsKey(spGroup.SpsId))
            {
                groupSpsIdToPrincipalId.Add(spGroup.SpsId, spoGroupXmlIndex);
            }
        }

        private void UploadFilesToAzure(Talnelio.SPOMigrationPackage.SpoMigrationPackage package,
            Dictionary<SpoItem, CommitCommand> spoFileToCommands,
            List<CommitCommand> commands,
            ICommitReport commitReport)
        {
            // Collects items with any failed upload. Access to this list and to commands inside
            // the parallel loop is guarded by locking this list.
            var uploadFailedItems = new List<SpoItem>();
            // Only a wiki page library target fed from a non-SharePoint source packages the
            // template. Only the first package file whose FilePath equals the template path is
            // uploaded here, and the parallel pass excludes that path.
            if (_isTargetWikiPageLibrary && !_isSourceSP)
            {
                var wikiPageTemplateFile =
                    package.Items.FirstOrDefault(
                        f => f is SpoFile && string.Equals(((SpoFile)f).FilePath, this._spoWikiFileTemplatePath)) as
                        SpoFile;
                if (wikiPageTemplateFile != null)
                {
                    try
                    {
                        Log.WriteLine(LogLevel.Debug, this, "Uploading wiki file template: '{0}'",
                            wikiPageTemplateFile.FilePath);
                        package.UploadItemFileAsync(wikiPageTemplateFile).Wait();
                    }
                    catch
                    {
                        // try again
                        try
                        {
                            package.UploadItemFileAsync(wikiPageTemplateFile).Wait();
                        }
                        catch (Exception ex)
                        {
                            Log.WriteLine(LogLevel.Debug, this, "Error uploading wiki file template: '{0}'",
                                wikiPageTemplateFile.Name, ex);
                            // A template that fails twice is removed from package.Items at the
                            // end, like other failed items, but gets no commit report entry.
                            uploadFailedItems.Add(wikiPageTemplateFile);
                        }
                    }
                }
            }

            // upload files to azure storage

            Parallel.ForEach(
                package.Items.Where(
                    f =>
                        !(f is SpoFolder) &&
                        (f is SpoDataItem ||
                         (f is SpoFile && !string.IsNullOrEmpty(((SpoFile)f).FilePath) &&
                          !string.Equals(((SpoFile)f).FilePath, _spoWikiFileTemplatePath)))),

                new ParallelOptions { MaxDegreeOfParallelism = Constants.MaxMigrationAPIThreads },
                (item) =>
                {
                    // Runs concurrently for up to Constants.MaxMigrationAPIThreads items.
                    // commitReport and _executionReport are called from several threads at once,
                    // while only the failed list and commands are changed under the lock.
                    Log.WriteLine(LogLevel.Debug, this, "Uploading item: '{0}'", item.Name);
                    bool failed = false;
                    // A failed version sets failed, but the remaining versions are still tried, so
                    // one bad version marks the whole item as failed.
                    foreach (var spoItemVersion in item.Versions)
                    {

                        // For a data item, the first version whose attachments all upload ends the
                        // version loop through break. If an attachment upload fails, the next
                        // version's attachments are tried.
                        if (spoItemVersion is SpoDataItem) // upload attachments
                        {
                            try
                            {
                                foreach (var attachment in ((SpoDataItem)spoItemVersion).Attachments)
                                {
                                    package.UploadItemFileAsync(attachment.FilePath, attachment.FileValue).Wait();
                                }

                                break;
                            }
                            catch (AggregateException aggEx)
                            {
                                failed = true;
                                foreach (var ex in aggEx.InnerExceptions)
                                {
                                    Log.WriteLine(LogLevel.Debug, this,
                                        "Error uploading data item attachment of: '{0}' : version '{1}'",
                                        spoItemVersion.Name, spoItemVersion.Version, ex);
                                }

                                _executionReport.AddEntry(ExecutionReportEntryType.Warning,
                                    "Error uploading data item attachment of '{0}' : version '{1}'", spoItemVersion.Name,
                                    spoItemVersion.Version);
                            }


                            continue;
                        }


                        if (spoItemVersion != null)
                        {

                            try
                            {
                                package.UploadItemFileAsync(spoItemVersion as SpoFile).Wait();
                            }
                            catch (AggregateException aggEx)
                            {
                                failed = true;
                                foreach (var ex in aggEx.InnerExceptions)
                                {
                                    Log.WriteLine(LogLevel.Debug, this, "Error uploading document: '{0}' : version '{1}'",
                                        spoItemVersion.Name, spoItemVersion.Version, ex);
                                }

                                _executionReport.AddEntry(ExecutionReportEntryType.Warning,
                                    "Error uploading document '{0}' : version '{1}'", spoItemVersion.Name,
                                    spoItemVersion.Version);
                            }
                            catch (Exception ex)
                            {
                                failed = true;
                                _executionReport.AddEntry(ExecutionReportEntryType.Warning,
                                    "Error uploading document '{0}' : version '{1}'", spoItemVersion.Name,
                                    spoItemVersion.Version);
                                Log.WriteLine(LogLevel.Debug, this, "Error uploading document: '{0}' : version '{1}'",
                                    spoItemVersion.Name, spoItemVersion.Version, ex);
                            }
                        }
                    }

                    // Items in this pass come from HandleFileCommands, so each has a command in
                    // spoFileToCommands. The report covers every source version of the file, or
                    // the file itself when it has no version list.
                    if (!failed)
                    {
                        CommitCommand command;
                        spoFileToCommands.TryGetValue(item, out command);
                        var spsFile = ((CreateSPS2003FileCommand)command).NewFile;
                        if (spsFile.Versions != null)
                        {
                            foreach (var version in spsFile.Versions)
                            {
                                commitReport.AddItem("Uploading file",
                                    version.DeploySource, version, string.Empty, true);
                            }
                        }
                        else
                        {
                            commitReport.AddItem("Uploading file",
                                spsFile.DeploySource, spsFile, string.Empty, true);
                        }

                        _executionReport.AddEntry(ExecutionReportEntryType.Info,
                            "Completed uploading document '{0}'", item.Name);
                        Log.WriteLine(LogLevel.Debug, this, "Completed uploading document: '{0}'", item.Name);
                    }
                    else
                    {
                        // On failure the versions are reported as unsuccessful, the command leaves
                        // the caller's list and the item is queued for removal from package.Items.
                        CommitCommand command;
                        spoFileToCommands.TryGetValue(item, out command);
                        var spsFile = ((CreateSPS2003FileCommand)command).NewFile;
                        if (spsFile.Versions != null)
                        {
                            foreach (var version in spsFile.Versions)
                            {
                                commitReport.AddItem("Uploading file",
                                    version.DeploySource, version, string.Empty, false, false);
                            }
                        }
                        else
                        {
                            commitReport.AddItem("Uploading file",
                                spsFile.DeploySource, spsFile, string.Empty, false, false);
                        }

                        // The lock serialises changes to the shared failed list and to the
                        // caller's commands list across parallel iterations.
                        lock (uploadFailedItems)
                        {
                            if (commands.Contains(command))
                            {
                                commands.Remove(command);
                            }

                            uploadFailedItems.Add(item);
                        }
                    }
                });

            package.Items.RemoveAll(i => uploadFailedItems.Contains(i));
        }

        private void AddBreakInheritanceToCommitReport(List<InfoItem> infoItems, ICommitReport commitReport)
        {
            // Adds one successful Break inheritance entry per collected item, in the order the
            // commands appeared, with no deploy source.
            for (var i = 0; i < infoItems.Count; i++)
            {
                commitReport.AddItem("Break inheritance", null,
                    infoItems[i], string.Empty, true);
            }
        }

        private void UpdateAclToCommitReport(List<InfoItem> infoItems, ICommitReport commitReport)
        {
            // Adds one successful Update ACL entry per collected item; an item collected several
            // times is reported several times.
            for (var i = 0; i < infoItems.Count; i++)
            {
                commitReport.AddItem("Update ACL", null,
                    infoItems[i], string.Empty, true);
            }
        }

        /// <summary>
        /// Handling file commands by creating SpoFile and add to Package  
        /// </summary>
        /// <returns></returns>
        private SpoItem HandleFileCommands(string subPackageId,
            SpTarget spTarget,
            Talnelio.SPOMigrationPackage.SpoMigrationPackage package,
            CommitCommand command,
            ref string lastItemCommandObjectId, ref string lastItemCommandObjectUrl)
        {
            //Attachment Feature.
            var attachments = new List<SpoAttachment>();

            // Builds an SpoFile for a library or an SpoDataItem for a list, adds an entry for each
            // older version, registers URLs with the link resolver and adds file sizes to
            // licenseSize. It also sets the last item ID and URL that HandleMigrationCommands uses
            // for a following ACL command.
            SpoItem spoItem = null;
            var spsItem = command.CommitInfoItem;
            string targetParentId = string.Empty;
            // A parent that is neither a list nor a folder leaves targetParentId empty.
            if (spsItem.Parent is SPS2003BaseList)
            {
                targetParentId = spTarget.RootFolderId;
            }
            else if (spsItem.Parent is SPS2003Folder)
            {
                targetParentId = ((SPS2003Folder)spsItem.Parent).InfoItemUniqueId;
            }

            var targetObjectId = spsItem.InfoItemUniqueId;
            // Server-relative path of the committed item's URL, which CreateVersionUrl has already
            // rewritten.
            var targetObjectUrl = GetTargetRelatvieFileUrl(spsItem.Url);
            var targetCtId = string.Empty;
            // In list mode, with the link resolver option on, this also rewrites the item's Url
            // and Title; targetObjectUrl was taken from the URL before that rewrite.
            RegisterMigrationAPIItems(spsItem.DeploySource, spsItem);

            var moderationStatus = string.Empty;
            // Can set _isSourceSP, which the SitePages renaming below and UploadFilesToAzure read.
            var properties = AssignProperties(spsItem, spTarget.ColumnNameToFieldId, ref targetCtId, ref moderationStatus);

            //manage calendar events
            if (!_isLibrary && (spsItem as SPS2003File).GetParentList().ServerTemplate.Equals(MetaData.TemplateTypes.TemplId.CALENDAR))
            {
                // Copies the calendar-specific properties from the deploy source over the mapped
                // values.
                HandleCalendarEvent(spsItem.DeploySource, properties);
            }

            var relativeLocation = string.Empty;
            lastItemCommandObjectId = targetObjectId;
            lastItemCommandObjectUrl = targetObjectUrl;
            if (_isLibrary)
            {
                var location = spsItem.DeploySource.UrlForOpenCommand;
                if (_isTargetWikiPageLibrary && spsItem.DeploySource.PropertySet.Name.Equals(MetaData.PropertySetNames.Document.WikiPage))
                {
                    // Wiki pages in a wiki library target take the template file as content; the
                    // mapper lookup below can still replace this path.
                    location = _spoWikiFileTemplatePath;
                }

                // When UrlToLocationMapper has an entry for the location, the mapped value
                // replaces it; otherwise the location stays as it is.
                if (PackageCommandRepository.UrlToLocationMapper.TryGetValue(location, out relativeLocation))
                {
                    location = relativeLocation;

                    // Applies only to SharePoint sources going into a wiki library, and only after
                    // a mapper hit. The pages Home.aspx and How To Use This Library.aspx get a Tz
                    // prefix in both URL and item name, so "/sites/a/SitePages/Home.aspx" becomes
                    // "/sites/a/SitePages/TzHome.aspx".
                    if (_isSourceSP && _isTargetWikiPageLibrary && spsItem.DeploySource.PropertySet.Name.EndsWith("SitePages"))
                    {
                        var spoFileName = targetObjectUrl.Substring(targetObjectUrl.LastIndexOf('/') + 1);
                        if (string.Compare(spoFileName, "Home.aspx") == 0)
                        {
                            targetObjectUrl = targetObjectUrl.Replace("Home.aspx", "TzHome.aspx");
                            spsItem.Name = "TzHome.aspx";
                        }
                        if (string.Compare(spoFileName, "How%20To%20Use%20This%20Library.aspx") == 0)
                        {
                            targetObjectUrl = targetObjectUrl.Replace("How", "TzHow");
                            spsItem.Name = "TzHow To Use This Library.aspx";
                        }
                    }
                }

                //Check whether file is Link to Document file.
                if (spsItem.Properties.Any(d => d.Key.Name == "ContentType" && d.Value.ToString() == "Link to a Document"))
                {
                    // A Link to a Document item is packaged with a ".url" suffix; AssignProperties
                    // gives it a _ShortcutUrl property as well.
                    targetObjectUrl += ".url";
                }
                // Update this point when migration api support SPO web parts
                spoItem = new SpoFile(spsItem.Name, targetObjectId, location, targetObjectUrl, targetParentId,
                                    targetCtId, properties, spsItem.Version, moderationStatus, spsItem.VersionComments);

                // For a file system store, or a full download, the actual file size at the
                // open-command path is added to licenseSize. Otherwise the fileSize property read
                // during initiation is added, and a missing fileSize adds nothing.
                var store = spsItem.DeploySource.InfoStore;
                //If intiating info storetype is Filesystem, then calculating file size and adding to licence size. Use that directly because due to performance issue, while doing initiate we do not read the all specifc properties file size
                //muliple team member feature we need to do full download to get even the last version of file with correct binary data
                if (store.Title.Equals("File System", StringComparison.OrdinalIgnoreCase) ||
                    (spsItem.DeploySource.RootItem as IInfoItemExportingDetails) != null &&
                    ((IInfoItemExportingDetails)spsItem.DeploySource.RootItem).FullDownload)
                {

                    licenseSize += Utils.GetBinaryFileSize(spsItem.DeploySource.UrlForOpenCommand);
                }
                else // Migrationg from some other SiteType, because initiate we read specific properties. Hence use that to calculate licenseSize
                {
                    var fileSizeValue = command.CommitInfoItem.DeploySource.Properties?.GetPropertyValueByName("fileSize");
                    if (fileSizeValue != null)
                        licenseSize += (long)fileSizeValue;

                }
            }

            else
            {
                // Discussion replies get their URL, parent ID and content type rewritten before
                // the data item is built.
                if (this.IsDiscussionItem(spsItem))
                {
                    HandleDiscussionItem(command, ref targetParentId, ref targetCtId, ref targetObjectUrl, ref properties);
                }

                spoItem = new SpoDataItem(spsItem.Name, targetObjectId, targetObjectUrl, targetParentId, targetCtId,
                                         properties, attachments, spsItem.Version, moderationStatus);
                // Attachments are added after construction, and AddAttachmentToFile adds their
                // sizes to licenseSize.
                this.AddAttachmentToFile((SpoDataItem)spoItem, spsItem);
                propertiesCount += properties.Count;
            }

            // Each version whose number differs from the item's own becomes an extra version of
            // spoItem. targetCtId is passed by ref to every AssignProperties call here, so each
            // call sees the value left by the one before.
            foreach (var version in spsItem.Versions)
            {
                var versionModeratonStatus = string.Empty;
                if (!version.Version.Equals(spsItem.Version))
                {
                    // Version URLs get the _vti_history form from CreateVersionUrl before they are
                    // registered and made server-relative.
                    version.Url = CreateVersionUrl(version);
                    RegisterMigrationAPIItems(version.DeploySource, version);
                    var versionProperties = AssignProperties(version, spTarget.ColumnNameToFieldId, ref targetCtId, ref versionModeratonStatus);

                    SpoItem spoVersion = null;
                    // Part for versioning 
                    if (this._isLibrary)
                    {
                        var location = version.DeploySource.UrlForOpenCommand;
                        if (PackageCommandRepository.UrlToLocationMapper.TryGetValue(location, out relativeLocation))
                        {
                            location = relativeLocation;
                        }

                        // Unlike the main file, the template path is set here after the mapper
                        // lookup, so for versions it is never mapped.
                        if (_isTargetWikiPageLibrary && spsItem.DeploySource.PropertySet.Name.Equals(MetaData.PropertySetNames.Document.WikiPage))
                        {
                            location = _spoWikiFileTemplatePath;
                        }

                        spoVersion = new SpoFile(version.Name, targetObjectId, location,
                            GetTargetRelatvieFileUrl(version.Url), targetParentId, targetCtId, versionProperties,
                            version.Version, versionModeratonStatus, version.VersionComments);

                        // Every library version adds the size found at its resolved location to
                        // licenseSize, whatever the store type.
                        licenseSize += Utils.GetBinaryFileSize(location);

                    }
                    else
                    {
                        spoVersion = new SpoDataItem(spsItem.Name, targetObjectId,
                            GetTargetRelatvieFileUrl(version.Url), targetParentId, targetCtId, versionProperties,
                            attachments, version.Version, versionModeratonStatus);
                        // Attachments of older versions go onto the main data item, where
                        // AddAttachmentToFile renames clashing names with the version number.
                        this.AddAttachmentToFile((SpoDataItem)spoItem, version);
                        propertiesCount += versionProperties.Count;
                    }
                    spoItem.AddVersion(spoVersion);
                }
            }

            package.AddItem(spoItem);

            _executionReport.AddEntry(
                ExecutionReportEntryType.Info, "Added file '{0}' in package ID : {1}", spoItem.Name, subPackageId);
            Log.WriteLine(LogLevel.Debug, this, "Added file '{0}' in package ID : {1}", spoItem.Name, subPackageId);

            return spoItem;

        }


        private void HandleFolderCommands(string subPackageId, SpTarget spTarget, Talnelio.SPOMigrationPackage.SpoMigrationPackage package,
            CommitCommand command, ref string lastItemCommandObjectId, ref string lastItemCommandObjectUrl, ref string ctID)
        {
            // Adds an SpoFolder under the folder's parent. The URL passed on for a following ACL
            // command and used for the SpoFolder is the parent's server-relative URL. ctID is set
            // to the empty string before properties are read, so a content type AssignProperties
            // finds reaches only the SpoFolder.
            var spsItem = command.CommitInfoItem;
            var targetObjectId = spsItem.InfoItemUniqueId;
            var targetCtId = string.Empty;
            ctID = targetCtId;
            string targetRootFolderServerRelativeUrl;
            string targetParentId;
            if (spsItem.Parent is SPS2003BaseList)
            {
                targetParentId = spTarget.RootFolderId;
                targetRootFolderServerRelativeUrl = spTarget.RootFolderUrl;
            }
            else
            {
                targetParentId = ((InfoItem)spsItem.Parent).InfoItemUniqueId;
                // '+' is escaped to %2B before UrlDecode, which would otherwise turn it into a
                // space. So "/sites/a/Lib/A+B" stays "/sites/a/Lib/A+B", while "A%20B" becomes "A
                // B".
                targetRootFolderServerRelativeUrl = System.Web.HttpUtility.UrlDecode(new Uri(((InfoItem)spsItem.Parent).Url).AbsolutePath.Replace("+",Uri.HexEscape('+')));
            }
            RegisterMigrationAPIItems(spsItem.DeploySource, spsItem);

            var moderationStatus = string.Empty;
            var properties = AssignProperties(spsItem, spTarget.ColumnNameToFieldId, ref targetCtId, ref moderationStatus);
            lastItemCommandObjectId = targetObjectId;
            lastItemCommandObjectUrl = targetRootFolderServerRelativeUrl;
            // Update this point when migration api support SPO web parts
            var spoItem = new SpoFolder(spsItem.Name, targetObjectId, targetRootFolderServerRelativeUrl,
                targetParentId, targetCtId, properties, "1.0", moderationStatus);
            propertiesCount += properties.Count;
            package.AddItem(spoItem);

            _executionReport.AddEntry(
                ExecutionReportEntryType.Info, "Added folder '{0}' in package ID : {1}", spsItem.Name, subPackageId);
            Log.WriteLine(LogLevel.Debug, this, "Added folder '{0}' in package ID : {1}", spsItem.Name, subPackageId);
        }

        private void UpdateMigrationApiService(string jobid, Talnelio.SPOMigrationPackage.SpoMigrationPackage package)
        {
            try
            {
                // Records the started job with the package's SAS URLs, storage flag and encryption
                // key under status Pending; any exception only adds a warning.
                var migrationPackage = new Talnelio.Common.SPS2007SPOMigrationApiService.MigrationPackage
                {
                    DeployerId = this._projectId.ToString(),
                    PackageId = package.Name,
                    JobId = jobid,
                    FileContainerSasUrl = package.FileContainerSasUrl,
                    PackageContainerSasUrl = package.PackageContainerSasUrl,
                    ReportingQueueSasUrl = package.ReportingQueueSasUrl,
                    IsSPOProvidedAzure = package.IsSPOProvidedAzure,
                    EncryptionKey = package.Key,
                    Status = "Pending"
                };

                SPOMigrationApiServiceClient.WriteJobDetails(jobid, migrationPackage, true);
            }
            catch (Exception ex)
            {
                _executionReport.AddEntry(ExecutionReportEntryType.Warning, "Failed update Migration Api Service of package ID {0}. " +
                    "Please delete the package manually from Azure ", package.Name);
                Log.WriteLine(LogLevel.Debug, this, "Failed update Migration Api Service of package ID {0}. Please delete the package manually from Azure", package.Name, ex);
            }
        }
        
        public Dictionary<string, string> GetPropertyAndFieldIDPair()
        {
            // Maps each column name in the parent list's child property set to its SharePoint
            // field ID, skipping the name, URL, version and open-command properties in both
            // internal and display forms. A later property with the same name overwrites an
            // earlier one. It needs a parent list; with none, the property access throws.
            var columnNameToFieldId =
                new Dictionary<string, string>((_parentListInfoItem as SPS2003BaseList).ChildrenPropertySet.Properties.Length);
            foreach (var itemProperty in (_parentListInfoItem as SPS2003BaseList).ChildrenPropertySet.Properties)
            {
                if (itemProperty.Name != InfoItemProperty.NamePropertyName
                    && itemProperty.Name != InfoItemProperty.NamePropertyDisplayName
                    && itemProperty.Name != InfoItemProperty.UrlPropertyName
                    && itemProperty.Name != InfoItemProperty.UrlPropertyDisplayName
                    && itemProperty.Name != InfoItemProperty.VersionPropertyName
                    && itemProperty.Name != InfoItemProperty.VersionPropertyDisplayName
                    && itemProperty.Name != InfoItemProperty.UrlForOpenCommandPropertyName
                    && itemProperty.Name != InfoItemProperty.UrlForOpenCommandPropertyDisplayName)
                {
                    string id = (itemProperty as SPS2003InfoItemProperty).SPID;

                    columnNameToFieldId[itemProperty.Name] = id;
                }
            }
            return columnNameToFieldId;
        }

        /// <summary>
        /// Must run before AssignProperties for content type names to resolve. Site-level types are
        /// stored first, then list types; a name already present keeps its ID, so a list type never
        /// replaces a stored site type of the same name.
        /// </summary>
        public void SetContentTypeIDs(SPS2003BaseList parentList)
        {
            //Get all sitecollection level content types
            var siteContenttypes = (parentList.Parent as SPS2003Wss).ContentTypes;
            siteContenttypes.Sort((x, y) => string.Compare(x.Scope, y.Scope));      // sort by scope
            siteContenttypes.Reverse();                     //reverse order, for backward compatibility. lists/web content types take precedence over (overlapping) site conent types, so reversing order will in result overriding site content type with list/web content type
            foreach (var ct in siteContenttypes)
            {
                if (!contentTypeIDpair.Keys.Contains(ct.Name))
                {
                    contentTypeIDpair[ct.Name] = ct.Id;
                }
            }

            // Get all content types at library level / web level
            if (parentList.ContentTypeOrder != null && parentList.ContentTypeOrder.Count > 0)
                DefaultCT = parentList.ContentTypeOrder[0];

            foreach (var ct in parentList.ContentTypes)
            {
                if (!contentTypeIDpair.Keys.Contains(ct.Name))
                {
                    contentTypeIDpair[ct.Name] = ct.Id;
                }
            }
        }

        private IDictionary<string, object> AssignProperties(InfoItem infoItem, Dictionary<string, string> columnNameToFieldId,
            ref string contentTypeID, ref string moderationStatus)
        {
            // Converts an item's properties into the dictionary sent to the Migration API, keyed
            // by column name, and returns the content type ID and moderation status through the
            // ref arguments. On any exception it logs both the source and the computed properties
            // and rethrows.
            var properties = new Dictionary<string, object>(infoItem.Properties.Count);

            try
            {
                // Non-file items without a deploy source skip lookup and HTML conversion, which
                // both read the deploy source's store.
                var isItemNotDownloaded = !(infoItem is SPS2003File) && infoItem.DeploySource == null;
                var setDefaultCT = false;
                // Stays Approved unless a ModStat property overrides it.
                moderationStatus = "Approved";
                //Check the InfoItem having InfoStore property to check the source is Share point or FileSystem
                if (infoItem.DeploySource != null)
                {
                    switch (infoItem.DeploySource.InfoStore.InfoStoreType)
                    {
                        case InfoStoreType.SPS2007:
                        case InfoStoreType.Sp2007NativeHandler:
                        case InfoStoreType.SPS2013:
                        case InfoStoreType.SPS2013Online:
                            _isSourceSP = true;
                            break;
                    }
                }

                foreach (var prop in infoItem.Properties)
                {
                    object value = prop.Value;

                    if (prop.Key.Name == "ContentType")
                    {
                        // get Content Type ID
                        contentTypeIDpair.TryGetValue((prop.Value).ToString(), out contentTypeID);

                        // If Content type is not available in contenttype collection use Document content type if present.
                        var choiceValueMapping = infoItem.InfoStore.GetPropertyValueMapping(prop.Key);
                        // When the name is unknown and the mapped choice value is null or equals
                        // the listed ID, the default content type supplies both the ID and the
                        // property value. setDefaultCT later writes that value back to the item.
                        if (string.IsNullOrEmpty(contentTypeID))
                        {
                            if (choiceValueMapping[value] == null ||
                                choiceValueMapping[value].ToString() == "{D3A98B62-323C-4130-AA18-2CA791C9E57A}")
                            {
                                if (!string.IsNullOrEmpty(DefaultCT))
                                {
                                    this.contentTypeIDpair.TryGetValue(DefaultCT, out contentTypeID);
                                    setDefaultCT = true;

                                    value = DefaultCT;
                                }
                            }
                        }

                    }

                    // check if Users-Only, which means user or group 
                    // if the values Editor or Author use as Users
                    if (prop.Key.PropertyType == PropertyType.User 
                        && (prop.Key.IsUsersOnlyProperty 
                        || prop.Key.Name == MetaData.Name.Editor 
                        || prop.Key.Name == MetaData.Name.Author))
                    {
                         // A non-empty name that is not found in _users becomes a dummy user built
                         // from the name, _sitedomain and TalnelioDummyUserKey; an empty name
                         // keeps the null result.
                         value = Utils.AsSpoUser(_users.FindUserByName(prop.Value.ToString()));

                        if (!(string.IsNullOrEmpty(prop.Value.ToString()) || value != null))
                        {
                            value = Utils.CreatedDummyUser(prop.Value.ToString(), _sitedomain, TalnelioDummyUserKey);
                        }
                    }
                    else if (prop.Key.PropertyType == PropertyType.UserMulti && prop.Key.IsUsersOnlyProperty)
                    {
                           value = Utils.AsSpoUsers(_users.FindUsersByName((string[])prop.Value));
                    }
                    else if ((prop.Key.PropertyType == PropertyType.User || prop.Key.PropertyType == PropertyType.UserMulti) && !prop.Key.IsUsersOnlyProperty)
                    {
                        // Mixed user/group fields accept one name or an array. Each name is tried
                        // first as a user, then as a group by case-insensitive name, and names
                        // matching neither are dropped.
                        string[] usersOrGroups = null;
                        if (!(prop.Value is string[]))
                        {
                            usersOrGroups = new string[] { prop.Value.ToString() };
                        }
                        else
                        {
                            usersOrGroups = (string[])prop.Value;
                        }

                        // the user contains users and groups
                        var spoSecurityEntities = new List<ISpoSecurityEntity>();
                        foreach (var userOrGroup in usersOrGroups)
                        {
                            var spoUser = Utils.AsSpoUser(_users.FindUserByName(userOrGroup));

                            if (spoUser == null)
                            {
                                //try to get the group from _groups
                                var securityEntity = _groups.Cast<SecurityEntity>().FirstOrDefault(x => x.Name.Equals(userOrGroup, StringComparison.InvariantCultureIgnoreCase));

                                if (securityEntity != null)
                                {
                                    spoSecurityEntities.Add(Utils.AsSpoGroup((SPGroup)securityEntity));
                                }
                            }
                            else
                            {
                                spoSecurityEntities.Add(spoUser as SpoUser);
                            }
                        }
                        value = spoSecurityEntities;
                    }
                    else if (prop.Key.PropertyType == PropertyType.DateTime)
                    {
                        // MinValue dates are left out of the result entirely.
                        if ((DateTime)prop.Value == DateTime.MinValue)
                        {
                            continue;
                        }

                        var eventTime = (DateTime)prop.Value;
                        // The special today marker becomes the current UTC time. Other dates are
                        // clamped to the range 1900-01-01 to 8900-12-31, so year 9999 becomes
                        // 8900-12-31 and year 1800 becomes 1900-01-01.
                        if ((DateTime)prop.Value == Talnelio.Common.Utils.DateTimeTodayValueIndication)
                        {
                            try
                            {
                                var dtNow = DateTime.UtcNow;
                                value = new DateTime(dtNow.Ticks, DateTimeKind.Utc);
                            }
                            catch (Exception ex)
                            {
                                Log.WriteLine(LogLevel.Debug, this, "Failed updating DateTime TodayValue to UTC for property {0}",
                                    prop.Key.Name, ex);
                                value = prop.Value;
                            }
                        }
                        else if (eventTime.Year > 8900)
                            value = new DateTime(8900, 12, 31);
                        else if (eventTime.Year < 1900)
                            value = new DateTime(1900, 1, 1);


                    }
                    else if (prop.Key.IsManagedMetadataProperty && !prop.Key.Name.Equals("TaxKeyword", StringComparison.InvariantCultureIgnoreCase))
                    {
                        string mmHiddenFieldEntityId;
                        // Choice values are mapped back to their full list entries through
                        // UpdateOriginalChoiceValue before the '|' check below.
                        if (prop.Key.PropertyType == PropertyType.Choice)
                        {
                            var valueStrArray = new[] { value.ToString() };
                            if (prop.Key.ListValues != null)
                            {
                                value = UpdateOriginalChoiceValue(prop.Key.ListValues, valueStrArray)[0];
                            }

                        }
                        else if ((prop.Key.PropertyType == PropertyType.MultipleChoice) &&
                                  prop.Key.ListValues != null)
                        {
                            value = UpdateOriginalChoiceValue(prop.Key.ListValues, ((string[])value));
                        }

                        // Values without any '|' are not written at all, and from arrays only the
                        // entries containing '|' are kept, so {"A|1","B"} becomes {"A|1"}.
                        if (value is string && !value.ToString().Contains('|'))
                        { continue; }

                        if (value is string[] && (((string[])value).All(x => !x.Contains('|'))))
                        { continue; }

                        if (value is string[])
                            value = ((string[])value).Where(x => x.Contains('|')).ToArray();

                        // handle Hidden MM Field
                        if (!prop.Key.ExtraDataCloned.TryGetValue("MMFieldHidden", out mmHiddenFieldEntityId) || string.IsNullOrEmpty(mmHiddenFieldEntityId)) continue;
                        // search for hidden field and if exists use its internal name otherwise
                        var fieldHidden = infoItem.PropertySet.Properties.ToList().Find(
                            y => y.IsHidden && y is Talnelio.DE2.SPS2003.MetaData.SPS2003InfoItemProperty && (y as SPS2003InfoItemProperty).SPID.Equals(mmHiddenFieldEntityId));

                        // if not - get and set internal name of the generated hidden field
                        string hiddenMMFieldEntityInternalName;
                        // Without a hidden field in the item's property set, the internal name of
                        // the field titled "<column>_0" is read once from the list's ManagerXml.
                        // It is cached in mmHiddenFieldDisplayNameToInternalName, and its field ID
                        // is added to the column map passed in. For column "Dept", the XML entry
                        // titled "Dept_0" supplies the name.
                        if (fieldHidden == null)
                        {
                            var hiddenMMFieldEntityDisplayName = prop.Key.Name + "_0";

                            if (this.mmHiddenFieldDisplayNameToInternalName.ContainsKey(hiddenMMFieldEntityDisplayName))
                            {
                                hiddenMMFieldEntityInternalName = this.mmHiddenFieldDisplayNameToInternalName[hiddenMMFieldEntityDisplayName];
                            }
                            else
                            {
                                var document = new XmlDocument();
                                document.LoadXml(((SPS2003DocumentLibrary)this._parentListInfoItem).ManagerXml);
                                var fieldXml = document.SelectSingleNode($"//*/SPFieldData[Title/text()='{hiddenMMFieldEntityDisplayName}']");
                                hiddenMMFieldEntityInternalName = fieldXml.SelectSingleNode("./InternalName").InnerText;

                                if (!columnNameToFieldId.ContainsKey(hiddenMMFieldEntityInternalName))
                                {
                                    columnNameToFieldId.Add(hiddenMMFieldEntityInternalName, fieldXml.SelectSingleNode("./Id").InnerText);
                                }

                                mmHiddenFieldDisplayNameToInternalName.Add(hiddenMMFieldEntityDisplayName, hiddenMMFieldEntityInternalName);
                            }
                        }
                        else
                        {
                            hiddenMMFieldEntityInternalName = fieldHidden.Name;
                        }
                        // The value is stored under the hidden field's internal name with the
                        // {TZ:MMPREFIX#} prefix, and the visible column itself is not written.
                        properties["{TZ:MMPREFIX#}" + hiddenMMFieldEntityInternalName] = value;

                        continue;
                    }
                    else if (prop.Key.PropertyType == PropertyType.Lookup)
                    {
                        //Skip the Lookup types for files not downloaded
                        if (isItemNotDownloaded) continue;

                        var lookupId = string.Empty;
                        var lookupValue = prop.Value.ToString();

                        // A value like "Docs/a.docx, 5" splits into lookupValue "Docs/a.docx" and
                        // lookupId "5". The value is resolved through the link resolver for the
                        // source store, giving "<resolved>, 5", and an unresolved value keeps the
                        // original string.
                        if (lookupValue.Contains(", "))
                        {
                            lookupId = lookupValue.Substring(lookupValue.IndexOf(", ") + 2);
                            lookupValue = lookupValue.Substring(0, lookupValue.IndexOf(", "));
                        }

                        var originalInfoStoreType = infoItem.DeploySource.InfoStore.InfoStoreType;
                        string originalValue;
                        LinkResolverFactory.GetLinkResolver(originalInfoStoreType.ToString()).TryGetMatchingTargetItemUrl(lookupValue, out originalValue);
                        if (!string.IsNullOrEmpty(originalValue))
                        {
                            value = string.Format("{0}, {1}", originalValue, lookupId);
                        }
                    }
                    else if (prop.Key.PropertyType == PropertyType.HTML)
                    {
                        //Skip the Html types for files not downloaded
                        if (isItemNotDownloaded) continue;

                        var refineHtmlValue = prop.Value.ToString();
                        var originalHtmlValue = prop.Value.ToString();
                        var originalInfoStoreType = infoItem.DeploySource.InfoStore.InfoStoreType;
                        List<string> errorMessageList;
                        // HTML is rewritten by Utils.TryFixHtml for the source store type; the
                        // returned error messages are not used.
                        Utils.TryFixHtml(originalHtmlValue, originalInfoStoreType.ToString(), out refineHtmlValue,
                            out errorMessageList);
                        value = refineHtmlValue;
                    }
                    else if (prop.Key.PropertyType == PropertyType.ModStat)
                    {
                        // Keeps the text after the first ";#", so "2;#Rejected" gives "Rejected",
                        // which is then stored as "Denied". The status goes only into
                        // moderationStatus and never into the dictionary.
                        if (!string.IsNullOrEmpty(prop.Value.ToString()))
                            moderationStatus = prop.Value.ToString().Substring(prop.Value.ToString().IndexOf(";#") + 2);

                        if (moderationStatus != "Rejected") continue;
                        moderationStatus = "Denied";
                        continue;

                    }
                    else if (prop.Key.PropertyType == PropertyType.Choice
                             || prop.Key.PropertyType == PropertyType.MultipleChoice)
                    {
                        //Change ";*" with ";#" as place holder in the path since ';' will break the multivalues field property parsing, multi value values are seperated with a ';'
                        // the ';' place holder character should be replaced in migration API engine at the destination.
                        if (value is string[])
                        {
                            value = ((ICollection<string>)value).Select(x => x.Replace(";*", ";#")).ToArray();
                        }
                        else
                        {
                            value = value.ToString().Replace(";*", ";#");
                        }
                    }

                    // For SharePoint sources, hidden Metadata and HandledByCaller properties are
                    // dropped after conversion. _isSourceSP is already set at this point, because
                    // the store check at the top runs first for this item.
                    if (_isSourceSP && prop.Key.IsHidden && (prop.Key.PropertyType == PropertyType.Metadata || prop.Key.PropertyType == PropertyType.HandledByCaller))
                    {
                        // skip these 
                        continue;
                    }

                    properties[prop.Key.Name] = value;

                }//foreach

                if (properties.ContainsKey("ContentType") && properties["ContentType"].ToString() == "Link to a Document")
                {
                    if (properties.ContainsKey("URL") || properties.ContainsKey("url"))
                    {
                        if (!properties.ContainsKey("_ShortcutUrl"))
                            properties.Add("_ShortcutUrl", null);

                        var linkToDocValue = properties.ContainsKey("URL") ?
                            properties["URL"] :
                            properties["url"];

                        linkToDocValue = linkToDocValue.ToString().Replace(",", "?web=1,");

                        properties["_ShortcutUrl"] = linkToDocValue;
                    }
                }

                // property bag property - shouldn't be used for apps
                var metaInfoPropertyName = infoItem.IsDataItem ? MetaData.Name.MetaInfo : "{DFC8691F-2432-4741-B780-3CAE3235A612}";
                // The property bag value is always written: under MetaInfo for data items and
                // under the fixed key otherwise.
                var metaInfoValue = Utils.GetPropertyBagValue(infoItem, infoItem.IsDataItem);
                properties[metaInfoPropertyName] = metaInfoValue;


                // Writing the default content type back changes the source item's ContentType
                // property for anything that reads it later.
                if (setDefaultCT)
                {
                    infoItem.SetPropertyValue(MetaData.Name.ContentType, DefaultCT);
                }
                // SetContentType fills an ID only for folders and non-discussion files; discussion
                // items keep it empty for HandleDiscussionItem.
                if (string.IsNullOrEmpty(contentTypeID))
                {
                    SetContentType(ref contentTypeID, infoItem);
                }

                // For document library items the created date is also sent as the "Created" property.
                if (IsDocumentLibraryItem(infoItem) &&
                     properties.TryGetValue("Created Date", out var createdProperty))
                {
                    properties["Created"] = createdProperty;
                }

                return properties;
            }
            catch (Exception ex)
            {
                Log.WriteLine(LogLevel.Exception, this, "Failed asigning properties. Item Properties : " + 
                                                         String.Join("||", infoItem.Properties.Select(d => d.Key.Name + ":" + d.Value?.ToString())) + 
                                                        " Computed Properties : " + String.Join(" || ", properties.Select(d => d.Key + ":" + d.Value?.ToString())),
                                                                                                                                                            ex);
                // Rethrown after logging, so the file or folder command fails and CreatePackage
                // returns false.
                throw;
            }
        }


        private void SetWebUrl()
        {
            // Recomputes _webUrl from the parent list's parent; _parentListInfoItem must already
            // be set, as SetListInformation does.
            var webUrl = (_parentListInfoItem.Parent as InfoItem).Url;
            this._webUrl = webUrl;
        }

        private void SetParentUrl()
        {
            // Recomputes _parentFolderUrl from the parent list's own URL.
            var parentFolderUrl = _parentListInfoItem.Url;
            _parentFolderUrl = parentFolderUrl;
        }

        private string GetTargetRelatvieFileUrl(string fileUrl)
        {
            var relativeFileUrl = string.Empty;
            if (!string.IsNullOrEmpty(fileUrl))
            {
                relativeFileUrl = new Uri(fileUrl).AbsolutePath;
            }

            return relativeFileUrl;
        }

        private void AddAttachmentToFile(SpoDataItem parent, InfoItem childItem)
        {
            //Mapping LocationOfAttachment

            string UrlOfAttachments = childItem.DeploySource.UrlForOpenCommand;

            List<string> attachmentLocationList = new List<string>();
            bool containsFileAttachment = false;
            if (!string.IsNullOrEmpty(UrlOfAttachments))
            {
                if (PackageCommandRepository.URLToAttachmentMapper.TryGetValue(UrlOfAttachments, out attachmentLocationList))
                {
                    containsFileAttachment = true;
                }
            }

            // lists of this template are skipped here
            if (childItem.Attachments?.Length > 0 && (childItem as SPS2003File).GetParentList().ServerTemplate != (int)SPListTemplateType.Links)
            {
                foreach (var attachment in childItem.Attachments)
                {
                    if (containsFileAttachment)
                    {
                        foreach (var attachmentUrl in attachmentLocationList)
                        {
                            if (!System.IO.File.Exists(attachmentUrl))
                            {
                                _executionReport.AddEntry(ExecutionReportEntryType.Error, "The attachment '{0}' of item '{1}' wasn't found in the physical location '{2}'.", attachment.Title, parent.Name, attachmentUrl);
                                Talnelio.Common.Log.WriteLine(Talnelio.Common.LogLevel.Debug, this, "The attachment '{0}' of item '{1}' wasn't found in the physical location '{2}'.", attachment.Title, parent.Name, attachmentUrl);
                                continue;
                            }
                            else
                            {
                                var attachmentName = attachment.Title;
                                parent.AddAttachment(new SpoAttachment(Guid.NewGuid().ToString(), attachmentName, attachmentUrl));
                                licenseSize += Utils.GetBinaryFileSize(attachmentUrl);
                                //Remove from attachmentlocationlist, to manage same attachment name files
                                attachmentLocationList.Remove(attachmentUrl);
                                break;
                            }

                        }
                    }
                    else
                    {
                        if (!System.IO.File.Exists(attachment.Href))
                        {
                            _executionReport.AddEntry(ExecutionReportEntryType.Error, "The attachment '{0}' of item '{1}' wasn't found in the filestore '{2}'.", attachment.Title, parent.Name, attachment.Href);
                            Talnelio.Common.Log.WriteLine(Talnelio.Common.LogLevel.Debug, this, "The attachment '{0}' of item '{1}' wasn't found in the filestore '{2}'.", attachment.Title, parent.Name, attachment.Href);
                            continue;
                        }
                        else
                        {
                            var attachmentName = attachment.Title;
                            //for any source generating unique name for attachment in case same file uploaded first time and updated lator with same name with different content. 
                            if (parent.Attachments.Any(x => string.Compare(x.Name, attachmentName, true) == 0))
                            {
                                // Every '.' in the name gains the version, so "a.txt" at version
                                // "2.0" becomes "a_V2.0.txt".
                                attachmentName = attachmentName.Replace(".", $"_V{childItem.Version}.");
                            }

                            parent.AddAttachment(new SpoAttachment(Guid.NewGuid().ToString(), attachmentName, attachment.Href));
                            licenseSize += Utils.GetBinaryFileSize(attachment.Href);

                        }
                    }

                }
            }
        }


        // do not change property order - required for migration API
        private string[] UpdateOriginalChoiceValue(List<string> listValues, IEnumerable<string> finalValues)
        {
            // For each value, finds the list entry whose text before its last '|' equals it and
            // returns that whole entry, otherwise the value itself, in input order. With list
            // {"Red|1","Blue|2"}, the input {"Blue","Green"} gives {"Blue|2","Green"}. Entries
            // without '|' match on their full text.
            var value = new List<string>();
            foreach (var val in finalValues)
            {
                bool found = false;
                foreach (var originalVal in listValues)
                {
                    string guidVal;
                    if (originalVal.Contains("|"))
                    {
                        guidVal = originalVal.Substring(0, originalVal.LastIndexOf('|'));
                    }
                    else
                    {
                        guidVal = originalVal;
                    }
                    if (guidVal.Equals(val))
                    {
                        value.Add(originalVal);
                        found = true;
                        break;
                    }
                }
                if (!found)
                {
                    value.Add(val);
                }
            }
            return value.ToArray();
        }

        private bool IsDiscussionItem(InfoItem infoitem)
        {
            // Expects an SPS2003File; for any other item the cast gives null and the GetParentList
            // call throws.
            return (infoitem as SPS2003File).GetParentList().BaseType == (int)Talnelio.Common.SPS2003Handler.SPBaseType.DiscussionBoard;
        }

        /// <summary>
        /// Checks if the item is a source document library item.
        /// </summary>
        private bool IsDocumentLibraryItem(InfoItem item)
        {
            if (item is SPS2003File file)
            {
                return file.GetParentList().BaseType == (int)Talnelio.Common.SPS2003Handler.SPBaseType.DocumentLibrary;
            }

            if (item is SPS2003Folder folder)
            {
                return folder.GetParentList().BaseType == (int)Talnelio.Common.SPS2003Handler.SPBaseType.DocumentLibrary;
            }

            return false;
        }

        // copies the calendar event properties of the source item to the item properties
        private void HandleCalendarEvent(InfoItem sourceItem, IDictionary<string, object> itemProperties)
        {
            // A null source leaves the properties unchanged; of the five calendar properties, only
            // non-null source values overwrite entries.
            if (sourceItem == null)
            {
                return;
            }

            var spPropertyCollection = sourceItem.Properties;
            var propertiesToFix = new[] { MetaData.Name.TimeZone, MetaData.Name.Duration, MetaData.Name.EventType, MetaData.Name.XMLTZone, MetaData.Name.RecurrenceData };

            foreach (var propName in propertiesToFix)
            {
                var value = spPropertyCollection.GetPropertyValueByName(propName);
                if (value != null)
                {
                    itemProperties[propName] = value;
                }
            }
        }

        private void HandleDiscussionItem(CommitCommand command, ref string parentId, ref string contentTypeID, ref string fileUrl, ref IDictionary<string, object> fileProperties)
        {
            // Walks ParentItem links from the file up to the thread root, counting steps, and
            // stops at a self-referencing parent. A reply moves into a folder named after its
            // direct parent's display name and gets the root item as its parent ID. When nested
            // more than one level deep, it also gets ParentItemID and ParentItemEditor. A root
            // item only gets a default content type.
            var file = ((CreateSPS2003FileCommand)command).NewFile;
            if (file.ParentItem != null && file.PropertySet["ThreadIndex"] != null)
            {
                //testing depth
                var depthOfDescendents = 0;
                var descendentItem = file;
                while (descendentItem.ParentItem != null && descendentItem.ParentItem != descendentItem)
                {
                    descendentItem = (descendentItem.ParentItem as SPS2003File);
                    depthOfDescendents++;
                }

                if (descendentItem != file)
                {
                    var commentsRootFolderServerRelativeUrl = (file.ParentItem.Parent as InfoItem).Url;
                    commentsRootFolderServerRelativeUrl = commentsRootFolderServerRelativeUrl + "/" +
                                                          file.ParentItem.DisplayName;
                    fileUrl = GetTargetRelatvieFileUrl(commentsRootFolderServerRelativeUrl +
                                                       "/" + fileUrl.Substring(fileUrl.LastIndexOf('/') + 1));


                    //content type should be update if not set previously 
                    if (string.IsNullOrEmpty(contentTypeID))
                    {
                        contentTypeID = "0x0107";
                    }

                    //parentId should be updated to the root item of the discussion
                    parentId = descendentItem.InfoItemUniqueId;

                    //include ParentItemID and ParentItemEditor to restore users
                    if (depthOfDescendents > 1)
                    {
                        // Added with Add, so a ParentItemID or ParentItemEditor key already in the
                        // dictionary makes this throw.
                        fileProperties.Add("ParentItemID", file.ParentItem.Id);
                        fileProperties.Add("ParentItemEditor", Utils.AsSpoUser(_users.FindUserByName(file.ParentItem.Properties["Author"].ToString())));
                    }

                }
            }
            else
            {
                // content type for the root item of the discussion
                if (string.IsNullOrEmpty(contentTypeID))
                {
                    contentTypeID = "0x012002";
                }
            }
        }

        private void SetContentType(ref string contentTypeID, InfoItem infoItem)
        {
            // Leaves the ID unchanged for discussion files and for items that are neither folders
            // nor files.
            if (infoItem is SPS2003Folder)
            {
                contentTypeID = "0x0120003FAFD6311E99D0439A6F9F6A650862B3";
            }
            else if (infoItem is SPS2003File && !IsDiscussionItem(infoItem))
            {
                contentTypeID = "0x0101007EBE628DB0FDCC46A8A7E38101AD8AB3";
            }
        }

        /// <summary>
        /// Document Migrated to destination has different open commands from Document Saved at sourceSite. 
        /// This helps in mapping file migrated location with location in source site
        /// </summary>
        /// <param name="sourceItem"></param>
        /// <param name="targetItem"></param>
        /// <returns></returns>
        private bool RegisterMigrationAPIItems(InfoItem sourceItem, InfoItem targetItem)
        {
            // With the link resolver option off, nothing is registered and true is returned. A
            // null source, or a store type not defined in LinkResolverSupportedInfoStoreType,
            // returns false.
            if (Options.OptionUseLinkResolverService)
            {
                if (sourceItem == null)
                    return false;
                if (!(Enum.IsDefined(typeof(LinkResolverSupportedInfoStoreType), sourceItem.InfoStore.InfoStoreType.ToString())))
                    return false;

                if (!this._isLibrary && targetItem is SPS2003File)
                {
                    string listUrl = (targetItem as SPS2003File).GetParentList().Url;
                    string displayName = targetItem.Name;
                    string displayFormUrl = string.Format("{0}/DispForm.aspx?title={1}", listUrl, displayName);
                    targetItem.Properties["Title"] = displayName;
                    targetItem.Url = displayFormUrl;
                }

                var redir = Talnelio.Common.IoC.Container.Current.Resolve<IURLRedirRegister>(sourceItem.InfoStore.InfoStoreType.ToString());
                // On re-migration, if the resolver already maps the source key to this same target
                // URL, nothing is registered and the source file size is added to
                // reimburselicenseSize.
                if (Talnelio.Common.Options.OptionPakageReMigration)
                {
                    string sourceItemGetMatchingTargetUrl = this.GetSourceUrlForRegisterInLRS(_contentsManager, sourceItem);
                    string targetItemSetMatchingTargetUrl = this.GetTargetUrlForRegisterInLRS(_contentsManager, targetItem);
                    string mappedTargetItemUrl;

                    if (LinkResolverFactory.GetLinkResolver(sourceItem.InfoStore.InfoStoreType.ToString()).TryGetMatchingTargetItemUrl(sourceItemGetMatchingTargetUrl, out mappedTargetItemUrl)
                        && mappedTargetItemUrl == targetItemSetMatchingTargetUrl)
                    {
                         var fileSizeForCalLicensingUsed = sourceItem.UrlForOpenCommand;
                        reimburselicenseSize += Utils.GetBinaryFileSize(fileSizeForCalLicensingUsed);
                        return true;
                    }
                    else
                    {
                        return redir.RegisterToRedirectorService(this._contentsManager, sourceItem, targetItem);
                    }

                }
                else
                {
                    return redir.RegisterToRedirectorService(this._contentsManager, sourceItem, targetItem);
                }
            }
            return true;
        }

        public string GetSourceUrlForRegisterInLRS(ISPSContentsManager contentManager, InfoItem sourceItem)
        {
            var preFix = string.Empty;

            var itemId = sourceItem.Properties["itemId"];
            var versionNumber = sourceItem.Properties["versionNumber"];
            var hrefValue = Convert.ToString(sourceItem.Properties["href"]);

            if (!string.IsNullOrEmpty(hrefValue))
            {
                var hrefUrl = new Uri(hrefValue, System.UriKind.RelativeOrAbsolute);
                if (hrefUrl.IsAbsoluteUri)
                {
                    preFix = hrefUrl.DnsSafeHost + "##";
                }
            }

            //Using Item id and Version to unite url because sourcexmlgeneration uses this same formate 
            if (itemId != null)
            {
                if (versionNumber == null || sourceItem.IsDataItem)
                {
                    return preFix + itemId.ToString();
                }
            }
            if (itemId != null && versionNumber != null && !sourceItem.IsDataItem)
            {
                return preFix + itemId.ToString() + "##" + versionNumber.ToString();
            }

            return string.Empty;
        }

        public string GetTargetUrlForRegisterInLRS(ISPSContentsManager contentManager, InfoItem targetItem)
        {
            var TzMigrationAPiIsUsing = true;
            // bool.TryParse sets the flag to false when the setting is missing or cannot be
            // parsed, so the initial true does not survive a failed parse.
            bool.TryParse(System.Configuration.ConfigurationManager.AppSettings["RegisterDocumentOpenLinkOnLRS"], out TzMigrationAPiIsUsing);

            var targeUrl = string.Empty;
            // The non-short-circuit | evaluates both operands. If either is true, the plain Url is
            // used; otherwise the first non-null of UrlForReports, UrlForOpenCommand, the href
            // property and Url is taken, and empty is returned when all are null.
            if (Talnelio.Common.Options.OptionMigrationApi_IsUsing | TzMigrationAPiIsUsing)
            {
                if (targetItem.Url != null)
                {
                    targeUrl = targetItem.Url;
                }
            }
            else
            {
                if (targetItem.UrlForReports != null)
                {
                    targeUrl = targetItem.UrlForReports;
                }
                else if (targetItem.UrlForOpenCommand != null)
                {
                    targeUrl = targetItem.UrlForOpenCommand;
                }
                else if (targetItem.Properties["href"] != null)
                {
                    targeUrl = targetItem.Properties["href"].ToString();
                }
                else if (targetItem.Url != null)
                {
                    targeUrl = targetItem.Url;
                }
            }
            return targeUrl;
        }
    }
}
