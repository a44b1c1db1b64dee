/*
 * Extends the header-and-three-columns layout by adding a footer row after everything the parent
 * method builds.
 */
namespace Talnelio.Common.SPS2007Handler.WebParts
{
	public class ThreeColumnsWithHeaderNFooter : ThreeColumnsWithHeader
	{
		public ThreeColumnsWithHeaderNFooter(Microsoft.SharePoint.WebPartPages.SPLimitedWebPartManager limitedWebPartManager)
			: base(limitedWebPartManager) { }

		public override void StartCreateContent()
		{
			base.StartCreateContent();

			//Footer row
			CreateFooterRow();
		}
	}
}
