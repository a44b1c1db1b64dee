/*
 * Lets a user export every security role of an InfoStore to an XML file, or import roles from such
 * a file, with the file work done off the UI thread. buttonOK_Click validates the path, disables
 * the buttons and starts backgroundWorker1 with the chosen action and path. DoWork builds or reads
 * the XML and reports progress that ProgressChanged copies into the bar. It leaves a summary in
 * e.Result and per-role problems in _errors, and RunWorkerCompleted shows both and re-enables the
 * buttons. On import, clashing names are renamed, while roles with bad attributes or with a
 * permission mask an existing role already has are skipped.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using System.IO;
using System.Xml;
using System.Text;
using Talnelio.Common;
using System.Linq;
using Talnelio.Common.Security;
using System.Collections.Generic;
using Talnelio.DE2.BusinessLogic.MessageBoxes;
using Talnelio.Common.Branding;

namespace Talnelio.DE2.BusinessLogic.Security
{
    /// <summary>
    /// Dialog that exports all role definitions of a store to XML, or imports them, on a background
    /// worker.
    /// </summary>
    public class ImportExportRoleDefinitionsForm : Form
    {
        /// <summary>
        /// Chooses the branch in DoWork; it travels boxed in the worker's argument array and is
        /// cast back from index 0.
        /// </summary>
        enum Action
        {
            Import,
            Export,
        }
        /// <summary>
        /// Store whose roles are read on export and added to on import; it is used from the worker
        /// thread in DoWork.
        /// </summary>
        readonly InfoStore _infoStore;
        private IContainer components;
        private GroupBox groupBox1;
        private RadioButton radioButtonExportXML;
        private RadioButton radioButtonImportXML;
        private Button buttonOK;
        private Button buttonClose;
        private TextBox textBox1;
        private Button buttonBrowse;
        private BackgroundWorker backgroundWorker1;
        private ProgressBar progressBar1;
        private Label labelMessage;
        private Button buttonDetails;
        private TextBox textBoxDetails;
        /// <summary>
        /// Filled on the worker thread and read in RunWorkerCompleted; it is replaced at the start
        /// of each run.
        /// </summary>
        StringBuilder _errors = new StringBuilder();

        public ImportExportRoleDefinitionsForm(InfoStore infoStore)
        {
            InitializeComponent();

            // Import is the default radio choice, so the button starts as "Import" instead of the
            // designer's "OK".
            buttonOK.Text = "Import";
            _infoStore = infoStore;
        }

        /// <summary>
        /// Runs on the UI thread: validates, picks the mode from the export radio button, then
        /// hands off to the worker.
        /// </summary>
        private void buttonOK_Click(object sender, EventArgs e)
        {
            // ValidateForm rejects an empty path in both modes and a missing file in import mode,
            // showing its own message box.
            if (!ValidateForm())
                return;

            Action action;
            if (radioButtonExportXML.Checked)
                action = Action.Export;
            else
                action = Action.Import;

            string fileName = textBox1.Text;
            // Only export checks the path here; import existence is checked in ValidateForm.
            if (action == Action.Export && !DirUtil.IsValid(fileName))
            {
                // After the message the path is selected and focused so the user can retype it at
                // once.
                MessageBoxManager.Instance.Show(this, "FailedExportingRoleDefinitions", fileName);
                textBox1.SelectAll();
                textBox1.Focus();
                return;
            }

            // The worker takes a single argument, so action and path are packed in this order;
            // DoWork unpacks index 0 as the action and index 1 as the path.
            object[] args = { action, fileName };

            progressBar1.Visible = true;
            labelMessage.Text = string.Empty;
            textBoxDetails.Text = string.Empty;

            // Controls stay disabled until RunWorkerCompleted, which stops a second run from
            // starting while the worker is busy.
            buttonOK.Enabled = false;
            buttonBrowse.Enabled = false;
            buttonClose.Enabled = false;

            // BackgroundWorker.RunWorkerAsync throws if the worker is already busy; the disabled
            // OK button is what keeps that from happening.
            backgroundWorker1.RunWorkerAsync(args);
        }

        /// <summary>
        /// Runs on the worker thread and touches no controls; it reports only through
        /// ReportProgress, e.Result and _errors. An exception in the export branch is not caught
        /// here, so BackgroundWorker passes it to RunWorkerCompleted as e.Error.
        /// </summary>
        private void backgroundWorker1_DoWork(object sender, DoWorkEventArgs e)
        {
            Action action = (Action)((object[])e.Argument)[0];
            string fileName = ((object[])e.Argument)[1] as String;

            // Counts roles handled so far; it feeds the progress percentage and, on import, the
            // error message.
            int i = 0;

            _errors = new StringBuilder();

            if(action == Action.Export)
            {
                XmlDocument doc = new XmlDocument();

                XmlElement root = doc.CreateElement("Roles");

                // With no roles the loop never runs, so total is never a divisor and the file
                // holds an empty Roles element.
                List<SecurityRole> roles = _infoStore.InfoStoreSecurity.GetRoles();
                int total = roles.Count();
                foreach (var role in roles)
                {
                    i++;
                    // Percent of roles done; e.g. 3 of 12 gives 25. The bar maximum is 120, so 100
                    // never fills it.
                    backgroundWorker1.ReportProgress(100 * i / total);

                    XmlElement roleElement = doc.CreateElement("Role");

                    roleElement.SetAttribute("DisplayName", role.DisplayName);
                    roleElement.SetAttribute("Name", role.Name);
                    roleElement.SetAttribute("Description", role.Description);
                    // bool.ToString writes "True" or "False", which bool.TryParse on import
                    // accepts.
                    roleElement.SetAttribute("BuiltIn", role.BuiltIn.ToString());
                    roleElement.SetAttribute("Readonly", role.Readonly.ToString());
                    // Only the first element of the permission value is written; import reads it
                    // back as a single ulong.
                    roleElement.SetAttribute("Value", role.Value[0].ToString());

                    root.AppendChild(roleElement);
                }
                doc.AppendChild(root);
                // Save writes to the path, replacing any existing file there.
                doc.Save(fileName);

                e.Result = String.Format("{0} role definitions were exported successfully", total);
            }
            else if (action == Action.Import)
            {
                try
                {
                    XmlDocument doc = new XmlDocument();
                    // No resolver, so external entities and DTDs referenced by the file are not
                    // fetched.
                    doc.XmlResolver = null;
                    try
                    {
                        doc.Load(fileName);
                    }
                    catch(XmlException ex)
                    {
                        // Returns before any role is read or added, so _errors stays empty and the
                        // details box is blank.
                        e.Result = String.Format("There is a load or parse error in the XML:\r\n" + ex.Message);
                        Log.WriteLine(LogLevel.ERROR, this, "There is a load or parse error in the XML file '{0}'", fileName, ex);
                        return;
                    }
                    // Matches Role elements at any depth under any Roles element.
                    XmlNodeList elm = doc.SelectNodes("//Roles//Role");

                    // Counts every Role element found, including ones skipped later, so it can
                    // exceed the imported count.
                    int total = elm.Count;
                    i = 0;
                    int importedItm = 0;

                    // Existing permissions and roles are read once before the loop; they back the
                    // mask-to-permission mapping and the duplicate-mask check.
                    SecurityPermissionCollection permissions = new SecurityPermissionCollection(_infoStore.InfoStoreSecurity.GetPermissions());
                    SecurityRoleCollection allRoles = new SecurityRoleCollection(_infoStore.InfoStoreSecurity.GetRoles());
                    // Seeded below with every existing role; the default string comparer is
                    // ordinal and case-sensitive, so "editor" does not clash with "Editor".
                    HashSet<string> roleNames = new HashSet<string>();
                    HashSet<string> roleDisplayNames = new HashSet<string>();

                    foreach (var role in allRoles)
                    {
                        roleDisplayNames.Add(role.DisplayName);
                        roleNames.Add(role.Name);
                    }
                    foreach (XmlElement roleElm in elm)
                    {
                        i++;
                        // When the file has no Role elements the loop body never runs, so total is
                        // never used as a divisor.
                        backgroundWorker1.ReportProgress(100 * i / total);

                        // XmlElement.GetAttribute returns an empty string for a missing attribute,
                        // so a missing BuiltIn, Readonly or Value fails its TryParse below.
                        string displayName = roleElm.GetAttribute("DisplayName");
                        string name = roleElm.GetAttribute("Name");
                        string description = roleElm.GetAttribute("Description");
                        string buildInStr = roleElm.GetAttribute("BuiltIn");
                        string readonlyStr = roleElm.GetAttribute("Readonly");
                        string valueStr = roleElm.GetAttribute("Value");

                        bool buildIn;
                        // A role with an invalid BuiltIn, Readonly or Value is skipped with a line
                        // in the details text; the checks run in that order and stop at the first
                        // failure.
                        if (!bool.TryParse(buildInStr, out buildIn))
                        {
                            _errors.AppendFormat("Role '{0}' has an invalid value in field 'BuiltIn'\r\n", displayName);
                            continue;
                        }

                        bool readOnly;
                        if (!bool.TryParse(readonlyStr, out readOnly))
                        {
                            _errors.AppendFormat("Role '{0}' has an invalid value in field 'Readonly'\r\n", displayName);
                            continue;
                        }

                        ulong value;
                        // ulong.TryParse rejects negative numbers, fractions and values above
                        // 18446744073709551615.
                        if (!ulong.TryParse(valueStr, out value))
                        {
                            _errors.AppendFormat("Role '{0}' has an invalid value in field 'Value'\r\n", displayName);
                            continue;
                        }

                        // A clashing internal name is replaced with a new GUID instead of being
                        // rejected.
                        if (roleNames.Contains(name))
                            name = Guid.NewGuid().ToString();

                        // The single ulong is wrapped as a one-element mask array, matching the
                        // one element export writes.
                        SecurityRole role = new SecurityRole(name, description, buildIn, permissions.GetPermissionsByMask(new ulong[] { value }).ToArray());

                        string postfix = displayName;
                        int j = 1;
                        // Display-name clashes get a counter suffix, e.g. "Editor" becomes "Editor
                        // 1", then "Editor 2".
                        while(roleDisplayNames.Contains(postfix))
                        {
                            postfix = String.Format("{0} {1}", displayName, j++);
                        }
                        role.DisplayName = postfix;

                        // Checked against the roles that existed before the import; roles added
                        // during this run are not in allRoles.
                        if (allRoles.GetRoleByMask(role.Value) != null)
                        {
                            _errors.AppendFormat("A role with the same permissions as Role '{0}' already exist\r\n", displayName);
                            continue;
                        }

                        // Recorded so later rows in the same file are renamed against it.
                        roleNames.Add(role.Name);
                        roleDisplayNames.Add(role.DisplayName);
                        // Each role is added to the store as soon as it passes, so if a later
                        // element throws, the roles already added stay added.
                        _infoStore.InfoStoreSecurity.AddRole(typeof(InfoItem), role);

                        importedItm++;
                    }

                    // For example, a file with 5 Role elements of which 2 are skipped gives total
                    // 5 and importedItm 3.
                    e.Result = String.Format("Total role definitions in file: {0}\nImported: {1}", total, importedItm);
                }
                catch (Exception ex)
                {
                    // i is the 1-based position of the Role element being processed when the error
                    // occurred.
                    e.Result = ex.Message + "\r\nRole: " + i.ToString();
                    // The exception text also goes to the details box, after any skip lines
                    // gathered before the failure.
                    _errors.AppendFormat("Error:\r\n{0}", ex.Message);
                }
            }
        }

        /// <summary>
        /// BackgroundWorker raises this on the UI thread, so setting the bar here is allowed;
        /// values run from 0 to 100.
        /// </summary>
        private void backgroundWorker1_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            progressBar1.Value = e.ProgressPercentage;
        }

        /// <summary>
        /// Runs on the UI thread after DoWork ends, normally or by exception. e.Error is checked
        /// first because reading e.Result when an error is set throws.
        /// </summary>
        private void backgroundWorker1_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Fills the bar to its maximum of 120 to show completion.
            progressBar1.Value = 120;
            if (e.Error != null)
                labelMessage.Text = e.Error.Message;
            else if (e.Result != null)
                labelMessage.Text = e.Result.ToString();
            else
                labelMessage.Text = string.Empty;

            // The details are filled even when the details box is collapsed; the Details button
            // shows them.
            textBoxDetails.Text = _errors.ToString();

            // Re-enabled only here, whatever the outcome, so the dialog is usable again after a
            // failed run.
            buttonOK.Enabled = true;
            buttonBrowse.Enabled = true;
            buttonClose.Enabled = true;
        }

        /// <summary>
        /// Offers a save dialog in export mode and an open dialog in import mode; cancelling leaves
        /// the path and result as they were.
        /// </summary>
        private void buttonBrowse_Click(object sender, EventArgs e)
        {
            if (radioButtonExportXML.Checked)
            {
                using (SaveFileDialog dlg = new SaveFileDialog())
                {
                    dlg.Filter = "XML Files (*.xml)|*.xml";

                    if (dlg.ShowDialog(this) != DialogResult.OK)
                        return;

                    textBox1.Text = dlg.FileName;
                }
            }
            else
            {
                using (OpenFileDialog dlg = new OpenFileDialog())
                {
                    dlg.Filter = "XML Files (*.xml)|*.xml";

                    if (dlg.ShowDialog(this) != DialogResult.OK)
                        return;

                    textBox1.Text = dlg.FileName;
                }

                // Only the import branch clears the previous result.
                progressBar1.Value = 0;
                progressBar1.Visible = false;
                labelMessage.Text = string.Empty;
                textBoxDetails.Text = string.Empty;
            }
        }

        /// <summary>
        /// Both radio buttons use this handler; switching modes clears the path and any result.
        /// </summary>
        private void radioButtonExportCSV_CheckedChanged(object sender, EventArgs e)
        {
            if (radioButtonExportXML.Checked)
                buttonOK.Text = "Export";
            else
                buttonOK.Text = "Import";

            progressBar1.Value = 0;
            progressBar1.Visible = false;
            textBox1.Text = string.Empty;
            labelMessage.Text = string.Empty;
            textBoxDetails.Text = string.Empty;
        }

        /// <summary>
        /// Shows a message and returns false for the first failed check; buttonOK_Click then does
        /// nothing more.
        /// </summary>
        private bool ValidateForm()
        {
            if (string.IsNullOrEmpty(textBox1.Text))
            {
                MessageBoxManager.Instance.Show(this, "NoFileName");
                return false;
            }

            if (radioButtonImportXML.Checked && !File.Exists(textBox1.Text))
            {
                MessageBoxManager.Instance.Show(this, "FileNotFound", textBox1.Text);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Only the form height changes between the two states; the width stays 420.
        /// </summary>
        private void buttonDetails_Click(object sender, EventArgs e)
        {
            // The button caption holds the expanded or collapsed state; the two sizes switch the
            // form between showing and hiding the details box.
            if (buttonDetails.Text == "Details >>")
            {
                Size = new System.Drawing.Size(420, 470);
                buttonDetails.Text = "<< Details";
                textBoxDetails.Visible = true;
            }
            else
            {
                Size = new System.Drawing.Size(420, 244);
                buttonDetails.Text = "Details >>";
                textBoxDetails.Visible = false;
            }
        } 

        /// <summary>
        /// Disposes the designer container when present, then lets Form dispose the controls.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds and lays out the controls and wires the worker and button events; both radio
        /// buttons share one CheckedChanged handler. The import radio button starts checked, the
        /// bar maximum is 120, and Close is the CancelButton, so Esc closes the dialog.
        /// </summary>
        private void InitializeComponent()
        {
            this.groupBox1 = new GroupBox();
            this.radioButtonExportXML = new RadioButton();
            this.radioButtonImportXML = new RadioButton();
            this.buttonOK = new Button();
            this.buttonClose = new Button();
            this.textBox1 = new TextBox();
            this.buttonBrowse = new Button();
            this.backgroundWorker1 = new BackgroundWorker();
            this.progressBar1 = new ProgressBar();
            this.labelMessage = new Label();
            this.buttonDetails = new Button();
            this.textBoxDetails = new TextBox();
            this.groupBox1.SuspendLayout();
            this.SuspendLayout();
            // 
            // groupBox1
            // 
            this.groupBox1.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.groupBox1.Controls.Add(this.radioButtonExportXML);
            this.groupBox1.Controls.Add(this.radioButtonImportXML);
            this.groupBox1.Location = new System.Drawing.Point(12, 12);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(390, 73);
            this.groupBox1.TabIndex = 0;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Select Action";
            // 
            // radioButtonExportXML
            // 
            this.radioButtonExportXML.AutoSize = true;
            this.radioButtonExportXML.Location = new System.Drawing.Point(13, 42);
            this.radioButtonExportXML.Name = "radioButtonExportXML";
            this.radioButtonExportXML.Size = new System.Drawing.Size(178, 17);
            this.radioButtonExportXML.TabIndex = 1;
            this.radioButtonExportXML.Text = "Export role definitions to XML file";
            this.radioButtonExportXML.UseVisualStyleBackColor = true;
            this.radioButtonExportXML.CheckedChanged += new EventHandler(this.radioButtonExportCSV_CheckedChanged);
            // 
            // radioButtonImportXML
            // 
            this.radioButtonImportXML.AutoSize = true;
            this.radioButtonImportXML.Checked = true;
            this.radioButtonImportXML.Location = new System.Drawing.Point(13, 19);
            this.radioButtonImportXML.Name = "radioButtonImportXML";
            this.radioButtonImportXML.Size = new System.Drawing.Size(188, 17);
            this.radioButtonImportXML.TabIndex = 0;
            this.radioButtonImportXML.TabStop = true;
            this.radioButtonImportXML.Text = "Import role definitions from XML file";
            this.radioButtonImportXML.UseVisualStyleBackColor = true;
            this.radioButtonImportXML.CheckedChanged += new EventHandler(this.radioButtonExportCSV_CheckedChanged);
            // 
            // buttonOK
            // 
            this.buttonOK.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.buttonOK.Location = new System.Drawing.Point(327, 154);
            this.buttonOK.Name = "buttonOK";
            this.buttonOK.Size = new System.Drawing.Size(75, 23);
            this.buttonOK.TabIndex = 1;
            this.buttonOK.Text = "OK";
            this.buttonOK.UseVisualStyleBackColor = true;
            this.buttonOK.Click += new EventHandler(this.buttonOK_Click);
            // 
            // buttonClose
            // 
            this.buttonClose.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.buttonClose.DialogResult = DialogResult.Cancel;
            this.buttonClose.Location = new System.Drawing.Point(327, 183);
            this.buttonClose.Name = "buttonClose";
            this.buttonClose.Size = new System.Drawing.Size(75, 23);
            this.buttonClose.TabIndex = 2;
            this.buttonClose.Text = "Close";
            this.buttonClose.UseVisualStyleBackColor = true;
            // 
            // textBox1
            // 
            this.textBox1.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.textBox1.AutoCompleteMode = AutoCompleteMode.SuggestAppend;
            this.textBox1.AutoCompleteSource = AutoCompleteSource.FileSystem;
            this.textBox1.Location = new System.Drawing.Point(12, 91);
            this.textBox1.Name = "textBox1";
            this.textBox1.Size = new System.Drawing.Size(345, 20);
            this.textBox1.TabIndex = 3;
            // 
            // buttonBrowse
            // 
            this.buttonBrowse.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            this.buttonBrowse.Location = new System.Drawing.Point(363, 89);
            this.buttonBrowse.Name = "buttonBrowse";
            this.buttonBrowse.Size = new System.Drawing.Size(39, 23);
            this.buttonBrowse.TabIndex = 4;
            this.buttonBrowse.Text = "...";
            this.buttonBrowse.UseVisualStyleBackColor = true;
            this.buttonBrowse.Click += new EventHandler(this.buttonBrowse_Click);
            // 
            // backgroundWorker1
            // 
            this.backgroundWorker1.WorkerReportsProgress = true;
            this.backgroundWorker1.DoWork += new DoWorkEventHandler(this.backgroundWorker1_DoWork);
            this.backgroundWorker1.RunWorkerCompleted += new RunWorkerCompletedEventHandler(this.backgroundWorker1_RunWorkerCompleted);
            this.backgroundWorker1.ProgressChanged += new ProgressChangedEventHandler(this.backgroundWorker1_ProgressChanged);
            // 
            // progressBar1
            // 
            this.progressBar1.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.progressBar1.Location = new System.Drawing.Point(12, 118);
            this.progressBar1.Maximum = 120;
            this.progressBar1.Name = "progressBar1";
            this.progressBar1.Size = new System.Drawing.Size(390, 12);
            this.progressBar1.TabIndex = 5;
            this.progressBar1.Visible = false;
            // 
            // labelMessage
            // 
            this.labelMessage.FlatStyle = FlatStyle.Flat;
            this.labelMessage.Location = new System.Drawing.Point(12, 133);
            this.labelMessage.Name = "labelMessage";
            this.labelMessage.Size = new System.Drawing.Size(309, 44);
            this.labelMessage.TabIndex = 6;
            // 
            // buttonDetails
            // 
            this.buttonDetails.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.buttonDetails.Location = new System.Drawing.Point(12, 183);
            this.buttonDetails.Name = "buttonDetails";
            this.buttonDetails.Size = new System.Drawing.Size(75, 23);
            this.buttonDetails.TabIndex = 7;
            this.buttonDetails.Text = "Details >>";
            this.buttonDetails.UseVisualStyleBackColor = true;
            this.buttonDetails.Click += new EventHandler(this.buttonDetails_Click);
            // 
            // textBoxDetails
            // 
            this.textBoxDetails.BackColor = System.Drawing.SystemColors.Control;
            this.textBoxDetails.Location = new System.Drawing.Point(12, 191);
            this.textBoxDetails.Multiline = true;
            this.textBoxDetails.Name = "textBoxDetails";
            this.textBoxDetails.ReadOnly = true;
            this.textBoxDetails.Size = new System.Drawing.Size(390, 183);
            this.textBoxDetails.TabIndex = 8;
            this.textBoxDetails.Visible = false;
            // 
            // ImportExportRoleDefinitionsForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.CancelButton = this.buttonClose;
            this.ClientSize = new System.Drawing.Size(414, 218);
            this.Controls.Add(this.buttonDetails);
            this.Controls.Add(this.labelMessage);
            this.Controls.Add(this.progressBar1);
            this.Controls.Add(this.buttonBrowse);
            this.Controls.Add(this.textBox1);
            this.Controls.Add(this.buttonClose);
            this.Controls.Add(this.buttonOK);
            this.Controls.Add(this.groupBox1);
            this.Controls.Add(this.textBoxDetails);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.Icon = Branding.WindowsIcon;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ImportExportRoleDefinitionsForm";
            this.ShowInTaskbar = false;
            this.SizeGripStyle = SizeGripStyle.Hide;
            this.Text = "Import/Export Role Definitions";
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
