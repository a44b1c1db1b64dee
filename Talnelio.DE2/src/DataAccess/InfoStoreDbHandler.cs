/*
 * Abstract base for keeping a database in step with an InfoStore. A subclass supplies the concrete
 * load, reload and per-item save, modify and remove steps through the abstract members. The
 * constructor subscribes handlers to the store's events for items, property sets, properties,
 * commands, property mappers, value mappings and disconnection. It then subscribes to the events
 * of the store's current InfoStoreSecurity object. The DbSchemaTable and DbSchemaColumn fields
 * hold table and column descriptors for each stored kind of data. Object-keyed dictionaries pair
 * business objects with a ModificationType, and int-keyed dictionaries map database ids back to
 * loaded objects.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using Talnelio.Common;
using Talnelio.Common.Commands;
using Talnelio.Common.Db;
using Talnelio.Common.Db.SqlOM;
using Talnelio.Common.ExecutionReport;
using Talnelio.Common.Security;
using Talnelio.DE2.BusinessLogic;
using Talnelio.DE2.BusinessLogic.Security;

namespace Talnelio.DE2.DataAccess {
    public abstract partial class InfoStoreDbHandler : IDisposable {
        #region Privates

        protected double step;
        protected double position;

        DataSet _valueMappingsDataSet;
        private readonly bool _useUsersEmails;

        protected bool _disposed;

        // commands
        private DbSchemaTable _commandsTable;
        private DbSchemaColumn _commandIdColumn;
        private DbSchemaColumn _commandTypeColumn;
        private DbSchemaColumn _commandSeqColumn;
        private DbSchemaColumn _commandToCommitColumn;
        private DbSchemaColumn _commandErrorCodeColumn;
        private DbSchemaColumn _commandFailureMessageColumn;
        private DbSchemaColumn _commandExtraDataColumn;
        private DbSchemaTable _commandParametersTable;
        private DbSchemaColumn _commandParameterCommandIdColumn;
        private DbSchemaColumn _commandParameterSequenceColumn;
        private DbSchemaColumn _commandParameterValueColumn;
        /// <summary>
        /// Flag kept next to the command and command-parameter descriptors; the other groups below
        /// (property choices, property mappers, value mapping, entity and permission mapping) each
        /// have a flag of the same kind.
        /// </summary>
        private bool _commandDbMappingSet;

        // property sets
        private DbSchemaTable _propertySetsTable;
        private DbSchemaColumn _propertySetIdColumn;
        private DbSchemaColumn _propertySetNameColumn;
        private DbSchemaColumn _propertySetDescriptionColumn;
        private DbSchemaColumn _propertySetReadonlyColumn;
        private DbSchemaColumn _propertySetCompositeColumn;
        private DbSchemaColumn _propertySetDefaultColumn;
        private DbSchemaColumn _propertySetIsHiddenColumn;
        private DbSchemaColumn _propertySetTypeColumn;
        private DbSchemaColumn _propertySetExtraDataColumn;

        // properties
        protected DbSchemaTable _propertiesTable;
        protected DbSchemaColumn _propertyIdColumn;
        protected DbSchemaColumn _propertyPropertySetIdColumn;
        protected DbSchemaColumn _propertyNameColumn;
        protected DbSchemaColumn _propertyDisplayNameColumn;
        protected DbSchemaColumn _propertyDescriptionColumn;
        protected DbSchemaColumn _propertyTypeColumn;
        protected DbSchemaColumn _propertyReadOnlyColumn;
        protected DbSchemaColumn _propertyBuiltInColumn;
        protected DbSchemaColumn _propertyHiddenColumn;
        protected DbSchemaColumn _propertyDefaultValueColumn;
        protected DbSchemaColumn _propertyCanAddListValuesColumn;
        protected DbSchemaColumn _propertyCanBeEmptyColumn;
        protected DbSchemaColumn _propertyExtraDataColumn;

        // property choices
        private bool _propertyChoiceSet;
        private DbSchemaTable _propertyChoiceTable;
        private DbSchemaColumn _propertyChoicePropertyIdColumn;
        private DbSchemaColumn _propertyChoiceValueColumn;

        // property mappers
        private bool _propertyDbMappingSet;
        private DbSchemaTable _propertyMappersTable;
        private DbSchemaColumn _propertyMapperIdColumn;
        private DbSchemaColumn _propertyMapperSourceStoreTypeColumn;
        private DbSchemaColumn _propertyMapperSourceSetIdColumn;
        private DbSchemaColumn _propertyMapperTargetSetIdColumn;
        private DbSchemaTable _propertyPairsTable;
        private DbSchemaColumn _propertyPairMapperIdColumn;
        private DbSchemaColumn _propertyPairSourcePropertyIdColumn;
        private DbSchemaColumn _propertyPairTargetPropertyIdColumn;

        // value mapping
        private bool _valueMappingSet;
        private DbSchemaTable _valueMappingTable;
        private DbSchemaColumn _valueMappingPropertyTypeIdColumn;
        private DbSchemaColumn _valueMappingSourceValueColumn;
        private DbSchemaColumn _valueMappingTargetValueColumn;

        // acls
        private DbSchemaTable _aclTable;
        private DbSchemaColumn _aclIdColumn;
        private DbSchemaColumn _aclCompositeTypeColumn;
        private DbSchemaColumn _aclCompositeIdColumn;
        private DbSchemaColumn _aclInheritFromParentColumn;
        private DbSchemaColumn _aclAclEntriesColumn;

        // permissions
        private DbSchemaTable _permissionTable;
        private DbSchemaColumn _permissionIdColumn;
        private DbSchemaColumn _permissionNameColumn;
        private DbSchemaColumn _permissionDisplayNameColumn;
        private DbSchemaColumn _permissionValueColumn;
        private DbSchemaColumn _permissionDescriptionColumn;
        private DbSchemaColumn _permissionIsReadonlyColumn;
        private DbSchemaColumn _permissionIsRoleColumn;
        private DbSchemaColumn _permissionContextTypeColumn;

        // trusted domains users and groups
        protected DbSchemaTable _trustedDomainsUsersTable;
        protected DbSchemaColumn _trustedDomainsUserIDColumn;
        protected DbSchemaColumn _trustedDomainsUserUserNameColumn;
        protected DbSchemaColumn _trustedDomainsUserLoginNameColumn;
        protected DbSchemaColumn _trustedDomainsUserDescriptionColumn;
        protected DbSchemaColumn _trustedDomainsUserSidColumn;
        protected DbSchemaColumn _trustedDomainsUserEmailAddressColumn;
        protected DbSchemaColumn _trustedDomainsUserIsGroupColumn;
        protected DbSchemaColumn _trustedDomainsUserExtraDataColumn;
        protected DbSchemaTable _trustedDomainsGroupTable;
        protected DbSchemaColumn _trustedDomainsGroupIdColumn;
        protected DbSchemaColumn _trustedDomainsGroupEntityIdColumn;
        protected DbSchemaColumn _trustedDomainsGroupSubEntityIdColumn;

        // entity mapping
        protected bool _entityMappingSet;
        protected DbSchemaTable _entityMappingTable;
        protected DbSchemaColumn _entityMappingIDColumn;
        protected DbSchemaColumn _entityMappingSourceStoreTypeColumn;
        protected DbSchemaColumn _entityMappingExtraData;
        protected DbSchemaTable _entityMappingPairTable;
        protected DbSchemaColumn _entityMappingPairIDColumn;
        protected DbSchemaColumn _entityMappingPairMapperIDColumn;
        protected DbSchemaColumn _entityMappingPairSourceEntityIDColumn;
        protected DbSchemaColumn _entityMappingPairSourceEntityIsGlobalColumn;
        protected DbSchemaColumn _entityMappingPairTargetEntityIDColumn;
        protected DbSchemaColumn _entityMappingPairTargetEntityIsGlobalColumn;
        protected DbSchemaColumn _entityMappingPairExtraData;

        // permission mapping
        protected bool _permissionMappingSet;
        protected DbSchemaTable _permissionMappingTable;
        protected DbSchemaColumn _permissionMappingIDColumn;
        protected DbSchemaColumn _permissionMappingSourceStoreTypeColumn;
        protected DbSchemaColumn _permissionMappingIsStrictColumn;
        protected DbSchemaColumn _permissionMappingUseExistingColumn;
        protected DbSchemaColumn _permissionMappingExtraData;
        protected DbSchemaTable _permissionMappingEntryTable;
        protected DbSchemaColumn _permissionMappingEntryIDColumn;
        protected DbSchemaColumn _permissionMappingEntryMapperIDColumn;
        protected DbSchemaColumn _permissionMappingEntryRoleIDColumn;
        protected DbSchemaColumn _permissionMappingEntryMaskColumn;
        protected DbSchemaColumn _permissionMappingEntryGroupIDColumn;
        protected DbSchemaColumn _permissionMappingEntryTypeNameColumn;
        protected DbSchemaColumn _permissionMappingEntryExtraData;

        /// <summary>
        /// Uses StringComparer.CurrentCultureIgnoreCase, so keys that differ only in letter case
        /// under the current culture are one key. For example, "File.txt" and "file.TXT" share one
        /// id entry, and a Dictionary.Add of the second would throw a duplicate-key
        /// ArgumentException. The field is public, so code outside this class can read and change
        /// the pairs.
        /// </summary>
        public Dictionary<string, int> fileUrlIdPair = new Dictionary<string, int>(StringComparer.CurrentCultureIgnoreCase);
        /// <summary>
        /// Store passed to the constructor; it is checked for null there, and every event
        /// subscription below is made on it.
        /// </summary>
        protected InfoStore _infoStore;
        protected IProgressStatusIndicator _progressStatusIndicator;
        /// <summary>
        /// Plain bool that stays false unless set elsewhere; the constructor does not touch it.
        /// </summary>
        private bool _clearDb;

        // modified items
        private Dictionary<InfoItemPropertySet, ModificationType> _modifiedPropertySets =
            new Dictionary<InfoItemPropertySet, ModificationType>();

        private Dictionary<InfoItemProperty, ModificationType> _modifiedProperties =
            new Dictionary<InfoItemProperty, ModificationType>();

        private Dictionary<InfoItem, ModificationType> _modifiedItems =
            new Dictionary<InfoItem, ModificationType>();

        /// <summary>
        /// A Dictionary does not guarantee enumeration order, so this list keeps items in the order
        /// they were appended, alongside _modifiedItems.
        /// </summary>
        private List<InfoItem> _modifiedItemsOrdered = new List<InfoItem>();
        /// <summary>
        /// Single flag rather than a collection, because value mappings are tracked as a whole.
        /// </summary>
        private bool _valueMappingModified;
        /// <summary>
        /// Three separate CommandCollections keep newly executed, modified and deleted commands
        /// apart. Each group can then be written with its own kind of database operation.
        /// </summary>
        private CommandCollection _newExecutedCommands = new CommandCollection();
        private CommandCollection _modifiedCommands = new CommandCollection();
        private CommandCollection _deletedCommands = new CommandCollection();

        private Dictionary<PropertyMapping, ModificationType> _modifiedMappers =
            new Dictionary<PropertyMapping, ModificationType>();

        private Dictionary<SecurityEntity, ModificationType> _modifiedEntities =
            new Dictionary<SecurityEntity, ModificationType>();

        private Dictionary<AccessControlList, ModificationType> _modifiedAcls =
            new Dictionary<AccessControlList, ModificationType>();

        private Dictionary<SecurityPermission, ModificationType> _modifiedPermissions =
            new Dictionary<SecurityPermission, ModificationType>();

        /// <summary>
        /// Same key and value types as _modifiedPermissions but a separate dictionary, so roles and
        /// plain permissions are tracked apart even though both are SecurityPermission objects.
        /// </summary>
        private Dictionary<SecurityPermission, ModificationType> _modifiedRoles =
            new Dictionary<SecurityPermission, ModificationType>();

        /// <summary>
        /// Pairs each security entity with the InfoItem it belongs to, rather than with a
        /// ModificationType. The added, modified and removed cases are split across three
        /// dictionaries. The role dictionaries below follow the same split.
        /// </summary>
        protected Dictionary<SecurityEntity, InfoItem> _addedItemEntities =
            new Dictionary<SecurityEntity, InfoItem>();

        protected Dictionary<SecurityEntity, InfoItem> _modifiedItemEntities =
            new Dictionary<SecurityEntity, InfoItem>();

        protected Dictionary<SecurityEntity, InfoItem> _removedItemEntities =
            new Dictionary<SecurityEntity, InfoItem>();

        protected Dictionary<SecurityRole, InfoItem> _addedItemRoles = new Dictionary<SecurityRole, InfoItem>();

        protected Dictionary<SecurityRole, InfoItem> _modifiedItemRoles =
            new Dictionary<SecurityRole, InfoItem>();

        protected Dictionary<SecurityRole, InfoItem> _removedItemRoles =
            new Dictionary<SecurityRole, InfoItem>();

        private Dictionary<SecurityEntityMapping, ModificationType> _modifiedEntitiesMappings =
            new Dictionary<SecurityEntityMapping, ModificationType>();

        private Dictionary<SecurityEntityPair, ModificationType> _modifiedEntitiesMappingPairs =
            new Dictionary<SecurityEntityPair, ModificationType>();

        private Dictionary<PermissionMapping, ModificationType> _modifiedPermissionMappings =
            new Dictionary<PermissionMapping, ModificationType>();

        private Dictionary<PermissionMappingEntry, ModificationType> _modifiedPermissionMappingEntry =
            new Dictionary<PermissionMappingEntry, ModificationType>();

        /// <summary>
        /// Group collection created empty with the handler.
        /// </summary>
        GroupCollection _groups = new GroupCollection();

        #endregion

        //
        // Hashtables for mapping loaded data to businesslogic objects
        // when synching from database to infostore
        //


        // mapper id => mapper object
        protected Dictionary<int, InfoItemPropertySet> _idToPropertySet =
            new Dictionary<int, InfoItemPropertySet>();

        // property id => property object
        protected Dictionary<int, InfoItemProperty>
            _idToProperty = new Dictionary<int, InfoItemProperty>();

        // property mapping id => mapping object
        protected Dictionary<int, PropertyMapping>
            _idToPropertyMapper = new Dictionary<int, PropertyMapping>();

        // Acl id => ACL object 
        protected Dictionary<int, AccessControlList> _idToAcl = new Dictionary<int, AccessControlList>();

        // security permissions
        // mapper id => mapper object
        private readonly Dictionary<int, SecurityPermission> _idToPermission = new Dictionary<int, SecurityPermission>();

        // security roles
        // mapper id => mapper object
        private readonly Dictionary<int, SecurityPermission> _idToRole = new Dictionary<int, SecurityPermission>();

        // entityMapping id => mapping object
        private readonly Dictionary<int, SecurityEntityMapping> _idToEntityMapper = new Dictionary<int, SecurityEntityMapping>();

        // permissionMapping id => mapping object
        private readonly Dictionary<int, PermissionMapping> _idToPermissionMapper = new Dictionary<int, PermissionMapping>();

        // permissionMappingEntry id => entry object
        protected Dictionary<int, PermissionMappingEntry> _idToPermissionMapperEntry = new Dictionary<int, PermissionMappingEntry>();

        //Entities
        private readonly Dictionary<int, SecurityEntity>
            _idToSecurityEntity = new Dictionary<int, SecurityEntity>();

        // execution report of failed item related errors
        protected IExecutionReport _failedItemsER = new ExecutionReport();


        /// <summary>
        /// Starts at 1 and is protected, so subclasses can narrow or widen it.
        /// </summary>
        protected double _psiRange = 1;

        /// <summary>
        /// Assigned from GetType().Name in the constructor, which gives the runtime type. A
        /// subclass named SqlHandler would therefore log under "SqlHandler", not
        /// "InfoStoreDbHandler".
        /// </summary>
        protected readonly string LogName;

        /// <summary>
        /// Both counters start at 0 and are protected so subclasses can update them while they
        /// work.
        /// </summary>
        protected int _numTotal;
        protected int _numDone;
        /// <summary>
        /// Subclass-specific load step.
        /// </summary>
        protected abstract void ConcreteLoad();

        /// <summary>
        /// Public entry point that each subclass must implement.
        /// </summary>
        public abstract void Reload();
        /// <summary>
        /// Per-item database operations that subclasses implement for adding, changing and deleting
        /// a single InfoItem.
        /// </summary>
        protected abstract void SaveItem(InfoItem item);
        protected abstract void ModifyItem(InfoItem item);

        protected abstract void RemoveItem(InfoItem item);

        /// <summary>
        /// Protected, so it runs only as part of constructing a concrete subclass.
        /// </summary>
        protected InfoStoreDbHandler(InfoStore infoStore) {
            // Checked before any field is set or any event is hooked, so a null store fails at
            // once with ArgumentNullException and leaves no subscriptions behind.
            if (infoStore == null) {
                throw new ArgumentNullException("infoStore");
            }

            // GetType() returns the most-derived type even while the base constructor runs, so
            // LogName is already the subclass name here.
            LogName = GetType().Name;
            _infoStore = infoStore;
            // Each handler gets its own ProgressStatusIndicator instance.
            _progressStatusIndicator = new ProgressStatusIndicator();
            // hook to events of info store, for all changes

            if (infoStore.AllowInfoStoreSecurityModifications)
                infoStore.InfoStoreSecurityChanged += OnInfoStoreSecurityChanged;

            // From here the store holds delegates to this handler's methods. Those delegates keep
            // the handler reachable from the store for as long as the subscriptions last.
            infoStore.InfoItemAdded += OnItemAdded;
            infoStore.InfoItemModified += OnItemModified;
            infoStore.InfoItemRemoved += OnItemRemoved;

            // Property-set and property events follow the same added, modified and removed pattern
            // as the item events above.
            infoStore.PropertySetAdded += OnPropertySetAdded;
            infoStore.PropertySetModified += OnPropertySetModified;
            infoStore.PropertySetRemoved += OnPropertySetRemoved;

            infoStore.PropertyAdded += OnPropertyAdded;
            infoStore.PropertyModified += OnPropertyModified;
            infoStore.PropertyRemoved += OnPropertyRemoved;

            // Commands are hooked for executed, removed, deployment-delete and modified. The
            // deployment-delete event goes to its own handler, separate from the ordinary removal
            // handler.
            infoStore.CommandExecuted += OnCommandExectued;
            infoStore.CommandRemoved += OnCommandRemoved;
            infoStore.DeploymentDeleteCommand += OnDeploymentDeleteCommandRemoved;
            infoStore.CommandModified += OnCommandModified;

            // Mapper events come in an added, modified and removed triple, like items and
            // properties.
            infoStore.MapperAdded += OnMapperAdded;
            infoStore.MapperModified += OnMapperModified;
            infoStore.MapperRemoved += OnMapperRemoved;

            // Value mappings have only a modified event hooked, which matches the single
            // _valueMappingModified flag.
            infoStore.PropertyValueMappingModified += OnPropertyValueMappingModified;
            // Disconnection of the store is also observed by this handler.
            infoStore.StoreDisconnected += OnStoreDisconnected;

            // Called last, after all store-level events are hooked. It reads the store's current
            // InfoStoreSecurity, so it attaches to whichever security object exists at
            // construction time, if any.
            RegisterToInfoStoreSecurityEvents();
        }
        /// <summary>
        /// Runs when the store's security object changes, and is subscribed only if the store
        /// allowed security modifications at construction time. It moves the subscriptions from the
        /// old security object to the store's current one.
        /// </summary>
        private void OnInfoStoreSecurityChanged(object sender, EventArgs e) {
            // The as cast yields null when the sender is not an InfoStoreSecurity; that null is
            // then passed on to UnRegisterFromInfoStoreSecurityEvents.
            var iss = sender as InfoStoreSecurity;

            // Unsubscribing first keeps the old security object from raising events into this
            // handler after the switch. It also prevents the handlers from being attached twice if
            // the same object is registered again.
            UnRegisterFromInfoStoreSecurityEvents(iss);
            // Security tables and cache are cleared only when the project is not loading; during a
            // load they are left as they are.
            if (!_infoStore.InfoProject.IsLoading)
                ClearSecurityTablesAndCache();
            // Reads _infoStore.InfoStoreSecurity again, so the new subscriptions go to the current
            // security object, not the sender.
            RegisterToInfoStoreSecurityEvents();
        }

        /// <summary>
        /// Does nothing when the store has no security object. Each call adds another subscription
        /// to every event, because += on a C# event appends a delegate even if it is already
        /// present. Calls must therefore be balanced by UnRegisterFromInfoStoreSecurityEvents, as
        /// OnInfoStoreSecurityChanged does, or each event would fire the handler more than once.
        /// </summary>
        protected void RegisterToInfoStoreSecurityEvents() {
            var securityInfoStore = _infoStore.InfoStoreSecurity;
            if (securityInfoStore != null) {
                // Entity and access-control-list events each have an added, removed and modified
                // handler.
                securityInfoStore.EntityAdded += OnEntityAdded;
                securityInfoStore.EntityRemoved += OnEntityRemoved;
                securityInfoStore.EntityModified += OnEntityModified;
                securityInfoStore.AccessControlListAdded += OnAccessControlListAdded;
                securityInfoStore.AccessControlListModified += OnAccessControlListModified;
                securityInfoStore.AccessControlListRemoved += OnAccessControlListRemoved;
                // Adding and removing an ACL entry both go to OnAccessControlListEntryModified, so
                // both are treated as a change to the owning list.
                securityInfoStore.AccessControlListEntryAdded += OnAccessControlListEntryModified;
                securityInfoStore.AccessControlListEntryRemoved += OnAccessControlListEntryModified;

                // Permissions and roles are hooked separately, matching the separate
                // _modifiedPermissions and _modifiedRoles dictionaries.
                securityInfoStore.SecurityPermissionAdded += OnSecurityPermissionAdded;
                securityInfoStore.SecurityPermissionModified += OnSecurityPermissionModified;
                securityInfoStore.SecurityPermissionRemoved += OnSecurityPermissionRemoved;
                securityInfoStore.SecurityRoleAdded += OnSecurityRoleAdded;
                securityInfoStore.SecurityRoleModified += OnSecurityRoleModified;
                securityInfoStore.SecurityRoleRemoved += OnSecurityRoleRemoved;
                // Item-linked entity and role events feed the added, modified and removed
                // item-entity and item-role dictionaries declared above.
                securityInfoStore.ItemEntitiesAdded += OnItemEntitiesAdded;
                securityInfoStore.ItemEntitiesModified += OnItemEntitiesModified;
                securityInfoStore.ItemEntitiesRemoved += OnItemEntitiesRemoved;
                securityInfoStore.ItemSecurityRoleAdded += OnItemSecurityRoleAdded;
                securityInfoStore.ItemSecurityRoleModified += OnItemSecurityRoleModified;
                securityInfoStore.ItemSecurityRoleRemoved += OnItemSecurityRoleRemoved;

                // Entity mappings have added, modified and removed handlers.
                securityInfoStore.SecurityEntityMappingAdded += OnSecurityEntityMappingAdded;
                securityInfoStore.SecurityEntityMappingModified += OnSecurityEntityMappingModified;
                securityInfoStore.SecurityEntityMappingRemoved += OnSecurityEntityMappingRemoved;
                // Entity pairs have only added and removed handlers hooked, so a changed pair
                // would reach this handler only as a removal and an addition.
                securityInfoStore.SecurityEntityPairAdded += OnSecurityEntityPairAdded;
                securityInfoStore.SecurityEntityPairRemoved += OnSecurityEntityPairRemoved;
                // Permission mappings follow the same full triple as entity mappings.
                securityInfoStore.PermissionMappingAdded += OnPermissionMappingAdded;
                securityInfoStore.PermissionMappingModified += OnPermissionMappingModified;
                securityInfoStore.PermissionMappingRemoved += OnPermissionMappingRemoved;
                // Permission mapping entries, like entity pairs, have only added and removed
                // hooked.
                securityInfoStore.PermissionMappingEntryAdded += OnPermissionMappingEntryAdded;
                securityInfoStore.PermissionMappingEntryRemoved += OnPermissionMappingEntryRemoved;
            }
        }
    }
}
