/*
 * Migrates a tasks-and-tools web part whose main page link is split into a MainPageUrl folder and
 * a MainPageLinkText page name. Both are joined into one URL and resolved against the target site,
 * with a second try in a REDIRECT.ASPX form. The result is split back into a server-relative URL
 * and a last-segment link text. DesiredMainPageLink is then remapped from the resolved URL.
 */
using System;
using Talnelio.Common.SPS2003Handler;
using System.Web.UI.WebControls.WebParts;
using System.Collections.Generic;

namespace Talnelio.Common.SPS2007Handler.WebParts.Fixers
{
	public class TasksAndToolsWebPartFixer : BaseWebPartFixer
	{
		public override void FixWebPart(IContext context, TzSPWebPart sourceWebPart, WebPart targetWebPart)
		{
			CopyAllProperties(sourceWebPart, targetWebPart);
			FixCommonProperties(context, sourceWebPart, targetWebPart);


			if (sourceWebPart.Fields.Contains("MainPageUrl"))
			{
				if (sourceWebPart.Fields.Contains("MainPageLinkText"))
				{
					List<string> urlsThatDidntGetResolved = new List<string>();
					string newMainPagerUrl = sourceWebPart.GetPropertyValue("MainPageUrl");
					string newMainPagerLinkText = sourceWebPart.GetPropertyValue("MainPageLinkText");
					// Any exception here is swallowed, so properties already set stay set and the
					// rest keep their copied values.
					try
					{
						string fullUrl = newMainPagerUrl.TrimEnd(StringSplits.Slash) + Constants.backslash + newMainPagerLinkText;

						#region Site Resolver
						string targetFullurl;
						if (!WebPartUtils.TryResolveListLink(fullUrl, "SiteId", out targetFullurl))
						{
							// The fallback inserts "/REDIRECT.ASPX?" before the last slash, e.g.
							// "/a/b" becomes "/a/REDIRECT.ASPX?/b".
							string LinkJustContainIdsInsideSlashes = fullUrl.Insert(fullUrl.LastIndexOf('/'), "/REDIRECT.ASPX?");
							
							if (!WebPartUtils.TryResolveListLink(LinkJustContainIdsInsideSlashes, "SiteId", out targetFullurl))
							{
								// If fails, write to report.
								ReportNonResolvedProperty(context, targetWebPart, "MainPageUrl");
								ReportNonResolvedProperty(context, targetWebPart, "MainPageLinkText");

								urlsThatDidntGetResolved.Add(LinkJustContainIdsInsideSlashes);
							}
						}
						#endregion

						var pageContext =  context as PageContext;
						if (pageContext == null)
						{
							// Without a page context there is no site to expand the URL against,
							// so the target keeps the copied values.
							return;
						}
						targetFullurl = pageContext.Web.Site.MakeFullUrl(targetFullurl);

						string linkText = targetFullurl.Substring(targetFullurl.LastIndexOf('/') + 1);
						string linkUrl = WebPartUtils.GetWebServerRelativeUrl(targetFullurl);

						
						SetWebPartProperty("MainPageUrl", linkUrl, targetWebPart);
						SetWebPartProperty("MainPageLinkText", linkText, targetWebPart);

						if (sourceWebPart.Fields.Contains("DesiredMainPageLink"))
						{
							string mainPageDesiredLink = sourceWebPart.GetPropertyValue("DesiredMainPageLink");
							if (!String.IsNullOrEmpty(mainPageDesiredLink))
							{
								string desiredlinkTxt;
								// The desired link is mapped using the resolved full URL and the
								// new link text, and the result is set even if the mapping fails.
								bool isMappingResolved = WebPartUtils.TryGetRelatedPropertyMapping(targetFullurl, linkText, mainPageDesiredLink, out desiredlinkTxt);
								SetWebPartProperty("DesiredMainPageLink", desiredlinkTxt, targetWebPart);

								if (!isMappingResolved)
								{
									ReportNonResolvedProperty(context, targetWebPart, "DesiredMainPageLink");

									if (!urlsThatDidntGetResolved.Contains(targetFullurl))
									{
										urlsThatDidntGetResolved.Add(targetFullurl);
									}
								}
							}
						}
					}
					catch
					{
					}
				}
			}

		}
	}
}
