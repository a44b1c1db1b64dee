using System;
using Talnelio.Common.SPS2003Handler;
using System.Web.UI.WebControls.WebParts;

namespace Talnelio.Common.SPS2007Handler.WebParts.Fixers
{
	public class XmlWebPartFixer : BaseWebPartFixer
	{
		public override void FixWebPart(IContext context, TzSPWebPart sourceWebPart, WebPart targetWebPart)
		{
			CopyAllProperties(sourceWebPart, targetWebPart);
			FixCommonProperties(context, sourceWebPart, targetWebPart);


			// DataSourceID is resolved and stored under TransformSource; failures are reported
			// under the source name.
			if (sourceWebPart.Fields.Contains("DataSourceID"))
			{
				string webPartDataSourceString = sourceWebPart.GetPropertyValue("DataSourceID");
				string targetTransformSourceString;
				if (!String.IsNullOrEmpty(webPartDataSourceString))
				{
					bool isResolved = WebPartUtils.TryResolveUrlLink(webPartDataSourceString, "SiteId", out targetTransformSourceString);
					SetWebPartProperty("TransformSource", targetTransformSourceString, targetWebPart);
					if (!isResolved)
					{
						ReportNonResolvedProperty(context, targetWebPart, "DataSourceID");
					}
				}
			}

			if (sourceWebPart.Fields.Contains("XSLLink"))
			{
				string xslLinkString = sourceWebPart.GetPropertyValue("XSLLink");
				string targetXslLinkString;
				// There is a change : in WSS v2 if you it doesn't have any value it has a string " ". In WSS v3 it is null 
				if (!String.IsNullOrEmpty(xslLinkString))
				{
					// The resolved value is written to XslLink even when resolution fails, so the
					// report is the only sign of a broken link.
					bool isResolved = WebPartUtils.TryResolveUrlLink(xslLinkString, "SiteId", out targetXslLinkString);
					SetWebPartProperty("XslLink", targetXslLinkString, targetWebPart);
					if (!isResolved)
					{
						ReportNonResolvedProperty(context, targetWebPart, "XSLLink");
					}
				}
			}

			// DataFilePath is copied unresolved into DataLink.
			if (sourceWebPart.Fields.Contains("DataFilePath"))
			{
				string dataLinkString = sourceWebPart.GetPropertyValue("DataFilePath");
				// There is a change : in WSS v2 if you it doesn't have any value it has a string " ". In WSS v3 it is null 
				if (!String.IsNullOrEmpty(dataLinkString))
				{
					SetWebPartProperty("DataLink", dataLinkString, targetWebPart);
				}
			}

			// Copied unresolved into XmlLink when non-empty.
			if (sourceWebPart.Fields.Contains("XMLLink"))
			{
				string xmlLinkString = sourceWebPart.GetPropertyValue("XMLLink");
				// There is a change : in WSS v2 if you it doesn't have any value it has a string " ". In WSS v3 it is null 
				if (!String.IsNullOrEmpty(xmlLinkString))
				{
					SetWebPartProperty("XmlLink", xmlLinkString, targetWebPart);
				}
			}
		}
	}
}
