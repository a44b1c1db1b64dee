/*
 * Lays out a header row above the three-column row, running the start-up steps itself because the
 * inherited StartCreateContent would add the columns first.
 */
namespace Talnelio.Common.SPS2007Handler.WebParts
{
	public class ThreeColumnsWithHeader : ThreeColumnTextLayout
	{
		public ThreeColumnsWithHeader(Microsoft.SharePoint.WebPartPages.SPLimitedWebPartManager limitedWebPartManager)
			: base(limitedWebPartManager) { }

		public override void StartCreateContent()
		{
			ClearExistingWebParts();

			InitContent();

			//Table
			StartTable();

			//Header row
			CreateHeaderRow();

			//Three columns row
			CreateThreeColumns();
		}
	}
}
