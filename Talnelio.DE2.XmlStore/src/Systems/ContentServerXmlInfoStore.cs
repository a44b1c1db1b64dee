/*
 * Describes the Content Server XML store. It sets a fixed title, an export command, and exporter
 * executable and library paths under the application's Exporters folder. It also names the
 * properties used for item id, open URL and icon selection. GetExporter hands the library path and
 * exporter class name to the base loader.
 */
using System;
using System.IO;


using Talnelio.DE2.BusinessLogic;
using Talnelio.Common;
using Talnelio.Common.EcmExporter;

namespace Talnelio.DE2.XmlStore.Systems
{
    /// <summary>
    /// Defines an InfoStore for Content Server based application
    /// </summary>
	public class ContentServerXmlInfoStore : XmlInfoStore
	{
		public ContentServerXmlInfoStore()
			: base(InfoStoreType.ContentServer) { }

		public override string Title
		{
			get { return "Content Server"; }
		}

		public override Type ExportStartCommand
		{
			get { return typeof(ContentServerStartExportWizardCommand); }
		}

		public override string GetExporterTool()
		{
			return Path.Combine(Utils.GetExeFilePath(), @"Exporters\ContentServer\TalnelioExporter.exe");
		}
		
        public override IEcmXmlStoreExporter GetExporter()
        {
            // The exporter class is named by its full type name inside the library at the given
            // path.
            return base.GetExporter(Path.Combine(Utils.GetExeFilePath(), @"Exporters\ContentServer\Talnelio.Common.EcmContentServerExporter.dll"), "Talnelio.Common.EcmContentServerExporter.ContentServerExporter");
        }

		public override string ItemIdPropertyName
		{
			get { return "downloadUrl"; }
		}

		public override string UrlForOpenPropertyName
		{
			get { return "href"; }
		}

		/// <summary>
		/// Visual managers that use exporter icons read this property and parse its value as an
		/// integer type id.
		/// </summary>
		public override string IconSelectingPropertyName
		{
			get { return "itemType"; }
		}

		/// <summary>
		/// File names that differ only in case are not treated as duplicates.
		/// </summary>
		public override bool DuplicateFileCheckIsCaseSensitive
		{
			get { return true; }
		}

		public override InfoStoreVisualManager CreateVisualManager()
		{
			return new ContentServerXmlVisualManager(this);
		}
		

        public override bool ExporterSupportsUniqueVersionComments
        {
            get { return true; }
        }

		public override bool SupportsAssignFolderMetadata
		{
			get { return true; }
		}
	}
}
