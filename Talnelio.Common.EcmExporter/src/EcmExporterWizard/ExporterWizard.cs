/*
 * Wizard manager for an ECM export that holds the state the steps read and write: mapping tables,
 * export parameters, report file name, warning and error counts and the success flag, exposed as
 * plain properties. Steps are switched on or off by kind through UpdateStepsState. The execution
 * report comes from the progress step, and Terminating closes the generic exporter when the wizard
 * ends. ConfigureInvalidCharsMappings registers the invalid-character map and named user and group
 * mapping suggestors in the shared Unity container.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Xml.Serialization;
using Talnelio.Common.EcmExporter;
using Talnelio.Common.EcmExporter.Mapping;
using Microsoft.Win32;
using Talnelio.Common.Windows.Wizard;
using Talnelio.Common.Windows;
using Talnelio.O365ActiveDirectory.ServiceAndDataContract;
using Unity;
using Unity.Lifetime;
using Talnelio.Common.IoC;
using Talnelio.Common.Security.EntityMappings;
using Talnelio.Common.Security.GroupMappings;
using Talnelio.Common.ExecutionReport;

namespace Talnelio.Common.EcmExporterWizard
{
    public partial class ExporterWizard : WizardManager
    {

        //資料放到這裡
        private List<SourceTargetPair> _sourceTargetMapping;
        /// <summary>
        /// Property pairs per item; the setter stores the caller's dictionary itself, so later
        /// edits by either side are seen by both.
        /// </summary>
        private Dictionary<SpItem, List<PropertyPair>> _propertyMapping;
        /// <summary>
        /// Value pairs grouped under a string key, shared with the steps through ValueMapping.
        /// </summary>
        private Dictionary<string, List<ValuePair>> _valueMapping;
        private SecurityMapping _securityMapping;

        //步驟
        private readonly WizardStepProgress m_stepProgress;
        /// <summary>
        /// Folder name placed between DestinationFolder and the file name in XMLFileName; being
        /// readonly, it is fixed once construction ends.
        /// </summary>
        private readonly string export_mode;

        //報告放到這裡
        private string reportFileName;
        //訊息數
        private int numWarnings;
        /// <summary>
        /// Plain counters with public setters; this class only stores them, and callers set the
        /// totals.
        /// </summary>
        private int numErrors;
        //匯出成功還是失敗
        private bool exporterSucceeded;
        private bool autoDownloadItems;

        //匯出的參數
        private readonly ExportParams wizardExportParams;

        /// <summary>
        /// Not readonly because Terminating sets it to null; it is also the test for whether
        /// closing is needed.
        /// </summary>
        private IEcmXmlStoreExporter exporter;
        private readonly GenericExporter genericExporter;

        /// <summary>
        /// Forwards to the four-argument constructor, with long.MaxValue as the last argument.
        /// </summary>
        public ExporterWizard(IEcmXmlStoreExporter exporter, bool evalVer, bool configurationmode) : this(exporter, evalVer, configurationmode, long.MaxValue)
        {

        }


        /// <summary>
        /// Registers into the process-wide Container.Current, so every later resolve from that
        /// container sees these registrations, not just this wizard.
        /// </summary>
        static void ConfigureInvalidCharsMappings()
        {
            var container = Container.Current;

            // Registered as an instance, so each resolve of IInvalidCharsMap returns this same
            // options object.
            container.RegisterInstance<IInvalidCharsMap>(Options.OptionInvalidCharsMapping);

            // Callers pick a suggestor by its string name, e.g. resolving IEntityMappingSuggestor
            // with "regex" gives a SuggestorByRegEx. The transient lifetime builds a fresh object
            // on each resolve. Registering the same name again replaces the earlier mapping.
            container
                .RegisterType<IEntityMappingSuggestor, Talnelio.Common.Security.EntityMappings.SuggestorById>("id", new TransientLifetimeManager())
                .RegisterType<IEntityMappingSuggestor, Talnelio.Common.Security.EntityMappings.SuggestorByName>("name", new TransientLifetimeManager())
                .RegisterType<IEntityMappingSuggestor, SuggestorByRegEx>("regex", new TransientLifetimeManager())
                .RegisterType<IEntityMappingSuggestor, SuggestorByMembershipProvider>("membershipprovider", new TransientLifetimeManager())
                .RegisterType<IEntityMappingSuggestor, Talnelio.Common.Security.EntityMappings.SuggestorByDisplayName>("displayname", new TransientLifetimeManager())
                .RegisterType<IEntityMappingSuggestor, SuggestorByLoginToDisplay>("logintodisplay", new TransientLifetimeManager())
                .RegisterType<IEntityMappingSuggestor, SuggestorByUserName>("byusername", new TransientLifetimeManager())
                .RegisterType<IEntityMappingSuggestor, SuggestorByEmail>("byEmail", new TransientLifetimeManager())
                ;

            // The group suggestors reuse the names "id", "name" and "displayname"; Unity keys
            // registrations by interface and name, so they don't clash with the entity ones above.
            container
                .RegisterType<IGroupMappingSuggestor, Talnelio.Common.Security.GroupMappings.SuggestorById>("id", new TransientLifetimeManager())
                .RegisterType<IGroupMappingSuggestor, Talnelio.Common.Security.GroupMappings.SuggestorByName>("name", new TransientLifetimeManager())
                .RegisterType<IGroupMappingSuggestor, Talnelio.Common.Security.GroupMappings.SuggestorByDisplayName>("displayname", new TransientLifetimeManager())
                .RegisterType<IGroupMappingSuggestor, Talnelio.Common.Security.GroupMappings.SuggestorByeRoomName>("byRoomName", new TransientLifetimeManager())
                ;
        }

        //取得report用的資料
        public IExecutionReport ExecutionReport
        {
            // Delegates to the progress step, so the report is whatever that step has collected so
            // far.
            get { return m_stepProgress.ExecutionReport; }
        }

        public int NumWarnings
        {
            get
            {
                return this.numWarnings;
            }
            set
            {
                this.numWarnings = value;
            }
        }

        public int NumErrors
        {
            get
            {
                return this.numErrors;
            }
            set
            {
                this.numErrors = value;
            }
        }

        public GenericExporter GenericExporter
        {
            get
            {
                return this.genericExporter;
            }
        }
        //指定某些步驟只能避免或可以使用
        public void UpdateStepsState(ExportWizardSteps type, bool enabled)
        {
            // Every step is checked, so all steps of the matched class get the same state,
            // including derived classes, since is matches them too; a type value with no case
            // changes nothing.
            foreach (WizardStep step in this.Steps)
            {
                switch (type)
                {
                    // Example: RunningApps with enabled false disables each WizardStepRunningApps
                    // by its StepIndex and leaves all other steps as they are.
                    case ExportWizardSteps.RunningApps:
                        if (step is WizardStepRunningApps)
                            this.SetStepState(step.StepIndex, enabled);
                        break;

                    case ExportWizardSteps.Connection:
                        if (step is WizardStepConnection)
                            this.SetStepState(step.StepIndex, enabled);
                        break;

                    case ExportWizardSteps.CustomOptions:
                        if (step is WizardStepCustomOptions)
                            this.SetStepState(step.StepIndex, enabled);
                        break;

                    case ExportWizardSteps.DestinationFolder:
                        if (step is WizardStepDestination)
                            this.SetStepState(step.StepIndex, enabled);
                        break;

                    case ExportWizardSteps.Filters:
                        if (step is WizardStepFilter)
                            this.SetStepState(step.StepIndex, enabled);
                        break;

                    case ExportWizardSteps.Folders:
                        if (step is WizardStepFolders)
                            this.SetStepState(step.StepIndex, enabled);
                        break;

                    case ExportWizardSteps.Introduction:
                        if (step is WizardStepIntroduction)
                            this.SetStepState(step.StepIndex, enabled);
                        break;

                    case ExportWizardSteps.Progress:
                        if (step is WizardStepProgress)
                            this.SetStepState(step.StepIndex, enabled);
                        break;

                    case ExportWizardSteps.Report:
                        if (step is WizardStepReport)
                            this.SetStepState(step.StepIndex, enabled);
                        break;
                }
            }
        }

        #region WizardManager members

        //離開wizard之前的關閉動作
        protected override void Terminating()
        {
            // Closing happens only while an exporter is set, so a second call after the null
            // assignment below does nothing.
            if (this.exporter != null)
            {
                try
                {
                    // Any exception from Close is swallowed, so termination always finishes and
                    // the exporter reference is still cleared.
                    this.genericExporter.Close();
                }
                catch { }
            }
            // From here on, the Exporter property returns null.
            this.exporter = null;
        }

        //取得選擇的匯出模式
        public IEcmXmlStoreExporter Exporter
        {
            get
            {
                return this.exporter;
            }
        }

        //取得與設定匯出成功
        public bool ExporterSucceeded
        {
            get
            {
                return this.exporterSucceeded;
            }
            set
            {
                this.exporterSucceeded = value;
            }
        }

        public bool AutoDownloadItems
        {
            get
            {
                return this.autoDownloadItems;
            }
            set
            {
                this.autoDownloadItems = value;
            }
        }

        //取得與設定匯出報告的檔名
        public string ReportFileName
        {
            get
            {
                return this.reportFileName;
            }
            set
            {
                this.reportFileName = value;
            }
        }

        /// <summary>
        /// Getter only: callers can change the parameters object's members but not replace the
        /// object.
        /// </summary>
        public ExportParams Parameters
        {
            get { return this.wizardExportParams; }

        }

        //XML檔的名字
        public string XMLFileName
        {
            get
            {
                // Joins the parts with backslashes: DestinationFolder C:\Out and mode Docs give
                // C:\Out\Docs\XMLFile.xml. The path is rebuilt on every read, so it follows later
                // DestinationFolder changes.
                return this.wizardExportParams.DestinationFolder + @"\" + this.export_mode + @"\XMLFile.xml";
            }
        }

        //取得與設定mapping過程中的來源與目的的座標關係
        public List<SourceTargetPair> SourceTargetMapping
        {
            get
            {
                return this._sourceTargetMapping;
            }
            // Stores the reference as given, with no copy or check, so null is accepted.
            set
            {
                this._sourceTargetMapping = value;
            }
        }

        //取得與設定mapping過程中的來源與目的對映關係
        public Dictionary<SpItem, List<PropertyPair>> PropertyMapping
        {
            get
            {
                return this._propertyMapping;
            }
            set
            {
                this._propertyMapping = value;
            }
        }

        //取得與設定mapping過程中的值的關係
        public Dictionary<string, List<ValuePair>> ValueMapping
        {
            get
            {
                return this._valueMapping;
            }
            set
            {
                this._valueMapping = value;
            }
        }

        //取得與設定mapping過程中的安全性對映
        public SecurityMapping SecurityMapping
        {
            get
            {
                return this._securityMapping;
            }
            set
            {
                this._securityMapping = value;
            }
        }

        #endregion

    }
}
