using System.Windows.Forms;
using Talnelio.Common.EcmExporter;
using Talnelio.Common.Windows.Wizard;

namespace Talnelio.Common.EcmExporterWizard
{
    /// <summary>
    /// The saving step's panel: where the export parameters and the mappings are saved, and how the saved
    /// migration is to run (through the migration API, with verification, at a scheduled time).
    /// </summary>
    public class WizardPanelSavingParameter : WizardPanel
    {
        private readonly TextBox _destination = new TextBox { Left = 150, Top = 10, Width = 300 };
        private readonly TextBox _globalMapping = new TextBox { Left = 150, Top = 40, Width = 300 };
        private readonly CheckBox _migrationApi = new CheckBox { Left = 10, Top = 70, Width = 300, Text = "Use the migration API" };
        private readonly CheckBox _verification = new CheckBox { Left = 10, Top = 100, Width = 300, Text = "Verify the migration" };
        private readonly TextBox _schedule = new TextBox { Left = 150, Top = 130, Width = 300 };

        public WizardPanelSavingParameter(IEcmXmlStoreExporter exporter)
        {
            _destination.Text = ExporterSettings.DestinationFolder;
            Controls.AddRange(new Control[]
            {
                new Label { Left = 10, Top = 13, Width = 140, Text = "Destination folder:" }, _destination,
                new Label { Left = 10, Top = 43, Width = 140, Text = "Mapping folder:" }, _globalMapping,
                _migrationApi, _verification,
                new Label { Left = 10, Top = 133, Width = 140, Text = "Schedule (date and time):" }, _schedule
            });
        }

        public string DestinationFolder
        {
            get { return _destination.Text; }
            set { _destination.Text = value; }
        }

        /// <summary>The mapping folder; the destination folder's Mappings folder when none is given.</summary>
        public string GlobalMappingFolder
        {
            get { return _globalMapping.Text.Length > 0 ? _globalMapping.Text : System.IO.Path.Combine(DestinationFolder, "Mappings"); }
        }

        public bool UseMigrationAPI { get { return _migrationApi.Checked; } }
        public bool Verification { get { return _verification.Checked; } }
        public string ScheduleDateTime { get { return _schedule.Text; } }

        public void Loading()
        {
            if (_destination.Text.Length == 0)
                _destination.Text = ExporterSettings.DestinationFolder;
        }

        public override void Start()
        {
        }

        public override bool IsValid()
        {
            return true;
        }
    }
}
