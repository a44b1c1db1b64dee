/*
 * Lets the user edit export filters by moving filter settings between the wizard's shared
 * Parameters object and its filter panel. On loading, the saved filters and the OringFilter flag
 * are copied into the panel, and moving next copies them back. The manager must be an
 * ExporterWizard, since every access to it casts it.
 */
using Talnelio.Common.Windows.Wizard;

namespace Talnelio.Common.EcmExporterWizard
{
    public class WizardStepFilter : WizardStep
    {
        readonly EcmExporter.IEcmXmlStoreExporter _exporter;
        public WizardStepFilter(WizardManager manager) : base(manager)
        {
            // The cast throws if the manager is not an ExporterWizard; the exporter is handed to
            // the panel.
            _exporter = ((ExporterWizard)manager).Exporter;

            Panel = new WizardPanelFilter(_exporter,manager);
            Title = Utils.Language.rm.GetString("R_2BD2E0F7_NU");
            Description = Utils.Language.rm.GetString("R_4DBE36E2_NU");
            Type = PageType.InternelPage;
            SetButtonValues(
                true, // Start button visible enabled
                true, // Back button visible enabled
                true, // Next button visible enabled
                false, // Done button not visible
                RaiseButtonEvent.Cancel
                );
        }
        protected override void Loading()
        {
            base.Loading();
            // When Filters is null, the panel keeps its own values, and OringFilter is not copied
            // either.
            if (((ExporterWizard)Manager).Parameters.Filters != null)
            {
                ((WizardPanelFilter)Panel).Filters = ((ExporterWizard)Manager).Parameters.Filters;
                ((WizardPanelFilter)Panel).OringFilter = ((ExporterWizard)Manager).Parameters.OringFilter;
            }
        }
        public override bool AllowMovingBack()
        {
            return true;
        }
        public override bool AllowMovingNext()
        {
            // Settings are saved only here, so moving back does not write the panel's values into
            // Parameters.
            var step = (WizardPanelFilter)Panel;
            ((ExporterWizard)Manager).Parameters.Filters = step.Filters;
            ((ExporterWizard)Manager).Parameters.OringFilter = step.OringFilter;
            return true;
        }
        /// <summary>
        /// Done stays blocked on this page.
        /// </summary>
        public override bool AllowMovingDone()
        {
            return false;
        }
    }
}
