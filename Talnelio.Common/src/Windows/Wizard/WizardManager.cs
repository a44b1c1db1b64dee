using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Windows.Forms;

using Talnelio.Common.MessageBoxes;

namespace Talnelio.Common.Windows.Wizard
{
	/// <summary>
	/// A wizard manager with tons of features. (Such as easy customizing, multiple and various control support.
	/// </summary>
    public class WizardManager
	{
        public event EventHandler<WizardStepUpdatedEventArgs> WizardStepChanged;
        public event EventHandler<WizardNavigationEventArgs> CancelButtonPressed;
        public event EventHandler<WizardNavigationEventArgs> BackButtonPressed;
        public event EventHandler<WizardNavigationEventArgs> NextButtonPressed;
        public event EventHandler<WizardNavigationEventArgs> DoneButtonPressed;
        public event EventHandler<WizardNavigationEventArgs> PauseButtonPressed;
        public event EventHandler<WizardNavigationEventArgs> ResumeButtonPressed;

		/// <summary>
		/// Whether or not the migration has been paused.
		/// </summary>
		public bool Paused { get; private set; }

		/// <summary>
		/// Whether or not the migration has been canceled.
		/// </summary>
		public bool Canceled { get; private set; }

		/// <summary>
		/// Whether or not the migration has been finished.
		/// </summary>
		public bool Finished { get; private set; }

        /// <summary>
        /// The wizards logo.
        /// </summary>
        public Image Logo
		{
			get { return WizardForm.Logo; }
			set { WizardForm.Logo = value; }
		}

        /// <summary>
        /// The wizards side image.
        /// </summary>
        public Image SideImage
		{
			get { return WizardForm.SideImage; }
			set { WizardForm.SideImage = value; }
		}

        /// <summary>
		/// Gets or sets the first wizard step.
		/// </summary>
        public WizardStep FirstStep
        {
            get { return firstStep; }
            set
            {
                lock (wizardSteps)
                {
                    // Setting FirstStep appends the step when it is missing but does not set its
                    // StepIndex or subscribe its events as AddStep does. Add it through AddStep
                    // first so RunWizard starts from the right index.
                    if(!wizardSteps.Contains(value))
                        wizardSteps.Add(value);

                    firstStep = value;
                }
            }
        }

		/// <summary>
		/// Gets the current wizard step.
		/// </summary>
		public WizardStep CurrentStep { get; private set; }

		/// <summary>
		/// Gets the wizard form.
		/// </summary>
		public WizardForm WizardForm { get; private set; }

		/// <summary>
		/// Gets or sets the title of this wizard.
		/// </summary>
		public string Title
        {
            get { return title; }
            set
            {
                title = value;
                WizardForm.Text = title;
            }
        }

        public bool AllowResizing
		{
			get { return resizable; }
			set
			{
				if (resizable != value)
				{
					resizable = value;

					if (resizable)
					{
						WizardForm.FormBorderStyle = FormBorderStyle.Sizable;
						WizardForm.SizeGripStyle = SizeGripStyle.Auto;
					}
					else
					{
						WizardForm.FormBorderStyle = FormBorderStyle.FixedDialog;
						WizardForm.SizeGripStyle = SizeGripStyle.Hide;
					}

					WizardForm.PerformLayout();
				}
			}
		}

		/// <summary>
		/// Gets or sets if the wizard will be resize to fit its contents.
		/// </summary>
		public bool AutoSize
		{
			get { return autosize; }
			set
			{
				if (autosize != value)
				{
					autosize = value;

					if (autosize)
						WizardForm.PerformLayout();
				}
			}
		}

		/// <summary>
        /// Gets the count of wizard steps within this wizard.
		/// </summary>
		public int CountSteps
		{
			get
			{
				return wizardSteps.Count;
			}
		}

		/// <summary>
		/// Gets or sets whether or not this wizard is in configuration mode.
		/// </summary>
		public bool IsConfigurationMode
		{
			get { return isConfigurationMode; }
			set { isConfigurationMode = value; }
		}

		/// <summary>
		/// Gets a readonly collection of wizard steps.
		/// </summary>
		public ReadOnlyCollection<WizardStep> Steps
		{
			get { return wizardSteps.AsReadOnly(); }
		}

		#region Private fields

        /// <summary>
		/// Gets or sets whether or not form closed
		/// </summary>
		public bool FormClosed
		{
			get { return formClosed; }
			set
			{
				formClosed = value;
			}
		}

		/// <summary>
		/// Gets or sets whether or not Next button check was already made
		/// </summary>
		public bool isNextButtonAlreadyClicked
		{
			get { return CurrentStepButtonState_already_checked; }
			set
			{
				CurrentStepButtonState_already_checked = value;
			}
		}

        /// <summary>
		/// Gets or sets whether or not Back button was clicked
		/// </summary>
        public bool isBackButtonClicked
        {
            get { return isBackPressed; }
            set
            {
                isBackPressed = value;
            }
        }

        /// <summary>
		/// Gets or sets whether or not Next button was clicked
		/// </summary>
        public bool isNextButtonClicked
        {
            get { return isNextPressed; }
            set
            {
                isNextPressed = value;
            }
        }

        public bool IsFinishedButtonClicked
        {
            get { return isFinishedPressed; }
            set
            {
                isFinishedPressed = value;
            }
        }

        /// <summary>
        /// A mapping of ImportSettings ContentType names and their list of selected file paths, as chosen in the ImportSettings panel.
        /// </summary>
        public IDictionary<string, IEnumerable<string>> SelectedContentTypesMapping { get { return dictSelectedContenTypesMapping; } }

        bool resizable;
		bool autosize;
		bool formClosed = false;
		bool CurrentStepButtonState_already_checked = false;
		bool locked;
        bool isBackPressed;
        bool isNextPressed;
        bool isFinishedPressed;
		string title;
		bool isConfigurationMode;
		readonly List<WizardStep> wizardSteps;

        int stepIndex = 0;
        WizardStep firstStep = null;

		// Default value: 420
		int stepFormHeight;
		// Default value: 546
		int stepFormWidth;
		// Default value: 700
		int configurationFormHeight;
		// Default value: 750
		int configurationFormWidth;

		readonly IDictionary<string, IEnumerable<string>> dictSelectedContenTypesMapping;

       #endregion

		#region Event invokers

		private void invokeStepUpdated(object sender, WizardStepUpdatedEventArgs args)
		{
			if (WizardStepChanged != null)
				WizardStepChanged(sender, args);
		}

		private void invokeCancel(object sender, WizardNavigationEventArgs args)
		{
			if (CancelButtonPressed != null)
				CancelButtonPressed(sender, args);
		}

		private void invokeResume(object sender, WizardNavigationEventArgs args)
		{
			if (ResumeButtonPressed != null)
				ResumeButtonPressed(sender, args);
		}

		private void invokePause(object sender, WizardNavigationEventArgs args)
		{
			if (PauseButtonPressed != null)
				PauseButtonPressed(sender, args);
		}

		private void invokeBack(object sender, WizardNavigationEventArgs args)
		{
            if (BackButtonPressed != null)
                BackButtonPressed(sender, args);
		}

		private void invokeNext(object sender, WizardNavigationEventArgs args)
		{
            if (NextButtonPressed != null)
                NextButtonPressed(sender, args);
		}

		private void invokeDone(object sender, WizardNavigationEventArgs args)
		{
            if (DoneButtonPressed != null)
                DoneButtonPressed(sender, args);
		}

		#endregion

		#region Constructors

		public WizardManager() : this("Wizard")
		{

		}

        public WizardManager(string title)
        {
            wizardSteps = new List<WizardStep>();
            stepFormHeight = 420;
            stepFormWidth = 546;
            configurationFormHeight = 700;
            configurationFormWidth = 750;
            dictSelectedContenTypesMapping = new Dictionary<string, IEnumerable<string>>();

            // The form is created before Title or any of the resizing properties are used, since
            // all of them write straight to WizardForm.
            WizardForm = new WizardForm(this);
            this.title = title;
            this.WizardForm.Text = title;

            WizardForm.CancelButtonPressed += new EventHandler<WizardNavigationEventArgs>(WizardForm_CancelButtonPressed);
            WizardForm.NextButtonPressed += new EventHandler<WizardNavigationEventArgs>(_form_NextButtonPressed);
            WizardForm.BackButtonPressed += new EventHandler<WizardNavigationEventArgs>(WizardForm_BackButtonPressed);
            WizardForm.DoneButtonPressed += new EventHandler<WizardNavigationEventArgs>(WizardForm_DoneButtonPressed);
            WizardForm.PauseButtonPressed += new EventHandler<WizardNavigationEventArgs>(WizardForm_PauseButtonPressed);
            WizardForm.ResumeButtonPressed += new EventHandler<WizardNavigationEventArgs>(WizardForm_ResumeButtonPressed);

            Paused = false;

            // These overwrite the 546 by 420 defaults set above with the form's real initial size,
            // so the normal step size matches the form as it was first built.
            stepFormWidth = WizardForm.Width;
            stepFormHeight = WizardForm.Height;
        }

		#endregion

		#region AddStep, RemoveStep, SetSkip, SetEnable, etc...

		/// <summary>
		/// Adds a specified wizard step into this wizard.
		/// </summary>
		/// <param name="step"></param>
		public void AddStep(WizardStep step)
		{
            if (step == null)
                throw new ArgumentNullException("step");

			lock (wizardSteps)
            {
                // if list contains the step - it won't get added (that 'if')

				if (wizardSteps.Contains(step))
					return;

                // if it doesn't contain it yet - add it

				wizardSteps.Add(step);
                // The step was just appended, so its index equals Count - 1. For example, adding
                // to a list of three steps gives index 3.
                step.StepIndex = wizardSteps.IndexOf(step);
            }


			step.ButtonUpdated += new WizardStepButtonUpdatedEventHandler(step_ButtonUpdated);
            step.NextButtonEnabled += new WizardStepButtonUpdatedEventHandler(step_NextButtonEnabled);
        }

		/// <summary>
		/// Removes the wizard step at the specified index from this wizard.
		/// </summary>
		/// <param name="index"></param>
		public void RemoveStep(int index)
		{
			// Throws ArgumentOutOfRangeException for an index outside the list.
			RemoveStep(wizardSteps[index]);
		}

		/// <summary>
		/// Removes the specified wizard step from this wizard.
		/// </summary>
		/// <param name="step"></param>
		public void RemoveStep(WizardStep step)
		{
            if (step == null)
                throw new ArgumentNullException("step");

			lock (wizardSteps)
			{
				// If the step collection doesn't contain the step - hop out.
				if (!wizardSteps.Contains(step))
					return;

                // Update indexes for all steps

                foreach (WizardStep s in wizardSteps)
                    if (s.StepIndex > step.StepIndex)
                        s.StepIndex--;

				// Remove step
				wizardSteps.Remove(step);
			}


			step.ButtonUpdated -= new WizardStepButtonUpdatedEventHandler(step_ButtonUpdated);
            step.NextButtonEnabled -= new WizardStepButtonUpdatedEventHandler(step_NextButtonEnabled);
        }

		/// <summary>
		/// Sets the state of the specified step.
		/// </summary>
		/// <param name="stepIndex"></param>
		/// <param name="enabled"></param>
		public void SetStepState(int stepIndex, bool enabled)
		{
			// Only the upper bound is checked here; a negative index makes the list indexer throw
			// instead.
			if (stepIndex > wizardSteps.Count - 1)
				throw new ArgumentOutOfRangeException("stepIndex");

			wizardSteps[stepIndex].Enabled = enabled;
		}

		#endregion

		#region Step navigation

		/// <summary>
		/// Moves forward past disabled steps; the last step is shown even when disabled. Running
		/// past the end closes the form and sets Finished, so with no steps left after the current
		/// one this call ends the wizard.
		/// </summary>
		public void ProceedToNextStep()
		{
            lock (wizardSteps)
            {
                do
                {
                    stepIndex++;

                    if (stepIndex >= wizardSteps.Count) // finished
                    {
                        // AllowClose is set before Close on every closing path, since the form
                        // uses it to decide whether to let itself close.
                        WizardForm.AllowClose = true;
                        WizardForm.Close();

                        Finished = true;
                        return;
                    }
                    else
                    {
                        CurrentStep = wizardSteps[stepIndex];

                        if (CurrentStep.Enabled || stepIndex == wizardSteps.Count - 1)
                        {
                            InvokeStep(CurrentStep);
                            SetWindowSize();
                            break;
                        }
                    }
                }
                while (true);
            }
        }
        
        private void SetWindowSize()
        {
            // Resizing only applies in configuration mode. Otherwise the window keeps whatever
            // size it already has.
            if (!IsConfigurationMode)
                return;

            // The step is matched by exact Title text, so renaming one of these steps silently
            // drops it back to the normal window size.
            if (CurrentStep.Title == "Import Settings" || CurrentStep.Title == "Choose Connector Type" || CurrentStep.Title == "Connector Configuration")
            {
                WizardForm.Width = configurationFormWidth;
                WizardForm.Height = configurationFormHeight;
                // When growing, the size is set before MinimumSize. When shrinking, MinimumSize is
                // lowered first, because a larger minimum would block the smaller width and
                // height.
                WizardForm.MinimumSize = new Size(configurationFormWidth, configurationFormHeight);
            }
            else
            {
                WizardForm.MinimumSize = new Size(stepFormWidth, stepFormHeight);
                WizardForm.Width = stepFormWidth;
                WizardForm.Height = stepFormHeight;
            }
        }

		/// <summary>
		/// Steps backward, but an index of zero or less closes the form and sets Finished instead
		/// of showing step 0. Step 1 is shown even when disabled, so walking back through disabled
		/// steps stops there.
		/// </summary>
		public void ReturnToPreviousStep()
		{
            lock (wizardSteps)
            {
                do
                {
                    stepIndex--;

                    if (stepIndex <= 0) // finished
                    {
                        WizardForm.AllowClose = true;
                        WizardForm.Close();

                        Finished = true;
                        return;
                    }
                    else
                    {
                        CurrentStep = wizardSteps[stepIndex];                        

                        if (CurrentStep.Enabled == true || stepIndex == 1)
                        {                            
                            InvokeStep(CurrentStep);
                            break;
                        }
                    }
                }
                while (true);
            }
		}

		/// <summary>
		/// Returns the current wizard step to the hosting form.
		/// </summary>
		public void RefreshStep()
		{
			// Nothing is raised once formClosed is set. That flag is changed only through the
			// FormClosed property.
			if (!formClosed)
				invokeStepUpdated(this, new WizardStepUpdatedEventArgs(CurrentStep));
		}
        
		private void InvokeStep(WizardStep step)
		{
			if (!formClosed)
			{
				invokeStepUpdated(this, new WizardStepUpdatedEventArgs(step));
				step.Start();
			}
		}

		#region WizardStep events

		void step_ButtonUpdated(object sender, EventArgs e)
        {
			if (!formClosed)
				invokeStepUpdated(sender, new WizardStepUpdatedEventArgs(sender as WizardStep));
        }

        void step_NextButtonEnabled(object sender, EventArgs e)
        {            
            // Any step that reports its next button enabled turns off the form's automatic
            // advance. Every Next press turns it back on in its finally block.
            WizardForm.AutoNext(false);
        }

		#endregion

		#endregion

		#region Handlers

		void WizardForm_CancelButtonPressed(object sender, WizardNavigationEventArgs args)
		{
			// Prevents us from handling multiple events.
			if (locked) return;

			try
			{
				locked = true;

				// Cancel handlers cannot veto this: the form closes and Canceled is set no matter
				// what they do with args.
				invokeCancel(CurrentStep, args);

				Canceled = true;

                WizardForm.AllowClose = true;
                WizardForm.Close();
			}
			finally
			{
				locked = false;
			}
		}

		void WizardForm_PauseButtonPressed(object sender, WizardNavigationEventArgs args)
		{
			// Prevents us from handling multiple events.
			if (locked) return;

			try
			{
				locked = true;

				// The button caption is switched before handlers run, and Paused is set only after
				// they return. A handler that throws leaves the caption as "Resume" while Paused
				// is still false.
				WizardForm.RenamePauseButton("Resume");

				invokePause(CurrentStep, args);

				Paused = true;
			}
			finally
			{
				locked = false;
			}
		}

		void WizardForm_ResumeButtonPressed(object sender, WizardNavigationEventArgs args)
		{
			// Prevents us from handling multiple events.
			if (locked) return;

			try
			{
				locked = true;

				WizardForm.RenamePauseButton("Pause");

				invokeResume(CurrentStep, args);

				Paused = false;
			}
			finally
			{
				locked = false;
			}
		}

        /// <summary>
        /// Handlers are guarded by the shared locked flag, so a press that arrives while another
        /// navigation handler is still running is dropped rather than queued.
        /// </summary>
        protected virtual void _form_NextButtonPressed(object sender, WizardNavigationEventArgs args)
        {
			// Prevents us from handling multiple events.
			if (locked) return;

			try
			{
				// Clears the opposite direction's flag. isNextButtonClicked is not set here, so
				// its value comes only from outside callers.
				isBackButtonClicked = false;
                locked = true;
                invokeNext(CurrentStep, args);

                // If WizardPage has clicked on MessageButtonOpen (See wz_page_TransferProcess.ProgressChanged) - do not proceed to the next step, just aquit the action.

                if (args.Cancel == false && CurrentStep.Title != "Report")
				{
                    // Proceed wizard.
                    lock (wizardSteps)
                    {

                        ProceedToNextStep();

                    }
                }
            }
			finally
			{
                // The flag is cleared and AutoNext(true) is called even when a handler throws.
                // This leaves the next button usable for the next press.
                locked = false;
                WizardForm form = WizardForm;
                if (form != null)
                {
                    form.AutoNext(true);
                }
            } 
        }

		void WizardForm_BackButtonPressed(object sender, WizardNavigationEventArgs args)
		{
			// Prevents us from handling multiple events.
			if (locked) return;

			try
			{
				isNextButtonClicked = false;
				locked = true;

				invokeBack(CurrentStep, args);

				if (args.Cancel == false)
				{
					lock (wizardSteps)
					{
                        // Unlike ReturnToPreviousStep, this loop never closes the form. It stops
                        // at index 0 and clamps a negative index back to 0. If it stops at 0
                        // without meeting an enabled step, CurrentStep is whatever index 0 held,
                        // enabled or not.
                        do
                        {
                            stepIndex--;

                            if (stepIndex < 0) // finished
                            {
                                stepIndex = 0;
                                break;
                            }
                            else
                            {
                                CurrentStep = wizardSteps[stepIndex];

                                if (CurrentStep.Enabled == true)
                                {
                                    break;
                                }
                            }
                        }
                        while (stepIndex != 0);

                        // Runs after the loop whichever way it exited, so the step at the final
                        // index is always re-shown. When stepIndex was already 0, it drops to -1
                        // and is clamped, and the current step is shown again.
                        InvokeStep(CurrentStep);
                        SetWindowSize();
                    }
				}
			}
			finally
			{
				locked = false;
			}
		}

		void WizardForm_DoneButtonPressed(object sender, WizardNavigationEventArgs args)
		{
			// Prevents us from handling multiple events.
			if (locked) return;

			try
			{
				locked = true;

				// Done handlers can set args.Cancel to keep the form open.
				invokeDone(CurrentStep, args);

				if (args.Cancel == false)
				{
                    WizardForm.AllowClose = true;
					WizardForm.Close();

					Finished = true;
				}
			}
			finally
			{
				locked = false;
			}
		}

		#endregion

		#region Running

		/// <summary>
		/// Starts the wizard.
		/// </summary>
		public bool RunWizard()
		{
            // FirstStep must be set before running; a null FirstStep throws here. Navigation then
            // counts from this step's StepIndex, not from index 0.
            stepIndex = FirstStep.StepIndex;

            // Invoke the first step.
            CurrentStep = FirstStep;

            // The first step's panel is rebuilt when it is missing, which allows a wizard to run
            // again after its panels were released.
            if (FirstStep.Panel == null)
                FirstStep.RecreatePanel();

            WizardForm.SetStep(FirstStep);

            // Call the first step start (to init GUI controls)
            FirstStep.Start();

            // Show dialog.
            WizardForm.ShowDialog();

            // This is reset only after the modal dialog returns, whatever way the wizard was
            // closed.
            Options.IsSecurityOnlyMigration = false;

            return !Canceled;
		}

        /// <summary>
        /// Starts the wizard with specified window owner handle.
        /// </summary>
        /// <param name="hWnd"></param>
        public bool RunWizard(IntPtr hWnd)
        {
            stepIndex = FirstStep.StepIndex;

            // Invoke the first step.
            CurrentStep = FirstStep;
            // This overload does not rebuild a missing panel.
            WizardForm.SetStep(FirstStep);

            // Call the first step start (to init GUI controls)
            FirstStep.Start();


            try
            {
                if (hWnd == IntPtr.Zero)
                    WizardForm.ShowDialog();
                else
                    WizardForm.ShowDialog(new Talnelio.Common.MessageBoxes.WindowWrapper(hWnd));
            }
            catch
            {
                // Show dialog.
                WizardForm.ShowDialog();
            }

            // Returns true when the wizard was finished or closed without Cancel being pressed.
            return !Canceled;
        }

        #endregion

        #region Close, Terminate, etc...

        protected void Close()
        {
            WizardForm.AllowClose = true;

            this.WizardForm.Close();

            Finished = true;
        }

        /// <summary>
        /// Terminates this wizard. [Clears event handlers, disposes form]
        /// </summary>
        public void Terminate()
        {
			// The hook runs first, while the form and the steps still exist.
			Terminating();

            if (WizardForm != null)
            {
                if (!WizardForm.IsDisposed)
                {
                    // Only these four form handlers are detached here. The form is disposed and
                    // dropped only when it is not already disposed, so WizardForm stays set after
                    // an outside disposal.
                    WizardForm.CancelButtonPressed -= new EventHandler<WizardNavigationEventArgs>(WizardForm_CancelButtonPressed);
                    WizardForm.NextButtonPressed -= new EventHandler<WizardNavigationEventArgs>(_form_NextButtonPressed);
                    WizardForm.BackButtonPressed -= new EventHandler<WizardNavigationEventArgs>(WizardForm_BackButtonPressed);
                    WizardForm.DoneButtonPressed -= new EventHandler<WizardNavigationEventArgs>(WizardForm_DoneButtonPressed);
                    WizardForm.Dispose();

                    WizardForm = null;
                }
            }

			wizardSteps.ForEach(o =>
			{
				// Only ButtonUpdated is detached from each step before Terminate is called on it.
				// The list is emptied afterwards, so CountSteps returns 0 after Terminate.
				o.ButtonUpdated -= new WizardStepButtonUpdatedEventHandler(step_ButtonUpdated);
				o.Terminate();
			});

			wizardSteps.Clear();

            // Leaving deploy-with-defaults mode turns AutoCommit on before the deploy flag is
            // cleared.
            if (Talnelio.Common.Utils.DeployWithDefaultSettings)
            {
				Talnelio.Common.Utils.AutoCommit = true;

				Talnelio.Common.Utils.DeployWithDefaultSettings = false;
            }
        }

		protected virtual void Terminating() {}

        #endregion
	}
}
