using System;
using System.IO;
using System.Windows.Forms;
using Talnelio.Common;
using Talnelio.Common.ExecutionReport;
using Talnelio.Common.Exporter;
using Talnelio.Common.SPS2001Exporter;

namespace Talnelio.DE2.XmlStore
{
    /// <summary>
    /// Exports SharePoint 2001 data into an XML store.
    /// </summary>
    public class SPS2001XmlStoreExporter : XmlStoreExporter
    {
        /// <summary>
        /// Gets source information with gui - uses essentials from Common.
        /// </summary>
        /// <returns></returns>
        public override object GetSourceInformationWithGui()
        {
            ExportSPS2001Form dlg = new ExportSPS2001Form();
            // Only Cancel returns null; any other dialog result is read as confirmed input.
            if (dlg.ShowDialog() == DialogResult.Cancel)
            {
                dlg.Dispose();
                return null;
            }

            SPS2001SourceInfo result = new SPS2001SourceInfo(dlg.DestinationFolder, dlg.WorkSpaceUrl, dlg.DocumentsRelativePath, dlg.UserName, 
                dlg.Password, dlg.FolderNameRangeStart, dlg.FolderNameRangeEnd);
            
            // The form's values are copied into the struct before it is disposed.
            dlg.Dispose();
            return result;
        }

        /// <summary>
        /// Gets the export XML title.
        /// </summary>
        /// <param name="sourceInfo">The export source information.</param>
        /// <returns></returns>
        public override string GetExportXmlTitle(object sourceInfo)
        {
            SPS2001SourceInfo sps2001SourceInfo = (SPS2001SourceInfo) sourceInfo;
            // With no '/' in the URL, LastIndexOf returns -1, so the whole URL becomes the title.
            return sps2001SourceInfo.WorkspaceUrl.Substring(sps2001SourceInfo.WorkspaceUrl.LastIndexOf('/') + 1);
        }

        /// <summary>
        /// Gets the name of the export XML file.
        /// </summary>
        /// <param name="sourceInfo">The export source information.</param>
        /// <returns></returns>
        public override string GetExportXmlFileName(object sourceInfo)
        {
            // The exporter writes exportData.tdx in the destination folder, and the load
            // suggestion uses the same name.
            return Path.Combine(((SPS2001SourceInfo) sourceInfo).DestinationFolder, "exportData.tdx");
        }

        /// <summary>
        /// Exports - uses different configuration per store. SharePoint 2001, VDocs, WebCenter etc.
        /// </summary>
        /// <param name="sourceInformation">information about the source (com connection, database arguments etc)</param>
        /// <param name="evalVer">True / False - is this a eval version?</param>
        /// <returns></returns>
        public override IExecutionReport Export(object sourceInformation, bool evalVer)
        {
            // A null source returns a null report, not an exception.
            if (sourceInformation == null)
            {
                return null;
            }

            if (!(sourceInformation is SPS2001SourceInfo))
            {
                throw new ArgumentException("sourceInformation");
            }

            SPS2001SourceInfo sourceInfo = (SPS2001SourceInfo)sourceInformation;

            ExportSPS2001 exporter = new ExportSPS2001(sourceInfo.WorkspaceUrl, sourceInfo.DestinationFolder, sourceInfo.DocumentsRelativePath
                    , sourceInfo.UserName, sourceInfo.Password, sourceInfo.FolderNameRangeStart, sourceInfo.FolderNameRangeEnd);
            
            IProgressStatusIndicator exporterIndicator = exporter.GetProgressStatusIndicator();

            // The exporter's progress is shown through this exporter's indicator until it is
            // detached below.
            this._progressStatusIndicator.AttachSubIndicator(exporterIndicator);

            this._executionReport.AddEntry("Starting SharePoint 2001 Exporter");
            // The finally block unregisters the inner report even when the export throws.
            this._executionReport.RegisterToReport(exporter.ExecutionReport);
            try
            {
                exporter.Export(evalVer);
            }
            catch (Exception ex)
            {
                // An exporter exception is recorded as a fatal entry and not rethrown, so the
                // report is still returned.
                this._executionReport.AddEntry(ExecutionReportEntryType.Fatal,
                    "SharePoint 2001 Exporter failed: " + ex.Message);
            }
            finally
            {
                this._executionReport.UnregisterFromReport(exporter.ExecutionReport);
            }

            // "Finished" is recorded only if the output file exists, which the exporter takes as
            // proof of success.
            if (sourceInfo.DestinationFolder != null && File.Exists(GetExportXmlFileName(sourceInfo)))
            {
                this._executionReport.AddEntry("SharePoint 2001 Exporter finished");
            }
            this._progressStatusIndicator.DetachSubIndicator();

            return _executionReport;
        }
    }
}
