/*
 * Rewrites the web references held in a site aggregator's WebPartXml string. The string is parsed
 * once, and for each properties node the Value of the WebId property is resolved through
 * FixerRegistry and replaced as text throughout the string; its InternalName only labels failures.
 * Each unresolved entry is reported as a sub-property, one overall WebPartXml report follows if
 * any entry failed, and the partly rewritten string is still written to the target.
 */
namespace Talnelio.Common.SPS2007Handler.WebParts.Fixers
{
    using System;
    using System.Web.UI.WebControls.WebParts;
    using System.Xml;
    using Microsoft.SharePoint;
    using Talnelio.Common.SPS2003Handler;
    using Talnelio.Common.SharePointObjectResolver;
    using Talnelio.Common.SPS2007.WebParts;
    using Talnelio.Common.SPS2007.WebParts.Aggregator;   

	public class SiteAggregatorWebPartFixer : BaseWebPartFixer
    {
        #region IWebPartFixer Members

        public override void FixWebPart(IContext context, TzSPWebPart sourceWebPart, WebPart targetWebPart)
        {
            CopyAllProperties(sourceWebPart, targetWebPart);
            FixCommonProperties(context, sourceWebPart, targetWebPart);
            
            var siteList = sourceWebPart.GetPropertyValue("WebPartXml");

            bool result = true;

            if (!String.IsNullOrEmpty(siteList))
            {
                XmlNodeList webNodes = null;
                // The nodes come from this parse of the original string, so replacements made
                // below on siteList do not change what later iterations read.
                webNodes = XmlUtils.GetFixedStringXml(siteList).SelectNodes("./WebPartXml/webpartpages_webpartpage/properties");

                if (webNodes != null)
                {
                    foreach (XmlNode webNode in webNodes)
                    {
                        var webId = String.Empty;
                        var webGuid = String.Empty;

                        // A missing WebId property or attribute throws inside the try and is
                        // swallowed, leaving webId and webGuid empty for the lookup below.
                        try
                        {
                            var propInternalName = webNode.SelectSingleNode(@"property[@name = 'WebId']");
                            webId = propInternalName.Attributes["Value"].Value;
                            webGuid = propInternalName.Attributes["InternalName"].Value;
                        }
                        catch { }

                        if (FixerRegistry.TryResolveReversedIgnoreExtension(webId, "PictureLibrary", out string targetId))
                            siteList = siteList.Replace(webId, targetId);
                        else
                        {
                            ReportNonResolvedSubProperty(context, targetWebPart, "WebPartXml", String.Format("{0} ", webGuid));
                            result = false;
                        }
                    }
                }
                // Written whenever the source had a value, even if some entries failed to resolve.
                SetWebPartProperty("WebPartXml", siteList, targetWebPart);
            }

            if (!result)
                ReportNonResolvedProperty(context, targetWebPart, "WebPartXml");
        }

        #endregion
    }
}
