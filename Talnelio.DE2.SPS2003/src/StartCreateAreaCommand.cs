/*
 * Creates a new portal area under the selected area on a target store, using a dialog for the
 * title and an optional template and language. The command is enabled only when the selected list
 * item, or else the selected tree item, is a working SPS2003Area on a store that is not a source.
 * At least one visible portal site template must also exist. When creation succeeds, the new area
 * is selected.
 */
using System.Windows.Forms;
using Talnelio.DE2.BusinessLogic;
using Talnelio.Common.Commands;
using Talnelio.DE2.Common;
using Talnelio.DE2.GUI;

namespace Talnelio.DE2.SPS2003
{
    public class StartCreateAreaCommand : InfoStoreVisualManagerCommandBase
    {
        protected SPS2003Area _targetArea;

        public StartCreateAreaCommand()
        {
            
        }

        public StartCreateAreaCommand(InfoStoreVisualManager manager, InfoItem infoItem)
            :base(manager, infoItem)
        {
           
        }

        protected override bool ConcreteEnabled
        {
            get
            {
                if (!base.ConcreteEnabled)
                    return false;

                var selectedItem = _manager.SelectedItems != null && _manager.SelectedItems.Count > 0 ? _manager.SelectedItems[0] : _manager.SelectedTreeItem;
                bool portalTemplateExists = false;
                try
                {
                    // Any exception while reading the portal templates is caught and treated as
                    // having no portal template, which disables the command.
                    foreach (var template in ((SPS2003InfoStore)InfoStore).PortalSiteTemplates)
                    {
                        if (template.IsHidden == false && template.IsPortal)
                        {
                            portalTemplateExists = true;
                            break;
                        }
                    }
                }
                catch { }
                return InfoStore.IsReady && InfoStore.Location != InfoStoreLocation.Source && selectedItem != null && selectedItem is SPS2003Area && selectedItem.IsBroken == false && portalTemplateExists;
            }
        }

        public override string Description
        {
            get
            {
                return "Creating new area";
            }
        }

        protected override bool ConcreteExecute()
        {
            // The first item selected in the list wins over the tree selection, matching the check
            // in ConcreteEnabled.
            if (_manager.SelectedItems == null || _manager.SelectedItems.Count == 0)
                _targetArea = (SPS2003Area)_manager.SelectedTreeItem;
            else
                _targetArea = (SPS2003Area)_manager.SelectedItems[0];


            var dlg = new CreateNewAreaForm(_targetArea);

            if (dlg.ShowDialog() != DialogResult.OK)
                return false;

            CreateSPS2003AreaCommand command;
            // With a template chosen, its name and the chosen language go to the create command;
            // otherwise only the title is passed.
            if(dlg.Template != null)
                command = new CreateSPS2003AreaCommand(_targetArea, dlg.Title, dlg.Template.Name, dlg.Language);
            else
                command = new CreateSPS2003AreaCommand(_targetArea, dlg.Title);

            bool result = command.Execute();

            if (result)
                _manager.SelectCreatedInfoItem(command.NewArea);

            return result;
        }


    }
}
