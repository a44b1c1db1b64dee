/*
 * A command that shows the commands already executed on a target store, in the
 * pending-commit-commands form titled "Pending Commands". It is enabled only for a ready target
 * store with at least one executed command.
 */
using Talnelio.DE2.BusinessLogic;
using Talnelio.DE2.BusinessLogic.GUI;

namespace Talnelio.DE2.GUI
{
	public class StartShowPendingCommitCommandsFormCommand : InfoStoreVisualManagerCommandBase
	{
		public StartShowPendingCommitCommandsFormCommand()
		{
		}

		public StartShowPendingCommitCommandsFormCommand(InfoStoreVisualManager manager, InfoItem items)
			: base(manager, items)
		{
		}

		protected override bool ConcreteEnabled
		{
			get
			{
				// The enabled state does not consult the base class; it depends only on the
				// manager's store.
				InfoStore infoStore = _manager.InfoStore;

				return (infoStore != null && infoStore.Location == InfoStoreLocation.Target && infoStore.IsReady && 
					infoStore.ExecutedCommands.Count > 0);
			}
		}

		public override string Description
		{
			get { return "Show Pending Commands"; }
		}

		protected override bool ConcreteExecute()
		{
			// Unlike the failed-commands view, no commit or permission-check command is passed in.
			using (PendingCommitCommandsForm form = new PendingCommitCommandsForm(_manager.InfoStore, "Pending Commands", null, null, null, true))
			{
				form.ShowDialog();
			}

			return true;
		}
	}
}
