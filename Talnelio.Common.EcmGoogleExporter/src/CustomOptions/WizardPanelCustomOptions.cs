/*
 * Lets the user choose how a Google export behaves: the file format for each Docs type, how
 * contact emails, IMs, phones and postal addresses are split into properties, and calendar, photo,
 * version, security and domain-level options. The options constructor finishes the designer
 * layout, fills the format combo boxes from four dictionaries, then either applies a passed-in
 * options object or reloads the last saved one from an XML file. SetExportParams pushes a
 * CustomOptions into the controls, and GetExportParams reads the controls back into a new
 * CustomOptions. IsValid checks the domain and version-count inputs and, once they pass, writes
 * GetExportParams to the same XML file that LoadCustomOptions reads, so the next panel starts from
 * the user's last choices.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Talnelio.Common.EcmExporterWizard;
using Talnelio.Common.MessageBoxes;
using Talnelio.Common;
using System.Xml;
using System.Xml.Serialization;
using System.IO;

#endregion

namespace Talnelio.Common.EcmGoogleExporter.CustomOptions
{
	/// <summary>
	/// Wizard panel that overrides the base panel's IsValid, SetExportParams, GetExportParams and
	/// Start, and uses a CustomOptions instance as its data model in both directions.
	/// </summary>
	public class WizardPanelCustomOptions : CustomOptionsWizardPanel
	{
		#region Fields

		private System.ComponentModel.IContainer components;
		private TabControl tabControl1;
		private TabPage tabPageGeneral;
		private TabPage tabPageDocs;
		private TabPage tabPageCalendar;
		private TabPage tabPagePhotos;
		private TabPage tabPageAdvance;

		private CheckBox checkBoxPhotoTags;
		private CheckBox checkBoxPhotoComments;
		private CheckBox checkBoxCalendarsUniquePropertySet;
		private CheckBox checkBoxExportCalendarTask;
		private ComboBox comboBoxSpreadsheetsAs;
		private Label labelSpreadsheetsAs;
		private ComboBox comboBoxPresentationsAs;
		private Label labelPresentationsAs;
		private ComboBox comboBoxDocumentsAs;
		private Label labelDocumentsAs;
		private CheckBox checkBoxAlbumsUniquePropertySet;
		private CheckBox checkBoxUseSSL;
		private CheckBox checkBoxDedicated;
		private TextBox textBoxDedicatedDomain;
		private CheckBox checkBoxExportSecurity;
		private CheckBox checkBoxAdminLevel;
		private GroupBox gboxVersionChoice;
		private Label lblMaxNosOfVersions2;
		private TextBox txtMaxNosOfVersions;
		private Label lblMaxNosOfVersions;
		private CheckBox checkBoxExportVersion;
		private ComboBox comboBoxDrawingsAs;
		private Label label1;

		/// <summary>
		/// Each format dictionary maps an enum value to its display text. The combo boxes hold the
		/// KeyValuePair entries themselves, so SetExportParams must pass an equal pair to
		/// SelectedItem, and GetExportParams casts SelectedItem back to the same pair type to read
		/// the key.
		/// </summary>
		private readonly Dictionary<DocumentsFormat, string> _documentsFormats = new Dictionary<DocumentsFormat, string>();

		private readonly Dictionary<PresentationsFormat, string> _presentationsFormats =
			new Dictionary<PresentationsFormat, string>();

		private readonly Dictionary<SpreadsheetsFormat, string> _spreadsheetsFormats =
			new Dictionary<SpreadsheetsFormat, string>();

		private readonly Dictionary<DrawingsFormat, string> _drawingsFormats = new Dictionary<DrawingsFormat, string>();

		private TabPage tabPageContacts;
		private CheckBox checkBoxExportContacts;
		private TabControl tabControlContacts;
		private TabPage tabPageEmails;
		private TabPage tabPageIM;
		private TabPage tabPagePhoneNumbers;
		private TabPage tabPagePostalAddress;
		private RadioButton rbAllIMInSingleProperty;
		private RadioButton rbPrimryIMInSeparateProperty;
		private RadioButton rbEachIMInSeparateProperty;
		private RadioButton rbAllPhoneInSingleProperty;
		private RadioButton rbPrimaryPhoneInSeparateProperty;
		private RadioButton rbEachPhoneInSeparateProperty;
		private RadioButton rbAllPostalInSingleProperty;
		private RadioButton rbPrimaryPostalInSeparateProperty;
		private RadioButton rbEachPostalInSeparateProperty;

		private RadioButton rbPrimaryEmailInSeparateProperty;
		private RadioButton rbAllEmailInSingleProperty;
		private RadioButton rbEachEmailInSeparateProperty;

		#endregion

		#region Constructors

		/// <summary>
		/// Default constructor.
		/// </summary>
		public WizardPanelCustomOptions()
		{
			InitializeComponent();
		}

		/// <summary>
		/// A null options argument means restore from the saved XML file; any other value goes to
		/// SetExportParams, which ignores anything that is not a CustomOptions.
		/// </summary>
		public WizardPanelCustomOptions(object options)
		{
			InitializeComponent();
			// Calendar and Photos pages are built here, after InitializeComponent has created
			// their checkboxes, so adding those checkboxes below moves them onto these pages.
			// Calendar and Advanced are appended after Docs and Contacts, giving the tab order
			// Docs, Contacts, Calendar, Advanced.
			tabPageCalendar = new TabPage();
			tabPagePhotos = new TabPage();
			tabPageCalendar.SuspendLayout();
			tabPagePhotos.SuspendLayout();
			this.tabControl1.Controls.Add(this.tabPageCalendar);
			this.tabControl1.Controls.Add(this.tabPageAdvance);

			this.tabPageCalendar.Controls.Add(this.checkBoxCalendarsUniquePropertySet);
			this.tabPageCalendar.Controls.Add(this.checkBoxExportCalendarTask);
			this.tabPageCalendar.Location = new System.Drawing.Point(4, 22);
			this.tabPageCalendar.Name = "tabPageCalendar";
			this.tabPageCalendar.Size = new System.Drawing.Size(482, 224);
			this.tabPageCalendar.TabIndex = 1;
			this.tabPageCalendar.Text = "Calendar";
			this.tabPageCalendar.UseVisualStyleBackColor = true;
			// 
			// tabPagePhotos
			// 
			this.tabPagePhotos.Controls.Add(this.checkBoxAlbumsUniquePropertySet);
			this.tabPagePhotos.Controls.Add(this.checkBoxPhotoTags);
			this.tabPagePhotos.Controls.Add(this.checkBoxPhotoComments);
			this.tabPagePhotos.Location = new System.Drawing.Point(4, 22);
			this.tabPagePhotos.Name = "tabPagePhotos";
			this.tabPagePhotos.Size = new System.Drawing.Size(482, 224);
			this.tabPagePhotos.TabIndex = 3;
			this.tabPagePhotos.Text = "Photos";
			this.tabPagePhotos.UseVisualStyleBackColor = true;
			this.tabPagePhotos.Visible = false;
			// 
			// tabPageAdvance
			// 
			tabPageAdvance.Controls.Add(this.checkBoxExportSecurity);
			tabPageAdvance.Controls.Add(this.gboxVersionChoice);
			tabPageAdvance.Controls.Add(this.checkBoxAdminLevel); 

			tabPageAdvance.Location = new System.Drawing.Point(4, 22);
			tabPageAdvance.Name = "tabPageAdvance";
			tabPageAdvance.Size = new System.Drawing.Size(482, 224);
			tabPageAdvance.TabIndex = 5;
			tabPageAdvance.Text = "Advanced";
			tabPageAdvance.UseVisualStyleBackColor = true;

			
			// Ends the layout suspension started for the new pages, now that all their child
			// controls are added.
			tabPageCalendar.ResumeLayout(false);
			tabPageCalendar.PerformLayout();
			tabPagePhotos.ResumeLayout(false);
			tabPagePhotos.PerformLayout();
			tabPageAdvance.ResumeLayout(false);
			tabPageAdvance.PerformLayout();


			// 
			// comboBoxDocumentsAs
			// 
			this.comboBoxDocumentsAs.DisplayMember = "Value";
			// ValueMember and DisplayMember name the pair's Key and Value properties, so the list
			// shows the descriptive text while the enum stays attached to the item.
			this.comboBoxDocumentsAs.ValueMember = "Key";
			_documentsFormats.Add(DocumentsFormat.DOC, "Microsoft Word (.docx)");
			_documentsFormats.Add(DocumentsFormat.OpenDocument, "OpenDocument Format (.odt)");
			_documentsFormats.Add(DocumentsFormat.RTF, "Rich Text Format (.rtf)");
			_documentsFormats.Add(DocumentsFormat.PDF, "PDF Document (.pdf)");
			_documentsFormats.Add(DocumentsFormat.Txt, "Plain Text (.txt)");
			_documentsFormats.Add(DocumentsFormat.ZippedHTML, "Web Page (.html, zipped)");

			// Items are added in the order the dictionary enumerates, so the SelectedIndex values
			// below are positions in that order rather than enum values.
			foreach (var format in _documentsFormats)
				this.comboBoxDocumentsAs.Items.Add(format);

			// Index 5 is the sixth entry enumerated from _documentsFormats, the zipped web page
			// entry as added above.
			this.comboBoxDocumentsAs.SelectedIndex = 5;

			// 
			// comboBoxPresentationsAs
			// 
			this.comboBoxPresentationsAs.DisplayMember = "Value";
			this.comboBoxPresentationsAs.ValueMember = "Key";
			_presentationsFormats.Add(PresentationsFormat.PPT, "Microsoft PowerPoint (.pptx)");
			_presentationsFormats.Add(PresentationsFormat.PDF, "PDF Document (.pdf)");
			_presentationsFormats.Add(PresentationsFormat.Txt, "Plain Text (.txt)");

			foreach (var format in _presentationsFormats)
				this.comboBoxPresentationsAs.Items.Add(format);

			this.comboBoxPresentationsAs.SelectedIndex = 1;

			// 
			// comboBoxSpreadsheetsAs
			// 
			this.comboBoxSpreadsheetsAs.DisplayMember = "Value";
			this.comboBoxSpreadsheetsAs.ValueMember = "Key";
			_spreadsheetsFormats.Add(SpreadsheetsFormat.XLS, "Microsoft Excel (.xlsx)");
			_spreadsheetsFormats.Add(SpreadsheetsFormat.OpenOffice, "OpenDocument Format (.ods)");
			_spreadsheetsFormats.Add(SpreadsheetsFormat.PDF, "PDF Document (.pdf)");
			_spreadsheetsFormats.Add(SpreadsheetsFormat.ZIP, "Web Page (.html, zipped)");
			_spreadsheetsFormats.Add(SpreadsheetsFormat.CSV, "Comma-Separated Values (.csv)");

			foreach (var format in _spreadsheetsFormats)
				this.comboBoxSpreadsheetsAs.Items.Add(format);

			this.comboBoxSpreadsheetsAs.SelectedIndex = 0;

		    comboBoxDrawingsAs.DisplayMember = "Value";
		    comboBoxDrawingsAs.ValueMember = "Key";
            _drawingsFormats.Add(DrawingsFormat.PDF, "PDF Document (.pdf)");
		    _drawingsFormats.Add(DrawingsFormat.JPEG, "JPEG Image (.jpg)");
		    _drawingsFormats.Add(DrawingsFormat.PNG, "PNG Image (.png)");
            _drawingsFormats.Add(DrawingsFormat.SVG, "Scalable Vector Graphics (.svg)");
            foreach (var format in _drawingsFormats)
                comboBoxDrawingsAs.Items.Add(format);
		    comboBoxDrawingsAs.SelectedIndex = 0;


			// The designer leaves tag export unchecked, so the default is set here; a loaded or
			// passed-in options object can still clear it.
			checkBoxPhotoTags.Checked = true;

			// This must follow the combo fills, because SetExportParams selects combo items by
			// matching pairs that have to be in Items already.
			if (options == null) //Load the options from user storage
				LoadCustomOptions();
			else
				SetExportParams(options);
		}

		/// <summary>
		/// Reads GoogleOptions.xml from a company-named folder under LocalApplicationData. A
		/// missing file leaves the constructor defaults in place; any read or deserialization error
		/// is logged and swallowed, so the panel still opens with defaults.
		/// </summary>
		private void LoadCustomOptions()
		{
			try
			{
				CustomOptions customOptions = null;
				XmlSerializer serializer = new XmlSerializer(typeof(CustomOptions));
				string path = Path.Combine(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), Talnelio.Common.Branding.Branding.CompanyName), "GoogleOptions.xml");
				if (File.Exists(path))
				{
					using (FileStream fs = new FileStream(path, FileMode.Open))
					{
						XmlReaderSettings settings = new XmlReaderSettings();
						// DTD processing is prohibited and no resolver is set, so a DOCTYPE in the
						// file makes the reader throw, and that exception ends up in the log
						// below.
						settings.DtdProcessing = DtdProcessing.Prohibit;
						settings.XmlResolver = null;
						using (XmlReader reader = XmlReader.Create(fs, settings))
						{
							customOptions = (CustomOptions)serializer.Deserialize(reader);
						}
						fs.Close();
					}
				}
				// Stays null when the file does not exist, in which case the controls keep their
				// defaults.
				if (customOptions != null)
				{
					SetExportParams(customOptions);
				}
			}
			catch (Exception ex)
			{
				Log.WriteLine(this, "Google CustomOptions", ex);
			}

		}

		#endregion

		#region Methods

		/// <summary>
		/// Shows a modal OK-only warning with the exporter's title, owned by this panel.
		/// </summary>
		private void ShowWarning(string message)
		{
			MessageBoxManager.Instance.Show(this, message, "Google Exporter", MessageBoxButtons.OK,
											MessageBoxIcon.Exclamation);
		}

		/// <summary>
		/// Validates panel data. Returns True if valid, False if panel data are not correct.
		/// </summary>
		public override bool IsValid()
		{
			// The domain text is only required when the dedicated option is ticked; focus moves to
			// the empty box so the user can type straight away.
			if (checkBoxDedicated.Checked && String.IsNullOrEmpty(textBoxDedicatedDomain.Text))
			{
				ShowWarning("You must enter a domain name.");
				textBoxDedicatedDomain.Focus();
				return false;
			}

			// Version count is checked only when version export is on. The text is trimmed in
			// place, so the saved value has no spaces: " 3 " becomes "3" and passes. TryParse
			// rejects "1.5", "abc", an empty box and anything beyond Int32, and negatives are
			// rejected next. Zero passes, and the designer label gives it the meaning of all
			// versions.
			if (checkBoxExportVersion.Checked)
			{
				txtMaxNosOfVersions.Text = txtMaxNosOfVersions.Text.Trim();
				int abc;
				if (!Int32.TryParse(txtMaxNosOfVersions.Text, out abc))
				{
					ShowWarning("Invalid value provided for max number of versions. Enter only integer value.");
					return false;
				}

				if (abc < 0)
				{
					ShowWarning("Invalid value provided for max number of versions. Value can't be negative.");
					return false;
				}
			}
			// Saving happens only after validation passes. A failure here is logged, but IsValid
			// still returns true, so a failed save never blocks the wizard.
			try
			{
				XmlSerializer serializer = new XmlSerializer(typeof(CustomOptions));
				CustomOptions customOptions = (CustomOptions)GetExportParams();
				string path = Path.Combine(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), Talnelio.Common.Branding.Branding.CompanyName), "GoogleOptions.xml");
				// The company folder may not exist on first use, so it is created before the file
				// is opened.
				if (!Directory.Exists(Path.GetDirectoryName(path)))
				{
					Directory.CreateDirectory(Path.GetDirectoryName(path));
				}
				// FileMode.Create replaces any earlier file, so the saved options always reflect
				// only the latest valid panel state.
				using (FileStream fs = new FileStream(path, FileMode.Create))
				{
					serializer.Serialize(fs, customOptions);
					fs.Flush();
					fs.Close();
				}
			}
			catch (Exception ex)
			{
				Log.WriteLine(this, "Google CustomOptions", ex);
			}
			return true;
		}

		/// <summary>
		/// Sets the export custom options.
		/// </summary>
		/// <param name="options"></param>
		public override void SetExportParams(object options)
		{
			// Null and other types fall through here, so the controls keep their current values.
			if (!(options is CustomOptions))
				return;

			var customOptions = options as CustomOptions;

			// Setting Checked raises checkBoxExportContacts_CheckedChanged only when the value
			// changes. That handler enables the contacts sub-tabs, which the designer creates
			// disabled.
			checkBoxExportContacts.Checked = customOptions.ExportGoogleContacts;
			// When contacts are not exported, the radio buttons keep their current choice, by
			// default each item in a separate property. An enum value outside the three handled
			// cases also leaves the current radio checked.
			if (customOptions.ExportGoogleContacts)
			{

				switch (customOptions.ContactsEmails)
				{
					case EmailAddresses.SeparateProperty:
						rbEachEmailInSeparateProperty.Checked = true;
						break;

					case EmailAddresses.SeparatePrimaryOnly:
						rbPrimaryEmailInSeparateProperty.Checked = true;
						break;

					case EmailAddresses.NoSeparation:
						rbAllEmailInSingleProperty.Checked = true;
						break;
				}

				switch (customOptions.ContactsIMs)
				{
					case IMAddresses.SeparateProperty:
						rbEachIMInSeparateProperty.Checked = true;
						break;

					case IMAddresses.SeparatePrimaryOnly:
						rbPrimryIMInSeparateProperty.Checked = true;
						break;

					case IMAddresses.NoSeparation:
						rbAllIMInSingleProperty.Checked = true;
						break;
				}


				switch (customOptions.ContactsPhoneNumbers)
				{
					case PhoneNumbers.SeparateProperty:
						rbEachPhoneInSeparateProperty.Checked = true;
						break;

					case PhoneNumbers.SeparatePrimaryOnly:
						rbPrimaryPhoneInSeparateProperty.Checked = true;
						break;

					case PhoneNumbers.NoSeparation:
						rbAllPhoneInSingleProperty.Checked = true;
						break;
				}

				switch (customOptions.ContactsPostalAddresses)
				{
					case PostalAddresses.SeparateProperty:
						rbEachPostalInSeparateProperty.Checked = true;
						break;

					case PostalAddresses.SeparatePrimaryOnly:
						rbPrimaryPostalInSeparateProperty.Checked = true;
						break;

					case PostalAddresses.NoSeparation:
						rbAllPostalInSingleProperty.Checked = true;
						break;
				}
			}


			checkBoxPhotoTags.Checked = customOptions.ExportPhotoTags;
			checkBoxPhotoComments.Checked = customOptions.ExportPhotoComment;

			checkBoxCalendarsUniquePropertySet.Checked = customOptions.CalendarsUniquePropertySet;
			checkBoxExportCalendarTask.Checked = customOptions.ExportCalendarTask;
			checkBoxAlbumsUniquePropertySet.Checked = customOptions.AlbumsUniquePropertySet;

			// GetEntryByKey's result is boxed as a KeyValuePair, and that type compares by field
			// values, so it matches the stored item. A key absent from the dictionary yields null,
			// and the combo is then left with no selection.
			comboBoxDocumentsAs.SelectedItem = GetEntryByKey(_documentsFormats, customOptions.DocumentsFormat);
			comboBoxPresentationsAs.SelectedItem = GetEntryByKey(_presentationsFormats, customOptions.PresentationsFormat);
			comboBoxSpreadsheetsAs.SelectedItem = GetEntryByKey(_spreadsheetsFormats, customOptions.SpreadsheetsFormat);
		    comboBoxDrawingsAs.SelectedItem = GetEntryByKey(_drawingsFormats, customOptions.DrawingsFormat);
			checkBoxExportVersion.Checked = customOptions.ExportVersion;
			checkBoxExportSecurity.Checked = customOptions.ExportSecurity;
			checkBoxAdminLevel.Checked = customOptions.DomainLevelExport;
			// Recomputed directly because assigning Checked above fires
			// checkBoxExportVersion_CheckedChanged only when the value actually changes.
			lblMaxNosOfVersions.Enabled = txtMaxNosOfVersions.Enabled = lblMaxNosOfVersions2.Enabled = checkBoxExportVersion.Enabled && checkBoxExportVersion.Checked;
			// MaxVersions is a string and is copied unparsed; IsValid is where it gets checked as
			// an integer.
			txtMaxNosOfVersions.Text = customOptions.MaxVersions;

			checkBoxUseSSL.Checked = customOptions.UseSSL;

			checkBoxDedicated.Checked = customOptions.IsDedicated;
			// Domain text is filled only for a dedicated setup with a non-empty domain. Otherwise
			// the box is enabled or disabled to match IsDedicated, so a dedicated setup with an
			// empty domain leaves the box enabled and empty.
			if (!String.IsNullOrEmpty(customOptions.DedicatedDomain) && customOptions.IsDedicated)
				textBoxDedicatedDomain.Text = customOptions.DedicatedDomain;
			else if (customOptions.IsDedicated)
				textBoxDedicatedDomain.Enabled = true;
			else
				textBoxDedicatedDomain.Enabled = false;
		}

		/// <summary>
		/// Linear scan using object.Equals on the boxed keys. The nullable return lets "not found"
		/// differ from a default pair. Example: key PDF in _presentationsFormats returns (PDF, "PDF
		/// Document (.pdf)"); a key that was never added returns null.
		/// </summary>
		private static KeyValuePair<T, TS>? GetEntryByKey<T, TS>(Dictionary<T, TS> dict, T key)
		{
			foreach (KeyValuePair<T, TS> entry in dict)
			{
				if (Equals(entry.Key, key))
				{
					return entry;
				}
			}
			return null;
		}

		/// <summary>
		/// Gets the custom options defined by the user
		/// </summary>
		public override object GetExportParams()
		{
			// Builds a new CustomOptions on every call, so callers never share an instance with
			// the panel.
			var options = new CustomOptions();

			options.ExportGoogleContacts = checkBoxExportContacts.Checked;
			// The four contact choices are written only when contacts export is on. Otherwise they
			// keep whatever defaults CustomOptions gives them.
			if (options.ExportGoogleContacts)
			{
				if (rbEachEmailInSeparateProperty.Checked)
					options.ContactsEmails = EmailAddresses.SeparateProperty;
				else if (rbPrimaryEmailInSeparateProperty.Checked)
					options.ContactsEmails = EmailAddresses.SeparatePrimaryOnly;
				else if (rbAllEmailInSingleProperty.Checked)
					options.ContactsEmails = EmailAddresses.NoSeparation;

				if (rbEachIMInSeparateProperty.Checked)
					options.ContactsIMs = IMAddresses.SeparateProperty;
				else if (rbPrimryIMInSeparateProperty.Checked)
					options.ContactsIMs = IMAddresses.SeparatePrimaryOnly;
				else if (rbAllIMInSingleProperty.Checked)
					options.ContactsIMs = IMAddresses.NoSeparation;

				if (rbEachPhoneInSeparateProperty.Checked)
					options.ContactsPhoneNumbers = PhoneNumbers.SeparateProperty;
				else if (rbPrimaryPhoneInSeparateProperty.Checked)
					options.ContactsPhoneNumbers = PhoneNumbers.SeparatePrimaryOnly;
				else if (rbAllPhoneInSingleProperty.Checked)
					options.ContactsPhoneNumbers = PhoneNumbers.NoSeparation;

				if (rbEachPostalInSeparateProperty.Checked)
					options.ContactsPostalAddresses = PostalAddresses.SeparateProperty;
				else if (rbPrimaryPostalInSeparateProperty.Checked)
					options.ContactsPostalAddresses = PostalAddresses.SeparatePrimaryOnly;
				else if (rbAllPostalInSingleProperty.Checked)
					options.ContactsPostalAddresses = PostalAddresses.NoSeparation;
			}

			options.ExportPhotoTags = checkBoxPhotoTags.Checked;
			options.ExportPhotoComment = checkBoxPhotoComments.Checked;
			options.CalendarsUniquePropertySet = checkBoxCalendarsUniquePropertySet.Checked;
			options.ExportCalendarTask = checkBoxExportCalendarTask.Checked;
			options.AlbumsUniquePropertySet = checkBoxAlbumsUniquePropertySet.Checked;
			// Each cast assumes SelectedItem is one of the pairs added in the options constructor.
			options.DocumentsFormat = ((KeyValuePair<DocumentsFormat, string>)comboBoxDocumentsAs.SelectedItem).Key;
			options.PresentationsFormat = ((KeyValuePair<PresentationsFormat, string>)comboBoxPresentationsAs.SelectedItem).Key;
			options.SpreadsheetsFormat = ((KeyValuePair<SpreadsheetsFormat, string>)comboBoxSpreadsheetsAs.SelectedItem).Key;
		    options.DrawingsFormat = ((KeyValuePair<DrawingsFormat, string>) comboBoxDrawingsAs.SelectedItem).Key;
			options.ExportVersion = checkBoxExportVersion.Checked;
			options.ExportSecurity = checkBoxExportSecurity.Checked;
			options.DomainLevelExport = checkBoxAdminLevel.Checked;
			// The box is enabled only while version export is both enabled and checked, so in
			// every other case "0" is stored.
			if(txtMaxNosOfVersions.Enabled)
			{
				try
				{
					options.MaxVersions = txtMaxNosOfVersions.Text;
				}
				catch
				{
					txtMaxNosOfVersions.Text = "0";
					options.MaxVersions = "0";
				}
			}
			else
			{
				options.MaxVersions = "0";
			}


			return options;
		}
		
		/// <summary>
		/// Starts the export.
		/// </summary>
		public override void Start()
		{
			// Hides the Photos page when the export starts.
			this.tabPagePhotos.Visible = false;
		}

		private void checkBoxDedicated_CheckedChanged(object sender, EventArgs e)
		{
			// Keeps the domain box usable only while the dedicated option is ticked.
			textBoxDedicatedDomain.Enabled = checkBoxDedicated.Checked;
		}

	    private void checkBoxExportVersion_CheckedChanged(object sender, EventArgs e)
	    {
	        // The count box and both labels are active only while version export is enabled and
	        // checked.
	        lblMaxNosOfVersions.Enabled = txtMaxNosOfVersions.Enabled = lblMaxNosOfVersions2.Enabled = checkBoxExportVersion.Enabled && checkBoxExportVersion.Checked;
	    }

	    private void checkBoxExportContacts_CheckedChanged(object sender, EventArgs e)
	    {
	        // Enabling the container enables or disables every contact radio button together.
	        tabControlContacts.Enabled = checkBoxExportContacts.Checked;
	    }
		#endregion

		#region Component Designer generated code

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			// The components container exists only when the designer has added components to it,
			// hence the null check before disposing it.
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Windows Form Designer generated code

		/// <summary>
		/// This method is required for Windows Forms designer support.
		/// Do not change the method contents inside the source code editor. The Forms designer might
		/// not be able to load this method if it was changed manually.
		/// </summary>
		private void InitializeComponent()
		{
			this.tabControl1 = new System.Windows.Forms.TabControl();
			this.tabPageDocs = new System.Windows.Forms.TabPage();
		    this.comboBoxDrawingsAs = new System.Windows.Forms.ComboBox();
		    this.label1 = new System.Windows.Forms.Label();
			this.comboBoxSpreadsheetsAs = new System.Windows.Forms.ComboBox();
			this.labelSpreadsheetsAs = new System.Windows.Forms.Label();
			this.comboBoxPresentationsAs = new System.Windows.Forms.ComboBox();
			this.labelPresentationsAs = new System.Windows.Forms.Label();
			this.comboBoxDocumentsAs = new System.Windows.Forms.ComboBox();
			this.labelDocumentsAs = new System.Windows.Forms.Label();
			this.tabPageContacts = new System.Windows.Forms.TabPage();
            this.checkBoxExportContacts = new System.Windows.Forms.CheckBox();
            this.tabControlContacts = new System.Windows.Forms.TabControl();
            this.tabPageEmails = new System.Windows.Forms.TabPage();
            this.rbPrimaryEmailInSeparateProperty = new System.Windows.Forms.RadioButton();
            this.rbAllEmailInSingleProperty = new System.Windows.Forms.RadioButton();
            this.rbEachEmailInSeparateProperty = new System.Windows.Forms.RadioButton();
            this.tabPageIM = new System.Windows.Forms.TabPage();
            this.rbAllIMInSingleProperty = new System.Windows.Forms.RadioButton();
            this.rbPrimryIMInSeparateProperty = new System.Windows.Forms.RadioButton();
            this.rbEachIMInSeparateProperty = new System.Windows.Forms.RadioButton();
            this.tabPagePhoneNumbers = new System.Windows.Forms.TabPage();
            this.rbAllPhoneInSingleProperty = new System.Windows.Forms.RadioButton();
            this.rbPrimaryPhoneInSeparateProperty = new System.Windows.Forms.RadioButton();
            this.rbEachPhoneInSeparateProperty = new System.Windows.Forms.RadioButton();
            this.tabPagePostalAddress = new System.Windows.Forms.TabPage();
            this.rbAllPostalInSingleProperty = new System.Windows.Forms.RadioButton();
            this.rbPrimaryPostalInSeparateProperty = new System.Windows.Forms.RadioButton();
            this.rbEachPostalInSeparateProperty = new System.Windows.Forms.RadioButton();
			this.tabPageGeneral = new System.Windows.Forms.TabPage();
			this.checkBoxUseSSL = new System.Windows.Forms.CheckBox();
			this.checkBoxDedicated = new System.Windows.Forms.CheckBox();
			this.textBoxDedicatedDomain = new System.Windows.Forms.TextBox();
			this.tabPageAdvance = new System.Windows.Forms.TabPage();
			this.gboxVersionChoice = new System.Windows.Forms.GroupBox();
			this.lblMaxNosOfVersions2 = new System.Windows.Forms.Label();
			this.txtMaxNosOfVersions = new System.Windows.Forms.TextBox();
			this.lblMaxNosOfVersions = new System.Windows.Forms.Label();
			this.checkBoxExportVersion = new System.Windows.Forms.CheckBox();
			this.checkBoxExportSecurity = new System.Windows.Forms.CheckBox();
			this.checkBoxAdminLevel = new System.Windows.Forms.CheckBox();
			this.checkBoxCalendarsUniquePropertySet = new System.Windows.Forms.CheckBox();
			this.checkBoxExportCalendarTask = new System.Windows.Forms.CheckBox();
			this.checkBoxAlbumsUniquePropertySet = new System.Windows.Forms.CheckBox();
			this.checkBoxPhotoTags = new System.Windows.Forms.CheckBox();
			this.checkBoxPhotoComments = new System.Windows.Forms.CheckBox();
			this.tabControl1.SuspendLayout();
			this.tabPageDocs.SuspendLayout();
            this.tabPageContacts.SuspendLayout();
            this.tabControlContacts.SuspendLayout();
            this.tabPageEmails.SuspendLayout();
            this.tabPageIM.SuspendLayout();
            this.tabPagePhoneNumbers.SuspendLayout();
            this.tabPagePostalAddress.SuspendLayout();
			this.gboxVersionChoice.SuspendLayout();
			this.SuspendLayout();
			// 
			// tabControl1
			// 
			this.tabControl1.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
						| System.Windows.Forms.AnchorStyles.Left)
						| System.Windows.Forms.AnchorStyles.Right)));
			this.tabControl1.Controls.Add(this.tabPageDocs);
            this.tabControl1.Controls.Add(this.tabPageContacts);
			this.tabControl1.Location = new System.Drawing.Point(3, 3);
			this.tabControl1.Name = "tabControl1";
			this.tabControl1.SelectedIndex = 0;
			this.tabControl1.Size = new System.Drawing.Size(490, 250);
			this.tabControl1.TabIndex = 0;
			// 
			// tabPageDocs
			// 
            this.tabPageDocs.Controls.Add(comboBoxDrawingsAs);
            this.tabPageDocs.Controls.Add(label1);
			this.tabPageDocs.Controls.Add(this.comboBoxSpreadsheetsAs);
			this.tabPageDocs.Controls.Add(this.labelSpreadsheetsAs);
			this.tabPageDocs.Controls.Add(this.comboBoxPresentationsAs);
			this.tabPageDocs.Controls.Add(this.labelPresentationsAs);
			this.tabPageDocs.Controls.Add(this.comboBoxDocumentsAs);
			this.tabPageDocs.Controls.Add(this.labelDocumentsAs);
			this.tabPageDocs.Location = new System.Drawing.Point(4, 22);
			this.tabPageDocs.Name = "tabPageDocs";
			this.tabPageDocs.Size = new System.Drawing.Size(482, 224);
			this.tabPageDocs.TabIndex = 0;
			this.tabPageDocs.Text = "Docs";
			this.tabPageDocs.UseVisualStyleBackColor = true;
			// 
			// comboBoxDrawingsAs
			// 
            this.comboBoxDrawingsAs.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBoxDrawingsAs.FormattingEnabled = true;
            this.comboBoxDrawingsAs.Location = new System.Drawing.Point(160, 89);
            this.comboBoxDrawingsAs.Name = "comboBoxDrawingsAs";
            this.comboBoxDrawingsAs.Size = new System.Drawing.Size(180, 21);
            this.comboBoxDrawingsAs.TabIndex = 8;
			// 
			// label1
			// 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(11, 92);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(138, 13);
            this.label1.TabIndex = 7;
            this.label1.Text = "Export Google Drawings as:";
			// 
			// comboBoxSpreadsheetsAs
			// 
			this.comboBoxSpreadsheetsAs.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.comboBoxSpreadsheetsAs.FormattingEnabled = true;
			this.comboBoxSpreadsheetsAs.Location = new System.Drawing.Point(160, 62);
			this.comboBoxSpreadsheetsAs.Name = "comboBoxSpreadsheetsAs";
			this.comboBoxSpreadsheetsAs.Size = new System.Drawing.Size(180, 21);
			this.comboBoxSpreadsheetsAs.TabIndex = 5;
			// 
			// labelSpreadsheetsAs
			// 
			this.labelSpreadsheetsAs.AutoSize = true;
			this.labelSpreadsheetsAs.Location = new System.Drawing.Point(11, 65);
			this.labelSpreadsheetsAs.Name = "labelSpreadsheetsAs";
			this.labelSpreadsheetsAs.Size = new System.Drawing.Size(127, 13);
			this.labelSpreadsheetsAs.TabIndex = 4;
			this.labelSpreadsheetsAs.Text = "Export Google Sheets as:";
			// 
			// comboBoxPresentationsAs
			// 
			this.comboBoxPresentationsAs.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.comboBoxPresentationsAs.FormattingEnabled = true;
			this.comboBoxPresentationsAs.Location = new System.Drawing.Point(160, 35);
			this.comboBoxPresentationsAs.Name = "comboBoxPresentationsAs";
			this.comboBoxPresentationsAs.Size = new System.Drawing.Size(180, 21);
			this.comboBoxPresentationsAs.TabIndex = 3;
			// 
			// labelPresentationsAs
			// 
			this.labelPresentationsAs.AutoSize = true;
			this.labelPresentationsAs.Location = new System.Drawing.Point(11, 38);
			this.labelPresentationsAs.Name = "labelPresentationsAs";
			this.labelPresentationsAs.Size = new System.Drawing.Size(122, 13);
			this.labelPresentationsAs.TabIndex = 2;
			this.labelPresentationsAs.Text = "Export Google Slides as:";
			// 
			// comboBoxDocumentsAs
			// 
			this.comboBoxDocumentsAs.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.comboBoxDocumentsAs.FormattingEnabled = true;
			this.comboBoxDocumentsAs.Location = new System.Drawing.Point(160, 8);
			this.comboBoxDocumentsAs.Name = "comboBoxDocumentsAs";
			this.comboBoxDocumentsAs.Size = new System.Drawing.Size(180, 21);
			this.comboBoxDocumentsAs.TabIndex = 1;
			// 
			// labelDocumentsAs
			// 
			this.labelDocumentsAs.AutoSize = true;
			this.labelDocumentsAs.Location = new System.Drawing.Point(11, 11);
			this.labelDocumentsAs.Name = "labelDocumentsAs";
			this.labelDocumentsAs.Size = new System.Drawing.Size(148, 13);
			this.labelDocumentsAs.TabIndex = 0;
			this.labelDocumentsAs.Text = "Export Google Documents as:";
			// 
			// tabPageContacts
			// 
			this.tabPageContacts.Controls.Add(this.checkBoxExportContacts);
			this.tabPageContacts.Controls.Add(this.tabControlContacts);
			this.tabPageContacts.Location = new System.Drawing.Point(4, 22);
			this.tabPageContacts.Name = "tabPageContacts";
			this.tabPageContacts.Padding = new System.Windows.Forms.Padding(3);
			this.tabPageContacts.Size = new System.Drawing.Size(482, 224);
			this.tabPageContacts.TabIndex = 3;
			this.tabPageContacts.Text = "Contacts";
			this.tabPageContacts.UseVisualStyleBackColor = true;
			// 
			// checkBoxExportContacts
			// 
			this.checkBoxExportContacts.AutoSize = true;
			this.checkBoxExportContacts.Location = new System.Drawing.Point(8, 7);
			this.checkBoxExportContacts.Name = "checkBoxExportContacts";
			this.checkBoxExportContacts.Size = new System.Drawing.Size(138, 17);
			this.checkBoxExportContacts.TabIndex = 8;
			this.checkBoxExportContacts.Text = "Export Google Contacts";
			this.checkBoxExportContacts.UseVisualStyleBackColor = true;
			this.checkBoxExportContacts.CheckedChanged += new System.EventHandler(this.checkBoxExportContacts_CheckedChanged);
			// 
			// tabControlContacts
			// 
			this.tabControlContacts.Controls.Add(this.tabPageEmails);
			this.tabControlContacts.Controls.Add(this.tabPageIM);
			this.tabControlContacts.Controls.Add(this.tabPagePhoneNumbers);
			this.tabControlContacts.Controls.Add(this.tabPagePostalAddress);
			this.tabControlContacts.Enabled = false;
			this.tabControlContacts.Location = new System.Drawing.Point(4, 30);
			this.tabControlContacts.Name = "tabControlContacts";
			this.tabControlContacts.SelectedIndex = 0;
			this.tabControlContacts.Size = new System.Drawing.Size(473, 170);
			this.tabControlContacts.TabIndex = 0;
			// 
			// tabPageEmails
			// 
			this.tabPageEmails.Controls.Add(this.rbPrimaryEmailInSeparateProperty);
			this.tabPageEmails.Controls.Add(this.rbAllEmailInSingleProperty);
			this.tabPageEmails.Controls.Add(this.rbEachEmailInSeparateProperty);
			this.tabPageEmails.Location = new System.Drawing.Point(4, 22);
			this.tabPageEmails.Name = "tabPageEmails";
			this.tabPageEmails.Padding = new System.Windows.Forms.Padding(3);
			this.tabPageEmails.Size = new System.Drawing.Size(465, 144);
			this.tabPageEmails.TabIndex = 0;
			this.tabPageEmails.Text = "Emails";
			this.tabPageEmails.UseVisualStyleBackColor = true;
			// 
			// rbPrimaryEmailInSeparateProperty
			// 
			this.rbPrimaryEmailInSeparateProperty.AutoSize = true;
			this.rbPrimaryEmailInSeparateProperty.Location = new System.Drawing.Point(6, 41);
			this.rbPrimaryEmailInSeparateProperty.Name = "rbPrimaryEmailInSeparateProperty";
			this.rbPrimaryEmailInSeparateProperty.Size = new System.Drawing.Size(208, 17);
			this.rbPrimaryEmailInSeparateProperty.TabIndex = 4;
			this.rbPrimaryEmailInSeparateProperty.Text = "Only primary email in separate property.";
			this.rbPrimaryEmailInSeparateProperty.UseVisualStyleBackColor = true;
			// 
			// rbAllEmailInSingleProperty
			// 
			this.rbAllEmailInSingleProperty.AutoSize = true;
			this.rbAllEmailInSingleProperty.Location = new System.Drawing.Point(6, 64);
			this.rbAllEmailInSingleProperty.Name = "rbAllEmailInSingleProperty";
			this.rbAllEmailInSingleProperty.Size = new System.Drawing.Size(162, 17);
			this.rbAllEmailInSingleProperty.TabIndex = 5;
			this.rbAllEmailInSingleProperty.Text = "All emails in a single property.";
			this.rbAllEmailInSingleProperty.UseVisualStyleBackColor = true;
			// 
			// rbEachEmailInSeparateProperty
			// 
			this.rbEachEmailInSeparateProperty.AutoSize = true;
			this.rbEachEmailInSeparateProperty.Checked = true;
			this.rbEachEmailInSeparateProperty.Location = new System.Drawing.Point(6, 18);
			this.rbEachEmailInSeparateProperty.Name = "rbEachEmailInSeparateProperty";
			this.rbEachEmailInSeparateProperty.Size = new System.Drawing.Size(185, 17);
			this.rbEachEmailInSeparateProperty.TabIndex = 3;
			this.rbEachEmailInSeparateProperty.TabStop = true;
			this.rbEachEmailInSeparateProperty.Text = "Each email in a separate property.";
			this.rbEachEmailInSeparateProperty.UseVisualStyleBackColor = true;
			// 
			// tabPageIM
			// 
			this.tabPageIM.Controls.Add(this.rbAllIMInSingleProperty);
			this.tabPageIM.Controls.Add(this.rbPrimryIMInSeparateProperty);
			this.tabPageIM.Controls.Add(this.rbEachIMInSeparateProperty);
			this.tabPageIM.Location = new System.Drawing.Point(4, 22);
			this.tabPageIM.Name = "tabPageIM";
			this.tabPageIM.Padding = new System.Windows.Forms.Padding(3);
			this.tabPageIM.Size = new System.Drawing.Size(465, 144);
			this.tabPageIM.TabIndex = 1;
			this.tabPageIM.Text = "Instant Messaging";
			this.tabPageIM.UseVisualStyleBackColor = true;
			// 
			// rbAllIMInSingleProperty
			// 
			this.rbAllIMInSingleProperty.AutoSize = true;
			this.rbAllIMInSingleProperty.Location = new System.Drawing.Point(6, 64);
			this.rbAllIMInSingleProperty.Name = "rbAllIMInSingleProperty";
			this.rbAllIMInSingleProperty.Size = new System.Drawing.Size(150, 17);
			this.rbAllIMInSingleProperty.TabIndex = 5;
			this.rbAllIMInSingleProperty.Text = "All IMs in a single property.";
			this.rbAllIMInSingleProperty.UseVisualStyleBackColor = true;
			// 
			// rbPrimryIMInSeparateProperty
			// 
			this.rbPrimryIMInSeparateProperty.AutoSize = true;
			this.rbPrimryIMInSeparateProperty.Location = new System.Drawing.Point(6, 41);
			this.rbPrimryIMInSeparateProperty.Name = "rbPrimryIMInSeparateProperty";
			this.rbPrimryIMInSeparateProperty.Size = new System.Drawing.Size(196, 17);
			this.rbPrimryIMInSeparateProperty.TabIndex = 4;
			this.rbPrimryIMInSeparateProperty.Text = "Only primary IM in separate property.";
			this.rbPrimryIMInSeparateProperty.UseVisualStyleBackColor = true;
			// 
			// rbEachIMInSeparateProperty
			// 
			this.rbEachIMInSeparateProperty.AutoSize = true;
			this.rbEachIMInSeparateProperty.Checked = true;
			this.rbEachIMInSeparateProperty.Location = new System.Drawing.Point(6, 18);
			this.rbEachIMInSeparateProperty.Name = "rbEachIMInSeparateProperty";
			this.rbEachIMInSeparateProperty.Size = new System.Drawing.Size(173, 17);
			this.rbEachIMInSeparateProperty.TabIndex = 3;
			this.rbEachIMInSeparateProperty.TabStop = true;
			this.rbEachIMInSeparateProperty.Text = "Each IM in a separate property.";
			this.rbEachIMInSeparateProperty.UseVisualStyleBackColor = true;
			// 
			// tabPagePhoneNumbers
			// 
			this.tabPagePhoneNumbers.Controls.Add(this.rbAllPhoneInSingleProperty);
			this.tabPagePhoneNumbers.Controls.Add(this.rbPrimaryPhoneInSeparateProperty);
			this.tabPagePhoneNumbers.Controls.Add(this.rbEachPhoneInSeparateProperty);
			this.tabPagePhoneNumbers.Location = new System.Drawing.Point(4, 22);
			this.tabPagePhoneNumbers.Name = "tabPagePhoneNumbers";
			this.tabPagePhoneNumbers.Size = new System.Drawing.Size(465, 144);
			this.tabPagePhoneNumbers.TabIndex = 2;
			this.tabPagePhoneNumbers.Text = "Phone Numbers";
			this.tabPagePhoneNumbers.UseVisualStyleBackColor = true;
			// 
			// rbAllPhoneInSingleProperty
			// 
			this.rbAllPhoneInSingleProperty.AutoSize = true;
			this.rbAllPhoneInSingleProperty.Location = new System.Drawing.Point(6, 65);
			this.rbAllPhoneInSingleProperty.Name = "rbAllPhoneInSingleProperty";
			this.rbAllPhoneInSingleProperty.Size = new System.Drawing.Size(173, 17);
			this.rbAllPhoneInSingleProperty.TabIndex = 8;
			this.rbAllPhoneInSingleProperty.Text = "All numbers in a single property.";
			this.rbAllPhoneInSingleProperty.UseVisualStyleBackColor = true;
			// 
			// rbPrimaryPhoneInSeparateProperty
			// 
			this.rbPrimaryPhoneInSeparateProperty.AutoSize = true;
			this.rbPrimaryPhoneInSeparateProperty.Location = new System.Drawing.Point(6, 42);
			this.rbPrimaryPhoneInSeparateProperty.Name = "rbPrimaryPhoneInSeparateProperty";
			this.rbPrimaryPhoneInSeparateProperty.Size = new System.Drawing.Size(219, 17);
			this.rbPrimaryPhoneInSeparateProperty.TabIndex = 7;
			this.rbPrimaryPhoneInSeparateProperty.Text = "Only primary number in separate property.";
			this.rbPrimaryPhoneInSeparateProperty.UseVisualStyleBackColor = true;
			// 
			// rbEachPhoneInSeparateProperty
			// 
			this.rbEachPhoneInSeparateProperty.AutoSize = true;
			this.rbEachPhoneInSeparateProperty.Checked = true;
			this.rbEachPhoneInSeparateProperty.Location = new System.Drawing.Point(6, 18);
			this.rbEachPhoneInSeparateProperty.Name = "rbEachPhoneInSeparateProperty";
			this.rbEachPhoneInSeparateProperty.Size = new System.Drawing.Size(196, 17);
			this.rbEachPhoneInSeparateProperty.TabIndex = 6;
			this.rbEachPhoneInSeparateProperty.TabStop = true;
			this.rbEachPhoneInSeparateProperty.Text = "Each number in a separate property.";
			this.rbEachPhoneInSeparateProperty.UseVisualStyleBackColor = true;
			// 
			// tabPagePostalAddress
			// 
			this.tabPagePostalAddress.Controls.Add(this.rbAllPostalInSingleProperty);
			this.tabPagePostalAddress.Controls.Add(this.rbPrimaryPostalInSeparateProperty);
			this.tabPagePostalAddress.Controls.Add(this.rbEachPostalInSeparateProperty);
			this.tabPagePostalAddress.Location = new System.Drawing.Point(4, 22);
			this.tabPagePostalAddress.Name = "tabPagePostalAddress";
			this.tabPagePostalAddress.Size = new System.Drawing.Size(465, 144);
			this.tabPagePostalAddress.TabIndex = 3;
			this.tabPagePostalAddress.Text = "Postal Addresses";
			this.tabPagePostalAddress.UseVisualStyleBackColor = true;
			// 
			// rbAllPostalInSingleProperty
			// 
			this.rbAllPostalInSingleProperty.AutoSize = true;
			this.rbAllPostalInSingleProperty.Location = new System.Drawing.Point(6, 64);
			this.rbAllPostalInSingleProperty.Name = "rbAllPostalInSingleProperty";
			this.rbAllPostalInSingleProperty.Size = new System.Drawing.Size(181, 17);
			this.rbAllPostalInSingleProperty.TabIndex = 11;
			this.rbAllPostalInSingleProperty.Text = "All addresses in a single property.";
			this.rbAllPostalInSingleProperty.UseVisualStyleBackColor = true;
			// 
			// rbPrimaryPostalInSeparateProperty
			// 
			this.rbPrimaryPostalInSeparateProperty.AutoSize = true;
			this.rbPrimaryPostalInSeparateProperty.Location = new System.Drawing.Point(6, 41);
			this.rbPrimaryPostalInSeparateProperty.Name = "rbPrimaryPostalInSeparateProperty";
			this.rbPrimaryPostalInSeparateProperty.Size = new System.Drawing.Size(221, 17);
			this.rbPrimaryPostalInSeparateProperty.TabIndex = 10;
			this.rbPrimaryPostalInSeparateProperty.Text = "Only primary address in separate property.";
			this.rbPrimaryPostalInSeparateProperty.UseVisualStyleBackColor = true;
			// 
			// rbEachPostalInSeparateProperty
			// 
			this.rbEachPostalInSeparateProperty.AutoSize = true;
			this.rbEachPostalInSeparateProperty.Checked = true;
			this.rbEachPostalInSeparateProperty.Location = new System.Drawing.Point(6, 18);
			this.rbEachPostalInSeparateProperty.Name = "rbEachPostalInSeparateProperty";
			this.rbEachPostalInSeparateProperty.Size = new System.Drawing.Size(198, 17);
			this.rbEachPostalInSeparateProperty.TabIndex = 9;
			this.rbEachPostalInSeparateProperty.TabStop = true;
			this.rbEachPostalInSeparateProperty.Text = "Each address in a separate property.";
			this.rbEachPostalInSeparateProperty.UseVisualStyleBackColor = true;
			// 
			// tabPageGeneral
			// 
			this.tabPageGeneral.Location = new System.Drawing.Point(0, 0);
			this.tabPageGeneral.Name = "tabPageGeneral";
			this.tabPageGeneral.Size = new System.Drawing.Size(200, 100);
			this.tabPageGeneral.TabIndex = 0;

			// 
			// checkBoxUseSSL
			// 
			this.checkBoxUseSSL.Location = new System.Drawing.Point(0, 0);
			this.checkBoxUseSSL.Name = "checkBoxUseSSL";
			this.checkBoxUseSSL.Size = new System.Drawing.Size(104, 24);
			this.checkBoxUseSSL.TabIndex = 0;

			// 
			// checkBoxDedicated
			// 
			this.checkBoxDedicated.AutoSize = true;
			this.checkBoxDedicated.Location = new System.Drawing.Point(11, 34);
			this.checkBoxDedicated.Name = "checkBoxDedicated";
			this.checkBoxDedicated.Size = new System.Drawing.Size(115, 17);
			this.checkBoxDedicated.TabIndex = 2;
			this.checkBoxDedicated.Text = "Dedicated domain:";
			this.checkBoxDedicated.UseVisualStyleBackColor = true;
			this.checkBoxDedicated.Visible = false;
			this.checkBoxDedicated.CheckedChanged += new System.EventHandler(this.checkBoxDedicated_CheckedChanged);
			// 
			// textBoxDedicatedDomain
			// 
			this.textBoxDedicatedDomain.Location = new System.Drawing.Point(132, 32);
			this.textBoxDedicatedDomain.Name = "textBoxDedicatedDomain";
			this.textBoxDedicatedDomain.Size = new System.Drawing.Size(141, 20);
			this.textBoxDedicatedDomain.TabIndex = 3;
			this.textBoxDedicatedDomain.Visible = false;
			//
			// tabPageAdvance
			this.tabPageAdvance.Location = new System.Drawing.Point(0, 0);
			this.tabPageAdvance.Name = "tabPageAdvance";
			this.tabPageAdvance.Size = new System.Drawing.Size(200, 100);
			this.tabPageAdvance.TabIndex = 0;

			//
			//Group Version Choice
			this.gboxVersionChoice.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left
																				   | System.Windows.Forms.AnchorStyles.Right)));
			this.gboxVersionChoice.Controls.Add(this.lblMaxNosOfVersions2);
			this.gboxVersionChoice.Controls.Add(this.txtMaxNosOfVersions);
			this.gboxVersionChoice.Controls.Add(this.lblMaxNosOfVersions);
			this.gboxVersionChoice.Controls.Add(this.checkBoxExportVersion);
			this.gboxVersionChoice.Location = new System.Drawing.Point(15, 35);
			this.gboxVersionChoice.Name = "gboxVersionChoice";
			this.gboxVersionChoice.Size = new System.Drawing.Size(405, 69);
			this.gboxVersionChoice.TabIndex = 8;
			this.gboxVersionChoice.TabStop = false;
			this.gboxVersionChoice.Text = "Versions ";
			// 
			// lblMaxNosOfVersions2
			// 
			this.lblMaxNosOfVersions2.AutoSize = true;
			this.lblMaxNosOfVersions2.Enabled = true;
			this.lblMaxNosOfVersions2.Location = new System.Drawing.Point(180, 45);
			this.lblMaxNosOfVersions2.Name = "lblMaxNosOfVersions2";
			this.lblMaxNosOfVersions2.Size = new System.Drawing.Size(116, 13);
			this.lblMaxNosOfVersions2.TabIndex = 3;
			this.lblMaxNosOfVersions2.Text = "'0' to export all versions";
			// 
			// txtMaxNosOfVersions
			// 
			this.txtMaxNosOfVersions.Enabled = true;
			this.txtMaxNosOfVersions.Location = new System.Drawing.Point(134, 42);
			this.txtMaxNosOfVersions.Name = "txtMaxNosOfVersions";
			this.txtMaxNosOfVersions.Size = new System.Drawing.Size(40, 20);
			this.txtMaxNosOfVersions.TabIndex = 2;
			this.txtMaxNosOfVersions.Text = "0";

			// 
			// lblMaxNosOfVersions
			// 
			this.lblMaxNosOfVersions.AutoSize = true;
			this.lblMaxNosOfVersions.Enabled = true;
			this.lblMaxNosOfVersions.Location = new System.Drawing.Point(6, 45);
			this.lblMaxNosOfVersions.Name = "lblMaxNosOfVersions";
			this.lblMaxNosOfVersions.Size = new System.Drawing.Size(122, 13);
			this.lblMaxNosOfVersions.TabIndex = 1;
			this.lblMaxNosOfVersions.Text = "Max number of versions:";
			// 
			// checkBoxExportVersion
			// 
			this.checkBoxExportVersion.AutoSize = true;
			this.checkBoxExportVersion.Checked = true;
			this.checkBoxExportVersion.CheckState = System.Windows.Forms.CheckState.Checked;
			this.checkBoxExportVersion.Location = new System.Drawing.Point(9, 19);
			this.checkBoxExportVersion.Name = "checkBoxExportVersion";
			this.checkBoxExportVersion.Size = new System.Drawing.Size(99, 17);
			this.checkBoxExportVersion.TabIndex = 0;
			this.checkBoxExportVersion.Text = "Export Versions";
			this.checkBoxExportVersion.UseVisualStyleBackColor = true;
			this.checkBoxExportVersion.CheckedChanged += new EventHandler(this.checkBoxExportVersion_CheckedChanged);

			//
			// checkBoxExportSecurity
			this.checkBoxExportSecurity.AutoSize = true;
			this.checkBoxExportSecurity.Checked = true;
			this.checkBoxExportSecurity.CheckState = System.Windows.Forms.CheckState.Checked;
			this.checkBoxExportSecurity.Location = new System.Drawing.Point(15, 12);
			this.checkBoxExportSecurity.Name = "checkBoxExportSecurity";
			this.checkBoxExportSecurity.Size = new System.Drawing.Size(97, 17);
			this.checkBoxExportSecurity.TabIndex = 7;
			this.checkBoxExportSecurity.Text = "Export Security";
			this.checkBoxExportSecurity.UseVisualStyleBackColor = true;

			//
			// For admin level Export
			// checkBoxDomainLevel
			this.checkBoxAdminLevel.AutoSize = true;
			this.checkBoxAdminLevel.Checked = false;
			this.checkBoxAdminLevel.CheckState = System.Windows.Forms.CheckState.Unchecked;
			this.checkBoxAdminLevel.Location = new System.Drawing.Point(15, 110);
			this.checkBoxAdminLevel.Name = "checkBoxDomainLevel";
			this.checkBoxAdminLevel.Size = new System.Drawing.Size(97, 17);
			this.checkBoxAdminLevel.TabIndex = 7;
			this.checkBoxAdminLevel.Text = "Domain Level Export";
			this.checkBoxAdminLevel.UseVisualStyleBackColor = true;
			//
			// checkBoxCalendarsUniquePropertySet
			// 
			this.checkBoxCalendarsUniquePropertySet.AutoSize = true;
			this.checkBoxCalendarsUniquePropertySet.Checked = false;
			this.checkBoxCalendarsUniquePropertySet.Location = new System.Drawing.Point(11, 11);
			this.checkBoxCalendarsUniquePropertySet.Name = "checkBoxCalendarsUniquePropertySet";
			this.checkBoxCalendarsUniquePropertySet.Size = new System.Drawing.Size(227, 17);
			this.checkBoxCalendarsUniquePropertySet.TabIndex = 2;
			this.checkBoxCalendarsUniquePropertySet.Text = "Use unique property set for each calendar";
			this.checkBoxCalendarsUniquePropertySet.UseVisualStyleBackColor = true;
			// 
			// checkBoxExportCalendarTask
			// 
			this.checkBoxExportCalendarTask.AutoSize = true;
			this.checkBoxExportCalendarTask.Checked = true;
			this.checkBoxExportCalendarTask.CheckState = System.Windows.Forms.CheckState.Checked;
			this.checkBoxExportCalendarTask.Location = new System.Drawing.Point(11, 34);
			this.checkBoxExportCalendarTask.Name = "checkBoxExportCalendarTask";
			this.checkBoxExportCalendarTask.Size = new System.Drawing.Size(227, 17);
			this.checkBoxExportCalendarTask.TabIndex = 2;
			this.checkBoxExportCalendarTask.Text = "Export Tasks";
			this.checkBoxExportCalendarTask.UseVisualStyleBackColor = true;

			// 
			// checkBoxAlbumsUniquePropertySet
			// 
			this.checkBoxAlbumsUniquePropertySet.AutoSize = true;
			this.checkBoxAlbumsUniquePropertySet.Location = new System.Drawing.Point(11, 34);
			this.checkBoxAlbumsUniquePropertySet.Name = "checkBoxAlbumsUniquePropertySet";
			this.checkBoxAlbumsUniquePropertySet.Size = new System.Drawing.Size(214, 17);
			this.checkBoxAlbumsUniquePropertySet.TabIndex = 3;
			this.checkBoxAlbumsUniquePropertySet.Text = "Use unique property set for each album";
			this.checkBoxAlbumsUniquePropertySet.UseVisualStyleBackColor = true;
			// 
			// checkBoxPhotoTags
			// 
			this.checkBoxPhotoTags.AutoSize = true;
			this.checkBoxPhotoTags.Location = new System.Drawing.Point(11, 11);
			this.checkBoxPhotoTags.Name = "checkBoxPhotoTags";
			this.checkBoxPhotoTags.Size = new System.Drawing.Size(82, 17);
			this.checkBoxPhotoTags.TabIndex = 0;
			this.checkBoxPhotoTags.Text = "Export tags";
			this.checkBoxPhotoTags.UseVisualStyleBackColor = true;
			// 
			// checkBoxPhotoComments
			// 
			this.checkBoxPhotoComments.AutoSize = true;
			this.checkBoxPhotoComments.Checked = true;
			this.checkBoxPhotoComments.CheckState = System.Windows.Forms.CheckState.Checked;
			this.checkBoxPhotoComments.Location = new System.Drawing.Point(11, 57);
			this.checkBoxPhotoComments.Name = "checkBoxPhotoComments";
			this.checkBoxPhotoComments.Size = new System.Drawing.Size(300, 17);
			this.checkBoxPhotoComments.TabIndex = 0;
			this.checkBoxPhotoComments.Text = "Export Photo Comments";
			this.checkBoxPhotoComments.UseVisualStyleBackColor = true;
			// 
			// WizardPanelCustomOptions
			// 
			this.ClientSize = new System.Drawing.Size(488, 229);
			this.Controls.Add(this.tabControl1);
			this.Name = "WizardPanelCustomOptions";
			this.tabControl1.ResumeLayout(false);
			this.tabPageDocs.ResumeLayout(false);
			this.tabPageDocs.PerformLayout();
            this.tabPageContacts.ResumeLayout(false);
            this.tabPageContacts.PerformLayout();
            this.tabControlContacts.ResumeLayout(false);
            this.tabPageEmails.ResumeLayout(false);
            this.tabPageEmails.PerformLayout();
            this.tabPageIM.ResumeLayout(false);
            this.tabPageIM.PerformLayout();
            this.tabPagePhoneNumbers.ResumeLayout(false);
            this.tabPagePhoneNumbers.PerformLayout();
            this.tabPagePostalAddress.ResumeLayout(false);
            this.tabPagePostalAddress.PerformLayout();
			this.gboxVersionChoice.ResumeLayout(false);
			this.gboxVersionChoice.PerformLayout();
			this.ResumeLayout(false);
		}

		#endregion

		#endregion

	}


}
