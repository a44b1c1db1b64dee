/*
 * Runs an export-then-load workflow for a source store. If the migration plan has no TdxLocation,
 * it finds the exporter tool and gets a specification file, from the plan or a dialog. It then
 * runs the exporter in a modal wait dialog and reads the TDX path from the exporter's results XML.
 * When an item is given, it is cast to XmlRootFolder and removed before the load, with deployed
 * descendants undeployed first. Each later step runs asynchronously and continues from the
 * previous command's Executed handler, which unsubscribes itself; the last handler sets IsReady
 * and raises LoadExecuted.
 */
using System;
using System.IO;
using System.Windows.Forms;
using System.Xml;
using Talnelio.Common;
using Talnelio.Common.Branding;
using Talnelio.Common.Commands;
using Talnelio.Common.EcmExporter;
using Talnelio.Common.MessageBoxes;
using Talnelio.DE2.BusinessLogic;
using Talnelio.DE2.GUI;
using Talnelio.DE2.XmlStore.Forms;

namespace Talnelio.DE2.XmlStore.Commands
{
    public class StartAutoExportLoadCommand : Command
    {
        private readonly InfoStoreVisualManager _manager;
        private readonly  InfoItem _item;
        private readonly  MigrationPlan _migrationPlan;
        /// <summary>
        /// Set only in the final load handler; it switches Description and backs IsReady.
        /// </summary>
        private bool _isFinished;
        /// <summary>
        /// Path of the results XML written by the exporter, not the TDX itself; the TDX path is
        /// read from its //TDX/ResultsFile node.
        /// </summary>
        private string _strResultsFile;
        /// <summary>
        /// Starts as the plan's TdxLocation and is replaced by the exported path when the export
        /// branch runs; LoadExportedTdx reads it later, possibly after the asynchronous removal.
        /// </summary>
        private string _tdxFullPath;
        /// <summary>
        /// item may be null, which skips the removal; when not null it must be an XmlRootFolder,
        /// because ConcreteExecute casts it.
        /// </summary>
        public StartAutoExportLoadCommand(InfoStoreVisualManager manager, InfoItem item,  MigrationPlan migrationPlan)
        {
            _manager = manager;
            _item = item;
            _migrationPlan = migrationPlan;
        }

        public override string Description
        {
            get { return _isFinished ? "Exporting and Loading Finished" : "Source Exporting and Loading"; }
        }

        public override bool CanExecuteAsync
        {
            get { return true; }
        }

        public bool IsReady
        {
            get { return _isFinished; }
        }

        /// <summary>
        /// Returning true means the chain of asynchronous commands was started, not that loading is
        /// done; completion is reported through LoadExecuted.
        /// </summary>
        protected override bool ConcreteExecute()
        {
            Log.WriteLine(LogLevel.Minimal, "StartAutoExportLoadCommand", "Exporting and source loading Started");
            _tdxFullPath = _migrationPlan.TdxLocation;
            // The export branch runs only when the plan names no TDX; otherwise control goes
            // straight to removal or loading.
            if (string.IsNullOrEmpty(_tdxFullPath))
            {
                // The store supplies a tool path that is made absolute against the executable's
                // folder before the existence check.
                var exporterTool = ((XmlInfoStore)InfoStore).GetExporterTool();
                exporterTool = Path.Combine(Utils.GetExeFilePath(), exporterTool);


                if (string.IsNullOrEmpty(exporterTool) ||  !File.Exists(exporterTool))
                {
                    Log.WriteLine(Talnelio.Common.LogLevel.Medium, this, "Exporter not found");
                    Talnelio.Common.EcmExporter.MessageBoxes.MessageBoxManager.Instance.Show(_manager.VisualContainer.CurrentForm, InfoStore.Title  + " exporter not found." , Branding.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return false;
                }

                try
                {

                    var specificationFile = _migrationPlan.ExportSpecification;

                    // Without a specification in the plan, the user picks one, starting in the
                    // project's SpecificationFiles folder; Cancel ends the command with false.
                    if (string.IsNullOrEmpty(specificationFile))
                    {
                        string defaultDirectory = Path.Combine(InfoStore.InfoProject.ProjectFolder, "SpecificationFiles");

                        var openFileDialog = new LoadSpecificationFileForm(InfoStore.InfoProject.VisualContainer.CurrentForm, defaultDirectory);

                        if (openFileDialog.ShowDialog() == DialogResult.Cancel)
                        {
                            return false;
                        }

                        specificationFile = openFileDialog.SpecificationFilePath;
                    }

                    if (!File.Exists(specificationFile))
                    {
                        Log.WriteLine(LogLevel.Medium, this, @"There is no ExportSpecFile.xml file in " + Path.Combine(InfoStore.InfoProject.ProjectFolder, "SpecificationFiles"));
                        Talnelio.Common.EcmExporter.MessageBoxes.MessageBoxManager.Instance.Show(_manager.VisualContainer.CurrentForm, @"There is no ExportSpecFile.xml file in " + Path.Combine(InfoStore.InfoProject.ProjectFolder, "SpecificationFiles"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                        return false;
                    }

                    // ShowDialog blocks until the exporter finishes, so ExporterSucceed and
                    // ResultsFile are final when read.
                    using (var odlg = new WaitForExporter(InfoStore.Title, _manager, exporterTool, specificationFile))
                    {
                        odlg.ShowDialog();
                        // Returns here when ExporterSucceed is false; ResultsFile is read only when
                        // it is true.
                        if (!odlg.ExporterSucceed)
                        {
                            return false;
                        }

                        _strResultsFile = odlg.ResultsFile;
                    }

                    // Brings the main form back to the front after the modal dialog closes.
                    _manager.VisualContainer.CurrentForm.Activate();

                    if (!File.Exists(_strResultsFile))
                    {
                        Log.WriteLine(LogLevel.Medium, this, "Fail to Export, xml ResultsFile node not found");
                        return false;
                    }

                    try
                    {
                        var doc = new XmlDocument();
                        // A null resolver stops the load from fetching external DTDs or entities
                        // referenced by the results file.
                        doc.XmlResolver = null;
                        doc.Load(_strResultsFile);
                        // Takes the first ResultsFile element that is a child of any TDX element;
                        // its text is trimmed before use as a path.
                        var resultsNode = doc.SelectSingleNode("//TDX/ResultsFile");
                        if (resultsNode == null)
                        {
                            Log.WriteLine(LogLevel.Medium, this, "Fail to Export, ResultsFile node not found");
                            Talnelio.Common.EcmExporter.MessageBoxes.MessageBoxManager.Instance.Show(_manager.VisualContainer.CurrentForm, "Fail to Export", MessageBoxButtons.OK, MessageBoxIcon.Error);
                            return false;
                        }

                        if (!File.Exists(resultsNode.InnerText.Trim()))
                        {
                            Log.WriteLine(LogLevel.Medium, this, "Fail to Export, Tdx not found in '{0}'", resultsNode.InnerText.Trim());
                            Talnelio.Common.EcmExporter.MessageBoxes.MessageBoxManager.Instance.Show(_manager.VisualContainer.CurrentForm, "Fail to Export", MessageBoxButtons.OK, MessageBoxIcon.Error);
                            return false;
                        }

                        _tdxFullPath = resultsNode.InnerText.Trim();
                    }
                    catch (Exception)
                    {
                        Log.WriteLine(LogLevel.Medium, this, "Fail to Export");
                        Talnelio.Common.EcmExporter.MessageBoxes.MessageBoxManager.Instance.Show(_manager.VisualContainer.CurrentForm, "Fail to Export", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        return true;
                    }
                }
                catch (Exception ex)
                {
                    // Keeps the failure on the command's Exception property in addition to logging
                    // it and showing it.
                    Exception = ex;
                    Log.WriteLine(LogLevel.Medium, this, "Error during exporter wizard", new object[] { ex });
                    Talnelio.Common.EcmExporter.MessageBoxes.MessageBoxManager.Instance.Show(_manager.VisualContainer.CurrentForm, "Error during export process:\r\n" + ex.Message, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return false;
                }
            }

            if ( _item != null )
            {
                // When deployed descendants exist, they are undeployed asynchronously first, and
                // removal resumes in OnUnDeployAllItemsCommandExecuted.
                if (((XmlRootFolder)_item).NumDeployedDescendants > 0)
                {
                    var removeTargetItems = new UnDeployAllItemsCommand(_manager);
                    removeTargetItems.Executed += OnUnDeployAllItemsCommandExecuted;
                    removeTargetItems.ExecuteAsync();
                }
                else
                {
                    PerformRemove();
                }
            }
            else
            {
                LoadExportedTdx();
            }

            return true;
        }

        /// <summary>
        /// Unsubscribes before continuing so the handler runs once per chain; removal proceeds
        /// whatever e.Succeeded reports.
        /// </summary>
        private void OnUnDeployAllItemsCommandExecuted(object sender, CommandExecutedEventArgs e)
        {
            var command = e.Command as UnDeployAllItemsCommand;
            if (command != null)
            {
                command.Executed -= OnUnDeployAllItemsCommandExecuted;
            }

            PerformRemove();
        }

        /// <summary>
        /// The Executed handler is attached before the Enabled check; if the command is not
        /// enabled, nothing in this class goes on to the load.
        /// </summary>
        private void PerformRemove()
        {
            var removeXmlRootFolderCommand = new RemoveXmlRootFolderCommand(_item);
            removeXmlRootFolderCommand.Executed += OnSourceRemoveExecuted;
            if (removeXmlRootFolderCommand.Enabled)
            {
                removeXmlRootFolderCommand.ExecuteAsync();
            }
        }

        /// <summary>
        /// Saves the project after the root folder is removed and before the new TDX is loaded,
        /// without checking e.Succeeded.
        /// </summary>
        private void OnSourceRemoveExecuted(object sender, CommandExecutedEventArgs e)
        {

            e.Command.Executed -= OnSourceRemoveExecuted;
            InfoStore.InfoProject.Save();
            LoadExportedTdx();
        }

        /// <summary>
        /// Returns silently when the path is empty or the file is missing; in that case
        /// LoadExecuted is not raised from here.
        /// </summary>
        private void LoadExportedTdx()
        {
            if (string.IsNullOrEmpty(_tdxFullPath)) return;

            if (!File.Exists(_tdxFullPath)) return;

            LoadXmlFileCommand loadxmlcmd = new LoadXmlFileCommand((XmlInfoStore)InfoStore, "Exported", _tdxFullPath, true);

            loadxmlcmd.Executed += OnLoadxmlcmd_Executed;
            if (loadxmlcmd.Enabled)
            {
                loadxmlcmd.ExecuteAsync();
            }
        }

        /// <summary>
        /// Last step of the chain: it marks the command finished and forwards the load's success
        /// flag to LoadExecuted subscribers.
        /// </summary>
        private void OnLoadxmlcmd_Executed(object sender, CommandExecutedEventArgs e)
        {
            e.Command.Executed -= OnLoadxmlcmd_Executed;

            _isFinished = true;
            if (LoadExecuted != null)
            {
                LoadExecuted(this, new CommandExecutedEventArgs(this, e.Succeeded));
            }
        }

        public InfoStore InfoStore
        {
            get { return _manager.InfoStore; }
        }

        public event EventHandler<CommandExecutedEventArgs> LoadExecuted;
    }
}
