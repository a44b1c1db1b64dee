/*
 * Lets the user edit the options used when reading from SharePoint, all kept in the static
 * Talnelio.Common.Options. The constructor calls ReadSettings, which copies the stored values into
 * the controls. SaveSettings copies them back, and ResetSettings puts defaults into the controls
 * without saving them. The three numeric list settings are stored as strings. KeyPress handlers
 * limit what can be typed into those boxes, and a designer MaxLength of 9 caps their length.
 */
using System.Windows.Forms;
using Talnelio.Common;

namespace Talnelio.DE2.OptionPanels
{
    public class ReadingPanel : UserControl, IOptionPanel
    {
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.TextBox textBoxCustomXmlTemplate;
        private System.Windows.Forms.CheckBox checkBoxLoadFolderMetaData;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.RadioButton radioButtonNetUsageMaximum;
        private System.Windows.Forms.RadioButton radioButtonNetUsageMedium;
        private System.Windows.Forms.RadioButton radioButtonNetUsageMinimum;
        private System.Windows.Forms.CheckBox checkBoxOverrideReadSPSRestrictions;
        private System.Windows.Forms.CheckBox checkBoxReadSPS2003PortalAreasAsWSS;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.Label label6;
        private System.Windows.Forms.Label label7;
        private System.Windows.Forms.Label label8;
        private System.Windows.Forms.Label label9;
        private System.Windows.Forms.Label label10;
        private System.Windows.Forms.Label label11;
        private System.Windows.Forms.ToolTip toolTip1;
        private System.Windows.Forms.TextBox textBoxListItemsOrderByFieldName;
        private System.Windows.Forms.Label label12;
        private System.Windows.Forms.TextBox txtListItemCollectionPositionNext;
        private System.Windows.Forms.TextBox txtNumberOfListItemsToRead;
        private System.Windows.Forms.TextBox txtMaxItemCountInLists;
        private System.Windows.Forms.CheckBox checkBoxReadHiddenList;

        public ReadingPanel()
        {
            InitializeComponent();

            // This overwrites the designer's starting values, such as "CustomXMLTemplate.xml",
            // with the stored options.
            ReadSettings();
        }

        public void ReadSettings()
        {
            textBoxCustomXmlTemplate.Text = Talnelio.Common.Options.OptionCustomXmlTemplate;
            checkBoxLoadFolderMetaData.Checked = Talnelio.Common.Options.OptionLoadFolderMetaData;
            checkBoxReadHiddenList.Checked = Talnelio.Common.Options.OptionReadHiddenList;

            checkBoxOverrideReadSPSRestrictions.Checked = Talnelio.Common.Options.OptionOverrideReadSPSRestrictions;
            checkBoxReadSPS2003PortalAreasAsWSS.Checked = Talnelio.Common.Options.OptionReadSPS2003PortalAreasAsWSS;

            txtListItemCollectionPositionNext.Text = Talnelio.Common.Options.OptionListItemCollectionPositionNext;
            textBoxListItemsOrderByFieldName.Text = Talnelio.Common.Options.OptionListItemsOrderByFieldName;
            txtMaxItemCountInLists.Text = Talnelio.Common.Options.OptionMaxItemCountInLists;
            txtNumberOfListItemsToRead.Text = Talnelio.Common.Options.OptionNumberOfListItemsToRead;

            // Stored codes map to buttons as 1 for Minimum and 3 for Medium; every other value,
            // including 5, selects Maximum.
            if (Talnelio.Common.Options.OptionNetworkUsage == 1)
                radioButtonNetUsageMinimum.Checked = true;
            else if (Talnelio.Common.Options.OptionNetworkUsage == 3)
                radioButtonNetUsageMedium.Checked = true;
            else
                radioButtonNetUsageMaximum.Checked = true;
        }

        public bool SaveSettings()
        {
            Talnelio.Common.Options.OptionCustomXmlTemplate = textBoxCustomXmlTemplate.Text;
            Talnelio.Common.Options.OptionLoadFolderMetaData = checkBoxLoadFolderMetaData.Checked;
            Talnelio.Common.Options.OptionReadHiddenList = checkBoxReadHiddenList.Checked;

            Talnelio.Common.Options.OptionOverrideReadSPSRestrictions = checkBoxOverrideReadSPSRestrictions.Checked;
            Talnelio.Common.Options.OptionReadSPS2003PortalAreasAsWSS = checkBoxReadSPS2003PortalAreasAsWSS.Checked;

            Talnelio.Common.Options.OptionListItemCollectionPositionNext = txtListItemCollectionPositionNext.Text;
            Talnelio.Common.Options.OptionListItemsOrderByFieldName = textBoxListItemsOrderByFieldName.Text;
            Talnelio.Common.Options.OptionMaxItemCountInLists = txtMaxItemCountInLists.Text;
            Talnelio.Common.Options.OptionNumberOfListItemsToRead = txtNumberOfListItemsToRead.Text;

            // This is the reverse of the mapping in ReadSettings, so Maximum is always stored as
            // 5. For example, a stored 2 is shown as Maximum and comes back as 5 after saving.
            Talnelio.Common.Options.OptionNetworkUsage = radioButtonNetUsageMinimum.Checked ? 1 : (radioButtonNetUsageMedium.Checked ? 3 : 5);

            return true;
        }

        /// <summary>
        /// These defaults land only in the controls and reach Options only when SaveSettings runs.
        /// checkBoxReadHiddenList is left as it is.
        /// </summary>
        public void ResetSettings()
        {
            textBoxCustomXmlTemplate.Text = string.Empty;
            checkBoxLoadFolderMetaData.Checked = true;
            checkBoxOverrideReadSPSRestrictions.Checked = false;
            checkBoxReadSPS2003PortalAreasAsWSS.Checked = false;
            // Empty text stands for "not set", so both boxes are left blank rather than given a
            // number.
            txtListItemCollectionPositionNext.Text = "";
            textBoxListItemsOrderByFieldName.Text = "ID";
            txtMaxItemCountInLists.Text = "";
            txtNumberOfListItemsToRead.Text = "5000";

            // After saving, Medium becomes network usage code 3.
            radioButtonNetUsageMedium.Checked = true;
        }

        /// <summary>
        /// Typing is limited to digits and control characters such as Backspace. Ctrl+V is a
        /// control character, so pasted text is not checked here. With MaxLength 9, the largest
        /// typed value is 999999999.
        /// </summary>
        private void txtListItemCollectionPositionNext_KeyPress(object sender, KeyPressEventArgs e)
        {
            e.Handled = !char.IsDigit(e.KeyChar) && !char.IsControl(e.KeyChar);
        }

        /// <summary>
        /// This uses the same digit-or-control filter as the other two numeric boxes.
        /// </summary>
        private void txtMaxItemCountInLists_KeyPress(object sender, KeyPressEventArgs e)
        {
            e.Handled = !char.IsDigit(e.KeyChar) && !char.IsControl(e.KeyChar);
        }

        /// <summary>
        /// This uses the same filter. Its reset default is "5000".
        /// </summary>
        private void txtNumberOfListItemsToRead_KeyPress(object sender, KeyPressEventArgs e)
        {
            e.Handled = !char.IsDigit(e.KeyChar) && !char.IsControl(e.KeyChar);
        }

        /// <summary>
        /// Disposes the components container, which owns toolTip1, before the base control is
        /// disposed.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                    components.Dispose();
            }
            base.Dispose(disposing);
        }
        
        /// <summary>
        /// This builds and lays out every control. label3's tooltip text is loaded from the
        /// ReadingPanel resources rather than written inline.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ReadingPanel));
            this.label1 = new System.Windows.Forms.Label();
            this.textBoxCustomXmlTemplate = new System.Windows.Forms.TextBox();
            this.checkBoxLoadFolderMetaData = new System.Windows.Forms.CheckBox();
            this.label3 = new System.Windows.Forms.Label();
            this.radioButtonNetUsageMaximum = new System.Windows.Forms.RadioButton();
            this.radioButtonNetUsageMedium = new System.Windows.Forms.RadioButton();
            this.radioButtonNetUsageMinimum = new System.Windows.Forms.RadioButton();
            this.checkBoxOverrideReadSPSRestrictions = new System.Windows.Forms.CheckBox();
            this.checkBoxReadSPS2003PortalAreasAsWSS = new System.Windows.Forms.CheckBox();
            this.label4 = new System.Windows.Forms.Label();
            this.label5 = new System.Windows.Forms.Label();
            this.label6 = new System.Windows.Forms.Label();
            this.label7 = new System.Windows.Forms.Label();
            this.label8 = new System.Windows.Forms.Label();
            this.label9 = new System.Windows.Forms.Label();
            this.label10 = new System.Windows.Forms.Label();
            this.label11 = new System.Windows.Forms.Label();
            this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
            this.textBoxListItemsOrderByFieldName = new System.Windows.Forms.TextBox();
            this.txtListItemCollectionPositionNext = new System.Windows.Forms.TextBox();
            this.txtNumberOfListItemsToRead = new System.Windows.Forms.TextBox();
            this.txtMaxItemCountInLists = new System.Windows.Forms.TextBox();
            this.label12 = new System.Windows.Forms.Label();
            this.checkBoxReadHiddenList = new System.Windows.Forms.CheckBox();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(0, 0);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(299, 13);
            this.label1.TabIndex = 0;
            this.label1.Text = "Specify the path to the Custom Global Templates mapping file:";
            this.toolTip1.SetToolTip(this.label1, "Specify the path to the Custom Global Template mapping file. ");
            // 
            // textBoxCustomXmlTemplate
            // 
            this.textBoxCustomXmlTemplate.Location = new System.Drawing.Point(26, 17);
            this.textBoxCustomXmlTemplate.Name = "textBoxCustomXmlTemplate";
            this.textBoxCustomXmlTemplate.Size = new System.Drawing.Size(378, 20);
            this.textBoxCustomXmlTemplate.TabIndex = 1;
            this.textBoxCustomXmlTemplate.Text = "CustomXMLTemplate.xml";
            // 
            // checkBoxLoadFolderMetaData
            // 
            this.checkBoxLoadFolderMetaData.AutoSize = true;
            this.checkBoxLoadFolderMetaData.Location = new System.Drawing.Point(26, 74);
            this.checkBoxLoadFolderMetaData.Name = "checkBoxLoadFolderMetaData";
            this.checkBoxLoadFolderMetaData.Size = new System.Drawing.Size(128, 17);
            this.checkBoxLoadFolderMetaData.TabIndex = 4;
            this.checkBoxLoadFolderMetaData.Text = "Read folder metadata";
            this.toolTip1.SetToolTip(this.checkBoxLoadFolderMetaData, "Set this flag to ‘True’ to load metadata of folders while loading the target.");
            this.checkBoxLoadFolderMetaData.UseVisualStyleBackColor = true;
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(0, 296);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(182, 13);
            this.label3.TabIndex = 17;
            this.label3.Text = "Throughput while reading SharePoint";
            this.toolTip1.SetToolTip(this.label3, resources.GetString("label3.ToolTip"));
            // 
            // radioButtonNetUsageMaximum
            // 
            this.radioButtonNetUsageMaximum.AutoSize = true;
            this.radioButtonNetUsageMaximum.Location = new System.Drawing.Point(160, 318);
            this.radioButtonNetUsageMaximum.Name = "radioButtonNetUsageMaximum";
            this.radioButtonNetUsageMaximum.Size = new System.Drawing.Size(69, 17);
            this.radioButtonNetUsageMaximum.TabIndex = 21;
            this.radioButtonNetUsageMaximum.Text = "Maximum";
            // 
            // radioButtonNetUsageMedium
            // 
            this.radioButtonNetUsageMedium.AutoSize = true;
            this.radioButtonNetUsageMedium.Checked = true;
            this.radioButtonNetUsageMedium.Location = new System.Drawing.Point(92, 317);
            this.radioButtonNetUsageMedium.Name = "radioButtonNetUsageMedium";
            this.radioButtonNetUsageMedium.Size = new System.Drawing.Size(62, 17);
            this.radioButtonNetUsageMedium.TabIndex = 20;
            this.radioButtonNetUsageMedium.TabStop = true;
            this.radioButtonNetUsageMedium.Text = "Medium";
            // 
            // radioButtonNetUsageMinimum
            // 
            this.radioButtonNetUsageMinimum.AutoSize = true;
            this.radioButtonNetUsageMinimum.Location = new System.Drawing.Point(20, 317);
            this.radioButtonNetUsageMinimum.Name = "radioButtonNetUsageMinimum";
            this.radioButtonNetUsageMinimum.Size = new System.Drawing.Size(66, 17);
            this.radioButtonNetUsageMinimum.TabIndex = 19;
            this.radioButtonNetUsageMinimum.Text = "Minimum";
            // 
            // checkBoxOverrideReadSPSRestrictions
            // 
            this.checkBoxOverrideReadSPSRestrictions.AutoSize = true;
            this.checkBoxOverrideReadSPSRestrictions.Location = new System.Drawing.Point(26, 97);
            this.checkBoxOverrideReadSPSRestrictions.Name = "checkBoxOverrideReadSPSRestrictions";
            this.checkBoxOverrideReadSPSRestrictions.Size = new System.Drawing.Size(341, 17);
            this.checkBoxOverrideReadSPSRestrictions.TabIndex = 5;
            this.checkBoxOverrideReadSPSRestrictions.Text = "Allow Deployer to load the same site collection in source and target";
            this.toolTip1.SetToolTip(this.checkBoxOverrideReadSPSRestrictions, "Set this flag to \'True\' to allow Talnelio Deployer to connect to the same site col" +
        "lection in \r\nboth as a source and target.");
            this.checkBoxOverrideReadSPSRestrictions.UseVisualStyleBackColor = true;
            // 
            // checkBoxReadSPS2003PortalAreasAsWSS
            // 
            this.checkBoxReadSPS2003PortalAreasAsWSS.AutoSize = true;
            this.checkBoxReadSPS2003PortalAreasAsWSS.Location = new System.Drawing.Point(26, 120);
            this.checkBoxReadSPS2003PortalAreasAsWSS.Name = "checkBoxReadSPS2003PortalAreasAsWSS";
            this.checkBoxReadSPS2003PortalAreasAsWSS.Size = new System.Drawing.Size(336, 17);
            this.checkBoxReadSPS2003PortalAreasAsWSS.TabIndex = 6;
            this.checkBoxReadSPS2003PortalAreasAsWSS.Text = "Read SPS2003 Portal Area as Windows SharePoint Service Sites";
            this.toolTip1.SetToolTip(this.checkBoxReadSPS2003PortalAreasAsWSS, "Setting this flag to \'True\' will allow Talnelio Deployer to load all the sub-sites" +
        " as regular WSS sites \r\nunder a parent site including Areas.");
            this.checkBoxReadSPS2003PortalAreasAsWSS.UseVisualStyleBackColor = true;
            // 
            // label4
            // 
            this.label4.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.label4.Location = new System.Drawing.Point(179, 173);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(264, 2);
            this.label4.TabIndex = 8;
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.Location = new System.Drawing.Point(0, 165);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(171, 13);
            this.label5.TabIndex = 7;
            this.label5.Text = "Specify advanced list read settings";
            // 
            // label6
            // 
            this.label6.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.label6.Location = new System.Drawing.Point(183, 60);
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size(258, 2);
            this.label6.TabIndex = 3;
            // 
            // label7
            // 
            this.label7.AutoSize = true;
            this.label7.Location = new System.Drawing.Point(0, 52);
            this.label7.Name = "label7";
            this.label7.Size = new System.Drawing.Size(175, 13);
            this.label7.TabIndex = 2;
            this.label7.Text = "Specify advanced site read settings";
            // 
            // label8
            // 
            this.label8.AutoSize = true;
            this.label8.Location = new System.Drawing.Point(24, 189);
            this.label8.Name = "label8";
            this.label8.Size = new System.Drawing.Size(163, 13);
            this.label8.TabIndex = 9;
            this.label8.Text = "List Item Collection Position Next:";
            this.toolTip1.SetToolTip(this.label8, "The index of an item in each list from which to read onward. \r\nShould be 0 or mul" +
        "tiplies of MaxItemCountInLists");
            // 
            // label9
            // 
            this.label9.AutoSize = true;
            this.label9.Location = new System.Drawing.Point(23, 217);
            this.label9.Name = "label9";
            this.label9.Size = new System.Drawing.Size(145, 13);
            this.label9.TabIndex = 11;
            this.label9.Text = "List Item Order by FieldName:";
            this.toolTip1.SetToolTip(this.label9, "The field name used to sort items while reading from Sharepoint lists or folders." +
        " Default is ID.");
            // 
            // label10
            // 
            this.label10.AutoSize = true;
            this.label10.Location = new System.Drawing.Point(23, 242);
            this.label10.Name = "label10";
            this.label10.Size = new System.Drawing.Size(119, 13);
            this.label10.TabIndex = 13;
            this.label10.Text = "Max Item Count in Lists:";
            this.toolTip1.SetToolTip(this.label10, "The maximum number of items to be read from each list or folder. \r\nMust be a multi" +
        "ple of NumberOfListItemsToRead.");
            // 
            // label11
            // 
            this.label11.AutoSize = true;
            this.label11.Location = new System.Drawing.Point(23, 268);
            this.label11.Name = "label11";
            this.label11.Size = new System.Drawing.Size(147, 13);
            this.label11.TabIndex = 15;
            this.label11.Text = "Number of List Items to Read:";
            this.toolTip1.SetToolTip(this.label11, "The number of list items to read in each request to SharePoint.\r\nDefault is 5000");
            // 
            // textBoxListItemsOrderByFieldName
            // 
            this.textBoxListItemsOrderByFieldName.Location = new System.Drawing.Point(201, 214);
            this.textBoxListItemsOrderByFieldName.Name = "textBoxListItemsOrderByFieldName";
            this.textBoxListItemsOrderByFieldName.Size = new System.Drawing.Size(69, 20);
            this.textBoxListItemsOrderByFieldName.TabIndex = 12;
            this.textBoxListItemsOrderByFieldName.Text = "ID";
            this.toolTip1.SetToolTip(this.textBoxListItemsOrderByFieldName, "The field name used to sort items while reading from Sharepoint lists or folders." +
        " Default is ID.");
            // 
            // txtListItemCollectionPositionNext
            // 
            this.txtListItemCollectionPositionNext.Location = new System.Drawing.Point(201, 188);
            this.txtListItemCollectionPositionNext.MaxLength = 9;
            this.txtListItemCollectionPositionNext.Name = "txtListItemCollectionPositionNext";
            this.txtListItemCollectionPositionNext.Size = new System.Drawing.Size(69, 20);
            this.txtListItemCollectionPositionNext.TabIndex = 22;
            this.toolTip1.SetToolTip(this.txtListItemCollectionPositionNext, "The index of an item in each list from which to read onward. Should be 0 or multi" +
        "plies of MaxItemCountInLists");
            this.txtListItemCollectionPositionNext.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.txtListItemCollectionPositionNext_KeyPress);
            // 
            // txtNumberOfListItemsToRead
            // 
            this.txtNumberOfListItemsToRead.Location = new System.Drawing.Point(201, 267);
            this.txtNumberOfListItemsToRead.MaxLength = 9;
            this.txtNumberOfListItemsToRead.Name = "txtNumberOfListItemsToRead";
            this.txtNumberOfListItemsToRead.Size = new System.Drawing.Size(69, 20);
            this.txtNumberOfListItemsToRead.TabIndex = 23;
            this.toolTip1.SetToolTip(this.txtNumberOfListItemsToRead, "The number of list items to read in each request to SharePoint.");
            this.txtNumberOfListItemsToRead.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.txtNumberOfListItemsToRead_KeyPress);
            // 
            // txtMaxItemCountInLists
            // 
            this.txtMaxItemCountInLists.Location = new System.Drawing.Point(201, 241);
            this.txtMaxItemCountInLists.MaxLength = 9;
            this.txtMaxItemCountInLists.Name = "txtMaxItemCountInLists";
            this.txtMaxItemCountInLists.Size = new System.Drawing.Size(69, 20);
            this.txtMaxItemCountInLists.TabIndex = 24;
            this.toolTip1.SetToolTip(this.txtMaxItemCountInLists, "The maximum number of items to be read from each list or folder. ");
            this.txtMaxItemCountInLists.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.txtMaxItemCountInLists_KeyPress);
            // 
            // label12
            // 
            this.label12.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.label12.Location = new System.Drawing.Point(191, 302);
            this.label12.Name = "label12";
            this.label12.Size = new System.Drawing.Size(249, 2);
            this.label12.TabIndex = 18;
            // 
            // checkBoxReadHiddenList
            // 
            this.checkBoxReadHiddenList.AutoSize = true;
            this.checkBoxReadHiddenList.Location = new System.Drawing.Point(26, 142);
            this.checkBoxReadHiddenList.Name = "checkBoxReadHiddenList";
            this.checkBoxReadHiddenList.Size = new System.Drawing.Size(108, 17);
            this.checkBoxReadHiddenList.TabIndex = 25;
            this.checkBoxReadHiddenList.Text = "Read Hidden Lists";
            this.checkBoxReadHiddenList.UseVisualStyleBackColor = true;
            // 
            // ReadingPanel
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.checkBoxReadHiddenList);
            this.Controls.Add(this.txtMaxItemCountInLists);
            this.Controls.Add(this.txtNumberOfListItemsToRead);
            this.Controls.Add(this.txtListItemCollectionPositionNext);
            this.Controls.Add(this.label12);
            this.Controls.Add(this.textBoxListItemsOrderByFieldName);
            this.Controls.Add(this.label11);
            this.Controls.Add(this.label10);
            this.Controls.Add(this.label9);
            this.Controls.Add(this.label8);
            this.Controls.Add(this.label6);
            this.Controls.Add(this.label7);
            this.Controls.Add(this.label4);
            this.Controls.Add(this.label5);
            this.Controls.Add(this.checkBoxReadSPS2003PortalAreasAsWSS);
            this.Controls.Add(this.checkBoxOverrideReadSPSRestrictions);
            this.Controls.Add(this.radioButtonNetUsageMaximum);
            this.Controls.Add(this.radioButtonNetUsageMedium);
            this.Controls.Add(this.radioButtonNetUsageMinimum);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.checkBoxLoadFolderMetaData);
            this.Controls.Add(this.textBoxCustomXmlTemplate);
            this.Controls.Add(this.label1);
            this.Name = "ReadingPanel";
            this.Size = new System.Drawing.Size(427, 303);
            this.ResumeLayout(false);
            this.PerformLayout();

        }
    }
}
