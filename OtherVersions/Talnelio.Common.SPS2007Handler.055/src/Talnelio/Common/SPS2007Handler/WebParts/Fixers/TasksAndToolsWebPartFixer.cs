/*
 * Re-points a tasks and tools web part at its list on the target side. WebsiteUrl and LinkList are
 * joined into one URL and resolved, then split back into a list name and a server-relative web
 * URL, and ShowToolLinks is mapped against that list. Everything runs inside one catch-all block,
 * so any exception stops the work and leaves the properties already set as they are.
 */
using System;
using System.Collections.Generic;
using System.Web.UI.WebControls.WebParts;

namespace Talnelio.Common.SPS2007Handler.WebParts.Fixers
{
    public class TasksAndToolsWebPartFixer : BaseWebPartFixer
    {
        public override void FixWebPart(IContext context, SPS2003Handler.TzSPWebPart sourceWebPart,
                                        WebPart targetWebPart)
        {
            CopyAllProperties(sourceWebPart, targetWebPart);
            FixCommonProperties(context, sourceWebPart, targetWebPart);

            if (sourceWebPart.Fields.Contains("WebsiteUrl"))
            {
                var url = sourceWebPart.GetPropertyValue("WebsiteUrl");
                if (sourceWebPart.Fields.Contains("LinkList"))
                {
                    var linkList = sourceWebPart.GetPropertyValue("LinkList");
                    var notValid = new List<string>();
                    try
                    {
                        // Example: WebsiteUrl "/sites/a/" and LinkList "Links" give
                        // "/sites/a/Links". A null WebsiteUrl throws here and ends the fix.
                        var full = url.TrimEnd(StringSplits.Slash) + "/" + linkList;
                        string newUrl;
                        if (!WebPartUtilities.TryResolveDecodedLinkUrl(full, StringResolver.GetString(78881), out newUrl))
                        {
                            // On the second try the StringResolver text is inserted just before
                            // the last slash, for example between "/sites/a" and "/Links". The
                            // slash appended above means one is always found.
                            var cloned = full.Insert(full.LastIndexOf('/'), StringResolver.GetString(67626));
                            if (!WebPartUtilities.TryResolveDecodedLinkUrl(cloned, StringResolver.GetString(78881), out newUrl))
                            {
                                // When the second try also fails, both source properties are
                                // reported, but the code goes on with whatever newUrl the failed
                                // call returned.
                                ReportNonResolvedProperty(context, targetWebPart, "WebsiteUrl");
                                ReportNonResolvedProperty(context, targetWebPart, "LinkList");
                                notValid.Add(cloned);
                            }
                        }

                        var pContext = context as PageContext;
                        // Without a page context none of the three properties is rewritten,
                        // although failures may already have been reported.
                        if (pContext == null)
                            return;

                        newUrl = pContext.Web.Site.MakeFullUrl(newUrl);
                        // The text after the last slash becomes the new list name, and the web's
                        // server-relative URL is derived from the full URL.
                        var newLinkList = newUrl.Substring(newUrl.LastIndexOf('/') + 1);
                        var newWebsiteUrl = WebPartUtilities.GetWebServerRelativeUrl(newUrl);

                        SetWebPartProperty("LinkList", newLinkList, targetWebPart);
                        SetWebPartProperty("WebsiteUrl", newWebsiteUrl, targetWebPart);

                        if (sourceWebPart.Fields.Contains("ShowToolLinks"))
                        {
                            var ShowToolLinks = sourceWebPart.GetPropertyValue("ShowToolLinks");
                            if (!string.IsNullOrEmpty(ShowToolLinks))
                            {
                                string resolvedShowToolLinks;
                                var resolved = WebPartUtilities.TryFindMappedLinkTarget(newUrl, newLinkList, ShowToolLinks, out resolvedShowToolLinks);
                                SetWebPartProperty("ShowToolLinks", resolvedShowToolLinks, targetWebPart);
                                if (!resolved)
                                {
                                    ReportNonResolvedProperty(context, targetWebPart, "ShowToolLinks");
                                    if (!notValid.Contains(newUrl))
                                        notValid.Add(newUrl);
                                }
                            }
                        }
                    }
                    catch { }
                }
            }
        }
    }
}
