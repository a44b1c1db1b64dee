/*
 * Carries an RSS viewer web part over to the target, adjusting up to three properties after the
 * shared base copy. A feed URL that points at EWP/rss.aspx is rebuilt from the HistoryListGUID in
 * its query: that GUID is resolved and placed behind the current web's _layouts/RssParams.aspx.
 * TitleUrl is resolved and stored under the target's UseHref. A non-empty TitleLink becomes the
 * target Title.
 */
using System;
using System.Web.UI.WebControls.WebParts;

namespace Talnelio.Common.SPS2007Handler.WebParts.Fixers
{
    public class RssViewerPartFixer : BaseWebPartFixer
    {
        public override void FixWebPart(IContext context, SPS2003Handler.TzSPWebPart sourceWebPart,
                                        WebPart targetWebPart)
        {
            CopyAllProperties(sourceWebPart, targetWebPart);
            FixCommonProperties(context, sourceWebPart, targetWebPart);

            if (sourceWebPart.Fields.Contains("RssFeedUrl"))
            {
                // A missing, relative or malformed feed URL is not parsed, and the copied value
                // stays.
                Uri propValue;
                if (Uri.TryCreate(sourceWebPart.GetPropertyValue("RssFeedUrl"), UriKind.Absolute, out propValue) && propValue.GetLeftPart(UriPartial.Path).Contains("EWP/rss.aspx"))
                {
                    var param = propValue.GetComponents(UriComponents.Query, UriFormat.Unescaped);
                    var libGuid = string.Empty;
                    // 16 is the length of "HistoryListGUID=" and 38 the length of a braced GUID.
                    // For example, when the key sits at index 0 the query must be at least 54
                    // characters long, otherwise libGuid stays empty.
                    if (param.Contains("HistoryListGUID=") && param.Length >= param.IndexOf("HistoryListGUID=") + 16 + 38)
                        libGuid = param.Substring(param.IndexOf("HistoryListGUID=") + 16, 38);
                    string libUrl;
                    // Only the first occurrence of the key is read. A missing GUID, a failed
                    // resolve or a context that is not a PageContext all lead to the report
                    // branch, and the copied feed URL is kept.
                    if (!string.IsNullOrEmpty(libGuid) && WebPartUtilities.TryResolveRawLinkUrl(libGuid, StringResolver.GetString(78881), out libUrl) && context is PageContext)
                    {    
                        var newUrl = ((PageContext)context).Web.Url + "/_layouts/RssParams.aspx?HistoryListGUID=" +
                                     libUrl;
                        SetWebPartProperty("RssFeedUrl", newUrl, targetWebPart);
                    }
                    else{
                        ReportNonResolvedProperty(context, targetWebPart, "RssFeedUrl");
                    }
                }
            }

            if (sourceWebPart.Fields.Contains("TitleUrl"))
            {
                var titleURLvalue = sourceWebPart.GetPropertyValue("TitleUrl");
                if (!string.IsNullOrEmpty(titleURLvalue))
                {
                    string resolvedUrl;
                    var resolved = WebPartUtilities.TryResolveDecodedUrl(titleURLvalue, StringResolver.GetString(78881), out resolvedUrl);
                    SetWebPartProperty("UseHref", resolvedUrl, targetWebPart);
                    if (!resolved)
                        ReportNonResolvedProperty(context, targetWebPart, "TitleUrl");       
                
                }
            }
            if(sourceWebPart.Fields.Contains("TitleLink"))
            {
                var title = sourceWebPart.GetPropertyValue("TitleLink");
                if (!string.IsNullOrEmpty(title))
                    SetWebPartProperty("Title", title, targetWebPart);
            }
        }
    }
}
