/*
 * Store type for HPEContent sources. It names its export wizard command and points to the exporter
 * tool and exporter library in the executable's Exporters folder. It also sets the title and the
 * property used to open items.
 */
using System;
using Talnelio.Common;
using Talnelio.DE2.BusinessLogic;
using System.IO;

namespace Talnelio.DE2.XmlStore
{
	public class HPEContentXmlInfoStore : XmlInfoStore
	{
		public HPEContentXmlInfoStore()
			: base(InfoStoreType.HPEContent)
		{
		}

		public override Type ExportStartCommand
		{
			get
			{
				return typeof(HPEContentStartExportWizardCommand);
			}
		}

		public override string GetExporterTool()
		{
			// The path is resolved relative to the folder that Utils.GetExeFilePath returns.
			return Path.Combine(Utils.GetExeFilePath(), @"Exporters\HPEContent\TalnelioExporter.exe");
		} 
		public override Talnelio.Common.EcmExporter.IEcmXmlStoreExporter GetExporter()
		{
			// The name must match the class the HPEContent library exports (HPEContentExporter).
			return GetExporter(Path.Combine(Utils.GetExeFilePath(), @"Exporters\HPEcontent\Talnelio.Common.EcmHPEContentExporter.dll"),
				"Talnelio.Common.EcmHPEContentExporter.HPEContentExporter");
		}
		
		public override bool ExporterSupportsUniqueVersionComments { get { return true; } }
		
		public override string Title
		{
			get
			{
				return "HPEContent";
			}
		}
		
		/// <summary>
		/// Items are opened through the link held in their "href" property.
		/// </summary>
		public override string UrlForOpenPropertyName { get { return "href"; } }

	}
}
