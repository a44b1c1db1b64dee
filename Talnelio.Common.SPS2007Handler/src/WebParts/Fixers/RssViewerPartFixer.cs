using System;
using Talnelio.Common.SPS2003Handler;
using System.Web.UI.WebControls.WebParts;

namespace Talnelio.Common.SPS2007Handler.WebParts.Fixers
{
	public class RssViewerPartFixer : BaseWebPartFixer
	{
		public override void FixWebPart(IContext context, TzSPWebPart sourceWebPart, WebPart targetWebPart)
		{
			CopyAllProperties(sourceWebPart, targetWebPart);
			FixCommonProperties(context, sourceWebPart, targetWebPart);

			if (sourceWebPart.Fields.Contains("XmlUrl"))
			{
				// Only absolute subscription-settings links are rewritten; any other feed URL
				// keeps its copied value.
				Uri uri;

				if (Uri.TryCreate(sourceWebPart.GetPropertyValue("XmlUrl"), UriKind.Absolute, out uri) && uri.GetLeftPart(UriPartial.Path).Contains("SubscriptionSettings.aspx"))
				{
					string query = string.Empty;

					query = uri.GetComponents(UriComponents.Query, UriFormat.Unescaped);

					string RSSLink = string.Empty;

					if (query.Contains("SourceId"))
					{
						// Substring takes 38 characters starting just after "SourceId=", so a query
						// too short to hold them is skipped and the feed is reported as
						// unresolved.
						int sourceIdIndex = query.IndexOf("SourceId");
						if (query.Length >= sourceIdIndex + 9 + 38)
						{
							RSSLink = query.Substring(sourceIdIndex + 9, 38);
						}
					}

					string destinationList = string.Empty;
					bool isSuccessfulParsedList = string.IsNullOrEmpty(RSSLink) ? false : WebPartUtils.TryResolveItemLink(RSSLink, "SiteId", out destinationList);

					// A page context is needed to build the new feed URL from the target web;
					// without one the link counts as unresolved.
					var xContext = context as PageContext;

					if (xContext == null)
					{
						isSuccessfulParsedList = false;
					}

					if (isSuccessfulParsedList)
					{
						// The feed is rebuilt against the target web's rss.aspx using the resolved
						// list, not by rewriting the old URL.
						string rssLinkWithWebId = xContext.Web.Url + "/_layouts/rss.aspx?List=" + destinationList;
						SetWebPartProperty("XmlUrl", rssLinkWithWebId, targetWebPart);
					}
					else
					{
						ReportNonResolvedProperty(context, targetWebPart, "XmlUrl");
					}
				}

			}

			if (sourceWebPart.Fields.Contains("XSLLink"))
			{
				string RSSSiteUrl = sourceWebPart.GetPropertyValue("XSLLink");
				// There is a change : in WSS v2 if you it doesn't have any value it has a string " ". In WSS v3 it is null 
				if (!String.IsNullOrEmpty(RSSSiteUrl))
				{
					string tragetRSSSiteUrl;
					bool isResolved = WebPartUtils.TryResolveUrlLink(RSSSiteUrl, "SiteId", out tragetRSSSiteUrl);
					// Source key XSLLink is written to the target as XslLink; the report still
					// uses the source name.
					SetWebPartProperty("XslLink", tragetRSSSiteUrl, targetWebPart);
					if (!isResolved)
					{
						ReportNonResolvedProperty(context, targetWebPart, "XSLLink");
					}
				}
			}

			if (sourceWebPart.Fields.Contains("XMLLink"))
			{
				string lastRefreshedString = sourceWebPart.GetPropertyValue("XMLLink");
				// There is a change : in WSS v2 if you it doesn't have any value it has a string " ". In WSS v3 it is null 
				if (!String.IsNullOrEmpty(lastRefreshedString))
				{
					// Copied as-is without resolution, only when non-empty.
					SetWebPartProperty("XmlLink", lastRefreshedString, targetWebPart);
				}
			}
		}
	}
}
