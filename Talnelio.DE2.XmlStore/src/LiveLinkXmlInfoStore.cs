/*
 * Store type for LiveLink sources. Besides the title, wizard command and exporter paths under
 * Exporters\LiveLink, it chooses which item properties serve as the id, the open link and the icon
 * selector. It also makes duplicate file checks case-sensitive, turns on folder metadata
 * assignment and supplies its own visual manager.
 */
using System;
using Talnelio.Common;
using Talnelio.DE2.BusinessLogic;
using System.IO;

namespace Talnelio.DE2.XmlStore
{
    public class LiveLinkXmlInfoStore : XmlInfoStore
        {
            public LiveLinkXmlInfoStore() : base(InfoStoreType.LiveLink) { }

            public override string Title
            {
                get
                {
                    return "LiveLink";
                }
            }


            public override Type ExportStartCommand
            {
                get
                {
                    return typeof(LiveLinkStartExportWizardCommand);
                }
            }

            public override string GetExporterTool()
			{
			   return Path.Combine(Utils.GetExeFilePath(), @"Exporters\LiveLink\TalnelioExporter.exe");
            
			} 
            public override Talnelio.Common.EcmExporter.IEcmXmlStoreExporter GetExporter()
            {
                return GetExporter(Path.Combine(Utils.GetExeFilePath(), @"Exporters\LiveLink\Talnelio.Common.EcmLiveLinkExporter.dll"),
                    "Talnelio.Common.EcmLiveLinkExporter.LiveLinkAPIExporter");
            }

			public override string ItemIdPropertyName { get { return "downloadUrl"; } }
            public override string UrlForOpenPropertyName { get { return "href"; } }
            /// <summary>
            /// The visual managers' icon lookup reads the "itemType" value through
            /// IconSelectingPropertyName.
            /// </summary>
            public override string IconSelectingPropertyName { get { return "itemType"; } }
            /// <summary>
            /// File names that differ only in case count as distinct in duplicate checks.
            /// </summary>
            public override bool DuplicateFileCheckIsCaseSensitive { get { return true; } }
        
            public override Talnelio.DE2.BusinessLogic.InfoStoreVisualManager CreateVisualManager()
            {
                // Tree icons for this store come from LiveLinkXmlVisualManager.
                return new LiveLinkXmlVisualManager(this);
            }
        
            public override bool ExporterSupportsUniqueVersionComments { get { return true; } }
        
            public override bool SupportsAssignFolderMetadata { get { return true; } }
        }
    }
