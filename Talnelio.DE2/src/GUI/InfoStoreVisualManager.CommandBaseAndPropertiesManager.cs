using System;

using System.Collections;
using System.Collections.Specialized;
using System.Drawing;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Talnelio.Common;
using Talnelio.Common.Commands;
using Talnelio.DE2.BusinessLogic;
using Talnelio.DE2.Common;
using Talnelio.DE2.GUI;

namespace Talnelio.DE2.GUI
{
    /// <summary>
    /// This base class is used by all the commands in this project.
    /// </summary>
    public abstract class InfoStoreVisualManagerCommandBase : InfoItemCommand
    {
        #region Fields

        /// <summary>
        /// Set only by the two-argument constructor; the parameterless one leaves both fields null,
        /// so the members below that use them need that constructor.
        /// </summary>
        protected InfoStoreVisualManager _manager;
        protected IProgressStatusIndicator _progressStatusIndicator;

        #endregion

        #region ctor

        /// <summary>
        /// Leaves the manager and progress indicator null, so the instance can only be used by
        /// members that touch neither.
        /// </summary>
        protected InfoStoreVisualManagerCommandBase()
        {
        }


        protected InfoStoreVisualManagerCommandBase(InfoStoreVisualManager manager, InfoItem infoItem)
            : base(infoItem)
        {
            // Each command owns its own indicator; callers receive a read-only wrapper of it from
            // GetProgressStatusIndicator.
            this._progressStatusIndicator = new ProgressStatusIndicator();
            this._manager = manager;
        }

        #endregion

        #region Properties - overrides

        /// <summary>
        /// Throws NullReferenceException when built with the parameterless constructor, because the
        /// manager is then null.
        /// </summary>
        public override InfoStore InfoStore
        {
            get { return _manager.InfoStore; }
        }

        protected override bool CommandSupportsExecutionForTheNumberOfItemsSelected()
        {
            // With no manager or no selection the count is treated as acceptable; otherwise
            // exactly one selected item is required.
            return _manager == null || _manager.SelectedItems == null || _manager.SelectedItems.Count == 1;
        }

        #endregion

        #region Properties - virtuals

        public InfoStoreVisualManager InfoStoreVisualManager
        {
            get { return _manager; }
        }

        /// <summary>
        /// Gets a value indicating whether a command supports multiple items selection.
        /// This used internally by the TreeManagerPanel to see if this command is usful
        /// with multiple items (so it is enabled) or not.
        /// </summary>
        public virtual bool SupportsMultipleItems
        {
            // Defaults to true; commands that work on a single item override this to return false.
            get { return true; }
        }

        /// <summary>
        /// Executes the command.
        /// </summary>
        public override bool Execute()
        {
            // A metadata store is unwrapped to its base store before the project is checked.
            InfoStore theInfoStore = this.InfoStore;
            if (theInfoStore is PropertiesInfoStore)
                theInfoStore = ((PropertiesInfoStore) theInfoStore).BaseInfoStore;

            // This branch is empty, so the check has no effect and execution always falls through
            // to the base.
            if (theInfoStore.InfoProject != null && theInfoStore.InfoProject.VisualContainer != null)
            {
            }

            return base.Execute();
        }

        /// <summary>
        /// Builds the parameter list in a fixed order: store type name, store location, then item
        /// URL; each entry is added only when its source is present.
        /// </summary>
        public override ArrayList GetParameters()
        {
            var parameters = new ArrayList();
            if (_manager != null)
            {
                parameters.Add(_manager.InfoStore.GetType().ToString());
                // A store that has no project reports the location as Unknown rather than reading
                // Location.
                if (_manager.InfoStore.InfoProject != null)
                {
                    parameters.Add(_manager.InfoStore.Location.ToString());
                }
                else
                {
                    parameters.Add(InfoStoreLocation.Unknown.ToString());
                }
            }

            if (_infoItem != null)
            {
                parameters.Add(_infoItem.Url);
            }

            return parameters;
        }

        #endregion

        #region Progress status indicator - overrides

        public override bool RequiresProgressStatusIndicator
        {
            get { return true; }
        }

        protected override void UpdateProgressStatusIndicator(float valueToUpdate, string successMessage)
        {
            _progressStatusIndicator.Update(valueToUpdate, successMessage);
        }

        protected override void DetachSubIndicator()
        {
            if (_progressStatusIndicator.SubIndicator != null)
                _progressStatusIndicator.DetachSubIndicator();
        }

        /// <summary>
        /// Returns the sub-indicator while one is attached, otherwise the command's own indicator.
        /// </summary>
        public override IProgressStatusIndicator CurrentSubIndicator
        {
            get
            {
                if (_progressStatusIndicator.SubIndicator != null)
                    return _progressStatusIndicator.SubIndicator;

                return _progressStatusIndicator;
            }
        }

        public override IProgressStatusIndicator GetProgressStatusIndicator()
        {
            return ProgressStatusIndicator.ReadOnly(_progressStatusIndicator);
        }

        #endregion
    }
}

namespace Talnelio.DE2.GUI
{
    /// <summary>
    /// Manager for Properties
    /// </summary>
    public class PropertiesInfoStoreVisualManager : InfoStoreVisualManager
    {
        #region Fields

        /// <summary>
        /// The value -1 means the icons have not been added yet; InitializeImageList sets both
        /// indexes.
        /// </summary>
        int _propertySetIconIndex = -1;
        int _propertyTypeIconIndex = -1;

        #endregion

        #region ctor

        /// <summary>
        /// Subscribes to events of the base store; UnregisterPropertySetEvents must be called to
        /// detach them, or the base store keeps this manager alive.
        /// </summary>
        public PropertiesInfoStoreVisualManager(PropertiesInfoStore store)
            : base(store)
        {
            InfoStore baseStore = store.BaseInfoStore;
            baseStore.PropertySetModified += (OnPropertySetModified);
            baseStore.PropertySetAssignedOrRemovedFromList += OnPropertySetAssignedOrRemoved;
        }
        #endregion

        #region Properties

        public override string MenuItemText
        {
            get { return "&Metadata"; }
        }
        #endregion

        #region Tree and icons support

        /// <summary>
        /// Called by the treeview when it needs the string
        /// the item name (title). We want the property set name.
        /// It is better to decide here because we may want to display
        /// the items property set title (instead of item title) in diffrenet cases.
        /// E.g.: In the future with transfered items.
        /// </summary>
        /// <param name="item"></param>
        /// <returns></returns>
        public override string GetItemTreeText(InfoItem item)
        {
            // This branch has no effect other than the sleep; when item is null, item.DisplayName
            // below throws.
            if (item == null || (item is PropertySetItem && ((PropertySetItem)item).BaseInfoItemPropertySet == null))
                Thread.Sleep(1); // a place for a breakpoint

            if (item is PropertySetItem && ((PropertySetItem)item).BaseInfoItemPropertySet != null)
                return ((PropertySetItem)item).BaseInfoItemPropertySet.Name;
            else
                return item.DisplayName;
        }

        /// <summary>
        /// Called by the treeview when it needs the font of the
        /// item node. const getter.
        /// <para>Returns Regular</para>
        /// </summary>
        /// <param name="item"></param>
        /// <returns></returns>
        public override System.Drawing.FontStyle GetItemTreeFontStyle(InfoItem item)
        {
            return System.Drawing.FontStyle.Regular;
        }

        /// <summary>
        /// Overriden in child classes to ceate and initialize
        /// icons used to display the item in the tree.
        /// Called, when the base clase supports this.
        /// </summary>
        protected override void InitializeImageList()
        {
            base.InitializeImageList();

            // A temporary manager for the base store is created only to take its icons and is
            // disposed before returning.
            InfoStoreVisualManager baseManager = ((PropertiesInfoStore)this._infoStore).BaseInfoStore.CreateVisualManager();
            Image propIcon, propItemIcon;
            if (baseManager is IPropertiesInfoStoreVisualSupport)
            {
                propIcon = ((IPropertiesInfoStoreVisualSupport)baseManager).PropertySetIcon;
                propItemIcon = ((IPropertiesInfoStoreVisualSupport)baseManager).PropertyItemIcon;
            }
            else
            {
                propIcon = EmbeddedResourcesManager.GetBitmap(GetType(), "propertySet");
                propItemIcon = EmbeddedResourcesManager.GetBitmap(GetType(), "property");
            }

            // propertySet
            _imageList.Images.Add(propIcon, Color.Fuchsia);
            // The index is read right after Add, so it is the position of the image just added;
            // Fuchsia is the transparent colour.
            _propertySetIconIndex = _imageList.Images.Count - 1;

            // property
            _imageList.Images.Add(propItemIcon, Color.Fuchsia);
            _propertyTypeIconIndex = _imageList.Images.Count - 1;

            // Detaches the temporary manager's events before disposing it, so it leaves no
            // handlers on the store.
            baseManager.DisposeEvents();
            baseManager.Dispose();
        }

        /// <summary>
        /// Returns the index of the icon used for the required item.
        /// </summary>
        /// <param name="item">The item for wich to return the icon</param>
        /// <returns>The index of the icon used for the required item.</returns>
        public override int GetImageListIcon(InfoItem item)
        {
            // Only the two item kinds of a metadata tree are supported; any other type throws
            // DEUnexpectedException.
            if (item is PropertySetItem) return _propertySetIconIndex;
            if (item is PropertyItem) return _propertyTypeIconIndex;

            throw new DEUnexpectedException();
        }

        /// <summary>
        /// Returns the index of the overlay used for the required item.
        /// Called when the flag is set on the tree manager.
        /// </summary>
        /// <param name="item">The item for wich to return the overlay</param>
        /// <returns>The index of the overlay used for the required item.</returns>
        public override int GetImageListOverlay(InfoItem item)
        {
            bool use = false;
            if (item is PropertySetItem)
            {
                PropertySetItem psItem = (PropertySetItem)item;
                if ((psItem.BaseInfoItemPropertySet != null) && (psItem.BaseInfoItemPropertySet.ReadOnly))
                    use = true;
            }
            else if (item is PropertyItem)
            {
                PropertyItem propertyItem = (PropertyItem)item;

                if (propertyItem.InfoItemProperty != null)
                {
                    // This assumes InfoItemPropertySet is not null whenever InfoItemProperty is
                    // set.
                    if (propertyItem.InfoItemPropertySet.ReadOnly || (propertyItem.InfoItemProperty.CanBeModified == false))
                        use = true;
                }
            }

            // Overlay index 0 means no overlay, and 4 is the read-only overlay in the image list.
            if (!use) return 0; // no overlay

            return 4; // read-only overlay
        }

        public override string GetItemTreeToolTip(InfoItem item)
        {
            // Items that are not property sets show their URL.
            if (!(item is PropertySetItem)) return item.Url;

            int count = 0;
            InfoItemPropertySet set = ((PropertySetItem)item).BaseInfoItemPropertySet;
            // Usage is counted only when the base store has roots; otherwise the tooltip says "Not
            // in use".
            if (((PropertiesInfoStore)this._infoStore).BaseInfoStore.Roots.Count > 0)
            {
                // Containers marked as deleted are skipped, so pending deletions lower the count.
                count = ((PropertiesInfoStore)this._infoStore).BaseInfoStore.GetCompositesUsingChildrenPropertySet(set).AsParallel().Count(c => !c.IsDeleted);
            }

            if (count == 0) return "Not in use";

            return "Used in " + count + " containers";
        }
        #endregion

        #region IsVisible - overrides

        /// <summary>
        /// Checks if an item is visible in this instance of the <see cref="Talnelio.DE2.BusinessLogic.PropertiesInfoStore"/> class.
        /// </summary>
        /// <param name="item"></param>
        /// <returns>true - if item is visible</returns>
        public override bool IsVisible(InfoItem item)
        {
            if (!base.IsVisible(item))
                return false;
            if (item is PropertySetItem && ((PropertySetItem)item).BaseInfoItemPropertySet != null)
            {
                // Sets used for composite items and hidden sets are never shown in this tree.
                if (((PropertySetItem)item).BaseInfoItemPropertySet.CompositeItemsPropertySet || ((PropertySetItem)item).BaseInfoItemPropertySet.IsHidden)
                    return false;
            }
            
            if (item is PropertyItem && ((PropertyItem)item).InfoItemProperty != null)
            {
                if (((PropertyItem)item).InfoItemProperty.IsHidden)
                    return false;
            }

            return true;
        }

        #endregion

        #region GetCommands - overrides

        /// <summary>
        /// Prepares the list of commands for this item. 
        /// Override it in the inherited manager classes.
        /// </summary>
        /// <returns>A list of commands for an item.</returns>
        public override ListDictionary GetCommands()
        {
            var dicCommands = new ListDictionary();

            // Duplicate Property Set
            if (_infoStore.Location == InfoStoreLocation.Target)
            {
                // Duplicating is offered only for target stores, because the Duplicate command is
                // added only when the location is Target.
                dicCommands.Add("Duplica&te", new CommandInstance(typeof(StartReplicatePropertySetCommand)));
            }

            // Navigate to Container
            dicCommands.Add("&Show usage", new CommandInstance(typeof(StartShowAllCompositesUsingPropertySetCommand)));

            // Attributes
            InfoStoreVisualManager baseManager =
                ((PropertiesInfoStore)base.InfoStore).BaseInfoStore.CreateVisualManager();
            // The base store's manager adds its own metadata commands to the same dictionary,
            // after the two added here.
            baseManager.GetMetaDataCommands(dicCommands);
            baseManager.Dispose();

            return dicCommands;
        }
        #endregion

        #region Events Handling

        /// <summary>
        /// Errors are swallowed on purpose so that a failed tree refresh never reaches the event
        /// source.
        /// </summary>
        private void OnPropertySetModified(object sender, InfoItemPropertySetEventArgs e)
        {
            // exit, irrelevant events
            if (InfoStore.IsReading || InfoStore.IsLoading)
                return;

            try
            {
                if ((_currPanel == null)
                    || (_currPanel.TreeView == null))
                    return;

                PropertySetItem propItem = ((PropertiesInfoStore)this.InfoStore).GetPropertySetItem(e.PropertySet);

                TreeNode node = null;

                if (propItem != null)
                    node = _currPanel.TreeView.GetInfoItemNode(propItem);

                if (node == null) return;

                // only on rename we update all the children.
                // the children in the InfoProject are updated at load
                if (e.PropertySet.Name.CompareTo(node.Text) != 0)
                {
                    foreach (PropertyItem item in propItem.AllDescendants)
                    {
                        item.Url = e.PropertySet.Name + "/" + item.Name;
                    }
                }

                // Runs for every relevant change, not only for renames.
                this.RefreshItems();
            }
            catch
            {
            }
        }

        private void OnPropertySetAssignedOrRemoved(object sender, InfoItemPropertySetEventArgs e)
        {
            // exit, irrelevant events
            if (InfoStore.IsReading || InfoStore.IsLoading)
                return;

            if ((_currPanel == null)
                || (_currPanel.TreeView == null))
                return;

            try
            {
                PropertySetItem psi = ((PropertiesInfoStore)this.InfoStore).GetPropertySetItem(e.PropertySet);
                if (psi != null)
                {
                    TreeNode node = _currPanel.TreeView.GetInfoItemNode(psi);
                    if (node != null)
                    {
                        // Only the tooltip changes, because assigning or removing a set changes
                        // only the usage count.
                        node.ToolTipText = this.GetItemTreeToolTip(psi);
                    }
                }
            }
            catch
            {
            }
        }

        public void UnregisterPropertySetEvents()
        {
            InfoStore store = ((PropertiesInfoStore)this.InfoStore).BaseInfoStore;
            store.PropertySetModified -= OnPropertySetModified;
            store.PropertySetAssignedOrRemovedFromList -= OnPropertySetAssignedOrRemoved;
        }
        #endregion
    }
}
