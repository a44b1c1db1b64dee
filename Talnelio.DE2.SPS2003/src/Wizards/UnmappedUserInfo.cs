/*
 * Shows the discarded source/target pairs that Options holds in two parallel lists, OptionSource
 * and OptionTarget, which are matched by index. The constructor fills the list view once. Export
 * and Remove read Options again when clicked, so they act on its current contents rather than on
 * the rows shown. Export writes each pair as a Pair element under an EntityMapping root in a file
 * the user picks. Remove deletes matching Pair elements from the file passed to the constructor
 * and saves that file in place.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Xml;
using Talnelio.Common;
using Talnelio.DE2.BusinessLogic;
using Talnelio.DE2.BusinessLogic.Security;

namespace Talnelio.DE2.SPS2003.Wizards
{
    /// <summary>
    /// Dialog that lists discarded source/target user mappings from Options and can export them or
    /// remove them from the mapping file.
    /// </summary>
    public class UnmappedUserInfo : Form
    {
        /// <summary>
        /// Read only by SaveMapping, to name the source store type in the exported root element.
        /// </summary>
        private readonly SecurityEntityMapping _mapping;
        /// <summary>
        /// Path of the mapping XML that Remove loads, edits and overwrites.
        /// </summary>
        private string fileUrl;

        private System.ComponentModel.IContainer components;
        private ListView listView1;
        private ColumnHeader Source;
        private Label label1;
        private Button btnExport;
        private Button btnRemove;
        private Button buttonOk;
        private ColumnHeader Target;

        public UnmappedUserInfo(SecurityEntityMapping mapping, string fileName)
        {
            this._mapping = mapping;
            this.fileUrl = fileName;
            // Must run first, because listView1 does not exist until it has been created here.
            this.InitializeComponent();
            List<string> src = Options.OptionSource;
            List<string> tgt = Options.OptionTarget;
            // Both sides of this test check src, so tgt is never counted here; tgt[i] is read by
            // index for each source entry.
            if (!src.Count.Equals(0) || !src.Count.Equals(0))
            {
                for (int i = 0; i < src.Count; i++)
                {
                    ListViewItem row = new ListViewItem(src[i]);
                    // OptionTarget must have at least as many entries as OptionSource, or this
                    // index lookup throws.
                    row.SubItems.Add(tgt[i]);
                    this.listView1.Items.Add(row);
                }
            }
            else
            {
                // With nothing to list, the form is hidden.
                this.Visible = false;
            }
        }

        private void btnExport_Click(object sender, EventArgs e)
        {
            int numberExported = 0;
            string fileName;
            // The chosen file name is copied out before the using block disposes the dialog.
            using (SaveFileDialog dialog = new SaveFileDialog())
            {
                dialog.Filter = "XML Files (*.xml)|*.xml";
                if (dialog.ShowDialog(this) != DialogResult.OK)
                {
                    // Cancelling the dialog returns before any file is written or any message is
                    // shown.
                    return;
                }
                fileName = dialog.FileName;
            }
            try
            {
                // The count starts at 0 and is returned after the pairs are added.
                numberExported = SaveMapping(numberExported, fileName);
                Talnelio.Common.Log.WriteLine(LogLevel.Critical, this, "Discarded mapping exported successfully to file '{0}'.", fileName);
                MessageBox.Show(numberExported.ToString() + " mappings exported.", "Talnelio Deployer - Information", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
            }
            catch(Exception ex)
            {
                Talnelio.Common.MessageBoxes.MessageBoxManager.Instance.Show(this, "EntitiesMapping.CantExport");
                Talnelio.Common.Log.WriteLine(LogLevel.Critical, this, "Failed exporting entities mapping to file '{0}'", fileName, ex);
            }
        }

        /// <summary>
        /// Returns the starting count plus the number of pairs appended. For example, a start of 0
        /// with three pairs, one of which throws, returns 2.
        /// </summary>
        public int SaveMapping(int succeeded, string filename)
        {
            XmlDocument xd = new XmlDocument();
            XmlElement xeEntityMapping = xd.CreateElement("EntityMapping");
            // These store types get an "Xml" infix, e.g. SP2013 gives "SP2013XmlInfoStore"; other
            // types give "<Type>InfoStore".
            string Ext = (_mapping.SourceSecurity.InfoStore.InfoStoreType == InfoStoreType.SPS2010 ||
                        _mapping.SourceSecurity.InfoStore.InfoStoreType == InfoStoreType.SPS2013 ||
                        _mapping.SourceSecurity.InfoStore.InfoStoreType == InfoStoreType.SPS2016 ||
                        _mapping.SourceSecurity.InfoStore.InfoStoreType == InfoStoreType.SPS2019 ||
                        _mapping.SourceSecurity.InfoStore.InfoStoreType == InfoStoreType.SPS2007 ||
                        _mapping.SourceSecurity.InfoStore.InfoStoreType == InfoStoreType.FileSystem
                        ) ? "Xml" : string.Empty;
            // The attribute value joins the store type name, the optional Xml infix and the text
            // InfoStore.
            xeEntityMapping.SetAttribute("MapperSourceInfoStoreType", (_mapping.SourceSecurity.InfoStore.InfoStoreType.ToString() + Ext + "InfoStore"));
            for (int i = 0; i < Options.OptionSource.Count; i++)
            {
                // A pair that fails is logged and skipped, so the export still saves the others
                // and the count includes only those added.
                try
                {
                    XmlElement xe = xd.CreateElement("Pair");
                    xe.SetAttribute("Source", Options.OptionSource[i]);
                    xe.SetAttribute("Target", Options.OptionTarget[i]);
                    xeEntityMapping.AppendChild(xe);
                    succeeded++;
                }
                catch (Exception e)
                {
                    Talnelio.Common.Log.WriteLine(LogLevel.Critical, this, "Failed adding entity mapping:\n{0}\n{1}", Options.OptionSource[i], Options.OptionTarget[i], e);
                 }
            }
            // The root is attached only after every pair has been tried, so the document always
            // has exactly one EntityMapping element.
            xd.AppendChild(xeEntityMapping);
            // Save replaces any existing file. A failure here reaches the caller, and
            // btnExport_Click reports it through its catch block.
            xd.Save(filename);
            return succeeded;
        }

        private void btnRemove_Click(object sender, EventArgs e)
        {
            if (MessageBox.Show(this, "Are you sure you want to remove discarded users from XML?", "Talnelio Deployer - Warning", MessageBoxButtons.YesNo, MessageBoxIcon.Warning) == DialogResult.Yes)
            {
                // The list is emptied before the file is loaded, so a load failure still leaves it
                // empty.
                this.listView1.Items.Clear();
                XmlDocument doc = new XmlDocument();
                // Load and Save are not wrapped in a try block, so a failure in either propagates
                // out of this click handler.
                doc.Load(this.fileUrl);
                for (int i = 0; i < Options.OptionSource.Count; i++)
                {
                    // Only the first Pair with a matching Source and Target is removed per discarded
                    // entry; duplicate entries each remove one more.
                    XmlNode node = FindPair(doc, Options.OptionSource[i], Options.OptionTarget[i]);
                    if (node != null)
                        node.ParentNode.RemoveChild(node);
                }
                // Writes the edited document back over the same file it was loaded from.
                doc.Save(this.fileUrl);
            }
        }

        private static XmlNode FindPair(XmlDocument doc, string source, string target)
        {
            // Scans only Pair elements directly under the EntityMapping root and returns the first
            // one that matches, or null.
            foreach (XmlNode pair in doc.SelectNodes("/EntityMapping/Pair"))
            {
                XmlElement element = pair as XmlElement;
                // GetAttribute returns an empty string when the attribute is missing, so an empty
                // source or target matches a Pair that lacks that attribute.
                if (element != null && element.GetAttribute("Source") == source && element.GetAttribute("Target") == target)
                    return element;
            }
            return null;
        }

        /// <summary>
        /// Returns the first Pair whose Target equals target, or null when none does.
        /// </summary>
        private static XmlNode FindPairByTarget(XmlDocument doc, string target)
        {
            // Matches on Target only, not Source.
            foreach (XmlNode pair in doc.SelectNodes("/EntityMapping/Pair"))
            {
                XmlElement element = pair as XmlElement;
                if (element != null && element.GetAttribute("Target") == target)
                    return element;
            }
            return null;
        }

        /// <summary>
        /// Closing the form ends the dialog without touching Options or either file.
        /// </summary>
        private void buttonOk_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Disposes the designer container when there is one, then the form itself.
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
        /// Builds the Details-view list with Source and Target columns, the label and three
        /// buttons, and wires each button's Click handler. The form is fixed-size and TopMost.
        /// </summary>
        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(UnmappedUserInfo));
            this.listView1 = new ListView();
            this.Source = new ColumnHeader();
            this.Target = new ColumnHeader();
            this.label1 = new Label();
            this.btnExport = new Button();
            this.btnRemove = new Button();
            this.buttonOk = new Button();
            base.SuspendLayout();
            this.listView1.Columns.AddRange(new ColumnHeader[] { this.Source, this.Target });
            this.listView1.ForeColor = SystemColors.InactiveCaptionText;
            this.listView1.FullRowSelect = true;
            this.listView1.GridLines = true;
            this.listView1.HideSelection = false;
            this.listView1.Location = new Point(12, 55);
            this.listView1.Name = "listView1";
            this.listView1.Size = new Size(377, 209);
            this.listView1.TabIndex = 0;
            this.listView1.UseCompatibleStateImageBehavior = false;
            this.listView1.View = View.Details;
            this.Source.Text = "Source";
            this.Source.Width = 179;
            this.Target.Text = "Target";
            this.Target.Width = 174;
            this.label1.AutoSize = true;
            this.label1.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Bold, GraphicsUnit.Point, 0);
            this.label1.Location = new Point(12, 20);
            this.label1.Name = "label1";
            this.label1.Size = new Size(121, 13);
            this.label1.TabIndex = 1;
            this.label1.Text = "Discarded mappings";
            this.btnExport.Location = new Point(407, 55);
            this.btnExport.Name = "btnExport";
            this.btnExport.Size = new Size(75, 23);
            this.btnExport.TabIndex = 2;
            this.btnExport.Text = "Export";
            this.btnExport.UseVisualStyleBackColor = true;
            this.btnExport.Click += new EventHandler(this.btnExport_Click);
            this.btnRemove.Location = new Point(407, 93);
            this.btnRemove.Name = "btnRemove";
            this.btnRemove.Size = new Size(75, 23);
            this.btnRemove.TabIndex = 2;
            this.btnRemove.Text = "Remove";
            this.btnRemove.UseVisualStyleBackColor = true;
            this.btnRemove.Click += new EventHandler(this.btnRemove_Click);
            this.buttonOk.Location = new Point(402, 287);
            this.buttonOk.Name = "buttonOk";
            this.buttonOk.Size = new Size(75, 23);
            this.buttonOk.TabIndex = 2;
            this.buttonOk.Text = "OK";
            this.buttonOk.UseVisualStyleBackColor = true;
            this.buttonOk.Click += new EventHandler(this.buttonOk_Click);
            base.ClientSize = new Size(489, 322);
            base.Controls.Add(this.buttonOk);
            base.Controls.Add(this.btnRemove);
            base.Controls.Add(this.btnExport);
            base.Controls.Add(this.label1);
            base.Controls.Add(this.listView1);
            base.Cursor = Cursors.Arrow;
            base.FormBorderStyle = FormBorderStyle.FixedSingle;
            base.Icon = (Icon) resources.GetObject("$this.Icon");
            base.MaximizeBox = false;
            base.MinimizeBox = false;
            base.Name = "UnmappedUserInfo";
            this.Text = "Talnelio Deployer";
            base.TopMost = true;
            base.ResumeLayout(false);
            base.PerformLayout();
        }
    }
}
