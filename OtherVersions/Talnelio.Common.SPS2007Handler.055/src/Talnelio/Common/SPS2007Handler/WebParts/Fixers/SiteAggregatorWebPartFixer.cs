/*
 * Rewrites the links inside a site aggregator web part's SitesPageContent markup. The content is
 * parsed as XML, and the first anchor under each //dir/li item supplies a URL and a title. Each
 * URL that resolves is substituted into the raw content text. Each link that fails is reported on
 * its own, and the whole property is reported once at the end.
 */
using System;
using System.Web.UI.WebControls.WebParts;
using System.Xml;

namespace Talnelio.Common.SPS2007Handler.WebParts.Fixers
{
	public class SiteAggregatorWebPartFixer : BaseWebPartFixer
	{
		public override void FixWebPart(IContext context, SPS2003Handler.TzSPWebPart sourceWebPart, WebPart targetWebPart)
		{
			CopyAllProperties(sourceWebPart, targetWebPart);
			FixCommonProperties(context, sourceWebPart, targetWebPart);

			var content = sourceWebPart.GetPropertyValue("SitesPageContent");
			if (string.IsNullOrEmpty(content))
				return;

			var allValid = true;

			XmlNodeList links = content.GetFixedStringXml().SelectNodes("//dir/li");

			if (links != null)
			{
				foreach (XmlNode link in links)
				{
					var URL = string.Empty;
					var title = string.Empty;
					try
					{
						// A missing anchor or attribute throws and is swallowed, and URL then
						// stays empty when it goes to the resolver.
						var anchor = link.SelectSingleNode(".//a");
						URL = anchor.Attributes[StringResolver.GetString(40984)].Value;
						title = anchor.Attributes["title"].Value;
					}
					catch { }

					string newURL;
					if (WebPartUtilities.TryResolveDecodedUrl(URL, StringResolver.GetString(78881), out newURL))
					{
						// Replace works on the whole text, so every occurrence of the old URL, in
						// any item, takes the new value.
						content = content.Replace(URL, newURL);
					}
					else
					{
						ReportNonResolvedSubProperty(context, targetWebPart, "SitesPageContent", string.Format("Link '{0}' is invalid", title));
						allValid = false;
					}
				}
			}

			SetWebPartProperty("SitesPageContent", content, targetWebPart);

			if (!allValid)
				ReportNonResolvedProperty(context, targetWebPart, "SitesPageContent");
		}
	}
}
