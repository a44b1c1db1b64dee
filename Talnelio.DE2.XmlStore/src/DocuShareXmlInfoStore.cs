using System;
using System.IO;
using Talnelio.DE2.BusinessLogic;
using Talnelio.Common;
using Talnelio.Common.EcmExporter;
using Talnelio.Common.Exporter;

namespace Talnelio.DE2.XmlStore
{
	public class DocuShareXmlInfoStore : XmlInfoStore
	{
		/// <summary>
		/// The new constructor
		/// </summary>		
		public DocuShareXmlInfoStore() : base(InfoStoreType.DocuShare)
		{
		}
		
		/// <summary>
		/// info store title
		/// </summary>
		public override string Title
		{
			get { return "DocuShare"; }
		}
		
		/// <summary>
		/// Export start wizard command
		/// </summary>
		public override Type ExportStartCommand
		{
			get
			{
				return typeof(DocuShareStartExportCommand);
			}
		}
		
		/// <summary>
		/// Exporter file path
		/// </summary>
		public override string GetExporterTool()
		{
            return Path.Combine(Utils.GetExeFilePath(), @"Exporters\DocuShare\TalnelioExporter.exe");
		}
		
		/// <summary>
		/// Exporter dll path
		/// </summary>
		public override IEcmXmlStoreExporter GetExporter()
		{
            return GetExporter(Path.Combine(Utils.GetExeFilePath(), @"Exporters\DocuShare\Talnelio.Common.EcmDocuShareExporter.dll"), "Talnelio.Common.EcmDocuShareExporter.EcmDocuShareExporter");
		}

		
		public override bool DuplicateFileCheckIsCaseSensitive 
		{
			get { return true; }
		}

		public override string ItemIdPropertyName
		{
            // Items are identified by their href property, which is the same key
            // XmlFolderExtraData reads when it saves folder data.
            get { return "href"; }
		}

		public override string UrlForOpenPropertyName
		{
			get { return "itemURL"; }
		}

		public override string IconSelectingPropertyName
		{
			// DocuShareXmlVisualManager parses this property as an integer and adds its image-list
			// offset to the exporter's icon index. A missing or non-numeric value falls back to
			// the base icon.
			get { return "typeNum"; }
		}


		/// <summary>
		/// Visual manager factory, provides images support
		/// </summary>
		public override InfoStoreVisualManager CreateVisualManager()
		{
			return new DocuShareXmlVisualManager(this);
		}


        public override bool ExporterSupportsUniqueVersionComments
        {
            get { return true; }
        }

        /// <summary>
        /// Of the stores in these files, only this one overrides this setting, and it turns
        /// asynchronous download off.
        /// </summary>
        public override bool ExporterSupportsAsyncDownload
        {
            get { return false; }
        }
	}
	
	public class DocuShareStartExportCommand : StartGenericExportWizardCommand 
	{
		public DocuShareStartExportCommand(InfoStoreVisualManager manager, InfoItem infoItems) : base(manager, infoItems, "DocuShare")
		{}
	}
}
