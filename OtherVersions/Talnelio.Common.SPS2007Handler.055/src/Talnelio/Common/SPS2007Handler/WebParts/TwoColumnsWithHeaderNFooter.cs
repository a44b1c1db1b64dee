namespace Talnelio.Common.SPS2007Handler.WebParts
{
	using Microsoft.SharePoint.WebPartPages;

	/**
	 * TwoColumnsWithHeaderNFooter class creates a web part page using a header, two columns with
	 * content and a footer.
	 **/
	public class TwoColumnsWithHeaderNFooter : TwoColumnWithHeader
	{
		// Constructors
		public TwoColumnsWithHeaderNFooter(SPLimitedWebPartManager limitedWebPartManager)
			: base(limitedWebPartManager)
		{
		}

		public override void StartCreateContent()
		{
			// The footer is appended after the header and two columns so it becomes the last row.
			base.StartCreateContent();

			CreateFooterRow();
		}
	}
}
