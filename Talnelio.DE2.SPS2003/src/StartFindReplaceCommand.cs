/*
 * Opens a modal FindReplaceForm for a target SharePoint item. ConcreteEnabled decides from the
 * info store and the current selection whether the command is offered: the first selected item is
 * examined, or else the selected tree item. Virtual servers and sites enable it, files disable it,
 * and folders are checked for content, with one that sits directly in a list handed on to its
 * list. A list enables it only when it is a document library that is not a catalog.
 * ConcreteExecute shows the dialog owned by the project's current form and logs any error instead
 * of propagating it.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using Talnelio.Common;
using Talnelio.Common.Windows;
using Talnelio.DE2.BusinessLogic;
using Talnelio.DE2.GUI;

namespace Talnelio.DE2.SPS2003
{
    public class StartFindReplaceCommand : InfoStoreVisualManagerCommandBase
    {
        /// <summary>
        /// Set only by the constructor that receives a manager.
        /// </summary>
        private readonly InfoStore _infoStore;

        public StartFindReplaceCommand()
        {
        }

        public StartFindReplaceCommand(InfoStoreVisualManager manager, InfoItem infoItem)
            : base(manager, infoItem)
        {
            _infoStore = manager.InfoStore;
        }

        /// <summary>
        /// Inherited from Command, providing the actual behaviour
        /// </summary>
        public override String Description
        {
            get
            {
                return "Find && Replace characters in Target SharePoint items";
            }
        }

        /// <summary>
        /// Overridden to check for a valid selected target item
        /// </summary>
        protected override Boolean ConcreteEnabled
        {
            get
            {
                // The command is offered only for stores on the target side.
                if (_infoStore.Location != InfoStoreLocation.Target)
                    return false;
                if (!_infoStore.IsReady || _infoItem == null || _infoItem.IsBroken)
                    return false;

                // A selection in the item list takes precedence over the tree selection.
                var parent = _manager != null && _manager.SelectedItems != null && _manager.SelectedItems.Count > 0 ? _manager.SelectedItems[0] : _manager.SelectedTreeItem;

                if (parent == null || parent.IsBroken)
                    return false;
                if ((parent is SPS2003File))
                    return false;
                if (parent is SPS2003VirtualServer || parent is SPS2003Site)
                    return true;
                if (parent is SPS2003Folder)
                {
                    // For a folder inside a list, an empty folder disables the command; otherwise
                    // the walk goes up to the containing list so the list check below decides.
                    if(parent.Parent is SPS2003List)
                    {
                        // A folder directly inside a list is disabled when it has no descendants;
                        // otherwise parent becomes the list for the document library check below.
                        if ((parent as SPS2003Folder).AllDescendants.Any() == false)
                            return false;
                        while (parent != null && parent.Parent is SPS2003Folder)
                        {
                            parent = parent.Parent;
                        }
                        parent = parent.Parent;
                    }
                    else
                    {
                        // A folder whose parent is not a list, such as a nested folder, is enabled
                        // further down once it has descendants; a folder with no parent skips the
                        // emptiness check.
                        if (parent.Parent != null && (parent as SPS2003Folder).AllDescendants.Any() == false)
                            return false;
                    }
                }
                if (parent is SPS2003List)
                {
                    // The list's BaseType is compared with the DocumentLibrary value of
                    // SPBaseType, so other lists and catalogs are disabled.
                    if (((SPS2003List) parent).BaseType == (int)Talnelio.Common.SPS2003Handler.SPBaseType.DocumentLibrary &&
                        !((SPS2003List) parent).IsCatalog)
                        return true;
                    else
                        return false;
                }
                // Any other selected item type enables the command.
                return true;
            }
        }

        protected override Boolean ConcreteExecute()
        {
            // With no item no dialog is shown, but execution still reports success.
            if (_infoItem == null) return true; // Wrong parameter recieved
            try
            {
               
                using (var dialog = new FindReplaceForm((SPS2003InfoStore)_infoStore, _infoItem))
                {
                    dialog.ShowDialog(_manager.InfoStore.InfoProject.VisualContainer.CurrentForm);
                    bool r = dialog.DialogResult == DialogResult.OK;
                }
            }
            catch (Exception ex)
            {
                // Errors from building or showing the form are logged under "Global" and not
                // rethrown, so the command still returns true.
                Log.WriteLine("Global", "An Error occurred in Find & Replace Form", ex);
            }
            return true;
        }
    }
}
