/*
 * Runs remote operations against a SharePoint farm: creating a site collection or a web, deleting
 * either, creating a list from a custom list template, applying list settings sent as XML, and
 * moderating a list item. Each public method catches every exception, logs it and rethrows it as a
 * FaultException<ExceptionDetail>, so callers get a fault rather than a false or empty result.
 * CreateWeb, CreateListFromListTemplate and UpdateListProperties pass the work to a static method
 * run through Threading.ThreadHelper, always calling Start, WaitForThread and ThrowException
 * before reading Output. Provisioning checks the license first and logs the license action only
 * once everything before it has succeeded.
 */
using System;
using System.Xml;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Reflection;
using System.DirectoryServices;
using System.Collections.Specialized;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.WebControls;
using System.ServiceModel;
using System.Text;
using System.Security.Principal;
using System.Web;
using Talnelio.Common.SPS2007LicenseService;

namespace Talnelio.Common.SPS2007Handler
{
    public partial class RemoteDeployerService : IRemoteDeployer, IRedirectorServiceProxy, IDisposable
    {

        /// <summary>
        /// Creates a site.
        /// </summary>
        /// <param name="licenseDetails">The license details.</param>
        /// <param name="url">The URL.</param>
        /// <param name="title">The title.</param>
        /// <param name="description">The description.</param>
        /// <param name="lcid">The language.</param>
        /// <param name="customWebData">The custom web data.</param>
        /// <param name="templateName">Name of the template.</param>
        /// <param name="customTemplateName">Name of the template used instead of <paramref name="templateName"/>.</param>
        /// <param name="customTemplateId">When not empty, <paramref name="customTemplateName"/> is used.</param>
        /// <param name="ownerLogin">The owner login.</param>
        /// <param name="ownerName">Name of the owner.</param>
        /// <param name="ownerEmail">The owner email.</param>
        /// <param name="portalSite">The portal site.</param>
        /// <param name="portalName">Name of the portal.</param>
        /// <param name="webParamaters">The web parameters.</param>
        /// <param name="activatePublishingInfrastructure">if set to <c>true</c> [activate publishing infrastructure feature].</param>
        /// <param name="activatePublishing">if set to <c>true</c> [activate publishing infrastructure and publishing features].</param>
        /// <param name="useSharedNavigation">Navigation setting.</param>
        /// <param name="inheritNavigation">Navigation setting.</param>
        /// <returns>The URL of the new site.</returns>
        #region private string ProvisionWeb(...)
        private string ProvisionWeb(
            LicenseActionDetails licenseDetails,
            string url,
            string title,
            string description,
            int lcid,
            SourceSiteCustomMetaData customWebData,
            string templateName,
            string customTemplateName,
            string customTemplateId,
            string ownerLogin,
            string ownerName,
            string ownerEmail,
            string portalSite,
            string portalName,
            Dictionary<string, string> webParamaters,
            bool activatePublishingInfrastructure,
            bool activatePublishing,
            bool useSharedNavigation,
            bool inheritNavigation)
        {
            // DeployState carries the inputs into the elevated CreateSite callback, which takes no
            // parameters, and carries the created SPSite back out through CreatedSite.
            DeployState state = new DeployState();
            state.Title = title;
            state.Description = description;
            state.Lcid = lcid;
            state.OwnerLogin = ownerLogin;
            state.OwnerName = ownerName;
            state.OwnerEmail = ownerEmail;
            // CreatedSite starts as null so the finally block at the end disposes a site only when
            // one was really created.
            state.CreatedSite = null;

            try
            {
                LogHelper.LogWithLevel(LogLevel.DEBUG, "start [RemoteDeployerService][CreateWeb]: 1. Title:{0}|Description:{1}|Language:{2}|WebTemplate:{3}|OwnerLogin:{4}|OwnerName:{5}|OwnerEmail:{6}|Url:{7}",
                    state.Title ?? "", state.Description ?? "", state.Lcid, templateName ?? "", state.OwnerLogin, state.OwnerName, state.OwnerEmail, url);

                // The license is checked before any SharePoint object is touched, so a failed
                // check creates nothing and is returned to the caller as a fault by the outer
                // catch.
                CheckLicenseAction(licenseDetails);

                // Get target's web application object
                state.SiteUrl = new Uri(url);
                LogHelper.LogInfo("[RemoteDeployerService][CreateWeb]: 2.{0}", url);
                // Lookup resolves the web application that hosts the URL. The null check turns an
                // unknown host into an exception that the outer catch logs and wraps.
                state.WebApplication = SPWebApplication.Lookup(state.SiteUrl);

                if (state.WebApplication == null)
                {
                    throw new NullReferenceException("Could not access web application.");
                }

                // Web template
                state.Template = templateName;
                // A custom template replaces templateName only when all three values are usable.
                // For example, templateName "STS#0", customTemplateId "a1" and customTemplateName
                // "Custom" gives "Custom", but if templateName is null the template stays null
                // even when both custom values are set.
                if (templateName != null &&
                    String.IsNullOrEmpty(customTemplateId) == false &&
                    customTemplateName != null)
                {
                    state.Template = customTemplateName;
                }

                string newUrl = string.Empty;

                // Create the site collection.
                SPSecurity.RunWithElevatedPrivileges(state.CreateSite);

                // if the portal parameters have been configured, then set them on the site.
                if (String.IsNullOrEmpty(portalSite) == false &&
                    String.IsNullOrEmpty(portalName) == false)
                {
                    // Both portal values must be non-empty. Setting only one of them is skipped
                    // entirely, not applied halfway.
                    state.CreatedSite.PortalUrl = portalSite;
                    state.CreatedSite.PortalName = portalName;
                }

                // This relies on CreateSite having set CreatedSite while running elevated; if it
                // is still null, this line throws and the outer catch turns that into a fault.
                newUrl = state.CreatedSite.Url;
                LogHelper.LogInfo("[RemoteDeployerService][CreateWeb]: 6.{0}", newUrl);
                LogHelper.LogInfo("[RemoteDeployerService][CreateWeb]: 7");

                if (webParamaters != null)
                {
                    String auditOverrideValue = string.Empty;
                    // The audit value and the regional settings below are both applied only when
                    // webParamaters contains the audit key, so customWebData is ignored when that
                    // key is absent.
                    if (webParamaters.TryGetValue(Constants.AuditOverrideKeyName, out auditOverrideValue))
                    {
                        SPWeb web = state.CreatedSite.RootWeb;

                        try
                        {
                            // The property bag is used as a StringDictionary, whose Add throws if
                            // the key is already present; that error ends the whole call as a
                            // fault.
                            if (auditOverrideValue != null)
                            {
                                ((StringDictionary)web.Properties).Add(Constants.AuditOverrideKeyName, auditOverrideValue);
                                web.Properties.Update();
                            }

                            LogHelper.LogInfo("[RemoteDeployerService][CreateWeb]: 6");

                            // The regional settings are saved with web.Update, which is separate
                            // from the property bag's own Update call above.
                            if (customWebData != null)
                            {
                                SharePointHelper.ApplyRegionalSettings(web, customWebData);
                                web.Update();
                            }
                        }
                        finally
                        {
                            if (web != null)
                            {
                                web.Dispose();
                            }
                        }
                    }
                }

                // If site uses Publishing feature activate infrastructure feature if not active 
                if (activatePublishingInfrastructure || activatePublishing)
                {
                    LogHelper.LogInfo("[RemoteDeployerService][CreateWeb]: {0}", newUrl);
                    bool alreadyActivated1;
                    // The site-scoped publishing infrastructure feature is attempted whenever
                    // either flag is set, and always before the web-scoped feature below. A failed
                    // activation is only logged and provisioning goes on.
                    if (SharePointHelper.TryActivateSiteFeature(state.CreatedSite, Constants.PublishingInfraStructureFeatureId, out alreadyActivated1))
                    {
                        if (alreadyActivated1 == false)
                        {
                            LogHelper.LogInfo("[RemoteDeployerService][CreateWeb][FeatureActivator][1]: Feature activated");
                        }
                    }
                    else
                    {
                        LogHelper.LogInfo("[RemoteDeployerService][CreateWeb][FeatureActivator][1]: Publishing not ready to be activated");
                    }
                }

                if (activatePublishing)
                {
                    // The web-scoped publishing feature is tried only when activatePublishing is
                    // true, after the infrastructure step above. The RootWeb is disposed in the
                    // finally block whatever the outcome.
                    SPWeb web1 = state.CreatedSite.RootWeb;

                    try
                    {
                        LogHelper.LogInfo("[RemoteDeployerService][CreateWeb]: Target Web URL: {0}", newUrl);
                        bool alreadyActivated2;
                        if (SharePointHelper.TryActivateWebFeature(web1, Constants.PublishingFeatureId, out alreadyActivated2))
                        {
                            if (alreadyActivated2 == false)
                            {
                                LogHelper.LogInfo("[RemoteDeployerService][CreateWeb][FeatureActivator][2]: Feature activated");
                            }
                        }
                        else
                        {
                            LogHelper.LogInfo("[RemoteDeployerService][CreateWeb][FeatureActivator][2]: Publishing not ready to be activated");
                        }
                    }
                    finally
                    {
                        if (web1 != null)
                        {
                            web1.Dispose();
                        }
                    }
                }
                try
                {
                    // Navigation errors of any type are logged and swallowed, so a failure here
                    // never stops site creation. Both catch blocks log the same way.
                    ApplyNavigationSettings(useSharedNavigation, inheritNavigation, state.CreatedSite.RootWeb, state.Title);
                }
                catch (FileNotFoundException ex)
                {
                    LogHelper.LogInfo(
                        "[RemoteServices][CreateWeb] Activation error: {0} ",
                        ex);
                }
                catch (Exception exception)
                {
                    LogHelper.LogInfo(
                        "[RemoteServices][CreateWeb] Activation error: {0} ",
                        exception);
                }

                try
                {
                    // Welcome page errors are also only logged, so the new URL is still returned
                    // and the license action is still logged.
                    ApplyWelcomePage(state.CreatedSite.RootWeb);
                }
                catch (Exception x)
                {
                    LogHelper.LogInfo(@"{0} Error ensuring landing page and setting logo - ""{1}""", state.CreatedSite.Url, x);
                }

                // Log this structure
                logLicenseAction(licenseDetails);

                // Return newly create web URL
                return newUrl;
            }
            catch (Exception ex)
            {
                // Any failure from the license check onward ends up here, so the caller always
                // gets a FaultException that carries the original exception's message.
                LogHelper.LogInfo("[RemoteDeployerService][CreateWeb]: Exception: {0} - {1}", url, ex);
                throw new FaultException<ExceptionDetail>(new ExceptionDetail(ex), ex.Message);
            }
            finally
            {
                // This runs on success and on failure alike, disposing the site created by
                // CreateSite once its URL has been read.
                if (state.CreatedSite != null)
                {
                    state.CreatedSite.Dispose();
                }
            }
        }
        #endregion

        /// <summary>
        /// Creates a new web based on the request passed.
        /// </summary>
        /// <param name="request">The request.</param>
        /// <returns>The created web.</returns>
        #region Create one web - OverloadCreateWeb(webSite)
        [OperationBehavior(Impersonation = ImpersonationOption.NotAllowed)]
        public CreateWebResponse CreateWeb(CreateWebRequest request)
        {
            // switching to a new thread so that we can elevate privileges
            try
            {
                // CreateWebInternal is static and receives only the request, so everything it
                // needs must be inside CreateWebRequest.
                var th = new Threading.ThreadHelper(new Func<CreateWebRequest, CreateWebResponse>(CreateWebInternal), request);
                th.Start();
                th.WaitForThread();
                th.ThrowException();

                // The as cast returns null instead of throwing if Output is not a
                // CreateWebResponse.
                return th.Output as CreateWebResponse;
            }
            catch (Exception ex)
            {
                // The catch logs as much of the requested web definition as is available before
                // rethrowing. A null Web gets only a short message.
                var w = request.Web;
                if (w == null)
                {
                    LogHelper.LogInfo("RemoteDeployerService.CreateWeb: ");
                }
                else
                {
                    TSPWeb ww = request.Web;
                    LogHelper.LogInfo("RemoteDeployerService.CreateWeb: {0} {1}", request.Web.Url ?? "", ex);
                    LogHelper.LogInfo("RemoteDeployerService.CreateWeb:[Value: [t=Title:{0}|Description:{1}|Language:{2}|HasUniqueRoleAssignments:{4}|HasUniqueRoleDefinitions:{5}]| WebTemplate:{3}, request.SharedNavigation {6} ]",
                        ww.Title ?? "", ww.Description ?? "", ww.Language, request.WebTemplate ?? "", ww.HasUniqueRoleAssignments, ww.HasUniqueRoleDefinitions, request.SharedNavigation);
                }

                throw new FaultException<ExceptionDetail>(new ExceptionDetail(ex), ex.Message);
            }
        }

        /// <summary>
        /// Validates the request, checks the license, runs CreateWeb2 elevated, and then builds the
        /// response from the NewWeb and TemplateName that CreateWeb2 left on the state.
        /// </summary>
        private static CreateWebResponse CreateWebInternal(CreateWebRequest request1)
        {
            CreateWebState state = new CreateWebState();
            state.Request = request1;
            // A missing web definition is rejected before the license check, so nothing is logged
            // as a license action.
            if (state.Request.Web == null)
            {
                throw new ArgumentNullException("webSite", "webSite is null!");
            }
            CheckLicenseAction(state.Request.ActionDetails);
            state.WebDefinition = state.Request.Web;
            LogHelper.LogWithLevel(LogLevel.DEBUG, "RemoteDeployerService.CreateWeb 2:[Value: webSite[t=Title:{0}|Description:{1}|Language:{2}|HasUniqueRoleAssignments:{4}|HasUniqueRoleDefinitions:{5}]| WebTemplate:{3}, cusSharedNavigationtom {6}, {7} ]",
                state.WebDefinition.Title ?? "", state.WebDefinition.Description ?? "", state.WebDefinition.Language, state.Request.WebTemplate ?? "", state.WebDefinition.HasUniqueRoleAssignments, state.WebDefinition.HasUniqueRoleDefinitions, state.Request.SharedNavigation, state.WebDefinition.Url);
            state.NewWeb = null;
            state.TemplateName = null;
            // CreateWeb2 takes no parameters, so the request and the results travel through the
            // CreateWebState fields that were reset just above.
            SPSecurity.RunWithElevatedPrivileges(state.CreateWeb2);
            // The response carries only the new web's URL and the template name that CreateWeb2
            // chose, not the full definition that was sent in.
            CreateWebResponse result = new CreateWebResponse() { Web = new TSPWeb() { Url = state.NewWeb.Url, WebTemplate = state.TemplateName } };

            // The license action is logged only after the web was created and the response was
            // built.
            logLicenseAction(state.Request.ActionDetails);
            return result;
        }

        /// <summary>
        /// Deletes a site collection.
        /// </summary>
        /// <param name="url">The URL.</param>
        /// <returns>True if deleted.</returns>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public bool DeleteSiteCollection(String url)
        {
            try
            {
                // use SPSiteAdministration
                System.Uri uri = new System.Uri(url);
                // A URL that no web application hosts is rejected with an ArgumentException before
                // SPSiteAdministration is created, and the catch below turns it into a fault.
                if (SPWebApplication.Lookup(uri) == null)
                {
                    throw new ArgumentException();
                }
                // The using block disposes the administration object even if Delete throws.
                using (SPSiteAdministration siteAdmin = new SPSiteAdministration(uri.ToString()))
                {
                    siteAdmin.Delete();
                }
            }
            catch (Exception ex)
            {
                LogHelper.LogInfo("DeleteSiteCollection({0}): {1}", url, ex);
                throw new FaultException<ExceptionDetail>(new ExceptionDetail(ex), ex.Message);
            }
            // True is the only value this method returns; every failure leaves as a fault instead.
            return true;
        }

        #endregion

        #region Lists

        /// <summary>
        /// Deletes the site.
        /// </summary>
        /// <param name="url">The URL.</param>
        /// <returns>True if deleted</returns>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public bool DeleteSite(String url)
        {
            SPWeb spParentWeb = null;

            try
            {
                // OpenWeb opens the web at the URL and Delete removes that web. The finally block
                // runs whether or not OpenWeb succeeded.
                spParentWeb = SharePointHelper.OpenWeb(url);
                spParentWeb.Delete();
                return true;
            }
            catch (Exception ex)
            {
                LogHelper.LogInfo("DeleteSite({0}): {1}", url, ex);
                throw new FaultException<ExceptionDetail>(new ExceptionDetail(ex), ex.Message);
            }
            finally
            {
                SharePointHelper.DisposeWebAndSite(spParentWeb);
            }
        }

        /// <summary>
        /// Creates the list.
        /// </summary>
        /// <param name="siteUrl">The site URL.</param>
        /// <param name="title">The title.</param>
        /// <param name="templateName">Name of the template.</param>
        /// <returns></returns>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public Guid CreateListFromListTemplate(String siteUrl, String title, String templateName)
        {
            try
            {
                // The three strings are forwarded to AddListFromTemplate on the helper thread, and
                // its Guid result comes back through Output.
                var th = new Threading.ThreadHelper(new Func<string, string, string, Guid>(AddListFromTemplate), siteUrl, title, templateName);
                th.Start();
                th.WaitForThread();
                th.ThrowException();
                // The unboxing cast assumes Output holds a Guid once ThrowException has returned
                // without error.
                return (Guid)th.Output;
            }
            catch (Exception ex)
            {
                LogHelper.LogInfo("CreateListFromListTemplate: {0}", ex);
                throw new FaultException<ExceptionDetail>(new ExceptionDetail(ex), ex.Message);
            }
        }

        /// <summary>
        /// Looks for a custom list template on the web's site whose name matches templateName, and
        /// adds a list from the first match. Returns the new list's id, or Guid.Empty when nothing
        /// matches.
        /// </summary>
        private static Guid AddListFromTemplate(string siteUrl, string title, string templateName)
        {
            SPWeb spParentWeb = null;

            try
            {
                spParentWeb = SharePointHelper.OpenWeb(siteUrl);

                // Retrieving a collection of the custom list templates for a specific web site
                foreach (SPListTemplate listtemplate in spParentWeb.Site.GetCustomListTemplates(spParentWeb))
                {
                    // The comparison ignores case and uses the invariant culture, so a template
                    // named "Project Tasks" matches a request for "project tasks".
                    if (String.Compare(listtemplate.Name, templateName, true, CultureInfo.InvariantCulture) == 0)
                    {
                        // Returning from inside the loop still runs the finally block, so the web
                        // and site are released on this path too.
                        return spParentWeb.Lists.Add(title, String.Empty, listtemplate);
                    }
                }

                // could not find list template to deploy
                return Guid.Empty;
            }
            finally
            {
                SharePointHelper.DisposeWebAndSite(spParentWeb);
            }
        }

        /// <summary>
        /// sets each property
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public bool UpdateListProperties(String xml)
        {
            try
            {
                var th = new Threading.ThreadHelper(new Func<string, bool>(ApplyListPropertiesXml), xml);
                th.Start();
                th.WaitForThread();
                th.ThrowException();
                // A non-bool or null Output gives false instead of an invalid cast exception.
                return th.Output is bool ? (bool)th.Output : false;
            }
            catch (Exception ex)
            {
                LogHelper.LogInfo("[UpdateListProperties]: {0}", ex);
                throw new FaultException<ExceptionDetail>(new ExceptionDetail(ex), ex.Message);
            }
        }

        /// <summary>
        /// The XML must have a root element with webUrl and guid attributes and property elements
        /// that each carry name and value attributes. Each property is converted to its SPList
        /// property type and set only if it differs; all changes are saved with a single
        /// spList.Update.
        /// </summary>
        private static bool ApplyListPropertiesXml(string xml)
        {
            XmlDocument xDoc = new XmlDocument();
            // A null XmlResolver stops the document from loading external DTDs or entities while
            // it is parsed.
            xDoc.XmlResolver = null;
            try
            {
                Guid listGuid;
                string listGuidValue;
                string webUrl;

                try
                {
                    // Null or empty input is rejected inside the inner try so that it is logged as
                    // invalid XML before being rethrown.
                    if (String.IsNullOrEmpty(xml))
                    {
                        throw new Exception("RemoteDeployerService.UpdateListProperties received a null xml string");
                    }

                    xDoc.LoadXml(xml);

                    // A missing webUrl or guid attribute makes Attributes return null, and the
                    // NullReferenceException is caught below, logged with the XML, and rethrown.
                    webUrl = xDoc.DocumentElement.Attributes["webUrl"].Value;
                    listGuidValue = xDoc.DocumentElement.Attributes["guid"].Value;
                    // The Guid constructor throws a FormatException for a malformed guid
                    // attribute, which takes the same log-and-rethrow path.
                    listGuid = new Guid(listGuidValue);
                    LogHelper.LogInfo("UpdateListProperties: web {0}, list {1}", webUrl, listGuidValue);
                }
                catch (Exception ex)
                {
                    LogHelper.LogInfo("UpdateListProperties: Invalid list xml passed to UpdateListProperties {0}: {1}", xml ?? "", ex);
                    throw;
                }

                SPWeb spWeb = null;

                try
                {
                    spWeb = SharePointHelper.OpenWeb(webUrl);

                    // The list is found by id in the web; if that lookup throws, the catches below
                    // decide whether the method returns false or rethrows.
                    SPList spList = spWeb.Lists[listGuid];

                    // load the properties in the xml
                    PropertyDescriptorCollection propertyCollection = TypeDescriptor.GetProperties(spList);

                    // GetElementsByTagName finds property elements at any depth under the root, in
                    // document order.
                    XmlNodeList xmlPropertyList = xDoc.GetElementsByTagName("property");
                    StringBuilder changes = new StringBuilder();

                    IEnumerator enu = xmlPropertyList.GetEnumerator();
                    while (enu.MoveNext())
                    {
                        // Each property has its own try, so one bad element is logged with the
                        // list's title and template and the loop moves on to the next.
                        try
                        {
                            XmlElement element = (XmlElement)enu.Current;

                            //get the value
                            string xmlValue = element.Attributes["value"].Value;

                            //get the name
                            string xmlKey = element.Attributes["name"].Value;

                            // Entries with an empty name or value are skipped, so this format has
                            // no way to set a property to an empty string.
                            if (String.IsNullOrEmpty(xmlKey) || String.IsNullOrEmpty(xmlValue))
                            {
                                LogHelper.LogInfo("RemoteDeployerService.UpdateListProperties Not enough data, expecting both key and value");
                                continue;
                            }

                            object value = xmlValue;

                            //get the property descriptor from SPList.TypeDescriptor
                            PropertyDescriptor property = propertyCollection[xmlKey];

                            // Names are looked up among the properties TypeDescriptor reports for
                            // SPList. Unknown names and read-only properties are skipped without a
                            // log entry.
                            if (property != null && !property.IsReadOnly)
                            {

                                // these properties are only set on document libraries
                                if (spList.BaseType != SPBaseType.DocumentLibrary &&
                                    (property.Name == Constants.EnableThumbnailFieldInternalName ||
                                     property.Name == Constants.EnableThumbnailFieldDescription))
                                {
                                    continue;
                                }

                                // The list experience setting is applied only when the web's
                                // WebTemplateId is 2 and is silently skipped otherwise.
                                if (spWeb.WebTemplateId != 2 &&
                                    property.Name == Constants.SpsListExperienceSettingName)
                                {
                                    continue;
                                }

                                // The folder creation setting is skipped for lists whose server
                                // template cannot create folders.
                                if (xmlKey == Constants.FolderCreationPropertyName &&
                                    !spList.ServerTemplateCanCreateFolders)
                                {
                                    continue;
                                }

                                // Only bool, Int32, String and, for document libraries,
                                // DraftVisibilityType are converted. For example, value "True"
                                // becomes true and "42" becomes 42; a value that cannot be parsed
                                // throws, is logged, and only that property is skipped.
                                if (property.PropertyType == typeof(bool))
                                {
                                    value = bool.Parse(xmlValue);
                                } else if (property.PropertyType == typeof(Int32))
                                {
                                    value = Int32.Parse(xmlValue);
                                }
                                else if (property.PropertyType == typeof(String))
                                {
                                    value = SharePointHelper.ReplaceListTokens(value.ToString(), spList);
                                }
                                else if (property.PropertyType == typeof(DraftVisibilityType) &&
                                         spList.BaseType == SPBaseType.DocumentLibrary)
                                {
                                    // The draft visibility name is parsed ignoring case, and the
                                    // enum value is stored as an int before it is compared and
                                    // set.
                                    value = (int)(DraftVisibilityType)Enum.Parse(
                                        typeof(DraftVisibilityType),
                                        xmlValue,
                                        true); // ignoring case
                                }
                                else
                                {
                                    // Any other property type, including DraftVisibilityType on a
                                    // list that is not a document library, is logged and left
                                    // unchanged.
                                    LogHelper.LogInfo(
                                                 string.Format("RemoteDeployerService: UpdateListProperties xml contains a property [{0}] whos type what we are not handling [{1}], Moving on",
                                                 xmlKey, property.PropertyType));
                                    continue;
                                }

                                object spValue = property.GetValue(spList);
                                // Equals compares the boxed current value with the converted one.
                                // A property that already holds true with an incoming "true" is
                                // neither logged nor set, so the change summary lists only real
                                // changes.
                                if (spValue == null || !spValue.Equals(value))
                                {
                                    //log this property change for summaryDocument
                                    changes.AppendFormat("{0}:{1}; ", xmlKey, xmlValue);

                                    //set the property
                                    property.SetValue(spList, value);
                                }
                            }

                        }
                        catch (Exception ex)
                        {
                            LogHelper.LogInfo("RemoteDeployerService: UpdateListProperties Error occured while setting a property for list [{0}({1})]: {2}",
                                spList.Title, spList.BaseTemplate.ToString(), ex);
                        }
                    }

                    // for logging only
                    if (changes.Length > 0)
                    {
                        LogHelper.LogInfo(changes.ToString());
                    }

                    // All the property changes are saved with this one Update, after the loop. A
                    // property that failed to set does not stop the others from being saved.
                    spList.Update();
                }
                catch (SPException x)
                {
                    // Only SPExceptions with this error code are logged. Every SPException, logged
                    // or not, makes the method return false instead of throwing.
                    if (x.ErrorCode == unchecked((int)0x81020012))
                    {
                        LogHelper.LogInfo("RemoteDeployerService: UpdateListProperties {0}", x);
                    }
                    return false;
                }
                catch (Exception x)
                {
                    LogHelper.LogInfo("RemoteDeployerService: UpdateListProperties {0}", x);
                    // Errors other than SPException are logged and rethrown, so the service
                    // wrapper turns them into a fault.
                    throw;
                }
                finally
                {
                    SharePointHelper.DisposeWebAndSite(spWeb);
                }
            }
            finally
            {
                // The document is released on every path, including the false return and the
                // rethrows.
                xDoc = null;
            }

            return true;
        }


        /// <summary>
        /// Sets the moderation status of one item in a list found by id, and returns the string
        /// that ApplyItemModeration gives back. The web and site are released in the finally block
        /// whatever happens.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public string ModerateItem(string webUrl, Guid listId, int itemId, bool publish, TSPModerationStatusType moderationStatus, string moderationComments)
        {
            SPWeb web = null;

            try
            {
                LogHelper.LogInfo("[ProxySvc][ModerateItem]: webUrl: {0}, listId: {1}, itemId: {2}, publish: {3}, moderationComments: {4}", webUrl, listId, itemId, publish, moderationComments);
                // Item ids of zero or below are rejected before the web is opened.
                if (itemId <= 0)
                {
                    throw new DeployerException("ItemId <= 0", itemId);
                }
                web = SharePointHelper.OpenWeb(webUrl);

                // get the list
                SPList spList = web.Lists.GetList(listId, false, false);
                // A list missing from the target web is reported with the id from the source, so
                // the fault names the list that could not be found.
                if (spList == null)
                {
                    throw new DeployerException("list not found in target SP from source listId {0}", listId);
                }

                // get the item, then set its moderation status
                SPListItem listItem = SharePointHelper.GetItemElevated(spList, itemId);

                // No date and no last argument are passed, so ApplyItemModeration receives only
                // the publish flag, the status and the comments.
                return ApplyItemModeration(listItem, publish, moderationStatus, moderationComments, default(DateTime?), null);
            }
            catch (Exception ex)
            {
                LogHelper.LogInfo("[ProxySvc][ModerateItem]: {0}", ex);
                throw new FaultException<ExceptionDetail>(new ExceptionDetail(ex), ex.Message);
            }
            finally
            {
                SharePointHelper.DisposeWebAndSite(web);
            }
        }
        #endregion
    }
}
