/*
 * Creates a folder named from "New Folder" under the selected container, then selects it.
 * ConcreteEnabled allows this only on a ready store that is not a source, with a working selected
 * item of a type that can hold folders. Execute takes the same selected item, asks the store for a
 * legal name and runs the create command.
 */
using System.Windows.Forms;
using Talnelio.DE2.BusinessLogic;
using Talnelio.Common.Commands;
using Talnelio.DE2.Common;
using Talnelio.DE2.GUI;

namespace Talnelio.DE2.SPS2003
{
    public class StartCreateFolderCommand : InfoStoreVisualManagerCommandBase
    {
        /// <summary>
        /// The base name passed to GetLegalNameForItem, which returns the name actually used for
        /// the new folder.
        /// </summary>
        const string NewFolderName = "New Folder";
        protected SPS2003Folder _targetFolder;

        public StartCreateFolderCommand()
        {
        }

        public StartCreateFolderCommand(InfoStoreVisualManager manager, InfoItem infoItem)
            : base(manager, infoItem)
        {

        }

        public override string Description
        {
            get
            {
                return "Creating new folder";
            }
        }

        protected override bool ConcreteEnabled
        {
            get
            {
                if (!base.ConcreteEnabled)
                    return false;

                var selectedItem = _manager.SelectedItems != null && _manager.SelectedItems.Count > 0 ? _manager.SelectedItems[0] : _manager.SelectedTreeItem;

                if (!_manager.InfoStore.IsReady)
                    return false;

                if (selectedItem == null || selectedItem.IsBroken)
                    return false;

                if (InfoStore.Location == InfoStoreLocation.Source)
                    return false;

                // Document and image libraries allow folders exactly when their SupportFolders is
                // set.
                if (selectedItem is SPS2003DocumentLibrary || selectedItem is SPS2003ImageLibrary)
                {
                    return ((SPS2003BaseList)selectedItem).SupportFolders;
                }
                else if (selectedItem is SPS2003Folder)
                {
                    // Area listings are checked first within the folder branch and always refused.
                    // A list needs both CanSupportFolders and SupportFolders, and any other folder
                    // type is allowed.
                    if (selectedItem is SPS2003AreaListing)
                    {
                        return false;
                    }
                    else if (selectedItem is SPS2003List)
                    {
                        return ((SPS2003List)selectedItem).CanSupportFolders && ((SPS2003List)selectedItem).SupportFolders;
                    }
                    else
                        return true;
                }
                else
                    return false;
            }
        }

        protected override bool ConcreteExecute()
        {
            // The selected list item takes priority, falling back to the tree selection; either
            // must be an SPS2003Folder for the cast to work.
            if (_manager.SelectedItems == null || _manager.SelectedItems.Count == 0)
                _targetFolder = (SPS2003Folder)_manager.SelectedTreeItem;
            else
                _targetFolder = (SPS2003Folder)_manager.SelectedItems[0];


            // The last argument is null and the one before it is true; the resulting name is then
            // used without any further checks.
            string legalName = InfoStore.GetLegalNameForItem(typeof(SPS2003Folder),
                                                                _targetFolder,
                                                                NewFolderName,
                                                                true,
                                                                null);

            var command = new CreateSPS2003FolderCommand(_targetFolder, legalName);

            bool result = command.Execute();

            if (result)
                _manager.SelectCreatedInfoItem(command.NewFolder);

            return result;
        }
    }
}
