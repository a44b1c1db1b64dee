/*
 * WCF service contract for registering URL map and deployment items singly or in batches, and for
 * reading deployment items back by ECM type, target parent GUID and target parent URL.
 */
namespace Talnelio.Common.SPS2007LinkResolver
{
    using System.Collections.Generic;
    using System.ServiceModel;
    using Talnelio.Common.LinkResolverService;
    using Talnelio.Common.LinkResolverService.Interfaces;
    using Talnelio.Common.LinkResolverService.Models;
    
    [ServiceContract(SessionMode = SessionMode.Allowed, Namespace= "http://Talnelio.Common.SPS2007LinkResolverServiceV2")]
    [ServiceKnownType(typeof(UrlMapItem))]
    [ServiceKnownType(typeof(DeploymentListItem))]
    public interface ILinkResolverServiceV2
    {
        [OperationContract]
        bool RegisterUrlItem(IUrlMapItem item);

        [OperationContract]
        bool RegisterUrlItems(IEnumerable<IUrlMapItem> items);

        [OperationContract]
        bool RegisterDeploymentItem(IDeploymentListItem item);

        [OperationContract]
        bool RegisterDeploymentItems(IEnumerable<IDeploymentListItem> items);

        [OperationContract]
        IEnumerable<IDeploymentListItem> GetDeploymentItems(string ecmType, string targetParentGuid, string targetParentUrl); 
    }
}
