/*
 * Pairs one deployer add-item request with the list item queued for it in a SharePoint batch,
 * along with any property values that must be written again once the batch has run.
 */
using PnP.Core.Model.SharePoint;
using System.Collections.Generic;
using Talnelio.Common.SPS2007Handler;

namespace Talnelio.Common.PnPCoreHandler
{
    public class DeployerAndSpItemRelation
    {
        public DeployerAndSpItemRelation()
        {
            RecommitProperties = new Dictionary<string, object>();
        }

        public AddListItemsRequest ListItemRequest { get; set; }

        public IListItem EquivaluentListItem { get; set; }

        public bool IsRecommitProperties { get; set; }

        public Dictionary<string, object> RecommitProperties { get; set; }
    }
}
