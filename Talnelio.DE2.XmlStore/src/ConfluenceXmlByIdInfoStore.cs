/*
 * Configures the Confluence XML info store: its fixed title, the InfoStoreType.Confluence type
 * given to the base, and exporter paths under Exporters\Confluence. It also names the properties
 * used to read item ids, icon selectors and URLs to open. It supplies its own visual manager and
 * the type of the command that starts an export. ConfluenceCloudXmlInfoStore derives from this
 * class, so every override here that the cloud class does not replace also applies to cloud
 * stores.
 */
using System;
using System.IO;
using Talnelio.Common;
using Talnelio.Common.EcmExporter;
using Talnelio.DE2.BusinessLogic;
using Talnelio.Common.Interop;

namespace Talnelio.DE2.XmlStore
{
    /// <summary>
    /// Summary description for ConfluenceXmlInfoStore.
    /// </summary>
    public class ConfluenceXmlInfoStore : XmlInfoStore
    {

        public ConfluenceXmlInfoStore()
            : base(InfoStoreType.Confluence)
        {
        }

        /// <summary>
        /// Infostore's title.
        /// </summary>
        public override string Title
        {
            get { return "Confluence"; }
        }

        public override Type ExportStartCommand
        {
            get { return typeof(ConfluenceStartExportCommand); }
        }

        public override string GetExporterTool()
        {
            return Path.Combine(Talnelio.Common.Utils.GetExeFilePath(), @"Exporters\Confluence\TalnelioExporter.exe");
        }

        public override IEcmXmlStoreExporter GetExporter()
        {
            return GetExporter(Path.Combine(Talnelio.Common.Utils.GetExeFilePath(), @"Exporters\Confluence\Talnelio.Common.EcmConfluenceExporter.dll"),
                                          "Talnelio.Common.EcmConfluenceExporter.EcmConfluenceExporter");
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
                // The href value is what DownloadItemCommand passes to the exporter as the item id
                // for content and attachment downloads.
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

        /// <summary>
        /// Returns a Confluence-specific visual manager instead of the base one, and cloud stores
        /// inherit this choice.
        /// </summary>
        public override InfoStoreVisualManager CreateVisualManager()
        {
            return new Systems.ConfluenceXmlVisualManager(this);
        }

        public override bool ExporterSupportsUniqueVersionComments
        {
            get
            {
                return true;
            }
        }
    }

    public class ConfluenceStartExportCommand : StartGenericExportWizardCommand
    {
        /// <summary>
        /// The wizard label reads "Confluence On-Premise" although the store's Title is plain
        /// "Confluence".
        /// </summary>
        public ConfluenceStartExportCommand(InfoStoreVisualManager manager, InfoItem infoItems)
            : base(manager, infoItems, "Confluence On-Premise")
        {
        }
    }
}
