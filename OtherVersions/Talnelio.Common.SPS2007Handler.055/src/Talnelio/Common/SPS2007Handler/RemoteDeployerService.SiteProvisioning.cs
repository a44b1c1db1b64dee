/*
 * Creates, configures and removes SharePoint site collections, webs and lists, applies list
 * properties from XML, and moderates list items for remote callers of the deployer service. Site
 * and web creation check the license action first, do the SharePoint work inside an
 * elevated-privilege callback on a state object, and run the license action only after the work
 * succeeds. CreateWeb, CreateListFromListTemplate and UpdateListProperties run their worker on a
 * ThreadHelper thread, wait for it, rethrow any exception it raised and return its Output. The
 * public operations log failures and rethrow them to the client as
 * FaultException<ExceptionDetail>, and opened sites and webs are disposed in finally blocks.
 */
using System;
using System.ServiceModel;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.Taxonomy;
using System.Text;
using System.Globalization;
using Microsoft.SharePoint.Utilities;
using System.IO;
using Microsoft.SharePoint.Publishing;
using Microsoft.SharePoint.Publishing.Navigation;
using System.DirectoryServices;
using System.Reflection;
using System.Collections.Generic;
using System.Xml;
using Talnelio.Common;
using Talnelio.Common.Threading;

namespace Talnelio.Common.SPS2007Handler
{
    public partial class RemoteDeployerService : IRemoteDeployer, IRedirectorServiceProxy, IDisposable
    {
        /// <summary>
        /// Builds a new site collection and configures it, returning its URL. The license action is
        /// validated first and executed only after every step succeeds, so any earlier exception
        /// skips it. The site is created inside the elevated callback on ProvisionState, so the
        /// owner and title fields must be copied into the state before that call.
        /// </summary>
        private string ProvisionSite(SPS2007LicenseService.LicenseActionDetails actionDetails, string url, string title, string description, int localeId, SourceSiteCustomMetaData sourceMetaData, string siteTemplate, string customTemplate, string customTemplatePath, string ownerLogin, string ownerName, string ownerEmail, string portalUrl, string portalName, Dictionary<string, string> receivedSPWebProperties, bool publishingInfrastructureFeatureActivated, bool publishingFeatureActivated, bool inheritGlobalNavigation, bool inheritCurrentNavigation)
        {
            ProvisionState state = new ProvisionState();
            state.Title = title;
            state.Description = description;
            state.LocaleId = localeId;
            state.OwnerLogin = ownerLogin;
            state.OwnerName = ownerName;
            state.OwnerEmail = ownerEmail;
            state.CreatedSite = null;
            try
            {
                // Null title, description and template are replaced by a resolved placeholder
                // string before logging.
                LogHelper.WriteLevelLog(LogLevel.Debug, StringResolver.GetString(31287), new object[] { state.Title ?? StringResolver.GetString(14718), state.Description ?? StringResolver.GetString(14718), state.LocaleId, siteTemplate ?? StringResolver.GetString(14718), state.OwnerLogin, state.OwnerName, state.OwnerEmail, url });
                ValidateLicenseAction(actionDetails);
                // An invalid url makes the Uri constructor throw, and the outer catch turns that
                // into a fault before any site is created.
                state.SiteUrl = new Uri(url);
                LogHelper.WriteInfoLog("Method Started", new object[] { url });
                state.WebApplication = SPWebApplication.Lookup(state.SiteUrl);
                if (state.WebApplication == null)
                {
                    throw new NullReferenceException(StringResolver.GetString(31433));
                }
                state.Template = siteTemplate;
                // The custom template replaces siteTemplate only when siteTemplate is non-null,
                // customTemplatePath is non-empty and customTemplate is non-null. For example,
                // siteTemplate "STS#0" with an empty customTemplatePath keeps "STS#0".
                if (siteTemplate != null && !string.IsNullOrEmpty(customTemplatePath) && customTemplate != null)
                {
                    state.Template = customTemplate;
                }
                // State.CreatedSite is read right after this call, so CreateSite must assign it;
                // if it stays null, the next dereference throws and the caller receives a fault.
                SPSecurity.RunWithElevatedPrivileges(new SPSecurity.CodeToRunElevated(state.CreateSite));
                // The portal link is written only when both portalUrl and portalName are
                // non-empty; a single value alone is ignored.
                if (!(string.IsNullOrEmpty(portalUrl) || string.IsNullOrEmpty(portalName)))
                {
                    state.CreatedSite.PortalUrl = portalUrl;
                    state.CreatedSite.PortalName = portalName;
                }
                // The URL is copied into a string here because the site object is disposed in the
                // finally block before the caller uses the result.
                string returnUrlPath = state.CreatedSite.Url;
                LogHelper.WriteInfoLog("SiteCollection = ", new object[] { returnUrlPath });
                LogHelper.WriteInfoLog(StringResolver.GetString(31588), new object[0]);
                if (receivedSPWebProperties != null)
                {
                    string propValue;
                    // Regional settings from sourceMetaData are applied only inside this branch,
                    // so they are skipped whenever the property dictionary lacks the
                    // IsCustomMasterUsed key.
                    if (receivedSPWebProperties.TryGetValue("IsCustomMasterUsed", out propValue))
                    {
                        using (SPWeb web = state.CreatedSite.RootWeb)
                        {
                            // A null value is not added to the property bag, but the regional
                            // settings below are still applied.
                            if (propValue != null)
                            {
                                web.Properties.Add("IsCustomMasterUsed", propValue);
                                web.Properties.Update();
                            }
                            LogHelper.WriteInfoLog("IsCustomMasterUsed flag set to siteURL: ", new object[0]);
                            if (sourceMetaData != null)
                            {
                                SharePointUtils.ApplyRegionalSettings(web, sourceMetaData);
                                web.Update();
                            }
                        }
                    }
                }
                bool featureActivated;
                // The site-scoped infrastructure feature is ensured whenever either publishing
                // flag is set. This runs before the web-scoped publishing feature below, which is
                // ensured only when publishingFeatureActivated is true.
                if (publishingInfrastructureFeatureActivated || publishingFeatureActivated)
                {
                    LogHelper.WriteInfoLog("Activating Publishing Features, URL: {0}", new object[] { returnUrlPath });
                    // If EnsureSiteFeature returns true with featureActivated false, the "already
                    // activated" line is logged. If it returns false, the "activated" line is
                    // logged. A true result with featureActivated true logs nothing.
                    if (SharePointUtils.EnsureSiteFeature(state.CreatedSite, Constants.PublishingInfraStructureFeatureId, out featureActivated))
                    {
                        if (!featureActivated)
                        {
                            LogHelper.WriteInfoLog("Publishing Infrastructure Feature allready activated.", new object[0]);
                        }
                    }
                    else
                    {
                        LogHelper.WriteInfoLog("Publishing Infrastructure Feature activated.", new object[0]);
                    }
                }
                if (publishingFeatureActivated)
                {
                    using (SPWeb web = state.CreatedSite.RootWeb)
                    {
                        LogHelper.WriteInfoLog("Activating Publishing Features, URL: {0}", new object[] { returnUrlPath });
                        if (SharePointUtils.EnsureWebFeature(web, Constants.PublishingFeatureId, out featureActivated))
                        {
                            if (!featureActivated)
                            {
                                LogHelper.WriteInfoLog("Publishing Feature allready activated.", new object[0]);
                            }
                        }
                        else
                        {
                            LogHelper.WriteInfoLog("Publishing Feature activated.", new object[0]);
                        }
                    }
                }
                // Errors in the navigation step are logged and swallowed, so provisioning
                // continues and the license action still runs.
                try
                {
                    ApplyNavigationSettings(inheritGlobalNavigation, inheritCurrentNavigation, state.CreatedSite.RootWeb, state.Title);
                }
                catch (FileNotFoundException exc)
                {
                    LogHelper.WriteInfoLog("Could not find source to map. File not found: {0}", new object[] { exc });
                }
                catch (Exception ex)
                {
                    LogHelper.WriteInfoLog("Update PropertyIdsRefereance Failure: {0}", new object[] { ex });
                }

                // Errors while setting the welcome page are also only logged, so they never fail
                // provisioning.
                try
                {
                    SetWelcomePage(state.CreatedSite.RootWeb);
                }
                catch (Exception ex)
                {
                    LogHelper.WriteInfoLog("Deploying Content Type Hub at URL = {0} failed with exception {1}", new object[] { state.CreatedSite.Url, ex });
                }
                ExecuteLicenseAction(actionDetails);
                return returnUrlPath;
            }
            catch (Exception x)
            {
                LogHelper.WriteInfoLog("Method Failed, url={0} x={1}", new object[] { url, x });
                throw new FaultException<ExceptionDetail>(new ExceptionDetail(x), x.Message);
            }
            finally
            {
                // The finally block disposes the created site on success and on failure.
                // CreatedSite starts as null, so nothing is disposed if creation never happened.
                if (state.CreatedSite != null)
                {
                    state.CreatedSite.Dispose();
                }
            }
        }

        /// <summary>
        /// Creates a web on another thread and returns the response built by CreateWebWorker.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.NotAllowed)]
        public CreateWebResponse CreateWeb(CreateWebRequest request)
        {
            try
            {
                ThreadHelper thread = new ThreadHelper(new CreateWebCallback(CreateWebWorker), new object[] { request });
                thread.Start();
                thread.WaitForThread();
                // ThrowException rethrows the worker's exception on this thread, so the catch
                // below sees worker failures.
                thread.ThrowException();
                // The as-cast yields null if the worker produced no CreateWebResponse.
                return thread.Output as CreateWebResponse;

            }
            catch (Exception x)
            {
                // The worker throws when request.Web is null, so the failure log checks it before
                // reading the web's details.
                if (request.Web == null)
                {
                    LogHelper.WriteInfoLog("CreateWeb Failed: reqest.Web is NULL", new object[0]);
                }
                else
                {
                    TSPWeb t = request.Web;
                    LogHelper.WriteInfoLog("CreateWeb Failed. WebUrl={0}, x={1}", new object[] { request.Web.Url ?? StringResolver.GetString(14718), x });
                    LogHelper.WriteInfoLog("web : Title = {0}, Description = {1}, Language = {2}, WebTemplate = {3}, Inherit Role Assignments = {4}, Inherit Role Definitions = {5}, SharedNavigation = {6}", new object[] { t.Title ?? StringResolver.GetString(14718), t.Description ?? StringResolver.GetString(14718), t.Language, request.WebTemplate ?? StringResolver.GetString(14718), t.HasUniqueRoleAssignments, t.HasUniqueRoleDefinitions, request.SharedNavigation });
                }
                throw new FaultException<ExceptionDetail>(new ExceptionDetail(x), x.Message);
            }
        }

        /// <summary>
        /// Runs on the helper thread. It validates the license action, creates the web in the
        /// elevated CreateWeb2 callback, and returns only the new web's URL and template name.
        /// </summary>
        private static CreateWebResponse CreateWebWorker(CreateWebRequest w)
        {
            CreateWebState state = new CreateWebState();
            state.Request = w;
            if (state.Request.Web == null)
            {
                // This check runs before the license action is validated, so a request with no web
                // never reaches the license service.
                throw new ArgumentNullException("w.Web", "Cannot be null");
            }
            SPS2007LicenseService.LicenseActionDetails actionDetails = state.Request.ActionDetails;
            ValidateLicenseAction(actionDetails);
            state.WebInfo = state.Request.Web;
            TSPWeb web = state.WebInfo;
            LogHelper.WriteLevelLog(LogLevel.Debug, "CreateWeb started. web : Title = {0}, Description = {1}, Language = {2}, WebTemplate = {3}, Inherit Role Assignments = {4}, Inherit Role Definitions = {5}, SharedNavigation = {6}, Url = {7}", new object[] { web.Title ?? StringResolver.GetString(14718), web.Description ?? StringResolver.GetString(14718), web.Language, state.Request.WebTemplate ?? StringResolver.GetString(14718), web.HasUniqueRoleAssignments, web.HasUniqueRoleDefinitions, state.Request.SharedNavigation, web.Url });
            state.Web = null;
            state.WebTemplateName = null;
            // State.Web and state.WebTemplateName start null and are read after this call, so
            // CreateWeb2 must set both.
            SPSecurity.RunWithElevatedPrivileges(new SPSecurity.CodeToRunElevated(state.CreateWeb2));
            CreateWebResponse response = new CreateWebResponse();
            response.Web = new TSPWeb { Url = state.Web.Url, WebTemplate = state.WebTemplateName };
            // The license action is executed only after the web exists, and the response is built
            // before it runs.
            ExecuteLicenseAction(state.Request.ActionDetails);
            return response;
        }

        /// <summary>
        /// Deletes the whole site collection at url. The method returns true on success, and every
        /// failure is reported as a fault rather than false.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public bool DeleteSiteCollection(string url)
        {
            try
            {
                var uri = new Uri(url);
                // A URL that matches no web application throws a bare ArgumentException, which the
                // catch turns into a fault.
                if (SPWebApplication.Lookup(uri) == null)
                {
                    throw new ArgumentException();
                }

                using (SPSiteAdministration siteAdministration = new SPSiteAdministration(uri.ToString()))
                {
                    siteAdministration.Delete();
                }
            }
            catch (Exception ex)
            {
                LogHelper.WriteInfoLog("DeleteSite Failed, Url={0}, Exception: ", new object[] { url, ex });
                throw new FaultException<ExceptionDetail>(new ExceptionDetail(ex), ex.Message);
            }
            return true;
        }

        /// <summary>
        /// Deletes the single web at url. If OpenWeb throws, web stays null, and DisposeWeb still
        /// receives it in the finally block.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public bool DeleteSite(string url)
        {
            SPWeb web = null;
            try
            {
                web = SharePointUtils.OpenWeb(url);
                web.Delete();
            }
            catch (Exception ex)
            {
                LogHelper.WriteInfoLog("DeleteSite Failed, Url={0}, Exception: ", new object[] { url, ex });
                throw new FaultException<ExceptionDetail>(new ExceptionDetail(ex), ex.Message);
            }
            finally
            {
                SharePointUtils.DisposeWeb(web);
            }
            return true;
        }

        /// <summary>
        /// Returns the id of the new list, or Guid.Empty when no custom template matches
        /// templateName.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public Guid CreateListFromListTemplate(string siteUrl, string title, string templateName)
        {
            try
            {
                ThreadHelper thread = new ThreadHelper(new CreateIdHandler(CreateListWorker), new object[] { siteUrl, title, templateName });
                thread.Start();
                thread.WaitForThread();
                thread.ThrowException();
                // The worker's boxed Guid is unboxed here.
                return (Guid)thread.Output;
            }
            catch (Exception x)
            {
                LogHelper.WriteInfoLog("CreateListFromListTemplate Failed: {0}", new object[] { x });
                throw new FaultException<ExceptionDetail>(new ExceptionDetail(x), x.Message);
            }
        }

        /// <summary>
        /// Searches the custom list templates available to the web and adds a list from the first
        /// one whose name matches.
        /// </summary>
        private static Guid CreateListWorker(string siteUrl, string title, string templateName)
        {
            SPWeb web = null;
            try
            {
                web = SharePointUtils.OpenWeb(siteUrl);

                foreach (SPListTemplate template in web.Site.GetCustomListTemplates(web))
                {
                    // The comparison ignores case under the invariant culture, so "Project Tasks"
                    // matches "project tasks".
                    if (String.Compare(template.Name, templateName, true, System.Globalization.CultureInfo.InvariantCulture) == 0)
                    {
                        // The new list gets an empty description.
                        return web.Lists.Add(title, String.Empty, template);
                    }
                }
                // If nothing matches, no list is created and Guid.Empty is returned instead of an
                // exception.
                return Guid.Empty;
            }
            finally
            {
                SharePointUtils.DisposeWeb(web);
            }
        }

        /// <summary>
        /// Applies list properties from XML and returns true only when the worker's Output is a
        /// boxed true. The worker returns false when SharePoint raises an SPException.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public bool UpdateListProperties(string xml)
        {
            try
            {
                ThreadHelper thread = new ThreadHelper(new StringPredicateHandler(ApplyListPropertiesXml), new object[] { xml });
                thread.Start();
                thread.WaitForThread();
                thread.ThrowException();
                return thread.Output is bool && (bool)thread.Output;
            }
            catch (Exception x)
            {
                LogHelper.WriteInfoLog(StringResolver.GetString(31962), new object[] { x });
                throw new FaultException<ExceptionDetail>(new ExceptionDetail(x), x.Message);
            }
        }

        /// <summary>
        /// Expects a root element with "url" and "guid" attributes, plus "property" elements with
        /// "name" and "value" attributes. Each property element sets the SPList property with that
        /// name. Setting XmlResolver to null stops the document from resolving external resources
        /// while it loads.
        /// </summary>
        private static bool ApplyListPropertiesXml(string xml)
        {
            Guid listId;
            string webUrl, listIdValue;
            XmlDocument doc = new XmlDocument();
            doc.XmlResolver = null;
            try
            {
                try
                {
                    if (string.IsNullOrEmpty(xml))
                    {
                        throw new Exception("XmlString cannot be null.");
                    }
                    doc.LoadXml(xml);

                    // A missing url or guid attribute makes the attribute lookup null, and the
                    // resulting exception is logged with the raw XML and rethrown. A malformed
                    // guid makes the Guid constructor throw in the same way.
                    webUrl = doc.DocumentElement.Attributes["url"].Value;
                    listIdValue = doc.DocumentElement.Attributes["guid"].Value;
                    listId = new Guid(listIdValue);
                    LogHelper.WriteInfoLog(StringResolver.GetString(32015), new object[] { webUrl, listIdValue });
                }
                catch (Exception ex)
                {
                    LogHelper.WriteInfoLog(StringResolver.GetString(32115), new object[] { xml ?? "", ex });
                    throw;
                }

                SPWeb web = null;
                try
                {
                    web = SharePointUtils.OpenWeb(webUrl);
                    SPList list = web.Lists[listId];

                    // Properties are found through TypeDescriptor, so each XML name must match a
                    // public SPList property name exactly. The collection's indexer returns null
                    // for unknown names.
                    System.ComponentModel.PropertyDescriptorCollection propertyDescriptorCollection = System.ComponentModel.TypeDescriptor.GetProperties(list);
                    XmlNodeList propertyElements = doc.GetElementsByTagName("property");
                    StringBuilder sb = new StringBuilder();
                    foreach (XmlElement element in propertyElements)
                    {
                        // Each element has its own try block, so one bad property is logged and
                        // the rest are still applied.
                        try
                        {
                            string value = element.Attributes["value"].Value;
                            string name = element.Attributes["name"].Value;
                            // An element with an empty name or empty value is skipped. An element
                            // missing either attribute throws, and the per-element catch logs it.
                            if (String.IsNullOrEmpty(name) || String.IsNullOrEmpty(value))
                            {
                                LogHelper.WriteInfoLog("Element invalid", new object[0]);
                                continue;
                            }
                            object objValue = value;

                            System.ComponentModel.PropertyDescriptor descriptor = propertyDescriptorCollection[name];
                            if (descriptor == null || descriptor.IsReadOnly)
                            {
                                continue;
                            }
                            // ContentTypes and SchemaXml are applied only to document libraries.
                            if ((list.BaseType != SPBaseType.DocumentLibrary) && descriptor.Name == "ContentTypes")
                            {
                                continue;
                            }
                            if ((list.BaseType != SPBaseType.DocumentLibrary) && descriptor.Name == "SchemaXml")
                            {
                                continue;
                            }
                            // ThumbnailSize is applied only when the web's template id is 2.
                            if (((web.WebTemplateId != 2) && (descriptor.Name == "ThumbnailSize")))
                            {
                                continue;
                            }
                            // NoCrawl is skipped for lists whose server template cannot create
                            // folders.
                            if ((name == "NoCrawl") && ((!list.ServerTemplateCanCreateFolders)))
                            {
                                continue;
                            }

                            // The text value is converted to the property's type. Booleans use
                            // Boolean.Parse, which ignores case, so "true" becomes true. Integers
                            // use Int32.Parse, and strings have list tokens replaced.
                            // DraftVisibilityType is parsed ignoring case, but only for document
                            // libraries. Any other type, including DraftVisibilityType on other
                            // lists, is logged and skipped.
                            if (descriptor.PropertyType == typeof(bool))
                            {
                                objValue = Boolean.Parse(value);
                            }
                            else if (descriptor.PropertyType == typeof(int))
                            {
                                objValue = Int32.Parse(value);
                            }
                            else if (descriptor.PropertyType == typeof(string))
                            {
                                objValue = SharePointUtils.ReplaceListTokens(objValue.ToString(), list);
                            }
                            else if ((descriptor.PropertyType == typeof(DraftVisibilityType)) && (list.BaseType == SPBaseType.DocumentLibrary))
                            {
                                objValue = Enum.Parse(typeof(DraftVisibilityType), value, true);
                            }
                            else
                            {
                                LogHelper.WriteInfoLog(String.Format("Could not cast the propety {0} to type {1}", name, descriptor.PropertyType), new object[0]);
                                continue;
                            }
                            object objectValue = descriptor.GetValue(list);
                            // A property is set only when its current value differs from the
                            // converted value. For strings, that value is compared after token
                            // replacement. Each change is recorded with its raw XML value so the
                            // changes appear in one log entry.
                            if ((objectValue == null) || !objectValue.Equals(objValue))
                            {
                                sb.AppendFormat("\n{0}={1}", name, value);
                                descriptor.SetValue(list, objValue);
                            }
                        }
                        catch (Exception ex)
                        {
                            LogHelper.WriteInfoLog("List (name = \"{0}\", type = \"{1}\") property update failed: {2}", new object[] { list.Title, list.BaseTemplate.ToString(), ex });
                        }
                    }

                    if (sb.Length > 0)
                    {
                        LogHelper.WriteInfoLog(sb.ToString(), new object[0]);
                    }
                    // Update is called once after all elements are processed, even when no
                    // property changed.
                    list.Update();
                    return true;
                }
                catch (SPException spEx)
                {
                    // Every SPException makes the method return false instead of failing. Only
                    // this specific error code adds the extra log line.
                    if (spEx.ErrorCode == -2130575342)
                    {
                        LogHelper.WriteInfoLog("This is not a destinationdoclib", new object[] { spEx });
                    }
                    return false;
                }
                catch (Exception ex)
                {
                    // Other exceptions are logged and rethrown, so the calling thread turns them
                    // into a fault.
                    LogHelper.WriteInfoLog("Failed to UpdateListProperties: {0}", new object[] { ex });
                    throw;
                }
                finally
                {
                    SharePointUtils.DisposeWeb(web);
                }
            }
            finally
            {
                doc = null;
            }
        }

        /// <summary>
        /// Applies a moderation status to one item and returns the string produced by
        /// ApplyModerationStatus.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public string ModerateItem(string webUrl, Guid listId, int itemId, bool publish, TSPModerationStatusType moderationStatus, string moderationComments)
        {
            SPWeb web = null;
            try
            {
                LogHelper.WriteInfoLog("Moderation Started. WebUrl={0}, ListId={1}, ItemId={2}, Publish={3}, ModerationComments={4}", new object[] { webUrl, listId, itemId, publish, moderationComments });
                // Item ids must be positive. Zero or a negative id is rejected before the web is
                // opened.
                if (itemId <= 0)
                {
                    throw new FormattedException(StringResolver.GetString(25952), new object[] { itemId });
                }
                web = SharePointUtils.OpenWeb(webUrl);
                SPList list = web.Lists.GetList(listId, false, false);
                // An unknown list id gives a null list here, and it is reported with the id in the
                // exception message.
                if (list == null)
                {
                    throw new FormattedException(StringResolver.GetString(25870), new object[] { listId });
                }
                // The item is read through an elevated helper, so the caller's own permissions are
                // not used for this lookup.
                SPListItem item = SharePointUtils.GetItemElevated(list, itemId);

                return ApplyModerationStatus(item, publish, moderationStatus, moderationComments, null, null);
            }
            catch (Exception ex)
            {
                LogHelper.WriteInfoLog("Moderation Failed - using GetListItem. x: {0}", new object[] { ex });
                throw new FaultException<ExceptionDetail>(new ExceptionDetail(ex), ex.Message);
            }
            finally
            {
                SharePointUtils.DisposeWeb(web);
            }
        }
    }
}
