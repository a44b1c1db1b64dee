namespace Talnelio.Common.SPS2007Handler.WebParts
{
	using Microsoft.SharePoint.WebPartPages;

	/// <summary>
	/// The ThreeColumnsWithHeader class creates a WebPart Page using a three column text layout table 
	/// content adding a header to the table, implemented by WebParts.
	/// </summary>
	public class ThreeColumnsWithHeader : ThreeColumnTextLayout
	{
		// Constructor.
       public ThreeColumnsWithHeader(SPLimitedWebPartManager limitedWebPartManager)
            : base(limitedWebPartManager)
        {
        }

		/// <summary>
		/// Create content for the Web Part Page, override this method in derived class
		/// to customize the table structure. Header is the first row in table.
		/// </summary>
		#region StartCreateContent
		public override void StartCreateContent()
		{
			// The setup steps are called here in place of the base override, so the header row is
			// created before the column row in the same table.
			ClearExistingWebParts();
			InitContent();
			StartTable();
			CreateHeaderRow();
			CreateThreeColumns();
		}
		#endregion
	}
}
