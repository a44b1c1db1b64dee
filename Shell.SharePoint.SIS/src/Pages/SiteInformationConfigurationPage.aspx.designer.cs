namespace Shell.SharePoint.SIS.Pages
{
    public partial class SiteInformationConfigurationPage
    {
        protected global::Microsoft.SharePoint.WebControls.InputFormTextBox tbSiteOwner;
        protected global::Microsoft.SharePoint.WebControls.InputFormTextBox tbSecurityClassification;
        protected global::Microsoft.SharePoint.WebControls.InputFormTextBox tbExportControl;
        protected global::Microsoft.SharePoint.WebControls.InputFormTextBox tbRecordManagement;
        protected global::Microsoft.SharePoint.WebControls.InputFormTextBox tbRecordFocalPoint;
        protected global::System.Web.UI.WebControls.Button btUpdateSettings;
        protected global::System.Web.UI.WebControls.Button btCancel;
        protected global::System.Web.UI.HtmlControls.HtmlAnchor A1;
        protected global::Microsoft.SharePoint.WebControls.EncodedLiteral EncodedLiteral1;
        protected global::Microsoft.SharePoint.WebControls.ClusteredDirectionalSeparatorArrow ClusteredDirectionalSeparatorArrow1;
        protected global::System.Web.UI.WebControls.Literal Literal1;
    }
}
