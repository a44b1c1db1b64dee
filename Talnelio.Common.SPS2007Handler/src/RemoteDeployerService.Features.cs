using System;
using System.Collections.Generic;
using System.ServiceModel;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;

namespace Talnelio.Common.SPS2007Handler
{
    public partial class RemoteDeployerService
    {
        /// <summary>
        /// Ids of the features activated on the site collection (Site) or on the web (Web) at
        /// siteUrl.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public Guid[] GetActivatedFeatures(string siteUrl, TSFeatureScope featureScope)
        {
            SPWeb web = null;
            try
            {
                web = SharePointHelper.OpenWeb(siteUrl);
                SPFeatureCollection features = featureScope == TSFeatureScope.Site ? web.Site.Features : web.Features;
                var ids = new List<Guid>();
                foreach (SPFeature feature in features)
                    ids.Add(feature.DefinitionId);
                return ids.ToArray();
            }
            catch (Exception ex)
            {
                LogHelper.LogMessage("GetActivatedFeatures failed for {0}: {1}", siteUrl, ex);
                throw new FaultException<ExceptionDetail>(new ExceptionDetail(ex), ex.Message);
            }
            finally
            {
                SharePointHelper.DisposeWebAndSite(web);
            }
        }

        /// <summary>
        /// The custom web templates uploaded to the site collections of the farm.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public SPPersistedCustomWebTemplateData[] GetCustomGlobalTemplateInformation()
        {
            try
            {
                var result = new List<SPPersistedCustomWebTemplateData>();
                SPSecurity.RunWithElevatedPrivileges(delegate
                {
                    foreach (SPService service in SPFarm.Local.Services)
                        foreach (SPWebApplication webApp in service.WebApplications)
                            foreach (SPSite site in webApp.Sites)
                                foreach (SPWebTemplate template in site.GetCustomWebTemplates(site.RootWeb.Language))
                                    result.Add(new SPPersistedCustomWebTemplateData
                                    {
                                        Name = template.Name,
                                        Title = template.Title,
                                        Description = template.Description,
                                        TemplateId = template.ID,
                                        LocaleId = (uint)template.Lcid,
                                        FileName = template.Name
                                    });
                });
                return result.ToArray();
            }
            catch (Exception ex)
            {
                LogHelper.LogMessage("GetCustomGlobalTemplateInformation failed: {0}", ex);
                throw new FaultException<ExceptionDetail>(new ExceptionDetail(ex), ex.Message);
            }
        }
    }
}
