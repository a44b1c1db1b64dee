/*
 * Builds a tabbed wizard panel for eRoom export options, maps its controls to and from a
 * CustomOptions object, and remembers the last choices in an XML file. The constructor first sets
 * enabled states from the designer defaults. It then applies either the options it was given
 * through SetExportParams or the file contents through LoadCustomOptions. IsValid builds a
 * CustomOptions through GetExportParams and writes it back to the same file. The three auto-pause
 * controls are not stored in that file; they are read from and written to the shared Options
 * settings whenever options are applied or collected.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using System.Xml.Serialization;
using Talnelio.Common.EcmExporterWizard;
using Talnelio.Common;
using Talnelio.Common.Branding;


namespace Talnelio.Common.EcmERoomExporter
{
    public class WizardPanelCustomOptions : CustomOptionsWizardPanel
    {
        /// <summary>
        /// Stays null because InitializeComponent never assigns it, so the null check in Dispose
        /// skips it.
        /// </summary>
        private System.ComponentModel.Container components = null;
        private TabControl CustomOptionsTab;
        private TabPage tabPageGeneral;
        private TabPage tabPageAdvanced;
        private GroupBox groupBoxExport;
        private GroupBox groupBoxDashBoard;
        private GroupBox groupBoxVersions;
        private RadioButton radioButtonViewableItems;
        private RadioButton radioButtonDontExport;
        private CheckBox checkBoxExportSecurity;
        private CheckBox checkBoxExportNote;
        private CheckBox checkBoxExportFiles;
        private CheckBox checkBoxExportDiscussions;
        private CheckBox checkBoxExportLinks;
        private CheckBox checkBoxExportCalender;
        private CheckBox checkBoxExportMail;
        private CheckBox checkBoxExportPoll;
        private CheckBox checkBoxExportDatabase;
        private CheckBox checkBoxExportProjectPlan;
        private CheckBox checkBoxExportAnnouncements;
        private CheckBox checkBoxExportContainerFiles;
        private CheckBox checkBoxVersions;
        private CheckBox checkBoxAttachmentsVersions;
        private TabPage tabPageComments;
        private GroupBox groupBoxCommentsFormat;
        private CheckBox checkBoxCommentsAsHtml;
        private CheckBox checkBoxCommentsAsText;
        private GroupBox groupBoxVersionComments;
        private CheckBox checkBoxCommentsAsMetadata;
        private CheckBox checkBoxCommentsAsComments;
        private RadioButton radioButtonLinksAsLink;
        private ComboBox comboBoxHtmlOrAspx;
        private RadioButton radioButtonExportAsAspxOrHtml;
        private Label LblFileNameMsg;
        private GroupBox groupBox1;
        private TabPage tabPage1;
        private GroupBox groupBox5;
        private Label label10;
        private Label label11;
        private DateTimePicker ResumeTimePicker;
        private Label label12;
        private DateTimePicker pauseTimePicker;
        private Label label13;
        private CheckBox chkUseAutoPause;
        private CheckBox checkBoxSeperateAttachments;

        // Constructor for wizard mode - loads the saved custom options
        public WizardPanelCustomOptions(CustomOptions options)
            : base()
        {
            // The designer code gives the starting defaults: every item box checked, links as data
            // items, viewable dashboard items, comments as HTML and as metadata, and auto pause
            // on. The checks below run against those defaults, before any saved or passed options
            // are applied.
            InitializeComponent();

            // disable checkBoxAttachmentsVersions if needed
            if (!checkBoxVersions.Checked)
            {
                checkBoxAttachmentsVersions.Enabled = false;
            }

            // disable the link export options if needed
            if (!checkBoxExportLinks.Checked)
            {
                radioButtonExportAsAspxOrHtml.Enabled = false;
                comboBoxHtmlOrAspx.Enabled = false;
                radioButtonLinksAsLink.Enabled = false;
                // SelectedIndex 0 is the first designer item, "HTML", so the combo box starts with
                // a value even while disabled.
                comboBoxHtmlOrAspx.SelectedIndex = 0;
                LblFileNameMsg.Enabled = false;
            }
            else
            {
                comboBoxHtmlOrAspx.SelectedIndex = 0;
            }

            // A non-null options object wins, and the return skips the saved file. For example, an
            // object that is not a CustomOptions still returns here, but SetExportParams ignores
            // it and the designer defaults stay.
            if (options != null)
            {
                SetExportParams(options);

                return;
            }

            #region Load last user selection

            LoadCustomOptions();

            #endregion
        }

        // Loads last used selections
        private void LoadCustomOptions()
        {
            try
            {
                XmlSerializer serializer = new XmlSerializer(typeof(CustomOptions));
                // The path is LocalApplicationData, then the branding company folder, then
                // eRoomOptions.xml. IsValid builds the same path, so the two must be kept in step.
                string optionsFile = System.IO.Path.Combine(System.IO.Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData), Branding.Branding.CompanyName), "eRoomOptions.xml");
                CustomOptions customOptions;

                // With no file yet, the designer defaults stay for every exported option; only the
                // auto-pause values below are still applied.
                if (File.Exists(optionsFile))
                {
                    // FileMode.Open on an existing file; any read or XML error jumps to the catch
                    // and is logged only.
                    using (FileStream reader = new FileStream(optionsFile, FileMode.Open))
                    {
                        customOptions = (CustomOptions)serializer.Deserialize(reader);
                        reader.Close();
                    }

                    // Apply to wizard view
                    checkBoxVersions.Checked = customOptions.ExportVersions;
                    checkBoxAttachmentsVersions.Checked = customOptions.ExportAttachmentsVersions;
                    checkBoxSeperateAttachments.Checked = customOptions.ExportAttachmentsAsItems;
                    checkBoxCommentsAsComments.Checked = customOptions.ExportVersionsCommentsAsComments;
                    checkBoxCommentsAsMetadata.Checked = customOptions.ExportVersionsCommentsAsMetadata;

                    checkBoxExportSecurity.Checked = customOptions.ExportSecurity;
                    checkBoxExportAnnouncements.Checked = customOptions.ExportAnnouncements;
                    checkBoxExportContainerFiles.Checked = customOptions.ExportContainerFiles;
                    checkBoxExportCalender.Checked = customOptions.ExportCalender;
                    checkBoxExportDatabase.Checked = customOptions.ExportDatabase;
                    checkBoxExportDiscussions.Checked = customOptions.ExportDiscussions;
                    checkBoxExportFiles.Checked = customOptions.ExportFiles;
                    // Changing this box runs checkBoxExportLinks_CheckedChanged, which enables or
                    // disables the two link radio buttons and the label.
                    checkBoxExportLinks.Checked = customOptions.ExportLinks;
                    radioButtonLinksAsLink.Checked = customOptions.ExportLinksAsLink;
                    // Both radio buttons sit in groupBoxExport, so checking one unchecks the
                    // other. Checking this one runs radioButtonExportAsAspxOrHtml_CheckedChanged,
                    // which enables the combo box.
                    radioButtonExportAsAspxOrHtml.Checked = customOptions.ExportAsAspxOrHtml;
                    checkBoxExportMail.Checked = customOptions.ExportMails;
                    checkBoxExportNote.Checked = customOptions.ExportNote;
                    checkBoxExportPoll.Checked = customOptions.ExportPoll;
                    checkBoxExportProjectPlan.Checked = customOptions.ExportProjectPlan;

                    checkBoxCommentsAsText.Checked = customOptions.ExportCommentsAsText;
                    checkBoxCommentsAsHtml.Checked = customOptions.ExportCommentsAsHtml;

                    // Text is used rather than SelectedIndex, so the saved string picks the
                    // matching "HTML" or "ASPX" entry.
                    comboBoxHtmlOrAspx.Text = customOptions.ExportLinkAsAspxOrHtmlFile;

                    switch (customOptions.ExportDashboard)
                    {
                        // A summarized dashboard maps to neither radio button, so whichever
                        // dashboard button is checked at this point stays checked.
                        case ExportDashboardBehavior.ExportSummarizedItem:
                            break;
                        case ExportDashboardBehavior.DontExport:
                            radioButtonDontExport.Checked = true;
                            break;
                        case ExportDashboardBehavior.ExportVisible:
                            radioButtonViewableItems.Checked = true;
                            break;
                        default:
                            break;
                    }
                }

                // These lines sit inside the try, so an exception while reading the XML also skips
                // them. The picker's Text setter parses the stored string back into its Value.
                pauseTimePicker.Text = Options.OptionExporterOptionPause;
                ResumeTimePicker.Text = Options.OptionExporterOptionResume;
                chkUseAutoPause.Checked = Options.OptionExportOptionUseAutoPauseAndResume;
            }
            catch (Exception exception)
            {
                // Failures are logged and swallowed, so the panel still opens with whatever values
                // were set before the error.
                Log.WriteLine(this, "Failed loading eRoom CustomOptions", exception);
            }


        }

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

        /// <summary>
        /// No work is needed when the panel is shown; all control state is set in the constructor.
        /// </summary>
        public override void Start()
        {

        }

        // Save the current custom options for future use
        public override bool IsValid()
        {
            #region Save Current User Selection

            try
            {
                // GetExportParams also writes the three auto-pause values into Options, so those
                // are kept even if the XML write below fails.
                CustomOptions customOptions = (CustomOptions)GetExportParams();
                XmlSerializer serializer = new XmlSerializer(typeof(CustomOptions));
                string optionsFile = System.IO.Path.Combine(System.IO.Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData), Branding.Branding.CompanyName), "eRoomOptions.xml");

                // The company folder may not exist on first use, and FileStream cannot create
                // missing directories.
                if (!Directory.Exists(System.IO.Path.GetDirectoryName(optionsFile)))
                {
                    Directory.CreateDirectory(System.IO.Path.GetDirectoryName(optionsFile));
                }

                // FileMode.Create truncates an existing file, so a shorter XML document leaves no
                // old bytes behind.
                using (FileStream writer = new FileStream(optionsFile, FileMode.Create))
                {
                    serializer.Serialize(writer, customOptions);
                    writer.Flush();
                    writer.Close();
                }
            }
            catch (Exception e)
            {
                Log.WriteLine(this, "Failed saving eRoom CustomOptions", e);
            }

            #endregion

            return true;
        }

        /// <summary>
        /// Builds a new CustomOptions from the current control states, one property per control,
        /// and also copies the auto-pause controls into Options as a side effect.
        /// </summary>
        public override object GetExportParams()
        {
            CustomOptions customOptions = new CustomOptions();

            customOptions.ExportVersions = checkBoxVersions.Checked;
            customOptions.ExportAttachmentsAsItems = this.checkBoxSeperateAttachments.Checked;
            customOptions.ExportAttachmentsVersions = checkBoxAttachmentsVersions.Checked;
            customOptions.ExportVersionsCommentsAsComments = checkBoxCommentsAsComments.Checked;
            customOptions.ExportVersionsCommentsAsMetadata = checkBoxCommentsAsMetadata.Checked;

            customOptions.ExportSecurity = checkBoxExportSecurity.Checked;
            customOptions.ExportAnnouncements = checkBoxExportAnnouncements.Checked;
            customOptions.ExportContainerFiles = checkBoxExportContainerFiles.Checked;
            customOptions.ExportCalender = checkBoxExportCalender.Checked;
            customOptions.ExportDatabase = checkBoxExportDatabase.Checked;
            customOptions.ExportDiscussions = checkBoxExportDiscussions.Checked;
            customOptions.ExportFiles = checkBoxExportFiles.Checked;
            customOptions.ExportLinks = checkBoxExportLinks.Checked;
            customOptions.ExportAsAspxOrHtml = radioButtonExportAsAspxOrHtml.Checked;
            customOptions.ExportLinksAsLink = radioButtonLinksAsLink.Checked;
            customOptions.ExportMails = checkBoxExportMail.Checked;
            customOptions.ExportNote = checkBoxExportNote.Checked;
            customOptions.ExportPoll = checkBoxExportPoll.Checked;
            customOptions.ExportProjectPlan = checkBoxExportProjectPlan.Checked;

            customOptions.ExportCommentsAsText = checkBoxCommentsAsText.Checked;
            customOptions.ExportCommentsAsHtml = checkBoxCommentsAsHtml.Checked;

            // The Text of the drop-down list is the selected item, so the stored value is "HTML"
            // or "ASPX".
            customOptions.ExportLinkAsAspxOrHtmlFile = comboBoxHtmlOrAspx.Text;
           

            // When neither dashboard radio button is checked, ExportDashboard keeps the value that
            // CustomOptions gives it on construction.
            if (radioButtonDontExport.Checked)
            {
                customOptions.ExportDashboard = ExportDashboardBehavior.DontExport;
            }
            else if (radioButtonViewableItems.Checked)
            {
                customOptions.ExportDashboard = ExportDashboardBehavior.ExportVisible;
            }

            // The pickers display HH:mm, so Text holds strings in that form. LoadCustomOptions and
            // SetExportParams assign the same strings back to Text.
            Options.OptionExporterOptionPause = pauseTimePicker.Text;
            Options.OptionExporterOptionResume = ResumeTimePicker.Text;
            Options.OptionExportOptionUseAutoPauseAndResume = chkUseAutoPause.Checked;
            
            return customOptions;
        }

        public override void SetExportParams(object options)
        {
            // The cast with as makes a null argument or one of the wrong type leave every control
            // unchanged.
            CustomOptions customOptions = options as CustomOptions;
            if (customOptions == null)
                return;

            // This mapping mirrors LoadCustomOptions, and the same CheckedChanged handlers fire
            // here when values change. The dashboard switch has no default branch, so a value
            // outside the three cases leaves the radio buttons as they are.
            checkBoxVersions.Checked = customOptions.ExportVersions;
            checkBoxAttachmentsVersions.Checked = customOptions.ExportAttachmentsVersions;
            checkBoxSeperateAttachments.Checked = customOptions.ExportAttachmentsAsItems;
            checkBoxCommentsAsComments.Checked = customOptions.ExportVersionsCommentsAsComments;
            checkBoxCommentsAsMetadata.Checked = customOptions.ExportVersionsCommentsAsMetadata;

            checkBoxExportSecurity.Checked = customOptions.ExportSecurity;
            checkBoxExportAnnouncements.Checked = customOptions.ExportAnnouncements;
            checkBoxExportContainerFiles.Checked = customOptions.ExportContainerFiles;
            checkBoxExportCalender.Checked = customOptions.ExportCalender;
            checkBoxExportDatabase.Checked = customOptions.ExportDatabase;
            checkBoxExportDiscussions.Checked = customOptions.ExportDiscussions;
            checkBoxExportFiles.Checked = customOptions.ExportFiles;
            checkBoxExportLinks.Checked = customOptions.ExportLinks;
            radioButtonExportAsAspxOrHtml.Checked = customOptions.ExportAsAspxOrHtml;
            radioButtonLinksAsLink.Checked = customOptions.ExportLinksAsLink;

            checkBoxExportMail.Checked = customOptions.ExportMails;
            checkBoxExportNote.Checked = customOptions.ExportNote;
            checkBoxExportPoll.Checked = customOptions.ExportPoll;
            checkBoxExportProjectPlan.Checked = customOptions.ExportProjectPlan;
            checkBoxCommentsAsText.Checked = customOptions.ExportCommentsAsText;
            checkBoxCommentsAsHtml.Checked = customOptions.ExportCommentsAsHtml;
            comboBoxHtmlOrAspx.Text = customOptions.ExportLinkAsAspxOrHtmlFile;
           
            switch (customOptions.ExportDashboard)
            {
                case (ExportDashboardBehavior.DontExport):
                    radioButtonDontExport.Checked = true;
                    break;

                case (ExportDashboardBehavior.ExportVisible):
                    radioButtonViewableItems.Checked = true;
                    break;

                case (ExportDashboardBehavior.ExportSummarizedItem):
                    break;

            }

            pauseTimePicker.Text = Options.OptionExporterOptionPause;
            ResumeTimePicker.Text = Options.OptionExporterOptionResume;
            chkUseAutoPause.Checked = Options.OptionExportOptionUseAutoPauseAndResume;

            // Assigning chkUseAutoPause.Checked raises its handler only when the value changes.
            // Calling CheckAndUnchecked directly keeps the pickers' enabled state correct when the
            // value stayed the same.
            CheckAndUnchecked();

        }

        #region Wizard UI Events

        /// <summary>
        /// The layout holds four tabs: item and dashboard choices, security, attachments and
        /// versions, comment formats, and auto pause. The pause picker starts at 10:00 and the
        /// resume picker at 17:00. Only checkBoxVersions, checkBoxExportLinks,
        /// radioButtonExportAsAspxOrHtml and chkUseAutoPause are wired to handlers here.
        /// </summary>
        private void InitializeComponent()
        {
            this.CustomOptionsTab = new System.Windows.Forms.TabControl();
            this.tabPageGeneral = new System.Windows.Forms.TabPage();
            this.groupBoxExport = new System.Windows.Forms.GroupBox();
            this.LblFileNameMsg = new System.Windows.Forms.Label();
            this.comboBoxHtmlOrAspx = new System.Windows.Forms.ComboBox();
            this.radioButtonExportAsAspxOrHtml = new System.Windows.Forms.RadioButton();
            this.radioButtonLinksAsLink = new System.Windows.Forms.RadioButton();
            this.checkBoxExportProjectPlan = new System.Windows.Forms.CheckBox();
            this.checkBoxExportDatabase = new System.Windows.Forms.CheckBox();
            this.checkBoxExportAnnouncements = new System.Windows.Forms.CheckBox();
            this.checkBoxExportContainerFiles = new System.Windows.Forms.CheckBox();
            this.checkBoxExportPoll = new System.Windows.Forms.CheckBox();
            this.checkBoxExportMail = new System.Windows.Forms.CheckBox();
            this.checkBoxExportCalender = new System.Windows.Forms.CheckBox();
            this.checkBoxExportLinks = new System.Windows.Forms.CheckBox();
            this.checkBoxExportNote = new System.Windows.Forms.CheckBox();
            this.checkBoxExportFiles = new System.Windows.Forms.CheckBox();
            this.checkBoxExportDiscussions = new System.Windows.Forms.CheckBox();
            this.groupBoxDashBoard = new System.Windows.Forms.GroupBox();
            this.radioButtonViewableItems = new System.Windows.Forms.RadioButton();
            this.radioButtonDontExport = new System.Windows.Forms.RadioButton();
            this.tabPageAdvanced = new System.Windows.Forms.TabPage();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.checkBoxSeperateAttachments = new System.Windows.Forms.CheckBox();
            this.checkBoxExportSecurity = new System.Windows.Forms.CheckBox();
            this.groupBoxVersions = new System.Windows.Forms.GroupBox();
            this.checkBoxVersions = new System.Windows.Forms.CheckBox();
            this.checkBoxAttachmentsVersions = new System.Windows.Forms.CheckBox();
            this.tabPageComments = new System.Windows.Forms.TabPage();
            this.groupBoxCommentsFormat = new System.Windows.Forms.GroupBox();
            this.checkBoxCommentsAsHtml = new System.Windows.Forms.CheckBox();
            this.checkBoxCommentsAsText = new System.Windows.Forms.CheckBox();
            this.groupBoxVersionComments = new System.Windows.Forms.GroupBox();
            this.checkBoxCommentsAsMetadata = new System.Windows.Forms.CheckBox();
            this.checkBoxCommentsAsComments = new System.Windows.Forms.CheckBox();
            this.tabPage1 = new System.Windows.Forms.TabPage();
            this.groupBox5 = new System.Windows.Forms.GroupBox();
            this.label10 = new System.Windows.Forms.Label();
            this.label11 = new System.Windows.Forms.Label();
            this.ResumeTimePicker = new System.Windows.Forms.DateTimePicker();
            this.label12 = new System.Windows.Forms.Label();
            this.pauseTimePicker = new System.Windows.Forms.DateTimePicker();
            this.label13 = new System.Windows.Forms.Label();
            this.chkUseAutoPause = new System.Windows.Forms.CheckBox();
            this.CustomOptionsTab.SuspendLayout();
            this.tabPageGeneral.SuspendLayout();
            this.groupBoxExport.SuspendLayout();
            this.groupBoxDashBoard.SuspendLayout();
            this.tabPageAdvanced.SuspendLayout();
            this.groupBox1.SuspendLayout();
            this.groupBoxVersions.SuspendLayout();
            this.tabPageComments.SuspendLayout();
            this.groupBoxCommentsFormat.SuspendLayout();
            this.groupBoxVersionComments.SuspendLayout();
            this.tabPage1.SuspendLayout();
            this.groupBox5.SuspendLayout();
            this.SuspendLayout();
            // 
            // CustomOptionsTab
            // 
            this.CustomOptionsTab.Controls.Add(this.tabPageGeneral);
            this.CustomOptionsTab.Controls.Add(this.tabPageAdvanced);
            this.CustomOptionsTab.Controls.Add(this.tabPageComments);
            this.CustomOptionsTab.Controls.Add(this.tabPage1);
            this.CustomOptionsTab.Dock = System.Windows.Forms.DockStyle.Fill;
            this.CustomOptionsTab.Location = new System.Drawing.Point(0, 0);
            this.CustomOptionsTab.Name = "CustomOptionsTab";
            this.CustomOptionsTab.SelectedIndex = 0;
            this.CustomOptionsTab.Size = new System.Drawing.Size(487, 254);
            this.CustomOptionsTab.TabIndex = 0;
            // 
            // tabPageGeneral
            // 
            this.tabPageGeneral.Controls.Add(this.groupBoxExport);
            this.tabPageGeneral.Controls.Add(this.groupBoxDashBoard);
            this.tabPageGeneral.Location = new System.Drawing.Point(4, 22);
            this.tabPageGeneral.Name = "tabPageGeneral";
            this.tabPageGeneral.Padding = new System.Windows.Forms.Padding(3);
            this.tabPageGeneral.Size = new System.Drawing.Size(479, 228);
            this.tabPageGeneral.TabIndex = 0;
            this.tabPageGeneral.Text = "General";
            this.tabPageGeneral.UseVisualStyleBackColor = true;
            // 
            // groupBoxExport
            // 
            this.groupBoxExport.Controls.Add(this.LblFileNameMsg);
            this.groupBoxExport.Controls.Add(this.comboBoxHtmlOrAspx);
            this.groupBoxExport.Controls.Add(this.radioButtonExportAsAspxOrHtml);
            this.groupBoxExport.Controls.Add(this.radioButtonLinksAsLink);
            this.groupBoxExport.Controls.Add(this.checkBoxExportProjectPlan);
            this.groupBoxExport.Controls.Add(this.checkBoxExportDatabase);
            this.groupBoxExport.Controls.Add(this.checkBoxExportAnnouncements);
            this.groupBoxExport.Controls.Add(this.checkBoxExportContainerFiles);
            this.groupBoxExport.Controls.Add(this.checkBoxExportPoll);
            this.groupBoxExport.Controls.Add(this.checkBoxExportMail);
            this.groupBoxExport.Controls.Add(this.checkBoxExportCalender);
            this.groupBoxExport.Controls.Add(this.checkBoxExportLinks);
            this.groupBoxExport.Controls.Add(this.checkBoxExportNote);
            this.groupBoxExport.Controls.Add(this.checkBoxExportFiles);
            this.groupBoxExport.Controls.Add(this.checkBoxExportDiscussions);
            this.groupBoxExport.Location = new System.Drawing.Point(6, 6);
            this.groupBoxExport.Name = "groupBoxExport";
            this.groupBoxExport.Size = new System.Drawing.Size(470, 133);
            this.groupBoxExport.TabIndex = 0;
            this.groupBoxExport.TabStop = false;
            this.groupBoxExport.Text = "Items";
            // 
            // LblFileNameMsg
            // 
            this.LblFileNameMsg.AutoSize = true;
            this.LblFileNameMsg.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.LblFileNameMsg.Location = new System.Drawing.Point(99, 104);
            this.LblFileNameMsg.Name = "LblFileNameMsg";
            this.LblFileNameMsg.Size = new System.Drawing.Size(29, 15);
            this.LblFileNameMsg.TabIndex = 16;
            this.LblFileNameMsg.Text = "files";
            // 
            // comboBoxHtmlOrAspx
            // 
            this.comboBoxHtmlOrAspx.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBoxHtmlOrAspx.Enabled = false;
            this.comboBoxHtmlOrAspx.FormattingEnabled = true;
            this.comboBoxHtmlOrAspx.Items.AddRange(new object[] {
            "HTML",
            "ASPX"});
            this.comboBoxHtmlOrAspx.Location = new System.Drawing.Point(33, 103);
            this.comboBoxHtmlOrAspx.Name = "comboBoxHtmlOrAspx";
            this.comboBoxHtmlOrAspx.Size = new System.Drawing.Size(62, 21);
            this.comboBoxHtmlOrAspx.TabIndex = 15;
            // 
            // radioButtonExportAsAspxOrHtml
            // 
            this.radioButtonExportAsAspxOrHtml.AutoSize = true;
            this.radioButtonExportAsAspxOrHtml.Location = new System.Drawing.Point(13, 105);
            this.radioButtonExportAsAspxOrHtml.Name = "radioButtonExportAsAspxOrHtml";
            this.radioButtonExportAsAspxOrHtml.Size = new System.Drawing.Size(14, 13);
            this.radioButtonExportAsAspxOrHtml.TabIndex = 14;
            this.radioButtonExportAsAspxOrHtml.UseVisualStyleBackColor = true;
            this.radioButtonExportAsAspxOrHtml.CheckedChanged += new System.EventHandler(this.radioButtonExportAsAspxOrHtml_CheckedChanged);
            // 
            // radioButtonLinksAsLink
            // 
            this.radioButtonLinksAsLink.AutoSize = true;
            this.radioButtonLinksAsLink.Checked = true;
            this.radioButtonLinksAsLink.Location = new System.Drawing.Point(13, 86);
            this.radioButtonLinksAsLink.Name = "radioButtonLinksAsLink";
            this.radioButtonLinksAsLink.Size = new System.Drawing.Size(75, 17);
            this.radioButtonLinksAsLink.TabIndex = 13;
            this.radioButtonLinksAsLink.TabStop = true;
            this.radioButtonLinksAsLink.Text = "Data items";
            this.radioButtonLinksAsLink.UseVisualStyleBackColor = true;
            // 
            // checkBoxExportProjectPlan
            // 
            this.checkBoxExportProjectPlan.AutoSize = true;
            this.checkBoxExportProjectPlan.Checked = true;
            this.checkBoxExportProjectPlan.CheckState = System.Windows.Forms.CheckState.Checked;
            this.checkBoxExportProjectPlan.Location = new System.Drawing.Point(344, 63);
            this.checkBoxExportProjectPlan.Name = "checkBoxExportProjectPlan";
            this.checkBoxExportProjectPlan.Size = new System.Drawing.Size(121, 17);
            this.checkBoxExportProjectPlan.TabIndex = 10;
            this.checkBoxExportProjectPlan.Text = "Export Project Plans";
            this.checkBoxExportProjectPlan.UseVisualStyleBackColor = true;
            // 
            // checkBoxExportDatabase
            // 
            this.checkBoxExportDatabase.AutoSize = true;
            this.checkBoxExportDatabase.Checked = true;
            this.checkBoxExportDatabase.CheckState = System.Windows.Forms.CheckState.Checked;
            this.checkBoxExportDatabase.Location = new System.Drawing.Point(344, 40);
            this.checkBoxExportDatabase.Name = "checkBoxExportDatabase";
            this.checkBoxExportDatabase.Size = new System.Drawing.Size(110, 17);
            this.checkBoxExportDatabase.TabIndex = 9;
            this.checkBoxExportDatabase.Text = "Export Databases";
            this.checkBoxExportDatabase.UseVisualStyleBackColor = true;
            // 
            // checkBoxExportAnnouncements
            // 
            this.checkBoxExportAnnouncements.AutoSize = true;
            this.checkBoxExportAnnouncements.Checked = true;
            this.checkBoxExportAnnouncements.CheckState = System.Windows.Forms.CheckState.Checked;
            this.checkBoxExportAnnouncements.Location = new System.Drawing.Point(179, 86);
            this.checkBoxExportAnnouncements.Name = "checkBoxExportAnnouncements";
            this.checkBoxExportAnnouncements.Size = new System.Drawing.Size(255, 17);
            this.checkBoxExportAnnouncements.TabIndex = 7;
            this.checkBoxExportAnnouncements.Text = "Export Announcements (eRoom 7 or above only)";
            this.checkBoxExportAnnouncements.UseVisualStyleBackColor = true;
            // 
            // checkBoxExportContainerFiles
            // 
            this.checkBoxExportContainerFiles.AutoSize = true;
            this.checkBoxExportContainerFiles.Checked = true;
            this.checkBoxExportContainerFiles.CheckState = System.Windows.Forms.CheckState.Checked;
            this.checkBoxExportContainerFiles.Location = new System.Drawing.Point(179, 109);
            this.checkBoxExportContainerFiles.Name = "checkBoxExportContainerFiles";
            this.checkBoxExportContainerFiles.Size = new System.Drawing.Size(159, 17);
            this.checkBoxExportContainerFiles.TabIndex = 11;
            this.checkBoxExportContainerFiles.Text = "Export files within containers";
            this.checkBoxExportContainerFiles.UseVisualStyleBackColor = true;
            // 
            // checkBoxExportPoll
            // 
            this.checkBoxExportPoll.AutoSize = true;
            this.checkBoxExportPoll.Checked = true;
            this.checkBoxExportPoll.CheckState = System.Windows.Forms.CheckState.Checked;
            this.checkBoxExportPoll.Location = new System.Drawing.Point(179, 63);
            this.checkBoxExportPoll.Name = "checkBoxExportPoll";
            this.checkBoxExportPoll.Size = new System.Drawing.Size(81, 17);
            this.checkBoxExportPoll.TabIndex = 6;
            this.checkBoxExportPoll.Text = "Export Polls";
            this.checkBoxExportPoll.UseVisualStyleBackColor = true;
            // 
            // checkBoxExportMail
            // 
            this.checkBoxExportMail.AutoSize = true;
            this.checkBoxExportMail.Checked = true;
            this.checkBoxExportMail.CheckState = System.Windows.Forms.CheckState.Checked;
            this.checkBoxExportMail.Location = new System.Drawing.Point(13, 40);
            this.checkBoxExportMail.Name = "checkBoxExportMail";
            this.checkBoxExportMail.Size = new System.Drawing.Size(106, 17);
            this.checkBoxExportMail.TabIndex = 1;
            this.checkBoxExportMail.Text = "Export Mail Items";
            this.checkBoxExportMail.UseVisualStyleBackColor = true;
            // 
            // checkBoxExportCalender
            // 
            this.checkBoxExportCalender.AutoSize = true;
            this.checkBoxExportCalender.Checked = true;
            this.checkBoxExportCalender.CheckState = System.Windows.Forms.CheckState.Checked;
            this.checkBoxExportCalender.Location = new System.Drawing.Point(344, 17);
            this.checkBoxExportCalender.Name = "checkBoxExportCalender";
            this.checkBoxExportCalender.Size = new System.Drawing.Size(106, 17);
            this.checkBoxExportCalender.TabIndex = 8;
            this.checkBoxExportCalender.Text = "Export Calendars";
            this.checkBoxExportCalender.UseVisualStyleBackColor = true;
            // 
            // checkBoxExportLinks
            // 
            this.checkBoxExportLinks.AutoSize = true;
            this.checkBoxExportLinks.Checked = true;
            this.checkBoxExportLinks.CheckState = System.Windows.Forms.CheckState.Checked;
            this.checkBoxExportLinks.Location = new System.Drawing.Point(13, 63);
            this.checkBoxExportLinks.Name = "checkBoxExportLinks";
            this.checkBoxExportLinks.Size = new System.Drawing.Size(98, 17);
            this.checkBoxExportLinks.TabIndex = 2;
            this.checkBoxExportLinks.Text = "Export Links as";
            this.checkBoxExportLinks.UseVisualStyleBackColor = true;
            this.checkBoxExportLinks.CheckedChanged += new System.EventHandler(this.checkBoxExportLinks_CheckedChanged);
            // 
            // checkBoxExportNote
            // 
            this.checkBoxExportNote.AutoSize = true;
            this.checkBoxExportNote.Checked = true;
            this.checkBoxExportNote.CheckState = System.Windows.Forms.CheckState.Checked;
            this.checkBoxExportNote.Location = new System.Drawing.Point(179, 17);
            this.checkBoxExportNote.Name = "checkBoxExportNote";
            this.checkBoxExportNote.Size = new System.Drawing.Size(87, 17);
            this.checkBoxExportNote.TabIndex = 4;
            this.checkBoxExportNote.Text = "Export Notes";
            this.checkBoxExportNote.UseVisualStyleBackColor = true;
            // 
            // checkBoxExportFiles
            // 
            this.checkBoxExportFiles.AutoSize = true;
            this.checkBoxExportFiles.Checked = true;
            this.checkBoxExportFiles.CheckState = System.Windows.Forms.CheckState.Checked;
            this.checkBoxExportFiles.Location = new System.Drawing.Point(13, 17);
            this.checkBoxExportFiles.Name = "checkBoxExportFiles";
            this.checkBoxExportFiles.Size = new System.Drawing.Size(80, 17);
            this.checkBoxExportFiles.TabIndex = 0;
            this.checkBoxExportFiles.Text = "Export Files";
            this.checkBoxExportFiles.UseVisualStyleBackColor = true;
            // 
            // checkBoxExportDiscussions
            // 
            this.checkBoxExportDiscussions.AutoSize = true;
            this.checkBoxExportDiscussions.Checked = true;
            this.checkBoxExportDiscussions.CheckState = System.Windows.Forms.CheckState.Checked;
            this.checkBoxExportDiscussions.Location = new System.Drawing.Point(179, 40);
            this.checkBoxExportDiscussions.Name = "checkBoxExportDiscussions";
            this.checkBoxExportDiscussions.Size = new System.Drawing.Size(115, 17);
            this.checkBoxExportDiscussions.TabIndex = 5;
            this.checkBoxExportDiscussions.Text = "Export Discussions";
            this.checkBoxExportDiscussions.UseVisualStyleBackColor = true;
            // 
            // groupBoxDashBoard
            // 
            this.groupBoxDashBoard.Controls.Add(this.radioButtonViewableItems);
            this.groupBoxDashBoard.Controls.Add(this.radioButtonDontExport);
            this.groupBoxDashBoard.Location = new System.Drawing.Point(6, 145);
            this.groupBoxDashBoard.Name = "groupBoxDashBoard";
            this.groupBoxDashBoard.Size = new System.Drawing.Size(470, 72);
            this.groupBoxDashBoard.TabIndex = 1;
            this.groupBoxDashBoard.TabStop = false;
            this.groupBoxDashBoard.Text = "Dashboards";
            // 
            // radioButtonViewableItems
            // 
            this.radioButtonViewableItems.AutoSize = true;
            this.radioButtonViewableItems.Checked = true;
            this.radioButtonViewableItems.Location = new System.Drawing.Point(13, 43);
            this.radioButtonViewableItems.Name = "radioButtonViewableItems";
            this.radioButtonViewableItems.Size = new System.Drawing.Size(149, 17);
            this.radioButtonViewableItems.TabIndex = 1;
            this.radioButtonViewableItems.TabStop = true;
            this.radioButtonViewableItems.Text = "Export only viewable items";
            this.radioButtonViewableItems.UseVisualStyleBackColor = true;
            // 
            // radioButtonDontExport
            // 
            this.radioButtonDontExport.AutoSize = true;
            this.radioButtonDontExport.Location = new System.Drawing.Point(13, 20);
            this.radioButtonDontExport.Name = "radioButtonDontExport";
            this.radioButtonDontExport.Size = new System.Drawing.Size(82, 17);
            this.radioButtonDontExport.TabIndex = 0;
            this.radioButtonDontExport.Text = "Don\'t export";
            this.radioButtonDontExport.UseVisualStyleBackColor = true;
            // 
            // tabPageAdvanced
            // 
            this.tabPageAdvanced.Controls.Add(this.groupBox1);
            this.tabPageAdvanced.Controls.Add(this.groupBoxVersions);
            this.tabPageAdvanced.Location = new System.Drawing.Point(4, 22);
            this.tabPageAdvanced.Name = "tabPageAdvanced";
            this.tabPageAdvanced.Padding = new System.Windows.Forms.Padding(3);
            this.tabPageAdvanced.Size = new System.Drawing.Size(479, 228);
            this.tabPageAdvanced.TabIndex = 1;
            this.tabPageAdvanced.Text = "Advanced";
            this.tabPageAdvanced.UseVisualStyleBackColor = true;
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.checkBoxSeperateAttachments);
            this.groupBox1.Controls.Add(this.checkBoxExportSecurity);
            this.groupBox1.Location = new System.Drawing.Point(3, 3);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(470, 90);
            this.groupBox1.TabIndex = 3;
            this.groupBox1.TabStop = false;
            // 
            // checkBoxSeperateAttachments
            // 
            this.checkBoxSeperateAttachments.CheckAlign = System.Drawing.ContentAlignment.TopLeft;
            this.checkBoxSeperateAttachments.Location = new System.Drawing.Point(7, 42);
            this.checkBoxSeperateAttachments.Name = "checkBoxSeperateAttachments";
            this.checkBoxSeperateAttachments.Size = new System.Drawing.Size(455, 47);
            this.checkBoxSeperateAttachments.TabIndex = 1;
            this.checkBoxSeperateAttachments.Text = "Export attachments as separate items.\r\nWhen checked, each item will have a folder" +
                " that will contain all its attachments. Otherwise, only attachments of file type" +
                " will be exported.\r\n";
            this.checkBoxSeperateAttachments.UseVisualStyleBackColor = true;
            // 
            // checkBoxExportSecurity
            // 
            this.checkBoxExportSecurity.AutoSize = true;
            this.checkBoxExportSecurity.Checked = true;
            this.checkBoxExportSecurity.CheckState = System.Windows.Forms.CheckState.Checked;
            this.checkBoxExportSecurity.Location = new System.Drawing.Point(7, 19);
            this.checkBoxExportSecurity.Name = "checkBoxExportSecurity";
            this.checkBoxExportSecurity.Size = new System.Drawing.Size(97, 17);
            this.checkBoxExportSecurity.TabIndex = 0;
            this.checkBoxExportSecurity.Text = "Export Security";
            this.checkBoxExportSecurity.UseVisualStyleBackColor = true;
            // 
            // groupBoxVersions
            // 
            this.groupBoxVersions.Controls.Add(this.checkBoxVersions);
            this.groupBoxVersions.Controls.Add(this.checkBoxAttachmentsVersions);
            this.groupBoxVersions.Location = new System.Drawing.Point(3, 92);
            this.groupBoxVersions.Name = "groupBoxVersions";
            this.groupBoxVersions.Size = new System.Drawing.Size(470, 67);
            this.groupBoxVersions.TabIndex = 2;
            this.groupBoxVersions.TabStop = false;
            this.groupBoxVersions.Text = "Versions";
            // 
            // checkBoxVersions
            // 
            this.checkBoxVersions.AutoSize = true;
            this.checkBoxVersions.Checked = true;
            this.checkBoxVersions.CheckState = System.Windows.Forms.CheckState.Checked;
            this.checkBoxVersions.Location = new System.Drawing.Point(13, 19);
            this.checkBoxVersions.Name = "checkBoxVersions";
            this.checkBoxVersions.Size = new System.Drawing.Size(304, 17);
            this.checkBoxVersions.TabIndex = 0;
            this.checkBoxVersions.Text = "Export versions (otherwise, only current version is exported)";
            this.checkBoxVersions.CheckedChanged += new System.EventHandler(this.checkBoxVersions_CheckedChanged);
            // 
            // checkBoxAttachmentsVersions
            // 
            this.checkBoxAttachmentsVersions.AutoSize = true;
            this.checkBoxAttachmentsVersions.Location = new System.Drawing.Point(27, 42);
            this.checkBoxAttachmentsVersions.Name = "checkBoxAttachmentsVersions";
            this.checkBoxAttachmentsVersions.Size = new System.Drawing.Size(365, 17);
            this.checkBoxAttachmentsVersions.TabIndex = 1;
            this.checkBoxAttachmentsVersions.Text = "Export attachments versions (otherwise, only current version is exported)";
            // 
            // tabPageComments
            // 
            this.tabPageComments.Controls.Add(this.groupBoxCommentsFormat);
            this.tabPageComments.Controls.Add(this.groupBoxVersionComments);
            this.tabPageComments.Location = new System.Drawing.Point(4, 22);
            this.tabPageComments.Name = "tabPageComments";
            this.tabPageComments.Padding = new System.Windows.Forms.Padding(3);
            this.tabPageComments.Size = new System.Drawing.Size(479, 228);
            this.tabPageComments.TabIndex = 2;
            this.tabPageComments.Text = "Comments";
            this.tabPageComments.UseVisualStyleBackColor = true;
            // 
            // groupBoxCommentsFormat
            // 
            this.groupBoxCommentsFormat.Controls.Add(this.checkBoxCommentsAsHtml);
            this.groupBoxCommentsFormat.Controls.Add(this.checkBoxCommentsAsText);
            this.groupBoxCommentsFormat.Location = new System.Drawing.Point(6, 81);
            this.groupBoxCommentsFormat.Name = "groupBoxCommentsFormat";
            this.groupBoxCommentsFormat.Size = new System.Drawing.Size(467, 69);
            this.groupBoxCommentsFormat.TabIndex = 5;
            this.groupBoxCommentsFormat.TabStop = false;
            this.groupBoxCommentsFormat.Text = "Comments Format";
            // 
            // checkBoxCommentsAsHtml
            // 
            this.checkBoxCommentsAsHtml.AutoSize = true;
            this.checkBoxCommentsAsHtml.Checked = true;
            this.checkBoxCommentsAsHtml.CheckState = System.Windows.Forms.CheckState.Checked;
            this.checkBoxCommentsAsHtml.Location = new System.Drawing.Point(13, 43);
            this.checkBoxCommentsAsHtml.Name = "checkBoxCommentsAsHtml";
            this.checkBoxCommentsAsHtml.Size = new System.Drawing.Size(145, 17);
            this.checkBoxCommentsAsHtml.TabIndex = 1;
            this.checkBoxCommentsAsHtml.Text = "Export comments as Html";
            // 
            // checkBoxCommentsAsText
            // 
            this.checkBoxCommentsAsText.AutoSize = true;
            this.checkBoxCommentsAsText.Location = new System.Drawing.Point(13, 20);
            this.checkBoxCommentsAsText.Name = "checkBoxCommentsAsText";
            this.checkBoxCommentsAsText.Size = new System.Drawing.Size(145, 17);
            this.checkBoxCommentsAsText.TabIndex = 0;
            this.checkBoxCommentsAsText.Text = "Export comments as Text";
            // 
            // groupBoxVersionComments
            // 
            this.groupBoxVersionComments.Controls.Add(this.checkBoxCommentsAsMetadata);
            this.groupBoxVersionComments.Controls.Add(this.checkBoxCommentsAsComments);
            this.groupBoxVersionComments.Location = new System.Drawing.Point(6, 6);
            this.groupBoxVersionComments.Name = "groupBoxVersionComments";
            this.groupBoxVersionComments.Size = new System.Drawing.Size(467, 69);
            this.groupBoxVersionComments.TabIndex = 4;
            this.groupBoxVersionComments.TabStop = false;
            this.groupBoxVersionComments.Text = "Version Comments";
            // 
            // checkBoxCommentsAsMetadata
            // 
            this.checkBoxCommentsAsMetadata.AutoSize = true;
            this.checkBoxCommentsAsMetadata.Checked = true;
            this.checkBoxCommentsAsMetadata.CheckState = System.Windows.Forms.CheckState.Checked;
            this.checkBoxCommentsAsMetadata.Location = new System.Drawing.Point(13, 43);
            this.checkBoxCommentsAsMetadata.Name = "checkBoxCommentsAsMetadata";
            this.checkBoxCommentsAsMetadata.Size = new System.Drawing.Size(117, 17);
            this.checkBoxCommentsAsMetadata.TabIndex = 1;
            this.checkBoxCommentsAsMetadata.Text = "Export as metadata";
            // 
            // checkBoxCommentsAsComments
            // 
            this.checkBoxCommentsAsComments.AutoSize = true;
            this.checkBoxCommentsAsComments.Location = new System.Drawing.Point(13, 20);
            this.checkBoxCommentsAsComments.Name = "checkBoxCommentsAsComments";
            this.checkBoxCommentsAsComments.Size = new System.Drawing.Size(158, 17);
            this.checkBoxCommentsAsComments.TabIndex = 0;
            this.checkBoxCommentsAsComments.Text = "Export as version comments";
            // 
            // tabPage1
            // 
            this.tabPage1.Controls.Add(this.groupBox5);
            this.tabPage1.Location = new System.Drawing.Point(4, 22);
            this.tabPage1.Name = "tabPage1";
            this.tabPage1.Padding = new System.Windows.Forms.Padding(3);
            this.tabPage1.Size = new System.Drawing.Size(479, 228);
            this.tabPage1.TabIndex = 3;
            this.tabPage1.Text = "Actions";
            this.tabPage1.UseVisualStyleBackColor = true;
            // 
            // groupBox5
            // 
            this.groupBox5.Controls.Add(this.label10);
            this.groupBox5.Controls.Add(this.label11);
            this.groupBox5.Controls.Add(this.ResumeTimePicker);
            this.groupBox5.Controls.Add(this.label12);
            this.groupBox5.Controls.Add(this.pauseTimePicker);
            this.groupBox5.Controls.Add(this.label13);
            this.groupBox5.Controls.Add(this.chkUseAutoPause);
            this.groupBox5.Location = new System.Drawing.Point(3, 2);
            this.groupBox5.Name = "groupBox5";
            this.groupBox5.Size = new System.Drawing.Size(473, 114);
            this.groupBox5.TabIndex = 10;
            this.groupBox5.TabStop = false;
            this.groupBox5.Text = "Auto Pause";
            // 
            // label10
            // 
            this.label10.AutoSize = true;
            this.label10.Location = new System.Drawing.Point(272, 63);
            this.label10.Name = "label10";
            this.label10.Size = new System.Drawing.Size(112, 13);
            this.label10.TabIndex = 6;
            this.label10.Text = "(24 Hour Time Format)";
            // 
            // label11
            // 
            this.label11.AutoSize = true;
            this.label11.Location = new System.Drawing.Point(272, 37);
            this.label11.Name = "label11";
            this.label11.Size = new System.Drawing.Size(112, 13);
            this.label11.TabIndex = 6;
            this.label11.Text = "(24 Hour Time Format)";
            // 
            // ResumeTimePicker
            // 
            this.ResumeTimePicker.CustomFormat = "HH:mm";
            this.ResumeTimePicker.Format = System.Windows.Forms.DateTimePickerFormat.Custom;
            this.ResumeTimePicker.Location = new System.Drawing.Point(194, 59);
            this.ResumeTimePicker.Name = "ResumeTimePicker";
            this.ResumeTimePicker.ShowUpDown = true;
            this.ResumeTimePicker.Size = new System.Drawing.Size(69, 20);
            this.ResumeTimePicker.TabIndex = 5;
            this.ResumeTimePicker.Value = new System.DateTime(2023, 2, 21, 17, 0, 0, 0);
            // 
            // label12
            // 
            this.label12.AutoSize = true;
            this.label12.Location = new System.Drawing.Point(30, 62);
            this.label12.Name = "label12";
            this.label12.Size = new System.Drawing.Size(142, 13);
            this.label12.TabIndex = 4;
            this.label12.Text = "Resume export everyday at :";
            // 
            // pauseTimePicker
            // 
            this.pauseTimePicker.CustomFormat = "HH:mm";
            this.pauseTimePicker.Format = System.Windows.Forms.DateTimePickerFormat.Custom;
            this.pauseTimePicker.Location = new System.Drawing.Point(194, 34);
            this.pauseTimePicker.Name = "pauseTimePicker";
            this.pauseTimePicker.ShowUpDown = true;
            this.pauseTimePicker.Size = new System.Drawing.Size(69, 20);
            this.pauseTimePicker.TabIndex = 4;
            this.pauseTimePicker.Value = new System.DateTime(2022, 4, 12, 10, 0, 0, 0);
            // 
            // label13
            // 
            this.label13.AutoSize = true;
            this.label13.Location = new System.Drawing.Point(30, 39);
            this.label13.Name = "label13";
            this.label13.Size = new System.Drawing.Size(133, 13);
            this.label13.TabIndex = 3;
            this.label13.Text = "Pause export everyday at :";
            // 
            // chkUseAutoPause
            // 
            this.chkUseAutoPause.AutoSize = true;
            this.chkUseAutoPause.Checked = true;
            this.chkUseAutoPause.CheckState = System.Windows.Forms.CheckState.Checked;
            this.chkUseAutoPause.Location = new System.Drawing.Point(8, 19);
            this.chkUseAutoPause.Name = "chkUseAutoPause";
            this.chkUseAutoPause.Size = new System.Drawing.Size(103, 17);
            this.chkUseAutoPause.TabIndex = 0;
            this.chkUseAutoPause.Text = "Use Auto Pause";
            this.chkUseAutoPause.UseVisualStyleBackColor = true;
            this.chkUseAutoPause.CheckedChanged += new System.EventHandler(this.chkUseAutoPause_CheckedChanged);
            // 
            // WizardPanelCustomOptions
            // 
            this.ClientSize = new System.Drawing.Size(487, 254);
            this.Controls.Add(this.CustomOptionsTab);
            this.Name = "WizardPanelCustomOptions";
            this.CustomOptionsTab.ResumeLayout(false);
            this.tabPageGeneral.ResumeLayout(false);
            this.groupBoxExport.ResumeLayout(false);
            this.groupBoxExport.PerformLayout();
            this.groupBoxDashBoard.ResumeLayout(false);
            this.groupBoxDashBoard.PerformLayout();
            this.tabPageAdvanced.ResumeLayout(false);
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.groupBoxVersions.ResumeLayout(false);
            this.groupBoxVersions.PerformLayout();
            this.tabPageComments.ResumeLayout(false);
            this.groupBoxCommentsFormat.ResumeLayout(false);
            this.groupBoxCommentsFormat.PerformLayout();
            this.groupBoxVersionComments.ResumeLayout(false);
            this.groupBoxVersionComments.PerformLayout();
            this.tabPage1.ResumeLayout(false);
            this.groupBox5.ResumeLayout(false);
            this.groupBox5.PerformLayout();
            this.ResumeLayout(false);

        }

        private void checkBoxVersions_CheckedChanged(object sender, System.EventArgs e)
        {
            // Turning versions off also disables attachment versions and clears that box, so the
            // pair is collected as unchecked. Turning versions back on only re-enables the box and
            // does not re-check it.
            checkBoxAttachmentsVersions.Enabled = checkBoxVersions.Checked;
            if (!checkBoxAttachmentsVersions.Enabled)
            {
                checkBoxAttachmentsVersions.Checked = false;
            }
        }

        #endregion

        private void checkBoxExportLinks_CheckedChanged(object sender, EventArgs e)
        {
            // Enabling restores the radio buttons and the label but not the combo box. Its Enabled
            // state follows radioButtonExportAsAspxOrHtml_CheckedChanged, which runs only when
            // that radio button's state changes.
            if (checkBoxExportLinks.Checked)
            {
                radioButtonExportAsAspxOrHtml.Enabled = true;
                radioButtonLinksAsLink.Enabled = true;                
                LblFileNameMsg.Enabled = true;
            }
            else
            {
                // Disabling the radio buttons does not change which one is checked, so
                // GetExportParams still reports that choice next to ExportLinks = false.
                radioButtonExportAsAspxOrHtml.Enabled = false;
                radioButtonLinksAsLink.Enabled = false;
                comboBoxHtmlOrAspx.Enabled = false;
                LblFileNameMsg.Enabled = false;
            }
        }

        private void radioButtonExportAsAspxOrHtml_CheckedChanged(object sender, EventArgs e)
        {
            // The file-type list can be used only while the HTML/ASPX file option is the selected
            // link format.
            comboBoxHtmlOrAspx.Enabled = radioButtonExportAsAspxOrHtml.Checked;
        }

        private void chkUseAutoPause_CheckedChanged(object sender, EventArgs e)
        {
            // Shares the enable logic with SetExportParams, which calls it directly after applying
            // options.
            CheckAndUnchecked();
        }

        private void CheckAndUnchecked()
        {
            // Both pickers are enabled first and then disabled only when auto pause is off. For
            // example, unchecked gives both pickers disabled, and checked gives both enabled.
            pauseTimePicker.Enabled = true;
            ResumeTimePicker.Enabled = true;
            if (!chkUseAutoPause.Checked)
            {
                pauseTimePicker.Enabled = false;
                ResumeTimePicker.Enabled = false;
            }
        }

    }
}// END NAMESPACE
