/*
 * Implements service operations that create and delete SharePoint site collections and webs, add
 * lists from custom list templates, set list properties from an XML description and moderate list
 * items. Site and web creation validate the license action first. They then run the actual
 * creation through a context object's Create method under elevated privileges, and perform the
 * license action only after the later required steps succeed. CreateWeb,
 * CreateListFromListTemplate and UpdateListProperties hand their work to a private static worker
 * through a ThreadHelper and read its Output afterwards. Any exception that reaches a public
 * operation is logged and passed to the client as a FaultException carrying an ExceptionDetail.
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
using Talnelio.Common.SPS2007LicenseService;
using Talnelio.Common.Threading;

namespace Talnelio.Common.SPS2007Handler
{
    public partial class RemoteDeployerService : IRemoteDeployer, IRedirectorServiceProxy, IDisposable
    {
        #region Site Creation and Deletion

        /// <summary>
        /// Creates a new site-collection based on given information.
        /// </summary>
        /// <param name="siteUrl">Url for new site collection.</param>
        /// <param name="title">Title for new site collection.</param>
        /// <param name="siteDescription">Description of the site.</param>
        /// <param name="language">Language ID of the site.</param>
        /// <param name="SiteCustomMetaData">Site Custom MetaData.</param>
        /// <param name="WebTemplate">Web Template Name.</param>
        /// <param name="ownerLogin">The owner's login name.</param>
        /// <param name="ownerName">The owner's display name.</param>
        /// <param name="ownerEmail">The owner's e-mail.</param>
        /// <param name="destinationPresentationUrl">Destination presentation address.</param>
        /// <param name="destinationPresentationTitle">Destination presentation Title.</param>
        /// <param name="activatePublishingInfrastructure">flag if to activate the publishing infrastructure.</param>
        /// <param name="activatePublishing">flag if to activate publishing.</param>
        private string DeploySite(LicenseActionDetails actionDetails, string siteUrl, string title, string siteDescription, int language, SourceSiteCustomMetaData SiteCustomMetaData, string WebTemplate, string customWebTemplate, string customTemplateSource, string ownerLogin, string ownerName, string ownerEmail, string destinationPresentationUrl, string destinationPresentationTitle, Dictionary<string, string> SiteCollectionFeatures, bool activatePublishingInfrastructure, bool activatePublishing, bool useSharedNavigation, bool inheritNavigation)
        {
            // Create is run as a parameterless delegate under RunWithElevatedPrivileges, so its
            // inputs travel on this context object; CreatedSite starts as null so the finally
            // block can tell whether a site object exists to dispose.
            DeployContext context = new DeployContext();
            context.Title = title;
            context.Description = siteDescription;
            context.LocaleId = language;
            context.OwnerLogin = ownerLogin;
            context.OwnerName = ownerName;
            context.OwnerEmail = ownerEmail;
            context.CreatedSite = null;

            try
            {
                LogHelper.LogLevelMessage(LogLevel.Normal, global::ResourceStrings.ResourceManager.GetString("CreateSiteCall"), new object[] { context.Title ?? string.Empty, context.Description ?? string.Empty, context.LocaleId, WebTemplate ?? string.Empty, context.OwnerLogin, context.OwnerName, context.OwnerEmail, siteUrl });

                // License validation comes before the URL is parsed and before anything is
                // created, so if it throws, the outer catch turns it into a fault and no site is
                // made.
                ValidateLicenseAction(actionDetails);

                // An invalid or relative URL makes the Uri constructor throw, which ends up as a
                // fault like every other error here.
                context.SiteUri = new Uri(siteUrl);
                LogHelper.LogMessage(global::ResourceStrings.ResourceManager.GetString("CreateSiteLookupWebApplication"), new object[] { siteUrl });
                context.WebApplication = SPWebApplication.Lookup(context.SiteUri);
                // A null lookup is treated as an error because the creation step needs the web
                // application that serves this URL.
                if (context.WebApplication == null)
                    throw new NullReferenceException(global::ResourceStrings.ResourceManager.GetString("ExpectingWebApplication"));

                // The custom template wins only when WebTemplate is non-null, customTemplateSource
                // is non-empty and customWebTemplate is non-null; for example WebTemplate "A",
                // source "S", custom "B" gives "B", while a null WebTemplate keeps null even with
                // custom values supplied.
                context.Template = WebTemplate;
                if (WebTemplate != null && !string.IsNullOrEmpty(customTemplateSource) && customWebTemplate != null)
                    context.Template = customWebTemplate;

                // Every later step reads context.CreatedSite; if Create leaves it null, the first
                // access throws and the outer catch reports the failure.
                SPSecurity.RunWithElevatedPrivileges(context.Create);

                // The portal link is set only when both the URL and the title are non-empty; one
                // without the other leaves the portal settings untouched.
                if (!string.IsNullOrEmpty(destinationPresentationUrl) && !string.IsNullOrEmpty(destinationPresentationTitle))
                {
                    context.CreatedSite.PortalUrl = destinationPresentationUrl;
                    context.CreatedSite.PortalName = destinationPresentationTitle;
                }

                // The URL is copied into a string here because the finally block disposes
                // CreatedSite, and this string is the method's return value.
                string pathSite = context.CreatedSite.Url;

                LogHelper.LogMessage(global::ResourceStrings.ResourceManager.GetString("SiteCollectionCreated"), new object[] { pathSite });
                LogHelper.LogMessage(global::ResourceStrings.ResourceManager.GetString("SiteCollectionCheckFeatures"), new object[0]);

                // The root web is touched only when the feature dictionary holds the publishing
                // template key; without that key, neither the property nor the regional settings
                // are applied.
                if (SiteCollectionFeatures != null)
                {
                    string SitePublishingTemplateId;
                    if (SiteCollectionFeatures.TryGetValue(Constants.SitePublishingTemplateId, out SitePublishingTemplateId))
                    {
                        using (SPWeb web = context.CreatedSite.RootWeb)
                        {
                            // A key that is present with a null value skips the property bag
                            // write, but regional settings are still applied below.
                            if (SitePublishingTemplateId != null)
                            {
                                web.Properties.Add(Constants.SitePublishingTemplateId, SitePublishingTemplateId);
                                web.Properties.Update();
                            }

                            LogHelper.LogMessage(global::ResourceStrings.ResourceManager.GetString("PublishingWebUrlBeforeSetPropertyWhileCreateSite"), new object[0]);
                            if (SiteCustomMetaData != null)
                            {
                                SharePointHelper.ApplyRegionalSettings(web, SiteCustomMetaData);
                                web.Update();
                            }
                        }
                    }
                }

                // Either flag activates the site-level publishing infrastructure, since the
                // web-level publishing feature below relies on it; a failed or inconsistent
                // activation is only logged and creation continues.
                if (activatePublishingInfrastructure || activatePublishing)
                {
                    LogHelper.LogMessage(global::ResourceStrings.ResourceManager.GetString("ActivatePublishingForSite"), new object[] { pathSite });

                    bool isStateConsistent;

                    if (SharePointHelper.EnsureSiteFeature(context.CreatedSite, Constants.PublishingInfraStructureFeatureId, out isStateConsistent))
                    {
                        if (!isStateConsistent)
                            LogHelper.LogMessage(global::ResourceStrings.ResourceManager.GetString("ActivatingPublishingSiteFeatureAlreadyExist"), new object[0]);
                    }
                    else
                        LogHelper.LogMessage(global::ResourceStrings.ResourceManager.GetString("CannotActivatedPublishingSiteFeature"), new object[0]);
                }

                // The web-level feature is ensured after the site-level one, so with
                // activatePublishing both are attempted in that order.
                if (activatePublishing)
                {
                    using (SPWeb web = context.CreatedSite.RootWeb)
                    {
                        LogHelper.LogMessage(global::ResourceStrings.ResourceManager.GetString("ActivatePublishingForWeb"), new object[] { pathSite });

                        bool isStateConsistent;
                        if (SharePointHelper.EnsureWebFeature(web, Constants.PublishingFeatureId, out isStateConsistent))
                        {
                            if (!isStateConsistent)
                                LogHelper.LogMessage(global::ResourceStrings.ResourceManager.GetString("ActivatingPublishingWebFeatureAlreadyExist"), new object[0]);
                        }
                        else
                            LogHelper.LogMessage(global::ResourceStrings.ResourceManager.GetString("CannotActivatedPublishingWebFeature"), new object[0]);
                    }
                }

                // Navigation setup failures are logged and swallowed so that a created site is not
                // reported as a failed creation.
                try
                {
                    ConfigureNavigation(useSharedNavigation, inheritNavigation, context.CreatedSite.RootWeb, context.Title);
                }
                catch (FileNotFoundException fnfe)
                {
                    LogHelper.LogMessage(global::ResourceStrings.ResourceManager.GetString("SharepointWorkflowDossierNotFound"), new object[] { fnfe });
                }
                catch (Exception ex)
                {
                    LogHelper.LogMessage(global::ResourceStrings.ResourceManager.GetString("DeclarativeWorkflowProblem"), new object[] { ex });
                }

                // A failure while setting the welcome page is likewise only logged, with the site
                // URL.
                try
                {
                    SetWelcomePage(context.CreatedSite.RootWeb);
                }
                catch (Exception ex)
                {
                    LogHelper.LogMessage(global::ResourceStrings.ResourceManager.GetString("AllowCreateSelfServiceSite"), new object[] { context.CreatedSite.Url, ex });
                }

                // The license action is performed last, so any exception escaping the steps above
                // means it is not performed, although the site may already exist.
                PerformLicenseAction(actionDetails);

                return pathSite;
            }
            catch (Exception exception)
            {
                // The failure is logged with the requested URL, then wrapped so the WCF client
                // receives the exception detail and message.
                LogHelper.LogMessage(global::ResourceStrings.ResourceManager.GetString("CreateSiteCallFailed"), new object[] { siteUrl, exception });
                throw new FaultException<ExceptionDetail>(new ExceptionDetail(exception), exception.Message);
            }
            finally
            {
                // The created site is disposed on success and failure alike; the returned URL was
                // already copied out.
                if (context.CreatedSite != null) context.CreatedSite.Dispose();
            }
        }

        /// <summary>
        /// NotAllowed means this operation does not impersonate the caller, so the worker runs
        /// under the service's own identity.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.NotAllowed)]
        public CreateWebResponse CreateWeb(CreateWebRequest request)
        {
            try
            {
                // The request goes to ExecuteCreateWeb through a ThreadHelper, and the result is
                // read from Output only after waiting and calling ThrowException.
                ThreadHelper thread = new ThreadHelper(new CreateWebDelegate(ExecuteCreateWeb), new object[] { request });
                thread.Start();
                thread.WaitForThread();
                thread.ThrowException();

                // The as cast yields null rather than throwing if Output is not a
                // CreateWebResponse.
                return thread.Output as CreateWebResponse;
            }
            catch (Exception exception)
            {
                // When the request carries a source web, its URL, title, language, template and
                // permission flags are logged to help trace the failure; without one only a short
                // message is written.
                TSPWeb sourceWeb = request.Web;
                if (sourceWeb == null)
                    LogHelper.LogMessage(global::ResourceStrings.ResourceManager.GetString("CreateWebCallFailedWithDescription"), new object[0]);
                else
                {
                    LogHelper.LogMessage(global::ResourceStrings.ResourceManager.GetString("CreateWebCallFailedWithMetadata"), new object[] { request.Web.Url ?? string.Empty, exception });

                    LogHelper.LogMessage(global::ResourceStrings.ResourceManager.GetString("CreateWebCallWebMetadata"), new object[] {
                        sourceWeb.Title ?? string.Empty,
                        sourceWeb.Description ?? string.Empty,
                        sourceWeb.Language,
                        request.WebTemplate ?? string.Empty,
                        sourceWeb.HasUniqueRoleAssignments,
                        sourceWeb.HasUniqueRoleDefinitions,
                        request.SharedNavigation });
                }

                // The original exception is wrapped whether or not it came from the worker, so the
                // client always sees a fault.
                throw new FaultException<ExceptionDetail>(new ExceptionDetail(exception), exception.Message);
            }
        }

        /// <summary>
        /// Builds the new web described by the request, returning its URL and the template name
        /// recorded by the creation step.
        /// </summary>
        private static CreateWebResponse ExecuteCreateWeb(CreateWebRequest request)
        {
            CreateWebContext context = new CreateWebContext();
            context.Request = request;

            // The source web is checked before license validation because every later step reads
            // it.
            if (context.Request.Web == null)
                throw new ArgumentNullException("sourceWeb", "sourceWeb is empty");

            LicenseActionDetails actionDetails = context.Request.ActionDetails;
            ValidateLicenseAction(actionDetails);

            context.SourceWeb = context.Request.Web;
            TSPWeb sourceWeb = context.SourceWeb;

            LogHelper.LogLevelMessage(LogLevel.Normal, global::ResourceStrings.ResourceManager.GetString("CreateWebCallForWeb"), new object[] { sourceWeb.Title ?? string.Empty, sourceWeb.Description ?? string.Empty, sourceWeb.Language,
                request.WebTemplate ?? string.Empty, sourceWeb.HasUniqueRoleAssignments, sourceWeb.HasUniqueRoleDefinitions, request.SharedNavigation, sourceWeb.Url });

            // Both outputs are cleared before Create runs; the response below reads
            // CreatedWeb.Url, so a Create that leaves CreatedWeb null causes a
            // NullReferenceException.
            context.CreatedWeb = null;
            context.WebTemplateName = null;
            // Create runs as a parameterless delegate under elevated privileges, taking its
            // request from the context object.
            SPSecurity.RunWithElevatedPrivileges(context.Create);

            // Only the new URL and template name are returned to the caller, not the SharePoint
            // object.
            CreateWebResponse response = new CreateWebResponse 
                { 
                    Web = new TSPWeb
                        { 
                            Url = context.CreatedWeb.Url,
                            WebTemplate = context.WebTemplateName
                        } 
                };

            // The license action is performed after the response is built, so it happens only once
            // the web exists.
            PerformLicenseAction(context.Request.ActionDetails);
            return response;
        }

        /// <summary>
        /// Deletes the site collection at the given URL.
        /// </summary>
        /// <param name="url">URL of the site collection.</param>
        /// <returns>True for success, False for Failure.</returns>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public bool DeleteSiteCollection(string url)
        {
            try
            {
                Uri uri = new Uri(url);
                // A URL that no web application serves is rejected with an ArgumentException,
                // which becomes a fault below.
                if (SPWebApplication.Lookup(uri) == null)
                    throw new ArgumentException();
                // SPSiteAdministration is disposed by the using block right after Delete, whether
                // or not Delete succeeds.
                using (SPSiteAdministration site = new SPSiteAdministration(uri.ToString()))
                    site.Delete();
            }
            catch (Exception exception)
            {
                LogHelper.LogMessage(global::ResourceStrings.ResourceManager.GetString("DeleteSiteCallFailed"), new object[] { url, exception });
                throw new FaultException<ExceptionDetail>(new ExceptionDetail(exception), exception.Message);
            }

            // Failures are thrown as faults, so this method returns true or throws; it never
            // returns false.
            return true;
        }

        /// <summary>
        /// Deletes the web at the given URL.
        /// </summary>
        /// <param name="url">URL for opening the web.</param>
        /// <returns>True for success, False for Failure.</returns>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public bool DeleteSite(string url)
        {
            SPWeb dest = null;
            try
            {
                // Deletes the web opened from the URL; the web and its site are released in the
                // finally block on every path.
                dest = SharePointHelper.OpenWeb(url);
                dest.Delete();
            }
            catch (Exception exception)
            {
                LogHelper.LogMessage(global::ResourceStrings.ResourceManager.GetString("DeleteSiteCallFailed"), new object[] { url, exception });
                throw new FaultException<ExceptionDetail>(new ExceptionDetail(exception), exception.Message);
            }
            finally
            {
                SharePointHelper.DisposeWebAndSite(dest);
            }

            return true;
        }

        #endregion


        #region List Template Operations

        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public Guid CreateListFromListTemplate(string siteUrl, string title, string templateName)
        {
            try
            {
                // List creation runs in AddListFromTemplate through a ThreadHelper, with the three
                // arguments passed in order.
                ThreadHelper thread = new ThreadHelper(new CreateListDelegate(AddListFromTemplate), new object[] { siteUrl, title, templateName });
                thread.Start();
                thread.WaitForThread();
                thread.ThrowException();

                // Unboxing to Guid throws if Output is null or not a Guid, and that exception is
                // turned into a fault below.
                return (Guid)thread.Output;
            }
            catch (Exception ex)
            {
                LogHelper.LogMessage(global::ResourceStrings.ResourceManager.GetString("ListCreationFailed"), new object[] { ex });
                throw new FaultException<ExceptionDetail>(new ExceptionDetail(ex), ex.Message);
            }
        }

        private static Guid AddListFromTemplate(string siteUrl, string title, string templateName)
        {
            SPWeb web = null;
            try
            {
                web = SharePointHelper.OpenWeb(siteUrl);
                // Only the custom list templates of the web's site collection are searched, not
                // the built-in ones.
                foreach (SPListTemplate listTemplate in web.Site.GetCustomListTemplates(web))
                {
                    // Names match case-insensitively with the invariant culture, so "MyTemplate"
                    // matches "mytemplate".
                    if (string.Compare(listTemplate.Name, templateName, true, System.Globalization.CultureInfo.InvariantCulture) != 0)
                        continue;

                    // The first matching template is used; the list gets an empty description.
                    return web.Lists.Add(title, string.Empty, listTemplate);
                }

                // No matching template returns Guid.Empty instead of throwing, so callers must
                // check for it.
                return Guid.Empty;
            }
            finally
            {
                // Runs after either return, so the opened web and site are always released.
                SharePointHelper.DisposeWebAndSite(web);
            }
        }

        #endregion


        #region List Properties

        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public bool UpdateListProperties(string xml)
        {
            try
            {
                // The XML is processed in ApplyListProperties through a ThreadHelper.
                ThreadHelper thread = new ThreadHelper(new StringPredicate(ApplyListProperties), new object[] { xml });
                bool result = thread.Start();
                thread.WaitForThread();
                thread.ThrowException();

                // A non-bool Output is reported as false instead of failing.
                if (thread.Output is bool) return (bool)thread.Output;
                else return false;
            }
            catch (Exception ex)
            {
                LogHelper.LogMessage(global::ResourceStrings.ResourceManager.GetString("ListPropertiesUpdateFailed"), new object[] { ex });
                throw new FaultException<ExceptionDetail>(new ExceptionDetail(ex), ex.Message);
            }
        }

        /// <summary>
        /// The specified xml contains an document element with SiteUrl and ListId attributes.
        /// Every sub element should contain Name and Value attributes. Values which are empty, will be skipped.
        /// Using Reflection, this method looks for relevant properties in the referenced list in the referenced source.
        /// If found and providing the referenced types match, each respective property is assigned with its respective value.
        /// </summary>
        private static bool ApplyListProperties(string xml)
        {
            XmlDocument document = new XmlDocument();
            // A null XmlResolver stops the parser from resolving external entities or DTDs
            // referenced by the input.
            document.XmlResolver = null;
            string siteUrl;
            string _listId;
            Guid listId;

            try
            {
                // Null or empty input is rejected before parsing and goes through the same
                // log-and-rethrow path as malformed XML.
                if (string.IsNullOrEmpty(xml))
                    throw new Exception(global::ResourceStrings.ResourceManager.GetString("ListRequiresAnXmlWhichIsNonEmpty"));

                document.LoadXml(xml);
                // A missing SiteUrl or ListId attribute makes the indexer return null, so the
                // Value access throws; a ListId that is not a valid GUID makes the Guid
                // constructor throw.
                siteUrl = document.DocumentElement.Attributes["SiteUrl"].Value;
                _listId = document.DocumentElement.Attributes["ListId"].Value;
                listId = new Guid(_listId);

                LogHelper.LogMessage(global::ResourceStrings.ResourceManager.GetString("ListWillAttemptToUpdateProperties"), new object[] { siteUrl, _listId });
            }
            catch (Exception ex)
            {
                LogHelper.LogMessage(global::ResourceStrings.ResourceManager.GetString("ListPropertiesXmlParseFailed"), new object[] { xml ?? "", ex });
                // Parse errors are logged with the raw XML, then rethrown unchanged for the caller
                // to wrap.
                throw;
            }

            SPWeb web = null;
            try
            {
                web = SharePointHelper.OpenWeb(siteUrl);
                SPList list = web.Lists[listId];
                PropertyDescriptorCollection propertyCollection = TypeDescriptor.GetProperties(list);
                // GetElementsByTagName searches the whole document at any depth, so every element
                // named Property is processed, not only direct children.
                XmlNodeList propertyNodes = document.GetElementsByTagName("Property");
                StringBuilder updatedText = new StringBuilder();

                foreach (XmlElement element in propertyNodes)
                {
                    string stringValue;

                    try
                    {
                        // A missing Value or Name attribute throws here; the per-element catch
                        // logs it and moves on to the next element.
                        stringValue = element.Attributes["Value"].Value;
                        string propertyName = element.Attributes["Name"].Value;

                        // An empty name or value skips the element, so a property cannot be set to
                        // an empty string this way.
                        if (string.IsNullOrEmpty(propertyName) || string.IsNullOrEmpty(stringValue))
                        {
                            LogHelper.LogMessage(global::ResourceStrings.ResourceManager.GetString("ListLookForValueOrName"), new object[0]);
                            continue;
                        }

                        object realValue = stringValue;
                        // The name must match a list property exactly as TypeDescriptor reports
                        // it; unknown or read-only properties are skipped silently.
                        PropertyDescriptor property = propertyCollection[propertyName];
                        if (property == null || property.IsReadOnly)
                            continue;

                        // For lists that are not document libraries, Hidden and
                        // NavigateForFormsPages are never applied.
                        if (list.BaseType != SPBaseType.DocumentLibrary)
                        {
                            if (property.Name == "Hidden")
                                continue;
                            if (property.Name == "NavigateForFormsPages")
                                continue;
                        }

                        // OnQuickLaunch is skipped when the web's template ID equals 2, since
                        // that template has no quick launch; on any other template it is applied.
                        if (web.WebTemplateId == 2)
                        {
                            if (property.Name == "OnQuickLaunch")
                                continue;
                        }

                        // ServerTemplateCanCreateFolders is applied only when the list's current
                        // value is true.
                        if (propertyName == "ServerTemplateCanCreateFolders")
                            if (list.ServerTemplateCanCreateFolders == false)
                                continue;

                        // Only bool, int, string and, on document libraries, DraftVisibilityType
                        // values are converted; any other property type is logged and skipped.
                        if (property.PropertyType == typeof(bool))
                        {
                            // bool.Parse ignores case, so "True" and "true" both give true; other
                            // text throws and is logged by the per-element catch.
                            realValue = bool.Parse(stringValue);
                        }
                        else if (property.PropertyType == typeof(int))
                        {
                            realValue = int.Parse(stringValue);
                        }
                        else if (property.PropertyType == typeof(string))
                        {
                            // String values go through ReplaceListPlaceholders with the list
                            // before they are compared or assigned.
                            realValue = SharePointHelper.ReplaceListPlaceholders(realValue.ToString(), list);
                        }
                        else if (property.PropertyType == typeof(DraftVisibilityType) && list.BaseType == SPBaseType.DocumentLibrary)
                        {
                            realValue = (int)Enum.Parse(typeof(DraftVisibilityType), stringValue, true);
                        }
                        else
                        {
                            LogHelper.LogMessage(string.Format(global::ResourceStrings.ResourceManager.GetString("PropertyNameSkippedTypeFoo"), propertyName, property.PropertyType), new object[0]);
                            continue;
                        }

                        object realPreviousValue = property.GetValue(list);
                        // A value is written and recorded only when it differs from the current
                        // one; for example a current value of true and input "True" leaves the
                        // property untouched and unlogged.
                        if (realPreviousValue == null || !realPreviousValue.Equals(realValue))
                        {
                            updatedText.AppendFormat(global::ResourceStrings.ResourceManager.GetString("PropertyFooToValueBar"), propertyName, stringValue);
                            property.SetValue(list, realValue);
                        }
                    }
                    catch (Exception ex)
                    {
                        LogHelper.LogMessage(global::ResourceStrings.ResourceManager.GetString("ListFooTypeBarFailedToSetProperty"), new object[] { list.Title, list.BaseTemplate.ToString(), ex });
                    }
                }

                // All changes made are logged as one message; nothing is logged when no property
                // changed.
                if (updatedText.Length > 0)
                    LogHelper.LogMessage(updatedText.ToString(), new object[0]);

                // Update is called even when no property changed.
                list.Update();
                return true;
            }
            catch (SPException duplicateColumnName)
            {
                // Any SPException makes the method return false; only this one error code is
                // logged.
                if (duplicateColumnName.ErrorCode == -2130575342)
                    LogHelper.LogMessage(global::ResourceStrings.ResourceManager.GetString("ListUpdateFailedEncounteredDuplicateColumns"), new object[] { duplicateColumnName });
                return false;
            }
            catch (Exception ex)
            {
                LogHelper.LogMessage(global::ResourceStrings.ResourceManager.GetString("ListUpdateFailed"), new object[] { ex });
                // Any other failure, including a missing list, is logged and rethrown for the
                // calling operation to wrap.
                throw;
            }
            finally
            {
                SharePointHelper.DisposeWebAndSite(web);
            }
        }

        #endregion

        #region Moderator Operations

        /// <summary>
        /// Approves an item if deemed fit by the moderator.
        /// </summary>
        /// <param name="webUrl">Url for opening the web.</param>
        /// <param name="listId">The id of the list.</param>
        /// <param name="itemId">The Id of the item to approved.</param>
        /// <param name="publish">Whether to publish. If false will decline the item..</param>
        /// <param name="moderationStatus">The status of the moderation (approve,denied,etc.).</param>
        /// <param name="moderationComments">Comments for the moderation.</param>
        /// <returns>String describing the output, success and current status.</returns>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public string ModerateItem(string webUrl, Guid listId, int itemId, bool publish, TSPModerationStatusType moderationStatus, string moderationComments)
        {
            SPWeb web = null;
            try
            {
                LogHelper.LogMessage(global::ResourceStrings.ResourceManager.GetString("ApprovingTheItemBarAccordingToTheModerationStatus"), new object[] { webUrl, listId, itemId, publish, moderationComments });

                // Zero and negative item IDs are rejected before the web is opened.
                if (itemId <= 0)
                    throw new DeployerException(global::ResourceStrings.ResourceManager.GetString("ItemIdIsBelowZeroFoo"), new object[] { itemId });

                web = SharePointHelper.OpenWeb(webUrl);
                // A list that is not found is reported with a DeployerException naming the list
                // ID, which becomes a fault below.
                SPList list = web.Lists.GetList(listId, false, false);
                if (list == null)
                    throw new DeployerException(global::ResourceStrings.ResourceManager.GetString("ListWasNotFoundFoo"), new object[] { listId });

                // The item is fetched through the elevated helper and its moderation is set by
                // SetItemModeration, whose string result is returned to the client.
                SPListItem listLocalItem = SharePointHelper.GetListItemElevated(list, itemId);

                return SetItemModeration(listLocalItem, publish, moderationStatus, moderationComments, null, null);
            }
            catch (Exception ex)
            {
                LogHelper.LogMessage(global::ResourceStrings.ResourceManager.GetString("ModeratingContentCallFailed"), new object[] { ex });
                throw new FaultException<ExceptionDetail>(new ExceptionDetail(ex), ex.Message);
            }
            finally
            {
                // The web and its site are released whether moderation succeeds or throws.
                SharePointHelper.DisposeWebAndSite(web);
            }
        }

        #endregion
    }
}
