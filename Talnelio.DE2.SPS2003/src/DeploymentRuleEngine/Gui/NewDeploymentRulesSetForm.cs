/*
 * Shows a modal dialog that collects a name, a store type and a file path for a new deployment
 * rules set, and checks them in FormClosing before an OK close is allowed. The constructor
 * receives a project folder, the rules sets already loaded (keyed by name) and the file paths
 * already in use. The entries are exposed through read-only properties. RulesSetFilename caches
 * the resolved path in _filename. FormClosing clears that cache first, so each validation pass
 * reads the current text box.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.IO;
using Talnelio.Common;
using Talnelio.DE2.BusinessLogic;
using Talnelio.DE2.SPS2003.MessageBoxes;


namespace Talnelio.DE2.SPS2003.DeploymentRuleEngine.Gui
{
	public class NewDeploymentRulesSetForm : Form
    {
        /// <summary>
        /// Base folder passed to DeploymentRulesSet.ResolvePath when the entered filename is turned
        /// into a path.
        /// </summary>
        private readonly string _projectFolder;
		private readonly IEnumerable<string> _existingFilenames;
        /// <summary>
        /// Rules sets already loaded, keyed by name; FormClosing trims each key and compares it
        /// case-insensitively with the entered name.
        /// </summary>
        private readonly Dictionary<string, DeploymentRulesSet> loadedRuesSetsByName;

		private IContainer components;
		private Label labelFilename;
		private TextBox textBoxFilename;
		private Button buttonBrowseLocation;
		private ComboBox comboBoxRulesSetType;
		private Label labelRulesSetName;
		private Label labelRulesSetType;
		private TextBox textBoxRulesSetName;
		private CheckBox checkBoxAddLocation;
		private Button buttonOK;
		private Button buttonCancel;
		private SaveFileDialog saveFileDialog1;

		public NewDeploymentRulesSetForm(string projectFolder, Dictionary<string, DeploymentRulesSet> _loadedRulesSetsByName, IEnumerable<string> existingFilenames)
		{
			InitializeComponent();

			saveFileDialog1.Filter = "Deployment Rule Sets|*." + DeploymentRulesSet.RulesSetFileExtension;
			// Reads the remembered location keyed by the form's Name, which InitializeComponent
			// sets, so this must stay after that call.
			saveFileDialog1.InitialDirectory = Options.GetLastFileLocation(this.Name);

            _projectFolder = projectFolder;
            loadedRuesSetsByName = _loadedRulesSetsByName;
			_existingFilenames = existingFilenames;
		}

        private void buttonBrowseLocation_Click(object sender, EventArgs e)
		{
			if (saveFileDialog1.ShowDialog(this) != DialogResult.OK)
				return;

			textBoxFilename.Text = saveFileDialog1.FileName;
			// Stores the full chosen file path, not only its folder, under the same key the
			// constructor reads.
			Options.SetLastFileLocation(this.Name, saveFileDialog1.FileName);
			
		}

		public string RulesSetName
		{
			get { return textBoxRulesSetName.Text.Trim(); }
		}

		public InfoStoreType RulesSetType
		{
			// Parses the combo text case-insensitively. Enum.Parse throws if the text is empty or
			// not an InfoStoreType member, so read this only after FormClosing has checked the
			// combo.
			get { return (InfoStoreType) Enum.Parse(typeof (InfoStoreType), comboBoxRulesSetType.Text, true); }
        }
        
        public bool IsRuleSetFileExtensionValid
        {
            // Compares the resolved path's extension ignoring case; a name with no extension gives
            // an empty string and fails.
            get { return string.Compare(Path.GetExtension(RulesSetFilename), ("." + DeploymentRulesSet.RulesSetFileExtension), true) == 0; }
        }

        public string RulesSetFilename
		{
			get
			{
				// The cache is filled from the text box only when it is empty, so a value set
				// through the setter takes precedence over the text box.
				if (string.IsNullOrEmpty(_filename))
				{
                    _filename = textBoxFilename.Text.Trim();
				}

                // Resolution runs on every get, so an already resolved cached value is resolved
                // again.
                _filename = DeploymentRulesSet.ResolvePath(_filename, _projectFolder);
				return _filename;
			}
			set { _filename = value; }
		}

		public bool AddLocation
		{
			get { return checkBoxAddLocation.Checked; }
        }
        
        private string _filename;

        private void NewDeploymentRulesSetForm_FormClosing(object sender, FormClosingEventArgs e)
		{
			// A Cancel result, for example from the Cancel button, closes the form without any
			// validation.
			if (this.DialogResult == DialogResult.Cancel)
				return;

			// Clears the cache so this pass reads the current text box rather than a path kept
			// from an earlier failed OK.
			_filename = null;

			if (string.IsNullOrEmpty(RulesSetName))
			{
				MessageBoxManager.Instance.Show(this, "RuleEngine.YouMustEnterANameForTheRulesSet");
				e.Cancel = true;
				return;
			}

			if (string.IsNullOrEmpty(comboBoxRulesSetType.Text))
			{
				MessageBoxManager.Instance.Show(this, "RuleEngine.YouMustChooseATypeForTheRulesSet");
				e.Cancel = true;
				return;
			}

			if (string.IsNullOrEmpty(RulesSetFilename))
			{
				MessageBoxManager.Instance.Show(this, "RuleEngine.YouMustEnterAFilenameForTheRulesSet");
				e.Cancel = true;
				return;
			}
			if (!FileUtil.IsValidFilename(RulesSetFilename))
			{
				MessageBoxManager.Instance.Show(this, "RuleEngine.YouMustEnterAValidFilenameForTheRulesSet");
				e.Cancel = true;
				return;
			}

			if (!IsRuleSetFileExtensionValid)
			{
                // Appends the extension through the setter; later reads resolve this raw string
                // again, so the directory check below sees the extended path.
                RulesSetFilename = RulesSetFilename + "." + DeploymentRulesSet.RulesSetFileExtension;
			}

			FileInfo fi = new FileInfo(RulesSetFilename);
			if (!fi.Directory.Exists)
			{
				MessageBoxManager.Instance.Show(this, "RuleEngine.YouMustEnterAValidAndExistingPathForTheRulesSet");
				e.Cancel = true;
				return;
			}
			
            // A built-in set with the same name always blocks the close. A non-built-in one asks
            // the user, and Yes returns at once, which skips the file-in-use check below.
            foreach (string name in loadedRuesSetsByName.Keys)
			{
                if (string.Compare(name.Trim(), RulesSetName, true) == 0)
				{
                    if (loadedRuesSetsByName[name].IsBuiltIn)
                    {
                        MessageBoxManager.Instance.Show(this, "Failed creating new RuleSet." + Environment.NewLine + "Please provide the Ruleset name different than default RuleSet name.", MessageBoxButtons.OK, MessageBoxIcon.Error);

                        e.Cancel = true;
                        return;
                    }
                    else
                    {
                        if (MessageBoxManager.Instance.Show(this, "RuleEngine.ARulesSetWithThatNameAlreadyExist") == DialogResult.Yes)
                            return;

                        e.Cancel = true;
                        return;
                    }

				}
			}

			foreach (string existingLocation in _existingFilenames)
			{
				// Compares the resolved path with each in-use path ignoring case; No cancels the
				// close, Yes moves on to the next entry.
				if (string.Compare(RulesSetFilename, existingLocation, true) == 0)
				{
					if (MessageBoxManager.Instance.Show(this, "RuleEngine.FileInUse") == DialogResult.No)
					{
						e.Cancel = true;
						return;
					}
				}
			}
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			labelFilename = new Label();
			textBoxFilename = new TextBox();
			buttonBrowseLocation = new Button();
			comboBoxRulesSetType = new ComboBox();
			labelRulesSetName = new Label();
			labelRulesSetType = new Label();
			textBoxRulesSetName = new TextBox();
			checkBoxAddLocation = new CheckBox();
			buttonOK = new Button();
			buttonCancel = new Button();
			saveFileDialog1 = new SaveFileDialog();
			SuspendLayout();
			// 
			// labelFilename
			// 
			labelFilename.AutoSize = true;
			labelFilename.Location = new Point(12, 70);
			labelFilename.Name = "labelFilename";
			labelFilename.Size = new Size(52, 13);
			labelFilename.TabIndex = 4;
			labelFilename.Text = "Filename:";
			// 
			// textBoxFilename
			// 
			textBoxFilename.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
			textBoxFilename.AutoCompleteMode = AutoCompleteMode.Suggest;
			textBoxFilename.AutoCompleteSource = AutoCompleteSource.AllSystemSources;
			textBoxFilename.Location = new Point(105, 67);
			textBoxFilename.Name = "textBoxFilename";
			textBoxFilename.Size = new Size(199, 20);
			textBoxFilename.TabIndex = 5;
			// 
			// buttonBrowseLocation
			// 
			buttonBrowseLocation.Anchor = AnchorStyles.Top | AnchorStyles.Right;
			buttonBrowseLocation.Location = new Point(310, 65);
			buttonBrowseLocation.Name = "buttonBrowseLocation";
			buttonBrowseLocation.Size = new Size(31, 23);
			buttonBrowseLocation.TabIndex = 6;
			buttonBrowseLocation.Text = "...";
			buttonBrowseLocation.UseVisualStyleBackColor = true;
			buttonBrowseLocation.Click += new EventHandler(buttonBrowseLocation_Click);
			// 
			// comboBoxRulesSetType
			// 
			comboBoxRulesSetType.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
			comboBoxRulesSetType.DropDownStyle = ComboBoxStyle.DropDownList;
			comboBoxRulesSetType.FormattingEnabled = true;
			comboBoxRulesSetType.Items.AddRange(new object[] {
				"AquaLogic",
				"Documentum",
				"DocuShare",
				"eRoom",
				"Confluence",
				"Google",
				"OracleWCI",
				"Exchange",
				"FileNet",
				"FileSystem",
				"HummingbirdDM",
				"LiveLink",
				"LotusNotes",
				"SPS2001",
				"SPS2003",
				"SPS2007",
				"SPS2010",
				"SPRemote",
				"SPS2013",
				"SPOnline",
				"SPS2016"});
			comboBoxRulesSetType.Location = new Point(105, 38);
			comboBoxRulesSetType.Name = "comboBoxRulesSetType";
			comboBoxRulesSetType.Size = new Size(236, 21);
			comboBoxRulesSetType.TabIndex = 3;
			// 
			// labelRulesSetName
			// 
			labelRulesSetName.AutoSize = true;
			labelRulesSetName.Location = new Point(12, 15);
			labelRulesSetName.Name = "labelRulesSetName";
			labelRulesSetName.Size = new Size(87, 13);
			labelRulesSetName.TabIndex = 0;
			labelRulesSetName.Text = "Rules Set Name:";
			// 
			// labelRulesSetType
			// 
			labelRulesSetType.AutoSize = true;
			labelRulesSetType.Location = new Point(12, 41);
			labelRulesSetType.Name = "labelRulesSetType";
			labelRulesSetType.Size = new Size(34, 13);
			labelRulesSetType.TabIndex = 2;
			labelRulesSetType.Text = "Type:";
			// 
			// textBoxRulesSetName
			// 
			textBoxRulesSetName.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
			textBoxRulesSetName.Location = new Point(105, 12);
			textBoxRulesSetName.Name = "textBoxRulesSetName";
			textBoxRulesSetName.Size = new Size(236, 20);
			textBoxRulesSetName.TabIndex = 1;
			// 
			// checkBoxAddLocation
			// 
			checkBoxAddLocation.AutoSize = true;
			checkBoxAddLocation.Location = new Point(15, 93);
			checkBoxAddLocation.Name = "checkBoxAddLocation";
			checkBoxAddLocation.Size = new Size(211, 17);
			checkBoxAddLocation.TabIndex = 7;
			checkBoxAddLocation.Text = "Add location to list of rules set locations";
			checkBoxAddLocation.UseVisualStyleBackColor = true;
			// 
			// buttonOK
			// 
			buttonOK.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
			buttonOK.DialogResult = DialogResult.OK;
			buttonOK.Location = new Point(185, 126);
			buttonOK.Name = "buttonOK";
			buttonOK.Size = new Size(75, 23);
			buttonOK.TabIndex = 8;
			buttonOK.Text = "OK";
			buttonOK.UseVisualStyleBackColor = true;
			// 
			// buttonCancel
			// 
			buttonCancel.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
			buttonCancel.DialogResult = DialogResult.Cancel;
			buttonCancel.Location = new Point(266, 126);
			buttonCancel.Name = "buttonCancel";
			buttonCancel.Size = new Size(75, 23);
			buttonCancel.TabIndex = 9;
			buttonCancel.Text = "Cancel";
			buttonCancel.UseVisualStyleBackColor = true;
			// 
			// NewDeploymentRulesSetForm
			// 
			AcceptButton = buttonOK;
			AutoScaleDimensions = new SizeF(6F, 13F);
			AutoScaleMode = AutoScaleMode.Font;
			CancelButton = buttonCancel;
			ClientSize = new Size(353, 161);
			Controls.Add(buttonOK);
			Controls.Add(buttonCancel);
			Controls.Add(checkBoxAddLocation);
			Controls.Add(comboBoxRulesSetType);
			Controls.Add(labelRulesSetName);
			Controls.Add(labelRulesSetType);
			Controls.Add(textBoxRulesSetName);
			Controls.Add(buttonBrowseLocation);
			Controls.Add(textBoxFilename);
			Controls.Add(labelFilename);
			FormBorderStyle = FormBorderStyle.FixedDialog;
			MaximizeBox = false;
			MinimizeBox = false;
			Name = "NewDeploymentRulesSetForm";
			ShowInTaskbar = false;
			Text = "New Rule Set";
			FormClosing += new FormClosingEventHandler(NewDeploymentRulesSetForm_FormClosing);
			ResumeLayout(false);
			PerformLayout();
		}
	}
}
