namespace Talnelio.Common.SPS2007Handler.WebParts
{
	using Microsoft.SharePoint.Publishing.WebControls;
	using Microsoft.SharePoint.WebPartPages;

	/// <summary>
	/// The TwoColumnTextLayout class creates a WebPart Page using a two column text layout table content 
	/// and adds WebParts to both cells.
	/// </summary>
	public class TwoColumnTextLayout : OneColumnWithSideBar
	{
		public TwoColumnTextLayout(SPLimitedWebPartManager limitedWebPartManager) :
			base(limitedWebPartManager)
		{
			// Overriding the inherited 100%/0% before StartCreateContent runs gives two equal
			// columns.
			LeftColumnWidth = "50%";
			RightColumnWidth = "50%";
		}
	}
}
