/*
 * Sets up the Exchange kind of XML info store. It fixes the store type, the title and the export
 * wizard command type, and resolves the exporter executable and assembly under Exporters\Exchange.
 * Items are identified by entryID, and icons are chosen from defaultItemTypeId. It creates its own
 * ExchangeXmlVisualManager. DuplicateFileCheckIsCaseSensitive is not overridden, so the base class
 * setting applies.
 */
using System;
using System.IO;
using Talnelio.DE2.BusinessLogic;
using Talnelio.Common;
using Talnelio.Common.EcmExporter;
using Talnelio.Common.Exporter;

namespace Talnelio.DE2.XmlStore
{
	public class ExchangeXmlInfoStore : XmlInfoStore
	{
		/// <summary>
		/// The new constructor
		/// </summary>
		public ExchangeXmlInfoStore() : base(InfoStoreType.Exchange)
		{
		}

		/// <summary>
		/// info store title
		/// </summary>
		public override string Title
		{
			get { return "Exchange"; }
		}

		/// <summary>
		/// Export start wizard command
		/// </summary>
		public override Type ExportStartCommand
		{
			get
			{
				return typeof(ExchangeStartExportWizardCommand);
			}
		}

		public override string ItemIdPropertyName
		{
			get { return "entryID"; }
		}

		/// <summary>
		/// The visual manager reads this property's value to decide which icon to show for an item.
		/// </summary>
		public override string IconSelectingPropertyName
		{
			get { return "defaultItemTypeId"; }
		}


		/// <summary>
		/// Exporter file path
		/// </summary>
		public override string GetExporterTool()
		{
			return Path.Combine(Utils.GetExeFilePath(), @"Exporters\Exchange\TalnelioExporter.exe");
		}

		/// <summary>
		/// Exporter dll path
		/// </summary>
		public override IEcmXmlStoreExporter GetExporter()
		{
			// The assembly path and the exporter class name passed here must match the assembly
			// shipped in Exporters\Exchange.
			return GetExporter(Path.Combine(Utils.GetExeFilePath(),  @"Exporters\Exchange\Talnelio.Common.EcmExchangeExporter.dll"),  "Talnelio.Common.EcmExchangeExporter.ExchangeExporter");
		}


		/// <summary>
		/// Visual manager factory, provides images support
		/// </summary>
		public override InfoStoreVisualManager CreateVisualManager()
		{
			return new ExchangeXmlVisualManager(this);
		}

        public override bool ExporterSupportsUniqueVersionComments
        {
            get { return true; }
        }
    }
	
	public class ExchangeStartExportWizardCommand : StartGenericExportWizardCommand 
	{
		public ExchangeStartExportWizardCommand(InfoStoreVisualManager manager, InfoItem infoItem) : base(manager, infoItem, "Exchange")
		{}
	}
}
