/*
 * Keeps every Confluence setting inherited from ConfluenceXmlInfoStore, such as the store type,
 * property names, visual manager and case-sensitive duplicate check. It changes only the title,
 * the start command and the exporter folder. The cloud store loads the same exporter assembly and
 * class name as the on-premise one, but from Exporters\ConfluenceCloud, so that folder must hold
 * its own copy.
 */
using System;
using System.IO;
using Talnelio.Common.EcmExporter;
using Talnelio.DE2.BusinessLogic;

namespace Talnelio.DE2.XmlStore
{
    /// <summary>
    /// Summary description for ConfluenceCloudXmlInfoStore.
    /// </summary>
    public class ConfluenceCloudXmlInfoStore : ConfluenceXmlInfoStore
    {

        public ConfluenceCloudXmlInfoStore()
            : base()
        {
        }

        /// <summary>
        /// Infostore's title.
        /// </summary>
        public override string Title
        {
            get { return "Confluence Cloud"; }
        }

        public override Type ExportStartCommand
        {
            get { return typeof(ConfluenceCloudStartExportCommand); }
        }

        public override string GetExporterTool()
        {
            return Path.Combine(Talnelio.Common.Utils.GetExeFilePath(), @"Exporters\ConfluenceCloud\TalnelioExporter.exe");
        }

        public override IEcmXmlStoreExporter GetExporter()
        {
            return GetExporter(Path.Combine(Talnelio.Common.Utils.GetExeFilePath(), @"Exporters\ConfluenceCloud\Talnelio.Common.EcmConfluenceExporter.dll"),
                                          "Talnelio.Common.EcmConfluenceExporter.EcmConfluenceExporter");
        }
    }

    public class ConfluenceCloudStartExportCommand : StartGenericExportWizardCommand
    {
        /// <summary>
        /// This label sets cloud exports apart from the "Confluence On-Premise" label used by the
        /// base store's command.
        /// </summary>
        public ConfluenceCloudStartExportCommand(InfoStoreVisualManager manager, InfoItem infoItems)
            : base(manager, infoItems, "Confluence Cloud")
        {
        }
    }
}
