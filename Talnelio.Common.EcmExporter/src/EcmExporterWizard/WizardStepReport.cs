/*
 * The final report page. On loading, it fills its panel with the report file name and the error
 * and warning counts that the progress step stored on the ExporterWizard, and it allows only Done.
 */
using Talnelio.Common.EcmExporter;
using Talnelio.Common.Windows.Wizard;

namespace Talnelio.Common.EcmExporterWizard
{
    public class WizardStepReport : WizardStep
	{
		public WizardStepReport(WizardManager manager)
			: base(manager)
		{
			Panel = new WizardPanelReport();
			
            Type = PageType.Report;
			Title = GetResourceString("TitleReport");
            Description = GetResourceString("TextReport");
			SetButtonValues(false, false, false, true);
		}
		protected override void Loading()
		{
			// The caption is the manager title up to its first space plus " Finished", so "Export
			// Wizard" gives "Export Finished".
			base.Loading();
			((WizardPanelReport)Panel).ReportFileName = ((ExporterWizard)_manager).ReportFileName;
			((WizardPanelReport)Panel).NumErrors = ((ExporterWizard)_manager).NumErrors;
			((WizardPanelReport)Panel).NumWarnings = ((ExporterWizard)_manager).NumWarnings;
			((WizardPanelReport)Panel).Caption = _manager.Title.Substring(0,_manager.Title.IndexOf(' '))+" Finished";
		}

		public override bool AllowMovingBack()
		{
			return false;
		}

		public override bool AllowMovingNext()
		{
			return false;
		}		
        public override bool AllowMovingDone()
		{
			return true;
		}
	}
}
