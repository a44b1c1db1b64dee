/*
 * Rebuilds a content editor web part by copying all source properties, applying the common fixes
 * and then remapping its links. The content link goes through a URL resolver. Inline HTML content
 * has the links inside it rewritten, and any failed links are logged against the page. The
 * content-file value is handled the same way but only when no inline content field exists. In
 * every case the target property is set even when some links failed, and the failure is reported
 * separately.
 */
using System;
using System.Collections.Generic;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls.WebParts;
using Microsoft.SharePoint.Administration;
using Talnelio.Common.SPS2003Handler;

namespace Talnelio.Common.SPS2007Handler.WebParts.Fixers
{
    public class ContentEditorWebPartFixer : BaseWebPartFixer
    {
        public override void FixWebPart(IContext context,
                                          TzSPWebPart sourceWebPart,
                                          WebPart targetWebPart)
        {
            CopyAllProperties(sourceWebPart, targetWebPart);
            FixCommonProperties(context, sourceWebPart, targetWebPart);
            // The resolved link is stored even when resolution fails, so the target keeps the
            // resolver's fallback value alongside the non-resolved report.
            if (sourceWebPart.Fields.Contains(Constants.ContentLinkPropertyName))
            {
                string contentLinkValue = sourceWebPart.GetPropertyValue(Constants.ContentLinkPropertyName);
                if (!string.IsNullOrEmpty(contentLinkValue))
                {
                    string contentLink;
                    bool found = WebPartUtilities.TryResolveDecodedUrl(contentLinkValue, Constants.IDENTIFIER_ITEM_URL, out contentLink);
                    BaseWebPartFixer.SetWebPartProperty(Constants.ContentLinkPropertyName, contentLink, targetWebPart);
                    if (!found)
                    {
                        ReportNonResolvedProperty(context, targetWebPart, Constants.ContentLinkPropertyName);
                    }
                }
            }
            if (sourceWebPart.Fields.Contains(Constants.ContentPropertyName))
            {
                string contentValue = sourceWebPart.GetPropertyValue(Constants.ContentPropertyName);
                if (!string.IsNullOrEmpty(contentValue))
                {
                    string content;
                    List<string> failedLinks;
                    // RewriteHtmlLinks returns false when any link in the HTML could not be
                    // remapped, and collects those links in failedLinks for the per-page file log.
                    bool found = WebPartUtilities.RewriteHtmlLinks(contentValue, Constants.IDENTIFIER_ITEM_URL, out content, out failedLinks);
                    if (!found)
                    {
                        ItemLogHelper.LogFileDetails(((PageContext) context).Page, Constants.TemplateFilteredPropertyName, sourceWebPart.Title, ((PageContext) context).Web.Url, failedLinks);
                    }
                    // Link decorations are stripped from the rewritten HTML only when the local
                    // farm's build major version is 14; a null version skips the step.
                    Version version = SPFarm.Local.BuildVersion;
                    if (version != null && version.Major == 14)
                    {
                        content = WebPartUtilities.StripLinkDecorations(content);
                    }
                    BaseWebPartFixer.SetWebPartProperty(Constants.ContentPropertyName, content, targetWebPart);
                    if (!found)
                    {
                        ReportNonResolvedProperty(context, targetWebPart, Constants.ContentPropertyName);
                    }
                }
            }
            else if (sourceWebPart.Fields.Contains(ContentFilePropertyName))
            {
                string contentFile = sourceWebPart.GetPropertyValue(ContentFilePropertyName);
                if (string.IsNullOrEmpty(contentFile))
                {
                    return;
                }
                List<string> failedLinks;
                string @internal;
                // The content-file value is rewritten like inline HTML and stored under
                // ContentPropertyName, not under the file property it came from.
                bool found = WebPartUtilities.RewriteHtmlLinks(contentFile, Constants.IDENTIFIER_ITEM_URL, out @internal, out failedLinks);
                if (!found)
                {
                    ItemLogHelper.LogFileDetails(((PageContext) context).Page, Constants.TemplateFilteredPropertyName, sourceWebPart.Title, ((PageContext) context).Web.Url, failedLinks);
                }
                SetWebPartProperty(ContentPropertyName, @internal, targetWebPart);
                if (!found)
                {
                    ReportNonResolvedProperty(context, targetWebPart, ContentPropertyName);
                }
            }
        }
    }
}
