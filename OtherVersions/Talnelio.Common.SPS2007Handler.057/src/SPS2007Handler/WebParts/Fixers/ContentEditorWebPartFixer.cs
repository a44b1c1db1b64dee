/*
 * Rebuilds a Content Editor web part by copying all source properties, applying the common fixes
 * and then remapping its links through FixerRegistry. ContentLink is resolved as a relative URL.
 * The HTML body is read from Content or, when that field is absent, from PartContent, and is
 * written back to Content in both cases. Unresolved links are logged per page through DeployLog
 * and the property is reported on the target part.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.SharePoint.Administration;
using Talnelio.Common.ServiceClientManager;
using Talnelio.Common.SPS2003Handler;

namespace Talnelio.Common.SPS2007Handler.WebParts.Fixers
{
	public class ContentEditorWebPartFixer : BaseWebPartFixer
	{
		public override void FixWebPart( IContext context, TzSPWebPart sourceWebPart, System.Web.UI.WebControls.WebParts.WebPart targetWebPart )
		{
			CopyAllProperties( sourceWebPart, targetWebPart );
			FixCommonProperties( context, sourceWebPart, targetWebPart );

			if ( sourceWebPart.Fields.Contains( "ContentLink" ) )
			{
				string link = sourceWebPart.GetPropertyValue( "ContentLink" );
				if ( !string.IsNullOrEmpty( link ) )
				{
					string linkValue;
					// linkValue is written even when resolution fails; the failure is then
					// reported.
					bool resolved = FixerRegistry.ResolveRelativeUrl( link, string.Empty, out linkValue );
					SetWebPartProperty( "ContentLink", linkValue, targetWebPart );
					if ( !resolved )
					{
						BaseWebPartFixer.ReportNonResolvedProperty( context, targetWebPart, "ContentLink" );
					}
				}
			}

			if ( sourceWebPart.Fields.Contains( "Content" ) )
			{
				string content = sourceWebPart.GetPropertyValue( "Content" );
				if ( !string.IsNullOrEmpty( content ) )
				{
					string resolvedContent;
					List<string> unresolvedLinks;
					// resolved is false when any link in the body could not be mapped;
					// unresolvedLinks lists them for the deploy log, which takes the page and web
					// from the context cast to PageContext.
					bool resolved = FixerRegistry.ResolveContentLinks( content, string.Empty, out resolvedContent, out unresolvedLinks );
					if ( !resolved )
					{
						DeployLog.LogFileEntries( ( (PageContext)context ).Page, "Content Editor Web Part", sourceWebPart.Title, ( (PageContext)context ).Web.Url, unresolvedLinks );
					}
					// On a farm whose build major version is 14 (SharePoint 2010), the resolved
					// HTML gets an extra adjustment before it is stored.
					Version vers = SPFarm.Local.BuildVersion;
					if ( vers != null && vers.Major == 14 )
					{
						resolvedContent = FixerRegistry.AdjustContentForSP2010( resolvedContent );
					}
					SetWebPartProperty( "Content", resolvedContent, targetWebPart );

					if ( !resolved )
					{
						BaseWebPartFixer.ReportNonResolvedProperty( context, targetWebPart, "Content" );
					}
				}
			}
			else
			if ( sourceWebPart.Fields.Contains( "PartContent" ) )
			{
				// Read only when the source has no Content field; the result still goes to the
				// Content property.
				string content = sourceWebPart.GetPropertyValue( "PartContent" );
				if ( !string.IsNullOrEmpty( content ) )
				{
					string resolvedContent;
					List<string> unresolvedLinks;
					bool resolved = FixerRegistry.ResolveContentLinks( content, string.Empty, out resolvedContent, out unresolvedLinks );
					if ( !resolved )
					{
						DeployLog.LogFileEntries( ( (PageContext)context ).Page, "Content Editor Web Part", sourceWebPart.Title, ( (PageContext)context ).Web.Url, unresolvedLinks );
					}
					Version vers = SPFarm.Local.BuildVersion;
					if ( vers != null && vers.Major == 14 )
					{
						resolvedContent = FixerRegistry.AdjustContentForSP2010( resolvedContent );
					}
					SetWebPartProperty( "Content", resolvedContent, targetWebPart );

					if ( !resolved )
					{
						BaseWebPartFixer.ReportNonResolvedProperty( context, targetWebPart, "Content" );
					}
				}
			}
		}
	}
}
