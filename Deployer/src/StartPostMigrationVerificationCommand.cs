/*
 * Starts migration verification over a folder of verification files. With a project open, it uses
 * the project's verification subfolder and the migration API option. Without one, it asks for a
 * folder through a dialog and turns the API off. The command returns the verification command's
 * result.
 */
using System.IO;
using System.Windows.Forms;
using Ookii.Dialogs.WinForms;
using Talnelio.Common;
using Talnelio.Common.Commands;
using Talnelio.DE2.BusinessLogic;
using Talnelio.DE2.BusinessLogic.GUI.Commands;
using Talnelio.DE2.Main;
using Talnelio.DE2.MessageBoxes;
using Talnelio.DE2.XmlStore.Commands;

namespace Talnelio.DE2 {
	public class StartPostMigrationVerificationCommand : Command {
        /// <summary>
        /// Name of the subfolder, under the project folder, that holds the verification files.
        /// </summary>
        public const string PostMigrationFilesFolderName = "Migration Verification";

        public override string Description {
			get { return "Start Migration Verification"; }
		}
		protected override bool ConcreteEnabled {
			get { return true; }
		}

		protected override bool ConcreteExecute() {
		    string verficationFilesLocation = string.Empty;
		    var useMigrationApi = Options.OptionMigrationApi_IsUsing;

            if (MainForm.Instance.CurrentProject == null)
            {
                // With no project open, the migration API is not used, whatever the option says.
                useMigrationApi = false;
                using (var frm = new PostMigrationVerificationForm(""))
                {
                    frm.ShowDialog();
                    // Cancel aborts with false. An empty location from the form leaves the path
                    // empty, and verification still runs with it.
                    if (frm.DialogResult == DialogResult.Cancel)
                    {
                        return false;
                    }

                    if (!string.IsNullOrEmpty(frm.VerificationFilesLocation))
                    {
                        verficationFilesLocation = frm.VerificationFilesLocation;
                    }
                }
            }
            else
            {
                // For a project folder named Project, this gives Project\Migration Verification.
                verficationFilesLocation = Path.Combine(MainForm.Instance.CurrentProject.ProjectFolder,
                             PostMigrationFilesFolderName);
            }

            return new MigrationVerificationCommand(verficationFilesLocation, useMigrationApi).Execute();
		}
	}
}
