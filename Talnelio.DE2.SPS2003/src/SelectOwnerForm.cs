/*
 * A dialog that lets the user pick one AD user as owner from a store's security users. The
 * constructor creates a security visual manager for icons. Fill then keeps only the ADUser
 * entries, sorts them and hands them to a virtual, filterable list view, which builds each row
 * through CreateListViewItem. Typing in the filter box refilters the list, selection changes drive
 * SelectedEntity and the OK button's enabled state, and a double-click closes the dialog with OK.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.ComponentModel;

using Talnelio.Common;
using Talnelio.Common.Security;
using Talnelio.Common.Windows;
using Talnelio.Common.Branding;

using Talnelio.DE2.Common;
using Talnelio.DE2.BusinessLogic;
using Talnelio.DE2.BusinessLogic.Security;

namespace Talnelio.DE2.SPS2003
{
	public class SelectOwnerForm : Form
	{
		private readonly IContainer							components;
		private Talnelio.Common.Windows.ListViewVirtualModeFiltered listViewAllMembers;
		private ColumnHeader								columnHeaderAllMembersName;
		private Label										labelFilter;
		private TextBox										textBoxAllMembersFilter;
		private Button										buttonCancel;
		private Button										buttonOK;
		private readonly InfoStoreSecurity					_security;
		private InfoStoreSecurityVisualManager				_securityVisualManager;
		private ADUser										_selectedEntity;

		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SelectOwnerForm));
			this.labelFilter = new System.Windows.Forms.Label();
			this.textBoxAllMembersFilter = new System.Windows.Forms.TextBox();
			this.buttonCancel = new System.Windows.Forms.Button();
			this.buttonOK = new System.Windows.Forms.Button();
			this.listViewAllMembers = new Talnelio.Common.Windows.ListViewVirtualModeFiltered();
			this.columnHeaderAllMembersName = new System.Windows.Forms.ColumnHeader();
			this.SuspendLayout();
			// 
			// labelFilter
			// 
			this.labelFilter.Location = new System.Drawing.Point(10, 246);
			this.labelFilter.Name = "labelFilter";
			this.labelFilter.Size = new System.Drawing.Size(40, 16);
			this.labelFilter.TabIndex = 16;
			this.labelFilter.Text = "Filter:";
			// 
			// textBoxAllMembersFilter
			// 
			this.textBoxAllMembersFilter.Location = new System.Drawing.Point(56, 246);
			this.textBoxAllMembersFilter.Name = "textBoxAllMembersFilter";
			this.textBoxAllMembersFilter.Size = new System.Drawing.Size(224, 20);
			this.textBoxAllMembersFilter.TabIndex = 15;
			this.textBoxAllMembersFilter.TextChanged += new System.EventHandler(this.textBoxAllMembersFilter_TextChanged);
			// 
			// buttonCancel
			// 
			this.buttonCancel.Anchor = System.Windows.Forms.AnchorStyles.Bottom;
			this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.buttonCancel.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.buttonCancel.Location = new System.Drawing.Point(151, 275);
			this.buttonCancel.Name = "buttonCancel";
			this.buttonCancel.Size = new System.Drawing.Size(75, 23);
			this.buttonCancel.TabIndex = 19;
			this.buttonCancel.Text = "Cancel";
			// 
			// buttonOK
			// 
			this.buttonOK.Anchor = System.Windows.Forms.AnchorStyles.Bottom;
			this.buttonOK.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.buttonOK.Enabled = false;
			this.buttonOK.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.buttonOK.Location = new System.Drawing.Point(63, 275);
			this.buttonOK.Name = "buttonOK";
			this.buttonOK.Size = new System.Drawing.Size(75, 23);
			this.buttonOK.TabIndex = 18;
			this.buttonOK.Text = "OK";
			// 
			// listViewAllMembers
			// 
			this.listViewAllMembers.AllFilteredItems = ((System.Collections.ICollection)(resources.GetObject("listViewAllMembers.AllFilteredItems")));
			this.listViewAllMembers.AllItems = ((System.Collections.ICollection)(resources.GetObject("listViewAllMembers.AllItems")));
			this.listViewAllMembers.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeaderAllMembersName});
			this.listViewAllMembers.FilteringDelay = 100;
			this.listViewAllMembers.FilterText = "";
			this.listViewAllMembers.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
			this.listViewAllMembers.HideSelection = false;
			this.listViewAllMembers.Location = new System.Drawing.Point(8, 12);
			this.listViewAllMembers.MultiSelect = false;
			this.listViewAllMembers.Name = "listViewAllMembers";
			this.listViewAllMembers.Size = new System.Drawing.Size(272, 228);
			this.listViewAllMembers.TabIndex = 17;
			this.listViewAllMembers.UseCompatibleStateImageBehavior = false;
			this.listViewAllMembers.View = System.Windows.Forms.View.Details;
			this.listViewAllMembers.VirtualMode = true;
			this.listViewAllMembers.DoubleClick += new System.EventHandler(this.listViewAllMembers_DoubleClick);
			this.listViewAllMembers.ItemSelectionChanged += new System.Windows.Forms.ListViewItemSelectionChangedEventHandler(this.listViewAllMembers_ItemSelectionChanged);
			// 
			// columnHeaderAllMembersName
			// 
			this.columnHeaderAllMembersName.Text = "Name";
			this.columnHeaderAllMembersName.Width = 240;
			// 
			// SelectOwnerForm
			// 
			this.AcceptButton = this.buttonOK;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this.buttonCancel;
			this.ClientSize = new System.Drawing.Size(288, 305);
			this.Controls.Add(this.buttonCancel);
			this.Controls.Add(this.buttonOK);
			this.Controls.Add(this.listViewAllMembers);
			this.Controls.Add(this.labelFilter);
			this.Controls.Add(this.textBoxAllMembersFilter);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
			this.Icon = Branding.WindowsIcon;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "SelectOwnerForm";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Select Owner";
			this.ResumeLayout(false);
			this.PerformLayout();

		}

		public SelectOwnerForm( InfoStoreSecurity security )
		{
			if ( security == null )
			{
				throw new NullReferenceException( "security" );
			}

			this._security			= security;
			this._securityVisualManager = this._security.CreateVisualManager();
			
			InitializeComponent();
			
			// Overrides the designer value of 100 with 500.
			listViewAllMembers.FilteringDelay = 500;
			listViewAllMembers.SmallImageList = this._securityVisualManager.GetSecurityEntityImageList();
			// The list view builds its rows for AllItems through this delegate.
			listViewAllMembers.SetCreateListViewItemDelegate( new ListViewVirtualModeFiltered.CreateListViewItem( this.CreateListViewItem ) );
			Fill();
		}

		protected override void Dispose( bool disposing )
		{
			if ( disposing )
			{
				// The manager is set to null after disposal, so a second Dispose call skips it.
				if ( this._securityVisualManager != null )
				{
					this._securityVisualManager.Dispose();
					this._securityVisualManager = null;
				}

				if ( components != null )
				{
					components.Dispose();
				}
			}

			base.Dispose( disposing );
		}

		protected void Fill()
		{
			UserCollection users = this._security.Users;

			List<ADUser> filteredUsers = new List<ADUser>();
			
			for ( int i = 0; i < users.Count; i++ )
			{
				// Users that are not ADUser are left out of the list.
				if ( users[ i ] is ADUser )
				{
					filteredUsers.Add( users[ i ] as ADUser );
				}
			}
			
			// Sorting happens before the list is handed over, so rows appear in ADUserComparer
			// order.
			filteredUsers.Sort( new ADUserComparer() );
			listViewAllMembers.AllItems = filteredUsers;
		}

		private ListViewItem CreateListViewItem( object o )
		{
			// Any object that is not an ADUser is rejected; a row shows the object's ToString
			// text, takes its icon from the visual manager and keeps the user in Tag.
			if ( ( o is ADUser ) == false )
			{
				throw new DEUnexpectedException( "SecurityEntity" );
			}

			return new ListViewItem( o.ToString(), this._securityVisualManager.GetImageListIconIndex( (ADUser)o ) ) { Tag = o };
		}

		public ADUser SelectedEntity
		{
			get
			{
				return this._selectedEntity;
			}
		}

		private void textBoxAllMembersFilter_TextChanged(object sender, EventArgs e)
		{
			listViewAllMembers.FilterText = textBoxAllMembersFilter.Text;
		}

		private void listViewAllMembers_ItemSelectionChanged( object sender, ListViewItemSelectionChangedEventArgs e )
		{
			if ( listViewAllMembers.SelectedItems.Count > 0 )
			{
				this._selectedEntity = listViewAllMembers.SelectedItems[ 0 ] as ADUser;
			}
			else
			{
				this._selectedEntity = null;
			}

			buttonOK.Enabled = ( this._selectedEntity != null );
		}

		private void listViewAllMembers_DoubleClick( object sender, EventArgs e )
		{
			// A double-click accepts the dialog directly, the same way pressing OK would.
			this.DialogResult = DialogResult.OK;
			this.Close();
		}
	
	}
}
