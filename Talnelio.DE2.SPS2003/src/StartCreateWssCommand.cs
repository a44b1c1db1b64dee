/*
 * Offers a command that creates a new SharePoint site under the selected site or virtual server.
 * Enabled and ConcreteEnabled decide whether it is available from the store type, readiness,
 * connection state, site templates and target kind. ConcreteExecute collects settings through
 * CreateNewWssForm, runs a CreateSPS2003WssCommand, selects the new site on success and then opens
 * an access control list command suited to the store type.
 */
using System;
using Talnelio.DE2.BusinessLogic;
using Talnelio.DE2.BusinessLogic.Security;
using Talnelio.DE2.GUI;
using Talnelio.DE2.SPS2003;
using Talnelio.DE2.SPS2003.Security;
using Talnelio.Common;
using System.Windows.Forms;

namespace Talnelio.DE2.SPS2003
{
    public class StartCreateWssCommand : InfoStoreVisualManagerCommandBase
    {
        /// <summary>
        /// Target chosen at execution time; ConcreteEnabled works on its own local variable of the
        /// same name instead.
        /// </summary>
        private CompositeInfoItem _targetItem;

        public override bool Enabled
        {
            get
            {
                // Without an active item the command is unavailable; for the two 2010 store types
                // the root item itself is also excluded.
                if (_infoItem == null) 
                    return false;

                // check if is sps2010 source and this is the virtual server root, in such a case result = false   

                if ((_infoItem.InfoStore.InfoStoreType == InfoStoreType.Microsoft2010FileSystem || _infoItem.InfoStore.InfoStoreType == InfoStoreType.SPS2010) && _infoItem.RootItem == _infoItem)
                    return false;
                

                return base.Enabled;
            }
        }

        protected override bool ConcreteEnabled
        {
            get
            {
                if (!base.ConcreteEnabled)
                    return false;

                // The first selected item wins; the tree selection is used only when nothing is
                // selected in the list.
                InfoItem _targetItem = _manager.SelectedItems != null && _manager.SelectedItems.Count > 0 ? _manager.SelectedItems[0] : _manager.SelectedTreeItem;

                SPS2003InfoStore infoStore = (SPS2003InfoStore)this.InfoStore;
                bool result = false;
                // At least one template must be neither hidden nor a portal; any exception while
                // reading templates leaves result false.
                try
                {
                    foreach (SPS2003SiteTemplate template in infoStore.WssSiteTemplates)
                    {
                        if (!template.IsHidden && !template.IsPortal)
                        {
                            result = true;
                            break;
                        }
                    }
                }
                catch { }
                // Virtual servers qualify as targets only for store types other than
                // Microsoft2010FileSystem and SPS2010.
                return (this.InfoStore.IsReady && this.InfoStore.Location != InfoStoreLocation.Disconnected && this.InfoStore.InfoProject != null && this.InfoStore.InfoProject.IsReady && _targetItem != null && !_targetItem.IsBroken) & result && 
                        (_targetItem is SPS2003RootWss || _targetItem is SPS2003Wss ||
                        (_targetItem is SPS2003VirtualServer && this.InfoStore.InfoStoreType != InfoStoreType.Microsoft2010FileSystem && this.InfoStore.InfoStoreType != InfoStoreType.SPS2010));
            }
        }

        public override string Description { get { return "Creating new site"; } }

        public StartCreateWssCommand() { }

        public StartCreateWssCommand(InfoStoreVisualManager manager, InfoItem infoItem)
            : base(manager, infoItem)
        {
        }

        protected override bool ConcreteExecute()
        {
            // Same target rule as ConcreteEnabled; the cast assumes the target is composite.
            if (_manager.SelectedItems == null || _manager.SelectedItems.Count == 0)
                _targetItem = (CompositeInfoItem)_manager.SelectedTreeItem;
            else
                _targetItem = (CompositeInfoItem)_manager.SelectedItems[0];

            CreateSPS2003WssCommand createWssCommand;

            using (CreateNewWssForm formCreateNewWss = new CreateNewWssForm(_targetItem))
            {
                if (formCreateNewWss.ShowDialog() != DialogResult.OK)
                    return false;

                //get web name
                int lastUrlSeperatorIndex = formCreateNewWss.NewSiteUrl.LastIndexOf('/');
                string siteName = formCreateNewWss.NewSiteUrl.Substring(lastUrlSeperatorIndex + 1);
                siteName = this.InfoStore.GetLegalNameForItem(typeof(SPS2003Wss), _targetItem, siteName, true, null);
                string url = formCreateNewWss.NewSiteUrl.Substring(0, lastUrlSeperatorIndex + 1) + siteName;

                createWssCommand = new CreateSPS2003WssCommand(_targetItem, url, formCreateNewWss.Title, formCreateNewWss.Description, formCreateNewWss.Language, formCreateNewWss.Template, formCreateNewWss.OwnerUser, null, formCreateNewWss.UseUniquePermissions, formCreateNewWss.InheritNavigation, formCreateNewWss.OnQuickLaunch, formCreateNewWss.OnTopNavigationBar);

            }

            // Runs after the form is disposed; the command carries only the values copied out of
            // it.
            bool result = createWssCommand.Execute();

            if (result)
                _manager.SelectCreatedInfoItem(createWssCommand.NewWss, false);

            
            // For stores other than SharePointFileSystem, the SPS2007 permission command opens
            // when the new site has a security entry or is a root site, and the method returns
            // there; SharePointFileSystem stores use the generic command only when a security
            // entry exists.
            if (this.InfoStore.InfoStoreType != InfoStoreType.SharePointFileSystem)
            if (createWssCommand.NewWss.InfoStore.InfoStoreSecurity[createWssCommand.NewWss] != null || createWssCommand.NewWss is ISPS2003RootSite)
            {
                ManageSPS2007AccessControlListCommand c = new ManageSPS2007AccessControlListCommand(createWssCommand.NewWss);
                c.Execute();
                return result;
            }

            if (this.InfoStore.InfoStoreType == InfoStoreType.SharePointFileSystem)
                 if (createWssCommand.NewWss.InfoStore.InfoStoreSecurity[createWssCommand.NewWss] != null)
                 {
                     ManageAccessControlListCommand c = new ManageAccessControlListCommand(createWssCommand.NewWss);
                     c.Execute();
                 }
            
            return result;
        }
    }
}
