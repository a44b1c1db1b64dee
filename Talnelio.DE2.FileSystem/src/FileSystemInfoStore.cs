/*
 * Provides the file-system store, which can also run in HyperWave mode. It holds static property
 * definitions that seed two default property sets. It chooses security, reader, visual-manager and
 * handler implementations, and the security object and reader class depend on InfoStoreType.
 * Property-set names map to integer composite types: names from the EnumType enum seed the map,
 * and other names get numbers from a static counter that starts at 1000. Only root folders can be
 * removed. Removing one tears down its hierarchy, prunes property sets that are no longer used,
 * and resets the store to FileSystem when no roots remain.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Talnelio.Common;
using Talnelio.Common.Commands;
using Talnelio.Common.Security;
using Talnelio.DE2.BusinessLogic;
using Talnelio.DE2.BusinessLogic.Security;
using Talnelio.DE2.DataAccess;
using Talnelio.DE2.FileSystem.Security;

namespace Talnelio.DE2.FileSystem
{
    public class FileSystemInfoStore : InfoStore
    {
        #region Fields
        /// <summary>
        /// Backs EnumType. It must be set before the first CreatePropertySetCompositeType call,
        /// because seeding passes it to Enum.GetNames, which throws on null outside that method's
        /// try block.
        /// </summary>
        private Type _enumType;
        /// <summary>
        /// RemovePropertySets deletes every entry whose value is a property set it removes. The
        /// public property exposes this same instance.
        /// </summary>
        private readonly Dictionary<object,InfoItemPropertySet> _propertyValueToPropertySet = new Dictionary<object, InfoItemPropertySet>();
        /// <summary>
        /// Maps a property-set name to its composite type, and GetPrefix reads it in reverse. For
        /// example, if "Invoices" maps to 1000, NewPropertySetName(1000) returns "Invoices Property
        /// set" when that name is free.
        /// </summary>
        private readonly Dictionary<string, int> _propertySetNameToCompositeType = new Dictionary<string, int>();
        /// <summary>
        /// CreatePropertySets adds the Clone() results of these static definitions to the default
        /// sets, never the static instances themselves.
        /// </summary>
        public static readonly InfoItemProperty SizeProperty = new InfoItemProperty("Size", "Size",
                                                                                    "Size of the file in bytes.",
                                                                                    PropertyType.Integer, false, false,
                                                                                    false, false, null, false, true,
                                                                                    true, false);
        public static readonly InfoItemProperty CreatedProperty = new InfoItemProperty("Created", "Created",
                                                                                       "Creation date and time of the file.",
                                                                                       PropertyType.DateTime, false,
                                                                                       false, false, false, null, false,
                                                                                       true, true, false);
        public static readonly InfoItemProperty ModifiedProperty = new InfoItemProperty("Modified", "Modified",
                                                                                        "Last modification date and time of the file.",
                                                                                        PropertyType.DateTime, false,
                                                                                        false, false, false, null, false,
                                                                                        true, true, false);
        public static readonly InfoItemProperty IsHiddenProperty = new InfoItemProperty("IsHidden", "IsHidden",
                                                                                        "Is the folder hidden, and thus is not included in an ordinary directory listing",
                                                                                        PropertyType.Boolean, false, false,
                                                                                        false, false, null, false, true,
                                                                                        true, false);
        public static readonly InfoItemProperty IsCompressedProperty = new InfoItemProperty(
            "IsCompressedProperty", "IsCompressedProperty", "Is the folder compressed", PropertyType.Boolean, false, false,
            false, false, null, false, true, true, false);
        public static readonly InfoItemProperty IsArchivedProperty = new InfoItemProperty("IsArchivedProperty",
                                                                                          "IsArchivedProperty",
                                                                                          "The folder's archive status",
                                                                                          PropertyType.Boolean, false,
                                                                                          false, false, false, null,
                                                                                          false, true, true, false);

        public static readonly InfoItemProperty OwnerProperty = new InfoItemProperty("Owner", "Owner",
                                                                                     "Owner of the file",
                                                                                     PropertyType.User, false,
                                                                                     true, false, false,
                                                                                     null, false, true, true, false);

        /// <summary>
        /// Static, so all store instances in the process draw from one sequence. Each
        /// GetNextAvailableCompositeType call returns the current value and then increments it:
        /// 1000, 1001, 1002 and so on.
        /// </summary>
        private static int _customPropertySetCompositeType = 1000;
        #endregion
        #region Constructors
        public FileSystemInfoStore()
            : base(InfoStoreType.FileSystem)
        {
        }
        #endregion

        /// <summary>
        /// The choice follows the current InfoStoreType. The InfoStoreType setter calls this again
        /// whenever the type changes.
        /// </summary>
        protected override InfoStoreSecurity CreateInfoStoreSecurity()
        {
            return InfoStoreType == InfoStoreType.HyperWave ? (InfoStoreSecurity)new HyperWaveInfoStoreSecurity(this)
                : new FileSystemInfoStoreSecurity(this);
        }

        #region PropertySets
        /// <summary>
        /// Each default set is built only when no set of that name exists, so existing sets are
        /// left untouched. RemovePropertySets also calls this when no property sets are left.
        /// </summary>
        protected override void CreatePropertySets()
        {

            const string propertySetNameFile = "Default File Property Set";
            if (PropertySets[propertySetNameFile] == null)
            {
                var p = new InfoItemPropertySet(propertySetNameFile, "Properties of a file system file", this, true, false);
                p.Add(FileSystemInfoStore.SizeProperty.Clone());
                p.Add(FileSystemInfoStore.CreatedProperty.Clone());
                p.Add(FileSystemInfoStore.ModifiedProperty.Clone());
                p.Add(FileSystemInfoStore.OwnerProperty.Clone());
                // Default sets are never pruned by RemovePropertySets, which skips any set whose
                // Default flag is true.
                p.Default = true;
                p.IsHidden = true;
            }
            const string propertySetNameFolder = "Default Folder Property Set";
            if (PropertySets[propertySetNameFolder] == null)
            {

                var p = new InfoItemPropertySet(propertySetNameFolder, "Properties of a file system folder", this, true, true);
                p.Add(FileSystemInfoStore.CreatedProperty.Clone());
                p.Add(FileSystemInfoStore.ModifiedProperty.Clone());
                p.Add(FileSystemInfoStore.IsHiddenProperty.Clone());
                p.Add(FileSystemInfoStore.IsCompressedProperty.Clone());
                p.Add(FileSystemInfoStore.IsArchivedProperty.Clone());
                p.Default = true;
                p.IsHidden = true;
            }
        }
        #endregion
        #region Overriding methods
        public override string NewPropertySetName(int compositeType)
        {
            // The isForTemplate flag does not affect the name the overload below produces.
            return NewPropertySetName(compositeType, false);
        }
        /// <summary>
        /// Tries the bare name first, then appends " 1", " 2" and so on. For example, if "Unknown
        /// Property set" and "Unknown Property set 1" both exist, the loop runs with i = 0, 1, 2
        /// and returns "Unknown Property set 2".
        /// </summary>
        public override string NewPropertySetName(int compositeType,bool isForTemplate)
        {
            var prefix = GetPrefix(compositeType);
            var name = prefix + " Property set";
            int i = 0;
            var propertySets = PropertySets;
            do
            {
                name = i == 0 ? prefix + " Property set" : prefix + " Property set" + " " + i;
                i++;
            } while (propertySets[name] != null);
            return name;
        }

        /// <summary>
        /// Scans the map linearly and returns the first name whose value equals compositeType. It
        /// returns "Unknown" when no name matches, which includes the case where the map is still
        /// empty because it has not been seeded.
        /// </summary>
        private string GetPrefix(int compositeType)
        {
            try
            {
                foreach (var item in _propertySetNameToCompositeType)
                {
                    if (item.Value == compositeType)
                        return item.Key;
                }
                return "Unknown";
            }
            catch
            {
                return "Unknown";
            }
        }

        public override bool AllowsModifications
        {
            get { return false; }
        }
        protected override void ConcreteStartReading()
        {
        }
        /// <summary>
        /// Non-root items, such as files and subfolders, always give false. A root folder can be
        /// removed only when NumDeployedDescendants is zero.
        /// </summary>
        public override bool CanRemoveItem(InfoItem item)
        {
            if (!(item is FileSystemRootFolder))
                return false;
            var isDeployed = ((FileSystemRootFolder) item).NumDeployedDescendants > 0;
            return !isDeployed;
        }
        /// <summary>
        /// Applies the same test as CanRemoveItem to each item and stops at the first failure, so
        /// one blocked item blocks them all. An empty collection returns true.
        /// </summary>
        public override bool CanRemoveItems(InfoItemCollection items)
        {
            foreach (var item in items)
            {
                if (!(item is FileSystemRootFolder))
                    return false;
                var isDeployed = ((FileSystemRootFolder)item).NumDeployedDescendants > 0;
                if (isDeployed) return false;
            }
            return true;
        }
        /// <summary>
        /// Non-root items are ignored without error.
        /// </summary>
        public override void RemoveItem(InfoItem item)
        {
            if (item is FileSystemRootFolder)
                RemoveRoot((FileSystemRootFolder)item);
        }
        /// <summary>
        /// Skips non-root items. Deployment is not checked here, unlike in CanRemoveItems and
        /// RemovableItems.
        /// </summary>
        public override void RemoveItem(InfoItemCollection items)
        {
            foreach (var root in from item in items where item is FileSystemRootFolder select (FileSystemRootFolder)item)
            {
                RemoveRoot(root);
            }
        }
        protected override void ConcreteRemoveItem(InfoItem item)
        {
            if (item is FileSystemRootFolder)
                RemoveRoot((FileSystemRootFolder)item);
        }
        protected override void ConcreteRemoveItem(InfoItem item, List<InfoItem> handledItems)
        {
            if (item is FileSystemRootFolder)
                RemoveRoot((FileSystemRootFolder)item);
        }
        /// <summary>
        /// The log line reads the URL and descendant count before the hierarchy is torn down. Then
        /// children are removed, the base removes the root, and now-unused property sets are
        /// pruned. After the last root goes, InfoStoreType is reset.
        /// </summary>
        protected override void RemoveRoot(IRootCompositeInfoItem root)
        {
            Log.WriteLine(LogLevel.Information, "TransactionsLog", "FileSystem\tRemove root {0}\t-{1}", ((CompositeInfoItem)root).Url, ((CompositeInfoItem)root).NumDescendants);

            RemoveItemHierarchy((InfoItem)root);
            base.RemoveRoot(root);
            RemovePropertySets();
            if (Roots.Count == 0)
            {
                // Goes through the overriding setter. If the store was HyperWave, this also
                // replaces and disposes the security object.
                InfoStoreType = InfoStoreType.FileSystem;
            }
        }
        /// <summary>
        /// Removes every non-default set that no composite uses as its children's property set,
        /// together with its value-map entries.
        /// </summary>
        private void RemovePropertySets()
        {
            // Iterates over a copy because RemovePropertySet changes PropertySets during the loop.
            // The dictionary copy below is needed for the same reason.
            foreach (var propertySet in new List<InfoItemPropertySet>(PropertySets))
            {
                if (!propertySet.Default && (!GetCompositesUsingChildrenPropertySet(propertySet).Any()))
                {
                    foreach (var pair in new Dictionary<object, InfoItemPropertySet>(PropertyValueToPropertySet))
                    {
                        object key = pair.Key;
                        InfoItemPropertySet value = pair.Value;
                        if (propertySet == value)
                        {
                            PropertyValueToPropertySet.Remove(key);
                        }
                    }
                    RemovePropertySet(propertySet);
                }
            }
            // Default sets are never removed above, so this runs only when the store held no
            // default set at all. CreatePropertySets then builds the two defaults while
            // _initializing is set.
            if (PropertySets.Count == 0)
            {
                _initializing = true;
                CreatePropertySets();
                _initializing = false;
            }
        }
        /// <summary>
        /// A composite raises CompositeItemRemoved before its children are processed. The loop
        /// always removes child 0 and ends only because each recursive call finishes by detaching
        /// that child through RemoveItemFromComposite, which lowers ChildCount. An item with no
        /// parent, such as the root, is not detached here.
        /// </summary>
        private void RemoveItemHierarchy(InfoItem item)
        {
            var ci = item as CompositeInfoItem;
            if (ci != null)
            {
                RaiseCompositeItemRemoved(this, new InfoItemModifiedEventArgs(item, ""));
                while (ci.ChildCount > 0)
                {
                    RemoveItemHierarchy(ci[0]);
                }
            }
            if (item.Parent != null)
                RemoveItemFromComposite(item.Parent, item);
        }
        protected override bool CanRenameItem(InfoItem item, out string reason)
        {
            // Renaming is allowed exactly when the rename-root command reports Enabled. The
            // command is built without a visual manager.
            var cmd = new StartRenameFileSystemRootCommand((InfoStoreVisualManager)null, item);
            if (!cmd.Enabled)
            {
                reason = "Cannot rename root at this time";
                return false;
            }
            reason = null;
            return true;
        }
        /// <summary>
        /// The character check runs first, and its message depends on whether itemType is
        /// FileSystemFile. A 256-character name with legal characters passes that check and then
        /// fails the length check, whose message names the root whatever the item type.
        /// </summary>
        protected override bool IsValidName(Type itemType, string newName, out string reason)
        {
            reason = null;
            if (!Validation.IsValidFileName(newName))
            {
                if (itemType == typeof(FileSystemFile))
                    reason = "File name contains illegal character.";
                else
                    reason = "Folder name contains illegal character.";
                return false;
            }
            if (newName.Length > 255)
            {
                reason = "Name of root exceeds 255 characters";
                return false;
            }
            return true;
        }
        /// <summary>
        /// Uses the same test as CanRemoveItems, but returns the passing subset instead of an
        /// all-or-nothing answer.
        /// </summary>
        public override InfoItemCollection RemovableItems(InfoItemCollection items)
        {
            var removableItems = new InfoItemCollection();
            foreach (var item in items)
            {
                if (!(item is FileSystemRootFolder))
                    continue;
                var isDeployed = ((FileSystemRootFolder)item).NumDeployedDescendants > 0;
                if (isDeployed) continue;
                removableItems.Add(item);
            }
            return removableItems;
        }
        /// <summary>
        /// A drive-only URL such as "C:" becomes "C:\", which names the drive root. All other URLs
        /// are returned unchanged.
        /// </summary>
        public override string FixUrl(string url)
        {
            if (url.EndsWith(":"))
            {
                url += UrlSeparator.ToString();
            }
            return url;
        }

        /// <summary>
        /// Null is treated as the empty string, and any non-string value throws ArgumentException.
        /// A known name returns its existing number, and an unknown name takes the next counter
        /// value. For example, the first call with "Invoices" might return 1000, a repeat call 1000
        /// again, and "Orders" then 1001. It returns -1 if the lookup or insert throws.
        /// </summary>
        public int CreatePropertySetCompositeType(object propertyValue)
        {
            if(propertyValue == null)
                propertyValue = string.Empty;
            if(propertyValue is string == false)
                throw new ArgumentException("propertyValue");

            //Preload default unmanaged CompositeTypes
            if (_propertySetNameToCompositeType.Count == 0)
            {
                InitializePropertySetToCompositeTypeDictionary();
            }

            var propertySetName = propertyValue as string;
            try
            {
                if (!_propertySetNameToCompositeType.ContainsKey(propertySetName))
                {
                    _propertySetNameToCompositeType[propertySetName] = GetNextAvailableCompositeType();
                }
                return _propertySetNameToCompositeType[propertySetName];
            }
            catch
            {
                return -1;
            }
        }

        /// <summary>
        /// Maps each enum member name to its integer value. The (int) unboxing cast succeeds only
        /// for enums whose underlying type is int.
        /// </summary>
        private void InitializePropertySetToCompositeTypeDictionary()
        {
            var names = Enum.GetNames(_enumType);
            foreach (var name in names)
            {
                _propertySetNameToCompositeType[name] = (int)Enum.Parse(EnumType, name);
            }
        }
        private static int GetNextAvailableCompositeType()
        {
            return _customPropertySetCompositeType++;
        }
        #endregion


        public override IReader CreateReader()
        {
            // Uses an empty URL and root name, no analysis, and DateTime.MinValue for the
            // modification, creation and access filters.
            return CreateReader(string.Empty, string.Empty, false);
        }
        IReader CreateReader(string url, string rootName, bool analyze)
        {
            return CreateReader(url, rootName, analyze, DateTime.MinValue, DateTime.MinValue, DateTime.MinValue);
        }
        internal IReader CreateReader(string url, string rootName, bool analyze, DateTime modificationFilter, DateTime creationFilter, DateTime accessFilter)
        {
            // FileSystem mode yields a FileSystemReader. Otherwise a HyperWaveReader is created
            // with hideInternalProperties set to true and HmiProperties.
            return InfoStoreType == InfoStoreType.FileSystem ?
                new FileSystemReader(this, url, rootName, analyze, modificationFilter, creationFilter, accessFilter) :
                (IReader)new HyperWaveReader(this, url, rootName, analyze, true, HmiPropertiesType.HmiProperties, modificationFilter, creationFilter, accessFilter);
        }
        internal IReader CreateReader(string url, string rootName, bool analyze, bool hideInternalProperties, HmiPropertiesType propertyType, DateTime modificationFilter, 
            DateTime creationFilter, DateTime accessFilter)
        {
            // Always builds a HyperWaveReader whatever InfoStoreType is, letting the caller choose
            // the property options.
            return new HyperWaveReader(this, url, rootName, analyze, hideInternalProperties, propertyType, modificationFilter, creationFilter,accessFilter);
        }

        public override InfoStoreType InfoStoreType
        {
            get { return base.InfoStoreType; }
            // The base value is set before CreateInfoStoreSecurity runs, so the new security
            // matches the new type. The old object is disposed only after listeners have been told
            // about it, and nothing happens when the value is unchanged.
            set
            {
                if (InfoStoreType != value)
                {
                    base.InfoStoreType = value;
                    var oldSecurity = _infoStoreSecurity;
                    _infoStoreSecurity = CreateInfoStoreSecurity();
                    RaiseInfoStoreSecurityModified(oldSecurity);
                    if (oldSecurity != null)
                        oldSecurity.Dispose();
                }
            }
        }

        public override bool AllowInfoStoreSecurityModifications => true;

        public override InfoStoreVisualManager CreateVisualManager()
        {
            return new FileSystemInfoStoreVisualManager(this);
        }

        public override string Title => "File System";

        public override InfoStoreDbHandler CreateDbHandler()
        {
            return new FileSystemInfoStoreDbHandler(this);
        }

        public override InfoStoreSourceHandler CreateSourceHandler()
        {
            return new FileSystemInfoStoreSourceHandler(this);
        }

        /// <summary>
        /// FixUrl and the URL indexer both build their paths with this separator.
        /// </summary>
        public override char UrlSeparator => '\\';

        /// <summary>
        /// Descends one tree level at a time. An item whose URL equals the target, compared
        /// case-insensitively, is the result. Otherwise the composite whose URL plus separator
        /// prefixes the target becomes the next level to scan. For example, "C:\data\sub\a.xml"
        /// passes through root "C:\data", then child "C:\data\sub", then matches its child. The
        /// result is null if no branch leads there.
        /// </summary>
        public override InfoItem this[string url]
        {
            get
            {
                InfoItem result = null;
                IEnumerable roots = _roots;
                IEnumerable nextRoots;
                do
                // The first iteration deals with the _roots collection.
                // The successive iterations deal with the children of that root, those grandchildren etc
                // until we have a result.
                {
                    nextRoots = null;
                    foreach (InfoItem item in roots)
                    {
                        if (String.Compare(item.Url, url, StringComparison.InvariantCultureIgnoreCase) == 0)
                        {
                            result = item;
                            break;
                        }
                        string itemUrl = item.Url;
                        if (!itemUrl.EndsWith(UrlSeparator.ToString(), StringComparison.InvariantCultureIgnoreCase))
                        {
                            // make sure that we only match complete subdirectory names, that accidentally
                            // follow immediately after the enclosing directory name.
                            // Example: c:\data has a subdirectory: \data-b Without this check, the Url
                            // c:\data-b/3.xml would be a subitem of \data.
                            itemUrl = itemUrl + UrlSeparator.ToString();
                        }
                        if ((item is CompositeInfoItem) && url.StartsWith(itemUrl, StringComparison.InvariantCultureIgnoreCase))
                        {
                            // Enumerating the composite yields its children, which become the next
                            // level scanned. If several items match the prefix, the last one wins.
                            nextRoots = (CompositeInfoItem)item;
                        }
                    }
                    roots = nextRoots;
                } while (result == null && nextRoots != null);
                return result;
            }
        }

        /// <summary>
        /// Both command types are root-specific, which matches CanRemoveItem and CanRenameItem only
        /// accepting root operations.
        /// </summary>
        public override Type StartDeleteItemCommandType => typeof(StartRemoveFileSystemRootCommand);

        public override Type StartRenameItemCommandType => typeof(StartRenameFileSystemRootCommand);

        public Type EnumType
        {
            get { return _enumType; }
            set { _enumType = value; }
        }
        /// <summary>
        /// Returns the live field instance, so changes made by callers are seen by
        /// RemovePropertySets.
        /// </summary>
        public Dictionary<object, InfoItemPropertySet> PropertyValueToPropertySet
        {
            get { return _propertyValueToPropertySet; }
        }

        /// <summary>
        /// Any item that is neither a FileSystemFile nor a FileSystemFolder gets the generic "Item"
        /// text.
        /// </summary>
        public override string GetItemTypeText(InfoItem item)
        {
            if (item is FileSystemFile)
                return "File";
            else if (item is FileSystemFolder)
                return "Folder";
            else
                return "Item";
        }
    }
}
