/*
 * An introduction page for a deploy wizard, showing a title, a welcome text naming the target
 * store, and three check boxes for deploying structure, files and security. The constructor builds
 * the controls first and then replaces the designer's welcome text, so that order must hold. The
 * properties map straight onto each box's checked and enabled state, so the hosting wizard can
 * preset, lock or read the choices. The panel does no start work and reports itself valid at all
 * times.
 */
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Talnelio.DE2.BusinessLogic;
using Talnelio.Common;
using Talnelio.Common.Windows.Wizard;

namespace Talnelio.DE2.SPS2003.Wizards
{
    public class DeployWizardPanelIntroduction : WizardPanel
    {
        private Label label1;
        private Label label2;
        /// <summary>
        /// All three boxes start checked, as set in InitializeComponent.
        /// </summary>
        private CheckBox checkBoxDeployStructure;
        private CheckBox checkBoxDeployFiles;
        private CheckBox checkBoxDeploySecurity;

        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.Container components = null;

        /// <summary>
        /// targetItem and its InfoStore must not be null, because Title is read at once.
        /// </summary>
        public DeployWizardPanelIntroduction(CompositeInfoItem targetItem)
        {
            //
            // Required for Windows Form Designer support
            //
            InitializeComponent();
            // This runs after InitializeComponent, so it overwrites the fixed designer text with
            // the target store's title.
            label2.Text = string.Format("Welcome to the Deploy wizard. This wizard will guide you through the process of deploying items to {0}." , targetItem.InfoStore.Title);
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // Owned components are released only on an explicit dispose, while base.Dispose runs
            // in both cases.
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        #region WizardPanel

        /// <summary>
        /// Nothing needs preparing when this page is shown.
        /// </summary>
        public override void Start()
        {
        }

        public override bool IsValid()
        {
            // Any combination is accepted, including all three boxes unchecked.
            return true;
        }

        #endregion

        #region Properties
        /// <summary>
        /// The value is the box itself, so a value set before display is what the user sees, and
        /// the user's change is what is read back.
        /// </summary>
        public bool DeployFiles
        {
            get
            {
                return checkBoxDeployFiles.Checked;
            }
            set
            {
                checkBoxDeployFiles.Checked = value;
            }
        }

        public bool DeployStructure
        {
            get
            {
                return checkBoxDeployStructure.Checked;
            }
            set
            {
                checkBoxDeployStructure.Checked = value;
            }
        }

        /// <summary>
        /// Disabling a box keeps its Checked value, so DeployFiles still reports that value while
        /// the box is locked.
        /// </summary>
        public bool DeployFilesEnabled
        {
            get
            {
                return checkBoxDeployFiles.Enabled;
            }
            set
            {
                checkBoxDeployFiles.Enabled = value;
            }
        }

        public bool DeployStructureEnabled
        {
            get
            {
                return checkBoxDeployStructure.Enabled;
            }
            set
            {
                checkBoxDeployStructure.Enabled = value;
            }
        }

        public bool DeploySecurity
        {
            get
            {
                return checkBoxDeploySecurity.Checked;
            }
            set
            {
                checkBoxDeploySecurity.Checked = value;
            }
        }

        public bool DeploySecurityEnabled
        {
            get
            {
                return checkBoxDeploySecurity.Enabled;
            }
            set
            {
                checkBoxDeploySecurity.Enabled = value;
            }
        }
        #endregion

        #region Component Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.label1 = new Label();
            this.label2 = new Label();
            this.checkBoxDeployStructure = new CheckBox();
            this.checkBoxDeployFiles = new CheckBox();
            this.checkBoxDeploySecurity = new CheckBox();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.Anchor = (((AnchorStyles.Top | AnchorStyles.Left)
                        | AnchorStyles.Right));
            this.label1.Font = new Font("Microsoft Sans Serif", 14F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(177)));
            this.label1.Location = new Point(36, 65);
            this.label1.Name = "label1";
            this.label1.Size = new Size(291, 48);
            this.label1.TabIndex = 0;
            this.label1.Text = "Deploy Wizard";
            // 
            // label2
            // 
            this.label2.Anchor = (((AnchorStyles.Top | AnchorStyles.Left)
                        | AnchorStyles.Right));
            this.label2.Location = new Point(36, 129);
            this.label2.Name = "label2";
            this.label2.Size = new Size(398, 96);
            this.label2.TabIndex = 1;
            this.label2.Text = "Welcome to the Deploy wizard. This wizard will guide you through the process of " +
                "deploying items to Sharepoint Portal Server 2003 server.";
            // 
            // checkBoxDeployStructure
            // 
            this.checkBoxDeployStructure.Checked = true;
            this.checkBoxDeployStructure.CheckState = CheckState.Checked;
            this.checkBoxDeployStructure.FlatStyle = FlatStyle.System;
            this.checkBoxDeployStructure.Location = new Point(60, 249);
            this.checkBoxDeployStructure.Name = "checkBoxDeployStructure";
            this.checkBoxDeployStructure.Size = new Size(155, 16);
            this.checkBoxDeployStructure.TabIndex = 2;
            this.checkBoxDeployStructure.Text = "Deploy structure";
            // 
            // checkBoxDeployFiles
            // 
            this.checkBoxDeployFiles.Checked = true;
            this.checkBoxDeployFiles.CheckState = CheckState.Checked;
            this.checkBoxDeployFiles.FlatStyle = FlatStyle.System;
            this.checkBoxDeployFiles.Location = new Point(60, 273);
            this.checkBoxDeployFiles.Name = "checkBoxDeployFiles";
            this.checkBoxDeployFiles.Size = new Size(155, 16);
            this.checkBoxDeployFiles.TabIndex = 3;
            this.checkBoxDeployFiles.Text = "Deploy files";
            // 
            // checkBoxDeploySecurity
            // 
            this.checkBoxDeploySecurity.Checked = true;
            this.checkBoxDeploySecurity.CheckState = CheckState.Checked;
            this.checkBoxDeploySecurity.FlatStyle = FlatStyle.System;
            this.checkBoxDeploySecurity.Location = new Point(60, 297);
            this.checkBoxDeploySecurity.Name = "checkBoxDeploySecurity";
            this.checkBoxDeploySecurity.Size = new Size(155, 16);
            this.checkBoxDeploySecurity.TabIndex = 4;
            this.checkBoxDeploySecurity.Text = "Deploy security";
            // 
            // DeployWizardPanelIntroduction
            // 
            this.BackColor = Color.White;
            this.ClientSize = new Size(453, 391);
            this.Controls.Add(this.checkBoxDeploySecurity);
            this.Controls.Add(this.checkBoxDeployFiles);
            this.Controls.Add(this.checkBoxDeployStructure);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.label1);
            this.Name = "DeployWizardPanelIntroduction";
            this.Text = "DeployWizardPanelIntroduction";
            this.ResumeLayout(false);

        }
        #endregion
    }
}
