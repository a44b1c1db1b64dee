/*
 * Produces a TDX file from the source through an external exporter tool, unless the migration plan
 * already names one, and then loads it into the XML store. The auto-migration service is told the
 * export is processing, and on failure it is told the export and plan failed while the application
 * is asked to exit. After a successful export the work continues through events. If an item is
 * given, its XML root folder is removed first, the project is saved, and then the TDX is loaded.
 * The TDX path is kept in _tdxFullPath between Export and LoadExportedTdx. Completion is seen
 * through IsReady and LoadExecuted, which are set and raised only when the load command reports
 * back.
 */
namespace Talnelio.DE2.SPS2003
{
    using System;
    using System.Diagnostics;
    using Talnelio.Common;
    using Talnelio.Common.Commands;
    using Talnelio.DE2.BusinessLogic;
    using Talnelio.DE2.XmlStore;

    public class AutoExportLoadCommand : Talnelio.Common.Commands.Command
    {
        private Talnelio.DE2.BusinessLogic.InfoStore _infostore;
        private Talnelio.DE2.BusinessLogic.InfoItem _item;
        private Talnelio.DE2.BusinessLogic.MigrationPlan _migrationPlan;
        /// <summary>
        /// Becomes true only in the load command's Executed handler, whether or not the load
        /// succeeded.
        /// </summary>
        private bool _isFinished;
        /// <summary>
        /// Temporary file the exporter writes its results into; RunExporter sets it and Export
        /// reads it back.
        /// </summary>
        private string _strResultsFile;
        /// <summary>
        /// Either the plan's TdxLocation or the path read from the results file; LoadExportedTdx
        /// loads from it.
        /// </summary>
        private string _tdxFullPath;

        public AutoExportLoadCommand(InfoStore infostore, InfoItem item, MigrationPlan migrationPlan)
        {
            _infostore = infostore;
            _item = item;
            _migrationPlan = migrationPlan;
        }

        public override string Description
        {
            get
            {
                if (_isFinished)
                {
                    return "Exporting and Loading Finished";
                }
                else
                {
                    return "Source Exporting and Loading";
                }
            }
        }
        
        public override bool CanExecuteAsync
        {
            get { return true; }
        }

        /// <summary>
        /// Raised once the asynchronous TDX load finishes, carrying the load command's success flag
        /// rather than this command's.
        /// </summary>
        public event EventHandler<Talnelio.Common.Commands.CommandExecutedEventArgs> LoadExecuted;
        
        public bool IsReady
        {
            get { return _isFinished; }
        }

        protected override bool ConcreteExecute()
        {
            string errrormessage = string.Empty;

            AutoMigrationServiceClient.Fetch(x => x.UpdateExportStatusByPath(this.InfoStore.InfoProject.ProjectFilePath, Talnelio.Common.SPOMigration.ServiceAndDataContract.MigrationPlanStatus.Processing), true);

            if (!Export(ref errrormessage))
            {
                string message = string.Format("Failed exporting source due to {0}", errrormessage);
                AutoMigrationServiceClient.Fetch(x => x.UpdateExportStatusByPath(this.InfoStore.InfoProject.ProjectFilePath, Talnelio.Common.SPOMigration.ServiceAndDataContract.MigrationPlanStatus.Failed), true);
                AutoMigrationServiceClient.Fetch(x => x.UpdateMigrationPlanStatus(this.InfoStore.InfoProject.ProjectFilePath, Talnelio.Common.SPOMigration.ServiceAndDataContract.MigrationPlanStatus.Failed, message), true);
                // Application.Exit only asks the message loop to close, so the command returns
                // here rather than running the code below with a path that may be unusable.
                System.Windows.Forms.Application.Exit();
                return false;
            }

            // With an item, loading is started only from the removal command's Executed handler,
            // so the removal must finish before the load begins.
            if (_item != null)
            {
                Talnelio.DE2.XmlStore.RemoveXmlRootFolderCommand cmd = new Talnelio.DE2.XmlStore.RemoveXmlRootFolderCommand(_item);
                cmd.Executed += new EventHandler<Talnelio.Common.Commands.CommandExecutedEventArgs>(OnSourceRemoveExecuted);
                if (cmd.Enabled)
                {
                    cmd.ExecuteAsync();
                }
            }
            else
            {
                LoadExportedTdx();
            }

            // Returns true once the export is done, while the removal and load may still be
            // running asynchronously.
            return true;
        }

        private void OnSourceRemoveExecuted(object sender, Talnelio.Common.Commands.CommandExecutedEventArgs e)
        {
            // Unsubscribing keeps this handler from running again if the same command raises
            // Executed later.
            e.Command.Executed -= new EventHandler<Talnelio.Common.Commands.CommandExecutedEventArgs>(OnSourceRemoveExecuted);

            // The project is saved after the removal and before the new TDX is loaded.
            InfoStore.InfoProject.Save();

            LoadExportedTdx();
        }

        private void LoadExportedTdx()
        {
            // Returning here starts no load, so _isFinished stays false and LoadExecuted is never
            // raised.
            if (string.IsNullOrEmpty(_tdxFullPath))
            {
                return;
            }

            if (!System.IO.File.Exists(_tdxFullPath))
            {
                return;
            }

            // The store is cast to XmlInfoStore, which throws if this command was built with
            // another kind of store.
            Talnelio.DE2.XmlStore.LoadXmlFileCommand loadxmlcmd = new Talnelio.DE2.XmlStore.LoadXmlFileCommand((Talnelio.DE2.XmlStore.XmlInfoStore)InfoStore, "AutoMigration", _tdxFullPath, true);

            loadxmlcmd.Executed += new EventHandler<Talnelio.Common.Commands.CommandExecutedEventArgs>(OnLoadxmlcmd_Executed);

            if (loadxmlcmd.Enabled)
            {
                loadxmlcmd.ExecuteAsync();
            }
        }

        private bool Export(ref string errormessage)
        {
            errormessage = string.Empty;

            // When the plan supplies a TDX path, the exporter is skipped and Export succeeds
            // without checking the file; LoadExportedTdx checks that it exists.
            _tdxFullPath = _migrationPlan.TdxLocation;

            if (string.IsNullOrEmpty(_tdxFullPath))
            {
                string genericExporterTool = ((XmlInfoStore)InfoStore).GetExporterTool();
                // Path.Combine returns the tool name unchanged when it is already rooted, and
                // otherwise places it under the executable's folder.
                genericExporterTool = System.IO.Path.Combine(Talnelio.Common.Utils.GetExeFilePath(), genericExporterTool);

                if (string.IsNullOrEmpty(genericExporterTool) || !System.IO.File.Exists(genericExporterTool))
                {
                    errormessage = "Exporter not found";
                    Log.WriteLine(LogLevel.FATAL, this, errormessage);
                    return false;
                }

                try
                {
                    string exporterSpec = _migrationPlan.ExportSpecification;

                    if (string.IsNullOrEmpty(exporterSpec))
                    {
                        errormessage = "specfication file path is empty";
                        Log.WriteLine(LogLevel.FATAL, this, errormessage);
                        return false;
                    }

                    if (!System.IO.File.Exists(exporterSpec))
                    {
                        errormessage = string.Format("Specification File not found, file : {0}", exporterSpec);
                        Log.WriteLine(LogLevel.FATAL, this, errormessage);
                        return false;
                    }

                    if (!RunExporter(_migrationPlan.ExportSpecification, genericExporterTool))
                    {
                        errormessage = "Fail to start export process";
                        return false;
                    }

                    // GetTempFileName has already created this file, so an exporter that writes
                    // nothing leaves an empty file, and loading that file fails in the inner
                    // catch.
                    if (!System.IO.File.Exists(_strResultsFile))
                    {
                        errormessage = "Fail to get resultsfile";
                        return false;
                    }

                    try
                    {
                        System.Xml.XmlDocument doc = new System.Xml.XmlDocument();
                        doc.Load(_strResultsFile);
                        // The results file must contain a TDX element with a ResultsFile child
                        // whose trimmed text is the full path of the produced TDX.
                        System.Xml.XmlNode node = doc.SelectSingleNode(@"//TDX/ResultsFile");
                        if (node == null)
                        {
                            errormessage = "Fail to Export, ResultsFile node not found";
                            Log.WriteLine(LogLevel.FATAL, this, errormessage);
                            return false;
                        }
                        else
                        {
                            if (!System.IO.File.Exists(node.InnerText.Trim()))
                            {
                                errormessage = string.Format("Fail to Export, Tdx not found in '{0}'", node.InnerText.Trim());
                                Log.WriteLine(LogLevel.FATAL, this, errormessage);
                                return false;
                            }
                        }
                        _tdxFullPath = node.InnerText.Trim();
                    }
                    catch (Exception ex)
                    {
                        errormessage = "Fail to Export";
                        Log.WriteLine(LogLevel.FATAL, this, errormessage, ex);
                        return false;
                    }
                }
                catch (Exception ex)
                {
                    errormessage = "Error during exporter wizard";
                    // Only this outer catch stores the exception on the command; failures caught
                    // by the inner catch are only logged.
                    Exception = ex;
                    Log.WriteLine(LogLevel.FATAL, this, errormessage, ex);
                    return false;
                }
            }
            return true;
        }

        private void OnLoadxmlcmd_Executed(object sender, Talnelio.Common.Commands.CommandExecutedEventArgs e)
        {
            e.Command.Executed -= new EventHandler<Talnelio.Common.Commands.CommandExecutedEventArgs>(OnLoadxmlcmd_Executed);
            _isFinished = true;
            if (LoadExecuted != null)
            {
                LoadExecuted(this, new Talnelio.Common.Commands.CommandExecutedEventArgs(this, e.Succeeded));
            }
        }

        private bool RunExporter(string exporterSpec, string genericExporterTool)
        {
            // The results path goes after -r and the specification after -s, both quoted so paths
            // with spaces stay single arguments.
            _strResultsFile = System.IO.Path.GetTempFileName();
            var info = new ProcessStartInfo(genericExporterTool, string.Format("-r \"{0}\" -s \"{1}\"", _strResultsFile, exporterSpec));
            info.UseShellExecute = false;
            // CreateNoWindow is false, so the exporter's console window is shown.
            info.CreateNoWindow = false;
            // The exporter runs from its own folder, so relative paths it uses resolve next to the
            // tool.
            info.WorkingDirectory = System.IO.Path.GetDirectoryName(genericExporterTool);
            var process = new Process();
            process.StartInfo = info;
            if (process.Start())
            {
                // Waits with no timeout, and the exit code is not read; true means only that the
                // process started and ended.
                process.WaitForExit();
                return true;
            }
            return false;
        }
        
        public Talnelio.DE2.BusinessLogic.InfoStore InfoStore
        {
            get
            {
                return _infostore;
            }
        }
    }
}
