/*
 * Exposes directory data and SharePoint browsing as one WCF service. Directory operations forward
 * to a single shared database handler, and those that take a tenant id first call
 * EnsureCorrectTenant before querying. SharePoint operations build a fresh SpService from a site
 * URL on every call and call Connect before querying. A failed connection returns null, except for
 * site groups, which return an empty list.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using Talnelio.O365ActiveDirectory.AzureAuthentication;
using Talnelio.O365ActiveDirectory.DatabaseHandler;
using Talnelio.O365ActiveDirectory.ServiceAndDataContract;

namespace Talnelio.O365ActiveDirectory.ServiceImplementation
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single)] //Creation of service once.
    public class O365ActiveDirectoryService : IO365ActiveDirectoryService, ISharePointService
    {
        /// <summary>
        /// Set once by the constructor and used by every client call, because the service instance
        /// is created only once.
        /// </summary>
        private readonly DatabaseHandlerBase _database;

        #region constructor

        public O365ActiveDirectoryService(DatabaseHandlerBase database)
        {
            _database = database;
        }

        #endregion constructor

        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public IEnumerable<DeltaSecurityEntity> GetDeltaEntities(string tenantId, DateTime lastUpdated)
        {
            // Called before the query on each tenant-scoped request, so the handler is told the
            // tenant before it is read.
            _database.EnsureCorrectTenant(tenantId);
            return _database.GetSecurityEntityDelta(lastUpdated);
        }

        //GetEntities method returns a List of SecurityEntities
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public IEnumerable<SecurityEntity> GetEntities(string tenantId)
        {
            _database.EnsureCorrectTenant(tenantId);
            return _database.GetSecurityEntities();
        }


        //GetEntity method returns one SecurityEntity
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public SecurityEntity GetEntityById(string Id)
        {
            // No tenant check is made here, so the lookup runs against the handler as it stands
            // after earlier calls.
            return _database.GetSecurityEntityById(Id);
        }

        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public DateTime GetLastUpdated(string key)
        {
            return _database.GetLastUpdated(key);
        }
      #region is azure method

      [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
      public AzureConfigurations GetAzureConfiguration()
      {
        return _database.AzureConfigurations;
      }

      #endregion

      #region sharepointMethods

      [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
      public SpSite GetSite(string siteUrl)
      {
        // A new SpService is built per call, so no SharePoint connection is kept between requests.
        SpService serviseF = new SpService(siteUrl);
        if (serviseF.Connect())
          return serviseF.GetSite();

        return null;
      }

      /// <summary>
      /// These known types let the serializer accept a site, list or folder sent in place of a
      /// plain SpItem argument.
      /// </summary>
      [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
      [ServiceKnownType(typeof(SpSite))]
      [ServiceKnownType(typeof(SpList))]
      [ServiceKnownType(typeof(SpFolder))]
      [ServiceKnownType(typeof(SpItem))]
      public List<SpItem> GetChilds(SpItem item)
      {
        SpService serviseF = new SpService(item.SiteUrl);
        if (serviseF.Connect())
          return serviseF.LoadChildItems(item);

        return null;
      }

      [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
      [ServiceKnownType(typeof(SpSite))]
      [ServiceKnownType(typeof(SpList))]
      [ServiceKnownType(typeof(SpFolder))]
      [ServiceKnownType(typeof(SpItem))]
      public List<SpProperty> GetItemProperties(SpItem item)
      {
        SpService serviseF = new SpService(item.SiteUrl);
        if (serviseF.Connect())
          return serviseF.GetItemProperties(item);

        return null;
      }

      [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
      public List<SpSecurityEntity> GetSiteGroups(string siteUrl)
      {
        var serviseF = new SpService(siteUrl);
        if (serviseF.Connect())
          return serviseF.GetSiteGroups(siteUrl);

        // Unlike the other SharePoint operations, a failed connection here returns an empty list
        // rather than null.
        return new List<SpSecurityEntity>();
      }

      #endregion
    }
}
