/*
 * Abstract base for wizard panels that hold exporter-specific options: subclasses hand their
 * settings in and out as a plain object through GetExportParams and SetExportParams, may override
 * Loading, and call RaiseCloseExporter to notify CloseExporter listeners.
 */
using System;
using System.Windows.Forms;
using Talnelio.Common.Windows.Wizard;
using Talnelio.Common.EcmExporter.Mapping;


namespace Talnelio.Common.EcmExporterWizard
{
    public abstract partial class CustomOptionsWizardPanel: WizardPanel
    {
        protected CustomOptionsWizardPanel()
        {
            InitializeComponent();
        }

        public event CustomOptionPanelCloseExporterEventHandler CloseExporter;
        public virtual void Loading() { }
        public void RaiseCloseExporter(object sender, EventArgs e)
        {
            if (CloseExporter != null)
                CloseExporter(sender, e);
        }
        public abstract object GetExportParams();
        public abstract void SetExportParams(object options);
        
    }
}
