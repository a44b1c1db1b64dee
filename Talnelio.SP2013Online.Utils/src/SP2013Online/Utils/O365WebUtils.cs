/*
 * Talks to SharePoint Online sites in two ways: through CSOM client contexts from
 * Admin.GetAuthenticatedClientContext, and by posting form fields to a helper page under a site
 * collection. A helper call builds a NameValueCollection with a Cmd code and usually a
 * JSON-serialized request under Req. It posts that with WebClientO365, which adds the request
 * timeout and the federated auth cookie, decodes the reply as UTF-8, unwraps it with
 * ReturnResponseString and deserializes it with JSON.DeserializeFromSandboxResponse. Calls that
 * start from a web URL first resolve the site collection URL through GetSiteAndWeb, because
 * GetSandBoxedPageUrl builds the page address from the URL it is given.
 * GetWebIdSiteCollectionSiteUrl caches the web ID and site collection URL per web URL for two
 * hours.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Linq;
using System.Collections.Generic;
using System.Collections.Specialized;
using HtmlAgilityPack;

using Microsoft.SharePoint.Client;

using Microsoft.Practices.EnterpriseLibrary.Caching;
using Microsoft.Practices.EnterpriseLibrary.Caching.Expirations;

using Talnelio.Common;
using Talnelio.O365.SandboxedContracts;

namespace Talnelio.SP2013Online.Utils
{
    /// <summary>
    /// Holds no per-call state besides the static template table and the shared cache, so its
    /// methods have no required call order; each CSOM method creates its own client context.
    /// </summary>
    public class O365WebUtils
    {
        // DO NOT UPDATE WEB TEMPLATE IDs OR REMOVE ITEMS FROM THIS COLLECTION
        // THESE ARE REQUIRED FOR CONFIGURATION MAPS
        private static Dictionary<string, int> _webTemplateIds = new Dictionary<string, int>
        {
            { "STS", 1 },
            { "BLOG", 9 },
            { "ENTERWIKI", 56 },
            { "BDR", 7 },
            { "SRCHCENTERLITE", 90 },
            { "VISPRUS", 61 },
            { "CMSPUBLISHING", 39 },
            { "BLANKINTERNET", 53 },
            { "PROJECTSITE", 6115 },
            { "GROUP", 64 },
            { "SITEPAGEPUBLISHING", 68 }
        };

        /// <summary>
        /// The cache key is this prefix followed by the web URL exactly as passed, with no
        /// normalization.
        /// </summary>
        public static string CacheKeyWebIdSiteCollectionUrl = "WebIdSiteCollectionUrl";

        private static object _itemVersion = new object();

        /// <summary>
        /// Posts only a Cmd field, with no Req. The exception thrown for an IsSuccess false reply
        /// is caught by the handler below, so callers get null both for that case and for any
        /// transport or parse error. A null deserialization result is also returned as null, so
        /// only a successful reply comes back non-null.
        /// </summary>
        public static SBVersionResponse GetSBVersion(string siteUrl)
        {
            var sbUrl = GetSandBoxedPageUrl(siteUrl);

            Logging.LogWriteLine("Getting Sandboxed solution version in site '{0}'", siteUrl);

            var postData = new NameValueCollection
            {
                {"Cmd", "GSBV"}
            };

            try
            {
                string sResponse;
                using (var client = new WebClientO365())
                {
                    // UploadValues sends the fields as a form-urlencoded POST and throws
                    // WebException for an error status, which lands in the catch below.
                    var responseBytes = client.UploadValues(sbUrl, "POST", postData);
                    sResponse = Encoding.UTF8.GetString(responseBytes);
                }

                var response = JSON.DeserializeFromSandboxResponse<SBVersionResponse>(ReturnResponseString(sResponse));

                if (response != null && !response.IsSuccess)
                {
                    Logging.LogWriteLine("Failed to get version of installed sandboxed solution in site '{0}'using sandboxed solution. Error: {1} {2}", siteUrl, response.ErrorMessage, response.StackTrace);
                    throw new Exception(String.Format("Failed to get version of installed sandboxed solution in site '{0}'using sandboxed solution. Error: {1} {2}", siteUrl, response.ErrorMessage, response.StackTrace));
                }

                return response;
            }
            catch (Exception e)
            {
                Logging.LogWriteLine("Failed to get version of installed sandboxed solution in site '{0}'using sandboxed solution. Error: {1}", siteUrl, e);
            }

            return null;
        }

        /// <summary>
        /// Reads HasUniqueRoleAssignments first so inheritance is broken only while the web still
        /// inherits; both branches report IsSuccess true, so the result does not say whether a
        /// break happened. Any exception, including one from authentication, is logged and reported
        /// as IsSuccess false rather than thrown.
        /// </summary>
        public static SBBreakInheritanceResponse BreakSiteInheritance(string webUrl, bool copyRoleDefinitions, bool keepRoleAssignments)
        {
            var breakResult = new SBBreakInheritanceResponse();
            try
            {
                ClientContext ctx = Admin.GetAuthenticatedClientContext(webUrl);
                Web web = ctx.Web;
                ctx.Load(web, w => w.HasUniqueRoleAssignments);
                ctx.ExecuteQuery();

                if (!web.HasUniqueRoleAssignments)
                {
                    Logging.LogWriteLine("Breaking Site Inheritance using CSOM");
                    // CSOM only queues the break here; it reaches the server with the ExecuteQuery
                    // on the next line.
                    web.BreakRoleInheritance(copyRoleDefinitions, keepRoleAssignments);
                    ctx.ExecuteQuery();
                    breakResult.IsSuccess = true;
                }
                else
                {
                    Logging.LogWriteLine("Site Inheritance already broken");
                    breakResult.IsSuccess = true;
                }

                return breakResult;
            }
            catch (Exception e)
            {
                Logging.LogWriteLine("Failed to break inheritance of site using CSOM", webUrl, e);
                breakResult.IsSuccess = false;
                return breakResult;
            }
        }

        /// <summary>
        /// The context is created outside the try, so an authentication failure reaches the caller.
        /// A later CSOM failure instead yields IsSuccess false with whatever fields were already
        /// set; for example, ConfiguationId and the template name survive if only the time zone
        /// query fails.
        /// </summary>
        public static SBGetWebMetadaResponse GetWebMetadata(string webUrl)
        {
            ClientContext ctx = Admin.GetAuthenticatedClientContext(webUrl);
            Web web = ctx.Web;
            Site siteCollection = ctx.Site;
            var resultWeb = new SBGetWebMetadaResponse();

            try
            {
                // DO NOT UPDATE WEB TEMPLATE IDs OR REMOVE ITEMS FROM THIS COLLECTION
                // THESE ARE REQUIRED FOR CONFIGURATION MAPS
                ctx.Load(web);
                // Loading the web with no expressions fetches its default scalar properties, which
                // include Configuration and WebTemplate read below.
                ctx.ExecuteQuery();
                resultWeb.ConfiguationId = web.Configuration;

                var webTemplateName = web.WebTemplate;

                if (!String.IsNullOrEmpty(webTemplateName))
                {
                    resultWeb.WebTemplateName = webTemplateName;

                    // Example: a web built from "BLOG" gets WebTemplateName "BLOG" and
                    // WebTemplateId 9; an empty template name skips both fields.
                    if (_webTemplateIds.TryGetValue(webTemplateName, out var webTemplateId))
                        resultWeb.WebTemplateId = webTemplateId;
                }

                // The time zone needs a second round trip, and the expression path loads just
                // TimeZone.Id inside RegionalSettings.
                ctx.Load(web.RegionalSettings, w => w.TimeZone.Id);
                ctx.ExecuteQuery();
                resultWeb.TimeZone = (ushort)web.RegionalSettings.TimeZone.Id;
                resultWeb.IsSuccess = true;
            }
            catch (Exception e)
            {
                Logging.LogWriteLine("Failed to get web metadata using CSOM", webUrl, e);
                resultWeb.IsSuccess = false;
            }

            return resultWeb;
        }

        /// <summary>
        /// Only site.Url from GetSiteAndWeb is used, to find the helper page. An empty
        /// SPCheckPermissionsRequest is posted under Cmd CP, and the reply is returned without
        /// checking IsSuccess. Failures in the lookup or the post reach the caller.
        /// </summary>
        public static SPCheckPermissionsResponse CheckPermission(string siteUrl)
        {
            Web web;
            Site site;
            GetSiteAndWeb(siteUrl, out web, out site);

            // Request
            string reqXml = JSON.Serialize(new SPCheckPermissionsRequest());

            // Post Data
            var postData = new NameValueCollection
            {
                {"Cmd", "CP"},
                {"Req", reqXml},
            };

            // Get the 'Sandbox solution url
            string sbUrl = GetSandBoxedPageUrl(site.Url);

            // Post
            string sResponse;
            using (var client = new WebClientO365())
            {
                var responseBytes = client.UploadValues(sbUrl, "POST", postData);
                sResponse = Encoding.UTF8.GetString(responseBytes);
            }

            // Deserialize
            return JSON.DeserializeFromSandboxResponse<SPCheckPermissionsResponse>(ReturnResponseString(sResponse));
        }

        /// <summary>
        /// The request carries siteUrl as given, not the resolved site collection URL, together
        /// with an empty description. An IsSuccess false reply is logged with its stack trace but
        /// thrown with only the error message; a null reply is returned as null.
        /// </summary>
        public static SBCreateListResponse CreateListFromListTemplate(string siteUrl, string title, string templateName)
        {
            Web web;
            Site site;
            GetSiteAndWeb(siteUrl, out web, out site);

            // Get the 'Sandbox solution url
            string sbUrl = GetSandBoxedPageUrl(site.Url);

            Logging.LogWriteLine("Executing CreateListFromListTemplate for site '{0}' using Sandboxed solution at '{1}'", siteUrl, sbUrl);

            // Request
            string reqXml = JSON.Serialize(new SBCreateListRequest
            {
                SiteUrl = siteUrl,
                Title = title,
                Description = String.Empty,
                TemplateName = templateName
            });

            // Post Data
            var postData = new NameValueCollection
            {
                {"Cmd", "CL"},
                {"Req", reqXml},
            };

            string sResponse;

            // Post
            SBCreateListResponse response;
            using (var client = new WebClientO365())
            {
                var responseBytes = client.UploadValues(sbUrl, "POST", postData);
                sResponse = Encoding.UTF8.GetString(responseBytes);
            }

            response = JSON.DeserializeFromSandboxResponse<SBCreateListResponse>(ReturnResponseString(sResponse));

            if (response != null && !response.IsSuccess)
            {
                Logging.LogWriteLine("Failed to create list from list template using sandboxed solution. Error: {0} {1}", response.ErrorMessage, response.StackTrace);
                throw new Exception(String.Format("Failed to create list from list template using sandboxed solution. Error: {0}", response.ErrorMessage));
            }

            return response;
        }

        /// <summary>
        /// siteUrl is set from the first round trip, which runs before the try, so failures there
        /// reach the caller without the log entry below. Each loaded version's FieldValues becomes
        /// one SBItemMetadata in collection order. An item with no versions gives an empty list,
        /// not null.
        /// </summary>
        public static SBGetItemVersionsResponse GetItemVersions(string webUrl, Guid listId, int itemId, bool isNTMLAuth, out string siteUrl)
        {
            var resultVersionMetadata = new SBGetItemVersionsResponse();
            resultVersionMetadata.ItemVersionsMetadata = new List<SBItemMetadata>();

            ClientContext ctx = Admin.GetAuthenticatedClientContext(webUrl);
            Web web = ctx.Web;
            Site site = ctx.Site;

            ctx.Load(web, w => w.Id);
            ctx.Load(site, s => s.Url);
            ctx.ExecuteQuery();
            siteUrl = site.Url;
            

            try
            {
                var itemVersionMetadata = new SBItemMetadata();
                itemVersionMetadata.Properties = new Dictionary<string, object>();

                // GetById and GetItemById only build a query path; a missing list or item surfaces
                // as an exception from the ExecuteQueryWithIncrementalRetry call below.
                ListItem item = web.Lists.GetById(listId).GetItemById(itemId);
                ctx.Load(item);
                // The item and its versions are fetched in two round trips with retry; a failure
                // in either is logged and rethrown.
                ctx.ExecuteQueryWithIncrementalRetry();
                ListItemVersionCollection versions = item.Versions;
                ctx.Load(versions);
                ctx.ExecuteQueryWithIncrementalRetry();

                foreach (ListItemVersion version in versions)
                {
                    SBItemMetadata versionMetadata = new SBItemMetadata();
                    versionMetadata.Properties = version.FieldValues;
                    resultVersionMetadata.ItemVersionsMetadata.Add(versionMetadata);
                }
               

            }
            catch (Exception e)
            {
                // The exception object fills the last placeholder, so the log carries the full
                // exception text, and the bare throw keeps the original stack trace for the
                // caller.
                Logging.LogWriteLine("Failed to get versions of item '{0}' of list '{1}' in site '{2}' using CSOM. Error: {3}", itemId, listId, webUrl, e);
                throw;
               
            }
            
            return resultVersionMetadata;
        }

        /// <summary>
        /// The reply is read from OnlineResourceString.txt in the SP2013Online folder under the
        /// application base directory and goes through the same unwrapping and deserialization as a
        /// posted reply, so that file's content decides the result. A missing file throws from
        /// File.ReadAllText. An IsSuccess false reply is logged with its stack trace and thrown
        /// with the message only.
        /// </summary>
        public static SBGetResourceStringsResponse GetStringResource(string webUrl, Int32[] lcids)
        {
            Web web;
            Site site;
            GetSiteAndWeb(webUrl, out web, out site);

            // Get the 'Sandbox solution url
            string sbUrl = GetSandBoxedPageUrl(site.Url);

            Logging.LogWriteLine("Executing GetStringResources for site '{0}' using O365 Utils at '{1}'", webUrl, sbUrl);

            // Request
            string reqXml = JSON.Serialize(new SBGetResourceStringsRequest
            {
                Languages = lcids
            });

            // Post Data
            var postData = new NameValueCollection();
            postData.Add("Cmd", "GR");
            postData.Add("Req", reqXml);

            // Path.Combine joins the base directory with the relative path, which uses a backslash
            // separator.
            SBGetResourceStringsResponse response = JSON.DeserializeFromSandboxResponse<SBGetResourceStringsResponse>(ReturnResponseString(System.IO.File.ReadAllText(@System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, @"SP2013Online\OnlineResourceString.txt"))));

            if (!response.IsSuccess)
            {
                Logging.LogWriteLine("Failed to get resource strings of site '{0}'using O365 Utils. Error: {1} {2}", webUrl, response.ErrorMessage, response.StackTrace);
                throw new Exception(String.Format("Failed to get resource strings of site '{0}'using O365 Utils. Error: {1}", webUrl, response.ErrorMessage));
            }

            return response;
        }

        /// <summary>
        /// Takes the site collection URL directly, so no CSOM lookup is made, and the caller's
        /// request object is serialized unchanged under Cmd UD. The reply is returned unchecked, so
        /// callers must inspect IsSuccess themselves. A null updateRequest throws at the log line
        /// before anything is posted.
        /// </summary>
        public static SBUpdateSystemPropsResponse UpdateSystemProps(string siteCollectionUrl, SBUpdateSystemPropsRequest updateRequest)
        {
            // Get the 'Sandbox solution url
            string sbUrl = GetSandBoxedPageUrl(siteCollectionUrl);

            Logging.LogWriteLine("Executing UpdateSystemProps for document '{0}' of list '{1}' in site '{2}' using Sandboxed solution at '{3}'", updateRequest.DocID, updateRequest.ListID, updateRequest.WebID, sbUrl);

            // Request
            string reqXml = JSON.Serialize(updateRequest);

            // Post Data
            var postData = new NameValueCollection
            {
                {"Cmd", "UD"},
                {"Req", reqXml},
            };

            // Post
            string sResponse;
            using (var client = new WebClientO365())
            {
                var responseBytes = client.UploadValues(sbUrl, "POST", postData);
                sResponse = Encoding.UTF8.GetString(responseBytes);
            }

            // Deserialize
            return JSON.DeserializeFromSandboxResponse<SBUpdateSystemPropsResponse>(ReturnResponseString(sResponse));
        }

        /// <summary>
        /// Follows the same pattern as UpdateSystemProps, using Cmd MI. The reply is returned
        /// without an IsSuccess check, and a null updateRequest throws when the log line reads its
        /// fields.
        /// </summary>
        public static SBUpdateModerationStatusResponse UpdateModerationStatus(string siteCollectionUrl, SBUpdateModerationStatusRequest updateRequest)
        {
            // Get the 'Sandbox solution url
            string sbUrl = GetSandBoxedPageUrl(siteCollectionUrl);

            Logging.LogWriteLine("Executing ModerateItem for item '{0}' of list '{1}' in site '{2}' using Sandboxed solution at '{3}'", updateRequest.DocID, updateRequest.ListID, updateRequest.WebID, sbUrl);

            // Request
            string reqXml = JSON.Serialize(updateRequest);

            // Post Data
            var postData = new NameValueCollection
            {
                {"Cmd", "MI"},
                {"Req", reqXml},
            };

            // Post
            string sResponse;
            using (var client = new WebClientO365())
            {
                var responseBytes = client.UploadValues(sbUrl, "POST", postData);
                sResponse = Encoding.UTF8.GetString(responseBytes);
            }

            // Deserialize
            return JSON.DeserializeFromSandboxResponse<SBUpdateModerationStatusResponse>(ReturnResponseString(sResponse));
        }

        /// <summary>
        /// One round trip loads only the web Id and the site Url; other properties of the returned
        /// objects are not loaded, and CSOM throws if they are read without another Load.
        /// </summary>
        private static void GetSiteAndWeb(string webUrl, out Web web, out Site site)
        {
            var ctx = Admin.GetAuthenticatedClientContext(webUrl);

            web = ctx.Web;
            site = ctx.Site;

            ctx.Load(web, w => w.Id);
            ctx.Load(site, s => s.Url);
            ctx.ExecuteQuery();
        }

        public static void GetWebIdSiteCollectionSiteUrl(string webUrl, out Guid webId, out string siteCollectionUrl)
        {
            var cacheManager = CacheFactory.GetCacheManager();
            var cacheKey = CacheKeyWebIdSiteCollectionUrl + webUrl;
            Web web;
            Site site;

            // An entry can expire between Contains and GetData, so the null check below also lets
            // that case fall through to a fresh query.
            if (cacheManager.Contains(cacheKey))
            {
                var cachedData = cacheManager.GetData(cacheKey);
                if (cachedData != null)
                {
                    // The unboxing cast requires the cached object to be exactly
                    // KeyValuePair<Guid, string>; any other value stored under this key throws
                    // InvalidCastException.
                    var value = (KeyValuePair<Guid, string>)cachedData;
                    webId = value.Key;
                    siteCollectionUrl = value.Value;
                    return;
                }
            }

            var ctx = Admin.GetAuthenticatedClientContext(webUrl);

            web = ctx.Web;
            site = ctx.Site;

            ctx.Load(web, website => website.Id);
            ctx.Load(site, siteColl => siteColl.Url);
            ctx.ExecuteQuery();

            // Passing null for the refresh action means nothing reloads the entry when it expires;
            // the next call after expiry queries the server again.
            cacheManager.Add(cacheKey, new KeyValuePair<Guid, string>(web.Id, site.Url), CacheItemPriority.Normal, null, new AbsoluteTime(TimeSpan.FromHours(2)));

            webId = web.Id;
            siteCollectionUrl = site.Url;
        }

        /// <summary>
        /// siteUrl appears only in the log line; the request carries pageUrl and webId and is
        /// posted to the helper page of siteCollUrl. The reply is returned without an IsSuccess
        /// check.
        /// </summary>
        public static SBGetZoneInfoProgIdResponse GetZoneInfoProgId(string siteCollUrl, string siteUrl, string pageUrl, Guid webId)
        {
            // Get the 'Sandbox solution url
            string sbUrl = GetSandBoxedPageUrl(siteCollUrl);

            Logging.LogWriteLine("Executing GetZoneInfoProgId for siteUrl {0} and pageUrl {1}", siteUrl, pageUrl);

            // Request
            string reqXml = JSON.Serialize(new SBGetZoneInfoProgIdRequest()
            {
                PageUrl = pageUrl,
                WebId = webId
            });

            // Post Data
            var postData = new NameValueCollection
            {
                {"Cmd", "GZP"},
                {"Req", reqXml},
            };

            // Post
            string sResponse;
            using (var client = new WebClientO365())
            {
                var responseBytes = client.UploadValues(sbUrl, "POST", postData);
                sResponse = Encoding.UTF8.GetString(responseBytes);
            }

            // Deserialize
            return JSON.DeserializeFromSandboxResponse<SBGetZoneInfoProgIdResponse>(ReturnResponseString(sResponse));
        }

        /// <summary>
        /// Only Environment.NewLine is removed, which is "\r\n" on Windows, so a lone "\n" stays in
        /// the text. If the div with the id in the XPath is found, its inner HTML is returned.
        /// Otherwise the original string is returned with its line breaks, so a reply that is not
        /// wrapped passes through unchanged. Example: a page containing that div around
        /// {"IsSuccess":true} yields just the JSON text.
        /// </summary>
        public static string ReturnResponseString(string response)
        {
            //remove newlines
            var fixedHtml = response.Replace(Environment.NewLine, string.Empty);

            //parse dom for Sandbox response since it is wrapped in and HTML page template for some reason
            var webDoc = new HtmlDocument();
            webDoc.LoadHtml(fixedHtml);
            var responseNode = webDoc.DocumentNode.SelectSingleNode("//div[@id='SpWebPartManager1_TzDEHlp']");

            return responseNode == null ? response : responseNode.InnerHtml;
        }

        /// <summary>
        /// Trailing characters in StringSplits.Slash are trimmed before the fixed page path, which
        /// starts with "/", is appended. That keeps the join from doubling the separator when the
        /// site collection URL already ends with one.
        /// </summary>
        private static string GetSandBoxedPageUrl(string siteCollectionUrl)
        {
            // Get the 'Sandbox solution url
            return String.Format("{0}{1}", siteCollectionUrl.TrimEnd(StringSplits.Slash), "/Talnelio DE Helper/Talnelio Deployer Helper.aspx");
        }

        /// <summary>
        /// WebClient.DownloadData returns the whole file as a byte array, so the MemoryStream stays
        /// readable after the client is disposed; the full file is held in memory, and a failed
        /// download throws WebException.
        /// </summary>
        public static Stream DownloadData(string fileUrl)
        {
            using (var webc = new WebClientO365())
            {
                return new MemoryStream(webc.DownloadData(fileUrl));
            }
        }

    }

    /// <summary>
    /// Both overloads tag messages with the category "O365Utils/CSOM"; the first also passes an
    /// explicit log level.
    /// </summary>
    public class Logging
    {
        public static void LogWriteLine(LogLevel logLevel, string messageFormat, params object[] args)
        {
            Log.WriteLine(logLevel, "O365Utils/CSOM", messageFormat, args);
        }

        public static void LogWriteLine(string messageFormat, params object[] args)
        {
            Log.WriteLine("O365Utils/CSOM", messageFormat, args);
        }
    }

    /// <summary>
    /// Every WebClient created by the code above gets its timeout and authentication cookie here,
    /// because WebClient calls GetWebRequest for each request it sends.
    /// </summary>
    public class WebClientO365 : WebClient
    {
        protected override WebRequest GetWebRequest(Uri address)
        {
            var w = base.GetWebRequest(address);

            // Only HTTP requests get the timeout and cookie; any other request type is returned as
            // created by the base class.
            if (w is HttpWebRequest)
            {
                // HttpWebRequest.Timeout is in milliseconds; Convert.ToInt32 throws if the option
                // value cannot be converted to an int.
                w.Timeout = Convert.ToInt32(Options.OptionO365HttpTimeouts_RequestTimeout);
                Admin.PushO365FedAuthCookie((HttpWebRequest)w);
            }

            return w;
        }

        protected override WebResponse GetWebResponse(WebRequest request)
        {
            try
            {
                return base.GetWebResponse(request);
            }
            catch (WebException ex)
            {
                // HTTP error statuses, timeouts and connection failures are passed on to the
                // caller.
                throw;
            }
        }
    }
}
