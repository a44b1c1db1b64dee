/*
 * Remaps the XSL references of an XML web part and carries its other XML settings over. XSLLink
 * and ItemXslUrl are resolved through the reverse lookup that ignores the extension, under the
 * PictureLibrary kind; each is written whatever the outcome and reported on failure. XMLLink and
 * XSLTemplateOverride are set on the target unchanged. Each property is handled only when the
 * source has the field and a non-empty value.
 */
namespace Talnelio.Common.SPS2007Handler.WebParts.Fixers
{
    using System;
    using System.Web.UI.WebControls.WebParts;
    using Microsoft.SharePoint;
    using Talnelio.Common.SPS2003Handler;
    using Talnelio.Common.SharePointObjectResolver;
    using Talnelio.Common.SPS2007.WebParts;
    using Talnelio.Common.SPS2007.WebParts.Xml;

    public class XmlWebPartFixer : BaseWebPartFixer
    {
        #region IWebPartFixer Members

        public override void FixWebPart(IContext context, TzSPWebPart sourceWebPart, WebPart targetWebPart)
        {
            CopyAllProperties(sourceWebPart, targetWebPart);
            FixCommonProperties(context, sourceWebPart, targetWebPart);

            // XSLLink
            if (sourceWebPart.Fields.Contains("XSLLink"))
            {
                string xslLink = sourceWebPart.GetPropertyValue("XSLLink");
                if (string.IsNullOrEmpty(xslLink) == false)
                {
                    string targetXslLink;
                    // The resolved link is written back under the same name even when the lookup
                    // fails.
                    bool resolved = FixerRegistry.TryResolveReversedIgnoreExtension(xslLink, "PictureLibrary", out targetXslLink);
                    SetWebPartProperty("XSLLink", targetXslLink, targetWebPart);
                    if (resolved == false)
                        ReportNonResolvedProperty(context, targetWebPart, "XSLLink");
                }
            }

            // ItemXslUrl
            if (sourceWebPart.Fields.Contains("ItemXslUrl"))
            {
                string itemXsl = sourceWebPart.GetPropertyValue("ItemXslUrl");
                if (string.IsNullOrEmpty(itemXsl) == false)
                {
                    string targetItemXsl;
                    bool resolved = FixerRegistry.TryResolveReversedIgnoreExtension(itemXsl, "PictureLibrary", out targetItemXsl);
                    // The resolved ItemXslUrl is stored in the target's Xsl property, not under
                    // its own name.
                    SetWebPartProperty("Xsl", targetItemXsl, targetWebPart);
                    if (resolved == false)
                        ReportNonResolvedProperty(context, targetWebPart, "ItemXslUrl");
                }
            }

            // Web XML path
            if (sourceWebPart.Fields.Contains("XMLLink"))
            {
                // No lookup is done for the XML source path; the source value is set as it is.
                string xmlLink = sourceWebPart.GetPropertyValue("XMLLink");
                if (string.IsNullOrEmpty(xmlLink) == false)
                    SetWebPartProperty("XMLLink", xmlLink, targetWebPart);
            }

            // InlineXSL
            if (sourceWebPart.Fields.Contains("XSLTemplateOverride"))
            {
                // The inline template is copied verbatim, unlike the table-of-contents fixer,
                // which clears its override.
                string xsltOverride = sourceWebPart.GetPropertyValue("XSLTemplateOverride");
                if (String.IsNullOrEmpty(xsltOverride) == false)
                    SetWebPartProperty("XSLTemplateOverride", xsltOverride, targetWebPart);
            }
        }

        #endregion
    }
}
