/*
 * Overrides three operations of CSOMApiHandler: a credentials check against the configured
 * SharePoint domain, reading list templates from a root site's template gallery, and reading list
 * item properties. The last two go through PnPCoreCommonUtils, and the constructor passes all its
 * arguments to the base class.
 */
using Microsoft.SharePoint.Client;
using System;
using System.Security;
using System.Collections.Generic;
using Talnelio.Common.OnlineCommonUtils;
using Talnelio.Common.PnPCoreHandler;
using Talnelio.Common.SPS2003Handler;
using Talnelio.Common.SPS2007Handler;
using Talnelio.SP2013Online.Utils;
using ListTemplate = Talnelio.Common.SPS2003Handler.ListTemplate;
using ListTemplateCollection = Talnelio.Common.SPS2003Handler.ListTemplateCollection;
using Site = Talnelio.Common.SPS2003Handler.Site;

namespace Talnelio.Common.SP2013OnlineHandler
{
    public class PnPApiHandler : CSOMApiHandler
    {
        public string MANAGERLOG = "PnPApiHandler";
        public PnPApiHandler(SP2013RemoteContentsManager contentManager, ExecutionReport.IExecutionReport executionReport, Security.ADSecurityEntityCollection globalUsers) : base(contentManager, executionReport, globalUsers)
        {
        }

        /// <summary>
        /// Loads the Azure app configuration, then reads the current user through an authenticated
        /// context. It stores that login as the global credential with an empty password, then
        /// caches it in Federated mode. Returns true once a context has been obtained, and rethrows
        /// any failure.
        /// </summary>
        public override bool CheckPermissions(SPS2003NetworkConfiguration networkConfiguration)
        {
            try
            {
                AzureAppAuthentication.GetAzureConfigurationFromService();
                bool isAdmin = false;
                ClientContext ctx = Admin.GetAuthenticatedClientContext(networkConfiguration.SPSServerDomainName);
                Microsoft.SharePoint.Client.User user = ctx.Web.CurrentUser;
                ctx.Load(user);
                ctx.ExecuteQueryWithIncrementalRetry();
                networkConfiguration.SetGlobalCredentials(user.LoginName, string.Empty);

                Admin.AddNTLMCredentialsToCache(networkConfiguration.SPSServerDomainName, user.LoginName,
                   "y", null, Talnelio.Common.OnlineCommonUtils.AuthenticationWs.SPAuthenticationMode.Federated, out isAdmin);

                if (ctx != null)
                {
                    return true;
                }
                return false;
            }
            catch (Exception)
            {
                throw;
            }
        }      

        public override ListTemplateCollection GetSiteListTemplates(Site site)
        {
            var spListTemplates = new ListTemplateCollection();
            // Only a root site with a known gallery list Id is read; for any other site the empty
            // collection is returned. The gallery is read with no folder, no filters and an empty
            // view-field list.
            if (site.IsRootSite && site.ListTemplateGallery != null)
            {
                var spList = PnPCoreCommonUtils.GetListItemsProperties(site.Url, site.ListTemplateGallery.Value, null, null, Condition.None, new List<string>());
		            BuildSiteTemplateFromItems(site, spListTemplates,spList);
            }
            return spListTemplates;
        }

      

        public override  List<Dictionary<string, object>> GetListItemsProperties(string siteUrl,Guid listId, string folderRelativeUrl,
            List<CAMLFilterParamter> filters, Condition mainCondition, List<string> viewFields)
        {
            try
            {
                // Delegates unchanged, and the catch only rethrows.
                return PnPCoreCommonUtils.GetListItemsProperties(siteUrl, listId, folderRelativeUrl, filters, mainCondition,viewFields);
            }
            catch (Exception)
            {
                throw;
            }
        }
    }
}
