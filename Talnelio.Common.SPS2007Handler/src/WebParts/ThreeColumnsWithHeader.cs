/*
 * Adds a header row above the inherited three-column row.
 */
using System.Web.UI;
using System.Web.UI.WebControls.WebParts;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Publishing;
using Microsoft.SharePoint.WebPartPages;
using Talnelio.Common.SPS2003Handler;

namespace Talnelio.Common.SPS2007Handler.WebParts
{
    public class ThreeColumnsWithHeader : ThreeColumnTextLayout
    {
        public ThreeColumnsWithHeader(SPLimitedWebPartManager limitedWebPartManager)
            : base(limitedWebPartManager)
        {

        }

        public override void StartCreateContent()
        {
            // Runs its own setup instead of base.StartCreateContent, because that override would
            // emit the column row before CreateHeaderRow could place the header first.
            this.ClearExistingWebParts();

            this.InitContent();
            StartTable();
            this.CreateHeaderRow();
            CreateThreeColumns();
        }
        
    }
}
