/*
 * Migrates a site aggregator web part by rewriting the list ids inside its WebViews XML. The first
 * child of each webInfo entry supplies a ListId and a DefaultView. Resolved ids are
 * string-replaced in the original XML text, while unresolved ones are reported per view and then
 * once for the whole property.
 */
using System;
using System.Xml;
using Talnelio.Common.SPS2003Handler;
using System.Web.UI.WebControls.WebParts;

namespace Talnelio.Common.SPS2007Handler.WebParts.Fixers
{
	public class SiteAggregatorWebPartFixer : BaseWebPartFixer
	{
		public override void FixWebPart(IContext context, TzSPWebPart sourceWebPart, WebPart targetWebPart)
		{
			CopyAllProperties(sourceWebPart, targetWebPart);
			FixCommonProperties(context, sourceWebPart, targetWebPart);

			string xmlWebPartConfigString = sourceWebPart.GetPropertyValue("WebViews");
			string newXMLWebPartConfigString = xmlWebPartConfigString;

			bool isSuccessfulFix = true;
			if (!String.IsNullOrEmpty(xmlWebPartConfigString))
			{
				var wpDom = XmlUtils.GetFixedStringXml(xmlWebPartConfigString);
				var configNodes = wpDom.SelectNodes(@"*/WebViews/webInfo");

				if (configNodes != null)
				{
					foreach (XmlNode configNode in configNodes)
					{
						string sourceListId = string.Empty;
						string destinationListId;
						string DefaultView = string.Empty; 

						// If the child node or an attribute is missing, the exception is swallowed
						// and the values keep whatever was read, possibly empty.
						try
						{
							XmlNode view = configNode.SelectSingleNode(@"*");
							
							sourceListId = view.Attributes["ListId"].Value;
							DefaultView = view.Attributes["DefaultView"].Value;
						}
						catch
						{ }
						if (WebPartUtils.TryResolveUrlLink(sourceListId, "SiteId", out destinationListId))
						{
						
						// Replace works on the raw text, so every occurrence of the id anywhere in
						// the XML is rewritten, not only this attribute.
						newXMLWebPartConfigString = newXMLWebPartConfigString.Replace(sourceListId, destinationListId);
						}
						else
						{
							ReportNonResolvedSubProperty(context, targetWebPart, "WebViews", string.Format("View {0}", DefaultView));
							isSuccessfulFix = false;
						}
					}
				}

				// The XML is set even when some views failed, so the ids that did resolve are
				// kept.
				SetWebPartProperty("WebViews", newXMLWebPartConfigString, targetWebPart);

				if (!isSuccessfulFix)
				{
					ReportNonResolvedProperty(context, targetWebPart, "WebViews");
				}
			}
		}

	}
}
