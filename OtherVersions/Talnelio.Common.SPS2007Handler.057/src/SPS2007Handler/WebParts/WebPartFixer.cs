/*
 * Runs a mapping-specific fixer on a web part and keeps that fixer so a later post-fix step can
 * use it. FixWebPart creates the fixer named by the source web part's mapping through
 * FixerRegistry and calls it. PostFixWebPart must follow it for the same web part, because it
 * reuses the stored fixer.
 */
namespace Talnelio.Common.SPS2007Handler.WebParts
{
	using System;
	using System.Web.UI.WebControls.WebParts;
	using Talnelio.Common;
	using Talnelio.Common.SPS2003Handler;
	using Exception = System.Exception;

	public class WebPartFixer
	{
		private IFullWebPartFixer wpFixer = null;
		public PageContext PageContext { get; set; }
		public WebPartFixer( PageContext currentPageContext )
		{
			this.PageContext = currentPageContext;
		}

		public WebPart FixWebPart( PageContext context, TzSPWebPart webPart, WebPart targetWebPart )
		{
			// Cleared first, so a call that returns early leaves PostFixWebPart with nothing to
			// run.
			wpFixer = null;
			WebPartMappingEntry mapping = webPart.Mapping;
			if ( mapping == null )
				return targetWebPart;

			string wpFixerClassName = webPart.Mapping.Fixer;
			if ( String.IsNullOrEmpty( wpFixerClassName ) )
				return targetWebPart;
			wpFixer = FixerRegistry.CreateFixer( wpFixerClassName );
			if ( wpFixer == null )
			{
				LogHelper.LogInfo( StringTable.Get( 91904 ), new object[] { wpFixerClassName } );
				return targetWebPart;
			}
			try
			{
				// The context argument is used only to set up the HTTP context; the fixer itself
				// receives this.PageContext.
				if ( wpFixer.RequiresHttpContext )
					SharePointUtils.EnsureHttpContextForWeb( context.Web, wpFixer.RequiresBrowserInformation );
				LogHelper.LogInfo( StringTable.Get( 92014 ), new object[] { wpFixerClassName, webPart.Title, this.PageContext.Page.Url } );
				wpFixer.FixWebPart( this.PageContext, webPart, targetWebPart );
			}
			catch ( Exception ex )
			{
				Talnelio.Common.Log.WriteLine( LogLevel.Error, StringTable.Get( 53083 ), StringTable.Get( 91813 ), new object[] { targetWebPart.Title, wpFixerClassName, ex } );
			}
			finally
			{
				if ( wpFixer.RequiresHttpContext )
					SharePointUtils.ClearHttpContext();
			}
			return targetWebPart;
		}

		public void PostFixWebPart( TzSPWebPart sourceWebPart, WebPart targetWebPart )
		{
			if ( this.wpFixer == null )
				return;
			try
			{
				LogHelper.LogInfo( StringTable.Get( 91894 ), new object[0] );
				this.wpFixer.PostFixWebPartProperties( this.PageContext, sourceWebPart, targetWebPart );
			}
			catch ( Exception ex )
			{
				Talnelio.Common.Log.WriteLine( LogLevel.Error, StringTable.Get( 53083 ), StringTable.Get( 91885 ), new object[] { targetWebPart.Title, this.wpFixer.GetType(), ex } );
			}
		}
	}
}
