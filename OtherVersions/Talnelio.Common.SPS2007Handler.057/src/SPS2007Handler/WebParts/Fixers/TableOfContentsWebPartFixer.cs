/*
 * Remaps the Web and ViewId references of a table-of-contents web part through FixerRegistry under
 * the PictureLibrary kind, and clears any item XSL template override. Each lookup writes the
 * target property whatever the outcome and reports the property when it fails. Properties that are
 * absent or empty in the source are left untouched here.
 */
namespace Talnelio.Common.SPS2007Handler.WebParts.Fixers
{
    using System;
    using System.Web.UI.WebControls.WebParts;
    using Microsoft.SharePoint;
    using Talnelio.Common.SPS2003Handler;
    using Talnelio.Common.SharePointObjectResolver;
    using Talnelio.Common.SPS2007.WebParts;
    using Talnelio.Common.SPS2007.WebParts.SummaryLinks.TableOfContents;

    public class TableOfContentsWebPartFixer : BaseWebPartFixer
    {
        #region IWebPartFixer Members

        public override void FixWebPart(IContext context, TzSPWebPart sourceWebPart, WebPart targetWebPart)
        {
            CopyAllProperties(sourceWebPart, targetWebPart);
            FixCommonProperties(context, sourceWebPart, targetWebPart);

            // Web
            if (sourceWebPart.Fields.Contains("Web"))
            {
                string webId = sourceWebPart.GetPropertyValue("Web");
                if (String.IsNullOrEmpty(webId) == false)
                {
                    string targetId;
                    // Web uses the reverse lookup that ignores the extension, while ViewId below
                    // uses plain TryResolveReversed.
                    bool resolved = FixerRegistry.TryResolveReversedIgnoreExtension(webId, "PictureLibrary", out targetId);
                    SetWebPartProperty("Web", targetId, targetWebPart);
                    if (resolved == false)
                        ReportNonResolvedProperty(context, targetWebPart, "Web");
                }
            }

            // ViewId
            if (sourceWebPart.Fields.Contains("ViewId"))
            {
                string viewId = sourceWebPart.GetPropertyValue("ViewId");
                if (String.IsNullOrEmpty(viewId) == false)
                {
                    string targetId;
                    bool resolved = FixerRegistry.TryResolveReversed(viewId, "PictureLibrary", out targetId);
                    SetWebPartProperty("ViewId", targetId, targetWebPart);
                    if (resolved == false)
                        ReportNonResolvedProperty(context, targetWebPart, "ViewId");
                }
            }

            // A non-empty override in the source becomes an empty string on the target instead of
            // being copied; an empty or absent one leaves the target unchanged here.
            if (sourceWebPart.Fields.Contains("ItemXSLTemplateOverride"))
            {
                if (string.IsNullOrEmpty(sourceWebPart.GetPropertyValue("ItemXSLTemplateOverride")) == false)
                    SetWebPartProperty("ItemXSLTemplateOverride", string.Empty, targetWebPart);
            }
        }

        /// <summary>
        /// Returns true unconditionally, the same as the summary link fixer.
        /// </summary>
        public override bool RequiresHttpContext
        {
            get
            {
                return true;
            }
        }

        #endregion
    }
}
