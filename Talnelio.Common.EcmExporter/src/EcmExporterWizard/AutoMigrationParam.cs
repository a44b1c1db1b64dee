using System.ComponentModel;

namespace Talnelio.Common.EcmExporterWizard
{
    /// <summary>
    /// Automatically fill in the required parameters of the wizard step
    /// </summary>
    public class AutoMigrationParam
    {
        /// <summary>
        /// All settings are held as strings, so flags such as UsingMigrationAPI or
        /// IsAlreadyExported carry text and are not parsed here; any conversion is left to the step
        /// that reads them.
        /// </summary>
        private string _projectPath;
        private string _ecmSystem;
        private string _usingMigrationAPI;
        private string _isAlreadyExported;
        private string _sourcePath;
        private string _sourceID;
        private string _specificationTemplatePath;
        private string _exportLocation;
        private string _siteCollectionUrl;
        private string _targetUrl;
        private string _verification;
        private string _schedule;

        /// <summary>
        /// (Step) Project - Project path. -- If blank, need to create a new project.
        /// </summary>
        [DisplayName("ProjectPath")]
        public string ProjectPath
        {
            // Plain backing-field accessors with no validation, so null and empty strings pass
            // through unchanged to the wizard steps.
            get { return _projectPath; }
            set { _projectPath = value; }
        }

        /// <summary>
        /// (Step) Project - ECM System
        /// </summary>
        [DisplayName("ECM System")]
        public string ECMSystem
        {
            // The DisplayName attribute gives the label shown when this holder is bound to a
            // property grid or similar designer view.
            get { return _ecmSystem; }
            set { _ecmSystem = value; }
        }

        /// <summary>
        /// (Step) Project - Using Migration API
        /// </summary>
        [DisplayName("Using Migration API")]
        public string UsingMigrationAPI
        {
            // Stored as text, so callers must agree on the exact spelling of the true and false
            // values.
            get { return _usingMigrationAPI; }
            set { _usingMigrationAPI = value; }
        }

        /// <summary>
        /// (Step) Project - Is already exported
        /// </summary>
        [DisplayName("Is Already Exported")]
        public string IsAlreadyExported
        {
            get { return _isAlreadyExported; }
            set { _isAlreadyExported = value; }
        }

        /// <summary>
        /// (Step) Source and Specification Document - Source path. Possible value for using Migration API - Example; /FileShare
        /// </summary>
        [DisplayName("Source Path")]
        public string SourcePath
        {
            // Only meaningful when the Migration API is used, for example a share path such as
            // /FileShare.
            get { return _sourcePath; }
            set { _sourcePath = value; }
        }

        /// <summary>
        /// (Step) Source and Specification Document - Source ID. Possible value for using Migration API.
        /// </summary>
        [DisplayName("Source ID")]
        public string SourceID
        {
            get { return _sourceID; }
            set { _sourceID = value; }
        }

        /// <summary>
        /// (Step) Source and Specification Document - Specification template path.
        /// </summary>
        [DisplayName("Specification Template Path")]
        public string SpecificationTemplatePath
        {
            get { return _specificationTemplatePath; }
            set { _specificationTemplatePath = value; }
        }

        /// <summary>
        /// (Step) Target and Location of Exported Content - Export location. Possible value for using Migration API.
        /// If blank, a platform of migration as Low level migration.
        /// </summary>
        [DisplayName("Export Location")]
        public string ExportLocation
        {
            // An empty value here selects the low level migration path instead of the Migration
            // API.
            get { return _exportLocation; }
            set { _exportLocation = value; }
        }

        /// <summary>
        /// (Step) Target and Location of Exported Content - SiteCollection Url
        /// </summary>
        [DisplayName("SiteCollection Url")]
        public string SiteCollectionUrl
        {
            get { return _siteCollectionUrl; }
            set { _siteCollectionUrl = value; }
        }

        /// <summary>
        /// (Step) Target and Location of Exported Content - Target Url
        /// </summary>
        [DisplayName("Target Url")]
        public string TargetUrl
        {
            get { return _targetUrl; }
            set { _targetUrl = value; }
        }

        /// <summary>
        /// (Step) Target and Location of Exported Content - Verification
        /// </summary>
        [DisplayName("Verification")]
        public string Verification
        {
            get { return _verification; }
            set { _verification = value; }
        }

        /// <summary>
        /// (Step) Target and Location of Exported Content - Schedule
        /// </summary>
        [DisplayName("Schedule")]
        public string Schedule
        {
            // Kept as free text; no format is enforced by this holder.
            get { return _schedule; }
            set { _schedule = value; }
        }
    }
}
