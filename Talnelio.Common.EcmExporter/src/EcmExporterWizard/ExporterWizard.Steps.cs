using Talnelio.Common.EcmExporter;

namespace Talnelio.Common.EcmExporterWizard
{
    public partial class ExporterWizard
    {
        /// <summary>
        /// The wizard of an exporter: introduction, running applications, the exporter's own option panels,
        /// connection, folders and filters (when the exporter filters), then either the export (destination, progress,
        /// report) or, in configuration mode, the mappings to the target (source and target, properties, values,
        /// security) and the saving of the migration's parameters. numberOfItems bounds the export of an evaluation
        /// version.
        /// </summary>
        public ExporterWizard(IEcmXmlStoreExporter exporter, bool evalVer, bool configurationmode, long numberOfItems)
            : base(exporter.Name + " Exporter Wizard")
        {
            this.exporter = exporter;
            genericExporter = new GenericExporter(exporter);
            wizardExportParams = new ExportParams { CustomParams = exporter.CustomOptions };
            export_mode = configurationmode ? "Configuration" : "Export";
            IsConfigurationMode = configurationmode;
            ConfigureInvalidCharsMappings();

            new WizardStepIntroduction(this, exporter.SupportLiteExport, exporter.SupportFullExport);
            new WizardStepRunningApps(this);
            if (exporter.SupportsCustomOptions)
                foreach (CustomOptionsWizardPanel panel in exporter.GetCustomOptionsPanels(exporter.CustomOptions) ?? new CustomOptionsWizardPanel[0])
                    new WizardStepCustomOptions(this, panel);
            new WizardStepConnection(this);
            new WizardStepFolders(this);
            if (exporter.SupportsFiltering)
                new WizardStepFilter(this);
            if (configurationmode)
            {
                new WizardStepSourceTargetMap(this);
                new WizardStepPropertyMap(this);
                new WizardStepValueMap(this);
                new WizardStepSecurityMap(this);
                new WizardStepSavingParameter(this);
            }
            else
            {
                new WizardStepDestination(this);
                m_stepProgress = new WizardStepProgress(this, evalVer, numberOfItems);
                new WizardStepReport(this);
            }
            // Each step adds itself to the wizard as it is made.
            FirstStep = Steps[0];
        }
    }
}
