/*
 * Remaps the picture-library references of an RSS viewer web part. A CatXslUrl that points at a
 * Thumbnail.xsl is rebuilt into a slide-show XSL URL under the current web's layouts folder, using
 * the library key from its query. ItemXslUrl is resolved into the target's Xsl property, and a
 * non-empty source Xsl, handled last, overwrites that value. Only a PageContext supplies the web
 * URL, so under any other context a matching CatXslUrl is always reported unresolved.
 */
namespace Talnelio.Common.SPS2007Handler.WebParts.Fixers
{
    using System;
    using System.Web.UI.WebControls.WebParts;
    using Microsoft.SharePoint;
    using Talnelio.Common.SPS2003Handler;
    using Talnelio.Common.SharePointObjectResolver;
    using Talnelio.Common.SPS2007.WebParts;
    using Talnelio.Common.SPS2007.WebParts.Rss;

    public class RssViewerPartFixer : BaseWebPartFixer
    {
        #region IWebPartFixer Members

        public override void FixWebPart(IContext context, TzSPWebPart sourceWebPart, WebPart targetWebPart)
        {
            CopyAllProperties(sourceWebPart, targetWebPart);
            FixCommonProperties(context, sourceWebPart, targetWebPart);

            // CatXslUrl
            if (sourceWebPart.Fields.Contains("CatXslUrl"))
            {
                Uri catXslUri;
                // Only absolute URIs whose path part, before the query, contains Thumbnail.xsl are
                // handled; anything else is left alone and not reported.
                if (Uri.TryCreate(sourceWebPart.GetPropertyValue("CatXslUrl"), UriKind.Absolute, out catXslUri)
                    && catXslUri.GetLeftPart(UriPartial.Path).Contains("Thumbnail.xsl"))
                {
                    string query = catXslUri.GetComponents(UriComponents.Query, UriFormat.Unescaped);
                    string trimmedQuery;
                    // The key is exactly the 38 characters after PictureLibrary=. For example,
                    // with the marker at index 4 the query must be at least 4 + 15 + 38 = 57
                    // characters long; otherwise the key is empty and no lookup is tried.
                    if (query.Contains("PictureLibrary=") && query.Length >= query.IndexOf("PictureLibrary=") + "PictureLibrary=".Length + 38)
                        trimmedQuery = query.Substring(query.IndexOf("PictureLibrary=") + "PictureLibrary=".Length, 38);
                    else
                        trimmedQuery = String.Empty;

                    string targetId = String.Empty;
                    string newUrl = targetId;
                    bool result = false;
                    if (String.IsNullOrEmpty(trimmedQuery) == false)
                        result = FixerRegistry.TryResolveReversed(trimmedQuery, "PictureLibrary", out targetId);

                    var pageContext = context as PageContext;
                    // Forcing result to false here keeps pageContext from being dereferenced below
                    // when the context is not a PageContext.
                    if (pageContext == null)
                        result = false;

                    if (result)
                    {
                        newUrl = pageContext.Web.Url + "/_layouts/Talnelio/PicturesData/thumbnails/Theme Editor Slide Show.xsl?list=" + targetId;
                        SetWebPartProperty("CatXslUrl", newUrl, targetWebPart);
                    }
                    else
                        ReportNonResolvedProperty(context, targetWebPart, "CatXslUrl");
                }
            }

            if (sourceWebPart.Fields.Contains("ItemXslUrl"))
            {
                string itemXsl = sourceWebPart.GetPropertyValue("ItemXslUrl");
                if (string.IsNullOrEmpty(itemXsl) == false)
                {
                    string targetItemXsl;
                    bool resolved = FixerRegistry.TryResolveReversedIgnoreExtension(itemXsl, "PictureLibrary", out targetItemXsl);
                    // The resolved value goes into the target's Xsl property, not ItemXslUrl, and
                    // it is written even when the lookup fails.
                    SetWebPartProperty("Xsl", targetItemXsl, targetWebPart);
                    if (resolved == false)
                        ReportNonResolvedProperty(context, targetWebPart, "ItemXslUrl");
                }
            }

            // This block runs after the ItemXslUrl block, so a non-empty source Xsl replaces
            // whatever that block wrote.
            if (sourceWebPart.Fields.Contains("Xsl"))
            {
                string sourceXsl = sourceWebPart.GetPropertyValue("Xsl");
                if (String.IsNullOrEmpty(sourceXsl) == false)
                {
                    SetWebPartProperty("Xsl", sourceXsl, targetWebPart);
                }
            }
        }
        #endregion
    }
}
