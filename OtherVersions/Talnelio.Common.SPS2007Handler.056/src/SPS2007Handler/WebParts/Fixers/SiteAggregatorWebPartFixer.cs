/*
 * Migrates a site aggregator web part by rewriting the site URLs inside its SitesList XML. For
 * each Site element, the Url of its ContextInfo is resolved and substituted as plain text into a
 * copy of the original string. That copy is written back once, at the end. Each failing site is
 * reported with its title, and the whole property is reported once more if any site failed.
 */
namespace Talnelio.Common.SPS2007Handler.WebParts.Fixers
{
    public class SiteAggregatorWebPartFixer : BaseWebPartFixer
    {
        public override void FixWebPart(IContext context, Talnelio.Common.SPS2003Handler.TzSPWebPart sourceWebPart, System.Web.UI.WebControls.WebParts.WebPart targetWebPart)
        {
            string propValue;
            string str2;
            // Records whether every site resolved; a single failure sets it to false, and nothing
            // sets it back.
            bool flag = true;
            this.CopyAllProperties(sourceWebPart, targetWebPart);
            this.FixCommonProperties(context, sourceWebPart, targetWebPart);
            propValue = sourceWebPart.GetPropertyValue("SitesList");
            // str2 collects the replacements, while propValue stays the original XML used for
            // parsing.
            str2 = propValue;
            if (string.IsNullOrEmpty(propValue))
            {
                return;
            }
            // The //Site query matches Site elements at any depth of the parsed XML.
            System.Xml.XmlNodeList list = Talnelio.Common.XmlUtils.GetFixedStringXml(propValue).SelectNodes("//Site");
            if (list != null)
            {
                foreach (System.Xml.XmlNode srcSiteNode in list)
                {
                    var srcWebUrl = string.Empty;
                    var srcWebTitle = string.Empty;
                    // A Site without ContextInfo, or without either attribute, leaves the URL and
                    // title empty, or keeps the URL if only Title is missing.
                    try
                    {
                        var xmlNode = srcSiteNode.SelectSingleNode("ContextInfo");
                        srcWebUrl = xmlNode.Attributes["Url"].Value;
                        srcWebTitle = xmlNode.Attributes["Title"].Value;
                    }
                    catch
                    {
                    }
                    string str3;
                    if (FixerFactory.TryResolveValue(srcWebUrl, StringTable.GetString(75182), out str3))
                    {
                        // Replace substitutes every occurrence of the old URL anywhere in the
                        // accumulated string, not just inside this Site element.
                        str2 = str2.Replace(srcWebUrl, str3);
                    }
                    else
                    {
                        var missingSiteInfo = string.Format("Title of missing site: {0}", srcWebTitle);
                        BaseWebPartFixer.ReportNonResolvedSubProperty(context, targetWebPart, "SitesList", missingSiteInfo);
                        flag = false;
                    }
                }
            }

            // The partly rewritten XML is written even when some sites failed to resolve.
            BaseWebPartFixer.SetWebPartProperty("SitesList", str2, targetWebPart);
            if (!flag)
            {
                BaseWebPartFixer.ReportNonResolvedProperty(context, targetWebPart, "SitesList");
            }
        }
    }
}
