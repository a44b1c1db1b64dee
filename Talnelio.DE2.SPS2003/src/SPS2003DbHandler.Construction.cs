/*
 * Sets up the data layer for one SPS2003 info store. The constructor subscribes to seven info
 * store events for site templates, languages and network configuration. It then resolves every
 * schema table and column the handler uses, naming most tables with a prefix taken from the
 * store's location, and hands the command, property set, property mapper, value mapping and
 * security tables to the base class mapping setters. Entity and permission mapping tables are
 * resolved only for the Target location. Dispose detaches the same seven handlers before base
 * disposal. GetLoadSize adds cached COUNT queries to the base count, and HasUnsavedModifications
 * folds three pending-change collections into the base flag.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using QuikGraph;
using Talnelio.Common;
using Talnelio.Common.Db;
using Talnelio.Common.Security;
using Talnelio.Common.Db.SqlOM;
using Talnelio.DE2.BusinessLogic;
using Talnelio.DE2.BusinessLogic.Security;
using Talnelio.DE2.DataAccess;
using InfoStore = Talnelio.DE2.BusinessLogic.InfoStore;

namespace Talnelio.DE2.SPS2003
{
  /// <summary>
  /// SPS2003DbHandler is responsible for access to the SPS2003 Database. It
  /// contains a cache of the items in the database. This is helpful when we
  /// need to retrieve lots on information.
  /// </summary>
  public partial class SPS2003DbHandler : InfoStoreDbHandler, IItemContainer
  {
    /// <summary>
    /// Keyed by folder instance rather than by id, so a lookup finds an entry only when
    /// SPS2003Folder's equality matches the stored key.
    /// </summary>
    private readonly Dictionary<SPS2003Folder, int> _folderToId = new Dictionary<SPS2003Folder, int>();
    /// <summary>
    /// Cache of virtual servers keyed by their integer database id; the caches below use the same
    /// int-key scheme for sites, lists, folders, files and site templates.
    /// </summary>
    private readonly Dictionary<int, SPS2003VirtualServer> _idToVirtualServer = new Dictionary<int, SPS2003VirtualServer>();
    private readonly Dictionary<int, SPS2003Site> _idToSite = new Dictionary<int, SPS2003Site>();
    /// <summary>
    /// Lists and folders are both SPS2003Folder objects but live in separate dictionaries, so the
    /// same id can be present in each without clashing.
    /// </summary>
    private readonly Dictionary<int, SPS2003Folder> _idToList = new Dictionary<int, SPS2003Folder>();
    private readonly Dictionary<int, SPS2003Folder> _idToFolder = new Dictionary<int, SPS2003Folder>();
    private readonly Dictionary<int, SPS2003File> _idToFile = new Dictionary<int, SPS2003File>();
    private readonly Dictionary<int, SPS2003SiteTemplate> _idToSiteTemplate = new Dictionary<int, SPS2003SiteTemplate>();

    /// <summary>
    /// Site templates changed through the info store events and not yet saved, each tagged with the
    /// kind of change; any entry makes HasUnsavedModifications return true.
    /// </summary>
    private Dictionary<SPS2003SiteTemplate, ModificationType> _modifiedSiteTemplates =
      new Dictionary<SPS2003SiteTemplate, ModificationType>();

    /// <summary>
    /// Pending language changes, tracked the same way as the site templates; a non-empty dictionary
    /// also marks the handler as having unsaved modifications.
    /// </summary>
    private Dictionary<SPS2003Language, ModificationType> _modifiedLanguages =
      new Dictionary<SPS2003Language, ModificationType>();

    /// <summary>
    /// Pending network configuration changes, kept as a list rather than a dictionary, so the same
    /// configuration can appear more than once; any entry counts as an unsaved modification.
    /// </summary>
    private List<SPS2003NetworkConfigurationWrapper> _modifiedNetworkConfiguration =
      new List<SPS2003NetworkConfigurationWrapper>();

    /// <summary>
    /// Security entities cached by integer id.
    /// </summary>
    private readonly Dictionary<int, SecurityEntity> _idToItemSecurityEntity = new Dictionary<int, SecurityEntity>();

    /// <summary>
    /// Keyed by file instance, so the stored URL is found only through an equal SPS2003File key.
    /// </summary>
    private readonly Dictionary<SPS2003File, string> _fileToLinkedItemUrl = new Dictionary<SPS2003File, string>();

    // Cache of the assemblies that the entities require.
    private readonly Dictionary<string, Assembly> _entityAssemblyCache = new Dictionary<string, Assembly>();

    #region Constructor

    /// <summary>
    /// Constructor.
    /// </summary>
    public SPS2003DbHandler(SPS2003InfoStore infoStore)
      : base(infoStore)
    {
      // Site Template event
      infoStore.SiteTemplateAdded += OnSiteTemplateAdded;
      // Each subscription here is detached in Dispose; while attached, the info store's event
      // holds a delegate to this handler and keeps it reachable.
      infoStore.SiteTemplateModified += OnSiteTemplateModified;
      infoStore.SiteTemplateRemoved += OnSiteTemplateRemoved;
      infoStore.LanguageAdded += OnLanguageAdded;
      infoStore.LanguageRemoved += OnLanguageRemoved;
      infoStore.NetworkConfigurationModified += OnNetworkConfigurationModified;
      infoStore.NetworkConfigurationRemoved += OnNetworkConfigurationRemoved;

      // The location's text form is used as a table-name prefix, so source and target stores share
      // one schema layout but use separate tables; for example, a location text of Target turns
      // SPS2003Site into TargetSPS2003Site.
      string srcLocStr = infoStore.InfoProject.GetInfoStoreLocation(infoStore).ToString();

      // Columns are looked up by exact name on the resolved table, so a column renamed in the
      // schema must be renamed here as well.
      _virtualServersTable = DbBoundary.DbSchema[srcLocStr + "SPS2003VirtualServer"];
      _virtualServerIdColumn = _virtualServersTable["ID"];
      _virtualServerNameColumn = _virtualServersTable["Name"];
      _virtualServerUrlColumn = _virtualServersTable["URL"];
      _virtualServerGuidColumn = _virtualServersTable["Uid"];
      _virtualServerIsDeletedColumn = _virtualServersTable["IsDeleted"];
      _virtualServerExtraDataColumn = _virtualServersTable["ExtraData"];

      _includedPathsTable = DbBoundary.DbSchema[srcLocStr + "IncludedPaths"];
      _includedPathVirtualServerIdColumn = _includedPathsTable["VirtualServerID"];
      _includedPathPathColumn = _includedPathsTable["IncludedPath"];

      // The sites table carries three hierarchy links: its virtual server, its root, and its
      // parent site.
      _sitesTable = DbBoundary.DbSchema[srcLocStr + "SPS2003Site"];
      _siteIdColumn = _sitesTable["ID"];
      _siteVirtualServerIdColumn = _sitesTable["VirtualServerId"];
      _siteRootIdColumn = _sitesTable["RootID"];
      _siteParentSiteIdColumn = _sitesTable["ParentSiteID"];
      _siteTitleColumn = _sitesTable["Title"];
      _siteNameColumn = _sitesTable["Name"];
      _siteDescriptionColumn = _sitesTable["Description"];
      _siteUrlColumn = _sitesTable["URL"];
      _siteUidColumn = _sitesTable["Uid"];
      _siteRootSiteUidColumn = _sitesTable["RootSiteUid"];
      _siteDeploySourceColumn = _sitesTable["DeploySource"];
      _siteIsDeletedColumn = _sitesTable["IsDeleted"];
      _siteDbNameColumn = _sitesTable["DbName"];
      _siteIsRootSiteColumn = _sitesTable["IsRootSite"];
      _siteIsPortalSiteColumn = _sitesTable["IsPortalSite"];
      _siteTemplateColumn = _sitesTable["Template"];
      _siteLanguageIdColumn = _sitesTable["LanguageID"];
      _siteOwnerColumn = _sitesTable["Owner"];
      _siteTypeColumn = _sitesTable["SiteType"];
      _siteExtraDataColumn = _sitesTable["ExtraData"];

      _sitesColumnsTable = DbBoundary.DbSchema[srcLocStr + "SPS2003SiteColumns"];
      // The site-columns table may be missing from the schema. When it is null, the site-column
      // and content-type fields are not assigned here, because the content-types table is resolved
      // only inside this branch.
      if (_sitesColumnsTable != null)
      {
        _siteColumnPropertyIdColumn = _sitesColumnsTable["PropertyID"];
        _siteColumnSiteIdColumn = _sitesColumnsTable["SiteID"];

        // Content types are stored per item, with item id and item type columns, so one table can
        // serve several kinds of item.
        _contentTypesTable = DbBoundary.DbSchema[srcLocStr + "SPS2003ContentTypes"];
        _contentTypeItemIdColumn = _contentTypesTable["ItemID"];
        _contentTypeItemTypeColumn = _contentTypesTable["ItemType"];
        _contentTypeDataColumn = _contentTypesTable["Data"];
      }

      _listsTable = DbBoundary.DbSchema[srcLocStr + "SPS2003List"];
      _listIdColumn = _listsTable["ID"];
      _listNameColumn = _listsTable["Name"];
      _listTitleColumn = _listsTable["Title"];
      _listDisplayNameColumn = _listsTable["DisplayName"];
      _listFolderIdColumn = _listsTable["FolderID"];
      _listAreaIdColumn = _listsTable["AreaID"];
      _listUrlColumn = _listsTable["URL"];
      _listGuidColumn = _listsTable["Uid"];
      _listServerTemplateColumn = _listsTable["ServerTemplate"];
      _listBaseTypeColumn = _listsTable["BaseType"];
      _listDeploySourceColumn = _listsTable["DeploySource"];
      _listChildrenPropertySetColumn = _listsTable["ChildrenPropertySet"];
      _listIsDeletedColumn = _listsTable["IsDeleted"];
      _listIsAutoCreatedColumn = _listsTable["IsAutoCreated"];
      _listContentApprovalColumn = _listsTable["ContentApproval"];
      _listSupportVersioningColumn = _listsTable["SupportVersioning"];
      _listAllowAttachementsColumn = _listsTable["AllowAttachments"];
      _listDescriptionColumn = _listsTable["Description"];
      _listTypeColumn = _listsTable["ListType"];
      _listExtraDataColumn = _listsTable["ExtraData"];

      // Folders record a parent folder id and a parent area id, as well as a root id.
      _foldersTable = DbBoundary.DbSchema[srcLocStr + "SPS2003Folder"];
      _folderIdColumn = _foldersTable["ID"];
      _folderRootIdColumn = _foldersTable["RootID"];
      _folderParentFolderIdColumn = _foldersTable["ParentFolderID"];
      _folderParentAreaIdColumn = _foldersTable["ParentAreaID"];
      _folderSpsIdColumn = _foldersTable["SpsID"];
      _folderNameColumn = _foldersTable["Name"];
      _folderUrlColumn = _foldersTable["URL"];
      _folderDeploySourceColumn = _foldersTable["DeploySource"];
      _folderChildrenPropertySetColumn = _foldersTable["ChildrenPropertySet"];
      _folderIsDeletedColumn = _foldersTable["IsDeleted"];
      _folderExtraDataColumn = _foldersTable["ExtraData"];
      _folderPropertiesColumn = _foldersTable["Properties"];

      // Besides its own deploy source, each file row records a deploy source info store.
      _filesTable = DbBoundary.DbSchema[srcLocStr + "SPS2003File"];
      _fileIdColumn = _filesTable["ID"];
      _fileFolderIdColumn = _filesTable["FolderID"];
      _fileSpsIdColumn = _filesTable["SpsID"];
      _fileNameColumn = _filesTable["Name"];
      _fileUrlColumn = _filesTable["URL"];
      _fileDeploySourceColumn = _filesTable["DeploySource"];
      _fileDeploySourceInfoStoreColumn = _filesTable["DeploySourceInfoStore"];
      _fileIsDeletedColumn = _filesTable["IsDeleted"];
      _fileVersionColumn = _filesTable["Version"];
      _fileExtraDataColumn = _filesTable["ExtraData"];
      _filePropertiesColumn = _filesTable["Properties"];

      _itemEntitiesTable = DbBoundary.DbSchema[srcLocStr + "SPS2003Entities"];
      _itemEntityIdColumn = _itemEntitiesTable["ID"];
      _itemEntitySiteIdColumn = _itemEntitiesTable["SiteID"];
      _itemEntityEntityTypeColumn = _itemEntitiesTable["EntityType"];
      _itemEntitySPRoleTypeColumn = _itemEntitiesTable["SPRoleType"];
      _itemEntityDisplayNameColumn = _itemEntitiesTable["DisplayName"];
      _itemEntitySIDColumn = _itemEntitiesTable["SID"];
      _itemEntitySpsIdColumn = _itemEntitiesTable["SPSID"];
      _itemEntityEmailColumn = _itemEntitiesTable["EmailAddress"];
      _itemEntityDescriptionColumn = _itemEntitiesTable["Description"];
      _itemEntityNoteColumn = _itemEntitiesTable["UserNote"];
      _itemEntityIsSiteCollectionAdminColumn = _itemEntitiesTable["IsSiteCollectionAdmin"];
      _itemEntitySPGroupOwnerColumn = _itemEntitiesTable["SPGroupOwner"];
      _itemEntityIsDeletedColumn = _itemEntitiesTable["IsDeleted"];

      // A join table that lists the member entities of each group entity.
      _itemGroupEntitiesTable = DbBoundary.DbSchema[srcLocStr + "SPS2003GroupEntities"];
      _itemGroupEntityIdColumn = _itemGroupEntitiesTable["GroupID"];
      _itemGroupMemeberEntityIdColumn = _itemGroupEntitiesTable["MemberEntityID"];

      _templatesTable = DbBoundary.DbSchema[srcLocStr + "SPS2003Template"];
      _templateIdColumn = _templatesTable["ID"];
      _templateTemplateIdColumn = _templatesTable["TemplateID"];
      _templateTitleColumn = _templatesTable["Title"];
      _templateNameColumn = _templatesTable["Name"];
      _templateIsUniqueColumn = _templatesTable["IsUnique"];
      _templateIsHiddenColumn = _templatesTable["IsHidden"];
      _templateDescriptionColumn = _templatesTable["Description"];
      _templateImageUrlColumn = _templatesTable["ImageUrl"];
      _templateIsCustomColumn = _templatesTable["IsCustom"];
      _templateSiteIdColumn = _templatesTable["SiteId"];
      _templateExtraDataColumn = _templatesTable["ExtraData"];

      _templateListsTable = DbBoundary.DbSchema[srcLocStr + "SPS2003TemplateList"];
      _templateListTemplateIdColumn = _templateListsTable["TemplateID"];
      _templateListNameColumn = _templateListsTable["Name"];
      _templateListTitleColumn = _templateListsTable["Title"];
      _templateListDisplayNameColumn = _templateListsTable["DisplayName"];
      _templateListUrlColumn = _templateListsTable["URL"];
      _templateListTypeColumn = _templateListsTable["Type"];
      _templateListRootWebOnlyColumn = _templateListsTable["RootWebOnly"];
      _templateListPropertySetIdColumn = _templateListsTable["PropertySetID"];
      _templateListAutoCreatedColumn = _templateListsTable["AutoCreated"];
      _templateListIsUniqueColumn = _templateListsTable["IsUnique"];
      _templateListDescriptionColumn = _templateListsTable["Description"];
      _templateListIsHiddenColumn = _templateListsTable["IsHidden"];
      _templateListExtraDataColumn = _templateListsTable["ExtraData"];

      _languagesTable = DbBoundary.DbSchema[srcLocStr + "SPS2003Language"];
      _languageIdColumn = _languagesTable["ID"];
      _languageLanguageIdColumn = _languagesTable["LanguageID"];
      _languageNameColumn = _languagesTable["Name"];

      // Only the machines table is resolved; no columns of it are taken here.
      _machinesTable = DbBoundary.DbSchema[srcLocStr + "SPS2003Machine"];

      _sps2003OptionsTable = DbBoundary.DbSchema[srcLocStr + "SPS2003Options"];
      _sps2003OptionIdColumn = _sps2003OptionsTable["ID"];
      _sps2003OptionKeyColumn = _sps2003OptionsTable["OptionKey"];
      _sps2003OptionValueColumn = _sps2003OptionsTable["OptionValue"];

      // This table name has no location prefix, so every store uses the same table; its
      // InfoStoreLocation column tells the rows of each location apart.
      _networkConfigurationTable = DbBoundary.DbSchema["SPS2003NetworkConfigurations"];
      _networkConfigurationInfoStoreLocationColumn = _networkConfigurationTable["InfoStoreLocation"];
      _networkConfigurationXmlConfigColumn = _networkConfigurationTable["XmlConfig"];

      // Entity and permission mapping exist only on the Target store, and their table names
      // hard-code the Target prefix. The _entityMappingSet and _permissionMappingSet flags record
      // that these fields were filled; on any other location they stay at their defaults.
      if (infoStore.InfoProject.GetInfoStoreLocation(infoStore) == InfoStoreLocation.Target)
      {
        _entityMappingSet = true;
        _entityMappingTable = DbBoundary.DbSchema["TargetSPS2003EntityMapper"];
        _entityMappingIDColumn = _entityMappingTable["ID"];
        _entityMappingSourceStoreTypeColumn = _entityMappingTable["SourceStoreType"];
        _entityMappingExtraData = _entityMappingTable["ExtraData"];

        // Each pair row belongs to a mapper through MapperID and links a source entity id to a
        // target entity id. A flag on each side says whether that entity is an AD entity.
        _entityMappingPairTable = DbBoundary.DbSchema["TargetSPS2003EntityPair"];
        _entityMappingPairIDColumn = _entityMappingPairTable["ID"];
        _entityMappingPairMapperIDColumn = _entityMappingPairTable["MapperID"];
        _entityMappingPairSourceEntityIDColumn = _entityMappingPairTable["SourceEntityID"];
        _entityMappingPairSourceEntityIsGlobalColumn = _entityMappingPairTable["IsSourceADEntity"];
        _entityMappingPairTargetEntityIDColumn = _entityMappingPairTable["TargetEntityID"];
        _entityMappingPairTargetEntityIsGlobalColumn = _entityMappingPairTable["IsTargetADEntity"];
        _entityMappingPairExtraData = _entityMappingPairTable["ExtraData"];

        _permissionMappingSet = true;
        // Permission mapper rows carry IsStrict and UseExisting settings. Their entries, resolved
        // below, attach a role, a mask, a group and a target type name to a mapper.
        _permissionMappingTable = DbBoundary.DbSchema["TargetSPS2003PermissionMapper"];
        _permissionMappingIDColumn = _permissionMappingTable["ID"];
        _permissionMappingSourceStoreTypeColumn = _permissionMappingTable["SourceStoreType"];
        _permissionMappingIsStrictColumn = _permissionMappingTable["IsStrict"];
        _permissionMappingUseExistingColumn = _permissionMappingTable["UseExisting"];
        _permissionMappingExtraData = _permissionMappingTable["ExtraData"];

        _permissionMappingEntryTable = DbBoundary.DbSchema["TargetSPS2003PermissionMapperEntry"];
        _permissionMappingEntryIDColumn = _permissionMappingEntryTable["ID"];
        _permissionMappingEntryMapperIDColumn = _permissionMappingEntryTable["MapperID"];
        _permissionMappingEntryRoleIDColumn = _permissionMappingEntryTable["RoleID"];
        _permissionMappingEntryMaskColumn = _permissionMappingEntryTable["Mask"];
        _permissionMappingEntryGroupIDColumn = _permissionMappingEntryTable["GroupID"];
        _permissionMappingEntryTypeNameColumn = _permissionMappingEntryTable["TargetTypeName"];
        _permissionMappingEntryExtraData = _permissionMappingEntryTable["ExtraData"];
      }

      #region Commands Tables

      // The command tables are not prefixed, so the command queue is shared and does not depend on
      // the store location.
      DbSchemaTable commandTable = DbBoundary.DbSchema["Commands"];
      DbSchemaTable commandParameterTable = DbBoundary.DbSchema["CommandParameters"];
      // The base class receives both tables and their columns by position, so the arguments must
      // follow the parameter order of SetCommandDbMapping; a swapped column would silently read or
      // write the wrong field.
      SetCommandDbMapping(commandTable, commandTable["ID"], commandTable["Type"], commandTable["Seq"],
        commandTable["ToCommit"], commandTable["ErrorCode"], commandTable["FailureMessage"], commandTable["ExtraData"],
        commandParameterTable, commandParameterTable["CommandID"], commandParameterTable["Seq"],
        commandParameterTable["Val"]);

      #endregion

      #region PropertySet Tables

      // Three tables describe properties: the property sets, the property types within a set, and
      // the allowed choices for each property type.
      DbSchemaTable propertySetTable = DbBoundary.DbSchema[srcLocStr + "SPS2003PropertySet"];
      DbSchemaTable propertyTable = DbBoundary.DbSchema[srcLocStr + "SPS2003FilePropertyType"];
      DbSchemaTable propChoiceTable = DbBoundary.DbSchema[srcLocStr + "SPS2003FilePropertyChoice"];

      // The long positional list groups the set columns first, then the property columns, then the
      // choice columns; the order must stay in step with SetPropertySetDbMapping.
      SetPropertySetDbMapping(propertySetTable, propertySetTable["ID"], propertySetTable["Name"],
        propertySetTable["Description"], propertySetTable["ReadOnly"], propertySetTable["Composite"],
        propertySetTable["DefaultSet"], propertySetTable["IsHidden"],
        propertySetTable["CompositeType"], propertySetTable["ExtraData"],
        propertyTable, propertyTable["ID"], propertyTable["PropertySetID"], propertyTable
        ["Name"], propertyTable["DisplayName"], propertyTable["Description"],
        propertyTable["Type"], propertyTable["ReadOnly"], propertyTable["BuiltIn"],
        propertyTable["Hidden"], propertyTable["DefaultValue"], propertyTable
        ["CanAddValues"], propertyTable["CanBeEmpty"], propertyTable["ExtraData"],
        propChoiceTable, propChoiceTable["PropertyTypeID"], propChoiceTable["Choice"]);

      #endregion

      #region PropertyMapper Tables

      // Mappers link a source property set to a target property set for a given source store type;
      // pairs then link single properties within a mapper.
      DbSchemaTable mapperTable = DbBoundary.DbSchema[srcLocStr + "SPS2003PropertyMapper"];
      DbSchemaTable pairTable = DbBoundary.DbSchema[srcLocStr + "SPS2003PropertyPair"];

      SetPropertyMappersMapping(mapperTable, mapperTable["ID"], mapperTable["SourceStoreType"],
        mapperTable["SourceSetID"], mapperTable["TargetSetID"],
        pairTable, pairTable["ID"], pairTable["MapperID"], pairTable
        ["SourcePropertyID"], pairTable["TargetPropertyID"]);

      #endregion

      #region ValueMappings table

      // Value mappings translate a source value to a target value for one property type.
      DbSchemaTable valueMappingTable = DbBoundary.DbSchema[srcLocStr + "SPS2003ValueMapping"];
      SetValueMapping(valueMappingTable, valueMappingTable["PropertyTypeID"], valueMappingTable["SourceValue"],
        valueMappingTable["TargetValue"]);

      #endregion

      #region Security

      // Security is spread over four tables: ACLs, permissions, trusted-domain users, and a table
      // that links trusted-domain groups to their entities.
      DbSchemaTable aclTable = DbBoundary.DbSchema[srcLocStr + "SPS2003Acl"];
      DbSchemaTable permTable = DbBoundary.DbSchema[srcLocStr + "SPS2003Permission"];
      DbSchemaTable rtuTable = DbBoundary.DbSchema[srcLocStr + "TrustedDomainsUsers"];
      DbSchemaTable rtgTable = DbBoundary.DbSchema[srcLocStr + "TrustedDomainsGroups"];

      // Each ACL belongs to a composite object, identified by its type and id, and records whether
      // it inherits from its parent.
      SetSecurityMapping(aclTable, aclTable["ID"], aclTable["CompositeType"], aclTable["CompositeId"], aclTable["InheritFromParent"],
        permTable, permTable["ID"], permTable["Name"], permTable["DisplayName"], permTable["PermissionValue"],
        permTable["Description"], permTable["IsReadonly"],
        permTable["IsRole"], permTable["ContextType"],
        rtuTable, rtuTable["ID"], rtuTable["UserName"], rtuTable["LoginName"], rtuTable["Description"],
        rtuTable["SID"], rtuTable["EmailAddress"], rtuTable["IsGroup"], rtuTable["ExtraData"],
        rtgTable, rtgTable["ID"], rtgTable["EntityID"], rtgTable["SubEntityID"]);

      // This line must follow SetSecurityMapping, because it reads _trustedDomainsUsersTable,
      // which nothing earlier in this constructor assigns; the email column is picked out
      // separately from the other user columns.
      _trustedDomainsUserEmailColumn = _trustedDomainsUsersTable["EmailAddress"];

      #endregion

      _psiRange = 0.3;
    }

    #endregion

    #region Public methods

    /// <summary>
    /// Dispose.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
      // Returns at once when _disposed is already set, so a second Dispose does not try to detach
      // the handlers again.
      if (_disposed)
        return;

      ((SPS2003InfoStore)_infoStore).SiteTemplateAdded -= OnSiteTemplateAdded;
      ((SPS2003InfoStore)_infoStore).SiteTemplateModified -= OnSiteTemplateModified;
      ((SPS2003InfoStore)_infoStore).SiteTemplateRemoved -= OnSiteTemplateRemoved;

      ((SPS2003InfoStore)_infoStore).LanguageAdded -= OnLanguageAdded;
      ((SPS2003InfoStore)_infoStore).LanguageRemoved -= OnLanguageRemoved;

      ((SPS2003InfoStore)_infoStore).NetworkConfigurationModified -= OnNetworkConfigurationModified;
      ((SPS2003InfoStore)_infoStore).NetworkConfigurationRemoved -= OnNetworkConfigurationRemoved;

      // Base disposal runs only after the handlers are detached, so the info store no longer calls
      // into this handler while the base class is tearing down.
      base.Dispose(disposing);
    }

    /// <summary>
    /// Returns the maximal count of objects to load.
    /// </summary>
    /// <returns>object count</returns>
    protected override int GetLoadSize()
    {
      // Starts from the base class count and adds the row count of each table below.
      int count = base.GetLoadSize();

      try
      {
        // Five tables are counted; a null entry, for example a table missing from the schema, is
        // skipped rather than raising an error.
        DbSchemaTable[] tables = new DbSchemaTable[]
          {_filesTable, _foldersTable, _virtualServersTable, _sitesTable, _templatesTable};
        foreach (DbSchemaTable table in tables)
        {
          if (table != null)
          {
            // The cache key combines the table's text form with the store title, so each table and
            // store pair builds its command once and reuses it on later calls.
            string name = string.Format("SelectCount{0}Command{1}", table, _infoStore.Title);
            IDbCommand cmd = DbBoundary.TryGetDataCommand(name);
            if (cmd == null)
            {
              // For example, the files table produces SELECT COUNT(1) FROM followed by the table's
              // text form.
              string sqlCommand = string.Concat("SELECT COUNT(1) FROM ", table);
              cmd = DbBoundary.CreateDataCommand(sqlCommand);
              DbBoundary.AddCommandToCache(name, cmd);
            }

            // The running total grows with each table: a base count of 10 plus 100 files and 20
            // folders, with the other tables empty, gives 130.
            count += ConvertToInt(cmd.ExecuteScalar());
          }
        }

        // The total is stored as well as returned, so _numTotal matches the value the caller
        // receives.
        _numTotal = count;
        return count;
      }
      catch
      {
        // Any failure while counting, whether in building or running a command, reports
        // int.MaxValue instead of throwing and records the same value in _numTotal.
        _numTotal = int.MaxValue;
        return int.MaxValue;
      }
    }

    /// <summary>
    /// Overrides the base reload with an empty body, so calling it leaves the id caches and the
    /// pending-change collections as they are.
    /// </summary>
    public override void Reload()
    {
    }

    public override bool HasUnsavedModifications
    {
      get
      {
        // True when any of the three local collections holds a pending change, or when the base
        // class reports its own unsaved changes.
        return _modifiedSiteTemplates.Count > 0 || _modifiedLanguages.Count > 0 ||
               _modifiedNetworkConfiguration.Count > 0 || base.HasUnsavedModifications;
      }
    }

    #endregion
  }
}
