/*
 * Sets up the Documentum kind of XML info store. It fixes the store type, the title and the export
 * wizard command type, and resolves the exporter executable and assembly under
 * Exporters\Documentum. Items are identified by their id property and opened through their href
 * property. Name checks for duplicate files are case-sensitive. The store also reports support for
 * unique version comments and for assigning folder metadata. No visual manager is overridden, so
 * the base one supplies the icons.
 */
using System;
using System.IO;
using Talnelio.DE2.BusinessLogic;
using Talnelio.Common;
using Talnelio.Common.EcmExporter;
using Talnelio.Common.Exporter;

namespace Talnelio.DE2.XmlStore
{
	public class DocumentumXmlInfoStore : XmlInfoStore
	{
		/// <summary>
		/// The new constructor
		/// </summary>
		public DocumentumXmlInfoStore() : base(InfoStoreType.Documentum)
		{
		}

		/// <summary>
		/// info store title
		/// </summary>
		public override string Title
		{
			get { return "Documentum"; }
		}

		/// <summary>
		/// Export start wizard command
		/// </summary>
		public override Type ExportStartCommand
		{
			get
			{
				return typeof(DocumentumStartExportWizardCommand);
			}
		}

		/// <summary>
		/// Exporter file path
		/// </summary>
		public override string GetExporterTool()
		{
            return Path.Combine(Utils.GetExeFilePath(), @"Exporters\Documentum\TalnelioExporter.exe");
		}

		/// <summary>
		/// Exporter dll path
		/// </summary>
		public override IEcmXmlStoreExporter GetExporter()
		{
            // The class name passed here must match a type inside the Documentum exporter assembly
            // named in the same call.
            return GetExporter(Path.Combine(Utils.GetExeFilePath(), @"Exporters\Documentum\Talnelio.Common.EcmDocumentumExporter.dll"), "Talnelio.Common.EcmDocumentumExporter.DocumentumExporter");
		}


        public override string ItemIdPropertyName
        {
            get { return "id"; }
        }

        /// <summary>
        /// Two separate properties are used: href opens an item, while id identifies it.
        /// </summary>
        public override string UrlForOpenPropertyName
		{
			get { return "href"; }
		}

		public override bool DuplicateFileCheckIsCaseSensitive 
		{
			//The Documentum names are case-sensitive
			get { return true; }
		}

        public override bool ExporterSupportsUniqueVersionComments
        {
            get { return true; }
        }

        /// <summary>
        /// Enabled here and for eRoom; the other stores in these files keep the base value.
        /// </summary>
        public override bool SupportsAssignFolderMetadata
        {
            get { return true; }
        }
    }


	public class DocumentumStartExportWizardCommand : StartGenericExportWizardCommand 
	{
		public DocumentumStartExportWizardCommand(InfoStoreVisualManager manager, InfoItem infoItems) : base(manager, infoItems, "Documentum")
		{}
	}


}
