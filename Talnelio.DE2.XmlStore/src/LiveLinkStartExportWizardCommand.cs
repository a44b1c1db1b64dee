/*
 * Export wizard start command for LiveLink stores, which hands the "LiveLink" tag to the generic
 * command.
 */
namespace Talnelio.DE2.XmlStore
{
	public class LiveLinkStartExportWizardCommand : StartGenericExportWizardCommand
	{
		public LiveLinkStartExportWizardCommand(Talnelio.DE2.BusinessLogic.InfoStoreVisualManager manager, Talnelio.DE2.BusinessLogic.InfoItem infoItems)
			: base(manager, infoItems, "LiveLink")
		{
		}
	}
}
