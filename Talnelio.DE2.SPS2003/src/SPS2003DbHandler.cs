/*
 * Holds the schema references, working data sets, lookup caches and option keys that the SPS2003
 * database handler builds on, on top of the InfoStoreDbHandler base and the IItemContainer
 * contract. The DbSchemaTable and DbSchemaColumn fields are grouped table by table, with each
 * table reference followed by its column references. Being readonly and not initialized here, they
 * can be set only in a constructor of this class, and after that they cannot be pointed anywhere
 * else. The DataSet, dictionary and set fields are writable and hold null until something assigns
 * them, so code that reads them depends on an earlier step having filled them.
 */
using System;
using System.Collections.Generic;
using System.Data;

using Talnelio.Common.Db.SqlOM;
using Talnelio.DE2.BusinessLogic;
using Talnelio.DE2.DataAccess;

namespace Talnelio.DE2.SPS2003
{
	public partial class SPS2003DbHandler : InfoStoreDbHandler, IItemContainer
	{
		//Schema objects 
		private readonly DbSchemaTable _virtualServersTable;
		/// <summary>
		/// Column references for the virtual servers table declared just above. Like every schema
		/// field in this class, they are fixed once construction finishes, so changing which column
		/// is used means changing the constructor that sets them.
		/// </summary>
		private readonly DbSchemaColumn _virtualServerIdColumn;
		private readonly DbSchemaColumn _virtualServerNameColumn;
		private readonly DbSchemaColumn _virtualServerUrlColumn;
		private readonly DbSchemaColumn _virtualServerGuidColumn;
		private readonly DbSchemaColumn _virtualServerIsDeletedColumn;
		private readonly DbSchemaColumn _virtualServerExtraDataColumn;

		/// <summary>
		/// The included paths table is described by just two columns, a virtual server id and a
		/// path.
		/// </summary>
		private readonly DbSchemaTable _includedPathsTable;
		private readonly DbSchemaColumn _includedPathVirtualServerIdColumn;
		private readonly DbSchemaColumn _includedPathPathColumn;

		/// <summary>
		/// The sites table has the widest column set in this group. Alongside its own id, it
		/// carries a virtual server id, a root id and a parent site id.
		/// </summary>
		private readonly DbSchemaTable _sitesTable;
		private readonly DbSchemaColumn _siteIdColumn;
		private readonly DbSchemaColumn _siteVirtualServerIdColumn;
		private readonly DbSchemaColumn _siteRootIdColumn;
		private readonly DbSchemaColumn _siteParentSiteIdColumn;
		private readonly DbSchemaColumn _siteTitleColumn;
		private readonly DbSchemaColumn _siteNameColumn;
		private readonly DbSchemaColumn _siteDescriptionColumn;
		private readonly DbSchemaColumn _siteUrlColumn;
		private readonly DbSchemaColumn _siteUidColumn;
		private readonly DbSchemaColumn _siteRootSiteUidColumn;
		private readonly DbSchemaColumn _siteDeploySourceColumn;
		private readonly DbSchemaColumn _siteIsDeletedColumn;
		private readonly DbSchemaColumn _siteDbNameColumn;
		private readonly DbSchemaColumn _siteIsRootSiteColumn;
		private readonly DbSchemaColumn _siteIsPortalSiteColumn;
		private readonly DbSchemaColumn _siteTemplateColumn;
		private readonly DbSchemaColumn _siteLanguageIdColumn;
		private readonly DbSchemaColumn _siteOwnerColumn;
		private readonly DbSchemaColumn _siteTypeColumn;
		private readonly DbSchemaColumn _siteExtraDataColumn;

		/// <summary>
		/// The sites columns table pairs a property id with a site id and has no other column
		/// declared here.
		/// </summary>
		private readonly DbSchemaTable _sitesColumnsTable;
		private readonly DbSchemaColumn _siteColumnPropertyIdColumn;
		private readonly DbSchemaColumn _siteColumnSiteIdColumn;

		/// <summary>
		/// Content types are described by an item id, an item type and a single data column.
		/// </summary>
		private readonly DbSchemaTable _contentTypesTable;
		private readonly DbSchemaColumn _contentTypeItemIdColumn;
		private readonly DbSchemaColumn _contentTypeItemTypeColumn;
		private readonly DbSchemaColumn _contentTypeDataColumn;

		/// <summary>
		/// The list columns cover identity (id, guid, name, title), placement (folder id, area id,
		/// url) and a set of flags such as deleted, auto-created, content approval and versioning.
		/// </summary>
		private readonly DbSchemaTable _listsTable;
		private readonly DbSchemaColumn _listIdColumn;
		private readonly DbSchemaColumn _listNameColumn;
		private readonly DbSchemaColumn _listTitleColumn;
		private readonly DbSchemaColumn _listDisplayNameColumn;
		private readonly DbSchemaColumn _listFolderIdColumn;
		private readonly DbSchemaColumn _listAreaIdColumn;
		private readonly DbSchemaColumn _listUrlColumn;
		private readonly DbSchemaColumn _listGuidColumn;
		private readonly DbSchemaColumn _listServerTemplateColumn;
		private readonly DbSchemaColumn _listBaseTypeColumn;
		private readonly DbSchemaColumn _listDeploySourceColumn;
		private readonly DbSchemaColumn _listChildrenPropertySetColumn;
		private readonly DbSchemaColumn _listIsDeletedColumn;
		private readonly DbSchemaColumn _listIsAutoCreatedColumn;
		private readonly DbSchemaColumn _listContentApprovalColumn;
		private readonly DbSchemaColumn _listSupportVersioningColumn;
		private readonly DbSchemaColumn _listAllowAttachementsColumn;
		private readonly DbSchemaColumn _listDescriptionColumn;
		private readonly DbSchemaColumn _listTypeColumn;
		private readonly DbSchemaColumn _listExtraDataColumn;

		/// <summary>
		/// Folder columns include both a parent folder id and a parent area id, plus a root id, so
		/// a folder row can reference more than one kind of parent.
		/// </summary>
		private readonly DbSchemaTable _foldersTable;
		private readonly DbSchemaColumn _folderIdColumn;
		private readonly DbSchemaColumn _folderRootIdColumn;
		private readonly DbSchemaColumn _folderParentFolderIdColumn;
		private readonly DbSchemaColumn _folderParentAreaIdColumn;
		private readonly DbSchemaColumn _folderSpsIdColumn;
		private readonly DbSchemaColumn _folderNameColumn;
		private readonly DbSchemaColumn _folderUrlColumn;
		private readonly DbSchemaColumn _folderDeploySourceColumn;
		private readonly DbSchemaColumn _folderChildrenPropertySetColumn;
		private readonly DbSchemaColumn _folderIsDeletedColumn;
		private readonly DbSchemaColumn _folderExtraDataColumn;
		private readonly DbSchemaColumn _folderPropertiesColumn;

		/// <summary>
		/// File columns reference a folder id, and they include a deploy-source column plus a
		/// separate info-store deploy-source column.
		/// </summary>
		private readonly DbSchemaTable _filesTable;
		private readonly DbSchemaColumn _fileIdColumn;
		private readonly DbSchemaColumn _fileFolderIdColumn;
		private readonly DbSchemaColumn _fileSpsIdColumn;
		private readonly DbSchemaColumn _fileNameColumn;
		private readonly DbSchemaColumn _fileUrlColumn;
		private readonly DbSchemaColumn _fileDeploySourceColumn;
		private readonly DbSchemaColumn _fileDeploySourceInfoStoreColumn;
		private readonly DbSchemaColumn _fileIsDeletedColumn;
		private readonly DbSchemaColumn _fileVersionColumn;
		private readonly DbSchemaColumn _fileExtraDataColumn;
		private readonly DbSchemaColumn _filePropertiesColumn;

		/// <summary>
		/// Item entity columns combine identity data (SID, email, display name) with role type, the
		/// site collection admin flag and the group owner.
		/// </summary>
		private readonly DbSchemaTable _itemEntitiesTable;
		private readonly DbSchemaColumn _itemEntityIdColumn;
		private readonly DbSchemaColumn _itemEntitySiteIdColumn;
		private readonly DbSchemaColumn _itemEntityEntityTypeColumn;
		private readonly DbSchemaColumn _itemEntitySPRoleTypeColumn;
		private readonly DbSchemaColumn _itemEntityDisplayNameColumn;
		private readonly DbSchemaColumn _itemEntitySIDColumn;
		private readonly DbSchemaColumn _itemEntitySpsIdColumn;
		private readonly DbSchemaColumn _itemEntityEmailColumn;
		private readonly DbSchemaColumn _itemEntityDescriptionColumn;
		private readonly DbSchemaColumn _itemEntityNoteColumn;
		private readonly DbSchemaColumn _itemEntityIsSiteCollectionAdminColumn;
		private readonly DbSchemaColumn _itemEntitySPGroupOwnerColumn;
		private readonly DbSchemaColumn _itemEntityIsDeletedColumn;

		/// <summary>
		/// The group entities table holds only two ids: the entity id and the member entity id.
		/// </summary>
		private readonly DbSchemaTable _itemGroupEntitiesTable;
		private readonly DbSchemaColumn _itemGroupEntityIdColumn;
		private readonly DbSchemaColumn _itemGroupMemeberEntityIdColumn;

		/// <summary>
		/// Template columns include a site id along with the unique, hidden and custom flags.
		/// </summary>
		private readonly DbSchemaTable _templatesTable;
		private readonly DbSchemaColumn _templateIdColumn;
		private readonly DbSchemaColumn _templateTemplateIdColumn;
		private readonly DbSchemaColumn _templateTitleColumn;
		private readonly DbSchemaColumn _templateNameColumn;
		private readonly DbSchemaColumn _templateIsUniqueColumn;
		private readonly DbSchemaColumn _templateIsHiddenColumn;
		private readonly DbSchemaColumn _templateDescriptionColumn;
		private readonly DbSchemaColumn _templateImageUrlColumn;
		private readonly DbSchemaColumn _templateIsCustomColumn;
		private readonly DbSchemaColumn _templateSiteIdColumn;
		private readonly DbSchemaColumn _templateExtraDataColumn;

		/// <summary>
		/// Template list columns are tied to a template through the template id column declared
		/// first in this group.
		/// </summary>
		private readonly DbSchemaTable _templateListsTable;
		private readonly DbSchemaColumn _templateListTemplateIdColumn;
		private readonly DbSchemaColumn _templateListNameColumn;
		private readonly DbSchemaColumn _templateListTitleColumn;
		private readonly DbSchemaColumn _templateListDisplayNameColumn;
		private readonly DbSchemaColumn _templateListDescriptionColumn;
		private readonly DbSchemaColumn _templateListUrlColumn;
		private readonly DbSchemaColumn _templateListTypeColumn;
		private readonly DbSchemaColumn _templateListRootWebOnlyColumn;
		private readonly DbSchemaColumn _templateListPropertySetIdColumn;
		private readonly DbSchemaColumn _templateListAutoCreatedColumn;
		private readonly DbSchemaColumn _templateListIsUniqueColumn;
		private readonly DbSchemaColumn _templateListIsHiddenColumn;
		private readonly DbSchemaColumn _templateListExtraDataColumn;

		/// <summary>
		/// Languages carry both an id column and a separate language id column, plus a name.
		/// </summary>
		private readonly DbSchemaTable _languagesTable;
		private readonly DbSchemaColumn _languageIdColumn;
		private readonly DbSchemaColumn _languageLanguageIdColumn;
		private readonly DbSchemaColumn _languageNameColumn;

		/// <summary>
		/// Only the table reference for machines is declared here, with no column fields next to
		/// it.
		/// </summary>
		private readonly DbSchemaTable _machinesTable;

		/// <summary>
		/// The options table is modelled as id, key and value columns.
		/// </summary>
		private readonly DbSchemaTable _sps2003OptionsTable;
		private readonly DbSchemaColumn _sps2003OptionIdColumn;
		private readonly DbSchemaColumn _sps2003OptionKeyColumn;
		private readonly DbSchemaColumn _sps2003OptionValueColumn;

		private readonly DbSchemaTable _networkConfigurationTable;
		private readonly DbSchemaColumn _networkConfigurationInfoStoreLocationColumn;
		private readonly DbSchemaColumn _networkConfigurationXmlConfigColumn;

		/// <summary>
		/// This column reference stands alone, with no table reference declared beside it in this
		/// part.
		/// </summary>
		private readonly DbSchemaColumn _trustedDomainsUserEmailColumn;

		/// <summary>
		/// Unlike the schema fields, these DataSet fields are not readonly. They can be replaced or
		/// reset to null after construction, so readers should not hold on to an earlier instance.
		/// </summary>
		private DataSet _dsSitesToSiteColumns;
		private DataSet _dsSiteToSiteEntities;
		private DataSet _sitesDataSet;
		private DataSet _listsDataSet;
		private DataSet _foldersDataSet;

		//Options keys
		public const String SPS2003OptionBlockedExtensionKey = "BlockedExtension";
		/// <summary>
		/// Because these are public const strings, callers in other assemblies get the value copied
		/// in at compile time. Changing a value therefore requires those callers to be rebuilt.
		/// </summary>
		public const String SPS2003OptionSPStringResourcesKey = "SPStringResources";


		/// <summary>
		/// Cache data sets held apart from the working data sets above. They start out null, like
		/// every other writable field here.
		/// </summary>
		private DataSet _foldersCache;
		private DataSet _filesCache;
		/// <summary>
		/// Each entry maps an integer key to a list of DataRow objects. Reading a key that was
		/// never added through the indexer throws KeyNotFoundException, so lookups that may miss
		/// need TryGetValue.
		/// </summary>
		private Dictionary<int, List<DataRow>> _foldersByParentIdCache;
		private Dictionary<int, List<DataRow>> _filesByFolderIdCache;

		/// <summary>
		/// Membership depends on InfoItem's Equals and GetHashCode. Adding an item that compares
		/// equal to one already present leaves a single entry, and Add returns false.
		/// </summary>
		private HashSet<InfoItem> _deletedItems;

		/// <summary>
		/// With the default comparer, String keys are matched case-sensitively. Calling Add with a
		/// key that already exists throws ArgumentException, while assigning through the indexer
		/// overwrites the old entry.
		/// </summary>
		private Dictionary<String, Type> _commandNameToType;

		/// <summary>
		/// Starts as false until some code sets it.
		/// </summary>
		private Boolean _blockedExtensionModified;
	}
}
