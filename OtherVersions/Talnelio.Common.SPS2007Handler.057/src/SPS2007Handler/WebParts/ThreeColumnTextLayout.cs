/*
 * Builds one row of three columns: each column gets an opening string from StringTable, its own
 * web part collection and the shared closing string, and the existing page content goes only into
 * the left column.
 */
using System.Text;
using Microsoft.SharePoint;

namespace Talnelio.Common.SPS2007Handler.WebParts
{
	public class ThreeColumnTextLayout : TextLayoutBase
	{
		public ThreeColumnTextLayout(Microsoft.SharePoint.WebPartPages.SPLimitedWebPartManager limitedWebPartManager)
			: base(limitedWebPartManager) { }

		public override void StartCreateContent()
		{
			base.StartCreateContent();
			CreateThreeColumns();
		}

		public void CreateThreeColumns()
		{
			StartFirstRow();

			System.Text.StringBuilder sbLeft = new System.Text.StringBuilder("");
			System.Text.StringBuilder sbCenter = new System.Text.StringBuilder("");
			System.Text.StringBuilder sbRight = new System.Text.StringBuilder("");

			sbLeft.Append(StringTable.Get(90656));

			AddExistingContent(sbLeft);

			sbLeft = AddWebPart(sbLeft, LeftWebParts);
			sbLeft.Append(StringTable.Get(96463));

			sbCenter.Append(StringTable.Get(90971));
			sbCenter = AddWebPart(sbCenter, CenterWebParts);
			sbCenter.Append(StringTable.Get(96463));

			sbRight.Append(StringTable.Get(90971));
			sbRight = AddWebPart(sbRight, RightWebParts);
			sbRight.Append(StringTable.Get(96463));

			// All three builders are finished before any is appended, and the order of these calls
			// sets the column order: left, center, right.
			AppendContent(sbLeft);
			AppendContent(sbCenter);
			AppendContent(sbRight);

			FinishFirstRow();
		}
	}
}
