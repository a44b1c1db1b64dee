/*
 * Launches an external exporter tool for an empty XML store and, on success, offers to load the
 * data it produced. The tool's file name comes from the XmlInfoStore and is resolved against the
 * executable's folder. A modal WaitForExporter dialog runs the tool and reports success and a
 * results file. That file is XML whose //TDX/ResultsFile node names the exported data file, which
 * is passed to StartSuggestLoadExportedDataCommand. Errors while reading the results are ignored;
 * other errors are logged, shown in a message box and make the command fail.
 */
using System;
using System.IO;
using System.Windows.Forms;
using System.Xml;
using Talnelio.Common;
using Talnelio.Common.Branding;
using Talnelio.Common.Commands;
using Talnelio.DE2.BusinessLogic;
using Talnelio.DE2.GUI;
using Talnelio.DE2.XmlStore.MessageBoxes;
namespace Talnelio.DE2.XmlStore
{
    public class StartGenericExportWizardCommand : InfoStoreVisualManagerCommandBase
    {
        private readonly string _title;
        private string _strResultsFile;

        public StartGenericExportWizardCommand(InfoStoreVisualManager manager, InfoItem infoItem, string title)
            : base(manager, infoItem)
        {
            _title = title;
        }

        protected override bool ConcreteEnabled
        {
            get
            {
                if (_manager == null || _manager.InfoStore == null || _manager.InfoStore.InfoProject == null)
                {
                    return false;
                }

                // Exporting is only offered while the project is ready and the store has no roots
                // yet.
                return _manager.InfoStore.InfoProject.IsReady && InfoStore.Roots.Count == 0;
            }
        }

        public override string Description
        {
            get
            {
                return "Exporting from " + _title;
            }
        }

        protected override bool ConcreteExecute()
        {

            var exporterFileName = ((XmlInfoStore)_manager.InfoStore).GetExporterTool();
            // The tool name is taken as relative to the application's executable folder.
            exporterFileName = Path.Combine(Utils.GetExeFilePath(), exporterFileName);
            if (string.IsNullOrEmpty(exporterFileName) || !File.Exists(exporterFileName))
            {
                Log.WriteLine(LogLevel.Warning, this, "{0} exporter not found", _title);
                MessageBoxManager.Instance.Show(_manager.VisualContainer.CurrentForm, _title + " exporter not found.", Branding.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }
            try
            {
                using (WaitForExporter exportedWait = new WaitForExporter(_title, _manager, exporterFileName, ""))
                {
                    exportedWait.ShowDialog();
                    // Returns false without loading when ExporterSucceed is false; only a
                    // successful export reads the results file.
                    if (!exportedWait.ExporterSucceed)
                        return false;
                    // The results file path is copied out before the dialog is disposed at the end
                    // of the using block.
                    _strResultsFile = exportedWait.ResultsFile;
                }
                // Brings the main form back to the front after the modal exporter dialog closes.
                _manager.VisualContainer.CurrentForm.Activate();
                if (File.Exists(_strResultsFile))
                {
                    try
                    {
                        XmlDocument xdResults = new XmlDocument();
                        xdResults.Load(_strResultsFile);
                        // The results XML only points to the real exported file; its path is read
                        // from the first TDX/ResultsFile node found anywhere in the document.
                        XmlNode xnResultsFile = xdResults.SelectSingleNode("//TDX/ResultsFile");
                        if (xnResultsFile != null)
                        {
                            if (File.Exists(xnResultsFile.InnerText.Trim()))
                            {
                                // The root name is passed as empty, so the load form opens with
                                // only the export path filled in.
                                StartSuggestLoadExportedDataCommand sslede = new StartSuggestLoadExportedDataCommand(_manager, Item, string.Empty, xnResultsFile.InnerText.Trim());
                                if (sslede.Enabled)
                                    sslede.Execute();
                            }
                        }
                    }
                    catch
                    {
                        
                    }                   
                }
            }
            catch (Exception ex)
            {
                // The exception is kept on the command before it is logged and shown, and the
                // method returns false.
                Exception = ex;
                string msg = "Error during exporter wizard";
                Log.WriteLine(LogLevel.Warning, this, msg, ex);
                MessageBoxManager.Instance.Show(_manager.VisualContainer.CurrentForm, "Error during export process:\r\n" + ex.Message, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }

            return true;

        }
        
    }
}
