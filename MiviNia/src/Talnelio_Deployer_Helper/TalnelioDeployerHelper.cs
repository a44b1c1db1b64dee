using System;
using System.ComponentModel;
using System.Security.Principal;
using System.Web;
using System.Web.Configuration;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;

namespace MiviNia.Talnelio_Deployer_Helper
{
    [ToolboxItemAttribute(false)]
    public class TalnelioDeployerHelper : WebPart
    {
        private readonly Label _tbDescription = new Label();

        protected override void CreateChildControls()
        {
            var pnlForm = new Panel();
            var pnlWSSPackage = new Panel();

            pnlForm.Controls.Add(_tbDescription);

            Controls.Clear();
            Controls.Add(pnlForm);
            base.CreateChildControls();
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            if (!Page.IsPostBack) ExecuteCommands();
        }

        private void ExecuteCommands()
        {
            var handler = new RequestHandler();

            handler.Set(Page.Request["Cmd"] == null ? "" : Page.Request["Cmd"].ToString(), Page.Request["Req"] == null ? "" : Page.Request["Req"].ToString(), _tbDescription);
        }
    }
}
