/*
 * Shows the current project's log window modally, reusing one form that all instances share
 * through static fields.
 */
using Talnelio.Common.Commands;
using Talnelio.Common;
using System.Windows.Forms;

namespace Talnelio.DE2
{
    public class ShowLogFormCommand : Command
    {
        private static string _projectpath;
        private static LogForm _logForm;

        public override string Description
        {
            get
            {
                return "Show log window";
            }
        }

        protected override bool ConcreteEnabled
        {
            get
            {
                return MainForm.Instance.CurrentProject != null;
            }
        }

        protected override bool ConcreteExecute()
        {
            // The form is closed when the project folder differs from the one it was created for;
            // on first use both _projectpath and _logForm are null, so nothing is closed.
            if (string.Compare(_projectpath, MainForm.Instance.CurrentProject.ProjectFolder) != 0
                && _logForm != null)
            {
                _logForm.Close();
            }

            _projectpath = MainForm.Instance.CurrentProject.ProjectFolder;

            // A new form is built only when none exists or the old one is disposed.
            if (_logForm == null || _logForm.IsDisposed)
            {
                _logForm = new LogForm(_projectpath);
            }

            _logForm.ShowDialog(MainForm.Instance);
			return true;
        }
    } //end class ShowLogFormCommand
} //end namespace Talnelio.DE2
