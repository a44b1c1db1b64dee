namespace Talnelio.Common.SPS2007Handler.WebParts
{
	using System.Text;
	using Microsoft.SharePoint.Publishing.WebControls;
	using Microsoft.SharePoint.WebPartPages;

	/// <summary>
	/// The OneColumnTextLayout class creates a WebPart Page using a one column text layout table 
	/// content with header WebParts added to the cell.
	/// </summary>
	public class OneColumnTextLayout : TextLayoutBase
	{
		// Define column widths.
		public readonly string LeftColumnWidth = "100%";
		public readonly string RightColumnWidth = "0%";

		// Constructor.
		public OneColumnTextLayout(SPLimitedWebPartManager limitedWebPartManager)
			: base(limitedWebPartManager)
		{
		}

		/// <summary>
		/// Create web part page's content, override this method in derived classes
		/// to customize the table structure
		/// </summary>
		public override void StartCreateContent()
		{
			// Base setup runs first so the column row is added to the table it starts.
			base.StartCreateContent();

			// The single cell spans the whole row width.
			CreateOneColumn();
		}

		/// <summary>
		/// Use the CreateOneColumn method to create a one column text layout.
		/// and add WebParts to the cell.
		/// </summary>
		public void CreateOneColumn()
		{
			StringBuilder row;
			StartFirstRow();

			row = new StringBuilder("");
			row.Append("<td class=\"ms-vb\" width=\"" + LeftColumnWidth + "\" valign=\"top\">");
			// Existing page content goes first in the cell, ahead of the header web parts.
			AddExistingContent(row);
			// AddWebPart may return a different builder, so the result must be reassigned before
			// the closing tag is appended.
			row = AddWebPart(row, HeaderWebParts);
			row.Append("</td>");
			AppendContent(row);
			FinishFirstRow();
		}
	}
}
