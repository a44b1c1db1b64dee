namespace Talnelio.Common.SPS2007Handler.WebParts
{
	using Microsoft.SharePoint.WebPartPages;

	/// <summary>
	/// The ThreeColumnsWithHeaderNFooter class creates a WebPart Page using a three column text layout table content
	/// adding a header and a footer to the table imported or added as WebParts.
	/// </summary>
	public class ThreeColumnsWithHeaderNFooter : ThreeColumnsWithHeader
	{
		// Constructor.
		public ThreeColumnsWithHeaderNFooter(SPLimitedWebPartManager limitedWebPartManager)
			: base(limitedWebPartManager)
		{
		}

		/// <summary>
		///  Create web part page's table including header and footer rows.
		/// </summary>
		#region StartCreateContent
		public override void StartCreateContent()
		{
			// Header and columns are built first; the footer must follow them to become the last
			// row.
			base.StartCreateContent();

			CreateFooterRow();
		}
		#endregion
	}
}
