/*
 * Loads an XML definitions file into an XmlInfoStore under a given root name and location, then
 * rewrites the export specification stored on the first root. If the load result is anything other
 * than Success, the report dialog is queued for the main thread rather than shown directly,
 * because the command may run asynchronously. The stored specification is decoded from Base64 and
 * gets a fresh "_Delta_" tick suffix on its destination folder. It is then saved under the
 * project's SpecificationFiles folder, both as a fixed-name file and as a tick-stamped copy.
 * Failures in the specification step are swallowed, so execution always reports success.
 */
using System;
using System.Text;
using Talnelio.Common;
using Talnelio.Common.Commands;
using Talnelio.Common.ExecutionReport;
using Talnelio.DE2.GUI;


namespace Talnelio.DE2.XmlStore
{
    /// <summary>
    /// Command which loads a backup file by a given filename
    /// </summary>
    public class LoadXmlFileCommand : Command
    {
        /// <summary>
        /// Leaves every field unset; Description and ConcreteEnabled dereference _infoStore, so
        /// this instance is not usable for execution.
        /// </summary>
        public LoadXmlFileCommand()
        { }

        public LoadXmlFileCommand(XmlInfoStore infoStore, string rootName, string rootLocation, bool analyze)
        {
            if (infoStore == null)
            {
                throw new ArgumentNullException("infoStore");
            }

            // Blank or whitespace-only names are rejected just like null, and both cases raise
            // ArgumentNullException.
            if (rootName == null || rootName.Trim().Length == 0)
            {
                throw new ArgumentNullException("rootName");
            }

            if (rootLocation == null || rootLocation.Trim().Length == 0)
            {
                throw new ArgumentNullException("rootLocation");
            }

            _infoStore = infoStore;
            _rootName = rootName;
            _rootLocation = rootLocation;
            _analyze = analyze;
        }

        public override bool CanExecuteAsync
        {
            get
            {
                return true;
            }
        }

        public override string Description
        {
            get
            {
                return "Loading " + _infoStore.Title + " data";
            }
        }

        protected override bool ConcreteEnabled
        {
            get
            {
                // The command is enabled only while the store reports itself ready;
                // StartLoadXmlFileCommand polls this before running the load.
                return _infoStore.IsReady;
            }
        }

        protected override bool ConcreteExecute()
        {
            IExecutionReport report = _infoStore.ReadDefinitionsFile(_rootName, _rootLocation, _analyze);
            // Warnings count here too, because any result other than Success queues the report
            // dialog.
            if(report.ExecutionResult != ExecutionReportResult.Success)
            {
                // The report form is queued on the main thread's pending commands instead of being
                // shown directly, since this command can execute off the UI thread.
                CommandManager.AddMainThreadPendingCommands(new ShowExecutionReportFormCommand(_infoStore.InfoProject.VisualContainer.CurrentForm, report, "Loading " + _infoStore.Title + " data", string.Empty, _infoStore.InfoProject.VisualContainer.CurrentForm.Icon, true));
            }

            //copy the Export spec file
            try
            {
                // ExportSpecData of the first root is Base64 text of a UTF-8 XML document; a null
                // or malformed value throws and is caught below.
                byte[] convertedBytes = System.Convert.FromBase64String(((XmlRootFolder)_infoStore.FirstRoot).ExportSpecData);
                string decodedString = System.Text.Encoding.UTF8.GetString(convertedBytes);

                if (!string.IsNullOrEmpty(decodedString))
                {
                    System.Xml.XmlDocument xdExportSpec = null;
                    xdExportSpec = new System.Xml.XmlDocument();
                    xdExportSpec.LoadXml(decodedString);
                    string destTemp = string.Empty;
                    System.Xml.XmlNode destNode = xdExportSpec.SelectSingleNode("Settings/DestinationFolder");
                    // If the destination already ends in a delta suffix, it is cut off so suffixes
                    // do not pile up: "D:\Out_Delta_638" becomes "D:\Out" and then gets the
                    // current tick count appended. An index of 0 is not treated as a suffix, so
                    // the whole text is kept.
                    int deltaIndex = destNode.InnerText.IndexOf("_Delta_");
                    string justNameDest = string.Empty;
                    if (deltaIndex > 0)
                        justNameDest = destNode.InnerText.Substring(0, deltaIndex);
                    else
                        justNameDest = destNode.InnerText;
                       
                    //add tick
                    long TickStr = DateTime.Now.Ticks;
                    // A missing Settings/DestinationFolder or Settings/LogFolder node makes
                    // destNode or the LogFolder lookup null and throws, which the catch below
                    // absorbs.
                    destNode.InnerText = justNameDest + "_Delta_" + TickStr.ToString();
                    // The log folder is always derived from the new destination, for example
                    // "D:\Out_Delta_N\Log".
                    xdExportSpec.SelectSingleNode("Settings/LogFolder").InnerText = destNode.InnerText + "\\Log";

                    string specDir = System.IO.Path.Combine(_infoStore.InfoProject.ProjectFolder, "SpecificationFiles");
                    if (!System.IO.Directory.Exists(specDir))
                        System.IO.Directory.CreateDirectory(specDir);
                    
                    //Local constant file name..
                    string exportSpecPath = System.IO.Path.Combine(specDir, "ExportSpecFile.xml");
                    // The fixed-name file is overwritten on every load, so it always reflects the
                    // latest specification.
                    using (System.Xml.XmlTextWriter writer = new System.Xml.XmlTextWriter(exportSpecPath, null))
                    {
                        writer.Formatting = System.Xml.Formatting.Indented;
                        xdExportSpec.Save(writer);
                    }    
                    //Copy a suffixed instance if needed
                    if (System.IO.File.Exists(exportSpecPath))
                        System.IO.File.Copy(exportSpecPath, System.IO.Path.Combine(specDir, "ExportSpecFile" + TickStr.ToString() + ".xml"));                        
                }
            }catch(Exception){
                //if this command ilegal not exit on error...
            }
            // Returns true even when the definitions read failed or the specification step threw.
            return true;
        }


        readonly XmlInfoStore _infoStore;
        readonly string _rootName;
        readonly string _rootLocation;
        readonly bool _analyze;
    }
}
