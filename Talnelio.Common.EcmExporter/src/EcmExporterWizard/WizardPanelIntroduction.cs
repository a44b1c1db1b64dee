/*
 * Introduction page of the exporter wizard. It puts the target title into its two labels and lets
 * the user choose between a lite and a full export. When partial migration is supported, it also
 * offers a re-export option with a previous export folder. The constructor seeds the controls from
 * the saved Options, and SetExportType narrows the export choice to what the tenant supports. When
 * a re-export was already requested in Options, Start hands control to the wizard form on a
 * background thread so the run can finish without user input.
 */
namespace Talnelio.Common.EcmExporterWizard
{
    using Pri.LongPath;
    using System;
    using System.ComponentModel;
    using System.Drawing;
    using System.Windows.Forms;
    using Talnelio.Common.EcmExporter;
    using Talnelio.Common.Windows.Wizard;

    /// <summary>
    /// wizard introduction panel 
    /// </summary>
    public class WizardPanelIntroduction : WizardPanel
    {
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.CheckBox liteExportCheckbox;
        private System.Windows.Forms.GroupBox groupBoxBrowseDir;
        private System.Windows.Forms.Button btnBrowseDir;
        public System.Windows.Forms.TextBox txtBoxPrevExportLocation;
        private System.Windows.Forms.CheckBox ReExportCheckBox;
        /// <summary>
        /// Kept from the constructor so Start can tell whether the re-export shortcut may run.
        /// </summary>
        private bool mSupportPartialMigration;
        /// <summary>
        /// Wizard manager that AutoComplete uses to reach the wizard form.
        /// </summary>
        private WizardManager _manager ;
        private System.ComponentModel.Container components = null;
        /// <summary>
        ///  constructor 
        /// </summary>
        public WizardPanelIntroduction(string title, bool supportPartialMigration, WizardManager manager)
        {
            // Must run first, because the labels' designer text holds the {0} placeholder that the
            // next lines fill.
            this.InitializeComponent();

            //Replace the title 
            label1.Text = string.Format(label1.Text, title);
            label2.Text = string.Format(label2.Text, title);

            // With AutoCheck off, clicks no longer toggle the box, so for this title the export
            // choice changes only through code such as SetExportType.
            if ( "SharePoint Online" == title )
            {
                this.liteExportCheckbox.AutoCheck = false;
            }
            if (supportPartialMigration == true)
            {
                this.ReExportCheckBox.Visible = true;
                this.ReExportCheckBox.Enabled = true;
                //We have to check this out before the UI is shown, since choosing 'ReExport' might affect the UI.
                this.ReExportCheckBox.Checked = Options.IsReExport;
                // If the line above turns Checked on, ReExportChkBox_CheckedChanged fires and
                // shows the previous-location group; the saved location is loaded into its text
                // box here.
                this.txtBoxPrevExportLocation.Text = Options.Instance.PreviousExportLocation;
            }
            else
            {
                // Hidden and disabled, the box cannot be clicked and keeps its designer default of
                // unchecked, so IsReExport reads false.
                this.ReExportCheckBox.Enabled = false;
                this.ReExportCheckBox.Visible = false;
            }
            this.mSupportPartialMigration = supportPartialMigration;
            _manager = manager;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        public override void Start()
        {
            // Both the saved re-export flag and partial-migration support are needed; if either is
            // false, the panel waits for the user as usual.
            if (Options.IsReExport)
            {
                if (this.mSupportPartialMigration)
                {
                    // AutoFinishReExport runs on a new thread, so Start returns at once instead of
                    // blocking its caller.
                    System.Threading.Thread thread = new System.Threading.Thread(this.AutoComplete);
                    thread.Start();                    
                }
            }
        }

        private void AutoComplete()
        {
            /// auto start simulation in case of partial export 
            this._manager.WizardForm.AutoFinishReExport(); 
        }

        /// <summary>
        /// when pressing next from this panel
        /// </summary>
        public override bool IsValid()
        {
            // The panel has no required input, so Next is never blocked here.
            return true;
        }

        /// <summary>
        /// flag if we should perform lite export
        /// </summary>
        public bool PerformLiteExport
        {
            get
            {
                // Inverted: a checked box means files are extracted (full export), so lite export
                // is the unchecked state.
                return !liteExportCheckbox.Checked;
            }
        }

        /// <summary>
        /// flag if this is a re-export
        /// </summary>
        public bool IsReExport
        {
            get
            {
                return this.ReExportCheckBox.Checked;
            }
        }

        #region Helper methods.
        public void SetExportType(bool supportLiteExport, bool supportFullExport)
        {
            // At least one export type is required; with none, the box has no valid state, so the
            // call throws.
            if (supportFullExport == false && supportLiteExport == false)
            {
                throw new InvalidOperationException("Illegal tenant export types."); 
            }
            // Example: lite only gives Enabled false and Checked false, so PerformLiteExport is
            // true; full only gives Enabled false and Checked true (ExtractFiles || true), so
            // PerformLiteExport is false.
            if (supportFullExport && supportLiteExport)
            {
                liteExportCheckbox.Enabled = true;
            }
            else
            {
                liteExportCheckbox.Enabled = false;
            }
            if (supportLiteExport && supportFullExport == false)
            {
                liteExportCheckbox.Checked = false;
            }
            else
            {
                // Full only: the box is checked. Both supported: the state comes from the saved
                // ExtractFiles option. The box stays editable only when both are supported.
                liteExportCheckbox.Checked = Options.Instance.ExtractFiles || !supportLiteExport;
            }
        }
        #endregion

        #region Event Handlers
        private void liteExportCheckbox_CheckedChanged(object sender, EventArgs e)
        {
            Options.Instance.ExtractFiles = liteExportCheckbox.Checked;
            Options.Instance.Save();
        }
        #endregion

       
        #region Component Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.label1 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.liteExportCheckbox = new System.Windows.Forms.CheckBox();
            this.groupBoxBrowseDir = new System.Windows.Forms.GroupBox();
            this.btnBrowseDir = new System.Windows.Forms.Button();
            this.txtBoxPrevExportLocation = new System.Windows.Forms.TextBox();
            this.ReExportCheckBox = new System.Windows.Forms.CheckBox();
            this.groupBoxBrowseDir.SuspendLayout();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Font = new System.Drawing.Font("Microsoft Sans Serif", 14F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(177)));
            this.label1.Location = new System.Drawing.Point(8, 16);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(191, 24);
            this.label1.TabIndex = 0;
            this.label1.Text = "Export {0} Content ";
            // 
            // label2
            // 
            this.label2.Location = new System.Drawing.Point(9, 56);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(240, 96);
            this.label2.TabIndex = 1;
            this.label2.Text = "The Exporter wizard will guide you through the process of exporting your {0} cont" +
                "ent for migration to another environment. Please click Next to continue.";
            // 
            // liteExportCheckbox
            // 
            this.liteExportCheckbox.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.liteExportCheckbox.AutoSize = true;
            this.liteExportCheckbox.Checked = true;
            this.liteExportCheckbox.CheckState = System.Windows.Forms.CheckState.Checked;
            this.liteExportCheckbox.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.liteExportCheckbox.Location = new System.Drawing.Point(3, 206);
            this.liteExportCheckbox.Name = "liteExportCheckbox";
            this.liteExportCheckbox.Size = new System.Drawing.Size(251, 31);
            this.liteExportCheckbox.TabIndex = 2;
            this.liteExportCheckbox.Text = "Ignore size restrictions on file names and paths. Note that performing extract file" +
                "s could increase the size of the package.";
            // 
            // groupBoxBrowseDir
            // 
            this.groupBoxBrowseDir.Controls.Add(this.btnBrowseDir);
            this.groupBoxBrowseDir.Controls.Add(this.txtBoxPrevExportLocation);
            this.groupBoxBrowseDir.Location = new System.Drawing.Point(12, 180);
            this.groupBoxBrowseDir.Name = "groupBoxBrowseDir";
            this.groupBoxBrowseDir.Size = new System.Drawing.Size(342, 50);
            this.groupBoxBrowseDir.TabIndex = 35;
            this.groupBoxBrowseDir.TabStop = false;
            this.groupBoxBrowseDir.Text = "Previous Export Location";
            this.groupBoxBrowseDir.Visible = false;
            // 
            // btnBrowseDir
            // 
            this.btnBrowseDir.AllowDrop = true;
            this.btnBrowseDir.Font = new System.Drawing.Font("Microsoft Sans Serif", 8F);
            this.btnBrowseDir.ForeColor = System.Drawing.SystemColors.ControlText;
            this.btnBrowseDir.Location = new System.Drawing.Point(281, 18);
            this.btnBrowseDir.Margin = new System.Windows.Forms.Padding(0);
            this.btnBrowseDir.Name = "btnBrowseDir";
            this.btnBrowseDir.Size = new System.Drawing.Size(53, 20);
            this.btnBrowseDir.TabIndex = 37;
            this.btnBrowseDir.Text = "Browse";
            this.btnBrowseDir.UseVisualStyleBackColor = true;
            this.btnBrowseDir.Click += new System.EventHandler(this.btnBrowseDir_Click);
            // 
            // txtBoxPrevExportLocation
            // 
            this.txtBoxPrevExportLocation.Enabled = false;
            this.txtBoxPrevExportLocation.Location = new System.Drawing.Point(5, 18);
            this.txtBoxPrevExportLocation.Name = "txtBoxPrevExportLocation";
            this.txtBoxPrevExportLocation.Size = new System.Drawing.Size(273, 20);
            this.txtBoxPrevExportLocation.TabIndex = 35;
            // 
            // ReExportCheckBox
            // 
            this.ReExportCheckBox.AutoSize = true;
            this.ReExportCheckBox.Enabled = false;
            this.ReExportCheckBox.Location = new System.Drawing.Point(13, 157);
            this.ReExportCheckBox.Name = "ReExportCheckBox";
            this.ReExportCheckBox.Size = new System.Drawing.Size(84, 17);
            this.ReExportCheckBox.TabIndex = 36;
            this.ReExportCheckBox.Text = "Re-Export";
            this.ReExportCheckBox.UseVisualStyleBackColor = true;
            this.ReExportCheckBox.CheckedChanged += new System.EventHandler(this.ReExportChkBox_CheckedChanged);
            // 
            // WizardPanelIntroduction
            // 
            this.BackColor = System.Drawing.Color.White;
            this.ClientSize = new System.Drawing.Size(357, 235);
            this.Controls.Add(this.ReExportCheckBox);
            this.Controls.Add(this.groupBoxBrowseDir);
            this.Controls.Add(this.liteExportCheckbox);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.label1);
            this.Name = "WizardPanelIntroduction";
            this.groupBoxBrowseDir.ResumeLayout(false);
            this.groupBoxBrowseDir.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion

        /// <summary>
        /// Keeps the previous-location group visible exactly while re-export is checked, including
        /// when the constructor sets Checked.
        /// </summary>
        private void ReExportChkBox_CheckedChanged(object sender, EventArgs e)
        {
            if (this.ReExportCheckBox.Checked)
            {
                groupBoxBrowseDir.Visible = true;
            }
            else
            {
                groupBoxBrowseDir.Visible = false;
            }
        }

        private void btnBrowseDir_Click(object sender, EventArgs e)
        {
            //open dailog to choose folder
            using (FolderBrowserDialog prevExportFoler = new FolderBrowserDialog())
            {
                // Opens the dialog at the folder already shown, if there is one.
                if (!string.IsNullOrEmpty(this.txtBoxPrevExportLocation.Text))
                {
                    prevExportFoler.SelectedPath = this.txtBoxPrevExportLocation.Text;
                }
                // Cancel or an empty selection leaves the stored location unchanged; the text box
                // itself is disabled, so this dialog is how the user sets it.
                if (prevExportFoler.ShowDialog() == DialogResult.OK)
                {
                    if (!string.IsNullOrEmpty(prevExportFoler.SelectedPath))
                    {
                        this.txtBoxPrevExportLocation.Text = prevExportFoler.SelectedPath;
                    }
                }
            }
        }
    }
}
