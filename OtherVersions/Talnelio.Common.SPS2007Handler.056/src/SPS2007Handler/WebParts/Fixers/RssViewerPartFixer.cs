/*
 * Migrates an RSS viewer web part. When the feed URL points at rss.xml, it takes the InitialTabId
 * GUID from the query string, resolves it to a list path and rebuilds the feed URL under the
 * current page's web. A ViewGuid is resolved into SelectedView, and a non-empty LinkDecoration is
 * copied unchanged. The feed can only be resolved with a PageContext; with any other context it is
 * reported as unresolved.
 */
namespace Talnelio.Common.SPS2007Handler.WebParts.Fixers
{
    public class RssViewerPartFixer : BaseWebPartFixer
    {
        public override void FixWebPart(IContext context, Talnelio.Common.SPS2003Handler.TzSPWebPart sourceWebPart, System.Web.UI.WebControls.WebParts.WebPart targetWebPart)
        {
            this.CopyAllProperties(sourceWebPart, targetWebPart);
            this.FixCommonProperties(context, sourceWebPart, targetWebPart);
            System.Boolean flag = sourceWebPart.Fields.Contains("RssFeedUrl");
            if (flag)
            {
                // The stored feed URL must be absolute, because with UriKind.Absolute the Uri
                // constructor throws on a relative string.
                var uri = new System.Uri(sourceWebPart.GetPropertyValue("RssFeedUrl"), System.UriKind.Absolute);
                if (uri.GetLeftPart(System.UriPartial.Path).Contains("rss.xml"))
                {
                    string args;
                    // The query comes back unescaped and without its leading '?', so encoded
                    // braces such as %7B are already { when the 38 characters are cut out.
                    string id = uri.GetComponents(System.UriComponents.Query, System.UriFormat.Unescaped);
                    // The query must extend at least 38 characters past the key for the
                    // substring below to stay in bounds.
                    if (id.Contains("InitialTabId=") && id.Length >= id.IndexOf("InitialTabId=") + 13 + 38)
                    {
                        // The offset is 13 characters past the start of "InitialTabId=", which is
                        // 13 characters long, so the 38 characters taken begin right after the key
                        // name.
                        args = id.Substring(id.IndexOf("InitialTabId=") + 13, 38);
                    }
                    else
                    {
                        args = string.Empty;
                    }
                    // Both stay at their defaults when no id was extracted, which leads to the
                    // unresolved report below.
                    string resolvedListUrl = string.Empty;
                    bool isSuccessfullyResolved = false;
                    if (!string.IsNullOrEmpty(args))
                    {
                        isSuccessfullyResolved = FixerFactory.TryResolveId(args, StringTable.GetString(75182), out resolvedListUrl);
                    }
                    // Without a PageContext there is no web URL to build on, so the feed counts as
                    // unresolved even if the id itself was resolved.
                    var page = context as PageContext;
                    if (page == null)
                    {
                        isSuccessfullyResolved = false;
                    }
                    if (isSuccessfullyResolved)
                    {
                        var url = page.Web.Url + "/Lists" + resolvedListUrl;
                        BaseWebPartFixer.SetWebPartProperty("RssFeedUrl", url, targetWebPart);
                    }
                    else
                    {
                        BaseWebPartFixer.ReportNonResolvedProperty(context, targetWebPart, "RssFeedUrl");
                    }
                }
            }
            System.Boolean flag2 = sourceWebPart.Fields.Contains("ViewGuid");
            if (flag2)
            {
                // The resolved view is written to SelectedView rather than back to ViewGuid, while
                // a failure is reported under the source name ViewGuid.
                var id2 = sourceWebPart.GetPropertyValue("ViewGuid");
                if (!string.IsNullOrEmpty(id2))
                {
                    System.String viewUrl;
                    bool isViewResolved = FixerFactory.TryResolveValue(id2, StringTable.GetString(75182), out viewUrl);
                    BaseWebPartFixer.SetWebPartProperty("SelectedView", viewUrl, targetWebPart);
                    if (!isViewResolved)
                    {
                        BaseWebPartFixer.ReportNonResolvedProperty(context, targetWebPart, "ViewGuid");
                    }
                }
            }
            System.Boolean flag3 = sourceWebPart.Fields.Contains("LinkDecoration");
            if (flag3)
            {
                // An empty value is skipped, so the target keeps whatever CopyAllProperties set
                // for it.
                var ld = sourceWebPart.GetPropertyValue("LinkDecoration");
                if (!string.IsNullOrEmpty(ld))
                {
                    BaseWebPartFixer.SetWebPartProperty("LinkDecoration", ld, targetWebPart);
                }
            }
        }
    }
}
