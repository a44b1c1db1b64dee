/*
 * Registers a migrated item with the link resolver by collecting the ways the source can be
 * addressed and mapping each one to the matching target address. RegisterToRedirectorService pulls
 * pairs lazily from GetItemsUrlPairs, which fans out to the site, file, list and related-item
 * generators. It then adds listing-content, list-view and parent-qualified ID entries and sends
 * everything in one RegisterItem call. One case-insensitive set of handled source URLs is shared
 * by the item and view generators, so the generator order decides which target a repeated source
 * keeps.
 */
using Talnelio.Common;
using Talnelio.Common.SPS2003Handler;
using Talnelio.Common.SPS2007LinkResolverService;

namespace Talnelio.DE2.SPS2003.HelperClasses.URLRedir
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Xml;

    using Talnelio.DE2.BusinessLogic;

    /// <summary>
    /// Holds no state; each call works only on its arguments and on the handled-URL set it creates.
    /// </summary>
    internal class SharePointURLRegistrationHandler : SharePointURLRegistrationBaseHandler, IURLRedirRegister
    {
        /// <summary>
        /// Returns false only when sourceItem is null. Returns true once RegisterItem completes;
        /// any exception inside the try is logged and rethrown.
        /// </summary>
        public bool RegisterToRedirectorService(ISPSContentsManager contentManager, InfoItem sourceItem, InfoItem targetItem)
        {
            string spsId = string.Empty;
            string parentGuid = string.Empty;
            // The parent list GUID and SpsId are filled only for file or folder targets; for any
            // other target both stay empty in every request. They are read before sourceItem is
            // checked for null.
            if (targetItem is SPS2003File)
            {
                parentGuid = (targetItem as SPS2003File).GetParentList().Guid.ToString();
                spsId = (targetItem as SPS2003File).SpsId;
            }
            else if (targetItem is SPS2003Folder)
            {
                parentGuid = (targetItem as SPS2003Folder).GetParentList().Guid.ToString();
                spsId = (targetItem as SPS2003Folder).SpsId;
            }

            if (sourceItem == null) return false;

            try
            {
                var request = new List<RegisterUrlRequest>();
                // Shared by GetItemsUrlPairs and GetViewsUrlPairsForList. Ignoring case means
                // source URLs that differ only in letter case count as one.
                var handledUrls = new HashSet<string>(StringComparer.InvariantCultureIgnoreCase);

                // Holds the target of the first pair produced for an SPS2003 source and later
                // becomes the target of the listing-content entry. It stays empty when no pair was
                // produced.
                string firstContentQueryTargetUrl = "";

                InfoStoreType sourceInfoStoreType = sourceItem.InfoStore.InfoStoreType;
                // The pairs are generated lazily, so exceptions thrown by the generators surface
                // during this loop and reach the outer catch.
                foreach (KeyValuePair<string, string> urlPair in GetItemsUrlPairs(sourceItem, targetItem, handledUrls))
                {
                    // Only the first pair's target is captured. When both items have IDs, that
                    // pair is the braced ID pair rather than a URL.
                    if (sourceInfoStoreType == InfoStoreType.SPS2003 && firstContentQueryTargetUrl == "")
                    { 
                        firstContentQueryTargetUrl = urlPair.Value;
                    }

                    // Item pairs use the target parent's URL as the parent and count as leaf
                    // entries only for file targets. Apart from listing content, this is the only
                    // group that carries the committed item IDs.
                    var r = new RegisterUrlRequest()
                    {
                        EcmType = sourceItem.InfoStore.InfoStoreType.ToString(),
                        SourceItemId = urlPair.Key,
                        TargetItemId = urlPair.Value,
                        TargetParentId = targetItem.Parent == null ? string.Empty : targetItem.Parent.Url,
                        IsLeafItem = targetItem is SPS2003File,
                        IsURLMapRegisterRequired = true,
                        ParentGuid = parentGuid,
                        ItemName = targetItem.Name,
                        CommittedItemID = spsId,
                        CommittedItemUniqueID = targetItem.InfoItemUniqueId,
                    };
                    request.Add(r);
                }

                if (sourceInfoStoreType == InfoStoreType.SPS2003 && sourceItem is SPS2003File)
                {
                    // A failure here is logged at information level and swallowed, so the
                    // remaining requests are still built and sent.
                    try
                    {
                        if (sourceItem.Properties["ListingContent"] != null)
                        {
                            // The source key is a listing-view address built from the item name;
                            // for example, a name of 42 gives /txtlstvw.aspx?LstID=42. This entry
                            // bypasses handledUrls.
                            string listingTargetUrl = "/txtlstvw.aspx?LstID=" + sourceItem.Name;

                            RegisterUrlRequest r = new RegisterUrlRequest
                            {
                                EcmType = sourceItem.InfoStore.InfoStoreType.ToString(),
                                SourceItemId = listingTargetUrl,
                                TargetItemId = firstContentQueryTargetUrl,
                                TargetParentId = targetItem.Url,
                                IsLeafItem = false,
                                ParentGuid = parentGuid,
                                ItemName = targetItem.Name,
                                CommittedItemID = spsId,
                                CommittedItemUniqueID = targetItem.InfoItemUniqueId,
                                IsURLMapRegisterRequired = true,
                            };
                            request.Add(r);
                        }
                    }
                    catch (Exception e)
                    {
                        Log.WriteLine(LogLevel.Information, "RedirectorService", "Failed to register the listing content of area listing item '{0}' to the Link Resolver Service.",
                            sourceItem.Url, e);
                    }
                }

                // View pairs pass through the same handledUrls set, so a view URL already produced
                // as an item URL is not registered again. These requests carry no committed item
                // IDs.
                if (sourceItem is SPS2003BaseList && targetItem is SPS2003BaseList)
                {
                    foreach (KeyValuePair<string, string> urlPair in GetViewsUrlPairsForList(sourceItem, targetItem, handledUrls))
                    {
                        var r = new RegisterUrlRequest()
                        {
                            EcmType = sourceItem.InfoStore.InfoStoreType.ToString(),
                            SourceItemId = urlPair.Key,
                            TargetItemId = urlPair.Value,
                            TargetParentId = targetItem.Url,
                            IsLeafItem = false,
                            ParentGuid = parentGuid,
                            ItemName = targetItem.Name,
                            IsURLMapRegisterRequired = true
                        };
                        request.Add(r);
                    }
                }

                // Applies to SPS2003 sources that have a parent. The entry bypasses handledUrls
                // and is added even when either ID is empty.
                if (sourceItem.InfoStore.InfoStoreType == InfoStoreType.SPS2003 && sourceItem.Parent != null)
                {
                    string sourceItemId = GetItemId(sourceItem) + "_" + sourceItem.Parent.Url;
                    string targetItemId = GetItemId(targetItem);
                    var r = new RegisterUrlRequest()
                    {
                        EcmType = sourceItem.InfoStore.InfoStoreType.ToString(),
                        SourceItemId = sourceItemId,
                        TargetItemId = targetItemId,
                        TargetParentId = targetItem.Url,
                        IsLeafItem = false,
                        ParentGuid = parentGuid,
                        ItemName = targetItem.Name,
                        IsURLMapRegisterRequired = true
                    };
                    request.Add(r);
                }

                // All collected requests are sent in a single call, tagged with the source item's
                // URL.
                contentManager.RegisterItem(request.ToArray(), sourceItem.Url);
            }
            catch (Exception ex)
            {
                Log.WriteLine(LogLevel.Information, "RedirectorService", "Failed to register the item '{0}' to the Link Resolver Service.", sourceItem.Url, ex);
                // The inner exception's message, when there is one, is logged as an error. The
                // bare throw then rethrows the original exception with its stack trace intact.
                var exToThrow = ex;
                if (ex.InnerException != null)
                    exToThrow = ex.InnerException;
                // Log the error
                Log.WriteLine(LogLevel.Error, this, exToThrow.Message, exToThrow);
                throw;
            }

            return true;
        }

        private static string GetContentQueryWpSpecificUrl(InfoItem item)
        {
            InfoItem node = item.Parent;
            string result = node.Url, rootUrl = node.Url;

            while (!(node is IRootCompositeInfoItem))
            {
                rootUrl = node.Url;
                node = node.Parent;
            }

            return result.Replace(rootUrl, "~sitecollection");
        }

        /// <summary>
        /// Yields pairs in a fixed order: the ID pair, positional URL pairs, then type-specific
        /// groups for lists, sites and files. Only the ID pair skips handledUrls. AddPair keeps the
        /// first pair per source URL, so earlier groups take precedence.
        /// </summary>
        private static IEnumerable<KeyValuePair<string, string>> GetItemsUrlPairs(InfoItem sourceItem, InfoItem targetItem, HashSet<string> handledUrls)
        {
            string sourceId = GetItemId(sourceItem);
            string targetId = GetItemId(targetItem);

            if (!string.IsNullOrEmpty(sourceId) && !string.IsNullOrEmpty(targetId)) yield return new KeyValuePair<string, string>(sourceId, targetId);

            var sourceUrls = GetItemUrls(sourceItem);
            var targetUrls = GetItemUrls(targetItem);
            // URLs are matched by position, so lists of different lengths cannot be paired and all
            // positional URL pairs are skipped.
            if (sourceUrls.Count == targetUrls.Count)
            for (var i = 0; i < sourceUrls.Count; i++)
            {
                var sourceUrl = sourceUrls[i];
                var targetUrl = targetUrls[i];
                if (!string.IsNullOrEmpty(sourceUrl) && !string.IsNullOrEmpty(targetUrl))
                {
                    var sourceUri = new Uri(sourceUrl, UriKind.RelativeOrAbsolute);
                    var targetUri = new Uri(targetUrl, UriKind.RelativeOrAbsolute);
                    if (sourceUri.IsAbsoluteUri && targetUri.IsAbsoluteUri)
                    {
                        var pair = AddPair(sourceUri.PathAndQuery, targetUri.PathAndQuery, handledUrls);
                        if (pair != null) yield return pair.Value;
                        pair = AddPair(sourceUri.AbsoluteUri, targetUri.AbsoluteUri, handledUrls);
                        if (pair != null) yield return pair.Value;
                        if (sourceUri.AbsolutePath != sourceUri.PathAndQuery)
                        {
                            pair = AddPair(sourceUri.AbsolutePath, targetUri.AbsolutePath, handledUrls);
                            if (pair != null) yield return pair.Value;
                        }
                    }
                }
            }

            if (sourceItem is SPS2003BaseList && targetItem is SPS2003BaseList)
            {
                // Maps the ~sitecollection form of the list's parent URL, as produced by
                // GetContentQueryWpSpecificUrl.
                KeyValuePair<string, string>? pair = AddPair(GetContentQueryWpSpecificUrl(sourceItem),
                                                             GetContentQueryWpSpecificUrl(targetItem),
                                                             handledUrls);
                if (pair != null) yield return pair.Value;

                SPS2003BaseList sourceDoclibItem = sourceItem as SPS2003BaseList;
                SPS2003BaseList targetDoclibItem = targetItem as SPS2003BaseList;
                if (null != sourceDoclibItem && null != targetDoclibItem)
                {
                    Uri sourceDoclibUrl = new Uri(GetItemUrl(sourceDoclibItem), UriKind.RelativeOrAbsolute);
                    Uri targetDoclibUrl = new Uri(GetItemUrl(targetDoclibItem), UriKind.RelativeOrAbsolute);
                    // Only web page library sources whose URLs are absolute on both sides get the
                    // Home.aspx entry. The source key is path-only, for example
                    // /sites/a/Pages/Home.aspx, while the target keeps its scheme and host.
                    if ((int)SPListTemplateType.WebPageLibrary == sourceDoclibItem.ServerTemplate && sourceDoclibUrl.IsAbsoluteUri && targetDoclibUrl.IsAbsoluteUri)
                    {
                        var hardCodedPair = AddPair(sourceDoclibUrl.AbsolutePath + "/Home.aspx",
                            targetDoclibUrl.GetLeftPart(UriPartial.Authority) + targetDoclibUrl.AbsolutePath + "/Home.aspx", handledUrls);
                        if (hardCodedPair != null) yield return hardCodedPair.Value;
                    }
                }
            }

            // Sites get their default and welcome page pairs here; their Quick Launch pairs are
            // produced last.
            if (sourceItem is SPS2003Site && targetItem is SPS2003Site)
            {
                foreach (KeyValuePair<string, string> url in GetSitesAdditionalUrlPairs(sourceItem, targetItem))
                {
                    var localPair = AddPair(url.Key, url.Value, handledUrls);
                    if (localPair != null) yield return localPair.Value;
                }
            }

            if (sourceItem is SPS2003File && targetItem is SPS2003File)
            {
                // Files map their thumbnail and web image URLs, the SPS2013 related-item ID and
                // the list-relative form of their URL.
                foreach (KeyValuePair<string, string> url in GetItemAdditionalUrlPairs(sourceItem, targetItem, "EncodedAbsThumbnailUrl"))
                {
                    var localPair = AddPair(url.Key, url.Value, handledUrls);
                    if (localPair != null) yield return localPair.Value;
                }

                foreach (KeyValuePair<string, string> url in GetItemAdditionalUrlPairs(sourceItem, targetItem, "EncodedAbsWebImgUrl"))
                {
                    var localPair = AddPair(url.Key, url.Value, handledUrls);
                    if (localPair != null) yield return localPair.Value;
                }

				foreach (KeyValuePair<string, string> url in GetUrlPairsForRelatedItems(sourceItem as SPS2003File, targetItem as SPS2003File))
                {
                    var localPair = AddPair(url.Key, url.Value, handledUrls);
                    if (localPair != null) yield return localPair.Value;
                }

				// Walks up to the nearest SPS2003BaseList ancestor; the file is expected to sit
				// below one.
				var parentList = sourceItem.Parent;
                while (!(parentList is SPS2003BaseList))
                {
                    parentList = parentList.Parent;
                }

				// Gets source item inside web part url
                if (sourceItem.Url.Contains(parentList.DisplayName))
                {
                    var urlInsideWP = sourceItem.Url.Substring(sourceItem.Url.IndexOf(parentList.DisplayName));
                    if (!string.IsNullOrEmpty(urlInsideWP))
                    {
                        var pair = AddPair(urlInsideWP, targetItem.Url, handledUrls);
                        if (pair != null) yield return pair.Value;
                    }
                }
            }

            // Quick Launch links run last, so they lose to any site pair produced earlier for the
            // same source URL.
            if (sourceItem is SPS2003Site && targetItem is SPS2003Site)
            {
                foreach (KeyValuePair<string, string> urlPair in GetSitesSpecialLinkUrlPairs(sourceItem, targetItem))
                {
                    var localPair = AddPair(urlPair.Key, urlPair.Value, handledUrls);
                    if (localPair != null) yield return localPair.Value;
                }
            }
        }

        /// <summary>
        /// Matches each source view to a target view by case-insensitive title and skips views with
        /// no match. Pairs are collected into a list first because C# does not allow yield return
        /// inside a try block that has a catch; they then pass through handledUrls.
        /// </summary>
        private static IEnumerable<KeyValuePair<string, string>> GetViewsUrlPairsForList(InfoItem sourceItem, InfoItem targetItem, HashSet<string> handledUrls)
        {
            var list = new List<KeyValuePair<string, string>>();

            var sourceBaseList = sourceItem as SPS2003BaseList;
            var targetBaseList = targetItem as SPS2003BaseList;

            if (sourceBaseList != null && targetBaseList != null)
            {
                // tUri holds the source list URL and oUri holds the target list URL.
                var tUri = new Uri(GetItemUrl(sourceBaseList), UriKind.RelativeOrAbsolute);
                var oUri = new Uri(GetItemUrl(targetBaseList), UriKind.RelativeOrAbsolute);

                if (sourceBaseList.Views != null && targetBaseList.Views != null && targetBaseList.Views.Count > 0)
                {
                    foreach (SPHandlerView sourceView in sourceBaseList.Views)
                    {
                        SPHandlerView targetView = targetBaseList.Views.Find(v => string.Compare(v.Title, sourceView.Title, true) == 0);

                        string sUrl = sourceView.ServerRelativeUrl;
                        if (targetView != null)
                        {
                            string oUrl = targetView.ServerRelativeUrl;

                            // File-based views are rebuilt from the source list path plus the
                            // view's Url. The prefix runs up to and including the slash before
                            // /Lists/, or otherwise up to the last slash. For example,
                            // /sites/a/Lists/Tasks with view Url Lists/Tasks/My.aspx gives
                            // /sites/a/Lists/Tasks/My.aspx; a path with no slash uses the view Url
                            // alone.
                            if (sourceView.Source == SPViewSource.File)
                            {
                                String pathQuery = tUri.PathAndQuery;
                                if (!string.IsNullOrEmpty(pathQuery))
                                {
                                    var index = pathQuery.LastIndexOf('/');
                                    if (index != -1)
                                    {
                                        var indexOfListsKeyword = pathQuery.IndexOf("/Lists/");
                                        if (indexOfListsKeyword == -1)
                                            sUrl = pathQuery.Substring(0, index + 1) + sourceView.Url;
                                        else
                                            sUrl = pathQuery.Substring(0, indexOfListsKeyword + 1) + sourceView.Url;
                                    }
                                    else
                                        sUrl = sourceView.Url;
                                }
                            }

                            // Views backed by a list data source use their Url as it is, on either
                            // side.
                            if (sourceView.Source == SPViewSource.ListDataSource)
                                sUrl = sourceView.Url;

                            if (targetView.Source == SPViewSource.ListDataSource)
                                oUrl = targetView.Url;

                            if (targetView != null && !string.IsNullOrEmpty(sUrl) && !string.IsNullOrEmpty(oUrl))
                            {
                                try
                                {
                                    // Each matched view gives up to three pairs. The first maps
                                    // server-relative URLs, the second adds each list's scheme and
                                    // host when both list URLs are absolute, and the third maps
                                    // braced view IDs when both are set and differ. An exception
                                    // here silently drops the rest of that view's pairs.
                                    list.Add(new KeyValuePair<string, string>(sUrl, oUrl));
                                    if (tUri.IsAbsoluteUri && oUri.IsAbsoluteUri)
                                    {
                                        list.Add(new KeyValuePair<string, string>(tUri.GetLeftPart(UriPartial.Authority) + sUrl, oUri.GetLeftPart(UriPartial.Authority) + oUrl));
                                    }
                                    if (sourceView.Id != Guid.Empty && targetView.Id != Guid.Empty && sourceView.Id != targetView.Id)
                                    {
                                        list.Add(new KeyValuePair<string, string>(sourceView.Id.ToString("B").ToUpper(), targetView.Id.ToString("B").ToUpper()));
                                    }
                                }
                                catch { }
                            }
                        }
                    }
                }

                if (list.Count != 0)
                {
                    foreach (var url in list)
                    {
                        var localPair = AddPair(url.Key, url.Value, handledUrls);
                        if (localPair != null) yield return localPair.Value;
                    }
                }
            }
        }

        private static IEnumerable<KeyValuePair<string, string>> GetSitesSpecialLinkUrlPairs(InfoItem sourceItem, InfoItem targetItem)
        {
            var sourceSite = sourceItem as SPS2003Site;
            var targetSite = targetItem as SPS2003Site;

            if (sourceSite != null && targetSite != null)
            {
                // An empty Quick Launch value yields nothing, not even the viewlsts.aspx pairs.
                if (string.IsNullOrEmpty(sourceSite.QuickLaunch)) yield break;

                // Both the absolute viewlsts.aspx URL and its path map to the target site's page;
                // a relative source site URL skips these two pairs.
                var sourceUri = new Uri(sourceSite.Url + "/_layouts/viewlsts.aspx", UriKind.RelativeOrAbsolute);
                if (sourceUri.IsAbsoluteUri)
                {
                    yield return new KeyValuePair<string, string>(sourceUri.OriginalString, targetSite.Url + "/_layouts/viewlsts.aspx");
                    yield return new KeyValuePair<string, string>(sourceUri.PathAndQuery, targetSite.Url + "/_layouts/viewlsts.aspx");
                }

                using (TextReader streamReader = new StringReader(sourceSite.QuickLaunch))
                using (XmlReader reader = XmlReader.Create(streamReader))
                {
                    while (reader.Read())
                    {
                        if (reader.IsStartElement("Node"))
                        {
                            string sourceUrl = XmlUtils.GetAttribute<string>(reader, "Url");
                            if (sourceUrl != null && sourceUrl.Contains("_layouts"))
                            {
                                string targetUrl = targetSite.Url;
                                int index = sourceUrl.IndexOf("_layouts");
                                string stringToAppend = sourceUrl.Substring(index);
                                targetUrl += "/" + stringToAppend;
                                if (!string.IsNullOrEmpty(sourceUrl) && !string.IsNullOrEmpty(targetUrl))
                                {
                                    yield return new KeyValuePair<string, string>(sourceUrl, targetUrl);
                                    // The same page under the source site URL is also registered
                                    // when it differs from the node's own Url, ignoring case. None
                                    // of these pairs are deduplicated here; the caller passes them
                                    // through AddPair.
                                    var relativeSourceUrl = sourceSite.Url + "/" + stringToAppend;
                                    if (String.Compare(sourceUrl, relativeSourceUrl, true) != 0)
                                    {
                                        yield return new KeyValuePair<string, string>(relativeSourceUrl, targetUrl);
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        private static IEnumerable<KeyValuePair<string, string>> GetSitesAdditionalUrlPairs(InfoItem sourceItem, InfoItem targetItem)
        {
            var sourceSite = sourceItem as SPS2003Site;
            var targetSite = targetItem as SPS2003Site;

            if (sourceSite == null || targetSite == null) yield break;

            // SPS2010 target stores map to the target's welcome page, and other stores map to the
            // target site URL.
            string targetUrl = targetSite.InfoStore.InfoStoreType == InfoStoreType.SPS2010 ? targetSite.WelcomePageUrl : targetSite.Url;

            var sourceUri = new Uri(GetItemUrl(sourceSite), UriKind.RelativeOrAbsolute);

            if (sourceUri.IsAbsoluteUri)
            {
                // the welcome page url for some sites is:
                // sourcePath/WebName/Default.aspx
                // and in the documents/file element the welcome page url is usually: 
                // sourcePath/WebName/Pages/Default.aspx
                // therefore we handle this just like all the servers despite the type of this sharepoint version in its migration:
                // IE: Source --> Target 
                //	   sourcePath/WebName/Pages/Default.aspx --> targetPath/Pages/Default.aspx

                string sourceUrl;
                // The check ignores case. The Pages branch maps to the target site's
                // WelcomePageUrl directly instead of to targetUrl.
                if (sourceSite.WelcomePageUrl != null && sourceSite.WelcomePageUrl.ToLower().Contains("/pages/default.aspx"))
                {
                    sourceUrl = sourceUri.PathAndQuery + "/Pages/default.aspx";
                    yield return new KeyValuePair<string, string>(sourceUrl, targetSite.WelcomePageUrl);
                }
                else
                {
                    sourceUrl = sourceUri.PathAndQuery + "/default.aspx";
                    yield return new KeyValuePair<string, string>(sourceUrl, targetUrl);
                }
            }

            // The remaining pairs are produced only when a target URL exists.
            if (string.IsNullOrEmpty(targetUrl)) yield break;

            // Without a welcome page, the source default.aspx maps to the target site URL, first
            // path-to-path when both are absolute and then full-to-full. With a welcome page, that
            // page maps to targetUrl, and a relative welcome page is also registered joined to the
            // source site URL.
            if (string.IsNullOrEmpty(sourceSite.WelcomePageUrl))
            {
                string sourceUrl = GetItemUrl(sourceSite) + "/default.aspx";
                String newTargetUrl = GetItemUrl(targetSite);
                if (string.IsNullOrEmpty(newTargetUrl))
                {
                    yield break;
                }
                var sUri1 = new Uri(sourceUrl, UriKind.RelativeOrAbsolute);
                var oUri1 = new Uri(newTargetUrl, UriKind.RelativeOrAbsolute);

                if (sUri1.IsAbsoluteUri && oUri1.IsAbsoluteUri)
                {
                    yield return new KeyValuePair<string, string>(sUri1.PathAndQuery, oUri1.PathAndQuery);
                }
                yield return new KeyValuePair<string, string>(sourceUrl, newTargetUrl);
            }
            else
            {
                yield return new KeyValuePair<string, string>(sourceSite.WelcomePageUrl, targetUrl);
                Uri defaultPageRelativeUri;
                if (Uri.TryCreate(sourceSite.WelcomePageUrl, UriKind.Relative, out defaultPageRelativeUri))
                {
                    yield return new KeyValuePair<string, string>(sourceSite.Url + "/" + sourceSite.WelcomePageUrl, targetUrl);
                }
                Log.WriteLine(LogLevel.Information, "RedirectorService", "Registered welcome page url of source site '{0}' to the Link Resolver Service.",
                              sourceSite.WelcomePageUrl);
            }
        }

        /// <summary>
        /// Reads the same property on both items. It must be defined in both property sets and hold
        /// non-empty values. When both values are absolute, their paths are mapped first, followed
        /// by the raw values.
        /// </summary>
        private static IEnumerable<KeyValuePair<string, string>> GetItemAdditionalUrlPairs(InfoItem sourceItem, InfoItem targetItem, string propertyName)
        {
            InfoItemProperty ip1 = sourceItem.PropertySet[propertyName];
            InfoItemProperty ip2 = targetItem.PropertySet[propertyName];
            if (ip1 != null && ip2 != null && sourceItem.Properties[propertyName] != null && targetItem.Properties[propertyName] != null)
            {
                String sourceThumbnailUrl = sourceItem.Properties[propertyName].ToString();
                String targetThumbnailUrl = targetItem.Properties[propertyName].ToString();

                if (!String.IsNullOrEmpty(sourceThumbnailUrl) && !String.IsNullOrEmpty(targetThumbnailUrl))
                {
                    var sUri1 = new Uri(sourceThumbnailUrl, UriKind.RelativeOrAbsolute);
                    var oUri1 = new Uri(targetThumbnailUrl, UriKind.RelativeOrAbsolute);
                    if (sUri1.IsAbsoluteUri && oUri1.IsAbsoluteUri)
                    {
                        yield return new KeyValuePair<string, string>(sUri1.AbsolutePath, oUri1.AbsolutePath);
                    }
                    yield return new KeyValuePair<string, string>(sourceThumbnailUrl, targetThumbnailUrl);
                }
            }
        }

        /// <summary>
        /// Runs only for SPS2013 source stores, and only when both items have an SpsId and sit in a
        /// list with a non-empty GUID directly under a site. The source key is LISTGUID##id and the
        /// target key is WEBGUID##LISTGUID##id, with each GUID in uppercase "D" format without
        /// braces.
        /// </summary>
        private static IEnumerable<KeyValuePair<string, string>> GetUrlPairsForRelatedItems(SPS2003File sourceItem, SPS2003File targetItem)
        {
            if (sourceItem.InfoStore.InfoStoreType == InfoStoreType.SPS2013)
            {
                if (string.IsNullOrEmpty(sourceItem.SpsId)) yield break;
                if (string.IsNullOrEmpty(targetItem.SpsId)) yield break;

                SPS2003BaseList sourceParentList = sourceItem.GetParentList();
                if (null == sourceParentList || sourceParentList.Guid == Guid.Empty) yield break;
                if (null == sourceParentList.Parent || ! (sourceParentList.Parent is SPS2003Site)) yield break;

                SPS2003BaseList targetParentList = targetItem.GetParentList();
                if (null == targetParentList || targetParentList.Guid == Guid.Empty) yield break;
                if (null == targetParentList.Parent || !(targetParentList.Parent is SPS2003Site)) yield break;

                String sourceItemId = String.Format("{0}##{1}", sourceParentList.Guid.ToString("D").ToUpper(), sourceItem.SpsId);
                String targetItemId = String.Format("{0}##{1}##{2}", (targetParentList.Parent as SPS2003Site).WebID.ToString("D").ToUpper(), targetParentList.Guid.ToString("D").ToUpper(), targetItem.SpsId);

                yield return new KeyValuePair<string, string>(sourceItemId, targetItemId);
            }
        }
    }
}
