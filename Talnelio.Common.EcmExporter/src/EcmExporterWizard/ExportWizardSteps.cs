namespace Talnelio.Common.EcmExporterWizard
{
    /// <summary>
    /// Represent all of the possible step that our wizard can contain.
    /// </summary>
    public enum ExportWizardSteps
    {
        /// <summary>
        /// Value order is the step order; Introduction is pinned at zero and the rest count up from
        /// it.
        /// </summary>
        Introduction = 0,        
        ApplicationsRunning,
        CustomOptions,
        Connection,
        Folders,
        Filters,
        DestinationFolder,
        Progress,
        Report,
        // The names the screens use: the running-applications step, and the mapping steps (no step of the
        // export wizard is of those).
        RunningApps = ApplicationsRunning,
        PropertyMapping,
        Mapping,
    }
}
