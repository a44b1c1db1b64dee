/*
 * A command that opens a modal versions window for the active item. It is enabled only when the
 * store supports versions, has at least one root, and exactly one non-composite item is selected.
 */
using Talnelio.DE2.BusinessLogic;
using Talnelio.DE2.BusinessLogic.GUI;

namespace Talnelio.DE2.GUI
{
	public class StartShowItemVersionsCommand : InfoStoreVisualManagerCommandBase
	{
		public StartShowItemVersionsCommand()
		{
		}

		public StartShowItemVersionsCommand(InfoStoreVisualManager manager, InfoItem items)
			: base(manager, items)
		{
		}

		public override string Description
		{
			get { return "Show item versions"; }
		}

		protected override bool ConcreteEnabled
		{
			get
			{
				if (!base.ConcreteEnabled)
					return false;

				int selectedItemsCount = 0;
				if (_manager.SelectedItems != null)
				{
					selectedItemsCount = _manager.SelectedItems.Count;
				}

				// The order of the && tests matters: SelectedItems[0] is read only after the count
				// has been confirmed as 1, so a null or empty selection never reaches the indexer.
				return (InfoStore.SupportsVersions && InfoStore.Roots.Count != 0 && selectedItemsCount == 1
					&& !(_manager.SelectedItems[0] is CompositeInfoItem));
			}
		}

		protected override bool ConcreteExecute()
		{
			// The form is built for the active item and disposed once the dialog closes.
			using (VersionsForm versonsForm = new VersionsForm(_infoItem))
			{
				versonsForm.ShowDialog();
			}

			return true;
		}
	}
}
