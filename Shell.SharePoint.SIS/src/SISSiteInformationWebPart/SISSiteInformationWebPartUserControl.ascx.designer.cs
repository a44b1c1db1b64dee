namespace Shell.SharePoint.SIS.SISSiteInformationWebPart
{
    public partial class SISSiteInformationWebPartUserControl
    {
        protected global::System.Web.UI.WebControls.HyperLink hlSiteOwners;
        protected global::System.Web.UI.WebControls.Label lbSiteOwners;
        protected global::System.Web.UI.WebControls.Label lbAdditionalSiteOwners;
        protected global::System.Web.UI.WebControls.HyperLink hlMoreSiteOwners;
        protected global::System.Web.UI.WebControls.HyperLink hlClassification;
        protected global::System.Web.UI.WebControls.Label lbClassification;
        protected global::System.Web.UI.WebControls.HyperLink hlExportControl;
        protected global::System.Web.UI.WebControls.Label lbExportControl;
        protected global::System.Web.UI.WebControls.Panel pnlRecordManagement;
        protected global::System.Web.UI.WebControls.HyperLink hlRecordDeclaration;
        protected global::System.Web.UI.WebControls.Label lbImplicitDeclare;
        protected global::System.Web.UI.WebControls.Label lbExplicitDeclare;
        protected global::System.Web.UI.WebControls.HyperLink hlRecordFocalPoint;
    }
}
