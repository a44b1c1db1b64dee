using System.Web.UI;
using System.Web.UI.WebControls.WebParts;
using System.ComponentModel;

namespace Shell.SharePoint.SIS.SISSiteInformationWebPart
{
    /// <summary>
    /// SIS Information web part class.
    /// </summary>
    [ToolboxItemAttribute(false)]
    public class SISSiteInformationWebPart : WebPart
    {
        // Visual Studio might automatically update this path when you change the Visual Web Part project item.
        private const string _ascxPath = @"~/_CONTROLTEMPLATES/Shell.SharePoint.SIS/SISSiteInformationWebPart/SISSiteInformationWebPartUserControl.ascx";

        protected override void CreateChildControls()
        {
            // The path must match the deployed control template location; if it does not,
            // LoadControl throws when the page renders.
            Control control = Page.LoadControl(_ascxPath);
            Controls.Add(control);
        }
    }
}
