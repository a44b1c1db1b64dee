using System;
using System.Collections.Generic;
using System.ServiceModel;

namespace Talnelio.O365ActiveDirectory.ServiceAndDataContract
{
    /// <summary>
    /// Users and groups of the tenant, as kept in the service's local database.
    /// </summary>
    [ServiceContract]
    public interface IO365ActiveDirectoryService : ISharePointService
    {
        [OperationContract]
        IEnumerable<DeltaSecurityEntity> GetDeltaEntities(string tenantId, DateTime lastUpdated);

        [OperationContract]
        IEnumerable<SecurityEntity> GetEntities(string tenantId);

        [OperationContract]
        SecurityEntity GetEntityById(string Id);

        [OperationContract]
        DateTime GetLastUpdated(string key);

        [OperationContract]
        AzureConfigurations GetAzureConfiguration();
    }
}
