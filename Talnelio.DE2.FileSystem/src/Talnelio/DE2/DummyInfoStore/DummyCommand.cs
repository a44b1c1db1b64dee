/*
 * Shows a message box with the text DummyCommand and reports success. The manager and item are
 * only passed to the base class.
 */
using System.Windows.Forms;

using Talnelio.DE2.BusinessLogic;
using Talnelio.DE2.GUI;

namespace Talnelio.DE2.DummyInfoStore
{
	public class DummyCommand :InfoStoreVisualManagerCommandBase
	{
		public DummyCommand(InfoStoreVisualManager manager, InfoItem infoItem)
			:base(manager, infoItem)
		{}

		protected override bool ConcreteExecute()
		{
			MessageBox.Show("DummyCommand");
			return true;
		}
	}
}
