/*
 * Starts the generic export wizard for an item, fixing its source label as "Lotus Notes".
 */
using Talnelio.DE2.BusinessLogic;

namespace Talnelio.DE2.XmlStore
{
    public class LotusNotesStartExportCommand : StartGenericExportWizardCommand
    {
        public LotusNotesStartExportCommand(InfoStoreVisualManager manager, InfoItem infoItems) : base(manager, infoItems, "Lotus Notes") { }

       
    }
}
