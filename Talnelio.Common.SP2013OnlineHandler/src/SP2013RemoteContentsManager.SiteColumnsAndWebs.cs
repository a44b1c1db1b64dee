/*
 * Works out which site columns a target SharePoint Online web still needs, and creates subwebs
 * under a parent web. GetSiteColumnsToAdd walks from the target web up through its parents for
 * each incoming column. It renames columns whose name clashes with an existing field of another
 * type or title, and records each rename in the shared _renamedColumns list. GetRenamedColumnsInfo
 * later returns that list, so it reflects only the most recent GetSiteColumnsToAdd call. CreateWeb
 * runs ConcreteCreateWeb on a helper thread, which can switch on publishing features by reading
 * form tokens from ManageFeatures.aspx and posting them back. Smaller helpers upload list item
 * attachments, cache web metadata as JSON, and copy add-version responses back onto items.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.DirectoryServices;
using System.IO;
using System.Linq;
using System.Net;
using System.ServiceModel;
using System.Text;
using System.Web;
using System.Web.Script.Serialization;
using System.Xml;
using HtmlAgilityPack;
using Microsoft.Online.SharePoint.TenantAdministration;
using Microsoft.Practices.EnterpriseLibrary.Caching;
using Microsoft.SharePoint.Client;
using Microsoft.SharePoint.Client.Taxonomy;
using Newtonsoft.Json;
using RestSharp;
using Talnelio.Common;
using Talnelio.Common.Branding;
using Talnelio.Common.Net3;
using Talnelio.Common.OnlineCommonUtils;
using Talnelio.Common.PnPCoreHandler;
using Talnelio.Common.SPOMigration.ServiceAndDataContract;
using Talnelio.Common.SPS2003Handler;
using Talnelio.Common.SPS2007Handler;
using Talnelio.Common.SPS2007Handler.ContentTypes;
using Talnelio.Common.SPWebServicesHelper;
using Talnelio.Common.Threading;
using Talnelio.DE2.BusinessLogic;
using Talnelio.O365.SandboxedContracts;
using Talnelio.O365ActiveDirectory.ServiceAndDataContract;
using Talnelio.SP2013Online.Utils;
using CalneNia;
using Utils = Talnelio.Common.Utils;
using ListItem = Microsoft.SharePoint.Client.ListItem;
using ListItemCollection = Talnelio.Common.SPS2003Handler.ListItemCollection;
using Microsoft.Practices.EnterpriseLibrary.Caching.Expirations;
using Microsoft.SharePoint.Client.Publishing;

namespace Talnelio.Common.SP2013OnlineHandler
{
    public partial class SP2013RemoteContentsManager : SPSContentsManager, ISPRemoteContentsManager
    {
        /// <summary>
        /// Checks the given web first and then each ancestor in turn, by calling itself with the
        /// parent web. A level counts only when the field found there has a Title exactly equal to
        /// fieldName; a match by internal name with a different title sends the search one level
        /// up. The recursion stops when loading or opening the parent throws. Any other exception
        /// at any level is logged and ends the whole search with false.
        /// </summary>
        public bool CheckFieldNameExistsInCurrentAndParentSite(ClientContext clientContext,Web web, string fieldName)
        {
            try
            {
                if (web.Fields.Contains(fieldName))
                {
                    var field = web.Fields.GetByInternalNameOrTitle(fieldName);

                    clientContext.Load(field, fld => fld.Title);

                    clientContext.ExecuteQueryWithIncrementalRetry();

                    // Ordinal, case-sensitive comparison, so a field titled "status" does not
                    // match a fieldName of "Status".
                    if (field.Title.Equals(fieldName))
                    {
                        Logging.LogWriteLine(LogLevel.Debug,"Field '{0}' found in web '{1}'", fieldName, web.Url);
                        return true;
                    }
                }

                
                    // Attempt to get the parent web
                    try
                    {
                        // Only ParentWeb.Id is loaded. OpenWebById returns a fresh Web object for
                        // the parent, and the recursive call loads what it needs from it.
                        clientContext.Load(web, wo => wo.ParentWeb.Id);
                        clientContext.ExecuteQueryWithIncrementalRetry();
                        web = clientContext.Site.OpenWebById(web.ParentWeb.Id);
                        
                    }
                    catch
                    {
                        web = null;
                    }
                if (web != null)
                {
                    
                    return CheckFieldNameExistsInCurrentAndParentSite(clientContext, web, fieldName);
                }

            }
            catch (Exception exc)
            {
                if (web != null)
                {
                    Logging.LogWriteLine("Failed to check if field '{0}' exists in web '{1}'", fieldName, web.Url, exc);
                }
                else
                {
                    Logging.LogWriteLine("Failed to check if field '{0}' exists in web", fieldName, exc);
                }
            }

            // Reached when no level has a field whose title matches, or after a logged failure.
            return false;
        }


        /// <summary>
        /// Returns the subset of siteColumns that the target web and its ancestors lack, or that
        /// had to be renamed. The SPFieldData objects are changed in place: a renamed column gets a
        /// new Title, InternalName and SchemaXml, and the same objects appear in the returned
        /// array. Any failure, including bad input, is logged and rethrown as a
        /// FaultException&lt;ExceptionDetail&gt;.
        /// </summary>
        public SPFieldData[] GetSiteColumnsToAdd(string siteUrl, SPFieldData[] siteColumns)
        {
            Web web = null;
            ClientContext clientContext = null;

            try
            {
                // This throws inside the try, so callers receive it wrapped in the FaultException
                // below rather than as an ArgumentOutOfRangeException.
                if (string.IsNullOrEmpty(siteUrl))
                {
                    throw new ArgumentOutOfRangeException("siteUrl");
                }

                clientContext = Admin.GetAuthenticatedClientContext(siteUrl);

                if (clientContext.Web == null)
                {
                    throw new InvalidOperationException(string.Format("Web '{0}' was not found", siteUrl));
                }

                web = clientContext.Web;

                var siteColsToAdd = new List<SPFieldData>();
                // Reset on every call. GetRenamedColumnsInfo and CheckColumnExist read this list,
                // so renames from earlier calls are forgotten here.
                _renamedColumns = new List<RenamedSiteCol>();
                var parentWebId = Guid.Empty;
                // Maps each visited web to its parent's Id, so ParentWeb.Id is loaded from the
                // server once per web instead of once per column. Lookups below search the keys by
                // Id instead of using the dictionary lookup. This way a separately opened Web
                // object for the same site is still found.
                var webAndParentsCache = new Dictionary<Web, Guid>(); //Performance optimization
                
                //Load the parent web ID
                try
                {
                    // Id is loaded together with the parent Id because the cache lookups compare
                    // web Ids. If this throws, Guid.Empty is stored, which stops every column's
                    // walk after the target web.
                    clientContext.Load(web, webo => webo.Id, webo => webo.ParentWeb.Id);
                    clientContext.ExecuteQueryWithIncrementalRetry();
                    parentWebId = web.ParentWeb.Id;
                }
                catch
                {
                    parentWebId = Guid.Empty;
                }
                webAndParentsCache.Add(web, parentWebId);

                
                foreach (SPFieldData spFieldData in siteColumns)
                {
                    var renamedCol = new RenamedSiteCol();
                    
                    // Each column starts its walk again at the target web. The parent Ids come
                    // from the cache after the first column.
                    var currentWeb = web;
                    var webIdToCheck = currentWeb.Id;
                    var found = false;
                    parentWebId = Guid.Empty;

                    // The do-while visits the current web at least once. It then climbs while a
                    // non-empty parent Id can be opened.
                    do
                    {
                        //If cache doesn't contain web, add it                        
                        if (!webAndParentsCache.Keys.Any(s=>s.Id==webIdToCheck))
                        {
                            //Load the parent web ID
                            try
                            {
                                // This runs for parent webs opened by OpenWebById that no earlier
                                // column has visited yet.
                                clientContext.Load(currentWeb, webo => webo.Id, webo => webo.ParentWeb.Id);
                                clientContext.ExecuteQueryWithIncrementalRetry();
                                parentWebId = currentWeb.ParentWeb.Id;
                            }
                            catch
                            {
                                parentWebId = Guid.Empty;
                            }
                            webAndParentsCache.Add(currentWeb, parentWebId);
                        }
                        else
                        {
                            // Reuses the parent Id that an earlier column stored for a web with
                            // the same Id.
                            parentWebId = webAndParentsCache[webAndParentsCache.Keys.First(s => s.Id == webIdToCheck)];
                        }

                        //Perform row logic in the current web and all underlying
                        if (currentWeb.Fields.ContainsInCache(spFieldData.InternalName, parentWebId))
                        {
                            Microsoft.SharePoint.Client.Field colLockedInNewSite;
                            try
                            {
                                // If building the internal-name-or-title lookup throws, the code
                                // falls back to a lookup by title using the same name.
                                colLockedInNewSite = currentWeb.Fields.GetByInternalNameOrTitle(spFieldData.InternalName);
                            }
                            catch
                            {
                                colLockedInNewSite = currentWeb.Fields.GetByTitle(spFieldData.InternalName);
                            }
                            var xdoc = new XmlDocument();
                            // SchemaXml must be well-formed and its root element must carry a Type
                            // attribute. Otherwise the exception reaches the outer catch and
                            // aborts the call for all columns.
                            xdoc.LoadXml(spFieldData.SchemaXml);
                            clientContext.Load(colLockedInNewSite);
                            clientContext.ExecuteQueryWithIncrementalRetry();

                            // The column counts as present only if both type and title match. For
                            // example, an existing Choice field titled "Status" matches an
                            // incoming Choice "Status", so the column is skipped. An incoming Text
                            // "Status" falls through to the rename branch instead.
                            if (colLockedInNewSite.TypeAsString.Equals(xdoc.DocumentElement.Attributes["Type"].Value) && colLockedInNewSite.Title.Equals(spFieldData.Title))
                            {
                                found = true;
                                break;
                            }
                            else
                            {
                                //if we added it already earlier, or found it, we don't need to add it again
                                foreach (var s in _renamedColumns)
                                {
                                    // An earlier rename with the same old name and the same type
                                    // sets found. That flag only keeps the column out of the
                                    // result; the rename steps below still run for this column.
                                    if (s.OldName.Equals(spFieldData.InternalName) &&
                                        colLockedInNewSite.TypeAsString.Equals(s.DataType))
                                    {
                                        found = true;
                                        break;
                                    }
                                }

                                renamedCol.OldName = spFieldData.InternalName;
                                // Only a title clash gets a numeric suffix. When the titles
                                // already differ, the incoming title is kept and becomes the new
                                // internal name below.
                                if (colLockedInNewSite.Title.Equals(spFieldData.Title))
                                {
                                    // The suffix is appended to the title built so far. For
                                    // example, "Status" becomes "Status1", then "Status12" if the
                                    // loop runs again. The loop continues while CheckColumnExist
                                    // reports the new title among earlier new names.
                                    var namePostFix = 0;
                                    var isValid = true;
                                    while (isValid)
                                    {
                                        namePostFix++;
                                        spFieldData.Title = spFieldData.Title + namePostFix;
                                        // CheckColumnExist looks only at the NewName values
                                        // recorded in _renamedColumns. It does not look at the
                                        // fields present on the web.
                                        isValid = CheckColumnExist(spFieldData.Title);
                                    }
                                }
                                renamedCol.NewName = spFieldData.Title;
                                // DataType is the incoming column's type string. Later columns
                                // compare it against an existing field's TypeAsString at the
                                // rename-history check above.
                                renamedCol.DataType = spFieldData.TypeAsString;
                                _renamedColumns.Add(renamedCol);


                                // The root element must have a Name attribute, or a
                                // NullReferenceException aborts the call. StaticName and
                                // DisplayName are updated only when present.
                                xdoc.DocumentElement.Attributes["Name"].Value = spFieldData.Title;
                                if (xdoc.DocumentElement.Attributes["StaticName"] != null)
                                {
                                    xdoc.DocumentElement.Attributes["StaticName"].Value = spFieldData.Title;
                                }
                                if (xdoc.DocumentElement.Attributes["DisplayName"] != null)
                                {
                                    xdoc.DocumentElement.Attributes["DisplayName"].Value = spFieldData.Title;
                                }
                                // Because the internal name changes here, the parent levels
                                // visited later in this walk look up the new name, not the
                                // original one.
                                spFieldData.InternalName = spFieldData.Title;

                                spFieldData.SchemaXml = xdoc.InnerXml;
                            }
                        }

                        //Open the parent web
                        try
                        {
                            // An empty parent Id sets currentWeb to null and ends the walk.
                            // webIdToCheck follows the parent so that the cache lookup at the top
                            // of the loop finds it.
                            currentWeb = parentWebId == Guid.Empty ? null : clientContext.Site.OpenWebById(parentWebId);
                            webIdToCheck = parentWebId;
                        }
                        catch
                        {
                            currentWeb = null;
                        }
                    }
                    while (currentWeb != null);

                    //If the required site column existed at the current web or one of its parents then it  don't need to add it. Skip it.
                    // That's what the found flag does
                    if (!found)
                    {
                        // The added object may be the renamed version, with its updated Title,
                        // InternalName and SchemaXml.
                        siteColsToAdd.Add(spFieldData);
                    }

                    
                    
                }

                return siteColsToAdd.ToArray();
            }
            catch (Exception exc)
            {
                Logging.LogWriteLine("Could not get Site Columns to add to Site '{0}'", siteUrl, exc);
                // The original exception is kept inside ExceptionDetail, and its message becomes
                // the fault reason.
                throw new FaultException<ExceptionDetail>(new ExceptionDetail(exc), exc.Message);
            }
            
        }

        /// <summary>
        /// Linear, case-sensitive search over the new names recorded during the current
        /// GetSiteColumnsToAdd call.
        /// </summary>
        private bool CheckColumnExist(string columnName)
        {
            foreach (var value in _renamedColumns)
            {
                if (value.NewName.Equals(columnName))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Returns a snapshot array of the renames from the last GetSiteColumnsToAdd call. Before
        /// any call it returns an empty array, not null.
        /// </summary>
        public RenamedSiteCol[] GetRenamedColumnsInfo()
        {
            if (_renamedColumns != null)
            {
                return _renamedColumns.ToArray();
            }

            return new RenamedSiteCol[0];
        }

        /// <summary>
        /// Runs ConcreteCreateWeb on a ThreadHelper and waits for it before reading Output. An
        /// Output of another type yields null through the as cast. Every failure is logged with the
        /// request's web details and rethrown as an SPRemoteHandlerException.
        /// </summary>
        public CreateWebResponse CreateWeb(CreateWebRequest request)
        {
            try
            {
                
                var createThread =
                new ThreadHelper(new ConcreteCreateWebDelegate(ConcreteCreateWeb),new object[] {request});
                createThread.Start();
                createThread.WaitForThread();
                createThread.ThrowException();

                return createThread.Output as CreateWebResponse;
            }
            catch (Exception exc)
            {

                // A null request.Web gets only a short log line here; ConcreteCreateWeb throws
                // ArgumentNullException in that case.
                if (request.Web == null)
                {
                    Log.WriteLine("SPRemoteHandler", "Invalid TSPWeb was specified in the request");
                }
                else
                {
                    var currentWeb = request.Web;
                    Log.WriteLine("SPRemoteHandler", "Failed to create Web '{0}'", request.Web.Url ?? "<NULL>",
                                  exc);

                    Log.WriteLine("SPRemoteHandler",
                                  "Web Details - Title: '{0}' - Description: '{1}' - LCID: '{2}' - WebTemplate: '{3}' - UseUniquePermissions: '{4}' - useUniqueRoleDefinitions: '{5}' - inheritNavigationBar '{6}' ",
                                  currentWeb.Title ?? "<NULL>",
                                  currentWeb.Description ?? "<NULL>", currentWeb.Language, request.WebTemplate ?? "<NULL>",
                                  currentWeb.HasUniqueRoleAssignments,
                                  currentWeb.HasUniqueRoleDefinitions, request.SharedNavigation);

                    // A failure with this exact message text is rethrown with a clearer message.
                    // Any other failure falls through and is rethrown with its own message.
                    if (exc.Message.Contains("File or arguments not valid for site template 'visprus#0'"))
                    {
                        Log.WriteLine("SPRemoteHandler", "Visio Process Repository in not a valid site template for this sharepoint version.");
                        throw new SPRemoteHandlerException(exc, "Visio Process Repository is not a valid site template for this sharepoint version.");
                    }
                   
                }

                throw new SPRemoteHandlerException(exc, exc.Message);
            }
        }

        /// <summary>
        /// The steps run in this order: validate the request, clear the cached property bag, derive
        /// the parent URL and leaf name, optionally switch on a feature at site collection level,
        /// and create the web through CSOM. It then optionally switches on a feature on the new
        /// web, breaks role-definition inheritance, copies one property-bag entry, and marks the
        /// licence action complete. Failures while switching features on are only logged; any other
        /// failure propagates to CreateWeb.
        /// </summary>
        private static CreateWebResponse ConcreteCreateWeb(CreateWebRequest request)
        {
            #region Parameters  validations
            if (request.Web == null)
            {
                throw new ArgumentNullException("request", "Invalid SPWeb was specified in Create Web Request");
            }

            CheckIfActionCanBePerformed(request.ActionDetails);

            #endregion

            var currentWeb = request.Web;

            // Placeholder {7} is the target URL, which is passed last.
            Log.WriteLine(LogLevel.Debug, "SPRemoteHandler",
                              "Trying to create Web '{7}' with the following parameters:\r\nTitle: '{0}' - Description: '{1}' - LCID: '{2}' - WebTemplate: '{3}' - HasUniqueRoleAssignments(UniquePermissions): '{4}' - useUniqueRoleDefinitions: '{5}' - inheritNavigationBar '{6}'",
                              currentWeb.Title ?? "<NULL>",
                              currentWeb.Description ?? "<NULL>",
                              currentWeb.Language, request.WebTemplate ?? "<NULL>", currentWeb.HasUniqueRoleAssignments,
                              currentWeb.HasUniqueRoleDefinitions, request.SharedNavigation, currentWeb.Url);

            DERemoteUtilityInternal.ClearSitePropertyBagCache(request.Web.Url);

            var currentWebUri = new Uri(request.Web.Url);
            var siteCollectionURL = GetSiteCollectionUrl(currentWebUri);

            var parentWebUrl = currentWebUri.ToString().Substring(0, currentWebUri.ToString().LastIndexOf('/'));
            var newWebUrl = Utils.UrlDecode(currentWebUri.Segments[currentWebUri.Segments.Length - 1]);


            var clientContext = Admin.GetAuthenticatedClientContext(parentWebUrl);
            var parentWeb = clientContext.Web;

            #region Activate PublishingInfrastructure
            // WebTemplate must not be null, because StartsWith on null throws here outside any
            // try, and the creation then fails.
            if (request.WebTemplate.StartsWith("ENTERWIKI#") ||
                request.WebTemplate.StartsWith("CMSPUBLISHING#") ||
                request.WebTemplate.StartsWith("SRCHCENTERFAST#") ||
                request.WebTemplate.StartsWith("BLANKINTERNET#") ||
                request.Web.IsPublishingInfraStructureFeatureActivated)
            {
                try
                {
                    string requestDigestValue;
                    string eventTargetValue;
                    string eventValidationValue;
                    string viewStateValue;

                    // GetStatusOfServerPublishingFeature must run first, because the form tokens
                    // it scrapes are the ones posted by ActiveServerPublishingFeature. The POST is
                    // sent only when the page offers to activate the feature.
                    if (!GetStatusOfServerPublishingFeature(siteCollectionURL, "f6924d36-2fa8-4f0b-b16d-06b7250180fa", true, out requestDigestValue, out eventTargetValue, out eventValidationValue, out viewStateValue))
                    {
                        ActiveServerPublishingFeature(siteCollectionURL, true, requestDigestValue, eventTargetValue, eventValidationValue, viewStateValue);
                    }
                }
                catch (Exception exc)
                {
                    Log.WriteLine(LogLevel.Error, "SPRemoteHandler", "Failed activating Publishing Infrastructure feature", exc);
                }
            }
            #endregion

            // UseSamePermissionsAsParentSite is the inverse of HasUniqueRoleAssignments. Role
            // definitions are handled separately after creation.
            var webCreateInfo = new WebCreationInformation
            {
                Description = request.Web.Description,
                Language = (int)request.Web.Language,
                Title = request.Web.Title,
                Url = newWebUrl,
                UseSamePermissionsAsParentSite = !request.Web.HasUniqueRoleAssignments,
                WebTemplate = request.WebTemplate,
            };

            var addWeb = parentWeb.Webs.Add(webCreateInfo);

            clientContext.Load(addWeb, website => website.ServerRelativeUrl, website=> website.Created);
            // 600000 ms gives the creation query up to ten minutes.
            clientContext.RequestTimeout = 600000;
            clientContext.ExecuteQueryWithIncrementalRetry();
            // The context is disposed right after the query; ServerRelativeUrl has already been
            // loaded into addWeb for use below.
            clientContext.Dispose();

            #region Activate SharePoint Server Publishing

            // This second activation targets request.Web.Url at site scope. It runs after
            // creation, so the new web must already exist.
            if (request.Web.IsPublishingActivated)
            {
                try
                {
                    string requestDigestValue;
                    string eventTargetValue;
                    string eventValidationValue;
                    string viewStateValue;

                    if (!GetStatusOfServerPublishingFeature(request.Web.Url, "94c94ca6-b32f-4da9-a9e3-1f3d343d7ecb", false, out requestDigestValue, out eventTargetValue, out eventValidationValue, out viewStateValue))
                    {
                        ActiveServerPublishingFeature(request.Web.Url, false, requestDigestValue, eventTargetValue, eventValidationValue, viewStateValue);
                    }
                }
                catch (Exception exc)
                {
                    Log.WriteLine(LogLevel.Error, "SPRemoteHandler", "Failed activating SharePoint Server Publishing feature", exc);
                }
            }
            #endregion

            var newlyCreatedWebUrl = currentWebUri.GetLeftPart(UriPartial.Authority) + addWeb.ServerRelativeUrl;

            // Inheritance is broken on the URL the server returned, not on the requested one.
            if (currentWeb.HasUniqueRoleDefinitions)
            {
                Log.WriteLine("SPRemoteHandler", "Braking Role Definitions Inheritance");
                DERemoteUtilityInternal.BreakSiteInheritance(newlyCreatedWebUrl, true, true);
            }

            #region Filter Property Bag
            // Only the entry under this single key is copied, and only when the property bag
            // exists and the value is non-null.
            string jsonPropertyBagValue;
            if (currentWeb.PropertyBag != null &&
                currentWeb.PropertyBag.TryGetValue("{E5422543-E047-48AC-A249-ECEFA6562A3F}", out jsonPropertyBagValue))
            {
                Log.WriteLine("SPRemoteHandler", "Updating Property Bag");
                var sourceXml = jsonPropertyBagValue;
                if (sourceXml != null)
                {
                    Log.WriteLine(LogLevel.Debug, "SPRemoteHandler",
                                          "Adding Source Site XML to Property bag\r\n{0}", sourceXml);
                    DERemoteUtilityInternal.SetWebPropertyBagInfo(newlyCreatedWebUrl, "{E5422543-E047-48AC-A249-ECEFA6562A3F}", sourceXml);
                }
            }

            #endregion

            var response = new CreateWebResponse { Web = new TSPWeb { Url = newlyCreatedWebUrl } };

            // Reached only when every earlier step succeeded or was caught, so a failed creation
            // never marks the licence action complete.
            UpdateLicenseActionWasComplete(request.ActionDetails);

            return response;
        }

        /// <summary>
        /// Performing the HTTP reuquest to enable the Publishing feature via the Manage Features Page
        /// </summary>
        /// <param name="siteUrl">SitwUrl</param>
        /// <param name="isSiteCollectionLevel">Enabling at Site Collection Level or Site Level</param>
        /// <param name="requestDigestValue">the Request Digest Value</param>
        /// <param name="eventTargetValue">the Event Target Value</param>
        /// <param name="eventValidationValue">the Event Validation Value</param>
        /// <param name="viewStateValue">the View State Value</param>
        private static void ActiveServerPublishingFeature(string siteUrl, bool isSiteCollectionLevel, string requestDigestValue, string eventTargetValue, string eventValidationValue, string viewStateValue)
        {
            // Submits the ManageFeatures form the way the page's activate button would. The token
            // values are concatenated as given, so callers must pass them already URL-encoded, as
            // GetStatusOfServerPublishingFeature does.
            string postData = String.Empty;
            String manageFeaturesUrl = String.Empty;

            // This checks whether the executing assembly's full name contains the given assembly
            // name. If it does, the "/_layouts/15/" path is used; otherwise the plain "/_layouts/"
            // path is used.
            bool isConsoleRunning = System.Reflection.Assembly.GetExecutingAssembly().FullName.Contains("Talnelio.Common.SP2013OnlineHandler"); 

            if (isConsoleRunning)
            {
                manageFeaturesUrl = siteUrl.TrimEnd(StringSplits.Slash) + "/_layouts/15/ManageFeatures.aspx" + (isSiteCollectionLevel == true ? "?Scope=Site" : String.Empty);
            }
            else
            {
                manageFeaturesUrl = siteUrl.TrimEnd(StringSplits.Slash) + "/_layouts/ManageFeatures.aspx" + (isSiteCollectionLevel == true ? "?Scope=Site" : String.Empty);
            }

            postData = "__EVENTTARGET=" + eventTargetValue + "&__REQUESTDIGEST=" + requestDigestValue + "&__VIEWSTATE=" + viewStateValue + "&__EVENTVALIDATION=" + eventValidationValue;

            var request = (HttpWebRequest)WebRequest.Create(manageFeaturesUrl);

            //enabling the feature by emulating the feature's activation
            request.Method = "POST";
            Admin.PushO365FedAuthCookie(request);
            request.ContentLength = postData.Length;
            request.ContentType = "application/x-www-form-urlencoded";

            var requestBytes = Encoding.UTF8.GetBytes(postData);
            request.GetRequestStream().Write(requestBytes, 0, requestBytes.Length);

            // The response body is ignored. A non-success HTTP status surfaces as a WebException
            // from GetResponse.
            using (var featuresResponse = (HttpWebResponse)request.GetResponse())
            {}
        }

        /// <summary>
        /// Performing the HTTP reuquest to retrieve the status of Publishing Infra, often in use to refresh parameters such as Request Digest
        /// </summary>
        /// <param name="siteUrl">The Site URL</param>
        /// <param name="featureId">The Active Publishing Infra Features ID</param>
        /// <param name="isSiteCollectionLevel">Scope level (true for Site Collection, false for Site)</param>
        /// <param name="requestDigestValue">outputs the Request Digest Value</param>
        /// <param name="eventTargetValue">outputs the Event Target Value</param>
        /// <param name="eventValidationValue">outputs the Event Validation Value</param>
        /// <param name="viewStateValue">outputs the View State Value</param>
        /// <returns>Returns whether the feature is enabled or not</returns>
        private static bool GetStatusOfServerPublishingFeature(string siteUrl, string featureId, bool isSiteCollectionLevel, out string requestDigestValue, out string eventTargetValue, out string eventValidationValue, out string viewStateValue)
        {

            // Reads the ManageFeatures page for the given scope and finds the feature's block by
            // its div id. It returns whether the feature already counts as active, together with
            // the tokens needed to post the form back. Any missing element raises an exception,
            // which ConcreteCreateWeb catches and logs.
            string manageFeaturesUrl = String.Empty;

            bool isConsoleRunning = System.Reflection.Assembly.GetExecutingAssembly().FullName.Contains("Talnelio.Common.SP2013OnlineHandler"); 

            if (isConsoleRunning)
            {
                manageFeaturesUrl = siteUrl.TrimEnd(StringSplits.Slash) + "/_layouts/15/ManageFeatures.aspx" + (isSiteCollectionLevel == true ? "?Scope=Site" : String.Empty);
            }
            else
            {
                manageFeaturesUrl = siteUrl.TrimEnd(StringSplits.Slash) + "/_layouts/ManageFeatures.aspx" + (isSiteCollectionLevel == true ? "?Scope=Site" : String.Empty);
            }

            var request = (HttpWebRequest)WebRequest.Create(manageFeaturesUrl);

            request.Method = "GET";
            Admin.PushO365FedAuthCookie(request);
            
            string pageContent = null;

            //retrieve the feature's status by raw HTML reading
            using (var webResponse = (HttpWebResponse)request.GetResponse())
            using (Stream stream = webResponse.GetResponseStream())
            using (StreamReader streamReader = new StreamReader(stream))
            {
                 pageContent = streamReader.ReadToEnd();
                 stream.Close();
                 streamReader.Close();
                 webResponse.Close();
            }

            var doc = new HtmlDocument();
                               
            doc.LoadHtml(pageContent);
            doc.OptionOutputOriginalCase = true;

            // SelectNodes returns null when no div has this id, which throws here. ChildNodes[1]
            // is the second child node of the div, counting text nodes. Its Name attribute is the
            // postback target and its Value attribute is the button caption.
            var parentLayout = doc.DocumentNode.SelectNodes("//div[@id='" + featureId + "']")[0].ChildNodes[1];

            //Publishing feature's ID
            var publishingLinkName = new System.Text.StringBuilder(parentLayout.Attributes["Name"].Value);
            // Only "$" is encoded, for example "a$b$c" becomes "a%24b%24c".
            publishingLinkName = publishingLinkName.Replace("$", "%24");

            eventTargetValue = publishingLinkName.ToString();

            //Request Digest Parameter
            var requestDigest = new System.Text.StringBuilder(doc.DocumentNode.SelectSingleNode("//div").SelectSingleNode("//input[@id='__REQUESTDIGEST']").Attributes["value"].Value);
            // Only commas, spaces and colons are encoded, for example "a,b c:d" becomes
            // "a%2Cb+c%3Ad".
            requestDigest = requestDigest.Replace(",", "%2C");
            requestDigest = requestDigest.Replace(" ", "+");
            requestDigest = requestDigest.Replace(":", "%3A");

            requestDigestValue = requestDigest.ToString();

            //Event Validation Parameter
            var eventValidation = doc.DocumentNode.SelectSingleNode("//div").SelectSingleNode("//input[@id='__EVENTVALIDATION']");
            // Event validation and view state are fully URL-encoded, unlike the event target and
            // the digest.
            eventValidationValue = HttpUtility.UrlEncode((new System.Text.StringBuilder(eventValidation.Attributes["value"].Value)).ToString());


            //View State Parameter
            var viewState = doc.DocumentNode.SelectSingleNode("//div").SelectSingleNode("//input[@id='__VIEWSTATE']");
            viewStateValue = HttpUtility.UrlEncode((new System.Text.StringBuilder(viewState.Attributes["value"].Value)).ToString());
               
            // The comparison is ordinal and case-sensitive. Only the caption "Activate" counts as
            // inactive; any other caption is reported as active.
            if (parentLayout.Attributes["Value"].Value.Equals("Activate"))
            {
                return false;
            }
            else
            {
                return true;
            }
        }

        private static string GetSiteCollectionUrl(Uri siteUri)
        {
            var siteCollectionUrl = siteUri.Scheme + "://" + siteUri.Authority;

            //Case managed path
            if (siteUri.Segments[1].Contains("sites"))
            {
                for (var i = 0; i < 3; i++)
                {
                    siteCollectionUrl += siteUri.Segments[i];
                }
            }

            return siteCollectionUrl;
        }

        /// <summary>
        /// Loads the item, its list and the list's fields once, then uploads each attachment with
        /// its own query. A failed attachment is logged and the loop moves on to the next one. When
        /// ignoreProblematicAttachments is set, attachments larger than maxFileSize bytes are
        /// skipped. Attachments whose extension, dot included, equals a blocked entry are skipped
        /// too, using a case-sensitive comparison.
        /// </summary>
        private static void AddAttachmentToListItem(MSOList spList, ListItem newItem, IList<ItemAttachment> attachmentCollection, ClientContext clientContext, bool ignoreProblematicAttachments, long maxFileSize, List<string> blockedExtension)
        {
            if (attachmentCollection != null && attachmentCollection.Count > 0)
            {
                clientContext.Load(newItem);
                clientContext.Load(newItem.ParentList);
                clientContext.Load(newItem.ParentList.Fields);
                clientContext.ExecuteQueryWithIncrementalRetry();
                var attachmentNames = new List<string>();
                foreach (var attachment in attachmentCollection)
                {
                    try
                    {
                        if (ignoreProblematicAttachments)
                        {
                            bool isBreakingAttachment = false;

                            var binarySize = attachment.BinaryData.Length;
                            // A size exactly equal to maxFileSize is still uploaded.
                            if (binarySize > maxFileSize)
                            {
                                Log.WriteLine("Skipping attachment '{0}' (Size: {1}b) of item '{1}' due to size.",
                                              attachment.Name, binarySize, newItem.ParentList.ParentWebUrl);
                                continue;
                            }

                            foreach (var blExt in blockedExtension)
                            {
                                if (blExt.Equals(Path.GetExtension(attachment.Name)))
                                {
                                    Log.WriteLine("Skipping attachment '{0}' (Size: {1}b) of item '{1}' due to blocked extension.",
                                              attachment.Name, binarySize, newItem.ParentList.ParentWebUrl);
                                    isBreakingAttachment = true;
                                    break;
                                }

                                if (isBreakingAttachment)
                                {
                                    break;
                                }
                            }

                            if (isBreakingAttachment)
                            {
                                continue;
                            }
                        }        

                        var name = attachment.Name;
                        var fileNameWithoutExt = Path.GetFileNameWithoutExtension(name);
                        var ext = Path.GetExtension(name);
                        var i = 1;
                        // Duplicate names are detected case-insensitively. For example, "a.txt",
                        // "A.TXT" and "a.txt" become "a.txt", "A(1).TXT" and "a(2).txt".
                        while (attachmentNames.Contains(name.ToLower()))
                        {
                            name = String.Format("{0}({1}){2}", fileNameWithoutExt, i++, ext);
                        }

                        // The name is reserved before the upload, so it stays taken even if this
                        // attachment's upload then fails.
                        attachmentNames.Add(name.ToLower());

                        var attachmentFile = new AttachmentCreationInformation();
                        attachmentFile.ContentStream = new MemoryStream(attachment.BinaryData);
                        attachmentFile.FileName = name;

                        newItem.AttachmentFiles.Add(attachmentFile);

                        clientContext.ExecuteQueryWithIncrementalRetry();
                    }
                    catch (Exception exc)
                    {
                        Log.WriteLine(LogLevel.Error, "Failed uploading attachment to the list item '{0}' in list '{1}'", newItem.Id, spList.Name, exc);
                    }
                }
            }
        }

        private bool IsMeetingWorkspaceWeb(string siteUrl)
        {
            return DERemoteUtilityInternal.GetWebMetadata(siteUrl).WebTemplateId == 2;
        }

        internal static SBGetWebMetadaResponse GetWebMetadata(string siteUrl)
        {
            return GetWebMetadata(siteUrl, false);
        }

        /// <summary>
        /// Cached under "&lt;webUrl&gt;_MetaData" as a JSON string. When forced is set, the cached
        /// copy is not read, but the entry is still replaced with freshly fetched data. Any
        /// failure, including a failure to deserialize a cached entry, is logged and returns null.
        /// </summary>
        internal static SBGetWebMetadaResponse GetWebMetadata(string webUrl, bool forced)
        {
            try
            {
                string cacheKey = string.Format("{0}_{1}", webUrl, "MetaData");
                var cacheManager = CacheFactory.GetCacheManager();
                if (!forced && cacheManager.Contains(cacheKey))
                {
                    return JSON.Deserialize<SBGetWebMetadaResponse>(cacheManager.GetData(cacheKey) as string);
                }

                var metadata = O365WebUtils.GetWebMetadata(webUrl);
                var metadataString = JSON.Serialize(metadata);
                // The check repeats here because the forced path can reach it while an old entry
                // is still cached.
                if (cacheManager.Contains(cacheKey))
                {
                    cacheManager.Remove(cacheKey);
                }
                cacheManager.Add(cacheKey, metadataString);
                return metadata;
            }
            catch (Exception exc)
            {
                Log.WriteLine("SPRemoteHandler", "Failed to retrieve the web '{0}' metadata using sandboxed solution.", webUrl, exc);
            }
            return null;
        }

        private static long GetCostFromProperties(ICollection<KeyValuePair<string, object>> propertyNamesAndValues)
        {
            // Each property costs 50, for example 4 properties give 200. A null collection throws.
            return propertyNamesAndValues.Count * 50;
        }
        
        private ListItemCollection AddListItemVersions(ListItemCollection destItems)
        {
            var request = CreateListItemRequest(destItems);


            // The request built from destItems is sent through the AddListItemVersions overload
            // that takes a request. The response is then mapped back onto the same items.
            return CreateResultItemFromResponse(destItems, AddListItemVersions(request));
        }

        /// <summary>
        /// Pairs response entries with destItems by position, so the response must not have more
        /// entries than destItems. The original items are updated in place and collected into a new
        /// list. Only properties found in the response under their original name for the item's
        /// list are overwritten.
        /// </summary>
        private static ListItemCollection CreateResultItemFromResponse(ListItemCollection destItems, AddListItemResponse uploadResponse)
        {
            try
            {
                var res = new ListItemCollection();
                for (int indexInner = 0; indexInner < uploadResponse.ItemVersionsMetadata.Count; indexInner++)
                {
                    var projectedItem = (uploadResponse.ItemVersionsMetadata)[indexInner];
                    var origItem = (destItems)[indexInner];

                    foreach (var prop in origItem.Properties)
                    {
                        var propName = prop.GetOrigName(origItem.List.Guid);
                        object value = null;
                        if (projectedItem.Properties.TryGetValue(propName, out value))
                        {
                            prop.Value = value;
                        }
                    }

                    object itemPath = null;
                    // FileLeafRef, when returned, replaces the item's name.
                    if (projectedItem.Properties.TryGetValue("FileLeafRef", out itemPath))
                    {
                        origItem.Name = itemPath.ToString();
                    }

                    origItem.Version = projectedItem.VersionNumber;
                    origItem.Id = projectedItem.ItemId.ToString();
                    origItem.Url = projectedItem.ItemUrl;
                    origItem.ReCommitProperties = uploadResponse.ReCommitProperties;
                    res.Add(origItem);
                }

                return res;
            }
            catch (Exception)
            {

                // The bare throw keeps the original stack trace.
                throw;
            }
        }
    }
}
