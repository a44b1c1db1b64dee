/*
 * A command that opens the pending-commit-commands form, titled "Failed Commands", for one info
 * store. The commit and permission-check commands given at construction are passed on to the form.
 * The command is always enabled, and it reports success once the modal form closes.
 */
using Talnelio.Common.Commands;
using Talnelio.DE2.BusinessLogic;
using Talnelio.DE2.BusinessLogic.GUI;

namespace Talnelio.DE2.GUI
{
	public class ShowFailedCommitCommandsFormCommand : Command
	{
		private readonly InfoStore _infoStore;
		private readonly CommandWithProgressStatusIndicator _startCommitCommand;
		private readonly Command _checkPermissionsCommand;

		public ShowFailedCommitCommandsFormCommand()
		{
		}

		public ShowFailedCommitCommandsFormCommand(InfoStore infoStore, Command startCommitCommand, Command checkPermissionsCommand)
		{
			_infoStore = infoStore;
			// The cast throws InvalidCastException unless the commit command is a
			// CommandWithProgressStatusIndicator, so a wrong command type fails at construction,
			// not when the form opens.
			_startCommitCommand = (CommandWithProgressStatusIndicator) startCommitCommand;
			_checkPermissionsCommand = checkPermissionsCommand;
		}

		protected override bool ConcreteEnabled
		{
			get { return true; }
		}

		public override string Description
		{
			get { return "Showing failed commands"; }
		}

		protected override bool ConcreteExecute()
		{
			// The using block disposes the form once the modal dialog has closed.
			using (PendingCommitCommandsForm form = new PendingCommitCommandsForm(_infoStore, "Failed Commands", null, _startCommitCommand, _checkPermissionsCommand, true))
			{
				form.ShowDialog();
			}

			return true;
		}
	}
}
