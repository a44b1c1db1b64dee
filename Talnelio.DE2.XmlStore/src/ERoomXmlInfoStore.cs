using System;
using System.IO;
using Talnelio.DE2.BusinessLogic;
using Talnelio.Common;
using Talnelio.Common.EcmExporter;
using Talnelio.Common.Exporter;

namespace Talnelio.DE2.XmlStore
{
	public class ERoomXmlInfoStore : XmlInfoStore
	{
		/// <summary>
		/// The new constructor
		/// </summary>
		public ERoomXmlInfoStore() : base(InfoStoreType.eRoom)
		{
		}

		/// <summary>
		/// info store title
		/// </summary>
		public override string Title
		{
			get { return "eRoom"; }
		}

		/// <summary>
		/// Export start wizard command
		/// </summary>
		public override Type ExportStartCommand
		{
			get
			{
				return typeof(ERoomStartExportWizardCommand);
			}
		}

		/// <summary>
		/// Exporter file path
		/// </summary>
		public override string GetExporterTool()
		{
			return Path.Combine(Utils.GetExeFilePath(), @"Exporters\eRoom\TalnelioExporter.exe");
		}

		/// <summary>
		/// Exporter dll path
		/// </summary>
		public override IEcmXmlStoreExporter GetExporter()
		{
            try
            {

			    // ERoom cannot load another (ERoom) assembly. Resolve it late through the AssemblyResolve event instead.
			    AppDomain.CurrentDomain.AssemblyResolve += new ResolveEventHandler(ECMAssemblyResolver.ERoom_AssemblyResolve);

			    return GetExporter(Path.Combine(Utils.GetExeFilePath(),  @"Exporters\eRoom\Talnelio.Common.EcmERoomExporter.dll"),  "Talnelio.Common.EcmERoomExporter.ERoomExporter");

            }
            catch(TalnelioException ex)
            {
                // The message is kept for later display and null is returned. Callers such as the
                // visual manager treat null as "no exporter icons".
                _getExporterError = ex.Message;
                return null;
            }
        }

		public override string UrlForOpenPropertyName
		{
			get { return "itemUrl"; }
		}

		public override string IconSelectingPropertyName
		{
			// Read by ERoomXmlVisualManager and parsed as an integer to choose the icon.
			get { return "iconType"; }
		}


		/// <summary>
		/// Visual manager factory, provides images support
		/// </summary>
		public override InfoStoreVisualManager CreateVisualManager()
		{
			return new ERoomXmlVisualManager(this);
		}

        public override bool ExporterSupportsUniqueVersionComments
        {
            // eRoom is the one store here where version comments are not treated as unique for
            // each version.
            get { return false; }
        }

        public override bool SupportsAssignFolderMetadata
        {
            get { return true; }
        }
    }

	
	
	public class ERoomStartExportWizardCommand : StartGenericExportWizardCommand 
	{
		public ERoomStartExportWizardCommand(InfoStoreVisualManager manager, InfoItem infoItem) : base(manager, infoItem, "eRoom")
		{}
	}	
}
