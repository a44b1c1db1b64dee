/*
 * Export wizard start command for HCP stores, which passes the "HCP" tag to the generic command.
 */
namespace Talnelio.DE2.XmlStore
{
	public class HCPStartExportWizardCommand : StartGenericExportWizardCommand
	{
		public HCPStartExportWizardCommand(Talnelio.DE2.BusinessLogic.InfoStoreVisualManager manager, Talnelio.DE2.BusinessLogic.InfoItem infoItems)
			: base(manager, infoItems, "HCP")
		{
		}
	}
}
