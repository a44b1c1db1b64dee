/*
 * Wizard page that collects the destination folder for the XML export and shows a live preview of
 * the folder joined with the exporter's name and ".xml". The constructor seeds the text box from
 * the saved option, and every text change rebuilds the preview through txt_TextChanged. The folder
 * button writes the picked folder into the text box. The other browse button first runs
 * CheckDestinationFolder, then opens a save dialog and passes the chosen file to SaveDefSpecs
 * subscribers. IsValid applies only the blank-text test, not the length and root checks.
 */
using System;
using System.IO;
using System.Drawing;
using System.Windows.Forms;
using Talnelio.Common.Windows.Wizard;
using Talnelio.Common.Windows;
using Talnelio.Common.Interop.WinApi;
using Talnelio.Common.EcmExporter;
using Talnelio.Common.EcmExporter.MessageBoxes;

namespace Talnelio.Common.EcmExporterWizard
{
	public class WizardPanelDestination : WizardPanel
	{
		#region Form Maintenance
		/// <summary>
		/// Its Name prefixes every message shown here and forms the file name in the preview.
		/// </summary>
		readonly Talnelio.Common.EcmExporter.IEcmXmlStoreExporter _sharepointExporter;

		private Button btnBrowseProjectFolder;
		private AutoCompleteTextBox txtDestination;
		private Label lb_selectedExport;
		private Label label3;
		private Label lbCurrentSettings;
		private Label label5;
		private GroupBox destinationGroupBox;
		private GroupBox groupBox1;
		private Label lbHowFolLabel;
		private Button btnBrowseXmlFile;

		/// <summary>
		/// Required designer variable.
		/// </summary>
		private readonly System.ComponentModel.Container components = null;

		public WizardPanelDestination(Talnelio.Common.EcmExporter.IEcmXmlStoreExporter exporter)
		{
			// Must be assigned before the Text assignment below, because the TextChanged handler
			// reads the exporter's Name.
			this._sharepointExporter = exporter;
			InitializeComponent();
			// Assigning Text after InitializeComponent raises TextChanged, so the preview label is
			// filled from the saved option straight away.
			txtDestination.Text = Talnelio.Common.EcmExporter.Options.avd.DestinationFolder;
		}
		#endregion

		#region Override methods

		public override void Start()
		{
			txtDestination.Focus();
		}

		public void Loading()
		{
            txtDestination.Focus();
		}

		public override bool IsValid()
		{

			// Trim makes whitespace-only input count as empty. CheckDestinationFolder does not
			// trim, so there "   " passes its empty test.
			if (this.txtDestination.Text.Trim().Length == 0)
			{
				// Same message arguments as the empty case in CheckDestinationFolder.
				MessageBoxManager.Instance.Show(this._sharepointExporter.Name + Talnelio.Common.EcmExporter.WizardResources.N000169, this, Talnelio.Common.EcmExporter.WizardResources.N000185);
				return false;
			}

			return true;
		}
		#endregion


		#region Extended Members

		/// <summary>
		/// Returns the raw, untrimmed text; the setter raises TextChanged, so the preview follows.
		/// </summary>
		public string DestinationFolder
		{
			get
			{
				return txtDestination.Text;
			}
			set { txtDestination.Text = value; }
		}

		#endregion

		#region Local Methods

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{

				if (components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}

		#region Designer maintained code
		/// <summary>
		/// Both browse buttons sit at (404, 19), but each is in its own group box, so they do not
		/// overlap.
		/// </summary>
		private void InitializeComponent()
		{
            this.btnBrowseProjectFolder = new System.Windows.Forms.Button();
            this.txtDestination = new Talnelio.Common.Windows.AutoCompleteTextBox();
            this.lb_selectedExport = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.lbCurrentSettings = new System.Windows.Forms.Label();
            this.label5 = new System.Windows.Forms.Label();
            this.destinationGroupBox = new System.Windows.Forms.GroupBox();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.lbHowFolLabel = new System.Windows.Forms.Label();
            this.btnBrowseXmlFile = new System.Windows.Forms.Button();
            this.destinationGroupBox.SuspendLayout();
            this.groupBox1.SuspendLayout();
            this.SuspendLayout();
            // 
            // btnBrowseProjectFolder
            // 
            this.btnBrowseProjectFolder.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.btnBrowseProjectFolder.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.btnBrowseProjectFolder.Location = new System.Drawing.Point(404, 19);
            this.btnBrowseProjectFolder.Name = "btnBrowseProjectFolder";
            this.btnBrowseProjectFolder.Size = new System.Drawing.Size(80, 24);
            this.btnBrowseProjectFolder.TabIndex = 2;
            this.btnBrowseProjectFolder.Text = "Browse";
            this.btnBrowseProjectFolder.Click += new System.EventHandler(this.BtnBrowseXmlFileClick);
            // 
            // txtDestination
            // 
            this.txtDestination.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.txtDestination.AutoCompleteFlags = Talnelio.Common.Interop.WinApi.SHAutoCompleteFlags.SHACF_FILESYS_ONLY;
            this.txtDestination.Location = new System.Drawing.Point(63, 22);
            this.txtDestination.Name = "txtDestination";
            this.txtDestination.Size = new System.Drawing.Size(335, 20);
            this.txtDestination.TabIndex = 1;
            this.txtDestination.TextChanged += new System.EventHandler(this.txt_TextChanged);
            // 
            // lb_selectedExport
            // 
            this.lb_selectedExport.AutoSize = true;
            this.lb_selectedExport.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.lb_selectedExport.Location = new System.Drawing.Point(6, 25);
            this.lb_selectedExport.Name = "lb_selectedExport";
            this.lb_selectedExport.Size = new System.Drawing.Size(51, 13);
            this.lb_selectedExport.TabIndex = 0;
            this.lb_selectedExport.Text = "Select file:";
            // 
            // label3
            // 
            this.label3.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.label3.Location = new System.Drawing.Point(6, 70);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(478, 31);
            this.label3.TabIndex = 7;
            this.label3.Text = "Specify the location and file name of the XML file where Exporter will write the E" +
                "CM data. ";
            // 
            // lbCurrentSettings
            // 
            this.lbCurrentSettings.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.lbCurrentSettings.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(177)));
            this.lbCurrentSettings.Location = new System.Drawing.Point(6, 100);
            this.lbCurrentSettings.Name = "lbCurrentSettings";
            this.lbCurrentSettings.Size = new System.Drawing.Size(424, 16);
            this.lbCurrentSettings.TabIndex = 8;
            this.lbCurrentSettings.Text = "Selected file and folder location: ";
            // 
            // label5
            // 
            this.label5.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.label5.Location = new System.Drawing.Point(6, 46);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(478, 36);
            this.label5.TabIndex = 9;
            this.label5.Text = "To create a new XML file, type a new file name with extension \".xml\", for example" +
                " \"Source.XML\", then press Export.\r\n";
            // 
            // destinationGroupBox
            // 
            this.destinationGroupBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.destinationGroupBox.Controls.Add(this.txtDestination);
            this.destinationGroupBox.Controls.Add(this.lb_selectedExport);
            this.destinationGroupBox.Controls.Add(this.lbCurrentSettings);
            this.destinationGroupBox.Controls.Add(this.label3);
            this.destinationGroupBox.Controls.Add(this.btnBrowseProjectFolder);
            this.destinationGroupBox.Controls.Add(this.label5);
            this.destinationGroupBox.Location = new System.Drawing.Point(3, 3);
            this.destinationGroupBox.Name = "destinationGroupBox";
            this.destinationGroupBox.Size = new System.Drawing.Size(490, 120);
            this.destinationGroupBox.TabIndex = 0;
            this.destinationGroupBox.TabStop = false;
            this.destinationGroupBox.Text = "Destination";
            // 
            // groupBox1
            // 
            this.groupBox1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.groupBox1.Controls.Add(this.lbHowFolLabel);
            this.groupBox1.Controls.Add(this.btnBrowseXmlFile);
            this.groupBox1.Location = new System.Drawing.Point(3, 124);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(490, 65);
            this.groupBox1.TabIndex = 1;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "(will be created if not exist)";
            // 
            // lbHowFolLabel
            // 
            this.lbHowFolLabel.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.lbHowFolLabel.Location = new System.Drawing.Point(6, 24);
            this.lbHowFolLabel.Name = "lbHowFolLabel";
            this.lbHowFolLabel.Size = new System.Drawing.Size(392, 32);
            this.lbHowFolLabel.TabIndex = 1;
            // 
            // btnBrowseXmlFile
            // 
            this.btnBrowseXmlFile.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.btnBrowseXmlFile.Location = new System.Drawing.Point(404, 19);
            this.btnBrowseXmlFile.Name = "btnBrowseXmlFile";
            this.btnBrowseXmlFile.Size = new System.Drawing.Size(80, 23);
            this.btnBrowseXmlFile.TabIndex = 1;
            this.btnBrowseXmlFile.Text = "Browse...";
            this.btnBrowseXmlFile.UseVisualStyleBackColor = true;
            this.btnBrowseXmlFile.Click += new System.EventHandler(this.btnBrowseProjectFolder_Click);
            // 
            // WizardPanelDestination
            // 
            this.Controls.Add(this.groupBox1);
            this.Controls.Add(this.destinationGroupBox);
            this.Name = "WizardPanelDestination";
            this.Size = new System.Drawing.Size(496, 256);
            this.destinationGroupBox.ResumeLayout(false);
            this.destinationGroupBox.PerformLayout();
            this.groupBox1.ResumeLayout(false);
            this.ResumeLayout(false);

        }

		#endregion

		/// <summary>
		/// Wired to btnBrowseXmlFile. The destination text is checked before the save dialog opens,
		/// so an invalid path never reaches SaveDefSpecs.
		/// </summary>
		private void btnBrowseProjectFolder_Click(object sender, System.EventArgs e)
		{
			if (false == CheckDestinationFolder())
				return;

			// The dialog starts from its own default folder; the checked destination text is not
			// passed to it.
			using (SaveFileDialog dlg = new SaveFileDialog())
			{
				dlg.AddExtension = true;
				dlg.Filter = "XML Files (*.xml)|*.xml";
				dlg.Title = "Select file to save Active Directory";

				if (dlg.ShowDialog() != DialogResult.OK)
					return;
				// With no subscriber, the chosen file name is dropped and nothing else happens.
				if (this.SaveDefSpecs != null)
				{
					EventArgsString ea = new EventArgsString();
					ea.Filename = dlg.FileName;
					this.SaveDefSpecs(this, ea);
				}

			}
		}

		/// <summary>
		/// Runs three checks in order and stops at the first failure after showing a message, so
		/// empty text never reaches the length or root tests.
		/// </summary>
		private bool CheckDestinationFolder()
		{
			try
			{
				// Catches only null or "", not whitespace.
				if (string.IsNullOrEmpty(this.DestinationFolder))
				{
					MessageBoxManager.Instance.Show(_sharepointExporter.Name + WizardResources.N000169, this, WizardResources.N000185);

					return false;
				}

				// The 6 covers the separator plus ".xml" added to the exporter name. Example: a
				// 100-character folder and a 45-character name give 151, which is over the 150
				// limit, so the total is shown in the message.
				if (DestinationFolder.Length + _sharepointExporter.Name.Length + 6 > 150)
				{
					MessageBoxManager.Instance.Show(
					_sharepointExporter.Name + WizardResources.N000169, this,  
					WizardResources.N000186, (DestinationFolder.Length + _sharepointExporter.Name.Length + 6));
					return false;
				}
				// Rejects a path whose text does not begin with its own resolved root, e.g. a
				// relative "out\data" resolves against the current drive root, so it does not
				// start with it. A path that DirectoryInfo cannot parse throws and lands in the
				// catch below.
				if (false == DestinationFolder.StartsWith(new DirectoryInfo(DestinationFolder).Root.FullName.TrimEnd('\\'), StringComparison.InvariantCultureIgnoreCase))
				{
					MessageBoxManager.Instance.Show(_sharepointExporter.Name + WizardResources.N000169, this,
						WizardResources.N000187, string.Empty);
					return false;
				}
			}
			catch (Exception e)
			{
				// Any exception from the checks above, such as an invalid path, is reported and
				// treated as a failed check.
				MessageBoxManager.Instance.Show(_sharepointExporter.Name + WizardResources.N000169, this,
					WizardResources.N000187, e.Message);
				return false;
			}
			return true;
		}
		#endregion


		/// <summary>
		/// Wired to btnBrowseProjectFolder. It fills the text box with a folder, and that change
		/// refreshes the preview through txt_TextChanged.
		/// </summary>
		private void BtnBrowseXmlFileClick(object sender, EventArgs e)
		{
			{
				using (FolderBrowserDialog dlg = new FolderBrowserDialog())
				{
					dlg.ShowNewFolderButton = true;

					// The current text is used as the starting folder only when that directory
					// exists.
					if (Directory.Exists(txtDestination.Text))
						dlg.SelectedPath = txtDestination.Text;
					if (dlg.ShowDialog(this) == DialogResult.OK)
					{
						try
						{
							// Setting Text runs txt_TextChanged synchronously, so an exception
							// from the preview refresh is caught and reported here.
							txtDestination.Text = dlg.SelectedPath;
						}
						catch (Exception ex)
						{
							Talnelio.Common.MessageBoxes.MessageBoxManager.Instance.Show(this, WizardResources.UnknowErrorAnrDestinationFolder, ex.Message);
						}
					}
				}
			}
		}

		private void txt_TextChanged(object sender, EventArgs e)
		{
			// Strips trailing slashes first so the preview never shows a doubled separator before
			// the file name.
			string relativDirectory = txtDestination.Text.TrimEnd(StringSplits.Slashes).Replace("//", "////");
			// Example: with folder "C:/out" and exporter name "Ad", the label ends in
			// "C:/out////Ad.xml". Empty text still produces a preview made of the separator and
			// the name.
			relativDirectory = relativDirectory + "////" + _sharepointExporter.Name + ".xml";
			lbCurrentSettings.Text = WizardResources.N000188 + relativDirectory;
		}

		/// <summary>
		/// Raised only from btnBrowseProjectFolder_Click, with this panel as sender.
		/// </summary>
		public event EventHandler<EventArgsString> SaveDefSpecs;
	}

	/// <summary>
	/// Carries the save file chosen in the dialog to SaveDefSpecs handlers.
	/// </summary>
	public class EventArgsString : EventArgs
	{
		string _filename;

		/// <summary>
		/// Holds SaveFileDialog.FileName, the full path the user picked; null until set.
		/// </summary>
		public string Filename
		{
			get { return _filename; }
			set { _filename = value; }
		}
	}
}
