/*
 * Builds a header row followed by one row of two columns, after the inherited start-up steps.
 */
using Microsoft.SharePoint;

namespace Talnelio.Common.SPS2007Handler.WebParts
{
	using System.Text;

	public class TwoColumnWithHeader : TextLayoutBase
	{
		public TwoColumnWithHeader(Microsoft.SharePoint.WebPartPages.SPLimitedWebPartManager limitedWebPartManager)
			: base(limitedWebPartManager) { }

		public override void StartCreateContent()
		{
			base.StartCreateContent();
			//Header row
			CreateHeaderRow();
			//two columns row
			CreateRowWithTwoColumns();
		}

		public void CreateRowWithTwoColumns()
		{
			StartFirstRow();

			System.Text.StringBuilder sbLeft = new System.Text.StringBuilder("");
			System.Text.StringBuilder sbRight = new System.Text.StringBuilder("");

			// Unlike the sidebar layout, the column openings here are fixed StringTable entries
			// with no width fields.
			sbLeft.Append(StringTable.Get(90275));

			// Existing page content goes only into the left column, ahead of its web parts.
			AddExistingContent(sbLeft);

			sbLeft = AddWebPart(sbLeft, LeftWebParts);
			sbLeft.Append(StringTable.Get(96463));

			AppendContent(sbLeft);

			sbRight.Append(StringTable.Get(90610));
			sbRight = AddWebPart(sbRight, RightWebParts);
			sbRight.Append(StringTable.Get(96463));
			AppendContent(sbRight);

			FinishFirstRow();
		}
	}
}
