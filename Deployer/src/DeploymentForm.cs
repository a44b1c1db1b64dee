/*
 * Implements a modal dialog in which the user picks a target item in the target info store for an
 * action on a set of source items. The constructor asks the target store for a visual manager and
 * docks its target tree view panel into the form. A designer-enabled timer then polls the
 * selection and enables OK only for a usable target. A usable target is a first selected item that
 * is neither broken nor migrated, and that can accept at least one source item. Callers read
 * TargetInfoStore and SelectedItems after the dialog closes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Resources;
using System.Windows.Forms;
using Talnelio.Common.Branding;
using Talnelio.DE2.BusinessLogic;
using Talnelio.DE2.GUI;
using Talnelio.DE2.Common;


namespace Talnelio.DE2
{
	public class DeploymentForm : Form
	{
		private Panel panel1;
		private Button buttonOK;
		private Button buttonCancel;
		private ToolTip toolTip1;
		private Label label1;
		private Timer timer1;
		private IContainer components;
        private readonly InfoStore _targetInfoStore;
        private InfoStoreVisualManager _visualManager;
		private InfoStorePanel _panel;
	    private readonly InfoItemCollection _sourceItems;
	    private readonly ActionType _action;

		/// <summary>
		/// The panel is closed through the visual manager before its events and the control are
		/// disposed. The manager is disposed only afterwards, and property-set events are unhooked
		/// when it is a properties manager.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (_panel != null)
				{
					if (_visualManager != null)
					{
						_visualManager.ClosePanel(_panel);
					}
					_panel.DisposeEvents();
					_panel.Dispose();
					_panel = null;
				}
				if (_visualManager != null)
				{
					if (_visualManager is PropertiesInfoStoreVisualManager)
					{
						(_visualManager as PropertiesInfoStoreVisualManager).UnregisterPropertySetEvents();
					}
					_visualManager.Dispose();
					_visualManager = null;
				}
				if (this.components != null)
				{
					this.components.Dispose();
				}
			}
			base.Dispose(disposing);
		}

        public InfoStore TargetInfoStore
        {
            get
            {
                return _targetInfoStore;
            }
        }

        /// <summary>
        /// Reads straight from the visual manager, so it is valid only until Dispose clears that
        /// manager.
        /// </summary>
        public InfoItemCollection SelectedItems
        {
            get
            {
                return _visualManager.SelectedItems;
            }
        }

		#region Windows Form Designer generated code
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(DeploymentForm));
			this.panel1 = new System.Windows.Forms.Panel();
			this.buttonOK = new System.Windows.Forms.Button();
			this.buttonCancel = new System.Windows.Forms.Button();
			this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
			this.label1 = new System.Windows.Forms.Label();
			this.timer1 = new System.Windows.Forms.Timer(this.components);
			this.SuspendLayout();
			// 
			// panel1
			// 
			this.panel1.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.panel1.BackColor = System.Drawing.SystemColors.Info;
			this.panel1.Location = new System.Drawing.Point(16, 56);
			this.panel1.Name = "panel1";
			this.panel1.Size = new System.Drawing.Size(256, 216);
			this.panel1.TabIndex = 0;
			// 
			// buttonOK
			// 
			this.buttonOK.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.buttonOK.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.buttonOK.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.buttonOK.Location = new System.Drawing.Point(120, 280);
			this.buttonOK.Name = "buttonOK";
			this.buttonOK.TabIndex = 4;
			this.buttonOK.Text = "OK";
			// 
			// buttonCancel
			// 
			this.buttonCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.buttonCancel.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.buttonCancel.Location = new System.Drawing.Point(200, 280);
			this.buttonCancel.Name = "buttonCancel";
			this.buttonCancel.TabIndex = 5;
			this.buttonCancel.Text = "Cancel";
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(16, 8);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(200, 16);
			this.label1.TabIndex = 6;
			this.label1.Text = "Select target items:";
			// 
			// timer1
			// 
			this.timer1.Enabled = true;
			this.timer1.Tick += new System.EventHandler(this.timer1_Tick);
			// 
			// DeploymentForm
			// 
			this.AcceptButton = this.buttonOK;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this.buttonCancel;
			this.ClientSize = new System.Drawing.Size(288, 310);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.buttonCancel);
			this.Controls.Add(this.panel1);
			this.Controls.Add(this.buttonOK);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.Sizable;
			this.Icon = Branding.WindowsIcon;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "DeploymentForm";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Target Items";
			this.Closing += new System.ComponentModel.CancelEventHandler(this.DeploymentForm_Closing);
			this.ResumeLayout(false);

		}
		#endregion

        public DeploymentForm(InfoStore targetInfoStore, InfoItemCollection sourceItems, ActionType action)
        {
            InitializeComponent();
            // OK starts disabled and stays so until the first timer tick finds a valid selection.
            buttonOK.Enabled = false;
            if (targetInfoStore == null)
            {
                throw new ArgumentNullException("targetInfoStore");
            }
            _targetInfoStore = targetInfoStore;
			
			_sourceItems = sourceItems;
	        _action = action;
            _visualManager = targetInfoStore.CreateVisualManager();
            _visualManager.ToolTip = toolTip1;
			// The tree view is created without the flag's alternate behaviour and fills panel1.
			// Refresh and RefreshItems load the target store's items into it.
			_panel = _visualManager.CreatePanel(InfoStorePanelType.TargetTreeview, false);
			this.panel1.Controls.Add(_panel);
			_panel.Dock = DockStyle.Fill;
			_panel.Refresh();
			_panel.RefreshItems();
        }

	    private void timer1_Tick(object sender, EventArgs e)
	    {

            // The checks short-circuit, so CheckIfValidSelection runs only when the tree has nodes
            // and something is selected. Its indexing of item 0 therefore never sees an empty
            // selection.
            if ((_panel.TreeView.Nodes.Count == 0) || (_visualManager.SelectedItems.Count == 0) || (!CheckIfValidSelection()))
            {
				buttonOK.Enabled = false;
				return;
            }
        
			buttonOK.Enabled = true;
			
	    }

		private bool CheckIfValidSelection()
		{
            // Only the first selected item is judged, even when several are selected.
            InfoItem item = _visualManager.SelectedItems[0];

		    if (item.IsBroken )
		    {
		        return false;
		    }
            if (item.IsMigrationAPIMigratedItem)
            {
                return false;
            }
            List<InfoItem> invalidItems;
		    if (_action == ActionType.Copy || _action == ActionType.CopyOrMove)
		    {
		        CanCopyItemToItem(item, out invalidItems);

		    }
		    else
		    {
		        // Only Copy and CopyOrMove are handled; any other action throws on every check.
		        throw new DEUnexpectedException("actionType");
		    }
         
				// The selection is valid if at least one source item can go into the target. With
				// 3 source items and 2 rejected, 2 < 3 gives true. With all 3 rejected it gives
				// false, and with no source items 0 < 0 also gives false.
				if (invalidItems.Count < _sourceItems.Count)
				{
					return true;
				}
				return false;
		}




	    private void DeploymentForm_Closing(object sender, CancelEventArgs e)
	    {
		    var result = DialogResult;
	    }

        /// <summary>
        /// The target item's own store decides each copy, and every source item it refuses is
        /// collected into a fresh list.
        /// </summary>
        protected void CanCopyItemToItem(InfoItem item, out List<InfoItem> invalidItems)
        {
            invalidItems = new List<InfoItem>();
           
            foreach (InfoItem sourceItem in _sourceItems)
            {
                if (!item.InfoStore.CanCopyItemIntoItem(sourceItem, item))
                {
                    invalidItems.Add(sourceItem);
                }
            }
       }

	}
}
