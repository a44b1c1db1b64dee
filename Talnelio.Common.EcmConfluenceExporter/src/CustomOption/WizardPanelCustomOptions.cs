/*
 * Code-behind for the Confluence options panel: it fills the two combo boxes, loads saved options
 * into the controls, reads the controls back into a CustomOptions object, and saves that object as
 * XML once validation passes. The same file path under LocalApplicationData is read by
 * LoadCustomOptions and written by IsValid. The auto pause settings are read from and written to
 * Options members, not to CustomOptions. The combo boxes must be filled before SetExportParams
 * runs, because it selects items by index. The event handlers enable or disable dependent controls
 * as checkboxes and the library selection change.
 */
using System;
using System.IO;
using System.Windows.Forms;
using System.Xml.Serialization;
using Talnelio.Common.EcmExporter.MessageBoxes;
using Talnelio.Common.EcmExporterWizard;
using System.Collections.Generic;
namespace Talnelio.Common.EcmConfluenceExporter.CustomOption
{
    public partial class WizardPanelCustomOptions : CustomOptionsWizardPanel
    {
        // Constructor
        public WizardPanelCustomOptions() : this(null)
        {
        }

        //Constructor
        public WizardPanelCustomOptions(CustomOptions options)
        {
            this.InitializeComponent();
            // The item order matters: GetLibraryTypeValueIndex maps Wiki Page to 0, Modern Page to
            // 1 and Enterprise Wiki Page to 2, so reordering this list means changing that switch
            // too.
            LibraryTypeValue[] items = new List<LibraryTypeValue>{ new LibraryTypeValue() { LibraryName = "Wiki Page", Type = LibraryType.WikiPageLibrary }, new LibraryTypeValue() { LibraryName = "Modern Page", Type = LibraryType.ModernPageLibrary}, new LibraryTypeValue() { LibraryName = "Enterprise Wiki Page", Type = LibraryType.EnterpriseWikiLibrary} }.ToArray();
            // Index 0 is Content and index 1 is Link, matching GetIncludeMacroContentType.
            IncludeMacroTypeValue[] typeValues = new IncludeMacroTypeValue[2] { new IncludeMacroTypeValue() { Name = "Content", Type = IncludeMacroContentType.Content }, new IncludeMacroTypeValue() { Name = "Link", Type = IncludeMacroContentType.Link } };
            // DisplayMember names the property of each item object whose value the combo box
            // shows.
            cmbExportedLibraryList.DisplayMember = "LibraryName";
            cmbExportedLibraryList.Items.AddRange(items);
            comboBoxExportIncludeType.DisplayMember = "Name";
            comboBoxExportIncludeType.Items.AddRange(typeValues);
            // With no options passed in, the settings come from the saved XML file; otherwise the
            // given object is applied.
            if (options == null)
                LoadCustomOptions();
            else this.SetExportParams(options);
            // If no file was loaded, nothing is selected, so the null check leaves the target
            // checkbox disabled as the designer set it.
            if (((LibraryTypeValue)cmbExportedLibraryList.SelectedItem) != null && ((LibraryTypeValue)cmbExportedLibraryList.SelectedItem).Type == LibraryType.ModernPageLibrary)
            {
                checkBoxIsTargetOnPremise.Enabled = true;
            }

        }

        //Loads Custom Options
        private void LoadCustomOptions()
        {
            CustomOptions customOptions = null;
            try
            {
                // The path is LocalApplicationData, then the branding company name folder, then
                // ConfluenceOptions.xml; IsValid writes to the same path.
                var xmlFile = Path.Combine(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), Branding.Branding.CompanyName), "ConfluenceOptions.xml");
                // With no file, the controls keep their designer defaults and both combo boxes
                // have no selection.
                if (File.Exists(xmlFile))
                {

                    var serializer = new XmlSerializer(typeof(CustomOptions));
                    using (var fileStream = new FileStream(xmlFile, FileMode.Open))
                    {
                        customOptions = (CustomOptions)serializer.Deserialize(fileStream);
                        this.SetExportParams(customOptions);
                        fileStream.Close();
                    }
                    textBoxAdditionalRoots.Lines = customOptions.AdditionalRootFolders.ToArray();
                }
                // The auto pause values come from Options, so they are applied whether or not the
                // XML file exists.
                pauseTimePicker.Text = Options.OptionExporterOptionPause;
                ResumeTimePicker.Text = Options.OptionExporterOptionResume;
                chkUseAutoPause.Checked = Options.OptionExportOptionUseAutoPauseAndResume;
            }
            catch (Exception e)
            {
                // Any failure, such as unreadable XML, is only logged, and the controls keep
                // whatever values were set before it.
                Log.WriteLine(this, "Confluence CustomOptions", e);
            }
        }


        //Returns export parameters
        public override object GetExportParams()
        {
            // A new object is built from the current control state on each call.
            var customOption = new CustomOptions();
            customOption.ExportBlog = this.chkExportBlogs.Checked; 
            customOption.ExportPage = this.chkExportPage.Checked;
            customOption.ExportAttachments = this.chkExportAttachments.Checked;
            customOption.ExportBookMarks = this.chkExportBookMarks.Checked;
            customOption.ExportComments =  this.chkExportComment.Checked;
            customOption.ExportVersions = this.chkExportVersions.Checked;
            customOption.ExportAttachmentsAsItems = this.checkBoxSeperateAttachments.Checked;
            customOption.ExportSecurity = this.chkExportSecurity.Checked;
            customOption.ExportPersonalSpaces = this.chkExportPersonalSpaces.Checked;
            customOption.ExportCrossSpaceAttachments = this.checkBoxCrossSpaceAttachments.Checked;
            customOption.ExportEmails = this.chkExportEmails.Checked;
            customOption.ExportIncludeMacro = this.checkBoxExportIncludeMacroContent.Checked;
            // These three assignments write straight to Options, so every call also stores the
            // auto pause times, as HH:mm text such as "10:00".
            Options.OptionExporterOptionPause = this.pauseTimePicker.Text;
            Options.OptionExporterOptionResume = this.ResumeTimePicker.Text;
            Options.OptionExportOptionUseAutoPauseAndResume = this.chkUseAutoPause.Checked;
            customOption.IsTargetOnpremise = this.checkBoxIsTargetOnPremise.Checked;

            // If nothing is selected, ExportIncludeMacroContentType keeps the default value of
            // CustomOptions.
            if(comboBoxExportIncludeType.SelectedItem!=null)
            {
                IncludeMacroTypeValue typeValue = comboBoxExportIncludeType.SelectedItem as IncludeMacroTypeValue;
                if(typeValue!=null)
                {
                    customOption.ExportIncludeMacroContentType = typeValue.Type;
                }
            }

            // The same applies here: with no selection, ExportedWikiPageLibraryList keeps its
            // default.
            if (cmbExportedLibraryList.SelectedItem != null)
            {
                LibraryTypeValue libraryType = cmbExportedLibraryList.SelectedItem as LibraryTypeValue;
                if (libraryType != null)
                {
                    customOption.ExportedWikiPageLibraryList = libraryType.Type;
                    if (this.checkBoxIsTargetOnPremise.Enabled)
                    {
                        customOption.IsTargetOnpremise = this.checkBoxIsTargetOnPremise.Checked;
                    }
                }
            }
            // If the number of versions can't be read, default to zero.
            if (customOption.ExportVersions)
            {
                try
                {
                    // int.Parse throws on text like "abc" or on values outside the int range, and
                    // the catch then resets the box to "0". A negative value like "-3" parses
                    // here; IsValid rejects negatives before it calls this method.
                    customOption.MaxNosOfVersions = int.Parse(this.txtMaxNosOfVersions.Text);
                }
                catch
                {
                    this.txtMaxNosOfVersions.Text = @"0";
                    customOption.MaxNosOfVersions = 0;
                }
            }
            else
            {
                // When versions are off, the count is 0 whatever the text box holds.
                customOption.MaxNosOfVersions = 0;
            }

            // Each text line becomes one entry, blank lines included; for example, "A", an empty
            // line and "B" give three entries.
            customOption.AdditionalRootFolders = new System.Collections.Generic.List<string>(textBoxAdditionalRoots.Lines);

            return customOption;
        }

        //SET EXPORT PARAMS
        public override void SetExportParams(object options)
        {
            // Null or any other type is ignored and leaves the controls unchanged.
            var customOptions = options as CustomOptions;
            if (customOptions == null) return;

            // Changing Checked raises CheckedChanged, so the version text box and its labels
            // follow this value.
            this.chkExportVersions.Checked = customOptions.ExportVersions;
            this.txtMaxNosOfVersions.Text = @customOptions.MaxNosOfVersions.ToString();
            this.chkExportSecurity.Checked = customOptions.ExportSecurity;
            // This must come before the cross-space assignment at 731, because the attachments
            // handler clears the cross-space checkbox whenever the attachments value changes.
            this.chkExportAttachments.Checked = customOptions.ExportAttachments;
            this.chkExportBlogs.Checked = customOptions.ExportBlog;
            this.chkExportComment.Checked = customOptions.ExportComments;
            this.chkExportBookMarks.Checked = customOptions.ExportBookMarks;
            this.chkExportPage.Checked = customOptions.ExportPage;           
            this.checkBoxSeperateAttachments.Checked = customOptions.ExportAttachmentsAsItems;
            this.checkBoxCrossSpaceAttachments.Checked = customOptions.ExportCrossSpaceAttachments;
            this.chkExportPersonalSpaces.Checked = customOptions.ExportPersonalSpaces;
            this.chkExportEmails.Checked = customOptions.ExportEmails;
            // A new index raises SelectedIndexChanged, which enables or disables the target
            // checkbox.
            this.cmbExportedLibraryList.SelectedIndex = GetLibraryTypeValueIndex(customOptions.ExportedWikiPageLibraryList);
            this.checkBoxExportIncludeMacroContent.Checked = customOptions.ExportIncludeMacro;
            this.comboBoxExportIncludeType.SelectedIndex = GetIncludeMacroContentType(customOptions.ExportIncludeMacroContentType);
            this.textBoxAdditionalRoots.Lines = customOptions.AdditionalRootFolders.ToArray();
            this.pauseTimePicker.Text = Options.OptionExporterOptionPause;
            this.ResumeTimePicker.Text = Options.OptionExporterOptionResume;
            this.chkUseAutoPause.Checked = Options.OptionExportOptionUseAutoPauseAndResume;
            // This is called directly because setting Checked to the value it already has raises
            // no event, so the pickers could otherwise keep the wrong enabled state.
            CheckAndUnchecked();
        }

        //Returns include content type(link/content)
        private int GetIncludeMacroContentType(IncludeMacroContentType type)
        {
            // Content maps to 0 and Link to 1; any other value falls back to Content.
            switch (type)
            {
                case IncludeMacroContentType.Content:
                    {
                        return 0;
                    }
                case IncludeMacroContentType.Link:
                    {
                        return 1;
                    }
                default: { return 0; }
            }
        }

        //Returns Index of library(Wiki,Modern)
        private int GetLibraryTypeValueIndex(LibraryType exportedWikiPageLibraryList)
        {
            // For example, ModernPageLibrary gives 1, which selects "Modern Page"; an unlisted
            // value selects Wiki Page.
            switch (exportedWikiPageLibraryList)
            {
                case LibraryType.WikiPageLibrary:
                    {
                        return 0;
                    }
                case LibraryType.ModernPageLibrary:
                    {
                        return 1;
                    }
                case LibraryType.EnterpriseWikiLibrary:
                    {
                        return 2;
                    }
                default:
                    {
                        return 0;
                    }
            }
        }

        /// <summary>
        /// No work is done when the panel starts.
        /// </summary>
        public override void Start()
        {
        }

        //Checks validation of max no of version
        public override bool IsValid()
        {
            // The count is checked only when versions are exported; otherwise the text is forced
            // to "0".
            if (this.chkExportVersions.Checked)
            {
                // The trimmed text is written back, so " 5 " becomes "5" and GetExportParams
                // parses the same value.
                this.txtMaxNosOfVersions.Text = this.txtMaxNosOfVersions.Text.Trim();

                // Making sure is a valid integer.
                int maxVersions;
                // TryParse rejects empty text, decimals such as "5.5" and values beyond the int
                // range.
                if (!int.TryParse(this.txtMaxNosOfVersions.Text, out maxVersions))
                {
                    ShowWarning("Invalid value provided for max nos of versions. Enter only integer value.");
                    return false;
                }

                // Making sure is not a negative integer.
                if (maxVersions < 0)
                {
                    ShowWarning("Invalid value provided for max nos of versions. Value can't be negative.");
                    return false;
                }
            }
            else
            {
                this.txtMaxNosOfVersions.Text = @"0";
            }
            // Once validation passes, the options are saved, so the next LoadCustomOptions sees
            // them.
            try
            {
                var serializer = new XmlSerializer(typeof(CustomOptions));
                var customOption = (CustomOptions)this.GetExportParams();
                var xmlFile = Path.Combine(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), Branding.Branding.CompanyName), "ConfluenceOptions.xml");
                // The object returned by GetPasswordEncryptedCustomOptions, cast back to
                // CustomOptions, is what gets serialized.
                customOption = (CustomOptions)customOption.GetPasswordEncryptedCustomOptions();
                // The company folder may not exist yet on the first save.
                if (!Directory.Exists(Path.GetDirectoryName(xmlFile)))
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(xmlFile));
                }

                // FileMode.Create replaces any existing file.
                using (var fileStream = new FileStream(xmlFile, FileMode.Create))
                {
                    serializer.Serialize(fileStream, customOption);
                    fileStream.Flush();
                    fileStream.Close();
                }


            }
            catch (Exception e)
            {
                // A failed save is only logged; the method still returns true and the wizard goes
                // on.
                Log.WriteLine(this, "Confluence CustomOptions", e);
            }
            return true;
        }

        //Shows warning
        private void ShowWarning(string message)
        {
            // Off the UI thread, the warning is posted to the UI thread and the method returns
            // without waiting for it.
            if (this.InvokeRequired)
            {
                this.BeginInvoke(new MethodInvoker(
                    () => MessageBoxManager.Instance.Show(this, message, "Confluence Exporter",
                        MessageBoxButtons.OK, MessageBoxIcon.Exclamation)));
                return;
            }
            MessageBoxManager.Instance.Show(this, message, "Confluence Exporter", MessageBoxButtons.OK,
                MessageBoxIcon.Exclamation);
        }

        //ChkExportVersion Check Changed
        private void chkExportVersions_CheckedChanged(object sender, EventArgs e)
        {
            if (this.InvokeRequired)
            {
                // This is the same chained assignment, run on the UI thread.
                this.BeginInvoke(new MethodInvoker(() => { this.lblMaxNosOfVersions.Enabled = this.lblMaxNosOfVersions2.Enabled = this.txtMaxNosOfVersions.Enabled = this.chkExportVersions.Checked; }));
                return;
            }
            // The chained assignment gives the text box and both labels the checkbox's state.
            this.lblMaxNosOfVersions.Enabled = this.lblMaxNosOfVersions2.Enabled =  this.txtMaxNosOfVersions.Enabled = this.chkExportVersions.Checked;
        }

        // ChkExportAttachments check changed
        private void chkExportAttachments_CheckedChanged(object sender, EventArgs e)
        {

            if (this.InvokeRequired)
            {
                // This is the same update as below, run on the UI thread.
                this.BeginInvoke(new MethodInvoker(() => { this.checkBoxCrossSpaceAttachments.Enabled = this.chkExportAttachments.Checked; 
                                                            this.checkBoxCrossSpaceAttachments.Checked = false;}));
                return;
            }
            this.checkBoxCrossSpaceAttachments.Enabled = this.chkExportAttachments.Checked;
            // The cross-space choice is cleared on every change, so turning attachments back on
            // does not restore the earlier choice.
            this.checkBoxCrossSpaceAttachments.Checked = false;
        }

        //ChkExportPage check changed
        private void chkExportPage_CheckStateChanged(object sender, EventArgs e)
        {
            // The library combo box is enabled only while pages are exported.
            if (this.chkExportPage.Checked)
                this.cmbExportedLibraryList.Enabled = true;
            else
                this.cmbExportedLibraryList.Enabled = false;

        }

        //Enables the pause and resume times only when auto pause is used
        private void CheckAndUnchecked()
        {
            // Both pickers are enabled first and then disabled again when auto pause is off.
            this.pauseTimePicker.Enabled = true;
            this.ResumeTimePicker.Enabled = true;
            if (!this.chkUseAutoPause.Checked)
            {
                this.pauseTimePicker.Enabled = false;
                this.ResumeTimePicker.Enabled = false;

            }
        }

        //ChkAutopause check changed
        private void chkUseAutoPause_CheckedChanged(object sender, EventArgs e)
        {
            CheckAndUnchecked();
        }

        //Combobox index changed
        private void cmbExportedLibraryList_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Only Modern Page enables the target checkbox. Any other choice also unchecks it, so
            // a disabled box cannot still be checked when GetExportParams reads it.
            if (((LibraryTypeValue)this.cmbExportedLibraryList.SelectedItem).Type == LibraryType.ModernPageLibrary)
            {
                this.checkBoxIsTargetOnPremise.Enabled = true;
            }
            else
            {
                this.checkBoxIsTargetOnPremise.Checked = false;
                this.checkBoxIsTargetOnPremise.Enabled = false;
            }
        }
    }
}
