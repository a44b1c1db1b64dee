/*
 * Export wizard start command for HPEContent stores; all of its behaviour comes from the generic
 * command, given the "HPEContent" tag.
 */
namespace Talnelio.DE2.XmlStore
{
	public class HPEContentStartExportWizardCommand : StartGenericExportWizardCommand
	{
		public HPEContentStartExportWizardCommand(Talnelio.DE2.BusinessLogic.InfoStoreVisualManager manager, Talnelio.DE2.BusinessLogic.InfoItem infoItems)
			: base(manager, infoItems, "HPEContent")
		{
		}
	}
}
