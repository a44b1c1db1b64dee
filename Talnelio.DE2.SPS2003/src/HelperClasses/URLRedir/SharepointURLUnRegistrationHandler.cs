/*
 * Collects every URL form under which a SharePoint 2003 item may have been registered with the
 * link resolver service, and unregisters them. GetAllAssociatedUrlsOfItem pulls pairs lazily from
 * GetItemsUrlPairs. That method combines the item id, the item's own URLs in absolute, path and
 * raw forms, and type-specific extras: list views, site welcome pages, quick-launch links, file
 * thumbnails and a list-item key. Each pair's key becomes one RegisterUrlRequest, and that list is
 * then handed to UnRegisterFromRedirectorService, which passes it to the contents manager.
 * URL-derived pairs go through AddPair with one case-insensitive set per item.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Talnelio.Common.SPS2003Handler;
using Talnelio.DE2.BusinessLogic;
using Talnelio.Common.SPS2007LinkResolverService;
using Talnelio.Common;
using Talnelio.Common.SPOMigration.ServiceAndDataContract;
using System.Web;
using Talnelio.Common.SPHandlerBase;

namespace Talnelio.DE2.SPS2003.HelperClasses.URLRedir
{
    class SharepointURLUnRegistrationHandler : SharePointURLRegistrationBaseHandler, IURLRedirUnRegister
    {
        /// <summary>
        /// Unregisters the given item from the Resolver Service.
        /// </summary>
        /// <param name="contentManager">An ISPSContentsManager object implementation.</param>
        /// <param name="sourceItem">The InfoItem to unregister for.</param>
        /// <param name="itemUrls">An list of RegisterUrlRequest objects representing the given item's urls</param>
        /// <returns>True if the operation succeeded, false otherwise.</returns>
        public bool UnRegisterFromRedirectorService(ISPSContentsManager contentManager, InfoItem sourceItem, List<RegisterUrlRequest> itemUrls)
        {
            // Success returns true. Any failure is logged twice and then rethrown, so callers see
            // the exception rather than a false result. The first entry carries the item URL; the
            // second carries the inner exception's message when there is one.
            try
            {
                contentManager.UnRegisterItem(itemUrls.ToArray(), sourceItem.Url);
                return true;
            }
            catch (Exception ex)
            {
                Log.WriteLine(LogLevel.Failure, "RedirectorService", "Failed to unregister the item '{0}' at the Link Resolver Service.", sourceItem.Url, ex);
                Log.WriteLine(LogLevel.Error, this, ex.InnerException == null ? ex.Message : ex.InnerException.Message, ex.InnerException == null ? ex : ex.InnerException);
                throw;
            }
        }

        /// <summary>
        /// Builds one unregister request per key produced by GetItemsUrlPairs; a null item yields
        /// null rather than an empty list. Every request shares the same ECM type, parent URL and
        /// leaf flag, which is true only for files, and the pair's value is not used.
        /// </summary>
        public List<RegisterUrlRequest> GetAllAssociatedUrlsOfItem(InfoItem sourceItem)
        {
            if (sourceItem == null)
            {
                return null;
            }

            // GetItemsUrlPairs is a lazy iterator, so errors from its URL parsing and XML reading
            // surface inside this foreach and are logged and rethrown here.
            try
            {
                var results = new List<RegisterUrlRequest>();
                var itemUrlsPairs = GetItemsUrlPairs(sourceItem);

                foreach (var pair in itemUrlsPairs)
                {
                    var sourceUrl = new RegisterUrlRequest
                    {
                        EcmType = sourceItem.InfoStore.InfoStoreType.ToString(),
                        SourceItemId = pair.Key,
                        TargetParentId = ((InfoItem)sourceItem.Parent).Url,
                        IsLeafItem = sourceItem is SPS2003File
                    };

                    results.Add(sourceUrl);
                }

                return results;
            }
            catch (Exception ex)
            {
                Log.WriteLine(LogLevel.Failure, "RedirectorService", "Failed to unregister the item '{0}' at the Link Resolver Service.", sourceItem.Url, ex);
                Log.WriteLine(LogLevel.Error, this, ex.InnerException == null ? ex.Message : ex.InnerException.Message, ex.InnerException == null ? ex : ex.InnerException);
                throw;
            }
        }

        /// <summary>
        /// Yields the item id first, without going through AddPair, then the URL-derived pairs
        /// routed through AddPair, which receives the shared handledUrls set. A null result from
        /// AddPair means nothing is yielded for that candidate. Because the set compares with
        /// InvariantCultureIgnoreCase, URLs differing only in case share one entry.
        /// </summary>
        private static IEnumerable<KeyValuePair<string, string>> GetItemsUrlPairs(InfoItem sourceItem)
        {
            string sourceItemId = GetItemId(sourceItem);

            if (!string.IsNullOrEmpty(sourceItemId))
            {
                yield return new KeyValuePair<string, string>(sourceItemId, string.Empty);
            }

            List<string> sourceUrlsList = GetItemUrls(sourceItem);
            var handledUrls = new HashSet<string>(StringComparer.InvariantCultureIgnoreCase);

            foreach (string sourceUrl in sourceUrlsList)
            {
                if (string.IsNullOrEmpty(sourceUrl))
                {
                    continue;
                }

                var sourceUri = new Uri(sourceUrl, UriKind.RelativeOrAbsolute);

                if (sourceUri.IsAbsoluteUri)
                {
                    var pair1 = AddPair(sourceUri.PathAndQuery, string.Empty, handledUrls);
                    if (pair1 != null)
                    {
                        yield return pair1.Value;
                    }

                    var pair2 = AddPair(sourceUri.AbsoluteUri, string.Empty, handledUrls);
                    if (pair2 != null)
                    {
                        yield return pair2.Value;
                    }

                    if (sourceUri.AbsolutePath != sourceUri.PathAndQuery)
                    {
                        var pair3 = AddPair(sourceUri.AbsolutePath, string.Empty, handledUrls);
                        if (pair3 != null)
                        {
                            yield return pair3.Value;
                        }
                    }
                }

                // Uri escapes spaces, so the forms above carry "%20". A URL containing spaces is
                // therefore also offered in its raw form, so both spellings are covered.
                if (sourceUrl.Contains(" "))
                {
                    var pair = AddPair(sourceUrl, string.Empty, handledUrls);
                    if (pair != null)
                    {
                        yield return pair.Value;
                    }
                }
            }

            // adding list views urls
            if (sourceItem is SPS2003BaseList)
            {
                foreach (var viewPair in GetViewsUrlPairsForList(sourceItem))
                {
                    var pair = AddPair(viewPair.Key, string.Empty, handledUrls);
                    if (pair != null)
                    {
                        yield return pair.Value;
                    }
                }
            }

            // adding additional site urls (WelcomePageUrl, ...)
            if (sourceItem is SPS2003Site)
            {
                foreach (var viewPair in GetSitesAdditionalUrlPairs(sourceItem))
                {
                    var pair = AddPair(viewPair.Key, string.Empty, handledUrls);
                    if (pair != null)
                    {
                        yield return pair.Value;
                    }
                }
            }

            // adding thumbnails urls
            if (sourceItem is SPS2003File)
            {
                foreach (var viewPair in GetItemAdditionalUrlPairs(sourceItem, "EncodedAbsThumbnailUrl"))
                {
                    var pair = AddPair(viewPair.Key, string.Empty, handledUrls);
                    if (pair != null)
                    {
                        yield return pair.Value;
                    }
                }

                foreach (var viewPair in GetItemAdditionalUrlPairs(sourceItem, "EncodedAbsWebImgUrl"))
                {
                    var pair = AddPair(viewPair.Key, string.Empty, handledUrls);
                    if (pair != null)
                    {
                        yield return pair.Value;
                    }
                }

                // adding the related items
                foreach (var viewPair in GetUrlPairsForRelatedItems(sourceItem as SPS2003File))
                {
                    // Related-item pairs keep their own value here, whereas the other extras pass
                    // an empty value.
                    var pair = AddPair(viewPair.Key, viewPair.Value, handledUrls);
                    if (pair != null)
                    {
                        yield return pair.Value;
                    }
                }
            }

            // adding the 'special link' urls
            if (sourceItem is SPS2003Site)
            {
                foreach (var viewPair in GetSitesSpecialLinkUrlPairs(sourceItem as SPS2003Site))
                {
                    var pair = AddPair(viewPair.Key, string.Empty, handledUrls);
                    if (pair != null)
                    {
                        yield return pair.Value;
                    }
                }
            }
        }

        private static IEnumerable<KeyValuePair<string, string>> GetSitesSpecialLinkUrlPairs(SPS2003Site sourceSite)
        {
            var sourceUri = new Uri(((InfoItem)sourceSite).Url, UriKind.RelativeOrAbsolute);

            if (string.IsNullOrEmpty(sourceSite.QuickLaunch))
            {
                yield break;
            }

            using (var reader = new StringReader(sourceSite.QuickLaunch))
            {
                using (var xmlReader = System.Xml.XmlReader.Create(reader))
                {
                    while (xmlReader.Read())
                    {
                        if (xmlReader.IsStartElement("Node"))
                        {
                            string sourceUrl = XmlUtils.GetAttribute<string>(xmlReader, "Url");
                            if (sourceUrl != null && sourceUrl.Contains("_layouts"))
                            {
                                if (!string.IsNullOrEmpty(sourceUrl))
                                {
                                    yield return new KeyValuePair<string, string>(sourceUrl, string.Empty);
                                }

                                if (!string.IsNullOrEmpty(sourceUrl) && sourceUri.IsAbsoluteUri)
                                {
                                    yield return new KeyValuePair<string, string>(sourceUri.GetLeftPart(UriPartial.Authority) + sourceUrl, string.Empty);
                                }
                            }
                        }
                    }
                }
            }
        }

        private static IEnumerable<KeyValuePair<string, string>> GetSitesAdditionalUrlPairs(InfoItem sourceItem)
        {
            var sourceSite = sourceItem as SPS2003Site;
            if (sourceSite == null)
            {
                yield break;
            }

            var initUrl = string.Empty;
            var initUri = new Uri(GetItemUrl(sourceSite), UriKind.RelativeOrAbsolute);
            if (initUri.IsAbsoluteUri)
            {
                initUrl = initUri.PathAndQuery + "/default.aspx";
                yield return new KeyValuePair<string, string>(initUrl, string.Empty);
            }

            // File-system stores use the site's WelcomePageUrl and other stores use the site's own
            // Url. An empty result ends the sequence here, skipping the default page step below.
            var welcomeUrl = sourceSite.InfoStore.InfoStoreType == InfoStoreType.SharePointFileSystem
                                 ? sourceSite.WelcomePageUrl
                                 : ((InfoItem)sourceSite).Url;
            if (string.IsNullOrEmpty(welcomeUrl))
            {
                yield break;
            }

            yield return new KeyValuePair<string, string>(welcomeUrl, string.Empty);

            // Without a welcome page, the GetItemUrl value plus "/default.aspx" is parsed again,
            // and its path and query are yielded when it is absolute.
            if (string.IsNullOrEmpty(sourceSite.WelcomePageUrl))
            {
                initUrl = GetItemUrl(sourceSite) + "/default.aspx";
                var initUri2 = new Uri(initUrl, UriKind.RelativeOrAbsolute);
                if (initUri2.IsAbsoluteUri)
                {
                    yield return new KeyValuePair<string, string>(initUri2.PathAndQuery, string.Empty);
                }
            }
        }

        private static IEnumerable<KeyValuePair<string, string>> GetViewsUrlPairsForList(InfoItem sourceItem)
        {
            var kvPairs = new List<KeyValuePair<string, string>>();

            var sourceList = sourceItem as SPS2003BaseList;
            if (sourceList == null)
            {
                return kvPairs;
            }

            Uri initUri = new Uri(GetItemUrl(sourceList), UriKind.RelativeOrAbsolute);
            if (sourceList.ServerTemplate == (int)SPListTemplateType.WebPageLibrary && initUri.IsAbsoluteUri)
            {
                kvPairs.Add(new KeyValuePair<string, string>(initUri.GetLeftPart(UriPartial.Authority) + initUri.AbsolutePath + "/Home.aspx", string.Empty));
            }

            if (sourceList.Views == null)
            {
                return kvPairs;
            }

            foreach (SPHandlerView view in sourceList.Views)
            {
                // An exception from one view is caught and only that view is skipped, so the
                // remaining views are still read.
                try
                {
                    string url = view.ServerRelativeUrl;
                    // External views supply their Url and the others their server-relative URL;
                    // the authority prefix added below turns the latter into a full address.
                    if (view.Source == SPViewSource.External)
                    {
                        url = view.Url;
                    }

                    if (string.IsNullOrEmpty(url))
                    {
                        continue;
                    }

                    kvPairs.Add(new KeyValuePair<string, string>(url, string.Empty));
                    if (initUri.IsAbsoluteUri)
                    {
                        kvPairs.Add(new KeyValuePair<string, string>(initUri.GetLeftPart(UriPartial.Authority) + url, string.Empty));
                    }
                }
                catch
                {
                }
            }

            return kvPairs;
        }

        /// <summary>
        /// Reads the property only when it is both declared in PropertySet and has a value in
        /// Properties. An absolute value yields its path without the query first, then the value as
        /// stored; a relative value yields only the stored value.
        /// </summary>
        private static IEnumerable<KeyValuePair<string, string>> GetItemAdditionalUrlPairs(InfoItem sourceItem, string propertyName)
        {
            if (sourceItem.PropertySet[propertyName] != null && sourceItem.Properties[propertyName] != null)
            {
                string sourceThumbnailUrl = sourceItem.Properties[propertyName].ToString();

                if (!string.IsNullOrEmpty(sourceThumbnailUrl))
                {
                    var sourceUri = new Uri(sourceThumbnailUrl, UriKind.RelativeOrAbsolute);

                    if (sourceUri.IsAbsoluteUri)
                    {
                        yield return new KeyValuePair<string, string>(sourceUri.AbsolutePath, string.Empty);
                    }

                    yield return new KeyValuePair<string, string>(sourceThumbnailUrl, string.Empty);
                }
            }
        }

        /// <summary>
        /// Produces a key only for an item that meets four conditions: it lives in a list-system
        /// store, it has an SpsId, its parent list has a non-empty Guid, and that list sits
        /// directly under a site. The key joins the site WebID, the list Guid and the SpsId with
        /// "##". Both GUIDs are upper-case in hyphenated "D" form (8-4-4-4-12 hex digits), while
        /// the SpsId is kept as is.
        /// </summary>
        private static IEnumerable<KeyValuePair<string, string>> GetUrlPairsForRelatedItems(SPS2003File sourceItem)
        {
            if (sourceItem.InfoStore.InfoStoreType == InfoStoreType.SharePointListSystem)
            {
                if (string.IsNullOrEmpty(sourceItem.SpsId))
                {
                    yield break;
                }

                var parentList = sourceItem.GetParentList();

                if (parentList == null || parentList.Guid == Guid.Empty)
                {
                    yield break;
                }

                if (((InfoItem)parentList).Parent is SPS2003Site == false)
                {
                    yield break;
                }

                string subject = (((InfoItem)parentList).Parent as SPS2003Site).WebID.ToString("D").ToUpper() + "##" + parentList.Guid.ToString("D").ToUpper() + "##" + sourceItem.SpsId;
                yield return new KeyValuePair<string, string>(subject, string.Empty);
            }
        }
    }
}
