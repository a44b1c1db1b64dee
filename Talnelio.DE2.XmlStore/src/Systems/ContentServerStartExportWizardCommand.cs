/*
 * Starts the generic export wizard for Content Server, passing that display name to the base with
 * the manager and selected item.
 */
using System.Windows.Forms;
using Talnelio.Common;
using Talnelio.DE2.BusinessLogic;
using Talnelio.DE2.GUI;
using Talnelio.DE2.XmlStore;
using Talnelio.DE2.XmlStore.Systems;

namespace Talnelio.DE2.XmlStore.Systems
{
	public class ContentServerStartExportWizardCommand : StartGenericExportWizardCommand
	{
		public ContentServerStartExportWizardCommand(InfoStoreVisualManager manager, InfoItem infoItems)
			: base(manager, infoItems, "Content Server") { }
	}
}
