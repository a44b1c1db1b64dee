/*
 * A visual manager command that is never enabled and whose execution just reports success, built
 * from a manager and an item.
 */
using Talnelio.DE2.GUI;

namespace Talnelio.DE2.BusinessLogic
{
	public class StartInfoStoreVisualManagerCommandNeverEnabled : InfoStoreVisualManagerCommandBase
	{
		public StartInfoStoreVisualManagerCommandNeverEnabled(InfoStoreVisualManager manager, InfoItem item)
			: base(manager, item)
		{
		}

		protected override bool ConcreteEnabled
		{
			get
			{
				return false;
			}
		}

		protected override bool ConcreteExecute()
		{
			return true;
		}
	}
}
