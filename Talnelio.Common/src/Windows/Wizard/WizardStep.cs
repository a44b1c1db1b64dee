/*
 * Base class for one wizard page. Each step registers itself with its WizardManager when it is
 * constructed and listens to all of the manager's button-press events. When a Back, Next or Done
 * press concerns this step, it can stop the move by setting e.Cancel, based on its panel's IsValid
 * and the AllowMoving checks that subclasses supply. The step also holds the enabled state of each
 * button and raises ButtonUpdated when that state changes. Start runs Initialize once and then
 * Loading on every call, and Terminate unsubscribes from the manager, disposes the panel and calls
 * Closing.
 */
using System.Windows.Forms;
namespace Talnelio.Common.Windows.Wizard {
    public abstract class WizardStep {
        /// <summary>
        /// Raise always makes SetButtonValues fire ButtonUpdated, and DoNotRaise never does. Every
        /// name from None onward has the same value as RaiseWhenCurrent, so SetButtonValues treats
        /// each of them as RaiseWhenCurrent, and a switch over this enum cannot give them separate
        /// case labels.
        /// </summary>
        public enum RaiseButtonEvent {
            Raise,
            DoNotRaise,
            /// <summary>Raises only while the step is its wizard's current step (a step being built is not).</summary>
            RaiseWhenCurrent,
            // The names the exporter wizard's steps use.
            None = RaiseWhenCurrent,
            Default = RaiseWhenCurrent,
            Back = RaiseWhenCurrent,
            Cancel = RaiseWhenCurrent,
            AutoNext = RaiseWhenCurrent,
            AutoBackNext = RaiseWhenCurrent,
            CancelAndBackButtonOnly = RaiseWhenCurrent,
            True = RaiseWhenCurrent,
            False = RaiseWhenCurrent
        }
        /// <summary>
        /// A text of the step's own assembly resources (its Properties.Resources), by name; the name itself when
        /// they hold none.
        /// </summary>
        protected string GetResourceString(string name) {
            // The base name is the assembly's simple name plus ".Properties.Resources", so an
            // assembly named Sample.Steps is searched under Sample.Steps.Properties.Resources. A
            // missing resource set throws and is caught, a missing key returns null, and both
            // cases fall back to name. A new ResourceManager is built on every call.
            var assembly = GetType().Assembly;
            try {
                return new System.Resources.ResourceManager(assembly.GetName().Name + ".Properties.Resources", assembly).GetString(name) ?? name;
            } catch (System.Resources.MissingManifestResourceException) {
                return name;
            }
        }
        /// <summary>
        /// Backing delegates for the two public events, whose add and remove accessors only forward
        /// to these fields.
        /// </summary>
        private event WizardStepButtonUpdatedEventHandler _buttonUpdated;
        private event WizardStepButtonUpdatedEventHandler _nextButtonEnabled;
        public event WizardStepButtonUpdatedEventHandler ButtonUpdated {
            add { _buttonUpdated += value; }
            remove { _buttonUpdated -= value; }
        }
        public event WizardStepButtonUpdatedEventHandler NextButtonEnabled {
            add { _nextButtonEnabled += value; }
            remove { _nextButtonEnabled -= value; }
        }
        private void OnButtonUpdated(object sender, System.EventArgs e) {
            if (_buttonUpdated != null)
                _buttonUpdated(sender, e);
        }
        private void OnNextButtonEnabled(object sender, System.EventArgs e) {
            if (_nextButtonEnabled != null)
                _nextButtonEnabled(sender, e);
        }        
        private PageType _type;
        public PageType Type {
            get { return _type; }
            set { _type = value; } 
        }
        /// <summary>
        /// Protected so that subclasses can reach the manager directly. Terminate sets it to null,
        /// and after that Manager returns null.
        /// </summary>
        protected WizardManager _manager;
        public WizardManager Manager {
            get { return _manager; }
        }
        private bool _backEnabled;
        public bool BackEnabled {
            get { return _backEnabled; }
            set {
                // Like the other button flags, the setter raises ButtonUpdated only when the value
                // really changes, so assigning the same value again fires nothing.
                if (_backEnabled != value) {
                    _backEnabled = value;
                    OnButtonUpdated(this, new System.EventArgs());
                }
            }
        }
        private bool _nextEnabled;
        public bool NextEnabled {
            get { return _nextEnabled; }
            set {
                if (_nextEnabled != value) {
                    _nextEnabled = value;
                    OnButtonUpdated(this, new System.EventArgs());
                    // Turning Next on raises ButtonUpdated and then NextButtonEnabled, while
                    // turning it off raises only ButtonUpdated. For example, false to true fires
                    // both events, true to false fires one, and true to true fires none.
                    if (_nextEnabled == true) {
                        OnNextButtonEnabled(this, new System.EventArgs());
                    }
                }
            }
        }
        private bool _cancelEnabled;
        public bool CancelEnabled {
            get { return _cancelEnabled; }
            set {
                if (_cancelEnabled != value) {
                    _cancelEnabled = value;
                    OnButtonUpdated(this, new System.EventArgs());
                }
            }
        }
        private bool _doneEnabled;
        public bool DoneEnabled {
            get { return _doneEnabled; }
            set {
                if (_doneEnabled != value) {
                    _doneEnabled = value;
                    OnButtonUpdated(this, new System.EventArgs());
                }
            }
        }
        private bool _pauseEnabled;
        public bool PauseEnabled {
            get { return _pauseEnabled; }
            set {
                if (_pauseEnabled != value) {
                    _pauseEnabled = value;
                    OnButtonUpdated(this, new System.EventArgs());
                }
            }
        }
        private WizardPanel _panel;
        public WizardPanel Panel {
            get { return _panel; }
            set { _panel = value; }
        }
        private string _title;
        public string Title {
            get { return _title; }
            set { _title = value; }
        }
        private string _description;
        public string Description {
            get { return _description; }
            set { _description = value; }
        }
        private bool _enabled;
        public bool Enabled {
            get { return _enabled; }
            set { _enabled = value; }
        }
        private int _stepIndex;
        public int StepIndex {
            get { return _stepIndex; }
            set { _stepIndex = value; }
        }
        /// <summary>
        /// Start sets this after Initialize has run, so Initialize runs at most once per instance
        /// while Loading runs on every Start.
        /// </summary>
        private bool _initialized;
        public abstract bool AllowMovingBack();
        public abstract bool AllowMovingNext();
        public abstract bool AllowMovingDone();

        protected WizardStep(WizardManager manager) {
            Enabled = true;
            // The first Title and Description come from df.bxy, and subclasses can overwrite both
            // through the public setters.
            Title = df.bxy(100201);
            Description = df.bxy(36050);
            _manager = manager;
            // Registration and subscription happen in the base constructor, so a subclass
            // constructor body runs only after the manager already knows the step. Every step
            // subscribes to every button event, and the handlers below filter by e.Step.
            _manager.AddStep(this);
            _manager.BackButtonPressed += new System.EventHandler<WizardNavigationEventArgs>(OnBackButtonPressed);
            _manager.DoneButtonPressed += new System.EventHandler<WizardNavigationEventArgs>(OnDoneButtonPressed);
            _manager.NextButtonPressed += new System.EventHandler<WizardNavigationEventArgs>(OnNextButtonPressed);
            _manager.CancelButtonPressed += new System.EventHandler<WizardNavigationEventArgs>(OnCancelButtonPressed);
            _manager.PauseButtonPressed += new System.EventHandler<WizardNavigationEventArgs>(OnPauseButtonPressed);
            _manager.ResumeButtonPressed += new System.EventHandler<WizardNavigationEventArgs>(OnResumeButtonPressed);
        }
        public void Start () {
            if (_initialized == false) {
                Initialize();
                _initialized = true;
            }
            Loading();
        }
        public void Terminate () {
            // Removing a freshly created delegate works because delegates compare equal by target
            // and method. A second Terminate skips unsubscribing, but it still runs DisposePanel
            // and Closing again.
            if (_manager != null) {
                _manager.BackButtonPressed -= new System.EventHandler<WizardNavigationEventArgs>(OnBackButtonPressed);
                _manager.DoneButtonPressed -= new System.EventHandler<WizardNavigationEventArgs>(OnDoneButtonPressed);
                _manager.ResumeButtonPressed -= new System.EventHandler<WizardNavigationEventArgs>(OnResumeButtonPressed);
                _manager.PauseButtonPressed -= new System.EventHandler<WizardNavigationEventArgs>(OnPauseButtonPressed);
                _manager.NextButtonPressed -= new System.EventHandler<WizardNavigationEventArgs>(OnNextButtonPressed);
                _manager.CancelButtonPressed -= new System.EventHandler<WizardNavigationEventArgs>(OnCancelButtonPressed);
                _manager = null;
            }
            DisposePanel();
            Closing();
        }
        private void DisposePanel () {
            // Off the UI thread the method queues itself on the panel's thread with BeginInvoke
            // and returns at once. Disposal then happens later, so Terminate can call Closing
            // before the panel is gone. The IsDisposed check keeps the panel from being disposed
            // twice.
            if (Panel != null && !Panel.IsDisposed) {
                if (Panel.InvokeRequired) {
                    Panel.BeginInvoke(new MethodInvoker(DisposePanel));
                    return;
                }
                Panel.Dispose();
                Panel = null;
            }
        }
        protected virtual void Initialize () {
        }
        protected virtual void Closing () {
        }
        protected virtual void Loading () {
        }
        public void SetButtonValues (
            bool nextEnabled,
            bool backEnabled,
            bool cancelEnabled,
            bool doneEnabled)
        {
            // Defaults to Raise, so ButtonUpdated fires even when this step is not the current
            // one.
            SetButtonValues(nextEnabled, backEnabled, cancelEnabled, doneEnabled, RaiseButtonEvent.Raise);
        }
        public void SetButtonValues (
            bool nextEnabled,
            bool backEnabled,
            bool cancelEnabled,
            bool doneEnabled,
            RaiseButtonEvent raiseEvent)
        {
            // Writes the backing fields directly and skips the property setters. No per-flag
            // events and no NextButtonEnabled are raised, and at most one ButtonUpdated fires even
            // if nothing changed. PauseEnabled is left as it is.
            _nextEnabled = nextEnabled;
            _backEnabled = backEnabled;
            _cancelEnabled = cancelEnabled;
            _doneEnabled = doneEnabled;
            // RaiseWhenCurrent, or any name that shares its value, fires only when the manager's
            // CurrentStep is this step. The check reads _manager, which Terminate sets to null.
            if (raiseEvent == RaiseButtonEvent.Raise || (raiseEvent == RaiseButtonEvent.RaiseWhenCurrent && _manager.CurrentStep == this)) {
                OnButtonUpdated(this, new System.EventArgs());
            }
        }
        public virtual void RecreatePanel () {
        }
        public virtual void ReleasePanel () {
        }
        public virtual void OnCanceled () {
        }
        public virtual void OnPause () {
        }
        public virtual void OnResume () {
        }
        private void OnBackButtonPressed (object sender, WizardNavigationEventArgs e) {
            // Back is checked against AllowMovingBack alone. Unlike Next and Done, the panel is
            // not consulted.
            if (e.Step == this) {
                if (AllowMovingBack() == false) {
                    e.Cancel = true;
                }
            }
        }
        private void OnDoneButtonPressed (object sender, WizardNavigationEventArgs e) {
            if (e.Step == this) {
                // Done is blocked if either the panel is invalid or the step refuses. Panel must
                // not be null.
                if (!Panel.IsValid() || AllowMovingDone() == false) {
                    e.Cancel = true;
                }
            }
        }
        private void OnNextButtonPressed (object sender, WizardNavigationEventArgs e) {
            if (e.Step == this) {
                // The panel is checked first and || stops early, so AllowMovingNext is not called
                // when the panel is invalid.
                if (!Panel.IsValid() || AllowMovingNext() == false) {
                    e.Cancel = true;
                }
            }
        }
        private void OnCancelButtonPressed (object sender, WizardNavigationEventArgs e) {
            // This handler never stops a cancel. The panel's OnCanceled runs before the step's
            // own, and e.Cancel is left untouched.
            if (e.Step == this) {
                Panel.OnCanceled();
                OnCanceled();
            }
        }
        private void OnPauseButtonPressed (object sender, WizardNavigationEventArgs e) {
            // Pause and Resume are not filtered by e.Step, so every step subscribed to the manager
            // gets OnPause or OnResume, whether it is current or not.
            OnPause();
        }
        private void OnResumeButtonPressed (object sender, WizardNavigationEventArgs e) {
            OnResume();
        }       
    }
}
