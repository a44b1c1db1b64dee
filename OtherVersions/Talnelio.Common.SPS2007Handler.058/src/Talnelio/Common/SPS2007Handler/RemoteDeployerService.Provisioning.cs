/*
 * Provisioning operations for a remote deployer service: it creates site collections and sub-webs,
 * deletes sites, creates lists from custom templates, applies list properties from XML, and
 * moderates list items. Public operations wrap failures in FaultException<ExceptionDetail> after
 * logging, so callers always receive a fault rather than a raw exception. CreateWeb,
 * CreateListFromListTemplate and UpdateListProperties run their work through ThreadHelper: they
 * start it, wait, call ThrowException, and only then read Output. Creation paths call
 * ValidateLicenseAction before any SharePoint change and PerformLicenseAction only after the work
 * has succeeded.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.ServiceModel;
using System.Text;
using System.Xml;

using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;

using Talnelio.Common;
using Talnelio.Common.Threading;

namespace Talnelio.Common.SPS2007Handler
{
    public partial class RemoteDeployerService : IRemoteDeployer, IRedirectorServiceProxy, IDisposable
    {
        #region CreateWeb

        /// <summary>
        /// Creates a site collection at url and returns its URL, then optionally stores one
        /// root-web property, applies regional settings, activates publishing features, and
        /// configures navigation and the welcome page. Creation itself runs elevated through the
        /// context object; everything after it uses context.CreatedSite, which CreateSite is
        /// expected to have set.
        /// </summary>
        private string DeploySite(global::Talnelio.Common.SPS2007LicenseService.LicenseActionDetails actionDetails, string url, string title, string description, int lcid, SourceSiteCustomMetaData customMetaData, string webTemplate, string customWebTemplate, string customWebTemplateSource, string ownerLogin, string ownerName, string ownerEmail, string portalUrl, string portalName, Dictionary<string, string> properties, bool enablePublishingInfrastructure, bool enablePublishing, bool inheritGlobalNavigation, bool inheritCurrentNavigation)
        {
            // The context carries the inputs into the elevated CreateSite delegate, which takes no
            // parameters, and carries the created SPSite back out.
            var context = new DeploymentContext();
            context.Title = title;
            context.Description = description;
            context.Lcid = lcid;
            context.OwnerLogin = ownerLogin;
            context.OwnerName = ownerName;
            context.OwnerEmail = ownerEmail;
            context.CreatedSite = null;

            try
            {
                global::LogHelper.LogWithLevel(LogLevel.Debug, global::ResourceStrings.zm(24013), context.Title ?? global::ResourceStrings.zm(6251), context.Description ?? global::ResourceStrings.zm(6251),
                    context.Lcid, webTemplate ?? global::ResourceStrings.zm(6251), context.OwnerLogin, context.OwnerName, context.OwnerEmail, url);

                // License validation comes first, so a rejected action throws before any URL
                // parsing or site creation happens.
                ValidateLicenseAction(actionDetails);

                // A malformed url makes the Uri constructor throw; the outer catch turns that into
                // a fault like any other failure.
                context.Url = new Uri(url);
                global::LogHelper.LogInfo(global::ResourceStrings.zm(23812), url);
                // Lookup finds the web application hosting the URL; a null result is turned into
                // an exception so CreateSite never runs without a target application.
                context.WebApplication = SPWebApplication.Lookup(context.Url);
                if (context.WebApplication == null)
                    throw new NullReferenceException(global::ResourceStrings.zm(24303));

                // The custom template replaces the standard one only when all three hold:
                // webTemplate is non-null, customWebTemplateSource is non-empty, and
                // customWebTemplate is non-null. For example, webTemplate "X", an empty source and
                // custom "Y" still gives "X".
                context.WebTemplate = webTemplate;
                if (webTemplate != null && !string.IsNullOrEmpty(customWebTemplateSource) && customWebTemplate != null)
                    context.WebTemplate = customWebTemplate;

                // CreateSite runs under the application pool identity, not the caller's.
                SPSecurity.RunWithElevatedPrivileges(context.CreateSite);

                // Portal link is set only when both URL and name are supplied; one without the
                // other is ignored.
                if (!string.IsNullOrEmpty(portalUrl) && !string.IsNullOrEmpty(portalName))
                {
                    context.CreatedSite.PortalUrl = portalUrl;
                    context.CreatedSite.PortalName = portalName;
                }

                string siteUrl = context.CreatedSite.Url;
                global::LogHelper.LogInfo(global::ResourceStrings.zm(24271), siteUrl);
                global::LogHelper.LogInfo(global::ResourceStrings.zm(24192));

                // Regional settings are applied only inside this block, so they are skipped
                // whenever properties is null or lacks this key, even when customMetaData is
                // given. A key that is present with a null value still enters the block but adds
                // no property.
                string storedValue;
                if (properties != null && properties.TryGetValue(global::ResourceStrings.zm(9137), out storedValue))
                {
                    using (SPWeb rootWeb = context.CreatedSite.RootWeb)
                    {
                        if (storedValue != null)
                        {
                            rootWeb.Properties.Add(global::ResourceStrings.zm(9137), storedValue);
                            rootWeb.Properties.Update();
                        }

                        global::LogHelper.LogInfo(global::ResourceStrings.zm(24164));
                        if (customMetaData != null)
                        {
                            global::DeployerHelpers.ApplyRegionalSettings(rootWeb, customMetaData);
                            rootWeb.Update();
                        }
                    }
                }

                bool activated;
                // Non-short-circuit OR of two bools gives the same result as ||: the site-level
                // infrastructure feature is ensured when either flag is set.
                if (enablePublishingInfrastructure | enablePublishing)
                {
                    global::LogHelper.LogInfo(global::ResourceStrings.zm(24115), siteUrl);
                    // EnsureSiteFeature reports through its return value and activated; true with
                    // activated false is logged differently from a fresh activation, and false
                    // gets its own message.
                    if (global::DeployerHelpers.EnsureSiteFeature(context.CreatedSite, Constants.PublishingInfraStructureFeatureId, out activated))
                    {
                        if (activated)
                            global::LogHelper.LogInfo(global::ResourceStrings.zm(24554));
                    }
                    else
                    {
                        global::LogHelper.LogInfo(global::ResourceStrings.zm(24454));
                    }
                }

                // The web-level feature is ensured only after the site-level infrastructure step
                // above, which also runs whenever enablePublishing is true.
                if (enablePublishing)
                {
                    using (SPWeb rootWeb = context.CreatedSite.RootWeb)
                    {
                        global::LogHelper.LogInfo(global::ResourceStrings.zm(24383), siteUrl);
                        if (global::DeployerHelpers.EnsureWebFeature(rootWeb, Constants.PublishingFeatureId, out activated))
                        {
                            if (activated)
                                global::LogHelper.LogInfo(global::ResourceStrings.zm(22759));
                        }
                        else
                        {
                            global::LogHelper.LogInfo(global::ResourceStrings.zm(22672));
                        }
                    }
                }

                // Navigation and welcome-page failures are logged and swallowed, so a site that
                // was created is still returned and licensed even when these finishing steps fail.
                try
                {
                    ConfigureNavigation(inheritGlobalNavigation, inheritCurrentNavigation, context.CreatedSite.RootWeb, context.Title);
                }
                catch (FileNotFoundException ex)
                {
                    global::LogHelper.LogInfo(global::ResourceStrings.zm(22617), ex);
                }
                catch (Exception ex)
                {
                    global::LogHelper.LogInfo(global::ResourceStrings.zm(22547), ex);
                }

                try
                {
                    SetWelcomePage(context.CreatedSite.RootWeb);
                }
                catch (Exception ex)
                {
                    global::LogHelper.LogInfo(global::ResourceStrings.zm(23015), context.CreatedSite.Url, ex);
                }

                // The license action is performed only once every earlier step has completed
                // without throwing; any earlier exception skips it.
                PerformLicenseAction(actionDetails);
                return siteUrl;
            }
            catch (Exception ex)
            {
                // Every failure, including validation and lookup errors, is logged with the url
                // and rethrown as a fault carrying the original message.
                global::LogHelper.LogInfo(global::ResourceStrings.zm(22960), url, ex);
                throw new FaultException<ExceptionDetail>(new ExceptionDetail(ex), ex.Message);
            }
            finally
            {
                // The created SPSite is disposed on every exit path, success included, so only its
                // URL string leaves this method.
                if (context.CreatedSite != null)
                    context.CreatedSite.Dispose();
            }
        }

        /// <summary>
        /// Impersonation is not allowed here, unlike the other operations in this file, which allow
        /// it.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.NotAllowed)]
        public CreateWebResponse CreateWeb(CreateWebRequest request)
        {
            try
            {
                // The request is handed to CreateWebInternal through ThreadHelper; ThrowException
                // is called before Output is read, so a failure in the worker comes out here as an
                // exception.
                var helper = new ThreadHelper(new CreateWebCallback(CreateWebInternal), request);
                helper.Start();
                helper.WaitForThread();
                helper.ThrowException();
                // The as-cast yields null instead of throwing if Output is not a
                // CreateWebResponse.
                return helper.Output as CreateWebResponse;
            }
            catch (Exception ex)
            {
                // The catch logs the request details that help reproduce the failure; a request
                // without a Web gets a separate message, since those details are missing.
                if (request.Web == null)
                {
                    global::LogHelper.LogInfo(global::ResourceStrings.zm(22939));
                }
                else
                {
                    var web = request.Web;
                    global::LogHelper.LogInfo(global::ResourceStrings.zm(23655), web.Url ?? global::ResourceStrings.zm(6251), ex);
                    global::LogHelper.LogInfo(global::ResourceStrings.zm(22887), web.Title ?? global::ResourceStrings.zm(6251), web.Description ?? global::ResourceStrings.zm(6251),
                        web.Language, request.WebTemplate ?? global::ResourceStrings.zm(6251), web.HasUniqueRoleAssignments,
                        web.HasUniqueRoleDefinitions,
                        request.SharedNavigation);
                }

                throw new FaultException<ExceptionDetail>(new ExceptionDetail(ex), ex.Message);
            }
        }

        /// <summary>
        /// Validates the request and license, creates the web under elevated privileges through
        /// CreateWebContext.CreateWeb2, and builds the response from the created web's URL and the
        /// template name that the context recorded.
        /// </summary>
        private static CreateWebResponse CreateWebInternal(CreateWebRequest request)
        {
            var context = new CreateWebContext();
            context.Request = request;
            // A missing Web is rejected before the license check, so no license validation or
            // creation happens for such a request.
            if (context.Request.Web == null)
                throw new ArgumentNullException(global::ResourceStrings.zm(23221), global::ResourceStrings.zm(23229));

            var details = context.Request.ActionDetails;
            ValidateLicenseAction(details);

            context.SourceWeb = context.Request.Web;
            global::LogHelper.LogWithLevel(LogLevel.Debug, global::ResourceStrings.zm(23155), context.SourceWeb.Title ?? global::ResourceStrings.zm(6251), context.SourceWeb.Description ?? global::ResourceStrings.zm(6251),
                context.SourceWeb.Language, context.Request.WebTemplate ?? global::ResourceStrings.zm(6251), context.SourceWeb.HasUniqueRoleAssignments,
                context.SourceWeb.HasUniqueRoleDefinitions, context.Request.SharedNavigation, context.SourceWeb.Url);

            // Both outputs are cleared before the elevated call, so the response below depends
            // entirely on CreateWeb2 setting them.
            context.CreatedWeb = null;
            context.WebTemplateName = null;
            SPSecurity.RunWithElevatedPrivileges(context.CreateWeb2);

            var output = new CreateWebResponse
            {
                Web = new TSPWeb
                {
                    Url = context.CreatedWeb.Url,
                    WebTemplate = context.WebTemplateName
                }
            };

            // As in DeploySite, the license action follows successful creation; it is skipped if
            // building the response throws.
            PerformLicenseAction(context.Request.ActionDetails);
            return output;
        }

        #endregion

        #region DeleteSite

        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public bool DeleteSiteCollection(string url)
        {
            try
            {
                var uri = new Uri(url);

                // A URL that belongs to no web application is rejected before any delete attempt;
                // the ArgumentException is then wrapped as a fault by the catch below.
                if (SPWebApplication.Lookup(uri) == null)
                    throw new ArgumentException();

                // The SPSiteAdministration object is disposed right after Delete, whether or not
                // Delete throws.
                using (var siteAdmin = new SPSiteAdministration(uri.ToString()))
                    siteAdmin.Delete();
            }
            catch (Exception e)
            {
                global::LogHelper.LogInfo(global::ResourceStrings.zm(23428), url, e);
                throw new FaultException<ExceptionDetail>(new ExceptionDetail(e), e.Message);
            }
            // True is returned only on success; a failure is always a fault, never false.
            return true;
        }

        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public bool DeleteSite(string url)
        {
            SPWeb web = null;
            try
            {
                // Opening and deleting share one try, so a failure in either is logged with the
                // url and faulted; the web is passed to DisposeWeb in every case, even if opening
                // failed and it is still null.
                web = global::DeployerHelpers.OpenWebByUrl(url);
                web.Delete();
            }
            catch (Exception ex)
            {
                global::LogHelper.LogInfo(global::ResourceStrings.zm(23407), url, ex);
                throw new FaultException<ExceptionDetail>(new ExceptionDetail(ex), ex.Message);
            }
            finally
            {
                global::DeployerHelpers.DisposeWeb(web);
            }

            return true;
        }

        #endregion

        #region CreateListFromListTemplate

        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public Guid CreateListFromListTemplate(string siteUrl, string title, string templateName)
        {
            try
            {
                // The three strings are passed positionally to CreateListFromTemplate through
                // ThreadHelper, and Output is unboxed to Guid after ThrowException.
                var helper = new ThreadHelper(new CreateGuidCallback(CreateListFromTemplate),
                    siteUrl, title, templateName);
                helper.Start();
                helper.WaitForThread();
                helper.ThrowException();
                return (Guid)helper.Output;
            }
            catch (Exception ex)
            {
                global::LogHelper.LogInfo(global::ResourceStrings.zm(23371), ex);
                throw new FaultException<ExceptionDetail>(new ExceptionDetail(ex), ex.Message);
            }
        }

        /// <summary>
        /// Looks through the site collection's custom list templates available to the web and
        /// creates a list from the first one whose name matches. Returns the new list's id, or
        /// Guid.Empty when no template matches.
        /// </summary>
        private static Guid CreateListFromTemplate(string siteUrl, string title, string templateName)
        {
            SPWeb web = null;
            try
            {
                web = global::DeployerHelpers.OpenWebByUrl(siteUrl);
                // The comparison is case-insensitive and culture-invariant, so "MyTemplate" and
                // "mytemplate" match; the loop returns at the first match.
                foreach (SPListTemplate template in web.Site.GetCustomListTemplates(web)) 
                    if (string.Compare(template.Name, templateName, true, CultureInfo.InvariantCulture) == 0)
                        return web.Lists.Add(title, string.Empty, template);
                return Guid.Empty;
            }
            finally
            {
                global::DeployerHelpers.DisposeWeb(web);
            }
        }

        #endregion

        #region UpdateListProperties
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public bool UpdateListProperties(String xml)
        {
            try
            {
                // ApplyListProperties runs through ThreadHelper; the wait result is stored but
                // never read, and errors surface through ThrowException.
                var helper = new ThreadHelper(new StringPredicate(ApplyListProperties), xml);
                helper.Start();
                bool success = helper.WaitForThread();
                helper.ThrowException();
                // Anything other than a boxed true, including a missing Output, is reported as
                // false.
                return helper.Output is bool && (bool)helper.Output;
            }
            catch (Exception ex)
            {
                global::LogHelper.LogInfo(global::ResourceStrings.zm(21726), ex);
                throw new FaultException<ExceptionDetail>(new ExceptionDetail(ex), ex.Message);
            }
        }

        /// <summary>
        /// Reads a web URL and list id from the root element's attributes, then applies each child
        /// element as a property on that list through TypeDescriptor. Returns false only for an
        /// SPException, returns true otherwise, and rethrows every other error.
        /// </summary>
        private static bool ApplyListProperties(string xml)
        {
            Guid listId = default;
            String webUrl = default, listIdText = default;
            SPList list = default;
            PropertyDescriptorCollection ptyDescCollection = default;
            SPWeb web = default;
            StringBuilder ex = default;

            var xd = new XmlDocument();
            // With no resolver, the XmlDocument does not fetch external resources such as DTDs
            // referenced by the input.
            xd.XmlResolver = null;
            try
            {
                // Empty or null input is rejected before parsing, and the catch below logs it and
                // rethrows.
                if (string.IsNullOrEmpty(xml))
                    throw new Exception(global::ResourceStrings.zm(21689));

                xd.LoadXml(xml);
                // A missing attribute makes the indexer return null and .Value throw, which the
                // catch logs together with the raw xml before rethrowing.
                webUrl = xd.DocumentElement.Attributes[global::ResourceStrings.zm(21632)].Value;
                listIdText = xd.DocumentElement.Attributes[global::ResourceStrings.zm(21640)].Value;
                // The Guid constructor throws on text that is not in a GUID format, which is
                // handled like the other parse failures.
                listId = new Guid(listIdText);
                global::LogHelper.LogInfo(global::ResourceStrings.zm(21669), webUrl, listIdText);
            }
            catch (Exception ex2)
            {
                global::LogHelper.LogInfo(global::ResourceStrings.zm(21617), xml ?? "", ex2);
                throw;
            }

            try
            {
                web = global::DeployerHelpers.OpenWebByUrl(webUrl);
                list = web.Lists[listId];
                // The descriptor collection exposes the list's public properties by name, so each
                // element can name the property it wants set.
                ptyDescCollection = TypeDescriptor.GetProperties(list);
                var xn = xd.GetElementsByTagName(global::ResourceStrings.zm(21543));

                // Collects a line for each property that actually changes, logged once after the
                // loop.
                ex = new StringBuilder();

                foreach (XmlElement element in xn)
                {
                    try
                    {
                        // attributeName here holds the new value as text and value holds the
                        // property name used for the descriptor lookup; the rest of the loop keeps
                        // that usage.
                        string attributeName = element.Attributes[global::ResourceStrings.zm(21548)].Value;
                        var value = element.Attributes[global::ResourceStrings.zm(11878)].Value;
                        if (string.IsNullOrEmpty(value) || string.IsNullOrEmpty(attributeName))
                        {
                            global::LogHelper.LogInfo(global::ResourceStrings.zm(21526));
                            continue;
                        }

                        // The raw text is the default value, replaced below by a parsed bool, int,
                        // token-resolved string or enum value.
                        var propertyValue = (object)attributeName;
                        var ptyDesc = ptyDescCollection[value];
                        // Unknown and read-only properties are skipped without logging.
                        if (ptyDesc == null || ptyDesc.IsReadOnly)
                            continue;

                        // For lists other than document libraries, two property names are skipped;
                        // the else-if belongs to the inner if, so both checks apply only to
                        // non-document-library lists.
                        if (list.BaseType != SPBaseType.DocumentLibrary)
                            if (ptyDesc.Name == global::ResourceStrings.zm(22006))
                                continue;
                            else if (ptyDesc.Name == global::ResourceStrings.zm(21994))
                                continue;
                        // One more property is skipped unless the web's template id equals 2.
                        if (web.WebTemplateId != 2)
                            if (ptyDesc.Name == global::ResourceStrings.zm(21981))
                                continue;
                        // This property is skipped when the list's server template reports that it
                        // cannot create folders.
                        if (value == global::ResourceStrings.zm(21938))
                        if (list.ServerTemplateCanCreateFolders is false)
                            continue;
                        // Only bool, int, string, and (on document libraries) DraftVisibilityType
                        // are converted; any other type is logged and skipped. A bad bool or int
                        // text throws and is logged by the per-element catch.
                        if (ptyDesc.PropertyType == typeof(bool))
                            propertyValue = bool.Parse(attributeName);
                        else if (ptyDesc.PropertyType == typeof(int))
                            propertyValue = int.Parse(attributeName);
                        else if (ptyDesc.PropertyType == typeof(string))
                            propertyValue = global::DeployerHelpers.ResolveListTokens(propertyValue.ToString(), list);
                        else if ((ptyDesc.PropertyType == typeof(DraftVisibilityType))
                            && (list.BaseType == SPBaseType.DocumentLibrary))
                            propertyValue = (int)Enum.Parse(typeof(DraftVisibilityType), attributeName, true);
                        else
                        {
                            global::LogHelper.LogInfo(String.Format(global::ResourceStrings.zm(21927), value, ptyDesc.PropertyType));
                            continue;
                        }
                        // The property is written only when the current value is null or differs
                        // from the new one, so unchanged properties are neither set nor reported.
                        var previousValue = ptyDesc.GetValue(list);
                        if (previousValue == null || !previousValue.Equals(propertyValue))
                        {
                            ex.AppendFormat(global::ResourceStrings.zm(21902), value, attributeName);
                            ptyDesc.SetValue(list, propertyValue);
                        }
                    }
                    catch (global::System.Exception ex3)
                    {
                        // A failure on one element is logged with the list's title and base
                        // template, and the loop moves on to the remaining elements.
                        global::LogHelper.LogInfo(global::ResourceStrings.zm(21850), list.Title, list.BaseTemplate.ToString(), ex3);
                    }
                }

                if (ex.Length > 0)
                    global::LogHelper.LogInfo(ex.ToString());

                // All property changes are saved in one Update after the loop; an error there
                // falls into the catches below.
                list.Update();
            }

            catch (SPException ex4)
            {
                // Only this specific error code is logged; any SPException, logged or not, makes
                // the method return false instead of throwing.
                if (ex4.ErrorCode == -2130575342)
                    global::LogHelper.LogInfo(global::ResourceStrings.zm(21789), ex4);
                return false;
            }
            catch (Exception ex5)
            {
                // Other errors, such as a missing list or web, are logged and rethrown to the
                // ThreadHelper caller.
                global::LogHelper.LogInfo(global::ResourceStrings.zm(22246), ex5);
                throw;
            }
            finally
            {
                // The web is handed to DisposeWeb on every exit path, including when OpenWebByUrl
                // failed and web is still null.
                global::DeployerHelpers.DisposeWeb(web);
            }

            return true;
        }
        #endregion

        #region ModerateItem

        /// <summary>
        /// Sets an item's moderation status and optional publish flag through UpdateListItem and
        /// returns that method's string result; every failure becomes a fault.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public String ModerateItem(String webUrl, Guid listId, int itemId, bool publish, TSPModerationStatusType moderationStatus, String moderationComments)
        {
            SPWeb web = null;
            try
            {
                global::LogHelper.LogInfo(global::ResourceStrings.zm(22212), webUrl, listId, itemId, publish, moderationComments);

                // Non-positive ids are rejected before any web is opened.
                if (itemId <= 0)
                {
                    throw new global::FormattedException(global::ResourceStrings.zm(27780), itemId);
                }

                web = global::DeployerHelpers.OpenWebByUrl(webUrl);
                // A null list is turned into a formatted exception naming the missing list id.
                var list = web.Lists.GetList(listId, false, false);
                if (list == null)
                    throw new global::FormattedException(global::ResourceStrings.zm(27818), listId);
                // The item is fetched through GetItemElevated, and the two trailing nulls passed
                // to UpdateListItem leave its last two options unset.
                SPListItem item = global::DeployerHelpers.GetItemElevated(list, itemId);
                return UpdateListItem(item, publish, moderationStatus, moderationComments, null, null);
            }
            catch (Exception ex)
            {
                global::LogHelper.LogInfo(global::ResourceStrings.zm(22073), ex);
                throw new FaultException<ExceptionDetail>(new ExceptionDetail(ex), ex.Message);
            }
            finally
            {
                global::DeployerHelpers.DisposeWeb(web);
            }
        }
        #endregion
    }
}
