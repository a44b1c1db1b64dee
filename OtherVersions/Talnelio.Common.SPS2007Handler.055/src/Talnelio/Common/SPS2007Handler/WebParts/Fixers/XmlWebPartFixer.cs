/*
 * Carries an XML web part over to the target by mapping source properties onto target properties
 * with other names. DocumentUrl becomes XmlUrl and TitleUrl becomes UseHref, both after resolving,
 * and TitleLink becomes Title as it is. Each property is handled only when the field exists and
 * its value is non-empty, and failures are reported under the source name.
 */
using System;
using System.Web.UI.WebControls.WebParts;

namespace Talnelio.Common.SPS2007Handler.WebParts.Fixers
{
	public class XmlWebPartFixer : BaseWebPartFixer
	{
		public override void FixWebPart(IContext context, SPS2003Handler.TzSPWebPart sourceWebPart, WebPart targetWebPart)
		{
			CopyAllProperties(sourceWebPart, targetWebPart);
			FixCommonProperties(context, sourceWebPart, targetWebPart);

			if (sourceWebPart.Fields.Contains("DocumentUrl"))
			{
				var val = sourceWebPart.GetPropertyValue("DocumentUrl");
				if (!string.IsNullOrEmpty(val))
				{
					string newVal;
					var resolved = WebPartUtilities.TryResolveDecodedUrl(val, StringResolver.GetString(78881), out newVal);
					SetWebPartProperty("XmlUrl", newVal, targetWebPart);
					if (!resolved)
						ReportNonResolvedProperty(context, targetWebPart, "DocumentUrl");
				}
			}

			if (sourceWebPart.Fields.Contains("TitleUrl"))
			{
				var val = sourceWebPart.GetPropertyValue("TitleUrl");
				if (!string.IsNullOrEmpty(val))
				{
					string newVal;
					var resolved = WebPartUtilities.TryResolveDecodedUrl(val, StringResolver.GetString(78881), out newVal);
					SetWebPartProperty("UseHref", newVal, targetWebPart);
					if (!resolved)
						ReportNonResolvedProperty(context, targetWebPart, "TitleUrl");
				}
			}

			// This runs after the DocumentUrl step, so a non-empty FetchXMLURL overwrites XmlUrl
			// with its raw, unresolved value.
			if (sourceWebPart.Fields.Contains("FetchXMLURL"))
			{
				var val = sourceWebPart.GetPropertyValue("FetchXMLURL");
				if(!string.IsNullOrEmpty(val))
					SetWebPartProperty("XmlUrl", val, targetWebPart);
			}

			if (sourceWebPart.Fields.Contains("TitleLink"))
			{
				var val = sourceWebPart.GetPropertyValue("TitleLink");
				if(!string.IsNullOrEmpty(val))
					SetWebPartProperty("Title", val, targetWebPart);
			}
		}
	}
}
