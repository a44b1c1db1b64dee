/*
 * Runs a modal dialog that collects an export file path and a display name, and checks both when
 * OK closes it. The constructor seeds the fields and controls, and every change to either text box
 * reruns CheckOkEnabled. That method gates OK, the merge controls and the metadata transformation
 * box on a non-empty name and an existing file. The merge and transformation paths both parse the
 * file, pick a schema from its ecm type, validate it and load its properties into the static
 * NameToPropertySet before opening their own dialog. Split-list choices go to Options as soon as
 * they change, while name and location reach RootName and RootLocation through the Closing
 * handler.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Xml;
using System.Xml.XPath;
using System.IO.IsolatedStorage;
using Talnelio.Common.Windows;
using Talnelio.DE2.BusinessLogic;
using Talnelio.DE2.XmlStore.PropertiesMerge;
using Talnelio.DE2.XmlStore.MessageBoxes;
using Talnelio.Common;
using Talnelio.Common.Interop.WinApi;
using Talnelio.Common.LongPath;
using Talnelio.Common.Branding;
using Talnelio.LinkResolver.Common;
using Path = System.IO.Path;
using Utils = Talnelio.Common.Utils;

namespace Talnelio.DE2.XmlStore
{
    
	/// <summary>
	/// Dialog that picks a .tdx export file and a display name, and collects merge, metadata
	/// transformation and list-splitting choices; RootName and RootLocation are only updated when
	/// the dialog closes with OK and passes validation.
	/// </summary>
	public class LoadXmlFileForm : Form
	{
        #region designer
        private Label label1;
		private Label label2;       
		private CheckBox checkBoxAnalyze;
		private TextBox textBoxName;
        private AutoCompleteTextBox autoCompleteTextBoxFolder;
        private Button buttonBrowse;		
		private Button buttonOK;
		private Button ButtonMerge;
		private Button buttonCancel;
		/// <summary>
		/// Stays null here because InitializeComponent adds nothing to it, so Dispose skips it
		/// unless something assigns it.
		/// </summary>
		private Container components = null;
	    private GroupBox _groupBoxPropertiesMerge;
	    private CheckBox _checkBoxApplyExistingMergedProperties;
        private CheckBox cbMetadataTransformation;
        private CheckBox cbSplitList;
        private NumericUpDown nudSplitValue;
		#endregion

        /// <summary>
        /// Assigned only at the end of the constructor, so any CheckOkEnabled call made while the
        /// constructor runs sees null, and File.Exists(null) returns false.
        /// </summary>
        private readonly string _mergedPropertiesXmlPath;


        /// <summary>
        /// Static so the merge choices outlive this dialog; Closing overwrites it on every OK, with
        /// an empty list when Apply is unchecked.
        /// </summary>
        public static List<PropertyMerge> MergePropertiesList = new List<PropertyMerge>();
		/// <summary>
		/// Stays null until a merge or transformation dialog has loaded properties from a file.
		/// </summary>
		public static Dictionary<string, InfoItemProperty> NameToPropertySet;
		/// <summary>
		/// Instance map filled by LoadPropertyCollection; once its first property is added, the
		/// static NameToPropertySet points at this same dictionary.
		/// </summary>
		private Dictionary<string, InfoItemProperty> _nameToProperty;

		/// <summary>
		/// Backing field for RootName; seeded by the constructor and overwritten by the Closing
		/// handler or SetRootName.
		/// </summary>
		public string _rootName;
		public string _rootLocation;



        /// <summary>
        /// The fields must be set before the text boxes are filled, because setting Text raises
        /// TextChanged, which runs CheckOkEnabled against the controls already built by
        /// InitializeComponent.
        /// </summary>
        public LoadXmlFileForm(Form owner, string infoStoreTitle, string rootName, string exportPath)
		{
			_rootName = rootName;
			_rootLocation = exportPath;
			InitializeComponent();
			Owner = owner;
			Text = "Load " + infoStoreTitle + " exported information";
			
			textBoxName.Text = RootName;
            autoCompleteTextBoxFolder.Text = RootLocation;

            if(!string.IsNullOrEmpty(autoCompleteTextBoxFolder.Text))
            {
                // The name defaults to the folder two levels above the export file, e.g.
                // C:\Exports\Site\data\a.tdx gives "Site".
                var parentFolder = Path.GetDirectoryName(Path.GetDirectoryName(RootLocation));
                if (parentFolder != null)
                    textBoxName.Text = new DirectoryInfo(parentFolder).Name;
            }

            // Assigning these controls raises their changed handlers, which write the same values
            // back to Options. OptionAutoSplitListValue must lie within 10–99999, or NumericUpDown
            // throws when Value is set.
            checkBoxAnalyze.Checked = Options.OptionAnalyze;
            cbSplitList.Checked = Options.OptionAutoSplitList;
            nudSplitValue.Value = Options.OptionAutoSplitListValue;
            nudSplitValue.Enabled = cbSplitList.Checked;

		    // Must run before _mergedPropertiesXmlPath is set, so here the merge file check sees a
		    // null path and the merge button starts disabled.
		    CheckOkEnabled();                       

            // Per-source file under LocalApplicationData, e.g. title "Lotus Notes" gives
            // LotusNotesMergedProperties.xml.
            _mergedPropertiesXmlPath = Path.Combine( new []
                                                    { 
                                                        Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), Branding.CompanyName),
                                                        infoStoreTitle.Replace(" ", string.Empty) + "MergedProperties.xml"
                                                    });
		}

		/// <summary>
		/// Standard dispose pattern: the designer container is released only on an explicit
		/// dispose, then the base Form releases its own controls.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if(disposing)
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}

        #region Designer Code

        /// <summary>
        /// Builds the layout and wires every handler. Both text boxes share textBox_TextChanged, OK
        /// closes through Closing with DialogResult.OK, and the transformation box starts disabled
        /// until CheckOkEnabled finds a file.
        /// </summary>
        private void InitializeComponent()
		{
			label1 = new Label();
			label2 = new Label();
			checkBoxAnalyze = new CheckBox();
			textBoxName = new TextBox();
            autoCompleteTextBoxFolder = new AutoCompleteTextBox();
			buttonBrowse = new Button();
			buttonOK = new Button();
			ButtonMerge = new Button();
            _checkBoxApplyExistingMergedProperties = new CheckBox();
            buttonCancel = new Button();
		    _groupBoxPropertiesMerge = new GroupBox();
            this.cbMetadataTransformation = new System.Windows.Forms.CheckBox();
            this.cbSplitList = new System.Windows.Forms.CheckBox();
            this.nudSplitValue = new System.Windows.Forms.NumericUpDown();
            _groupBoxPropertiesMerge.SuspendLayout();
            this.SuspendLayout();
            // 
			// label1
			// 
			label1.AutoSize = true;
			label1.FlatStyle = FlatStyle.System;
			label1.Location = new System.Drawing.Point(12, 15);
			label1.Name = "label1";
			label1.Size = new Size(38, 13);
			label1.TabIndex = 0;
			label1.Text = "&Name:";
			// 
			// label2
			// 
			label2.AutoSize = true;
			label2.FlatStyle = FlatStyle.System;
			label2.Location = new System.Drawing.Point(12, 44);
			label2.Name = "label2";
			label2.Size = new Size(51, 13);
			label2.TabIndex = 1;
			label2.Text = "&Location:";
			// 
			// checkBoxAnalyze
			// 
			checkBoxAnalyze.AutoSize = true;
			checkBoxAnalyze.FlatStyle = FlatStyle.System;
			checkBoxAnalyze.Location = new System.Drawing.Point(229, 67);
			checkBoxAnalyze.Name = "checkBoxAnalyze";
			checkBoxAnalyze.Size = new Size(158, 18);
			checkBoxAnalyze.TabIndex = 4;
			checkBoxAnalyze.Text = "&Analyze document content";
            checkBoxAnalyze.Visible = false;
			// 
			// textBoxName;
			// 
			textBoxName.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
			textBoxName.Location = new System.Drawing.Point(69, 12);
			textBoxName.MaxLength = 255;
			textBoxName.Name = "textBoxName";
			textBoxName.Size = new Size(448, 20);
			textBoxName.TabIndex = 1;
			textBoxName.TextChanged += new EventHandler(textBox_TextChanged);
			// 
			// autoCompleteTextBoxFolder
			// 
			autoCompleteTextBoxFolder.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
			autoCompleteTextBoxFolder.AutoCompleteFlags = SHAutoCompleteFlags.SHACF_FILESYS_ONLY;
			autoCompleteTextBoxFolder.Location = new System.Drawing.Point(69, 41);
			autoCompleteTextBoxFolder.Name = "autoCompleteTextBoxFolder";
			autoCompleteTextBoxFolder.Size = new Size(354, 20);
			autoCompleteTextBoxFolder.TabIndex = 2;
			autoCompleteTextBoxFolder.TextChanged += new EventHandler(textBox_TextChanged);
			// 
			// buttonBrowse
			// 
            buttonBrowse.Anchor = AnchorStyles.Top | AnchorStyles.Right;
			buttonBrowse.FlatStyle = FlatStyle.System;
			buttonBrowse.Location = new System.Drawing.Point(429, 38);
			buttonBrowse.Name = "buttonBrowse";
			buttonBrowse.Size = new Size(88, 24);
			buttonBrowse.TabIndex = 3;
			buttonBrowse.Text = "&Browse...";
			buttonBrowse.Click += new EventHandler(buttonBrowse_Click);
			// 
			// buttonOK
			// 
			buttonOK.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
			buttonOK.DialogResult = DialogResult.OK;
			buttonOK.FlatStyle = FlatStyle.System;
			buttonOK.Location = new System.Drawing.Point(335, 160);
			buttonOK.Name = "buttonOK";
			buttonOK.Size = new Size(88, 24);
			buttonOK.TabIndex = 5;
			buttonOK.Text = "OK";

            //ButtonMerge
            ButtonMerge.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            ButtonMerge.FlatStyle = FlatStyle.System;
            ButtonMerge.Location = new System.Drawing.Point(86, 18);                  
            ButtonMerge.Name = "ButtonMerge";
            ButtonMerge.Size = new Size(83, 24);
            ButtonMerge.TabIndex = 1;
            ButtonMerge.Text = "&Settings";
            ButtonMerge.Click += new EventHandler(ButtonMerge_Click);
            
            // 
			// CheckBoxApplyExistingMergedProperties
			// 
            
            _checkBoxApplyExistingMergedProperties.AutoSize = true;
            _checkBoxApplyExistingMergedProperties.FlatStyle = FlatStyle.System;
            _checkBoxApplyExistingMergedProperties.Location = new System.Drawing.Point(8, 22);
            _checkBoxApplyExistingMergedProperties.Name = "_checkBoxApplyExistingMergedProperties";
            _checkBoxApplyExistingMergedProperties.Size = new Size(58, 18);
            _checkBoxApplyExistingMergedProperties.TabIndex = 0;
            _checkBoxApplyExistingMergedProperties.Text = "&Apply";
            _checkBoxApplyExistingMergedProperties.Click += new EventHandler(CheckBoxApplyExistingMergedProperties_Click);
            

			// 
			// buttonCancel
			// 
			buttonCancel.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
			buttonCancel.DialogResult = DialogResult.Cancel;
			buttonCancel.FlatStyle = FlatStyle.System;
			buttonCancel.Location = new System.Drawing.Point(429, 160);
			buttonCancel.Name = "buttonCancel";
			buttonCancel.Size = new Size(88, 24);
			buttonCancel.TabIndex = 6;
			buttonCancel.Text = "Cancel";
			// 
            // PropertyMergeGroupBox
            // 
		    _groupBoxPropertiesMerge.Controls.Add(ButtonMerge);
		    _groupBoxPropertiesMerge.Controls.Add(_checkBoxApplyExistingMergedProperties);
		    _groupBoxPropertiesMerge.Location = new System.Drawing.Point(4, 91);
		    _groupBoxPropertiesMerge.Name = "_groupBoxPropertiesMerge";
		    _groupBoxPropertiesMerge.Size = new System.Drawing.Size(179, 49);
		    _groupBoxPropertiesMerge.TabIndex = 4;
		    _groupBoxPropertiesMerge.TabStop = false;
		    _groupBoxPropertiesMerge.Text = "&Properties Merge";
		    // 
            // cbMetadataTransformation
            // 
            this.cbMetadataTransformation.AutoSize = true;
            this.cbMetadataTransformation.FlatStyle = FlatStyle.System;
            this.cbMetadataTransformation.Location = new System.Drawing.Point(12, 67);
            this.cbMetadataTransformation.Name = "cbMetadataTransformation";
            this.cbMetadataTransformation.Size = new System.Drawing.Size(179, 18);
            this.cbMetadataTransformation.TabIndex = 7;
            this.cbMetadataTransformation.Text = "Apply Metadata Transformation";
            this.cbMetadataTransformation.Visible = true;
            this.cbMetadataTransformation.Enabled = false;
            this.cbMetadataTransformation.CheckedChanged += new System.EventHandler(this.MetadataTransformation_CheckedChanged);
            // 
            // cbSplitList
            // 
            this.cbSplitList.AutoSize = true;
            this.cbSplitList.Location = new System.Drawing.Point(12, 147);
            this.cbSplitList.Name = "cbSplitList";
            this.cbSplitList.Size = new System.Drawing.Size(155, 17);
            this.cbSplitList.TabIndex = 8;
            this.cbSplitList.Text = "Automatically Split lists over";
            this.cbSplitList.UseVisualStyleBackColor = true;
            this.cbSplitList.CheckedChanged += new System.EventHandler(this.SplitList_CheckedChanged);
            // 
            // nudSplitValue
            // 
            this.nudSplitValue.Location = new System.Drawing.Point(173, 146);
            this.nudSplitValue.Maximum = new decimal(new int[] {
            99999,
            0,
            0,
            0});
            this.nudSplitValue.Minimum = new decimal(new int[] {
            10,
            0,
            0,
            0});
            this.nudSplitValue.Name = "nudSplitValue";
            this.nudSplitValue.Size = new System.Drawing.Size(60, 20);
            this.nudSplitValue.TabIndex = 9;
            this.nudSplitValue.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            this.nudSplitValue.Value = new decimal(new int[] {
            4500,
            0,
            0,
            0});
            this.nudSplitValue.ValueChanged += new System.EventHandler(this.SplitValue_ValueChanged);
            //
			// LoadXmlFileForm
			// 			
			AcceptButton = buttonOK;
			AutoScaleBaseSize = new Size(5, 13);
			CancelButton = buttonCancel;
			ClientSize = new Size(529, 194);
            this.Controls.Add(this.nudSplitValue);
            this.Controls.Add(this.cbSplitList);
            this.Controls.Add(this.cbMetadataTransformation);            
            this.Controls.Add(_groupBoxPropertiesMerge);
			Controls.Add(buttonCancel);
			Controls.Add(buttonOK);
			Controls.Add(buttonBrowse);
			Controls.Add(autoCompleteTextBoxFolder);
			Controls.Add(textBoxName);
			Controls.Add(checkBoxAnalyze);
			Controls.Add(label2);
			Controls.Add(label1);
			FormBorderStyle = FormBorderStyle.FixedDialog;
			MaximizeBox = false;
			MinimizeBox = false;
			Name = "LoadXmlFileForm";
			ShowInTaskbar = false;
			StartPosition = FormStartPosition.CenterParent;
			Text = "Load [Source Name] Export File";
            Closing += new CancelEventHandler(LoadXmlFileForm_Closing);
            _groupBoxPropertiesMerge.ResumeLayout(false);
            _groupBoxPropertiesMerge.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

		}
        #endregion

        /// <summary>
        /// Uses Click rather than CheckedChanged, so only a user click runs this. The Checked
        /// assignment in CheckOkEnabled does not, and there the merge button state comes from the
        /// file checks instead.
        /// </summary>
        private void CheckBoxApplyExistingMergedProperties_Click(object sender, EventArgs e)
        {
            ButtonMerge.Enabled = _checkBoxApplyExistingMergedProperties.Checked;
        }

        /// <summary>
        /// Every source type uses exportData.xsd except SharePoint2001, whose export has its own
        /// schema.
        /// </summary>
        private static string ExportDataSchemaFileName(string tdxInfoStoreTypeWithoutSpaces)
        {
            // The schema folder sits beside the executable, joined with a literal backslash.
            string exportDataSchemaFileName = Utils.GetExeFilePath() + @"\XML Schema\exportData.xsd";

            // The ecm type has had its spaces removed by the caller, so it is compared against the
            // enum member name, which has none.
            if (tdxInfoStoreTypeWithoutSpaces == InfoStoreType.SPS2001.ToString())
                exportDataSchemaFileName = Utils.GetExeFilePath() + @"\XML Schema\exportDataSPS2001.xsd";

            return exportDataSchemaFileName;
        }

        /// <summary>
        /// Returns true only when the export file matches the schema. An invalid file shows an
        /// error box and returns false, while exceptions from opening either file propagate to the
        /// caller.
        /// </summary>
        private static bool ValidateTdxFile(string fileToValidate, string exportDataSchemaFileName)
        {
            using (Stream fileStreamReader = LongPathFile.Open(exportDataSchemaFileName, FileMode.Open, FileAccess.Read))
            {
                // XmlResolver is null so external entities and DTDs in the export file are not
                // fetched.
                using (XmlReader tdxFileReader = new XmlTextReader(fileToValidate) { XmlResolver = null })
                    if (new XmlValidator(fileStreamReader).ValidateXml(tdxFileReader))
                        return true;
                    else
                    {
                        MessageBoxManager.Instance.Show(null, "TDX is not valid! unable to load properties.", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        return false;
                    }
            }
        }

        /// <summary>
        /// Reads the ecm type to choose the schema, and validates the file before loading its
        /// properties, so the merge dialog only sees properties from a file that passed the schema.
        /// </summary>
        private void ButtonMerge_Click(object sender, EventArgs e)
        {
            // Trimmed to match the path CheckOkEnabled checked with File.Exists.
            var path = autoCompleteTextBoxFolder.Text.Trim();
            XPathDocument tdxInfo;
            try
            {
                using (var tdxReader = new XmlTextReader(path) { XmlResolver = null })
                    tdxInfo = new XPathDocument(tdxReader);
            }
            catch (XmlException)
            {
                MessageBoxManager.Instance.Show(null, "TDX is not valid! unable to load properties.", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
            var nav = tdxInfo.CreateNavigator();
            var ecmNode = nav.SelectSingleNode("/exportData/ecm");
            // A file without /exportData/ecm is silently ignored and no dialog opens.
            if (ecmNode == null) 
                return;

            var tdxInfoStoreTypeWithoutSpaces = ecmNode.GetAttribute("type", "").Replace(" ", string.Empty);
            var exportDataSchemaFileName = ExportDataSchemaFileName(tdxInfoStoreTypeWithoutSpaces);

            if (!ValidateTdxFile(path, exportDataSchemaFileName)) return;

            // Fills NameToPropertySet from the already parsed navigator, so the file is not read a
            // third time.
            LoadPropertyCollection(nav);

            using (var f = new PropertiesMergeForm(_mergedPropertiesXmlPath) { })
            {
                if (f.ShowDialog() == DialogResult.OK)
                {
                    // The list is replaced only on OK, and the Closing handler replaces it again,
                    // either from the merged properties file or with an empty list.
                    MergePropertiesList = f.MergePropertiesList;
                }
            }
        }

        /// <summary>
        /// Reads each /exportData/properties/property node's id, title, type, flags and default
        /// value, and builds one InfoItemProperty per node keyed by id.
        /// </summary>
        private void LoadPropertyCollection(XPathNavigator nav)
        {
            // Both maps are rebuilt on each call, so properties from a previously chosen file do
            // not carry over.
            NameToPropertySet = new Dictionary<string, InfoItemProperty>();
            _nameToProperty = new Dictionary<string, InfoItemProperty>();
            var itProps = nav.Select("/exportData/properties/property");

            while (itProps.MoveNext())
            {
                var p = itProps.Current;
                // A property that fails to build, or repeats an id already added, is skipped so
                // the rest still load.
                try
                {
                    var id = p.GetAttribute("id", "");
                    var title = p.GetAttribute("title", "");
                    var type = p.GetAttribute("type", "");
                    bool bTmp;
                    // A missing or unparseable flag leaves bTmp false, because TryParse sets it to
                    // false on failure.
                    bool.TryParse(p.GetAttribute("required", ""), out bTmp);
                    var required = bTmp;
                    bool.TryParse(p.GetAttribute("restricted", ""), out bTmp);
                    var restricted = bTmp;
                    var defVal = p.GetAttribute("default", "");

                    bool.TryParse(p.GetAttribute("allowsGroups", ""), out bTmp);
                    var allowsGroups = bTmp;

                    var prop = PropertiesMergeUtils.CreateProperties(type, id, title, restricted, required, defVal, allowsGroups);

                    // Dictionary.Add throws on a repeated id. For ids a, b, a, the map ends with a
                    // and b, and the second a falls into the empty catch.
                    _nameToProperty.Add(id, prop);
                    NameToPropertySet = _nameToProperty;
                }
                catch (Exception)
                {
                }
            }
        }

		private void buttonBrowse_Click(object sender, EventArgs e)
		{
            // The start folder comes from the last location saved by the Closing handler, keyed by
            // the form's Name.
            var ofd = new OpenFileDialog
            {
                RestoreDirectory = true,
                Filter = Branding.ProductName + " eXtraction files (*.tdx)|*.tdx|All files (*.*)|*.*",
                InitialDirectory = Options.GetLastFileLocation(Name)
            };

            try
            {
                // Overrides the saved location only when the box holds a directory. After an
                // earlier browse it holds a .tdx file path, so Directory.Exists is false and the
                // saved location is used.
                if (Directory.Exists(autoCompleteTextBoxFolder.Text))
                {
                    ofd.InitialDirectory = autoCompleteTextBoxFolder.Text;
                }
            }
            catch
            {
            }

            if (ofd.ShowDialog() == DialogResult.OK)
            {
                // Setting Text raises TextChanged, so CheckOkEnabled reruns with the new file.
                autoCompleteTextBoxFolder.Text = ofd.FileName;

				string filePath = autoCompleteTextBoxFolder.Text;
				var lastChanged = File.GetLastWriteTime(filePath);
			   // Same two-levels-up folder rule as the constructor.
			   var parentFolder = Path.GetDirectoryName(Path.GetDirectoryName(filePath));
			   var folderName = parentFolder != null ? new DirectoryInfo(parentFolder).Name : string.Empty;

				// The name is generated only when empty, so a name the user typed is kept; the
				// generated form is "folder MM.dd.yyyy" from the file's last write time.
				if (String.IsNullOrEmpty(textBoxName.Text))
				{
					// Disabling the box fixes the generated name; an earlier typed name is left
					// editable. With parent folder Site, the name becomes Site followed by a space
					// and a two-digit month, a two-digit day and a four-digit year, joined by
					// dots.
					textBoxName.Enabled = false;
					textBoxName.Text = folderName + " " + lastChanged.ToString("MM.dd.yyyy");
				}
            }
            else
            {
                return;
            }
        }

		/// <summary>
		/// Ignored unless delta migration deployment is on; when it applies, Closing overwrites the
		/// value on the next OK.
		/// </summary>
		public void SetRootName(string rootname)
		{
			if (Options.OptionDeployAsDeltaMigration)
				_rootName = rootname;
		}
        private void LoadXmlFileForm_Closing(object sender, CancelEventArgs e)
		{
			// Cancel and Escape, through CancelButton, skip validation and leave the fields and
			// MergePropertiesList as they were.
			if (DialogResult == DialogResult.Cancel)
			{
				return;
			}

            // Runs before validation, so the merge list is replaced even when the close is
            // cancelled below.
            MergePropertiesList = _checkBoxApplyExistingMergedProperties.Checked ? PropertiesMergeUtils.ReadingXmlAndCreatingCustomProperties(_mergedPropertiesXmlPath) : new List<PropertyMerge>();
            
		    // Saved before validation, so even a rejected path becomes the next browse start
		    // location.
		    Options.SetLastFileLocation(Name, autoCompleteTextBoxFolder.Text);

			string errorMessage = String.Empty;
			string messageKey = String.Empty;
			object[] messageArgs = null;

			// Writing the trimmed text back raises TextChanged, which reruns CheckOkEnabled before
			// the checks below.
			textBoxName.Text = textBoxName.Text.Trim();
			autoCompleteTextBoxFolder.Text = autoCompleteTextBoxFolder.Text.Trim();

			if (!Validation.IsValidPathLength(autoCompleteTextBoxFolder.Text))
			{
				messageKey = "PathTooLong";
			}
			// Drops one trailing backslash but keeps it after a drive colon, so "C:\" stays a
			// drive root.
			if (autoCompleteTextBoxFolder.Text.EndsWith(@"\") && autoCompleteTextBoxFolder.Text.Length > 1 && autoCompleteTextBoxFolder.Text[autoCompleteTextBoxFolder.Text.Length - 2] != ':')
			{
                autoCompleteTextBoxFolder.Text = autoCompleteTextBoxFolder.Text.Remove(autoCompleteTextBoxFolder.Text.Length - 1, 1);
			}
			// Checks run in order and the first failing rule sets messageKey; a path-length
			// failure set above is kept only if none of these fire.
			if (textBoxName.Text.Length == 0)
			{
				// Example: an overlong path together with an empty name ends with NoFolderName,
				// because this assignment replaces PathTooLong.
				messageKey = "NoFolderName";
			}
			else if (textBoxName.Text.LastIndexOfAny(Validation.InvalidFileChars) != -1)
			{
				messageKey = "InvalidCharFolderName";
			}
			else if (!Validation.IsValidFileName(textBoxName.Text))
			{
				messageKey = "InvalidFolderName";
			}
			else if (autoCompleteTextBoxFolder.Text.Length == 0)
			{
				messageKey = "NoFolderPath";
			}
			else if (!File.Exists(autoCompleteTextBoxFolder.Text.TrimEnd()))
			{
				messageKey = "PathNotFound";
                messageArgs = new object[] { autoCompleteTextBoxFolder.Text };
			}
			else if (!autoCompleteTextBoxFolder.Text.EndsWith(".tdx"))
			{
			    messageKey = "InvalidFileFormat";
			}
			else
			{
			    try
			    {
			        // The whole file is parsed once so a malformed export is rejected here rather
			        // than during the load.
			        XmlDocument file = new XmlDocument();
			        file.XmlResolver = null;
			        file.Load(autoCompleteTextBoxFolder.Text);
			    }
			    catch(XmlException)
			    {
			        // Malformed XML maps to the same message as a wrong extension. Any other
			        // failure, such as access denied, is shown through its raw exception message.
			        messageKey = "InvalidFileFormat";
			    }
				catch (Exception exception)
				{
					errorMessage = exception.Message;
				}
			}

			// Setting e.Cancel keeps the dialog open so the user can correct the input.
			if (!String.IsNullOrEmpty(messageKey))
			{
                MessageBoxManager.Instance.Show(this, messageKey, messageArgs);
				e.Cancel = true;
			}
			else if (!String.IsNullOrEmpty(errorMessage))
			{
				MessageBoxManager.Instance.Show(this, errorMessage, new object[] {messageArgs, MessageBoxButtons.OK, MessageBoxIcon.Error});
				e.Cancel = true;
			}

			// These are assigned even when the close was cancelled above.
			_rootName = textBoxName.Text;
			_rootLocation = autoCompleteTextBoxFolder.Text;
			// Analyze is saved from a check box that InitializeComponent hides, so it keeps the
			// value loaded from Options unless other code changes it.
			Options.OptionAnalyze = checkBoxAnalyze.Checked;
		}

        /// <summary>
        /// Recomputes all enable states from scratch on each call. Merge needs both an enabled OK
        /// and an existing merged properties file, while Apply and transformation need only OK.
        /// </summary>
        private void CheckOkEnabled()
		{
			bool buttonOKEnabled = false;
            bool buttonMergeEnabled = false;

			// OK needs a non-empty name and an existing file; the catch treats a malformed path as
			// not found.
			if (textBoxName.Text.Trim().Length > 0 && autoCompleteTextBoxFolder.Text.Trim().Length > 0)
			{
				try
				{
                    buttonOKEnabled = File.Exists(autoCompleteTextBoxFolder.Text.Trim());
                    // Example: during the constructor the path is still null, so this is false and
                    // Merge and Apply start unchecked and disabled.
                    buttonMergeEnabled = File.Exists(_mergedPropertiesXmlPath);
				}
				catch
				{
				}
			}
			
            buttonOK.Enabled = buttonOKEnabled;

            // Both operands are plain bools, so the non-short-circuit & gives the same result as
            // &&.
            ButtonMerge.Enabled = buttonOKEnabled & buttonMergeEnabled;

            _checkBoxApplyExistingMergedProperties.Enabled = buttonOKEnabled;
            // Apply is rechecked on every text change whenever a merge file exists, which
            // overrides a manual uncheck.
            _checkBoxApplyExistingMergedProperties.Checked = buttonOKEnabled & buttonMergeEnabled;

            // Disabling comes first so that the unchecking below raises CheckedChanged with the
            // box already disabled. The handler then only clears UseTransformation and returns
            // before opening any dialog.
            cbMetadataTransformation.Enabled = buttonOKEnabled;
            if (!buttonOKEnabled)
                cbMetadataTransformation.Checked = false;
		}


        private void textBox_TextChanged(object sender, EventArgs e)
		{	
			CheckOkEnabled();
		}

		public string RootName
		{
			get { return _rootName; }
		}

		public string RootLocation
		{
			get { return _rootLocation; }
		}
		
		/// <summary>
		/// Reads the live control, so it can differ from the Options value stored only when OK
		/// passes through Closing.
		/// </summary>
		public bool Analyze
		{
			get { return checkBoxAnalyze.Checked; }
		}

        /// <summary>
        /// Also runs for programmatic changes, including those from CheckOkEnabled and from the
        /// unchecking below, which re-enters this handler with Checked false and only stores false.
        /// </summary>
        private void MetadataTransformation_CheckedChanged(object sender, EventArgs e)
        {
            // Checked is stored here; a cancelled or failed dialog resets both
            // below.
            Forms.FormMetadataTransformationMappingsBrowser.UseTransformation = cbMetadataTransformation.Checked;
            if (!cbMetadataTransformation.Enabled) return;

            if (cbMetadataTransformation.Checked)
            {
                // Unchecks the box when the file is unusable or the mapping dialog is cancelled.
                if (!ShowMetadataTransformationDialog())
                {
                    cbMetadataTransformation.Checked = false;
                    Forms.FormMetadataTransformationMappingsBrowser.UseTransformation = false;
                }
            }
        }

        /// <summary>
        /// Returns true only when the file parses, has an ecm node, matches its schema and the
        /// mapping browser closes with OK. Every earlier failure returns false before any dialog
        /// opens.
        /// </summary>
        private bool ShowMetadataTransformationDialog()
        {
            var path = autoCompleteTextBoxFolder.Text.Trim();
            XPathDocument tdxInfo;
            try
            {
                using (var tdxReader = new XmlTextReader(path) { XmlResolver = null })
                    tdxInfo = new XPathDocument(tdxReader);
            }
            catch (XmlException)
            {
                return false;
            }
            var nav = tdxInfo.CreateNavigator();
            var ecmNode = nav.SelectSingleNode("/exportData/ecm");
            if (ecmNode == null) return false;

            string tdxInfoStoreTypeWithoutSpaces = ecmNode.GetAttribute("type", "").Replace(" ", string.Empty);
            string exportDataSchemaFileName = ExportDataSchemaFileName(tdxInfoStoreTypeWithoutSpaces);

            if (!ValidateTdxFile(path, exportDataSchemaFileName)) 
                return false;

            LoadPropertyCollection(nav);

            using (var f = new Forms.FormMetadataTransformationMappingsBrowser())
                return f.ShowDialog() == DialogResult.OK;
        }

        /// <summary>
        /// Writes to Options at once, so the choice persists even if the dialog is later cancelled.
        /// </summary>
        private void SplitList_CheckedChanged(object sender, EventArgs e)
        {
            nudSplitValue.Enabled = cbSplitList.Checked;
            Options.OptionAutoSplitList = cbSplitList.Checked;
        }

        private void SplitValue_ValueChanged(object sender, EventArgs e)
        {
            // The control limits this to 10–99999, so the cast cannot overflow.
            Options.OptionAutoSplitListValue = (int)nudSplitValue.Value;
        }
	}
}
