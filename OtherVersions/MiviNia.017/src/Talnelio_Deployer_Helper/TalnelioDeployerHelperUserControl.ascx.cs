/*
 * A web part that, on a page's first load only, passes the Cmd and Req request values (empty when
 * absent) to RequestHandler.Set along with a label, and shows that label inside a panel.
 */
using System;
using System.ComponentModel;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using Microsoft.SharePoint;
using Microsoft.SharePoint.WebControls;
using System.Xml.Serialization;

namespace MiviNia.Talnelio_Deployer_Helper
{
    [ToolboxItemAttribute(false)]

    public class TalnelioDeployerHelper : WebPart
    {

        protected override void CreateChildControls()
        {
            base.CreateChildControls();
            Panel tableCation = new Panel();
            tableCation.Controls.Add(_tbDescription);
            this.Controls.Add(tableCation);
        }

        protected override void OnLoad(System.EventArgs e)
        {

            base.OnLoad(e);

            // Postbacks skip the call, so the command runs only for the initial request.
            if (!Page.IsPostBack)
                ExecuteCommands();

        }

        /// <summary>
        /// The label is created together with the part, so OnLoad and CreateChildControls share the
        /// same instance whichever of them runs first.
        /// </summary>
        readonly Label _tbDescription = new Label();

        private void ExecuteCommands()
        {
            var cmd = new RequestHandler();
            cmd.Set(Page.Request["Cmd"] == null ? "" : Page.Request["Cmd"].ToString(),
                    Page.Request["Req"] == null ? "" : Page.Request["Req"].ToString(),
                    _tbDescription);

        }
    }
}
