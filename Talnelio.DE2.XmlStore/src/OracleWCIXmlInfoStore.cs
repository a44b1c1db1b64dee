using System;
using System.IO;
using Talnelio.Common;
using Talnelio.Common.EcmExporter;
using Talnelio.Common.Exporter;
using Talnelio.DE2.GUI;
using Talnelio.DE2.BusinessLogic;


namespace Talnelio.DE2.XmlStore
{
    /// <summary>
    /// Oracle WCI. Oracle's ECM system.
    /// </summary>
    public class OracleWCIXmlInfoStore : XmlInfoStore
    {
        /// <summary>
        /// Ctor
        /// </summary>
        public OracleWCIXmlInfoStore()
            : base(InfoStoreType.OracleWCI)
        {
        }

        /// <summary>
        /// Gets the generic exporter tool
        /// </summary>
        /// <returns></returns>
        public override string GetExporterTool()
        {
            // The path is resolved from the executable's folder, so the Exporters\WCI files must
            // ship next to it.
            return Path.Combine(Utils.GetExeFilePath(), "Exporters\\WCI\\TalnelioExporter.exe");
        }


        /// <summary>
        /// Gets the exporter.
        /// </summary>
        /// <returns></returns>
        public override IEcmXmlStoreExporter GetExporter()
        {
            // The exporter is loaded by its assembly path and full type name; renaming either the
            // DLL or the class breaks this lookup.
            return GetExporter(Path.Combine(Utils.GetExeFilePath(), "Exporters\\WCI\\Talnelio.Common.EcmWCIExporter.dll"),
                               "Talnelio.Common.EcmWCIExporter.WCIExporter");
        }

        /// <summary>
        /// Gets title. This is the user friendly identifier - this will appear in the export / import by the user.
        /// </summary>
        /// <returns></returns>
        public override string Title
        {
            get
            {
                return "Oracle WCI";
            }
        }

        /// <summary>
        /// Does the duplicate file check case sensitive.
        /// </summary>
        /// <returns></returns>
        public override bool DuplicateFileCheckIsCaseSensitive
        {
            // File names that differ only by case are treated as different files for this store.
            get
            {
                return true;
            }
        }

        /// <summary>
        /// The name of the property which assigned the item its id.
        /// </summary>
        public override string ItemIdPropertyName
        {
            get
            {
                // Items from this store take their id from the DOCNUM property.
                return "DOCNUM";
            }
        }

        /// <summary>
        /// The name of the property which assigned the item its icon index.
        /// </summary>
        public override string IconSelectingPropertyName
        {
            get
            {
                return "iconIndex";
            }
        }

        /// <summary>
        /// The name of the property which assigned the item its url
        /// </summary>
        public override string UrlForOpenPropertyName
        {
            get
            {
                return "targetUrl";
            }
        }

        /// <summary>
        /// Gets the export start command.
        /// </summary>
        /// <value>The export start command.</value>
        public override Type ExportStartCommand
        {
            get
            {
                // The wizard creates an instance of this type, so it must keep a constructor that
                // takes a manager and an item.
                return typeof(OracleWCIStartExportCommand);
            }
        }

        /// <summary>
        /// Does the exporter support unique version comments.
        /// </summary>
        /// <returns></returns>
        public override bool ExporterSupportsUniqueVersionComments
        {
            get
            {
                return true;
            }
        }

    }

    /// <summary>
    /// Starts OracleWCI export command.
    /// </summary>
    public class OracleWCIStartExportCommand : StartGenericExportWizardCommand
    {
        /// <summary>
        /// Ctor
        /// </summary>
        /// <param name="manager">the info store manager for this info store</param>
        /// <param name="infoItems">the items on which to execute this command</param>
        public OracleWCIStartExportCommand(InfoStoreVisualManager manager, InfoItem infoItems)
            : base(manager, infoItems, "Oracle WCI")
        {
        }
    }
}
