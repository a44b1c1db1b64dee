/*
 * Creates a list in the selected SPS2003 site from a template chosen in a dialog. ConcreteEnabled
 * requires a ready store and project, a working selected site, and at least one supported list
 * template. Execute checks the selection again and throws if it fails. It then splits the dialog's
 * relative path into folder and name to build the list URL. It creates a property set from a copy
 * of the template's child property set and copies the template's property mappers onto the new set
 * before running the create command.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using Talnelio.Common;
using Talnelio.DE2.BusinessLogic;
using Talnelio.Common.Commands;
using Talnelio.DE2.Common;
using Talnelio.DE2.GUI;

namespace Talnelio.DE2.SPS2003
{
    public class StartCreateListCommand : InfoStoreVisualManagerCommandBase
    {
        public StartCreateListCommand()
        {
        }

        public StartCreateListCommand(InfoStoreVisualManager manager, InfoItem infoItem)
            : base(manager, infoItem)
        {
           
        }

        public override string Description
        {
            get
            {
                return "Creating new list";
            }
        }

        protected override bool ConcreteEnabled
        {
            get
            {
                if (!base.ConcreteEnabled)
                    return false;

                if (!InfoStore.IsReady || (InfoStore.InfoProject != null && !InfoStore.InfoProject.IsReady))
                    return false;

                var selectedItem = _manager.SelectedItems != null && _manager.SelectedItems.Count > 0 ? _manager.SelectedItems[0] : _manager.SelectedTreeItem;

                bool hasTemplates = false;
                // An exception while listing the supported templates is treated as having none,
                // which disables the command.
                try
                {
                    if (selectedItem is SPS2003Site)
                        hasTemplates = ((SPS2003Site)selectedItem).SupportedListTemplates.Any();
                }
                catch { }
                return InfoStore.IsReady && selectedItem != null && selectedItem is SPS2003Site && selectedItem.IsBroken == false && hasTemplates && (InfoStore.InfoProject == null || InfoStore.InfoProject.IsReady);

            }
        }

        protected override bool ConcreteExecute()
        {
            var selectedItem = _manager.SelectedItems != null && _manager.SelectedItems.Count > 0 ? _manager.SelectedItems[0] : _manager.SelectedTreeItem;
            // Execute checks the same conditions as ConcreteEnabled again and throws
            // DEUnexpectedException instead of returning false.
            if (!(selectedItem is SPS2003Site))
                throw new DEUnexpectedException("selectedItem");

            if (!((SPS2003Site)selectedItem).SupportedListTemplates.Any())
                throw new DEUnexpectedException();

            var dlg = new CreateNewListForm((SPS2003Site)selectedItem);

            if (dlg.ShowDialog() != DialogResult.OK)
                return false;

            // The type id combines the template's base type and server template, and it becomes
            // the type of the new property set.
            int typeId = SPS2003InfoStore.CreatePropertySetCompositeType(dlg.Template.BaseType, dlg.Template.ServerTemplate);
            char separator = selectedItem.InfoStore.UrlSeparator;
            string relativePath = dlg.RelativePath;
            int lastSeparatorIndex = relativePath.LastIndexOf(separator);
            // For example, with separator '/' and relative path "Lists/Tasks", folderPath is
            // "Lists/" and listName is "Tasks". A path with no separator gives an empty
            // folderPath, and the whole path becomes the name.
            string folderPath = lastSeparatorIndex >= 0 ? relativePath.Substring(0, lastSeparatorIndex) + separator.ToString() : string.Empty;
            string listName = relativePath.Substring(relativePath.LastIndexOf(separator) + 1);
            // The list URL is the site URL, a separator, the folder part and the list name, for
            // example siteUrl + "/" + "Lists/" + "Tasks".
            string url = selectedItem.Url + separator.ToString() + folderPath + listName;
                //load prop set with type id, create new prop set from prop set get prop set mappers
            var propertySet = selectedItem.InfoStore.CreatePropertySet(dlg.Template.ChildrenPropertySet.DuplicatePropertySet(), typeId, url);
            foreach (var mapper in selectedItem.InfoStore.GetPropertySetMappers(dlg.Template.ChildrenPropertySet))
            {
                // Each mapper of the template's set is cloned to target the new set and registered
                // with the store, so the new list's properties are mapped the same way.
                selectedItem.InfoStore.AddPropertiesMapper(mapper.CloneToNewTargetSet(propertySet));
            }
            var command = new CreateSPS2003ListCommand((SPS2003Site)selectedItem, dlg.Title, dlg.Description, dlg.RelativePath, dlg.Template, propertySet, dlg.EnableQuickLaunch);
            return command.Execute();
        }
    }
}
