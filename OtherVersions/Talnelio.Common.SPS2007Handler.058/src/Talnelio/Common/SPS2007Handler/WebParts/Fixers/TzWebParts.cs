/*
 * Web part fixers that move the property values of an older web part (TzSPWebPart) onto a new
 * WebPart and remap the values that point at lists, pages, feeds or links. Each FixWebPart first
 * calls CopyAllProperties and then FixCommonProperties, so every later step overwrites an
 * already-copied value rather than filling an empty one. The specific properties are then resolved
 * through WebPartHelper using the SummaryLinkId resolve type. When resolution fails, most fixers
 * still write the helper's out value and then call ReportNonResolvedProperty so the gap is logged
 * instead of aborting the migration.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using Talnelio.Common.SPS2003Handler;
using System.Web.UI.WebControls.WebParts;
using System.IO;
using System.Web.UI;

namespace Talnelio.Common.SPS2007Handler.WebParts.Fixers
{
    /// <summary>
    /// RssViewerPart
    /// </summary>
    public class RssViewerPartFixer : BaseWebPartFixer
    {
        /// <summary>
        /// Remaps RssUrl, ChannelId and RatingMin after the general copy. Each block runs only when
        /// the source has that field, so an absent field keeps whatever CopyAllProperties wrote.
        /// </summary>
        public override void FixWebPart(IContext context, TzSPWebPart sourceWebPart, WebPart targetWebPart)
        {
            CopyAllProperties(sourceWebPart, targetWebPart);
            FixCommonProperties(context, sourceWebPart, targetWebPart);

            if (sourceWebPart.Fields.Contains("RssUrl"))
            {
                // A relative, malformed or null RssUrl is not parsed, and the copied value stays.
                Uri rssFeedUri;
                // Only absolute URLs whose scheme, host and path, with query and fragment dropped,
                // contain the matched host are rewritten. Any other RssUrl is left as copied and
                // is not reported.
                if (Uri.TryCreate(sourceWebPart.GetPropertyValue("RssUrl"), UriKind.Absolute, out rssFeedUri) && rssFeedUri.GetLeftPart(UriPartial.Path).Contains("feeds.newssyndicate.com"))
                {          
                    string rssFeedUrl = string.Empty;
                    // The query is read unescaped so the marker and the text after it are matched
                    // as literal characters, not percent-encoded ones.
                    string rssFeedUrlQuery = rssFeedUri.GetComponents(UriComponents.Query, UriFormat.Unescaped);
                    int feedIndex = rssFeedUrlQuery.IndexOf("thefeed", StringComparison.Ordinal);
                    // Takes the fixed 38 characters that directly follow the marker. For example,
                    // with the marker at index 5 the slice starts at 12 and needs a query of at
                    // least 50 characters. A shorter query leaves rssFeedUrl empty, so resolution
                    // is skipped and the property is reported.
                    if (feedIndex >= 0 && rssFeedUrlQuery.Length >= feedIndex + "thefeed".Length + 38)
                        rssFeedUrl = rssFeedUrlQuery.Substring(feedIndex + "thefeed".Length, 38);
                    
                    string newSummaryLinkId = string.Empty;
                    bool actuallyResolved = false;
                    if (!string.IsNullOrEmpty(rssFeedUrl))
                        actuallyResolved = WebPartHelper.TryResolveRawAssetUrl(rssFeedUrl, "Talnelio.Common.Resolve.Type.SummaryLinkId", out newSummaryLinkId);
                    // The rebuilt URL needs the page's web, so any context other than a
                    // PageContext is treated as unresolved even if the lookup succeeded.
                    PageContext pageContext = context as PageContext;
                    if (pageContext == null)
                        actuallyResolved = false;
                    if(actuallyResolved)
                    {
                        // The new value is the web's URL, then a fixed document path, then the
                        // resolved ID appended directly after it.
                        string feedUrlFixer = pageContext.Web.Url + @"/SPContent/Shared%20Documents/SummaryLinks/SmartSiteContent.xml" + newSummaryLinkId;
                        SetWebPartProperty("RssUrl", feedUrlFixer, targetWebPart);
                    }
                    else
                        ReportNonResolvedProperty(context, targetWebPart, "RssUrl");
                }
            }

            if (sourceWebPart.Fields.Contains("ChannelId"))
                {
                    // The resolved channel is written to FeedID, not to ChannelId. The copied
                    // ChannelId value stays, and FeedID gets the helper's out value even when
                    // resolution fails.
                    string channelId = sourceWebPart.GetPropertyValue("ChannelId") as string;
                    if (!string.IsNullOrEmpty(channelId))
                    { 
                        string newSummaryLinkId = string.Empty;
                        bool resolved = WebPartHelper.TryResolveDecodedUrl(channelId, "Talnelio.Common.Resolve.Type.SummaryLinkId", out newSummaryLinkId);
                        SetWebPartProperty("FeedID", newSummaryLinkId, targetWebPart);
                        if (!resolved)
                            ReportNonResolvedProperty(context, targetWebPart, "ChannelId");
                    }
                }

            if (sourceWebPart.Fields.Contains("RatingMin"))
            {
                // RatingMin is carried over as MinRate unchanged. An empty or null value leaves
                // MinRate as copied.
                string ratingMin = sourceWebPart.GetPropertyValue("RatingMin");
                if (!string.IsNullOrEmpty(ratingMin))
                    SetWebPartProperty("MinRate", ratingMin, targetWebPart);
            }
        }
    }

    /// <summary>
    /// PictureLibrarySlideShowWebPart
    /// </summary>
    public class PictureLibrarySlideShowWebPartFixer : BaseWebPartFixer
    {
        /// <summary>
        /// Remaps two library references that the source stores as GUID strings. Each one is
        /// rewritten only when it parses to a non-empty GUID.
        /// </summary>
        public override void FixWebPart(IContext context, TzSPWebPart sourceWebPart, WebPart targetWebPart)
        {
            CopyAllProperties(sourceWebPart, targetWebPart);
            FixCommonProperties(context, sourceWebPart, targetWebPart);

            string idStr;
            Guid libraryId = Guid.Empty;
            // A null, missing or malformed value throws inside the constructor. The empty catch
            // turns that into Guid.Empty, which skips the block below and keeps the copied value.
            try
            {
                idStr = sourceWebPart.GetPropertyValue("SingleLibraryList");
                libraryId = new Guid(idStr);
            }
            catch
            { }

            if (libraryId != Guid.Empty)
            {
                string newImageLibraryUrl;
                // The GUID is passed in hyphenated "d" form, 36 characters, upper-cased, so the
                // lookup key's format does not depend on how the source wrote it.
                bool resolved = WebPartHelper.TryResolveRawUrl(libraryId.ToString("d").ToUpper(), "Talnelio.Common.Resolve.Type.SummaryLinkId", out newImageLibraryUrl);
                // The out value is written even when unresolved, then the property is reported.
                SetWebPartProperty("SingleLibraryList", newImageLibraryUrl, targetWebPart);
                if (!resolved)
                    ReportNonResolvedProperty(context, targetWebPart, "SingleLibraryList");

            }

            Guid singleDocLibraryListForSlideShow = Guid.Empty;
            try
            {
                // idStr is reused from the first lookup; the same parse and fallback rules apply
                // to the slideshow list.
                idStr = sourceWebPart.GetPropertyValue("SingleDocLibraryListForSlideshow");
                singleDocLibraryListForSlideShow = new Guid(idStr);
            }
            catch
            { }

            if (singleDocLibraryListForSlideShow != Guid.Empty)
            {
                string newDocumentLibraryUrl;
                bool resolved = WebPartHelper.TryResolveRawUrl(singleDocLibraryListForSlideShow.ToString("d").ToUpper(), "Talnelio.Common.Resolve.Type.SummaryLinkId", out newDocumentLibraryUrl);
                
                SetWebPartProperty("SingleDocLibraryListForSlideshow", newDocumentLibraryUrl, targetWebPart);
                if (!resolved)
                    ReportNonResolvedProperty(context, targetWebPart, "SingleDocLibraryListForSlideshow");

            }

        }
    }

    /// <summary>
    /// SiteAggregatorWebPart.cs: look for LinkDefinition, find ListID per XML for Sites list, resolve to SummaryLinkId
    /// </summary>
    public class SiteAggregatorWebPartFixer : BaseWebPartFixer
    {
        /// <summary>
        /// Rewrites the list IDs inside the LinkDefinition XML. Each Link element's
        /// MyCollaborationLink ListId is resolved, and the ID text is replaced in the raw string
        /// rather than in the parsed document.
        /// </summary>
        public override void FixWebPart(IContext context, TzSPWebPart sourceWebPart, WebPart targetWebPart)
        {
            CopyAllProperties(sourceWebPart, targetWebPart);
            FixCommonProperties(context, sourceWebPart, targetWebPart);

            string linkDefinitionValue = sourceWebPart.GetPropertyValue("LinkDefinition");
            string newLinkDefinitionValue = linkDefinitionValue;

            bool gotError = false;

            // Returning here happens after the copy, so an empty definition stays as copied with
            // nothing reported.
            if (string.IsNullOrEmpty(linkDefinitionValue))
                return;

            XmlNodeList nodelist = XmlUtils.GetFixedStringXml(linkDefinitionValue).SelectNodes("//Link");
            if (nodelist != null)
            {
                foreach (XmlNode groupNode in nodelist)
                {
                    // Both values reset per link, so a failure on one Link never carries the
                    // previous link's ID or title forward.
                    string siteListId = string.Empty;
                    string linkTitle = string.Empty;
                    // A Link with no MyCollaborationLink child, or without either attribute,
                    // throws here. The empty catch leaves the unread values empty, and siteListId
                    // is still passed to the resolver.
                    try
                    {
                        XmlNode mycollaborationPathXmlNode = groupNode.SelectSingleNode(@"MyCollaborationLink");
                        siteListId = mycollaborationPathXmlNode.Attributes["ListId"].Value;
                        linkTitle = mycollaborationPathXmlNode.Attributes["Title"].Value;
                    }
                    catch { }
                    string newId;
                    if (WebPartHelper.TryResolveDecodedUrl(siteListId, "Talnelio.Common.Resolve.Type.SummaryLinkId", out newId))
                        newLinkDefinitionValue = newLinkDefinitionValue.Replace(siteListId, newId);
                    else
                    {
                        ReportNonResolvedSubProperty(context, targetWebPart, "LinkDefinition", string.Format("Could not resolve 'My Collaboration' ID for link '{0}'", linkTitle));
                        // Failures accumulate. The property is still written with every ID that
                        // did resolve, and a single property-level report follows after the loop.
                        gotError = true;
                    }
                }
            }
            SetWebPartProperty("LinkDefinition", newLinkDefinitionValue, targetWebPart); 

            if(gotError)
                ReportNonResolvedProperty(context, targetWebPart, "LinkDefinition");

        }
    }

    /// <summary>
    /// SPSlicerTextWebPart.cs: just move all properties, don't touch
    /// </summary>
    public class SPSlicerTextWebPartFixer : BaseWebPartFixer
    {
        /// <summary>
        /// Only the general copy and common fixes apply; no property of this part is remapped.
        /// </summary>
        public override void FixWebPart(IContext context, TzSPWebPart sourceWebPart, WebPart targetWebPart)
        {
            CopyAllProperties(sourceWebPart, targetWebPart);
            FixCommonProperties(context, sourceWebPart, targetWebPart);
        }
    }


    /// <summary>
    /// SummaryLinkWebPart.cs: need to map old SummaryLink instances to new SummaryLink instances (if they exist). 
    /// </summary>
    public class SummaryLinkWebPartFixer : BaseWebPartFixer
    {
        /// <summary>
        /// Rewrites the IDs in SummaryLinkIds through RewriteHtmlLinks, which yields the rewritten
        /// text and the list of IDs it could not map.
        /// </summary>
        public override void FixWebPart(IContext context, TzSPWebPart sourceWebPart, WebPart targetWebPart)
        {
            CopyAllProperties(sourceWebPart, targetWebPart);
            FixCommonProperties(context, sourceWebPart, targetWebPart);

            string srcSummaryLinkIdsStr = sourceWebPart.GetPropertyValue("SummaryLinkIds");
            if (string.IsNullOrEmpty(srcSummaryLinkIdsStr)) // no data to work with? good bye
                return;

            string targetSummaryLinkIdsStr;
            List<string> missingSLIds;
            bool gotAllSLIds = WebPartHelper.RewriteHtmlLinks(srcSummaryLinkIdsStr, "Talnelio.Common.Resolve.Type.SummaryLinkId", out targetSummaryLinkIdsStr, out missingSLIds);
            if (!gotAllSLIds)
            {
                // The direct cast throws for any context that is not a PageContext, but it is
                // reached only when some ID was missing.
                PageContext me = (PageContext)context;
                LogHelper2.LogFileDetails(me.Page, ResourceStrings.zm(69141), sourceWebPart.Title, me.Web.Url, missingSLIds);
            }
            // The rewritten string is written even when IDs are missing, so the links that did map
            // are kept, and the property is reported afterwards.
            SetWebPartProperty("SummaryLinkIds", targetSummaryLinkIdsStr, targetWebPart);
            if (!gotAllSLIds)
                ReportNonResolvedProperty(context, targetWebPart, "SummaryLinkIds");
        }

        /// <summary>
        /// Tells the caller this fixer needs an HTTP context to run.
        /// </summary>
        public override bool RequiresHttpContext
        {
            get
            {
                return true;
            }
        }
    }

    /// <summary>
    /// TableOfContentsWebPart.cs: need to map old SummaryLink instances to new SummaryLink instances (if they exist). 
    /// </summary>
    public class TableOfContentsWebPartFixer : BaseWebPartFixer
    {
        /// <summary>
        /// Remaps ListUrl and SummaryLinkHttpValue, and clears MinRate. Each block runs only when
        /// the source has the field and its value is non-empty.
        /// </summary>
        public override void FixWebPart(IContext context, TzSPWebPart sourceWebPart, WebPart targetWebPart)
        {
            CopyAllProperties(sourceWebPart, targetWebPart);
            FixCommonProperties(context, sourceWebPart, targetWebPart);
            if (sourceWebPart.Fields.Contains("ListUrl"))
            {
                string sourceListUrl = sourceWebPart.GetPropertyValue("ListUrl");
                if (!string.IsNullOrEmpty(sourceListUrl))
                {
                    string targetListUrl;
                    bool resolved = WebPartHelper.TryResolveDecodedUrl(sourceListUrl, "Talnelio.Common.Resolve.Type.SummaryLinkId", out targetListUrl);
                    SetWebPartProperty("ListUrl", targetListUrl, targetWebPart);
                    if (!resolved)
                        ReportNonResolvedProperty(context, targetWebPart, "ListUrl");
                }
            }

            if (sourceWebPart.Fields.Contains("SummaryLinkHttpValue"))
            {
                string sourceSummaryLinkIdsStr = sourceWebPart.GetPropertyValue("SummaryLinkHttpValue");
                if (!string.IsNullOrEmpty(sourceSummaryLinkIdsStr))
                {
                    string targetSummaryLinkIdsStr;
                    // Unlike ListUrl, this value goes through the raw asset resolver instead of
                    // the decoded one.
                    bool resolved = WebPartHelper.TryResolveRawAssetUrl(sourceSummaryLinkIdsStr , "Talnelio.Common.Resolve.Type.SummaryLinkId", out targetSummaryLinkIdsStr);
                    SetWebPartProperty("SummaryLinkHttpValue", targetSummaryLinkIdsStr, targetWebPart);
                    if (!resolved)
                        ReportNonResolvedProperty(context, targetWebPart, "SummaryLinkHttpValue");
                }
            }

            if (sourceWebPart.Fields.Contains("MinRate"))
            {             
                if (!string.IsNullOrEmpty(sourceWebPart.GetPropertyValue("MinRate")))
                {
                    // A non-empty source MinRate is overwritten with an empty string, so the
                    // copied rating is dropped. An empty source MinRate is left as copied.
                    SetWebPartProperty("MinRate", string.Empty, targetWebPart);
                }
            }

        }

        /// <summary>
        /// Tells the caller this fixer needs an HTTP context to run.
        /// </summary>
        public override bool RequiresHttpContext
        {
            get
            {
                return true;
            }
        }
    }

    public class TasksAndToolsWebPartFixer : BaseWebPartFixer
    {
        /// <summary>
        /// Rebuilds the contacts page link from its folder and page name, then splits the resolved
        /// URL back into a server-relative URL and a page name. It also remaps OtherContactsId
        /// against that page when the field is present.
        /// </summary>
        public override void FixWebPart(IContext context, TzSPWebPart sourceWebPart, WebPart targetWebPart)
        {
            CopyAllProperties(sourceWebPart, targetWebPart);
            FixCommonProperties(context, sourceWebPart, targetWebPart);

            // Both fields must exist; with only one of them nothing beyond the general copy
            // happens.
            if (sourceWebPart.Fields.Contains("ContactsInAnyCase") && sourceWebPart.Fields.Contains("ContactsPageUrl"))
            {
                string fixedContactsUrlValue;

                List<string> missingSummaryLinkIds = new List<string>();

                string rawContactsUrlValue = sourceWebPart.GetPropertyValue("ContactsInAnyCase");
                string rawContactsUrlAspxPage = sourceWebPart.GetPropertyValue("ContactsPageUrl");

                // Any exception in this block, such as a null folder value, is swallowed by the
                // empty catch. Properties set before the exception stay set, and later ones keep
                // their copied values.
                try
                {
                    // Trailing slashes are trimmed before exactly one is added, so a folder ending
                    // in "/" does not produce "//".
                    string contactsUrlValueAndPage = rawContactsUrlValue.TrimEnd(StringSplits.Slash) + @"/" + rawContactsUrlAspxPage;

                    if (!WebPartHelper.TryResolveDecodedAssetUrl(contactsUrlValueAndPage, "Talnelio.Common.Resolve.Type.SummaryLinkId", out fixedContactsUrlValue))
                    {

                        // Second attempt with the literal "C2C" inserted just before the last
                        // slash. For example, ".../a/Contacts.aspx" becomes
                        // ".../aC2C/Contacts.aspx". A slash always exists because one was just
                        // added.
                        string moreContactsUrlValue = contactsUrlValueAndPage.Insert(contactsUrlValueAndPage.LastIndexOf('/'), @"C2C");
                     
                        if(!WebPartHelper.TryResolveDecodedAssetUrl(moreContactsUrlValue, "Talnelio.Common.Resolve.Type.SummaryLinkId", out fixedContactsUrlValue))
                        {
                            // After both attempts fail, both fields are reported. Execution still
                            // continues with the out value from the second attempt.
                            ReportNonResolvedProperty(context, targetWebPart, "ContactsInAnyCase");
                            ReportNonResolvedProperty(context, targetWebPart, "ContactsPageUrl");
                            missingSummaryLinkIds.Add(moreContactsUrlValue);
                        }
                    }

                    PageContext me = context as PageContext;
                    // Without a PageContext there is no site to build a full URL, so the copied
                    // values are kept and nothing is reported.
                    if (me == null)
                        return;

                    fixedContactsUrlValue = me.Web.Site.MakeFullUrl(fixedContactsUrlValue);

                    string contactsServerRelativeUrl = WebPartHelper.GetServerRelativeUrl(fixedContactsUrlValue);

                    // The page name is the text after the last slash of the full URL. For example,
                    // ".../a/Contacts.aspx" gives "Contacts.aspx".
                    string pageName = fixedContactsUrlValue.Substring(fixedContactsUrlValue.LastIndexOf('/') +1 );

                    SetWebPartProperty("ContactsInAnyCase", contactsServerRelativeUrl , targetWebPart);
                    SetWebPartProperty("ContactsPageUrl", pageName, targetWebPart);
                 
                    if(sourceWebPart.Fields.Contains("OtherContactsId"))
                    {
                        string otherContactId = sourceWebPart.GetPropertyValue("OtherContactsId");

                        if (!string.IsNullOrEmpty(otherContactId))
                        {
                            string otherContactToLinkId;
                            // Resolves the other-contacts ID against the resolved page URL and
                            // page name. The out value is written even when not found.
                            bool prevlinkresolved = WebPartHelper.TryFindTargetFieldName(fixedContactsUrlValue, pageName, otherContactId, out otherContactToLinkId);
                            SetWebPartProperty("OtherContactsId", otherContactToLinkId, targetWebPart);
                            if (!prevlinkresolved)
                            {
                                ReportNonResolvedProperty(context, targetWebPart, "OtherContactsId");
                                if (!missingSummaryLinkIds.Contains(fixedContactsUrlValue))
                                    missingSummaryLinkIds.Add(fixedContactsUrlValue);
                            }
                        }
                    }
                }
                   
                catch
                { }
            }

        }
    }

    /// <summary>
    /// XML Web Part
    /// </summary>
    public class XmlWebPartFixer : BaseWebPartFixer
    {
        /// <summary>
        /// Maps three source properties onto differently named target properties (DataSourceLink to
        /// DataSourceID, ChannelId to FeedID, XslLink to XslPath), plus RatingMin to MinRate.
        /// </summary>
        public override void FixWebPart(IContext context, TzSPWebPart sourceWebPart, WebPart targetWebPart)
        {
            CopyAllProperties(sourceWebPart, targetWebPart);
            FixCommonProperties(context, sourceWebPart, targetWebPart);

            if (sourceWebPart.Fields.Contains("DataSourceLink"))
            {
                string sourceLinkDefinitionValue = sourceWebPart.GetPropertyValue("DataSourceLink");
                if (!string.IsNullOrEmpty(sourceLinkDefinitionValue))
                {
                    string newLinkDefinitionValue;
                    bool relinkresolved = WebPartHelper.TryResolveDecodedUrl(sourceLinkDefinitionValue, "Talnelio.Common.Resolve.Type.SummaryLinkId", out newLinkDefinitionValue);
                    // The resolved value goes to DataSourceID while the copied DataSourceLink
                    // stays. A failure is reported under the source name.
                    SetWebPartProperty("DataSourceID", newLinkDefinitionValue, targetWebPart);
                    if (!relinkresolved)
                        ReportNonResolvedProperty(context, targetWebPart, "DataSourceLink");
                }
            }

            if (sourceWebPart.Fields.Contains("ChannelId"))
            {
                string linkPathValue = sourceWebPart.GetPropertyValue("ChannelId");
                if (!string.IsNullOrEmpty(linkPathValue))
                {
                    string newLinkPathValue;
                    bool relinkresolved = WebPartHelper.TryResolveDecodedUrl(linkPathValue, "Talnelio.Common.Resolve.Type.SummaryLinkId", out newLinkPathValue);
                    // Same pattern as the RSS fixer: the result lands in FeedID and the failure is
                    // reported as ChannelId.
                    SetWebPartProperty("FeedID", newLinkPathValue, targetWebPart);
                    if (!relinkresolved)
                        ReportNonResolvedProperty(context, targetWebPart, "ChannelId");
                }
            }

            if (sourceWebPart.Fields.Contains("XslLink"))
            {
                string sourceLinkDefinitionValue = sourceWebPart.GetPropertyValue("XslLink");
                // The XSL link is copied as-is into XslPath, without resolution.
                if (!string.IsNullOrEmpty(sourceLinkDefinitionValue))
                    SetWebPartProperty("XslPath", sourceLinkDefinitionValue, targetWebPart);
            }

            if (sourceWebPart.Fields.Contains("RatingMin"))
            {
                string ratingMin = sourceWebPart.GetPropertyValue("RatingMin");
                // RatingMin is carried over as MinRate unchanged. An empty or null value leaves
                // MinRate as copied.
                if (!string.IsNullOrEmpty(ratingMin))
                    SetWebPartProperty("MinRate", ratingMin, targetWebPart);
            }
        }
    }

    /// <summary>
    /// TitleBarXMLWebPart.cs: resolves the personal links list to its new location.
    /// </summary>
    public class TitleBarWebPartFixer : BaseWebPartFixer
    {
        /// <summary>
        /// Resolves the personal links list value and writes the result back under the same
        /// property name. An empty value keeps the copy, and an unresolved one is written from the
        /// out value and then reported.
        /// </summary>
        public override void FixWebPart(IContext context, TzSPWebPart sourceWebPart, WebPart targetWebPart)
        {
            CopyAllProperties(sourceWebPart, targetWebPart);
            FixCommonProperties(context, sourceWebPart, targetWebPart);

            string existingLinkDefValue = sourceWebPart.GetPropertyValue("SPSPersonalLinksList");
            if (!string.IsNullOrEmpty(existingLinkDefValue))
            {
                    string newLinkDefValue;
                    bool relinkresolved = WebPartHelper.TryResolveDecodedUrl(existingLinkDefValue, "Talnelio.Common.Resolve.Type.SummaryLinkId", out newLinkDefValue);
                    SetWebPartProperty("SPSPersonalLinksList", newLinkDefValue, targetWebPart);
                    if (!relinkresolved)
                        ReportNonResolvedProperty(context, targetWebPart, "SPSPersonalLinksList");
            }

        }
    }

}
