/*
 * Shows a dialog listing the security entities (users and groups) attached to one InfoItem,
 * limited to the entity types that InfoStoreSecurity supports for that item and the ACL flag. The
 * constructor builds the controls and a visual manager, then Fill loads the rows, builds the
 * Create menu from the manager's entity-type-to-command map, and subscribes to the store's add,
 * modify and remove events. Every selection change rebuilds the update and delete commands by
 * reflection and re-enables the buttons. Store events and the delete handler keep the list and
 * _userToLvi in step, closing unsubscribes, and Dispose releases the manager and filter.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Resources;

using Talnelio.DE2.Common;
using Talnelio.Common;
using Talnelio.Common.Security;
using Talnelio.Common.Branding;
using Talnelio.Common.Windows;
using Talnelio.DE2.BusinessLogic.Security.Commands;

namespace Talnelio.DE2.BusinessLogic.Security
{
	public class ManageSecurityEntitiesForm : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.TextBox textBoxFindName;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.ListView listViewUsers;
		private System.Windows.Forms.ColumnHeader columnHeader2;
		private System.Windows.Forms.ColumnHeader columnHeader3;
		private System.Windows.Forms.Button buttonUpdateEntity;
		private System.Windows.Forms.Button buttonCancel;
		private System.Windows.Forms.Button buttonOK;
		private System.Windows.Forms.Button buttonCreateEntity;
		private System.Windows.Forms.Button buttonDeleteEntity;
		private System.Windows.Forms.ContextMenu contextMenuEntityType;
		private readonly System.ComponentModel.IContainer components = null;

		/// <summary>
		/// One entry per listed row; Dictionary.Add throws on a duplicate entity, so callers check
		/// ContainsKey before adding.
		/// </summary>
		private readonly Dictionary<SecurityEntity, ListViewItem> _userToLvi = new Dictionary<SecurityEntity, ListViewItem>();
		private ListViewFilter lvFilter = null;

		private readonly Hashtable _menuItemToEntityType = new Hashtable();
		/// <summary>
		/// Each Create menu item maps to one command instance, built once in InitializeButtons.
		/// </summary>
		private readonly Dictionary<MenuItem, InfoItemCommand> _menuItemToCommand = new Dictionary<MenuItem, InfoItemCommand>();

		private readonly InfoStoreSecurity _sec;
		private readonly InfoItem _item;
		private InfoStoreSecurityVisualManager _securityVisualManager;
		/// <summary>
		/// Affects which entity types are listed and is passed to every create command.
		/// </summary>
		private readonly bool _forAcl = false;
		
		/// <summary>
		/// The update and delete commands are rebuilt by RefreshButtons from the current selection;
		/// the Type fields below are the classes it instantiates.
		/// </summary>
		private InfoItemCommand _updateCommand = null;
		private InfoItemCommand _deleteCommand = null;
		private Type _updateCommandType = null;
		private Type _deleteCommandType = null;



        /// <summary>
        /// Null arguments raise NullReferenceException. InitializeComponent must run before the
        /// image list is assigned to listViewUsers, and Fill comes last because it needs both the
        /// controls and the visual manager.
        /// </summary>
        public ManageSecurityEntitiesForm(InfoStoreSecurity sec, InfoItem item, bool forAcl)
		{
			if (sec == null)
			{
				throw new NullReferenceException("sec");
			}
			
			if (item == null)
			{
				throw new NullReferenceException("item");
			}

			InitializeComponent();
			this.Icon = Branding.WindowsIcon;

			_sec = sec;
			_item = item;
			_forAcl = forAcl;
			_securityVisualManager = _sec.CreateVisualManager();
			listViewUsers.SmallImageList = _securityVisualManager.GetSecurityEntityImageList();

			Fill();
		}

		/// <summary>
		/// InitializeButtons must precede RefreshButtons, which reads the command types and the
		/// menu item count; the handlers attached here are detached in
		/// ManageSecurityEntitiesForm_Closing.
		/// </summary>
		protected void Fill()
		{
			FillList();
			InitializeButtons();
			RefreshButtons();

			lvFilter = new ListViewFilter(textBoxFindName, listViewUsers);
			lvFilter.FilteringComplete += new EventHandler(lvFilter_FilteringComplete);

			_sec.ItemEntitiesAdded += new EventHandler<ItemSecurityEntityEventArgs>(OnItemEntitiesAdded);
			_sec.ItemEntitiesModified += new EventHandler<ItemSecurityEntityEventArgs>(OnItemEntitiesModified);
			_sec.ItemEntitiesRemoved += new EventHandler<ItemSecurityEntityEventArgs>(OnItemEntitiesRemoved);
		}

		private void lvFilter_FilteringComplete(object sender, EventArgs e)
		{
			// Once filtering leaves nothing selected, this drops commands built for the earlier
			// selection.
			if (listViewUsers.SelectedItems.Count == 0)
			{
				RefreshButtons();
			}
		}

		private void FillList()
		{
			listViewUsers.Items.Clear();
			_userToLvi.Clear();

			List<Type> validTypes = new List<Type>(_sec.GetSupportedEntityTypes(_item, _forAcl));
			List<SecurityEntity> ents = _sec.GetItemSecurityEntities(_item);
			foreach (SecurityEntity entity in ents)
			{
				// GetType is compared exactly, so a subclass of a supported type is not listed;
				// entities flagged IsDeleted are skipped.
				if (validTypes.Contains(entity.GetType()) && !entity.IsDeleted)
				{
					AddSecurityEntity(entity, false);
				}
			}
			// ListView sorts by item text, which is the entity name in the first column.
			listViewUsers.Sorting = SortOrder.Ascending;
		}

		protected void InitializeButtons()
		{
			ManageSecurityEntitiesDlgButtons dlgButtons =
				_securityVisualManager.GetManageSecurityEntitiesDlgButtonCommands(_item);

			// With no map, no menu items are made and the Create button stays disabled.
			if (dlgButtons.EntityTypeToCommand != null)
			{
				foreach (DictionaryEntry valuePair in dlgButtons.EntityTypeToCommand)
				{
					Type curEntityType = (Type) valuePair.Key;
					string text = _securityVisualManager.GetEntityTypeDisplayName(curEntityType);

					Type curCommandType = (Type) valuePair.Value;
					// An entity type with a null command type gets no menu entry.
					if (curCommandType != null)
					{
						MenuItem curMenuItem = new MenuItem(text, new EventHandler(contextMenuItem_Click));
						contextMenuEntityType.MenuItems.Add(curMenuItem);

						_menuItemToEntityType.Add(curMenuItem, curEntityType);

						// The command class needs a constructor taking (InfoItem, Type, bool);
						// otherwise Activator throws while the dialog is being built.
						InfoItemCommand command = (InfoItemCommand)Activator.CreateInstance(curCommandType,
							new object[] {_item, curEntityType, _forAcl});

						_menuItemToCommand.Add(curMenuItem, command);
					}
				}
			}
			// These texts replace the designer defaults.
			buttonCreateEntity.Text = dlgButtons.CreateButtonName;
			buttonUpdateEntity.Text = dlgButtons.ModifyButtonName;
			buttonDeleteEntity.Text = dlgButtons.DeleteButtonName;

			_updateCommandType = dlgButtons.ModifyButtonCommand;
			_deleteCommandType = dlgButtons.DeleteButtonCommand;
		}

		protected void RefreshButtons()
		{
			// Collects the entities of the selected rows. For example, three selected rows give a
			// delete command over all three and no update command, so only Delete can be enabled.
			List<SecurityEntity> list = new List<SecurityEntity>();
			foreach(ListViewItem lvi in listViewUsers.SelectedItems)
			{
				SecurityEntity entity = lvi.Tag as SecurityEntity;
				if (entity != null)
				{
					list.Add(entity);
				}
			}

			if (list.Count > 0)
			{
				if (_deleteCommandType != null)
				{
					_deleteCommand = (InfoItemCommand)Activator.CreateInstance(_deleteCommandType, new object[]{_item, list});
				}
				else
				{
					_deleteCommand = null;
				}

				if (list.Count == 1 && _updateCommandType != null)
				{
					_updateCommand = (InfoItemCommand)Activator.CreateInstance(_updateCommandType, new object[]{_item, list[0]});
                }
				else
				{
					_updateCommand = null;
				}
			}
			else
			{
				_deleteCommand = null;
				_updateCommand = null;
			}

			// Create depends only on store permission and at least one menu item, not on the
			// selection.
			buttonCreateEntity.Enabled = _item.InfoStore.CanUpdateSecurity && contextMenuEntityType.MenuItems.Count > 0;
			buttonDeleteEntity.Enabled = (_deleteCommand != null) && _deleteCommand.Enabled;
			buttonUpdateEntity.Enabled = (_updateCommand != null) && _updateCommand.Enabled;
		}

		protected void AddSecurityEntity(SecurityEntity entity, bool select)
		{
			// Groups show their Description in the second column; other entities show an empty
			// string. Tag keeps the entity so selection code can read it back.
			ListViewItem lvi = new ListViewItem(
				new string[]{entity.Name, (entity is Group) ? ((Group)entity).Description : string.Empty},
				_securityVisualManager.GetImageListIconIndex(entity));

			lvi.Tag = entity;

			listViewUsers.Items.Add(lvi);
			_userToLvi.Add(entity, lvi);

			if (select)
			{
				SelectUser(entity);
			}
		}

		protected void RemoveSecurityEntity(SecurityEntity entity)
		{
			// A null entity or one not listed is ignored.
			if (entity == null)
			{
				return;
			}

			ListViewItem lvi;
			if(_userToLvi.TryGetValue(entity, out lvi))
			{
				listViewUsers.Items.Remove(lvi);
				_userToLvi.Remove(entity);
			}
		}

		protected void ModifySecurityEntity(SecurityEntity entity)
		{
			ListViewItem lvi;
			// Both columns are rewritten in place. A null entity makes TryGetValue throw
			// ArgumentNullException.
			if(_userToLvi.TryGetValue(entity, out lvi))
			{
				lvi.SubItems[0].Text = entity.Name;
				lvi.SubItems[1].Text = (entity is Group) ? ((Group)entity).Description : string.Empty;
			}
		}

		protected void SelectUser(SecurityEntity entity)
		{
			// Selects and scrolls to the row without clearing other selected rows.
			listViewUsers.Focus();
			ListViewItem curLvi;
			if (_userToLvi.TryGetValue(entity, out curLvi))
			{
				curLvi.Selected = true;
				listViewUsers.EnsureVisible(curLvi.Index);
			}
		}

		private void listViewUsers_SelectedIndexChanged(object sender, EventArgs e)
		{
			RefreshButtons();
		}

		private void OnItemEntitiesAdded(object sender, ItemSecurityEntityEventArgs e)
		{
			// Only events for this dialog's item count, and only the first entity in e.Entities is
			// handled.
			if(e.Item != _item)
			{
				return;
			}

			if(e.Entities.Count == 0)
			{
				return;
			}

			SecurityEntity entity = e.Entities[0];

			List<Type> validTypes = new List<Type>(_sec.GetSupportedEntityTypes(_item, _forAcl));
			// Same exact-type filter as FillList, so unsupported entities never appear.
			if(!validTypes.Contains(entity.GetType()))
			{
				return;
			}

			if (_userToLvi.ContainsKey(entity))
			{
				throw new DEUnexpectedException("entity");
			}

			// The new row is selected, which also refreshes the buttons through
			// SelectedIndexChanged.
			AddSecurityEntity(entity, true);
		}

		private void OnItemEntitiesModified(object sender, ItemSecurityEntityEventArgs e)
		{
			if(e.Item != _item)
			{
				return;
			}

			if(e.Entities.Count == 0)
			{
				return;
			}

			SecurityEntity entity = e.Entities[0];

			// A modified entity must already be listed, otherwise DEUnexpectedException is thrown.
			if (!_userToLvi.ContainsKey(entity))
			{
				throw new DEUnexpectedException("entity");
			}
			
			ModifySecurityEntity(entity);
		}

		private void OnItemEntitiesRemoved(object sender, ItemSecurityEntityEventArgs e)
		{
			if(e.Item != _item)
			{
				return;
			}

			if(e.Entities.Count == 0)
			{
				return;
			}

			SecurityEntity entity = e.Entities[0];

			// A removed entity must already be listed, otherwise DEUnexpectedException is thrown.
			if (!_userToLvi.ContainsKey(entity))
			{
				throw new DEUnexpectedException("entity");
			}

			RemoveSecurityEntity(entity);
		}

		private void buttonCreateEntity_Click(object sender, System.EventArgs e)
		{
			// Opens the type menu at the button's bottom-left corner, in form coordinates.
			contextMenuEntityType.Show(this, new Point(buttonCreateEntity.Left, buttonCreateEntity.Bottom));
		}

		private void contextMenuItem_Click(object sender, EventArgs e)
		{
			MenuItem menuItem = sender as MenuItem;
			if (menuItem == null)
			{
				return;
			}
			
			InfoItemCommand curCommand;
			// Every menu item is registered in InitializeButtons, so a lookup miss raises
			// NullReferenceException.
			if (!_menuItemToCommand.TryGetValue(menuItem, out curCommand))
			{
				throw new NullReferenceException();
			}

			if (!curCommand.Enabled)
			{
				throw new DEUnexpectedException();
			}

			// The list is not changed here; the new row arrives through OnItemEntitiesAdded.
			curCommand.Execute();
			return;
		}

		private void UpdateSelectedEntity()
		{
			// _updateCommand is null unless exactly one row is selected, so a double-click with
			// zero or several rows selected throws here, and the callers log it.
			if (_updateCommand == null)
			{
				throw new NullReferenceException("_createCommand");
			}

			if (!_updateCommand.Enabled)
			{
				return;
			}

			_updateCommand.Execute();

			// The first selected row is refreshed directly after Execute; with nothing selected,
			// entity is null and ModifySecurityEntity throws.
			SecurityEntity entity = listViewUsers.SelectedItems.Count > 0 ? (SecurityEntity)listViewUsers.SelectedItems[0].Tag : null;
			ModifySecurityEntity(entity);
			// The command's Enabled state may differ after execution, so the buttons are
			// re-evaluated.
			RefreshButtons();
		}

		private void buttonUpdateEntity_Click(object sender, EventArgs e)
		{
			try
			{
				UpdateSelectedEntity();
			}
			catch(Exception ex)
			{
				// Failures are only logged; no message is shown to the user.
				Log.WriteLine(LogLevel.Error, GetType().Name, "Failed to update entity", ex);
			}
		}

		private void listViewUsers_DoubleClick(object sender, EventArgs e)
		{
			try
			{
				UpdateSelectedEntity();
			}
			catch(Exception ex)
			{
				Log.WriteLine(LogLevel.Error, GetType().Name, "Failed to update entity", ex);
			}
		}

		private void buttonDeleteEntity_Click(object sender, EventArgs e)
		{
			if (_deleteCommand == null)
			{
				throw new NullReferenceException("_createCommand");
			}

			if (!_deleteCommand.Enabled)
			{
				throw new DEUnexpectedException();
			}

			bool success = _deleteCommand.Execute();

			// Simple hack. We need better interfaces for remove and update commands.
			if (_deleteCommand is ISecurityEntityRemove)
			{
				
				// When the command reports its results, only the entities in SucceedToDelete are
				// removed, whatever Execute returned; they are copied first so the loop does not
				// enumerate the command's own collection.
				List<SecurityEntity> deletedEntities = new List<SecurityEntity>(((ISecurityEntityRemove)_deleteCommand).SucceedToDelete);

				// Remove selected item from the list.
				foreach (SecurityEntity entity in deletedEntities)
				{
					if (!_userToLvi.ContainsKey(entity))
					{
						throw new DEUnexpectedException("entity");
					}
					RemoveSecurityEntity(entity);
				}
			}
			else if (success)
			{
				// Remove selected item from the list.
				foreach(ListViewItem lvi in listViewUsers.SelectedItems)
				{
					SecurityEntity entity = (SecurityEntity)lvi.Tag;
					if (!_userToLvi.ContainsKey(entity))
					{
						throw new DEUnexpectedException("entity");
					}
					RemoveSecurityEntity(entity);
				}

			}

			// After rows are removed the commands are rebuilt, and focus returns to the list.
			RefreshButtons();
			listViewUsers.Focus();
		}

		private void ManageSecurityEntitiesForm_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			// A new delegate with the same target and method removes the earlier subscription, so
			// the store stops calling into this form after it closes.
			lvFilter.FilteringComplete -= new EventHandler(lvFilter_FilteringComplete);
			_sec.ItemEntitiesAdded -= new EventHandler<ItemSecurityEntityEventArgs>(OnItemEntitiesAdded);
			_sec.ItemEntitiesModified -= new EventHandler<ItemSecurityEntityEventArgs>(OnItemEntitiesModified);
			_sec.ItemEntitiesRemoved -= new EventHandler<ItemSecurityEntityEventArgs>(OnItemEntitiesRemoved);
		}

		/// <summary>
		/// Dispose()
		/// Removing this method caused memory leaks and locks
		/// </summary>
		/// <param name="disposing"></param>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				// The visual manager and filter are nulled after disposal so a second Dispose call
				// skips them.
				if (_securityVisualManager != null)
				{
					_securityVisualManager.Dispose();
					_securityVisualManager = null;
				}
                if (lvFilter != null)
			    {
			        lvFilter.Dispose();
			        lvFilter = null;
			    }
                if (components != null)
				{
					components.Dispose();
				}
			}

			base.Dispose(disposing);
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			ResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ManageSecurityEntitiesForm));

			this.buttonCreateEntity = new System.Windows.Forms.Button();
			this.label2 = new System.Windows.Forms.Label();
			this.textBoxFindName = new System.Windows.Forms.TextBox();
			this.label1 = new System.Windows.Forms.Label();
			this.listViewUsers = new System.Windows.Forms.ListView();
			this.columnHeader2 = new System.Windows.Forms.ColumnHeader();
			this.columnHeader3 = new System.Windows.Forms.ColumnHeader();
			this.buttonDeleteEntity = new System.Windows.Forms.Button();
			this.buttonUpdateEntity = new System.Windows.Forms.Button();
			this.buttonCancel = new System.Windows.Forms.Button();
			this.buttonOK = new System.Windows.Forms.Button();
			this.contextMenuEntityType = new System.Windows.Forms.ContextMenu();
			this.SuspendLayout();
			// 
			// buttonCreateEntity
			// 
			this.buttonCreateEntity.Enabled = false;
			this.buttonCreateEntity.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.buttonCreateEntity.Location = new System.Drawing.Point(128, 272);
			this.buttonCreateEntity.Name = "buttonCreateEntity";
			this.buttonCreateEntity.Size = new System.Drawing.Size(75, 23);
			this.buttonCreateEntity.TabIndex = 66;
			this.buttonCreateEntity.Text = "&Create";
			this.buttonCreateEntity.Click += new System.EventHandler(this.buttonCreateEntity_Click);
			// 
			// label2
			// 
			this.label2.Location = new System.Drawing.Point(8, 240);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(72, 24);
			this.label2.TabIndex = 63;
			this.label2.Text = "&Filter names:";
			this.label2.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// textBoxFindName
			// 
			this.textBoxFindName.Location = new System.Drawing.Point(80, 240);
			this.textBoxFindName.Name = "textBoxFindName";
			this.textBoxFindName.Size = new System.Drawing.Size(280, 20);
			this.textBoxFindName.TabIndex = 64;
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(8, 8);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(136, 16);
			this.label1.TabIndex = 61;
			this.label1.Text = "&Group or user names:";
			// 
			// listViewUsers
			// 
			this.listViewUsers.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
																							this.columnHeader2,
																							this.columnHeader3});
			this.listViewUsers.HideSelection = false;
			this.listViewUsers.Location = new System.Drawing.Point(8, 24);
			this.listViewUsers.Name = "listViewUsers";
			this.listViewUsers.Size = new System.Drawing.Size(352, 208);
			this.listViewUsers.TabIndex = 62;
			this.listViewUsers.UseCompatibleStateImageBehavior = false;
			this.listViewUsers.View = System.Windows.Forms.View.Details;
			this.listViewUsers.SelectedIndexChanged += new System.EventHandler(this.listViewUsers_SelectedIndexChanged);
			this.listViewUsers.DoubleClick += new System.EventHandler(this.listViewUsers_DoubleClick);
			// 
			// columnHeader2
			// 
			this.columnHeader2.Text = "Name";
			this.columnHeader2.Width = 88;
			// 
			// columnHeader3
			// 
			this.columnHeader3.Text = "Description";
			this.columnHeader3.Width = 252;
			// 
			// buttonDeleteEntity
			// 
			this.buttonDeleteEntity.Enabled = false;
			this.buttonDeleteEntity.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.buttonDeleteEntity.Location = new System.Drawing.Point(288, 272);
			this.buttonDeleteEntity.Name = "buttonDeleteEntity";
			this.buttonDeleteEntity.Size = new System.Drawing.Size(75, 23);
			this.buttonDeleteEntity.TabIndex = 67;
			this.buttonDeleteEntity.Text = "&Delete";
			this.buttonDeleteEntity.Click += new System.EventHandler(this.buttonDeleteEntity_Click);
			// 
			// buttonUpdateEntity
			// 
			this.buttonUpdateEntity.Enabled = false;
			this.buttonUpdateEntity.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.buttonUpdateEntity.Location = new System.Drawing.Point(208, 272);
			this.buttonUpdateEntity.Name = "buttonUpdateEntity";
			this.buttonUpdateEntity.Size = new System.Drawing.Size(75, 23);
			this.buttonUpdateEntity.TabIndex = 65;
			this.buttonUpdateEntity.Text = "&Update...";
			this.buttonUpdateEntity.Click += new System.EventHandler(this.buttonUpdateEntity_Click);
			// 
			// buttonCancel
			// 
			this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.buttonCancel.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.buttonCancel.Location = new System.Drawing.Point(187, 320);
			this.buttonCancel.Name = "buttonCancel";
			this.buttonCancel.Size = new System.Drawing.Size(75, 23);
			this.buttonCancel.TabIndex = 68;
			this.buttonCancel.Text = "Cancel";
			// 
			// buttonOK
			// 
			this.buttonOK.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.buttonOK.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.buttonOK.Location = new System.Drawing.Point(107, 320);
			this.buttonOK.Name = "buttonOK";
			this.buttonOK.Size = new System.Drawing.Size(75, 23);
			this.buttonOK.TabIndex = 69;
			this.buttonOK.Text = "OK";
			// 
			// ManageSecurityEntitiesForm
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this.buttonCancel;
			this.ClientSize = new System.Drawing.Size(368, 350);
			this.Controls.Add(this.buttonOK);
			this.Controls.Add(this.buttonCancel);
			this.Controls.Add(this.buttonCreateEntity);
			this.Controls.Add(this.label2);
			this.Controls.Add(this.textBoxFindName);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.listViewUsers);
			this.Controls.Add(this.buttonDeleteEntity);
			this.Controls.Add(this.buttonUpdateEntity);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.Name = "ManageSecurityEntitiesForm";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Manage Security";
			this.Closing += new System.ComponentModel.CancelEventHandler(this.ManageSecurityEntitiesForm_Closing);
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion
	}
}
