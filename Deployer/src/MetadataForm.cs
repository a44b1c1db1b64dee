/*
 * Shows two metadata trees in one window: a source store at the top and a target store at the
 * bottom. Each incoming InfoStore is wrapped in a PropertiesInfoStore and given its own visual
 * manager, which builds a catalog panel. The form is the visual container for both managers, so
 * their selection changes, drag-and-drop notifications and deployment dialogs come back through
 * the members here. When MainForm raises InfoStoreChanged, the form tears down the source or
 * target side and rebuilds it around the new store. Several container members throw
 * NotSupportedException or do nothing, and event subscriptions are removed both when the form
 * closes and when it is disposed.
 */
#nullable enable
using System;
using System.ComponentModel;
using System.Windows.Forms;
using System.Drawing;
using Talnelio.Common.Branding;
using Talnelio.DE2.BusinessLogic;
using Talnelio.DE2.GUI;

namespace Talnelio.DE2
{
	/// <summary>
	/// Both visual managers set VisualContainer to this form, so every container call they make
	/// comes to the interface members below rather than to a shared window.
	/// </summary>
	public class MetadataForm : Form, IInfoStoreVisualContainer
    {
        #region Variables & Fields

        private MainMenu mainMenu1;
		private ToolTip toolTip;

		private Panel panelMain;
		private Panel panelTop;

        private Splitter splitter2;
        private Panel panelBottom;

        private System.Windows.Forms.Label labelBottom;
        private System.Windows.Forms.Label labelTop;

        private System.ComponentModel.IContainer components;


        /// <summary>
        /// Each wrapper is replaced, never mutated, when InfoStoreChanged delivers a new store, and
        /// its manager and panel are replaced together with it.
        /// </summary>
        private PropertiesInfoStore _sourceInfoStore;
        private PropertiesInfoStore _targetInfoStore;

        private PropertiesInfoStoreVisualManager _sourceVisualManager;
        private PropertiesInfoStoreVisualManager _targetVisualManager;

        /// <summary>
        /// Created by the managers and docked to fill panelTop or panelBottom; set to null in
        /// Dispose so a second Dispose skips them.
        /// </summary>
        private InfoStorePanel _sourcePanel;
        private InfoStorePanel _targetPanel;

        #endregion

        /// <summary>
        /// True only between NotifyStartDragDrop and NotifyEndDragDrop; a second start or an
        /// unmatched end throws InvalidOperationException.
        /// </summary>
        private bool _dragAndDropInProgress;
        /// <summary>
        /// Kept from the start notification so the end notification can copy these items; it is not
        /// cleared after the drop.
        /// </summary>
        private InfoItemCollection _draggedItems;

        /// <summary>
        /// Captured in the constructor, so it is whichever thread created the form; exposed through
        /// MainThread.
        /// </summary>
        public readonly System.Threading.Thread _mainThread;

		/// <summary>
		/// Stores and managers are built before InitializeComponent, but labels and panels are
		/// touched only after it, because panelTop, panelBottom and the labels exist only once
		/// InitializeComponent has run.
		/// </summary>
		public MetadataForm(InfoStore sourceInfoStore, InfoStore targetInfoStore)
		{
            // The source side is checked, built and subscribed before the target argument is
            // checked, so a null target throws after the source manager already holds this form's
            // handler.
            if (sourceInfoStore == null)
            {
                throw new ArgumentNullException("sourceInfoStore");
            }
            _sourceInfoStore = new PropertiesInfoStore(sourceInfoStore);
            _sourceVisualManager =
                new PropertiesInfoStoreVisualManager(_sourceInfoStore);
            _sourceVisualManager.VisualContainer = this;
            _sourceVisualManager.ItemSelectionChanged += OnItemSelectionChanged;

            if (targetInfoStore == null)
            {
                throw new ArgumentNullException("targetInfoStore");
            }
            _targetInfoStore = new PropertiesInfoStore(targetInfoStore);
            _targetVisualManager =
                new PropertiesInfoStoreVisualManager(_targetInfoStore);
            _targetVisualManager.VisualContainer = this;
            _targetVisualManager.ItemSelectionChanged += OnItemSelectionChanged;

            // Subscribes to an event on the MainForm instance, which keeps this form reachable
            // from it until the handler is removed in MetadataForm_Closed or Dispose.
            MainForm.Instance.InfoStoreChanged += OnInfoStoreChanged;

            InitializeComponent();
            
            // Replaces the designer's default label text; a store titled "Sales" gives "Sales
            // Metadata Structure".
            this.labelBottom.Text = _targetInfoStore.BaseInfoStore.Title + " Metadata Structure";
            this.labelTop.Text = _sourceInfoStore.BaseInfoStore.Title + " Metadata Structure";

            InfoStorePanel source = _sourceVisualManager.CreatePanel(InfoStorePanelType.Catalog);
            _sourcePanel = source;
            this.panelTop.Controls.Add(source);
            source.Dock = DockStyle.Fill;
            InfoStorePanel target = _targetVisualManager.CreatePanel(InfoStorePanelType.Catalog);
            _targetPanel = target;
            this.panelBottom.Controls.Add(target);
            target.Dock = DockStyle.Fill;
            // Both grids share one handler, which picks the manager from the item's store location
            // rather than from which grid sent the event.
            this._targetPanel.Grid.DoubleClick += new System.EventHandler(this._panelGrid_DoubleClick);
            this._sourcePanel.Grid.DoubleClick += new System.EventHandler(this._panelGrid_DoubleClick);

            _mainThread = System.Threading.Thread.CurrentThread;

            _targetPanel.IsMetadataForm = true;
            _sourcePanel.IsMetadataForm = true;
        }

        /// <summary>
        /// Ignores double-clicks when there is no current item or the item has no InfoItemProperty;
        /// otherwise the command runs only if it reports Enabled.
        /// </summary>
        private void _panelGrid_DoubleClick(object sender, System.EventArgs e)
        {
          if (  (PropertyItem)((InfoStoreGrid)sender).GetCurrentInfoItem()==null
                || ((PropertyItem)((InfoStoreGrid)sender).GetCurrentInfoItem()).InfoItemProperty == null)
            {
                return;
            }
          // A Source location goes to the source manager; any other location goes to the target
          // manager.
          var modifyCommand =
        ((PropertyItem)((InfoStoreGrid)sender).GetCurrentInfoItem()).InfoStore.Location ==
              InfoStoreLocation.Source
              ? new StartModifyPropertyCommand(
                  _sourceVisualManager, (PropertyItem)((InfoStoreGrid)sender).GetCurrentInfoItem())
              : new StartModifyPropertyCommand(
                  _targetVisualManager, (PropertyItem)((InfoStoreGrid)sender).GetCurrentInfoItem());
            if (modifyCommand.Enabled)
            {
                modifyCommand.Execute();
            }
        }

        /// <summary>
        /// Returns a manager only when its location matches and that manager's InfoStore compares
        /// equal to the argument. A Source-located store other than the one shown gives null, and
        /// so does any location other than Source or Target.
        /// </summary>
        public InfoStoreVisualManager GetVisualManager(InfoStore infoStore)
        {
            InfoStoreVisualManager visualManager;
            if (infoStore.Location == InfoStoreLocation.Source)
            {
                visualManager = _sourceVisualManager;
            }
            else if (infoStore.Location == InfoStoreLocation.Target)
            {
                visualManager = _targetVisualManager;
            }
            else
            {
                return null;
            }
            if (visualManager.InfoStore == infoStore)
            {
                return visualManager;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Items are loaded here rather than in the constructor, so both panels fill only once the
        /// form is shown.
        /// </summary>
        private void MetadataForm_Load(object sender, EventArgs e)
        {
            this._sourcePanel.RefreshItems();
            this._targetPanel.RefreshItems();
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
		{
			// Each panel has DisposeEvents called before Dispose, and each manager is unsubscribed
			// and has its property-set events unregistered before Dispose. Every field is then
			// nulled, so repeated disposal skips these steps.
			if (disposing)
			{
				if (components != null)
				{
					components.Dispose();
				}
                if (_targetPanel != null)
                {
                    _targetPanel.DisposeEvents();
                    _targetPanel.Dispose();
                    _targetPanel = null;
                }
                if (_sourcePanel != null)
                {
                    _sourcePanel.DisposeEvents();
                    _sourcePanel.Dispose();
                    _sourcePanel = null;
                }
                if (_sourceVisualManager != null)
                {
                    _sourceVisualManager.ItemSelectionChanged -= OnItemSelectionChanged;
                    _sourceVisualManager.UnregisterPropertySetEvents();
                    _sourceVisualManager.Dispose();
                    _sourceVisualManager = null;
                }
                if (_targetVisualManager != null)
                {
                    _targetVisualManager.ItemSelectionChanged -= OnItemSelectionChanged;
                    _targetVisualManager.UnregisterPropertySetEvents();
                    _targetVisualManager.Dispose();
                    _targetVisualManager = null;
                }
                MainForm.Instance.InfoStoreChanged -= OnInfoStoreChanged;
			}
			base.Dispose( disposing );
		}

		#region Windows Forms Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MetadataForm));
            this.mainMenu1 = new System.Windows.Forms.MainMenu(this.components);
			this.toolTip = new System.Windows.Forms.ToolTip(this.components);
			this.panelMain = new System.Windows.Forms.Panel();
			this.panelBottom = new System.Windows.Forms.Panel();
			this.splitter2 = new System.Windows.Forms.Splitter();
			this.panelTop = new System.Windows.Forms.Panel();
			this.labelBottom = new System.Windows.Forms.Label();
			this.labelTop = new System.Windows.Forms.Label();
			this.panelMain.SuspendLayout();
			this.SuspendLayout();
			// 
			// panelMain
			// 
			this.panelMain.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.panelMain.Controls.Add(this.panelBottom);
            this.panelMain.Controls.Add(this.splitter2);
            this.panelMain.Controls.Add(this.panelTop);
            this.panelMain.Location = new System.Drawing.Point(0, 24);
            this.panelMain.Name = "panelMain";
            this.panelMain.Size = new System.Drawing.Size(935, 470);
            this.panelMain.TabIndex = 5;
            // 
            // panelBottom
            // 
            this.panelBottom.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panelBottom.Location = new System.Drawing.Point(0, 141);
            this.panelBottom.Name = "panelBottom";
            this.panelBottom.Size = new System.Drawing.Size(935, 329);
            this.panelBottom.TabIndex = 7;
            // 
            // splitter2
            // 
            this.splitter2.Dock = System.Windows.Forms.DockStyle.Top;
            this.splitter2.Location = new System.Drawing.Point(0, 136);
            this.splitter2.Name = "splitter2";
            this.splitter2.Size = new System.Drawing.Size(935, 5);
            this.splitter2.TabIndex = 6;
            this.splitter2.TabStop = false;
            // 
            // panelTop
            // 
            this.panelTop.Dock = System.Windows.Forms.DockStyle.Top;
            this.panelTop.Location = new System.Drawing.Point(0, 0);
            this.panelTop.Name = "panelTop";
            this.panelTop.Size = new System.Drawing.Size(935, 136);
            this.panelTop.TabIndex = 5;
            // 
            // labelBottom
            // 
            this.labelBottom.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.labelBottom.Location = new System.Drawing.Point(0, 502);
            this.labelBottom.Name = "labelBottom";
            this.labelBottom.Size = new System.Drawing.Size(935, 19);
            this.labelBottom.TabIndex = 8;
            this.labelBottom.Text = "Target location properties";
            this.labelBottom.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // labelTop
            // 
            this.labelTop.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.labelTop.Location = new System.Drawing.Point(0, 0);
            this.labelTop.Name = "labelTop";
            this.labelTop.Size = new System.Drawing.Size(935, 19);
            this.labelTop.TabIndex = 9;
            this.labelTop.Text = "Source location properties";
            this.labelTop.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // MetadataForm
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.ClientSize = new System.Drawing.Size(935, 523);
            this.Controls.Add(this.labelTop);
            this.Controls.Add(this.labelBottom);
            this.Controls.Add(this.panelMain);
            this.Icon = Branding.WindowsIcon;
            this.Menu = this.mainMenu1;
            this.KeyPreview = true;
            this.MinimumSize = new System.Drawing.Size(256, 168);
            this.Name = "MetadataForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Metadata Editor";
            this.Closed += new System.EventHandler(this.MetadataForm_Closed);
            this.Load += new System.EventHandler(this.MetadataForm_Load);
            this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.MetadataForm_KeyDown);
            this.panelMain.ResumeLayout(false);
            this.ResumeLayout(false);

		}
		#endregion

        #region IInfoStoreVisualContainer Members

        /// <summary>
        /// Returns false, in line with both AddStore overloads throwing NotSupportedException.
        /// </summary>
        public bool CanAddStores
        {
            get { return false; }
        }

        public InfoStorePanel AddStore(InfoStore store, InfoStoreLocation location)
        {
            throw new NotSupportedException();
        }

        public InfoStorePanel AddStore(InfoStore store, InfoStoreLocation location, bool replace)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// The dragSource argument is not used; only the dragged items are remembered.
        /// </summary>
        public void NotifyStartDragDrop(InfoStoreVisualManager dragSource, InfoItemCollection draggedItems)
        {
            if (_dragAndDropInProgress)
            {
                throw new InvalidOperationException();
            }
            _dragAndDropInProgress = true;
            _draggedItems = draggedItems;
        }

        /// <summary>
        /// The flag is cleared before the action is checked, so any action ends the drag, but only
        /// Copy changes data: the remembered items are copied into targetItem's store at
        /// targetItem. The dragTarget argument is not used.
        /// </summary>
        public void NotifyEndDragDrop(InfoStoreVisualManager dragTarget, InfoItem targetItem, DragDropAction action)
        {
            if (!_dragAndDropInProgress)
            {
                throw new InvalidOperationException();
            }
            _dragAndDropInProgress = false;

            if (action == DragDropAction.Copy)
            {
                targetItem.InfoStore.CopyItemsFromSource(this._draggedItems, targetItem);
            }
        }

        public bool DragAndDropInProgress
        {
            get { return _dragAndDropInProgress; }
        }

        public ToolTip ToolTip
        {
            get { return this.toolTip; }
        }

        public void ShowProperties()
        {
        }

        /// <summary>
        /// For Deploy the dialog receives the PropertiesInfoStore wrapper; for any other action it
        /// receives the underlying base store. The result is read before the using block disposes
        /// the dialog, and it is null unless the dialog returns OK.
        /// </summary>
        public InfoItemCollection ShowDeploymentTarget(InfoItemCollection sourceItems, ActionType action)
        {
            InfoItemCollection destinationSites = null;
            using (DeploymentForm deploywnd = new DeploymentForm(
                action == ActionType.Deploy ? (InfoStore)_targetInfoStore : _targetInfoStore.BaseInfoStore,
                sourceItems,
                action))
            {
                deploywnd.Owner = this;
                if (deploywnd.ShowDialog(this) == DialogResult.OK)
                {
                    destinationSites = deploywnd.SelectedItems;
                }
            }
            return destinationSites;
        }

        /// <summary>
        /// Returns the wrapper, not its BaseInfoStore; GetSourceInfoStore below does the same.
        /// </summary>
        public InfoStore GetTargetInfoStore()
        {
            return _targetInfoStore;
        }

        public InfoStore GetSourceInfoStore()
        {
            return _sourceInfoStore;
        }

        public void SetTargetInfoStoreFocus(InfoStore targetInfoStore)
        {
        }

        public void SetSourceInfoStoreFocus(InfoStore sourceInfoStore)
        {
        }

        public string AddToolBarImage(Image image)
        {
            throw new NotSupportedException();
        }

        public void NotifySelectionChanged(int selectedCount, int totalCount)
        {
        }

        public System.Threading.Thread MainThread
        {
            get { return _mainThread; }
        }

        public Form CurrentForm
        {
            get { return this; }
        }

        public void NavigateToPropertySet(InfoItemPropertySet propertySet)
        {
            throw new NotSupportedException();
        }

        #endregion

        #region Dummies

        /// <summary>
        /// Raises each of the four events with a null sender and null arguments; the null! only
        /// silences nullable warnings and does not check for handlers.
        /// </summary>
        public void Dummy()
        {
            DragDropStarted(null, null!);
            DragDropEnded(null, null!);
            ItemSelected(null, null!);
            ItemSelectionChanged(null, null!);
        }

        /// <summary>
        /// A null store is ignored. A Target location rebuilds the bottom side and any other
        /// location rebuilds the top. On each side the old manager is unsubscribed, unregistered
        /// and disposed, and the old panel is removed and has its events detached before new ones
        /// are built.
        /// </summary>
        protected void OnInfoStoreChanged(object sender, InfoStoreEventArgs e)
        {
            if (e.InfoStore == null)
            {
                return;
            }
            if (e.InfoStore.Location == InfoStoreLocation.Target)
            {
                _targetVisualManager.ItemSelectionChanged -= OnItemSelectionChanged;
                _targetVisualManager.UnregisterPropertySetEvents();
                _targetVisualManager.Dispose();
                this.panelBottom.Controls.Remove(_targetPanel);
                _targetPanel.DisposeEvents();
                _targetPanel = null;
                _targetInfoStore = new PropertiesInfoStore(e.InfoStore);
                _targetVisualManager =
                    new PropertiesInfoStoreVisualManager(_targetInfoStore);
                _targetVisualManager.VisualContainer = this;
                _targetPanel = _targetVisualManager.CreatePanel(InfoStorePanelType.Catalog);
                _targetPanel.Grid.DoubleClick += new System.EventHandler(this._panelGrid_DoubleClick);
                _targetPanel.IsMetadataForm = true;
                this.panelBottom.Controls.Add(_targetPanel);
                _targetPanel.Dock = DockStyle.Fill;
                // Refreshed immediately because the form's Load has already run when a store
                // changes on an open form.
                _targetPanel.RefreshItems();
                this.labelBottom.Text = _targetInfoStore.BaseInfoStore.Title + " Metadata Structure";
                // Resubscribed only after the new panel is built, so it receives no selection
                // events while the side is being rebuilt.
                _targetVisualManager.ItemSelectionChanged += OnItemSelectionChanged;
            }
            else
            {
                _sourceVisualManager.ItemSelectionChanged -= OnItemSelectionChanged;
                _sourceVisualManager.UnregisterPropertySetEvents();
                _sourceVisualManager.Dispose();
                this.panelTop.Controls.Remove(_sourcePanel);
                _sourcePanel.DisposeEvents();
                _sourcePanel = null;
                _sourceInfoStore = new PropertiesInfoStore(e.InfoStore);
                _sourceVisualManager =
                    new PropertiesInfoStoreVisualManager(_sourceInfoStore);
                _sourceVisualManager.VisualContainer = this;
                _sourcePanel = _sourceVisualManager.CreatePanel(InfoStorePanelType.Catalog);
                _sourcePanel.Grid.DoubleClick += new System.EventHandler(this._panelGrid_DoubleClick);
                _sourcePanel.IsMetadataForm = true;
                this.panelTop.Controls.Add(_sourcePanel);
                _sourcePanel.Dock = DockStyle.Fill;
                _sourcePanel.RefreshItems();
                this.labelTop.Text = _sourceInfoStore.BaseInfoStore.Title + " Metadata Structure";

                _sourceVisualManager.ItemSelectionChanged += OnItemSelectionChanged;
            }
        }

        public event System.EventHandler<InfoDragEventArgs> DragDropStarted;
        public event System.EventHandler<InfoDragDropEventArgs> DragDropEnded;
		public event System.EventHandler<InfoItemModifiedEventArgs> ItemSelected;
        public event System.EventHandler<Talnelio.DE2.BusinessLogic.InfoItemsEventArgs> ItemSelectionChanged;
		#endregion

        public void NotifyVisualManagerFocused(InfoStoreVisualManager vm)
        {
        }

        /// <summary>
        /// Re-raises with the original sender, so listeners can tell which manager's selection
        /// changed.
        /// </summary>
        private void OnItemSelectionChanged(object sender, Talnelio.DE2.BusinessLogic.InfoItemsEventArgs e)
        {
            if (ItemSelectionChanged != null)
            {
                ItemSelectionChanged(sender, e);
            }
        }

        /// <summary>
        /// Every root of both stores is cast to PropertySetItem and compared with the requested
        /// set. A match can be selected in both panels, but only the target tree takes focus, so
        /// focus ends up on the target whenever it matches.
        /// </summary>
        public void SelectPropertySet(InfoItemPropertySet propertySet)
        {
            foreach (CompositeInfoItem rootItem in _sourceVisualManager.InfoStore.Roots)
            {
                PropertySetItem propertySetItem = (PropertySetItem)rootItem;
                if (propertySetItem.BaseInfoItemPropertySet == propertySet)
                {
                    _sourcePanel.SelectInfoItem(propertySetItem);
                }
            }

            foreach (CompositeInfoItem rootItem in _targetVisualManager.InfoStore.Roots)
            {
                PropertySetItem propertySetItem = (PropertySetItem)rootItem;
                if (propertySetItem.BaseInfoItemPropertySet == propertySet)
                {
                    _targetPanel.SelectInfoItem(propertySetItem);
                    _targetPanel.TreeView.Focus();
                }
            }
        }

        /// <summary>
        /// Detaches the same handlers and property-set events that Dispose detaches again later, so
        /// each manager gets UnregisterPropertySetEvents twice on a normal close.
        /// </summary>
        private void MetadataForm_Closed(object sender, EventArgs e)
        {
            _targetVisualManager.UnregisterPropertySetEvents();
            _targetVisualManager.ItemSelectionChanged -= OnItemSelectionChanged;
            MainForm.Instance.InfoStoreChanged -= OnInfoStoreChanged;
            _sourceVisualManager.UnregisterPropertySetEvents();
            _sourceVisualManager.ItemSelectionChanged -= OnItemSelectionChanged;
        }

        /// <summary>
        /// KeyPreview is set in InitializeComponent, so Escape reaches this handler even while a
        /// grid or tree has focus.
        /// </summary>
        private void MetadataForm_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Escape)
            {
                this.Close();
            }
        }
    }
}
