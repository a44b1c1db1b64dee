/*
 * Removes a single XML root folder from its info store and then clears that store's security
 * cache. The command is enabled only when the item is an XmlRootFolder, its store is ready, and no
 * descendant of the folder is deployed. Because of that rule, StartRemoveXmlRootFolderCommand runs
 * the undeploy step first and only then runs this command.
 */
using System.Collections;
using Talnelio.DE2.BusinessLogic;
using Talnelio.Common;

namespace Talnelio.DE2.XmlStore
{
    public class RemoveXmlRootFolderCommand : InfoItemCommand
    {
        public RemoveXmlRootFolderCommand()
        { }

        public RemoveXmlRootFolderCommand(InfoItem item) : base(item)
        { }

        public override bool CanExecuteAsync
        {
            get
            {
                return true;
            }
        }

        public override string Description
        {
            get
            {
                // Falls back to a generic text when there is no item or the item has no store, so
                // the description can be read without a target.
                if (FirstItem == null || FirstItem.InfoStore == null)
                {
                    return "Removing xml data";
                }
                else
                {
                    return "Removing " + FirstItem.InfoStore.Title + " data";
                }
            }
        }

        protected override bool ConcreteEnabled
        {
            get
            {
                if (_infoItem == null)
                {
                    return false;
                }

                if (!_infoItem.InfoStore.IsReady)
                {
                    return false;
                }

                if (!(_infoItem is XmlRootFolder))
                {
                    return false;
                }

                // A root with any deployed descendant cannot be removed directly; undeploying has
                // to finish first.
                if (((XmlRootFolder)_infoItem).NumDeployedDescendants > 0)
                {   
                    return false;
                }

                return true;
            }
        }

        public override ArrayList GetParameters()
        {
            // The only parameter is the first item.
            return new ArrayList(1)
            { FirstItem };
        }

        protected override bool ConcreteExecute()
        {
            InfoStore.RemoveItem(_infoItem);

            //Clear security cache for removed folder
            FirstItem.InfoStore.InfoStoreSecurity.Clear();

            return true;
        }
    }
}
