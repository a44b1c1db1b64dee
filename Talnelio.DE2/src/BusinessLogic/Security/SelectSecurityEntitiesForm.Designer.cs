using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using Talnelio.Common.Branding;
using Talnelio.Common.Windows;
namespace Talnelio.DE2.BusinessLogic.Security
{
    partial class SelectSecurityEntitiesForm
    {
        private readonly IContainer components = null;


        #region Window Component Designer generated code

        private ListViewVirtualModeFilteredChecked listViewAllMembers;
        private ColumnHeader columnHeaderAllMembersName;
        private Label label7;
        private TextBox textBoxAllMembersFilter;
        private Label label5;
        private Button buttonCancel;
        private Button buttonOK;
        private readonly InfoStoreSecurity _security;
        private InfoStoreSecurityVisualManager _securityVisualManager;
        private readonly InfoItem _item;

        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(SelectSecurityEntitiesForm));
            this.label7 = new Label();
            this.textBoxAllMembersFilter = new TextBox();
            this.label5 = new Label();
            this.buttonCancel = new Button();
            this.buttonOK = new Button();
            this.listViewAllMembers = new ListViewVirtualModeFilteredChecked();
            this.columnHeaderAllMembersName = new ColumnHeader();
            this.SuspendLayout();

            this.label7.Location = new System.Drawing.Point(8, 256);
            this.label7.Name = "label7";
            this.label7.Size = new System.Drawing.Size(40, 16);
            this.label7.TabIndex = 16;
            this.label7.Text = "Filter:";
            
            this.textBoxAllMembersFilter.Location = new System.Drawing.Point(56, 252);
            this.textBoxAllMembersFilter.Name = "textBoxAllMembersFilter";
            this.textBoxAllMembersFilter.Size = new System.Drawing.Size(224, 20);
            this.textBoxAllMembersFilter.TabIndex = 15;
            this.textBoxAllMembersFilter.TextChanged += new System.EventHandler(this.textBoxAllMembersFilter_TextChanged);
            
            this.label5.Location = new System.Drawing.Point(8, 8);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(100, 16);
            this.label5.TabIndex = 14;
            this.label5.Text = "All Members:";
            
            this.buttonCancel.DialogResult = DialogResult.Cancel;
            this.buttonCancel.FlatStyle = FlatStyle.System;
            this.buttonCancel.Location = new System.Drawing.Point(151, 288);
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.Size = new System.Drawing.Size(75, 23);
            this.buttonCancel.TabIndex = 19;
            this.buttonCancel.Text = "Cancel";
            
            this.buttonOK.DialogResult = DialogResult.OK;
            this.buttonOK.FlatStyle = FlatStyle.System;
            this.buttonOK.Location = new System.Drawing.Point(63, 288);
            this.buttonOK.Name = "buttonOK";
            this.buttonOK.Size = new System.Drawing.Size(75, 23);
            this.buttonOK.TabIndex = 18;
            this.buttonOK.Text = "OK";

            this.listViewAllMembers.AllFilteredItems = ((ICollection)(resources.GetObject("listViewAllMembers.AllFilteredItems")));
            this.listViewAllMembers.AllItems = null;
            this.listViewAllMembers.CheckBoxes = true;
            this.listViewAllMembers.Columns.AddRange(new ColumnHeader[] {
            this.columnHeaderAllMembersName});
            this.listViewAllMembers.FilteringDelay = 100;
            this.listViewAllMembers.FilterText = "";
            this.listViewAllMembers.Location = new System.Drawing.Point(8, 24);
            this.listViewAllMembers.Name = "listViewAllMembers";
            this.listViewAllMembers.Size = new System.Drawing.Size(272, 216);
            this.listViewAllMembers.TabIndex = 17;
            this.listViewAllMembers.UseCompatibleStateImageBehavior = false;
            this.listViewAllMembers.View = View.Details;
            this.listViewAllMembers.VirtualMode = true;
            this.listViewAllMembers.ItemChecked += new System.Windows.Forms.ItemCheckedEventHandler(this.listViewAllMembers_ItemChecked);
            
            this.columnHeaderAllMembersName.Text = "Name";
            this.columnHeaderAllMembersName.Width = 240;
            
            this.CancelButton = this.buttonCancel;
            this.AcceptButton = this.buttonOK;
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.ClientSize = new System.Drawing.Size(288, 318);
            this.Controls.Add(this.buttonCancel);
            this.Controls.Add(this.buttonOK);
            this.Controls.Add(this.listViewAllMembers);
            this.Controls.Add(this.label7);
            this.Controls.Add(this.textBoxAllMembersFilter);
            this.Controls.Add(this.label5);
            this.FormBorderStyle = FormBorderStyle.FixedSingle;
            this.Icon = Branding.WindowsIcon;
            this.MaximizeBox = false;
            this.Name = "SelectSecurityEntitiesForm";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Users / Groups";
            this.ResumeLayout(false);
            this.PerformLayout();
            
        }

        #endregion
    }
}
