/*
 * The first wizard step, where the user picks lite or full export and can choose a re-export from
 * an earlier export location. On next it sets AutoDownloadItems and enables the later steps:
 * ApplicationsRunning, CustomOptions when the exporter supports it, and Connection. For a
 * re-export it first checks the previous location. It finds the summary log, confirms a subfolder
 * that holds qualifying files, and loads the log as XML. Then it checks the exporter name stored
 * there against the current exporter. Next it reads custom options, plus credentials and folder
 * names from a base64-encoded XML block, into the Options singleton and the exporter. Only after
 * every check passes is the location saved for next time.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using Talnelio.Common.EcmExporter;
using Talnelio.Common.EcmExporter.MessageBoxes;
using Talnelio.Common.Windows.Wizard;


namespace Talnelio.Common.EcmExporterWizard
{
    using Options = Talnelio.Common.EcmExporter.Options;

    public class WizardStepIntroduction : WizardStep
    {
        private readonly WizardPanelIntroduction _panelIntroduction;
        /// <summary>
        /// Same exporter instance as ExporterWizard.Exporter; later steps see the re-export state
        /// set here.
        /// </summary>
        private readonly IEcmXmlStoreExporter _exporter;

        public WizardStepIntroduction(WizardManager manager, bool supportLiteExport, bool supportFullExport)
            : base(manager)
        {
            _exporter = ((ExporterWizard)manager).Exporter;
            var genericExporter = ((ExporterWizard)manager).GenericExporter;


            Title = Fonts.GetLanguageText(24667);
            Type = PageType.Intro;
            Description = Fonts.GetLanguageText(24699) + manager.Title + Fonts.GetLanguageText(24684);
            // The generic exporter's SupportsPartialMigration flag goes to the panel together with
            // the exporter name and the manager.
            _panelIntroduction = new WizardPanelIntroduction(_exporter.Name, genericExporter.SupportsPartialMigration, _manager);
            
            Panel = _panelIntroduction;

            // Lite and full availability come only from the constructor arguments.
            _panelIntroduction.SetExportType(supportLiteExport, supportFullExport);

            SetButtonValues(true, false, true, false, WizardStep.RaiseButtonEvent.AutoBackNext);
        }

        public override bool AllowMovingBack()
        {
            // This is the first step, so moving back is always refused.
            return false;
        }

        protected override void Loading()
        {
            // Prefills the field with the location saved by Options.Instance.Save after the last
            // successful re-export.
            _panelIntroduction.txtBoxPrevExportLocation.Text = Options.Instance.PreviousExportLocation;
        }

        public override bool AllowMovingNext()
        {
            var elmntExportAgent = (ExporterWizard)_manager;

            // Lite export turns automatic item download off; full export turns it on.
            elmntExportAgent.AutoDownloadItems = !_panelIntroduction.PerformLiteExport;
           

                ((ExporterWizard)_manager).UpdateStepsState(ExportWizardSteps.ApplicationsRunning, true);

                // The CustomOptions step is enabled only when the exporter reports support;
                // otherwise its state is left untouched.
                if (((ExporterWizard)base.Manager).Exporter.SupportsCustomOptions)
                    ((ExporterWizard)_manager).UpdateStepsState(ExportWizardSteps.CustomOptions, true);

                ((ExporterWizard)_manager).UpdateStepsState(ExportWizardSteps.Connection, true);

                // The flag is set for both choices. A non-re-export skips the whole block below
                // and returns true at the end.
                _exporter.IsPartialMigration = _panelIntroduction.IsReExport;
                if (_panelIntroduction.IsReExport)
                {
                    string init = _panelIntroduction.txtBoxPrevExportLocation.Text;
                    // Both paths are built by plain concatenation of the entered location,
                    // language-text fragments and the exporter name; pathCombineResult extends the
                    // summary log folder path.
                    string strPrevExportSummaryLog = init + Fonts.GetLanguageText(19025) + _exporter.Name + Fonts.GetLanguageText(19601); ; ;
                    string pathCombineResult = strPrevExportSummaryLog + Fonts.GetLanguageText(27396);

                    #region Get Credentials,Options And Wizard Parameters

                    // Check if user entered previous export location
                    if (!string.IsNullOrEmpty(init))
                    {
                        //Check Validation Of Previous Export Folder And Files
                        string exportSummaryLogPath = string.Empty;

                        // Try to get the export summery log
                        try
                        { 
                            // Only the top directory is searched and the first match is taken. Any
                            // exception, such as a missing folder, is shown and blocks the move.
                            exportSummaryLogPath = Directory.GetFiles(strPrevExportSummaryLog,Fonts.GetLanguageText(24644),
                                        SearchOption.TopDirectoryOnly).FirstOrDefault();
                        }
                        catch (Exception ex)
                        {
                            MessageBoxManager.Instance.Show(Panel, Fonts.GetLanguageText(24654) + ex.Message,
                                    _exporter.Name + Fonts.GetLanguageText(18547), MessageBoxButtons.OK, MessageBoxIcon.Error);
                            return false;
                        }


                        // FirstOrDefault gives null when no file matches, which this check
                        // catches.
                        if (string.IsNullOrEmpty(exportSummaryLogPath))
                        {
                            MessageBoxManager.Instance.Show(Panel, Fonts.GetLanguageText(24964), _exporter.Name + Fonts.GetLanguageText(18547), MessageBoxButtons.OK, MessageBoxIcon.Error);
                            return false;
                        }

                        // The subfolder must exist before its files are examined.
                        if (!Directory.Exists(pathCombineResult))
                        {
                            MessageBoxManager.Instance.Show(Panel, Fonts.GetLanguageText(25068), _exporter.Name + Fonts.GetLanguageText(18547), MessageBoxButtons.OK, MessageBoxIcon.Error);
                            return false;
                        }

                        // This is assigned before the file checks below, so it keeps this value
                        // even if a later check refuses the move.
                        _exporter.PreviousRePortLoacation = pathCombineResult;

                        string[] dirs = Directory.GetFiles(pathCombineResult, Fonts.GetLanguageText(27405), SearchOption.TopDirectoryOnly);
                        // At least one file must not contain the excluded fragment in its path.
                        // For example, if every file contains it, the count is zero and the move
                        // is refused.
                        if (dirs.Where(d => !d.Contains(Fonts.GetLanguageText(26857))).Count() <= 0)
                        {
                            MessageBoxManager.Instance.Show(Panel, Fonts.GetLanguageText(24889),
                                    _exporter.Name + Fonts.GetLanguageText(18547), MessageBoxButtons.OK, MessageBoxIcon.Error);
                            return false;
                        }


                        var exportSummaryLogFile = new XmlDocument();
                        // With a null XmlResolver, external resources referenced by the document
                        // are not fetched while loading.
                        exportSummaryLogFile.XmlResolver = null;
                        try
                        {
                            // Only XmlException is caught here and turned into a message.
                            exportSummaryLogFile.Load(exportSummaryLogPath);
                        }
                        catch (XmlException ex)
                        {
                            MessageBoxManager.Instance.Show(Panel, Fonts.GetLanguageText(24654) + ex.Message,
                                    _exporter.Name + Fonts.GetLanguageText(18547), MessageBoxButtons.OK, MessageBoxIcon.Error);
                            return false;
                        }
                        // The exporter name recorded in the log is compared case-insensitively
                        // with the current exporter's name. For example, upper and lower case
                        // forms of the same name match.
                        if (!exportSummaryLogFile.SelectSingleNode(Fonts.GetLanguageText(24839)).Attributes[Fonts.GetLanguageText(24841)].Value
                               .Equals(((ExporterWizard)base.Manager).Exporter.Name, StringComparison.OrdinalIgnoreCase))
                        {

                            MessageBoxManager.Instance.Show(Panel, Fonts.GetLanguageText(24946),
                                  _exporter.Name + Fonts.GetLanguageText(18547), MessageBoxButtons.OK, MessageBoxIcon.Error);

                            return false;
                        }


                        // The custom options attribute is passed to the exporter unchanged. The
                        // other attribute is base64 text that decodes, as UTF-8, to a separate XML
                        // document.
                        var customOptionsDataString = exportSummaryLogFile.FirstChild.Attributes[Fonts.GetLanguageText(24899)].Value;
                        var initialValuesData = Convert.FromBase64String(exportSummaryLogFile.FirstChild.Attributes[Fonts.GetLanguageText(24909)].Value);

                        //Get Credentials String Data 
                        var customOptionsData = System.Text.Encoding.UTF8.GetString(initialValuesData);


                        var credentialsDoc = new XmlDocument();
                        credentialsDoc.XmlResolver = null;
                        credentialsDoc.LoadXml(customOptionsData);
                        var credentialsNode = credentialsDoc.SelectSingleNode(Fonts.GetLanguageText(26296));

                        // These values overwrite the current Options singleton settings. The
                        // password is passed through Utils.EncryptString before it is stored, and
                        // RememberPassword is forced true.
                        Options.Instance.UserName = credentialsNode.Attributes[Fonts.GetLanguageText(22288)].Value;
                        Options.Instance.ServerAddress = credentialsNode.Attributes[Fonts.GetLanguageText(22297)].Value;
                        Options.Instance.Password = Utils.EncryptString(credentialsNode.Attributes[Fonts.GetLanguageText(22281)].Value);
                        Options.Instance.RememberPassword = true;


                        // Get Wizard Parameters Data
                        var wizardParams = new List<string>();

                        ((ExporterWizard)base.Manager).Exporter.CustomOptionsData = customOptionsDataString;

                        // Each matched node adds one entry: the attribute value when that
                        // attribute exists, otherwise the node's inner text.
                        foreach (XmlNode wizardParam in credentialsNode.SelectNodes(Fonts.GetLanguageText(26279)))
                        {
                            if (wizardParam.Attributes[Fonts.GetLanguageText(28486)] == null)
                            {
                                wizardParams.Add(wizardParam.InnerText);
                            }
                            else
                            {
                                wizardParams.Add(wizardParam.Attributes[Fonts.GetLanguageText(28486)].Value);
                            }
                        }

                        // The array keeps the document order of the parameter nodes.
                        _exporter.FoldersToExport = wizardParams.ToArray();

                        #endregion Get Credentials,Options And Wizard Parameters

                    }
                    else
                    {
                        // A re-export with an empty location is refused before any file is read.
                        MessageBoxManager.Instance.Show(Panel, Fonts.GetLanguageText(26266),
                                    _manager.Title, MessageBoxButtons.OK, MessageBoxIcon.Error);
                        return false;
                    }
               
                    
                    // Check if previous export location is accessible
                    if (Directory.Exists(pathCombineResult))
                    {
                        var directoryInfo = new DirectoryInfo(pathCombineResult);
                        var fileInfos = directoryInfo.GetFiles();
                        
                        if (fileInfos.Where(f => f.Name.StartsWith(Fonts.GetLanguageText(26227)) && 
                            !f.Name.StartsWith(Fonts.GetLanguageText(26857))).Count() > 0 )
                        {
                            // The location is persisted only on this successful path, so a failed
                            // attempt leaves the saved value unchanged.
                            Options.Instance.PreviousExportLocation = init;
                            Options.Instance.Save();
                            return true;
                        }
                        MessageBoxManager.Instance.Show(Panel, Fonts.GetLanguageText(26326),
                            _manager.Title, MessageBoxButtons.OK, MessageBoxIcon.Error);
                        return false;
                    }

                    MessageBoxManager.Instance.Show(Panel, Fonts.GetLanguageText(26172),
                      _manager.Title, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return false;
                }

                // Reached only when re-export is not selected, after the later steps have been
                // enabled.
                return true;
        }

        public override bool AllowMovingDone()
        {
            return false;
        }
    }
}
