/*
 * Copies all properties from an SPS 2003 content editor web part onto its target and then rewrites
 * the fields that carry links. ContentLink is resolved as a single URL. HTML from Content, or from
 * a field named by a resource string when Content is absent, has its links rewritten and is stored
 * in the target's Content property. A failed rewrite logs the temporary file details against the
 * page and reports the property as non-resolved.
 */
namespace Talnelio.Common.SPS2007Handler.WebParts.Fixers
{
	using System;
	using System.Collections.Generic;
	using System.Web.UI.WebControls.WebParts;
	using Talnelio.Common.SPS2007Handler.WebParts.Content;
	using Talnelio.Common.SPS2007Handler.WebParts.SourceMapping;
	using Talnelio.Common.SPS2019Handler.WebParts.Mapping;
	using Talnelio.Common.SPS2003Handler;
	using Microsoft.SharePoint.Administration;
	using Talnelio.Common.SPS2019Handler.API;

	public class ContentEditorWebPartFixer : BaseWebPartFixer
	{
		/// <summary>
		/// Fix common properties of the target web part based on the matching SPS 2003 source, as well as
		/// custom properties that require specific treatment.
		/// </summary>
		/// <param name="context">Fixer context.</param>
		/// <param name="sourceWebPart">The matching SPS 2003 web part.</param>
		/// <param name="targetWebPart">The custom web part.</param>
		public override void FixWebPart(IContext context, TzSPWebPart sourceWebPart, WebPart targetWebPart)
		{
			CopyAllProperties(sourceWebPart, targetWebPart);

			{
				FixCommonProperties(context, sourceWebPart, targetWebPart);
			}

			if (sourceWebPart.Fields.Contains("ContentLink"))
			{
				string value = sourceWebPart.GetPropertyValue("ContentLink");

				if (!string.IsNullOrEmpty(value))
				{
					string newValue;

					// The resolved value is written even when resolution fails; the failure is
					// only reported.
					bool resolved = WebPartHelper.TryResolveDecodedUrl(value, string.Empty, out newValue);

					BaseWebPartFixer.SetWebPartProperty("ContentLink", newValue, targetWebPart);

					if (!resolved)
					{
						BaseWebPartFixer.ReportNonResolvedProperty(context, targetWebPart, "ContentLink");
					}
				}
			}

			if (sourceWebPart.Fields.Contains("Content"))
			{
				string value2 = sourceWebPart.GetPropertyValue("Content");

                if (string.IsNullOrEmpty(value2))
                {
                    // An empty Content ends the method, so the alternative field is not consulted.
                    return;
				}

				string newValue2;

				// A false result is treated as failure: the temporary files are logged against the
				// page and web URL, and Content is reported below.
				bool reportError = WebPartHelper.RewriteHtmlLinks(value2, string.Empty, out newValue2, out List<string> tempFiles);

				if(!reportError) 
				{
					LogHelper2.LogFileDetails(((PageContext)context).Page, "TzHtmlPageDefaultWebPart", sourceWebPart.Title, ((PageContext)context).Web.Url, tempFiles);
				}

				var mv = Microsoft.SharePoint.Administration.SPFarm.Local.BuildVersion;
				// Markup is cleaned only when the farm's build major version is 14; on other
				// versions the rewritten HTML is stored as is.
				if (mv != null && mv.Major == 14)
				{
					newValue2 = WebPartHelper.CleanMarkup(newValue2);
				}

				BaseWebPartFixer.SetWebPartProperty("Content", newValue2, targetWebPart);

				if (!reportError)
				{
					BaseWebPartFixer.ReportNonResolvedProperty(context, targetWebPart, "Content");
				}

				// Once Content has been handled, the alternative field below is skipped.
				return;
			}

			// Fallback source field; its rewritten HTML is still stored in the target's Content
			// property.
			if (sourceWebPart.Fields.Contains(ResourceStrings.zm(71988)))
			{
				string value3 = sourceWebPart.GetPropertyValue(ResourceStrings.zm(71988));

				if (string.IsNullOrEmpty(value3))
				{
					return;
				}

				string newValue3;

				bool resolved = WebPartHelper.RewriteHtmlLinks(value3, string.Empty, out newValue3, out List<string> files);

				if (!resolved)
				{
					LogHelper2.LogFileDetails(((PageContext)context).Page, "TzHtmlPageDefaultWebPart", sourceWebPart.Title, ((PageContext)context).Web.Url, files);
				}

				BaseWebPartFixer.SetWebPartProperty("Content", newValue3, targetWebPart);

				if (!resolved)
				{
					BaseWebPartFixer.ReportNonResolvedProperty(context, targetWebPart, "Content");
				}
			}
		}       
	}
}
