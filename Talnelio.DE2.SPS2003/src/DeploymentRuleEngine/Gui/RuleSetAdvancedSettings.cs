/*
 * Implements a fixed-size modal dialog for a deployment rule set's advanced options: which item
 * versions to deploy, how name clashes with existing items are handled, and the paths of three XML
 * security mapping files. The constructor that takes a DeploymentRulesSet copies its values into
 * the properties and controls. The OK click handler writes the radio button and checkbox state
 * back into DeployVersions and ExistingItemsHandling. The three mapping path properties read and
 * write the text boxes directly, so callers read every property after the dialog closes.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

using Talnelio.Common.Branding;

namespace Talnelio.DE2.SPS2003.DeploymentRuleEngine.Gui
{
	public class RuleSetAdvancedSettings : Form
	{
		
		#region Members
		private System.ComponentModel.IContainer components;
		private Button buttonCancel;
		private Button buttonOK;
		private GroupBox groupBox3;
		private Label labelVersions;
		private CheckBox checkBoxApprovedOnly;
		private RadioButton radioButtonDeployAllVersions;
		private NumericUpDown numericUDVersions;
		private RadioButton radioButtonNumVersions;
		private GroupBox groupBox2;
		private Label labelDeploy;
		private RadioButton radioButtonExistingSuffix;
		private RadioButton radioButtonExistingOverwrite;
		private RadioButton radioButtonExistingSkip;
		private GroupBox groupBox1;
		private TableLayoutPanel tableLayoutPanel1;
		private Label labelGroupMapping;
		private TextBox textBoxGroupsMapping;
		private Button buttonBrowseGroupsMapping;
		private Label labelEntitiesMapping;
		private Label labelRolesMapping;
		private TextBox textBoxEntitiesMapping;
		private TextBox textBoxRolesMapping;
		private Button buttonBrowseEntitiesMapping;
		private Button buttonBrowseRolesMapping;
		#endregion Members

		#region Constructors
		public RuleSetAdvancedSettings()
		{
			InitializeComponent();

			this.Icon = Talnelio.Common.Branding.Branding.WindowsIcon;
		}

		/// <summary>
		/// DeployVersions is rebuilt field by field into a new object, so buttonOK_Click changes
		/// that object rather than the one held by the rule set.
		/// </summary>
		public RuleSetAdvancedSettings(DeploymentRulesSet deploymentRulesSet) : this()
		{
			//Versions
			if (deploymentRulesSet.DeployVersions != null)
			{
				DeployVersions = new DeployVersions()
				{
					ItemVersions = deploymentRulesSet.DeployVersions.ItemVersions,
					NumVersions = deploymentRulesSet.DeployVersions.NumVersions,
					OnlyApproved = deploymentRulesSet.DeployVersions.OnlyApproved
				};

				radioButtonDeployAllVersions.Checked = DeployVersions.ItemVersions == DeployItemVersions.All;
				radioButtonNumVersions.Checked = DeployVersions.ItemVersions == DeployItemVersions.Last;

				// Zero or negative counts, such as the -1 stored for All, are skipped because
				// numericUDVersions has a Minimum of 1 and would reject them; the designer value
				// of 1 stays.
				if (DeployVersions.NumVersions > 0)
				{
					numericUDVersions.Value = DeployVersions.NumVersions;
				}
				checkBoxApprovedOnly.Checked = DeployVersions.OnlyApproved;

			}
			else
			{
				// An empty DeployVersions is still created so buttonOK_Click can set its fields,
				// while the controls keep their designer defaults of All versions and 1.
				DeployVersions = new DeployVersions();
			}

			//Existing item handling
			if (deploymentRulesSet.ExistingItemsHandling.HasValue)
			{
				// Without a value, the property keeps the enum default until OK is clicked, and
				// the suffix radio button stays checked from the designer.
				ExistingItemsHandling = deploymentRulesSet.ExistingItemsHandling.Value;

				radioButtonExistingOverwrite.Checked = ExistingItemsHandling == DeployItemsOptions.ExistingItemsHandling.Overwrite;
				radioButtonExistingSkip.Checked = ExistingItemsHandling == DeployItemsOptions.ExistingItemsHandling.Skip;
				radioButtonExistingSuffix.Checked = ExistingItemsHandling == DeployItemsOptions.ExistingItemsHandling.AddExtensionToNew;
			}

			//Security Mappings
			this.textBoxEntitiesMapping.Text = deploymentRulesSet.EntitiesMappingXml;
			this.textBoxGroupsMapping.Text = deploymentRulesSet.GroupsMappingXml;
			this.textBoxRolesMapping.Text = deploymentRulesSet.RolesMappingXml;
		}
		#endregion Constructors

		/// <summary>
		/// Runs on the OK click, before the dialog closes with DialogResult.OK. "All versions"
		/// stores All with -1; "Only last" with 5 in the spinner stores Last with 5.
		/// </summary>
		private void buttonOK_Click(object sender, EventArgs e)
		{
			if (radioButtonDeployAllVersions.Checked)
			{
				DeployVersions.ItemVersions = DeployItemVersions.All;
				DeployVersions.NumVersions = -1;
			}
			else if (radioButtonNumVersions.Checked)
			{
				DeployVersions.ItemVersions = DeployItemVersions.Last;
				DeployVersions.NumVersions = (int)numericUDVersions.Value;
			}
			DeployVersions.OnlyApproved = checkBoxApprovedOnly.Checked;

			if (radioButtonExistingOverwrite.Checked)
			{
				ExistingItemsHandling = DeployItemsOptions.ExistingItemsHandling.Overwrite;
			}
			else if (radioButtonExistingSkip.Checked)
			{
				ExistingItemsHandling = DeployItemsOptions.ExistingItemsHandling.Skip;
			}
			else if (radioButtonExistingSuffix.Checked)
			{
				ExistingItemsHandling = DeployItemsOptions.ExistingItemsHandling.AddExtensionToNew;
			}
		}

		#region Properties

		/// <summary>
		/// Set only by the rule-set constructor; buttonOK_Click updates this object in place.
		/// </summary>
		public DeployVersions DeployVersions
		{
			get; set;
		}

		public DeployItemsOptions.ExistingItemsHandling ExistingItemsHandling
		{
			get; set;
		}
		
		/// <summary>
		/// Backed by the text box, so the value is whatever it holds, typed or browsed.
		/// </summary>
		public string EntitiesMappingXml
		{
			get { return textBoxEntitiesMapping.Text; }
			set { textBoxEntitiesMapping.Text = value; }
		}
		
		public string GroupsMappingXml
		{
			get { return textBoxGroupsMapping.Text; }
			set { textBoxGroupsMapping.Text = value; }
		}
		
		public string RolesMappingXml
		{
			get { return textBoxRolesMapping.Text; }
			set { textBoxRolesMapping.Text = value; }
		}
		#endregion Properties

		#region Security methods
		/// <summary>
		/// Opens an OFD and returns the selected file name, or an empty string if cancelled
		/// </summary>
		/// <param name="fileDescription"> File description</param>
		private string GetXmlFile( string fileDescription)
		{
			// The using block disposes the dialog; a description "Security Roles mapping file"
			// yields the filter "Security Roles mapping file (*.xml)|*.xml", and CheckFileExists
			// rejects names that don't exist.
			using (OpenFileDialog ofd = new OpenFileDialog())
			{
				ofd.CheckFileExists = true;
				ofd.Filter = fileDescription + " (*.xml)|*.xml";

				if (ofd.ShowDialog(this) == DialogResult.OK)
				{
					return ofd.FileName;
				}
				else
				{
					return string.Empty;
				}
			}
		}

		private void buttonBrowseEntitiesMapping_Click(object sender, EventArgs e)
		{
			// A cancelled dialog returns an empty string, so the text box is cleared rather than
			// left as it was.
			textBoxEntitiesMapping.Text = GetXmlFile("Security Entities mapping file");
		}

		private void buttonBrowseGroupsMapping_Click(object sender, EventArgs e)
		{
			textBoxGroupsMapping.Text = GetXmlFile("Security Groups mapping file");

		}

		private void buttonBrowseRolesMapping_Click(object sender, EventArgs e)
		{
			textBoxRolesMapping.Text = GetXmlFile("Security Roles mapping file");
		}
		#endregion Security methods

		#region Release
		/// <summary>
		/// Releases the designer's component container before the base form cleanup.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Builds the layout and wires the OK and browse click handlers; AcceptButton and
		/// CancelButton map Enter and Esc to OK and Cancel.
		/// </summary>
		private void InitializeComponent()
		{
			this.buttonCancel = new System.Windows.Forms.Button();
			this.buttonOK = new System.Windows.Forms.Button();
			this.groupBox3 = new System.Windows.Forms.GroupBox();
			this.labelVersions = new System.Windows.Forms.Label();
			this.checkBoxApprovedOnly = new System.Windows.Forms.CheckBox();
			this.radioButtonDeployAllVersions = new System.Windows.Forms.RadioButton();
			this.numericUDVersions = new System.Windows.Forms.NumericUpDown();
			this.radioButtonNumVersions = new System.Windows.Forms.RadioButton();
			this.groupBox2 = new System.Windows.Forms.GroupBox();
			this.labelDeploy = new System.Windows.Forms.Label();
			this.radioButtonExistingSuffix = new System.Windows.Forms.RadioButton();
			this.radioButtonExistingOverwrite = new System.Windows.Forms.RadioButton();
			this.radioButtonExistingSkip = new System.Windows.Forms.RadioButton();
			this.groupBox1 = new System.Windows.Forms.GroupBox();
			this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
			this.labelGroupMapping = new System.Windows.Forms.Label();
			this.textBoxGroupsMapping = new System.Windows.Forms.TextBox();
			this.buttonBrowseGroupsMapping = new System.Windows.Forms.Button();
			this.labelEntitiesMapping = new System.Windows.Forms.Label();
			this.labelRolesMapping = new System.Windows.Forms.Label();
			this.textBoxEntitiesMapping = new System.Windows.Forms.TextBox();
			this.textBoxRolesMapping = new System.Windows.Forms.TextBox();
			this.buttonBrowseEntitiesMapping = new System.Windows.Forms.Button();
			this.buttonBrowseRolesMapping = new System.Windows.Forms.Button();
			this.groupBox3.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.numericUDVersions)).BeginInit();
			this.groupBox2.SuspendLayout();
			this.groupBox1.SuspendLayout();
			this.tableLayoutPanel1.SuspendLayout();
			this.SuspendLayout();
			// 
			// buttonCancel
			// 
			this.buttonCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.buttonCancel.Location = new System.Drawing.Point(332, 410);
			this.buttonCancel.Name = "buttonCancel";
			this.buttonCancel.Size = new System.Drawing.Size(75, 23);
			this.buttonCancel.TabIndex = 8;
			this.buttonCancel.Text = "Cancel";
			this.buttonCancel.UseVisualStyleBackColor = true;
			// 
			// buttonOK
			// 
			this.buttonOK.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.buttonOK.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.buttonOK.Location = new System.Drawing.Point(251, 410);
			this.buttonOK.Name = "buttonOK";
			this.buttonOK.Size = new System.Drawing.Size(75, 23);
			this.buttonOK.TabIndex = 7;
			this.buttonOK.Text = "OK";
			this.buttonOK.UseVisualStyleBackColor = true;
			this.buttonOK.Click += new System.EventHandler(this.buttonOK_Click);
			// 
			// groupBox3
			// 
			this.groupBox3.Controls.Add(this.labelVersions);
			this.groupBox3.Controls.Add(this.checkBoxApprovedOnly);
			this.groupBox3.Controls.Add(this.radioButtonDeployAllVersions);
			this.groupBox3.Controls.Add(this.numericUDVersions);
			this.groupBox3.Controls.Add(this.radioButtonNumVersions);
			this.groupBox3.Location = new System.Drawing.Point(12, 12);
			this.groupBox3.Name = "groupBox3";
			this.groupBox3.Size = new System.Drawing.Size(395, 111);
			this.groupBox3.TabIndex = 9;
			this.groupBox3.TabStop = false;
			this.groupBox3.Text = "Deploy &Versions:";
			// 
			// labelVersions
			// 
			this.labelVersions.AutoSize = true;
			this.labelVersions.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.labelVersions.Location = new System.Drawing.Point(154, 50);
			this.labelVersions.Name = "labelVersions";
			this.labelVersions.Size = new System.Drawing.Size(49, 13);
			this.labelVersions.TabIndex = 4;
			this.labelVersions.Text = "versions.";
			// 
			// checkBoxApprovedOnly
			// 
			this.checkBoxApprovedOnly.AutoSize = true;
			this.checkBoxApprovedOnly.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.checkBoxApprovedOnly.Location = new System.Drawing.Point(12, 74);
			this.checkBoxApprovedOnly.Name = "checkBoxApprovedOnly";
			this.checkBoxApprovedOnly.Size = new System.Drawing.Size(177, 18);
			this.checkBoxApprovedOnly.TabIndex = 3;
			this.checkBoxApprovedOnly.Text = "Deploy only a&pproved versions";
			// 
			// radioButtonDeployAllVersions
			// 
			this.radioButtonDeployAllVersions.AutoSize = true;
			this.radioButtonDeployAllVersions.Checked = true;
			this.radioButtonDeployAllVersions.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.radioButtonDeployAllVersions.Location = new System.Drawing.Point(12, 24);
			this.radioButtonDeployAllVersions.Name = "radioButtonDeployAllVersions";
			this.radioButtonDeployAllVersions.Size = new System.Drawing.Size(84, 18);
			this.radioButtonDeployAllVersions.TabIndex = 0;
			this.radioButtonDeployAllVersions.TabStop = true;
			this.radioButtonDeployAllVersions.Text = "A&ll versions";
			// 
			// numericUDVersions
			// 
			this.numericUDVersions.Location = new System.Drawing.Point(92, 48);
			this.numericUDVersions.Maximum = new decimal(new int[] {
            1000,
            0,
            0,
            0});
			this.numericUDVersions.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
			this.numericUDVersions.Name = "numericUDVersions";
			this.numericUDVersions.Size = new System.Drawing.Size(56, 20);
			this.numericUDVersions.TabIndex = 2;
			this.numericUDVersions.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
			this.numericUDVersions.Value = new decimal(new int[] {
            1,
            0,
            0,
            0});
			// 
			// radioButtonNumVersions
			// 
			this.radioButtonNumVersions.AutoSize = true;
			this.radioButtonNumVersions.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.radioButtonNumVersions.Location = new System.Drawing.Point(12, 48);
			this.radioButtonNumVersions.Name = "radioButtonNumVersions";
			this.radioButtonNumVersions.Size = new System.Drawing.Size(71, 18);
			this.radioButtonNumVersions.TabIndex = 1;
			this.radioButtonNumVersions.Text = "Onl&y last";
			// 
			// groupBox2
			// 
			this.groupBox2.Controls.Add(this.labelDeploy);
			this.groupBox2.Controls.Add(this.radioButtonExistingSuffix);
			this.groupBox2.Controls.Add(this.radioButtonExistingOverwrite);
			this.groupBox2.Controls.Add(this.radioButtonExistingSkip);
			this.groupBox2.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.groupBox2.Location = new System.Drawing.Point(12, 129);
			this.groupBox2.Name = "groupBox2";
			this.groupBox2.Size = new System.Drawing.Size(395, 136);
			this.groupBox2.TabIndex = 11;
			this.groupBox2.TabStop = false;
			this.groupBox2.Text = "&Duplicate File Names:";
			// 
			// labelDeploy
			// 
			this.labelDeploy.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.labelDeploy.Location = new System.Drawing.Point(9, 24);
			this.labelDeploy.Name = "labelDeploy";
			this.labelDeploy.Size = new System.Drawing.Size(380, 32);
			this.labelDeploy.TabIndex = 0;
			this.labelDeploy.Text = "When deploying, some files with the same name might be deployed to the same folde" +
    "r. In that case, would you like to:";
			// 
			// radioButtonExistingSuffix
			// 
			this.radioButtonExistingSuffix.AutoSize = true;
			this.radioButtonExistingSuffix.Checked = true;
			this.radioButtonExistingSuffix.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.radioButtonExistingSuffix.Location = new System.Drawing.Point(12, 59);
			this.radioButtonExistingSuffix.Name = "radioButtonExistingSuffix";
			this.radioButtonExistingSuffix.Size = new System.Drawing.Size(188, 18);
			this.radioButtonExistingSuffix.TabIndex = 1;
			this.radioButtonExistingSuffix.TabStop = true;
			this.radioButtonExistingSuffix.Text = "&Add a numeric suffix to new items";
			// 
			// radioButtonExistingOverwrite
			// 
			this.radioButtonExistingOverwrite.AutoSize = true;
			this.radioButtonExistingOverwrite.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.radioButtonExistingOverwrite.Location = new System.Drawing.Point(12, 107);
			this.radioButtonExistingOverwrite.Name = "radioButtonExistingOverwrite";
			this.radioButtonExistingOverwrite.Size = new System.Drawing.Size(149, 18);
			this.radioButtonExistingOverwrite.TabIndex = 3;
			this.radioButtonExistingOverwrite.Text = "&Overwrite matching items";
			// 
			// radioButtonExistingSkip
			// 
			this.radioButtonExistingSkip.AutoSize = true;
			this.radioButtonExistingSkip.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.radioButtonExistingSkip.Location = new System.Drawing.Point(12, 83);
			this.radioButtonExistingSkip.Name = "radioButtonExistingSkip";
			this.radioButtonExistingSkip.Size = new System.Drawing.Size(144, 18);
			this.radioButtonExistingSkip.TabIndex = 2;
			this.radioButtonExistingSkip.Text = "&Skip items with matches";
			// 
			// groupBox1
			// 
			this.groupBox1.Controls.Add(this.tableLayoutPanel1);
			this.groupBox1.Location = new System.Drawing.Point(12, 271);
			this.groupBox1.Name = "groupBox1";
			this.groupBox1.Size = new System.Drawing.Size(395, 116);
			this.groupBox1.TabIndex = 12;
			this.groupBox1.TabStop = false;
			this.groupBox1.Text = "Security Mappings:";
			// 
			// tableLayoutPanel1
			// 
			this.tableLayoutPanel1.ColumnCount = 3;
			this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
			this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
			this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 36F));
			this.tableLayoutPanel1.Controls.Add(this.labelGroupMapping, 0, 0);
			this.tableLayoutPanel1.Controls.Add(this.textBoxGroupsMapping, 1, 0);
			this.tableLayoutPanel1.Controls.Add(this.buttonBrowseGroupsMapping, 2, 0);
			this.tableLayoutPanel1.Controls.Add(this.labelEntitiesMapping, 0, 1);
			this.tableLayoutPanel1.Controls.Add(this.labelRolesMapping, 0, 2);
			this.tableLayoutPanel1.Controls.Add(this.textBoxEntitiesMapping, 1, 1);
			this.tableLayoutPanel1.Controls.Add(this.textBoxRolesMapping, 1, 2);
			this.tableLayoutPanel1.Controls.Add(this.buttonBrowseEntitiesMapping, 2, 1);
			this.tableLayoutPanel1.Controls.Add(this.buttonBrowseRolesMapping, 2, 2);
			this.tableLayoutPanel1.Location = new System.Drawing.Point(6, 19);
			this.tableLayoutPanel1.Name = "tableLayoutPanel1";
			this.tableLayoutPanel1.RowCount = 3;
			this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
			this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
			this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
			this.tableLayoutPanel1.Size = new System.Drawing.Size(383, 88);
			this.tableLayoutPanel1.TabIndex = 0;
			// 
			// labelGroupMapping
			// 
			this.labelGroupMapping.Anchor = System.Windows.Forms.AnchorStyles.Left;
			this.labelGroupMapping.AutoSize = true;
			this.labelGroupMapping.Location = new System.Drawing.Point(3, 8);
			this.labelGroupMapping.Name = "labelGroupMapping";
			this.labelGroupMapping.Size = new System.Drawing.Size(88, 13);
			this.labelGroupMapping.TabIndex = 0;
			this.labelGroupMapping.Text = "Groups Mapping:";
			// 
			// textBoxGroupsMapping
			// 
			this.textBoxGroupsMapping.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
						| System.Windows.Forms.AnchorStyles.Right)));
			this.textBoxGroupsMapping.Location = new System.Drawing.Point(97, 3);
			this.textBoxGroupsMapping.Name = "textBoxGroupsMapping";
			this.textBoxGroupsMapping.Size = new System.Drawing.Size(247, 20);
			this.textBoxGroupsMapping.TabIndex = 1;
			// 
			// buttonBrowseGroupsMapping
			// 
			this.buttonBrowseGroupsMapping.Location = new System.Drawing.Point(350, 3);
			this.buttonBrowseGroupsMapping.Name = "buttonBrowseGroupsMapping";
			this.buttonBrowseGroupsMapping.Size = new System.Drawing.Size(30, 23);
			this.buttonBrowseGroupsMapping.TabIndex = 2;
			this.buttonBrowseGroupsMapping.Text = "...";
			this.buttonBrowseGroupsMapping.UseVisualStyleBackColor = true;
			this.buttonBrowseGroupsMapping.Click += new System.EventHandler(this.buttonBrowseGroupsMapping_Click);
			// 
			// labelEntitiesMapping
			// 
			this.labelEntitiesMapping.Anchor = System.Windows.Forms.AnchorStyles.Left;
			this.labelEntitiesMapping.AutoSize = true;
			this.labelEntitiesMapping.Location = new System.Drawing.Point(3, 37);
			this.labelEntitiesMapping.Name = "labelEntitiesMapping";
			this.labelEntitiesMapping.Size = new System.Drawing.Size(88, 13);
			this.labelEntitiesMapping.TabIndex = 0;
			this.labelEntitiesMapping.Text = "Entities Mapping:";
			// 
			// labelRolesMapping
			// 
			this.labelRolesMapping.Anchor = System.Windows.Forms.AnchorStyles.Left;
			this.labelRolesMapping.AutoSize = true;
			this.labelRolesMapping.Location = new System.Drawing.Point(3, 66);
			this.labelRolesMapping.Name = "labelRolesMapping";
			this.labelRolesMapping.Size = new System.Drawing.Size(81, 13);
			this.labelRolesMapping.TabIndex = 0;
			this.labelRolesMapping.Text = "Roles Mapping:";
			// 
			// textBoxEntitiesMapping
			// 
			this.textBoxEntitiesMapping.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
						| System.Windows.Forms.AnchorStyles.Right)));
			this.textBoxEntitiesMapping.Location = new System.Drawing.Point(97, 32);
			this.textBoxEntitiesMapping.Name = "textBoxEntitiesMapping";
			this.textBoxEntitiesMapping.Size = new System.Drawing.Size(247, 20);
			this.textBoxEntitiesMapping.TabIndex = 1;
			// 
			// textBoxRolesMapping
			// 
			this.textBoxRolesMapping.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
						| System.Windows.Forms.AnchorStyles.Right)));
			this.textBoxRolesMapping.Location = new System.Drawing.Point(97, 61);
			this.textBoxRolesMapping.Name = "textBoxRolesMapping";
			this.textBoxRolesMapping.Size = new System.Drawing.Size(247, 20);
			this.textBoxRolesMapping.TabIndex = 1;
			// 
			// buttonBrowseEntitiesMapping
			// 
			this.buttonBrowseEntitiesMapping.Location = new System.Drawing.Point(350, 32);
			this.buttonBrowseEntitiesMapping.Name = "buttonBrowseEntitiesMapping";
			this.buttonBrowseEntitiesMapping.Size = new System.Drawing.Size(30, 23);
			this.buttonBrowseEntitiesMapping.TabIndex = 2;
			this.buttonBrowseEntitiesMapping.Text = "...";
			this.buttonBrowseEntitiesMapping.UseVisualStyleBackColor = true;
			this.buttonBrowseEntitiesMapping.Click += new System.EventHandler(this.buttonBrowseEntitiesMapping_Click);
			// 
			// buttonBrowseRolesMapping
			// 
			this.buttonBrowseRolesMapping.Location = new System.Drawing.Point(350, 61);
			this.buttonBrowseRolesMapping.Name = "buttonBrowseRolesMapping";
			this.buttonBrowseRolesMapping.Size = new System.Drawing.Size(30, 23);
			this.buttonBrowseRolesMapping.TabIndex = 2;
			this.buttonBrowseRolesMapping.Text = "...";
			this.buttonBrowseRolesMapping.UseVisualStyleBackColor = true;
			this.buttonBrowseRolesMapping.Click += new System.EventHandler(this.buttonBrowseRolesMapping_Click);
			// 
			// RuleSetAdvancedSettings
			// 
			this.AcceptButton = this.buttonOK;
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.CancelButton = this.buttonCancel;
			this.ClientSize = new System.Drawing.Size(419, 445);
			this.Controls.Add(this.groupBox1);
			this.Controls.Add(this.groupBox2);
			this.Controls.Add(this.groupBox3);
			this.Controls.Add(this.buttonCancel);
			this.Controls.Add(this.buttonOK);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "RuleSetAdvancedSettings";
			this.ShowInTaskbar = false;
			this.Text = "Advanced Settings";
			this.groupBox3.ResumeLayout(false);
			this.groupBox3.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.numericUDVersions)).EndInit();
			this.groupBox2.ResumeLayout(false);
			this.groupBox2.PerformLayout();
			this.groupBox1.ResumeLayout(false);
			this.tableLayoutPanel1.ResumeLayout(false);
			this.tableLayoutPanel1.PerformLayout();
			this.ResumeLayout(false);

		}
		#endregion
	}
}
