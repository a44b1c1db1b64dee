using Talnelio.Common;
using Talnelio.Common.Exporter;
using Talnelio.Common.ServiceClientManager;

namespace Talnelio.DE2.XmlStore
{
    /// <summary>
    /// SharePoint 2001 export command.
    /// </summary>
    public class ExportSharePoint2001Command : ExportXmlStoreCommand
    {
        /// <summary>
        /// Ctor
        /// </summary>
        /// <param name="exporter">exporter to perform this command</param>
        /// <param name="exporterInitData">the initialization data of the export</param>
        public ExportSharePoint2001Command(XmlStoreExporter exporter, object exporterInitData) : base(exporter, exporterInitData, LicenseHelper.IsExtractorsEvalVersion)
        {
        }

        /// <summary>
        /// Gets description.
        /// </summary>
        /// <returns></returns>
        public override string Description
        {
            get
            {
                return "Exporting SharePoint 2001";
            }
        }
    }
}
