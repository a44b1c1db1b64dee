/*
 * Builds link-resolver registrations that tie a migrated source item's old URLs to its target
 * SharePoint item, and sends them through ISPSContentsManager.RegisterItem. There is one register
 * class per InfoStoreType handled here, plus no-op register and unregister classes. Each
 * RegisterToRedirectorService first reads the target's type to get a parent GUID and a committed
 * SpsId. It then returns false unless the source item's InfoStoreType matches the class. Otherwise
 * it fills one or more RegisterUrlRequest entries and sends them in a single array along with the
 * source Url. LiveLinkURLRegister also unregisters entries and lists the source identifiers tied
 * to an item.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Web;
using System.Xml.Serialization;
using Talnelio.Common;
using Talnelio.Common.SPS2003Handler;
using Talnelio.Common.SPS2007LinkResolverService;
using Talnelio.DE2.BusinessLogic;
using Talnelio.DE2.FileSystem;
using Talnelio.DE2.XmlStore;

/// <summary>
/// Handles the URL redirection by the use of 3rd party web services.
/// </summary>
namespace Talnelio.DE2.SPS2003.HelperClasses.URLRedir
{
    #region DocuShareURLResolver (URLResolver)

    /// <summary>
    /// Registers InfoStoreType.DocuShare sources. It can send two requests, or four when the source
    /// is the last version of a versioned document.
    /// </summary>
    internal class DocuShareURLRegister: IURLRedirRegister
	{
        /// <summary>
        /// Returns true without any service call when the target Url ends in ".aspx.url". Returns
        /// false for a null source or another store type, and also when an exception is caught.
        /// Otherwise it returns RegisterItem's result.
        /// </summary>
        public bool RegisterToRedirectorService(ISPSContentsManager contentManager, InfoItem sourceItem, InfoItem targetItem)
        {
            //if url string is similar to the OtherAttachment and the ImageWebPart data item, no need to add for redirector service.
            if (targetItem.Url.EndsWith(".aspx.url"))
            {
                Log.WriteLine(LogLevel.DEBUG, this, @"This is a duplicate item pointing to Original file/folder. Hence not added to Service. Target URL: " + targetItem.Url);
                return true;
            }
            // Target-type branches and the source branch below both write into this request before
            // it is sent.
            var urlRegisterRequest = new RegisterUrlRequest();
            string parentIdGuid = string.Empty;
            // Files and folders take the GUID of their parent list and their SpsId. Only the file
            // branch sets IsLeafItem here; the flag is recomputed later for every target type.
            if (targetItem is SPS2003File)
            {
                parentIdGuid = (targetItem as SPS2003File).GetParentList().Guid.ToString();
                urlRegisterRequest.CommittedItemID = (targetItem as SPS2003File).SpsId;
                urlRegisterRequest.IsLeafItem = true;
            }
            else if(targetItem is SPS2003Folder)
            {
                parentIdGuid = (targetItem as SPS2003Folder).GetParentList().Guid.ToString();
                urlRegisterRequest.CommittedItemID = (targetItem as SPS2003Folder).SpsId;
            }
            else if (targetItem is SPS2003Site)
            {
                // A site takes its parent site's GUID, or stays empty when the parent is not an
                // SPS2003Site.
                parentIdGuid = (targetItem.Parent as SPS2003Site)?.Guid.ToString() ?? string.Empty;
            }
            // sourceItem is checked for null, but InfoStore is dereferenced without a check.
            if (sourceItem != null && sourceItem.InfoStore.InfoStoreType == InfoStoreType.DocuShare)
            {
                bool isSuccess = false;
                bool islastversion = false;
                // Slot 0 receives the original version URL and slot 1 the current document URL.
                // Both are filled, and only used, when islastversion is set.
                string[] sourceUrlsForLastVersion = new string[2];
                try
                {
                    urlRegisterRequest.ParentGuid = parentIdGuid;
                    urlRegisterRequest.EcmType = sourceItem.InfoStore.InfoStoreType.ToString();
                    // Source ID fallback order is UrlForReports, UrlForOpenCommand, the "href"
                    // property, then Url. If all are null, SourceItemId keeps its default.
                    if (sourceItem.UrlForReports != null)
                        urlRegisterRequest.SourceItemId = sourceItem.UrlForReports;
                    else if (sourceItem.UrlForOpenCommand != null)
                        urlRegisterRequest.SourceItemId = sourceItem.UrlForOpenCommand;
                    else if (sourceItem.Properties["href"] != null)
                        urlRegisterRequest.SourceItemId = sourceItem.Properties["href"].ToString();
                    else if (sourceItem.Url != null)
                        urlRegisterRequest.SourceItemId = sourceItem.Url;

                    // The initial true is discarded: on a missing or unparsable setting, TryParse
                    // writes false to the out value. Only a setting that parses as true enables
                    // this switch.
                    bool registerDocumentOpenLinkOnLRS = true;
                    bool.TryParse(System.Configuration.ConfigurationManager.AppSettings["RegisterDocumentOpenLinkOnLRS"], out registerDocumentOpenLinkOnLRS);

                    // With the migration API or the setting on, the target ID is the plain Url.
                    // Otherwise a fallback chain is used that tries Url before "href", the reverse
                    // of the source order.
                    if (Options.OptionMigrationApi_IsUsing || registerDocumentOpenLinkOnLRS)
                    {
                        if (targetItem.Url != null)
                            urlRegisterRequest.TargetItemId = targetItem.Url;
                    }
                    else
                    {
                        if (targetItem.UrlForReports != null)
                            urlRegisterRequest.TargetItemId = targetItem.UrlForReports;
                        else if (targetItem.UrlForOpenCommand != null)
                            urlRegisterRequest.TargetItemId = targetItem.UrlForOpenCommand;
                        else if (targetItem.Url != null)
                            urlRegisterRequest.TargetItemId = targetItem.Url;
                        else if (targetItem.Properties["href"] != null)
                            urlRegisterRequest.TargetItemId = targetItem.Properties["href"].ToString();
                    }

                    // Only source IDs containing "dscgi" are rewritten. All other source IDs are
                    // sent as chosen above.
                    if (urlRegisterRequest.SourceItemId != null && urlRegisterRequest.SourceItemId.Contains("dscgi"))
                    {
                        //NG: Handle the case where we have to update the source link for current version Documents which don't end with an Extension.                         
                        if (targetItem.GetType() == typeof(SPS2003File))
                        {
                            // The "File-" check short-circuits. The document-library test on the
                            // parent folder's list runs only when that text is absent.
                            if (urlRegisterRequest.SourceItemId.Contains("File-") ||
                                (targetItem.Parent as SPS2003Folder).GetParentList().BaseType == (int)Talnelio.Common.SPS2003Handler.SPBaseType.DocumentLibrary)
                            {
                                //In upgrade scenario with current version docs, source artifacts in API mode would have Version-XXXXX
                                //Handle that case also along with the existing case users had when working in DMA mode.
                                string versionUrl = sourceItem.Version != null ? sourceItem.Properties["versionUrl"].ToString() : null;
                                if (versionUrl != null)
                                {
                                    //Add dsweb for generating Original & Current
                                    if (!versionUrl.Contains("dsweb"))
                                        versionUrl = versionUrl.Replace("Get", "dsweb/Get");

                                    // Only version-style URLs are handled here. Other version URLs
                                    // leave the source ID as it was.
                                    if (versionUrl.Contains("Version-") || versionUrl.Contains("v_Document-"))
                                    {
                                        // For the last version, the original and current URLs are
                                        // kept for extra requests and SourceItemId is left
                                        // unchanged. For any earlier version, the source ID
                                        // becomes the version URL.
                                        if (sourceItem.IsLastVersion)
                                        {
                                            // Removes every "v_", so "v_Document-" becomes
                                            // "Document-".
                                            if(versionUrl.Contains("v_"))
                                                versionUrl = versionUrl.Replace("v_", "");

                                            //Register Original URL
                                            islastversion = true;
                                            sourceUrlsForLastVersion[0] = versionUrl;

                                            // Takes the text after the last slash. For example,
                                            // ".../Version-7/report.doc" gives "report.doc".
                                            string filename = versionUrl.Substring(versionUrl.LastIndexOf("/") + 1);

                                            //Generate Current URL
                                            if (!urlRegisterRequest.SourceItemId.Contains("dsweb"))
                                                versionUrl = urlRegisterRequest.SourceItemId.Replace("dscgi/ds.py", "dsweb");
                                            else
                                                versionUrl = urlRegisterRequest.SourceItemId.Replace("dscgi/ds.py/", "");

                                            versionUrl = versionUrl.Replace("File-", "Document-");
                                            versionUrl = versionUrl.Substring(0, versionUrl.LastIndexOf("/") + 1) + filename;
                                            sourceUrlsForLastVersion[1] = versionUrl.Substring(0, versionUrl.LastIndexOf("/") + 1) + sourceItem.Name;
                                        }
                                        else
                                        {
                                            // Any earlier version is registered under its own
                                            // version URL instead of the generic source link.
                                            urlRegisterRequest.SourceItemId = versionUrl;
                                        }
                                    }
                                }
                            }
                        }

                        // Runs after the version handling, so it also applies when SourceItemId
                        // was left unchanged for a last version. Path.HasExtension checks only the
                        // final path segment.
                        if (!System.IO.Path.HasExtension(urlRegisterRequest.SourceItemId))
                        {
                            //Modified approach only if there are Extensions to handle(dscgi)
                            string sourceUrl = urlRegisterRequest.SourceItemId;
                            sourceUrl = sourceUrl.Replace("File-", "Document-");
                            string DMUrl = string.Empty;
                            if (!sourceUrl.Contains("dsweb"))
                                DMUrl = sourceUrl.Replace("dscgi/ds.py", "dsweb");
                            else
                                DMUrl = sourceUrl.Replace("dscgi/ds.py/", "");

                            urlRegisterRequest.SourceItemId = DMUrl;
                           
                        }
                    }

                    // Parent URL, or empty for a target with no parent.
                    urlRegisterRequest.TargetParentId = (targetItem.Parent == null) ? string.Empty : (targetItem.Parent as InfoItem).Url;
                    // Overwrites the leaf flag set earlier. Only SPS2003File targets count as
                    // leaves.
                    urlRegisterRequest.IsLeafItem = (targetItem is SPS2003File);
                    urlRegisterRequest.CommittedItemUniqueID = targetItem.InfoItemUniqueId;
                    urlRegisterRequest.ItemName = targetItem.Name;
                    // The first request needs a URL-map entry. The second one built below does
                    // not.
                    urlRegisterRequest.IsURLMapRegisterRequired = true;

                    // Holds every request sent in the single RegisterItem call. More entries are
                    // added below.
                    List<RegisterUrlRequest> lstRequest = new List<RegisterUrlRequest>(1);
                    lstRequest.Add(urlRegisterRequest);

                    RegisterUrlRequest urlRegisterRequestModified = new RegisterUrlRequest();
                    urlRegisterRequestModified.EcmType = urlRegisterRequest.EcmType;
                    urlRegisterRequestModified.IsLeafItem = urlRegisterRequest.IsLeafItem;
                    urlRegisterRequestModified.TargetParentId = urlRegisterRequest.TargetParentId;
                    urlRegisterRequestModified.CommittedItemUniqueID = urlRegisterRequest.CommittedItemUniqueID;
                    urlRegisterRequestModified.TargetItemId = urlRegisterRequest.TargetItemId;
                    urlRegisterRequestModified.SourceItemId = sourceItem.UrlForReports;
                    urlRegisterRequestModified.ParentGuid = urlRegisterRequest.ParentGuid;
                    urlRegisterRequestModified.CreatedDate = DateTime.Now.ToString("yyyy/MM/dd HH:mm");

                    // ItemName is copied here before the SPS2003Wss override below. That override
                    // therefore changes the first request and later copies, not this one.
                    urlRegisterRequestModified.ItemName = urlRegisterRequest.ItemName;
                    if (targetItem is SPS2003Wss)
                    {
                        // Site targets of type SPS2003Wss are named by DisplayName instead of
                        // Name.
                        urlRegisterRequest.ItemName = targetItem.DisplayName;
                    }
                    urlRegisterRequestModified.IsURLMapRegisterRequired = false;                    

                    urlRegisterRequestModified.CommittedItemUniqueID = urlRegisterRequest.CommittedItemID;
                    lstRequest.Add(urlRegisterRequestModified);
                    // Adds one request per slot: the original version URL and the current URL.
                    // Each copies the first request's fields and uses parentIdGuid directly.
                    if (islastversion)
                    {
                        foreach (string unresolvedurl in sourceUrlsForLastVersion)
                        {
                            RegisterUrlRequest urlRegisterRequestForOriginalVersion = new RegisterUrlRequest();
                            urlRegisterRequestForOriginalVersion.EcmType = urlRegisterRequest.EcmType;
                            urlRegisterRequestForOriginalVersion.IsLeafItem = urlRegisterRequest.IsLeafItem;
                            urlRegisterRequestForOriginalVersion.TargetParentId = urlRegisterRequest.TargetParentId;
                            urlRegisterRequestForOriginalVersion.CommittedItemUniqueID = urlRegisterRequest.CommittedItemUniqueID;
                            urlRegisterRequestForOriginalVersion.TargetItemId = urlRegisterRequest.TargetItemId;
                            urlRegisterRequestForOriginalVersion.SourceItemId = unresolvedurl;
                            urlRegisterRequestForOriginalVersion.ParentGuid = parentIdGuid;
                            urlRegisterRequestForOriginalVersion.ItemName = urlRegisterRequest.ItemName;
                            urlRegisterRequestForOriginalVersion.IsURLMapRegisterRequired = true;
                            lstRequest.Add(urlRegisterRequestForOriginalVersion);
                            urlRegisterRequestForOriginalVersion.CommittedItemUniqueID = urlRegisterRequest.CommittedItemID;                            
                        }
                    }

                     // One call registers every built request, keyed by the source item's Url.
                     isSuccess = contentManager.RegisterItem(lstRequest.ToArray(), sourceItem.Url); ;
                }
                catch (Exception ex)
                {
                    // Logs the target Url at FATAL, then the inner exception (or the exception
                    // itself) at DEBUG. isSuccess stays false.
                    Log.WriteLine(LogLevel.FATAL, "RedirectorService", @"Failed to register the item '{0}' to the Link Resolver Service.", targetItem.Url, ex);
                    Exception baseException = ex;
                    if (ex.InnerException != null)
                        baseException = ex.InnerException;
                    Log.WriteLine(LogLevel.DEBUG, this, baseException.Message, baseException);
                }
                return isSuccess;
            }
            return false;
        }      
    }
    #endregion

    #region  AquaLogicURLResolver (URLResolver)

    /// <summary>
    /// Registers InfoStoreType.AquaLogic sources with a single request whose IDs come from
    /// GetItemUrl.
    /// </summary>
    public class AquaLogicURLRegister : IURLRedirRegister
    {
        /// <summary>
        /// Returns false for a null source or another store type, and also when an exception is
        /// caught. Otherwise it returns RegisterItem's result.
        /// </summary>
        public bool RegisterToRedirectorService(ISPSContentsManager contentManager, InfoItem sourceItem, InfoItem targetItem)
        {
            var urlRegisterRequest = new RegisterUrlRequest();

            // Same target-type branches as the other register classes: the parent list or site
            // GUID, plus the SpsId for files and folders.
            string parentIdGuid = string.Empty;
            if (targetItem is SPS2003File)
            {
                parentIdGuid = (targetItem as SPS2003File).GetParentList().Guid.ToString();
                urlRegisterRequest.CommittedItemID = (targetItem as SPS2003File).SpsId;
                urlRegisterRequest.IsLeafItem = true;
            }
            else if (targetItem is SPS2003Folder)
            {
                parentIdGuid = (targetItem as SPS2003Folder).GetParentList().Guid.ToString();
                urlRegisterRequest.CommittedItemID = (targetItem as SPS2003Folder).SpsId;
            }
            else if (targetItem is SPS2003Site)
            {
                parentIdGuid = (targetItem.Parent as SPS2003Site)?.Guid.ToString() ?? string.Empty;
            }

            // Always holds exactly one request for this store type.
            var itemUrls = new List<RegisterUrlRequest>();

            if (sourceItem != null && sourceItem.InfoStore.InfoStoreType == InfoStoreType.AquaLogic)
            {
                bool isSuccess = false;
                try
                {
                    urlRegisterRequest.EcmType = sourceItem.InfoStore.InfoStoreType.ToString();
                    // Source and target IDs both go through GetItemUrl. Outside the migration API,
                    // both are therefore cut at the first comma.
                    urlRegisterRequest.SourceItemId = GetItemUrl(sourceItem);                    
                    urlRegisterRequest.TargetItemId = GetItemUrl(targetItem);
                    urlRegisterRequest.TargetParentId = (targetItem.Parent == null) ? string.Empty : (targetItem.Parent as InfoItem).Url;
                    urlRegisterRequest.IsLeafItem = (targetItem is SPS2003File);
                    urlRegisterRequest.CommittedItemUniqueID = targetItem.InfoItemUniqueId;
                    urlRegisterRequest.IsURLMapRegisterRequired = true;
                    // Unlike the DocuShare class, the stamped request here is the one with map
                    // registration on.
                    urlRegisterRequest.CreatedDate = DateTime.Now.ToString("yyyy/MM/dd HH:mm");
                    itemUrls.Add(urlRegisterRequest);
                    urlRegisterRequest.ParentGuid = parentIdGuid;                                        
                    urlRegisterRequest.ItemName = targetItem.Name;
                    if (targetItem is SPS2003Wss)
                    {
                        urlRegisterRequest.ItemName = targetItem.DisplayName;
                    }
                    // Sends the one-element array along with the source Url. Exceptions are logged
                    // below and turned into false.
                    isSuccess = contentManager.RegisterItem(itemUrls.ToArray(), sourceItem.Url);
                }
                catch (Exception ex)
                {
                    Log.WriteLine(LogLevel.FATAL, "RedirectorService", @"Failed to register the item '{0}' to the Link Resolver Service.", targetItem.Url, ex);
                    Exception baseException = ex;
                    if (ex.InnerException != null)
                        baseException = ex.InnerException;
                    Log.WriteLine(LogLevel.DEBUG, this, baseException.Message, baseException);
                }
                return isSuccess;
            }
            return false;
        }

        /// <summary>
        /// With the migration API on, only Url is used. Otherwise it takes the first non-null of
        /// UrlForReports, UrlForOpenCommand, "href" and Url, then trims it with GetUrl. Returns an
        /// empty string when nothing is found.
        /// </summary>
        protected static string GetItemUrl(InfoItem item)
        {
            string itemId = string.Empty;
            //Preference for Manifest directory first
            if (Options.OptionMigrationApi_IsUsing)
            {
                if (item.Url != null)
                    itemId = item.Url;
            }
            else
            {
                //Promote DMA behavior, if it works for this connector
                if (item.UrlForReports != null)
                    itemId = item.UrlForReports;
                else if (item.UrlForOpenCommand != null)
                    itemId = item.UrlForOpenCommand;
                else if (item.Properties["href"] != null)
                    itemId = item.Properties["href"].ToString();
                else if (item.Url != null)
                    itemId = item.Url;

                // Trimming is skipped for empty results, so an empty ID is never passed to GetUrl.
                if (!string.IsNullOrEmpty(itemId))
                    itemId = GetUrl(itemId);
            }

            return itemId;
        }

        private static string GetUrl(string itemId)
        {
            int i = itemId.IndexOf(",");
            if (i > 0)
            {
                return itemId.Substring(0, i);
            }
            return itemId;
        }
    }

    #endregion  

    #region HummingbirdDMURLExplorer

    /// <summary>
    /// Registers InfoStoreType.HummingbirdDM sources with one request that carries no URL-map
    /// entry.
    /// </summary>
    internal class HummingbirdDMURLRegister : IURLRedirRegister
    {
        /// <summary>
        /// Returns false for a null source, another store type, or a caught exception. Otherwise it
        /// returns RegisterItem's result.
        /// </summary>
        public bool RegisterToRedirectorService(ISPSContentsManager contentManager, InfoItem sourceItem, InfoItem targetItem)
        {
            var urlRegisterRequest = new RegisterUrlRequest();

            string parentIdGuid = string.Empty;
            if (targetItem is SPS2003File)
            {
                parentIdGuid = (targetItem as SPS2003File).GetParentList().Guid.ToString();
                urlRegisterRequest.CommittedItemID = (targetItem as SPS2003File).SpsId;
                urlRegisterRequest.IsLeafItem = true;
            }
            else if (targetItem is SPS2003Folder)
            {
                parentIdGuid = (targetItem as SPS2003Folder).GetParentList().Guid.ToString();
                urlRegisterRequest.CommittedItemID = (targetItem as SPS2003Folder).SpsId;
            }
            else if (targetItem is SPS2003Site)
            {
                parentIdGuid = (targetItem.Parent as SPS2003Site)?.Guid.ToString() ?? string.Empty;
            }

            if (sourceItem != null && sourceItem.InfoStore.InfoStoreType == InfoStoreType.HummingbirdDM)
            {
                bool isSuccess = false;
                try
                {
                    urlRegisterRequest.EcmType = sourceItem.InfoStore.InfoStoreType.ToString();
                    // Source and target IDs both use the order UrlForReports, UrlForOpenCommand,
                    // "href", then Url, with no rewriting.
                    if (sourceItem.UrlForReports != null)
                        urlRegisterRequest.SourceItemId = sourceItem.UrlForReports;
                    else if (sourceItem.UrlForOpenCommand != null)
                        urlRegisterRequest.SourceItemId = sourceItem.UrlForOpenCommand;
                    else if (sourceItem.Properties["href"] != null)
                        urlRegisterRequest.SourceItemId = sourceItem.Properties["href"].ToString();
                    else if (sourceItem.Url != null)
                        urlRegisterRequest.SourceItemId = sourceItem.Url;


                    if (targetItem.UrlForReports != null)
                        urlRegisterRequest.TargetItemId = targetItem.UrlForReports;
                    else if (targetItem.UrlForOpenCommand != null)
                        urlRegisterRequest.TargetItemId = targetItem.UrlForOpenCommand;
                    else if (targetItem.Properties["href"] != null)
                        urlRegisterRequest.TargetItemId = targetItem.Properties["href"].ToString();
                    else if (targetItem.Url != null)
                        urlRegisterRequest.TargetItemId = targetItem.Url;

                    urlRegisterRequest.TargetParentId = (targetItem.Parent == null) ? string.Empty : (targetItem.Parent as InfoItem).Url;
                    urlRegisterRequest.IsLeafItem = (targetItem is SPS2003File);
                    urlRegisterRequest.CommittedItemUniqueID = targetItem.InfoItemUniqueId;
                    // Map registration is off for the only request this class sends.
                    urlRegisterRequest.IsURLMapRegisterRequired = false;
                    List<RegisterUrlRequest> lstRequest = new List<RegisterUrlRequest>(1);
                    urlRegisterRequest.ParentGuid = parentIdGuid;
                    urlRegisterRequest.CreatedDate = DateTime.Now.ToString("yyyy/MM/dd HH:mm");

                    urlRegisterRequest.ItemName = targetItem.Name;
                    if (targetItem is SPS2003Wss)
                    {
                        urlRegisterRequest.ItemName = targetItem.DisplayName;
                    }
                    lstRequest.Add(urlRegisterRequest);
                    // Exceptions from this call are logged and not rethrown, so the method then
                    // returns false.
                    isSuccess = contentManager.RegisterItem(lstRequest.ToArray(), sourceItem.Url);
                }
                catch (Exception ex)
                {
                    Log.WriteLine(LogLevel.FATAL, "RedirectorService", @"Failed to register the item '{0}' to the Link Resolver Service.", targetItem.Url, ex);
                    Exception baseException = ex;
                    if (ex.InnerException != null)
                        baseException = ex.InnerException;
                    Log.WriteLine(LogLevel.DEBUG, this, baseException.Message, baseException);
                }
                return isSuccess;
            }

            return false;
        }
    }

    #endregion
    
    #region NoURLRedirector (URLRedirector)

    public class NoURLRedirUnRegister : IURLRedirUnRegister
    {
        /// <summary>
        /// Ignores all arguments and returns true.
        /// </summary>
        public bool UnRegisterFromRedirectorService(ISPSContentsManager contentManager, InfoItem sourceItem, List<RegisterUrlRequest> itemUrls)
        {
            //no service call presently for lt and xythos
            return true;
        }

        //added for Redirection
        public List<RegisterUrlRequest> GetAllAssociatedUrlsOfItem(InfoItem sourceItem)
        {
            //not required presently
            return null;
        }
    }

    #endregion

    #region NoURLRedirResolver (URLRedirResolver)

    public class NoURLRedirRegister : IURLRedirRegister
    {
        public bool RegisterToRedirectorService(ISPSContentsManager contentManager, InfoItem sourceItem, InfoItem targetItem)
        {
            return true;
        }
    }

    #endregion

    #region LiveLinkURLRedirectorExplorer

    /// <summary>
    /// Registers and unregisters InfoStoreType.LiveLink items. Its source keys combine the host of
    /// "href", the "liveLinkId" property and the "versionNumber" property.
    /// </summary>
    public class LiveLinkURLRegister : IURLRedirRegister, IURLRedirUnRegister
    {
        /// <summary>
        /// Returns true once RegisterItem has been called, whatever that call returns, and false
        /// for a null source or another store type. Any exception is logged and rethrown.
        /// </summary>
        public bool RegisterToRedirectorService(ISPSContentsManager contentManager, InfoItem sourceItem, InfoItem targetItem)
        {
            //get the LRS entry fields
            string SrcItemId = string.Empty;
            // SrcItemId receives the target's SpsId, not a source ID. It stays empty for site
            // targets.
            string ParentGuid = string.Empty;
            if (targetItem is SPS2003File)
            {
                ParentGuid = (targetItem as SPS2003File).GetParentList().Guid.ToString();
                SrcItemId = (targetItem as SPS2003File).SpsId;
            }
            else if (targetItem is SPS2003Folder)
            {
                ParentGuid = (targetItem as SPS2003Folder).GetParentList().Guid.ToString();
                SrcItemId = (targetItem as SPS2003Folder).SpsId;
            }
            else if (targetItem is SPS2003Site)
            {
                ParentGuid = (targetItem.Parent as SPS2003Site)?.Guid.ToString() ?? string.Empty;
            }

            //calling the Web Service, if need be
            if (sourceItem != null && sourceItem.InfoStore.InfoStoreType == InfoStoreType.LiveLink)
            {
                //get the fields which decide the Src and Tgt Key
                try
                {
                    string ecmHostIpAddress = string.Empty;
                    // These two properties decide which keyed requests are built below. A null
                    // liveLinkId leaves only the final request.
                    object liveLinkId = sourceItem.Properties["liveLinkId"];
                    object versionNumber = sourceItem.Properties["versionNumber"];
                    // An absolute "href" gives a host prefix such as "ecmhost##". A relative or
                    // empty "href" leaves the prefix empty. A malformed string makes the Uri
                    // constructor throw, which is logged and rethrown.
                    string href = Convert.ToString(sourceItem.Properties["href"]);
                    if (!string.IsNullOrEmpty(href))
                    {
                        Uri uri = new Uri(href, UriKind.RelativeOrAbsolute);
                        if (uri.IsAbsoluteUri)
                        {
                            ecmHostIpAddress = uri.DnsSafeHost + "##";//resolver consumes this format
                        }

                    }
                    // Computed once and shared by every request built below.
                    var targetId = GetItemUrl(targetItem);
                    List<RegisterUrlRequest> itemUrls = new List<RegisterUrlRequest>();
                    // With an ID and either no version or a data item, one request keyed
                    // "host##id" is built. With an ID and version on a non-data item,
                    // "host##id##version" is built, plus "host##id" when last version. For
                    // example, ID 1234, version 3 and host "ecmhost" give "ecmhost##1234##3" and
                    // "ecmhost##1234".
                    if (liveLinkId != null)
                    {
                        if (versionNumber == null || sourceItem.IsDataItem)
                        {
                            var _registerUrlRequest = new RegisterUrlRequest()
                            {
                                EcmType = InfoStoreType.LiveLink.ToString(),
                                SourceItemId = ecmHostIpAddress + liveLinkId.ToString(),
                                TargetItemId = targetId,
                                TargetParentId = (targetItem.Parent == null) ? string.Empty : (targetItem.Parent as InfoItem).Url,
                                IsLeafItem = (targetItem is SPS2003File),
                                ParentGuid = ParentGuid,
                                ItemName = targetItem.Name,
                                CommittedItemID = SrcItemId,
                                CommittedItemUniqueID = targetItem.InfoItemUniqueId,
                                IsURLMapRegisterRequired = true
                            };
                            itemUrls.Add(_registerUrlRequest);
                        }
                    }
                    // This condition is the complement of the inner one above for non-null IDs, so
                    // exactly one of the two blocks runs when liveLinkId is set.
                    if (liveLinkId != null && versionNumber != null && !sourceItem.IsDataItem)
                    {
                        var _registerUrlRequest = new RegisterUrlRequest()
                        {
                            EcmType = InfoStoreType.LiveLink.ToString(),
                            SourceItemId = ecmHostIpAddress + liveLinkId.ToString() + "##" + versionNumber.ToString(),
                            TargetItemId = targetId,
                            TargetParentId = (targetItem.Parent == null) ? string.Empty : (targetItem.Parent as InfoItem).Url,
                            IsLeafItem = (targetItem is SPS2003File),
                            ParentGuid = ParentGuid,
                            ItemName = targetItem.Name,
                            CommittedItemID = SrcItemId,
                            CommittedItemUniqueID = targetItem.InfoItemUniqueId,
                            IsURLMapRegisterRequired = true
                        };
                        itemUrls.Add(_registerUrlRequest);
                        // Only the last version also claims the version-less key, so "host##id"
                        // resolves to the newest copy.
                        if (sourceItem.IsLastVersion)
                        {
                            var _registerUrlRequestForVersions = new RegisterUrlRequest()
                            {
                                EcmType = InfoStoreType.LiveLink.ToString(),
                                SourceItemId = ecmHostIpAddress + liveLinkId.ToString(),
                                TargetItemId = targetId,
                                TargetParentId = (targetItem.Parent == null) ? string.Empty : (targetItem.Parent as InfoItem).Url,
                                IsLeafItem = (targetItem is SPS2003File),
                                ParentGuid = ParentGuid,
                                ItemName = targetItem.Name,
                                CommittedItemID = SrcItemId,
                                CommittedItemUniqueID = targetItem.InfoItemUniqueId,
                                IsURLMapRegisterRequired = true
                            };
                            itemUrls.Add(_registerUrlRequestForVersions);
                        }
                    }
                    // Always added, even when liveLinkId is null. It uses UrlForReports as its
                    // source, turns map registration off, is the only request with a CreatedDate,
                    // and uses DisplayName for SPS2003Wss targets.
                    var _registerUrlRequestModified = new RegisterUrlRequest()
                    {
                        EcmType = InfoStoreType.LiveLink.ToString(),
                        SourceItemId = sourceItem.UrlForReports,
                        TargetItemId = targetId,
                        TargetParentId = (targetItem.Parent == null) ? string.Empty : (targetItem.Parent as InfoItem).Url,
                        IsLeafItem = (targetItem is SPS2003File),
                        ParentGuid = ParentGuid,
                        ItemName = (targetItem is SPS2003Wss) ? targetItem.DisplayName : targetItem.Name,
                        CommittedItemID = SrcItemId,
                        CommittedItemUniqueID = targetItem.InfoItemUniqueId,
                        CreatedDate = DateTime.Now.ToString("yyyy/MM/dd HH:mm"),
                        IsURLMapRegisterRequired = false
                    };
                    itemUrls.Add(_registerUrlRequestModified);

                    // The boolean result is not checked. Failures only surface as exceptions.
                    contentManager.RegisterItem(itemUrls.ToArray(), sourceItem.Url);
                }
                catch (Exception ex)
                {
                    Log.WriteLine(LogLevel.FATAL, "RedirectorService", @"Failed to register the item '{0}' to the Link Resolver Service.", sourceItem.Url, ex);

                    Exception baseException = ex;
                    if (ex.InnerException != null)
                        baseException = ex.InnerException;

                    Log.WriteLine(LogLevel.DEBUG, this, baseException.Message, baseException);

                    // Rethrows after logging, unlike the other register classes, which return
                    // false.
                    throw;
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Same selection as AquaLogicURLRegister.GetItemUrl, but without cutting at a comma.
        /// </summary>
        protected static string GetItemUrl(InfoItem item)
        {
            string itemId = string.Empty;
            //Preference for Manifest directory first
            if (Options.OptionMigrationApi_IsUsing)
            {
                if (item.Url != null)
                    itemId = item.Url;
            }
            else
            {
                //Promote DMA behavior, if it works for this connector
                if (item.UrlForReports != null)
                    itemId = item.UrlForReports;
                else if (item.UrlForOpenCommand != null)
                    itemId = item.UrlForOpenCommand;
                else if (item.Properties["href"] != null)
                    itemId = item.Properties["href"].ToString();
                else if (item.Url != null)
                    itemId = item.Url;
            }

            return itemId;
        }

        /// <summary>
        /// Sends the given requests, keyed by the source Url. Returns true on success and logs and
        /// rethrows any exception.
        /// </summary>
        public bool UnRegisterFromRedirectorService(ISPSContentsManager contentManager, InfoItem sourceItem, List<RegisterUrlRequest> itemUrls)
        {
            try
            {
                contentManager.UnRegisterItem(itemUrls.ToArray(), sourceItem.Url);
            }
            catch (Exception ex)
            {
                Log.WriteLine(LogLevel.FATAL, "RedirectorService", @"Failed to unregister the item '{0}' at the Link Resolver Service.", sourceItem.Url, ex);

                Exception baseException = ex;
                if (ex.InnerException != null)
                    baseException = ex.InnerException;

                Log.WriteLine(LogLevel.DEBUG, this, baseException.Message, baseException);

                throw;
            }

            return true;
        }

        //added for Redirection
        public List<RegisterUrlRequest> GetAllAssociatedUrlsOfItem(InfoItem sourceItem)
        {
            // A null source gives null rather than an empty list.
            if (sourceItem == null) return null;
            try
            {
                // Builds one request for each non-null value of "liveLinkId" and "downloadUrl", in
                // that order. Each has only EcmType, the raw value as SourceItemId, and the source
                // parent's Url. No host prefix is added.
                object liveLinkId = sourceItem.Properties["liveLinkId"];
                object downloadUrl = sourceItem.Properties["downloadUrl"];
                return new List<Object>() { liveLinkId, downloadUrl }.Where(sourceInfo => sourceInfo != null).Select(sourceInfo => new RegisterUrlRequest()
                {
                    EcmType = sourceItem.InfoStore.InfoStoreType.ToString(),
                    SourceItemId = sourceInfo.ToString(),
                    TargetParentId = (sourceItem.Parent as InfoItem).Url
                }).ToList();
            }
            catch (Exception ex)
            {
                // Logs with the unregister wording, then rethrows.
                Log.WriteLine(LogLevel.FATAL, "RedirectorService", @"Failed to unregister the item '{0}' at the Link Resolver Service.", sourceItem.Url, ex);

                Exception baseException = ex;
                if (ex.InnerException != null)
                    baseException = ex.InnerException;

                Log.WriteLine(LogLevel.DEBUG, this, baseException.Message, baseException);

                throw;
            }
        }
    }

    #endregion

    #region LotusNotesURLResolver (RedirectorService)

    /// <summary>
    /// Registers InfoStoreType.LotusNotes sources with one request that carries no URL-map entry.
    /// </summary>
    internal class LotusNotesURLRegister : IURLRedirRegister
    {
        /// <summary>
        /// Returns false for a null source, another store type, a missing identifier property, or a
        /// caught exception. Otherwise it returns RegisterItem's result.
        /// </summary>
        public bool RegisterToRedirectorService(ISPSContentsManager contentManager, InfoItem sourceItem, InfoItem targetItem)
        {
            var urlRegisterRequest = new RegisterUrlRequest();

            string parentIdGuid = string.Empty;
            if (targetItem is SPS2003File)
            {
                parentIdGuid = (targetItem as SPS2003File).GetParentList().Guid.ToString();
                urlRegisterRequest.CommittedItemID = (targetItem as SPS2003File).SpsId;
                urlRegisterRequest.IsLeafItem = true;
            }
            else if (targetItem is SPS2003Folder)
            {
                parentIdGuid = (targetItem as SPS2003Folder).GetParentList().Guid.ToString();
                urlRegisterRequest.CommittedItemID = (targetItem as SPS2003Folder).SpsId;
            }
            else if (targetItem is SPS2003Site)
            {
                parentIdGuid = (targetItem.Parent as SPS2003Site)?.Guid.ToString() ?? string.Empty;
            }



            if (sourceItem != null && sourceItem.InfoStore.InfoStoreType == InfoStoreType.LotusNotes)
            {
                // Without a "LotusNotes.Identifier" property the item is skipped before any
                // service call.
                if (sourceItem.Properties["LotusNotes.Identifier"] == null)
                    return false;
                bool isSuccess = false;
                try
                {
                    urlRegisterRequest.EcmType = sourceItem.InfoStore.InfoStoreType.ToString();
                    // Source ID fallback order is UrlForReports, UrlForOpenCommand, "href", then
                    // Url.
                    if (sourceItem.UrlForReports != null)
                        urlRegisterRequest.SourceItemId = sourceItem.UrlForReports;
                    else if (sourceItem.UrlForOpenCommand != null)
                        urlRegisterRequest.SourceItemId = sourceItem.UrlForOpenCommand;
                    else if (sourceItem.Properties["href"] != null)
                        urlRegisterRequest.SourceItemId = sourceItem.Properties["href"].ToString();
                    else if (sourceItem.Url != null)
                        urlRegisterRequest.SourceItemId = sourceItem.Url;

                    // The target ID uses the same order as the source, with no rewriting.
                    if (targetItem.UrlForReports != null)
                        urlRegisterRequest.TargetItemId = targetItem.UrlForReports;
                    else if (targetItem.UrlForOpenCommand != null)
                        urlRegisterRequest.TargetItemId = targetItem.UrlForOpenCommand;
                    else if (targetItem.Properties["href"] != null)
                        urlRegisterRequest.TargetItemId = targetItem.Properties["href"].ToString();
                    else if (targetItem.Url != null)
                        urlRegisterRequest.TargetItemId = targetItem.Url;

                    urlRegisterRequest.TargetParentId = (targetItem.Parent == null) ? string.Empty : (targetItem.Parent as InfoItem).Url;
                    urlRegisterRequest.IsLeafItem = (targetItem is SPS2003File);
                    urlRegisterRequest.CommittedItemUniqueID = targetItem.InfoItemUniqueId;
                    // Map registration is off, as in the HummingbirdDM class.
                    urlRegisterRequest.IsURLMapRegisterRequired = false;
                    List<RegisterUrlRequest> lstRequest = new List<RegisterUrlRequest>(1);
                    urlRegisterRequest.ParentGuid = parentIdGuid;
                    urlRegisterRequest.CreatedDate = DateTime.Now.ToString("yyyy/MM/dd HH:mm");

                    urlRegisterRequest.ItemName = targetItem.Name;
                    if (targetItem is SPS2003Wss)
                    {
                        urlRegisterRequest.ItemName = targetItem.DisplayName;
                    }
                    lstRequest.Add(urlRegisterRequest);
                    // Exceptions here are logged below, and the method then returns false.
                    isSuccess = contentManager.RegisterItem(lstRequest.ToArray(), sourceItem.Url);
                }
                catch (Exception ex)
                {
                    Log.WriteLine(LogLevel.FATAL, "RedirectorService", @"Failed to register the item '{0}' to the Link Resolver Service.", targetItem.Url, ex);
                    Exception baseException = ex;
                    if (ex.InnerException != null)
                        baseException = ex.InnerException;
                    Log.WriteLine(LogLevel.DEBUG, this, baseException.Message, baseException);
                }
                return isSuccess;
            }
            return false;
        }
    }

    #endregion
}
