/*
 * Ends a reload of an item by removing its current entry from the item's info store and building a
 * new item of the same kind from the reloaded item's own properties. The item to remove is looked
 * up by URL, and the lookup goes one level into a virtual server when the store returns one. The
 * type checks pick a single rebuild branch, and each branch copies name, URL, parent and
 * type-specific settings, using Constants.BadItemId as the new item's id.
 */
using System;
using Talnelio.Common.SPS2003Handler;
using Talnelio.Common.Commands;
using Talnelio.DE2.BusinessLogic;

namespace Talnelio.DE2.SPS2003
{
    public class StopReloadingItemCommand : Command
    {
        /// <summary>
        /// The item whose reload is being stopped. The description falls back to generic text when
        /// this is null, but the execute path reads it without a null check.
        /// </summary>
        private readonly InfoItem _reloadedItem;

        public StopReloadingItemCommand(InfoItem reloadedItem)
        {
            _reloadedItem = reloadedItem;
        }

        public override bool CanExecuteAsync
        {
            get { return true; }
        }

        public override string Description
        {
            get
            {
                // Names the item's info store title when an item is present, for example "Stopping
                // reloading Docs item" for a store titled Docs.
                return _reloadedItem != null 
                           ? String.Format("Stopping reloading {0} item", _reloadedItem.InfoStore.Title)
                           : "Stopping reloading SharePoint item";
            }
        }

        protected override bool ConcreteExecute()
        {
            // Looks up the store's current entry at the reloaded item's URL.
            var item = _reloadedItem.InfoStore[_reloadedItem.Url];
            // When the URL resolves to a virtual server but the reloaded item is not one, the
            // entry sits inside that server, so the lookup is repeated on the server with the same
            // URL.
            if (item != null && item is SPS2003VirtualServer && !(_reloadedItem is SPS2003VirtualServer))
            {
                item = ((SPS2003VirtualServer)item)[_reloadedItem.Url];
            }
            // Removal is skipped when neither lookup found an entry, and the rebuild below still
            // runs.
            if (item != null)
            {
                _reloadedItem.InfoStore.RemoveItem(item);
            }
            // Only the first matching branch runs, so an item matching several of these checks is
            // rebuilt as the earliest one listed.
            if (_reloadedItem is SPS2003VirtualServer)
            {
                new SPS2003VirtualServer(
                    _reloadedItem.Name,
                    (SPS2003InfoStore)_reloadedItem.InfoStore,
                    _reloadedItem.Url,
                    Constants.BadItemId,
                    ((SPS2003VirtualServer)_reloadedItem).IncludedPaths,
                    ((SPS2003VirtualServer)_reloadedItem).MaxFileSize);
            }
            else if (_reloadedItem is SPS2003HomeArea)
            {
                var site = new SPS2003HomeArea(
                    _reloadedItem.Name,
                    ((SPS2003HomeArea)_reloadedItem).Title,
                    (SPS2003InfoStore)_reloadedItem.InfoStore,
                    _reloadedItem.Url,
                    Constants.BadItemId,
                    ((SPS2003HomeArea)_reloadedItem).UserName,
                    ((SPS2003HomeArea)_reloadedItem).Password,
                    (SPS2003VirtualServer)_reloadedItem.Parent,
                    ((SPS2003HomeArea)_reloadedItem).Language);
                // The root site id is set to Guid.Empty instead of being copied from the reloaded
                // item.
                site.RootSiteId = Guid.Empty;
            }
            else if (_reloadedItem is SPS2003RootWss)
            {
                new SPS2003RootWss(
                    (SPS2003InfoStore)_reloadedItem.InfoStore, _reloadedItem.Parent, _reloadedItem.Url,
                    _reloadedItem.Name, ((SPS2003RootWss)_reloadedItem).Title, _reloadedItem.Description,
                    Constants.BadItemId,
                    ((SPS2003RootWss)_reloadedItem).Language, ((SPS2003RootWss)_reloadedItem).Template);
            }
            else if (_reloadedItem is SPS2003Area)
            {
                var site = new SPS2003Area(
                    (SPS2003InfoStore)_reloadedItem.InfoStore, _reloadedItem.Parent, ((SPS2003Area)_reloadedItem).Language, _reloadedItem.Url,
                    _reloadedItem.Name, ((SPS2003Area)_reloadedItem).Title, _reloadedItem.Description, Constants.BadItemId);
                // As for the home area, the root site id starts as Guid.Empty.
                site.RootSiteId = Guid.Empty;
            }
            else if (_reloadedItem is SPS2003Wss)
            {
                new SPS2003Wss(
                    (SPS2003InfoStore)_reloadedItem.InfoStore, _reloadedItem.Parent, _reloadedItem.Url,
                    _reloadedItem.Name, ((SPS2003Wss)_reloadedItem).Title, _reloadedItem.Description, Constants.BadItemId,
                    ((SPS2003Wss)_reloadedItem).Language, ((SPS2003Wss)_reloadedItem).Template);
            }
            else if (_reloadedItem is SPS2003BaseList)
            {
                // Lists go through SPS2003List.CreateList instead of a constructor. Most flags are
                // copied from the reloaded list. allowMultipleResponses is fixed at false and
                // propertySet at null, and base type and server template are also passed
                // separately.
                SPS2003List.CreateList(
                    new ListCreationParamsStruct
                    {
                        allowMultipleResponses = false,
                        automaticallyCreated = ((SPS2003BaseList)_reloadedItem).IsAutomaticallyCreated,
                        baseType = ((SPS2003BaseList)_reloadedItem).BaseType,
                        canListBeDeleted = ((SPS2003BaseList)_reloadedItem).CanListBeDeleted,
                        childrenPropertySet = ((SPS2003BaseList)_reloadedItem).ChildrenPropertySet,
                        contentApproval = ((SPS2003BaseList)_reloadedItem).ContentApproval,
                        description = _reloadedItem.Description,
                        enableMinorVersion = ((SPS2003BaseList)_reloadedItem).EnableMinorVersion,
                        enableQuickLaunch = ((SPS2003BaseList)_reloadedItem).EnableQuickLaunch,
                        featureId = ((SPS2003BaseList)_reloadedItem).FeatureId,
                        guid = Constants.BadItemId,
                        infoStore = (SPS2003InfoStore)_reloadedItem.InfoStore,
                        name = _reloadedItem.Name,
                        parent = (SPS2003Site)_reloadedItem.Parent,
                        propertySet = null,
                        requireCheckout = ((SPS2003BaseList)_reloadedItem).RequireCheckOut,
                        serverTemplate = ((SPS2003BaseList)_reloadedItem).ServerTemplate,
                        supportContentType = ((SPS2003BaseList)_reloadedItem).SupportContentType,
                        supportFolders = ((SPS2003BaseList)_reloadedItem).SupportFolders,
                        supportsAttachments = ((SPS2003BaseList)_reloadedItem).SupportAttachments,
                        supportsVersions = ((SPS2003BaseList)_reloadedItem).SupportVersions,
                        url = _reloadedItem.Url,
                        title = ((SPS2003BaseList)_reloadedItem).Title
                    },
                    ((SPS2003BaseList)_reloadedItem).BaseType,
                    ((SPS2003BaseList)_reloadedItem).ServerTemplate);
            }
            else if (_reloadedItem is SPS2003Folder)
            {
                // Folders keep their SpsId instead of taking Constants.BadItemId.
                new SPS2003Folder(_reloadedItem.Url,
                                  _reloadedItem.Name,
                                  ((SPS2003Folder)_reloadedItem).SpsId,
                                  _reloadedItem.Parent);
            }

            // Returns true on every path that completes.
            return true;
        }
    }
}
