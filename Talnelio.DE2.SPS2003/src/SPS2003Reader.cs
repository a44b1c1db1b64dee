/*
 * Reads SharePoint 2003 content through an SPS2003 contents manager built from the network
 * configuration and the trusted-domain AD entities. SetSiteSecurity copies a site's permissions
 * and roles into InfoStore.InfoStoreSecurity, and for root sites also its users, cross-site groups
 * and owner. The AD checks delegate to ADServices. DownloadDocumentVersion creates the contents
 * manager on first use and then downloads the file.
 */
using System;
using System.Net;
using Talnelio.Common;
using Talnelio.Common.SPS2007Handler;
using Talnelio.Common.Security;
using Talnelio.DE2.BusinessLogic;
using Talnelio.DE2.BusinessLogic.Security;
using Talnelio.DE2.Common;

namespace Talnelio.DE2.SPS2003
{
    public class SPS2003Reader : SPSReader
    {
        public SPS2003Reader(InfoStore infoStore) : base(infoStore)
        {
        }

        protected override Talnelio.Common.SPS2003Handler.ISPSContentsManager CreateContentsManager(
            Talnelio.Common.SPS2003Handler.SPS2003NetworkConfiguration networkConfiguration)
        {
            return new Talnelio.Common.SPS2003Handler.SPS2003ContentsManager(networkConfiguration,
                (ADSecurityEntityCollection)_trustedDomainAdEntities);
        }

        protected override void SetSiteSecurity(SPS2003Site site, Talnelio.Common.SPS2003Handler.Site siteManager)
        {
            ExecutionReport?.AddEntry(Talnelio.Common.ExecutionReport.ExecutionReportEntryType.Info,
                "Assigning security settings to Site: '{0}'...", site.Title);

            // Explicit permissions are stored only for sites that do not inherit security. The
            // collection's Owner is set to the site before it is registered.
            if (siteManager.Permissions != null && !siteManager.InheritedSecurity)
            {
                siteManager.Permissions.Owner = site;
                InfoStore.InfoStoreSecurity[site] = (AccessControlList)siteManager.Permissions;
            }

            // Roles are skipped when null or empty, so no role entries are set for that site.
            if (siteManager.Roles != null && siteManager.Roles.Count > 0)
                InfoStore.InfoStoreSecurity.SetItemSecurityEntities(site, siteManager.Roles);

            // Only root sites receive site users, cross-site groups and the owner.
            if (site is ISPS2003RootSite)
            {
                InfoStore.InfoStoreSecurity.AddItemSecurityEntity(site, siteManager.SiteUsers);
                InfoStore.InfoStoreSecurity.AddItemSecurityEntity(site, siteManager.CrossSiteGroups);
                site.Owner = siteManager.Owner;
            }
        }

        protected override bool CanPropertyBeModified(Talnelio.Common.SPS2003Handler.Property managerProperty)
        {
            return Talnelio.Common.SPS2003Handler.SPSUtils.Can2003PropertyBeModified(managerProperty);
        }

        /// <summary>
        /// Wraps the credentials in a NetworkCredential and checks them against the named domain.
        /// </summary>
        public override bool CheckAdConnectivity(string userName, string password, string domainName)
        {
            return ADServices.CheckPermissions(domainName, new NetworkCredential(userName, password));
        }

        public override string[] GetCachedDomainsList(string[] domainList)
        {
            return ADServices.GetCachedDomainsList(domainList);
        }

        public override string GetValidNameForDomain(string inDomainName, string username, string password)
        {
            return ADServices.GetValidNameForDomain(inDomainName, username, password);
        }

        public override bool DownloadDocumentVersion(Talnelio.Common.SPS2003Handler.Item listItem, string tempFilePath)
        {
            try
            {
                // Creates the contents manager lazily. The download needs the SPSContentsManager
                // type, and any exception propagates to the caller.
                if (null == _contentsManager)
                    InitContentsManager();
                return ((Talnelio.Common.SPS2003Handler.SPSContentsManager)_contentsManager).DownloadFileUsingWebClient(
                    listItem.Url, listItem.Credential, tempFilePath, true, true);
            }
            catch (Exception)
            {
                throw;
            }
        }
    }
}
