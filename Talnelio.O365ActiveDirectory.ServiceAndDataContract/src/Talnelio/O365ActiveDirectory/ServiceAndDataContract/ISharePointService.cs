using System.Collections.Generic;
using System.ServiceModel;

namespace Talnelio.O365ActiveDirectory.ServiceAndDataContract
{
    /// <summary>
    /// SharePoint Online reads that the directory service makes on the caller's behalf.
    /// </summary>
    [ServiceContract]
    public interface ISharePointService
    {
        [OperationContract]
        SpSite GetSite(string siteUrl);

        [OperationContract]
        [ServiceKnownType(typeof(SpSite))]
        [ServiceKnownType(typeof(SpList))]
        [ServiceKnownType(typeof(SpFolder))]
        [ServiceKnownType(typeof(SpItem))]
        List<SpItem> GetChilds(SpItem item);

        [OperationContract]
        [ServiceKnownType(typeof(SpSite))]
        [ServiceKnownType(typeof(SpList))]
        [ServiceKnownType(typeof(SpFolder))]
        [ServiceKnownType(typeof(SpItem))]
        List<SpProperty> GetItemProperties(SpItem item);

        [OperationContract]
        List<SpSecurityEntity> GetSiteGroups(string siteUrl);
    }
}
