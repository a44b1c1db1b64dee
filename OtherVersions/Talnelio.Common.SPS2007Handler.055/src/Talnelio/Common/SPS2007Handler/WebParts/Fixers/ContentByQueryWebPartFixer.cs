/*
 * Rebuilds a content-query web part on a target page from a source web part's properties,
 * remapping the properties that carry URLs through the WebPartUtilities resolvers. FixWebPart
 * first logs the source XML and the publishing feature state. It then copies every property except
 * the HttpGetNameKey one and applies the common fixes. Next it turns the TemplateFiltered value
 * into a "~/" web path and resolves the list ID against that value, sharing the locals url and
 * itemFieldValue between these steps. The list it opens decides whether HttpGetNameKey is
 * restored, and five more named properties go through FixWebPartByName.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Web;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls.WebParts;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Publishing.WebControls;
using Talnelio.Common.SPS2003Handler;

namespace Talnelio.Common.SPS2007Handler.WebParts.Fixers
{
    public class ContentByQueryWebPartFixer : BaseWebPartFixer
    {
        /// <summary>
        /// Remaps one URL-valued property. It does nothing when the source lacks the field or its
        /// value is null or empty. Otherwise the target gets whatever mapped value the resolver
        /// produced, even when resolution failed, so a failure is reported rather than leaving the
        /// property unset; only successful mappings are logged.
        /// </summary>
        private static void FixWebPartByName(string propertyName, TzSPWebPart sourceWebPart, WebPart targetWebPart,
                               IContext context)
        {
            if (!sourceWebPart.Fields.Contains(propertyName))
            {
                return;
            }
            string value = sourceWebPart.GetPropertyValue(propertyName);
            if (!string.IsNullOrEmpty(value))
            {
                string mappedValue;
                bool found = WebPartUtilities.TryResolveDecodedPageUrl(value, Constants.IDENTIFIER_ITEM_URL, out mappedValue);
                BaseWebPartFixer.SetWebPartProperty(propertyName, mappedValue, targetWebPart);
                if (!found)
                {
                    BaseWebPartFixer.ReportNonResolvedProperty(context, targetWebPart, propertyName);
                    return;
                }
                LogHelper.WriteInfoLog("Enlisted [{0}] mapped to [{1}] for [{2}]", value, mappedValue,
                     propertyName);
            }
        }
        /// <summary>
        /// Order matters: CopyAllProperties runs before the targeted SetWebPartProperty calls so
        /// that the remapped values overwrite the raw copies.
        /// </summary>
        public override void FixWebPart(IContext context,
                                        TzSPWebPart sourceWebPart,
                                        WebPart targetWebPart)
        {
            // url and itemFieldValue outlive the TemplateFiltered block; the list-ID lookup and
            // the list opened further down both reuse them, and they stay empty when that property
            // is absent.
            string url = string.Empty;
            string itemFieldValue = string.Empty;
            if (sourceWebPart.WebPartXml != null)
            {
                LogHelper.WriteInfoLog(string.Format("WebPart {0} XML Value: {1}", targetWebPart.Title, sourceWebPart.WebPartXml.InnerXml));
            }
            LogHelper.WriteInfoLog(StringResolver.GetString(79192));
            #region Prepare Site URL for FieldValues Expansion
            // The feature check only affects logging here. Any exception, including a failed cast
            // of context to PageContext, is logged and swallowed so the property fixing still
            // runs.
            try
            {
                SPWeb web = ((PageContext) context).Web.Site.RootWeb;
                LogHelper.WriteInfoLog("Expanding FieldValues for {0}", web.Url);
                bool clientFeatureExists;
                if (SharePointUtils.EnsureSiteFeature(web.Site, Constants.PublishingInfraStructureFeatureId, out clientFeatureExists))
                {
                    if (!clientFeatureExists)
                    {
                        LogHelper.WriteInfoLog("Publishing Feature not enabled on Site Collection");
                    }
                }
                else
                {
                    LogHelper.WriteInfoLog("Error accessing Features folder.  Can't determine Publishing feature status.");
                }
            }
            catch (Exception ex)
            {
                LogHelper.WriteInfoLog("Error accessing Features folder.  Can't determine Publishing feature status.", ex);
            }
            #endregion
            // HttpGetNameKey is held back from the bulk copy; it is restored further down only if
            // the resolved list actually has a field with that name.
            List<string> templateFilteredBlackList = new List<string>
                                                         {
                                                             Constants.HttpGetNameKey
                                                         };
            CopyAllProperties(sourceWebPart, targetWebPart, templateFilteredBlackList);
            FixCommonProperties(context, sourceWebPart, targetWebPart);
            if (sourceWebPart.Fields.Contains(TemplateFilteredPropertyName))
            {
                itemFieldValue = sourceWebPart.GetPropertyValue(TemplateFilteredPropertyName);
                if (!string.IsNullOrEmpty(itemFieldValue))
                {
                    string resultingItemFieldValue;
                    bool foundInValue = WebPartUtilities.TryResolveDecodedPageUrl(itemFieldValue, Constants.IDENTIFIER_ITEM_URL, out url);
                    LogHelper.WriteInfoLog(StringResolver.GetString(80708), url, foundInValue);
                    // Retries with the trailing slash toggled when resolution failed or returned
                    // the input unchanged (compared case-insensitively). For example, "/sites/a"
                    // is retried as "/sites/a/", and "/sites/a/" as "/sites/a"; TrimEnd removes
                    // every trailing slash, not just one. The retried value replaces
                    // itemFieldValue for the list-ID lookup below.
                    if (!foundInValue || string.Compare(url, itemFieldValue, true, CultureInfo.InvariantCulture) == 0)
                    {
                        if (!itemFieldValue.EndsWith("/"))
                        {
                            LogHelper.WriteInfoLog(StringResolver.GetString(80793));
                            itemFieldValue += "/";
                            foundInValue = WebPartUtilities.TryResolveDecodedPageUrl(itemFieldValue, Constants.IDENTIFIER_ITEM_URL, out url);
                            LogHelper.WriteInfoLog(StringResolver.GetString(79910), itemFieldValue, url, foundInValue);
                        }
                        else
                        {
                            LogHelper.WriteInfoLog(StringResolver.GetString(79998));
                            itemFieldValue = itemFieldValue.TrimEnd('/');
                            foundInValue = WebPartUtilities.TryResolveDecodedPageUrl(itemFieldValue, Constants.IDENTIFIER_ITEM_URL, out url);
                            LogHelper.WriteInfoLog(StringResolver.GetString(79910), itemFieldValue, url, foundInValue);
                        }
                    }
                    // A resolved value already in "~/" form is stored as is. Any other value is
                    // opened as a web so its path relative to the site collection root can be
                    // rebuilt.
                    if (!url.StartsWith("~/"))
                    {
                        #region Expand WebUrls => SourceURLs
                        Uri uri = new Uri(url);
                        SPWeb destinationSPWeb = null;
                        try
                        {
                            // climb backwards up to parent web until we have a complete source URL
                            List<string> urlComponents = new List<string>(10);
                            destinationSPWeb = SharePointUtils.OpenWeb(url);
                            // Each web name is collected while walking up to the root. The parent
                            // webs belong to the opened web's site, so only the opened web is
                            // disposed, below.
                            SPWeb parentWeb = destinationSPWeb;
                            // The root web's own name is never added, so a URL that opens the root
                            // web yields an empty list and the "~/" default.
                            while (!parentWeb.IsRootWeb)
                            {
                                urlComponents.Add(parentWeb.Name);
                                parentWeb = parentWeb.ParentWeb;
                            }
                            // since we have all processed backwards, we need to reverse it
                            if (urlComponents.Count > 0)
                            {
                                urlComponents.Reverse();
                                string webUrl = "";
                                foreach (string component in urlComponents)
                                {
                                    webUrl += "/" + component;
                                }
                                // Example: names collected as ["b", "a"] reverse to "/a/b", giving
                                // "~/a/b".
                                resultingItemFieldValue = "~" + HttpUtility.UrlDecode(webUrl);
                            }
                            else
                            {
                                // default to site collection root
                                resultingItemFieldValue = "~/";
                            }
                            LogHelper.WriteInfoLog(StringResolver.GetString(80009), resultingItemFieldValue);
                        }
                        finally
                        {
                            // Disposes the opened web and its site.
                            if (destinationSPWeb != null)
                            {
                                SharePointUtils.DisposeWeb(destinationSPWeb);
                            }
                        }
                        #endregion
                        // This runs whether or not the last resolution succeeded; the failure is
                        // reported separately below.
                        SetWebPartProperty(TemplateFilteredPropertyName, resultingItemFieldValue, targetWebPart);
                    }
                    else
                    {
                        SetWebPartProperty(TemplateFilteredPropertyName, url, targetWebPart);
                    }
                    if (!foundInValue)
                    {
                        ReportNonResolvedProperty(context, targetWebPart, TemplateFilteredPropertyName);
                    }
                }
            }
            // listid stays empty unless a list ID was present and resolved, and the HttpGetNameKey
            // restore below is skipped in that case.
            string listid = String.Empty;
            if (sourceWebPart.Fields.Contains(ListNamePropertyName))
            {
                string sListID = sourceWebPart.GetPropertyValue(ListNamePropertyName);
                LogHelper.WriteInfoLog(string.Format("Found Source List ID: {0}", sListID));
                if (!string.IsNullOrEmpty(sListID))
                {
                    string listID;
                    bool sourceFoundListID =
                        WebPartUtilities.NormalizeGuidString(sListID, out listID);
                    bool foundListID;
                    // When there is a TemplateFiltered value, it is appended to the list ID after
                    // a separator string, so the resolver can key the list by its web as well as
                    // its ID.
                    if (string.IsNullOrEmpty(itemFieldValue))
                    {
                        foundListID = WebPartUtilities.TryResolveRawLinkUrl(listID, Constants.IDENTIFIER_ITEM_URL, out listid);
                    }
                    else
                    {
                        foundListID = WebPartUtilities.TryResolveRawLinkUrl(listID + StringResolver.GetString(13709) + itemFieldValue, Constants.IDENTIFIER_ITEM_URL, out listid);
                    }
                    LogHelper.WriteInfoLog(StringResolver.GetString(80147), listid, foundListID);
                    // Curly braces are trimmed only when the source ID normalised as a GUID;
                    // otherwise the resolver output is stored untouched.
                    if (sourceFoundListID)
                        listid = listid.Trim(StringSplits.BracketsCurly);
                    SetWebPartProperty(ListNamePropertyName, listid, targetWebPart);
                    if (!foundListID)
                    {
                        ReportNonResolvedProperty(context, targetWebPart, ListNamePropertyName);
                    }
                    // The web ID property is set whenever a non-empty list ID was found, whether
                    // or not that ID resolved.
                    SetWebPartProperty(WebIdPropertyName, WebIdPropertyValue, targetWebPart);
                }
            }
            // The list is looked up by the resolved GUID in the web at url. A malformed GUID, a
            // missing list or a lookup error is logged and swallowed, leaving HttpGetNameKey unset
            // on the target.
            if (!string.IsNullOrEmpty(listid))
            {
                // Now try and infer the information from the SourceURL and the TemplateFilteredName
                using (SPWeb sourceWeb = SharePointUtils.OpenWeb(url))
                {
                    try
                    {
                        String sourceList = sourceWebPart.GetPropertyValue(Constants.HttpGetNameKey);
                        SPList list = sourceWeb.Lists[new Guid(listid)];
                        if (list != null)
                        {
                            if (list.Fields.ContainsField(sourceList))
                            {
                                SetWebPartProperty(Constants.HttpGetNameKey, sourceList, targetWebPart);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        LogHelper.WriteInfoLog(StringResolver.GetString(80261), ex);
                    }
                }
            }
            // The presence of the FromLocation field, not its value, picks between the
            // query-string and get-parameter location modes.
            if (sourceWebPart.Fields.Contains(Constants.FromLocationPropertyName))
            {
                SetWebPartProperty(Constants.UseLocationPropertyName, Constants.UseLocationQueryString, targetWebPart);
            }
            else
            {
                SetWebPartProperty(Constants.UseLocationPropertyName, Constants.UseLocationGetParameter, targetWebPart);
            }
            // Each of these properties goes through the same remap, set and report path; absent or
            // empty ones are left as copied.
            FixWebPartByName("ItemCustomFormatter", sourceWebPart, targetWebPart, context);
            FixWebPartByName(StringResolver.GetString(80342), sourceWebPart, targetWebPart, context);
            FixWebPartByName(StylePropertyName, sourceWebPart, targetWebPart, context);
            FixWebPartByName(Constants.HeaderPropertyName, sourceWebPart, targetWebPart, context);
            FixWebPartByName(StringResolver.GetString(81428), sourceWebPart, targetWebPart, context);
        }
        /// <summary>
        /// Returns true, marking this fixer as needing an HTTP context.
        /// </summary>
        public override bool RequiresHttpContext { get { return true; } }
    }
}
