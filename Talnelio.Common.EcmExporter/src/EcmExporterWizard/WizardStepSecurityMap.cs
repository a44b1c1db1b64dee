/*
 * Shows the permission mapping panel for the site of the first mapped target, and on Next copies
 * the panel's security mapping onto the wizard. The buttons stay disabled until the panel raises
 * SecuritiesLoaded, which switches them to a different set. Back is always allowed and Done never
 * is.
 */
using System.Linq;
using Talnelio.Common.EcmExporter;
using Talnelio.Common.Windows.Wizard;

namespace Talnelio.Common.EcmExporterWizard
{
    public class WizardStepSecurityMap : WizardStep
    {
        private readonly IEcmXmlStoreExporter _exporter;
        private readonly WizardPanelSecurityMap _panelSecurityMap;
        public WizardStepSecurityMap(WizardManager manager) : base(manager)
        {
            _exporter = ((ExporterWizard)manager).Exporter;
            Title = ExporterResources.Permissions;
            _panelSecurityMap = new WizardPanelSecurityMap(_exporter, manager);
            _panelSecurityMap.SecuritiesLoaded += delegate
            {
                SetButtonValues(true, false, true, false, RaiseButtonEvent.None);
            };
            Panel = _panelSecurityMap;
            Type = PageType.Interior;
            Description = ExporterResources.PermissionsDescription;
            SetButtonValues(false, false, false, false, RaiseButtonEvent.CancelAndBackButtonOnly);
        }

        protected override void Loading()
        {
            // Only the SiteUrl of the first source-target pair is passed to the panel, so
            // permissions are loaded for that one site.
            _panelSecurityMap.UpdatePanels(((ExporterWizard)base.Manager).SourceTargetMapping.FirstOrDefault().Target.SiteUrl);
        }
        public override bool AllowMovingBack()
        {

            return true;
        }
       
        public override bool AllowMovingNext()
        {
            ((ExporterWizard)base.Manager).SecurityMapping = _panelSecurityMap.SecurityMapping;
            return true;
        }

        public override bool AllowMovingDone()
        {
            return false;

        }
    }

}
