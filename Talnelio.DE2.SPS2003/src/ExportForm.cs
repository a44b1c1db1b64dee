/*
 * Dialog that writes the display names of a supplied set of security entities to a file, as XML or
 * as plain text. The caller passes the entities and the visual manager that renders each name.
 * Load checks default options, Browse fills the read-only filename box from a save dialog, and
 * Export filters the entities by the chosen option, writes the file and reports how many names
 * were written.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml;

using Talnelio.Common;
using Talnelio.Common.Security;
using Talnelio.DE2.BusinessLogic.Security;
using Talnelio.DE2.SPS2003.MessageBoxes;

namespace Talnelio.DE2.SPS2003
{
    public class ExportForm : Form
    {
        /// <summary>
        /// Entities to export. They are filtered by type only at export time, so one collection
        /// serves all three Export choices.
        /// </summary>
        private IEnumerable _collection;
        /// <summary>
        /// Supplies the name written for each entity. If a call throws, that entity is skipped and
        /// the export goes on.
        /// </summary>
        private InfoStoreSecurityVisualManager _visualManager;

        private IContainer components;
        private GroupBox groupBox1;
        private GroupBox groupBox3;
        private RadioButton radAsText;
        private RadioButton radAsXML;
        private GroupBox groupBox2;
        private RadioButton radAllEntities;
        private RadioButton radGroupsOnly;
        private RadioButton radUsersOnly;
        private Button btnBrowse;
        private TextBox txtFilename;
        private Button btnClose;
        private Button btnExport;

        public ExportForm(IEnumerable collection, InfoStoreSecurityVisualManager visualManager)
        {
            _collection = collection;
            _visualManager = visualManager;
            InitializeComponent();
        }
        /// <summary>
        /// The save dialog's filter follows the format checked at this moment, while the export
        /// uses whatever format is checked when Export is pressed. The throw is reached only if
        /// neither format button is checked, which the Load defaults prevent.
        /// </summary>
        private void btnBrowse_Click(object sender, EventArgs e)
        {
            using (SaveFileDialog dialog = new SaveFileDialog())
            {
                if (radAsXML.Checked)
                {
                    dialog.Filter = "XML Files (*.xml)|*.xml";
                }
                else if (radAsText.Checked)
                {
                    dialog.Filter = "TXT Files (*.txt)|*.txt";
                }
                else
                {
                    throw new Exception("Invalid File Type.");
                }

                // Cancelling leaves any earlier filename in place.
                if (dialog.ShowDialog(this) != DialogResult.OK)
                {
                    return;
                }
                txtFilename.Text = dialog.FileName;
            }

        }

        /// <summary>
        /// These defaults ensure that one format and one entity filter are always checked, which
        /// Browse and Export rely on.
        /// </summary>
        private void ExportForm_Load(object sender, EventArgs e)
        {
            radAsXML.Checked = true;
            radUsersOnly.Checked = true;
        }

        private void btnClose_Click(object sender, EventArgs e)
        {
            Close();
        }

        private void btnExport_Click(object sender, EventArgs e)
        {
            // The textbox is disabled, so the name normally comes from Browse. With no file
            // chosen, Export does nothing.
            string filename = txtFilename.Text.Trim();
            if (filename == string.Empty)
            {
                return;
            }
            int count = 0;

            // All Entities keeps the collection as it is, while OfType keeps only items of that
            // type. For example, a collection of 3 users and 2 groups exports 3 names when Users
            // Only is checked.
            IEnumerable entities = _collection;
            if (radUsersOnly.Checked)
                entities = entities.OfType<User>();
            else if (radGroupsOnly.Checked)
                entities = entities.OfType<Group>();

            if (radAsXML.Checked)
            {
                XmlDocument xmlDoc = new XmlDocument();
                XmlElement xmlRoot = xmlDoc.CreateElement("UnmappedEntities");
                // Each entity is handled in its own try, so a failed name is logged and skipped.
                // count only counts names that were actually added.
                foreach (SecurityEntity entity in entities)
                {
                    try
                    {
                        XmlElement entityEl = xmlDoc.CreateElement("Entity");
                        entityEl.SetAttribute("Name", _visualManager.GetEntityMappingEntityDisplayName(entity));
                        xmlRoot.AppendChild(entityEl);
                        count++;
                    }
                    catch (Exception ex)
                    {
                        Log.WriteLine(LogLevel.Error, this, "Failed exporting unmapped entity: \n{0}", entity.Name, ex);
                    }
                }
                // The root is attached after the loop, so an empty selection still produces a file
                // with an empty UnmappedEntities element.
                xmlDoc.AppendChild(xmlRoot);
                xmlDoc.Save(filename);
            }
            else
            {
                // Plain text gets one display name per line. Disposing the writer flushes and
                // closes the file.
                using (StreamWriter sw = new StreamWriter(filename))
                {
                    foreach (SecurityEntity entity in entities)
                    {
                        try
                        {
                            sw.WriteLine(_visualManager.GetEntityMappingEntityDisplayName(entity));
                            count++;
                        }
                        catch (Exception ex)
                        {
                            Log.WriteLine(LogLevel.Error, this, "Failed exporting unmapped entity:{0}", entity.Name, ex);
                        }
                    }
                }
            }
            // The reported count excludes any entities that were skipped.
            Log.WriteLine(LogLevel.Error, this, "{0} Unmapped Entities exported successfully to file '{1}'.", count.ToString(), filename);
            MessageBoxManager.Instance.Show(this, "EntitiesExported", count);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the layout. Close is also the form's CancelButton, so pressing Escape closes the
        /// dialog.
        /// </summary>
        private void InitializeComponent()
        {
            this.groupBox1 = new GroupBox();
            this.groupBox3 = new GroupBox();
            this.radAsText = new RadioButton();
            this.radAsXML = new RadioButton();
            this.groupBox2 = new GroupBox();
            this.radAllEntities = new RadioButton();
            this.radGroupsOnly = new RadioButton();
            this.radUsersOnly = new RadioButton();
            this.btnBrowse = new Button();
            this.txtFilename = new TextBox();
            this.btnClose = new Button();
            this.btnExport = new Button();
            this.groupBox1.SuspendLayout();
            this.groupBox3.SuspendLayout();
            this.groupBox2.SuspendLayout();
            this.SuspendLayout();
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.groupBox3);
            this.groupBox1.Controls.Add(this.groupBox2);
            this.groupBox1.Location = new Point(13, 13);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new Size(379, 135);
            this.groupBox1.TabIndex = 0;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Export Options";
            // 
            // groupBox3
            // 
            this.groupBox3.Controls.Add(this.radAsText);
            this.groupBox3.Controls.Add(this.radAsXML);
            this.groupBox3.Location = new Point(206, 20);
            this.groupBox3.Name = "groupBox3";
            this.groupBox3.Size = new Size(157, 100);
            this.groupBox3.TabIndex = 1;
            this.groupBox3.TabStop = false;
            this.groupBox3.Text = "Format";
            // 
            // radAsText
            // 
            this.radAsText.AutoSize = true;
            this.radAsText.Location = new Point(23, 44);
            this.radAsText.Name = "radAsText";
            this.radAsText.Size = new Size(72, 17);
            this.radAsText.TabIndex = 1;
            this.radAsText.TabStop = true;
            this.radAsText.Text = "&Plain Text";
            this.radAsText.UseVisualStyleBackColor = true;
            // 
            // radAsXML
            // 
            this.radAsXML.AutoSize = true;
            this.radAsXML.Location = new Point(23, 20);
            this.radAsXML.Name = "radAsXML";
            this.radAsXML.Size = new Size(47, 17);
            this.radAsXML.TabIndex = 0;
            this.radAsXML.TabStop = true;
            this.radAsXML.Text = "&XML";
            this.radAsXML.UseVisualStyleBackColor = true;
            // 
            // groupBox2
            // 
            this.groupBox2.Controls.Add(this.radAllEntities);
            this.groupBox2.Controls.Add(this.radGroupsOnly);
            this.groupBox2.Controls.Add(this.radUsersOnly);
            this.groupBox2.Location = new Point(16, 20);
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.Size = new Size(176, 100);
            this.groupBox2.TabIndex = 0;
            this.groupBox2.TabStop = false;
            this.groupBox2.Text = "Export";
            // 
            // radAllEntities
            // 
            this.radAllEntities.AutoSize = true;
            this.radAllEntities.Location = new Point(22, 68);
            this.radAllEntities.Name = "radAllEntities";
            this.radAllEntities.Size = new Size(73, 17);
            this.radAllEntities.TabIndex = 2;
            this.radAllEntities.TabStop = true;
            this.radAllEntities.Text = "&All Entities";
            this.radAllEntities.UseVisualStyleBackColor = true;
            // 
            // radGroupsOnly
            // 
            this.radGroupsOnly.AutoSize = true;
            this.radGroupsOnly.Location = new Point(22, 44);
            this.radGroupsOnly.Name = "radGroupsOnly";
            this.radGroupsOnly.Size = new Size(83, 17);
            this.radGroupsOnly.TabIndex = 1;
            this.radGroupsOnly.TabStop = true;
            this.radGroupsOnly.Text = "&Groups Only";
            this.radGroupsOnly.UseVisualStyleBackColor = true;
            // 
            // radUsersOnly
            // 
            this.radUsersOnly.AutoSize = true;
            this.radUsersOnly.Location = new Point(22, 20);
            this.radUsersOnly.Name = "radUsersOnly";
            this.radUsersOnly.Size = new Size(76, 17);
            this.radUsersOnly.TabIndex = 0;
            this.radUsersOnly.TabStop = true;
            this.radUsersOnly.Text = "&Users Only";
            this.radUsersOnly.UseVisualStyleBackColor = true;
            // 
            // btnBrowse
            // 
            this.btnBrowse.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.btnBrowse.Location = new Point(317, 159);
            this.btnBrowse.Name = "btnBrowse";
            this.btnBrowse.Size = new Size(75, 23);
            this.btnBrowse.TabIndex = 3;
            this.btnBrowse.Text = "&Browse...";
            this.btnBrowse.UseVisualStyleBackColor = true;
            this.btnBrowse.Click += new EventHandler(this.btnBrowse_Click);
            // 
            // txtFilename
            // 
            this.txtFilename.Anchor = AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.txtFilename.AutoCompleteMode = AutoCompleteMode.SuggestAppend;
            this.txtFilename.AutoCompleteSource = AutoCompleteSource.FileSystem;
            this.txtFilename.Enabled = false;
            this.txtFilename.Location = new Point(12, 162);
            this.txtFilename.Name = "txtFilename";
            this.txtFilename.Size = new Size(299, 20);
            this.txtFilename.TabIndex = 2;
            // 
            // btnClose
            // 
            this.btnClose.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.btnClose.DialogResult = DialogResult.Cancel;
            this.btnClose.Location = new Point(317, 193);
            this.btnClose.Name = "btnClose";
            this.btnClose.Size = new Size(75, 23);
            this.btnClose.TabIndex = 5;
            this.btnClose.Text = "&Close";
            this.btnClose.UseVisualStyleBackColor = true;
            this.btnClose.Click += new EventHandler(this.btnClose_Click);
            // 
            // btnExport
            // 
            this.btnExport.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.btnExport.Location = new Point(236, 193);
            this.btnExport.Name = "btnExport";
            this.btnExport.Size = new Size(75, 23);
            this.btnExport.TabIndex = 4;
            this.btnExport.Text = "&Export";
            this.btnExport.UseVisualStyleBackColor = true;
            this.btnExport.Click += new EventHandler(this.btnExport_Click);
            // 
            // ExportForm
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.CancelButton = this.btnClose;
            this.ClientSize = new Size(405, 228);
            this.Controls.Add(this.btnBrowse);
            this.Controls.Add(this.txtFilename);
            this.Controls.Add(this.btnClose);
            this.Controls.Add(this.btnExport);
            this.Controls.Add(this.groupBox1);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ExportForm";
            this.ShowInTaskbar = false;
            this.Text = "Export Unmapped Entities";
            this.Load += new EventHandler(this.ExportForm_Load);
            this.groupBox1.ResumeLayout(false);
            this.groupBox3.ResumeLayout(false);
            this.groupBox3.PerformLayout();
            this.groupBox2.ResumeLayout(false);
            this.groupBox2.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }

}
