using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Specialized;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Threading;
using System.Linq;

using Talnelio.Common;
using Talnelio.Common.Commands;
using Talnelio.Common.ExecutionReport;
using Talnelio.Common.Threading;
using Talnelio.Common.Collection;

using Talnelio.DE2.BusinessLogic.Reports;
using Talnelio.DE2.BusinessLogic.MessageBoxes;
using Talnelio.DE2.DataAccess;
using Talnelio.DE2.Common;
using Talnelio.DE2.BusinessLogic.Security;
using System.Threading.Tasks;

namespace Talnelio.DE2.BusinessLogic
{
    /// <summary>
    /// Handles all operations of InfoStore
    /// 
    /// 
    /// </summary>
    public abstract class InfoStore
    {
        #region Private Members

        protected bool _initializing;

        private const int MaxOnlineFileOrFolderNameLength = 255;
        private const int MaxOnpremiseFileOrFolderNameLength = 128;

        /// <summary>
        /// Semaphore for Synchronized the access to PropertySets
        /// </summary>
        protected readonly Talnelio.Common.Threading.ReaderWriterLock _propertySetsRWLock;

        private bool _isLoading;
        private bool _isSaving;
        private bool _isReading;
        private bool _isRefreshing;
        private bool _isCommitting;
        private bool _isCommitStateChanged;
        private bool _isDisconnecting;
        private bool _isDeploying;
        private bool _isManagingSecurity;
        private bool _isSavedToDb;
        protected bool _supportsVersions;
        protected InfoProject _infoProject = null;
        private CommitReportsContainer _commitReport;
        protected InfoStoreSecurity _infoStoreSecurity = null;

        public const string ConversionErrorLogName = "ConversionErrors";
        public const string PropertyMaxTextLengthEntry = "PropertyMaxTextLengthEntry";
        public const string PropertyMinIntegerEntry = "PropertyMinIntegerEntry";
        public const string PropertyMaxIntegerEntry = "PropertyMaxIntegerEntry";
        public const string PropertyPercentage = "Percentage";
        public const string PropertyDecimals = "Decimals";
        public const string PropertyNoteTextType = "PropertyNoteTextType";
        public const string PropertyDefaultViewEntry = "PropertyDefaultViewEntry";

        #endregion

        #region Properties (public)

        /// <summary>
        /// Signals whether current InfoStore is Personal Storage
        /// </summary>
        public bool IsPersonalStorage { get; set; }

        #region Events (public)

        #region Item Events

        /// <summary>
        /// Event that is raised when an item is added to the InfoStore
        /// </summary>
        public event EventHandler<InfoItemModifiedEventArgs> InfoItemAdded;
        /// <summary>
        /// Event that is raised when an item is removed from the InfoStore
        /// </summary>
        public event EventHandler<InfoItemModifiedEventArgs> InfoItemRemoved;
        /// <summary>
        /// Event that is raised when an item is modified in the InfoStore
        /// </summary>
        public event EventHandler<InfoItemModifiedEventArgs> InfoItemModified;
        /// <summary>
        /// Event that is raised when an item is deployed within the InfoStore
        /// </summary>
        public event EventHandler<InfoItemModifiedEventArgs> InfoItemDeployed;

        #endregion
        #region CompositeItem Events

        /// <summary>
        /// Event that is rased when a composite item is removed from the InfoStore
        /// </summary>
        public event EventHandler<InfoItemModifiedEventArgs> CompositeInfoItemRemoved;

        #endregion
        #region PropertySet Events
        /// <summary>
        /// Event that is raised after any property set is added, removed or modified
        /// </summary>
        public event EventHandler<InfoItemPropertySetAssignedOrRemovedEventArgs> PropertySetAssignedOrRemovedFromList;
        /// <summary>
        /// Event that is raised after a new property set is added
        /// </summary>
        public event EventHandler<InfoItemPropertySetEventArgs> PropertySetAdded;
        /// <summary>
        /// Event that is raised when a property set is modified.
        /// </summary>
        public event EventHandler<InfoItemPropertySetEventArgs> PropertySetModified;
        /// <summary>
        /// Event that is raised before a property set is removed.
        /// </summary>
        public event EventHandler<InfoItemPropertySetEventArgs> PropertySetRemoved;
        #endregion
        #region Property Events
        /// <summary>
        /// Event that is raised after a property is added.
        /// </summary>
        public event EventHandler<InfoItemPropertyEventArgs> PropertyAdded;
        /// <summary>
        /// Event that is raised when a property is modified
        /// </summary>
        public event EventHandler<InfoItemPropertyEventArgs> PropertyModified;
        /// <summary>
        /// Event that is raised after a property is removed
        /// </summary>
        public event EventHandler<InfoItemPropertyEventArgs> PropertyRemoved;
        #endregion
        #region PropertyMapping
        /// <summary>
        /// Event that is raised after any value mapping is modified.
        /// </summary>
        public event EventHandler PropertyValueMappingModified;

        #endregion
        #region InfoStore Events
        /// <summary>
        /// Event that is raised after an InfoStore is disconnected.
        /// </summary>
        public event EventHandler StoreDisconnected;
        #endregion
        #region Other Events

        /// <summary>
        /// Event that is rased after a filter is applied/modified/removedf
        /// </summary>
        /// <remarks>
        /// Event notifies the InfoItemCollectionsView in the GUI that it needs to re-apply the filter.
        /// </remarks>
        public event EventHandler<InfoItemModifiedEventArgs> FilterUpdated;
        #endregion
        #endregion // Events

        #endregion // Members

        protected internal abstract void CreatePropertySets();

        public abstract bool AllowsModifications { get; }

        /// <summary>
        /// Get InfoStore Type Name
        /// </summary>
        public abstract string Title { get; }

        /// <summary>
        /// Gets the type of the delete command.
        /// </summary>
        /// <value>The type of the delete command.</value>
        public abstract System.Type StartDeleteItemCommandType { get; }

        /// <summary>
        /// Gets the type of the rename command.
        /// </summary>
        /// <value>The type of the rename command.</value>
        public abstract System.Type StartRenameItemCommandType { get; }
        protected abstract InfoStoreSecurity CreateInfoStoreSecurity();

        /// <summary>
        /// Gets the text describing the type of the specified item.
        /// </summary>
        public abstract string GetItemTypeText(InfoItem item);

        #region Properties (Protected)


        /// <summary>
        /// The InfoStore may have a set of root Items.
        /// </summary>
        protected readonly List<CompositeInfoItem> _roots = new List<CompositeInfoItem>();
        /// <summary>
        /// Property Set contains the columns' names of the Root items level
        /// </summary>
        protected InfoItemPropertySetCollection _propertySets = new InfoItemPropertySetCollection();              //New PropertySetArray !!!!
         /// <summary>
        /// Mapping between children property sets to their respective default property set
        /// </summary>
        private readonly Dictionary<int, InfoItemPropertySet> _propertySetTypeToDefaultPropertySet = new Dictionary<int, InfoItemPropertySet>();

        /// <summary>
        /// Collection of Items which are executed from the InfoStore
        /// </summary>
        private readonly CommandCollection _commandsExecuted = new CommandCollection();
        /// <summary>
        /// Collection of Items which are executed from the InfoStore which are Failed
        /// </summary>
        private readonly CommandCollection _commandsExecutedFailed = new CommandCollection();

        /// <summary>
        /// Collection of ItemCommands which execute different commands for Items.
        /// </summary>
        /// <remarks>
        /// <para><b>Key</b> - the Item that is associated with the commands.</para>
        /// <para><b>Value</b> - a collection of commands that are associated with the key item.</para>
        /// </remarks>
        protected OneToListMap<InfoItem, Command> _itemCommitCommandsExecuted = new OneToListMap<InfoItem, Command>();
        /// <summary>
        /// Contains the execution sequence of the commands that were executed on the InfoStore, used to presist the order of the commands
        /// </summary>
        private readonly Dictionary<Command, double> _commandsExecutedSequence = new Dictionary<Command, double>();

        /// <summary>
        /// Flag used to indicate whether to recalculate the items url and name.
        /// </summary>
        protected bool _autoCalcNameUrl = true;

        #endregion // Members (Protected)

        #region Members (Private)


        #region Filters

        /// <summary>
        /// Mapping between a composite item and its filter
        /// </summary>
        private readonly Dictionary<CompositeInfoItem, InfoStoreFilter> _compositeToFilter = new Dictionary<CompositeInfoItem, InfoStoreFilter>();

        #endregion

        #region Property Data

        #region Property Mapping



        /// <summary>
        /// A collection of the properties of <see cref="PropertyMapping"/>
        /// </summary>
        private readonly HashSet<PropertyMapping> _propertiesMappers = new HashSet<PropertyMapping>();
        #endregion
        #region Property Value Mapping
        private readonly Hashtable _propertyValueMappings = new Hashtable();
        #endregion
        #endregion


        #endregion // Members (Private)


        #region Constructor

        /// <summary>
        /// Constructs a new InfoStore.
        /// </summary>
        protected InfoStore(InfoStoreType type)
        {
            // The flag lets CreatePropertySets in derived classes call AddPropertySet on a
            // read-only store during construction.
            _initializing = true;

            _infoStoreType = type;

            // The lock must exist before CreatePropertySets, which adds sets under it.
            _propertySetsRWLock = new Talnelio.Common.Threading.ReaderWriterLock();
            CreatePropertySets();

            _initializing = false;
        }

        #endregion // Constructor
        #region PropertySet
        /// <summary>
        /// Adds the property set.
        /// </summary>
        /// <param name="propertySet">The property set.</param>
        protected internal void AddPropertySet(InfoItemPropertySet propertySet)
        {
            // While constructing, loading or reading, sets may be added even to a store that does
            // not allow modifications.
            if (!_initializing && !_isLoading && !_isReading && !AllowsModifications)
                throw new NotSupportedException("InfoStore is not in a state allowing to add property sets.");

            if (propertySet == null)
                throw new ArgumentNullException("propertySet");

            try
            {
                _propertySetsRWLock.AcquireReaderLock(-1);

                // Name uniqueness is checked under the reader lock. The lock is upgraded to a
                // writer only for the add, so readers are blocked only for that moment.
                if (_propertySets.AsParallel().Any(otherPropertySet => (otherPropertySet == propertySet) || (otherPropertySet.Name == propertySet.Name)))
                    throw new ArgumentException("A property set with the same name already exist.", "propertySet");

                LockCookie lockCookie = new LockCookie();
                try
                {
                    // The cookie keeps the earlier lock state, so the finally block returns to
                    // reader mode and the outer ReleaseReaderLock still balances.
                    lockCookie = _propertySetsRWLock.UpgradeToWriterLock(-1);
                    _propertySets.Add(propertySet);
                }
                finally
                {
                    _propertySetsRWLock.ReleaseOrDowngradeFromWriterLock(ref lockCookie);
                }
            }
            finally
            {
                _propertySetsRWLock.ReleaseReaderLock();
            }

            // The event is raised before the set's own events are hooked, so handlers of
            // PropertySetAdded do not get property events from that set.
            if (PropertySetAdded != null)
                PropertySetAdded(this, new InfoItemPropertySetEventArgs(propertySet));

            // Register to change events.
            propertySet.PropertyAdded += OnPropertyAdded;
            propertySet.PropertyModified += OnPropertyModified;
            propertySet.PropertyRemoved += OnPropertyRemoved;
            propertySet.Modified += OnPropertySetModified;
        }
        public InfoItemPropertySet GetDefaultPropertySet(int propertySetType)
        {
            return GetAnyDefaultPropertySet(propertySetType, false);
        }

        public InfoItemPropertySet GetDefaultTemplatePropertySet(int propertySetType)
        {
            return GetAnyDefaultPropertySet(propertySetType, true);
        }

        private InfoItemPropertySet GetAnyDefaultPropertySet(int propertySetType, bool isTemplate)
        {
            InfoItemPropertySet propertySet = null;
            // A cached default is used first. The cache is written only when a set flagged Default
            // is found.
            if (PropertySetTypeToDefaultPropertySet.ContainsKey(propertySetType))
                propertySet = PropertySetTypeToDefaultPropertySet[propertySetType];

            if (propertySet == null)
            {
                try
                {
                    _propertySetsRWLock.AcquireReaderLock(-1);

                    foreach (InfoItemPropertySet p in _propertySets)
                    {
                        // Sets used for composite items never serve as a default here, and
                        // template and non-template sets are told apart by isTemplate.
                        if (p.IsTemplate == isTemplate && p.CompositeType == propertySetType && !p.CompositeItemsPropertySet)
                        {
                            // The first matching set is kept as the fallback for when no set is
                            // flagged Default. That fallback is not cached, so later calls scan
                            // again.
                            if (propertySet == null)
                                propertySet = p;
                            if (p.Default)
                            {
                                PropertySetTypeToDefaultPropertySet[propertySetType] = p;
                                return p;
                            }
                        }
                    }
                }
                finally
                {
                    _propertySetsRWLock.ReleaseReaderLock();
                }
            }
            return propertySet;
        }

        /// <summary>
        /// Gets the default composite info item's property set.
        /// </summary>
        /// <value>The default property set.</value>
        public virtual InfoItemPropertySet DefaultCompositePropertySet
        {
            get
            {
                try
                {
                    _propertySetsRWLock.AcquireReaderLock(-1);
                    // Returns null when no set is flagged for composite items.
                    InfoItemPropertySet result = _propertySets.AsParallel().FirstOrDefault(propertySet => propertySet.CompositeItemsPropertySet == true);

                    return result;
                }
                finally
                {
                    _propertySetsRWLock.ReleaseReaderLock();
                }
            }
        }

        /// <summary>
        /// Gets the default composite info item's property set.
        /// </summary>
        /// <value>The default property set.</value>
        public virtual InfoItemPropertySet DefaultDocumentPropertySet
        {
            get
            {
                try
                {
                    _propertySetsRWLock.AcquireReaderLock(-1);

                    // A non-composite set flagged Default wins. Otherwise any non-composite set is
                    // taken, or null if there is none.
                    foreach (InfoItemPropertySet itemPropertySet in _propertySets)
                        if (!itemPropertySet.CompositeItemsPropertySet && itemPropertySet.Default)
                            return itemPropertySet;

                    var output = _propertySets.AsParallel().FirstOrDefault(propertySet => propertySet.CompositeItemsPropertySet == false);

                    return output;
                }
                finally
                {
                    _propertySetsRWLock.ReleaseReaderLock();
                }
            }
        }
        #endregion

        #region EditDeploymentRule
        /// <summary>
        /// Gets the edit deployment rule command.
        /// </summary>
        /// <param name="sourceStore">The source store.</param>
        /// <returns></returns>
        public virtual InfoItemCommand GetEditDeploymentRuleCommand(InfoStore sourceStore)
        {
            throw new NotSupportedException();
        }
        #endregion

        #region Commit

        public virtual ConcreteCommitCommand GetCommitCommand()
        {
            throw new NotSupportedException();
        }
        public virtual bool IsSpoMigrationApiSupported
        {
            get { return false; }
        }
        public virtual bool IsCommitSecurityUsingSpoMigration(CommitCommand command)
        {
            return false;
        }
        public virtual bool IsMigrationAPICommand(CommitCommand command)
        {
            return false;
        }

        public virtual bool isPageCommand(CommitCommand command)
        {
            return false;
        }
        public virtual bool IsDiscussionBoardItemCommand(CommitCommand command)
        {
            return false;
        }
        public virtual List<T> FilterPackageSupportedCommand<T>(List<T> listCommands)
        {
            throw new NotSupportedException();
        }
        public virtual List<T> FilterListLibraryCommands<T>(List<T> listCommands)
        {
            throw new NotSupportedException();
        }
        public virtual bool IsListLibraryCommand<T>(T command)
        {
            throw new NotSupportedException();
        }

        public virtual Dictionary<InfoItem, Tuple<bool, List<CommitCommand>>> GroupCommandBySameParentList(List<CommitCommand> commands, List<CommitCommand> listLibraryCommands)
        {
            throw new NotSupportedException();
        }

        public virtual void CreateAndExecuteMigrationPackage(InfoItem parentInfoItem, List<CommitCommand> commands)
        {
            throw new NotSupportedException();
        }

        public virtual Type[] GetDocumentPropertySetOwnerType()
        {
            throw new NotSupportedException();
        }
        #endregion

        #region Remove Item
        /// <summary>
        /// Concretes the remove item.
        /// </summary>
        /// <param name="item">The item.</param>
        protected virtual void ConcreteRemoveItem(InfoItem item)
        {
            throw new NotImplementedException();
        }
        /// <summary>
        /// Concretes the remove item.
        /// </summary>
        /// <param name="item">The item.</param>
        protected virtual void ConcreteRemoveItem(InfoItem item, List<InfoItem> handledItems)
        {
            throw new NotImplementedException();
        }
        #endregion

        #region MarkItemAsDeleted
        protected static void RemoveItemFromComposite(CompositeInfoItem composite, InfoItem item)
        {
            composite.Remove(item);

            foreach (InfoItem version in item.Versions)
            {
                if (version.DeploySource != null)
                    version.DeploySource.UndeployTarget(version);
            }
        }
        protected internal void MarkItemAsDeleted(InfoItem item)
        {
            if (item == null)
                throw new ArgumentNullException("item");
            if (item.InfoStore != this)
                throw new ArgumentException("Trying to mark as deleted an item from a different InfoStore");
            if (item.Parent == null)
                throw new ArgumentException("Trying to mark as deleted an item that doesn't have a parent");

            item.Parent.MarkItemAsDeleted(item);
        }
        #endregion


        #region Roots

        internal void AddRoot(CompositeInfoItem root)
        {
            if (root == null)
                throw new ArgumentNullException("root");
            if (_roots.Contains(root))
                throw new ArgumentException(StringResourceManager.Instance[DE2.Common.StringResource.Strings.ErrItemAlreadyExists], "root");

            _roots.Add(root);
            RegisterRootItem(root);

            RaiseItemAdded(this, new InfoItemModifiedEventArgs(root, (IList<string>)null));
        }

        protected void RegisterRootItem(CompositeInfoItem root)
        {
            root.ChildAdded += OnItemAdded;
            root.ChildModified += OnItemModified;
            root.InfoItemModified += OnItemModified;
            root.ChildDeployed += OnItemDeployed;
            root.ChildRemoved += OnItemRemoved;
        }

        protected void UnregisterRootItem(CompositeInfoItem root)
        {
            root.ChildAdded -= OnItemAdded;
            root.ChildModified -= OnItemModified;
            root.InfoItemModified -= OnItemModified;
            root.ChildDeployed -= OnItemDeployed;
            root.ChildRemoved -= OnItemRemoved;
        }

        // This function should be overriden by some of the inner classes
        protected virtual void RemoveRoot(IRootCompositeInfoItem root)
        {
            if (root == null)
                throw new ArgumentNullException("root");
            if (!(root is CompositeInfoItem))
                throw new ArgumentException("Trying to remove a non-composire root", "root");
            if (!_roots.Contains((CompositeInfoItem)root))
                return;

            UnregisterRootItem((CompositeInfoItem)root);

            _roots.Remove((CompositeInfoItem)root);
            RaiseItemRemoved(this, new InfoItemModifiedEventArgs((InfoItem)root, (IList<string>)null));
        }

        #endregion

        #region Filters
        public InfoStoreFilter GetFilter(CompositeInfoItem composite)
        {
            if (composite == null)
                return null;

            // Walks up through the ancestors, so a composite without its own filter takes the
            // nearest one above it. Null is returned when no ancestor has one.
            do
            {
                InfoStoreFilter filter;
                if (_compositeToFilter.TryGetValue(composite, out filter))
                {
                    return filter;
                }

                composite = composite.Parent;
            } while (composite != null);

            return null;
        }

        public void SetFilter(CompositeInfoItem composite, InfoStoreFilter filter)
        {
            if (composite == null)
                throw new ArgumentNullException("composite");
            if (composite.InfoStore != this)
                throw new ArgumentException("Trying to set filter to a composite from a different InfoStore", "composite");

            // A null filter is stored as is. Filters set on descendant composites are dropped so
            // that they take this filter through GetFilter, and leaf items get the filter
            // directly.
            _compositeToFilter[composite] = filter;
            InfoStoreFilter actualFilter = filter;
            foreach (InfoItem item in composite.AllDescendants)
            {
                if (item is CompositeInfoItem)
                    _compositeToFilter.Remove((CompositeInfoItem)item);
                else
                    item.SetFilter(actualFilter);
            }

            // Make Upper Folders Visible
            foreach (CompositeInfoItem folder in composite.AllCompositeDescendants)
            {
                // The root and its direct children are never hidden. Deeper folders are shown only
                // when they still have descendants that pass the filter.
                if (folder.Parent != null && folder.Parent.Parent != null)
                {
                    if (folder.NumFilteredDescendants > 0)
                    {
                        //Filter child 
                        folder.SetFilterForComposite(false);
                    }
                    else
                        folder.SetFilterForComposite(true);
                }
            }

            if (FilterUpdated != null)
                FilterUpdated(this, new InfoItemModifiedEventArgs(composite, "filter"));
        }

        private void UpdateFilterWithRemovedProperty(InfoItemProperty removedProperty)
        {
            bool removed;
            // After RemoveFilter the dictionary has changed, so enumeration stops and starts over.
            // The loop ends on a pass that empties no filter.
            do
            {
                removed = false;
                foreach (KeyValuePair<CompositeInfoItem, InfoStoreFilter> pair in _compositeToFilter)
                {
                    if (pair.Value.RemoveProperty(removedProperty))
                    {
                        // A filter left with no conditions is removed completely instead of being
                        // kept as an empty filter.
                        if (pair.Value.IsEmpty)
                        {
                            removed = true;
                            RemoveFilter(pair.Key);
                            break;
                        }
                        if (FilterUpdated != null)
                            FilterUpdated(this, new InfoItemModifiedEventArgs(pair.Key, "filter"));
                    }
                }
            } while (removed);
        }

        private void UpdateFilterWithAddedProperty(CompositeInfoItem composite)
        {
            if (composite == null)
                return;
            InfoStoreFilter filter = GetFilter(composite);
            if (filter == null)
                return;
            bool filterInvalidated = false;
            // For each condition, properties of the new child sets with the same display name and
            // type are added, so the filter also applies to items using those sets.
            foreach (InfoStoreFilterCondition condition in filter)
            {
                string displayName = condition.FirstProperty.DisplayName;
                PropertyType type = condition.FirstProperty.Type;

                foreach (InfoItemPropertySet pSet in composite.ChildrenPropertySets)
                {
                    foreach (InfoItemProperty property in pSet)
                    {
                        if (property.Type == type && property.DisplayName == displayName)
                        {
                            condition.AddProperty(property);
                            filterInvalidated = true;
                        }
                    }
                }
            }
            if (filterInvalidated && FilterUpdated != null)
                FilterUpdated(this, new InfoItemModifiedEventArgs(composite, "filter"));
        }

        public void RemoveFilter(CompositeInfoItem composite)
        {
            if (composite == null)
                throw new ArgumentNullException("composite");
            if (composite.InfoStore != this)
                throw new ArgumentException("Trying to remove a filter from a composite from a different InfoStore", "composite");

            // Descendant composites lose their own filters as well and are made visible, and leaf
            // items have their filter cleared, so nothing under this composite stays filtered.
            _compositeToFilter.Remove(composite);
            foreach (InfoItem item in composite.AllDescendants)
            {
                if (item is CompositeInfoItem)
                {
                    _compositeToFilter.Remove((CompositeInfoItem)item);
                    item.SetFilterForComposite(false); // Mark all folders as visible
                }
                else
                    item.SetFilter(null);
            }

            if (FilterUpdated != null)
                FilterUpdated(this, new InfoItemModifiedEventArgs(composite, "filter"));
        }

        #endregion

        #region Item Events

        protected void OnItemAdded(object sender, InfoItemModifiedEventArgs e)
        {
            RaiseItemAdded(sender, e);
        }



        protected virtual void OnItemModified(object sender, InfoItemModifiedEventArgs e)
        {
            RaiseItemModified(sender, e);
            // Only a change whose first modified property is "ChildrenPropertySet" updates the
            // filters.
            if (e.ModifiedProperties != null && e.ModifiedProperties.Count > 0 && e.ModifiedProperties[0] == "ChildrenPropertySet")
            {
                CompositeInfoItem composite = e.Item as CompositeInfoItem;
                UpdateFilterWithAddedProperty(composite);
            }
        }

        protected void OnItemDeployed(object sender, InfoItemModifiedEventArgs e)
        {
            RaiseItemDeployed(sender, e);
        }

        protected void OnItemRemoved(object sender, InfoItemModifiedEventArgs e)
        {
            if (e.Item is CompositeInfoItem)
            {
                CompositeInfoItem removedComposite = (CompositeInfoItem)e.Item;
                // This assumes every removed composite has at least one children property set,
                // because index 0 is read without a count check.
                InfoItemPropertySet removedSet = removedComposite.ChildrenPropertySets[0];

                if (removedSet != null)
                {
                    // Derived stores choose whether the set is removed or renamed. Both choices
                    // are false here, so by default the set is kept.
                    if (CanRemoveCompositePropertySet(removedComposite))
                    {
                        RemovePropertySet(removedSet, removedComposite);
                    }
                    else if (CanRenamePropertySet(removedComposite))
                    {
                        // The GUID suffix frees the old name for a new set while keeping the
                        // orphaned one, for example "Docs" becomes "Docs_" followed by a new GUID.
                        RenamePropertySet(removedSet, removedSet.Name + "_" + Guid.NewGuid().ToString());
                    }
                }


                // Descendant composites are handled the same way, and the removal event is raised
                // only after all their sets are dealt with.
                foreach (CompositeInfoItem composite in removedComposite.AllCompositeDescendants)
                {
                    InfoItemPropertySet propertySet = composite.ChildrenPropertySets[0];

                    if (CanRemoveCompositePropertySet(composite))
                    {
                        RemovePropertySet(propertySet, composite);
                    }
                    else if (CanRenamePropertySet(composite))
                    {
                        RenamePropertySet(propertySet, propertySet.Name + "_" + Guid.NewGuid().ToString());
                    }
                }
            }
            RaiseItemRemoved(sender, e);
        }

        public virtual bool CanRenamePropertySet(CompositeInfoItem descendantComposite) { return false; }
        public virtual bool CanRemoveCompositePropertySet(CompositeInfoItem composite)
        {
            return false;
        }

        #endregion

        #region Versions

        /// <summary>
        /// Allows derived classes to set whether or not the InfoStore has ever been saved to a database
        /// </summary>
        protected internal void SetIsSavedToDb(bool isSavedToDb)
        {
            _isSavedToDb = isSavedToDb;
        }

        #endregion

        #region Properties (public)

        #region Capability Properties

        /// <summary>
        /// InfoStore supports versions
        /// </summary>
        public bool SupportsVersions
        {
            get { return _supportsVersions; }
        }

        public virtual bool SupportsContentTypes
        {
            get { return false; }
        }
        public virtual bool SupportsCompositeVersions
        {
            get { return false; }
        }
        public virtual bool SupportsAssignFolderMetadata
        {
            get { return false; }
        }
        public ReadOnlyCollection<CompositeInfoItem> Roots
        {
            get { return _roots.AsReadOnly(); }
        }

        public IRootCompositeInfoItem FirstRoot
        {
            get
            {
                if (_roots.Count <= 0)
                    return null;

                return (IRootCompositeInfoItem)_roots[0];
            }
        }
        public Dictionary<int, InfoItemPropertySet> PropertySetTypeToDefaultPropertySet
        {
            get { return _propertySetTypeToDefaultPropertySet; }
        }
        public InfoItemPropertySetCollection PropertySets
        {
            get
            {
                InfoItemPropertySetCollection propertySets=null;
                try
                {
                    _propertySetsRWLock.AcquireReaderLock(-1);
                    propertySets = InfoItemPropertySetCollection.ReadOnly(_propertySets);
                }
                finally
                {
                    _propertySetsRWLock.ReleaseReaderLock();
                }
                return propertySets;
            }
        }

        /// <summary>
        /// Gets the location of the InfoStore, Source or Target.
        /// </summary>
        public virtual InfoStoreLocation Location { get { return _infoProject.GetInfoStoreLocation(this); } }

        /// <summary>
        /// Indicates whether or not the current InfoStore is a Target InfoStore.
        /// </summary>
        public bool IsTarget { get { return this.Location == InfoStoreLocation.Target; } }

        #endregion
        #region PropertySet
        /// <summary>
        /// Clears all the Property Sets
        /// </summary>
        public virtual void ClearPropertySets()
        {
            if (!_isLoading && !_isReading)
                throw new InvalidOperationException();

            LockCookie lockCookie = new LockCookie();
            try
            {
                // The writer lock is re-entered inside RemovePropertySet through
                // AcquireOrUpgradeToWriterLock.
                lockCookie = _propertySetsRWLock.AcquireOrUpgradeToWriterLock(-1);

                // The loop runs over a copy because RemovePropertySet removes from _propertySets.
                // Only allowed while loading or reading.
                foreach (InfoItemPropertySet propertySet in new List<InfoItemPropertySet>(_propertySets))
                    RemovePropertySet(propertySet);
            }
            finally
            {
                _propertySetsRWLock.ReleaseOrDowngradeFromWriterLock(ref lockCookie);
            }
        }

        private void RemovePropertySet(InfoItemPropertySet propertySet, CompositeInfoItem itemRemoved)
        {
            if (propertySet == null)
                throw new ArgumentNullException("propertySet");
            if (propertySet.InfoStore != this)
                throw new ArgumentException("Trying to remove a property set from a different InfoStore", "propertySet");

            // If itemRemoved is null the check is always false, so RemovePropertySet with one
            // argument is never blocked by items still using the set.
            if (HasItemsFromPropertySet(propertySet, itemRemoved))
                throw new ArgumentException("Trying to remove a property set that is still in use", "propertySet");

            // Value mappings of the set's properties are dropped before the properties are
            // cleared, while the set can still enumerate them.
            foreach (InfoItemProperty property in propertySet)
            {
                if (_propertyValueMappings.ContainsKey(property))
                    _propertyValueMappings.Remove(property);
            }

            propertySet.RemoveAllProperties();
            LockCookie lockCookie = new LockCookie();
            try
            {
                lockCookie = _propertySetsRWLock.AcquireOrUpgradeToWriterLock(-1);
                _propertySets.Remove(propertySet);
            }
            finally
            {
                _propertySetsRWLock.ReleaseOrDowngradeFromWriterLock(ref lockCookie);
            }

            RaisePropertySetRemoved(this, new InfoItemPropertySetEventArgs(propertySet));

            // Mappers returns a copy, so removing mappings inside this loop does not change the
            // collection being enumerated.
            foreach (PropertyMapping mapper in Mappers)
            {
                if (mapper.SourceSet == propertySet || mapper.TargetSet == propertySet)
                    RemovePropertiesMapper(mapper);
            }
        }

        public void RemovePropertySet(InfoItemPropertySet propertySet)
        {
            RemovePropertySet(propertySet, null);
        }

        public IEnumerable<CompositeInfoItem> GetCompositesUsingChildrenPropertySet(InfoItemPropertySet propertySet)
        {
            return from root in _roots
                   where (!root.IsDeleted && !root.IsBroken)
                   from composite in GetCompositesUsingChildrenPropertySet(propertySet, root)
                   select composite;
        }

        public IEnumerable<CompositeInfoItem> GetCompositesUsingChildrenPropertySet(InfoItemPropertySet propertySet, CompositeInfoItem parent)
        {
            // The parent is yielded even if it is deleted or broken. Its descendants are yielded
            // only when they are neither.
            if (parent.ChildrenPropertySets != null && parent.ChildrenPropertySets.Any(t => t == propertySet))
                yield return parent;

            IEnumerable<CompositeInfoItem> items = parent.AllCompositeDescendants.Where(c => (c != null && !c.IsDeleted && !c.IsBroken)).Where(c => (c.ChildrenPropertySets != null && c.ChildrenPropertySets.Any(t => t == propertySet)));
            foreach (var c in items)
                yield return c;
        }

        public bool HasItemsFromPropertySet(InfoItemPropertySet propertySet, CompositeInfoItem itemRemoved)
        {
            InfoItemCollection itemAndSubItems = new InfoItemCollection();
            if (itemRemoved != null)
            {
                itemAndSubItems.Add(itemRemoved);
                itemAndSubItems.AddRange(itemRemoved.AllDescendants);
            }

            IEnumerable<InfoItem> infoItems = this.AllItems;
            // The check is true only when some other item outside the removed subtree still uses
            // the set. AllItems is null when there are no roots, which counts as unused.
            return infoItems != null && infoItems.Any() &&
                itemAndSubItems.Count > 0 && infoItems.AsParallel().Any(item => (item.PropertySet == propertySet) && !itemAndSubItems.Contains(item));
        }

        #endregion



        #region PropertySetChoices Methods

        public StringCollection GetChoicesUsedByAnyItem(InfoItemProperty property)
        {
            if (property == null)
                throw new ArgumentNullException("property");
            if (property.InfoItemPropertySet == null)
                throw new ArgumentException("Trying to work with a property that is not part of a property set", "property");
            if (property.ListValues == null)
                throw new DEUnexpectedException("Trying to work with choices of a property that does not have choices.");

            // Loose a lot of time on (property.ListValues.Count * AllItems.Count) IndexOfs, this hashtable should speed things up to 
            // only a (AllItems.Count) HashCodes, plus the Contains on a HashSet that's much faster than an SList.IndexOf
            HashSet<string> choicesUsed = new HashSet<string>();

            // Composite items are skipped because only leaf items carry choice values.
            foreach (InfoItem item in this.AllItems ?? Enumerable.Empty<InfoItem>())
            {
                if (item is CompositeInfoItem)
                    continue;

                // Empty and null values do not count as used choices.
                object value = item.Properties[property];
                if (value != null && !string.IsNullOrEmpty(value.ToString()))
                    choicesUsed.Add(value.ToString());
            }

            StringCollection choices = new StringCollection();
            // This is to preserve the order of the choices
            foreach (string choice in property.ListValues)
                if (choicesUsed.Contains(choice))
                    choices.Add(choice);
            return choices;
        }

        public bool HasItemsUsingChoice(InfoItemProperty property, string choice)
        {
            if (property == null)
                throw new ArgumentNullException("property");
            if (property.InfoItemPropertySet == null)
                throw new ArgumentException("Trying to work with a property that is not part of a property set", "property");
            if (choice == null)
                throw new ArgumentNullException("choice");
            // Values are compared through ToString, exactly and case-sensitively.
            return this.AllItems.AsParallel().
                Where(item => !(item is CompositeInfoItem)).
                Any(item => item.Properties[property] != null && item.Properties[property].ToString() == choice);
        }

        #endregion
        #region Legal Names

        /// <summary>
        /// Gets the maximal name length allowed for an item of the given type under the given parent.
        /// </summary>
        public virtual int GetMaxNameLen(Type itemType, CompositeInfoItem parent)
        {
            return int.MaxValue;
        }

        public virtual string GetLegalURLForItem(Type type, CompositeInfoItem target, string url, bool addSuffixIfDuplicate, object options, object itemOptions, string parentUrl, bool parentIsDeployed)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        public string GetLegalNameForItem(Type itemType, CompositeInfoItem parent, string name, bool addSuffixIfDuplicate, List<string> siblingNamesFromLrsDB = null)
        {
            bool duplicateFound;
            string error;
            return GetLegalNameForItem(itemType, parent, name, addSuffixIfDuplicate, out duplicateFound, out error, siblingNamesFromLrsDB);
        }

        /// <summary>
        /// Gets a legal name for an item, truncated to the maximal length and, if requested, made unique among its siblings by a numeric suffix.
        /// </summary>
        public virtual string GetLegalNameForItem(Type itemType, CompositeInfoItem parent, string name, bool addSuffixIfDuplicate, out bool duplicateFound, out string error, List<string> siblingNamesFromLrsDB = null)
        {
            error = null;
            duplicateFound = false;

            int maxLength = GetMaxNameLen(itemType, parent);
            // The name is cut to the maximal length from GetMaxNameLen. A name that is too long
            // returns at once with an error and is never checked for duplicates.
            string truncatedName = name.Substring(0, Math.Min(name.Length, maxLength));
            if (name.Length > maxLength)
            {
                error = "Name cannot exceeds " + maxLength.ToString() + " characters";
                return truncatedName;
            }

            string legalName = truncatedName;
            int suffix = 1;
            bool found;
            ICollection siblings;
            // Root items have no parent, so their siblings are the other roots.
            if (parent == null)
                siblings = Roots;
            else
                siblings = parent.Children;

            // Every time a suffix is applied the scan starts over, because the suffixed name may
            // itself match another sibling. For example, "Doc", "Doc1" and "Doc2" turn a new "Doc"
            // into "Doc3".
            do
            {
                found = false;
                foreach (object sibling in siblings)
                {
                    if (((InfoItem)sibling).Name == legalName)
                    {
                        found = true;
                        duplicateFound = true;
                        // Without suffixing the first match only flags the duplicate, and the
                        // original name is returned.
                        if (!addSuffixIfDuplicate)
                            break;

                        // The suffix replaces the tail when the name would not fit. For example,
                        // with a maximum of 8, "Document" and suffix 1 give "Documen1", and
                        // "Report" and suffix 10 give "Report10".
                        int suffixLength = suffix.ToString().Length;
                        if (truncatedName.Length + suffixLength <= maxLength)
                            legalName = truncatedName;
                        else
                            legalName = truncatedName.Substring(0, maxLength - suffixLength);
                        legalName += suffix.ToString();
                        suffix++;
                        break;
                    }
                }
            } while (found & addSuffixIfDuplicate);

            // The duplicate error is reported even when a suffixed unique name is returned.
            if (duplicateFound)
                error = "Duplicate name found";

            return legalName;
        }

        #endregion
        #region RemoveProperty
        public void RemoveProperty(PropertyItem property)
        {
            if (property == null)
                throw new ArgumentNullException("property");
            // The property's set must belong to this store.
            if (property.InfoItemPropertySet.InfoStore != this)
                throw new ArgumentException("Trying to remove a property from a property set of a different InfoStore", "property");

            // The property is removed from its set before item values are cleared.
            ConcreteRemoveProperty(property);

            // Remove Property from all composite items
            IEnumerable<CompositeInfoItem> allCompositeItems = (this.AllItems ?? Enumerable.Empty<InfoItem>()).OfType<CompositeInfoItem>();
            foreach (CompositeInfoItem composite in allCompositeItems)
            {
                // Loop child property sets
                if (composite.ChildrenPropertySets[0] == property.InfoItemPropertySet)
                {
                    // Remove Properties form All Versions
                    foreach (InfoItem item in composite)
                    {
                        if (!item.IsDeleted && item.Properties[property.InfoItemProperty] != null)
                        {
                            item.Properties.Remove(property.InfoItemProperty);
                            OnItemModified(this, new InfoItemModifiedEventArgs(item, property.Name));
                        }
                    }
                }
            }
        }


        protected virtual void ConcreteRemoveProperty(PropertyItem property)
        {
            property.InfoItemProperty.InfoItemPropertySet.Remove(property.InfoItemProperty);
        }
        #endregion

        #region Modifications (Rename/Remove and such)

        protected virtual PropertyType[] SupportedTypes
        {
            get
            {
                // PropertyType.Note appears twice, which has no effect on membership checks.
                return new PropertyType[] { PropertyType.Boolean, PropertyType.Counter, PropertyType.Currency, PropertyType.DateTime, PropertyType.DateOnly, PropertyType.FloatingPoint,
                    PropertyType.LongText, PropertyType.Note, PropertyType.Number, PropertyType.Text, PropertyType.ShortText, PropertyType.Note, PropertyType.Choice, PropertyType.MultipleChoice,
                    PropertyType.User,PropertyType.UserMulti,PropertyType.HyperLink,PropertyType.Lookup,PropertyType.LookUpMulti ,PropertyType.OutcomeChoice};
            }
        }
        public virtual bool AllowMultiUserProperties
        {
            get { return false; }
        }
        public virtual PropertyType[] SupportedTypesForUpdate
        {
            get
            {
                return SupportedTypes;
            }
        }

        /// <summary>
        /// Gets the RenameItemCommand object.
        /// </summary>
        /// <param name="item">Item to rename.</param>
        /// <param name="newName">The name of the new item.</param>
        /// <returns>The appropriate RenameItemCommand object.</returns>
        public virtual InfoItemCommand GetRenameItemCommand(InfoItem item, string newName)
        {
            throw new NotSupportedException("RenameItemCommand");
        }
        #region RemoveItem

        public virtual void RenameItem(InfoItem item, string newName)
        {
            PreRenameItem(item, newName);
            item.Name = newName;
            item.UpdateItemUrl();
        }

        protected void PreRenameItem(InfoItem item, string newName)
        {
            if (item == null)
                throw new ArgumentNullException("item");
            // Only trailing spaces are trimmed. A name equal to the display name returns without
            // the rename checks.
            newName = newName.TrimEnd();
            if (newName.Length == 0)
                throw new ArgumentException("New name cannot be an empty string.", "newName");
            if (newName == item.DisplayName)
                return;

            if (!CanRenameItem(item, newName))
                throw new DEException(StringResourceManager.Instance.FormatStringWithArgs(DE2.Common.StringResource.Strings.ErrCannotRenameItem, item.Url));
        }

        /// <summary>
        /// Remove an item from the InfoStore
        /// </summary>
        /// <param name="items"> An item to remove. </param>
        public virtual void RemoveItem(InfoItem item)
        {
            RemoveItem(new InfoItemCollection(item));
        }

        /// <summary>
        /// Remove an item from the InfoStore
        /// </summary>
        /// <param name="items">A list of items to remove.</param>
        public virtual void RemoveItem(InfoItemCollection items)
        {
            // The first item must be set. The modification check is skipped when the first item is
            // a root, so roots can be removed from stores that allow no modifications.
            if ((items == null) || (items.Count == 0) || (items[0] == null))
                throw new ArgumentNullException("items");

            if (!(items[0] is IRootCompositeInfoItem) && (!AllowsModifications))
                throw new InvalidOperationException(StringResourceManager.Instance[DE2.Common.StringResource.Strings.ErrModificationsNotSupported]);

            foreach (InfoItem item in items)
            {
                // Default security group caches are cleared for target items before anything is
                // removed.
                if (item.InfoStore.Location == InfoStoreLocation.Target)
                {
                    if (item.InfoStore.InfoStoreSecurity != null)
                        item.InfoStore.InfoStoreSecurity.ClearDefaultSecurityGroupsCaching(item);
                }
            }
            RemoveItemChecking(items, true,null);
        }

        private void RemoveItemChecking(IList<InfoItem> items, bool checkCanRemove, List<InfoItem> handledItems)
        {
            if ((items == null) || (items.Count == 0) || (items[0] == null))
                throw new ArgumentNullException("items");

            if (handledItems == null)
                handledItems = new List<InfoItem>();

            foreach (InfoItem item in items)
            {
                // handledItems is shared through the recursion so an item reached twice, through
                // recursion or as a version, is removed once.
                if (handledItems.Contains(item))
                    continue;

                // Items already detached from their parent are skipped.
                if (item.Parent!=null && !item.Parent.Children.Contains(item))
                    continue;

                // Children are removed before their parent and are not checked with CanRemoveItem.
                // Only the top-level items are checked.
                if ((item is CompositeInfoItem) && ((CompositeInfoItem)item).ChildCount>0)
                    RemoveItemChecking(new InfoItemCollection(((CompositeInfoItem)item).Children), false, handledItems);

                // The error message always names the first item of the list, not the one that
                // failed.
                if (checkCanRemove && !CanRemoveItem(item))
                    throw new DEException(StringResourceManager.Instance.FormatStringWithArgs(DE2.Common.StringResource.Strings.ErrCannotDeleteItem, items[0].Url));

                // Every version of the item is removed, including the item itself as it appears in
                // its Versions.
                foreach (InfoItem version in item.Versions)
                    ConcreteRemoveItem(version,handledItems);

                handledItems.Add(item);
            }
        }
        #endregion


        /// <summary>
        /// Check whether the item can be renamed.
        /// </summary>
        /// <param name="item">Item to check.</param>
        /// <returns><see langword="true"/> if the item can be deleted, <see langword="false"/> otherwise.</returns>
        /// <remarks>Most InfoStoreses do not allow such modifications.</remarks>
        public bool CanRenameItem(InfoItem item)
        {
            string reason;
            return CanRenameItem(item, out reason);
        }

        protected virtual bool CanRenameItem(InfoItem item, out string reason)
        {
            if (item == null)
                throw new ArgumentNullException("item");

            if (item.InfoStore != this)
                throw new ArgumentException("Trying to rename an item from a different InfoStore", "item");

            reason = null;

            if (!AllowsModifications)
            {
                reason = "Cannot rename items in a read-only store";
                return false;
            }

            if (item.IsBroken)
            {
                reason = "Cannot rename 'broken' items";
                return false;
            }

            return true;
        }

        /// <summary>
        /// Check whether the item can be renamed to the new name.
        /// </summary>
        /// <param name="item">Item to check.</param>
        /// <param name="newName">New name for the item.</param>
        /// <returns><see langword="true"/> if the item can be deleted, <see langword="false"/> otherwise.</returns>
        /// <remarks>Most InfoStoreses do not allow such modifications.</remarks>
        public bool CanRenameItem(InfoItem item, string newName)
        {
            string reason;
            return CanRenameItem(item, newName, out reason);
        }

        public virtual bool CanRenameItem(InfoItem item, string newName, out string reason)
        {
            reason = null;

            // Renaming to the same name is refused without a reason. The comparison is ordinal and
            // case-sensitive.
            if (string.Compare(item.Name, newName) == 0)
            {
                return false;
            }

            if (!CanRenameItem(item))
            {
                reason = "Cannot rename item";
                return false;
            }

            if (newName == null)
                throw new ArgumentNullException("newName");

            // A name with leading or trailing spaces throws instead of returning false.
            if (newName != newName.Trim())
                throw new ArgumentException("Name cannot be different only in spaces", "newName");

            return IsValidName(item, newName, out reason);
        }

        protected virtual bool IsValidName(InfoItem item, string newName, out string reason)
        {
            // Check if collision with existing item name
            if (item.Parent != null && item.Parent[newName] != null && item.Parent[newName] != item && item.Parent[newName].LastVersion != item.LastVersion)
            {
                reason = "Duplicate file name in list";
                return false;
            }

            bool duplicateFound;
            // Duplicate suffixing is off, so any change to the name means it is too long or taken.
            // The reason set by GetLegalNameForItem is kept.
            string legalName = this.GetLegalNameForItem(item.GetType(), item.Parent, newName, false, out duplicateFound, out reason, null);
            if (legalName != newName)
                return false;

            // Check for invalid characters.
            return IsValidName(item.GetType(), newName, out reason);
        }

        /// <summary>
        /// Check whether an item of a given type can be named newName.
        /// </summary>
        /// <param name="itemType">Item type.</param>
        /// <param name="newName">New name for the item.</param>
        /// <returns><see langword="true"/> if such an item can be named that, <see langword="false"/> otherwise.</returns>
        public virtual bool IsValidName(Type itemType, string newName)
        {
            string reason;
            return IsValidName(itemType, newName, out reason);
        }

        protected virtual bool IsValidName(Type itemType, string newName, out string reason)
        {
            reason = null;
            if (!Validation.IsValidFileName(newName))
            {
                reason = "Invalid file name";
                return false;
            }
            return true;
        }

        /// <summary>
        /// Check whether the item can be deleted.
        /// </summary>
        /// <param name="item">Item to check.</param>
        /// <returns><see langword="true"/> if the item can be deleted, <see langword="false"/> otherwise.</returns>
        /// <remarks>Most InfoStoreses do not allow such modifications.</remarks>
        public virtual bool CanRemoveItem(InfoItem item)
        {
            return CanRemoveItems(new InfoItemCollection(item));
        }

        /// <summary>
        /// Check whether the specified items can be deleted.
        /// </summary>
        /// <param name="items">Collection of items to check.</param>
        /// <returns><see langword="true"/> if all the items can be deleted, <see langword="false"/> otherwise.</returns>
        /// <remarks>Most InfoStoreses do not allow such modifications.</remarks>
        public virtual bool CanRemoveItems(InfoItemCollection items)
        {
            InfoItemCollection removableItems = RemovableItems(items);
            // RemovableItems may return a subset or null. All items must be removable.
            return removableItems != null && removableItems.Count == items.Count;
        }

        public virtual InfoItemCollection RemovableItems(InfoItemCollection items)
        {
            return AllowsModifications ? items : null;
        }
        #endregion

        #region Status

        internal void StartLoading() { _isLoading = true; }
        internal void EndLoading() { _isLoading = false; }
        public virtual bool IsLoading { get { return _isLoading; } }

        internal void StartSaving() { _isSaving = true; }
        internal void EndSaving() { _isSaving = false; }
        public virtual bool IsSaving { get { return _isSaving; } }

        public void StartReading()
        {
            _isReading = true;
            ConcreteStartReading();
        }

        protected virtual void ConcreteStartReading()
        {
            // Don't need to check whether the InfoStore is loading because it also tells us to set IsReading to true on LoadCommand+ReadCommand
            if (!_isReading)
                throw new DEUnexpectedException("Trying to read when InfoStore is not in the Reading state.");

            // A refresh keeps the existing property sets and roots and updates them in place. A
            // full read rebuilds them.
            if (!_isRefreshing)
            {
                ClearPropertySets();
                CreatePropertySets();
                // This is a while loop rather than foreach because RemoveRoot removes from _roots.
                // Derived RemoveRoot must shrink the list or this never ends.
                while (_roots.Count > 0)
                    RemoveRoot((IRootCompositeInfoItem)_roots[0]);
            }
        }

        public void EndReading() { _isReading = false; }
        public virtual bool IsReading { get { return _isReading; } }

        internal void StartRefreshing()
        {
            // The refreshing flag must be set before StartReading, so ConcreteStartReading sees it
            // and keeps the current contents.
            _isRefreshing = true;
            StartReading();
        }
        internal void EndRefreshing()
        {
            // Reading ends before the refresh flag is cleared, the reverse order of
            // StartRefreshing.
            EndReading();
            _isRefreshing = false;
        }
        public bool IsRefreshing { get { return _isRefreshing; } }

        internal void StartCommiting()
        {
            _isCommitting = true;
            // The change flag stays set until ResetCommitState, so a caller can notice that a
            // commit happened even after it ended.
            _isCommitStateChanged = true;
        }
        public bool HasCommitStateChanged { get { return _isCommitStateChanged; } }
        public void ResetCommitState() { _isCommitStateChanged = false; }
        internal void EndCommiting() { _isCommitting = false; }

        internal void StartDisconnecting() { _isDisconnecting = true; }
        internal void EndDisconnecting() { _isDisconnecting = false; }
        public virtual bool IsCommitting { get { return _isCommitting; } }
        public bool IsDisconnecting { get { return _isDisconnecting; } }

        internal void StartDeploying() { _isDeploying = true; }
        internal void EndDeploying() { _isDeploying = false; }
        public virtual bool IsDeploying { get { return _isDeploying; } }

        public void StartManagingSecurity() { _isManagingSecurity = true; }
        public void EndManagingSecurity() { _isManagingSecurity = false; }
        public bool IsManagingSecurity { get { return _isManagingSecurity; } }

        public bool IsReady
        {
            get
            {
                // While deploying, the store still counts as ready for the deploy command running
                // on this thread.
                bool isDeployCommand = CommandManager.ThreadCommand is IDeployCommand;

                if (IsCommitting || IsRefreshing || IsManagingSecurity ||
                    ((IsDeploying) && (!isDeployCommand)) ||
                    (_infoProject != null && _infoProject.IsBackingUp))
                    return false;
                return true;
            }
        }
        #endregion

        #region Resolve Broken Multiple Choice
        public virtual bool ItemExists(InfoItem item)
        {
            return (item.DeploySource != null);
        }

        public void SetIllegalPropertyListValue(InfoItem item, InfoItemProperty infoItemProperty, object value)
        {
            if (!IsReading && !IsLoading)
                throw new DEUnexpectedDbOperationException();

            if (infoItemProperty.PropertyType != PropertyType.Choice && infoItemProperty.PropertyType != PropertyType.MultipleChoice &&
                infoItemProperty.PropertyType != PropertyType.OutcomeChoice && infoItemProperty.PropertyType != PropertyType.Lookup &&
                infoItemProperty.PropertyType != PropertyType.LookUpMulti && infoItemProperty.PropertyType != PropertyType.UserMulti)
                throw new DEUnexpectedDbOperationException("Cannot set property choices for a non-choice property.");

            List<string> addedTempChoices = new List<string>();

            // An empty array is logged and skipped, and no value is set.
            if (value is Array && ((Array)value).Length == 0)
            {
                Log.WriteLine(LogLevel.Warning, InfoStore.ConversionErrorLogName, "Skipping SetIllegalPropertyListValue for item: {0}, Property: {1}. the value is an empty array", item.Url, infoItemProperty.DisplayName);
                return;
            }

            // A scalar is wrapped as a one-element string array. Array values are later cast to
            // string[], so other array types would throw.
            object values = (value is Array ? value : new string[] { value.ToString() });

            // Save List Values of the property.
            // We could have used item.SetPropertyValue to add the value to the list values but it will cause unnecessary calls to the SourceItemChoices that is time consuming.
            // This way we create a temp collection and at the end we remove from the property.ListValues the temp choices until we reach it to the same choices as we entered to this function with.
            bool tempListValues = infoItemProperty.ListValues == null;
            if (tempListValues)
                infoItemProperty.ListValues = new List<string>();

            if (infoItemProperty.ListValues != null)
            {
                foreach (string v in (string[])values)
                {
                    // Only values not already listed are added, and only those are removed
                    // afterwards, so the original choices are left as they were.
                    if (infoItemProperty.ListValues.IndexOf(v) == -1)
                    {
                        infoItemProperty.ListValues.Add(v);
                        addedTempChoices.Add(v);
                    }
                }
            }

            // Single-value types get just the first element, or null for an empty array.
            if (infoItemProperty.PropertyType == PropertyType.Choice || infoItemProperty.PropertyType == PropertyType.Lookup || infoItemProperty.PropertyType == PropertyType.OutcomeChoice)
                values = (((string[])values).Length != 0 ? ((string[])values)[0] : null);

            item.SetPropertyValue(infoItemProperty, values, true, false);

            // Shrink the ListValues back to their original size
            foreach (string v in addedTempChoices)
                if (infoItemProperty.ListValues.Contains(v))
                    infoItemProperty.ListValues.Remove(v);

            if (tempListValues)
                infoItemProperty.ListValues = null;

            // The warning is logged after the value is stored, for every value set through this
            // path.
            Log.WriteLine(LogLevel.Warning, InfoStore.ConversionErrorLogName, "Error converting item's property value. Item: '{0}', Property: '{1}', Value: '{2}'.\nThe value is not a part of the property's list values.", item.Url, infoItemProperty.DisplayName, value.ToString());
        }
        #endregion

        #region CreateVisual/DBHandler

        public virtual InfoStoreVisualManager CreateVisualManager()
        {
            return null;
        }

        public virtual InfoStoreDbHandler CreateDbHandler()
        {
            return null;
        }

        public virtual InfoStoreSourceHandler CreateSourceHandler()
        {
            return null;
        }
        #endregion


        #region Open/Close InfoStore

        internal void SetInfoProject(InfoProject infoProject)
        {
            if (infoProject == null)
                throw new ArgumentNullException("infoProject");

            // Moving to another project unhooks the old project's event first, so removals are not
            // handled twice.
            if (_infoProject != null)
            {
                _infoProject.InfoStoreRemoved -= OnInfoStoreRemoved;
            }

            _infoProject = infoProject;
            _infoProject.InfoStoreRemoved += OnInfoStoreRemoved;
        }

        internal void CloseStore()
        {
            ConcreteCloseStore();
        }
        protected virtual void ConcreteCloseStore()
        {
            // Roots stay in _roots. Only their event handlers are detached.
            foreach (CompositeInfoItem root in _roots)
                UnregisterRootItem(root);

            if (_propertySets != null)
            {
                try
                {
                    _propertySetsRWLock.AcquireOrUpgradeToWriterLock(-1);
                    foreach (InfoItemPropertySet propertySet in _propertySets)
                    {
                        // Properties are removed before the handlers are detached, so their
                        // removal events still reach this store.
                        propertySet.RemoveAllProperties();
                        propertySet.PropertyAdded -= OnPropertyAdded;
                        propertySet.PropertyModified -= OnPropertyModified;
                        propertySet.PropertyRemoved -= OnPropertyRemoved;
                        propertySet.Modified -= OnPropertySetModified;
                    }
                    _propertySets.Clear();
                    // After this _propertySets is null, and members that read it must not be used
                    // on a closed store.
                    _propertySets = null;
                }
                finally
                {
                    _propertySetsRWLock.ReleaseReaderLock();
                }
            }

            if (_infoProject != null)
            {
                _infoProject.InfoStoreRemoved -= OnInfoStoreRemoved;
                _infoProject = null;
            }

            if (_infoStoreSecurity != null)
            {
                _infoStoreSecurity.DisposeEvents();
                _infoStoreSecurity.Dispose();
                _infoStoreSecurity = null;
            }

        }
        private void OnInfoStoreRemoved(object sender, InfoStoreEventArgs e)
        {
            // A store only unhooks itself when it is the one being removed.
            if (this == e.InfoStore)
            {
                _infoProject.InfoStoreRemoved -= OnInfoStoreRemoved;
            }

            // A target store drops the mappings and security traces that refer to any removed
            // store.
            if (this.Location == InfoStoreLocation.Target)
            {
                RemoveTracesOfTargetStore(e.InfoStore);
            }
        }
        #endregion
        #region TraceOfTargetStore
        private void RemoveTracesOfTargetStore(InfoStore removedInfoStore)
        {
            foreach (PropertyMapping mapper in Mappers)
            {
                // Mappers is a copy, so removing inside the loop is allowed.
                if (mapper.SourceSet.InfoStore == removedInfoStore)
                    RemovePropertiesMapper(mapper);
            }

            if (this.InfoStoreSecurity != null)
            {
                this.InfoStoreSecurity.RemoveTracesOfSecurityStore(removedInfoStore.InfoStoreSecurity);
            }
        }
        #endregion


        public InfoProject InfoProject
        {
            get { return _infoProject; }
        }


        /// <summary>
        /// The number of items in the InfoStore.
        /// </summary>
        protected int NumItems
        {
            get
            {
                return _roots.AsParallel().Sum(root => root.NumDescendants);
            }
        }

        /// <summary>
        /// Indicates whether we should enable/disable the Metadata Editor button. i.e. the user cannot open the
        /// metadata editor if there are no items (files/folders) in the RootFolder.
        /// Must return =<code>true</code> if InfoStore has unbroken and undeleted items
        /// </summary>
        public virtual bool EnableMetaDataEditor
        {
            get
            {
                // The fallback lets the editor open when there are no item descendants but some
                // folder is neither broken nor deleted.
                if (NumItems > 0)
                    return true;
                // Check if there is an item in the infostore
                return _roots.AsParallel().Any(root => root.AllCompositeDescendants.AsParallel().Any(composite => !composite.IsBroken && !composite.IsDeleted));
            }
        }

        public bool IsSavedToDb { get { return _isSavedToDb; } }

        public virtual bool CanUpdateMetadata
        {
            get { return false; }
        }

        public virtual bool CanUpdateSecurity
        {
            get { return false; }
        }

        #region PropertySet Methods

        /// <summary>
        /// Rename a property set so that it does not conflict with other property sets.
        /// </summary>
        /// <param name="target">A property set to rename.</param>
        /// <param name="newName">New name of the property set.</param>
        /// <remarks>If item contains versions, versions will be renamed too.</remarks>
        public void RenamePropertySet(InfoItemPropertySet propertySet, string newName)
        {
            if (newName == null)
                throw new ArgumentNullException("newName");

            // Names are trimmed fully before the empty and duplicate checks, and the check ignores
            // the set being renamed.
            newName = newName.Trim();
            if (newName.Length == 0)
                throw new ArgumentException("New name cannot be an empty string.", "newName");

            if (PropertySets.AsParallel().Any(otherPropertySet => (otherPropertySet != propertySet) && (otherPropertySet.Name == newName)))
                throw new ArgumentException("Another proeprty set already exist with this name", "newName");

            propertySet.SetName(newName);
        }

        /// <summary>
        /// Rename a property so that it does not conflict with other properties.
        /// </summary>
        /// <param name="property">A property to rename.</param>
        /// <param name="newName">New name of the property.</param>
        /// <remarks>If item contains a version, the property will be renamed to the version as well.</remarks>
        public virtual void RenameProperty(InfoItemProperty property, string newName)
        {
            if (newName == null)
                throw new ArgumentNullException("newName");

            // An empty name after trimming is not rejected here.
            newName = newName.Trim();

            foreach (InfoItemProperty p in property.InfoItemPropertySet)
            {
                if ((p != property) && (p.Name == newName))
                    throw new ArgumentException("A property with the same name already exist.", "newName");
            }

            property.SetName(newName);
        }
        /// <summary>
        /// Creates an empty new PropertySet
        /// </summary>
        /// <param name="name">Name of the new PropertySet</param>
        /// <param name="description">Description of the new PropertySet</param>
        /// <param name="infoStore">Infostore assigned to the new PropertySet</param>
        /// <param name="compositeType">CompositeType assigned to the new PropertySet</param>
        /// <returns>new empty property set. returns null if the propertyset not supported.</returns>
        public virtual InfoItemPropertySet CreateMinimalPropertySet(string name, string description, InfoStore infoStore, int compositeType)
        {
            throw new NotImplementedException("CreateMinimalPropertySet");
        }
        /// <summary>
        /// Returns composite type name if the InfoStore has a composite property set
        /// </summary>
        /// <param name="compositeType">CompositeType</param>
        /// <returns>return the Name of the composite type; returns an empty string by default</returns>
        public virtual string PropertySetTypeName(int compositeType)
        {
            return "";
        }
        /// <summary>
        /// Generates a new unique PropertySet name for a new PropertySet
        /// </summary>
        /// <param name="compositeType">CompositeType of the PropertySet</param>
        /// <returns>A unique PropertySet name for a new PropertySet according to CompositeType. ex: "Metadata Property Set", "SharePoint Folder Properties (2003)" </returns>
        public virtual string NewPropertySetName(int compositeType)
        {
            return NewPropertySetName(compositeType, false);
        }

        public virtual string ItemIdPropertyName
        {
            get { return ""; }
        }

        /// <summary>
        /// Generates a new unique PropertySet name for a new PropertySet
        /// </summary>
        /// <param name="compositeType">CompositeType of the PropertySet</param>
        /// <param name="isForTemplate">Is the PropertySet a TemplatePropertySet</param>
        /// <returns>A unique PropertySet name for a new PropertySet according to CompositeType. ex: "Metadata Property Set", "SharePoint Folder Properties (2003)" </returns>
        public virtual string NewPropertySetName(int compositeType, bool isForTemplate)
        {

            string baseName;
            int count = 0;
            InfoItemPropertySetCollection properySets = this.PropertySets;
            // The first free name is used, for example "System Property Set", then "System
            // Property Set 1", then "System Property Set 2". Templates add " (Template property
            // set)" before the lookup.
            do
            {
                baseName = count == 0 ? "System Property Set" : "System Property Set " + count;

                if (isForTemplate)
                    baseName = baseName + " (Template property set)";

                count++;
            } while (properySets[baseName] != null);

            return baseName;
        }
        #endregion

        /// <summary>
        /// Gets the URL separator for the specific info stores.  This is used by the
        /// locationbar when URLs are typed in the url.  Since some sources do not simply
        /// support navigating via File URLs, we need to have an overridable URL separator so
        /// that we can replace the separator appropriately.
        /// </summary>
        public virtual char UrlSeparator
        {
            get { return '/'; }
        }

        /// <summary>
        /// All the items that this InfoStore has info about.
        ///  </summary>
        public IEnumerable<InfoItem> AllItems
        {
            get
            {
                // Returns null, not an empty sequence, when there are no roots, so callers must
                // check for null.
                return _roots.Count > 0 ? _roots.AsParallel().SelectMany(root => root.AllDescendants) : null;
            }
        }

        private InfoStoreType _infoStoreType;
        public virtual InfoStoreType InfoStoreType
        {
            get { return _infoStoreType; }
            set { _infoStoreType = value; }
        }

        public virtual InfoItem this[string url]
        {
            get { return null;}
        }

        /// <summary>
        /// Gets the first version of the item with that Url and the version specified.
        /// </summary>
        /// <param name="url"></param>
        /// <param name="version"></param>
        public InfoItem GetItemByUrlAndVersion(string url, string version)
        {
            // An empty version string is treated as null, so it matches items with no version.
            if (version != null && version.Length == 0)
                version = null;

            // The search starts at the latest version for the URL and walks back through earlier
            // versions.
            for (InfoItem item = this[url]; item != null; item = item.PrevVersion)
                if (item.Version == version || (String.IsNullOrEmpty(item.Version) && String.IsNullOrEmpty(version)))
                    return item;

            return null;
        }

        /// <summary>
        /// Checks if item is the approved version
        /// </summary>
        /// <remarks>
        /// In SPS item versions are created accodring to item status. Versions with same status might exsists on the list. 
        /// This methods lets us determine which version is the one we treat as approved
        /// </remarks>
        public virtual bool IsApprovedVersion(InfoItem item)
        {
            try
            {
                // Only SPS2003 items are checked. Any failure reading "Status", such as a missing
                // value, makes the item count as approved.
                if (item.InfoStore.InfoStoreType == Talnelio.DE2.BusinessLogic.InfoStoreType.SPS2003)
                {
                    if (item.Properties.GetPropertyValueByDisplayName("Status").ToString() == "Approved")
                        return true;
                    else
                        return false;
                }
            }
            catch { }
            return true;
        }

        public bool PropertySetIsUsed(InfoItemPropertySet propertySet)
        {
            // Deleted or broken composites and their subtrees are ignored.
            return _roots.AsParallel().Any(composite => PropertySetIsUsedInComposite(propertySet, composite));
        }

        public virtual bool PropertyIsReadOnly(InfoItemCollection items, InfoItemProperty prop)
        {
            return false;
        }

        private static bool PropertySetIsUsedInComposite(InfoItemPropertySet propertySet, CompositeInfoItem composite)
        {
            if (!composite.IsDeleted && !composite.IsBroken)
            {
                if (composite.PropertySet == propertySet)
                    return true;

                if ((composite.ChildrenPropertySets.Count > 0) && composite.ChildrenPropertySets.Any(propertySetInUse => propertySetInUse == propertySet))
                    return true;

                return composite.OfType<CompositeInfoItem>().AsParallel().Any(item => PropertySetIsUsedInComposite(propertySet, item));
            }

            return false;
        }

        /// <summary>
        /// This method updates the propertyset in all the composite items
        /// When the propertyset of the property set is changed this function is used 
        /// to replace the composite item's property set by using removals and additions
        /// Not to be confused with InfoItemPropertySet.UpdatePropertySet
        /// </summary>
        /// <param name="propertySet"></param>
        /// <param name="newProperties"></param>
        public virtual void UpdatePropertySetInAllComposites(InfoItemPropertySet propertySet,List<InfoItemProperty> newProperties)
        {
        }

        public virtual bool DuplicateFileCheckIsCaseSensitive
        {
            get { return false; }
        }

        public virtual string FixUrl(string url)
        {
            return url;
        }

        public virtual void CallGCCollect()
        {
            //No GC calls for other infostore
        }
        #endregion // Properties (public)
        #region New Methods
        /// <summary>
        /// Creates a new property set (or uses a previous one if possible) with the specified properties at the given composite level and returns it.
        /// </summary>
        /// <param name="properties">The property collection.</param>
        /// <param name="compositeType">The composite level.</param>
        /// <returns></returns>
        public InfoItemPropertySet CreatePropertySet(IEnumerable<InfoItemProperty> properties, int compositeType)
        {
            return CreatePropertySet(properties, false, compositeType, string.Empty);
        }

        /// <summary>
        /// Creates a new property set (or uses a previous one if possible) with the specified properties  at the specified composite level and returns it.
        /// </summary>
        /// <param name="properties">The property collection.</param>
        /// <param name="compositeType">The composite level.</param>
        /// <returns></returns>
        public InfoItemPropertySet CreatePropertySet(IEnumerable<InfoItemProperty> properties, bool isHidden, int compositeType)
        {
            return CreatePropertySet(properties, isHidden, compositeType, false, string.Empty);
        }

        /// <summary>
        /// Creates a new property set (or uses a previous one if possible) with the specified properties at the given composite level and returns it.
        /// </summary>
        /// <param name="properties">The property collection.</param>
        /// <param name="compositeType">The composite level.</param>
        /// <param name="mustReturnNewPropertySet">Specify wether the returned property set MUST be a new one. Use this for loaders that load 
        /// item from database and assume they get a new property set "from here".</param>
        /// <returns></returns>
        public InfoItemPropertySet CreatePropertySet(IEnumerable<InfoItemProperty> properties, bool isHidden, int compositeType, bool mustReturnNewPropertySet)
        {
            return CreatePropertySet(properties, isHidden, compositeType, false, mustReturnNewPropertySet, string.Empty);
        }

        /// <summary>
        /// Creates a new property set (or uses a previous one if possible) with the specified properties at the given composite level and returns it.
        /// </summary>
        /// <param name="properties">The property collection.</param>
        /// <param name="compositeType">The composite level.</param>
        /// <param name="mustReturnNewPropertySet">Specify wether the returned property set MUST be a new one. Use this for loaders that load 
        /// item from database and assume they get a new property set "from here".</param>
        /// <returns></returns>
        public InfoItemPropertySet CreatePropertySet(IEnumerable<InfoItemProperty> properties, bool isHidden, int compositeType, bool isForTemplate, bool mustReturnNewPropertySet)
        {
            return CreatePropertySet(properties, isHidden, compositeType, isForTemplate, mustReturnNewPropertySet, string.Empty);
        }

        public InfoItemPropertySet CreatePropertySet(IEnumerable<InfoItemProperty> properties, int compositeType, string listUrl)
        {
            return CreatePropertySet(properties, false, compositeType, listUrl);
        }

        private InfoItemPropertySet CreatePropertySet(IEnumerable<InfoItemProperty> properties, bool isHidden, string listUrl)
        {
            return CreatePropertySet(properties, isHidden, PropertySetCompositeType.Default, listUrl);
        }

        private InfoItemPropertySet CreatePropertySet(IEnumerable<InfoItemProperty> properties, bool isHidden, int compositeType, string listUrl)
        {
            return CreatePropertySet(properties, isHidden, compositeType, false, listUrl);
        }

        private InfoItemPropertySet CreatePropertySet(IEnumerable<InfoItemProperty> properties, bool isHidden, int compositeType, bool mustReturnNewPropertySet, string listUrl)
        {
            return CreatePropertySet(properties, isHidden, compositeType, false, mustReturnNewPropertySet, listUrl);
        }

        public InfoItemPropertySet CreatePropertySet(IEnumerable<InfoItemProperty> properties, bool isHidden, int compositeType, bool isForTemplate, bool mustReturnNewPropertySet, string listUrl)
        {
            InfoItemPropertySet retPropertySet = null;

            try
            {
                _propertySetsRWLock.AcquireReaderLock(-1);
                {
                    string propertysetName;
                    // A list URL, when given, is used as the set name in place of a generated one.
                    if (String.IsNullOrEmpty(listUrl))
                        propertysetName = NewPropertySetName(compositeType, isForTemplate);
                    else
                        propertysetName = listUrl;

                    // In delta migration an existing set with the same name is reused without
                    // comparing properties.
                    if (Options.OptionDeployAsDeltaMigration && this.PropertySets.AsParallel().Any(p => p.Name == propertysetName))
                    {
                        return this.PropertySets.AsParallel().FirstOrDefault(p => p.Name == propertysetName);
                    }

                    InfoItemPropertySet propertySet = new InfoItemPropertySet(propertysetName, propertysetName, (InfoStore)null, false, false, isHidden, compositeType);

                    foreach (InfoItemProperty property in properties)
                    {
                        // Name, version, URL and open-command URL properties are never copied into
                        // a new set.
                        if ((property.Name != InfoItemProperty.NamePropertyName) && (property.Name != InfoItemProperty.VersionPropertyName) && (property.Name != InfoItemProperty.UrlPropertyName) && (property.Name != InfoItemProperty.UrlForOpenCommandPropertyName))
                        {
                            propertySet.Add(property);
                        }
                    }

                    bool continueAsNewPropertySet = false;

                    retPropertySet = propertySet;

                    // If needed, try to return an existing property-set that matches the newly-created one.
                    if (!mustReturnNewPropertySet && string.IsNullOrEmpty(listUrl))
                    {
                        // An equal existing set of the same template kind is reused unless a new
                        // set is required or a list URL was given.
                        InfoItemPropertySet pSetEqualsTo = PropertySets.AsParallel().Where(ps => ps.IsTemplate == isForTemplate).Where(ps => propertySet != ps).FirstOrDefault(propertySet.Equals);

                        if (pSetEqualsTo != null)
                        {
                            retPropertySet = pSetEqualsTo;
                            continueAsNewPropertySet = true;
                        }
                    }
                    // If we must return a new unique property-set or there are no matching previous ones, assign the new one to the InfoStore.
                    if (!continueAsNewPropertySet)
                    {
                        // The new set is attached to this store only when it is returned. An
                        // unused candidate stays without a store.
                        propertySet.InfoStore = this;
                    }
                }
            }
            finally
            {
                _propertySetsRWLock.ReleaseReaderLock();
            }

            return retPropertySet;
        }

        public virtual InfoItemProperty CreateProperty(string name, string displayName, string description, PropertyType type, bool canBeDeleted, bool canBeModified, bool canChangeValue, bool isList, List<string> listValues, bool canAddValues, bool canBeEmpty, bool builtInProperty, bool isHidden, object defaultValue)
        {
            return new InfoItemProperty(name, displayName, description, type, canBeDeleted, canBeModified, canChangeValue, isList, listValues, canAddValues, canBeEmpty, builtInProperty, isHidden, defaultValue);
        }

        /// <summary>
        /// Gets the default property pairs associated with a specific <see cref="PropertyMapping"/>
        /// </summary>
        /// <param name="propertyMapping">Specific <see cref="PropertyMapping"/></param>
        /// <returns>Default Property Pairs</returns>
        public IEnumerable<PropertyPair> GetDefaultPropertyPairs(PropertyMapping propertyMapping)
        {
            return GetDefaultPropertyPairs(propertyMapping.SourceSet, propertyMapping.TargetSet);
        }

        /// <summary>
        /// Gets the default property pairs between specified <see cref="InfoItemPropertySet"/>
        /// </summary>
        /// <param name="sourceSet"></param>
        /// <param name="targetSet"></param>
        /// <returns></returns>
        public virtual IEnumerable<PropertyPair> GetDefaultPropertyPairs(InfoItemPropertySet sourceSet, InfoItemPropertySet targetSet)
        {
            // Default pairs are built only between sets of the same store. Otherwise the result is
            // empty.
            if (sourceSet.InfoStore != targetSet.InfoStore)
                return EmptyArray<PropertyPair>.Instance;

            List<PropertyPair> pairs = new List<PropertyPair>();

            // Only for source properties that aren't hidden
            foreach (InfoItemProperty source in sourceSet)
            {
                if (!source.IsHidden)
                {
                    InfoItemProperty target = targetSet[source.Name];

                    // If targetSet contains a property with the same name
                    if (target != null)
                    {
                        // check all things that make this mapping legal
                        if (target.BuiltInProperty && PropertyMapping.IsLegalMapping(source, target))
                            pairs.Add(new PropertyPair(source, target));
                    }
                }
            }
            return pairs;
        }

        /// <summary>
        /// Creates a default <see cref="PropertyMapping"/> between the specified property-sets
        /// </summary>
        /// <param name="sourceSet"></param>
        /// <param name="targetSet"></param>
        /// <returns>Default Property Mapping</returns>
        public PropertyMapping CreateDefaultPropertyMapping(InfoItemPropertySet sourceSet, InfoItemPropertySet targetSet)
        {
            // A stored mapping for the pair is returned as is. Otherwise a fresh, unregistered
            // default is built.
            PropertyMapping mapping = targetSet.InfoStore.GetPropertyMapper(sourceSet, targetSet);
            if (mapping != null)
                return mapping;

            IEnumerable<PropertyPair> pairs = targetSet.InfoStore.GetDefaultPropertyPairs(sourceSet, targetSet);
            mapping = new PropertyMapping(sourceSet, targetSet);
            mapping.AddRange(pairs);
            return mapping;
        }

        /// <summary>
        /// Gets the <see cref="PropertyMapping"/> associated to store
        /// </summary>
        /// <param name="sourceSet"></param>
        /// <param name="targetSet"></param>
        /// <returns><see cref="PropertyMapping"/> associated to store or null</returns>
        public PropertyMapping GetPropertyMapper(InfoItemPropertySet sourceSet, InfoItemPropertySet targetSet)
        {
            lock (_propertiesMappers)
            {
                // The lookup runs under the mappers lock so a concurrent add or remove cannot
                // change the set while it is searched.
                return _propertiesMappers.AsParallel().Where(m => m.SourceSet == sourceSet).FirstOrDefault(m => m.TargetSet == targetSet);
            }
        }

        /// <summary>
        /// Creates new PropertyValueMappers from a collection of properties only for the properties with mappers.
        /// </summary>
        /// <param name="propertyCollection"></param>
        /// <param name="newPropertySet"></param>
        public void CreateNewValueMappers(IEnumerable<InfoItemProperty> propertyCollection, InfoItemPropertySet newPropertySet)
        {
            foreach (InfoItemProperty oldProperty in propertyCollection)
            {
                // Only choice-like types have value mappings copied.
                if (oldProperty.PropertyType == PropertyType.Choice || oldProperty.PropertyType == PropertyType.MultipleChoice ||
                    oldProperty.PropertyType == PropertyType.ModStat || oldProperty.PropertyType == PropertyType.OutcomeChoice)
                {
                    InfoItemProperty newProperty = newPropertySet[oldProperty.Name];

                    if (newProperty != null)
                    {
                        PropertyValueMapping propertyValueMapping = GetPropertyValueMapping(oldProperty), newPropertyValueMapping =
                            GetPropertyValueMapping(newProperty);

                        // Value mappings are copied onto the new property only when the two
                        // mappings are different objects. Existing entries with the same key are
                        // overwritten.
                        if (propertyValueMapping != newPropertyValueMapping)
                        {
                            newPropertyValueMapping.EmptyValue = propertyValueMapping.EmptyValue;
                            newPropertyValueMapping.DefaultValue = propertyValueMapping.DefaultValue;

                            foreach (DictionaryEntry entry in propertyValueMapping)
                                newPropertyValueMapping[entry.Key] = entry.Value;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Gets the PropertyMappers for the specified targetPropertySet
        /// </summary>
        /// <param name="targetPropertySet"></param>
        /// <returns></returns>
        public IEnumerable<PropertyMapping> GetPropertySetMappers(InfoItemPropertySet targetPropertySet)
        {
            lock (_propertiesMappers)
            {
                return _propertiesMappers.AsParallel().Where(m => (m.TargetSet == targetPropertySet));
            }
        }

        #region GetBestMatch
        /// <summary>
        /// Finds the best match type for the specified <paramref name="property"/>
        /// </summary>
        /// <param name="property">Property for which we try to find the best match type</param>
        /// <returns>the <see cref="PropertyType"/></returns>
        public virtual PropertyType GetBestMatchPropertyType(InfoItemCollection sourceItems, InfoItemProperty property, out int maxTextLength)
        {
            maxTextLength = 0;
            if (Location == InfoStoreLocation.Source || Location == InfoStoreLocation.Unknown)
            {
                throw new DEUnexpectedException("infoStoreLocation");
            }
            switch (property.PropertyType)
            {
                case PropertyType.ShortText:
                    return PropertyType.Text;
                case PropertyType.LongText:
                    return PropertyType.Text;
                default:
                    return property.PropertyType;
            }
        }

        #endregion

        #region Mappings
        public IEnumerable<PropertyMapping> Mappers
        {
            get
            {
                lock (_propertiesMappers)
                {
                    return _propertiesMappers.ToList();
                }
            }
        }
        public void AddPropertiesMapper(PropertyMapping mapper)
        {
            PropertyMapping defaultMapper=CreateDefaultPropertyMapping(mapper.SourceSet, mapper.TargetSet);
            // A mapping equal to the default is not stored. An earlier stored mapping for the same
            // pair is then left in place.
            if (mapper != defaultMapper && mapper.Equals(defaultMapper))
            {
                return;//don't save the mapping on if the mapping is the same as the default
            }

            PropertyMapping oldMapper = GetPropertyMapper(mapper.SourceSet, mapper.TargetSet);
            // Only one mapping is kept per source and target pair, so a different earlier one is
            // removed and disposed first.
            if ((oldMapper != mapper) && (oldMapper != null))
                 RemovePropertiesMapper(oldMapper);

            lock (_propertiesMappers)
            {
                if (!_propertiesMappers.Contains(mapper))
                {
                    _propertiesMappers.Add(mapper);
                    mapper.Register();

                    // The handler is added only when Modified has no subscribers yet, so it is not
                    // attached twice.
                    if (mapper.Modified == null)
                        mapper.Modified += OnMapperModified;

                    RaiseMapperAdded(mapper);
                }


            }
        }
        private void RemovePropertiesMapper(PropertyMapping mapper)
        {
            lock (_propertiesMappers)
            {
                _propertiesMappers.Remove(mapper);
            }
            RaiseMapperRemoved(mapper);

            // The mapper is disposed after the removal event, so handlers can still read it.
            mapper.Dispose();
        }
        private void OnMapperModified(object sender, EventArgs e)
        {
            if (MapperModified != null)
                MapperModified(this, new InfoStoreMappingEventArgs((PropertyMapping)sender));
        }
        private void RaiseMapperAdded(PropertyMapping mapper)
        {
            if (MapperAdded != null)
                MapperAdded(this, new InfoStoreMappingEventArgs(mapper));
        }
        private void RaiseMapperRemoved(PropertyMapping mapper)
        {
            if (MapperRemoved != null)
                MapperRemoved(this, new InfoStoreMappingEventArgs(mapper));
        }
        #endregion

        #region New Property Value Mapping

        /// <summary>
        /// Gets a PropertyValueMapping based on an InfoItemProperty
        /// </summary>
        /// <param name="property"></param>
        /// <returns></returns>
        public virtual PropertyValueMapping GetPropertyValueMapping(InfoItemProperty property)
        {
            return GetPropertyValueMapping((object)property);
        }

        /// <summary>
        /// Gets a PropertyValueMapping based on a property name;
        /// </summary>
        /// <param name="propertyname"></param>
        /// <returns></returns>
        public virtual PropertyValueMapping GetPropertyValueMapping(string propertyname)
        {
            return GetPropertyValueMapping((object)propertyname);
        }

        /// <summary>
        /// Gets a PropertyValueMapping based on a property type
        /// </summary>
        /// <param name="propertytype"></param>
        /// <returns></returns>
        public virtual PropertyValueMapping GetPropertyValueMapping(PropertyType propertytype)
        {
            return GetPropertyValueMapping((object)propertytype);
        }

        /// <summary>
        /// Gets the list of Mapped Properties
        /// </summary>
        /// <returns>ArrayList of Mapped Properties</returns>
        public ArrayList GetMappedProperties()
        {
            return new ArrayList(_propertyValueMappings.Keys);
        }

        /// <summary>
        /// Check if a property value mapping exist for the specified key.
        /// </summary>
        /// <param name="key">The key associated with <see cref="PropertyValueMapping"/>.</param>
        /// <returns><see langword="true"/> if the mapping exist, otherwise <see langword="false"/>. </returns>
        protected internal bool PropertyValueMappingExist(object key)
        {
            if (key == null)
                throw new ArgumentNullException("key");

            if ((PropertyValueMapping)_propertyValueMappings[key] == null)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Gets the value mapper for the specified key.
        /// If there is no value mapper for the key a new one will be created.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <returns>The value mapper for the specified key</returns>
        protected internal PropertyValueMapping GetPropertyValueMapping(object key)
        {
            if (key == null)
                throw new ArgumentNullException("key");

            // Mappings are created on first request and stored, so this getter changes state and a
            // later PropertyValueMappingExist returns true.
            PropertyValueMapping mapping = (PropertyValueMapping)_propertyValueMappings[key];
            if (mapping == null)
            {
                mapping = new PropertyValueMapping();
                mapping.Modified += OnPropertyValueMappingModified;
                _propertyValueMappings[key] = mapping;

                // Set the default value according to sourceitems
                if (key is InfoItemProperty)
                {
                    // NOTE: The following DefaultValue and Choices shouldn't be set here.
                    // The DefaultValue and Choices should be set from InfoItemPropertySet when loading.

                    InfoItemProperty p = key as InfoItemProperty;
                    // For an array default only the first element is used. An empty array gives no
                    // default.
                    if (p.DefaultValue is Array)
                    {
                        if (((Array)p.DefaultValue).Length > 0)
                        {
                            mapping.DefaultValue = ((Array)p.DefaultValue).GetValue(0);
                        }
                        else
                        {
                            mapping.DefaultValue = null;
                        }
                    }
                    else if (p.ListValues != null && p.DefaultValue != null && !string.IsNullOrEmpty(p.DefaultValue.ToString()))
                    {
                        // A scalar default is used only for choice types and only when it is one
                        // of the list values.
                        if (p.PropertyType == PropertyType.Choice || p.PropertyType == PropertyType.MultipleChoice || p.PropertyType == PropertyType.OutcomeChoice)
                        {
                            if (p.ListValues.Contains(p.DefaultValue.ToString()))
                            {
                                mapping.DefaultValue = p.DefaultValue;
                            }
                        }
                    }

                    // Set the choices according to target items
                    if (p.ListValues != null)
                        foreach (string s in p.ListValues)
                            mapping[s] = s;
                }

                // If the has's still not a default value, set one for worst case scenario
                if (mapping.DefaultValue == null || string.IsNullOrEmpty(mapping.DefaultValue.ToString()))
                {
                    // If possible, map to the first <dev/add> value
                    if (key is InfoItemProperty && (((InfoItemProperty)key).CanAddValues))
                        mapping.DefaultValue = "{D3A98B62-323C-4130-AA18-2CA791C9E57B}";
                    // Else, map to first <empty> value
                    else if (key is InfoItemProperty && (((InfoItemProperty)key).CanBeEmpty))
                        mapping.DefaultValue = "{D3A98B62-323C-4130-AA18-2CA791C9E57A}";
                    // else invalid property mapping
                    else if (!(key is InfoItemProperty))
                        mapping.DefaultValue = "{D3A98B62-323C-4130-AA18-2CA791C9E57A}";
                }
            }
            return mapping;
        }

        /// <summary>
        /// Method should be implemeted by the concrete InfoStore that has properties of type lookup. This method should map the lookup prop value to
        /// the target with the help of the lookuptargetitem and the targetItem passed to it. This would be one of the method used by the GetItemPropertyValue
        /// </summary>
        /// <param name="lookupProp">The property of type lookup whose value is being set</param>
        /// <param name="currentTargetProp">The current property being set with the value. This is passed co that we can figure out the default mapping to field if required</param>
        /// <param name="targetItem">Target item whose value is being set</param>
        /// <param name="lookupValueMappings">This would be used in case we would need to map some lookup value prop corresponding the target lookup item value</param>
        public virtual InfoItemProperty GetRealPropValuesForLookupProperty(InfoItemProperty lookupProp, InfoItemProperty currentTargetProp, CompositeInfoItem targetItem, Dictionary<InfoItemProperty, Dictionary<string, string>> lookupValueMappings)
        {
            throw new Exception("The method or operation is not implemented.");
        }
        #endregion
        #endregion // Methods (public)

        #region Methods (protected)
        #region Event Raisers and Handles

        public void RaisePropertySetAssignedOrRemovedFromList(object sender, InfoItemPropertySetAssignedOrRemovedEventArgs e)
        {
            if (PropertySetAssignedOrRemovedFromList != null)
                PropertySetAssignedOrRemovedFromList(sender, e);
        }

        private void RaiseItemAdded(object sender, InfoItemModifiedEventArgs e)
        {
            if (InfoItemAdded != null)
                InfoItemAdded(sender, e);
        }

        protected void RaiseItemRemoved(object sender, InfoItemModifiedEventArgs e)
        {
            if (e.Item is CompositeInfoItem)
            {
                // Derived stores may suppress the set notification. When it is raised, the sender
                // is the set, not the item.
                if ((PropertySetAssignedOrRemovedFromList != null) && (ItemHasChildrenPropertySets(e.Item)))
                {
                    InfoItemPropertySet propertySet = ((CompositeInfoItem)e.Item).ChildrenPropertySets[0];
                    InfoItemPropertySetAssignedOrRemovedEventArgs args = new InfoItemPropertySetAssignedOrRemovedEventArgs(propertySet);
                    PropertySetAssignedOrRemovedFromList(propertySet, args);
                }
            }

            if (InfoItemRemoved != null)
                InfoItemRemoved(sender, e);
        }

        protected virtual bool ItemHasChildrenPropertySets(InfoItem infoItem)
        {
            return true;
        }

        private void RaiseItemModified(object sender, InfoItemModifiedEventArgs e)
        {
            if (InfoItemModified != null)
                InfoItemModified(sender, e);
        }

        private void RaiseItemDeployed(object sender, InfoItemModifiedEventArgs e)
        {
            if (InfoItemDeployed != null)
                InfoItemDeployed(sender, e);
        }

        protected void RaiseCompositeItemRemoved(object sender, InfoItemModifiedEventArgs e)
        {
            if (CompositeInfoItemRemoved != null)
                CompositeInfoItemRemoved(sender, e);
        }

        private void RaisePropertySetRemoved(object sender, InfoItemPropertySetEventArgs e)
        {
            if (PropertySetRemoved != null)
                PropertySetRemoved(sender, e);
        }

        private void OnPropertyAdded(object sender, InfoItemPropertyEventArgs e)
        {
            if (PropertyAdded != null)
                PropertyAdded(sender, e);
        }

        protected virtual void OnPropertyModified(object sender, InfoItemPropertyEventArgs e)
        {
            if (PropertyModified != null)
                PropertyModified(sender, e);
        }

        private void OnPropertyRemoved(object sender, InfoItemPropertyEventArgs e)
        {
            if (PropertyRemoved != null)
                PropertyRemoved(sender, e);
            UpdateFilterWithRemovedProperty(e.Property);
        }

        private void OnPropertySetModified(object sender, InfoItemPropertySetEventArgs e)
        {
            if (PropertySetModified != null)
                PropertySetModified(sender, e);
        }

        private void OnPropertyValueMappingModified(object sender, EventArgs e)
        {
            if (PropertyValueMappingModified != null)
                PropertyValueMappingModified(sender, e);
        }

        #endregion

        /// <summary>
        /// Call this to notify the InfoStore tha it has been disconnected from the source and target
        /// </summary>
        internal void Disconnect()
        {
            StartDisconnecting();

            // Remove Event Handlers
            InfoItemAdded = null;
            InfoItemModified = null;
            InfoItemDeployed = null;
            InfoItemRemoved = null;

            RemoveAllCommands();
            UndeployAll();

            if (StoreDisconnected != null)
                StoreDisconnected(this, EventArgs.Empty);

            EndDisconnecting();
        }

        /// <summary>
        /// Removes all commands in _commandsExecuted and _executingCommands.
        /// </summary>
        private void RemoveAllCommands()
        {
            _commandsExecuted.Clear();
            _commandsExecutedSequence.Clear();
            _commandsExecutedFailed.Clear();

            _itemCommitCommandsExecuted.Clear();
        }

        private void UndeployAll()
        {
            foreach (CompositeInfoItem item in Roots)
            {
                if (!(item is IRootCompositeInfoItem))
                    throw new DEUnexpectedException("Root item is not of a valid type.");

                UndeployItems(item);
            }
        }

        // undeploy all items within a composite item
        private static void UndeployItems(CompositeInfoItem composite)
        {
            // Children are processed in parallel and subfolders recursively, so UndeployTarget may
            // be called from several threads at once.
            Parallel.ForEach(composite.Children,item=> {
                if (item is CompositeInfoItem)
                    UndeployItems((CompositeInfoItem)item);
                foreach (InfoItem version in item.Versions)
                {
                    if (version.DeploySource != null)
                        version.DeploySource.UndeployTarget(version);
                }
            });
        }

        #region ToBeRemoved
        protected virtual bool CanCopyItem(InfoItem item)
        {
            if (!this.IsReady)
                return false;

            if (this.InfoProject != null)
            {
                if (!this.InfoProject.IsReady) return false;
            }

            // Source items that already have deploy targets cannot be copied again.
            if (item.InfoStore.Location == InfoStoreLocation.Source && item.DeployTargets != null && item.DeployTargets.Count > 0)
                return false;

            return true;
        }

        public bool CanCopyItems(IEnumerable<InfoItem> items)
        {
            return items.AsParallel().All(CanCopyItem);
        }

        public bool CanCopyItemIntoItem(InfoItem item, InfoItem target)
        {
            // Nothing can be copied into a store that is loading or reading.
            if (target.InfoStore.IsLoading || target.InfoStore.IsReading)
            {
                return false;
            }

            return item.InfoStore.CanCopyItem(item) && ((target is CompositeInfoItem) && ((CompositeInfoItem)target).CanAcceptCopyOfItem(item));
        }

        public void CopyItemsToTarget(InfoItemCollection items, InfoItem target)
        {
            ConcreteCopyItemsToTarget(items, target);

        }
        #endregion
        public void CopyItemsFromSource(InfoItemCollection source, InfoItem target)
        {
            ConcreteCopyItemsFromSource(source, target);
           
        }
        public virtual void ConcreteCopyItemsFromSource(InfoItemCollection items, InfoItem target)
        {

        }
        public virtual void ConcreteCopyItemsToTarget(InfoItemCollection items, InfoItem target)
        {
            
        }

        public virtual void ConcreteLinkItemsToTarget(InfoItemCollection items, InfoItem target)
        {

        }

        #region Command Methods

        #region ExecutedCommands

        internal void ClearCommands()
        {
            // The loop runs over a copy because RemoveCommandExecuted takes each command out of
            // the live list. Any command that is not persistent stops the clearing with an
            // exception.
            foreach (Command command in new List<Command>(_commandsExecuted))
            {
                if (!(command is IPersistentCommand))
                    throw new DEUnexpectedException("Command is not of a valid type.");
                RemoveCommandExecuted((IPersistentCommand)command);
            }
        }

        internal void AddCommandExecuted(System.Collections.Generic.IEnumerable<Command> commands)
        {
            foreach (Command command in commands)
            {
                // Only persistent commands can be recorded. A non-persistent one throws, and any
                // commands before it stay added.
                if (!(command is IPersistentCommand))
                    throw new DEUnexpectedException("Command is not of a valid type.");
                AddCommandExecuted((IPersistentCommand)command);
            }
        }
        internal void AddCommandExecuted(IPersistentCommand command)
        {
            // The list, the failed list, the sequence map and the per-item map are changed
            // together under the list lock, so a concurrent add cannot read a half-updated
            // sequence.
            lock (_commandsExecuted)
            {
                Command deleteItemCommand = (Command)command;
                _commandsExecuted.Add(deleteItemCommand);
                // A command that already finished without success is also tracked in the failed
                // list, which FailedExecutedCommandsCount reads.
                if (deleteItemCommand.Finished && !deleteItemCommand.Succeeded)
                    _commandsExecutedFailed.Add(deleteItemCommand);
                // Each new command gets the sequence number of the command now second to last,
                // plus one, or 1 when it is the only command. For example, with sequences 1, 2,
                // 2.5, 3 the next command gets 4. Numbers only grow at the tail, so they keep the
                // list order when saved even after moves have made them fractional.
                double newSequenceNumber = (_commandsExecuted.Count < 2) ? 0 : _commandsExecutedSequence[_commandsExecuted[_commandsExecuted.Count - 2]];
                _commandsExecutedSequence.Add(deleteItemCommand, newSequenceNumber + 1);
                if (command is CommitCommand)
                {
                    InfoItem infoItemToCommit = ((CommitCommand)command).CommitInfoItem;
                    // Commit commands whose item runs its delete before commit are not indexed per
                    // item, so GetItemCommands will not return them for that item.
                    if (infoItemToCommit != null && !infoItemToCommit.ExecuteDeleteBeforeCommit)
                        _itemCommitCommandsExecuted.AddValue(infoItemToCommit, (CommitCommand)command);
                }
            }

            // The event is raised outside the lock so handlers that read the command list do not
            // run while holding it.
            if (CommandExecuted != null)
                CommandExecuted(this, new InfoStoreCommandEventArgs((InfoItemCommand)command));
        }

        protected internal void RemoveCommandExecuted(IEnumerable<Command> commands)
        {
            foreach (IPersistentCommand command in commands.OfType<IPersistentCommand>())
            {
                RemoveCommandExecuted(command);
            }
        }

        /// <summary>
        /// Removes a command from the commands executed list
        /// </summary>
        /// <param name="command"></param>
        public void RemoveCommandExecuted(IPersistentCommand command)
        {
            Command iCommand = (Command)command;
            lock (_commandsExecuted)
            {
                _commandsExecuted.Remove(iCommand);
            }
            // The sequence and failed entries are removed outside the list lock. They belong only
            // to this command, and the list lock is not taken for them anywhere here.
            _commandsExecutedSequence.Remove(iCommand);
            _commandsExecutedFailed.Remove(iCommand);

            InfoItem commitedItem = command is CommitCommand ? ((CommitCommand)command).CommitInfoItem : null;
            // The item is notified only when it really had this command indexed, so the item view
            // refreshes its command markers.
            if (command is CommitCommand && ((CommitCommand)command).CommitInfoItem != null &&
                _itemCommitCommandsExecuted.RemoveValue(commitedItem, (CommitCommand)command))
                commitedItem.RaiseInfoItemModified(commitedItem, new InfoItemModifiedEventArgs(commitedItem, "DummyModifiedPropertyForGui"));

            if (CommandRemoved != null)
            {
                CommandRemoved(this, new InfoStoreCommandEventArgs((InfoItemCommand)command));
                // Deletes issued by a deployment raise a second event, and only when someone
                // listens to CommandRemoved.
                if (command is DeleteItemCommand && (command as DeleteItemCommand).DeploymentExecutedDeleteCommand && DeploymentDeleteCommand != null)
                {
                    DeploymentDeleteCommand(this, new DeploymentItemComamndEventArgs((command as DeleteItemCommand)));
                }
            }
        }

        protected internal void RemoveItemCommandExecuted(InfoItem item, IPersistentCommand command)
        {
            if (command is CommitItemCommand && ((CommitItemCommand)command).CommitInfoItem != null)
                _itemCommitCommandsExecuted.RemoveValue(item, (CommitItemCommand)command);

            if (CommandModified != null)
                CommandModified(this, new InfoStoreCommandEventArgs((InfoItemCommand)command));
        }

        protected internal void MoveCommandExecuted(IPersistentCommand command, int newIndex)
        {
            if (command == null)
                throw new ArgumentNullException("command");
            // newIndex may equal Count, which means after the last command.
            if (newIndex < 0 || newIndex > _commandsExecuted.Count)
                throw new ArgumentOutOfRangeException("newIndex");

            double newSequenceNumber;
            // The new sequence number is taken from the neighbours at the target index while the
            // command is still in the list. Between two commands it is the midpoint, for example 2
            // and 3 give 2.5. At the end it is the previous number plus one. At the front it is
            // half of the first, for example 1 gives 0.5. An empty list gives 1.
            if (newIndex > 0 && newIndex < _commandsExecuted.Count)
            {
                double leftSequenceNumber = _commandsExecutedSequence[_commandsExecuted[newIndex - 1]];
                double rightSequenceNumber = _commandsExecutedSequence[_commandsExecuted[newIndex]];
                newSequenceNumber = (leftSequenceNumber + rightSequenceNumber) / 2;
            }
            else if (newIndex > 0)
                newSequenceNumber = _commandsExecutedSequence[_commandsExecuted[newIndex - 1]] + 1;
            else if (_commandsExecuted.Count == 0)
                newSequenceNumber = 1;
            else
                newSequenceNumber = _commandsExecutedSequence[_commandsExecuted[0]] / 2;

            Command iCommand = (Command)command;
            // When we remove the command we need to take into account that the count reduced by one
            if (newIndex > _commandsExecuted.IndexOf(iCommand))
                newIndex--;
            lock (_commandsExecuted)
            {
                _commandsExecuted.Remove(iCommand);
                _commandsExecuted.Insert(newIndex, iCommand);
            }
            // Only the moved command's number changes. The others keep theirs, so a saved order
            // stays consistent without renumbering.
            _commandsExecutedSequence[iCommand] = newSequenceNumber;

            if (CommandModified != null)
                CommandModified(this, new InfoStoreCommandEventArgs((InfoItemCommand)command));
        }

        public void ModifyCommandExecuted(IPersistentCommand command)
        {
            if (CommandModified != null)
                CommandModified(this, new InfoStoreCommandEventArgs((InfoItemCommand)command));
        }

        public ReadOnlyCollection<Command> GetItemCommands(InfoItem item)
        {
            return _itemCommitCommandsExecuted.GetValuesCollection(item);
        }

        public IEnumerable<Command> GetItemHierarchyCommands(InfoItem item)
        {
            ReadOnlyCollection<Command> commands = GetItemCommands(item);
            foreach (Command command in commands.ToList())
            {
                yield return command;
            }
            if (item is CompositeInfoItem)
            {
                // Commands of every version of every descendant are gathered after the item's own
                // commands.
                var itemCommands = ((CompositeInfoItem)item).AllDescendants.AsParallel().SelectMany(i => i.Versions).SelectMany(GetItemCommands);
                foreach (Command command in itemCommands)
                {
                    yield return command;
                }
            }
        }

        public bool ExecutedCommandsContains(IPersistentCommand command)
        {
            return _commandsExecuted.Contains((Command)command);
        }
        public int GetIndexOfExecutedCommand(IPersistentCommand command)
        {
            return _commandsExecuted.IndexOf((Command)command);
        }

        #endregion

        #region Commit Handling
        public void Commit(IExecutionReport report)
        {
            Commit(report, true);
        }

        public void Commit(IExecutionReport report, bool resetCommitReport)
        {
            // A new report is created first by default. If creating the reports folder fails,
            // _commitReport keeps its previous value, or null.
            if (resetCommitReport)
                ResetCommitReport();

            // Optimize runs only for a modified project. The base version throws, so derived
            // stores must override it.
            if (_infoProject.Modified)
                Optimize();
            ICommitter committer = CreateCommitter();
            // The caller's report is registered only while the committer runs, and unregistered
            // before Dispose.
            if (report != null)
                report.RegisterToReport(committer.ExecutionReport);
            committer.Commit();
            if (report != null)
                report.UnregisterFromReport(committer.ExecutionReport);
            committer.Dispose();

            // The report is closed after the committer is disposed, and the project is told
            // afterwards.
            _commitReport.CloseReport();

            _infoProject.EndCommit();
        }

        protected virtual void Optimize()
        {
            throw new NotSupportedException("Optimize");
        }

        #endregion

        #region command

        /// <summary>
        /// Returns an ordered list of commands that were executed on the InfoStore.
        /// </summary>
        public ReadOnlyCollection<Command> ExecutedCommands
        {
            get { return _commandsExecuted.AsReadOnly(); }
        }


        public List<T> GetSpecificCommand<T>()
        {
            lock (_commandsExecuted)
            {
                return new List<T>(_commandsExecuted.OfType<T>());
            }
        }

        /// <summary>
        /// Returns an ordered list of commands that were executed on the InfoStore.
        /// </summary>
        public IEnumerable<Command> ExecutedCommandsOrdered(IExecutionReport executionReport)
        {
            return OrderCommands(executionReport);
        }

        protected virtual IEnumerable<Command> OrderCommands(IExecutionReport executionReport)
        {
            throw new NotSupportedException("OrderCommands");
        }

        public virtual bool HasSPOMigrationPackageCommand(IEnumerable<Command> commands)
        {
            return false;
        }
        public virtual bool IsSPOMigrationSecurityCommand(Command command)
        {
            return false;
        }
        public virtual bool IsItemCommitted(Command command)
        {
            return false;
        }

        /// <summary>
        /// Returns the number of commands that were executed on the InfoStore.
        /// </summary>
        public int ExecutedCommandsCount { get { return _commandsExecuted.Count; } }

        /// <summary>
        /// Returns the number of commit commands that were executed on the InfoStore.
        /// </summary>
        public int CommandsToCommitCount
        {
            get
            {
                // Only commit commands flagged to commit are counted.
                return ExecutedCommands.AsParallel().OfType<CommitCommand>().Count(cmd => cmd.Commit);
            }
        }
        /// <summary>
        /// Returns the number of Actions for MigrationPackage executed.
        /// </summary>
        public int ActionsToCommitCount
        {
            get
            {
                //Number of DeleteItemCommitCommands which represant DeplologyDeleteCommand
                int actionsCountNoItem = (from cmd in ExecutedCommands.AsParallel().OfType<CommitCommand>() where ((cmd.CommitInfoItem == null) && (cmd.DeploymentExecutedDeleteCommand)) select cmd).Count();
                //+Item
                int actionsCountItem = (from cmd in ExecutedCommands.AsParallel().OfType<CommitCommand>() where cmd.Commit && (cmd.CommitInfoItem != null) select cmd).Sum(cmd => cmd.CommitInfoItem.CountVersions);
                return (actionsCountNoItem + actionsCountItem);
            }
        }

        /// <summary>
        /// Returns the number of executed commands that failed.
        /// </summary>
        public int FailedExecutedCommandsCount { get { return _commandsExecutedFailed.Count; } }

        public double GetExecutedCommandSequence(IPersistentCommand command)
        {
            return _commandsExecutedSequence[(Command)command];
        }
        public event EventHandler<InfoStoreCommandEventArgs> CommandExecuted;
        public event EventHandler<InfoStoreCommandEventArgs> CommandRemoved;
        public event EventHandler<InfoStoreCommandEventArgs> CommandModified;
        public event EventHandler<InfoStoreMappingEventArgs> MapperAdded;
        public event EventHandler<InfoStoreMappingEventArgs> MapperModified;
        public event EventHandler<InfoStoreMappingEventArgs> MapperRemoved;
        public event EventHandler<DeploymentItemComamndEventArgs> DeploymentDeleteCommand;

        #endregion

        #endregion

        #region Auto Generate URLs

        /// <summary>
        /// Gets or sets the AutoCalcNameUrl.
        /// </summary>
        /// <value>The AutoCalcNameUrl.</value>
        /// <remarks>
        /// By default, auto generation of item names and urls is on. In InfoDeploy1.25, during the concrete items deployment, we need to keep names and urls that are there as much as possible.
        /// This is wy AutoCalcNameUrl variable is added and initially set to false.
        /// 
        /// </remarks>
        public bool AutoCalcNameUrl
        {
            get { return _autoCalcNameUrl; }
            set { _autoCalcNameUrl = value; }
        }

        #endregion

        #endregion // Methods (protected)

        #region Security


        public InfoStoreSecurity InfoStoreSecurity
        {
            get
            {
                // Security is created on first access, and the change event is raised with null as
                // the old security.
                if (_infoStoreSecurity == null)
                {
                    _infoStoreSecurity = CreateInfoStoreSecurity();
                    RaiseInfoStoreSecurityModified(null);
                }

                return _infoStoreSecurity;
            }
        }

        public event EventHandler InfoStoreSecurityChanged;

        protected void RaiseInfoStoreSecurityModified(InfoStoreSecurity oldSecurity)
        {
            if (InfoStoreSecurityChanged != null)
                InfoStoreSecurityChanged(oldSecurity, EventArgs.Empty);
        }

        /// <summary>
        /// AllowInfoStoreSecurityModifications
        /// </summary>
        public virtual bool AllowInfoStoreSecurityModifications
        {
            get { return false; }
        }

        public virtual string GetConnectingUser()
        {
            return null;
        }

        #endregion

        #region Commit Reports

        /// <summary>
        /// Re-Initialize the commit reports
        /// </summary>
        public void ResetCommitReport()
        {
            // The reports folder is made under the project folder. On failure the error is logged,
            // the user is told, and the old report is kept.
            string reportsDir = Path.Combine(InfoProject.ProjectFolder, "Reports");

            if (!Directory.Exists(reportsDir))
            {
                try
                {
                    Directory.CreateDirectory(reportsDir);
                }
                catch (Exception ex)
                {
                    Log.WriteLine(LogLevel.Error, this, "Failed creating Reports subdirectory", ex);
                    MessageBoxManager.Instance.Show(InfoProject.VisualContainer.CurrentForm, "CantCreateReportsDir", new object[] { ex.Message });
                    return;
                }
            }

            _commitReport = new CommitReportsContainer(reportsDir);
        }

        /// <summary>
        /// Return the commit report.
        /// </summary>
        public ICommitReport CommitReport { get { return _commitReport; } }

        public string CommitReportFilename { get { return _commitReport.CommitReportFilename; } }
        #endregion

        #region structure checking for items
        public IDictionary<InfoItem, string> CheckStructure(InfoItem item)
        {
            return CheckStructure(item, false);
        }

        public IDictionary<InfoItem, string> CheckStructure(bool ignoreExistItems)
        {
            ConcurrentDictionary<InfoItem, string> problems = new ConcurrentDictionary<InfoItem, string>();

            Parallel.ForEach(_roots,root =>
            {
                IDictionary<InfoItem, string> current = CheckStructure(root, ignoreExistItems);
                foreach (InfoItem item in current.Keys)
                {
                    // If two roots report the same item, the first value stays because the update
                    // function returns the existing one.
                    problems.AddOrUpdate(item, current[item], (i,s)=>s);
                }
            });
            return problems;
        }

        /// <summary>
        /// Checks the structure of all infoitems in this infotore
        /// </summary>
        /// <returns>
        /// A dictionary where the key is the sourceItem that has the error and the value is the error information.
        /// </returns>
        protected virtual IDictionary<InfoItem, string> CheckStructure(InfoItem item, bool ignoreExistItems)
        {
            //dictionary of error info abd the infoitem
            return new Dictionary<InfoItem, string>();
        }

        #endregion

        #region Abstract Committer Creation

        /// <summary>
        /// Method creates a committer on the fly.
        /// </summary>
        /// <returns>converter.</returns>
        /// <param name="committer">ICommitter.</param>
        protected virtual ICommitter CreateCommitter()
        {
            throw new NotImplementedException();
        }
        #endregion


        #region Reader Collection
        public virtual IReader CreateReader()
        {
            throw new NotImplementedException("The method or operation is not implemented.");
        }
        #endregion

        /// <summary>
        /// Get all valid hyper link protocols.
        /// </summary>
        public virtual IEnumerable<string> ValidHyperLinkProtocols
        {
            get { return null; }
        }

        #region DEPlugins
        /// <summary>
        /// Determines if this infostore can deploy views from the given source
        /// </summary>>
        /// <param name="sourceInfoStore">Source infostore</param>
        /// <returns>true if templates are supported false if not</returns>
        public virtual bool CanDeployViewsFromSource(InfoItem sourceItem)
        {
            return false;
        }

        /// <summary>
        /// Determines if this infostore can deploy templates from the given source
        /// </summary>
        /// <param name="sourceInfoStore">Source infostore</param>
        /// <returns>true if templates are supported false if not</returns>
        public virtual bool CanDeployTemplatesFromSource(InfoItem sourceItem)
        {
            return false;
        }

        public Talnelio.Common.Threading.ReaderWriterLock PropertySetsRWLock
        {
            get { return _propertySetsRWLock; }
        }

        #endregion

        public int ServerVersionNumber { get; set; }

        public int ServerMinorVersionNumber { get; set; }

        public SharePointServer SharepointType
        {
            get
            {
                switch (InfoStoreType)
                {
                    // Named server types map directly. Others are derived from the reported
                    // version numbers.
                    case InfoStoreType.SPS2013:
                        {
                            return SharePointServer.SP13;
                        }
                    case InfoStoreType.SPS2016:
                        {
                            return SharePointServer.SP16;
                        }
                    case InfoStoreType.SPS2019:
                        {
                            return SharePointServer.SP19;
                        }
                    default:
                        {
                            SharePointServer server = SharePointServer.SPOther;

                            switch (ServerVersionNumber)
                            {
                                // Major version 15 is SP13. Major 16 with a minor of 4534 or lower
                                // is SP16. A higher minor is SP19, or online for the online store
                                // type unless it is flagged as on-premise.
                                case 15:
                                    server = SharePointServer.SP13; break;
                                case 16:
                                    {
                                        if (ServerMinorVersionNumber <= 4534)
                                        {
                                            server = SharePointServer.SP16;
                                        }
                                        else if (InfoStoreType == InfoStoreType.SPS2013Online)
                                        {
                                            if (IsOnPremiseAsOnline) // on-premise version with online version number
                                                server = SharePointServer.SP19;
                                            else
                                                server = SharePointServer.SPOnline;
                                        }
                                        else
                                        {
                                            server = SharePointServer.SP19;
                                        }
                                    }
                                    break;
                                default:
                                    server = SharePointServer.SPOther; break;
                            }

                            return server;
                        }
                }
            }
        }

        public char[] SPSFileInvalidCharacters
        {
            get
            {
                switch (SharepointType)
                {
                    case SharePointServer.SPOnline:
                        {
                            return new char[] { '*', ':', '"', '\\', '|', '/', '<', '>', '?', '#', '%' };
                        }
                    case SharePointServer.SP19:
                        {
                            // SP19 blocks '#' and '%' only when flagged to behave as online.
                            if (IsOnPremiseAsOnline)
                                return new char[] { '*', ':', '"', '\\', '|', '/', '<', '>', '?', '#', '%' };
                            else
                                return new char[] { '*', ':', '"', '\\', '|', '/', '<', '>', '?' };
                        }
                    case SharePointServer.SP16:
                        {
                            return new char[] { '*', ':', '"', '\\', '|', '/', '<', '>', '?', '#', '%' };
                        }
                    default:
                        {
                            return new char[] { '*', ':', '"', '\\', '|', '/', '<', '>', '?', '#', '%', '~', '&', '{', '}' };
                        }
                }
            }
        }

        /// <summary>
        /// This is the SPS#.#InfoStore but the limitation is for SPSFolder and not for SPSFile.
        /// </summary>
        public char[] SPSFolderInvalidCharacters
        {
            get
            {
                switch (SharepointType)
                {
                    case SharePointServer.SPOnline:
                        {
                            // Online folders may contain '.' only when the option allows it. Other
                            // known versions always block it for folders.
                            if (Options.OptionSupportDotOnFolderForOnline)
                            {
                                return new char[] { '*', ':', '"', '\\', '|', '/', '<', '>', '?' };
                            }
                            else
                            {
                                return new char[] { '*', ':', '"', '\\', '|', '/', '<', '>', '?', '.' };
                            }
                        }
                    case SharePointServer.SP19:
                        {
                            return new char[] { '*', ':', '"', '\\', '|', '/', '<', '>', '?', '.' };
                        }
                    case SharePointServer.SP16:
                        {
                            return new char[] { '#', '%', '*', ':', '"', '\\', '|', '/', '<', '>', '?', '.' };
                        }
                    default:
                        {
                            return new char[] { '~', '#', '%', '&', '*', '{', '}', ':', '"', '\\', '|', '/', '<', '>', '?' };
                        }
                }
            }
        }

        #region SPSUrl
        public int GetMaxAllowedUrlLength(bool isFileFolder)
        {
            // Online and SP19 allow URLs of 400 characters, and all others 260. The flag does not
            // change the result.
            if (SharepointType == SharePointServer.SPOnline || (SharepointType == SharePointServer.SP19))
            {
                return 400;
            }
            return 260;
        }
        #endregion

        #region SPSFileOrFolder Name max length restriction
        private int MaxFileOrFolderLength
        {
            get
            {
                // According to sps2013 on premise restriction https://support.microsoft.com/en-us/help/905231/information about the characters that you cannot use in site, file, or folder names
                //https://support.office.com/en-IL/article/Invalid-file-names-and-file-types-in-OneDrive-for-Business-and-SharePoint-Online-d8555f90-b362-4a7b-8e36-7eb11f8b31b0#fullurlshouldnotexceed
                return ((InfoStoreType == InfoStoreType.SPS2013Online || InfoStoreType == InfoStoreType.SPS2019) ? MaxOnlineFileOrFolderNameLength : MaxOnpremiseFileOrFolderNameLength);
            }
        }

        /// <summary>
        /// get the valid length for SPSFileOrFolder name length, accourding to InfoStoreType
        /// </summary>
        public int GetValidFileFolderNameLength(int value)
        {
            // Zero, negative or too-large values fall back to the maximum. For example, on a 128
            // store 0 or 300 give 128, while 100 stays 100.
            if (value <= 0 || value > this.MaxFileOrFolderLength)
                return (MaxFileOrFolderLength);

            return (value);
        }

        /// <summary>
        /// When we call the logic without the infostore as a connector to this function, we want it 
        /// to do whatever the default is (online) and not just return the smallest default possible - which is on-premise.
        /// </summary>
        public static int GetDefaultValidFileFolderNameLength(int value)
        {
            // Without a store the online maximum of 255 is used, for example 300 gives 255.
            if (value <= 0 || value > MaxOnlineFileOrFolderNameLength)
                return (MaxOnlineFileOrFolderNameLength);

            return (value);
        }

        public bool IsOnPremiseAsOnline { get; set; }

        /// <summary>
        /// The execution flag the program's automatic deploy-and-commit resets on the online target
        /// before it commits.
        /// </summary>
        public bool IsExecuted { get; set; }
        #endregion
    }
}
