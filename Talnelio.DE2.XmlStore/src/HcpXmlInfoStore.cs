/*
 * Store type for HCP sources, built like the HPEContent store: it uses the HCP export wizard
 * command and the exporter tool and library under Exporters\HCP beside the executable, with the
 * title "HCP" and items opened through "href".
 */
using System;
using Talnelio.Common;
using Talnelio.DE2.BusinessLogic;
using System.IO;

namespace Talnelio.DE2.XmlStore
{
	public class HcpXmlInfoStore : XmlInfoStore
	{
		public HcpXmlInfoStore(): base(InfoStoreType.HCP)
		{
		}

		public override Type ExportStartCommand
		{
			get
			{
				return typeof(HCPStartExportWizardCommand);
			}
		}

		public override string GetExporterTool()
		{
			return Path.Combine(Utils.GetExeFilePath(), @"Exporters\HCP\TalnelioExporter.exe");
		} 
		public override Talnelio.Common.EcmExporter.IEcmXmlStoreExporter GetExporter()
		{
			// The second argument names the exporter class within that library.
			return GetExporter(Path.Combine(Utils.GetExeFilePath(), @"Exporters\HCP\Talnelio.Common.EcmHCPExporter.dll"),
				"Talnelio.Common.EcmHCPExporter.HCPExporter");
		}
		public override bool ExporterSupportsUniqueVersionComments { get { return true; } }
		public override string Title
		{
			get
			{
				return "HCP";
			}
		}
		public override string UrlForOpenPropertyName { get { return "href"; } }
	}
}
