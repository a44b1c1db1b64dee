/*
 * Describes the AquaLogic kind of XML info store to the shared XmlInfoStore base. It gives a fixed
 * title and the paths of its exporter executable and exporter assembly under the application's
 * Exporters\AquaLogic folder. It turns on case-sensitive duplicate checks and names the item
 * properties that carry the id, the icon selector and the URL to open. ExportStartCommand returns
 * the type AquaLogicStartExportCommand, whose constructor only passes the manager, the item and a
 * fixed label on to the generic export wizard command.
 */
using System;
using System.IO;
using Talnelio.Common;
using Talnelio.Common.EcmExporter;
using Talnelio.DE2.BusinessLogic;

namespace Talnelio.DE2.XmlStore
{
    /// <summary>
    /// Summary description for AquaLogicXmlInfoStore.
    /// </summary>
    public class AquaLogicXmlInfoStore : XmlInfoStore
    {

        public AquaLogicXmlInfoStore()
            : base(InfoStoreType.AquaLogic)
        {
        }

        /// <summary>
        /// Infostore's title.
        /// </summary>
        public override string Title
        {
            get { return "AquaLogic"; }
        }

        public override Type ExportStartCommand
        {
            get { return typeof(AquaLogicStartExportCommand); }
        }

        public override string GetExporterTool()
        {
            return Path.Combine(Utils.GetExeFilePath(), @"Exporters\AquaLogic\TalnelioExporter.exe");
        }

        public override IEcmXmlStoreExporter GetExporter()
        {
            // The base GetExporter receives the assembly path and the fully qualified exporter
            // class name, so both must match the DLL shipped in that folder.
            return GetExporter(Path.Combine(Utils.GetExeFilePath(), @"Exporters\AquaLogic\Talnelio.Common.EcmAquaLogicExporter.dll"),
                                          "Talnelio.Common.EcmAquaLogicExporter.EcmAquaLogicExporter");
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
            // DOCNUM is the key looked up in each version's Properties to get the id that
            // DownloadItemCommand passes to the exporter.
            get { return "DOCNUM"; }
        }

        public override string IconSelectingPropertyName
        {
            get
            {
                return "iconIndex";
            }
        }

        public override string UrlForOpenPropertyName
        {
            get
            {
                return "targetUrl";
            }
        }

        public override bool ExporterSupportsUniqueVersionComments
        {
            get
            {
                return true;
            }
        }
    }

    public class AquaLogicStartExportCommand : StartGenericExportWizardCommand
    {
        public AquaLogicStartExportCommand(InfoStoreVisualManager manager, InfoItem infoItems)
            : base(manager, infoItems, "AquaLogic")
        {
        }
    }
}
