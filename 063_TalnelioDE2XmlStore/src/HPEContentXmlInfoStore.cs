using System;
using Talnelio.Common;
using Talnelio.DE2.BusinessLogic;
using System.IO;

namespace Talnelio.DE2.XmlStore
{
	/// <summary>
	/// HPEContent source with its own export tool and exporter library.
	/// </summary>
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
			return Path.Combine(Utils.GetExeFilePath(), @"Exporters\HPEContent\TalnelioExporter.exe");
		} 
		public override Talnelio.Common.EcmExporter.IEcmXmlStoreExporter GetExporter()
		{
			// The type name ends in HCPExporter inside the HPEContent library, so this name must
			// match the class that library actually exports.
			return GetExporter(Path.Combine(Utils.GetExeFilePath(), @"Exporters\HPEcontent\Talnelio.Common.EcmHPEContentExporter.dll"),
				"Talnelio.Common.EcmHPEContentExporter.HCPExporter");
		}
		
		public override bool ExporterSupportsUniqueVersionComments { get { return true; } }
		
		public override string Title
		{
			get
			{
				return "HPEContent";
			}
		}
		
		public override string UrlForOpenPropertyName { get { return "href"; } }

	}
}
