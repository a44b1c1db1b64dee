/*
 * Exposes service operations that provision SharePoint site collections and sub-sites, delete
 * them, create lists from custom templates, change list properties from an XML description and
 * moderate list items. Each public operation catches failures, logs them and rethrows them as
 * FaultException<ExceptionDetail>. Several operations run their work on a separate thread through
 * ThreadHelper, wait for it, rethrow its exception and unpack its output. Site and web creation
 * fill a context object, run its creation method under RunWithElevatedPrivileges, then read the
 * created object back from that context. Both creation paths call ValidateLicenseAction before
 * doing any work and call FinishOriginatedActivity only after they succeed.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.ServiceModel;
using System.Text;
using System.Web.Hosting;
using System.Xml;

using Microsoft.Office.DocumentManagement.DocumentSets;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.Administration.Claims;
using Microsoft.SharePoint.Navigation;
using Microsoft.SharePoint.Publishing;
using Microsoft.SharePoint.Taxonomy;
using Microsoft.SharePoint.Utilities;
using Talnelio.Common;
using Talnelio.Common.Net3.IO;
using Talnelio.Common.SPS2007LicenseService;
using Talnelio.Common.SPS2007LicenseService.ServiceAndDataContract;
using Talnelio.Common.SPOMigration.ServiceAndDataContract;
using Microsoft.SharePoint.Workflow;
using Talnelio.Common.Threading;
using PublishingWeb = Microsoft.SharePoint.Publishing.PublishingWeb;

using Talnelio.Common.SPS2007Handler;
using System.ServiceModel.Channels;
using Microsoft.SharePoint.Administration.Health;
using System.Xml.Serialization;


namespace Talnelio.Common.SPS2007Handler
{
    public partial class RemoteDeployerService : IRemoteDeployer, IRedirectorServiceProxy, IDisposable
    {
        #region Headers

        /// <summary>
        /// Creates a site collection and returns its URL. It fills a DeployContext, validates the
        /// license action, resolves the web application and the template, and runs
        /// context.CreateSite elevated. It then applies the portal link, the redirect property,
        /// regional settings, the publishing features, navigation and the welcome page. Any error
        /// reaching the outer catch is logged and rethrown as a fault, and the created SPSite is
        /// disposed in the finally block on every path.
        /// </summary>
        private string ProvisionSite(LicenseActionDetails actionDetails, string url, string title, string description, int lcid, 
            SourceSiteCustomMetaData metaData, string webTemplate, string webSiteId, 
            string ownerId, string ownerLogin, string ownerName, string ownerMail, 
            string portalUrl, string portalName, Dictionary<string, string> siteProperties, 
            bool publishingInfraStructure, bool publishingSite, bool publishingResources, bool quotaInit)
        {
            DeployContext context = new DeployContext();
            context.SiteTitle = title;
            context.SiteDescription = description;
            context.SiteLcid = lcid;
            context.OwnerLogin = ownerLogin;
            context.OwnerName = ownerName;
            context.OwnerEmail = ownerMail;
            // CreatedSite starts as null so that the finally block disposes a site only when
            // CreateSite actually assigned one.
            context.CreatedSite = null;
            try
            {
                LogHelper.LogAtLevel(LogLevel.Debug, "CreateSiteCollection element status: title='{0}', description='{1}', lcid='{2}', webTemplate='{3}', " +
                               "ownerLogin='{4}', ownerName='{5}', ownerMail='{6}', url='{7}'",
                    context.SiteTitle ?? "(null)", context.SiteDescription ?? "(null)", context.SiteLcid, webTemplate ?? "(null)",
                    context.OwnerLogin, context.OwnerName, context.OwnerEmail, url);

                // The license check runs before any SharePoint object is touched, so a rejected
                // action creates nothing; its exception reaches the outer catch and becomes a
                // fault.
                ValidateLicenseAction(actionDetails);

                context.SiteUrl = new Uri(url);

                LogHelper.LogInfo("CreateSiteCollection webApp status for url:'{0}'", url);
                // A null lookup result is turned into an exception, so the elevated creation never
                // runs without a web application.
                context.WebApplication = SPWebApplication.Lookup(context.SiteUrl);
                if (context.WebApplication == null)
                {
                    throw new NullReferenceException("webApp null");
                }

                // webTemplate is used as given unless it is non-null, ownerId is non-empty and
                // webSiteId is non-null; then webSiteId replaces it. For example, webTemplate "A",
                // ownerId "x" and webSiteId "B" give "B". A null webTemplate stays null whatever
                // the other two values are.
                context.WebTemplate = webTemplate;
                if (webTemplate != null)
                {
                    if (!string.IsNullOrEmpty(ownerId))
                    {
                        if (webSiteId != null)
                        {
                            context.WebTemplate = webSiteId;
                        }
                    }
                }

                // CreateSite runs under the application pool identity and must set
                // context.CreatedSite, because every later step dereferences that site.
                SPSecurity.RunWithElevatedPrivileges(new SPSecurity.CodeToRunElevated(context.CreateSite));

                // The portal link is written only when both the URL and the name are non-empty; a
                // URL without a name, or a name without a URL, is ignored.
                if (!string.IsNullOrEmpty(portalUrl))
                {
                    if (!string.IsNullOrEmpty(portalName))
                    {
                        context.CreatedSite.PortalUrl = portalUrl;
                        context.CreatedSite.PortalName = portalName;
                    }
                }
                string urlOut = context.CreatedSite.Url;

                LogHelper.LogInfo("New Site added with urlOut='{0}'", urlOut);
                LogHelper.LogInfo("Checking Site properties");
                // Regional settings from metaData are applied only inside this branch, so they
                // also require siteProperties to contain the CustomRedirect key. When that key
                // maps to null, no property is added, but the regional settings are still applied.
                if (siteProperties != null)
                {
                    string redirectUrl;
                    if (siteProperties.TryGetValue("CustomRedirect", out redirectUrl))
                    {
                        SPWeb newSiteWeb = context.CreatedSite.RootWeb;
                        try
                        {
                            if (redirectUrl != null)
                            {
                                newSiteWeb.Properties.Add("CustomRedirect", redirectUrl);
                                newSiteWeb.Properties.Update();
                            }

                            LogHelper.LogInfo("Prepared Site properties");
                            if (metaData != null)
                            {
                                SharePointUtils.ApplyRegionalSettings(newSiteWeb, metaData);
                                newSiteWeb.Update();
                            }
                        }
                        finally
                        {
                            if (newSiteWeb != null)
                            {
                                newSiteWeb.Dispose();
                            }
                        }
                    }
                }
                bool is_enabled;
                // The non-short-circuit | evaluates both flags. The site-scoped publishing
                // infrastructure feature is activated when either flag is set. "Enabled" is logged
                // only when activation succeeds and the out flag is false.
                if (publishingInfraStructure | publishingSite)
                {
                    LogHelper.LogInfo("Publishing Initialization for Site '{0}'", urlOut);
                    if (SharePointUtils.TryActivateSiteFeature(context.CreatedSite, Constants.PublishingInfraStructureFeatureId, out is_enabled))
                    {
                        if (!is_enabled)
                        {
                            LogHelper.LogInfo("Enabled feature Publishing any internet site");
                        }
                    }
                    else
                    {
                        LogHelper.LogInfo("Failed feature Publishing any internet site");
                    }
                }
                // The web-scoped publishing feature is activated on the root web only for
                // publishingSite. The same flag already triggered the site-scoped feature above.
                if (publishingSite)
                {
                    SPWeb rootWeb = context.CreatedSite.RootWeb;
                    try
                    {
                        LogHelper.LogInfo("Activate Feature Publishing for Web '{0}'", urlOut);

                        if (SharePointUtils.TryActivateWebFeature(rootWeb, Constants.PublishingFeatureId, out is_enabled))
                        {
                            if (!is_enabled)
                            {
                                LogHelper.LogInfo("Enabled feature Publishing for site");
                            }
                        }
                        else
                        {
                            LogHelper.LogInfo("Failed feature Publishing for site");
                        }
                    }
                    finally
                    {
                        if (rootWeb != null)
                        {
                            rootWeb.Dispose();
                        }
                    }
                }
                // Navigation and welcome-page setup are best effort. Their exceptions are logged
                // and swallowed, so the method still finishes the activity and returns the URL.
                // The FileNotFoundException handler logs the same message as the general handler.
                try
                {
                    this.ConfigurePublishingNavigation(publishingResources, quotaInit, context.CreatedSite.RootWeb, context.SiteTitle);
                }
                catch (FileNotFoundException ex)
                {
                    LogHelper.LogInfo("Exception ProvisionPublishingResources: '{0}'", ex);
                }
                catch (Exception ex)
                {
                    LogHelper.LogInfo("Exception ProvisionPublishingResources: '{0}'", ex);
                }
                try
                {
                    this.SetWelcomePage(context.CreatedSite.RootWeb);
                }
                catch (Exception ex)
                {
                    LogHelper.LogInfo("Exception RunCustomPostCreateActivities for created site on url {0} with Exception details: '{1}'", context.CreatedSite.Url, ex);
                }
                // This call is reached only when every earlier step either succeeded or was one of
                // the two swallowed steps above. Any other exception skips it.
                FinishOriginatedActivity(actionDetails);

                return urlOut;
            }
            catch (Exception ex)
            {
                LogHelper.LogInfo("Exception CreateSiteCollection for url '{0}': '{1}'", url, ex);
                // The fault carries an ExceptionDetail built from the original exception, so WCF
                // clients receive its message and details rather than a generic fault.
                throw new FaultException<ExceptionDetail>(new ExceptionDetail(ex), ex.Message);
            }
            finally
            {
                if (context.CreatedSite != null)
                {
                    context.CreatedSite.Dispose();
                }
            }
        }


        /// <summary>
        /// Runs CreateWebInternal on a separate thread with impersonation disallowed, waits for it
        /// and rethrows any exception from it. The result is cast with as, so the method returns
        /// null if the thread produced no CreateWebResponse.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.NotAllowed)]
        public CreateWebResponse CreateWeb(CreateWebRequest request)
        {
            try
            {
                var threadHelper = new ThreadHelper(new Func<CreateWebRequest, CreateWebResponse>(CreateWebInternal), request);
                threadHelper.Start();
                threadHelper.WaitForThread();
                threadHelper.ThrowException();
                return threadHelper.Output as CreateWebResponse;
            }
            catch (Exception ex)
            {
                // The failure log includes the requested web settings when request.Web is present;
                // otherwise it logs only a short message.
                if (request.Web == null)
                {
                    LogHelper.LogInfo("Exception while typing create from template because web is null");
                }
                else
                {
                    var web = request.Web;
                    LogHelper.LogInfo("Exception while CreateWeb url:'{0}': {1}", web.Url ?? "(null)", ex);
                    LogHelper.LogInfo("Web Settings create: title:'{0}', desc:'{1}', lang:'{2}', wsstemp:'{3}', specperm:'{4}', cusperm:'{5}', sharednav:'{6}'",
                        web.Title ?? "(null)", web.Description ?? "(null)", web.Language, request.WebTemplate ?? "(null)", web.HasUniqueRoleAssignments, web.HasUniqueRoleDefinitions, request.SharedNavigation);
                }
                throw new FaultException<ExceptionDetail>(new ExceptionDetail(ex), ex.Message);
            }
        }

        private static CreateWebResponse CreateWebInternal(CreateWebRequest request)
        {
            // Builds a CreateWebContext, rejects a request without a web definition and validates
            // the license. It then runs ProvisionWeb elevated and answers with the URL and
            // template name that ProvisionWeb stored on the context.
            CreateWebContext context = new CreateWebContext();
            context.Request = request;
            if (context.Request.Web == null)
            {
                throw new ArgumentNullException("request.Web", "You must specify a web.");
            }
            ValidateLicenseAction(context.Request.ActionDetails);
            context.WebDefinition = context.Request.Web;
            TSPWeb webSettimgs = context.WebDefinition;
            LogHelper.LogAtLevel(LogLevel.Debug, "Webstart parameters: Title:'{0}' \r\n"+
                "Desc:'{1}' \r\n" +
                "Lang:'{2}' \r\n" +
                "WebTempalte:'{3}'\r\n" +
                "SpecPerm:'{4}'\r\n" +
                "CustomPerm:'{5}'\r\n" +
                "SharedNav:'{6}'\r\n" +
                "NewUrl:'{7}'"
                ,webSettimgs.Title ?? "(null)", webSettimgs.Description ?? "(null)",
                webSettimgs.Language, context.Request.WebTemplate ?? "(null)",
                webSettimgs.HasUniqueRoleAssignments, webSettimgs.HasUniqueRoleDefinitions, context.Request.SharedNavigation,
                webSettimgs.Url);

            // These outputs are cleared before provisioning; the response below reads
            // CreatedWeb.Url, so ProvisionWeb has to set CreatedWeb.
            context.CreatedWeb = null;
            context.WebTemplateName = null;

            SPSecurity.RunWithElevatedPrivileges(new SPSecurity.CodeToRunElevated(context.ProvisionWeb));

            // Only the new web's URL and template name are returned; the other settings from the
            // request are not echoed back.
            CreateWebResponse createWebResponse = new CreateWebResponse
            {
                Web = new TSPWeb
                {
                    Url = context.CreatedWeb.Url,
                    WebTemplate = context.WebTemplateName,
                }
            };
            FinishOriginatedActivity(context.Request.ActionDetails);

            return createWebResponse;
        }

        /// <summary>
        /// Deletes the site collection at the given URL. A malformed URL, or a URL that no web
        /// application answers, throws before deletion and becomes a fault. The method returns true
        /// whenever it returns at all; it never returns false.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public bool DeleteSiteCollection(string url)
        {
            try
            {
                Uri uri = new Uri(url);
                if (SPWebApplication.Lookup(uri) == null)
                {
                    throw new ArgumentException();
                }
                // SPSiteAdministration deletes by URL without opening an SPSite, and the using
                // block releases it.
                using (SPSiteAdministration site = new SPSiteAdministration(uri.ToString()))
                {
                    site.Delete();
                }
            }
            catch (Exception ex)
            {
                LogHelper.LogInfo("Deleting the site collection failed. Url: {0}; Exception: {1}", url, ex);
                throw new FaultException<ExceptionDetail>(new ExceptionDetail(ex), ex.Message);
            }
            return true;
        }


        /// <summary>
        /// Opens the web through OpenWebByUrl, deletes it and returns true. Any failure becomes a
        /// fault. The web variable is passed to DisposeWebAndSite in the finally block, whether or
        /// not opening it succeeded.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public bool DeleteSite(string url)
        {
            SPWeb web = null;
            try
            {
                web = SharePointUtils.OpenWebByUrl(url);
                web.Delete();
            }
            catch (Exception ex)
            {
                LogHelper.LogInfo("Deleting the site failed. Url: {0}; Exception: {1}", url, ex);
                throw new FaultException<ExceptionDetail>(new ExceptionDetail(ex), ex.Message);
            }
            finally
            {
                SharePointUtils.DisposeWebAndSite(web);
            }
            return true;
        }
        #endregion

        #region Lists

        /// <summary>
        /// Runs CreateListInternal on a separate thread and unboxes its Guid result. Guid.Empty
        /// means no template name matched.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public Guid CreateListFromListTemplate(string siteUrl, string title, string templateName)
        {
            try
            {
                var threadHelper = new ThreadHelper(new Func<string, string, string, Guid>(CreateListInternal), siteUrl, title, templateName);
                threadHelper.Start();
                threadHelper.WaitForThread();
                threadHelper.ThrowException();
                return (Guid)threadHelper.Output;
            }
            catch (Exception ex)
            {
                LogHelper.LogInfo("Exception while CreateList: {0}", ex);
                throw new FaultException<ExceptionDetail>(new ExceptionDetail(ex), ex.Message);
            }
        }

        /// <summary>
        /// Walks the custom list templates available to the web and compares names
        /// case-insensitively with the invariant culture, so "projects" matches "Projects". The
        /// first match adds a list with an empty description and returns its id. If nothing
        /// matches, Guid.Empty is returned.
        /// </summary>
        private static Guid CreateListInternal(string siteUrl, string title, string templateName)
        {
            SPWeb web = null;
            try
            {
                web = SharePointUtils.OpenWebByUrl(siteUrl);
                foreach (SPListTemplate template in web.Site.GetCustomListTemplates(web))
                {
                    if (string.Compare(template.Name, templateName, true, CultureInfo.InvariantCulture) == 0)
                    {
                        return web.Lists.Add(title, string.Empty, template);
                    }
                }
                return Guid.Empty;
            }
            finally
            {
                SharePointUtils.DisposeWebAndSite(web);
            }
        }

        /// <summary>
        /// Returns true only when the worker produced a boxed true. ApplyListPropertiesXml returns
        /// false after an SPException, and any other exception becomes a fault.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public bool UpdateListProperties(string xml)
        {
            try
            {
                var threadHelper = new ThreadHelper(new Func<string, bool>(ApplyListPropertiesXml), xml);
                threadHelper.Start();
                threadHelper.WaitForThread();
                threadHelper.ThrowException();
                return threadHelper.Output is bool && (bool)threadHelper.Output;
            }
            catch (Exception ex)
            {
                LogHelper.LogInfo("Exception while UpdateListProperties: {0}", ex);
                throw new FaultException<ExceptionDetail>(new ExceptionDetail(ex), ex.Message);
            }
        }

        /// <summary>
        /// Reads the web_url and new_value attributes from the root element; new_value is the list
        /// GUID. Every Property element in the document supplies a name and an old_value, and the
        /// value applied is taken from old_value. Each value is converted to the property's type,
        /// skipped when it equals the current value, and set. The list is saved once at the end.
        /// </summary>
        private static bool ApplyListPropertiesXml(string xml)
        {
            Guid listId;
            string webUrl;
            string spListString;
            SPList spList;
            PropertyDescriptorCollection listProperties;

            var doc = new XmlDocument();
            // A null XmlResolver keeps LoadXml from fetching external DTDs or entities.
            doc.XmlResolver = null;
            try
            {
                if (string.IsNullOrEmpty(xml))
                {
                    throw new Exception("SPList can't be loaded: XML is empty.");
                }
                doc.LoadXml(xml);
                // A missing attribute raises NullReferenceException and a malformed GUID raises
                // FormatException. Either is logged together with the raw XML and rethrown.
                webUrl = doc.DocumentElement.Attributes["web_url"].Value;
                spListString = doc.DocumentElement.Attributes["new_value"].Value;
                listId = new Guid(spListString);

                LogHelper.LogInfo("Preparing to update properties of list with GUID {1} on web {0}", webUrl, spListString);
            }
            catch (Exception ex)
            {
                LogHelper.LogInfo("Exception while parsing parameters in UpdateListProperties. XML is:{0}\r\n{1}", xml ?? "", ex);
                throw;
            }

            SPWeb web = null;
            try
            {
                web = SharePointUtils.OpenWebByUrl(webUrl);
                spList = web.Lists[listId];
                // TypeDescriptor exposes SPList's public properties by name; the indexer returns
                // null for a name that does not exist.
                listProperties = TypeDescriptor.GetProperties(spList);
                var changeList = doc.GetElementsByTagName("Property");
                var changes = new StringBuilder();
                // Each property has its own try/catch, so one failed conversion or setter is
                // logged and the loop moves on to the next property.
                foreach (XmlElement listPropertyToChange in changeList)
                {
                    try
                    {
                        var objectValue = listPropertyToChange.Attributes["old_value"].Value;
                        var propertyName = listPropertyToChange.Attributes["name"].Value;
                        // Elements with an empty name or value are skipped, so this path can never
                        // set a property to an empty string.
                        if (string.IsNullOrEmpty(propertyName) || string.IsNullOrEmpty(objectValue))
                        {
                            LogHelper.LogInfo("Property name or value is empty");
                            continue;
                        }

                        object newValue = objectValue;

                        var propertyToChange = listProperties[propertyName];
                        if (propertyToChange == null || propertyToChange.IsReadOnly)
                        {
                            continue;
                        }
                        // TemplateFeatureId and ListTemplateVType are changed only on document
                        // libraries.
                        if (spList.BaseType != SPBaseType.DocumentLibrary &&
                            (propertyToChange.Name == "TemplateFeatureId" ||
                             propertyToChange.Name == "ListTemplateVType"))
                        {
                            continue;
                        }

                        // WebTemplateId is changed only when the containing web's WebTemplateId
                        // equals 2.
                        if (web.WebTemplateId != 2)
                        {
                            if (propertyToChange.Name == "WebTemplateId")
                            {
                                continue;
                            }
                        }

                        // ServerTemplateCanCreateFolders is processed only while the list
                        // currently reports it as true.
                        if (propertyName == "ServerTemplateCanCreateFolders")
                        {
                            if (!spList.ServerTemplateCanCreateFolders)
                            {
                                continue;
                            }
                        }

                        // Conversion by property type: bool.Parse accepts "true" or "False", and
                        // int.Parse accepts "42". Strings pass through ReplaceListTokens for this
                        // list. DraftVisibilityType is parsed case-insensitively on document
                        // libraries only, so "approver" becomes the Approver value cast to int.
                        // Any other type is logged and skipped.
                        if (propertyToChange.PropertyType == typeof(bool))
                        {
                            newValue = bool.Parse(objectValue);
                        }
                        else if (propertyToChange.PropertyType == typeof(int))
                        {
                            newValue = int.Parse(objectValue);
                        }
                        else if (propertyToChange.PropertyType == typeof(string))
                        {
                            newValue = SharePointUtils.ReplaceListTokens(newValue.ToString(), spList);
                        }
                        else if (propertyToChange.PropertyType == typeof(DraftVisibilityType) &&
                                 spList.BaseType == SPBaseType.DocumentLibrary)
                        {
                            newValue = (int)(DraftVisibilityType)Enum.Parse(typeof(DraftVisibilityType), objectValue, true);
                        }
                        else
                        {
                            LogHelper.LogInfo(String.Format("ChangeProperty: Unknown typeof ({0}).{1}", propertyName,
                                                    propertyToChange.PropertyType));
                            continue;
                        }

                        // When the current value equals the converted one, the property is neither
                        // set nor recorded in the change summary. A null current value is always
                        // overwritten.
                        var currentValue = propertyToChange.GetValue(spList);
                        if (currentValue != null && currentValue.Equals(newValue))
                        {
                            continue;
                        }

                        // The summary records the raw text, such as "EnableVersioning to 'true';
                        // ", and is logged once after the loop.
                        changes.AppendFormat("{0} to '{1}'; ", propertyName, objectValue);

                        propertyToChange.SetValue(spList, newValue);
                    }
                    catch (Exception ex)
                    {
                        LogHelper.LogInfo("Attempt to change property on list id {0} of template {1} failed.{2}", spList.Title, spList.BaseTemplate.ToString(), ex);
                        // ignored
                    }
                }
                if (changes.Length > 0)
                {
                    LogHelper.LogInfo(changes.ToString());
                }

                // A single Update call persists every SetValue made above. If Update throws an
                // SPException, the method returns false.
                spList.Update();
                return true;
            }
            catch (SPException ex)
            {
                // Only this specific error code produces the explanatory log line. Every
                // SPException, whatever its code, ends in false rather than a fault.
                if (ex.ErrorCode == -2130575342)
                {
                    LogHelper.LogInfo("[{0}] Ignoring disallowed attempt to change WebTemplateId on list.", ex);
                }
                return false;
            }
            catch (Exception ex)
            {
                LogHelper.LogInfo("Updating list properties failed. [{0}]", ex);
                throw;
            }
            finally
            {
                SharePointUtils.DisposeWebAndSite(web);
            }
        }

        #endregion

        /// <summary>
        /// Rejects itemId values of zero or less and lists that cannot be found, both with
        /// DeploymentException. It loads the item through GetItemElevated and returns whatever
        /// UpdateItemWithModeration returns, passing null for its last two arguments. For example,
        /// itemId 0 throws before any web is opened, and the caller receives a fault.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public string ModerateItem(string webUrl, Guid listId, int itemId, bool publish, TSPModerationStatusType moderationStatus, string moderationComments)
        {
            SPWeb web = null;
            try
            {
                LogHelper.LogInfo("ModerateItem info: WebUrl = {0}, ListId = {1}, ItemId = {2}, Publish = {3}, ModerationComments = {4}", webUrl, listId, itemId, publish, moderationComments);
                if (itemId <= 0)
                {
                    throw new DeploymentException("ItemId = {0} is incorrect value, this key must be more then 0", new object[] { itemId });
                }
                web = SharePointUtils.OpenWebByUrl(webUrl);
                var workSpList = web.Lists.GetList(listId, false, false);
                if (workSpList == null)
                {
                    throw new DeploymentException("ListId = {0} is incorrect, this list does not exist", new object[] { listId });
                }
                SPListItem workSPListItem = SharePointUtils.GetItemElevated(workSpList, itemId);
                return UpdateItemWithModeration(workSPListItem, publish, moderationStatus, moderationComments, null, null);
            }
            catch (Exception ex)
            {
                LogHelper.LogInfo("Exception while ModerateItem: {0}", ex);
                throw new FaultException<ExceptionDetail>(new ExceptionDetail(ex), ex.Message);
            }
            finally
            {
                SharePointUtils.DisposeWebAndSite(web);
            }

        }




    }
}
