/*
 * Base panel for a step's user interface. Initialize runs the subclass's Start only on its first
 * call, and later calls do nothing. WizardStep calls IsValid before it allows Next or Done, and
 * calls OnCanceled when Cancel is pressed for its own step.
 */
using System.ComponentModel;
using System.Windows.Forms;
namespace Talnelio.Common.Windows.Wizard {
    public abstract class WizardPanel : Panel {
        private Container _components = null;
        private bool _initialized;
        public abstract void Start ();
        public abstract bool IsValid () ;
        protected WizardPanel()
            : base() {
            InitializeComponent();
        }
        public void Initialize () {
            if (_initialized == false) {
                Start();
                _initialized = true;
            }
        }
        public virtual void OnCanceled () {
        }
        protected override void Dispose(bool disposing) {
            if (disposing) {
                if (_components != null)
                    _components.Dispose();
            }
            base.Dispose (disposing);
        }
        private void InitializeComponent() {
            this._components = new Container();
        }
    }
}
