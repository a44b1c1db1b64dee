/*
 * Reuses the sidebar layout but sets both column widths to the same StringTable value in the
 * constructor.
 */
namespace Talnelio.Common.SPS2007Handler.WebParts
{
	public class TwoColumnTextLayout : OneColumnWithSideBar
	{
		public TwoColumnTextLayout(Microsoft.SharePoint.WebPartPages.SPLimitedWebPartManager limitedWebPartManager)
			: base(limitedWebPartManager)
		{
			LeftColumnWidth = StringTable.Get(90505);
			RightColumnWidth = StringTable.Get(90505);
		}
	}
}
