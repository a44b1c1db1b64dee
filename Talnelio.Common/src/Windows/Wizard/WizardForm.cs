/*
 * Hosts a step-by-step wizard window driven by a WizardManager. The manager raises
 * WizardStepChanged, OnStepChanged swaps in the new step's panel, and UpdateForm picks the
 * intro/final or standard layout and sets the button states from the step's flags. Button clicks
 * become the public navigation events, each carrying the current step, and the owner handles them
 * to move the manager on. AutoNext, AutoFinishExport and AutoFinishReExport press Next and Done in
 * code for unattended runs, running on the UI thread through RunOnUiThread, and one of them waits
 * on the formUpdated event that UpdateForm sets after each refresh. The user cannot close the form
 * unless AllowClose is set.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Reflection;
using System.Threading;
using Talnelio.Common.Windows.Wizard;
using System.Diagnostics;
using System.Windows.Forms;
using System.Timers;

namespace Talnelio.Common.Windows.Wizard
{
    /// <summary>
    /// Represents a wizard form.
    /// </summary>
    public class WizardForm : Form
    {
        #region Callbacks
        /// <summary>
        /// Occurs when the user hits "Next".
        /// </summary>
        public event EventHandler<WizardNavigationEventArgs> NextButtonPressed;

        /// <summary>
        /// Occurs when the user hits "Back".
        /// </summary>
        public event EventHandler<WizardNavigationEventArgs> BackButtonPressed;

        /// <summary>
        /// Occurs when the user hits "Cancel".
        /// </summary>
        public event EventHandler<WizardNavigationEventArgs> CancelButtonPressed;

        /// <summary>
        /// Occurs when the user hits "Pause".
        /// </summary>
        public event EventHandler<WizardNavigationEventArgs> PauseButtonPressed;
        /// <summary>
        /// Raised instead of PauseButtonPressed while the manager reports it is paused;
        /// pauseResumePictureBox_Clicked makes that choice.
        /// </summary>
        public event EventHandler<WizardNavigationEventArgs> ResumeButtonPressed;

        /// <summary>
        /// Occurs when the user hits "Done".
        /// </summary>
        public event EventHandler<WizardNavigationEventArgs> DoneButtonPressed;

        /// <summary>
        /// Copies the event to a local before the null check, so an unsubscribe between the check
        /// and the call cannot leave a null delegate; the Back, Cancel and Done raisers follow the
        /// same pattern.
        /// </summary>
        void OnNextButtonPressed(object sender, WizardNavigationEventArgs e)
        {
            EventHandler<WizardNavigationEventArgs> handler = NextButtonPressed;
            if (handler == null)
                return;

            handler(sender, e);
        }

        void OnBackButtonPressed(object sender, WizardNavigationEventArgs e)
        {
            EventHandler<WizardNavigationEventArgs> handler = BackButtonPressed;
            if (handler == null)
                return;
            handler(sender, e);
        }

        void OnCancelButtonPressed(object sender, WizardNavigationEventArgs e)
        {
            EventHandler<WizardNavigationEventArgs> handler = CancelButtonPressed;
            if (handler == null)
                return;

            handler(sender, e);
        }

        /// <summary>
        /// Can be wired to a System.Timers.Timer as well as to a click. When the sender is a timer,
        /// its interval is set to 86,400,000 ms, so it will not fire again for a day. The event is
        /// raised only while the pause/resume button is enabled, and it passes that button as
        /// sender rather than the original sender.
        /// </summary>
        public void RaisePauseButtonPressed(object sender, System.EventArgs e)
        {
            System.Timers.Timer tmr; tmr = sender as System.Timers.Timer;
            if (tmr != null)
            {
                tmr.Interval = 86400000;
            }

            if (pauseResumePictureBox.Enabled)
            {
                EventHandler<WizardNavigationEventArgs> handler = PauseButtonPressed;
                if (handler == null)
                    return;

                handler(pauseResumePictureBox, new WizardNavigationEventArgs(CurrentStep));
            }
        }

        /// <summary>
        /// Mirrors RaisePauseButtonPressed but raises ResumeButtonPressed, with the same timer
        /// handling and the same enabled check.
        /// </summary>
        public void RaiseResumeButtonPressed(object sender, System.EventArgs e)
        {
            System.Timers.Timer tmr; tmr = sender as System.Timers.Timer;
            if (tmr != null)
            {
                tmr.Interval = 86400000;
            }

            if (pauseResumePictureBox.Enabled)
            {
                EventHandler<WizardNavigationEventArgs> handler = ResumeButtonPressed;
                if (handler == null)
                    return;

                handler(pauseResumePictureBox, new WizardNavigationEventArgs(CurrentStep));
            }
        }

        void OnDoneButtonPressed(object sender, WizardNavigationEventArgs e)
        {
            EventHandler<WizardNavigationEventArgs> handler = DoneButtonPressed;
            if (handler == null)
                return;

            handler(sender, e);
        }                
        #endregion

        /// <summary>
        /// Step titles and title prefixes that AutoNext treats as steps to advance through without
        /// user input.
        /// </summary>
        private const string AutoNextStepTitle1 = "<auto next step title 1>";
        private const string AutoNextStepTitle2 = "<auto next step title 2>";
        private const string AutoNextStepTitle3 = "<auto next step title 3>";
        private const string AutoNextStepTitle4 = "<auto next step title 4>";
        private const string AutoNextStepTitle5 = "<auto next step title 5>";
        private const string AutoNextStepTitle6 = "<auto next step title 6>";
        private const string AutoNextStepPrefix1 = "<auto next step prefix 1>";
        private const string AutoNextStepPrefix2 = "<auto next step prefix 2>";

        /// <summary>
        /// Maps each navigation control to its localized caption; the manager constructor clears
        /// and refills it.
        /// </summary>
        private readonly Dictionary<WizardControl, string> localizedControls = new Dictionary<WizardControl, string>();

        private WizardStep currentStep;        
        private bool allowClose;
        private readonly WizardManager manager;
        /// <summary>
        /// Win32 class style that removes the title-bar close button; CreateParams ORs it into the
        /// window class style.
        /// </summary>
        private const int CP_NOCLOSE_BUTTON = 0x200;
        /// <summary>
        /// Either 0 or 1. It shifts the step index at which Next and Back enable or disable Finish:
        /// it is set to 1 when AutoNextStepTitle2 is seen and reset to 0 on returning to the Select
        /// Import Type step.
        /// </summary>
        private int firstStep;
        /// <summary>
        /// Step index seen by the previous AutoNext call; -1 means none yet, so the first call can
        /// never look stalled.
        /// </summary>
        private int stepIndex = -1;

        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="WizardForm"/> class.
        /// </summary>
        public WizardForm()
        {
            // Without a manager, only the designer layout is built and Finish is hidden;
            // UpdateForm, Cancel_Click, Next_Click and the other methods that read manager need
            // the other constructor.
            InitializeComponent();
            ShowFinishButton(false);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="WizardForm"/> class and specifies
        /// options from the manager.
        /// </summary>
        public WizardForm(WizardManager manager)
        {
            this.manager = manager;
            // Subscribed before the controls exist; Dispose removes this handler so the manager
            // does not keep the form reachable.
            manager.WizardStepChanged += new EventHandler<WizardStepUpdatedEventArgs>(OnStepChanged);

            InitializeComponent();

            this.SizeChanged += new EventHandler(WizardForm_SizeChanged);
            this.ClientSizeChanged += new EventHandler(WizardForm_ClientSizeChanged);

            // Tags link each button to its WizardControl value, the same keys used in
            // localizedControls.
            doneButton.Tag = WizardControl.Done;
            backButton.Tag = WizardControl.Back;
            nextButton.Tag = WizardControl.Next;
            cancelButton.Tag = WizardControl.Cancel;
            pauseResumePictureBox.Tag = WizardControl.Pause;

            localizedControls.Clear();
            localizedControls.Add(WizardControl.Next, Localization.Strings.Next);
            localizedControls.Add(WizardControl.Back, Localization.Strings.BackP);
            localizedControls.Add(WizardControl.Cancel, Localization.Strings.Cancel);
            localizedControls.Add(WizardControl.Done, Localization.Strings.Finish);

            // Shows the form in the taskbar unless the process name begins with the checked text,
            // because IndexOf returns 0 only for a match at the start.
            if (Process.GetCurrentProcess().ProcessName.IndexOf("Commander") != 0)
            {
                ShowInTaskbar = true;
            }

            // For one specific process name, the side label shows a build string made from the
            // application's product version.
            if (Process.GetCurrentProcess().ProcessName == "Spclient")
            {
                wizardLabel.Text = "Build 3 " + Application.ProductVersion;
            }

            Text = manager.Title;
            ShowFinishButton(false);

            // CurrentStep is still null at this point, so this call returns at once; the layout is
            // filled in by the first WizardStepChanged or SetStep.
            UpdateForm();            
        }

        private void WizardForm_ClientSizeChanged(object sender, EventArgs e)
        {
        }

        private void WizardForm_SizeChanged(object sender, EventArgs e)
        {
        }
        #endregion

        #region Properties
        /// <summary>
        /// Gets or sets the logo image.        
        /// </summary>        
        public Image Logo
        {
            get { return logoPictureBox.Image; }
            set { logoPictureBox.Image = value; }
        }

        /// <summary>
        /// Gets or sets the side image.
        /// </summary>        
        public Image SideImage
        {
            get { return sideImage.Image; }
            set
            {
                sideImage.Image = value;
                // The side picture box takes the image's own width; UpdateForm adds
                // sideImage.Width when it auto-sizes intro and final pages.
                sideImage.Width = value.Width;
            }
        }

        /// <summary>
        /// Gets or sets the current step.
        /// </summary>      
        /// <value>The current step.</value>
        public WizardStep CurrentStep
        {
            get { return currentStep; }
            set { currentStep = value; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether to allow close.
        /// </summary>
        public bool AllowClose
        {
            get { return allowClose; }
            set { allowClose = value; }
        }

        protected override CreateParams CreateParams
        {
            get
            {
                CreateParams createParams = base.CreateParams;
                // Adding the no-close class style hides the close button; together with
                // WizardForm_Closing, this keeps the user from closing the window.
                createParams.ClassStyle = createParams.ClassStyle | CP_NOCLOSE_BUTTON;
                return createParams;
            }
        }
        #endregion

        #region Event Handlers
        private void Cancel_Click(object sender, System.EventArgs e)
        {
            // Only a Yes answer goes on to raise CancelButtonPressed; any other answer leaves the
            // wizard as it was.
            if (MessageBox.Show(this, "Are you sure that you want to cancel and exit the program?", manager.Title,
                                MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes)
                return;

            WizardNavigationEventArgs args = new WizardNavigationEventArgs(CurrentStep);

            OnCancelButtonPressed(sender, args);
        }

        private void Next_Click(object sender, System.EventArgs e)
        {
            // Finish-button rules apply only when the step's manager has the exporter title
            // checked here. With firstStep 0, Finish is enabled from step index 1 on; once
            // AutoNextStepTitle2 is seen, firstStep is 1 and the threshold drops to 0. This runs
            // before the event is raised, so it tests the step being left.
            if(CurrentStep.Manager.Title.Equals("Wizard Exporter"))
            {
                if (CurrentStep.Title.Equals(AutoNextStepTitle2))
                    firstStep = 1;

                if (CurrentStep.StepIndex >= (1 - firstStep))
                {
                    EnableFinishButton(true);
                }
            }

            // Set before the event is raised, so it is already true while NextButtonPressed
            // handlers run.
            manager.isNextButtonClicked = true;
            OnNextButtonPressed(sender, new WizardNavigationEventArgs(CurrentStep));
        }

        private void Back_Click(object sender, System.EventArgs e)
        {
            // Counterpart of Next_Click for the exporter. With firstStep 1, leaving any step with
            // index up to 2 disables Finish; with firstStep 0, only index 2 does, through the
            // second check.
            if(CurrentStep.Manager.Title.Equals("Wizard Exporter"))
            {
                if (firstStep > 0 && CurrentStep.StepIndex <= (1 + firstStep))
                {
                    EnableFinishButton(false);
                }
                if(CurrentStep.StepIndex == 2)
                {
                    EnableFinishButton(false);
                }
            }
            OnBackButtonPressed(sender, new WizardNavigationEventArgs(CurrentStep));

            // Read after the event, so CurrentStep is whatever step the handlers left current.
            // Landing on Select Import Type resets firstStep to 0.
            if(CurrentStep.Title.Equals("Select Import Type"))
            {
                firstStep = 0;
            }
        }

        private void Done_Click(object sender, System.EventArgs e)
        {
            WizardNavigationEventArgs args = new WizardNavigationEventArgs(CurrentStep);

            OnDoneButtonPressed(sender, args);
        }

        /// <summary>
        /// Finish handler: marks an auto-finish run for AutoNext and for the manager, then
        /// simulates a Next press so the normal Next path runs.
        /// </summary>
        private void DoneControl_Clicked(object sender, System.EventArgs e)
        {
            isAutoFinishExport = true;
            manager.IsFinishedButtonClicked = true;
            nextButton.PerformClick();
        }

        private void WizardForm_Closing(object sender, CancelEventArgs e)
        {
            // Closing is cancelled unless AllowClose is set. When it is allowed, the manager is
            // told the form is closed, which makes later UpdateForm calls return early.
            if (AllowClose)
                manager.FormClosed = true;
            else
                e.Cancel = true;
        }

        private void WizardForm_VisibleChanged(object sender, EventArgs e)
        {
            // VisibleChanged fires when the form is shown and when it is hidden. Next is pressed
            // at once only when the delta option is on, the entry assembly has the checked name
            // and the current step is Select Import Type.
            if (Options.OptionDeployAsDeltaMigration
                && System.Reflection.Assembly.GetEntryAssembly().GetName().Name == "Commander"
                && CurrentStep.Title == "Select Import Type")
            {
                nextButton.PerformClick();
            }

            if (Options.OptionAutoMigration
                && System.Reflection.Assembly.GetEntryAssembly().GetName().Name == "Commander"
                && CurrentStep.Title == "Select Import Type")
            {
                // Finish is enabled just for the simulated click and disabled again right after.
                EnableFinishButton(true);
                finishButton.PerformClick();
                EnableFinishButton(false);
            }
        }

        private void pauseResumePictureBox_Clicked(object sender, EventArgs b)
        {
            // manager.Paused decides which event is raised; the button caption is changed
            // separately, through RenamePauseButton.
            if(manager.Paused)
                RaiseResumeButtonPressed(sender, b);
            else
                RaisePauseButtonPressed(sender, b);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Unhooks the handler added in the manager constructor; manager is null when the
                // parameterless constructor was used.
                if (manager != null)
                    manager.WizardStepChanged -= OnStepChanged;

                if (components != null)
                    components.Dispose();
            }
                        
            base.Dispose(disposing);
        }
        #endregion

        #region Windows Form Designer generated code
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.Button doneButton;
        private System.Windows.Forms.Button backButton;
        private System.Windows.Forms.Button finishButton;
        private System.Windows.Forms.Button nextButton;
        private System.Windows.Forms.Button cancelButton;
        private System.Windows.Forms.Panel topPanel;
        private System.Windows.Forms.PictureBox logoPictureBox;
        private System.Windows.Forms.Label titleLabel;
        private System.Windows.Forms.Label overviewLabel;
        private System.Windows.Forms.PictureBox sideImage;
        private System.Windows.Forms.Panel bottomPanel;
        private System.Windows.Forms.Panel pnlWizard;
        private System.Windows.Forms.Panel pnlMigration;
        private System.Windows.Forms.Panel stepControl;
        private System.Windows.Forms.Panel pnlBody;
        private System.Windows.Forms.ToolTip toolTip;
        private System.Windows.Forms.Label wizardLabel;
        private System.Windows.Forms.FlowLayoutPanel buttonFlowLayout;
        private System.Windows.Forms.Label stepNumberPauseLbl;
        private System.Windows.Forms.Button pauseResumePictureBox;

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.doneButton = new System.Windows.Forms.Button();
            this.backButton = new System.Windows.Forms.Button();
            this.finishButton = new System.Windows.Forms.Button();
            this.nextButton = new System.Windows.Forms.Button();
            this.cancelButton = new System.Windows.Forms.Button();
            this.topPanel = new System.Windows.Forms.Panel();
            this.overviewLabel = new System.Windows.Forms.Label();
            this.titleLabel = new System.Windows.Forms.Label();
            this.logoPictureBox = new System.Windows.Forms.PictureBox();
            this.stepControl = new System.Windows.Forms.Panel();
            this.pnlBody = new System.Windows.Forms.Panel();
            this.sideImage = new System.Windows.Forms.PictureBox();
            this.wizardLabel = new System.Windows.Forms.Label();
            this.bottomPanel = new System.Windows.Forms.Panel();
            this.buttonFlowLayout = new System.Windows.Forms.FlowLayoutPanel();
            this.stepNumberPauseLbl = new System.Windows.Forms.Label();
            this.pauseResumePictureBox = new System.Windows.Forms.Button();
            this.pnlWizard = new System.Windows.Forms.Panel();
            this.pnlMigration = new System.Windows.Forms.Panel();
            this.toolTip = new System.Windows.Forms.ToolTip(this.components);
            this.topPanel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.logoPictureBox)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.sideImage)).BeginInit();
            this.sideImage.SuspendLayout();
            this.bottomPanel.SuspendLayout();
            this.buttonFlowLayout.SuspendLayout();
            this.pnlWizard.SuspendLayout();
            this.pnlMigration.SuspendLayout();
            this.SuspendLayout();
            // 
            // doneButton
            // 
            this.doneButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.doneButton.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.doneButton.Location = new System.Drawing.Point(365, 11);
            this.doneButton.Name = "doneButton";
            this.doneButton.Size = new System.Drawing.Size(72, 23);
            this.doneButton.TabIndex = 0;
            this.doneButton.Text = "&Done";
            this.doneButton.Click += new System.EventHandler(this.Done_Click);
            // 
            // backButton
            // 
            this.backButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.backButton.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.backButton.Location = new System.Drawing.Point(50, 11);
            this.backButton.Name = "backButton";
            this.backButton.Size = new System.Drawing.Size(72, 23);
            this.backButton.TabIndex = 1;
            this.backButton.Text = Localization.Strings.BackHL;            
            this.backButton.Click += new System.EventHandler(this.Back_Click);
            // 
            // finishButton
            // 
            this.finishButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.finishButton.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.finishButton.Location = new System.Drawing.Point(287, 11);
            this.finishButton.Name = "finishButton";
            this.finishButton.Size = new System.Drawing.Size(72, 23);
            this.finishButton.TabIndex = 0;
            this.finishButton.TabStop = false;
            this.finishButton.Text = "&Finish";
            this.finishButton.Click += new System.EventHandler(this.DoneControl_Clicked);
            // 
            // nextButton
            // 
            this.nextButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.nextButton.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.nextButton.Location = new System.Drawing.Point(209, 11);
            this.nextButton.Name = "nextButton";
            this.nextButton.Size = new System.Drawing.Size(72, 23);
            this.nextButton.TabIndex = 2;
            this.nextButton.Text = Localization.Strings.NextHR;
            this.nextButton.Click += new System.EventHandler(this.Next_Click);
            // 
            // cancelButton
            // 
            this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.cancelButton.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.cancelButton.Location = new System.Drawing.Point(447, 11);
            this.cancelButton.Name = "cancelButton";
            this.cancelButton.Size = new System.Drawing.Size(72, 23);
            this.cancelButton.TabIndex = 3;
            this.cancelButton.Text = Localization.Strings.Cancel;
            this.cancelButton.Click += new System.EventHandler(this.Cancel_Click);
            // 
            // topPanel
            // 
            this.topPanel.BackColor = System.Drawing.Color.White;
            this.topPanel.Controls.Add(this.overviewLabel);
            this.topPanel.Controls.Add(this.titleLabel);
            this.topPanel.Controls.Add(this.logoPictureBox);
            this.topPanel.Dock = System.Windows.Forms.DockStyle.Top;
            this.topPanel.Location = new System.Drawing.Point(0, 0);
            this.topPanel.Name = "topPanel";
            this.topPanel.Size = new System.Drawing.Size(530, 59);
            this.topPanel.TabIndex = 5;
            // 
            // overviewLabel
            // 
            this.overviewLabel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
            this.overviewLabel.Location = new System.Drawing.Point(16, 17);
            this.overviewLabel.Name = "overviewLabel";
            this.overviewLabel.Size = new System.Drawing.Size(450, 42);
            this.overviewLabel.TabIndex = 9;
            this.overviewLabel.Text = "label2";
            // 
            // titleLabel
            // 
            this.titleLabel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
            this.titleLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(177)));
            this.titleLabel.Location = new System.Drawing.Point(16, 3);
            this.titleLabel.Name = "titleLabel";
            this.titleLabel.Size = new System.Drawing.Size(450, 13);
            this.titleLabel.TabIndex = 8;
            this.titleLabel.Text = "label1";
            // 
            // logoPictureBox
            // 
            this.logoPictureBox.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.logoPictureBox.Location = new System.Drawing.Point(472, 0);
            this.logoPictureBox.Name = "logoPictureBox";
            this.logoPictureBox.Size = new System.Drawing.Size(56, 56);
            this.logoPictureBox.TabIndex = 6;
            this.logoPictureBox.TabStop = false;
            // 
            // stepControl
            // 
            this.stepControl.Dock = System.Windows.Forms.DockStyle.Fill;
            this.stepControl.Location = new System.Drawing.Point(0, 59);
            this.stepControl.Name = "stepControl";            
            this.stepControl.Size = new System.Drawing.Size(530, 274);
            this.stepControl.TabIndex = 6;
            // 
            // pnlBody
            // 
            this.pnlBody.Dock = DockStyle.Fill;
            this.pnlBody.Location = new System.Drawing.Point(184, 0);
            this.pnlBody.Name = "pnlBody";
            this.pnlBody.Size = new System.Drawing.Size(346, 333);            
            this.pnlBody.TabIndex = 8;
            // 
            // sideImage
            // 
            this.sideImage.Controls.Add(this.wizardLabel);
            this.sideImage.Dock = System.Windows.Forms.DockStyle.Left;
            this.sideImage.Location = new System.Drawing.Point(0, 0);
            this.sideImage.Name = "sideImage";
            this.sideImage.Size = new System.Drawing.Size(184, 333);
            this.sideImage.SizeMode = PictureBoxSizeMode.StretchImage;
            this.sideImage.TabIndex = 0;
            this.sideImage.TabStop = false;
            // 
            // wizardLabel
            // 
            this.wizardLabel.AutoSize = true;
            this.wizardLabel.BackColor = System.Drawing.Color.Transparent;
            this.wizardLabel.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.wizardLabel.ForeColor = System.Drawing.Color.White;
            this.wizardLabel.Location = new System.Drawing.Point(0, 320);
            this.wizardLabel.Name = "wizardLabel";
            this.wizardLabel.Size = new System.Drawing.Size(0, 13);
            this.wizardLabel.TabIndex = 0;
            this.wizardLabel.TextAlign = System.Drawing.ContentAlignment.BottomLeft;
            // 
            // bottomPanel
            // 
            this.bottomPanel.Controls.Add(this.buttonFlowLayout);
            this.bottomPanel.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.bottomPanel.Location = new System.Drawing.Point(0, 333);
            this.bottomPanel.Name = "bottomPanel";
            this.bottomPanel.Size = new System.Drawing.Size(530, 48);
            this.bottomPanel.TabIndex = 9;
            // 
            // buttonFlowLayout
            // 
            this.buttonFlowLayout.Controls.Add(this.cancelButton);
            this.buttonFlowLayout.Controls.Add(this.stepNumberPauseLbl);
            this.buttonFlowLayout.Controls.Add(this.doneButton);
            this.buttonFlowLayout.Controls.Add(this.finishButton);
            this.buttonFlowLayout.Controls.Add(this.nextButton);
            this.buttonFlowLayout.Controls.Add(this.pauseResumePictureBox);
            this.buttonFlowLayout.Controls.Add(this.backButton);
            this.buttonFlowLayout.Dock = System.Windows.Forms.DockStyle.Fill;
            this.buttonFlowLayout.FlowDirection = System.Windows.Forms.FlowDirection.RightToLeft;            
            this.buttonFlowLayout.Location = new System.Drawing.Point(0, 0);
            this.buttonFlowLayout.Name = "flowLayoutPanel1";
            this.buttonFlowLayout.Padding = new Padding(4, 8, 4, 4);
            this.buttonFlowLayout.Size = new System.Drawing.Size(530, 48);                        
            this.buttonFlowLayout.TabIndex = 0;            
            // 
            // stepNumberPauseLbl
            //             
            this.stepNumberPauseLbl.AutoSize = true;
            this.stepNumberPauseLbl.Location = new System.Drawing.Point(442, 10);
            this.stepNumberPauseLbl.Margin = new Padding(2);
            this.stepNumberPauseLbl.Name = "stepNumberPauseLbl";
            this.stepNumberPauseLbl.Size = new System.Drawing.Size(0, 13);
            this.stepNumberPauseLbl.TabIndex = 4;
            this.stepNumberPauseLbl.TextAlign = ContentAlignment.MiddleCenter;            
            // 
            // pauseResumePictureBox
            // 
            this.pauseResumePictureBox.Enabled = false;
            this.pauseResumePictureBox.Location = new System.Drawing.Point(128, 11);
            this.pauseResumePictureBox.Name = "pauseResumePictureBox";
            this.pauseResumePictureBox.Size = new System.Drawing.Size(75, 23);
            this.pauseResumePictureBox.TabIndex = 5;
            this.pauseResumePictureBox.Text = "Pause";
            this.pauseResumePictureBox.UseVisualStyleBackColor = true;
            this.pauseResumePictureBox.Click += new System.EventHandler(this.pauseResumePictureBox_Clicked);
            // 
            // pnlWizard
            // 
            this.pnlWizard.Controls.Add(this.stepControl);
            this.pnlWizard.Controls.Add(this.topPanel);
            this.pnlWizard.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pnlWizard.Location = new System.Drawing.Point(0, 0);
            this.pnlWizard.Name = "pnlWizard";
            this.pnlWizard.Size = new System.Drawing.Size(530, 333);
            this.pnlWizard.TabIndex = 10;
            // 
            // pnlMigration
            // 
            this.pnlMigration.Controls.Add(this.pnlBody);
            this.pnlMigration.Controls.Add(this.sideImage);
            this.pnlMigration.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pnlMigration.Location = new System.Drawing.Point(0, 0);
            this.pnlMigration.Name = "pnlMigration";
            this.pnlMigration.Size = new System.Drawing.Size(530, 333);
            this.pnlMigration.TabIndex = 11;
            // 
            // WizardForm
            // 
            this.AcceptButton = this.nextButton;
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.CancelButton = this.cancelButton;
            this.ClientSize = new System.Drawing.Size(530, 381);
            this.Controls.Add(this.pnlWizard);
            this.Controls.Add(this.pnlMigration);
            this.Controls.Add(this.bottomPanel);
            this.MinimumSize = new System.Drawing.Size(546, 398);
            this.Name = "WizardForm";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
            this.Text = "Insert Wizard Title";
            this.Closing += new System.ComponentModel.CancelEventHandler(this.WizardForm_Closing);
            this.VisibleChanged += new EventHandler(WizardForm_VisibleChanged);
            this.topPanel.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.logoPictureBox)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.sideImage)).EndInit();
            this.sideImage.ResumeLayout(false);
            this.sideImage.PerformLayout();
            this.bottomPanel.ResumeLayout(false);
            this.buttonFlowLayout.ResumeLayout(false);
            this.buttonFlowLayout.PerformLayout();
            this.pnlWizard.ResumeLayout(false);
            this.pnlMigration.ResumeLayout(false);
            this.ResumeLayout(false);

        }
        #endregion

        #region Set Step Logic
        /// <summary>
        /// Like the other button helpers below, this may be called from any thread. Off the UI
        /// thread, it queues the change with BeginInvoke and returns before the change is applied.
        /// </summary>
        public void ShowFinishButton(bool show)
        {
            if (InvokeRequired)
            {
                BeginInvoke((MethodInvoker)(() => finishButton.Visible = show));
            }
            else
            {
                finishButton.Visible = show;
            }            
        }

        /// <summary>
        /// Same thread handling as ShowFinishButton, applied to the Enabled state.
        /// </summary>
        public void EnableFinishButton(bool enable)
        {
            if(InvokeRequired)
            {
                BeginInvoke((MethodInvoker)(() => finishButton.Enabled = enable));
            }
            else
            {
                finishButton.Enabled = enable;
            }            
        }

        public void ShowPauseButton(bool visible)
        {
            if (InvokeRequired)
            {
                BeginInvoke((MethodInvoker)(() => pauseResumePictureBox.Visible = visible));
            }
            else
            {
                pauseResumePictureBox.Visible = visible;
            }
        }

        /// <summary>
        /// Takes the current caption and sets the opposite one: "Pause" becomes "Resume", and any
        /// other text, including other casing, becomes "Pause".
        /// </summary>
        public void RenamePauseButton(string Title)
        {
            if (Title.Equals("Pause"))
                Title = "Resume";
            else
                Title = "Pause";

            if (InvokeRequired)
            {
                BeginInvoke((MethodInvoker)(() => pauseResumePictureBox.Text = Title));
            }
            else
            {
                pauseResumePictureBox.Text = Title;
            }
        }

        /// <summary>
        /// Refreshes labels, layout and button states from CurrentStep. It returns early when there
        /// is no step or once the manager reports the form closed, and it re-posts itself to the UI
        /// thread when called from another thread.
        /// </summary>
        internal void UpdateForm()
        {            
            if (CurrentStep == null)
                return;

            if (manager.FormClosed)
                return;

            if (InvokeRequired)
                BeginInvoke((MethodInvoker)(() => UpdateForm()));
            else
            {
                titleLabel.Text = CurrentStep.Title;
                overviewLabel.Text = CurrentStep.Description;
                
                // When the description does not fit its label, the full text is set as a tooltip
                // on the title label; otherwise any earlier tooltip is cleared.
                if (Utils.TextOverflowsControl(overviewLabel, overviewLabel.Text))
                    toolTip.SetToolTip(titleLabel, overviewLabel.Text);
                else
                    toolTip.SetToolTip(titleLabel, null);

                // The header collapses to height 0 when the step has neither title nor
                // description; otherwise it keeps its 59-pixel designer height, which the
                // standard-page auto-size below adds in.
                if (string.IsNullOrEmpty(CurrentStep.Title) && string.IsNullOrEmpty(CurrentStep.Description) )
                    topPanel.Height = 0;
                else
                    topPanel.Height = 59;

                // Introduction and Final pages use the migration layout with the side image; only
                // a Final page shows Done instead of Next and hides Finish.
                if (CurrentStep.Type == PageType.Introduction || CurrentStep.Type == PageType.Final)
                {                
                    pnlWizard.Visible = false;
                    pnlMigration.Visible = true;
                    doneButton.Visible = CurrentStep.Type == PageType.Final;
                    nextButton.Visible = !(CurrentStep.Type == PageType.Final);
                    if (CurrentStep.Type == PageType.Final)
                        finishButton.Visible = false;

                    pnlBody.Controls.Clear();
                    pnlBody.Controls.Add(CurrentStep.Panel);
                    CurrentStep.Panel.Location = new Point(0, 0);

                    // Auto-size fits the window to the panel. For example, a 184-wide side image
                    // and a 346x333 panel plus the 48-high button bar give a 530x381 client area.
                    // Without auto-size and without resizing, the window gets a fixed 512x420
                    // outer size.
                    if (manager.AutoSize)
                        ClientSize = new Size(sideImage.Width + CurrentStep.Panel.Width, CurrentStep.Panel.Height + bottomPanel.Height);
                    else if (!manager.AllowResizing)
                        Size = new Size(512, 420);

                }
                else if (CurrentStep.Type == PageType.Standard)                
                {
                    pnlWizard.Visible = true;
                    pnlMigration.Visible = false;
                    doneButton.Visible = CurrentStep.DoneEnabled;
                    // Next stays visible when it is enabled or when Done is not offered, so a
                    // standard page always shows at least one forward button.
                    nextButton.Visible = CurrentStep.NextEnabled || !CurrentStep.DoneEnabled;                    
                    
                    stepControl.Controls.Clear();
                    stepControl.Controls.Add(CurrentStep.Panel);
                    CurrentStep.Panel.Location = new Point(0, 0);                   

                    // Standard pages take their width from the panel, and their height from the
                    // panel plus the bottom bar plus the header (0 or 59).
                    if (manager.AutoSize)
                        ClientSize = new Size(CurrentStep.Panel.Width, CurrentStep.Panel.Height + bottomPanel.Height + topPanel.Height);
                    else if (!manager.AllowResizing)
                        Size = new Size(512, 420);
                    
                }

                // Docking is set only after the client size is worked out from the panel's own
                // size, so the sizes read above are the panel's natural ones.
                CurrentStep.Panel.Dock = DockStyle.Fill;
                
                if(doneButton.Visible)                
                    doneButton.Select();

                this.pauseResumePictureBox.Visible = CurrentStep.PauseEnabled;

                // Button states come straight from the step's flags; the pause button's Enabled
                // state also gates RaisePauseButtonPressed and RaiseResumeButtonPressed.
                backButton.Enabled = CurrentStep.BackEnabled;
                nextButton.Enabled = CurrentStep.NextEnabled;
                doneButton.Enabled = CurrentStep.DoneEnabled;
                pauseResumePictureBox.Enabled = CurrentStep.PauseEnabled;
                cancelButton.Enabled = CurrentStep.CancelEnabled;

                if (nextButton.Enabled)
                {
                    nextButton.Focus();
                    AcceptButton = nextButton;
                }

                // Done is checked after Next, so when both are enabled, Done gets the focus and
                // becomes the Enter-key button.
                if (doneButton.Enabled)
                {
                    doneButton.Focus();
                    AcceptButton = doneButton;
                }

                // Signals AutoFinishReExport, which waits on this event from a worker thread
                // between steps; being auto-reset, each refresh releases one wait.
                formUpdated.Set();
            } 
        }

        /// <summary>
        /// Sets the step directly, without releasing the previous panel or recreating this one,
        /// unlike OnStepChanged.
        /// </summary>
        public void SetStep(WizardStep step)
        {
            CurrentStep = step;

            CurrentStep.Panel.Initialize();

            UpdateForm();
        }

        /// <summary>
        /// Handler for the manager's step change: releases the old step's panel only when the step
        /// actually changes, recreates and initializes the new panel, then refreshes the form, with
        /// UpdateForm handling the thread switch.
        /// </summary>
        void OnStepChanged(object sender, WizardStepUpdatedEventArgs e)
        {
            if (CurrentStep != null && CurrentStep != e.Step)
                CurrentStep.ReleasePanel();

            CurrentStep = e.Step;

            CurrentStep.RecreatePanel();

            if (CurrentStep.Panel != null)
                CurrentStep.Panel.Initialize();

            UpdateForm();
        }
        #endregion

        /// <summary>
        /// Set by the Finish button so that the next AutoNext call runs in auto-finish mode;
        /// cleared when AutoNext finds the wizard stalled on a step.
        /// </summary>
        private bool isAutoFinishExport = false;
        /// <summary>
        /// Starts unset, and UpdateForm sets it after every completed refresh.
        /// </summary>
        private readonly AutoResetEvent formUpdated = new AutoResetEvent(false);
        /// <summary>
        /// Advances the wizard one step in unattended runs. It acts only when the entry assembly
        /// has the checked name and either the delta option or auto-finish mode is on. With
        /// checkIfEnabled, it does nothing unless Next is enabled or the Summary step can finish.
        /// </summary>
        public void AutoNext(bool checkIfEnabled)
        {
            bool canFinish = CurrentStep.Title.Equals("Summary") && doneButton.Enabled;

            if (checkIfEnabled && !(nextButton.Enabled || canFinish))
                return;

            bool isCommander;
            isCommander = System.Reflection.Assembly.GetEntryAssembly().GetName().Name == "Commander";

            bool enableForDelta = Options.OptionDeployAsDeltaMigration && isCommander;
            bool autoFinish = (isAutoFinishExport || Options.OptionAutoMigration) && isCommander;

            if (!enableForDelta && !autoFinish)
                return;

            // Stall check: the run stops and Finish is shown to the user when the step index
            // matches the previous call's, auto-finish is on and the step is not Extraction
            // Complete. For example, with 4 recorded and Next not moving on, the next call still
            // sees 4 and stops.
            if (stepIndex == CurrentStep.StepIndex && autoFinish && !CurrentStep.Title.Equals("Extraction Complete"))
            {
                isAutoFinishExport = false;
                ShowFinishButton(true);
                return;
            }

            stepIndex = CurrentStep.StepIndex;

            ShowFinishButton(false);

            // Only steps with these titles or prefixes are advanced automatically; any other step
            // waits for the user.
            if (CurrentStep.Title == AutoNextStepTitle1
                || CurrentStep.Title == AutoNextStepTitle2
                || CurrentStep.Title == AutoNextStepTitle3
                || CurrentStep.Title == AutoNextStepTitle4
                || CurrentStep.Title == AutoNextStepTitle5
                || CurrentStep.Title.StartsWith(AutoNextStepPrefix1)
                || CurrentStep.Title.StartsWith(AutoNextStepPrefix2)
                || CurrentStep.Title == "Extraction Complete"
                || CurrentStep.Title == AutoNextStepTitle6)
            {
                RunOnUiThread(() => nextButton.PerformClick());
            }

            // On a Summary step that can finish, Done is pressed with the default-deploy setting
            // taken from auto-finish mode, then disabled so it cannot be pressed a second time.
            if (canFinish)
            {
                RunOnUiThread(() =>
                {
                    Talnelio.Common.Utils.DeployWithDefaultSettings = autoFinish;
                    doneButton.PerformClick();
                    doneButton.Enabled = false;
                });
            }
        }
        

        /// <summary>
        /// Presses Next on the UI thread until the Export Completed Successfully step is current
        /// with Done enabled, then presses Done. DoEvents runs between presses so that queued step
        /// changes and form updates are processed.
        /// </summary>
        public void AutoFinishExport(bool checkIfEnabled)
        {
            RunOnUiThread(() =>
            {
                while (!CurrentStep.Title.Equals("Export Completed Successfully") || !doneButton.Enabled)
                {
                    nextButton.PerformClick();
                    Application.DoEvents();
                }

                doneButton.PerformClick();
                doneButton.Enabled = false;
            });
        }

        /// <summary>
        /// Has the same goal as AutoFinishExport but loops on the calling thread. Next is pressed
        /// only when the step allows it; then a worker thread blocks on formUpdated until
        /// UpdateForm has run, while on the UI thread messages are pumped instead.
        /// </summary>
        public void AutoFinishReExport()
        {
            while (!CurrentStep.Title.Equals("Export Completed Successfully") || !doneButton.Enabled)
            {
                if (CurrentStep.NextEnabled)
                {
                    RunOnUiThread(() => nextButton.PerformClick());
                }

                if (InvokeRequired)
                    formUpdated.WaitOne();
                else
                    Application.DoEvents();
            }

            doneButton.PerformClick();
            doneButton.Enabled = false;
        }

        /// <summary>
        /// Runs the action on the UI thread and waits for it, using Invoke when called from another
        /// thread. A disposed form is ignored without logging, and other failures, from Invoke or
        /// from a direct call, are logged and swallowed, so callers never see an exception.
        /// </summary>
        private void RunOnUiThread(MethodInvoker action)
        {
            try
            {
                if (InvokeRequired)
                {
                    try
                    {
                        Invoke(action);
                    }
                    catch (ObjectDisposedException)
                    {
                    }
                    catch (Exception ex)
                    {
                        Log.DebugWrite("WizardForm", ex, "Invoke failed");
                    }
                }
                else
                {
                    action();
                }
            }
            catch (Exception ex)
            {
                Log.DebugWrite("WizardForm", ex, "Action failed");
            }
        }
    }
}
