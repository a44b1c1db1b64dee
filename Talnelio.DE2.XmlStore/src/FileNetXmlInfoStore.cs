/*
 * Configures the FileNet XML info store for the shared XmlInfoStore base. It sets the title, the
 * exporter executable and assembly paths under Exporters\FileNet and case-sensitive duplicate
 * detection. It names the properties used to read item ids, icon selectors and URLs to open. It
 * also provides a FileNet visual manager and names FileNetStartExportCommand as the start-export
 * type, which passes on to the generic export wizard with the label "FileNet".
 */
using System;
using System.IO;
using Talnelio.Common;
using Talnelio.Common.EcmExporter;

namespace Talnelio.DE2.XmlStore
{
    /// <summary>
    /// Summary description for FileNetXmlInfoStore.
    /// </summary>
    public class FileNetXmlInfoStore : XmlInfoStore
    {

        public FileNetXmlInfoStore()
            : base(Talnelio.DE2.BusinessLogic.InfoStoreType.FileNet)
        {
        }

        /// <summary>
        /// Infostore's title.
        /// </summary>
        public override string Title
        {
            get { return "FileNet"; }
        }

        public override Type ExportStartCommand
        {
            get { return typeof(FileNetStartExportCommand); }
        }

        public override string GetExporterTool()
        {
            return Path.Combine(Talnelio.Common.Utils.GetExeFilePath(), @"Exporters\FileNet\TalnelioExporter.exe");
        }

        public override IEcmXmlStoreExporter GetExporter()
        {
            // The class name here is FileNetExporter with no Ecm prefix, although the assembly
            // name has one; both must match the shipped DLL.
            return GetExporter(Path.Combine(Talnelio.Common.Utils.GetExeFilePath(), @"Exporters\FileNet\Talnelio.Common.EcmFileNetExporter.dll"),
                                          "Talnelio.Common.EcmFileNetExporter.FileNetExporter");
        }

        public override bool DuplicateFileCheckIsCaseSensitive
        {
            get
            {
                return true;
            }
        }

        public override string ItemIdPropertyName
        {
            get
            {
                // The href value is what DownloadItemCommand hands to the exporter as the item id.
                return "href";
            }
        }

        public override string UrlForOpenPropertyName
        {
            get
            {
                return "itemUrl";
            }
        }

        public override string IconSelectingPropertyName
        {
            get
            {
                return "itemType";
            }
        }

        public override Talnelio.DE2.BusinessLogic.InfoStoreVisualManager CreateVisualManager()
        {
            // Item icons come from the FileNet visual manager rather than the base XML visual
            // manager.
            return new Systems.FileNetXmlVisualManager(this);
        }

        public override bool ExporterSupportsUniqueVersionComments
        {
            get
            {
                return true;
            }
        }
    }

    public class FileNetStartExportCommand : StartGenericExportWizardCommand
    {
        public FileNetStartExportCommand(Talnelio.DE2.BusinessLogic.InfoStoreVisualManager manager, Talnelio.DE2.BusinessLogic.InfoItem infoItems)
            : base(manager, infoItems, "FileNet")
        {
        }
    }
}
