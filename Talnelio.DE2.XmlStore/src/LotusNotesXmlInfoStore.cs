/*
 * Configures the generic XML info store for Lotus Notes: its title, the command type that starts
 * an export, the exporter tool's path, and the item property names for InfoPath forms and opening
 * items. GetExporter loads an exporter type by name from one of two assemblies in the
 * Exporters\Notes folder beside the executable.
 */
using System;
using System.Windows.Forms;
using System.IO;
using Talnelio.DE2.BusinessLogic;
using Talnelio.Common;
using Talnelio.Common.EcmExporter;
using Talnelio.DE2.XmlStore.MessageBoxes;

namespace Talnelio.DE2.XmlStore
{
    /// <summary>
    /// The Class that represents a Lotus Notes XML information source as is used by the BusinessLogic.
    /// </summary>
    public class LotusNotesXmlInfoStore : XmlInfoStore
    {
       
		#region Properties 

		public override string Title
		{
			get
			{
				return "Lotus Notes";
			}
		}
        public override Type ExportStartCommand
        {
            get
            {
                return typeof(LotusNotesStartExportCommand);
            }
        }
		public override string GetExporterTool()
		{
			return Path.Combine(Utils.GetExeFilePath(), @"Exporters\Notes\TalnelioExporter.exe");
		}

        public override IEcmXmlStoreExporter GetExporter()
		{
            bool useBulkExporter;
		    // If the setting text isn't a valid boolean, the bulk exporter is chosen by default.
		    if (!bool.TryParse(string.Empty, out useBulkExporter))
                useBulkExporter = true;
            
            return useBulkExporter ? GetExporter(Path.Combine(Utils.GetExeFilePath(), @"Exporters\Notes\Talnelio.Common.EcmNotesExporter.dll"), "Talnelio.Common.EcmNotesExporter.LotusNotesExporter")
                                   : GetExporter(Path.Combine(Utils.GetExeFilePath(), @"Exporters\Notes\Talnelio.Common.LotusNotesExporter.dll"), "Talnelio.Common.EcmLotusNotesExporter.LotusNotesExporter");
		}

        public override bool CanDeployTemplatesFromSource(InfoItem sourceItem)
		{
			// Templates can be deployed only when the source item is an XmlFolder.
			return (sourceItem is XmlFolder);
		}

        /// <summary>
        /// Duplicate file names differing only in case count as distinct.
        /// </summary>
        public override bool DuplicateFileCheckIsCaseSensitive
		{
			get { return true; }
		}

		public override string InfoPathTemplatePropertyName
		{
			get { return "LotusNotes.Form"; }
		}
		public override string UrlForOpenPropertyName
		{
			get { return "LotusNotes.Identifier"; }
		}

		public override bool ExporterSupportsUniqueVersionComments
		{
			get { return true; }
		}
        /// <summary>
        /// Tags the base store with the LotusNotes store type.
        /// </summary>
        public LotusNotesXmlInfoStore()
            : base(InfoStoreType.LotusNotes)
		{
		}
        
        #endregion Properties 
    }
}
