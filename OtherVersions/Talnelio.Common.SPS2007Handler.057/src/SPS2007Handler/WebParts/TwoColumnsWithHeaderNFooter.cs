/*
 * Adds a footer row after the header and two-column rows built by the parent layout.
 */
namespace Talnelio.Common.SPS2007Handler.WebParts
{
	public class TwoColumnsWithHeaderNFooter : TwoColumnWithHeader
	{
		public TwoColumnsWithHeaderNFooter(Microsoft.SharePoint.WebPartPages.SPLimitedWebPartManager limitedWebPartManager)
			: base(limitedWebPartManager) { }

		public override void StartCreateContent()
		{
			base.StartCreateContent();

			//Footer row
			CreateFooterRow();
		}
	}
}
