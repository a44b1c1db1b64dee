/*
 * Sets up the Hummingbird DM kind of XML info store. The subclass gives the base constructor its
 * store type and supplies the display title and the wizard command type that starts an export. It
 * locates the exporter executable and the exporter assembly under Exporters\DM5, below the folder
 * returned by Utils.GetExeFilePath. It also names the item properties used for ids and icon
 * choice. DM5StartExportCommand only passes the manager, the item and the title on to the generic
 * export wizard command.
 */
using System;
using System.IO;
using Talnelio.DE2.BusinessLogic;
using Talnelio.Common;
using Talnelio.Common.EcmExporter;
using Talnelio.Common.Exporter;

namespace Talnelio.DE2.XmlStore
{
	public class DM5XmlInfoStore : XmlInfoStore
	{
		/// <summary>
		/// The new constructor
		/// </summary>
		public DM5XmlInfoStore() : base(InfoStoreType.HummingbirdDM)
		{
		}

		/// <summary>
		/// info store title
		/// </summary>
		public override string Title
		{
			get { return "Hummingbird DM"; }
		}

		/// <summary>
		/// Export start wizard command
		/// </summary>
		public override Type ExportStartCommand
		{
			get	{ return typeof(DM5StartExportCommand);	}
		}

		/// <summary>
		/// Exporter file path
		/// </summary>
		public override string GetExporterTool()
		{
			return Path.Combine(Utils.GetExeFilePath(), @"Exporters\DM5\TalnelioExporter.exe");
		}

		/// <summary>
		/// Exporter dll path
		/// </summary>
		public override IEcmXmlStoreExporter GetExporter()
		{
			// The assembly path and the fully qualified exporter class name go together to the
			// inherited overload, so both must match the assembly shipped in Exporters\DM5.
			return GetExporter(Path.Combine(Utils.GetExeFilePath(), @"Exporters\DM5\Talnelio.Common.EcmDM5Exporter.dll"), "Talnelio.Common.EcmDM5Exporter.DM5Exporter");
		}

		public override bool DuplicateFileCheckIsCaseSensitive 
		{
			//The DM name checking is case-sensitive
			get { return true; }
		}

		public override string ItemIdPropertyName
		{
			// Items of this store are identified by their DOCNUM property.
			get { return "DOCNUM"; }
		}


        public override string IconSelectingPropertyName
        {
            get { return "iconIndex"; }
        }


        public override bool ExporterSupportsUniqueVersionComments
        {
            get { return true; }
        }

	}

	public class DM5StartExportCommand : StartGenericExportWizardCommand
	{
		public DM5StartExportCommand(InfoStoreVisualManager manager, InfoItem infoItems) : base(manager, infoItems, "Hummingbird DM")
		{}
	}


}
